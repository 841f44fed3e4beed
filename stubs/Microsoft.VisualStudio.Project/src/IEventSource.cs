// Stand-in for the managed package framework's event source: told when a sink of the event interface connects or goes.
namespace Microsoft.VisualStudio.Project
{
    public interface IEventSource<SinkType> where SinkType : class
    {
        void OnSinkAdded(SinkType sink);
        void OnSinkRemoved(SinkType sink);
    }
}
