// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    public enum SPEventReceiverType
    {
        InvalidReceiver = -1,
        ItemAdding = 1,
        ItemUpdating = 2,
        ItemDeleting = 3,
        ItemCheckingIn = 4,
        ItemCheckingOut = 5,
        ItemAdded = 10001,
        ItemUpdated = 10002,
        ItemDeleted = 10003,
        ItemCheckedIn = 10004,
        ItemCheckedOut = 10005,
        FieldAdding = 101,
        FieldUpdating = 102,
        FieldDeleting = 103,
        FieldAdded = 10101,
        FieldUpdated = 10102,
        FieldDeleted = 10103
    }
}
