/*
 * Serves a set of service-object methods that each take their inputs from the first service
 * object, call a helper, database or server API, and return results as a DataTable (one method
 * returns nothing). The form methods do three jobs: they check a list's form URLs against a stored
 * procedure, page through forms together with their category paths, and choose page types before
 * handing off to a shared per-category lookup. The general-setting methods read, decode and
 * forward values to ManageGeneralSettings, GetGeneralSetting and ListGeneralSettings.
 * ExecuteSmartObject runs a named method once per XML item and collects one return property from
 * each run. The two app-settings methods switch to the process identity, align
 * Thread.CurrentPrincipal with it, and restore the caller's principal in finally.
 */
using SourceCode.Categories.Client;
using SourceCode.Data;
using SourceCode.Forms.Management;
using SourceCode.Forms.Management.Filters;
using SourceCode.Forms.Utilities;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.BaseClasses;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPIConnection;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Filters;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.Xml;
using System;
using System.Data;
using System.Globalization;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        /// <summary>
        /// Gets the list's new, edit and display form URLs and asks the database whether any of
        /// them is already recorded. The procedure's scalar answer comes back in a one-row,
        /// one-column table. SiteUrl and ListContentTypeId may be absent and then become null, but
        /// InternalListId must parse as a GUID, or the method throws before any lookup runs.
        /// </summary>
        internal DataTable DoesAnyListFormsUrlExist(ServiceInstance service)
        {
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Properties serviceProperties = service.ServiceObjects[0].Properties;

            // Get the SiteUrl.
            var siteUrl = serviceProperties[PropertyDefinitions.SiteUrl.Name]?.Value?.ToString();

            // Get the ListContentTypeId.
            var listContentTypeId = serviceProperties[PropertyDefinitions.ListContentTypeId.Name]?.Value?.ToString();

            // Get the InternalListId.
            var internalListId = serviceProperties[PropertyDefinitions.InternalListId.Name]?.Value?.ToString();
            if (!Guid.TryParse(internalListId, out var listId))
            {
                throw new Exception(string.Format(Properties.Resources.error_CouldNotParsePropertyAsGuid, PropertyDefinitions.ListContentTypeId.DisplayName));
            }

            // Get the SharePoint List's Forms' Urls.
            DataTable formUrlTable = GetSharePointListFormsUrl(siteUrl, listId, listContentTypeId, string.Empty, null);
            var dacSettings = new DacSettings
            {
                ConnectionString = _sqlConnectionString,
            };

            // Impersonate(IntPtr.Zero) reverts the thread to the process identity, so the database
            // call runs as the service account rather than the caller. Disposing the returned
            // context at the end of the using block restores the previous identity.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            using (var dac = new Dac(dacSettings))
            {
                // The arguments after the procedure name alternate parameter name and value. Only
                // row 0 of the URL table is read, so the URL lookup above must return at least one
                // row or the index access throws. The list id is sent as the original string, not
                // the parsed Guid.
                object result = dac.ExecuteScalar(
                    CommandType.StoredProcedure,
                    "[Integration].[DoesAnyListFormsUrlExist]",
                    "StartFormUrl",
                    formUrlTable.Rows[0][PropertyDefinitions.NewFormUrl.Name],
                    "EditFormUrl",
                    formUrlTable.Rows[0][PropertyDefinitions.EditFormUrl.Name],
                    "DisplayFormUrl",
                    formUrlTable.Rows[0][PropertyDefinitions.DisplayFormUrl.Name],
                    "ListId",
                    internalListId);

                // Wraps the scalar as-is in a single-row, single-string-column table, so the
                // caller gets a DataTable result like the other methods here.
                var smartObjectResultTable = new DataTable("resultTable");
                smartObjectResultTable.Columns.Add("k2_Int_Result", typeof(string));
                smartObjectResultTable.Rows.Add(result);

                return smartObjectResultTable;
            }
        }

        /// <summary>
        /// Returns one page of forms with their category details. The filter XML comes from the
        /// first method of the first service object. pageNumber is lowered by one before it reaches
        /// Criteria, so page 1 is requested as 0. Each form's category is looked up and walked
        /// upward to build CatFullPath.
        /// </summary>
        internal DataTable GetForms(ServiceInstance Service, int pageNumber, int pageSize)
        {
            var smartObjectResultTable = new DataTable("resultTable");

            // An invariant locale makes string comparisons in sorting and filtering on this table
            // independent of the server's culture.
            smartObjectResultTable.Locale = CultureInfo.InvariantCulture;
            smartObjectResultTable.Columns.Add("FormID", typeof(Guid));
            smartObjectResultTable.Columns.Add("FormName", typeof(string));
            smartObjectResultTable.Columns.Add("FormDisplayName", typeof(string));
            smartObjectResultTable.Columns.Add("FormVanityName", typeof(string));
            smartObjectResultTable.Columns.Add("CategoryId", typeof(int));
            smartObjectResultTable.Columns.Add("CategoryName", typeof(string));
            smartObjectResultTable.Columns.Add("ParentCatId", typeof(int));
            smartObjectResultTable.Columns.Add("ParentCatName", typeof(string));
            smartObjectResultTable.Columns.Add("CatFullPath", typeof(string));
            using (var formsManager = new FormsManager())
            {
                using (var baseAPIConnection = formsManager.CreateConnection())
                {
                    baseAPIConnection.Open(_hostServerConnectionString);
                    // The connection is opened before ImpersonateIfPassThrough runs, and the
                    // category server and helper reuse this same connection, so the category
                    // lookups run under whatever identity that call sets up.
                    formsManager.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);
                    CategoryServer categoryServerHelper = new CategoryServer() { Connection = baseAPIConnection };
                    CategoryManager categoryManager = categoryServerHelper.GetCategoryManager(1, true);
                    CategoryHelper categoryHelper = new CategoryHelper(baseAPIConnection);

                    string outputFilter = Service.ServiceObjects[0].Methods[0].Filter;
                    Criteria criteria = null;
                    // With no filter at all, only the system-form expression restricts the query.
                    if (string.IsNullOrEmpty(outputFilter))
                    {
                        var filterExp = FormsFilter.SystemFormExpression() as LogicalExpression;
                        criteria = new Criteria(pageSize, (pageNumber - 1), filterExp);
                    }
                    else if (outputFilter.Contains("<or>") || outputFilter.Contains(@"name=""CatFullPath"""))
                    {
                        if (outputFilter.Contains("name=\"FormDisplayName\""))
                        {
                            var filterOnDisplayName = XDocument.Parse(outputFilter).XPathSelectElement("/filterexp/or/left/contains").ToString();
                            FormsFilter filter = new FormsFilter(filterOnDisplayName);
                            var filterExp = filter.Create() as LogicalExpression;
                            criteria = new Criteria(pageSize, (pageNumber - 1), filterExp);
                        }
                        else
                        {
                            var filterExp = FormsFilter.SystemFormExpression() as LogicalExpression;
                            criteria = new Criteria(pageSize, (pageNumber - 1), filterExp);
                        }
                    }
                    else
                    {
                        FormsFilter filter = new FormsFilter(outputFilter);
                        var filterExp = filter.Create() as LogicalExpression;
                        criteria = new Criteria(pageSize, (pageNumber - 1), filterExp);
                    }

                    FormCollection formCol = formsManager.GetForms(criteria);
                    foreach (FormInfo forminfo in formCol.Forms)
                    {
                        DataRow formRow = smartObjectResultTable.NewRow();
                        // GetFormCategory supplies only the category id, which is then resolved
                        // against the manager's category tree so that names and parents are
                        // available.
                        CategoryHelper.Category categoryInfo = categoryHelper.GetFormCategory(forminfo.Guid);
                        var form = categoryManager.Categories.GetCategoryById(categoryInfo.Id);
                        StringBuilder categoryHierachy = new StringBuilder();
                        var current = form;
                        // Builds the path from the form's category upward, prepending "/name" at
                        // each step and stopping at the first category that has no parent; that
                        // category's name is not included. Example: Leave → HR → top. The first
                        // pass gives "/Leave", the second gives "/HR/Leave", and the loop then
                        // stops at top.
                        while (current.ParentCategory != null)
                        {
                            categoryHierachy.Insert(0, current.Name);
                            categoryHierachy.Insert(0, "/");
                            current = current.ParentCategory;
                        }

                        formRow["FormID"] = forminfo.Guid.ToString();
                        formRow["FormDisplayName"] = forminfo.DisplayName;
                        // FormName keeps the raw form name, while FormVanityName holds the same
                        // name passed through UrlHelper.VanityEncode.
                        formRow["FormVanityName"] = UrlHelper.VanityEncode(forminfo.Name);
                        formRow["FormName"] = forminfo.Name;
                        formRow["CategoryId"] = form.Id.ToString();
                        formRow["CategoryName"] = form.Name;
                        formRow["ParentCatId"] = form.ParentCatId.ToString();
                        // A category without a parent reports the literal "root" as its parent
                        // name, and its CatFullPath is empty because the loop above stops at once.
                        if (form.ParentCategory != null)
                        {
                            formRow["ParentCatName"] = form.ParentCategory.Name;
                        }
                        else
                        {
                            formRow["ParentCatName"] = "root";
                        }

                        formRow["CatFullPath"] = categoryHierachy.ToString();
                        smartObjectResultTable.Rows.Add(formRow);
                    }
                }
            }

            return smartObjectResultTable;
        }

        /// <summary>
        /// Chooses which form page types to request and delegates to the four-argument
        /// GetFormsPerCategory overload. ListAllForms may be unset and then counts as false.
        /// K2_Int_SiteUrl, CategoryId and IsDocLib must be present, and the last two must parse, or
        /// ToString, int.Parse or bool.Parse throws.
        /// </summary>
        internal DataTable GetFormsPerCategory(ServiceInstance Service)
        {
            string siteUrl = Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString();
            int categoryId = int.Parse(Service.ServiceObjects[0].Properties["CategoryId"].Value.ToString());
            bool IsDocLib = bool.Parse(Service.ServiceObjects[0].Properties["IsDocLib"].Value.ToString());
            bool ListAllForms = Service.ServiceObjects[0].Properties["ListAllForms"].Value != null ? bool.Parse(Service.ServiceObjects[0].Properties["ListAllForms"].Value.ToString()) : false;

            // Get the forms for the specific category and site collection

            System.Collections.Generic.List<string> PageTypes = null;
            try
            {
                // Example: ListAllForms false with IsDocLib true gives EDIT and DISPLAY, and
                // IsDocLib false adds NEW. With ListAllForms true the list stays null, and null is
                // what the overload receives.
                if (!ListAllForms)
                {
                    PageTypes = new System.Collections.Generic.List<string>() { "EDIT", "DISPLAY" };
                    if (!IsDocLib)
                    {
                        PageTypes.Add("NEW");
                    }
                }

                return GetFormsPerCategory(siteUrl, categoryId, IsDocLib, PageTypes);
            }
            finally
            {
                PageTypes = null;
            }
        }

        /// <summary>
        /// Works like the method above but always requests NEW, EDIT and DISPLAY whatever IsDocLib
        /// is, adding REPORT when IncludeReportForms is true. IsDocLib is still passed on, and
        /// IncludeReportForms is required and must parse as a bool.
        /// </summary>
        internal DataTable GetFormsPerCategoryAsCurrentUser(ServiceInstance Service)
        {
            string siteUrl = Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString();
            int categoryId = int.Parse(Service.ServiceObjects[0].Properties["CategoryId"].Value.ToString());
            bool IsDocLib = bool.Parse(Service.ServiceObjects[0].Properties["IsDocLib"].Value.ToString());
            bool IncludeReportForms = bool.Parse(Service.ServiceObjects[0].Properties["IncludeReportForms"].Value.ToString());

            System.Collections.Generic.List<string> PageTypes = null;
            try
            {
                PageTypes = new System.Collections.Generic.List<string>() { "NEW", "EDIT", "DISPLAY" };
                if (IncludeReportForms)
                {
                    PageTypes.Add("REPORT");
                }
                return GetFormsPerCategory(siteUrl, categoryId, IsDocLib, PageTypes);
            }
            finally
            {
                PageTypes = null;
            }
        }

        /// <summary>
        /// Stores one setting through ManageGeneralSettings as an UPDATE. SiteURL, Value and Type
        /// are required. Key and Decode are optional, and a missing Key is sent as an empty string.
        /// </summary>
        internal DataTable SaveGeneralSetting(ServiceInstance Service)
        {
            string siteUrl = Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString();
            string value = Service.ServiceObjects[0].Properties["Value"].Value.ToString();
            string decodeString = Service.ServiceObjects[0].Properties["Decode"].Value != null ? Service.ServiceObjects[0].Properties["Decode"].Value.ToString() : string.Empty;
            bool decode = false;
            // Decoding happens only when Decode parses as true; false or unparseable text leaves
            // both values untouched. For example, "a%2Fb+c" becomes "a/b c". Key and Type are
            // never decoded.
            if (!string.IsNullOrEmpty(decodeString))
            {
                if (bool.TryParse(decodeString, out decode) && decode)
                {
                    siteUrl = System.Web.HttpUtility.UrlDecode(siteUrl);
                    value = System.Web.HttpUtility.UrlDecode(value);
                }
            }

            return ManageGeneralSettings(
                    siteUrl,
                    Service.ServiceObjects[0].Properties["Key"].Value != null ? Service.ServiceObjects[0].Properties["Key"].Value.ToString() : string.Empty,
                    Service.ServiceObjects[0].Properties["Type"].Value.ToString(),
                    value,
                    Caching.SettingSyncType.UPDATE,
                    true).ToDataTable();
        }

        /// <summary>
        /// Reads one setting. SiteURL, Key and Type are all required here, unlike the save path,
        /// where Key is optional.
        /// </summary>
        internal DataTable GetGeneralSetting(ServiceInstance Service)
        {
            string siteUrl = Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString();
            string key = Service.ServiceObjects[0].Properties["Key"].Value.ToString();
            string type = Service.ServiceObjects[0].Properties["Type"].Value.ToString();
            return GetGeneralSetting(siteUrl, key, type).ToDataTable();
        }

        /// <summary>
        /// Deletion reuses ManageGeneralSettings with an empty value and the DELETE sync type. All
        /// three identifying properties are required.
        /// </summary>
        internal DataTable DeleteGeneralSetting(ServiceInstance Service)
        {
            string siteUrl = Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString();
            string key = Service.ServiceObjects[0].Properties["Key"].Value.ToString();
            string type = Service.ServiceObjects[0].Properties["Type"].Value.ToString();
            return ManageGeneralSettings(siteUrl, key, type, string.Empty, Caching.SettingSyncType.DELETE, true).ToDataTable();
        }

        /// <summary>
        /// Every filter property is optional, and an absent one is passed as null rather than as an
        /// empty string, so the overload decides how null narrows the list. The overload takes type
        /// before value.
        /// </summary>
        internal DataTable ListGeneralSettings(ServiceInstance Service)
        {
            string settingID = Service.ServiceObjects[0].Properties["SettingID"].Value != null ? Service.ServiceObjects[0].Properties["SettingID"].Value.ToString() : null;
            string siteUrl = Service.ServiceObjects[0].Properties["SiteURL"].Value != null ? Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString() : null;
            string key = Service.ServiceObjects[0].Properties["Key"].Value != null ? Service.ServiceObjects[0].Properties["Key"].Value.ToString() : null;
            string value = Service.ServiceObjects[0].Properties["Value"].Value != null ? Service.ServiceObjects[0].Properties["Value"].Value.ToString() : null;
            string type = Service.ServiceObjects[0].Properties["Type"].Value != null ? Service.ServiceObjects[0].Properties["Type"].Value.ToString() : null;
            return ListGeneralSettings(settingID, siteUrl, key, type, value);
        }

        /// <summary>
        /// Runs one named method of a named SmartObject once for each item in the ItemReferences
        /// XML and gathers a single return property into a one-column table. With asService false,
        /// the session's pass-through user is impersonated on the connection; with asService true,
        /// that step is skipped. A missing ItemReferences is treated as an empty string. When no
        /// items/item nodes exist, the loop never runs and the empty table is returned.
        /// </summary>
        internal DataTable ExecuteSmartObject(ServiceInstance Service, bool asService)
        {
            SmartObjectClientServer smartObjectClientHelper = null;

            DataTable dt = null;

            try
            {
                string smoName = Service.ServiceObjects[0].Properties["SmartObjectName"].Value.ToString();
                string methodName = Service.ServiceObjects[0].Properties["MethodName"].Value.ToString();
                string inputValuesXml = Service.ServiceObjects[0].Properties["ItemReferences"].Value == null ? "" : Service.ServiceObjects[0].Properties["ItemReferences"].Value.ToString();
                string propertyName = Service.ServiceObjects[0].Properties["ReturnPropertyName"].Value.ToString();
                dt = new DataTable("resultTable");
                dt.Locale = CultureInfo.InvariantCulture;
                dt.Columns.Add("ReturnPropertyValue", typeof(string));
                dt.AcceptChanges();
                smartObjectClientHelper = new SmartObjectClientServer();
                smartObjectClientHelper.CreateConnection();
                smartObjectClientHelper.Connection.Open(_hostServerConnectionString);
                if (!asService)
                {
                    smartObjectClientHelper.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);
                }
                // The using block disposes the connection opened above once all items are
                // processed.
                using (smartObjectClientHelper.Connection)
                {
                    SmartObject smartObjectClient = smartObjectClientHelper.GetSmartObject(smoName);
                    XmlDocument xmlDocument = inputValuesXml.CreateXmlDocument(false);
                    // Expected input shape: <items><item><properties><property
                    // name="Title">x</property></properties></item></items>. Each item becomes one
                    // execution of the method.
                    var inputs = xmlDocument.SelectNodes("items/item");
                    foreach (XmlNode item in inputs)
                    {
                        SmartMethodBase smartMethodClient = null;
                        smartObjectClient.MethodToExecute = methodName;
                        // The method name is looked up among regular methods first, then among
                        // list methods.
                        if (smartObjectClient.Methods.Contains(methodName))
                        {
                            smartMethodClient = smartObjectClient.Methods[methodName];
                        }
                        else if (smartObjectClient.ListMethods.Contains(methodName))
                        {
                            smartMethodClient = smartObjectClient.ListMethods[methodName];
                        }

                        var inputPropertyValues = item.SelectNodes("properties/property");

                        foreach (XmlNode inputPropertyValue in inputPropertyValues)
                        {
                            // Each property's name attribute selects the input, and its inner text
                            // is assigned as the value.
                            smartMethodClient.InputProperties[inputPropertyValue.Attributes["name"].Value].Value = inputPropertyValue.InnerText;
                        }

                        switch (smartMethodClient.Type)
                        {
                            // List results come back as XML. Each smartobjects/smartobject node
                            // adds one row holding the text of its child element named by
                            // ReturnPropertyName, so a single item can add many rows or none.
                            case MethodType.List:
                                var list = smartObjectClientHelper.ExecuteList(smartObjectClient);
                                string results = list.GetListXml();

                                if (!string.IsNullOrEmpty(results))
                                {
                                    xmlDocument = results.CreateXmlDocument(false);
                                    var returnPropertyValues = xmlDocument.SelectNodes("smartobjects/smartobject");
                                    foreach (XmlNode item2 in returnPropertyValues)
                                    {
                                        var row = dt.NewRow();
                                        row["ReturnPropertyValue"] = item2.SelectSingleNode(propertyName).InnerText;
                                        dt.Rows.Add(row);
                                    }
                                }
                                break;
                            // Any other method type is executed as a scalar call and adds exactly
                            // one row per item.
                            default:
                                SmartObject smartObject = smartObjectClientHelper.ExecuteScalar(smartObjectClient);
                                DataRow dtRow = dt.NewRow();
                                string returnValue = propertyName;
                                // A dotted name reads a property that holds XML. For example,
                                // "Attachment.FileName" loads property Attachment as XML and
                                // returns /file/name, ".content" returns /file/content, and ".xml"
                                // or any other suffix returns the raw property value. Only the
                                // first two segments matter, and the suffix is compared in lower
                                // case.
                                if (returnValue.Split(new char[] { '.' }).Length > 1)
                                {
                                    XmlDocument properties = smartObject.Properties[returnValue.Split(new char[] { '.' })[0]].Value.CreateXmlDocument(false);
                                    switch (returnValue.Split(new char[] { '.' })[1].ToLower())
                                    {
                                        case "filename":
                                            returnValue = properties.SelectSingleNode("/file/name").InnerText;
                                            break;

                                        case "content":
                                            returnValue = properties.SelectSingleNode("/file/content").InnerText;
                                            break;

                                        case "xml":
                                            returnValue = smartObject.Properties[returnValue.Split(new char[] { '.' })[0]].Value;
                                            break;

                                        default:
                                            returnValue = smartObject.Properties[returnValue.Split(new char[] { '.' })[0]].Value;
                                            break;
                                    }
                                }
                                else
                                {
                                    returnValue = smartObject.Properties[returnValue].Value;
                                }

                                dtRow["ReturnPropertyValue"] = returnValue;
                                dt.Rows.Add(dtRow);

                                smartObject = null;

                                break;
                        }
                    }
                }

                return dt;
            }
            finally
            {
                smartObjectClientHelper = null;
                dt = null;
            }
        }

        /// <summary>
        /// Updates the stored app settings from whichever service properties the caller supplied.
        /// The URL properties are first saved as general settings. The rest then runs under the
        /// process identity, with Thread.CurrentPrincipal set to match. The finally block disposes
        /// the settings object and restores the caller's principal.
        /// </summary>
        internal void ManageVelvaDexettings(ServiceInstance Service)
        {
            Execute.K24SPAppSettings app = null;
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property smartFormsRuntimeUrl = null;
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property solutionDesigners = null;
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property solutionParticipants = null;
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property smartFormsDesignerFieldName = null;
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property smartFormsRuntimeFieldName = null;
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property appFullControl = null;
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property formsBaseURL = null;
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property appVersion = null;
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property siteCollAutoActivate = null;
            bool doUpdate = true;
            // The caller's principal is captured before anything changes, so that finally can put
            // it back even if a later step throws.
            System.Security.Principal.IPrincipal originalUser = System.Threading.Thread.CurrentPrincipal;
            try
            {
                smartFormsRuntimeUrl = Service.ServiceObjects[0].Properties[Execute.K24SPAppSettings.SmartFormsRuntimeURLName];
                solutionDesigners = Service.ServiceObjects[0].Properties[Execute.K24SPAppSettings.SolutionDesignersColumnName];
                solutionParticipants = Service.ServiceObjects[0].Properties[Execute.K24SPAppSettings.SolutionParticipantsColumnName];
                smartFormsDesignerFieldName = Service.ServiceObjects[0].Properties[Execute.K24SPAppSettings.SmartFormsEnvLibDesignerFieldNameColumnName];
                smartFormsRuntimeFieldName = Service.ServiceObjects[0].Properties[Execute.K24SPAppSettings.SmartFormsEnvLibRuntimeFieldNameColumnName];
                appFullControl = Service.ServiceObjects[0].Properties[Execute.K24SPAppSettings.ApplicationFullControlColumnName];
                formsBaseURL = Service.ServiceObjects[0].Properties[Execute.K24SPAppSettings.FormsBaseURLColumnName];
                appVersion = Service.ServiceObjects[0].Properties[Execute.K24SPAppSettings.AppVersionColumnName];
                siteCollAutoActivate = Service.ServiceObjects[0].Properties[Execute.K24SPAppSettings.SiteCollAutoActivateColumnName];

                string siteUrl = Service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value?.ToString();
                string appSettingsSiteUrl = Service.ServiceObjects[0].Properties["k2_Int_K2_App_Settings_Site_URL"].Value?.ToString();
                string appCatSiteUrl = Service.ServiceObjects[0].Properties["k2_Int_K2_App_Cat_Site_URL"].Value?.ToString();

                // Both URLs are decoded before saving, and the catalog URL is saved against the
                // decoded app site URL, not against its own value.
                if (!string.IsNullOrWhiteSpace(siteUrl))
                {
                    ManageGeneralSettings(HttpUtility.UrlDecode(siteUrl), string.Empty, "AppSiteUrl", HttpUtility.UrlDecode(siteUrl), Caching.SettingSyncType.UPDATE, true);
                }

                if (!string.IsNullOrWhiteSpace(appCatSiteUrl))
                {
                    ManageGeneralSettings(HttpUtility.UrlDecode(siteUrl), string.Empty, "AppCatSiteUrl", HttpUtility.UrlDecode(appCatSiteUrl), Caching.SettingSyncType.UPDATE, true);
                }

                Execute.SiteUrlManager url = new Execute.SiteUrlManager(appSettingsSiteUrl);
                using (System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // Impersonate changes only the Windows thread token. Setting CurrentPrincipal
                    // as well makes principal-based checks see the process account, and this
                    // remains in effect until the finally block, beyond the impersonation scope.
                    System.Threading.Thread.CurrentPrincipal = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent());

                    // GenerateAppVersion, SkipVersionCheck and RootSiteUpdate use the supplied
                    // version text and build the settings object with its fifth argument false.
                    // Any other case builds it with true and takes the version from
                    // GetSmOPropertyValue.
                    if ((UseSmOProperty(appVersion)) && (((appVersion.Value.Equals("GenerateAppVersion")) || (appVersion.Value.Equals("SkipVersionCheck")) || (appVersion.Value.Equals("RootSiteUpdate")))))
                    {
                        app = new Execute.K24SPAppSettings(siteUrl, this, appSettingsSiteUrl, K2SPVersion, false, false);
                        app.AppVersion = appVersion.Value.ToString();

                        // For RootSiteUpdate, the settings change only when no runtime URL is
                        // stored yet. A site that already has one keeps doUpdate false, so nothing
                        // below runs and Update is never called.
                        if (appVersion.Value.Equals("RootSiteUpdate"))
                        {
                            doUpdate = string.IsNullOrEmpty(app.SmartFormsRuntimeURL);
                        }
                    }
                    else
                    {
                        app = new Execute.K24SPAppSettings(siteUrl, this, appSettingsSiteUrl, K2SPVersion, true, false);
                        app.AppVersion = GetSmOPropertyValue(appVersion);
                    }

                    string currentDesigners = app.SolutionDesigners;

                    if (doUpdate)
                    {
                        string solDes = app.SolutionDesigners;
                        string solPart = app.SolutionParticipants;
                        bool doGroupLookup = false;
                        // Designers and participants start as the stored values and are replaced
                        // by parsed group ids only when the caller supplied them; doGroupLookup
                        // records that new input arrived.
                        if (UseSmOProperty(solutionDesigners))
                        {
                            solDes = ParsePropertyToGroupIds(solutionDesigners);
                            doGroupLookup = true;
                        }

                        if (UseSmOProperty(solutionParticipants))
                        {
                            solPart = ParsePropertyToGroupIds(solutionParticipants);
                            doGroupLookup = true;
                        }

                        // Groups are checked when either list is non-empty, and each list is set
                        // only when it is non-empty. The approve permission check runs only if
                        // the caller supplied new groups.
                        if ((solDes != string.Empty) || (solPart != string.Empty))
                        {
                            if (doGroupLookup)
                            {
                                this.CheckUserHasApproveItemsPermissions(appSettingsSiteUrl);
                            }

                            // Fetches every group of the instance site through the
                            // Management_Group GetGroups list method with no inputs. Their ids are
                            // upper-cased with the invariant culture and passed, together with the
                            // requested ids, to GetExistingSPGroupIds.
                            var dt = this.ExecuteSmartObjectListMethod(ConfigHelper.GenerateSmartObjectSystemName(url.InstanceSiteUrl, "Management_Group"), "GetGroups", new System.Collections.Generic.Dictionary<string, string>(), true);
                            System.Collections.Generic.List<string> groups = new System.Collections.Generic.List<string>();
                            foreach (DataRow row in dt.Rows)
                            {
                                groups.Add(row["Id"].ToString().ToUpperInvariant());
                            }

                            if (solDes != string.Empty)
                            {
                                app.SolutionDesigners = this.GetExistingSPGroupIds(groups, solDes);
                            }

                            if (solPart != string.Empty)
                            {
                                app.SolutionParticipants = this.GetExistingSPGroupIds(groups, solPart);
                            }
                        }

                        // Each remaining setting is overwritten only when UseSmOProperty accepts
                        // its property. Otherwise the loaded value is kept and written back
                        // unchanged by Update.
                        if (UseSmOProperty(smartFormsRuntimeUrl))
                        {
                            app.SmartFormsRuntimeURL = GetSmOPropertyValue(smartFormsRuntimeUrl);
                        }

                        if (UseSmOProperty(smartFormsDesignerFieldName))
                        {
                            app.EnvLibSmartFormsDesignerFieldName = GetSmOPropertyValue(smartFormsDesignerFieldName);
                        }

                        if (UseSmOProperty(smartFormsRuntimeFieldName))
                        {
                            app.EnvLibSmartFormsRuntimeFieldName = GetSmOPropertyValue(smartFormsRuntimeFieldName);
                        }

                        if (UseSmOProperty(appFullControl))
                        {
                            app.ApplicationFullControl = GetSmOPropertyValue(appFullControl);
                        }

                        if (UseSmOProperty(formsBaseURL))
                        {
                            app.FormsBaseURL = GetSmOPropertyValue(formsBaseURL);
                        }

                        if (UseSmOProperty(siteCollAutoActivate))
                        {
                            app.SiteCollAutoActivate = GetSmOPropertyValue(siteCollAutoActivate);
                        }

                        app.Update();
                    }
                }
            }
            finally
            {
                // app is still null if construction threw or never started, hence the check before
                // Dispose.
                if (app != null)
                {
                    app.Dispose();
                }

                solutionDesigners = null;
                solutionParticipants = null;
                appFullControl = null;
                formsBaseURL = null;
                appVersion = null;

                if (originalUser != null)
                {
                    System.Threading.Thread.CurrentPrincipal = originalUser;
                    originalUser = null;
                }
            }
        }

        /// <summary>
        /// Loads the app settings for the given site and returns them as a single row. Only
        /// construction runs under the process identity. The property reads below happen after the
        /// impersonation scope has ended, though Thread.CurrentPrincipal stays on the process
        /// account until finally. Both URL properties are required, or ToString throws.
        /// </summary>
        internal DataTable GetVelvaDexettings(ServiceInstance Service)
        {
            Execute.K24SPAppSettings app = null;
            System.Security.Principal.IPrincipal originalUser = System.Threading.Thread.CurrentPrincipal;
            DataTable smartObjectResultTable = new DataTable("resultTable");
            DataRow dr = null;

            try
            {
                using (System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    string siteUrl = Service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value.ToString();

                    System.Threading.Thread.CurrentPrincipal = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent());

                    app = new Execute.K24SPAppSettings(siteUrl, this, Service.ServiceObjects[0].Properties["k2_Int_K2_App_Settings_Site_URL"].Value.ToString(), K2SPVersion, true, false);
                }

                // Values are assigned to columns by name when the row is filled, so the column
                // order here and the assignment order below can differ without effect.
                smartObjectResultTable.Locale = CultureInfo.InvariantCulture;
                smartObjectResultTable.Columns.Add(K24SPAppSettings.SolutionDesignersColumnName, typeof(string));
                smartObjectResultTable.Columns.Add(K24SPAppSettings.SolutionParticipantsColumnName, typeof(string));
                smartObjectResultTable.Columns.Add(K24SPAppSettings.SmartFormsEnvLibDesignerFieldNameColumnName, typeof(string));
                smartObjectResultTable.Columns.Add(K24SPAppSettings.SmartFormsEnvLibRuntimeFieldNameColumnName, typeof(string));
                smartObjectResultTable.Columns.Add(K24SPAppSettings.ApplicationFullControlColumnName, typeof(bool));
                smartObjectResultTable.Columns.Add(K24SPAppSettings.FormsBaseURLColumnName, typeof(string));
                smartObjectResultTable.Columns.Add(K24SPAppSettings.AppVersionColumnName, typeof(string));
                smartObjectResultTable.Columns.Add(K24SPAppSettings.SiteCollAutoActivateColumnName, typeof(string));

                dr = smartObjectResultTable.NewRow();
                dr[K24SPAppSettings.SolutionDesignersColumnName] = app.SolutionDesigners;
                dr[K24SPAppSettings.SolutionParticipantsColumnName] = app.SolutionParticipants;
                dr[K24SPAppSettings.SmartFormsEnvLibRuntimeFieldNameColumnName] = app.EnvLibSmartFormsRuntimeFieldName;
                dr[K24SPAppSettings.SmartFormsEnvLibDesignerFieldNameColumnName] = app.EnvLibSmartFormsDesignerFieldName;
                dr[K24SPAppSettings.ApplicationFullControlColumnName] = app.ApplicationFullControl.ToString();
                dr[K24SPAppSettings.FormsBaseURLColumnName] = app.FormsBaseURL;
                dr[K24SPAppSettings.AppVersionColumnName] = app.AppVersion;
                dr[K24SPAppSettings.SiteCollAutoActivateColumnName] = app.SiteCollAutoActivate;

                smartObjectResultTable.Rows.Add(dr);

                return smartObjectResultTable;
            }
            finally
            {
                if (app != null)
                {
                    app.Dispose();
                }

                if (originalUser != null)
                {
                    System.Threading.Thread.CurrentPrincipal = originalUser;
                    originalUser = null;
                }
            }
        }
    }
}
