using JalleLor.Core;

namespace JalleLor.Sys.SysModule.Entities
{
    /// <summary>系统管理-模块按钮</summary>
    public class SYS_MODULEBUTTON : HT_BASE_ENTITY<int>
    {
    }
}
