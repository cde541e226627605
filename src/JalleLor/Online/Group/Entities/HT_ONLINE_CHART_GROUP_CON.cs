using JalleLor.Core;

namespace JalleLor.Online.Group.Entities
{
    /// <summary>实体：在线组合报表配置</summary>
    public class HT_ONLINE_CHART_GROUP_CON : HT_BASE_ENTITY<string>
    {
    }
}
