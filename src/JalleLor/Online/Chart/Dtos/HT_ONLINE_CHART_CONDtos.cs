/*
 * Shapes for a chart's data configuration: a flat input and output, a save input that adds the
 * chart's field rows, and a read output that adds the fields, the query fields and the data for
 * either source type. The ToOutput extension projects a query of chart entities straight onto the
 * flat output DTO.
 */
using JalleLor.Core;
using JalleLor.Online.Chart.Entities;
using Mapster;
using Newtonsoft.Json.Linq;

namespace JalleLor.Online.Chart.Dtos
{
    /// <summary>输入DTO：在线图表数据配置</summary>
    public class HT_ONLINE_CHART_CONInputDto : HT_BASE_InputDto<string>
    {
        /// <summary>数据来源类型：SQL 或 JSON</summary>
        public string CHART_SOURCETYPE { get; set; }

        /// <summary>数据SQL或JSON数据</summary>
        public string CHART_DATASQL { get; set; }
    }

    /// <summary>输出DTO：在线图表数据配置</summary>
    public class HT_ONLINE_CHART_CONOutputDto : HT_BASE_OutputDto<string>
    {
        /// <summary>数据来源类型：SQL 或 JSON</summary>
        public string CHART_SOURCETYPE { get; set; }

        /// <summary>数据SQL或JSON数据</summary>
        public string CHART_DATASQL { get; set; }
    }

    /// <summary>输入DTO：在线图表数据配置及其字段</summary>
    public class HtOnlineChartConInputDto : HT_ONLINE_CHART_CONInputDto
    {
        /// <summary>
        /// items holds the field rows saved together with the chart. Each row names its chart
        /// configuration through CHART_CODE.
        /// </summary>
        public List<HT_ONLINE_CHART_CONLINEInputDto> items { get; set; }
    }

    /// <summary>输出DTO：在线图表配置、字段、查询字段及数据</summary>
    public class HtOnlineChartConOutputDto : HT_ONLINE_CHART_CONOutputDto
    {
        /// <summary>
        /// columnsInfo and searchInfo use the same row type. searchInfo holds the rows for fields
        /// used as query conditions.
        /// </summary>
        public List<HT_ONLINE_CHART_CONLINEOutputDto> columnsInfo { get; set; }

        public List<HT_ONLINE_CHART_CONLINEOutputDto> searchInfo { get; set; }

        /// <summary>SQL数据源查得的数据</summary>
        public List<dynamic> datas { get; set; }

        /// <summary>JSON数据源的数据</summary>
        public JArray items { get; set; }
    }

    /// <summary>
    /// Mapster's ProjectToType builds the projection into the query, so nothing runs until the
    /// result is enumerated. Members are matched by name, and the lists of the read output are not
    /// filled.
    /// </summary>
    public static class HT_ONLINE_CHART_CONOutputs
    {
        public static IQueryable<HT_ONLINE_CHART_CONOutputDto> ToOutput(this IQueryable<HT_ONLINE_CHART_CON> source) => source.ProjectToType<HT_ONLINE_CHART_CONOutputDto>();
    }
}
