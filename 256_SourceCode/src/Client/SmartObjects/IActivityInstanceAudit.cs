/*
 * One audit entry for an activity instance: the AssignReason applied, and the fqn values of who
 * acted and who received it.
 */
using SourceCode.Client.AssignedTo;

namespace SourceCode.Client.SmartObjects
{
    public interface IActivityInstanceAudit
    {
        int ProcessInstanceId { get; }

        int ActivityInstanceId { get; }

        AssignReason AssignReason { get; }

        string ByFqn { get; }

        string ToFqn { get; }
    }
}
