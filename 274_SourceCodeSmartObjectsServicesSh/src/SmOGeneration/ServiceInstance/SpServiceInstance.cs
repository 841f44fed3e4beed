/*
 * Represents one SharePoint service instance on the host server and drives SmartObject work for
 * it. The constructor derives the system name from the instance site URL, looks up the matching
 * service instance and its Guid, and throws if that instance does not exist.
 * InitializeServiceObjects then fills SpServiceObjects from a data table. SetDefaultMethods,
 * SetAssociations, Refresh and GenerateSmartObjects all work over that list. Refresh and
 * GenerateSmartObjects each open their own management connection with the host connection string
 * from the creation info.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Principal;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPIConnection;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Helpers.AccessControl;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Helpers.Serializers;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SmOGeneration.ServiceObjects;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Properties.Objects;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.SmOGeneration.ServiceInstance
{
    public class SpServiceInstance : ISpServiceInstance
    {
        #region properties

        public SharePointService SharePointService { get; }

        public ISpServiceInstanceCreationInfo SpServiceInstanceCreationInfo { get; }

        public Execution.Execute.SiteUrlManager SiteUrlManager { get; }

        public Guid Id { get; }

        public string SystemName { get; }

        /// <summary>
        /// Null until InitializeServiceObjects sees a row whose relationship type is LIST.
        /// </summary>
        public ISpServiceObject MainServiceObject { get; private set; }

        public IList<ISpServiceObject> SpServiceObjects { get; }

        #endregion

        #region constructors

        /// <summary>
        /// The order matters: GetSharePointService checks existence by SystemName, and
        /// GetServiceInstanceId reads SharePointService, so each must be set before the next.
        /// </summary>
        public SpServiceInstance(ISpServiceInstanceCreationInfo spServiceInstanceCreationInfo, Execution.Execute.SiteUrlManager siteUrlManager)
        {
            SpServiceInstanceCreationInfo = spServiceInstanceCreationInfo;
            SiteUrlManager = siteUrlManager;
            SpServiceObjects = new List<ISpServiceObject>();

            SystemName = ConfigHelper.GenerateInstanceSystemName(SiteUrlManager.InstanceSiteUrl);
            SharePointService = GetSharePointService();
            Id = GetServiceInstanceId();
        }

        #endregion

        #region methods

        public void InitializeServiceObjects(DataTable dataTable)
        {
            if (dataTable == null)
            {
                throw new ArgumentNullException(nameof(dataTable));
            }

            // Each row becomes one service object, added in row order; calling this again appends
            // to the list rather than replacing it.
            foreach (DataRow dataRow in dataTable.Rows)
            {
                ISpServiceObject spServiceObject = ServiceObjectFactory.Create(dataRow, SpServiceInstanceCreationInfo, this, SiteUrlManager);
                SpServiceObjects.Add(spServiceObject);
                // The comparison ignores case. If several rows are LIST, the last one becomes
                // MainServiceObject; if none is, it keeps its previous value.
                if (dataRow[PropertyDefinitions.ListRelationshipType.DisplayName].ToString().Equals("LIST", StringComparison.OrdinalIgnoreCase))
                {
                    MainServiceObject = spServiceObject;
                }
            }
        }

        public void Refresh()
        {
            // Saved so the thread principal can be put back after the temporary switch below.
            IPrincipal currentPrincipal = System.Threading.Thread.CurrentPrincipal;

            var smartObjectManagementServer = new SmartObjectManagementServer();

            try
            {
                // Impersonating IntPtr.Zero runs the block under the process identity, and the
                // thread principal is set to match it for the server calls.
                using (var wi = System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    var wic = System.Security.Principal.WindowsIdentity.GetCurrent();

                    if (wic == null)
                    {
                        throw new Exception();
                    }

                    System.Threading.Thread.CurrentPrincipal = new System.Security.Principal.WindowsPrincipal(wic);
                    //Connect to server
                    smartObjectManagementServer.CreateConnection();
                    smartObjectManagementServer.Connection.Open(SpServiceInstanceCreationInfo.HostServerConnectionString);

                    // The using block disposes the connection after the refresh and the cache
                    // clear.
                    using (smartObjectManagementServer.Connection)
                    {
                        // Sends the XML built for the LIST and LOOKUP service objects, then clears
                        // the service's cache.
                        smartObjectManagementServer.RefreshServiceInstanceObject(Id, GetListServiceObjectXmLforRefresh());
                        SharePointService.ClearCache();
                    }
                }
            }
            finally
            {
                // Only a principal that existed before is restored; if there was none, the one set
                // above stays on the thread.
                if (currentPrincipal != null)
                {
                    System.Threading.Thread.CurrentPrincipal = currentPrincipal;
                }
            }
        }

        public void GenerateSmartObjects(bool updateExisting = true)
        {
            var smartObjectManagementServer = new SmartObjectManagementServer();
            smartObjectManagementServer.CreateConnection();
            smartObjectManagementServer.Connection.Open(SpServiceInstanceCreationInfo.HostServerConnectionString);

            // Calls ImpersonateIfPassThrough with the creation info's marshaling setting and
            // session cookie, instead of switching to the process identity as Refresh does.
            smartObjectManagementServer.Connection.ImpersonateIfPassThrough(SpServiceInstanceCreationInfo.ServerMarshaling, SpServiceInstanceCreationInfo.SessionCookie);

            using (smartObjectManagementServer.Connection)
            {
                // Passes the names of every service object in the list, so an empty list sends an
                // empty array; updateExisting is forwarded unchanged.
                smartObjectManagementServer.GenerateSmartObjects(Id, true, updateExisting, true, SpServiceObjects.Select(s => s.ServiceObjectName).ToArray());
            }
        }

        public void SetDefaultMethods()
        {
            foreach (var so in SpServiceObjects)
            {
                // Each service object chooses its own default method; this loop only walks the
                // list.
                so.SetDefaultMethod();
            }
        }

        public void SetAssociations()
        {
            // Built once with ToList, so every LIST service object receives the same list of
            // lookup, choice, taxonomy and user-group objects.
            var nonListSos = SpServiceObjects.Where(s =>
                s.SpServiceObjectCreationInfo.RelationshipType.Equals("LOOKUP", StringComparison.OrdinalIgnoreCase) ||
                s.SpServiceObjectCreationInfo.RelationshipType.Equals("CHOICE", StringComparison.OrdinalIgnoreCase) ||
                s.SpServiceObjectCreationInfo.RelationshipType.Equals("TAXONOMY", StringComparison.OrdinalIgnoreCase) ||
                s.SpServiceObjectCreationInfo.RelationshipType.Equals("USERGROUP", StringComparison.OrdinalIgnoreCase)).ToList();

            // Only LIST service objects get associations. For example, with one LIST and two
            // LOOKUP objects, the LIST object gets both lookups and the lookups get none.
            foreach (var so in SpServiceObjects.Where(s =>
                s.SpServiceObjectCreationInfo.RelationshipType.Equals("LIST", StringComparison.OrdinalIgnoreCase)))
            {
                so.SetAssociations(nonListSos);
            }
        }
        #endregion

        #region private methods
        private SharePointService GetSharePointService()
        {
            var sp = new SharePointService(SharePointService.SharePointServiceTypeId,
                SpServiceInstanceCreationInfo.HostServerConnectionString,
                SpServiceInstanceCreationInfo.IntegrationService.ServiceInstanceGuid,
                SpServiceInstanceCreationInfo.IntegrationService.ServiceTypeGuid,
                SpServiceInstanceCreationInfo.IntegrationService.ServiceInstanceXml,
                SpServiceInstanceCreationInfo.IntegrationService.ServiceTypeXml
            );

            // Returns only when a service instance with this system name exists; otherwise the
            // exception message includes the system name.
            if (sp.Exists(SystemName)) return sp;

            throw new Exception(string.Format(Resources.error_RetrievingObject, "Service Instance", SystemName));
        }

        private Guid GetServiceInstanceId()
        {
            return SharePointService.GetServiceInstanceGuid(SystemName);
        }

        private string GetListServiceObjectXmLforRefresh()
        {
            // Omitting the declaration makes the string start directly with the objects element.
            var xmlWriterSetting = new System.Xml.XmlWriterSettings()
            {
                OmitXmlDeclaration = true
            };

            var sb = new System.Text.StringBuilder();
            using (var writer = System.Xml.XmlWriter.Create(sb, xmlWriterSetting))
            {
                writer.WriteStartElement("objects");

                // only add a smartobject once per service object name
                foreach (var s in SpServiceObjects.Where(s =>
                        s.SpServiceObjectCreationInfo.RelationshipType.Equals("LIST", StringComparison.OrdinalIgnoreCase) ||
                        s.SpServiceObjectCreationInfo.RelationshipType.Equals("LOOKUP", StringComparison.OrdinalIgnoreCase))
                         .GroupBy(s => s.ServiceObjectName)
                         .Select(s => s.FirstOrDefault())
                    )
                {
                    writer.WriteStartElement("object");
                    // The list id serves as the object name, the display name and the ListId key
                    // alike.
                    writer.WriteAttributeString("name", s.SpServiceObjectCreationInfo.ListId);
                    writer.WriteAttributeString("version", "0");
                    writer.WriteAttributeString("active", "true");

                    writer.WriteStartElement("metadata");

                    writer.WriteStartElement("display");
                    writer.WriteStartElement("displayname");
                    writer.WriteString(s.SpServiceObjectCreationInfo.ListId);
                    writer.WriteEndElement();

                    writer.WriteStartElement("description");
                    writer.WriteString("");
                    writer.WriteEndElement();

                    writer.WriteEndElement(); //display

                    writer.WriteStartElement("service");

                    writer.WriteStartElement("key");
                    writer.WriteAttributeString("name", "ListId");
                    writer.WriteString(s.SpServiceObjectCreationInfo.ListId);
                    writer.WriteEndElement();

                    writer.WriteStartElement("key");
                    writer.WriteAttributeString("name", "RelativeSiteUrl");
                    writer.WriteString(s.SpServiceObjectCreationInfo.ParentWebUrl);
                    writer.WriteEndElement();

                    writer.WriteStartElement("key");
                    // The relationship type is written as stored, in its original case, even
                    // though the filter above ignored case.
                    writer.WriteAttributeString("name", "RelationShipType");
                    writer.WriteString(s.SpServiceObjectCreationInfo.RelationshipType);
                    writer.WriteEndElement();

                    writer.WriteEndElement(); //service

                    writer.WriteEndElement(); //metadata
                    writer.WriteEndElement(); //object
                }

                writer.WriteEndElement(); //objects

                // The writer buffers its output and the return happens inside the using block, so
                // without the flush the string could be incomplete.
                writer.Flush();

                return sb.ToString();
            }
        }
        #endregion
    }
}
