/*
 * Stored work period of a class in a shift. The rule, class and shift-time names are ordinary
 * columns saved with the row, so they keep the values given when the row was written.
 */
using JalleLor.Core;

namespace JalleLor.Base.ClassGroup.Entities
{
    /// <summary>工厂模型-班组排班：某班组在某班次的一个工作时段</summary>
    public class HT_BASE_SHIFTARRAY : HT_BASE_ENTITY<int>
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
