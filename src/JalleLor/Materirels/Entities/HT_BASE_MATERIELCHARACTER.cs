using JalleLor.Core;

namespace JalleLor.Materirels.Entities
{
    /// <summary>工厂模型-物料属性</summary>
    public class HT_BASE_MATERIELCHARACTER : HT_BASE_ENTITY<string>
    {
    }
}
