// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;

namespace Microsoft.SharePoint.Administration
{
    public enum SPRunningJobStatus
    {
        Initialized,
        Failed,
        Succeeded,
        Aborted
    }

    /// <summary>
    /// A timer job running on a server of the farm.
    /// </summary>
    public class SPRunningJob
    {
        SPRunningJob()
        {
        }

        public string ServerName { get; private set; }

        public Guid JobDefinitionId { get; private set; }

        public SPRunningJobStatus Status { get; private set; }
    }
}
