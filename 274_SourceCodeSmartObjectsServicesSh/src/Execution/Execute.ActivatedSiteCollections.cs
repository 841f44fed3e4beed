/*
 * These methods manage which SharePoint site collections are linked to the K2 server. They list
 * linked site collections, validate a candidate URL, activate a batch of URLs, list the sites
 * where the app is installed, unlink a site collection and remove the artifacts created for a
 * site. Every method except ActivateSiteCollections and BuildGuidsString saves
 * Thread.CurrentPrincipal, drops impersonation with WindowsIdentity.Impersonate(IntPtr.Zero) and
 * sets the thread principal to the process identity. The saved principal is restored in a finally
 * block. Results go back as single-purpose DataTables named "resultTable" that use the invariant
 * culture, and the data comes from management SmartObjects, stored procedures and the category
 * server.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using SourceCode.Categories.Client;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SecurityManagementAPI;
using SourceCode.SharePoint15.Client.Container.SharePointJavaScriptObjectNotation;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPIConnection;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Globalization;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        /// <summary>
        /// This methods will Deactivate a Site Collection
        /// </summary>
        /// <param name="siteCollUrl">Site collection Url.</param>
        /// <param name="applicationSiteUrl">Application site url.</param>
        /// <param name="sfRuntimeUrl">The smartform runtime url</param>
        public void DeactivateSiteCollectionWithoutSP(string siteCollUrl, string applicationSiteUrl, string sfRuntimeUrl)
        {
            // Captured before any identity change so that the finally block can put the caller's
            // principal back, even if a step below throws.
            IPrincipal originalPrincipal = Thread.CurrentPrincipal;
            string providerInstanceName = string.Empty;
            // Computed once, outside the impersonated block, and used as the K2URL key when the
            // tracking setting is removed.
            string k2Serverurl = this.FormatK2ServerUrl(sfRuntimeUrl);

            try
            {
                // Impersonate(IntPtr.Zero) reverts the thread to the process identity until the
                // using block disposes the context.
                using (WindowsImpersonationContext impersonationContext = WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // Keeps Thread.CurrentPrincipal in step with the reverted Windows identity for
                    // any code below that reads the principal rather than the token.
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    #region Delete K2 Tracking Settings

                    // The application site's "AppCatSiteUrl" general setting supplies the app
                    // catalog URL, which names the Configuration management SmartObject used next.
                    var serviceObject = GetGeneralSetting(applicationSiteUrl, string.Empty, "AppCatSiteUrl");
                    // The tracking record is identified by the pair of site collection URL and
                    // formatted K2 URL. The returned properties are not used.
                    ExecuteSmartObjectReadMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(serviceObject.Value, ManagmentSmartObjectType.Configuration), "RemoveK2TrackingSetting", new Dictionary<string, string>()
                    {
                        { "SiteCollectionURL", siteCollUrl },
                        { "K2URL", k2Serverurl }
                    });

                    #endregion

                    #region Delete the provider from K2 information architecture

                    SqlConnection adoConnection = null;
                    SqlCommand adoCommand = null;
                    SqlDataReader dataReader = null;
                    // The stored procedure looks up the sync provider registered for this site
                    // URL. Disposing the connection in the using also ends the command.
                    adoConnection = this.GetOpenConnection();
                    using (adoConnection)
                    using (adoCommand = new SqlCommand("[HostServer].[GetSPGroupProviderName]", adoConnection))
                    {
                        adoCommand.CommandType = CommandType.StoredProcedure;
                        adoCommand.Parameters.Clear();
                        adoCommand.Parameters.AddWithValue("@SiteUrl", siteCollUrl);

                        dataReader = adoCommand.ExecuteReader();
                        // Only the first row's Name is used. With no row, providerInstanceName
                        // stays empty and the provider deletion below is skipped.
                        if (dataReader.Read())
                        {
                            providerInstanceName = dataReader["Name"].ToString();
                        }
                    }

                    // Skipping on an empty name avoids calling the sync SmartObject with no
                    // instance to delete.
                    if (!string.IsNullOrEmpty(providerInstanceName))
                    {
                        SmartObjectClientServer siClient = new SmartObjectClientServer();
                        siClient.CreateConnection();
                        // Opens against the host server connection string. The using block closes
                        // the connection when the delete finishes or fails.
                        siClient.Connection.Open(_hostServerConnectionString);
                        using (siClient.Connection)
                        {
                            SmartObject syncProviderSMO = siClient.GetSmartObject("com_K2_System_Sync_ProviderInstance");
                            // If the sync provider SmartObject is not returned, nothing is deleted
                            // and no error is raised.
                            if (syncProviderSMO != null)
                            {
                                syncProviderSMO.MethodToExecute = "DeleteProviderInstance";
                                // The provider type is fixed to "SP" and the instance name is the
                                // one read from the database.
                                syncProviderSMO.Methods["UpdateProviderInstanceStatus"].InputProperties["ProviderName"].Value = "SP";
                                syncProviderSMO.Methods["UpdateProviderInstanceStatus"].InputProperties["ProviderInstanceName"].Value = providerInstanceName;

                                // Runs the method named in MethodToExecute. The scalar result is
                                // discarded.
                                siClient.ExecuteScalar(syncProviderSMO);
                            }
                        }
                    }

                    #endregion
                }
            }
            finally
            {
                // Restores the caller's principal whether the steps above finished or threw.
                if (originalPrincipal != null)
                {
                    Thread.CurrentPrincipal = originalPrincipal;
                    originalPrincipal = null;
                }
            }
        }

        /// <summary>
        /// Gets the data table representing a site collection that already exists in the K2 server
        /// </summary>
        public DataTable GetActivatedSiteCollections(ServiceInstance Service)
        {
            // The URL column is the primary key, so Rows.Contains can test for duplicates, and
            // adding a second row with the same URL raises a ConstraintException.
            DataTable dt = new DataTable("resultTable");
            DataRow row;

            IPrincipal originalPrincipal = Thread.CurrentPrincipal;

            try
            {
                dt.Locale = CultureInfo.InvariantCulture;
                dt.Columns.Add("SiteCollDisplayValue", typeof(System.String));
                dt.Columns.Add("SiteCollURL", typeof(System.String));
                dt.PrimaryKey = new DataColumn[] { dt.Columns["SiteCollURL"] };

                using (WindowsImpersonationContext impersonationContext = WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    // Two sources: with no SiteCollURLList, the rows come from the K2 tracking
                    // settings. Otherwise they come from the pipe-separated list itself.
                    if (Service.ServiceObjects[0].Properties["SiteCollURLList"].Value == null)
                    {
                        // If the app site URL is null or the app catalog URL is empty, nothing is
                        // added and the method returns a table with columns but no rows.
                        if (Service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value != null)
                        {
                            var serviceObject = GetGeneralSetting(Service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value.ToString(), string.Empty, "AppCatSiteUrl");
                            string appCatSiteUrl = serviceObject.Value;
                            if (!string.IsNullOrEmpty(appCatSiteUrl))
                            {
                                string managementObjectName = ConfigHelper.GenerateManagmentSmartObjectSystemName(appCatSiteUrl, ManagmentSmartObjectType.Configuration);
                                string method = "GetK2TrackingSettingsForK2Server";

                                Dictionary<string, string> inputProperties = new Dictionary<string, string>();
                                inputProperties.Add("K2URL", Service.ServiceObjects[0].Properties["K2ServerUrl"].Value.ToString());

                                // Each tracking record's "Site Collection URL" fills both columns
                                // unchanged. Unlike the list branch, no trailing slash is trimmed
                                // and duplicates are not checked.
                                foreach (DataRow k2TrackingRecord in ExecuteSmartObjectListMethod(managementObjectName, method, inputProperties).Rows)
                                {
                                    string k2Tracking_SiteCollectionURL = k2TrackingRecord["Site Collection URL"].ToString();
                                    row = dt.NewRow();
                                    row["SiteCollDisplayValue"] = k2Tracking_SiteCollectionURL;
                                    row["SiteCollURL"] = k2Tracking_SiteCollectionURL;
                                    dt.Rows.Add(row);
                                }
                                // The early return still passes through the finally block, so the
                                // principal is restored.
                                return dt;
                            }
                        }
                    }
                    else
                    {
                        string[] sitecollurls = Service.ServiceObjects[0].Properties["SiteCollURLList"].Value.ToString()
                            .Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                        foreach (string sitecollurl in sitecollurls)
                        {
                            string addisite = sitecollurl.TrimEnd('/');
                            // The Count check short-circuits the key lookup on an empty table.
                            // Rows.Contains searches by the SiteCollURL primary key.
                            if (!(dt.Rows.Count > 0 && dt.Rows.Contains(addisite)))
                            {
                                row = dt.NewRow();
                                row["SiteCollDisplayValue"] = addisite;
                                row["SiteCollURL"] = addisite;
                                dt.Rows.Add(row);
                            }
                        }
                    }
                }

                return dt;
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

        /// <summary>
        /// MAKE SURE TO INCLUDE SITE/SUBSITE
        /// </summary>
        public DataTable ValidateSiteCollectionUrl(ServiceInstance Service)
        {
            IPrincipal originalPrincipal = Thread.CurrentPrincipal;
            DataTable dt = new DataTable("resultTable");
            dt.Locale = CultureInfo.InvariantCulture;
            dt.Columns.Add("IsValid", typeof(System.Boolean));
            dt.Columns.Add("ValidationMessage", typeof(System.String));
            DataRow row = dt.NewRow();

            // check if the skip url check appsettings is set to true, if so do not proceed with the primary logic to validate the url
            bool skipUrlCheck;
            // Reads SkipURLCheck from the config file next to the executing assembly. A missing
            // key gives null, TryParse then fails, and validation proceeds normally.
            string skipUrlCheckStringValue = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location).AppSettings.Settings["SkipURLCheck"]?.Value;
            if (bool.TryParse(skipUrlCheckStringValue, out skipUrlCheck) && skipUrlCheck)
            {
                // Only a value that parses as true, such as "True", short-circuits. The row is
                // reported valid without contacting SharePoint or changing the principal.
                row["IsValid"] = true;
                row["ValidationMessage"] = string.Empty;
                dt.Rows.Add(row);
                return dt;
            }

            try
            {
                Uri siteColUri = new Uri(Service.ServiceObjects[0].Properties["SiteCollURL"].Value.ToString().TrimEnd('/').Trim());
                Uri appCatUri = new Uri(Service.ServiceObjects[0].Properties["k2_Int_K2_App_Cat_Site_URL"].Value.ToString().TrimEnd('/').Trim());

                // When the ports differ, for example 443 against 80, neither column is set, and
                // the returned row holds DBNull in both IsValid and ValidationMessage.
                if (appCatUri.Port.Equals(siteColUri.Port))
                {
                    using (WindowsImpersonationContext impersonationContext = WindowsIdentity.Impersonate(IntPtr.Zero))
                    {
                        Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                        // The site info result is unused. Any exception it raises, such as an
                        // unauthorized response, is handled by the catch below.
                        ConfigHelper.GetSPSiteInfo(siteColUri.AbsoluteUri);

                        // If the marshalling object or its configuration context is null, the
                        // nullable result has no value and .Value throws, which the catch turns
                        // into an invalid row.
                        bool webHooksEnabled = (this._serverMarshalling?.GetConfigurationManagerContext()?.GetFeatureStatus("WebHooks")).Value;
                        bool isOffice365 = IsOffice365(siteColUri.AbsoluteUri.ToString());
                        // && binds tighter than ?:, so UrlIsValid is consulted only when WebHooks
                        // is enabled and the site is Office 365.
                        bool urlIsValid = webHooksEnabled && isOffice365 ? UrlIsValid(siteColUri, appCatUri) : true; // for on premise, this always returns true.

                        if (urlIsValid)
                        {
                            // bool.Parse throws FormatException for anything other than a true or
                            // false string, and that case also ends in the catch.
                            if (bool.Parse(Service.ServiceObjects[0].Properties["DoSubSiteCheck"].Value.ToString()))
                            {
                                // verify that the user did not enter a subsite
                                string siteColUrl = siteColUri.AbsoluteUri.TrimEnd('/');
                                if (!string.Equals(new Uri(GetRootSiteUrl(siteColUrl)).AbsoluteUri.TrimEnd('/'), siteColUrl, StringComparison.OrdinalIgnoreCase))
                                {
                                    row["IsValid"] = false;
                                    row["ValidationMessage"] = Properties.Resources.error_SiteCollectionURLCannotBeASubSite;
                                }
                                else
                                {
                                    row["IsValid"] = true;
                                    row["ValidationMessage"] = string.Empty;
                                }
                            }
                            else
                            {
                                row["IsValid"] = true;
                                row["ValidationMessage"] = string.Empty;
                            }
                        }
                        else
                        {
                            row["IsValid"] = false;
                            row["ValidationMessage"] = Properties.Resources.error_InvalidSiteURL;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                row["IsValid"] = false;
                // A base exception whose message contains "401" sets ValidationMessage to the bare
                // text "401" rather than a resource message.
                if (ex.GetBaseException().Message.Contains("401"))
                {
                    row["ValidationMessage"] = "401";
                }
                else
                {
                    // Other failures append the outer exception's message to the localized
                    // not-valid text.
                    row["ValidationMessage"] = Properties.Resources.error_SiteCollectionURLNotValid + " - " + ex.Message;
                }
            }
            finally
            {
                // Runs before the row is added, so the principal is back even when validation
                // threw.
                if (originalPrincipal != null)
                {
                    Thread.CurrentPrincipal = originalPrincipal;
                    originalPrincipal = null;
                }
            }

            // Added after try/catch/finally, so exactly one row is returned whether validation
            // passed, failed or threw inside the try.
            dt.Rows.Add(row);

            return dt;
        }

        /// <summary>
        /// Method that returns a datatable with the applications that are checked to be activated
        /// </summary>
        public DataTable ActivateSiteCollections(ServiceInstance Service)
        {
            // Collects each URL that was refused with 401, one per line, prefixed with " - ".
            string uninstallFailures = string.Empty;
            // table with results
            DataTable dt = new DataTable("resultTable");
            dt.Locale = CultureInfo.InvariantCulture;
            dt.Columns.Add("k2_Int_Result", typeof(System.String));
            dt.Columns.Add("Error", typeof(System.String));
            DataRow row = dt.NewRow();

            // This method does not change the thread principal. Repeated URLs are not removed, so
            // the same site can be activated twice.
            string[] sitecollurls = Service.ServiceObjects[0].Properties["SiteCollURLList"].Value.ToString().Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            foreach (string url in sitecollurls)
            {
                string siteCollUrl = url.TrimEnd('/');
                // The application site URL is the same for every entry and is read inside the loop
                // each time.
                string appSiteUrl = Service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value.ToString();

                try
                {
                    // The returned URL is unused. A WebException it throws skips
                    // ActivateSiteCollection for this URL and is handled by the catch below.
                    this.GetRootSiteUrl(siteCollUrl);
                    this.ActivateSiteCollection(appSiteUrl, siteCollUrl, siteCollUrl, Service.ServiceObjects[0].Properties["K2ServerUrl"].Value.ToString(), Service.ServiceObjects[0].Properties["SmartForms_Runtime_URL"].Value.ToString(), string.Empty, false, true);
                }
                catch (WebException ex)
                {
                    // Only an HTTP 401 response is tolerated and recorded. Any other WebException,
                    // or any non-web exception, stops the loop and leaves the remaining URLs
                    // unprocessed.
                    if (ex.Response is HttpWebResponse && (ex.Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized)
                    {
                        uninstallFailures += " - " + siteCollUrl + Environment.NewLine;
                    }
                    else
                    {
                        throw ex;
                    }
                }
            }

            if (string.IsNullOrEmpty(uninstallFailures))
            {
                row["k2_Int_Result"] = "Success";
            }
            else
            {
                row["k2_Int_Result"] = "AppNotDeployed";
                row["Error"] = uninstallFailures;
            }

            dt.Rows.Add(row);

            return dt;
        }

        /// <summary>
        /// Builds one row per site under the given site collection where the app is found, each
        /// with a title, an uninstall URL and the site URL.
        /// </summary>
        public DataTable GetSitesWithActiveApp(ServiceInstance Service)
        {
            // table with results
            DataTable dt = new DataTable("resultTable");
            DataRow row;

            IPrincipal originalPrincipal = Thread.CurrentPrincipal;

            try
            {
                dt.Locale = CultureInfo.InvariantCulture;
                dt.Columns.Add("K2_Int_SiteTitle", typeof(System.String));
                dt.Columns.Add("App_Uninstall_Url", typeof(System.String));
                dt.Columns.Add("SiteURL", typeof(System.String));

                using (WindowsImpersonationContext impersonationContext = WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    // The instance site URL derived here names every management SmartObject used
                    // below and fills the SiteURL column.
                    SiteUrlManager siteURLManager = new Execute.SiteUrlManager(Service.ServiceObjects[0].Properties["SiteCollURL"].Value.ToString());

                    // The site's title comes from the Site management object's GetSite method and
                    // is reused for the top-level row.
                    string siteTitle = ExecuteSmartObjectReadMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(siteURLManager.InstanceSiteUrl, ManagmentSmartObjectType.Site), "GetSite")["Title"].Value;
                    string velvaDexiteUrl = Service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value.ToString();

                    // IgnoreMissingList lets the call return without failing when the site has no
                    // "K2 Settings" list. In that case the Title is empty and the top-level site
                    // gets no row.
                    using (SmartPropertyCollection iteratorSPC = ExecuteSmartObjectReadMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(siteURLManager.InstanceSiteUrl, ManagmentSmartObjectType.List), "GetListByName", new Dictionary<string, string>() { { "Name", "K2 Settings" }, { "IgnoreMissingList", "true" } }, false))
                    {
                        // A non-empty list title is the sign that the app is active on the
                        // instance site itself.
                        if (!string.IsNullOrEmpty(iteratorSPC["Title"].Value))
                        {
                            row = dt.NewRow();
                            row["K2_Int_SiteTitle"] = siteTitle;
                            row["App_Uninstall_Url"] = BuildAppUninstallUrl(siteURLManager.InstanceSiteUrl, velvaDexiteUrl, siteTitle);
                            row["SiteURL"] = siteURLManager.InstanceSiteUrl;
                            dt.Rows.Add(row);
                        }
                    }

                    // Subsites come from the Site object's GetSubSites list.
                    // GetAppUninstallSiteInfo turns them into pairs keyed by site URL with the
                    // site title as value.
                    foreach (KeyValuePair<string, string> item in GetAppUninstallSiteInfo(siteURLManager.InstanceSiteUrl, ExecuteSmartObjectListMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(siteURLManager.InstanceSiteUrl, ManagmentSmartObjectType.Site), "GetSubSites", null, false).Rows))
                    {
                        row = dt.NewRow();
                        row["K2_Int_SiteTitle"] = item.Value;
                        row["App_Uninstall_Url"] = BuildAppUninstallUrl(item.Key, velvaDexiteUrl, item.Value);
                        row["SiteURL"] = item.Key;
                        dt.Rows.Add(row);
                    }
                }

                return dt;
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

        /// <summary>
        /// Builds comma separated list of Guids
        /// </summary>
        /// <param name="guids"></param>
        /// <returns></returns>
        private static string BuildGuidsString(IEnumerable<Guid> guids)
        {
            // Returns null both for a null sequence and for an empty one, never an empty string.
            string result = null;

            if (guids != null)
            {
                StringBuilder sb = new StringBuilder();

                // Each Guid is appended in its default hyphenated form, separated by commas
                // without spaces, for example "aaaa...-0001,bbbb...-0002".
                foreach (Guid guid in guids)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(",");
                    }
                    sb.Append(guid);
                }

                if (sb.Length > 0)
                {
                    result = sb.ToString();
                }
            }

            return result;
        }

        public void CleanUpCollateral(string site)
        {
            string siteUrl = HttpUtility.UrlDecode(new Uri(site).AbsoluteUri.TrimEnd('/'));
            SiteUrlManager siteUrlManager = new SiteUrlManager(siteUrl);
            // Created at declaration so the finally block can read smoManagement.Connection
            // without a null check on smoManagement, even if a failure comes before the connection
            // is opened.
            SmartObjectManagementServer smoManagement = new SmartObjectManagementServer();
            CategoryServer categoryServer = new CategoryServer();
            List<string> parentCategoryIds = new List<string>();
            List<int> categoriesOlderThan3Hours;
            CategoryCollection categoryCollection;
            List<string> smartObjectManagementNamesToDelete = new List<string>();

            int createdCategoryId = 0;
            int taxonomyCategoryId = 0;
            int managementCategoryId = 0;
            IPrincipal originalPrincipal = Thread.CurrentPrincipal;
            try
            {
                using (WindowsImpersonationContext impersonationContext = WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    smoManagement = new SmartObjectManagementServer();
                    smoManagement.CreateConnection();
                    smoManagement.Connection.Open(_hostServerConnectionString);

                    // Applies pass-through impersonation on the connection using the current
                    // session cookie. The thread principal is reset later for the same reason.
                    smoManagement.Connection.ImpersonateIfPassThrough(this._serverMarshalling, this._serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);

                    categoryServer = new CategoryServer();
                    // The category server shares the SmartObject management connection, so closing
                    // that connection in the finally block ends both.
                    categoryServer.Connection = smoManagement.Connection;
                    // The full category collection is read once and reused by every lookup and
                    // delete below. It is not refreshed after deletions.
                    categoryCollection = categoryServer.GetCategoryManager(1, true).Categories;

                    // Finds the category named after the instance display name. If none matches,
                    // FirstOrDefault returns null, .Id throws, and the catch rethrows it.
                    createdCategoryId = categoryCollection.Where(x => x.Name.Equals(ServiceInstanceArtifactNaming.GenerateInstanceDisplayName(siteUrl))).FirstOrDefault().Id;
                    // The Taxonomy and Management child categories are looked up under the created
                    // category and are deleted separately further down.
                    taxonomyCategoryId = GetCategoryByNameInCollection(createdCategoryId, "Taxonomy", categoryCollection);
                    managementCategoryId = GetCategoryByNameInCollection(createdCategoryId, "Management", categoryCollection);

                    // Twelve management service object names are listed. Each is turned into the
                    // site-specific SmartObject name that the service instance created.
                    List<string> listOfManagmentObjects = new List<string>();
                    listOfManagmentObjects.Add(ConfigHelper.GenerateServiceObjectSystemName("Management K2Application"));
                    listOfManagmentObjects.Add(ConfigHelper.GenerateServiceObjectSystemName("Management Event"));
                    listOfManagmentObjects.Add(ConfigHelper.GenerateServiceObjectSystemName("Management Group"));
                    listOfManagmentObjects.Add(ConfigHelper.GenerateServiceObjectSystemName("Management Library"));
                    listOfManagmentObjects.Add(ConfigHelper.GenerateServiceObjectSystemName("Management List"));
                    listOfManagmentObjects.Add(ConfigHelper.GenerateServiceObjectSystemName("Management ListTemplate"));
                    listOfManagmentObjects.Add(ConfigHelper.GenerateServiceObjectSystemName("Management RecycleBin"));
                    listOfManagmentObjects.Add(ConfigHelper.GenerateServiceObjectSystemName("Management Role"));
                    listOfManagmentObjects.Add(ConfigHelper.GenerateServiceObjectSystemName("Management Site"));
                    listOfManagmentObjects.Add(ConfigHelper.GenerateServiceObjectSystemName("Management SiteTemplate"));
                    listOfManagmentObjects.Add(ConfigHelper.GenerateServiceObjectSystemName("Management User"));
                    listOfManagmentObjects.Add(ConfigHelper.GenerateServiceObjectSystemName("Management Taxonomy"));

                    //DELETE SMARTOBJECTS INSIDE P_Management
                    foreach (string item in listOfManagmentObjects)
                    {
                        // Names are only collected here. The deletion happens later, after
                        // artifacts in the subsite categories have been removed.
                        string soName = ConfigHelper.GenerateSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, item);
                        smartObjectManagementNamesToDelete.Add(soName);
                    }

                    // The ids returned for the created category's subsite categories drive both
                    // the artifact deletion and the later user category deletion.
                    categoriesOlderThan3Hours = GetCategoriesRecursivelyForSubSites(createdCategoryId, categoryCollection);

                    //convert to list of strings, DeleteCreatedArtifacts expects strings
                    parentCategoryIds = categoriesOlderThan3Hours.ConvertAll<string>(delegate (int i) { return i.ToString(); });

                    // Removes artifacts in the subsite categories first, before the management
                    // SmartObjects and the service instance they depend on are deleted.
                    DeleteCreatedArtifacts(parentCategoryIds, categoryCollection);

                    // need to reset thread after smartobject management server connection impersonation
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    //DELETE SI
                    Guid serviceInstanceGuid = new Guid();
                    // The service instance is identified by the SharePoint service type id and the
                    // system name built from the instance site URL.
                    string siName = ConfigHelper.GenerateInstanceSystemName(siteUrlManager.InstanceSiteUrl);
                    ServiceManagementServer serviceManagement = new ServiceManagementServer();
                    serviceManagement.Connection = smoManagement.Connection;
                    serviceInstanceGuid = smoManagement.GetServiceInstanceGuid(SharePointService.SharePointServiceTypeId, siName);

                    //DELETE MANAGEMENT SMARTOBJECTS
                    DeleteManagementSmartObjects(smartObjectManagementNamesToDelete, smoManagement);

                    //DELETE P_ServiceInstanceURL
                    serviceManagement.DeleteServiceInstance(serviceInstanceGuid, false);

                    // DELETE PROVIDER
                    DeleteGroupProvider(siteUrlManager.InstanceSiteUrl);

                    //DELETE RELEVANT CATEGORY & CHILDREN
                    DeleteCategoryDataFromID(managementCategoryId, categoryCollection, categoryServer);
                    // For both the Management and Taxonomy categories, the category's data is
                    // deleted before the category itself.
                    DeleteCategoryFromID(managementCategoryId, categoryServer);
                    DeleteCategoryDataFromID(taxonomyCategoryId, categoryCollection, categoryServer);
                    DeleteCategoryFromID(taxonomyCategoryId, categoryServer);

                    // Removes the user-created SmartObject categories found earlier, reusing the
                    // same id list.
                    DeleteUserCreatedSmartObjectCategories(categoriesOlderThan3Hours, categoryServer);

                    // The root category's own artifacts are deleted last, followed by the root
                    // category, once all of its children are gone.
                    List<string> rootServiceInstanceCategoryList = new List<string>();
                    rootServiceInstanceCategoryList.Add(createdCategoryId.ToString());
                    DeleteCreatedArtifacts(rootServiceInstanceCategoryList, categoryCollection);

                    DeleteCategoryFromID(createdCategoryId, categoryServer);
                }
            }
            catch (Exception ex)
            {
                // The rethrown exception carries the original's full ToString text, stack trace
                // included, as its message, but not its type.
                throw new Exception(ex.ToString());
            }
            finally
            {
                // Closes the shared connection used by both the management server and the category
                // server, even after a failure.
                if (smoManagement.Connection != null)
                {
                    smoManagement.Connection.Close();
                }

                // Restores the caller's principal, which was changed twice inside the block.
                if (originalPrincipal != null)
                {
                    Thread.CurrentPrincipal = originalPrincipal;
                    originalPrincipal = null;
                }
            }
        }
    }
}
