// Stand-in: the list and item events a K2 event receiver is added for, as the events web service
// names them (written out by name in the events deployment settings).
namespace SourceCode.SharePoint.WebServices
{
    public enum K2SPEventReceiverType
    {
        ItemAdding,
        ItemUpdating,
        ItemDeleting,
        ItemCheckingIn,
        ItemCheckingOut,
        ItemUncheckingOut,
        ItemAdded,
        ItemUpdated,
        ItemDeleted,
        ItemCheckedIn,
        ItemCheckedOut,
        ItemUncheckedOut,
        ItemFileMoved
    }
}
