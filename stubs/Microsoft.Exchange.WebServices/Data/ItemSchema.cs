// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>The properties of the Item element, in the order the service writes them.</summary>
    public class ItemSchema
    {
        /// <summary>
        /// The EWS Managed API schema also defines ItemClass, InternetMessageHeaders, UniqueBody,
        /// LastModifiedTime and more; this stub has none of them, so property sets and reads cannot
        /// use them.
        /// </summary>
        public static readonly PropertyDefinition Id = new PropertyDefinition("ItemId", "item:ItemId", typeof(ItemId), true);
        public static readonly PropertyDefinition MimeContent = new PropertyDefinition("MimeContent", "item:MimeContent", typeof(MimeContent));
        public static readonly PropertyDefinition ParentFolderId = new PropertyDefinition("ParentFolderId", "item:ParentFolderId", typeof(FolderId), true);
        public static readonly PropertyDefinition Subject = new PropertyDefinition("Subject", "item:Subject", typeof(string));
        public static readonly PropertyDefinition Sensitivity = new PropertyDefinition("Sensitivity", "item:Sensitivity", typeof(Sensitivity));
        public static readonly PropertyDefinition Body = new PropertyDefinition("Body", "item:Body", typeof(MessageBody));
        public static readonly PropertyDefinition Attachments = new PropertyDefinition("Attachments", "item:Attachments", typeof(AttachmentCollection));
        public static readonly PropertyDefinition DateTimeReceived = new PropertyDefinition("DateTimeReceived", "item:DateTimeReceived", typeof(DateTime), true);
        public static readonly PropertyDefinition Size = new PropertyDefinition("Size", "item:Size", typeof(int), true);
        public static readonly PropertyDefinition Categories = new PropertyDefinition("Categories", "item:Categories", typeof(StringList));
        public static readonly PropertyDefinition Importance = new PropertyDefinition("Importance", "item:Importance", typeof(Importance));
        public static readonly PropertyDefinition IsDraft = new PropertyDefinition("IsDraft", "item:IsDraft", typeof(bool), true);
        public static readonly PropertyDefinition DateTimeSent = new PropertyDefinition("DateTimeSent", "item:DateTimeSent", typeof(DateTime), true);
        public static readonly PropertyDefinition DateTimeCreated = new PropertyDefinition("DateTimeCreated", "item:DateTimeCreated", typeof(DateTime), true);
        public static readonly PropertyDefinition ResponseObjects = new PropertyDefinition("ResponseObjects", "item:ResponseObjects", typeof(ResponseActions), true);
        public static readonly PropertyDefinition ReminderDueBy = new PropertyDefinition("ReminderDueBy", "item:ReminderDueBy", typeof(DateTime));
        public static readonly PropertyDefinition IsReminderSet = new PropertyDefinition("ReminderIsSet", "item:ReminderIsSet", typeof(bool));
        public static readonly PropertyDefinition ReminderMinutesBeforeStart = new PropertyDefinition("ReminderMinutesBeforeStart", "item:ReminderMinutesBeforeStart", typeof(int));
        public static readonly PropertyDefinition DisplayCc = new PropertyDefinition("DisplayCc", "item:DisplayCc", typeof(string), true);
        public static readonly PropertyDefinition DisplayTo = new PropertyDefinition("DisplayTo", "item:DisplayTo", typeof(string), true);
        public static readonly PropertyDefinition HasAttachments = new PropertyDefinition("HasAttachments", "item:HasAttachments", typeof(bool), true);
        public static readonly PropertyDefinition ConversationId = new PropertyDefinition("ConversationId", "item:ConversationId", typeof(ConversationId), true);
        public static readonly PropertyDefinition IsFromMe = new PropertyDefinition("IsFromMe", "item:IsFromMe", typeof(bool), true);
        public static readonly PropertyDefinition Preview = new PropertyDefinition("Preview", "item:Preview", typeof(string), true);
    }
}
