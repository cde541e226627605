/*
 * Data dictionary entry with a text key, a code and a current value.
 */
using JalleLor.Core;

namespace JalleLor.DataFiled.Entities
{
    /// <summary>系统管理-数据字典</summary>
    public class SYS_DATAFIELD : HT_BASE_ENTITY<string>
    {
        public string F_CODE { get; set; }

        public string F_CURRENT_VALUE { get; set; }
    }
}
