/*
 * Removes a site's integration settings and the OAuth data tied to it, resets list form URLs,
 * registers and repairs the "SP" label group providers, and sends authenticated REST calls to
 * SharePoint. Many methods run part of their work under the process identity: they call
 * WindowsIdentity.Impersonate(IntPtr.Zero), set Thread.CurrentPrincipal to match, and put the
 * saved principal back in a finally block. For REST calls, GetRestResult gets an OAuth token,
 * choosing the resource name by whether the site is on-premises. GetRestResponse then sends the
 * request with a Bearer header and returns the response stream. OAuth resources are created, read
 * and removed through OAuthManagement connections opened with _hostServerConnectionString, and
 * settings come from GetAppSetting and SQL stored procedures.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Utilities.Xml;
using SourceCode.Hosting.Client;
using SourceCode.Logging;
using SourceCode.Security.OAuth;
using SourceCode.SharePoint15.EventBus.RemoteEventRecorder;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Caching;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPIConnection;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SerializationTypes;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.Web;
using SourceCode.Xml;
using GetListResult = SourceCode.SmartObjects.Services.SharePoint.Integration.SerializationTypes.GetListResult;
using SPList = Microsoft.SharePoint.Client.List;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    /// <summary>
    /// Main SharePoint Integration execution class
    /// </summary>
    public partial class Execute
    {
        /// <summary>
        /// Builds the url the end user is redirected to in order to handle the uninstall of an App
        /// </summary>
        /// <param name="siteUrl">siteURL associated with the Uninstall</param>
        /// <param name="appSiteUrl">url to the associate app</param>
        /// <param name="siteTitle">title for the site where the app was removed</param>
        /// <returns>Url to redirect the end user to, or an empty string when no app url is given</returns>
        private string BuildAppUninstallUrl(string siteUrl, string appSiteUrl, string siteTitle)
        {
            // When this returns an empty string, no uninstall page url is built; the existing
            // comment below gives the reason.
            if (string.IsNullOrEmpty(appSiteUrl))
            {
                return string.Empty;    // App without entry in App Register can be deleted instantly
            }

            // The site url goes through EscapeUriString, which leaves reserved characters such as
            // ':' and '/' as they are. The title goes through EscapeDataString, which encodes
            // them, so a title like "A & B" becomes "A%20%26%20B" and its ampersand cannot split
            // the query string. appSiteUrl is inserted unescaped twice: as the base and inside the
            // Source parameter.
            return string.Format(CultureInfo.InvariantCulture, "{0}/Pages/Application.aspx?formUrl=/Runtime/Form/CALRELIO+for+SharePoint+Uninstall?SPSiteURL={1}&SiteTitle={2}&Source={0}/Pages/Settings.aspx?SPSiteURL={1}", appSiteUrl, Uri.EscapeUriString(siteUrl), Uri.EscapeDataString(siteTitle));
        }

        private void ResetSiteURLs(string siteUrl)
        {
            // The permission check runs first, so a caller without the right gets an exception
            // before any list form url is changed.
            CheckUserHasApproveItemsPermissions(siteUrl);

            DataTable listSettings = GetSharePointIntegrationSettings(siteUrl);

            // Each settings row must hold a Guid in ListId; the cast throws on any other value,
            // including DBNull, and rows after the failing one are not reset.
            foreach (DataRow listSetting in listSettings.Rows)
            {
                ResetSharePointListFormsUrl(siteUrl, (Guid)listSetting["ListId"]);
            }
        }

        /// <summary>
        /// Errors are not thrown to the caller. Any failure inside the try is turned into a
        /// message, and that message, empty when nothing failed, is always passed to
        /// GetResultTable. skipPermsCheck lets a caller that has already checked permissions skip
        /// the approve-items check.
        /// </summary>
        private DataTable DeleteSiteSettings(string siteUrl, DataTable generalSettings = null, bool skipPermsCheck = false)
        {
            if (!skipPermsCheck)
            {
                CheckUserHasApproveItemsPermissions(siteUrl);
            }

            string errorMessage = string.Empty;

            // The instance site url from this manager is used both for the AppStillActiveForUrl
            // check and to build every OAuth resource name below.
            SiteUrlManager urlManager = new SiteUrlManager(siteUrl);

            bool removeAppOnlyToken = false;

            OAuthManagement oAuthManagement = null;
            OAuthResource resource = null;

            try
            {
                // One open connection is shared by all stored-procedure calls for every setting
                // row; the rows themselves come from GetSharePointIntegrationSettings.
                using (SqlConnection connection = GetOpenConnection())
                {
                    DataTable deleteSettings = GetSharePointIntegrationSettings(siteUrl);

                    // For each setting, four procedures run in a fixed order: checkout status,
                    // setting events, workflow events, and last the setting record itself, all
                    // keyed by the row's Id.
                    foreach (DataRow deleteSetting in deleteSettings.Rows)
                    {
                        using (SqlCommand command = new SqlCommand())
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            command.CommandText = "[Integration].[DeleteCheckoutStatusBySettingID]";
                            command.Connection = connection;
                            command.Parameters.Add(new SqlParameter("@SettingID", deleteSetting["Id"]));
                            command.ExecuteNonQuery();
                        }
                        using (SqlCommand command = new SqlCommand())
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            command.CommandText = "[Integration].[ProcessDeleteSharePointSettingEvents]";
                            command.Connection = connection;
                            command.Parameters.Add(new SqlParameter("@SettingId", deleteSetting["Id"]));
                            command.ExecuteNonQuery();
                        }
                        using (SqlCommand command = new SqlCommand())
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            command.CommandText = "[Integration].[ProcessDeleteSharePointWorkflowEvents]";
                            command.Connection = connection;
                            command.Parameters.Add(new SqlParameter("@SettingId", deleteSetting["Id"]));
                            command.ExecuteNonQuery();
                        }

                        // Unlike the three calls above, this one passes the Id as text through
                        // ToString and AddWithValue.
                        using (SqlCommand command = new SqlCommand("[Integration].[ProcessDeleteSharePointSettings]", connection))
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            command.Parameters.Clear();
                            command.Parameters.AddWithValue("@Id", deleteSetting["Id"].ToString());
                            command.ExecuteNonQuery();
                        }
                    }

                    // Determine if we should remove the Oaut Resource Token
                    string filterExpression = "Value = '" + FormatSiteUrl(siteUrl, false) + "'";

                    // FormatSiteUrl doubles single quotes so the url stays a valid DataTable
                    // filter literal, and passing false keeps any trailing slash, so only an exact
                    // Value match is found. If any matching general-setting row has Type
                    // "AppCatSiteUrl", OAuth cleanup is considered.
                    foreach (DataRow dr in generalSettings.Select(filterExpression))
                    {
                        if (dr["Type"].ToString() == "AppCatSiteUrl")
                        {
                            removeAppOnlyToken = true;
                        }
                    }

                    // OAuth cleanup runs only for rows from AppStillActiveForUrl whose first
                    // column is not 1. Each such row repeats the whole cleanup with a new
                    // OAuthManagement instance.
                    if (removeAppOnlyToken)
                    {
                        using (SqlCommand command = connection.CreateCommand())
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            command.CommandText = "[Integration].[AppStillActiveForUrl]";
                            command.Parameters.AddWithValue("@SiteUrl", urlManager.InstanceSiteUrl);
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        // no Providers with the SiteURL
                                        if (reader.GetInt32(0) != 1)
                                        {
                                            // The connection is opened against the host server and
                                            // disposed by the using block below. The management
                                            // object itself is only cleared in the outer finally.
                                            oAuthManagement = new OAuthManagement();
                                            {
                                                oAuthManagement.CreateConnection();
                                                oAuthManagement.Connection.Open(_hostServerConnectionString);

                                                using (oAuthManagement.Connection)
                                                {
                                                    // The realm GUID for the instance site url feeds
                                                    // four of the six resource names; the other two are
                                                    // built from the url itself.
                                                    string realm = ConfigHelper.GetSPSiteInfo(urlManager.InstanceSiteUrl).RealmGuid;
                                                    // Application only Resources
                                                    string[] resourceNames = new string[]
                                                    {
                                                        ConfigHelper.GenerateOAuthResourceName(urlManager.InstanceSiteUrl),
                                                        ConfigHelper.GenerateOAuthResourceNameWithRealmGuid(realm),
                                                        ConfigHelper.GenerateAADResourceName(urlManager.InstanceSiteUrl),
                                                        ConfigHelper.GenerateAADResourceNameWithRealmGuid(realm),
                                                        ConfigHelper.GenerateMSOResourceName(realm),
                                                        ConfigHelper.GenerateMSOAppOnlyResourceName(realm)
                                                    };

                                                    // Each candidate name is looked up on its own. Names
                                                    // with no resource return null and are skipped, so a
                                                    // site with only some of these resources is still
                                                    // cleaned up.
                                                    foreach (string resourceName in resourceNames)
                                                    {
                                                        resource = oAuthManagement.GetOAuthResource(resourceName);

                                                        if (resource != null)
                                                        {

                                                            // SharePoint S2S token purges all associated CALRELIO identities and tokens
                                                            if (resource.ResourceType.Equals("SharePoint S2S", StringComparison.InvariantCultureIgnoreCase))
                                                            {
                                                                // For the S2S type, tokens are removed by resource
                                                                // id: first the app-only token, then the user
                                                                // tokens.
                                                                oAuthManagement.RemoveOAuthAppOnlyToken(resource.ResourceID);
                                                                oAuthManagement.RemoveOAuthTokens(resource.ResourceID);
                                                            }
                                                            else
                                                            {
                                                                // SPPID joins the SharePointPID setting, the site
                                                                // host and the realm. For example, PID "p", host
                                                                // "sp.example.com" and realm "r" give
                                                                // "p/sp.example.com@r". Identities and tokens are
                                                                // then removed for three audiences: the site's
                                                                // resource audience, the MSOnlineResource setting,
                                                                // and this SPPID.
                                                                string SPPID = GetAppSetting("SharePointPID") + "/" + new Uri(urlManager.InstanceSiteUrl).Host + "@" + realm;
                                                                oAuthManagement.RemoveOAuthIdentitiesByResourceAudience(GetResourceAudience(urlManager.InstanceSiteUrl));
                                                                oAuthManagement.RemoveOAuthTokensByResourceAudience(GetResourceAudience(urlManager.InstanceSiteUrl));
                                                                oAuthManagement.RemoveOAuthIdentitiesByResourceAudience(GetAppSetting("MSOnlineResource"));
                                                                oAuthManagement.RemoveOAuthTokensByResourceAudience(GetAppSetting("MSOnlineResource"));
                                                                oAuthManagement.RemoveOAuthIdentitiesByResourceAudience(SPPID);
                                                                oAuthManagement.RemoveOAuthTokensByResourceAudience(SPPID);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The cached settings for the site are cleared only when every step above
                // succeeded; any exception jumps past this call.
                _sharePointSettings.ClearSettings(siteUrl);
            }
            catch (SmartObjectException smoex)
            {
                // SmartObject errors are formatted by GetSmoException. Any other exception gives
                // its message plus the inner message joined by ", ", so "A" with inner "B" becomes
                // "A, B".
                errorMessage = GetSmoException(smoex);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message + (ex.InnerException == null ? string.Empty : ", " + ex.InnerException.Message);
            }
            finally
            {
                // The finally block only drops the references; the connection was already disposed
                // by its using block.
                oAuthManagement = null;
                resource = null;
            }

            return GetResultTable(errorMessage);
        }

        /// <summary>
        /// Gets the Root Site Collection Url
        /// </summary>
        /// <param name="siteUrl">Url to check</param>
        /// <returns>The root site url</returns>
        private string GetRootSiteUrl(string siteUrl)
        {
            // Use REST due to CSOM's inability to return SPSite.RootWeb, neither the RootWeb SubWebs collection (fails with "Web site is undefined")
            using (Stream input = GetRestResult(siteUrl, "/_api/site/url"))
            {
                // The /_api/site/url response is read as XML, and the text of its first node is
                // taken as the root site collection url. A document with no first node raises
                // error_SiteCollUrlNotAvailable.
                using (XmlReader xmlReader = input.CreateXmlReader(ignoreComments: false))
                {
                    XElement xElement = (XElement)XDocument.Load(xmlReader).FirstNode;
                    if (xElement == null)
                    {
                        throw new Exception(Resources.error_SiteCollUrlNotAvailable);
                    }

                    return xElement.Value;
                }
            }
        }

        /// <summary>
        /// Registers a group provider with label "SP" for the site, then configures the SPO
        /// provider with the same audience and the site's realm. The caller's principal is put back
        /// in finally.
        /// </summary>
        private void ManageSPLabelGroupProvider(string siteUrl, bool isOnlineSite, string resourceGuid)
        {
            string spSiteTitle = string.Empty;

            const string GroupProviderLabel = "SP";

            XElement groupProviderInit = null;

            IPrincipal previousThreadContext = Thread.CurrentPrincipal;

            try
            {

                // The resource audience is computed once and used both in the init XML and in
                // ConfigureSpoProvider, so the two always match.
                string spAuthorityUrl = GetResourceAudience(siteUrl);

                // Passing an XElement to the XElement constructor copies it, so the result is a
                // copy of the "init" element with one "server" child. XAttribute writes isOnline
                // as "true" or "false", and spVersion is fixed at "15".
                groupProviderInit = new XElement(
                    new XElement("init",
                        new XElement("server",
                            new XAttribute("name", siteUrl),
                            new XAttribute("label", GroupProviderLabel),
                            new XAttribute("oAuthResourceId", resourceGuid),
                            new XAttribute("oAuthResourceAudience", spAuthorityUrl),
                            new XAttribute("spVersion", "15"),
                            new XAttribute("isOnline", isOnlineSite),
                            new XAttribute("serviceTimeOut", "120000")
                        )));

                // Impersonate(IntPtr.Zero) switches the thread to the process identity for this
                // scope, and the principal is set to match. Inside this scope, the site title is
                // read through the site's management SmartObject GetSite method and the group
                // provider is registered under that title.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {

                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    spSiteTitle = ExecuteSmartObjectReadMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(siteUrl, ManagmentSmartObjectType.Site), "GetSite", null, true)["Title"].Value;

                    ManageGroupProvider(GroupProviderLabel, spSiteTitle, "SourceCode.Security.Providers.SharePoint.GroupProvider", groupProviderInit);
                }

                // The impersonation scope has ended here, but Thread.CurrentPrincipal still holds
                // the process principal set above until the finally block restores it.
                string realm = ConfigHelper.GetSPSiteInfo(siteUrl).RealmGuid;
                ConfigureSpoProvider(spSiteTitle, siteUrl, realm, spAuthorityUrl);

            }
            finally
            {
                groupProviderInit = null;

                // If the saved principal was null, nothing is restored, and the principal set
                // inside the try stays on the thread.
                if (previousThreadContext != null)
                {
                    Thread.CurrentPrincipal = previousThreadContext;
                    previousThreadContext = null;
                }
            }
        }

        /// <summary>
        /// Recursive get the full list of sites (and theirs ServerRelativeUrl) into a Dictionary
        /// with siteFullUrl (key) ans ServerRelativeUrl (value)
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="serverRelativeURL"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetRecursiveSiteList(string siteUrl, string serverRelativeURL)
        {
            // Keys are compared without regard to case, so two urls that differ only in case count
            // as the same site.
            Dictionary<string, string> results = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            XNamespace ns = @"http://schemas.microsoft.com/ado/2007/08/dataservices";

            // On the first call the server-relative url is fetched over REST. Recursive calls pass
            // the value they got from the parent's webinfos, which saves one request per subsite.
            if (string.IsNullOrEmpty(serverRelativeURL))
            {
                using (XmlReader xmlReader = GetRestResult(siteUrl, "_api/web/ServerRelativeUrl").CreateXmlReader(ignoreComments: false))
                {
                    serverRelativeURL = (XDocument.Load(xmlReader).FirstNode as XElement).Value;
                }
            }

            // The entry for this site is added before the parallel loop starts, so it needs no
            // lock.
            results.Add(HttpUtility.UrlDecode(siteUrl), serverRelativeURL);

            // The OData query returns only ServerRelativeUrl and excludes webs whose WebTemplate
            // is 'APP', so app webs are never walked.
            using (Stream input = GetRestResult(siteUrl, "_api/web/webinfos?$select=ServerRelativeUrl&$filter=WebTemplate ne 'APP'"))
            {
                using (XmlReader xmlReader = input.CreateXmlReader(ignoreComments: false))
                {

                    // Subsites are fetched with up to 15 workers at a time. Each recursive call
                    // starts its own loop with the same limit, so total concurrency across levels
                    // can be higher than 15. Each branch returns its own dictionary, which is
                    // merged into results under a lock because Dictionary is not thread-safe.
                    Parallel.ForEach(
                        XDocument.Load(xmlReader)
                            .Descendants(ns + "ServerRelativeUrl")
                            .AsEnumerable(),
                        new ParallelOptions
                        {
                            MaxDegreeOfParallelism = 15
                        },
                        (serverRelativeUrlNode) =>
                        {
                            foreach (var result in GetRecursiveSiteList(
                                HttpUtility.UrlDecode(new Uri(new Uri(siteUrl), serverRelativeUrlNode.Value).AbsoluteUri),
                                serverRelativeUrlNode.Value))
                            {
                                // Entries with a null key or value are dropped rather than merged.
                                if (result.Key != null && result.Value != null)
                                {
                                    lock (results)
                                    {
                                        results.Add(result.Key, result.Value);
                                    }
                                }
                            }
                        });

                }
            }
            return results;
        }


        /// <summary>
        /// Calls into SharePoint using the REST API and returns the resulting stream object
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="requestUrlPart"></param>
        /// <param name="useCurrentSessionCookie">Wether or not to use the CurrentSessionCookie or the DefaultServerSession</param>
        /// <param name="customRequest"></param>
        /// <returns></returns>
        private Stream GetRestResult(string siteUrl, string requestUrlPart, bool useCurrentSessionCookie = false, HttpWebRequest customRequest = null)
        {
            // Site info decides which token path is used and supplies the realm GUID used in the
            // resource name.
            SPSiteInfo siteInfo = ConfigHelper.GetSPSiteInfo(siteUrl);
            string token = string.Empty;
            string sessionCookie;

            // With useCurrentSessionCookie the token is requested for the calling session;
            // otherwise the default server session is used.
            if (useCurrentSessionCookie)
            {
                sessionCookie = _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie;
            }
            else
            {
                sessionCookie = _serverMarshalling.GetSecurityManagerContext().GetDefaultServerSession();
            }

            if (siteInfo.IsOnPrem)
            {
                // Only on-premises sites get their token under the process identity; online sites
                // use the app-only resource and run under the caller's identity. The principal is
                // restored in a finally block, even when the token call throws.
                IPrincipal originalThreadContext = Thread.CurrentPrincipal;

                try
                {
                    using (WindowsIdentity.Impersonate(IntPtr.Zero))
                    {
                        Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                        // IMPORTANT: The oAuthResourceAudience must be the Root Site Collection Url
                        token = GetOAuthTokenBySession(
                            sessionCookie,
                            ConfigHelper.GenerateOAuthResourceNameWithRealmGuid(siteInfo.RealmGuid),
                            GetResourceAudience(siteUrl),
                            true).AccessToken;
                    }
                }
                finally
                {
                    if (originalThreadContext != null)
                    {
                        Thread.CurrentPrincipal = originalThreadContext;
                        originalThreadContext = null;
                    }
                }

            }
            else
            {
                // IMPORTANT: The oAuthResourceAudience must be the Root Site Collection Url
                token = GetOAuthTokenBySession(
                    sessionCookie,
                    ConfigHelper.GenerateMSOAppOnlyResourceName(siteInfo.RealmGuid),
                    GetResourceAudience(siteUrl),
                    true).AccessToken;
            }

            // When customRequest is given, GetRestResponse sends that request with the token and
            // ignores requestUrlPart, so only the token obtained here is shared between the two.
            return GetRestResponse(siteUrl, requestUrlPart, token, customRequest);
        }

        /// <summary>
        /// The token comes from the caller instead of GetRestResult. Online sites get null, so
        /// callers must check for null before reading the stream.
        /// </summary>
        private Stream GetUPSRestResult(string siteUrl, string requestUrlPart, string token)
        {
            // Only support UPS on premise, O365 we rely upon the ASMX SOAP calls
            if (ConfigHelper.GetSPSiteInfo(siteUrl).IsOnPrem)
            {
                return GetRestResponse(siteUrl, requestUrlPart, token);
            }

            return null;
        }

        private Stream GetRestResponse(string siteUrl, string requestUrlPart, string token, HttpWebRequest customRequest = null)
        {
            if (!requestUrlPart.StartsWith("/"))
            {
                requestUrlPart = "/" + requestUrlPart;
            }

            // This default GET request is built every time but is sent only when no customRequest
            // is supplied.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(siteUrl.TrimEnd('/') + requestUrlPart);
            request.Headers.Add("Authorization: Bearer " + token);
            request.Method = "GET";

            if (customRequest != null)
            {
                // The custom request's ContentType carries both the real content type and the
                // body, as "type|body". With exactly two parts, the first becomes the content
                // type, and the second is UTF-8 encoded and written after ContentLength is set.
                // For example, "application/json|{\"a\":1}" sends a 7-byte JSON body. A body that
                // contains '|' gives more than two parts, so no body is written.
                customRequest.Headers.Add("Authorization: Bearer " + token);

                if (customRequest.ContentType != null && customRequest.ContentType.Split('|').Length == 2)
                {
                    var data = customRequest.ContentType.Split('|')[1];
                    customRequest.ContentType = customRequest.ContentType.Split('|')[0];
                    byte[] byteArray = Encoding.UTF8.GetBytes(data);
                    customRequest.ContentLength = byteArray.Length;
                    using (Stream dataStream = customRequest.GetRequestStream())
                    {
                        dataStream.Write(byteArray, 0, byteArray.Length);
                    }
                }

                // The response stream is handed to the caller, who must dispose it, as
                // GetRootSiteUrl does with its using block.
                return ((HttpWebResponse)(customRequest).GetResponse()).GetResponseStream();
            }

            return ((HttpWebResponse)request.GetResponse()).GetResponseStream();
        }

        /// <summary>
        /// Works like GetRestResponse, except that a custom request always gets a fixed body from
        /// the project resources. Its ContentType is left as the caller set it.
        /// </summary>
        private Stream GetRestPostResponse(string siteUrl, string requestUrlPart, string token, HttpWebRequest customRequest = null)
        {
            if (!requestUrlPart.StartsWith("/"))
            {
                requestUrlPart = "/" + requestUrlPart;
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(siteUrl.TrimEnd('/') + requestUrlPart);
            request.Headers.Add("Authorization: Bearer " + token);
            request.Method = "GET";

            if (customRequest != null)
            {
                customRequest.Headers.Add("Authorization: Bearer " + token);
                var data = Resources.K2WorkflowsECBAction;
                byte[] byteArray = Encoding.UTF8.GetBytes(data);
                customRequest.ContentLength = byteArray.Length;
                using (Stream dataStream = customRequest.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);
                }


                return ((HttpWebResponse)(customRequest).GetResponse()).GetResponseStream();
            }

            return ((HttpWebResponse)request.GetResponse()).GetResponseStream();
        }

        /// <summary>
        /// Returns a datatable containing the CALRELIO Servers that are a part of the farm
        /// </summary>
        /// <param name="spAppUrl">URL to the SharePoint App</param>
        /// <param name="appCatSiteUrl">Site Url to the AppCat</param>
        /// <param name="siteUrl">URL to the current site</param>
        /// <returns>DataTable with a list of CALRELIO Servers</returns>
        private DataTable GetK2Servers(string spAppUrl, string appCatSiteUrl, string siteUrl = "")
        {
            // The result table has three columns, filled by copying each server tracking row with
            // column names mapped one to one.
            DataTable resultTable = new DataTable("resultTable");
            IPrincipal originalThreadContext = Thread.CurrentPrincipal;

            try
            {
                resultTable.Locale = CultureInfo.InvariantCulture;
                resultTable.Columns.Add("K2ServerUrl", typeof(string));
                resultTable.Columns.Add("DefaultServer", typeof(bool));
                resultTable.Columns.Add("SmartForms_Runtime_URL", typeof(string));

                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                    // When no app catalog url is passed, it is read from the "AppCatSiteUrl"
                    // general setting, keyed by the url-decoded app url, while running under the
                    // process identity.
                    if (string.IsNullOrEmpty(appCatSiteUrl))
                    {
                        appCatSiteUrl = GetGeneralSetting(HttpUtility.UrlDecode(spAppUrl), string.Empty, "AppCatSiteUrl").Value;
                    }

                    // The instance url of the app catalog site names the server-tracking
                    // management SmartObject whose list method supplies the rows.
                    SiteUrlManager urlManager = new SiteUrlManager(appCatSiteUrl);

                    foreach (DataRow h in this.ExecuteSmartObjectListMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(urlManager.InstanceSiteUrl, ManagmentSmartObjectType.K2ServerTracking), "GetK2ServerTrackingSettings", null, false, null).Rows)
                    {
                        DataRow newRow = resultTable.NewRow();
                        newRow["K2ServerUrl"] = h["CALRELIO URL"];
                        newRow["DefaultServer"] = h["Default Server"];
                        newRow["SmartForms_Runtime_URL"] = h["SmartForms Runtime URL"];
                        resultTable.Rows.Add(newRow);
                    }
                }


                // The table is returned from inside the try, and the finally block still puts back
                // the caller's principal before the method exits.
                return resultTable;
            }
            finally
            {
                if (originalThreadContext != null)
                {
                    Thread.CurrentPrincipal = originalThreadContext;
                    originalThreadContext = null;
                }
            }
        }

        internal string GetAppSetting(string key, bool optionalSetting = false)
        {
            // A missing key throws unless optionalSetting is true; in that case the
            // null-conditional access returns null.
            KeyValueConfigurationElement element = _appSettings[key];
            if (!optionalSetting && element == null)
            {
                throw new Exception(string.Format(Resources.error_UnableToRetrieveSetting, key));
            }

            return element?.Value;
        }

        /// <summary>
        /// Walks every "SP" label group provider and repairs its init XML. It adds a missing
        /// oAuthResourceAudience or isOnline, and points providers in the same realm to
        /// resourceGuid. Changed providers are saved and reloaded, and then each provider's SPO
        /// settings are configured.
        /// </summary>
        private void ManageExistingSPLabelGroupProvider(string siteUrl, bool isOnlineSite, string resourceGuid, string realm)
        {
            SecurityManagementAPI securityManagementApiClient = new SecurityManagementAPI();

            try
            {
                // The lock makes callers that share _groupProviderLock run this one at a time, so
                // two callers cannot read and rewrite the same provider init at once.
                lock (_groupProviderLock)
                {
                    const string groupProviderLabel = "SP";

                    List<Guid> converted = new List<Guid>();

                    // set-up the API client
                    using (securityManagementApiClient.CreateConnection())
                    {

                        securityManagementApiClient.Connection.Open(_hostServerConnectionString);
                        // The connection impersonates the calling session when pass-through is
                        // configured, so the provider changes are made under that session's
                        // rights.
                        securityManagementApiClient.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);

                        foreach (string provider in securityManagementApiClient.GetLabelGroupProviders(groupProviderLabel))
                        {
                            bool requiresUpdate = false;

                            // Parse the group provider init xml to check the OAuthResource key
                            XDocument providerInit = XDocument.Parse(securityManagementApiClient.GetGroupProviderInit(groupProviderLabel, provider));
                            // Only the first "server" element is read; the null-conditional
                            // accesses below give null values when it is missing.
                            XElement provierInitServer = providerInit.Descendants("server").FirstOrDefault();

                            XAttribute resourceKey = provierInitServer?.Attribute("oAuthResourceId");
                            XAttribute isOnline = provierInitServer?.Attribute("isOnline");
                            string serverResourceAudience = provierInitServer?.Attribute("oAuthResourceAudience")?.Value;

                            // A provider with no stored audience gets one computed from siteUrl,
                            // and that value is also used for the realm check and SPO
                            // configuration below.
                            if (string.IsNullOrEmpty(serverResourceAudience))
                            {
                                serverResourceAudience = GetResourceAudience(siteUrl);
                                provierInitServer.Add(new XAttribute("oAuthResourceAudience", serverResourceAudience));
                                requiresUpdate = true;
                            }

                            // The provider is repointed only when its resource id differs from
                            // resourceGuid, ignoring case, and the realm looked up from its
                            // audience equals realm. For example, stored id "A", target "B" and
                            // the same realm give an id of "B".
                            if (resourceKey != null && !resourceKey.Value.Equals(resourceGuid, StringComparison.OrdinalIgnoreCase)
                                && ConfigHelper.GetSPSiteInfo(serverResourceAudience).RealmGuid.Equals(realm, StringComparison.OrdinalIgnoreCase))
                            {
                                // A missing isOnline attribute is added in both branches, so a
                                // provider that is repointed also gets the flag.
                                if (isOnline == null)
                                {
                                    provierInitServer.Add(new XAttribute("isOnline", isOnlineSite));
                                }

                                // The old id is parsed as a Guid before it is replaced; a value
                                // that is not a GUID throws FormatException here.
                                converted.Add(new Guid(resourceKey.Value));
                                resourceKey.SetValue(resourceGuid);
                                requiresUpdate = true;
                            }
                            else if (provierInitServer != null && isOnline == null)
                            {
                                provierInitServer.Add(new XAttribute("isOnline", isOnlineSite));
                                requiresUpdate = true;
                            }

                            if (requiresUpdate)
                            {
                                // The changed server element is wrapped in a new "init" element
                                // and saved, and the provider is reloaded so the new init takes
                                // effect.
                                securityManagementApiClient.UpdateLabelSecurityProvider(groupProviderLabel, provider, new XElement(new XElement("init", provierInitServer)).ToString());
                                securityManagementApiClient.ReloadGroupProvider(groupProviderLabel, provider);
                            }

                            // SPO configuration errors are logged for each provider and do not
                            // stop the loop, so one failing provider leaves the others unaffected.
                            try
                            {
                                string spUrl = provierInitServer?.Attribute("name")?.Value;

                                if (!string.IsNullOrWhiteSpace(spUrl))
                                {
                                    // The provider name is passed where ManageSPLabelGroupProvider
                                    // passes the site title.
                                    ConfigureSpoProvider(provider, spUrl, realm, serverResourceAudience);
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.LogExceptionMsg($"{nameof(Execute)}.{nameof(ManageExistingSPLabelGroupProvider)}.", 1, new[] { ex.Message }, ex);
                            }
                        }
                    }
                }

            }
            finally
            {
                securityManagementApiClient = null;
            }
        }


        private string FormatSiteUrl(string targetSiteUrl, bool trimTrailingSlash)
        {
            // Single quotes are doubled for DataTable filter literals, so "it's" becomes "it''s".
            // This happens before the optional trim of trailing slashes.
            targetSiteUrl = targetSiteUrl.Replace("'", "''");
            if (trimTrailingSlash)
            {
                targetSiteUrl = targetSiteUrl.TrimEnd('/');
            }

            return targetSiteUrl;
        }

        private string FormatK2ServerUrl(string url)
        {
            Uri firstAppURIParts = new Uri(url);
            return firstAppURIParts.GetLeftPart(UriPartial.Authority);
        }

        /// <summary>
        /// Access is checked by building K24SPAppSettings under the process identity. The method
        /// returns true or throws, and it never returns false. The settings object is disposed in
        /// the outer finally, even when construction succeeded.
        /// </summary>
        private bool CheckAccess(string spAppUrl, string username, string siteURL, bool doVersionCheck = false, bool settingsListExist = false)
        {
            K24SPAppSettings appSettings = null;

            // Get the Version to see if we need to push schemas, views & forms.
            string spVersion = doVersionCheck ? K2SPVersion : string.Empty;

            try
            {
                IPrincipal originalThreadContext = Thread.CurrentPrincipal;

                try
                {
                    using (WindowsIdentity.Impersonate(IntPtr.Zero))
                    {
                        Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                        appSettings = new K24SPAppSettings(spAppUrl, this, siteURL, spVersion, doVersionCheck, settingsListExist);
                    }
                }
                finally
                {
                    if (originalThreadContext != null)
                    {
                        Thread.CurrentPrincipal = originalThreadContext;
                        originalThreadContext = null;
                    }
                }

                return true;
            }
            finally
            {
                appSettings?.Dispose();
            }
        }

        /// <summary>
        /// Removes the older resource named from the root site's absolute uri if it exists. It then
        /// makes sure the realm-based resource exists and requests a token for it with the default
        /// server session; the token is not kept.
        /// </summary>
        private void RemoveSiteCollSPResource(string spAppUrl, string rootSiteUrl, string siteRealmGuid)
        {
            OAuthManagement oAuthManagement = new OAuthManagement();

            {
                oAuthManagement.CreateConnection();
                oAuthManagement.Connection.Open(_hostServerConnectionString);

                using (oAuthManagement.Connection)
                {
                    // Remove the OAuth Resource from previous migration scripts
                    OAuthResource defaultResource = oAuthManagement.GetOAuthResource(ConfigHelper.GenerateOAuthResourceName(new Uri(rootSiteUrl).AbsoluteUri));

                    if (defaultResource != null)
                    {
                        RemoveOAuthResource(oAuthManagement, defaultResource);
                    }

                    // EnsureSPResource opens its own OAuthManagement connection; only the resource
                    // id it returns is used here.
                    GetOAuthTokenBySession(_serverMarshalling.GetSecurityManagerContext().GetDefaultServerSession(), EnsureSPResource(spAppUrl, rootSiteUrl, siteRealmGuid).ResourceID, string.Empty, true);

                }
            }
        }

        private static void RemoveOAuthResource(OAuthManagement oauthManagement, OAuthResource targetResource)
        {
            // Tokens, app-only tokens and every resource value are removed first, and the resource
            // itself is removed last, once nothing keyed to it is left.
            oauthManagement.RemoveOAuthTokens(targetResource.ResourceID);
            oauthManagement.RemoveOAuthAppOnlyTokens(targetResource.ResourceID);

            foreach (OAuthResourceValueEx val in oauthManagement.GetOAuthResourceValues(targetResource.ResourceName))
            {
                oauthManagement.RemoveOAuthResourceValue(targetResource.ResourceName, val.ParameterName);
            }
            oauthManagement.RemoveOAuthResource(targetResource.ResourceName);
        }

        internal OAuthResource EnsureSPResource(string spAppUrl, string rootSiteUrl, string siteRealmGuid)
        {
            OAuthResource oAuthResource = null;

            OAuthManagement oauthManagement = new OAuthManagement();

            IPrincipal originalThreadContext = Thread.CurrentPrincipal;

            try
            {
                // The resource name depends only on the realm GUID. The id starts as Guid.Empty
                // and is replaced by the value ManageOAuthResource returns. A missing
                // SharePointResourceType setting throws before any impersonation starts.
                string resourceName = ConfigHelper.GenerateSPResourceName(siteRealmGuid);
                Guid oAuthResourceServiceInstanceID = new Guid();
                string oAuthResourceType = GetAppSetting("SharePointResourceType");

                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    oauthManagement.CreateConnection();
                    oauthManagement.Connection.Open(_hostServerConnectionString);

                    using (oauthManagement.Connection)
                    {
                        // Check if an App Cat site has already been set
                        string actualAppCatSiteUrl = GetGeneralSetting(HttpUtility.UrlDecode(spAppUrl), string.Empty, "AppCatSiteUrl").Value;
                        // Without an "AppCatSiteUrl" setting, the root site url is used as the
                        // base for the authorization endpoint.
                        if (string.IsNullOrEmpty(actualAppCatSiteUrl))
                        {
                            actualAppCatSiteUrl = rootSiteUrl;
                        }

                        // Create the OAuth Resource
                        oAuthResourceServiceInstanceID = ManageOAuthResource(oauthManagement, resourceName, oAuthResourceType, actualAppCatSiteUrl.TrimEnd('/') + "/" + GetAppSetting("SharePointAuthorizationEndpoint").TrimStart('/'), string.Format(GetAppSetting("SharePointTokenEndpoint"), siteRealmGuid), true);

                        // Create the OAuth Resource Values
                        string clientId = GetAppSetting("SharePointClientId") + "@" + siteRealmGuid;
                        // Six resource values are written: client_id, grant_type, redirect_uri,
                        // resource, response_type and scope. client_id and resource include the
                        // realm, for example client id "c" and realm "r" give "c@r", and resource
                        // is built as the PID, root host and realm in the same way as SPPID in
                        // DeleteSiteSettings.
                        ManageOAuthResourceValue(oauthManagement, resourceName, oAuthResourceServiceInstanceID, oAuthResourceType, "client_id", GetAppSetting("SharePointClientId"), clientId, clientId);
                        ManageOAuthResourceValue(oauthManagement, resourceName, oAuthResourceServiceInstanceID, oAuthResourceType, "grant_type", string.Empty, "authorization_code", "refresh_token");
                        string redirectURL = GetAppSetting("SharePointRedirectUri");
                        ManageOAuthResourceValue(oauthManagement, resourceName, oAuthResourceServiceInstanceID, oAuthResourceType, "redirect_uri", redirectURL, redirectURL, string.Empty);
                        string spPID = GetAppSetting("SharePointPID") + "/" + new Uri(rootSiteUrl).Host + "@" + siteRealmGuid;
                        ManageOAuthResourceValue(oauthManagement, resourceName, oAuthResourceServiceInstanceID, oAuthResourceType, "resource", spPID, spPID, spPID);
                        ManageOAuthResourceValue(oauthManagement, resourceName, oAuthResourceServiceInstanceID, oAuthResourceType, "response_type", "code", string.Empty, string.Empty);
                        ManageOAuthResourceValue(oauthManagement, resourceName, oAuthResourceServiceInstanceID, oAuthResourceType, "scope", GetAppSetting("SharePointScope"), string.Empty, string.Empty);

                        // The resource is read back by instance id so the caller gets the stored
                        // state after all values are written.
                        oAuthResource = oauthManagement.GetOAuthResource(oAuthResourceServiceInstanceID);
                    }
                }

                return oAuthResource;
            }
            finally
            {
                oauthManagement = null;
                // The principal is put back only when one was saved; the OAuthManagement reference
                // is just cleared, because its connection was disposed by the using block.
                if (originalThreadContext != null)
                {
                    Thread.CurrentPrincipal = originalThreadContext;
                    originalThreadContext = null;
                }
            }
        }
    }
}
