/*
 * Holds one user's calendar entry under a string key: a title, optional start and end times,
 * repeat and reminder settings with their modes, and a finished flag.
 */
using JalleLor.Core;

namespace JalleLor.Workplace.Entities
{
    /// <summary>工作台-用户日程</summary>
    public class HT_SMART_USER_SCHEDULE_CON : HT_BASE_ENTITY<string>
    {
        public string TITLE { get; set; }

        /// <summary>日程所属用户的名称</summary>
        public string U_CNAME { get; set; }

        /// <summary>
        /// Nullable, like END_DATE, so an entry can be stored without a start or end time.
        /// </summary>
        public DateTime? START_DATE { get; set; }

        public DateTime? END_DATE { get; set; }

        public bool REPEAT_FLAG { get; set; }

        /// <summary>重复方式：d 每天，wd 工作日，w 每周，m 每月，y 每年</summary>
        public string REPEAT_MODE { get; set; }

        /// <summary>重复组编号：同一重复事件的各条日程相同</summary>
        public string REPEAT_CONID { get; set; }

        public bool REMIND_FLAG { get; set; }

        /// <summary>提醒方式：15min, 30min, 1h, 2h, 1d, 2d, 7d，其余为开始时提醒</summary>
        public string REMIND_MODE { get; set; }

        public bool FINISH_FLAG { get; set; }
    }
}
