using JalleLor.Core;

namespace JalleLor.Online.Chart.Entities
{
    /// <summary>实体：在线图表数据配置</summary>
    public class HT_ONLINE_CHART_CON : HT_BASE_ENTITY<string>
    {
        /// <summary>数据来源类型：SQL 或 JSON</summary>
        public string CHART_SOURCETYPE { get; set; }

        /// <summary>数据SQL或JSON数据</summary>
        public string CHART_DATASQL { get; set; }
    }
}
