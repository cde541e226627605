using JalleLor.Core;

namespace JalleLor.System.SysFormulas.Entities
{
    /// <summary>系统管理-函数库</summary>
    public class SYS_FORMULA_LIBRARY_CON : HT_BASE_ENTITY<string>
    {
    }
}
