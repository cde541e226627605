using JalleLor.Core;

namespace JalleLor.BaseModal.Company.Entities
{
    /// <summary>工厂模型-客户</summary>
    public class HT_BASE_CUSTOMER : HT_BASE_ENTITY<string>
    {
    }
}
