namespace SourceCode.MessageBus.SmartActions
{
    /// <summary>
    /// How the smart action user was addressed: replied to, written to directly, or copied.
    /// </summary>
    public enum MessageAction
    {
        Unknown,
        Reply,
        Directed,
        Forward,
    }
}
