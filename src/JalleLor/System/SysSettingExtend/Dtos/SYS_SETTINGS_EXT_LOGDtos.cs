using JalleLor.Core;

namespace JalleLor.System.SysSettingExtend.Dtos
{
    /// <summary>输出DTO：服务配置同步日志</summary>
    public class SYS_SETTINGS_EXT_LOGOutputDto : HT_BASE_OutputDto<string>
    {
        /// <summary>服务配置</summary>
        public string S_ID { get; set; }

        /// <summary>编码</summary>
        public string S_CODE { get; set; }

        /// <summary>名称</summary>
        public string S_DESC { get; set; }

        /// <summary>同步地址</summary>
        public string S_URL { get; set; }

        /// <summary>日志内容</summary>
        public string LOG_TEXT { get; set; }

        /// <summary>结果</summary>
        public string LOG_STATE_CODE { get; set; }
    }
}
