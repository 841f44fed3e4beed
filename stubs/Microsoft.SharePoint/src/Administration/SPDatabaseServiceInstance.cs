// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// The SQL Server instance holding the farm's databases.
    /// </summary>
    public class SPDatabaseServiceInstance : SPPersistedObject
    {
        SPDatabaseServiceInstance()
        {
            Databases = new List<SPDatabase>();
        }

        public List<SPDatabase> Databases { get; private set; }
    }
}
