/*
 * Input and output shapes of one scheduled work period of a class within a shift. Besides the ids
 * of the shift rule, class and shift time, they carry each one's name, which the entity stores as
 * its own columns rather than reading by join.
 */
using JalleLor.Core;

namespace JalleLor.Base.ClassGroup.Dtos
{
    /// <summary>输入DTO：班组排班</summary>
    public class HT_BASE_SHIFTARRAYInputDto : HT_BASE_InputDto<int>
    {
        public int SHIFTRULEID { get; set; }

        public string SHIFTRULE_NAME { get; set; }

        public int CLASSID { get; set; }

        public string CLASS_NAME { get; set; }

        public int SHIFTTIMEID { get; set; }

        public string SHIFTTIME_NAME { get; set; }

        /// <summary>
        /// WORK_START and WORK_END are full DateTime values, unlike the "hh:mm" strings of a shift
        /// time.
        /// </summary>
        public DateTime WORK_START { get; set; }

        public DateTime WORK_END { get; set; }
    }

    /// <summary>输出DTO：班组排班</summary>
    public class HT_BASE_SHIFTARRAYOutputDto : HT_BASE_OutputDto<int>
    {
        public int SHIFTRULEID { get; set; }

        public string SHIFTRULE_NAME { get; set; }

        public int CLASSID { get; set; }

        public string CLASS_NAME { get; set; }

        public int SHIFTTIMEID { get; set; }

        public string SHIFTTIME_NAME { get; set; }

        public DateTime WORK_START { get; set; }

        public DateTime WORK_END { get; set; }
    }
}
