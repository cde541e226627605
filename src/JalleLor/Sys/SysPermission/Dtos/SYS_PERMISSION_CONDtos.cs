/*
 * Input and output DTOs for a business-permission setup, plus an input that carries the setup
 * together with its field lines in one request.
 */
using JalleLor.Core;

namespace JalleLor.Sys.SysPermission.Dtos
{
    /// <summary>输入DTO：业务权限配置</summary>
    public class SYS_PERMISSION_CONInputDto : HT_BASE_InputDto<string>
    {
        public string CON_CAPTION { get; set; }

        public string TABLE_CODE { get; set; }

        public string TABLE_WHERE { get; set; }

        public string CON_TYPE { get; set; }

        public int? APPLYALL_FLAG { get; set; }
    }

    /// <summary>输出DTO：业务权限配置</summary>
    public class SYS_PERMISSION_CONOutputDto : HT_BASE_OutputDto<string>
    {
        public string CON_CAPTION { get; set; }

        public string TABLE_CODE { get; set; }

        public string TABLE_WHERE { get; set; }

        public string CON_TYPE { get; set; }

        public int? APPLYALL_FLAG { get; set; }
    }

    /// <summary>输入DTO：业务权限配置及其字段</summary>
    public class SysPermissionConInputDto : SYS_PERMISSION_CONInputDto
    {
        /// <summary>
        /// Starts as an empty list, so a body that omits items gives an empty list, not null; an
        /// explicit null still replaces it.
        /// </summary>
        public List<SYS_PERMISSION_CONLINEInputDto> items { get; set; } = new List<SYS_PERMISSION_CONLINEInputDto>();
    }
}
