using JalleLor.Core;

namespace JalleLor.Online.Group.Entities
{
    /// <summary>实体：在线组合报表的图表</summary>
    public class HT_ONLINE_CHART_GROUP_CONLINE : HT_BASE_ENTITY<string>
    {
        /// <summary>组合报表Id</summary>
        public string GROUP_CODE { get; set; }

        /// <summary>图表配置Id</summary>
        public string Chart_Code { get; set; }
    }
}
