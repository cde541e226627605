namespace JalleLor.Framework.Message.Data
{
    /// <summary>The kind of a message to send.</summary>
    public enum MessageType
    {
        System,
        Group
    }
}
