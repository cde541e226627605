using JalleLor.Core;

namespace JalleLor.Sys.SysModule.Dtos
{
    /// <summary>输入DTO：模块按钮</summary>
    public class SYS_MODULEBUTTONInputDto : HT_BASE_InputDto<int>
    {
    }

    /// <summary>输出DTO：模块按钮</summary>
    public class SYS_MODULEBUTTONOutputDto : HT_BASE_OutputDto<int>
    {
    }
}
