/*
 * Input and output shapes for one field row of a chart, plus a Mapster extension that projects
 * chart field entities onto the output DTO.
 */
using JalleLor.Core;
using JalleLor.Online.Chart.Entities;
using Mapster;

namespace JalleLor.Online.Chart.Dtos
{
    /// <summary>输入DTO：在线图表字段配置</summary>
    public class HT_ONLINE_CHART_CONLINEInputDto : HT_BASE_InputDto<string>
    {
        /// <summary>图表配置Id</summary>
        public string CHART_CODE { get; set; }

        /// <summary>查询条件标识（1：是）</summary>
        public int QUERY_FLAG { get; set; }
    }

    /// <summary>输出DTO：在线图表字段配置</summary>
    public class HT_ONLINE_CHART_CONLINEOutputDto : HT_BASE_OutputDto<string>
    {
        /// <summary>图表配置Id</summary>
        public string CHART_CODE { get; set; }

        /// <summary>查询条件标识（1：是）</summary>
        public int QUERY_FLAG { get; set; }
    }

    /// <summary>
    /// ToOutput keeps the query deferred. The output's CHART_CODE and QUERY_FLAG are filled from
    /// the entity members of the same names.
    /// </summary>
    public static class HT_ONLINE_CHART_CONLINEOutputs
    {
        public static IQueryable<HT_ONLINE_CHART_CONLINEOutputDto> ToOutput(this IQueryable<HT_ONLINE_CHART_CONLINE> source) => source.ProjectToType<HT_ONLINE_CHART_CONLINEOutputDto>();
    }
}
