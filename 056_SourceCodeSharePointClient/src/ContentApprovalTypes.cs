namespace SourceCode.SharePoint.Client
{
    /// <summary>
    /// The content approval states of an item; each value is the number SharePoint keeps in the
    /// item's _ModerationStatus field.
    /// </summary>
    public enum ContentApprovalTypes
    {
        Approved,
        Rejected,
        Pending,
        Draft
    }
}
