/*
 * Input and output DTOs for one field line of a permission setup, with an int key, a field code
 * and label, and an int KEY_FLAG.
 */
using JalleLor.Core;

namespace JalleLor.Sys.SysPermission.Dtos
{
    /// <summary>输入DTO：业务权限配置的字段</summary>
    public class SYS_PERMISSION_CONLINEInputDto : HT_BASE_InputDto<int>
    {
        public string CON_CODE { get; set; }

        public string FIELD_CODE { get; set; }

        public string FIELD_LABEL { get; set; }

        /// <summary>
        /// Non-nullable, so an omitted value reads 0.
        /// </summary>
        public int KEY_FLAG { get; set; }
    }

    /// <summary>输出DTO：业务权限配置的字段</summary>
    public class SYS_PERMISSION_CONLINEOutputDto : HT_BASE_OutputDto<int>
    {
        public string CON_CODE { get; set; }

        public string FIELD_CODE { get; set; }

        public string FIELD_LABEL { get; set; }

        public int KEY_FLAG { get; set; }
    }
}
