using JalleLor.Core;

namespace JalleLor.Sys.Button.Dtos
{
    /// <summary>输入DTO：按钮基础表</summary>
    public class SYS_BASE_BUTTONInputDto : HT_BASE_InputDto<int>
    {
    }

    /// <summary>输出DTO：按钮基础表</summary>
    public class SYS_BASE_BUTTONOutputDto : HT_BASE_OutputDto<int>
    {
    }
}
