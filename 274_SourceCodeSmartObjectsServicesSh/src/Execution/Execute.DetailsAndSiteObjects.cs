/*
 * Gathers data for the service methods of this partial Execute class. The methods report on one
 * list's form and view details, list the SmartObjects tied to a site, find lists or libraries that
 * have no generated objects yet, and link, unlink or bulk-manage list SmartObjects. Every method
 * reads its inputs from the properties of the first service object. The form-details method fills
 * one shared DataRow from three parallel tasks, and the third task waits for the second. The
 * per-site methods load the service instance XML and filter its object elements by their type
 * attribute: List and Attachment count as lists, and Document counts as libraries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using System.Xml.XPath;
using Newtonsoft.Json;
using SourceCode.Collaboration.Component.Core;
using SourceCode.EventBus.SharePoint.Serializer.ProvisionService.Data.SmartObjects;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Common;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.HostServerInterfaces;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Extensions.BaseClasses;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Management.BaseClasses;
using SourceCode.SmartObjects.Management.ExportImport;
using SourceCode.SmartObjects.Metadata;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPIConnection;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Helpers;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.ServiceConfiguration;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.SiteManagement;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.SmartObjects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Security;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        /// <summary>
        /// Returns a one-row table that describes a list's form integration state. The list id is
        /// checked first: if it is not a Guid, an InvalidCastException is thrown. The site
        /// activation state is checked next. Only after both checks pass do three tasks fill the
        /// row concurrently. If any task faults, Task.WaitAll throws an AggregateException and no
        /// table is returned.
        /// </summary>
        internal DataTable GetK2ForSharePointFormDetails(ServiceInstance service)
        {
            // Captured before any task runs, so that the third task can put this principal back
            // after it temporarily switches the thread to the process identity.
            IPrincipal impersonationExecutionUser = Thread.CurrentPrincipal;
            try
            {
                Guid listId;

                var resultTable = new DataTable("resultTable");
                // OriginalSiteUrl feeds the settings and access lookups. InstanceSiteUrl builds
                // the management SmartObject name and the designer URL setting lookup.
                var siteUrlManager = new SiteUrlManager(service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString());
                string listGuid = service.ServiceObjects[0].Properties["K2_Int_ListId"].Value.ToString();
                // The string form is kept as the ListID input of the SmartObject call. The parsed
                // Guid is used for the integration setting lookup.
                if (!Guid.TryParse(listGuid, out listId))
                {
                    throw new InvalidCastException(Resources.error_InvalidListIdInQueryString);
                }

                string userLogInName = service.ServiceObjects[0].Properties["UserLogInName"].Value.ToString();

                //Site settings
                string siteState =
                    GetGeneralSetting(siteUrlManager.OriginalSiteUrl, string.Empty, "ActivationState").Value;
                // The comparison ignores case. Any other state, including an empty one, throws
                // here, before any task has started or any column exists.
                if (!siteState.Equals(Resources.label_SiteActivationActivated, StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception(Resources.error_activateSiteCollection);
                }

                // The invariant locale keeps the table's value formatting independent of the
                // server's culture.
                resultTable.Locale = CultureInfo.InvariantCulture;
                resultTable.Columns.Add("HasAccess", typeof(bool));
                resultTable.Columns.Add("SLInstalled", typeof(bool));
                resultTable.Columns.Add("SettingID", typeof(Guid));
                resultTable.Columns.Add("K2_Int_CategoryId", typeof(string));
                resultTable.Columns.Add("k2_Int_O365", typeof(bool));
                resultTable.Columns.Add("SiteName", typeof(string));
                resultTable.Columns.Add("ListName", typeof(string));
                resultTable.Columns.Add("ListInternalName", typeof(string));
                resultTable.Columns.Add("DocumentLibrary", typeof(bool));
                resultTable.Columns.Add("SmartFormsDesignerUrl", typeof(string));
                resultTable.Columns.Add("WorkflowName", typeof(string));
                resultTable.Columns.Add("IsSupportedList", typeof(string));
                resultTable.Columns.Add("IsFormsGenerationSupported", typeof(string));
                resultTable.Columns.Add("ContentTypeNames", typeof(string));
                resultTable.Columns.Add("ListUnsupportedFields", typeof(string));
                resultTable.Columns.Add("ListUnsupportedContentTypes", typeof(string));
                resultTable.Columns.Add("DorveRenType", typeof(string));
                resultTable.Columns.Add("UserHasCategoryRights", typeof(bool));
                resultTable.Columns.Add("UserNeededRights", typeof(string));
                resultTable.Columns.Add("UserNeededRightsCategoryName", typeof(string));
                resultTable.Columns.Add("k2_Int_PDActive", typeof(bool));

                // The row is not added to the table until all tasks finish. Any column that no
                // task assigns stays DBNull. For example, SettingID stays DBNull when no
                // integration setting exists for the list.
                DataRow row = resultTable.NewRow();
                row["HasAccess"] = false;

                //get current user's access rights to the form library in the host server
                var task1 = Task.Factory.StartNew(() =>
                {
                    // The encoded name is written back into the captured local variable. Only this
                    // task reads it afterwards.
                    userLogInName = EnsureUserNameEncoding(userLogInName);
                    var siteUrl = service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value.ToString();
                    // Overwrites the preset false with the access check result. That check uses
                    // the app site URL property, the encoded user name and the original site URL.
                    row["HasAccess"] = CheckAccess(siteUrl, userLogInName, siteUrlManager.OriginalSiteUrl, true, true);
                });

                var task2 = Task.Factory.StartNew(() =>
                {
                    // Only the first setting row is used. When the lookup returns no rows,
                    // SettingID, K2_Int_CategoryId and k2_Int_O365 are left unset.
                    DataTable settings = GetSharePointIntegrationSettingWithoutId(siteUrlManager.OriginalSiteUrl, listId);
                    if (settings.Rows.Count > 0)
                    {
                        row["SettingID"] = settings.Rows[0]["Id"];
                        row["K2_Int_CategoryId"] = settings.Rows[0]["CategoryId"];
                        row["k2_Int_O365"] = settings.Rows[0]["Office365"];
                    }
                });

                var task3 = Task.Factory.StartNew(() =>
                {
                    // Wait for the settings lookup so that its row values are set before this task uses the row.
                    task2.Wait();
                    SmartPropertyCollection properties;
                    // Impersonate(IntPtr.Zero) reverts the thread to the process identity until
                    // the using block ends. Thread.CurrentPrincipal is set to match, so the
                    // management SmartObject read runs under that identity.
                    using (WindowsIdentity.Impersonate(IntPtr.Zero))
                    {
                        Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                        //execute SmartObjectMethod to get the K2List
                        properties = ExecuteSmartObjectReadMethod(
                            ConfigHelper.GenerateManagmentSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.Site),
                            "GetK2ForSharePointFormDetails",
                            new Dictionary<string, string>
                            {
                                {"ListID", listGuid},
                                {"K2_Int_SubSiteRelativeUrl", siteUrlManager.SubSiteRelativeUrl}
                            }, enablePagination: true);
                    }

                    //restore the thread principal to the initial principal
                    Thread.CurrentPrincipal = impersonationExecutionUser;

                    // The whole list description arrives as JSON in the JSONResult property. Every
                    // list-derived column below comes from this deserialized object.
                    K2List k2List = JsonConvert.DeserializeObject<K2List>(properties["JSONResult"].Value);

                    //read the BaseType property to identify if the List is a DocumentLibrary or a List
                    bool isDocumentLibrary = k2List.GetProperty<int>("BaseType") == 1;

                    // The site title comes from the parent web and the list title from the list
                    // itself. The internal name is the root folder's name.
                    row["SiteName"] = k2List.ParentWeb.GetProperty<string>("Title");
                    row["ListName"] = k2List.GetProperty<string>("Title");
                    row["ListInternalName"] = k2List.RootFolder.GetProperty<string>("Name");
                    row["DocumentLibrary"] = isDocumentLibrary;

                    // The designer URL is resolved from a general setting stored against the
                    // instance site URL, not against the original site URL.
                    row["SmartFormsDesignerUrl"] =
                        ResolveSmartFormsDesignerUrl(GetGeneralSetting(siteUrlManager.InstanceSiteUrl, string.Empty, "SmartFormsDesignerFieldName").Value);

                    // These helpers take the already loaded list object, so the list is not read
                    // again for each column.
                    row["WorkflowName"] = GenerateWorkflowName(k2List);

                    row["IsSupportedList"] = IsListSupported(k2List);

                    row["ListUnsupportedFields"] = GetListUnsupportedFields(k2List);

                    row["ListUnsupportedContentTypes"] = GetListUnsupportedContentTypes(k2List);

                    //this call is really time consuming
                    using (DataTable formsGenerationResult = IsFormsGenerationSupported(k2List))
                    {
                        // Only the first row of the forms-generation result is used. Both columns
                        // are copied before the using block disposes that table.
                        row["IsFormsGenerationSupported"] = formsGenerationResult.Rows[0]["IsFormsGenerationSupported"];
                        row["ContentTypeNames"] = formsGenerationResult.Rows[0]["ContentTypeNames"];
                    }

                    // The value comes from the host server configuration key [INSTALLTYPE] and is
                    // stored as returned.
                    row["DorveRenType"] = _serverMarshalling.GetSecurityManagerContext().GetHostServerConfigurationValue("[INSTALLTYPE]");

                    //check the user's rights on the category when no category is configured yet
                    string neededRightsCategoryName = string.Empty;
                    // Stays 0 when the category check is skipped. In that case
                    // userHasCategoryRights is true, so the bit tests below never run.
                    long categoryRights = 0L;
                    // The category rights check runs only when no integration setting supplied a
                    // category id; this reads the row that task2 fills, and this task waits for
                    // task2 first, so the column is already set when the check runs.
                    bool userHasCategoryRights = string.IsNullOrWhiteSpace(row["K2_Int_CategoryId"].ToString())
                        ? IsAuthorizedForSP2013InstanceSubCategory(siteUrlManager, listId, isDocumentLibrary ? "Libraries" : "Lists", out neededRightsCategoryName, out categoryRights)
                        : true;
                    // True either because a category id already exists or because the check itself
                    // passed.
                    row["UserHasCategoryRights"] = userHasCategoryRights;
                    if (!userHasCategoryRights)
                    {
                        // The two single-bit masks are tested in order. If the first bit is clear,
                        // the row needs "view". If only the second bit is clear, it needs
                        // "create", and the category name is recorded. If both bits are set, both
                        // needed-rights columns stay DBNull. When the check leaves categoryRights
                        // at 0, the first branch yields "view".
                        if ((categoryRights & 33554432L) == 0L)
                        {
                            row["UserNeededRights"] = "view";
                        }
                        else if ((categoryRights & 16777216L) == 0L)
                        {
                            row["UserNeededRights"] = "create";
                            row["UserNeededRightsCategoryName"] = neededRightsCategoryName;
                        }
                    }

                    // This feature status goes through the service assembly's marshalling object,
                    // unlike the install type above, which uses this class's own
                    // _serverMarshalling.
                    row["k2_Int_PDActive"] = _serviceAssembly._serverMarshalling.GetConfigurationManagerContext().GetFeatureStatus("P&D.WebUI");
                });

                // Wait for all tasks to complete
                Task.WaitAll(task1, task2, task3);

                // The row is added only after all three tasks have completed, so the caller never
                // sees a partly filled row.
                resultTable.Rows.Add(row);
                return resultTable;
            }
            finally
            {
                // Only the local reference is cleared here. Restoring Thread.CurrentPrincipal
                // happens inside the third task, not in this block.
                if (impersonationExecutionUser != null)
                {
                    impersonationExecutionUser = null;
                }
            }
        }

        /// <summary>
        /// A synchronous counterpart of the form details method that takes the site URL and list id
        /// as strings. It skips the activation, access, settings and category checks and returns
        /// only the list support columns. If the list id is not a Guid, new Guid throws a
        /// FormatException at the workflow name step.
        /// </summary>
        internal DataTable GetK2ForSharePointViewDetails(ServiceInstance service)
        {
            var resultTable = new DataTable("resultTable");
            //Site Url & List id
            string listUrl = service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString();
            string listGuid = service.ServiceObjects[0].Properties["K2_Int_ListId"].Value.ToString();

            resultTable.Locale = CultureInfo.InvariantCulture;
            resultTable.Columns.Add("WorkflowName", typeof(string));
            resultTable.Columns.Add("IsSupportedList", typeof(string));
            resultTable.Columns.Add("IsFormsGenerationSupported", typeof(string));
            resultTable.Columns.Add("ContentTypeNames", typeof(string));
            resultTable.Columns.Add("ListUnsupportedFields", typeof(string));
            resultTable.Columns.Add("ListUnsupportedContentTypes", typeof(string));

            DataRow row = resultTable.NewRow();

            bool isDocumentLibrary;
            // A missing or unparsable IsDocLib value is treated as false. The list is then checked
            // as a List rather than a Library management type.
            if (!bool.TryParse(service.ServiceObjects[0].Properties["IsDocLib"].Value.ToString(), out isDocumentLibrary))
            {
                isDocumentLibrary = false;
            }

            // Each helper here is passed the URL and id rather than a loaded list object. As a
            // result, the list is looked up separately for each column.
            row["WorkflowName"] = GenerateWorkflowName(new Guid(listGuid), listUrl);

            row["IsSupportedList"] = IsListSupported(listUrl, listGuid, isDocumentLibrary ? ManagmentSmartObjectType.Library : ManagmentSmartObjectType.List);

            row["ListUnsupportedFields"] = GetListUnsupportedFields(listUrl, listGuid);

            row["ListUnsupportedContentTypes"] = GetListUnsupportedContentTypes(listUrl, listGuid);

            //this call is really time consuming
            using (DataTable formsGenerationResult = IsFormsGenerationSupported(listUrl, listGuid))
            {
                // Only the first result row is read. Both values are copied before the result
                // table is disposed.
                row["IsFormsGenerationSupported"] = formsGenerationResult.Rows[0]["IsFormsGenerationSupported"];
                row["ContentTypeNames"] = formsGenerationResult.Rows[0]["ContentTypeNames"];
            }

            resultTable.Rows.Add(row);
            return resultTable;
        }

        /// <summary>
        /// Returns SmartObject rows for a site, chosen by smoAccessType, which is compared without
        /// regard to case. "List" covers List and Attachment objects, "Library" covers Document
        /// objects, and "Additional" covers linked SmartObjects that are not integrated list
        /// objects. Any other value returns the empty table with its columns defined. The finally
        /// block only clears locals; the table reference has already been chosen as the return
        /// value.
        /// </summary>
        internal DataTable GetSmartObjectsPerSite(ServiceInstance Service)
        {
            SiteUrlManager siteUrlManager = null;
            DataTable resultTable = null;
            XElement rootSOManagment = null;
            IEnumerable<XElement> smartObjectList = null;
            List<Guid> smartObjectAdditionalList = null;
            List<Guid> smartObjectNonAdditionalList = null;
            List<KeyValuePair<Guid, string>> smartObjectsFromSiteUrlLinkedToSoMgmt = null;
            try
            {

                //Function Parameter
                string smoAccessTypeProp = Service.ServiceObjects[0].Properties["smoAccessType"].Value.ToString();

                //Site url
                siteUrlManager = new SiteUrlManager(Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString());

                resultTable = new DataTable("resultTable");
                resultTable.Locale = CultureInfo.InvariantCulture;
                resultTable.Columns.Add("smoAccessIdProp", typeof(Guid));
                resultTable.Columns.Add("smoAccessNameProp", typeof(string));
                resultTable.Columns.Add("smoAccessScopeProp", typeof(string));
                resultTable.Columns.Add("smoAccessCategoryProp", typeof(string));
                resultTable.Columns.Add("smoType", typeof(string));
                resultTable.Columns.Add("smoAccessListIdProp", typeof(Guid));

                // The root element of the service instance XML. Its name attribute is passed to
                // the row builder for the List and Library cases.
                rootSOManagment = GetServiceInstanceXml(siteUrlManager.InstanceSiteUrl);

                // Passed to AddSmartObjectPerSiteRows in the List and Library cases. It starts
                // empty on every call.
                smartObjectNonAdditionalList = new List<Guid>();
                if (string.Equals(smoAccessTypeProp, "List", StringComparison.OrdinalIgnoreCase))
                {
                    // query xml then the manager smart object to get preformated object table

                    smartObjectList = rootSOManagment.XPathSelectElements("serviceobject/objects/object")
                                                     .Where(x => x.Attribute("type") != null && (string.Equals(x.Attribute("type").Value, "List", StringComparison.OrdinalIgnoreCase)
                                                                                              || string.Equals(x.Attribute("type").Value, "Attachment", StringComparison.OrdinalIgnoreCase)));

                    // The row builder receives the filtered elements, the instance name, the URL
                    // manager, the collecting list and the requested access type.
                    AddSmartObjectPerSiteRows(smartObjectList, resultTable, rootSOManagment.Attribute("name").Value, siteUrlManager, smartObjectNonAdditionalList, smoAccessTypeProp);
                }
                else if (string.Equals(smoAccessTypeProp, "Library", StringComparison.OrdinalIgnoreCase))
                {
                    // Library mode keeps only objects whose type is Document, ignoring case.
                    // Elements with no type attribute are skipped.
                    smartObjectList = rootSOManagment.XPathSelectElements("serviceobject/objects/object")
                                                     .Where(x => x.Attribute("type") != null && string.Equals(x.Attribute("type").Value, "Document", StringComparison.OrdinalIgnoreCase));

                    AddSmartObjectPerSiteRows(smartObjectList, resultTable, rootSOManagment.Attribute("name").Value, siteUrlManager, smartObjectNonAdditionalList, smoAccessTypeProp);
                }
                else if (string.Equals(smoAccessTypeProp, "Additional", StringComparison.OrdinalIgnoreCase))
                {
                    //Get All Site Linked to JalteTec Object
                    smartObjectsFromSiteUrlLinkedToSoMgmt = GetSiteUrlLinkedSMO(siteUrlManager.InstanceSiteUrl, siteUrlManager.SubSiteRelativeUrl);

                    //get all our SmartObject
                    smartObjectList = rootSOManagment.XPathSelectElements("serviceobject/objects/object")
                                                     .Where(x => x.Attribute("type") != null && (string.Equals(x.Attribute("type").Value, "List", StringComparison.OrdinalIgnoreCase)
                                                                                              || string.Equals(x.Attribute("type").Value, "Attachment", StringComparison.OrdinalIgnoreCase)
                                                                                              || string.Equals(x.Attribute("type").Value, "Document", StringComparison.OrdinalIgnoreCase)));

                    //Get smartObject Guid to know which to skip
                    smartObjectAdditionalList = new List<Guid>();

                    // Builds the system name of every integrated list, attachment and document
                    // object, so their Guids can be found and excluded from the additional
                    // results.
                    List<string> smartObjectToFind = new List<string>();
                    foreach (XElement xmlInfo in smartObjectList)
                    {
                        smartObjectToFind.Add(ConfigHelper.GenerateSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, xmlInfo.Attribute("name").Value));
                    }

                    // When the instance has no integrated objects, nothing is looked up.
                    // Additional mode then returns an empty table, even if linked SmartObjects
                    // exist.
                    if (smartObjectToFind.Count > 0)
                    {
                        SmartObjectExplorer SmartObjectExplorerList = ConfigHelper.GetSmartObjects(smartObjectToFind.ToArray(), _hostServerConnectionString);
                        List<Guid> soGuuidList = new List<Guid>();

                        foreach (SmartObjectInfo soItem in SmartObjectExplorerList.SmartObjects)
                            soGuuidList.Add(soItem.Guid);

                        // Any SmartObject whose Guid is in this list is treated as integrated and
                        // skipped in the loop below.
                        smartObjectAdditionalList.AddRange(soGuuidList);

                        // The management server connection is opened and impersonated for the
                        // session's cookie. It is closed only after the loop has finished.
                        SmartObjectManagementServer smoMgmtService = new SmartObjectManagementServer();
                        smoMgmtService.CreateConnection();
                        smoMgmtService.Connection.Open(_hostServerConnectionString);
                        smoMgmtService.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);

                        //Get the Smart Object
                        SmartObjectExplorer SmartObjectExplorerFromSiteList = ConfigHelper.GetSmartObjects(smartObjectsFromSiteUrlLinkedToSoMgmt.Select(s => s.Key).ToArray(), _hostServerConnectionString);

                        // Iterates the SmartObjects linked to the site URL. Each one not already
                        // integrated becomes one row of type Additional, scoped to the site
                        // collection label.
                        foreach (SmartObjectInfo soItem in SmartObjectExplorerFromSiteList.SmartObjects)
                        {
                            if (smartObjectAdditionalList.Contains(soItem.Guid))
                                continue;

                            DataRow row = resultTable.NewRow();

                            row["smoAccessIdProp"] = soItem.Guid;
                            row["smoAccessNameProp"] = soItem.Metadata.DisplayName;
                            row["smoAccessCategoryProp"] = GetCategoryPathWithSmoId(soItem.Guid);
                            // The SmartObject Guid fills both the id column and the list id
                            // column, because these rows are not tied to a list.
                            row["smoAccessListIdProp"] = soItem.Guid;
                            row["smoAccessScopeProp"] = Resources.label_linkSmOScopeForSiteColl;
                            row["smoType"] = "Additional";
                            resultTable.Rows.Add(row);
                        }

                        //disconnect from the server now that we are done
                        smoMgmtService.Connection.Close();
                    }
                }

                return resultTable;
            }
            finally
            {
                siteUrlManager = null;
                resultTable = null;
                rootSOManagment = null;
                smartObjectList = null;
                smartObjectNonAdditionalList = null;
                smartObjectAdditionalList = null;
                smartObjectsFromSiteUrlLinkedToSoMgmt = null;
            }
        }

        /// <summary>
        /// Reads the site URL, the SmartObject id and the link flag, then links or unlinks that
        /// SmartObject for the site. bool.Parse accepts only "true" or "false", ignoring case and
        /// surrounding whitespace. Any other smoLinkSMO value throws a FormatException before
        /// anything is changed.
        /// </summary>
        internal void LinkOrUnlinkSmartOjectPerSite(ServiceInstance Service)
        {
            //Function Parameter
            string smoAccessIdProp = string.Empty;
            bool smoLinkSMOProp = false;

            //Site url
            string sourceSiteUrlProp = Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString();


            smoAccessIdProp = Service.ServiceObjects[0].Properties["smoAccessIdProp"].Value.ToString();
            smoLinkSMOProp = bool.Parse(Service.ServiceObjects[0].Properties["smoLinkSMO"].Value.ToString());


            LinkOrUnlinkSmartOject(sourceSiteUrlProp, smoAccessIdProp, smoLinkSMOProp);
        }

        /// <summary>
        /// Returns the id and title of each visible list or library on the site that is supported
        /// and not yet integrated. The finally block only clears locals after the return value has
        /// been chosen.
        /// </summary>
        internal DataTable GetNonGeneratedListsOrLibrariesPerSite(ServiceInstance Service)
        {
            DataTable smartObjectResult = null;
            DataTable resultTable = null;
            DataRow row = null;
            SiteUrlManager siteUrlManager = null;

            XElement rootSOManagment = null;

            //List of listId already managed by SharePoint integration service
            List<string> listIDAlreadyIntegratedWithSPService = null;

            try
            {

                resultTable = new DataTable("resultTable");
                resultTable.Locale = CultureInfo.InvariantCulture;
                resultTable.Columns.Add("ListId", typeof(Guid));
                resultTable.Columns.Add("ListName", typeof(string));

                //Site url
                string instanceSiteUrlProp = Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString();
                siteUrlManager = new SiteUrlManager(instanceSiteUrlProp);

                //Query related to the service instance
                rootSOManagment = GetServiceInstanceXml(siteUrlManager.InstanceSiteUrl);

                // A strict parse: a missing or malformed IsDocLib value throws here instead of
                // defaulting to false.
                bool isDocumentLibrary = bool.Parse(Service.ServiceObjects[0].Properties["IsDocLib"].Value.ToString());
                if (isDocumentLibrary)
                {
                    // Reads the site's visible libraries through the Management Library
                    // SmartObject without pagination. The Document entries of the instance XML are
                    // then read to find ListId values already integrated.
                    smartObjectResult = ExecuteSmartObjectListMethod(ConfigHelper.GenerateSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, "Management Library"),
                       "GetLibraries",
                        new Dictionary<string, string>
                        {
                           {"K2_Int_SubSiteRelativeUrl", siteUrlManager.SubSiteRelativeUrl},
                           {"Hidden", "false"}
                        }, enablePagination: false);

                    //Get backup from the server
                    listIDAlreadyIntegratedWithSPService = rootSOManagment.XPathSelectElements("serviceobject/objects/object")
                                                                      .Where(x => x.Attribute("type") != null && string.Equals(x.Attribute("type").Value, "Document", StringComparison.OrdinalIgnoreCase))
                                                                      .Select(x => x.XPathSelectElement("metadata/service/key[@name='ListId']").Value).ToList();

                }
                else
                {
                    // Same as the library branch but for lists. Integrated entries here are those
                    // of type List or Attachment.
                    smartObjectResult = ExecuteSmartObjectListMethod(ConfigHelper.GenerateSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, "Management List"),
                        "GetLists",
                        new Dictionary<string, string>
                        {
                           {"K2_Int_SubSiteRelativeUrl", siteUrlManager.SubSiteRelativeUrl},
                           {"Hidden", "false"}
                        }, enablePagination: false);

                    //Get backup from the server
                    listIDAlreadyIntegratedWithSPService = rootSOManagment.XPathSelectElements("serviceobject/objects/object")
                                                                      .Where(x => x.Attribute("type") != null && (string.Equals(x.Attribute("type").Value, "List", StringComparison.OrdinalIgnoreCase)
                                                                                                               || string.Equals(x.Attribute("type").Value, "Attachment", StringComparison.OrdinalIgnoreCase)))
                                                                      .Select(x => x.XPathSelectElement("metadata/service/key[@name='ListId']").Value).ToList();
                }

                // Chosen once from the IsDocLib flag. It tells the support check which kind of
                // object each row represents.
                var managmentSmartObjectType = isDocumentLibrary ? ManagmentSmartObjectType.Library : ManagmentSmartObjectType.List;

                // Calls IsListSupported once for every returned list, so the cost grows with the
                // number of lists on the site.
                foreach (DataRow listInfo in smartObjectResult.Rows)
                {
                    // The integrated check is an exact string Contains against the ListId metadata
                    // values. An id written in a different Guid format, such as different case or
                    // braces, would not match and would be listed again.
                    string listIDProp = listInfo["ID"].ToString();
                    //eliminate the list which are not supported
                    if (IsListSupported(siteUrlManager.OriginalSiteUrl, listIDProp, managmentSmartObjectType)                   
                        //eliminate the list which are already managed via SharePoint integration service
                        && !listIDAlreadyIntegratedWithSPService.Contains(listIDProp))
                    {
                        row = resultTable.NewRow();
                        // Guid.Parse throws if a supported, non-integrated row's ID is not a valid
                        // Guid.
                        row["ListId"] = Guid.Parse(listIDProp);
                        row["ListName"] = listInfo["Title"].ToString();

                        resultTable.Rows.Add(row);
                    }
                }

                return resultTable;
            }
            finally
            {
                smartObjectResult = null;
                row = null;
                resultTable = null;
                siteUrlManager = null;
                rootSOManagment = null;
                listIDAlreadyIntegratedWithSPService = null;
            }
        }

        /// <summary>
        /// Parses the ListIdsXml property and calls ManageSharePointListSmartObject once per
        /// matched value element, in document order, with the site URL and the link scope. If no
        /// elements match, nothing is done. A malformed XML string throws from XElement.Parse
        /// before any list is processed.
        /// </summary>
        internal void ManageMultipleSharePointListSmartObject(ServiceInstance Service)
        {
            string sourceSiteUrlProp = Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString();
            string smoAccessScopeProp = Service.ServiceObjects[0].Properties["k2_Int_LinkSmOScope"].Value.ToString();
            XElement listIdsObjects = XElement.Parse(Service.ServiceObjects[0].Properties["ListIdsXml"].Value.ToString());
            IEnumerable<XElement> siteIDS = listIdsObjects.XPathSelectElements("object/fields/field/value");

            foreach (XElement siteId in siteIDS)
            {
                // The explicit string cast takes the element's text content, which is used as the
                // list id.
                string listId = (string)siteId;
                ManageSharePointListSmartObject(sourceSiteUrlProp, listId, smoAccessScopeProp, true, false);
            }
        }
    }
}
