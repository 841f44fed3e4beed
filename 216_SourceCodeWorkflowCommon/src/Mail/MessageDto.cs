using System.Collections.Generic;

namespace SourceCode.Workflow.Common.Mail
{
    /// <summary>
    /// Recipient, body and From properties start null; only ReplyTo and Attachments are created
    /// empty.
    /// </summary>
    public class MessageDto
    {
        /// <summary>
        /// The subject of an email message. 
        /// </summary>
        public string Subject { get; set; }
        /// <summary>
        /// The body of the email message.
        /// </summary>
        public BodyDto Body { get; set; }
        /// <summary>
        /// Represents an email address with a friendly name.
        /// </summary>
        public RecipientDto From { get; set; }
        /// <summary>
        /// Gets a collection of EmailAddress objects that represent the 'To' recipients for the email message.
        /// </summary>
        public List<RecipientDto> ToRecipients { get; set; }
        /// <summary>
        /// Gets a collection of EmailAddress objects that represent the 'CC' recipients for the email message.
        /// </summary>
        public List<RecipientDto> CcRecipients { get; set; }
        /// <summary>
        /// Gets a collection of EmailAddress objects that represent the 'BCC' recipients for the email message.
        /// </summary>
        public List<RecipientDto> BccRecipients { get; set; }
        /// <summary>
        /// High, Normal, Low
        /// </summary>
        public string Importance { get; set; }
        /// <summary>
        /// Gets a collection of EmailAddress objects that should receive replies to the email message.
        /// </summary>
        public List<RecipientDto> ReplyTo { get; set; } = new List<RecipientDto>();
        /// <summary>
        /// Attachments array
        /// </summary>
        public List<Dictionary<string, object>> Attachments { get; set; } = new List<Dictionary<string, object>>();
    }

    /// <summary>
    /// Body of message
    /// </summary>
    public class BodyDto
    {
        /// <summary>
        /// HTML or Text
        /// </summary>
        public string ContentType { get; set; }
        /// <summary>
        /// Content
        /// </summary>
        public string Content { get; set; }
    }

    /// <summary>
    /// Wraps the address in an EmailAddress property, so one recipient is an object holding an
    /// address object.
    /// </summary>
    public class RecipientDto
    {
        /// <summary>
        /// Email address
        /// </summary>
        public EmailAddressDto EmailAddress { get; set; }
    }

    /// <summary>
    /// Address is the mailbox; Name is the friendly display text.
    /// </summary>
    public class EmailAddressDto
    {
        /// <summary>
        /// Email Address
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// Display Name
        /// </summary>
        public string Name { get; set; }
    }
}
