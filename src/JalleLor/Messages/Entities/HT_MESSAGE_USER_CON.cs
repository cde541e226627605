/*
 * This entity implements the base entity interface and the soft-delete interface directly instead
 * of deriving from the base entity. It therefore declares its own key, ordering, memo, audit and
 * deletion columns.
 */
using JalleLor.Core;

namespace JalleLor.Messages.Entities
{
    /// <summary>
    /// 消息管理-用户消息配置：一个用户对一个消息类型（TYPE_CODE）的接收设置。它的列都可为空，
    /// 因为用户配置按消息类型左连接读出，没有配置的类型也占一行。
    /// </summary>
    public class HT_MESSAGE_USER_CON : IHT_BASE_ENTITY<string>, ISoftDeletable
    {
        /// <summary>
        /// Id is a string, matching the type argument given to IHT_BASE_ENTITY.
        /// </summary>
        public string Id { get; set; }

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

        /// <summary>
        /// Stop_Flag, Show_Order, Memo_Text and all the audit columns below are nullable, so a row
        /// built from a type with no user setting can leave them empty.
        /// </summary>
        public int? Stop_Flag { get; set; }

        public decimal? Show_Order { get; set; }

        public string Memo_Text { get; set; }

        public int? CreatedId { get; set; }

        public string CreatedUser { get; set; }

        public DateTime? CreatedTime { get; set; }

        public int? LastUpdaterId { get; set; }

        public string LastUpdatedUser { get; set; }

        public DateTime? LastUpdatedTime { get; set; }

        /// <summary>
        /// DeletedTime is the only deletion field this type declares next to ISoftDeletable.
        /// </summary>
        public DateTime? DeletedTime { get; set; }
    }
}
