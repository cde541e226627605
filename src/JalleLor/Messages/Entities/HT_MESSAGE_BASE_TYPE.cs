/*
 * The entity's eighteen columns are exactly those carried by the message-type input and output
 * DTOs, on top of whatever the base entity declares.
 */
using JalleLor.Core;

namespace JalleLor.Messages.Entities
{
    /// <summary>消息管理-消息类型：各发送渠道是否可用及其模板，按 TYPE_PARENT/TYPE_CHILD 成树</summary>
    public class HT_MESSAGE_BASE_TYPE : HT_BASE_ENTITY<string>
    {
        public string TYPE_DESC { get; set; }

        public string TYPE_CAPTION { get; set; }

        /// <summary>
        /// Channel flags are nullable, so a row can leave a channel unset instead of storing 0.
        /// </summary>
        public int? SMS_FLAG { get; set; }

        public int? APP_FLAG { get; set; }

        public int? EMAIL_FLAG { get; set; }

        public int? WECHART_FLAG { get; set; }

        public int? OTHER_FLAG { get; set; }

        public string RELATE_TABLE { get; set; }

        public string RELATE_WHERE { get; set; }

        public string RELATE_MENO { get; set; }

        /// <summary>
        /// Each template column pairs with the flag of the same prefix, giving five flag and
        /// template pairs in all.
        /// </summary>
        public string SMS_TEMPLATE { get; set; }

        public string APP_TEMPLATE { get; set; }

        public string EMAIL_TEMPLATE { get; set; }

        public string WECHART_TEMPLATE { get; set; }

        public string OTHER_TEMPLATE { get; set; }

        public string TYPE_PARENT { get; set; }

        public string TYPE_CHILD { get; set; }

        /// <summary>
        /// TYPE_LEAFFLAG is int?, so a row that never had it set holds null rather than a leaf or
        /// non-leaf value.
        /// </summary>
        public int? TYPE_LEAFFLAG { get; set; }
    }
}
