// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// A solution package added to the farm's solution store, which only a farm has.
    /// </summary>
    public class SPSolution : SPPersistedObject
    {
        SPSolution()
        {
        }

        public bool Deployed { get; private set; }

        public SPSolutionDeploymentState DeploymentState { get; private set; }

        public bool ContainsGlobalAssembly { get; private set; }

        public bool ContainsWebApplicationResource { get; private set; }

        public Collection<SPWebApplication> DeployedWebApplications { get; private set; }

        public void Deploy(DateTime dateToDeploy, bool globalInstallWPPackDlls, bool force)
        {
            throw new SPFarmNotAvailableException("Solution deployment");
        }

        public void Deploy(DateTime dateToDeploy, bool globalInstallWPPackDlls, Collection<SPWebApplication> webApplications, bool force)
        {
            throw new SPFarmNotAvailableException("Solution deployment");
        }

        public void Retract(DateTime dateToRetract)
        {
            throw new SPFarmNotAvailableException("Solution retraction");
        }

        public void Retract(DateTime dateToRetract, Collection<SPWebApplication> webApplications)
        {
            throw new SPFarmNotAvailableException("Solution retraction");
        }
    }
}
