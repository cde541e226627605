using JalleLor.Core;

namespace JalleLor.Sys.SysApplication.Dtos
{
    /// <summary>输入DTO：应用</summary>
    public class SYS_APPLICATIONSInputDto : HT_BASE_InputDto<string>
    {
        /// <summary>应用名称</summary>
        public string APPLICATION_NAME { get; set; }
    }

    /// <summary>输出DTO：应用</summary>
    public class SYS_APPLICATIONSOutputDto : HT_BASE_OutputDto<string>
    {
        /// <summary>应用名称</summary>
        public string APPLICATION_NAME { get; set; }
    }
}
