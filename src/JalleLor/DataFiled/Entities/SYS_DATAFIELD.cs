using JalleLor.Core;

namespace JalleLor.DataFiled.Entities
{
    /// <summary>系统-数据字典：按编码保存的系统参数</summary>
    public class SYS_DATAFIELD : HT_BASE_ENTITY<string>
    {
        public string F_CODE { get; set; }

        public string F_CURRENT_VALUE { get; set; }
    }
}
