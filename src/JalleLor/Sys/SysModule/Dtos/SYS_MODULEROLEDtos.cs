/*
 * Input and output DTOs for a module-role link with an int key; each names the module by string
 * and the role by int.
 */
using JalleLor.Core;

namespace JalleLor.Sys.SysModule.Dtos
{
    /// <summary>输入DTO：模块角色关系</summary>
    public class SYS_MODULEROLEInputDto : HT_BASE_InputDto<int>
    {
        public string MODULEID { get; set; }

        /// <summary>
        /// An int, so an input that omits it carries 0.
        /// </summary>
        public int ROLE_ID { get; set; }

        public string MODULE_TYPE { get; set; }
    }

    /// <summary>输出DTO：模块角色关系</summary>
    public class SYS_MODULEROLEOutputDto : HT_BASE_OutputDto<int>
    {
        public string MODULEID { get; set; }

        public int ROLE_ID { get; set; }

        public string MODULE_TYPE { get; set; }
    }
}
