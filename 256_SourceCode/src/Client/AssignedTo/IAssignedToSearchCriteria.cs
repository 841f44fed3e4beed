/*
 * Search key for assignee lookups: the process id is required, while the activity and destination
 * ids are nullable and may be left unset.
 */
namespace SourceCode.Client.AssignedTo
{
    public interface IAssignedToSearchCriteria
    {
        int ProcessInstanceId { get; set; }

        int? ActivityInstanceDestinationId { get; set; }

        int? ActivityInstanceId { get; set; }
    }
}
