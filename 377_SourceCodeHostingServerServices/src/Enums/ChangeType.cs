namespace SourceCode.Hosting.Server.Services.Enums
{
    /// <summary>
    /// Change types a list change reports, by the names the webhook helper SmartObject returns
    /// </summary>
    public enum ChangeType
    {
        /// <summary>
        /// No change
        /// </summary>
        NoChange,
        /// <summary>
        /// An item was added
        /// </summary>
        Add,
        /// <summary>
        /// An item was updated
        /// </summary>
        Update,
        /// <summary>
        /// An item was deleted
        /// </summary>
        DeleteObject,
        /// <summary>
        /// An attachment was added to an item
        /// </summary>
        ItemAttachmentAdd,
        /// <summary>
        /// An item was checked out
        /// </summary>
        ItemCheckedOut,
        /// <summary>
        /// An item was checked in
        /// </summary>
        ItemCheckedIn
    }
}
