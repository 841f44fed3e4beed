/*
 * Looks up assignees either for one exact destination given three ids, or for a batch of search
 * criteria, returning a list of collections.
 */
using System.Collections.Generic;

namespace SourceCode.Client.AssignedTo
{
    public interface IAssignedToRepository
    {
        IAssignedToCollection Get(int processInstanceId, int activityInstanceId, int activityInstanceDestinationId);

        List<IAssignedToCollection> Get(List<IAssignedToSearchCriteria> searchCriteria);
    }
}
