/*
 * Entity for one business-permission row, keyed by string; all five P_ fields are plain strings,
 * with no type or length limit set here.
 */
using JalleLor.Core;

namespace JalleLor.Sys.SysPermission.Entities
{
    /// <summary>系统管理-业务权限（主体对数据行的授权）</summary>
    public class SYS_PERMISSION_VAL : HT_BASE_ENTITY<string>
    {
        public string P_MASTER { get; set; }

        public string P_MASTERKEY { get; set; }

        public string P_ACCESS { get; set; }

        public string P_ACCESSKEY { get; set; }

        public string P_ACCESSVAL { get; set; }
    }
}
