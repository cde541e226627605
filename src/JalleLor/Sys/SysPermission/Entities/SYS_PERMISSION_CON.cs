/*
 * Entity for a business-permission setup, keyed by string: a caption, a table code with WHERE
 * text, a type, and a nullable APPLYALL_FLAG.
 */
using JalleLor.Core;

namespace JalleLor.Sys.SysPermission.Entities
{
    /// <summary>系统管理-业务权限配置</summary>
    public class SYS_PERMISSION_CON : HT_BASE_ENTITY<string>
    {
        public string CON_CAPTION { get; set; }

        public string TABLE_CODE { get; set; }

        public string TABLE_WHERE { get; set; }

        public string CON_TYPE { get; set; }

        public int? APPLYALL_FLAG { get; set; }
    }
}
