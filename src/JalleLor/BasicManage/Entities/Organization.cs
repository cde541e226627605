using JalleLor.Core;

namespace JalleLor.BasicManage.Entities
{
    /// <summary>基础管理-组织机构</summary>
    public class Organization : HT_BASE_ENTITY<string>
    {
        public string OrgCode { get; set; }
    }
}
