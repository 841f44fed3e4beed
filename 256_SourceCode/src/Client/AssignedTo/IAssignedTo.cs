/*
 * Represents one assignee of a process instance, with the user or group details behind it and an
 * IsMine flag.
 */
using SourceCode.Client.Identities;

namespace SourceCode.Client.AssignedTo
{
    public interface IAssignedTo
    {
        int ProcessInstanceId { get; set; }

        IUser UserDetail { get; }
        IGroup GroupDetail { get; }

        bool IsMine { get; }
    }
}
