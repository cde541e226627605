using JalleLor.Core;

namespace JalleLor.Online.Report.Entities
{
    /// <summary>实体：在线报表字段配置</summary>
    public class HT_ONLINE_REPORT_CONLINE : HT_BASE_ENTITY<string>
    {
        /// <summary>报表配置Id</summary>
        public string REPORT_CODE { get; set; }

        /// <summary>字段（SQL的列）</summary>
        public string COLUMN_CODE { get; set; }

        /// <summary>字段名称</summary>
        public string COLUMN_NAME { get; set; }

        /// <summary>字段标题</summary>
        public string COLUMN_CAPTION { get; set; }

        /// <summary>字段类型</summary>
        public string COLUMN_TYPE { get; set; }

        /// <summary>查询条件标识（1：是）</summary>
        public int QUERY_FLAG { get; set; }
    }
}
