using JalleLor.Core;

namespace JalleLor.DataFiled.Entities
{
    /// <summary>系统管理-分类字典</summary>
    public class SYS_TREEFIELD : HT_BASE_ENTITY<string>
    {
    }
}
