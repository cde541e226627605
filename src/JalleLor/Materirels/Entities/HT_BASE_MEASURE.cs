using JalleLor.Core;

namespace JalleLor.Materirels.Entities
{
    /// <summary>工厂模型-物料单位</summary>
    public class HT_BASE_MEASURE : HT_BASE_ENTITY<string>
    {
    }
}
