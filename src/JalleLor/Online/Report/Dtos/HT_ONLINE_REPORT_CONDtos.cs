/*
 * Shapes for an online report: a flat input and output holding the report SQL, a save input that
 * adds the field and parameter rows, a read output that splits the fields into all and query lists
 * beside the parameters, and a Mapster projection from report entities to the flat output.
 */
using JalleLor.Core;
using JalleLor.Online.Report.Entities;
using Mapster;

namespace JalleLor.Online.Report.Dtos
{
    /// <summary>输入DTO：在线报表数据配置</summary>
    public class HT_ONLINE_REPORT_CONInputDto : HT_BASE_InputDto<string>
    {
        /// <summary>报表数据SQL</summary>
        public string REPORT_DATASQL { get; set; }
    }

    /// <summary>输出DTO：在线报表数据配置</summary>
    public class HT_ONLINE_REPORT_CONOutputDto : HT_BASE_OutputDto<string>
    {
        /// <summary>报表数据SQL</summary>
        public string REPORT_DATASQL { get; set; }
    }

    /// <summary>输入DTO：在线报表数据配置及其字段和参数</summary>
    public class HtOnlineReportConInputDto : HT_ONLINE_REPORT_CONInputDto
    {
        /// <summary>
        /// lineItems and paramItems are saved together with the report. Each row points back to it
        /// through REPORT_CODE.
        /// </summary>
        public List<HT_ONLINE_REPORT_CONLINEInputDto> lineItems { get; set; }

        public List<HT_ONLINE_REPORT_CONPARAMLINEInputDto> paramItems { get; set; }
    }

    /// <summary>输出DTO：在线报表配置，及其字段、查询字段和参数</summary>
    public class HtOnlineReportConOutputDto : HT_ONLINE_REPORT_CONOutputDto
    {
        /// <summary>
        /// columnsInfo holds every field row, and searchInfo holds the rows used as query
        /// conditions.
        /// </summary>
        public List<HT_ONLINE_REPORT_CONLINEOutputDto> columnsInfo { get; set; }

        public List<HT_ONLINE_REPORT_CONLINEOutputDto> searchInfo { get; set; }

        public List<HT_ONLINE_REPORT_CONPARAMLINEOutputDto> paramsInfo { get; set; }
    }

    /// <summary>
    /// ToOutput projects only the flat fields, so the three lists of the read output stay unfilled.
    /// The query runs only when it is enumerated.
    /// </summary>
    public static class HT_ONLINE_REPORT_CONOutputs
    {
        public static IQueryable<HT_ONLINE_REPORT_CONOutputDto> ToOutput(this IQueryable<HT_ONLINE_REPORT_CON> source) => source.ProjectToType<HT_ONLINE_REPORT_CONOutputDto>();
    }
}
