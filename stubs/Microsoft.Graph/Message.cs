// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System;
using System.Collections.Generic;

namespace Microsoft.Graph
{
    /// <summary>
    /// InternetMessageId and Flag of the Graph Message are absent here.
    /// </summary>
    public class Message : OutlookItem
    {
        public string Subject { get; set; }

        public Recipient From { get; set; }

        public IEnumerable<Recipient> ToRecipients { get; set; }

        public IEnumerable<Recipient> CcRecipients { get; set; }

        public IEnumerable<Recipient> BccRecipients { get; set; }

        public IEnumerable<Recipient> ReplyTo { get; set; }

        public ItemBody Body { get; set; }

        public string BodyPreview { get; set; }

        public MessageAttachmentsCollectionPage Attachments { get; set; }

        public Importance? Importance { get; set; }

        public DateTimeOffset? ReceivedDateTime { get; set; }

        public DateTimeOffset? SentDateTime { get; set; }

        public bool? HasAttachments { get; set; }

        public bool? IsRead { get; set; }

        public bool? IsDraft { get; set; }

        public string ConversationId { get; set; }

        public string ParentFolderId { get; set; }

        public MessageSingleValueExtendedPropertiesCollectionPage SingleValueExtendedProperties { get; set; }
    }
}
