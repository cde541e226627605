using JalleLor.Core;

namespace JalleLor.Base.ClassGroup.Entities
{
    /// <summary>工厂模型-班次基础</summary>
    public class HT_BASE_SHIFTBASETIME : HT_BASE_ENTITY<int>
    {
    }
}
