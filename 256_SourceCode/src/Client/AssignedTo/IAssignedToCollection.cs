/*
 * Groups the assignees of one activity instance destination with the reason they hold it. The
 * collection also carries the process, activity instance and destination ids it was built for, so
 * a caller can match each collection back to the search criterion that produced it.
 */
using System.Collections.Generic;

namespace SourceCode.Client.AssignedTo
{
    public enum AssignReason
    {
        AssignedTo,
        RedirectedTo,
        DelegatedTo,
        /// <summary>
        /// Null is an ordinary named member, not a nullable value; being last, its numeric value is
        /// 3.
        /// </summary>
        Null
    }

    /// <summary>
    /// Collection of Assigned To.  This takes into account the Redirect and Delegate capabilities of CALRELIO.
    /// For AssignReasons.
    ///     AssignedTo = Process was assigned to 1 or more user or group
    ///     RedirectedTo = Process has been sent to 1 or more users/groups and they haven't interacted with it.
    ///     DelegatedTo = Process has been allocated to 1 user and delegated to >= 1 other user
    /// </summary>
    public interface IAssignedToCollection : ICollection<IAssignedTo>
    {
        AssignReason AssignReason { get; set; }

        string AssignReasonDetail { get; set; }

        int ProcessInstanceId { get; set; }

        int ActivityInstanceId { get; set; }

        int ActivityInstanceDestinationId { get; set; }
    }
}
