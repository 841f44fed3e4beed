// Stand-in for SharePoint Server's records management (see the project file): only the members the
// SharePoint web services call.
using System.Collections;
using System.IO;
using Microsoft.SharePoint;

namespace Microsoft.Office.RecordsManagement.RecordsRepository
{
    /// <summary>
    /// Routes submitted documents by the content organizer's rules; a web here has none.
    /// </summary>
    public class EcmDocumentRouter
    {
        private readonly SPWeb _web;

        internal EcmDocumentRouter(SPWeb web)
        {
            _web = web;
        }

        /// <summary>
        /// The folder a rule sends the document to; null as no rule matches.
        /// </summary>
        public SPFolder GetFinalRoutingDestinationFolder(Microsoft.SharePoint.RecordsRepositoryProperty[] properties, string contentTypeName)
        {
            return null;
        }

        public static Hashtable GetHashtableForRecordsRepositoryProperties(Microsoft.SharePoint.RecordsRepositoryProperty[] properties, string contentTypeName)
        {
            Hashtable values = new Hashtable();
            foreach (Microsoft.SharePoint.RecordsRepositoryProperty property in properties)
                values[property.Name] = property.Value;
            return values;
        }

        public static SPFile SaveFileToFinalLocation(EcmDocumentRoutingWeb routingWeb, SPFolder folder, Stream stream, string fileName, string originalSource, Hashtable properties, SPUser submitter, bool overrideVersioning, string comment)
        {
            throw new SPFarmNotAvailableException("Document routing");
        }
    }
}
