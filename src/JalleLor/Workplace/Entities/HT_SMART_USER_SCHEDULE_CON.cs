using JalleLor.Core;

namespace JalleLor.Workplace.Entities
{
    /// <summary>工作台-用户日程</summary>
    public class HT_SMART_USER_SCHEDULE_CON : HT_BASE_ENTITY<string>
    {
        public string TITLE { get; set; }

        /// <summary>日程所属用户的名称</summary>
        public string U_CNAME { get; set; }

        public DateTime? START_DATE { get; set; }

        public bool REMIND_FLAG { get; set; }

        /// <summary>提醒方式：15min, 30min, 1h, 2h, 1d, 2d, 7d，其余为开始时提醒</summary>
        public string REMIND_MODE { get; set; }

        public bool FINISH_FLAG { get; set; }
    }
}
