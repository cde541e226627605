namespace JalleLor.Framework.Message.Events
{
    /// <summary>A message to queue for a user, about a row of some entity.</summary>
    public class MessageQueueEventData
    {
        public string ForeignId { get; set; }

        public Type RelateEntity { get; set; }

        public string TypeName { get; set; }

        public string MessageTitle { get; set; }

        public string Message { get; set; }

        public string[] MessageDatas { get; set; }

        public DateTime MessageDate { get; set; }

        public int? MessageUserId { get; set; }
    }
}
