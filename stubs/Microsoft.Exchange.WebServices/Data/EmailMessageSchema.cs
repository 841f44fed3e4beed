// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>The properties of the EmailMessage element, in the order the service writes them.</summary>
    public class EmailMessageSchema : ItemSchema
    {
        public static readonly PropertyDefinition ToRecipients = new PropertyDefinition("ToRecipients", "message:ToRecipients", typeof(EmailAddressCollection));
        public static readonly PropertyDefinition CcRecipients = new PropertyDefinition("CcRecipients", "message:CcRecipients", typeof(EmailAddressCollection));
        public static readonly PropertyDefinition BccRecipients = new PropertyDefinition("BccRecipients", "message:BccRecipients", typeof(EmailAddressCollection));
        public static readonly PropertyDefinition From = new PropertyDefinition("From", "message:From", typeof(EmailAddress));
        public static readonly PropertyDefinition IsRead = new PropertyDefinition("IsRead", "message:IsRead", typeof(bool));
        public static readonly PropertyDefinition ReplyTo = new PropertyDefinition("ReplyTo", "message:ReplyTo", typeof(EmailAddressCollection));
    }
}
