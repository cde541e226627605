using JalleLor.Core;

namespace JalleLor.Base.ClassGroup.Entities
{
    /// <summary>工厂模型-班组分组</summary>
    public class HT_BASE_CLASSGROUP : HT_BASE_ENTITY<int>
    {
    }
}
