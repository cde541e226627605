using JalleLor.Core;

namespace JalleLor.Workplace.Entities
{
    /// <summary>工作台-我的菜单</summary>
    public class HT_SMART_USER_MODULE_CON : HT_BASE_ENTITY<string>
    {
    }
}
