using JalleLor.Core;

namespace JalleLor.Online.Report.Entities
{
    /// <summary>实体：在线报表数据配置</summary>
    public class HT_ONLINE_REPORT_CON : HT_BASE_ENTITY<string>
    {
        /// <summary>报表数据SQL</summary>
        public string REPORT_DATASQL { get; set; }
    }
}
