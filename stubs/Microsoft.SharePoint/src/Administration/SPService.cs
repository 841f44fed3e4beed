// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// A service of the farm.
    /// </summary>
    public class SPService : SPPersistedObject
    {
        protected SPService()
        {
        }

        public System.Collections.Generic.List<SPRunningJob> RunningJobs { get; private set; }
    }
}
