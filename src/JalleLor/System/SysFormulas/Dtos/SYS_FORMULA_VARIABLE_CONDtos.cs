using JalleLor.Core;

namespace JalleLor.System.SysFormulas.Dtos
{
    /// <summary>输入DTO：公式变量</summary>
    public class SYS_FORMULA_VARIABLE_CONInputDto : HT_BASE_InputDto<string>
    {
    }

    /// <summary>输出DTO：公式变量</summary>
    public class SYS_FORMULA_VARIABLE_CONOutputDto : HT_BASE_OutputDto<string>
    {
    }
}
