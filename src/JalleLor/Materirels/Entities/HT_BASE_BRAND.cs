using JalleLor.Core;

namespace JalleLor.Materirels.Entities
{
    /// <summary>工厂模型-物料品牌</summary>
    public class HT_BASE_BRAND : HT_BASE_ENTITY<string>
    {
    }
}
