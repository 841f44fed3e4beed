/*
 * Builds DataTables that describe a SharePoint list and the SmartForms for it, and drives
 * generation of a list's SmartObject, forms and reports. GetSharePointListDetails and
 * GetFormNamesForCurrentList both read list metadata through a management SmartObject via
 * ExecuteSmartObjectReadMethod. Both derive the list SmartObject system name the same way, from
 * the instance site URL plus the list title, server-relative URL and entity type name.
 * GenerateArtifactsForSharePointList checks access, creates the list SmartObject, then optionally
 * generates forms and reports. Each step reads the first row of the table the previous step
 * returned, so the steps must run in that order. Reading list details and writing form URLs back
 * to the list both run under the process identity, and the caller's thread principal is restored
 * in a finally block.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Categories.Client;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SecurityManagementAPI;
using SourceCode.SharePoint15;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SharePointDesigner;
using SourceCode.SmartObjects.Services.SharePoint.Integration.WorkflowManifestGeneration;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.Utilities.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        /// <summary>
        /// Returns a one-row table of list details for the list identified by listId on siteUrl. A
        /// listId that is not a GUID throws InvalidCastException before any SharePoint call is
        /// made.
        /// </summary>
        private DataTable GetSharePointListDetails(string siteUrl, string listId)
        {
            SourceCode.SmartObjects.Client.SmartPropertyCollection resultProperties = null;
            // The caller's principal is captured before the try so the finally block can restore
            // it after the impersonation below replaces it.
            System.Security.Principal.IPrincipal currentPrincipal = Thread.CurrentPrincipal;
            DataTable returnTable = null;
            DataRow returnDataRow = null;
            try
            {
                // The invariant culture keeps sorting and formatting of the table independent of
                // the server's culture.
                returnTable = new DataTable("resultTable");
                returnTable.Locale = CultureInfo.InvariantCulture;
                returnTable.Columns.Add("SiteURL", typeof(String));
                returnTable.Columns.Add("SiteName", typeof(String));
                returnTable.Columns.Add("ListName", typeof(String));
                returnTable.Columns.Add("ListId", typeof(String));
                returnTable.Columns.Add("ListInternalName", typeof(String));
                returnTable.Columns.Add("ListSourceURL", typeof(String));
                returnTable.Columns.Add("ListDefaultDisplayFormUrl", typeof(String));
                returnTable.Columns.Add("ListDefaultEditFormUrl", typeof(String));
                returnTable.Columns.Add("ListDefaultNewFormUrl", typeof(String));
                returnTable.Columns.Add("ListDescription", typeof(String));
                returnTable.Columns.Add("DocumentLibrary", typeof(Boolean));
                returnTable.Columns.Add("ListSmartObjectSystemName", typeof(String));
                returnTable.Columns.Add("BaseTemplate", typeof(String));
                returnTable.Columns.Add("BaseType", typeof(String));
                returnTable.Columns.Add("ListTemplateId", typeof(Int32));

                Guid parsedListID;
                // Guid.TryParse accepts both bare and braced GUIDs. Only the parse result is
                // checked; the original listId string is what gets sent as the Id parameter.
                if (!Guid.TryParse(listId, out parsedListID))
                {
                    throw new InvalidCastException(SourceCode.SmartObjects.Services.SharePoint.Integration.Properties.Resources.error_InvalidListIdInQueryString);
                }
                // Impersonate(IntPtr.Zero) reverts the thread to the process identity for the
                // duration of the using block. Disposing the returned context puts the previous
                // Windows identity back.
                using (System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    System.Security.Principal.WindowsIdentity currentIdentity;
                    currentIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
                    // Thread.CurrentPrincipal is set to match the reverted Windows identity, so
                    // code that checks the principal sees the same account that makes the calls.
                    Thread.CurrentPrincipal = new System.Security.Principal.WindowsPrincipal(currentIdentity);

                    //Obtain site URL
                    SiteUrlManager siteManager = new SiteUrlManager(siteUrl);

                    // Reads the list through the list-type management SmartObject for this site.
                    // The sub-site relative URL scopes the lookup to the right web under the
                    // instance site.
                    resultProperties = ExecuteSmartObjectReadMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(siteManager.InstanceSiteUrl, ManagmentSmartObjectType.List), "GetListById",
                    new Dictionary<string, string> {
                        {"K2_Int_SubSiteRelativeUrl", siteManager.SubSiteRelativeUrl},
                        {"Id", listId}},
                    true
                        );

                    //Build List source site URL
                    Uri baseUri = new Uri(siteManager.InstanceSiteUrl);
                    Uri absoluteSourceListUrl = new Uri(baseUri, resultProperties["ServerRelativeUrl"].Value);

                    returnDataRow = returnTable.NewRow();
                    returnDataRow["SiteURL"] = siteManager.InstanceSiteUrl;
                    returnDataRow["SiteName"] = resultProperties["ParentWebTitle"].Value;
                    returnDataRow["ListName"] = resultProperties["Title"].Value;
                    returnDataRow["ListId"] = resultProperties["Id"].Value;
                    returnDataRow["ListInternalName"] = resultProperties["RootFolderName"].Value;
                    returnDataRow["ListSourceURL"] = absoluteSourceListUrl.AbsoluteUri;
                    returnDataRow["ListDefaultDisplayFormUrl"] = resultProperties["DefaultDisplayFormUrl"].Value;
                    returnDataRow["ListDefaultEditFormUrl"] = resultProperties["DefaultEditFormUrl"].Value;
                    returnDataRow["ListDefaultNewFormUrl"] = resultProperties["DefaultNewFormUrl"].Value;
                    returnDataRow["ListDescription"] = resultProperties["Description"].Value;
                    // A list counts as a document library only when its BaseType equals
                    // DocumentLibrary, compared case-insensitively.
                    returnDataRow["DocumentLibrary"] = resultProperties["BaseType"].Value.Equals("DocumentLibrary", StringComparison.InvariantCultureIgnoreCase);
                    // This system name is derived the same way as listSO in
                    // GetFormNamesForCurrentList, so both methods refer to the same list
                    // SmartObject.
                    returnDataRow["ListSmartObjectSystemName"] = ConfigHelper.GenerateSmartObjectSystemName(siteManager.InstanceSiteUrl, ConfigHelper.GenerateServiceObjectSystemName(siteManager.InstanceSiteUrl, resultProperties["Title"].Value, resultProperties["ServerRelativeUrl"].Value, resultProperties["EntityTypeName"].Value));
                    returnDataRow["BaseTemplate"] = resultProperties["ListTemplate"].Value;
                    returnDataRow["BaseType"] = resultProperties["BaseType"].Value;
                    returnDataRow["ListTemplateId"] = resultProperties["ListTemplateId"].Value;
                    returnTable.Rows.Add(returnDataRow);

                }
                // The returned reference is captured here, so setting returnTable to null in the
                // finally block does not affect what the caller receives.
                return returnTable;
            }
            finally
            {
                if (resultProperties != null)
                {
                    resultProperties = null;
                }
                // Restoring the principal is the step in this finally block that has an effect
                // outside the method; it runs whether the read succeeds or throws.
                if (currentPrincipal != null)
                {
                    Thread.CurrentPrincipal = currentPrincipal;
                    currentPrincipal = null;
                }
                if (returnTable != null)
                {
                    returnTable = null;
                }
                if (returnDataRow != null)
                {
                    returnDataRow = null;
                }
            }
            
        }
        /// <summary>
        /// Lists the form names to generate for a list as rows of system name, display name and an
        /// optional default flag. Input comes from the first service object's properties. A list
        /// with no content types yields an empty table that still has its three columns.
        /// </summary>
        internal DataTable GetFormNamesForCurrentList(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance Service)
        {
            DataTable returnTable = new DataTable("returnTable");

            returnTable.Locale = CultureInfo.InvariantCulture;
            returnTable.Columns.Add("K2_Int_FormSystemName", typeof(string));
            returnTable.Columns.Add("SFFormName", typeof(string));
            returnTable.Columns.Add("K2_Int_DefaultForm", typeof(string));

            var siteUrl = Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString();
            // Braces are stripped, so {1234...} becomes 1234..., before the id is sent as ListID.
            var listId = Service.ServiceObjects[0].Properties["ListId"].Value.ToString().Replace("{", "").Replace("}", "");
            var listName = Service.ServiceObjects[0].Properties["K2_Int_ListTitle"].Value.ToString();
            bool getDefaultForm;
            // A null GetDefaultForm is read as false. Any value that bool.TryParse rejects also
            // leaves getDefaultForm false.
            bool.TryParse(Service.ServiceObjects[0].Properties["GetDefaultForm"].Value == null ? "false" : Service.ServiceObjects[0].Properties["GetDefaultForm"].Value.ToString(), out getDefaultForm);
            bool isDocumentLibrary;
            // An IsDocLib value that is not true or false leaves isDocumentLibrary false, so the
            // list is treated as an ordinary list.
            bool.TryParse(Service.ServiceObjects[0].Properties["IsDocLib"].Value.ToString(), out isDocumentLibrary);
            SiteUrlManager siteManager = new SiteUrlManager(siteUrl);

            // The management SmartObject returns the list as JSON in its JSONResult property. That
            // JSON is deserialized into a K2List whose properties, root folder and content types
            // drive the rest of the method.
            var list = JsonConvert.DeserializeObject<K2List>(ExecuteSmartObjectReadMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(siteManager.InstanceSiteUrl, default(ManagmentSmartObjectType)), "GetFormNamesForCurrentList", new Dictionary<string, string>()
            {
                 {"ListID", listId},
                 {"K2_Int_SubSiteRelativeUrl", siteManager.SubSiteRelativeUrl}
            }, false)["JSONResult"].Value);

            // The server-relative URL here comes from the list's RootFolder rather than from the
            // list itself.
            string listSO = ConfigHelper.GenerateSmartObjectSystemName(siteManager.InstanceSiteUrl,
                                ConfigHelper.GenerateServiceObjectSystemName(siteManager.InstanceSiteUrl,
                                                                             (list).GetProperty<string>("Title"),
                                                                             (list.RootFolder).GetProperty<string>("ServerRelativeUrl"),
                                                                             (list).GetProperty<string>("EntityTypeName")));

            if (list.ContentTypes.Count > 0)
            {
                // When the list reports no default content type, the first content type is used.
                var defCType = K2List.GetDefaultContentType(list) ?? list.ContentTypes.First();
                // In default-form mode only one row is produced, for the default content type, and
                // it is flagged with K2_Int_DefaultForm set to true. A document library gets its
                // Edit form; any other list gets its New form.
                if (getDefaultForm)
                {
                    //produce na entry for the default content type and then return
                    DataRow returnRow = returnTable.NewRow();
                    returnRow["K2_Int_FormSystemName"] = GenerateSFObjectSystemName(isDocumentLibrary ? ViewFormType.Edit : ViewFormType.New, listSO, defCType.GetProperty<string>("Name"), SmartFormObjectType.Form);
                    returnRow["SFFormName"] = GenerateSFObjectName(isDocumentLibrary ? ViewFormType.Edit : ViewFormType.New, listName, defCType.GetProperty<string>("Name"), true);
                    returnRow["K2_Int_DefaultForm"] = "true";
                    returnTable.Rows.Add(returnRow);

                    return returnTable;
                }
                else
                {


                    // Like defCType, this falls back to the first content type when the list
                    // reports no default.
                    var specialContentType = K2List.GetDefaultContentType(list) ?? list.ContentTypes.First();

                    string defaultContentTypeId = specialContentType.GetProperty<string>(Constants.SharePointContentType.Id);

                    // This checks whether any content type has an Id different from the default's.
                    // If none does, the list effectively has a single content type and takes the
                    // shorter branch below.
                    if (!list.ContentTypes.Select(contentType => new { contentType = contentType, id = contentType.GetProperty<string>(Constants.SharePointContentType.Id) })
                       .Where(a => a.id != defaultContentTypeId)
                       .Select(a => a.contentType)
                       .ToList()
                       .Any())
                    {
                        // Document libraries get no New form in either branch. A single-type list
                        // therefore yields New, Edit and Display rows (three), while a library
                        // yields Edit and Display (two).
                        if (!isDocumentLibrary)
                        {
                            DataRow returnRow = returnTable.NewRow();
                            // In this single-type branch the last argument to GenerateSFObjectName
                            // is false. In the per-content-type loop below it is true, so the two
                            // branches produce names differently.
                            returnRow["K2_Int_FormSystemName"] = GenerateSFObjectSystemName(ViewFormType.New, listSO, specialContentType.GetProperty<string>("Name"), SmartFormObjectType.Form);
                            returnRow["SFFormName"] = GenerateSFObjectName(ViewFormType.New, listName, specialContentType.GetProperty<string>("Name"), false);
                            returnTable.Rows.Add(returnRow);
                        }

                        DataRow returnRowEdit = returnTable.NewRow();
                        returnRowEdit["K2_Int_FormSystemName"] = GenerateSFObjectSystemName(ViewFormType.Edit, listSO, specialContentType.GetProperty<string>("Name"), SmartFormObjectType.Form);
                        returnRowEdit["SFFormName"] = GenerateSFObjectName(ViewFormType.Edit, listName, specialContentType.GetProperty<string>("Name"), false);
                        returnTable.Rows.Add(returnRowEdit);

                        DataRow returnRowView = returnTable.NewRow();
                        returnRowView["K2_Int_FormSystemName"] = GenerateSFObjectSystemName(ViewFormType.Display, listSO, specialContentType.GetProperty<string>("Name"), SmartFormObjectType.Form);
                        returnRowView["SFFormName"] = GenerateSFObjectName(ViewFormType.Display, listName, specialContentType.GetProperty<string>("Name"), false);
                        returnTable.Rows.Add(returnRowView);

                        return returnTable;
                    }
                    else
                    {
                        // Every content type gets rows, including the default one. For example,
                        // three content types give nine rows on a list and six on a library.
                        // K2_Int_DefaultForm stays DBNull in these rows.
                        foreach (var ct in list.ContentTypes)
                        {
                            if (!isDocumentLibrary)
                            {
                                DataRow returnRowNew = returnTable.NewRow();
                                returnRowNew["K2_Int_FormSystemName"] = GenerateSFObjectSystemName(ViewFormType.New, listSO, ct.GetProperty<string>("Name"), SmartFormObjectType.Form);
                                returnRowNew["SFFormName"] = GenerateSFObjectName(ViewFormType.New, listName, ct.GetProperty<string>("Name"), true);
                                returnTable.Rows.Add(returnRowNew);
                            }

                            DataRow returnRowEdit = returnTable.NewRow();
                            returnRowEdit["K2_Int_FormSystemName"] = GenerateSFObjectSystemName(ViewFormType.Edit, listSO, ct.GetProperty<string>("Name"), SmartFormObjectType.Form);
                            returnRowEdit["SFFormName"] = GenerateSFObjectName(ViewFormType.Edit, listName, ct.GetProperty<string>("Name"), true);
                            returnTable.Rows.Add(returnRowEdit);

                            DataRow returnRowView = returnTable.NewRow();
                            returnRowView["K2_Int_FormSystemName"] = GenerateSFObjectSystemName(ViewFormType.Display, listSO, ct.GetProperty<string>("Name"), SmartFormObjectType.Form);
                            returnRowView["SFFormName"] = GenerateSFObjectName(ViewFormType.Display, listName, ct.GetProperty<string>("Name"), true);
                            returnTable.Rows.Add(returnRowView);
                        }
                    }
                }
            }

            return returnTable;
        }
        /// <summary>
        /// Generates the artifacts for a list in a fixed order: the SmartObject first, then forms
        /// if requested, then reports if requested. It returns one summary row. Access is checked
        /// before anything is created.
        /// </summary>
        internal DataTable GenerateArtifactsForSharePointList(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance service)
        {
            var siteUrl = service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString();
            // The session owner's FQN is the user checked against the add-in and site URLs.
            var userId = _serverMarshalling.GetSessionManagerContext().CurrentSessionOwner.FQN;
            var addinUrl = service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value.ToString();

            // A failed check throws UnauthorizedAccessException, so no SmartObject, form or report
            // is created.
            if (!CheckAccess(addinUrl, userId, siteUrl, false, false))
            {
                throw new UnauthorizedAccessException(SourceCode.SmartObjects.Services.SharePoint.Integration.Properties.Resources.error_unauthorized);
            }

            DataTable returnValueTable = new DataTable();

            returnValueTable.Columns.Add("K2_Int_SmartObjectSystemName", typeof(String));
            returnValueTable.Columns.Add("K2_Int_CategoryId", typeof(String));

            returnValueTable.Columns.Add("K2_Int_formsUrlXml", typeof(String));
            returnValueTable.Columns.Add("K2_Int_WFReportFormUrl", typeof(String));

            // The row is created now but added to the table only at the end. Columns for steps
            // that are skipped stay DBNull.
            DataRow returnValueRow = returnValueTable.NewRow();


            // Rows[0] of the returned table must hold the new SmartObject's system name and
            // category id. The form and report steps below both need these values.
            DataTable mangedSOReturnDataTable = ManageSharePointListSmartObject(service);

            string newSoSystemName = mangedSOReturnDataTable.Rows[0]["K2_Int_SmartObjectSystemName"].ToString();

            string categoryId = mangedSOReturnDataTable.Rows[0]["K2_Int_CategoryId"].ToString();

            returnValueRow["K2_Int_SmartObjectSystemName"] = newSoSystemName;
            returnValueRow["K2_Int_CategoryId"] = categoryId;

            bool generateForms;
            // A flag value that bool.TryParse cannot parse counts as false, so forms are skipped.
            bool.TryParse(service.ServiceObjects[0].Properties["k2_Int_GenerateSmartForms"].Value.ToString(), out generateForms);

            if (generateForms)
            {
                // This calls the two-argument overload with the SmartObject just created, so the
                // forms bind to it.
                DataTable smartFormsReturnTable = GenerateSmartFormsForSharePointList(service, newSoSystemName);

                // The forms XML is both returned to the caller and, if requested, written back to
                // the list.
                string formsXmlString = smartFormsReturnTable.Rows[0]["K2_Int_formsUrlXml"].ToString();

                returnValueRow["K2_Int_formsUrlXml"] = formsXmlString;

                bool setFormsURL;
                bool.TryParse(service.ServiceObjects[0].Properties["k2_Int_SetFormsUrl"].Value.ToString(), out setFormsURL);

                if (setFormsURL)
                {
                    // As in GetSharePointListDetails, the restore is in a finally block, so the
                    // caller's principal is put back even if the write below throws.
                    System.Security.Principal.IPrincipal originalPrincipal = Thread.CurrentPrincipal;
                    try
                    {
                    using (System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero))
                    {
                        System.Security.Principal.WindowsIdentity currentIdentity;
                        currentIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
                        Thread.CurrentPrincipal = new System.Security.Principal.WindowsPrincipal(currentIdentity);

                        // Form URLs are written to the list under the process identity.
                        // K2_Int_ListId must be in a GUID format that new Guid accepts, or a
                        // FormatException is thrown.
                        SetSharePointListFormsUrlFromXml(service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString(), new Guid(service.ServiceObjects[0].Properties["K2_Int_ListId"].Value.ToString()), formsXmlString);
                    }
                    }
                    finally
                    {
                    if (originalPrincipal != null)
                    {
                        Thread.CurrentPrincipal = originalPrincipal;
                        originalPrincipal = null;
                    }
                    }

                }
            }

            bool generateReports;
            // As with the other flags, an unparseable value is read as false and reports are
            // skipped.
            bool.TryParse(service.ServiceObjects[0].Properties["k2_Int_GenerateReports"].Value.ToString(), out generateReports);

            if (generateReports)
            {
                // Reports use both the SmartObject name and the category id from the SmartObject
                // step.
                DataTable reportReturnTable = GenerateSmartFormsReportsForWorkflows(service, newSoSystemName, categoryId);

                returnValueRow["K2_Int_WFReportFormUrl"] = reportReturnTable.Rows[0]["K2_Int_WFReportFormUrl"].ToString();
            }

            returnValueTable.Rows.Add(returnValueRow);

            return returnValueTable;
        }
        /// <summary>
        /// This single-argument overload repeats the add-in access check and then delegates with an
        /// empty SmartObject system name.
        /// </summary>
        internal DataTable GenerateSmartFormsForSharePointList(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance Service)
        {
            var siteUrl = Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString();
            var userId = _serverMarshalling.GetSessionManagerContext().CurrentSessionOwner.FQN;
            var addinUrl = Service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value.ToString();

            if (!CheckAccess(addinUrl, userId, siteUrl, false, false))
            {
                throw new UnauthorizedAccessException(SourceCode.SmartObjects.Services.SharePoint.Integration.Properties.Resources.error_unauthorized);
            }

            // string.Empty is passed where GenerateArtifactsForSharePointList passes the name of
            // the SmartObject it has just created.
            return GenerateSmartFormsForSharePointList(Service, string.Empty);
        }
    }
}
