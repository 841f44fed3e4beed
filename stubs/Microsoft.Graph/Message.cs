// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System.Collections.Generic;

namespace Microsoft.Graph
{
    /// <summary>
    /// A mail message, sent as the service's JSON (camel-case names; unset members left out).
    /// </summary>
    public class Message
    {
        public string Id { get; set; }

        public string Subject { get; set; }

        public Recipient From { get; set; }

        public IEnumerable<Recipient> ToRecipients { get; set; }

        public IEnumerable<Recipient> CcRecipients { get; set; }

        public IEnumerable<Recipient> BccRecipients { get; set; }

        public ItemBody Body { get; set; }

        public MessageAttachmentsCollectionPage Attachments { get; set; }

        public Importance? Importance { get; set; }
    }
}
