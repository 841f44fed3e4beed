/*
 * Registers OAuth resources for SharePoint sites and obtains or checks tokens for users. Each
 * internal method receives a ServiceInstance, reads its inputs from the properties of the first
 * service object, and returns a DataTable with a fixed set of columns. The AAD and MSOnline
 * registration methods derive resource names from the site's realm guid and app settings. They
 * create or update the resources on a host-server connection. The token methods resolve a resource
 * name the same way, then call GetOAuthTokenByFQN and turn authentication failures into a result
 * row. The later methods forward list, user and group lookups to management SmartObject methods
 * through ExecuteSmartObjectListMethod.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Data;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Security.Principal;
using System.Security;
using System.Web;
using System.Threading;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Hosting;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SharePoint.EventRecorders;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Data;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.Workflow.Management;
using SourceCode.Hosting.Server;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using SourceCode.Security.OAuth;
using SourceCode.Environment.Management;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Serialization;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Configuration;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Caching;
using SourceCode.Framework.Security;
using System.Runtime.Caching;
using Microsoft.IdentityModel.Protocols;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        #region Configuration

        /// <summary>
        /// This method performs all the configuration required to register AAD.
        /// </summary>
        /// <param name="Service"></param>
        /// <returns>Data Table</returns>
        internal DataTable ManageAADResource(ServiceInstance Service)
        {
            // Builds one AAD OAuth resource for the site in K2_Int_SiteUrl, sets each of its keyed
            // values, and returns one row with the resource name, type and guid. Every value is
            // written through ManageOAuthResourceValue on the same open connection, so the
            // resource must be created first to supply resourceGuid.
            OAuthManagement svcMgmt = new OAuthManagement();
            string hostServerConnectionString = string.Empty;
            string resourceName = string.Empty;
            string resourceNameWithoutRealmGuid = string.Empty;
            string realmGuid = string.Empty;
            Guid resourceGuid = Guid.Empty;
            string aadResourceType = string.Empty;
            // Captured before anything changes the thread principal, so the finally block can put
            // it back whether the method returns or throws.
            IPrincipal origThreadPrincipal = Thread.CurrentPrincipal;
            DataTable dt = new DataTable("resultTable");
            DataRow dr = null;

            try
            {
                //Template the Resource name with the site collection host name.                
                resourceName = ConfigHelper.GenerateAADResourceName(Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString());
				// The realm guid comes from the site's info, not from the URL text. It is reused
				// below to name the resource, to fill the authorization endpoint template and to
				// suffix the client id.
				realmGuid = ConfigHelper.GetSPSiteInfo(new Uri(Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString()).AbsoluteUri).RealmGuid;
				resourceNameWithoutRealmGuid = ConfigHelper.GenerateAADResourceNameWithRealmGuid(realmGuid);
				// The resource type read here goes both into every value call and into the
				// returned row, so the stored resource and the reported one always agree.
				aadResourceType = GetAppSetting($"AADResourceType", false);

				// Impersonating IntPtr.Zero runs the block as the process identity, and the thread
				// principal is set to match. The resource calls below therefore use that identity
				// and not the caller's.
				using (WindowsIdentity.Impersonate(IntPtr.Zero))
				{
					//Ensure that the current privileges are correct
					Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

					// Open Connection
					svcMgmt.CreateConnection();
                    // The connection must be opened before it is handed to ManageOAuthResource.
                    // The using block that follows disposes it once every value has been written.
                    svcMgmt.Connection.Open(_hostServerConnectionString);

                    using (svcMgmt.Connection)
                    {
                        // The AADAuthorizationEndpoint setting is a format string whose {0} is
                        // replaced with the realm guid. The resource is stored under
                        // resourceNameWithoutRealmGuid, and resourceName is passed alongside it.
                        resourceGuid = ManageOAuthResource(svcMgmt, resourceName, resourceNameWithoutRealmGuid, aadResourceType, String.Format(GetAppSetting($"AADAuthorizationEndpoint", false), realmGuid), GetAppSetting($"K2TokenEndpoint", false), true);

                        var apiVersion = GetAppSetting($"AADApiVersion", false);
                        // Each call passes a key followed by three values. Here all three are the
                        // same API version; later keys use different values in each slot.
                        ManageOAuthResourceValue(svcMgmt, resourceNameWithoutRealmGuid, resourceGuid, aadResourceType, "api_version", apiVersion, apiVersion, apiVersion);

                        var aadClientId = GetAppSetting($"AADClientId", false);
                        // The client id is sent bare in the first slot and as "id@realmGuid" in
                        // the other two. For example, id "abc" and realm "r1" give "abc@r1".
                        var aadClientIdSuffix = $"{aadClientId}@{realmGuid}";
                        ManageOAuthResourceValue(svcMgmt, resourceNameWithoutRealmGuid, resourceGuid, aadResourceType, "client_id", aadClientId, aadClientIdSuffix, aadClientIdSuffix);

                        // GetAppSetting can return null here, so the secret is coalesced to an
                        // empty string; the first slot is left empty for this key.
                        var aadClientSecret = GetAppSetting($"AadClientSecret", true) ?? string.Empty;
                        ManageOAuthResourceValue(svcMgmt, resourceNameWithoutRealmGuid, resourceGuid, aadResourceType, "client_secret", string.Empty, aadClientSecret, aadClientSecret);

                        // The grant_type key gets "authorization_code" in the second slot and
                        // "refresh_token" in the third, with the first slot empty.
                        ManageOAuthResourceValue(svcMgmt, resourceNameWithoutRealmGuid, resourceGuid, aadResourceType, "grant_type", string.Empty, "authorization_code", "refresh_token");

                        // redirect_uri, response_type, entity_id and scope fill only the first
                        // slot and leave the other two empty.
                        ManageOAuthResourceValue(svcMgmt, resourceNameWithoutRealmGuid, resourceGuid, aadResourceType, "redirect_uri", GetAppSetting($"K2AuthorizationEndpoint", false), string.Empty, string.Empty);

                        var aadResource = GetAppSetting($"AADResource", false);
                        ManageOAuthResourceValue(svcMgmt, resourceNameWithoutRealmGuid, resourceGuid, aadResourceType, "resource", aadResource, aadResource, aadResource);

                        ManageOAuthResourceValue(svcMgmt, resourceNameWithoutRealmGuid, resourceGuid, aadResourceType, "response_type", "code", string.Empty, string.Empty);

                        ManageOAuthResourceValue(svcMgmt, resourceNameWithoutRealmGuid, resourceGuid, aadResourceType, "entity_id", realmGuid, string.Empty, string.Empty);

                        ManageOAuthResourceValue(svcMgmt, resourceNameWithoutRealmGuid, resourceGuid, aadResourceType, "scope", "reader", string.Empty, string.Empty); // Default to read-only scope for the Graph Api
                    }
                }

                // Return Results.
                dt.Locale = CultureInfo.InvariantCulture;
                // The three columns match those built by ManageMSOnlineResource, so callers can
                // read either result the same way.
                dt.Columns.Add("k2_Int_Resource_Name", typeof(string));
                dt.Columns.Add("k2_Int_Resource_Type", typeof(string));
                dt.Columns.Add("k2_Int_Resource_Guid", typeof(Guid));

                dr = dt.NewRow();
                dr["k2_Int_Resource_Name"] = resourceNameWithoutRealmGuid;
                dr["k2_Int_Resource_Type"] = aadResourceType;
                dr["k2_Int_Resource_Guid"] = resourceGuid;
                dt.Rows.Add(dr);

                return dt;
            }
            finally
            {
                //Switch credentials back
                svcMgmt = null;

                // Restores the principal saved on entry, undoing the WindowsPrincipal set inside
                // the impersonation block.
                if (origThreadPrincipal != null)
                {
                    Thread.CurrentPrincipal = origThreadPrincipal;
                    origThreadPrincipal = null;
                }

                dt = null;
                dr = null;
            }
        }

        /// <summary>
        /// This method performs all the configuration required to register MSOnline.
        /// </summary>
        /// <param name="Service"></param>
        /// <returns>Data Table</returns>
        internal DataTable ManageMSOnlineResource(ServiceInstance Service)
        {
            // Stores the root and relative site URLs as general settings, then registers two
            // MSOnline app-only resources for the root site's realm. It returns the name, type and
            // guid of the second resource.
            string spSiteUrl = string.Empty;
            string siteRelativeUrl = string.Empty;
            string spRootSiteUrl = string.Empty;
            OAuthManagement svcMgmt = new OAuthManagement();
            IPrincipal origThreadPrincipal = Thread.CurrentPrincipal;
            DataTable dt = new DataTable("resultTable");
            DataRow dr = null;

            try
            {
                spSiteUrl = Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString().ToLower();
                siteRelativeUrl = Service.ServiceObjects[0].Properties["k2_Int_Site_Relative_Url"].Value.ToString().ToLower();
                spRootSiteUrl = Service.ServiceObjects[0].Properties["k2_Int_Root_Site_Url"].Value.ToString().TrimStart('/').TrimEnd('/').ToLower();
                // Both settings are written before the realm lookup. This method makes no attempt
                // to undo them if a later step throws.
                ManageGeneralSettings(spSiteUrl, string.Empty, "RootSiteUrl", spRootSiteUrl, SettingSyncType.UPDATE, true);
                ManageGeneralSettings(spSiteUrl, string.Empty, "SiteRelativeUrl", siteRelativeUrl, SettingSyncType.UPDATE, true);

                Uri rootUri = new Uri(spRootSiteUrl);
                // The realm is taken from the root site URL rather than from K2_Int_SiteUrl. Both
                // resource names and both endpoint templates below depend on it.
                string realmGuid = ConfigHelper.GetSPSiteInfo(rootUri.AbsoluteUri).RealmGuid;
                string resourceName = ConfigHelper.GenerateMSOAppOnlyResourceName(realmGuid);
                string msoAppOnlyResourceType = GetAppSetting($"MSOnlineAppOnlyResourceType", false);
                string redirectUri = ResolveWebServiceUrl(true);

                if (redirectUri.EndsWith("/"))
                {
                    redirectUri = redirectUri.Substring(0, redirectUri.Length - 1);
                }

                // Two resources are then registered with the same endpoints, redirect URI and
                // resource setting. The first uses the AadManagement client id and secret, with
                // "AADMGMT - " plus the realm guid as both names. The second uses the MSOnline
                // client id and secret and the generated names, and only its guid is kept.
                redirectUri = String.Format(GetAppSetting($"MSOnlineRedirectUri", false), redirectUri);

                //Ensure K2 Management App-Only security principal is registered
                ManageOAuthRersource(svcMgmt,
                                     String.Format(GetAppSetting($"MSOnlineAppOnlyAuthorizationEndpoint", false), realmGuid),
                                     String.Format(GetAppSetting($"MSOnlineAppOnlyTokenEndpoint", false), realmGuid),
                                     GetAppSetting($"AadManagementClientId", false),
                                     GetAppSetting($"AadManagementClientSecret", true) ?? string.Empty,
                                     redirectUri,
                                     GetAppSetting($"MSOnlineResource", false),
                                     realmGuid,
                                     $"AADMGMT - {realmGuid}",
                                     $"AADMGMT - {realmGuid}",
                                     msoAppOnlyResourceType);

                //Ensure K2 MS Online security principal is registered
                Guid resourceGuid = ManageOAuthRersource(svcMgmt,
                                                         String.Format(GetAppSetting($"MSOnlineAppOnlyAuthorizationEndpoint", false), realmGuid),
                                                         String.Format(GetAppSetting($"MSOnlineAppOnlyTokenEndpoint", false), realmGuid),
                                                         GetAppSetting($"MSOnlineClientId", false),
                                                         GetAppSetting($"MSOnlineClientSecret", true) ?? string.Empty,
                                                         redirectUri,
                                                         GetAppSetting($"MSOnlineResource", false),
                                                         realmGuid,
                                                         ConfigHelper.GenerateMSOResourceName(realmGuid),
                                                         resourceName,
                                                         msoAppOnlyResourceType);

                // Return Results.
                dt.Locale = CultureInfo.InvariantCulture;
                // The row reports resourceName, which is the app-only name passed as the second
                // name of the second registration.
                dt.Columns.Add("k2_Int_Resource_Name", typeof(string));
                dt.Columns.Add("k2_Int_Resource_Type", typeof(string));
                dt.Columns.Add("k2_Int_Resource_Guid", typeof(Guid));

                dr = dt.NewRow();
                dr["k2_Int_Resource_Name"] = resourceName;
                dr["k2_Int_Resource_Type"] = msoAppOnlyResourceType;
                dr["k2_Int_Resource_Guid"] = resourceGuid;
                dt.Rows.Add(dr);

                return dt;
            }
            finally
            {
                //Switch credentials back
                svcMgmt = null;

                if (origThreadPrincipal != null)
                {
                    Thread.CurrentPrincipal = origThreadPrincipal;
                    origThreadPrincipal = null;
                }

                dt = null;
                dr = null;
            }
        }

        /// <summary>
        /// This method retrieves the sharepoint settings required to assist with the configuration of K2 for SharePoint using Active Directory or SharePoint Online.
        /// </summary>
        /// <param name="Service"></param>
        /// <returns>Data Table</returns>
        internal DataTable GetConfigureServerDetails(ServiceInstance Service)
        {
            // Returns a single row with the administrator FQN and the trust URL. The resource name
            // is filled in only when a SiteURL is supplied.
            DataTable dt = new DataTable("resultTable");
            DataRow dr = null;
            dt.Locale = CultureInfo.InvariantCulture;
            dt.Columns.Add("k2_Int_Service_Account", typeof(string));
            dt.Columns.Add("k2_Int_Resource_Name", typeof(string));
            dt.Columns.Add("k2_Int_Trust_Url", typeof(string));

            dr = dt.NewRow();
            // The service account is always filled, even when no site URL is given.
            dr["k2_Int_Service_Account"] = GetAdministratorFQN();

            // This reads the "SiteURL" property, not K2_Int_SiteUrl. When it is null or empty,
            // k2_Int_Resource_Name stays DBNull in the returned row.
            if (!String.IsNullOrEmpty(Service.ServiceObjects[0].Properties["SiteURL"].Value?.ToString()))
            {
                dr["k2_Int_Resource_Name"] = ConfigHelper.GenerateOAuthResourceNameWithRealmGuid(ConfigHelper.GetSPSiteInfo(Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString()).RealmGuid);
            }

            dr["k2_Int_Trust_Url"] = GetSharePointOnlineTrustUrl();
            dt.Rows.Add(dr);
            return dt;
        }

        /// <summary>
        /// Checks that the user in k2_Int_FQN can get an OAuth token for a SharePoint resource. On
        /// success it returns a "Successful" row. On an authentication failure it returns a row
        /// filled by HandleAuthException.
        /// </summary>
        internal DataTable ManageOAuthToken(ServiceInstance Service)
        {
            string fqn = string.Empty;
            string oAuthResource = string.Empty;
            string resourceAudience = string.Empty;
            DataTable dt = new DataTable("resultTable");
            DataRow dr = null;

            try
            {
                // SkipRER is read from the config file of the executing assembly, and it is null
                // when the key is absent.
                string skipRer = ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetExecutingAssembly().Location).AppSettings.Settings["SkipRER"]?.Value;

                // This short-circuits only when the given resource name contains "SP - " and
                // SkipRER parses to true. It returns "Successful" without requesting a token.
                // bool.Parse throws on any value other than true or false, such as "yes".
                if (Service.ServiceObjects[0].Properties["K2_Int_OAuth_Resource"].Value != null && Service.ServiceObjects[0].Properties["K2_Int_OAuth_Resource"].Value.ToString().Contains("SP - ") && !string.IsNullOrEmpty(skipRer) && bool.Parse(skipRer))
                {
                    // very hacky, see SCIFSK-10038
                    dt.Locale = CultureInfo.InvariantCulture;
                    dt.Columns.Add("k2_Int_Result", typeof(string));
                    dt.Columns.Add("k2_Int_OAuth_AuthRequired", typeof(string));
                    dt.Columns.Add("k2_Int_OAuth_Exception", typeof(string));
                    dr = dt.NewRow();
                    dr["k2_Int_Result"] = "Successful";
                    dt.Rows.Add(dr);
                    return dt;
                }

                // k2_Int_FQN is required; a null value throws before any resource is resolved.
                fqn = Service.ServiceObjects[0].Properties["k2_Int_FQN"].Value.ToString();

                // With no explicit resource name, the name is derived from the site. Which form is
                // used depends on the app version read from the app site.
                if (Service.ServiceObjects[0].Properties["K2_Int_OAuth_Resource"].Value == null)
                {
                    if (Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value == null)
                    {
                        throw new Exception(Resources.error_ResouceNameSiteUrlRequired);
                    }

                    // Saved so the finally block below can restore it after the impersonated
                    // settings load, even if the constructor throws.
                    IPrincipal origThreadPrincipal = Thread.CurrentPrincipal;

                    K24SPAppSettings k24AppSettings = null;
                    try
                    {
                        using (WindowsIdentity.Impersonate(IntPtr.Zero))
                        {
                            //Ensure that the current privileges are correct
                            Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                            // The settings are loaded as the process identity, from the app site
                            // URL and the site URL, together with the current K2SPVersion.
                            k24AppSettings = new K24SPAppSettings(Service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value.ToString(), this, Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString(), K2SPVersion, false, false);
                        }
                    }
                    finally
                    {
                        //Switch credentials back
                        Thread.CurrentPrincipal = origThreadPrincipal;
                    }

                    // A missing app version selects the name without a realm guid.
                    if (k24AppSettings.AppVersion == null)
                    {
                        oAuthResource = ConfigHelper.GenerateOAuthResourceName(new SiteUrlManager(Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString()).InstanceSiteUrl);
                    }
                    else
                    {
                        // The value "regwiz" is rejected before version parsing, since it is not a
                        // version string and would make new Version throw.
                        if (k24AppSettings.AppVersion.Equals("regwiz", StringComparison.OrdinalIgnoreCase))
                        {
                            throw new Exception(Resources.error_ReRunRegistrationWiz);
                        }

                        Version appVersion = new Version(k24AppSettings.AppVersion);

                        if (new Version(K2SPVersion).CompareTo(appVersion) > 0)
                        {
                            oAuthResource = ConfigHelper.GenerateOAuthResourceName(new SiteUrlManager(Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString()).InstanceSiteUrl);
                        }
                        else
                        {
                            oAuthResource = ConfigHelper.GenerateOAuthResourceNameWithRealmGuid(ConfigHelper.GetSPSiteInfo(new SiteUrlManager(Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString()).InstanceSiteUrl).RealmGuid);
                        }
                    }
                }
                else
                {
                    oAuthResource = Service.ServiceObjects[0].Properties["K2_Int_OAuth_Resource"].Value.ToString();
                }

                // Without a site URL the audience stays empty and is passed as such to the token
                // call.
                if (Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value != null)
                {
                    resourceAudience = GetResourceAudience(Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString());
                }

                dt.Locale = CultureInfo.InvariantCulture;
                dt.Columns.Add("k2_Int_Result", typeof(string));
                dt.Columns.Add("k2_Int_OAuth_AuthRequired", typeof(string));
                dt.Columns.Add("k2_Int_OAuth_Exception", typeof(string));

                dr = dt.NewRow();
                // The row is created before the token request, so if the request fails there is
                // still a row for HandleAuthException to fill. The last argument is true here and
                // in the MSOnline variant, but false for AAD.
                GetOAuthTokenByFQN(fqn, oAuthResource, resourceAudience, true);

                dr["k2_Int_Result"] = "Successful";
                dt.Rows.Add(dr);
                return dt;
            }
            catch (ArgumentException ae)
            {
                // Only argument errors whose message starts with "resourceID" become the
                // run-the-registration-wizard error; any other argument error is rethrown.
                if (ae.Message.StartsWith("resourceID", StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new Exception(Resources.error_RunRegistrationWiz);
                }

                throw ae;
            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException auex)
            {
                // Checks to see if the exception contains an error we have marked as authentication required (ie. OAuth is not configured at all)
                string oAuthResourceUrl = string.Empty;

                // The return URI is optional; when it is absent, an empty string is passed to
                // HandleAuthException.
                if (Service.ServiceObjects[0].Properties["K2_Int_OAuth_AuthRequired_ReturnUri"].Value != null)
                {
                    oAuthResourceUrl = Service.ServiceObjects[0].Properties["K2_Int_OAuth_AuthRequired_ReturnUri"].Value.ToString();
                }

                // dr is passed by ref, so the handler may fill or replace the row before it is
                // added to the table.
                HandleAuthException(oAuthResourceUrl, ref dr, auex);

                dt.Rows.Add(dr);
                return dt;
            }
            finally
            {
                dt = null;
                dr = null;
            }
        }

        /// <summary>
        /// The same flow as ManageOAuthToken for an AAD resource. There is no SkipRER shortcut and
        /// no app-version check, and the token is requested with an empty audience.
        /// </summary>
        internal DataTable ManageAADToken(ServiceInstance Service)
        {
            string fqn = string.Empty;
            string oAuthResource = string.Empty;
            DataTable dt = new DataTable("resultTable");
            DataRow dr = null;

            try
            {
                fqn = Service.ServiceObjects[0].Properties["k2_Int_FQN"].Value.ToString();

                if (Service.ServiceObjects[0].Properties["K2_Int_OAuth_Resource"].Value == null)
                {
                    if (Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value == null)
                    {
                        throw new Exception(Resources.error_ResouceNameSiteUrlRequired);
                    }

					// The default resource name always includes the realm guid taken from the
					// site's info.
					oAuthResource = ConfigHelper.GenerateAADResourceNameWithRealmGuid(ConfigHelper.GetSPSiteInfo(new Uri(Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString()).AbsoluteUri).RealmGuid);
				}
                else
                {
                    oAuthResource = Service.ServiceObjects[0].Properties["K2_Int_OAuth_Resource"].Value.ToString();
                }

                dt.Locale = CultureInfo.InvariantCulture;
                dt.Columns.Add("k2_Int_Result", typeof(string));
                dt.Columns.Add("k2_Int_OAuth_AuthRequired", typeof(string));
                dt.Columns.Add("k2_Int_OAuth_Exception", typeof(string));

                dr = dt.NewRow();
                // AAD tokens are requested with an empty audience and false as the last argument.
                GetOAuthTokenByFQN(fqn, oAuthResource, "", false);

                dr["k2_Int_Result"] = "Successful";
                dt.Rows.Add(dr);
                return dt;
            }
            catch (ArgumentException ae)
            {
                if (ae.Message.StartsWith("resourceID", StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new Exception(Resources.error_RunRegistrationWiz);
                }

                throw ae;
            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException auex)
            {
                // Checks to see if the exception contains an error we have marked as authentication required (ie. OAuth is not configured at all)
                string oAuthResourceUrl = string.Empty;

                if (Service.ServiceObjects[0].Properties["K2_Int_OAuth_AuthRequired_ReturnUri"].Value != null)
                {
                    oAuthResourceUrl = Service.ServiceObjects[0].Properties["K2_Int_OAuth_AuthRequired_ReturnUri"].Value.ToString();
                }

                HandleAuthException(oAuthResourceUrl, ref dr, auex);

                dt.Rows.Add(dr);
                return dt;
            }
            finally
            {
                dt = null;
                dr = null;
            }
        }

        /// <summary>
        /// The same flow as the other token methods for an MSOnline app-only resource. Its audience
        /// is derived from the required k2_Int_ResourceAudience property instead of the site URL.
        /// </summary>
        internal DataTable ManageMSOnlineToken(ServiceInstance Service)
        {
            DataTable dt = new DataTable("resultTable");
            DataRow dr = null;

            try
            {
                string oAuthResource = string.Empty;
                string fqn = Service.ServiceObjects[0].Properties["k2_Int_FQN"].Value.ToString();
                // The audience is computed before the table is built; a null
                // k2_Int_ResourceAudience throws here.
                string resourceAudience = GetResourceAudience(Service.ServiceObjects[0].Properties["k2_Int_ResourceAudience"].Value.ToString());

                dt.Locale = CultureInfo.InvariantCulture;
                dt.Columns.Add("k2_Int_Result", typeof(string));
                dt.Columns.Add("k2_Int_OAuth_AuthRequired", typeof(string));
                dt.Columns.Add("k2_Int_OAuth_Exception", typeof(string));

                dr = dt.NewRow();

                // A freshly created row holds DBNull in every column, whose ToString is empty, so
                // this branch runs for the new row.
                if (String.IsNullOrEmpty(dr["k2_Int_Result"].ToString()))
                {
                    if (Service.ServiceObjects[0].Properties["K2_Int_OAuth_Resource"].Value == null)
                    {
                        if (Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value == null)
                        {
                            throw new Exception(Resources.error_ResouceNameSiteUrlRequired);
                        }

                        // The default name is the app-only name for the site's realm, the same
                        // name ManageMSOnlineResource returns.
                        oAuthResource = ConfigHelper.GenerateMSOAppOnlyResourceName(ConfigHelper.GetSPSiteInfo(new Uri(Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString()).AbsoluteUri).RealmGuid);
                    }
                    else
                    {
                        oAuthResource = Service.ServiceObjects[0].Properties["K2_Int_OAuth_Resource"].Value.ToString();
                    }

                    GetOAuthTokenByFQN(fqn, oAuthResource, resourceAudience, true);

                    dr["k2_Int_Result"] = "Successful";
                    dt.Rows.Add(dr);
                }
                // When the branch above is skipped, the table is returned with its columns but no
                // rows.
                return dt;
            }
            catch (ArgumentException ae)
            {
                if (ae.Message.StartsWith("resourceID", StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new Exception(Resources.error_RunRegistrationWiz);
                }

                throw ae;
            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException auex)
            {
                // Checks to see if the exception contains an error we have marked as authentication required (ie. OAuth is not configured at all)
                string oAuthResourceUrl = string.Empty;

                if (Service.ServiceObjects[0].Properties["K2_Int_OAuth_AuthRequired_ReturnUri"].Value != null)
                {
                    oAuthResourceUrl = Service.ServiceObjects[0].Properties["K2_Int_OAuth_AuthRequired_ReturnUri"].Value.ToString();
                }

                HandleAuthException(oAuthResourceUrl, ref dr, auex);

                dt.Rows.Add(dr);
                return dt;
            }
            finally
            {
                dt = null;
                dr = null;
            }
        }

        /// <summary>
        /// This method gets all content types on a particular list
        /// </summary>
        /// <param name="Service"></param>
        /// <returns>Data Table</returns>
        internal DataTable GetContentTypes(ServiceInstance Service)
        {
            // Lists the content types of the list given by ListId, excluding folder, hidden,
            // invalid-redirect and unsupported types. It returns them under renamed columns.
            Guid id = Guid.Empty;

            DataTable dataTable = new DataTable();
            dataTable.Locale = CultureInfo.InvariantCulture;
            dataTable.Columns.Add("Name", typeof(string));
            dataTable.Columns.Add("Group", typeof(string));
            dataTable.Columns.Add("Readonly", typeof(string));
            dataTable.Columns.Add("Hidden", typeof(string));
            dataTable.Columns.Add("ListContentTypeId", typeof(string));
            dataTable.Columns.Add("Count", typeof(string));

            // ListId must parse as a guid; otherwise an ArgumentException is thrown before any
            // SmartObject call.
            if (!Guid.TryParse(Service.ServiceObjects[0].Properties["ListId"].Value.ToString(), out id))
            {
                throw new ArgumentException("ListId is not a valid GUID");
            }

            SiteUrlManager siteUrlManager = new SiteUrlManager(Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString());
            // The lookup runs the "GetContentTypesByListId" method on the site's Lists management
            // SmartObject, scoped to the subsite relative URL. All four include flags are "false".
            DataTable contentTypes = this.ExecuteSmartObjectListMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.Lists), "GetContentTypesByListId", new Dictionary<string, string>
            {
                { "ID", id.ToString() },
                { "K2_Int_SubSiteRelativeUrl", siteUrlManager.SubSiteRelativeUrl },
                { "IncludeFolderContentType", "false" },
                { "IncludeHiddenContentTypes", "false" },
                { "IncludeInvalidRedirectContentTypes", "false" },
                { "IncludeUnsupportedContentTypes", "false" }
            }, true, null);

            foreach (DataRow item in contentTypes.Rows)
            {
                DataRow dr = dataTable.NewRow();
                dr["Name"] = item["Content Type Name"];
                dr["Group"] = item["Group"];
                dr["Readonly"] = item["Readonly"];
                dr["Hidden"] = item["Hidden"];
                dr["ListContentTypeId"] = item["Content Type ID"];
                // Every row carries the total number of content types, not a running index. For
                // example, three results give "3" on each row.
                dr["Count"] = contentTypes.Rows.Count;
                dataTable.Rows.Add(dr);
            }

            return dataTable;
        }
        #endregion

        #region Management (K2Fx / Design Tools)
        /// <summary>
        /// This method retrieves server settings for K2 for SharePoint related to design tools.
        /// </summary>
        /// <param name="Service"></param>
        /// <returns>Data Table</returns>
        internal DataTable GetDesignToolsSettings(ServiceInstance Service)
        {
            DataTable dt = new DataTable("resultTable");
            DataRow dr = null;

            try
            {
                dt.Locale = CultureInfo.InvariantCulture;
                dt.Columns.Add("SilverlightEnabled", typeof(bool));
                // The feature status is read from the server's configuration manager context.
                IConfigurationManager svr = this._serverMarshalling.GetConfigurationManagerContext();

                // When no context is available, the table is returned with its column but no rows.
                if (svr != null)
                {
                    dr = dt.NewRow();
                    dr["SilverlightEnabled"] = svr.GetFeatureStatus("SilverlightDesignTools");
                    dt.Rows.Add(dr);
                }

                return dt;
            }
            finally
            {
                dt = null;
                dr = null;
            }
        }

        /// <summary>
        /// This method ensures the user has read/write access to a list/library.
        /// </summary>
        /// <param name="Service"></param>
        /// <returns>Data Table</returns>
        internal DataTable CheckAccess(ServiceInstance Service)
        {
            string userName = string.Empty;
            string siteUrl = string.Empty;
            DataTable dt = new DataTable("resultTable");
            DataRow dr = null;

            try
            {
                siteUrl = Service.ServiceObjects[0].Properties["SPSiteUrl"].Value.ToString();
                userName = Service.ServiceObjects[0].Properties["UserLogInName"].Value?.ToString();
                // The session owner's FQN is used only when UserLogInName is null; an empty string
                // is passed through unchanged.
                if (userName == null)
                {
                    userName = _serverMarshalling.GetSessionManagerContext().CurrentSessionOwner.FQN;
                }
                dt.Locale = CultureInfo.InvariantCulture;
                dt.Columns.Add("HasAccess", typeof(bool));
                dr = dt.NewRow();
                string m_appSiteUrl = Service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value.ToString(); 
                // The overload receives the app site URL, the user and the list site URL, with
                // both trailing flags false, and its result becomes the single HasAccess value.
                dr["HasAccess"] = CheckAccess(m_appSiteUrl, userName, siteUrl, false, false);

                dt.Rows.Add(dr);

                return dt;
            }
            finally
            {
                dt = null;
                dr = null;
            }
        }

        /// <summary>
        /// Resolves the resource guid and site type, then calls the provider overload for the site
        /// followed by the one for existing providers, in that order.
        /// </summary>
        internal void ManageSPLabelGroupProvider(ServiceInstance Service)
        {
            string spSiteUrl = Service.ServiceObjects[0].Properties["SpSiteUrl"].Value.ToString();
            string resourceGuid = string.Empty;

            // Get the spsite instance settings
            SPSiteInfo siteInstanceSettings = ConfigHelper.GetSPSiteInfo(new Uri(spSiteUrl).AbsoluteUri);

            // Without an explicit guid, it is looked up from the resource named after the site's
            // realm guid. That resource must therefore already exist.
            if (Service.ServiceObjects[0].Properties["k2_Int_Resource_Guid"].Value == null)
            {
                resourceGuid = GetOAuthResource(ConfigHelper.GenerateOAuthResourceNameWithRealmGuid(siteInstanceSettings.RealmGuid)).ResourceID.ToString();
            }
            else
            {
                resourceGuid = Service.ServiceObjects[0].Properties["k2_Int_Resource_Guid"].Value.ToString();
            }

            // bool.Parse accepts only "true" or "false", in any case, and throws on any other
            // value.
            bool isOnlineSite = bool.Parse(Service.ServiceObjects[0].Properties["IsOnlineSite"].Value.ToString());

            ManageSPLabelGroupProvider(spSiteUrl, isOnlineSite, resourceGuid);
            // Only this second call receives the realm guid.
            ManageExistingSPLabelGroupProvider(spSiteUrl, isOnlineSite, resourceGuid, siteInstanceSettings.RealmGuid);
        }

        /// <summary>
        /// This method executes a Smart object method that retrieves User FQNs.
        /// </summary>
        /// <param name="Service"></param>
        /// <returns>Data Table</returns>
        internal DataTable GetK2FQNForSharePointUsers(ServiceInstance Service)
        {
            // Returns K2FQN values for the given SharePoint user ids by running a method on the
            // site's GenericObjects management SmartObject.
            SiteUrlManager siteUrlManager = new SiteUrlManager(Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString());
            string hostServerConnectionString = _hostServerConnectionString;
            string k2Label = Service.ServiceObjects[0].Properties["K2Label"].Value.ToString();
            string userIds = Service.ServiceObjects[0].Properties["UserIds"].Value.ToString();

            DataTable dt = new DataTable("resultTable");
            dt.Locale = CultureInfo.InvariantCulture;
            dt.Columns.Add("K2FQN", typeof(string));

            // With empty user ids, the empty table with its single K2FQN column is returned.
            // Otherwise that table is replaced by whatever the SmartObject call returns.
            if (!String.IsNullOrEmpty(userIds))
            {
                // The host-server connection string and label are passed as method inputs,
                // together with the ids.
                dt = this.ExecuteSmartObjectListMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.GenericObjects), "GetK2FQNForSharePointUsers", new Dictionary<string, string> 
                { 
                    { "UserIds", userIds.ToString() }, 
                    { "HostServerConnectionString", hostServerConnectionString.ToString() },
                    { "K2Label", k2Label.ToString() }
                }, false, null);
            }

            return dt;
        }

        /// <summary>
        /// This method executes a Smart object method that retrieves User emails.
        /// </summary>
        /// <param name="Service"></param>
        /// <returns>Data Table</returns>
        internal DataTable GetK2EmailsForSharePointUsers(ServiceInstance Service)
        {
            // Returns emails for the given SharePoint user ids from the site's "Management
            // K2Application" SmartObject.
            SiteUrlManager siteUrlManager = new SiteUrlManager(Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString());
            string hostServerConnectionString = _hostServerConnectionString;
            string k2Label = Service.ServiceObjects[0].Properties["K2Label"].Value.ToString();
            string userIds = Service.ServiceObjects[0].Properties["UserIds"].Value.ToString();

            DataTable dt = new DataTable("resultTable");
            dt.Locale = CultureInfo.InvariantCulture;
            dt.Columns.Add("Email", typeof(string));

            // An empty id string returns the placeholder table with only the Email column;
            // otherwise the SmartObject result replaces it.
            if (!String.IsNullOrEmpty(userIds))
            {
                dt = this.ExecuteSmartObjectListMethod(ConfigHelper.GenerateSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, "Management K2Application"), "GetK2EmailsForSharePointUsers", new Dictionary<string, string> 
                { 
                    { "UserIds", userIds.ToString() }, 
                    { "HostServerConnectionString", hostServerConnectionString.ToString() },
                    { "K2Label", k2Label.ToString() }
                }, false, null);
            }

            return dt;
        }

        /// <summary>
        /// Returns emails of the members of the given SharePoint groups through the same
        /// "Management K2Application" SmartObject.
        /// </summary>
        internal DataTable GetK2EmailsForSharePointGroupMembers(ServiceInstance Service)
        {
            SiteUrlManager siteUrlManager = new SiteUrlManager(Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString());
            string hostServerConnectionString = _hostServerConnectionString;
            string k2Label = Service.ServiceObjects[0].Properties["K2Label"].Value.ToString();
            string groupIds = Service.ServiceObjects[0].Properties["GroupIds"].Value.ToString();


            DataTable dt = new DataTable("resultTable");
            dt.Locale = CultureInfo.InvariantCulture;
            dt.Columns.Add("Email", typeof(string));

            // Empty group ids skip the call and return the empty Email table.
            if (!String.IsNullOrEmpty(groupIds))
            {
                dt = this.ExecuteSmartObjectListMethod(ConfigHelper.GenerateSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, "Management K2Application"), "GetK2EmailsForSharePointGroupMembers", new Dictionary<string, string>
                {
                    { "GroupIds", groupIds.ToString() },
                    { "HostServerConnectionString", hostServerConnectionString.ToString() },
                    { "K2Label", k2Label.ToString() }
                }, false, null);
            }

            return dt;
        }

        /// <summary>
        /// This method executes a Smart object method that retrieves Group FQNs.
        /// </summary>
        /// <param name="Service"></param>
        /// <returns>Data Table</returns>
        internal DataTable GetK2FQNForSharePointGroups(ServiceInstance Service)
        {
            // Returns K2FQN values for the given SharePoint group ids from the GenericObjects
            // management SmartObject.
            SiteUrlManager siteUrlManager = new SiteUrlManager(Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString());
            string hostServerConnectionString = _hostServerConnectionString;
            string k2Label = Service.ServiceObjects[0].Properties["K2Label"].Value.ToString();
            string groupIds = Service.ServiceObjects[0].Properties["GroupIds"].Value.ToString();

            DataTable dt = new DataTable("resultTable");
            dt.Locale = CultureInfo.InvariantCulture;
            dt.Columns.Add("K2FQN", typeof(string));

            // As with the user lookup, the empty K2FQN table is returned only when no group ids
            // are supplied; otherwise the returned table's columns come from the SmartObject
            // method.
            if (!String.IsNullOrEmpty(groupIds))
            {
                dt = this.ExecuteSmartObjectListMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.GenericObjects), "GetK2FQNForSharePointGroups", new Dictionary<string, string>
                { 
                    { "GroupIds", groupIds.ToString() }, 
                    { "HostServerConnectionString", hostServerConnectionString.ToString() },
                    { "K2Label", k2Label.ToString() }
                }, false, null);
            }

            return dt;
        }
        #endregion
    }
}
