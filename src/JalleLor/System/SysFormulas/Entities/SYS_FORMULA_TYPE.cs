using JalleLor.Core;

namespace JalleLor.System.SysFormulas.Entities
{
    /// <summary>系统管理-公式类型</summary>
    public class SYS_FORMULA_TYPE : HT_BASE_ENTITY<string>
    {
    }
}
