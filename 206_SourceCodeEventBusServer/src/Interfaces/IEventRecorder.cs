namespace SourceCode.EventBus.Interfaces
{
    /// <summary>
    /// A recorder the event bus server starts after its queue, one per eventrecorders entry.
    /// </summary>
    public interface IEventRecorder
    {
        void Start();
    }
}
