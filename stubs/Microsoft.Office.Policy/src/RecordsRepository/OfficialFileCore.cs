// Stand-in for SharePoint Server's records management (see the project file): only the members the
// SharePoint web services call.
using Microsoft.SharePoint;

namespace Microsoft.Office.RecordsManagement.RecordsRepository
{
    /// <summary>
    /// Submits a file to the web's records center.
    /// </summary>
    public static class OfficialFileCore
    {
        public static OfficialFileResult SubmitFile(SPWeb web, byte[] fileToSubmit, Microsoft.SharePoint.RecordsRepositoryProperty[] properties, string recordRouting, string sourceUrl, out string resultDetails)
        {
            throw new SPFarmNotAvailableException("The records center's submission");
        }
    }
}
