using JalleLor.Core;

namespace JalleLor.Sys.SysFileds.Dtos
{
    /// <summary>输入DTO：分类字典</summary>
    public class SYS_TREEFFIELDInputDto : HT_BASE_InputDto<string>
    {
    }

    /// <summary>输出DTO：分类字典</summary>
    public class SYS_TREEFIELDOutputDto : HT_BASE_OutputDto<string>
    {
    }
}
