using JalleLor.Core;

namespace JalleLor.Report.Entities
{
    /// <summary>实体：报表模板</summary>
    public class HT_REPORT_TEMPLATE : HT_BASE_ENTITY<string>
    {
        /// <summary>报表名称</summary>
        public string TEMPLATE_DESC { get; set; }

        /// <summary>模板文件</summary>
        public string TEMPLATE_PATH { get; set; }

        /// <summary>报表参数</summary>
        public string REPORT_PARA { get; set; }
    }
}
