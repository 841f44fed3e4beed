using System.Runtime.Serialization;

namespace SourceCode.SharePoint15.Event.WebService
{
    /// <summary>
    /// The answer to a two-way remote event; an empty result lets SharePoint go on.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Microsoft.SharePoint.Client.EventReceivers", Name = "SPRemoteEventResult")]
    public class SPRemoteEventResult
    {
        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
