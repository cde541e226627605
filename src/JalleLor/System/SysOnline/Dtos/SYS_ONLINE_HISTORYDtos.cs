using JalleLor.Core;

namespace JalleLor.System.SysOnline.Dtos
{
    /// <summary>输入DTO：用户登录历史</summary>
    public class SYS_ONLINE_HISTORYInputDto : HT_BASE_InputDto<string>
    {
    }

    /// <summary>输出DTO：用户登录历史</summary>
    public class SYS_ONLINE_HISTORYOutputDto : HT_BASE_OutputDto<string>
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

        /// <summary>登录日期</summary>
        public DateTime LOGIN_DATE { get; set; }
    }
}
