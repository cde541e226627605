using JalleLor.Core;

namespace JalleLor.Materirels.Entities
{
    /// <summary>工厂模型-物料类型</summary>
    public class HT_BASE_MATERIELTYPE : HT_BASE_ENTITY<string>
    {
    }
}
