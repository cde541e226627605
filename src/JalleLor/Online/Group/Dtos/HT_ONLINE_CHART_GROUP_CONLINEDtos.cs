using JalleLor.Core;
using JalleLor.Online.Chart.Dtos;

namespace JalleLor.Online.Group.Dtos
{
    /// <summary>输入DTO：在线组合报表的图表</summary>
    public class HT_ONLINE_CHART_GROUP_CONLINEInputDto : HT_BASE_InputDto<string>
    {
        /// <summary>组合报表Id</summary>
        public string GROUP_CODE { get; set; }

        /// <summary>图表配置Id</summary>
        public string Chart_Code { get; set; }
    }

    /// <summary>输出DTO：在线组合报表的图表</summary>
    public class HT_ONLINE_CHART_GROUP_CONLINEOutputDto : HT_BASE_OutputDto<string>
    {
        /// <summary>组合报表Id</summary>
        public string GROUP_CODE { get; set; }

        /// <summary>图表配置Id</summary>
        public string Chart_Code { get; set; }

        /// <summary>图表的配置及数据</summary>
        public HtOnlineChartConOutputDto Chart { get; set; }
    }
}
