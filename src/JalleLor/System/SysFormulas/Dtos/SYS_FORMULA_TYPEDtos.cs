using JalleLor.Core;

namespace JalleLor.System.SysFormulas.Dtos
{
    /// <summary>输入DTO：公式类型</summary>
    public class SYS_FORMULA_TYPEInputDto : HT_BASE_InputDto<string>
    {
    }

    /// <summary>输出DTO：公式类型</summary>
    public class SYS_FORMULA_TYPEOutputDto : HT_BASE_OutputDto<string>
    {
    }
}
