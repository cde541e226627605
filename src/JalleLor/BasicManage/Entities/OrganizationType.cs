using JalleLor.Core;

namespace JalleLor.BasicManage.Entities
{
    /// <summary>基础管理-组织机构分类</summary>
    public class OrganizationType : HT_BASE_ENTITY<string>
    {
    }
}
