using JalleLor.Core;

namespace JalleLor.System.SysOnline.Entities
{
    /// <summary>实体：工厂登录日报</summary>
    public class SYS_ONLINE_RPT : HT_BASE_ENTITY<string>
    {
        /// <summary>报表日期</summary>
        public DateTime REPORT_DATE { get; set; }

        /// <summary>工厂编码</summary>
        public string ORG_FACTORY_CODE { get; set; }

        /// <summary>工厂名称</summary>
        public string ORG_FACTORY_DESC { get; set; }

        /// <summary>用户数</summary>
        public int TOTAL_NUM_USER { get; set; }

        /// <summary>登录次数</summary>
        public int TOTAL_NUM_LOGIN { get; set; }

        /// <summary>登录用户数</summary>
        public int TOTAL_NUM_USER_LOGIN { get; set; }
    }
}
