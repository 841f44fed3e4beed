// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class EventReceiverDefinition : ClientObject
    {
        public EventReceiverDefinition(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public string ReceiverName => GetProperty<string>(nameof(ReceiverName));
        public string ReceiverUrl => GetProperty<string>(nameof(ReceiverUrl));
        public EventReceiverType EventType => GetProperty<EventReceiverType>(nameof(EventType));
        public void DeleteObject() => DeleteObjectInternal();
    }
}
