/*
 * Enumerates list item method kinds, from listing and CRUD operations to copy, versioning,
 * attachments, renaming and document saving.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem
{
    public enum MethodTypes
    {
        List,
        Create,
        Read,
        Update,
        Delete,
        Folder,
        Execute,
        CopyMove,
        Metadata,
        Moderation,
        Attachments,
        Versioning,
        Rename,
        SaveDocument
    }
}
