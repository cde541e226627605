using JalleLor.Core;

namespace JalleLor.Materirels.Entities
{
    /// <summary>工厂模型-物料单位换算</summary>
    public class HT_BASE_MATERIELMEASURE : HT_BASE_ENTITY<string>
    {
    }
}
