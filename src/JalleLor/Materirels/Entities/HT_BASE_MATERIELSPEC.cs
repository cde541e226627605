using JalleLor.Core;

namespace JalleLor.Materirels.Entities
{
    /// <summary>工厂模型-物料规格</summary>
    public class HT_BASE_MATERIELSPEC : HT_BASE_ENTITY<string>
    {
    }
}
