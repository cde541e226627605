/*
 * Input and output shapes for one report field, carrying the six members of the report field
 * entity, plus a Mapster projection from those entities onto the output.
 */
using JalleLor.Core;
using JalleLor.Online.Report.Entities;
using Mapster;

namespace JalleLor.Online.Report.Dtos
{
    /// <summary>输入DTO：在线报表字段配置</summary>
    public class HT_ONLINE_REPORT_CONLINEInputDto : HT_BASE_InputDto<string>
    {
        public string REPORT_CODE { get; set; }

        public string COLUMN_CODE { get; set; }

        public string COLUMN_NAME { get; set; }

        public string COLUMN_CAPTION { get; set; }

        public string COLUMN_TYPE { get; set; }

        /// <summary>
        /// QUERY_FLAG is a non-nullable int. A request without it binds to 0, which is not the 1
        /// that marks a query condition.
        /// </summary>
        public int QUERY_FLAG { get; set; }
    }

    /// <summary>输出DTO：在线报表字段配置</summary>
    public class HT_ONLINE_REPORT_CONLINEOutputDto : HT_BASE_OutputDto<string>
    {
        public string REPORT_CODE { get; set; }

        public string COLUMN_CODE { get; set; }

        public string COLUMN_NAME { get; set; }

        public string COLUMN_CAPTION { get; set; }

        public string COLUMN_TYPE { get; set; }

        public int QUERY_FLAG { get; set; }
    }

    /// <summary>
    /// Members map by matching names, so REPORT_CODE through QUERY_FLAG reach the output without
    /// extra configuration. Renaming a member on only one side leaves that output member unfilled.
    /// </summary>
    public static class HT_ONLINE_REPORT_CONLINEOutputs
    {
        public static IQueryable<HT_ONLINE_REPORT_CONLINEOutputDto> ToOutput(this IQueryable<HT_ONLINE_REPORT_CONLINE> source) => source.ProjectToType<HT_ONLINE_REPORT_CONLINEOutputDto>();
    }
}
