// Stand-in for SharePoint Server's records management (see the project file): only the members the
// SharePoint web services call.
using Microsoft.SharePoint;

namespace Microsoft.Office.RecordsManagement.RecordsRepository
{
    /// <summary>
    /// The content organizer of a web; no web here has document routing on.
    /// </summary>
    public class EcmDocumentRoutingWeb
    {
        public EcmDocumentRoutingWeb(SPWeb web)
        {
            Router = new EcmDocumentRouter(web);
        }

        public bool IsRoutingEnabled
        {
            get { return false; }
        }

        public EcmDocumentRouter Router { get; private set; }
    }
}
