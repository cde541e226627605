/*
 * Input and output shapes for one user's settings for one message type. Both mirror the ten
 * business fields of the user message configuration entity. The entity's own Id, ordering, memo,
 * audit and deletion columns are not declared here.
 */
using JalleLor.Core;

namespace JalleLor.Messages.Dtos
{
    /// <summary>输入DTO：用户消息配置</summary>
    public class HT_MESSAGE_USER_CONInputDto : HT_BASE_InputDto<string>
    {
        /// <summary>
        /// USERID is a non-nullable int, unlike every other field here. A request that leaves it
        /// out binds to 0, not null.
        /// </summary>
        public int USERID { get; set; }

        public string TYPE_CODE { get; set; }

        /// <summary>
        /// The per-channel flags share their names with those of the message type but are int?. A
        /// choice the user never made therefore stays null, which is distinct from 0.
        /// </summary>
        public int? SMS_FLAG { get; set; }

        public int? APP_FLAG { get; set; }

        public int? EMAIL_FLAG { get; set; }

        public int? WECHART_FLAG { get; set; }

        public int? OTHER_FLAG { get; set; }

        public string MSG_PERIOD { get; set; }

        public string ORG_RANGE_TYPE { get; set; }

        public int? SUBSCRIBE_FLAG { get; set; }
    }

    /// <summary>输出DTO：用户消息配置</summary>
    public class HT_MESSAGE_USER_CONOutputDto : HT_BASE_OutputDto<string>
    {
        public int USERID { get; set; }

        public string TYPE_CODE { get; set; }

        public int? SMS_FLAG { get; set; }

        public int? APP_FLAG { get; set; }

        public int? EMAIL_FLAG { get; set; }

        public int? WECHART_FLAG { get; set; }

        public int? OTHER_FLAG { get; set; }

        public string MSG_PERIOD { get; set; }

        public string ORG_RANGE_TYPE { get; set; }

        public int? SUBSCRIBE_FLAG { get; set; }
    }
}
