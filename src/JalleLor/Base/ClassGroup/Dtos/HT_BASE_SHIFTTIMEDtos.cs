/*
 * Input and output shapes of a shift within a shift rule. Start and end are strings in the "hh:mm"
 * form, not time values, and the rule name that the entity gets by join is not carried here.
 */
using JalleLor.Core;

namespace JalleLor.Base.ClassGroup.Dtos
{
    /// <summary>输入DTO：班次信息</summary>
    public class HT_BASE_SHIFTTIMEInputDto : HT_BASE_InputDto<int>
    {
        public int SHIFTRULEID { get; set; }

        public string SHIFTTIME_NAME { get; set; }

        public string SHIFTTIME_START { get; set; }

        public string SHIFTTIME_END { get; set; }
    }

    /// <summary>输出DTO：班次信息</summary>
    public class HT_BASE_SHIFTTIMEOutputDto : HT_BASE_OutputDto<int>
    {
        public int SHIFTRULEID { get; set; }

        public string SHIFTTIME_NAME { get; set; }

        public string SHIFTTIME_START { get; set; }

        public string SHIFTTIME_END { get; set; }
    }
}
