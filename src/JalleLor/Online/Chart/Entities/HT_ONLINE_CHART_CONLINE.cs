using JalleLor.Core;

namespace JalleLor.Online.Chart.Entities
{
    /// <summary>实体：在线图表字段配置</summary>
    public class HT_ONLINE_CHART_CONLINE : HT_BASE_ENTITY<string>
    {
        /// <summary>图表配置Id</summary>
        public string CHART_CODE { get; set; }

        /// <summary>查询条件标识（1：是）</summary>
        public int QUERY_FLAG { get; set; }
    }
}
