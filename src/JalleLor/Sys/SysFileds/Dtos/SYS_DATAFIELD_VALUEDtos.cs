/*
 * Input and output DTOs for a data-dictionary value; both add FIELDID and F_CODE, as strings, to a
 * base DTO with a string key.
 */
using JalleLor.Core;

namespace JalleLor.Sys.SysFileds.Dtos
{
    /// <summary>输入DTO：数据字典的值</summary>
    public class SYS_DATAFIELD_VALUEInputDto : HT_BASE_InputDto<string>
    {
        public string FIELDID { get; set; }

        public string F_CODE { get; set; }
    }

    /// <summary>输出DTO：数据字典的值</summary>
    public class SYS_DATAFIELD_VALUEOutputDto : HT_BASE_OutputDto<string>
    {
        public string FIELDID { get; set; }

        public string F_CODE { get; set; }
    }
}
