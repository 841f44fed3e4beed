namespace SourceCode.Hosting.Server.Services.Enums
{
    /// <summary>
    /// Event bus remote event types, numbered as the list event receivers number them
    /// </summary>
    public enum RemoteEventType
    {
        /// <summary>
        /// No event: nothing is started
        /// </summary>
        None = 0,
        /// <summary>
        /// An item was added
        /// </summary>
        ItemAdded = 10001,
        /// <summary>
        /// An item was updated
        /// </summary>
        ItemUpdated = 10002,
        /// <summary>
        /// An item was deleted
        /// </summary>
        ItemDeleted = 10003,
        /// <summary>
        /// An item was checked in
        /// </summary>
        ItemCheckedIn = 10004,
        /// <summary>
        /// An item was checked out
        /// </summary>
        ItemCheckedOut = 10005,
        /// <summary>
        /// An attachment was added to an item
        /// </summary>
        ItemAttachmentAdded = 10007
    }
}
