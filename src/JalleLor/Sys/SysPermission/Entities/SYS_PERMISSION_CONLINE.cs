/*
 * Entity for one field line of a permission setup, keyed by int, with a field code, a label and a
 * non-nullable KEY_FLAG.
 */
using JalleLor.Core;

namespace JalleLor.Sys.SysPermission.Entities
{
    /// <summary>系统管理-业务权限配置的字段</summary>
    public class SYS_PERMISSION_CONLINE : HT_BASE_ENTITY<int>
    {
        public string CON_CODE { get; set; }

        public string FIELD_CODE { get; set; }

        public string FIELD_LABEL { get; set; }

        public int KEY_FLAG { get; set; }
    }
}
