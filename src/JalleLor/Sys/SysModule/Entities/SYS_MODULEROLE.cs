/*
 * Entity linking one module, by string MODULEID, to one role, by int ROLE_ID, with an int key of
 * its own.
 */
using JalleLor.Core;

namespace JalleLor.Sys.SysModule.Entities
{
    /// <summary>系统管理-模块角色关系</summary>
    public class SYS_MODULEROLE : HT_BASE_ENTITY<int>
    {
        public string MODULEID { get; set; }

        public int ROLE_ID { get; set; }

        public string MODULE_TYPE { get; set; }
    }
}
