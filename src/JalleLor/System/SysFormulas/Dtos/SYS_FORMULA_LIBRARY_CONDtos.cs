using JalleLor.Core;

namespace JalleLor.System.SysFormulas.Dtos
{
    /// <summary>输入DTO：函数库</summary>
    public class SYS_FORMULA_LIBRARY_CONInputDto : HT_BASE_InputDto<string>
    {
    }

    /// <summary>输出DTO：函数库</summary>
    public class SYS_FORMULA_LIBRARY_CONOutputDto : HT_BASE_OutputDto<string>
    {
    }
}
