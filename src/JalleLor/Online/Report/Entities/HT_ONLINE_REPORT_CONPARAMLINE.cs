using JalleLor.Core;

namespace JalleLor.Online.Report.Entities
{
    /// <summary>实体：在线报表参数配置</summary>
    public class HT_ONLINE_REPORT_CONPARAMLINE : HT_BASE_ENTITY<string>
    {
        /// <summary>报表配置Id</summary>
        public string REPORT_CODE { get; set; }

        /// <summary>参数（SQL参数名）</summary>
        public string PARAMETER_CODE { get; set; }

        /// <summary>参数名称</summary>
        public string PARAMETER_NAME { get; set; }

        /// <summary>参数标题</summary>
        public string PARAMETER_CAPTION { get; set; }

        /// <summary>参数默认值</summary>
        public string PARAMETER_VAL { get; set; }
    }
}
