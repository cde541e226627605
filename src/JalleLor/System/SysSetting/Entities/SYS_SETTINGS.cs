using JalleLor.Core;

namespace JalleLor.System.SysSetting.Entities
{
    /// <summary>实体：系统参数配置</summary>
    public class SYS_SETTINGS : HT_BASE_ENTITY<string>
    {
        /// <summary>配置编码</summary>
        public string S_CODE { get; set; }

        /// <summary>配置内容</summary>
        public byte[] S_VAL { get; set; }
    }
}
