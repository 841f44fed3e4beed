/*
 * Names the attachment methods as exact strings. Every value here also appears in ListItemMethod,
 * so the same string names the same operation on both.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions
{
    public static class AttachmentMethod
    {
        // Public methods
        public const string GetAttachments = "GetAttachments";

        public const string GetAttachmentsList = "GetAttachmentsList";

        public const string GetAttachment = "GetAttachment";

        public const string AddAttachment = "AddAttachment";

        public const string RemoveAttachment = "RemoveAttachment";

        public const string RemoveAllAttachments = "RemoveAllAttachments";
    }
}
