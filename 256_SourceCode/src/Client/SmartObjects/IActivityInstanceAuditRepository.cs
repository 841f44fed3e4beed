/*
 * Reads the audit entries for one activity instance, given its process and activity ids, or for a
 * batch of assignee search criteria.
 */
using SourceCode.Client.AssignedTo;
using System.Collections.Generic;

namespace SourceCode.Client.SmartObjects
{
    public interface IActivityInstanceAuditRepository
    {
        IEnumerable<IActivityInstanceAudit> Get(int processInstanceId, int activityInstanceId);

        IEnumerable<IActivityInstanceAudit> Get(List<IAssignedToSearchCriteria> searchCriteria);
    }
}
