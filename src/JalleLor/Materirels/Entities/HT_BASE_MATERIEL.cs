using JalleLor.Core;

namespace JalleLor.Materirels.Entities
{
    /// <summary>工厂模型-物料信息</summary>
    public class HT_BASE_MATERIEL : HT_BASE_ENTITY<string>
    {
    }
}
