namespace SourceCode.SharePoint.WebServices.K2SPObjects
{
    /// <summary>
    /// The list and item events a receiver is added for, named as SharePoint's own event receiver types.
    /// </summary>
    public enum K2SPEventReceiverType
    {
        ItemAdding,
        ItemUpdating,
        ItemDeleting,
        ItemCheckingIn,
        ItemCheckingOut,
        ItemAdded,
        ItemUpdated,
        ItemDeleted,
        ItemCheckedIn,
        ItemCheckedOut
    }
}
