using JalleLor.Core;

namespace JalleLor.System.SysFormulas.Entities
{
    /// <summary>系统管理-公式台账</summary>
    public class SYS_FORMULA_CON : HT_BASE_ENTITY<string>
    {
    }
}
