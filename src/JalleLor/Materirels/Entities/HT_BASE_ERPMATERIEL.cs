using JalleLor.Core;

namespace JalleLor.Materirels.Entities
{
    /// <summary>工厂模型-ERP物料</summary>
    public class HT_BASE_ERPMATERIEL : HT_BASE_ENTITY<string>
    {
    }
}
