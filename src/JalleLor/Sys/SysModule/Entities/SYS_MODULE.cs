using JalleLor.Core;

namespace JalleLor.Sys.SysModule.Entities
{
    /// <summary>系统模块（菜单）</summary>
    public class SYS_MODULE : HT_BASE_ENTITY<string>
    {
        /// <summary>模块名称</summary>
        public string M_CNAME { get; set; }
    }
}
