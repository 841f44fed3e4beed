/*
 * Fetches activity instance destinations in four ways: by task serial number, by process and
 * activity instance ids, narrowed further by destination id, or for a batch of search criteria.
 * Every overload returns a sequence, so even the fully keyed lookup may yield zero or several
 * items.
 */
using SourceCode.Client.AssignedTo;
using SourceCode.Client.Workflow;
using System.Collections.Generic;

namespace SourceCode.Client.SmartObjects
{
    public interface IActivityInstanceDestinationRepository
    {
        IEnumerable<IActivityInstanceDestination> Get(string serialNumber);

        IEnumerable<IActivityInstanceDestination> Get(int processInstanceId, int activityInstanceId);

        IEnumerable<IActivityInstanceDestination> Get(int processInstanceId, int activityInstanceId, int activityInstanceDestinationId);

        IEnumerable<IActivityInstanceDestination> Get(List<IAssignedToSearchCriteria> searchCriteria);
    }
}
