using JalleLor.Core;

namespace JalleLor.Sys.SysApplication.Entities
{
    /// <summary>系统管理-应用</summary>
    public class SYS_APPLICATIONS : HT_BASE_ENTITY<string>
    {
    }
}
