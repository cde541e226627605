using JalleLor.Core;

namespace JalleLor.System.SysSettingExtend.Entities
{
    /// <summary>实体：服务配置（子服务）</summary>
    public class SYS_SETTINGS_EXT_CON : HT_BASE_ENTITY<string>
    {
        /// <summary>分组</summary>
        public string S_GROUP_CODE { get; set; }

        /// <summary>编码</summary>
        public string S_CODE { get; set; }

        /// <summary>名称</summary>
        public string S_DESC { get; set; }

        /// <summary>服务地址，以/结尾</summary>
        public string S_URL { get; set; }

        /// <summary>配置接收路由</summary>
        public string S_ROUTE { get; set; }

        /// <summary>主机</summary>
        public string S_HOST { get; set; }

        /// <summary>端口</summary>
        public int S_PORT { get; set; }

        /// <summary>配置内容</summary>
        public byte[] S_VAL { get; set; }

        /// <summary>分组默认</summary>
        public int DEFAULT_FLAG { get; set; }

        /// <summary>同步数据库配置</summary>
        public int DATABASE_FLAG { get; set; }

        /// <summary>同步Redis配置</summary>
        public int REDIS_FLAG { get; set; }

        /// <summary>同步邮件配置</summary>
        public int EMAIL_FLAG { get; set; }

        /// <summary>已同步</summary>
        public int SYNC_FLAG { get; set; }

        /// <summary>同步时间</summary>
        public DateTime? SYNC_DATE { get; set; }

        /// <summary>同步结果</summary>
        public string SYNC_STATE_CODE { get; set; }
    }
}
