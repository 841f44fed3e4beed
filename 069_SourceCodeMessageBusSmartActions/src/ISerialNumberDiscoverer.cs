namespace SourceCode.MessageBus.SmartActions
{
    /// <summary>
    /// Finds the serial number of the worklist item a mail answers; null or empty when it has none.
    /// </summary>
    public interface ISerialNumberDiscoverer
    {
        string Discover(IMessage message);
    }
}
