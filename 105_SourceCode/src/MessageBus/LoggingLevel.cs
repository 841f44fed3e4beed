namespace SourceCode.MessageBus
{
    /// <summary>
    /// Message ids that destinations log under, by level.
    /// </summary>
    public static class LoggingLevel
    {
        public const int Error = MessageBusMessages.ERROR;
    }
}
