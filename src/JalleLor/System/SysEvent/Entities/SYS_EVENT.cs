using JalleLor.Core;

namespace JalleLor.System.SysEvent.Entities
{
    /// <summary>实体：访问审计（业务操作日志）</summary>
    public class SYS_EVENT : HT_BASE_ENTITY<string>
    {
        /// <summary>用户</summary>
        public int USER_ID { get; set; }

        /// <summary>用户名</summary>
        public string USER_NAME { get; set; }

        /// <summary>用户昵称</summary>
        public string USER_NICKNAME { get; set; }

        /// <summary>应用</summary>
        public string APPLICATION_ID { get; set; }

        /// <summary>应用名称</summary>
        public string APPLICATION_NAME { get; set; }

        /// <summary>一级模块</summary>
        public string MODULE_FIRST_ID { get; set; }

        /// <summary>一级模块名称</summary>
        public string MODULE_FIRST_NAME { get; set; }

        /// <summary>末级模块</summary>
        public string MODULE_LAST_ID { get; set; }

        /// <summary>末级模块名称</summary>
        public string MODULE_LAST_NAME { get; set; }

        /// <summary>机构编码</summary>
        public string ORG_CODE { get; set; }

        /// <summary>机构名称</summary>
        public string ORG_DESC { get; set; }

        /// <summary>机构层级码</summary>
        public string ORG_CHILD { get; set; }

        /// <summary>客户端IP</summary>
        public string CLIENT_IP { get; set; }

        /// <summary>客户端操作系统</summary>
        public string CLIENT_OS { get; set; }

        /// <summary>客户端浏览器</summary>
        public string CLIENT_BROWSER { get; set; }

        /// <summary>客户端UserAgent</summary>
        public string CLIENT_USERAGENT { get; set; }

        /// <summary>访问时间</summary>
        public DateTime START_TIME { get; set; }

        /// <summary>离开时间</summary>
        public DateTime? END_TIME { get; set; }

        /// <summary>访问日期</summary>
        public DateTime CREATED_DATE { get; set; }
    }
}
