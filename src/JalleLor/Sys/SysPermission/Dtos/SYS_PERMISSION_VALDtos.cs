/*
 * DTOs for business-permission rows, plus a batch input that states the subject and permission
 * kind once and lists the per-row values under it.
 */
using JalleLor.Core;

namespace JalleLor.Sys.SysPermission.Dtos
{
    /// <summary>输入DTO：业务权限</summary>
    public class SYS_PERMISSION_VALInputDto : HT_BASE_InputDto<string>
    {
        public string P_MASTER { get; set; }

        public string P_MASTERKEY { get; set; }

        public string P_ACCESS { get; set; }

        public string P_ACCESSKEY { get; set; }

        public string P_ACCESSVAL { get; set; }
    }

    /// <summary>输出DTO：业务权限</summary>
    public class SYS_PERMISSION_VALOutputDto : HT_BASE_OutputDto<string>
    {
        public string P_MASTER { get; set; }

        public string P_MASTERKEY { get; set; }

        public string P_ACCESS { get; set; }

        public string P_ACCESSKEY { get; set; }

        public string P_ACCESSVAL { get; set; }
    }

    /// <summary>输入DTO：一个主体（如角色）对一种业务权限的全部授权行</summary>
    public class SysPermissionValInputDto
    {
        public string P_MASTER { get; set; }

        public string P_MASTERKEY { get; set; }

        public string P_ACCESS { get; set; }

        /// <summary>
        /// Unlike items on the setup input, this list has no initial value, so a body without items
        /// leaves it null.
        /// </summary>
        public List<SysPermissionValLineInputDto> items { get; set; }
    }

    /// <summary>输入DTO：授权的一行数据（键、名称、权限值）</summary>
    public class SysPermissionValLineInputDto
    {
        /// <summary>
        /// Each line holds only the row's own id, name and value; P_MASTER, P_MASTERKEY and
        /// P_ACCESS come from the enclosing batch.
        /// </summary>
        public string id { get; set; }

        public string name { get; set; }

        public string P_ACCESSVAL { get; set; }
    }
}
