using JalleLor.Core;

namespace JalleLor.Materirels.Entities
{
    /// <summary>工厂模型-物料属性分类</summary>
    public class HT_BASE_MATERIELCHARACLASS : HT_BASE_ENTITY<string>
    {
    }
}
