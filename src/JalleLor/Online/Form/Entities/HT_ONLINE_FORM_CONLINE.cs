using JalleLor.Core;

namespace JalleLor.Online.Form.Entities
{
    /// <summary>实体：在线表单字段配置</summary>
    public class HT_ONLINE_FORM_CONLINE : HT_BASE_ENTITY<string>
    {
        /// <summary>表单配置Id</summary>
        public string FORM_CODE { get; set; }

        /// <summary>字段（数据表的列）</summary>
        public string COLUMN_CODE { get; set; }

        /// <summary>字段名称</summary>
        public string COLUMN_NAME { get; set; }

        /// <summary>字段标题</summary>
        public string COLUMN_CAPTION { get; set; }

        /// <summary>字段类型：String、Date、Boolean、Long、Integer</summary>
        public string COLUMN_TYPE { get; set; }

        /// <summary>字段长度</summary>
        public int COLUMN_LENGTH { get; set; }

        /// <summary>小数位数</summary>
        public int? COLUMN_DIGITS { get; set; }

        /// <summary>默认值</summary>
        public string DEFAULT_VAL { get; set; }

        /// <summary>字段值</summary>
        public string COLUMN_VAL { get; set; }

        /// <summary>主键标识（1：是）</summary>
        public int KEY_FLAG { get; set; }

        /// <summary>可空标识（1：是）</summary>
        public int NULL_FLAG { get; set; }

        /// <summary>列表显示标识（1：是）</summary>
        public int GRID_DISPLAY_FLAG { get; set; }

        /// <summary>表单显示标识（1：是）</summary>
        public int FORM_DISPLAY_FLAG { get; set; }

        /// <summary>查询条件标识（1：是）</summary>
        public int SEARCH_QUERY_FLAG { get; set; }
    }
}
