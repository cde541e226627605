using JalleLor.Core;

namespace JalleLor.Sys.Button.Entities
{
    /// <summary>实体：按钮基础表</summary>
    public class SYS_BASE_BUTTON : HT_BASE_ENTITY<int>
    {
    }
}
