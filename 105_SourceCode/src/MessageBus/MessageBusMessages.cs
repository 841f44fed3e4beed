namespace SourceCode.MessageBus
{
    /// <summary>
    /// Message ids that destinations log under.
    /// </summary>
    public static class MessageBusMessages
    {
        public const int ERROR = 61020;
    }
}
