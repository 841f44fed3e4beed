/*
 * Implements service-instance operations for the partial Execute class, each reading its inputs
 * from the first service object's properties. Most methods follow the same sequence: save
 * Thread.CurrentPrincipal, revert impersonation to the process account, align the principal with
 * that identity, do the remote work, and restore the saved principal in a finally block. The
 * remote work is SharePoint client calls, a REST read, or management connections opened with
 * ConnectionString or _hostServerConnectionString. Configuration writes go through an admin check,
 * edit one setting in the instance's existing XML and resubmit it with the current metadata. The
 * auto-discover response is fetched lazily and cached for the field lookups.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using SourceCode.Categories.Client;
using SourceCode.EnvironmentLibrary.Management;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.OAuth;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SmOGeneration.ServiceInstance;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SmOGeneration.ServiceObjects;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
#pragma warning disable 1591

        #region GetSharePointMetaData

        /// <summary>
        /// Builds a one-row table describing the site at the catalog URL. The URL is validated and
        /// lower-cased first. On-premises sites are read through a context built from the URL
        /// alone; online sites are read with an app-only OAuth access token requested for the
        /// tenant root. A missing app instance sets k2_Int_Result to Fail and records an error.
        /// Authentication failures are caught and written to the row. Any other exception disposes
        /// the table and propagates.
        /// </summary>
        public DataTable GetSharePointMetaData(ServiceSDK.Objects.ServiceInstance service)
        {
            var urlProp = service.ServiceObjects[0].Properties["k2_Int_K2_App_Cat_Site_URL"];
            // Throws ArgumentNullException when the property or its value is missing, so the
            // Value.ToString call on the next line cannot meet a null value.
            ValidateSmartProperty(urlProp);
            var catalogUrl = service.ServiceObjects[0].Properties["k2_Int_K2_App_Cat_Site_URL"].Value.ToString().ToLower();
            var repositoryUri = new Uri(catalogUrl);
            var tenantUrl = $"{repositoryUri.Scheme}://{repositoryUri.Host}";
            var dt = new DataTable();
            dt.Locale = CultureInfo.InvariantCulture;
            dt.Columns.Add("RelativeSiteUrl", typeof(string));
            dt.Columns.Add("k2_Int_Root_Site_Url", typeof(string));
            dt.Columns.Add("AppUrl", typeof(string));
            dt.Columns.Add("SiteURL", typeof(string));
            dt.Columns.Add("Application_Version", typeof(string));
            dt.Columns.Add("k2_Int_K2_App_Cat_Site_URL", typeof(string));
            dt.Columns.Add("Title", typeof(string));
            dt.Columns.Add("GroupIds", typeof(string));
            dt.Columns.Add("k2_Int_Result", typeof(string));
            dt.Columns.Add("k2_Int_OAuth_AuthRequired", typeof(string));
            dt.Columns.Add("k2_Int_OAuth_Exception", typeof(string));
            dt.Columns.Add("ErrorsFound", typeof(string));

            // The row is created before the try so that the authentication handler and the error
            // join after the try can still fill it in.
            DataRow dr = null;
            dr = dt.NewRow();
            var errors = new List<string>();
            // Saves the caller's principal so the finally block can put it back after the thread
            // principal is replaced inside the impersonation block.
            IPrincipal impersonatedPrincipal = Thread.CurrentPrincipal;

            try
            {
                // WindowsIdentity.Impersonate with IntPtr.Zero reverts any impersonation, so the
                // block runs as the process account; disposing the returned context restores the
                // previous Windows identity.
                using (System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // Aligns Thread.CurrentPrincipal with the reverted Windows identity, so code
                    // that checks the principal sees the same account that makes the remote calls.
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    var catalogSiteUri = new Uri(catalogUrl);
                    Dictionary<string, string> info = null;

                    var siteInfo = SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.ConfigHelper.GetSPSiteInfo(catalogUrl);
                    // The site lookup decides the authentication path: on-premises sites get a
                    // context with no access token, other sites need an OAuth token first.
                    if (siteInfo.IsOnPrem)
                    {
                        using (Context spContext = new Context(catalogUrl, 300000))
                        {
                            info = GetSharePointInfo(spContext, false);
                        }
                    }
                    else
                    {
                        // The app-only resource name is generated from the realm GUID reported for
                        // the catalog site.
                        var resourceName = SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.ConfigHelper.GenerateMSOAppOnlyResourceName(SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.ConfigHelper.GetSPSiteInfo(catalogSiteUri.AbsoluteUri).RealmGuid);

                        var temp = _serviceMarshalling.GetHostedService("SourceCode.Security.OAuth.Service.OAuthService");
                        var oauthService = (IOAuthService)temp;
                        oauthService.GetOAuthResourceID(resourceName);
                        // The token is requested under the server's default session rather than
                        // the caller's, for the tenant root computed above.
                        var oAuthToken = GetOAuthTokenBySession(_serverMarshalling.GetSecurityManagerContext().GetDefaultServerSession(), oauthService.GetOAuthResourceID(resourceName), tenantUrl, true);
                        using (Context spContext = new Context(catalogUrl, oAuthToken.AccessToken, 300000))
                        {
                            info = GetSharePointInfo(spContext);
                        }
                    }

                    // GetSharePointInfo adds these four keys on every path that returns, so they
                    // are indexed directly; only the optional keys below are checked with
                    // ContainsKey first.
                    dr["k2_Int_Root_Site_Url"] = info["RootSiteUrl"];
                    // DataRow lookup by column name ignores case when there is no exact match, so
                    // this writes to the SiteURL column.
                    dr["SiteUrl"] = info["SiteUrl"];
                    dr["RelativeSiteUrl"] = info["RelativeSiteUrl"];
                    dr["Title"] = info["SiteTitle"];

                    if (info.ContainsKey("DefaultGroupsIds"))
                    {
                        dr["GroupIds"] = info["DefaultGroupsIds"];
                    }

                    // AppUrl is present only when the app instance and its ApplicationInstance
                    // were both found. Its absence is the one error this branch records, and it
                    // turns the result to Fail.
                    if (info.ContainsKey("AppUrl"))
                    {
                        dr["AppUrl"] = info["AppUrl"];
                    }
                    else
                    {
                        errors.Add(Resources.error_K2AppNotFound);
                    }
                    // Application_Version comes from this class's own value; the empty
                    // Application_Version entry in info is never read here.
                    dr["Application_Version"] = K2SPVersion;
                    dr["k2_Int_K2_App_Cat_Site_URL"] = catalogUrl;

                    if (errors.Count == 0)
                    {
                        dr["k2_Int_Result"] = "Success";
                    }
                    else
                    {
                        dr["k2_Int_Result"] = "Fail";
                    }
                }
            }
            catch (AuthenticationException ex)
            {
                // Authentication failures do not propagate. An error entry is recorded, and
                // HandleAuthException receives the row by reference to fill in; the row is still
                // added and returned below.
                errors.Add("AuthenticationException exception");
                HandleAuthException(String.Empty, ref dr, ex);
            }
            catch (Exception)
            {
                // Other failures dispose the table, which is never returned, and rethrow with the
                // original stack trace.
                dt.Dispose();
                throw; //Let the framework handle and wrap it
            }
            finally
            {
                // Runs on success and on failure, so the caller's principal is always put back on
                // the thread.
                if (impersonatedPrincipal != null)
                {
                    Thread.CurrentPrincipal = impersonatedPrincipal;
                    impersonatedPrincipal = null;
                }
            }

            // Messages are joined with semicolons; for example, two errors "A" and "B" give "A;B".
            if (errors.Count > 0)
            {
                dr["ErrorsFound"] = String.Join(";", errors.ToArray());
            }
            // The row is added after the try, so a row carrying authentication error details is
            // still returned.
            dt?.Rows.Add(dr);
            return dt;
        }

        #endregion GetSharePointMetaData

        #region SetServiceInstanceConfiguration

        /// <summary>
        /// Validates the type GUID, the instance GUID and the key, but not Value, which may be null
        /// and is then stored as an empty string. Only the two SharePoint broker type ids are
        /// accepted. The write is delegated to SetServiceInstanceKey, which adds the admin check.
        /// </summary>
        public void SetServiceInstanceConfiguration(ServiceSDK.Objects.ServiceInstance service)
        {
            var typeProp = service.ServiceObjects[0].Properties["k2_Int_ServiceInstanceType"];
            ValidateSmartProperty(typeProp);

            var guidProp = service.ServiceObjects[0].Properties["k2_Int_ServiceInstanceGuid"];
            ValidateSmartProperty(guidProp);

            var keyProp = service.ServiceObjects[0].Properties["Key"];
            ValidateSmartProperty(keyProp);

            var valueProp = service.ServiceObjects[0].Properties["Value"];

            // A missing Value property or a null value yields null; CreateOrUpdateSettings later
            // turns that into an empty string.
            string valueStr = valueProp?.Value?.ToString();
            // Guid.Parse throws FormatException when the text is not a GUID, before any server
            // call is made.
            var typeGuid = Guid.Parse(typeProp.Value.ToString());
            if (typeGuid != SharePointFeature_Broker_Id && typeGuid != SharePoint_Broker_Id)
            {
                throw new Exception(Resources.error_InvalidSharePointServiceTypeGuid);
            }
            var instanceGuid = Guid.Parse(guidProp.Value.ToString());

            SetServiceInstanceKey(typeGuid, instanceGuid, keyProp.Value.ToString(), valueStr);
        }

        #endregion SetServiceInstanceConfiguration

        #region DoesServiceInstanceConfigSettingExist

        /// <summary>
        /// Returns a one-row table whose k2_Int_Result is "True" or "False", depending on whether
        /// the given key under the given service type holds the given value, as found by scanning
        /// the service explorer XML.
        /// </summary>
        public DataTable DoesServiceInstanceConfigSettingExist(ServiceSDK.Objects.ServiceInstance service)
        {
            var typeProp = service.ServiceObjects[0].Properties["ServiceTypeGuid"];
            var keyProp = service.ServiceObjects[0].Properties["Key"];
            var valueProp = service.ServiceObjects[0].Properties["Value"];

            var dt = new DataTable();
            dt.Columns.Add("k2_Int_Result", typeof(string));

            var dr = dt.NewRow();

            IPrincipal impersonatedPrincipal = Thread.CurrentPrincipal;
            try
            {
                using (System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    var serviceManager = new SmartObjectManagementServer();
                    serviceManager.CreateConnection();
                    using (serviceManager.Connection)
                    {
                        serviceManager.Connection.Open(ConnectionString);

                        // Requests the explorer at the All level; the scan below expects
                        // servicetype elements, each followed in document order by its key
                        // elements.
                        var servicesXml = serviceManager.GetServiceExplorer(ServiceExplorerLevel.All);

                        var doesKeyValuePairExist = ServiceInstanceConfigSettingsKeyValueExist(servicesXml, Guid.Parse(typeProp.Value.ToString()),
                            keyProp.Value.ToString(), valueProp.Value.ToString());

                        // bool.ToString produces "True" or "False" with an initial capital.
                        dr["k2_Int_Result"] = doesKeyValuePairExist.ToString();

                        dt.Rows.Add(dr);
                    }
                }
            }
            finally
            {
                if (impersonatedPrincipal != null)
                {
                    Thread.CurrentPrincipal = impersonatedPrincipal;
                    impersonatedPrincipal = null;
                }
            }

            return dt;
        }

        #endregion DoesServiceInstanceConfigSettingExist

        #region GetK2ServerForSiteCollection

        /// <summary>
        /// Reads the items of the settings list through the site's REST API and returns a one-row
        /// table holding the scheme and host of the runtime URL entry. Any failure, such as a bad
        /// site URL, a missing list or an unparsable value, is swallowed and leaves the cell as an
        /// empty string.
        /// </summary>
        public DataTable GetK2ServerForSiteCollection(ServiceSDK.Objects.ServiceInstance service)
        {
            var siteUrlProp = service.ServiceObjects[0].Properties["SiteURL"];

            var dt = new DataTable();
            dt.Columns.Add("K2ServerUrl", typeof(string));

            IPrincipal impersonatedPrincipal = Thread.CurrentPrincipal;
            var serverUrl = string.Empty;

            try
            {
                using (System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // The Uri is built inside the try, so a malformed site URL ends in an empty
                    // result instead of an exception.
                    var siteUri = new Uri(siteUrlProp.Value.ToString());

                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    // The response is read as an Atom feed. Each entry/content/properties element
                    // is matched by local name only, so namespace prefixes do not affect the
                    // match.
                    string xmlData = GetRestResult(siteUri.AbsoluteUri, "_api/web/Lists/getByTitle('K2 Settings')/items", false, null);

                    using (XmlReader reader = xmlData.CreateXmlReader(false))
                    {
                        foreach (XElement items in XDocument.Load(reader).Root.Elements().Where(x => x.Name.LocalName == "entry")
                                                   .Elements().Where(x => x.Name.LocalName == "content")
                                                   .Elements().Where(x => x.Name.LocalName == "properties"))
                        {
                            // An item matches when it has a Title child equal to
                            // SmartForms_Runtime_URL; the comparison is exact and case-sensitive.
                            if (items.Elements().Where(x => x.Name.LocalName == "Title" && x.Value == "SmartForms_Runtime_URL").FirstOrDefault() != null)
                            {
                                var value = items.Elements().Where(x => x.Name.LocalName == "Value").FirstOrDefault();
                                if (value != null)
                                {
                                    Uri runtimeUrl = null;
                                    try
                                    {
                                        runtimeUrl = new Uri(value.Value);
                                        serverUrl = $"{runtimeUrl.Scheme}://{runtimeUrl.Host}";
                                    }
                                    catch
                                    {
                                    }
                                }
                                // Stops at the first matching item even when its Value is missing
                                // or does not parse, so later items with the same title are never
                                // consulted.
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
            finally
            {
                if (impersonatedPrincipal != null)
                {
                    Thread.CurrentPrincipal = impersonatedPrincipal;
                    impersonatedPrincipal = null;
                }
            }

            // The row is always added, so callers get exactly one row, with an empty string when
            // nothing was found.
            var dr = dt.NewRow();
            dr["K2ServerUrl"] = serverUrl;
            dt.Rows.Add(dr);

            return dt;
        }

        #endregion GetK2ServerForSiteCollection

        /// <summary>
        /// Makes a single forward pass over the XML and relies on document order: the keys of a
        /// service type are taken to lie between its servicetype element and the next servicetype
        /// element. Type GUIDs and key names are compared ignoring case (ordinal); values are
        /// compared ignoring case (invariant culture).
        /// </summary>
        private bool ServiceInstanceConfigSettingsKeyValueExist(string servicesXml, Guid serviceType, string key, string value)
        {
            var serviceTypeFound = false;

            // The "D" format is 32 hex digits in hyphenated groups. It is compared ignoring case,
            // so upper-case GUIDs in the XML still match.
            var serviceTypeKey = serviceType.ToString("D");
            using (var readerStream = new MemoryStream(Encoding.UTF8.GetBytes(servicesXml)))
            using (var reader = readerStream.CreateXmlReader(true))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "servicetype")
                        {
                            //when we find a service type element we want to start looking for the key when the element matches our service instance type AND the next element(s) are the keys
                            if (reader.GetAttribute("guid").Equals(serviceTypeKey, StringComparison.OrdinalIgnoreCase))
                            {
                                serviceTypeFound = true;
                                // Skips the key test below for the matching servicetype element
                                // itself.
                                continue;
                            }

                            // Reaching any later servicetype after the match ends the search with
                            // false, because that type's keys follow.
                            if (serviceTypeFound)
                            {
                                //if we found our service type and we've moved again onto another service type then our key/value pair hasn't been found
                                return false;
                            }
                        }

                        if (serviceTypeFound && reader.Name == "key" && reader.GetAttribute("name").Equals(key, StringComparison.OrdinalIgnoreCase))
                        {
                            //if we found our service type and this is a key element then check if the value matches as well
                            if (reader.Read() && reader.NodeType == XmlNodeType.Text && reader.Value.Equals(value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            // Reached when the document ends without a match, including when the service type
            // never appears.
            return false;
        }

        /// <summary>
        /// The admin check runs first, while the caller's session is current. The method then
        /// reverts to the process account, reads the instance's current configuration and metadata,
        /// edits one setting in memory, and resubmits the configuration together with the existing
        /// name, display name and description, so that only the setting changes.
        /// </summary>
        private void SetServiceInstanceKey(Guid serviceTypeId, Guid serviceInstanceId, string key, string value)
        {
            if (!IsUserK2Admin())
            {
                throw new Exception(Resources.error_AccessDenied);
            }

            IPrincipal impersonatedPrincipal = Thread.CurrentPrincipal;
            try
            {
                using (System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    var serviceManager = new ServiceManagementServer();
                    serviceManager.CreateConnection();
                    using (serviceManager.Connection)
                    {
                        serviceManager.Connection.Open(ConnectionString);

                        //get current service config
                        var xServiceConfig = XDocument.Parse(serviceManager.GetExistingServiceInstanceConfiguration(serviceInstanceId))
                            .Root.Element("serviceconfig");
                        // The settings element sits under serviceconfig; CreateOrUpdateSettings
                        // changes it in place, so the change is already part of xServiceConfig
                        // when it is serialized below.
                        var xSettings = xServiceConfig.Element("settings");
                        CreateOrUpdateSettings(xSettings, key, value); //modify the settings

                        var xMetaData = XDocument.Parse(serviceManager.GetExistingServiceInstanceMetadata(serviceInstanceId));
                        // Name comes from the root's name attribute; display name and description
                        // come from metadata/display, and any missing element there throws
                        // NullReferenceException before the update.
                        var displayname = xMetaData.Root.Attribute("name").Value;
                        var display = xMetaData.Root.Element("metadata").Element("display").Element("displayname").Value;
                        var description = xMetaData.Root.Element("metadata").Element("display").Element("description").Value;

                        // Sends the serviceconfig element, not the whole parsed document, as the
                        // new configuration text.
                        serviceManager.UpdateServiceInstance(serviceTypeId, serviceInstanceId, displayname, display,
                            description, xServiceConfig.ToString());
                    }
                }
            }
            finally
            {
                if (impersonatedPrincipal != null)
                {
                    Thread.CurrentPrincipal = impersonatedPrincipal;
                    impersonatedPrincipal = null;
                }
            }
        }

        /// <summary>
        /// Resolves the fully qualified user name of the current session and asks the server
        /// singleton's VerifyAdminUser method about it. The result is cast straight to bool, so a
        /// null result or one of another type throws.
        /// </summary>
        private bool IsUserK2Admin()
        {
            var cookie = _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie;
            var username = _serverMarshalling.GetSecurityManagerContext().GetSessionPrimaryCredentials(cookie).FullyQualifiedName.FQN;
            var result = _serverMarshalling.SingletonMarshal("K2Server", "VerifyAdminUser", new object[] { username }, cookie);

            return (bool)result;
        }

        /// <summary>
        /// Loads the associated groups, the web and the site through the CSOM helper classes. The
        /// returned dictionary always holds SiteUrl, RelativeSiteUrl, RootSiteUrl, SiteTitle and
        /// DefaultGroupsIds. AppUrl and Application_Version are added only when the app instance
        /// lookup returns an object.
        /// </summary>
        private Dictionary<string, string> GetSharePointInfo(Context spContext, bool isOnline = true)
        {
            SourceCode.SharePoint15.Client.CSOMFunctions.WebFunctions webfunctions = new SourceCode.SharePoint15.Client.CSOMFunctions.WebFunctions(spContext);
            SourceCode.SharePoint15.Client.CSOMFunctions.SiteFunctions sitefunctions = new SourceCode.SharePoint15.Client.CSOMFunctions.SiteFunctions(spContext);
            var groupFunctions = new UserGroupFunctions(spContext);
            groupFunctions.LoadtAssociatedOwnerMemberGroupsString(false);
            webfunctions.GetWeb();

            // The app product id comes from application settings; new Guid throws if the stored
            // text is not a GUID.
            Guid appInstanceId = new Guid(GetAppSetting("SharePointAppProductId", false));

            ApplicationInfo appInstance = null;

            try
            {
                appInstance = webfunctions.GetAppInstance(appInstanceId);
            }
            catch (NullReferenceException ex)
            {
                // A NullReferenceException from the lookup is rethrown as the app-not-found
                // message formatted with the id, and the original exception is kept as the inner
                // exception.
                throw new Exception(String.Format(Resources.error_K2AppNotFound, appInstanceId), ex);
            }

            sitefunctions.LoadSite();
            var info = new Dictionary<string, string>();

            info.Add("SiteUrl", spContext.ClientContext.Web.Url);
            info.Add("RelativeSiteUrl", spContext.ClientContext.Site.ServerRelativeUrl);
            info.Add("RootSiteUrl", spContext.ClientContext.Site.RootWeb.Url);
            info.Add("SiteTitle", spContext.ClientContext.Web.Title);
            try
            {
                // Owner group id, then member group id, separated by a semicolon, for example
                // "5;7". Any failure reading either group falls back to "0;0".
                info.Add("DefaultGroupsIds", $"{spContext.ClientContext.Web.AssociatedOwnerGroup.Id};{spContext.ClientContext.Web.AssociatedMemberGroup.Id}");
            }
            catch
            {
                info.Add("DefaultGroupsIds", "0;0"); //Service account has no access to the AssociatedOwnerGroup or AssociatedMemberGroup 
            }

            if (appInstance != null)
            {
                if (appInstance.ApplicationInstance != null)
                {

                    info.Add("AppUrl", appInstance.ApplicationInstance.AppWebFullUrl);
                }
                // Added whenever appInstance exists, even when no AppUrl was found.
                info.Add("Application_Version", string.Empty);
            }
            return info;
        }

        /// <summary>
        /// Maps each environment field type to an auto-discover field type name and returns that
        /// field's Value or Name. The result is null when there is no default field of that type or
        /// when the enum value is not handled.
        /// </summary>
        private string GetDefaultEnvironmentFieldValue(EnvironmentFieldType type)
        {
            string value = null;

            switch (type)
            {
                case EnvironmentFieldType.SmartFormsDesignerUrl:
                    value = GetAutoDiscoverField("SmartForms Designer URL")?.Value;
                    break;

                case EnvironmentFieldType.SmartFormsRuntimeUrl:
                    value = GetAutoDiscoverField("SmartForms Runtime URL")?.Value;
                    break;

                case EnvironmentFieldType.SmartFormsDesignerUrlName:
                    value = GetAutoDiscoverField("SmartForms Designer URL")?.Name;
                    break;

                case EnvironmentFieldType.SmartFormsRuntimeUrlName:
                    value = GetAutoDiscoverField("SmartForms Runtime URL")?.Name;
                    break;

                case EnvironmentFieldType.WebServiceUrl:
                    value = GetAutoDiscoverField("Web Service URL")?.Value;
                    break;

                case EnvironmentFieldType.WebServiceUrlName:
                    value = GetAutoDiscoverField("Web Service URL")?.Name;
                    break;

                default:
                    break;
            }

            return value;
        }

        /// <summary>
        /// Returns the first field whose IsDefault text parses as true and whose Type equals the
        /// name, ignoring case. Fields with IsDefault text that is not a boolean are skipped. The
        /// first call triggers the lazy server fetch in AutoDiscoverResponse.
        /// </summary>
        private AutoDiscoverField GetAutoDiscoverField(string name)
        {
            foreach (var field in AutoDiscoverResponse.Environment.Fields)
            {
                if (bool.TryParse(field.IsDefault, out var result))
                {
                    if (result)
                    {
                        if (field.Type.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return field;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Guards every property the caller later dereferences. When the property object itself is
        /// missing, the formatted name is null.
        /// </summary>
        private void ValidateSmartProperty(ServiceSDK.Objects.Property property)
        {
            if (property == null || property.Value == null)
            {
                throw new ArgumentNullException(String.Format(Resources.error_SmartObjectPropertyIsRequired, property?.Name));
            }
        }

        /// <summary>
        /// Finds an existing setting by exact, case-sensitive name and replaces its text. Otherwise
        /// it appends a new key element with isrequired and isprotected set to false. A null value
        /// is stored as an empty string.
        /// </summary>
        private void CreateOrUpdateSettings(XElement xServiceSettings, string key, object value)
        {
            var settingStr = value == null ? string.Empty : value.ToString();
            var setting = xServiceSettings.Elements().Where(x => x.Attribute("name").Value == key).FirstOrDefault();

            if (setting != null)
            {
                setting.Value = settingStr;
                return;
            }

            // Builds the element from a fixed template and sets the name through the attribute
            // afterwards, so the key text is escaped by XAttribute rather than pasted into the XML
            // source.
            setting = XElement.Parse("<key name='' isrequired='false' isprotected='false' />");
            setting.Attribute("name").Value = key;
            setting.SetValue(settingStr);
            xServiceSettings.Add(setting);
        }

        /// <summary>
        /// Reads the site title through the web management SmartObject, then looks up the owner and
        /// member groups by their derived titles through the group SmartObject. Each lookup that
        /// fails or yields no id contributes "0", so the result is always two ids, for example
        /// "12;0" when only the owner group is found. A failure of the initial GetSite call is not
        /// caught and propagates.
        /// </summary>
        private string GetGroupIds(string appCatalogSiteUrl)
        {
            string groupIds = string.Empty;
            // We can retrieve the Group ID from the SmartObject by creating an InputCollection and passing in 
            // the Title of the Associated groups as parameter using the GetGroup SmartFunction of the 
            // SPGroup SmartObject
            // Read Primary (AssociatedOwnerGroup) by the name of "[SiteName] Owners" (e.g. "My Site Site Owners")
            // Read Secondary (AssociatedMemberGroup) by the name of "[SiteName] Members" (e.g. "My Site Site Members")

            var smoName = SharePoint15.Common.Helpers.ConfigHelper.GenerateManagmentSmartObjectSystemName(appCatalogSiteUrl, ManagmentSmartObjectType.SpWebCore);

            var smoProperties = ExecuteSmartObjectReadMethod(smoName, "GetSite", null, true);

            var siteTitle = smoProperties["Title"].Value.ToString();

            var associategOwnerGorupTitle = $"{siteTitle} Owners";
            var associatedMemberGroupTitle = $"{siteTitle} Members";

            var spGroupSmoName = SharePoint15.Common.Helpers.ConfigHelper.GenerateManagmentSmartObjectSystemName(appCatalogSiteUrl, ManagmentSmartObjectType.SpGroup);
            var defaultGroupId = "0";
            string associatedOwnerGorupId = null;

            try
            {
                var associatedOwnerGorup = ExecuteSmartObjectReadMethod(spGroupSmoName, "GetGroup", new Dictionary<string, string>() { { "Title", associategOwnerGorupTitle } }, true);
                // A null ID becomes an empty string, which the check below turns into the default
                // "0".
                associatedOwnerGorupId = associatedOwnerGorup["ID"].Value != null ? associatedOwnerGorup["ID"].Value.ToString() : string.Empty;
            }
            catch { }

            if (!string.IsNullOrEmpty(associatedOwnerGorupId))
            {
                groupIds = associatedOwnerGorupId;
            }
            else
            {
                groupIds = defaultGroupId;
            }

            string associatedMemberGroupId = null;

            try
            {
                var associatedMemberGroup = ExecuteSmartObjectReadMethod(spGroupSmoName, "GetGroup", new Dictionary<string, string>() { { "Title", associatedMemberGroupTitle } }, true);
                associatedMemberGroupId = associatedMemberGroup["ID"].Value != null ? associatedMemberGroup["ID"].Value.ToString() : string.Empty;
            }
            catch { }

            if (!string.IsNullOrEmpty(associatedMemberGroupId))
            {
                groupIds = $"{groupIds};{associatedMemberGroupId}";
            }
            else
            {
                groupIds = $"{groupIds};{defaultGroupId}";
            }

            return groupIds;
        }
        /// <summary>
        /// Fetched once from the environment library server under the process account and cached in
        /// _autoDiscoverResponse for the lifetime of this object. If the fetch throws, the field
        /// stays null and the next access tries again; the caller's principal is restored either
        /// way.
        /// </summary>
        private AutoDiscoverResponse AutoDiscoverResponse
        {
            get
            {
                if (_autoDiscoverResponse == null)
                {
                    IPrincipal impersonatedPrincipal = Thread.CurrentPrincipal;

                    try
                    {
                        using (System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero))
                        {
                            Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                            var envLibManagement = new EnvironmentLibraryManagementServer(_hostServerConnectionString, true);
                            using (envLibManagement.Connection)
                            {
                                _autoDiscoverResponse = envLibManagement.GetAutoDiscoverServerInfo();
                            }
                        }
                    }
                    finally
                    {
                        if (impersonatedPrincipal != null)
                        {
                            Thread.CurrentPrincipal = impersonatedPrincipal;
                            impersonatedPrincipal = null;
                        }
                    }
                }

                return _autoDiscoverResponse;
            }
        }

        #region Duplicate List Setting

        /// <summary>
        /// For each service object related to a list or a lookup, finds existing integration
        /// settings with the same site URL and list title, and reconciles them when any exist. The
        /// category server is created only when first needed, and its connection is disposed in
        /// finally even if reconciliation throws.
        /// </summary>
        private void ValidateDuplicateListSettings(ISpServiceInstance spServiceInstance)
        {
            CategoryServer categoryServer = null;
            try
            {
                foreach (var spServiceObject in spServiceInstance.SpServiceObjects.Where(s => s.SpServiceObjectCreationInfo.RelationshipType.Equals("LIST", StringComparison.OrdinalIgnoreCase)
                    || s.SpServiceObjectCreationInfo.RelationshipType.Equals("LOOKUP", StringComparison.OrdinalIgnoreCase)))
                {
                    // Filters only by site URL and list title; every other criterion is passed as
                    // null.
                    var listSettingDataTable = GetSharePointIntegrationSettings(spServiceObject.SpServiceObjectCreationInfo.SiteUrl, null,
                       spServiceObject.SpServiceObjectCreationInfo.ListTitle,
                       null, null, null, null, null, null, null, null, null, null,
                       null, null, null, null, null, null, null, null, null);

                    if (listSettingDataTable.Rows.Count == 0)
                    {
                        continue; // continue testing the next list!
                    }

                    if (categoryServer == null)
                    {
                        categoryServer = CreateCategoryServer();
                    }

                    UpdateDuplicateListSetting(listSettingDataTable, categoryServer, spServiceObject.SmartObjectName, spServiceObject.SpServiceObjectCreationInfo.ListId);
                }
            }
            finally
            {
                if (categoryServer != null && categoryServer.Connection != null)
                {
                    categoryServer.Connection.Dispose();
                }
            }
        }
        /// <summary>
        /// For each existing setting, checks by id whether its list still exists on its site. If
        /// the list exists under a different title, the category and the setting are renamed to the
        /// live title. If the list is gone, _missingList is set, workflow settings are pointed at
        /// the new SmartObject and list id, and the old setting is deleted.
        /// </summary>
        private void UpdateDuplicateListSetting(DataTable listSettingDataTable, CategoryServer categoryServer, string newSmartObjectName, string newListId)
        {
            SiteUrlManager siteUrlMan = null;
            var previousSiteUrl = string.Empty;
            foreach (DataRow ListSettingRow in listSettingDataTable.Rows)
            {
                string settingId = ListSettingRow["Id"].ToString();
                string listDisplayName = ListSettingRow["ListDisplayName"].ToString();
                string currentListId = ListSettingRow["ListId"].ToString();
                string currentSiteUrl = ListSettingRow["SiteUrl"].ToString();
                string currentSettingId = ListSettingRow["Id"].ToString();
                string currentCategoryId = ListSettingRow["CategoryId"].ToString();
                // A SiteUrlManager is created only when the site URL differs from the previous
                // row's, so consecutive rows on the same site share one instance.
                if (previousSiteUrl.Equals(string.Empty) || !(previousSiteUrl.Equals(currentSiteUrl)))
                {
                    siteUrlMan = new SiteUrlManager(currentSiteUrl);
                }

                // Looks up the list by id with IgnoreMissingList set to "true"; the branch below
                // treats a null URL value as meaning the list no longer exists.
                var activeListSO = ExecuteSmartObjectReadMethod(SharePoint15.Common.Helpers.ConfigHelper.GenerateManagmentSmartObjectSystemName(siteUrlMan?.InstanceSiteUrl, ManagmentSmartObjectType.SpWeb), "GetListById",
                        new Dictionary<string, string> { { "K2_Int_SubSiteRelativeUrl", siteUrlMan?.SubSiteRelativeUrl }, { "Id", currentListId }, { "IgnoreMissingList", "true" } }, false);

                if (activeListSO["URL"].Value != null)
                {
                    // Compares the live title object with the stored display name using Equals, so
                    // only a string with identical, case-sensitive text counts as unchanged.
                    if (!(activeListSO["Title"].Value.Equals(listDisplayName)))
                    {
                        var activeListTitle = activeListSO["Title"].Value;
                        RenameCategory(categoryServer, Int32.Parse(currentCategoryId), activeListTitle);
                        UpdateSharePointIntegrationSetting(new Guid(currentSettingId), null, null, activeListTitle,
                            null, null, null, null, null, null, null, null, null, null,
                            null, null, null, null, null, null, null, null, null);
                    }
                }
                else
                {
                    // List doesn't exist
                    _missingList = true;
                    // Workflow settings are pointed at the new SmartObject and list before the old
                    // setting row is deleted.
                    UpdateWorkflowSettings(new Guid(settingId), newSmartObjectName, new Guid(newListId));
                    DeleteListSetting(currentSettingId);
                }
                previousSiteUrl = currentSiteUrl;
            }
        }

        #endregion Duplicate List Setting

    }
}
