using JalleLor.Core;

namespace JalleLor.Equipments.Entities
{
    /// <summary>工厂模型-质量状态</summary>
    public class HT_BASE_QLTYSTATE : HT_BASE_ENTITY<string>
    {
    }
}
