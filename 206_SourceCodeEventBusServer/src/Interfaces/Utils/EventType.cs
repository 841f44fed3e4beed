namespace SourceCode.EventBus.Interfaces.Utils
{
    /// <summary>
    /// The custom event types whose action is the mail policy (the default event, a worklist
    /// notification and a user defined notification): their empty "from" is the configured
    /// sender.
    /// </summary>
    public enum EventType
    {
        Microsoft_Exchange = 1,
        Email_SMTP = 2,
        Lotus_Notes = 3
    }
}
