// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client
{
    public class EventReceiverDefinitionCollection : ClientObjectCollection<EventReceiverDefinition>
    {
        public EventReceiverDefinitionCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public EventReceiverDefinition Add(EventReceiverDefinitionCreationInformation eventReceiverCreationInformation) => AddItem("Add", eventReceiverCreationInformation);
        public EventReceiverDefinition GetById(Guid eventReceiverId) => Method<EventReceiverDefinition>("GetById", eventReceiverId);
    }
}
