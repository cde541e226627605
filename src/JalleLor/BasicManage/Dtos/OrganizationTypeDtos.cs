using JalleLor.Core;

namespace JalleLor.BasicManage.Dtos
{
    /// <summary>输入DTO：组织机构分类</summary>
    public class OrganizationTypeInputDto : HT_BASE_InputDto<string>
    {
    }

    /// <summary>输出DTO：组织机构分类</summary>
    public class OrganizationTypeOutputDto : HT_BASE_OutputDto<string>
    {
    }
}
