using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SourceCode.SharePoint15.Event.WebService
{
    /// <summary>
    /// The list item of a remote event: its web, list and id, the user, and its values before and
    /// after the change.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Microsoft.SharePoint.Client.EventReceivers", Name = "RemoteItemEventProperties")]
    public class RemoteItemEventProperties
    {
        [DataMember]
        public Dictionary<string, object> AfterProperties { get; set; } = new Dictionary<string, object>();

        [DataMember]
        public Dictionary<string, object> BeforeProperties { get; set; } = new Dictionary<string, object>();

        [DataMember]
        public string AfterUrl { get; set; }

        [DataMember]
        public string BeforeUrl { get; set; }

        [DataMember]
        public string WebUrl { get; set; }

        [DataMember]
        public Guid ListId { get; set; }

        [DataMember]
        public string ListTitle { get; set; }

        [DataMember]
        public int ListItemId { get; set; }

        [DataMember]
        public string UserLoginName { get; set; }
    }
}
