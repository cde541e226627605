/*
 * Input and output shapes of a schedule entry with identical fields: a title, U_CNAME, optional
 * start and end dates, and repeat, remind and finish flags with their mode strings.
 */
using JalleLor.Core;

namespace JalleLor.Workplace.Dtos
{
    public class HT_SMART_USER_SCHEDULE_CONInputDto : HT_BASE_InputDto<string>
    {
        public string TITLE { get; set; }

        public string U_CNAME { get; set; }

        /// <summary>
        /// Both dates are nullable, and nothing here requires END_DATE to fall after START_DATE.
        /// </summary>
        public DateTime? START_DATE { get; set; }

        public DateTime? END_DATE { get; set; }

        /// <summary>
        /// The bool flags default to false when a client leaves them out, whatever the matching
        /// mode string holds.
        /// </summary>
        public bool REPEAT_FLAG { get; set; }

        public string REPEAT_MODE { get; set; }

        public string REPEAT_CONID { get; set; }

        public bool REMIND_FLAG { get; set; }

        public string REMIND_MODE { get; set; }

        public bool FINISH_FLAG { get; set; }
    }

    public class HT_SMART_USER_SCHEDULE_CONOutputDto : HT_BASE_OutputDto<string>
    {
        public string TITLE { get; set; }

        public string U_CNAME { get; set; }

        public DateTime? START_DATE { get; set; }

        public DateTime? END_DATE { get; set; }

        public bool REPEAT_FLAG { get; set; }

        public string REPEAT_MODE { get; set; }

        public string REPEAT_CONID { get; set; }

        public bool REMIND_FLAG { get; set; }

        public string REMIND_MODE { get; set; }

        public bool FINISH_FLAG { get; set; }
    }
}
