namespace SourceCode.SmartObjects.Services.SharePoint.Integration.RestModel
{
    /// <summary>
    /// The kind of a change record as SharePoint's change API numbers it, with the check-out and
    /// check-in kinds that the list change reader derives from an update, and the attachment add.
    /// </summary>
    public enum ChangeType
    {
        NoChange = 0,
        Add = 1,
        Update = 2,
        DeleteObject = 3,
        ItemCheckedOut = 100,
        ItemCheckedIn = 101,
        ItemAttachmentAdd = 102
    }
}
