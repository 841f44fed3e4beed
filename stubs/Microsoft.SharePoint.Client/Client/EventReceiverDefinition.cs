// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client
{
    public class EventReceiverDefinition : ClientObject
    {
        public EventReceiverDefinition(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public string ReceiverName => GetProperty<string>(nameof(ReceiverName));
        public Guid ReceiverId => GetProperty<Guid>(nameof(ReceiverId));
        public int SequenceNumber => GetProperty<int>(nameof(SequenceNumber));
        public EventReceiverSynchronization Synchronization => GetProperty<EventReceiverSynchronization>(nameof(Synchronization));
        public string ReceiverUrl => GetProperty<string>(nameof(ReceiverUrl));
        public EventReceiverType EventType => GetProperty<EventReceiverType>(nameof(EventType));
        public void DeleteObject() => DeleteObjectInternal();
    }
}
