using System.Runtime.Serialization;

namespace SourceCode.SharePoint15.Event.WebService
{
    /// <summary>
    /// The event SharePoint posts to a remote event receiver (the data contract of Reference.cs's
    /// services): its type and the item or web it concerns.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Microsoft.SharePoint.Client.EventReceivers", Name = "RemoteEventProperties")]
    public class RemoteEventProperties
    {
        [DataMember]
        public RemoteEventType EventType { get; set; }

        [DataMember]
        public RemoteItemEventProperties ItemEventProperties { get; set; }

        [DataMember]
        public RemoteWebEventProperties WebEventProperties { get; set; }
    }
}
