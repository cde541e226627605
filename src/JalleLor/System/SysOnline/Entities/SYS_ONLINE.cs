using JalleLor.Core;

namespace JalleLor.System.SysOnline.Entities
{
    /// <summary>实体：在线用户</summary>
    public class SYS_ONLINE : HT_BASE_ENTITY<string>
    {
        /// <summary>用户</summary>
        public int USER_ID { get; set; }

        /// <summary>机构编码</summary>
        public string ORG_CODE { get; set; }

        /// <summary>机构名称</summary>
        public string ORG_DESC { get; set; }

        /// <summary>令牌名称：RefreshToken_{clientId}</summary>
        public string REFRESH_TOKEN_NAME { get; set; }

        /// <summary>登录时间</summary>
        public DateTime LOGIN_TIME { get; set; }

        /// <summary>当前地址</summary>
        public string CURRENT_URL { get; set; }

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
    }
}
