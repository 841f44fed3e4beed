/*
 * Links and unlinks SmartObjects to SharePoint site or list scopes, saves and deletes SharePoint
 * integration settings through SQL stored procedures, and keeps a label's group security provider
 * in step with new server settings. It also resolves OAuth resources and user principal names for
 * SharePoint and Azure AD, and forwards short overloads of the service-instance setup to the full
 * one. A scope is either a bare site URL or the site URL joined to a list id with a '|', and the
 * linking methods test, unlink and link against both forms. Server-side calls open connections
 * with _hostServerConnectionString and impersonate through the current session cookie of
 * _serverMarshalling. Group provider updates are serialized by _groupProviderLock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using SourceCode.Hosting.Client;
using SourceCode.Security.OAuth;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPIConnection;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using SourceCode.WebDesigner.Management;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        /// <summary> 
        /// Links or unlinks the list SmartObjects according to the chosen scope
        /// </summary>
        private void ManageSharePointListSmartObjectLinking(WebDesignerManagementServer webDesignerManagementServer, SiteUrlManager siteUrlManager, string targetListId, string linkSmOScope, Dictionary<string, string> smartObjectsToLink)
        {
            // The caller passes a server whose connection is already open; this using disposes
            // that connection when the loop ends, so the same server object cannot be reused for
            // further calls afterwards.
            using (webDesignerManagementServer.Connection)
            {
                string currentScopeUrl = siteUrlManager.OriginalSiteUrl + "|" + targetListId;

                // Each entry maps a SmartObject identifier (Key) to the scope label chosen for it
                // (Value); only the list-scope branch reads the Value.
                foreach (KeyValuePair<string, string> smartObjectToListGuid in smartObjectsToLink)
                {
                    // A scope of "false" or "None", in any casing, removes every link for the
                    // SmartObject at both the site and the list scope.
                    if (linkSmOScope.Equals("false", StringComparison.InvariantCultureIgnoreCase) ||
                        string.Equals(linkSmOScope, "None", StringComparison.OrdinalIgnoreCase))
                    {
                        // IsSmartObjectLinked returns a string, and only the exact value "1"
                        // counts as linked; unlinking is attempted only where a link exists.
                        if (webDesignerManagementServer.IsSmartObjectLinked(smartObjectToListGuid.Key, siteUrlManager.OriginalSiteUrl).Equals("1"))
                        {
                            webDesignerManagementServer.UnLinkSmartObject(smartObjectToListGuid.Key, siteUrlManager.OriginalSiteUrl);
                        }

                        // The second check is independent of the first, so a SmartObject linked at
                        // both scopes is unlinked from both.
                        if (webDesignerManagementServer.IsSmartObjectLinked(smartObjectToListGuid.Key, currentScopeUrl).Equals("1"))
                        {
                            webDesignerManagementServer.UnLinkSmartObject(smartObjectToListGuid.Key, currentScopeUrl);
                        }
                    }
                    else if (linkSmOScope.Equals(Resources.label_linkSmOScopeForListLib))
                    {
                        // In list-scope mode the per-entry label picks the target: an entry
                        // labelled for list scope is moved to the list, and one labelled for site
                        // collection is moved to the site.
                        if (smartObjectToListGuid.Value.Equals(Resources.label_linkSmOScopeForListLib))
                        {
                            //Unlink Site collection level scope
                            if (webDesignerManagementServer.IsSmartObjectLinked(smartObjectToListGuid.Key, siteUrlManager.OriginalSiteUrl).Equals("1"))
                            {
                                // The site-level link is removed before the list-level one is
                                // added, so the SmartObject ends up linked at just the list scope.
                                webDesignerManagementServer.UnLinkSmartObject(smartObjectToListGuid.Key, siteUrlManager.OriginalSiteUrl);
                            }

                            //Update the scope for the list guid to list level scope
                            webDesignerManagementServer.LinkSmartObject(smartObjectToListGuid.Key, siteUrlManager.OriginalSiteUrl + "|" + targetListId);
                        }
                        else if (smartObjectToListGuid.Value.Equals(Resources.label_linkSmOScopeForSiteColl))
                        {
                            //Unlink the 'this list' level scope
                            if (webDesignerManagementServer.IsSmartObjectLinked(smartObjectToListGuid.Key, currentScopeUrl).Equals("1"))
                            {
                                // Mirror of the step above: the list-level link is dropped first
                                // so the SmartObject is left linked only at the site URL.
                                webDesignerManagementServer.UnLinkSmartObject(smartObjectToListGuid.Key, currentScopeUrl);
                            }

                            //Update the scope to site collection level
                            webDesignerManagementServer.LinkSmartObject(smartObjectToListGuid.Key, siteUrlManager.OriginalSiteUrl);
                        }
                    }
                    else if (linkSmOScope.EndsWith(Resources.label_linkSmOScopeForSiteColl, StringComparison.OrdinalIgnoreCase))
                    {
                        //Unlink the 'this list' level scope
                        if (webDesignerManagementServer.IsSmartObjectLinked(smartObjectToListGuid.Key, currentScopeUrl).Equals("1"))
                        {
                            // This branch matches any scope text that ends with the
                            // site-collection label, ignoring case, and moves every SmartObject to
                            // site level whatever its per-entry label.
                            webDesignerManagementServer.UnLinkSmartObject(smartObjectToListGuid.Key, currentScopeUrl);
                        }

                        //Update the scope to site collection level
                        webDesignerManagementServer.LinkSmartObject(smartObjectToListGuid.Key, siteUrlManager.OriginalSiteUrl);
                    }
                    else
                    {
                        // For any other scope value no unlinking happens; the two scope URLs are
                        // checked in order, site first, then list.
                        string[] listUrls = { siteUrlManager.OriginalSiteUrl, currentScopeUrl };

                        foreach (string url in listUrls)
                        {
                            if (webDesignerManagementServer.IsSmartObjectLinked(smartObjectToListGuid.Key, url).Equals("1"))
                            {
                                // LinkSmartObject is called again at the first scope where a link
                                // already exists, and the break stops the list scope from being
                                // touched when the site scope matched.
                                webDesignerManagementServer.LinkSmartObject(smartObjectToListGuid.Key, url);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Links or unlinks the smart object
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="smoGuid"></param>
        /// <param name="linkSmartObject"></param>
        private void LinkOrUnlinkSmartOject(string siteUrl, string smoGuid, bool linkSmartObject)
        {
            // no scope value, just in case
            LinkOrUnlinkSmartOject(siteUrl, string.Empty, smoGuid, linkSmartObject);
        }

        /// <summary>
        /// Opens its own management connection and impersonates the caller's session, unlike
        /// ManageSharePointListSmartObjectLinking, which uses the connection it is given.
        /// </summary>
        private void LinkOrUnlinkSmartOject(string siteUrl, string listId, string smoGuid, bool linkSmartObject)
        {
            var webDesignerManagementServer = new WebDesignerManagementServer();
            webDesignerManagementServer.CreateConnection();
            webDesignerManagementServer.Connection.Open(_hostServerConnectionString);
            webDesignerManagementServer.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);
            // An empty or null listId gives the bare site URL as scope; otherwise the scope is
            // "siteUrl|listId", which is the same format the list-scope linking uses.
            try
            {
                // add list id to scope if it exists
                string currentScopeUrl = string.IsNullOrEmpty(listId) ? siteUrl : siteUrl + "|" + listId;

                // The using disposes the connection opened above once the unlink and link calls
                // finish, including when either of them throws.
                using (webDesignerManagementServer.Connection)
                {
                    // Unlink with existing scope
                    if (webDesignerManagementServer.IsSmartObjectLinked(smoGuid, currentScopeUrl).Equals("1"))
                    {
                        // Any existing link at this scope is always removed first, so a call with
                        // linkSmartObject false only unlinks, and one with true replaces the link
                        // with a fresh one.
                        webDesignerManagementServer.UnLinkSmartObject(smoGuid, currentScopeUrl);
                    }

                    if (linkSmartObject)
                    {
                        webDesignerManagementServer.LinkSmartObject(smoGuid, currentScopeUrl);
                    }
                }
            }
            finally
            {
                webDesignerManagementServer = null;
            }
        }

        /// <summary>
        /// Every argument is optional so callers set only the fields they change by naming them;
        /// the method returns a one-row table holding the saved setting's Id.
        /// </summary>
        private DataTable UpdateSharePointIntegrationSetting(Guid? Id = null,
            string siteURL = null,
            Guid? listId = null,
            string listDisplayName = null,
            bool? createStartForm = null,
            string startFormURL = null,
            bool? createEditForm = null,
            string editFormURL = null,
            bool? createDisplayForm = null,
            string displayFormURL = null,
            bool? createSmartObjects = null,
            bool? createForms = null,
            bool? createWorkflows = null,
            bool? formSubmitted = null,
            Guid? formForSubmit = null,
            bool? eventOccured = null,
            bool? manual = null,
            string smartObjectName = null,
            int? categoryId = null,
            bool? office365 = null,
            bool? documentLibrary = null,
            int? formResetVersion = null,
            string defaultFormName = null
          )
        {
            // Declared outside the try so the finally block can dispose the connection even when
            // opening the command or reading fails.
            SqlConnection conn = null;

            // The literal "none" in any casing is stored as an empty default form name; null is
            // left as null.
            if (defaultFormName != null && defaultFormName.Equals("none", StringComparison.OrdinalIgnoreCase))
                defaultFormName = string.Empty;

            try
            {
                SqlCommand objCmd = null;
                SqlDataReader objReader = null;
                conn = GetOpenConnection();

                // All values go to the stored procedure as parameters, not as SQL text.
                using (objCmd = new SqlCommand("[Integration].[ProcessSaveSharePointSettings]", conn))
                {
                    objCmd.CommandType = CommandType.StoredProcedure;
                    objCmd.Parameters.Clear();
                    objCmd.Parameters.AddWithValue("@Id", Id);
                    objCmd.Parameters.AddWithValue("@SiteURL", siteURL?.TrimEnd('/'));
                    // A nullable argument left null becomes a parameter whose Value is null, which
                    // SqlClient does not send, so the procedure receives no value for that field.
                    objCmd.Parameters.AddWithValue("@ListId", listId);
                    objCmd.Parameters.AddWithValue("@ListDisplayName", listDisplayName);
                    objCmd.Parameters.AddWithValue("@CreateStartForm", createStartForm);
                    objCmd.Parameters.AddWithValue("@StartFormURL", startFormURL);
                    objCmd.Parameters.AddWithValue("@CreateEditForm", createEditForm);
                    objCmd.Parameters.AddWithValue("@EditFormURL", editFormURL);
                    objCmd.Parameters.AddWithValue("@CreateDisplayForm", createDisplayForm);
                    objCmd.Parameters.AddWithValue("@DisplayFormURL", displayFormURL);
                    objCmd.Parameters.AddWithValue("@CreateSmartObjects", createSmartObjects);
                    objCmd.Parameters.AddWithValue("@CreateForms", createForms);
                    objCmd.Parameters.AddWithValue("@CreateWorkflows", createWorkflows);
                    objCmd.Parameters.AddWithValue("@FormSubmitted", formSubmitted);
                    objCmd.Parameters.AddWithValue("@FormForSubmit", formForSubmit);
                    objCmd.Parameters.AddWithValue("@EventOccured", eventOccured);
                    objCmd.Parameters.AddWithValue("@Manual", manual);
                    objCmd.Parameters.AddWithValue("@SmartObjectName", smartObjectName);
                    objCmd.Parameters.AddWithValue("@CategoryId", categoryId);
                    // The office365 argument is not among the parameters sent here.
                    objCmd.Parameters.AddWithValue("@DocumentLibrary", documentLibrary);
                    objCmd.Parameters.AddWithValue("@FormResetVersion", formResetVersion);
                    objCmd.Parameters.AddWithValue("@DefaultFormName", defaultFormName);
                    // Only the first row of the reader is read; its Id column is parsed from text
                    // into a Guid.
                    objReader = objCmd.ExecuteReader();
                    // When the procedure returns no row, the Id stays Guid.Empty.
                    Guid newId = Guid.Empty;
                    if (objReader.Read())
                    {
                        newId = new Guid(objReader["Id"].ToString());
                    }

                    // The result has two columns, Id and Office365, and one row built from the
                    // values here; the invariant locale keeps culture-dependent formatting of the
                    // table fixed.
                    DataTable result = new DataTable("resultTable");
                    result.Locale = CultureInfo.InvariantCulture;
                    result.Columns.Add("Id", typeof(Guid));
                    result.Columns.Add("Office365", typeof(bool));

                    result.AcceptChanges();
                    DataRow r1 = result.NewRow();
                    r1["Id"] = newId;
                    r1["Office365"] = false;

                    // Office365 is set to false in the returned row whatever office365 was passed.
                    result.Rows.Add(r1);
                    return result;
                }
            }
            finally
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// The initData element carries a child "server" element whose attributes are compared with
        /// those already stored for the label and provider.
        /// </summary>
        private void ManageGroupProvider(string securityLabelName, string providerName, string securityProviderTypeName, XElement initData)
        {
            var ssmapi = new SecurityManagementAPI();
            string initElement = string.Empty;
            bool skip = false;

            try
            {
                // The lock lets only one thread at a time read, add or update a group provider.
                lock (_groupProviderLock)
                {
                    using (ssmapi.CreateConnection())
                    {
                        ssmapi.Connection.Open(_hostServerConnectionString);
                        ssmapi.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);
                        // An empty or null init string means no provider exists yet for this label
                        // and name.
                        initElement = ssmapi.GetGroupProviderInit(securityLabelName, providerName);

                        if (string.IsNullOrEmpty(initElement))
                        {
                            // A new provider is registered with the whole initData element
                            // serialized as its init string.
                            ssmapi.AddLabelSecurityProvider(securityLabelName, providerName, securityProviderTypeName, initData.ToString());
                        }
                        else
                        {
                            // Each of the six attributes becomes null when the stored init has no
                            // server element or lacks that attribute.
                            XElement existServer = XElement.Parse(initElement).Element("server");
                            string existServerName = existServer == null ? null : existServer.Attribute("name") == null ? null : existServer.Attribute("name").Value;
                            string existOAuthResourceId = existServer == null ? null : existServer.Attribute("oAuthResourceId") == null ? null : existServer.Attribute("oAuthResourceId").Value;
                            string existOAuthResourceAudience = existServer == null ? null : existServer.Attribute("oAuthResourceAudience") == null ? null : existServer.Attribute("oAuthResourceAudience").Value;
                            string existSPVersion = existServer == null ? null : existServer.Attribute("spVersion") == null ? null : existServer.Attribute("spVersion").Value;
                            string existIsOnline = existServer == null ? null : existServer.Attribute("isOnline") == null ? null : existServer.Attribute("isOnline").Value;
                            string existServiceTimeOut = existServer == null ? null : existServer.Attribute("serviceTimeOut") == null ? null : existServer.Attribute("serviceTimeOut").Value;

                            // The same six attributes are read from the new init data with the
                            // same null handling.
                            XElement server = initData.Element("server");
                            string newServerName = server == null ? null : server.Attribute("name") == null ? null : server.Attribute("name").Value;
                            string newOAuthResourceId = server == null ? null : server.Attribute("oAuthResourceId") == null ? null : server.Attribute("oAuthResourceId").Value;
                            string newOAuthResourceAudience = server == null ? null : server.Attribute("oAuthResourceAudience") == null ? null : server.Attribute("oAuthResourceAudience").Value;
                            string newSPVersion = server == null ? null : server.Attribute("spVersion") == null ? null : server.Attribute("spVersion").Value;
                            string newIsOnline = server == null ? null : server.Attribute("isOnline") == null ? null : server.Attribute("isOnline").Value;
                            string newServiceTimeOut = server == null ? null : server.Attribute("serviceTimeOut") == null ? null : server.Attribute("serviceTimeOut").Value;

                            // A differing server name, compared ignoring case, means the provider
                            // already belongs to another server, so the method throws instead of
                            // updating.
                            if (existServerName != null && newServerName != null &&
                                !newServerName.Equals(existServerName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // The flag is set before the throw so the catch block can attach
                                // it to the exception for the caller.
                                skip = true;
                                throw new Exception(string.Format(Resources.error_SPGroupProviderExist, providerName, existServerName));
                            }

                            // Each attribute is compared only when both old and new values exist;
                            // a missing attribute on either side never triggers an update.
                            if ((existOAuthResourceId != null && newOAuthResourceId != null && !newOAuthResourceId.Equals(existOAuthResourceId, StringComparison.InvariantCultureIgnoreCase)) ||
                                (existOAuthResourceAudience != null && newOAuthResourceAudience != null && !newOAuthResourceAudience.Equals(existOAuthResourceAudience, StringComparison.InvariantCultureIgnoreCase)) ||
                                (existSPVersion != null && newSPVersion != null && !newSPVersion.Equals(existSPVersion, StringComparison.InvariantCultureIgnoreCase)) ||
                                (existIsOnline != null && newIsOnline != null && !newIsOnline.Equals(existIsOnline, StringComparison.InvariantCultureIgnoreCase)) ||
                                (existServiceTimeOut != null && newServiceTimeOut != null && !newServiceTimeOut.Equals(existServiceTimeOut, StringComparison.InvariantCultureIgnoreCase)))
                            {
                                // When any of the five attributes differs, the stored init is
                                // replaced by initData and the provider is reloaded.
                                ssmapi.UpdateLabelSecurityProvider(securityLabelName, providerName, initData.ToString());
                                ssmapi.ReloadGroupProvider(securityLabelName, providerName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure inside the try, including the server-name conflict thrown above,
                // is logged with this step name before being rethrown.
                string step = "Manage Group Provider";

                using (var logger = new SourceCode.SharePoint15.Utilities.Logger())
                {
                    logger.LogError(SourceCode.SharePoint15.Utilities.LogSourceTypes.Cloud_Connect, Execute.AssemblyName, Execute.ClassName, step, ex, string.Empty);
                }

                // Callers can look for the "SkipData" entry in the exception's Data to tell a name
                // conflict from other failures.
                if (skip)
                    ex.Data.Add("SkipData", skip);

                // A bare throw rethrows the same exception object with its original stack trace.
                throw;
            }
            finally
            {
                ssmapi = null;
            }
        }

        /// <summary> 
        /// Gets more information about an exception
        /// </summary>
        private string GetSmoException(SmartObjectException smoEx)
        {
            string brokerException = "";
            // Broker messages take precedence over the exception's own message whenever the
            // collection holds any entries.
            if (smoEx.BrokerData.Count > 0)
            {
                //It is particularly useful on SmartObject Methods which are used to only to execute actions.
                //Such methods do not return any fields, so brokers make use of the SmartObjectException BrokerData collection to pass back information.
                StringBuilder sb = new StringBuilder();
                // Messages are joined with ", "; for two messages "A" and "B" the builder holds
                // "A, B, ".
                foreach (SmartObjectExceptionData ed in smoEx.BrokerData)
                {
                    sb.Append(ed.Message + ", ");
                }
                brokerException = sb.ToString();
                // Removes the trailing ", " left by the loop, so "A, B, " becomes "A, B".
                brokerException = brokerException.Substring(0, brokerException.Length - 2);
            }
            else
            {
                // With no broker data, the outer message and, if present, the inner exception's
                // message are joined with ", ".
                brokerException = smoEx.Message +
                    (smoEx.InnerException != null ? ", " + smoEx.InnerException.Message : string.Empty);
            }
            return brokerException;
        }

        /// <summary>
        /// Gets the SharePoint site URL for getting the site resource url
        /// </summary>
        /// <param name="siteUrl">SharePoint site URL.</param>
        /// <returns>SharePoint site URL</returns>
        /// <remarks>http://host:port/site to http://host:port</remarks>
        private static string GetResourceAudience(string siteUrl)
        {
            // The Uri constructor throws when siteUrl is not an absolute URI.
            Uri siteUri = new Uri(siteUrl);

            if (siteUri.AbsolutePath.Equals("/"))
                return siteUri.AbsoluteUri.Substring(0, siteUri.AbsoluteUri.Length - 1);
            else
                return SharePoint15.Common.Helpers.ConfigHelper.GetSiteRootUrl(siteUri);
        }

        /// <summary>
        /// Builds and sets the SharePoint List Forms URL from the XML string
        /// </summary>
        /// <param name="siteUrl">SharePoint site URL.</param>
        /// <param name="listId">SharePoint list id.</param>
        /// <param name="formsUrlXml">Forms URL info in XML format.</param>
        private void SetSharePointListFormsUrlFromXml(string siteUrl, Guid listId, string formsUrlXml)
        {
            // The manager splits siteUrl into the instance URL, which names the management
            // SmartObject, and the sub-site relative URL passed as input.
            var siteUrlManager = new SiteUrlManager(siteUrl);

            // call smartobject with the returned site and list ids, and set the forms urls for the list
            ExecuteSmartObjectReadMethod(
                SharePoint15.Common.Helpers.ConfigHelper.GenerateManagmentSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, SharePoint15.Common.ManagmentSmartObjectType.List),
                "SetListFormsUrlFromXml",
                new Dictionary<string, string>
                        {
                            { "K2_Int_SubSiteRelativeUrl", siteUrlManager.SubSiteRelativeUrl },
                            { "ListId", listId.ToString() },
                            { "K2_Int_FormsUrlXml", formsUrlXml }
                        });

            // Read the forms URLs and save them in the integration settings
            XElement contentType = XElement.Parse(formsUrlXml).Element("ContentTypeInfo");

            // The XML must hold a ContentTypeInfo element with NewFormUrl, EditFormUrl and
            // DisplayFormUrl children; a missing element ends in a NullReferenceException.
            string newFormUrl = contentType.Element("NewFormUrl").Value;
            string editFormUrl = contentType.Element("EditFormUrl").Value;
            string displayFormUrl = contentType.Element("DisplayFormUrl").Value;

            // The settings save runs only after the SmartObject call above returns, and only the
            // site, list and three form URLs are passed.
            UpdateSharePointIntegrationSetting(siteURL: siteUrl, listId: listId, startFormURL: newFormUrl, editFormURL: editFormUrl, displayFormURL: displayFormUrl);
        }

        /// <summary>
        /// Gets current administrator FQN
        /// </summary>
        /// <returns>Current adminnistrator FQN</returns>
        private string GetAdministratorFQN()
        {
            // The FQN comes from the primary credentials of the default server session, not from
            // the impersonated caller's session.
            return
                _serverMarshalling.GetSecurityManagerContext()
                    .GetSessionPrimaryCredentials(
                        _serverMarshalling.GetSecurityManagerContext().GetDefaultServerSession()).FullyQualifiedName.FQN;
        }

        private void DeleteListSetting(string id)
        {
            // The using blocks close the connection and dispose the command even when the
            // procedure fails.
            using (SqlConnection conn = GetOpenConnection())
            {
                using (SqlCommand objCmd = conn.CreateCommand())
                {
                    objCmd.CommandType = CommandType.StoredProcedure;
                    objCmd.CommandText = "[Integration].[ProcessDeleteSharePointSettings]";
                    // The id is sent as the string it was given.
                    objCmd.Parameters.AddWithValue("@Id", id);
                    objCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Looks up a user's principal name in the SharePoint user profile service, falling back to
        /// loginName unchanged.
        /// </summary>
        private string GetUPNFromUserProfileService(string spUPSUrl, string loginName)
        {
            // The login name is the default result, returned when no OAuth resource exists or the
            // profile property is empty.
            string upn = loginName;

            OAuthResource spResource = GetSPUPOAuthResource(spUPSUrl);

            if (spResource != null)
            {
                // The token is taken for the default server session and the resource found for the
                // site.
                OAuthToken spTokenBySession = GetOAuthTokenBySession(_serverMarshalling.GetSecurityManagerContext().GetDefaultServerSession(), spResource.ResourceID, spUPSUrl);

                // Single quotes in the login name are doubled to escape them inside the quoted
                // OData alias value; a null login name is sent as an empty string.
                string upsResult = "_api/sp.userprofiles.peoplemanager/getuserprofilepropertyfor(accountname=@v,propertyname='SPS-UserPrincipalName')?@v='" + (loginName ?? string.Empty).Replace("'", "''") + "'";
                using (var xmlStream = GetUPSRestResult(spUPSUrl, upsResult, spTokenBySession.AccessToken))
                {
                    using (var xmlReader = xmlStream.CreateXmlReader())
                    {
                        xmlReader.MoveToContent();

                        // An empty root element means the property has no value, so the loop is
                        // skipped and loginName is kept.
                        if (!xmlReader.IsEmptyElement)
                        {
                            // Reading stops at the first node that is not text; if consecutive
                            // text nodes appear, the last one wins.
                            while (xmlReader.Read() && xmlReader.NodeType == XmlNodeType.Text)
                            {
                                upn = xmlReader.Value;
                            }
                        }
                    }
                }
            }

            return upn;
        }

        /// <summary>
        /// The resource name is built from the site's realm GUID, and the lookup runs through the
        /// session marshaller under the default server session.
        /// </summary>
        private OAuthResource GetSPUPOAuthResource(string siteUrl)
        {
            var spSiteInfo = SharePoint15.Common.Helpers.ConfigHelper.GetSPSiteInfo(siteUrl);
            return (OAuthResource)_serverMarshalling.SessionMarshal("SourceCode.Security.OAuth.OAuthManagement", "GetOAuthResource", new object[] { SharePoint15.Common.Helpers.ConfigHelper.GenerateSPUPResourceNameWithRealmGuid(spSiteInfo.RealmGuid) }, _serverMarshalling.GetSecurityManagerContext().GetDefaultServerSession());
        }

        /// <summary>
        /// Resolves the Azure AD tenant id for a user: the domain after '@' selects the federation
        /// metadata, whose issuer name is reduced to an uppercase tenant id.
        /// </summary>
        private static string GetAadRealmForUserUPN(string upn)
        {
            string metadataUrlTemplate = "https://login.windows.net/{0}/federationmetadata/2007-06/federationmetadata.xml";
            // The value must contain '@'; otherwise GetValue(1) throws IndexOutOfRangeException.
            string[] domains = upn.Split('@');
            // The issuer name loses its token service prefix and every '/', then is uppercased,
            // leaving just the tenant id.
            return System.IdentityModel.Tokens.ValidatingIssuerNameRegistry.GetIssuingAuthority(string.Format(metadataUrlTemplate, domains.GetValue(1))).Name.Replace("https://sts.windows.net/", "").Replace("/", "").ToUpper();
        }

        /// <summary>
        /// Finds the OAuth resource for the user's Azure AD realm by trying three resource names in
        /// turn.
        /// </summary>
        private OAuthResource GetAppitSPOnpremMSOResource(string siteUrl, string upn)
        {
            string aadRealm = string.Empty;

            // An authenticated thread identity supplies the UPN directly; otherwise siteUrl and
            // upn are required so the UPN can be looked up through the user profile service.
            if (System.Threading.Thread.CurrentPrincipal.Identity.IsAuthenticated)
            {
                aadRealm = GetAadRealmForUserUPN(System.Threading.Thread.CurrentPrincipal.Identity.Name);
            }
            else
            {
                if (string.IsNullOrEmpty(siteUrl))
                    throw new ArgumentNullException("siteUrl");

                if (string.IsNullOrEmpty(upn))
                    throw new ArgumentNullException("upn");

                aadRealm = GetAadRealmForUserUPN(GetUPNFromUserProfileService(siteUrl, upn));
            }

            // Impersonating a zero token reverts to the process identity for the block, and the
            // thread principal is replaced to match it.
            using (System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                System.Threading.Thread.CurrentPrincipal = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent());

                var smmapi = new OAuthManagement();

                try
                {
                    smmapi.CreateConnection();
                    smmapi.Connection.Open(_hostServerConnectionString);
                    using (smmapi.Connection)
                    {
                        // Lookup order is the MSO name, then the AAD name with the realm GUID,
                        // then the MSO app-only name; the first match is returned.
                        OAuthResource resource = smmapi.GetOAuthResource(SharePoint15.Common.Helpers.ConfigHelper.GenerateMSOResourceName(aadRealm));

                        // Default back-end resource name, may have been customized
                        if (resource != null)
                        {
                            return resource;
                        }

                        if (resource == null)
                        {
                            resource = smmapi.GetOAuthResource(SharePoint15.Common.Helpers.ConfigHelper.GenerateAADResourceNameWithRealmGuid(aadRealm));

                            if (resource != null)
                            {
                                return resource;
                            }
                        }

                        if (resource == null)
                        {
                            resource = smmapi.GetOAuthResource(SharePoint15.Common.Helpers.ConfigHelper.GenerateMSOAppOnlyResourceName(aadRealm));

                            if (resource != null)
                            {
                                return resource;
                            }
                        }

                        if (resource == null)
                        {
                            // When none of the three names exists, the method fails with the
                            // resource-not-found message.
                            throw new Exception(Resources.error_AADResourceNotFound);
                        }
                        else
                        {
                            string resourceName = SharePoint15.Common.Helpers.ConfigHelper.GenerateMSOAppOnlyResourceName(aadRealm);
                            string connectType = GetAppSetting("MSOnlineAppOnlyResourceType");
                            resource = smmapi.GetOAuthResource(ManageOAuthResource(smmapi, resource, SharePoint15.Common.Helpers.ConfigHelper.GenerateMSOAppOnlyResourceName(aadRealm), connectType, string.Format(GetAppSetting("MSOnlineAppOnlyAuthorizationEndpoint"), aadRealm), string.Format(GetAppSetting("MSOnlineAppOnlyTokenEndpoint"), aadRealm), true));

                            string clientId = GetAppSetting("MSOnlineClientId");
                            ManageOAuthResourceValue(smmapi, resourceName, resource.ResourceID, connectType, "client_id", clientId, clientId, clientId);

                            ManageOAuthResourceValue(smmapi, resourceName, resource.ResourceID, connectType, "client_secret", string.Empty, string.Empty, string.Empty);

                            ManageOAuthResourceValue(smmapi, resourceName, resource.ResourceID, connectType, "grant_type", string.Empty, "authorization_code", "refresh_token");

                            string redirectUri = ResolveWebServiceUrl(true);
                            if (redirectUri.EndsWith("/"))
                            {
                                redirectUri = redirectUri.Substring(0, redirectUri.Length - 1);
                            }
                            redirectUri = string.Format(GetAppSetting("MSOnlineRedirectUri"), redirectUri);
                            ManageOAuthResourceValue(smmapi, resourceName, resource.ResourceID, connectType, "redirect_uri", redirectUri, redirectUri, string.Empty);

                            string rs = GetAppSetting("MSOnlineResource");
                            ManageOAuthResourceValue(smmapi, resourceName, resource.ResourceID, connectType, "resource", rs, rs, rs);

                            ManageOAuthResourceValue(smmapi, resourceName, resource.ResourceID, connectType, "response_type", "code", string.Empty, string.Empty);

                            ManageOAuthResourceValue(smmapi, resourceName, resource.ResourceID, connectType, "scope", string.Empty, string.Empty, string.Empty);

                            string version = GetAppSetting("MSOnlineApiVersion");
                            ManageOAuthResourceValue(smmapi, resourceName, resource.ResourceID, connectType, "api_version", version, version, version);

                            ManageOAuthResourceValue(smmapi, resourceName, resource.ResourceID, connectType, "entity_id", string.Empty, aadRealm, string.Empty);
                            return resource;
                        }
                    }
                }
                finally
                {
                    smmapi = null;
                }
            }
        }

        /// <summary>
        /// Every filter is optional; the procedure receives whatever subset is set, and null values
        /// are not sent.
        /// </summary>
        private static DataTable ListGeneralSettings(string settingID = null, string siteUrl = null, string key = null,
            string type = null, string value = null)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                using (SqlCommand objCmd = conn.CreateCommand())
                {
                    objCmd.CommandType = CommandType.StoredProcedure;
                    objCmd.CommandText = "[Integration].[ProcessListSharePointGeneralSettings]";
                    objCmd.Parameters.AddWithValue("@Id", settingID);
                    objCmd.Parameters.AddWithValue("@SiteUrl", siteUrl);
                    objCmd.Parameters.AddWithValue("@Key", key);
                    objCmd.Parameters.AddWithValue("@Type", type);
                    objCmd.Parameters.AddWithValue("@Value", value);

                    using (SqlDataReader objReader = objCmd.ExecuteReader())
                    {
                        DataTable result = new DataTable("returnTable");
                        // Load reads the whole result set into the table before the reader and
                        // connection are disposed, so the table stays usable after return.
                        result.Load(objReader);
                        return result;
                    }
                }
            }
        }

        private string GetNewListHash(SiteUrlManager siteUrlManager, string listId)
        {
            // Calls the list management SmartObject for the site's instance, with the sub-site
            // path and list id as inputs.
            var result = ExecuteSmartObjectReadMethod(SharePoint15.Common.Helpers.ConfigHelper.GenerateManagmentSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, SharePoint15.Common.ManagmentSmartObjectType.List),
                "GetSPListSchemaHash",
                new Dictionary<string, string>
                        {
                            { "K2_Int_SubSiteRelativeUrl", siteUrlManager.SubSiteRelativeUrl },
                            { "ListId", listId }
                        });

            // Returns the ListSchemaHash property of the read result as text.
            return result["ListSchemaHash"].Value;
        }

        /// <summary>
        /// Refreshes the service instance's service object for one list by mapping the list id to
        /// its sub-site relative URL.
        /// </summary>
        private void AddHash(SharePoint15.Common.SharePointServiceInstance serviceInstance, string subSiteRelativeUrl, string targetListId, string listHash)
        {
            var smoManagementServer = new SmartObjectManagementServer();
            smoManagementServer.CreateConnection();
            smoManagementServer.Connection.Open(_hostServerConnectionString);
            smoManagementServer.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);
            // Disposes the connection opened above once the refresh finishes or fails.
            using (smoManagementServer.Connection)
            {
                smoManagementServer.RefreshServiceInstanceObject(serviceInstance.Id, GetListServiceObjectXMLforRefresh(new Dictionary<string, string> { { targetListId, subSiteRelativeUrl } }));
            }
        }

        private void UpdateSharePointWorkFlowStatusToSaved(string workflowName)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // Marks the named workflow as saved through a stored procedure; the name is the
                // only input.
                using (SqlCommand objCmd = new SqlCommand("[Integration].ProcessUpdateWorkFlowStatus", conn))
                {
                    objCmd.CommandType = CommandType.StoredProcedure;
                    objCmd.Parameters.Clear();
                    objCmd.Parameters.AddWithValue("@WorkFlowName", workflowName);
                    objCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Creates SharePoint service instance if it does not exists and/or update it
        /// </summary>
        /// <param name="spAppUrl"></param>
        /// <param name="siteUrl"></param>
        /// <param name="rootSiteUrl"></param>
        /// <param name="isO365"></param>
        /// <param name="resourceName"></param>
        /// <param name="resourceAudience"></param>
        /// <returns>Service instance datatable with ID as first column</returns>
        internal DataTable EnsureSharePointServiceInstance(string spAppUrl, string siteUrl, string rootSiteUrl, bool isO365, string resourceName, string resourceAudience, string authRequiredReturnUri)
        {
            // Shortest overload: empty service instance is true, token removal and the next flag
            // are false, and the last value is an empty string.
            return EnsureSharePointServiceInstance(spAppUrl, siteUrl, rootSiteUrl, isO365, resourceName, resourceAudience, authRequiredReturnUri, true, false, false, string.Empty);
        }


        /// <summary>
        /// Creates SharePoint service instance if it does not exists and/or update it
        /// </summary>
        /// <param name="spAppUrl"></param>
        /// <param name="siteUrl"></param>
        /// <param name="rootSiteUrl"></param>
        /// <param name="isO365"></param>
        /// <param name="resourceName"></param>
        /// <param name="resourceAudience"></param>
        /// <param name="emptyServiceInstance"></param>
        /// <returns>Service instance datatable with ID as first column</returns>
        internal DataTable EnsureSharePointServiceInstance(string spAppUrl, string siteUrl, string rootSiteUrl, bool isO365, string resourceName, string resourceAudience, string authRequiredReturnUri, bool emptyServiceInstance)
        {
            // Passes emptyServiceInstance through and fills the remaining three arguments with
            // false, false and an empty string.
            return EnsureSharePointServiceInstance(spAppUrl, siteUrl, rootSiteUrl, isO365, resourceName, resourceAudience, authRequiredReturnUri, emptyServiceInstance, false, false, string.Empty);
        }


        /// <summary>
        /// Creates SharePoint service instance if it does not exists and/or update it
        /// </summary>
        /// <param name="spAppUrl"></param>
        /// <param name="siteUrl"></param>
        /// <param name="rootSiteUrl"></param>
        /// <param name="isO365"></param>
        /// <param name="resourceName"></param>
        /// <param name="resourceAudience"></param>
        /// <param name="emptyServiceInstance"></param>
        /// <param name="removePreviousResourceTokens"></param>
        /// <returns>Service instance datatable with ID as first column</returns>
        internal DataTable EnsureSharePointServiceInstance(string spAppUrl, string siteUrl, string rootSiteUrl, bool isO365, string resourceName, string resourceAudience, string authRequiredReturnUri, bool emptyServiceInstance, bool removePreviousResourceTokens)
        {
            // Passes removePreviousResourceTokens through and fills the last two arguments with
            // false and an empty string.
            return EnsureSharePointServiceInstance(spAppUrl, siteUrl, rootSiteUrl, isO365, resourceName, resourceAudience, authRequiredReturnUri, emptyServiceInstance, removePreviousResourceTokens, false, string.Empty);
        }
    }
}
