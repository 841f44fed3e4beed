// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// The Central Administration web application, which only a farm has.
    /// </summary>
    public class SPAdministrationWebApplication : SPWebApplication
    {
        SPAdministrationWebApplication()
            : base("Central Administration", null)
        {
        }

        public static SPAdministrationWebApplication Local
        {
            get { throw new SPFarmNotAvailableException("The Central Administration web application"); }
        }

        public static SPAdministrationWebApplication GetInstanceLocalToFarm(SPFarm farm)
        {
            throw new SPFarmNotAvailableException("The Central Administration web application");
        }
    }
}
