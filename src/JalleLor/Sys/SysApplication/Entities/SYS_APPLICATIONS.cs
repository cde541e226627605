using JalleLor.Core;

namespace JalleLor.Sys.SysApplication.Entities
{
    /// <summary>系统应用</summary>
    public class SYS_APPLICATIONS : HT_BASE_ENTITY<string>
    {
        /// <summary>应用名称</summary>
        public string APPLICATION_NAME { get; set; }
    }
}
