/*
 * Links SharePoint list and library SmartObjects to sites and keeps their integration and workflow
 * settings in SQL through stored procedures and direct statements. Read helpers run a procedure
 * and copy the rows into a list or a DataTable with a fixed schema, while write helpers call save
 * procedures or run an UPDATE once per row. AddSmartObjectPerSiteRows matches the service objects
 * of an instance definition against existing SmartObjects and against the lists a management
 * SmartObject returns, adding one result row per match and unlinking SmartObjects whose list is
 * gone. CreateSmartObjectAssociationListSettings walks a SmartObject's associations and calls
 * CreateDefaultListSetting for each selected target, which writes a default list setting when none
 * exists. Each SQL helper opens its own connection and disposes it before returning, including
 * when an exception is thrown.
 */
using SourceCode.Categories.Client;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPIConnection;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using SourceCode.Hosting.Server.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using WINAuth = System.Security.Principal;
using System.Threading;
using SourceCode.WebDesigner.Management;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        /// <summary>
        /// Gets SMO objects that are already linked to the provided site URL.
        /// </summary>
        /// <param name="siteURL">Site URL which SMO objects are enabled on.</param>
        /// <returns>Return the list of SMOs enabled on certain site url.</returns>
        private List<KeyValuePair<Guid, string>> GetSiteUrlLinkedSMO(string siteURL, string relativeURL)
        {
            // Declared outside the try so the finally block can dispose it; it stays null if
            // GetDesignerOpenConnection throws, which the null check in finally allows for.
            SqlConnection cnn = null;
            List<KeyValuePair<Guid, string>> smoIDList = new List<KeyValuePair<Guid, string>>();

            try
            {
                SqlCommand cmd = null;
                SqlDataReader dataReader = null;
                cnn = GetDesignerOpenConnection();

                using (cmd = new SqlCommand("[Designer].[ProcessGetSmartObjectsBySite]", cnn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Clear();

                    cmd.Parameters.AddWithValue("@SiteURL", siteURL);
                    cmd.Parameters.AddWithValue("@RelativeSiteURL", relativeURL);

                    dataReader = cmd.ExecuteReader();
                    while (dataReader.Read())
                    {
                        // Each row becomes a pair of the SmartObject id and its Scope text; a
                        // SmartObjectId that is not Guid text, including a DBNull that turns into
                        // an empty string, makes the Guid constructor throw, and the connection is
                        // still disposed.
                        smoIDList.Add(new KeyValuePair<Guid, string>((new Guid(dataReader["SmartObjectId"].ToString())), dataReader["Scope"].ToString()));
                    }
                }

                return smoIDList;
            }
            finally
            {
                // The return value has already been taken when this runs, so clearing the local
                // does not empty the caller's list; only the connection is really released here.
                smoIDList = null;
                if (cnn != null)
                    cnn.Dispose();
            }
        }

        /// <summary>
        /// Returns service instance document.
        /// </summary>
        /// <returns></returns>
        private XElement GetServiceInstanceXml(string siteUrl)
        {
            SourceCode.SmartObjects.Services.SharePoint15.Common.SharePointService svc = null;
            ServiceManagementServer client = null;
            XElement xmlElement = null;

            try
            {
                // The service helper is built from the host connection string and the service
                // assembly's instance and type ids and XML, and is disposed when this using block
                // ends.
                using (svc = new SourceCode.SmartObjects.Services.SharePoint15.Common.SharePointService(SharePointService.SharePointServiceTypeId, _hostServerConnectionString, 
                    this._serviceAssembly.ServiceInstanceGuid, this._serviceAssembly.ServiceTypeGuid, this._serviceAssembly.ServiceInstanceXml, this._serviceAssembly.ServiceTypeXml))
                {
                    // The instance system name is derived from the site URL, so each site maps to
                    // its own instance name; when no instance has that name the method throws with
                    // the registration wizard message instead of returning null.
                    string instanceSystemName = ConfigHelper.GenerateInstanceSystemName(siteUrl);

                    if (svc.Exists(instanceSystemName))
                    {
                        var serviceInstanceGuid = svc.GetServiceInstanceGuid(instanceSystemName);
                        client = new ServiceManagementServer();

                        using (client.CreateConnection())
                        {
                            client.Connection.Open(_hostServerConnectionString);
                            // The current session cookie is passed to ImpersonateIfPassThrough
                            // before the request, so GetServiceInstance runs under whatever
                            // identity that call sets up.
                            client.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);
                            // The instance definition comes back as text and is parsed here; text
                            // that is not well-formed XML makes XElement.Parse throw.
                            xmlElement = XElement.Parse(client.GetServiceInstance(serviceInstanceGuid));
                        }
                    }
                    else
                    {
                        throw new Exception(Resources.error_RunRegistrationWiz);
                    }

                    return xmlElement;
                }
            }
            finally
            {
                client = null;
                xmlElement = null;
            }
        }

        /// <summary>
        /// Updates the result table with the new rows.
        /// </summary>
        /// <param name="serviceObjects">Service objects to add.</param>
        /// <param name="resultTable">The output table.</param>
        /// <param name="serviceInstanceName">The current service instance name.</param>
        private void AddSmartObjectPerSiteRows(IEnumerable<XElement> serviceObjects, DataTable resultTable, string serviceInstanceName, SiteUrlManager siteUrlManager,
            List<Guid> currentSiteSMOGuidList, string type)
        {
            DataRow resultRow = null;
            SourceCode.WebDesigner.Management.WebDesignerManagementServer designerManagement = new SourceCode.WebDesigner.Management.WebDesignerManagementServer();
            SmartObjectClientServer soClientServer = new SmartObjectClientServer();
            CategoryHelper categoryHelper = new CategoryHelper(_hostServerConnectionString);
            // The caller's principal is saved so the finally block can put it back after the
            // impersonated blocks below replace Thread.CurrentPrincipal.
            WINAuth::IPrincipal originalUser = Thread.CurrentPrincipal;
            DataTable listsTable = null;

            try
            {
                designerManagement.CreateConnection();
                designerManagement.Connection.Open(_hostServerConnectionString);
                // This connection is used later for the IsSmartObjectLinked checks and is disposed
                // in the finally block even if a later step throws.
                designerManagement.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);

                soClientServer.CreateConnection();
                soClientServer.Connection.Open(_hostServerConnectionString);

                // Get the created SmartObjects                
                List<string> smartObjectNames = new List<string>();
                foreach (XElement serviceObject in serviceObjects)
                {
                    // The expected SmartObject system name is generated from the instance site URL
                    // and the service object's name attribute; a service object without a name
                    // attribute throws here.
                    smartObjectNames.Add(ConfigHelper.GenerateSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, serviceObject.Attribute("name").Value));
                }

                // With no service objects nothing is queried and no rows are added, though the
                // connections are still opened and closed.
                if (smartObjectNames.Count > 0)
                {
                    // A single lookup fetches all candidate SmartObjects by the generated names
                    // instead of one call per service object.
                    SmartObjectExplorer se = ConfigHelper.GetSmartObjects(smartObjectNames.ToArray(), _hostServerConnectionString);

                    IDictionary<SmartObjectInfo, string> smoDictionary = new Dictionary<SmartObjectInfo, string>();

                    foreach (XElement serviceObject in serviceObjects)
                    {
                        string serviceObjectName = serviceObject.Attribute("name").Value;
                        // ListId and RelativeSiteUrl are read from the service object's metadata
                        // keys; if either key is missing, Value is read on null and throws.
                        string listId = serviceObject.XPathSelectElement("metadata/service/key[@name='ListId']").Value;
                        string relativeURL = serviceObject.XPathSelectElement("metadata/service/key[@name='RelativeSiteUrl']").Value;

                        // Only service objects belonging to this site are kept: the relative URL,
                        // trailing slash removed, must end the original site URL ignoring case.
                        // For an original URL ending in /sites/a/sub, /sites/a/sub/ matches and
                        // /sites/a does not; a relative URL of just / trims to empty and matches
                        // every URL.
                        if (siteUrlManager.OriginalSiteUrl.EndsWith(relativeURL.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
                        {
                            // SmartObjects are matched to service objects by service object name
                            // ignoring case; service objects that have no generated SmartObject
                            // are skipped.
                            SmartObjectInfo soItem = GetSmartObjectForServiceObject(se.SmartObjects, serviceObjectName);
                            if (soItem == null)
                            {
                                continue;
                            }

                            // The dictionary pairs each matched SmartObject with the list id
                            // string of its service object, which later drives the list lookup and
                            // the link checks.
                            smoDictionary.Add(soItem, listId);
                        }
                    }

                    // A type of List in any casing reads lists through the list management
                    // SmartObject; any other value reads document libraries through the library
                    // management SmartObject. Both are filtered by the sub-site relative URL.
                    if (string.Equals(type, "List", StringComparison.OrdinalIgnoreCase))
                    {
                        // Impersonate with IntPtr.Zero reverts the thread to the process identity
                        // for this block, and the thread principal is set to match, so the
                        // management SmartObject call runs as the process account; the principal
                        // is not reset when the block ends, only in finally.
                        using (WINAuth.WindowsIdentity.Impersonate(IntPtr.Zero))
                        {
                            Thread.CurrentPrincipal = new WINAuth::WindowsPrincipal(WINAuth::WindowsIdentity.GetCurrent());
                            listsTable = this.ExecuteSmartObjectListMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.SharePointListLibraryManagement), "GetListsForPAndD", new Dictionary<string, string>() { { "K2_Int_SubSiteRelativeUrl", siteUrlManager.SubSiteRelativeUrl } });
                        }
                    }
                    else
                    {
                        // Same identity switch as the list branch, applied before the document
                        // library query.
                        using (WINAuth::WindowsIdentity.Impersonate(IntPtr.Zero))
                        {   
                            Thread.CurrentPrincipal = new WINAuth::WindowsPrincipal(WINAuth::WindowsIdentity.GetCurrent());
                            listsTable = this.ExecuteSmartObjectListMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.SharePointDocumentLibraryManagement), "GetLibrariesForPAndD", new Dictionary<string, string>() { { "K2_Int_SubSiteRelativeUrl", siteUrlManager.SubSiteRelativeUrl } });
                        }
                    }

                    foreach (KeyValuePair<SmartObjectInfo, string> kvp in smoDictionary)
                    {
                        // Finds the list or library whose ID column equals the stored list id, by
                        // building the filter expression from that id in quotes.
                        DataRow[] listDataRow = listsTable.Select("ID = '" + kvp.Value + "'");

                        // A SmartObject whose list is no longer returned is passed to
                        // LinkOrUnlinkSmartOject with false for the original site URL and gets no
                        // result row.
                        if (listDataRow == null || listDataRow.Length == 0)
                        {
                            LinkOrUnlinkSmartOject(siteUrlManager.OriginalSiteUrl, kvp.Value, kvp.Key.Guid.ToString(), false);
                            continue;
                        }

                        resultRow = resultTable.NewRow();
                        resultRow["smoAccessIdProp"] = kvp.Key.Guid;                        

                        // The display name comes from the first service object whose ListId and
                        // name both match this SmartObject; if none matches, smoAccessNameProp
                        // keeps its column default.
                        foreach (XElement serviceObject in serviceObjects)
                        {
                            if (serviceObject.XPathSelectElement("metadata/service/key[@name='ListId']").Value == kvp.Value &&
                                string.Equals(serviceObject.Attribute("name").Value, kvp.Key.ServiceObjectName, StringComparison.OrdinalIgnoreCase))
                            {
                                resultRow["smoAccessNameProp"] = serviceObject.XPathSelectElement("metadata/display/displayname").Value;
                                break;
                            }
                        }                        

                        resultRow["smoAccessCategoryProp"] = string.Empty;
                        // The list id is stored as a Guid, so a list id that is not Guid text
                        // throws FormatException here.
                        resultRow["smoAccessListIdProp"] = Guid.Parse(kvp.Value);
                        resultRow["smoType"] = type;
                        // Scope starts as the none label and is upgraded only by the link checks
                        // below.
                        resultRow["smoAccessScopeProp"] = Resources.label_linkSmOScopeForNone;

                        // A list-level link is checked first with the key site URL, a pipe, then
                        // the list id, for example a site ending in /sites/a and list id G give
                        // /sites/a|G; only when that is not linked is the site URL alone checked.
                        // When both are linked the list-level label wins.
                        if (designerManagement.IsSmartObjectLinked(kvp.Key.Guid.ToString(), siteUrlManager.OriginalSiteUrl + "|" + kvp.Value).Equals("1"))
                        {
                            resultRow["smoAccessScopeProp"] = Resources.label_linkSmOScopeForListLib;
                        }
                        else if (designerManagement.IsSmartObjectLinked(kvp.Key.Guid.ToString(), siteUrlManager.OriginalSiteUrl).Equals("1"))
                        {
                            resultRow["smoAccessScopeProp"] = Resources.label_linkSmOScopeForSiteColl;
                        }

                        resultTable.Rows.Add(resultRow);
                    }
                }
            }
            finally
            {
                resultRow = null;
                // Both connections are disposed here so they are released even when a query or a
                // row conversion throws.
                if (designerManagement.Connection != null)
                {
                    designerManagement.Connection.Dispose();
                }

                if (soClientServer.Connection != null)
                {
                    soClientServer.Connection.Dispose();
                }

                designerManagement = null;
                soClientServer = null;
                if (originalUser != null)
                {
                    // Restores the principal that was replaced inside the impersonated blocks, so
                    // the caller's thread identity is unchanged after this method.
                    Thread.CurrentPrincipal = originalUser;
                    originalUser = null;
                }
            }
        }

        /// <summary>
        /// Linear search that returns the first SmartObject whose service object name matches
        /// ignoring case, or null when none does; callers skip service objects that return null.
        /// </summary>
        private SmartObjectInfo GetSmartObjectForServiceObject(SmartObjectInfoCollection collection, string name)
        {
            foreach (SmartObjectInfo smoInfo in collection)
            {
                if (string.Equals(smoInfo.ServiceObjectName, name, StringComparison.OrdinalIgnoreCase))
                {
                    return smoInfo;
                } 
            }

            return null;
        }

        /// <summary>
        /// Manages List SmartObjects. This includes create, update and delete. If all parameters are null or empty, all of the existing List SmartObjects are deleted.
        /// </summary>
        private DataTable ManageSharePointListSmartObject(string siteUrl
            , string targetListId
            , string linkSmOScope
            , bool generateSmartObjects = true
            , bool createListSetting = false)
        {
            // Forwards to the fuller overload, passing true for its fourth parameter ahead of
            // generateSmartObjects and createListSetting.
            return this.ManageSharePointListSmartObject(siteUrl, targetListId, linkSmOScope, true, generateSmartObjects, createListSetting);
        }

        /// <summary>
        /// Adds a type element with the given name under the first types element and returns true;
        /// returns false when there is no types element or a type of that name already exists
        /// ignoring case. The passed XElement itself is changed when a type is added.
        /// </summary>
        private static bool TryAddSmartObjectType(XElement smartObjectDefinition, string type, out SmartObjectDefinition updatedDefinition)
        {
            if (smartObjectDefinition == null)
            {
                throw new ArgumentNullException("smartObjectDefinition");
            }

            if (string.IsNullOrEmpty(type))
            {
                throw new ArgumentNullException("type");
            }

            // Built before the checks so the out parameter holds the unchanged definition on every
            // false return.
            updatedDefinition = SmartObjectDefinition.Create(smartObjectDefinition.ToString());

            // Descendants searches at any depth, so the first types element in document order is
            // used even if it is nested.
            XElement types = smartObjectDefinition.Descendants("types").FirstOrDefault();
            if (types == null)
            {
                return false;
            }

            // Every type element under that types node is compared, including nested ones, and a
            // type element without a name attribute is ignored.
            foreach (XElement singleType in types.Descendants("type"))
            {
                XAttribute typeAttribute = singleType.Attributes("name").FirstOrDefault();

                if (typeAttribute != null && StringComparer.OrdinalIgnoreCase.Equals(typeAttribute.Value, type))
                {
                    return false;
                }
            }
            // Add SmartObject type.
            types.Add(new XElement("type", new XAttribute("name", type)));
            // The definition is rebuilt from the modified XML so the out value includes the new
            // type.
            updatedDefinition = SmartObjectDefinition.Create(smartObjectDefinition.ToString());
            return true;
        }

        /// <summary>
        /// Gets SharePoint integration workflow settings.
        /// </summary>
        /// <param name="id">workflow event receiver unique id.</param>
        /// <param name="settingId">list setting id</param>
        /// <param name="workflowName">workflow name.</param>
        /// <param name="siteURL">site url.</param>
        /// <param name="status">status.</param>
        /// <param name="startType">start type.</param>
        /// <param name="listId">list id.</param>
        /// <param name="smartObjectName">smart object name</param>
        /// <param name="documentLibrary">whether list or document library.</param>
        /// <param name="editFormUrl">Form URL</param>
        /// <returns>Return the list of workflow associated with certain site URL, SmartObject, workflow name and event.</returns>
        private DataTable GetSharePointIntegrationWorkflowSetting(Guid? id = null, Guid? settingId = null,
            string workflowName = null, string siteURL = null, string status = null, string startType = null,
            Guid? listId = null, string smartObjectName = null, bool? documentLibrary = null, string editFormUrl = null)
        {
            SqlConnection cnn = null;
            DataTable outputTable;

            try
            {
                SqlCommand cmd = null;
                SqlDataReader dataReader = null;
                // Workflow settings come from the connection returned by GetOpenConnection, not
                // the designer connection used for site-linked SmartObjects.
                cnn = GetOpenConnection();

                using (cmd = new SqlCommand("[Integration].[ProcessListSharePointWorkflow]", cnn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Clear();

                    // A null argument gives a parameter whose value is null, which SqlClient does
                    // not send, so the procedure's own default applies to that filter.
                    cmd.Parameters.AddWithValue("@Id", id);
                    cmd.Parameters.AddWithValue("@SettingId", settingId);
                    cmd.Parameters.AddWithValue("@WorkflowName", workflowName);
                    cmd.Parameters.AddWithValue("@Status", status);
                    cmd.Parameters.AddWithValue("@StartType", startType);
                    cmd.Parameters.AddWithValue("@SiteURL", siteURL);
                    cmd.Parameters.AddWithValue("@ListId", listId);
                    cmd.Parameters.AddWithValue("@SmartObjectName", smartObjectName);
                    cmd.Parameters.AddWithValue("@DocumentLibrary", documentLibrary);
                    cmd.Parameters.AddWithValue("@EditFormURL", editFormUrl);

                    dataReader = cmd.ExecuteReader();
                    // The table schema is fixed here and filled by column name, so a result set
                    // missing any of the read columns throws.
                    outputTable = new DataTable("resultTable");
                    outputTable.Locale = CultureInfo.InvariantCulture;
                    outputTable.Columns.Add("Id", typeof(Guid));
                    outputTable.Columns.Add("SettingId", typeof(Guid));
                    outputTable.Columns.Add("WorkflowName", typeof(string));
                    outputTable.Columns.Add("Status", typeof(int));
                    outputTable.Columns.Add("StartType", typeof(int));
                    outputTable.Columns.Add("SiteURL", typeof(string));
                    outputTable.Columns.Add("ListId", typeof(Guid));
                    outputTable.Columns.Add("SmartObjectName", typeof(string));
                    // Office365 is not read from the result; every row gets false.
                    outputTable.Columns.Add("Office365", typeof(bool));
                    outputTable.Columns.Add("DocumentLibrary", typeof(bool));
                    outputTable.Columns.Add("EditFormURL", typeof(string));
                    outputTable.Columns.Add("Folio", typeof(string));
                    outputTable.AcceptChanges();
                    while (dataReader.Read())
                    {
                        DataRow row = outputTable.NewRow();
                        // Id and SettingId go through the Guid constructor, so a DBNull, which
                        // turns into an empty string, throws FormatException.
                        row["Id"] = new Guid(dataReader["Id"].ToString());
                        row["SettingId"] = new Guid(dataReader["SettingId"].ToString());
                        row["WorkflowName"] = dataReader["WorkflowName"].ToString();
                        // Status and StartType arrive as text and are converted by the DataTable
                        // into the int columns; non-numeric text throws.
                        row["Status"] = dataReader["Status"].ToString();
                        row["StartType"] = dataReader["StartType"].ToString();
                        row["SiteURL"] = dataReader["SiteURL"].ToString();
                        row["ListId"] = dataReader["ListId"].ToString();
                        row["SmartObjectName"] = dataReader["SmartObjectName"].ToString();
                        // bool.Parse accepts True or False text in any casing; a DBNull value
                        // gives an empty string and throws.
                        row["DocumentLibrary"] = bool.Parse(dataReader["DocumentLibrary"].ToString());
                        row["EditFormURL"] = dataReader["EditFormURL"].ToString();
                        row["Office365"] = false;
                        row["Folio"] = dataReader["Folio"].ToString();
                        outputTable.Rows.Add(row);
                    }
                }

                return outputTable;
            }
            finally
            {
                // Clearing the local does not affect the table already handed back to the caller.
                outputTable = null;
                if (cnn != null)
                    cnn.Dispose();
            }
        }

        /// <summary>
        /// Update workflow SettingId column.
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="siteUrl"></param>
        /// <param name="newSettingId"></param>
        private void UpdateWorkflowSettingListSettingId(string listId, string siteUrl, string newSettingId)
        {
            // Reads every workflow for the list id and site URL; listId must be Guid text or the
            // Guid constructor throws.
            DataTable workflows = this.GetSharePointIntegrationWorkflowSetting(listId: new Guid(listId), siteURL: siteUrl);

            using (SqlConnection conn = GetOpenConnection())
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    // Prepare the statement
                    cmd.CommandText = "UPDATE [Integration].[ProcessSharePointWorkflow] SET [SettingID] = @SettingId WHERE [ID] = @ID";
                    // Every matched workflow gets the same new setting id; a newSettingId that is
                    // not Guid text throws before any update runs.
                    cmd.Parameters.AddWithValue("@SettingId", new Guid(newSettingId));
                    // The @ID parameter is created once with a placeholder and given each row's id
                    // before execution, so one command serves all rows; with no workflows no
                    // update runs.
                    cmd.Parameters.AddWithValue("@ID", null);

                    // Iterate through the workflows and execute the update SQL
                    foreach (DataRow row in workflows.Rows)
                    {
                        // The table's column is named Id; DataRow name lookup ignores case, so ID
                        // resolves to it.
                        cmd.Parameters["@ID"].Value = new Guid(row["ID"].ToString());
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Updates Workflows with new SmartObject name and list id.
        /// </summary>
        /// <param name="listSettingId">The list setting id.</param>
        /// <param name="newSmartObjectName">New SmartObject name.</param>
        /// <param name="newListId">New list id.</param>
        private void UpdateWorkflowSettings(Guid listSettingId, string newSmartObjectName, Guid newListId)
        {
            // Each workflow under the list setting is saved again keeping its status, start type,
            // site URL, document library flag, form URL and folio, with only the SmartObject name
            // and list id replaced.
            DataTable workflows = this.GetSharePointIntegrationWorkflowSetting(settingId: listSettingId);

            foreach (DataRow row in workflows.Rows)
            {
                // The settingId and EditFormUrl lookups differ in case from the column names and
                // still resolve, because DataRow name lookup ignores case.
                this.UpdateSharePointIntegrationWorkflowSetting(new Guid(row["settingId"].ToString()), row["WorkflowName"].ToString(), status: row["Status"].ToString()
                    , startType: row["StartType"].ToString(), siteURL: row["SiteURL"].ToString(), listId: newListId
                    , smartObjectName: newSmartObjectName, documentLibrary: bool.Parse(row["DocumentLibrary"].ToString())
                    , editFormUrl: row["EditFormUrl"].ToString(), folio: row["Folio"].ToString());
            }
        }

        /// <summary>
        /// Manages workflow event receiver.
        /// </summary>
        /// <param name="id">Id.</param>
        /// <param name="settingId">list setting id.</param>
        /// <param name="workflowName">Workflow name.</param>
        /// <param name="siteURL">Site URL.</param>
        /// <param name="status">state.</param>
        /// <param name="startType">start type.</param>
        /// <param name="listId">List id.</param>
        /// <param name="smartObjectName">Smartobject name.</param>
        /// <param name="documentLibrary">whether list or document library.</param>
        /// <param name="editFormUrl">Form URL</param>
        /// <returns>Return the current workflow ID.</returns>
        private DataTable UpdateSharePointIntegrationWorkflowSetting(Guid settingId, string workflowName, Guid? id = null, string siteURL = null
            , string status = null, string startType = null, Guid? listId = null, string smartObjectName = null, bool? documentLibrary = null
            , string editFormUrl = null, string folio = null)
        {
            SqlConnection cnn = null;
            DataTable outputTable;

            try
            {
                SqlCommand cmd = null;
                SqlDataReader dataReader = null;
                cnn = GetOpenConnection();

                using (cmd = new SqlCommand("[Integration].[ProcessSaveSharePointWorkflow]", cnn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Clear();
                    if (!id.HasValue)
                    {
                        // A missing id is sent explicitly as DBNull so @ID is always passed,
                        // unlike the other nullable arguments, which are not sent when null.
                        cmd.Parameters.AddWithValue("@ID", DBNull.Value);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@ID", id);
                    }

                    cmd.Parameters.AddWithValue("@SettingId", settingId);
                    cmd.Parameters.AddWithValue("@WorkflowName", workflowName);
                    cmd.Parameters.AddWithValue("@Status", status);
                    cmd.Parameters.AddWithValue("@StartType", startType);
                    cmd.Parameters.AddWithValue("@SiteURL", siteURL);
                    cmd.Parameters.AddWithValue("@ListId", listId);
                    cmd.Parameters.AddWithValue("@SmartObjectName", smartObjectName);
                    cmd.Parameters.AddWithValue("@DocumentLibrary", documentLibrary);
                    cmd.Parameters.AddWithValue("@EditFormURL", editFormUrl);
                    cmd.Parameters.AddWithValue("@Folio", folio);

                    dataReader = cmd.ExecuteReader();
                    outputTable = new DataTable("resultTable");
                    outputTable.Locale = CultureInfo.InvariantCulture;
                    outputTable.Columns.Add("Id", typeof(Guid));
                    outputTable.AcceptChanges();
                    // Only the first result row is read, so the returned table has one Id row, or
                    // none when the procedure returns nothing.
                    if (dataReader.Read())
                    {
                        DataRow row = outputTable.NewRow();
                        row["Id"] = new Guid(dataReader["Id"].ToString());
                        outputTable.Rows.Add(row);
                    }
                }

                return outputTable;
            }
            finally
            {
                outputTable = null;
                if (cnn != null)
                    cnn.Dispose();
            }
        }

        /// <summary>
        /// Creates SmartObject list setting
        /// </summary>
        /// <param name="smartObjectManagementServer">SmartObject management server</param>
        /// <param name="listSettingId">Retrieving list setting id</param>
        private void CreateDefaultListSetting(SmartObjectManagementServer smartObjectManagementServer, string siteUrl, Guid serviceInstanceId, string targetServiceObjectName,
            string targetSmoName, Guid targetSmoGuid, out string listSettingId, bool applyResetState = true)
        {
            // Stays empty when the service object is not found, which ends the method without
            // writing a setting.
            listSettingId = string.Empty;

            string targetServiceObject = smartObjectManagementServer.GetServiceInstanceServiceObject(serviceInstanceId, targetServiceObjectName);
            if (string.IsNullOrWhiteSpace(targetServiceObject))
            {
                return;
            }

            // The ListId, ListTitle and RelativeSiteUrl keys are read from the service object's
            // metadata; First throws InvalidOperationException if any is missing.
            var keys = XElement.Parse(targetServiceObject).Elements("metadata").Elements("service").Elements("key");
            var serverListID = keys.First(x => x.Attribute("name").Value == "ListId");
            var listName = keys.First(x => x.Attribute("name").Value == "ListTitle");
            var relativeURL = keys.First(x => x.Attribute("name").Value == "RelativeSiteUrl");            
            
            SiteUrlManager siteUrlManager = new SiteUrlManager(siteUrl);
            var baseSiteUrl = new Uri(siteUrlManager.InstanceSiteUrl.TrimEnd('/'), UriKind.Absolute);
            // The relative URL is given one leading slash, so combining it with the base replaces
            // the base path instead of appending to it: a base path /sites/a with relative URL
            // sites/a/sub/ gives /sites/a/sub on the base's scheme and host.
            var relativePath = new Uri(string.Format(CultureInfo.InvariantCulture, "/{0}", relativeURL.Value.Trim('/')), UriKind.Relative);
            Uri targetSiteUri = new Uri(baseSiteUrl, relativePath);
            // The combined site URL, trailing slash removed, is the one stored in a new setting.
            siteUrl = targetSiteUri.ToString().TrimEnd('/');

            var listID = new Guid(serverListID.Value);

            // Get the SharePoint Setting which has the configured list id.
            var dataTable = this.GetSharePointIntegrationSettingWithoutId(siteURL: null, listId: listID);
            // The existing setting is looked up by list id alone, since siteURL is passed as null.
            var enforceDefault = false;

            if (dataTable.Rows.Count > 0)
            {
                listSettingId = dataTable.Rows[0]["Id"].ToString();
            }

            // A default is written when no setting exists, or when the first one found has an
            // empty CreateSmartObjects value; a DBNull there also counts as empty. Otherwise the
            // existing id is returned untouched.
            if ((dataTable.Rows.Count > 0 && string.IsNullOrEmpty(dataTable.Rows[0]["CreateSmartObjects"].ToString())) || dataTable.Rows.Count == 0)
            {
                enforceDefault = true;
            }

            if (enforceDefault)
            {
                if (applyResetState)
                {
                    // With reset state applied, a minimal setting holding only the site URL, list
                    // id and title is saved, and its new id is returned; the save is expected to
                    // return at least one row.
                    var newSettingTable = this.UpdateSharePointIntegrationSetting(null, siteUrl, listID, listName.Value, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, 0, null);

                    listSettingId = newSettingTable.Rows[0]["Id"].ToString();
                    return;
                }

                // The library flag is true when the list's DefaultContentTypeId starts with the
                // prefix 0x0101.
                var isPageLibrary = keys.First(x => x.Attribute("name").Value == "DefaultContentTypeId").Value.StartsWith("0x0101") ? true : false;

                // Without reset state, a full setting is saved that names the target SmartObject
                // and the category of its Guid, with the library flag from above.
                var listSettingTable = this.UpdateSharePointIntegrationSetting(null, siteUrl, listID, listName.Value, false, null, false, null, false, null, true, false, false, false, null, false, false, targetSmoName, GetCategoryID(targetSmoGuid), null, isPageLibrary, 0, null);

                listSettingId = listSettingTable.Rows[0]["Id"].ToString();
            }
        }

        /// <summary>
        /// Create and update the SmartObject association list settings.
        /// </summary>
        /// <param name="targetListSmartObject">Targeted list SmartObject definition.</param>
        /// <param name="siteUrl">SharePoint site url.</param>
        /// <param name="selectedServiceObjects">Selected service objects for import.</param>
        /// <param name="serviceInstanceId">The current insance guid.</param>
        /// <param name="applyResetState">flag for applying the resetState column.</param>
        private void CreateSmartObjectAssociationListSettings(SmartObjectManagementServer smartObjectManagementServer, SmartObjectDefinition targetListSmartObject
            , string siteUrl, List<string> selectedServiceObjects, Guid serviceInstanceId, bool applyResetState)
        {
            SiteUrlManager siteUrlManager = new SiteUrlManager(siteUrl);
            var associations = targetListSmartObject.Associations;

            foreach (AssociationDefinition assoc in associations)
            {
                // Picks the selected service object whose generated SmartObject system name equals
                // the association's SmartObject name ignoring case; associations with no selected
                // counterpart are skipped.
                string targetServiceObjectName = selectedServiceObjects.FirstOrDefault(serviceObject => StringComparer.OrdinalIgnoreCase.Equals(ConfigHelper.GenerateSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, serviceObject), assoc.SmartObjectName));

                if (targetServiceObjectName != null)
                {
                    string listSettingId = string.Empty;
                    // Called for its side effect of creating the target's list setting; the
                    // returned setting id is not used here.
                    this.CreateDefaultListSetting(smartObjectManagementServer, siteUrl, serviceInstanceId, targetServiceObjectName, assoc.SmartObjectName, assoc.Guid, out listSettingId, applyResetState);
                }
            }
        }
    }
}
