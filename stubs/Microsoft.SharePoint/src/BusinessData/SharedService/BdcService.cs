// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using Microsoft.BusinessData.MetadataModel;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.BusinessData.SharedService
{
    /// <summary>
    /// The farm's business data connectivity service, whose catalog lives in its database.
    /// </summary>
    public class BdcService : SPService
    {
        public IMetadataCatalog GetDatabaseBackedMetadataCatalog(SPServiceContext context)
        {
            throw new SPFarmNotAvailableException("The business data connectivity service");
        }
    }
}
