using JalleLor.Core;

namespace JalleLor.Sys.SysApplication.Dtos
{
    /// <summary>输入DTO：应用</summary>
    public class SYS_APPLICATIONSInputDto : HT_BASE_InputDto<string>
    {
    }

    /// <summary>输出DTO：应用</summary>
    public class SYS_APPLICATIONSOutputDto : HT_BASE_OutputDto<string>
    {
    }
}
