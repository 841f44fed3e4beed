using System;

namespace SourceCode.EnvironmentSettings.Client
{
    /// <summary>
    /// Sync state of an item edited offline. Values are persisted by number, so keep existing
    /// numbers; NullOp is zero and so is the default for an unset field.
    /// </summary>
    public enum SyncStatusTypes
    {
        /// <summary>
        /// Nothing specified op, ie don't care
        /// </summary>
        NullOp = 0,

        /// <summary>
        /// The Server item is newer ie has has modifications and needs to override the local ones or raise a conflict message.
        /// </summary>
        ServerItemNewer = 1,

        /// <summary>
        /// The local item is new and need to be uploaded onto the server.
        /// </summary>
        LocalItemAdded = 2,

        /// <summary>
        /// The local item have been marked for deletion and will send a delete message upon syncronization
        /// </summary>
        LocalItemDeleted = 3,

        /// <summary>
        /// The local item is newer ie has has modifications and needs to overwrite the server ones or raise a conflict message.
        /// </summary>
        LocalItemNewer = 4,

        /// <summary>
        /// The Server item has been marked for deletion and the local item needs to be removed as well or raise a conflict message.
        /// </summary>
        ServerItemDeleted = 5,

        /// <summary>
        /// This status indicates that the user both server and local does not have permission to modify the items.
        /// </summary>
        PermissionDenied = 6,

        /// <summary>
        /// The item is considerer to be in sync, modifications must be stopped for the item.
        /// </summary>
        Synchronized = 7
    }

    /// <summary>
    /// Choice made when a local and server change to the same item conflict. NullOp is zero, so an
    /// unset field reads as no choice made.
    /// </summary>
    public enum SyncConflictActions
    {
        /// <summary>
        /// Nothing Specified, ie dont care
        /// </summary>
        NullOp = 0,

        /// <summary>
        /// Ignore the conflict
        /// </summary>
        Ignore = 1,

        /// <summary>
        /// Keep the servers version of the item for the current environment
        /// </summary>
        KeepServerThisInstance = 2,

        /// <summary>
        /// Keep the servers version of the item for all environments
        /// </summary>
        KeepServerAllInstances = 3,

        /// <summary>
        /// Keep the local version of the item for the current environment
        /// </summary>
        KeepLocalThisInstance = 4,

        /// <summary>
        /// Keep the local version of the item for all environments
        /// </summary>
        KeepLocalAllInstances = 5
    }

    /// <summary>
    /// A value type, so copies are independent and a default instance has a null ModifiedBy,
    /// DateTime.MinValue and Initialized false; check Initialized before trusting the other fields.
    /// </summary>
    public struct TimeStampItem
    {
        internal String ModifiedBy;
        internal DateTime TimeStamp;
        internal Boolean Initialized;
    }

    /// <summary>
    /// Change-tracking data every environment object carries for offline sync.
    /// </summary>
    public interface IEnvironmentMetadata
    {
        SyncStatusTypes SyncStatus { get; set; }
        SyncConflictActions ConflictAction { get; set; }
        DateTime CreateTime { get; set; }
        DateTime ModifyTime { get; set; }
        DateTime DateLastUsed { get; set; }
        String CreatedBy { get; set; }
        String ModifiedBy { get; set; }
        String OwnerFullName { get; set; }
        Guid Guid { get; set; }
        /// <summary>
        /// Compares this item against the given time stamp; the two lists receive items found added
        /// or removed while offline.
        /// </summary>
        void TimeCompare(TimeStampItem timeStampItem, EnvironmentContainerList<EnvironmentContainerObject> itemsAddedOffline, EnvironmentContainerList<EnvironmentContainerObject> itemsRemovedOffline);
    }
}
