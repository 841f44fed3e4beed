namespace SourceCode.MessageBus.SmartActions
{
    /// <summary>
    /// A handler of smart action mail, called with the worklist item the mail names already open.
    /// Export it with MessageListenerExport(typeof(ISmartActionListener)) and a priority.
    /// </summary>
    public interface ISmartActionListener
    {
        ContinuationAction MessageReceived(SmartActionEventContext context);
    }
}
