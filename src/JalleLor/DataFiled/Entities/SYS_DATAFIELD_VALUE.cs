/*
 * One value of the data dictionary, with a text key, FIELDID and a code.
 */
using JalleLor.Core;

namespace JalleLor.DataFiled.Entities
{
    /// <summary>系统管理-数据字典的值</summary>
    public class SYS_DATAFIELD_VALUE : HT_BASE_ENTITY<string>
    {
        public string FIELDID { get; set; }

        public string F_CODE { get; set; }
    }
}
