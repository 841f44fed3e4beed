namespace SourceCode.MessageBus.SmartActions
{
    /// <summary>
    /// Finds the user whose shared worklist item a mail answers; null or empty when it has none.
    /// </summary>
    public interface ISharedUserDiscoverer
    {
        string Discover(IMessage message);
    }
}
