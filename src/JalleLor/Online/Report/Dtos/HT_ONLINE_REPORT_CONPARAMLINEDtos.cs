/*
 * Input and output shapes for one SQL parameter of a report, plus a Mapster projection from
 * parameter entities onto the output DTO.
 */
using JalleLor.Core;
using JalleLor.Online.Report.Entities;
using Mapster;

namespace JalleLor.Online.Report.Dtos
{
    /// <summary>输入DTO：在线报表参数配置</summary>
    public class HT_ONLINE_REPORT_CONPARAMLINEInputDto : HT_BASE_InputDto<string>
    {
        public string REPORT_CODE { get; set; }

        /// <summary>
        /// PARAMETER_CODE is the name used inside the report SQL. PARAMETER_VAL keeps the
        /// parameter's default as a string.
        /// </summary>
        public string PARAMETER_CODE { get; set; }

        public string PARAMETER_NAME { get; set; }

        public string PARAMETER_CAPTION { get; set; }

        public string PARAMETER_VAL { get; set; }
    }

    /// <summary>输出DTO：在线报表参数配置</summary>
    public class HT_ONLINE_REPORT_CONPARAMLINEOutputDto : HT_BASE_OutputDto<string>
    {
        public string REPORT_CODE { get; set; }

        public string PARAMETER_CODE { get; set; }

        public string PARAMETER_NAME { get; set; }

        public string PARAMETER_CAPTION { get; set; }

        public string PARAMETER_VAL { get; set; }
    }

    /// <summary>
    /// ToOutput turns an entity query into an output query without running it. Filtering by
    /// REPORT_CODE before the call keeps that filter inside the same database query.
    /// </summary>
    public static class HT_ONLINE_REPORT_CONPARAMLINEOutputs
    {
        public static IQueryable<HT_ONLINE_REPORT_CONPARAMLINEOutputDto> ToOutput(this IQueryable<HT_ONLINE_REPORT_CONPARAMLINE> source) => source.ProjectToType<HT_ONLINE_REPORT_CONPARAMLINEOutputDto>();
    }
}
