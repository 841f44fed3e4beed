using System.Runtime.Serialization;

namespace SourceCode.SharePoint15.Event.WebService
{
    /// <summary>
    /// The web of a remote web event (provisioned, moved, deleted).
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Microsoft.SharePoint.Client.EventReceivers", Name = "RemoteWebEventProperties")]
    public class RemoteWebEventProperties
    {
        [DataMember]
        public string FullUrl { get; set; }
    }
}
