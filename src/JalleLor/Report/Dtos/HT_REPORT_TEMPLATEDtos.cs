using JalleLor.Core;

namespace JalleLor.Report.Dtos
{
    /// <summary>输入DTO：报表模板</summary>
    public class HT_REPORT_TEMPLATEInputDto : HT_BASE_InputDto<string>
    {
        /// <summary>报表名称</summary>
        public string TEMPLATE_DESC { get; set; }

        /// <summary>模板文件</summary>
        public string TEMPLATE_PATH { get; set; }
    }

    /// <summary>输出DTO：报表模板</summary>
    public class HT_REPORT_TEMPLATEOutputDto : HT_BASE_OutputDto<string>
    {
        /// <summary>报表名称</summary>
        public string TEMPLATE_DESC { get; set; }

        /// <summary>模板文件</summary>
        public string TEMPLATE_PATH { get; set; }

        /// <summary>报表参数</summary>
        public string REPORT_PARA { get; set; }
    }
}
