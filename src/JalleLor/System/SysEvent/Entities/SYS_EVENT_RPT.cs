using JalleLor.Core;

namespace JalleLor.System.SysEvent.Entities
{
    /// <summary>实体：模块访问日报</summary>
    public class SYS_EVENT_RPT : HT_BASE_ENTITY<string>
    {
        /// <summary>报表日期</summary>
        public DateTime REPORT_DATE { get; set; }

        /// <summary>一级模块</summary>
        public string MODULE_FIRST_ID { get; set; }

        /// <summary>一级模块名称</summary>
        public string MODULE_FIRST_NAME { get; set; }

        /// <summary>末级模块</summary>
        public string MODULE_LAST_ID { get; set; }

        /// <summary>末级模块名称</summary>
        public string MODULE_LAST_NAME { get; set; }

        /// <summary>访问次数</summary>
        public int TOTAL_NUM_VISIT { get; set; }
    }
}
