using JalleLor.Framework.Message.Data;

namespace JalleLor.Framework.Message.Events
{
    /// <summary>A message to send to an address (mail or instant message), about a row of some entity.</summary>
    public class MessageSendEventData
    {
        public string ForeignId { get; set; }

        public MessageType MessageType { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }

        public string MessageAddress { get; set; }
    }
}
