/*
 * Shapes for a combined report: a flat input and output with only the base DTO fields, a save
 * input that adds the report's chart rows, and a read output that returns those rows as
 * columnsInfo.
 */
using JalleLor.Core;

namespace JalleLor.Online.Group.Dtos
{
    /// <summary>输入DTO：在线组合报表配置</summary>
    public class HT_ONLINE_CHART_GROUP_CONInputDto : HT_BASE_InputDto<string>
    {
    }

    /// <summary>输出DTO：在线组合报表配置</summary>
    public class HT_ONLINE_CHART_GROUP_CONOutputDto : HT_BASE_OutputDto<string>
    {
    }

    /// <summary>输入DTO：在线组合报表配置及其图表</summary>
    public class HtOnlineChartGroupConInputDto : HT_ONLINE_CHART_GROUP_CONInputDto
    {
        /// <summary>
        /// Each item links this group through GROUP_CODE to one chart through Chart_Code.
        /// </summary>
        public List<HT_ONLINE_CHART_GROUP_CONLINEInputDto> items { get; set; }
    }

    /// <summary>输出DTO：在线组合报表配置及其图表</summary>
    public class HtOnlineChartGroupConOutputDto : HT_ONLINE_CHART_GROUP_CONOutputDto
    {
        /// <summary>
        /// These output rows also carry Chart, holding that chart's own configuration and data.
        /// </summary>
        public List<HT_ONLINE_CHART_GROUP_CONLINEOutputDto> columnsInfo { get; set; }
    }
}
