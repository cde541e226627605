using JalleLor.Core;

namespace JalleLor.System.SysSetting.Dtos
{
    /// <summary>输入DTO：系统参数配置</summary>
    public class SYS_SETTINGSInputDto<T> : HT_BASE_InputDto<string>
    {
        /// <summary>配置编码</summary>
        public string S_CODE { get; set; }

        /// <summary>配置内容</summary>
        public T S_VAL { get; set; }
    }

    /// <summary>输出DTO：系统参数配置</summary>
    public class SYS_SETTINGSOutputDto<T> : HT_BASE_OutputDto<string>
    {
        /// <summary>配置编码</summary>
        public string S_CODE { get; set; }

        /// <summary>配置内容</summary>
        public T S_VAL { get; set; }
    }
}
