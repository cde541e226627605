using JalleLor.Core;

namespace JalleLor.BaseModal.Company.Entities
{
    /// <summary>工厂模型-供应商</summary>
    public class HT_BASE_PROVIDER : HT_BASE_ENTITY<string>
    {
    }
}
