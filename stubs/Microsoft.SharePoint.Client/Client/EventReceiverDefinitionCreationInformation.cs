// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class EventReceiverDefinitionCreationInformation : ClientValue
    {
        public EventReceiverType EventType { get; set; }
        public string ReceiverName { get; set; }
        public string ReceiverUrl { get; set; }
        public int SequenceNumber { get; set; }
        public EventReceiverSynchronization Synchronization { get; set; }
    }
}
