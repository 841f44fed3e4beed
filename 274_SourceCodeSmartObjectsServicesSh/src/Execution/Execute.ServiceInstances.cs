/*
 * Keeps a SharePoint site's service instances and SmartObjects in step with the site: it ensures a
 * SharePoint service instance exists and has the requested authentication, adjusts an existing AAD
 * instance's resource audience, regenerates and publishes the management SmartObjects, and removes
 * the app from a site. EnsureSharePointServiceInstance calls CheckAndUpdateAADServiceInstance for
 * Office 365 sites before it loads or creates the SharePoint instance. Instance names come from
 * ConfigHelper.GenerateInstanceSystemName of a site URL, so later calls find the same instance by
 * name. The instance work in EnsureSharePointServiceInstance and
 * ManageSharePointManagementSmartObjects runs under the process identity, with
 * Thread.CurrentPrincipal swapped and restored in finally. New SharePoint instances are created
 * under _createServiceInstanceLock.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using SourceCode.EventBus.SharePoint15.ProcessStarter;
using SourceCode.Framework;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Security.Claims.Common;
using SourceCode.Security.Claims.Configuration;
using SourceCode.Security.Claims.Management.Runtime;
using SourceCode.Security.OAuth;
using SourceCode.Security.OAuth.Common;
using SourceCode.SecurityManagementAPI;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.EventBus.RemoteEventRecorder;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.SmartObjects.Services.SharePoint.Integration;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.EmailAuth;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Graph;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.ReturnTypes;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        /// <summary>
        /// Runs only against an AAD instance that already exists for the root site, and changes it
        /// only when its audience is the old Graph resource; exceptions are not caught here and
        /// reach the caller after the finally block.
        /// </summary>
        internal void CheckAndUpdateAADServiceInstance(string rootSiteUrl)
        {
            SharePointService service = null;
            Dictionary<string, string> service_instance_values = new Dictionary<string, string>();

            try
            {
                // The "AAD_" prefix keeps this name apart from the SharePoint instance name, which
                // is derived from the same root URL without a prefix.
                string AADServiceInstanceName = "AAD_" + ConfigHelper.GenerateInstanceSystemName(rootSiteUrl);

                service = new SharePointService(SharePointService.AADServiceTypeId, _hostServerConnectionString);

                Guid AADServiceInstanceGuid = service.GetServiceInstanceGuid(AADServiceInstanceName);

                // Guid.Empty means no instance has this name, so nothing is changed.
                if (AADServiceInstanceGuid != Guid.Empty)
                {
                    Management.ServiceAuthenticationInfo authInfo = service.LoadServiceInstanceAuthentication(AADServiceInstanceGuid);

                    // String == compares ordinally and is case-sensitive, so only this exact
                    // audience triggers the update; once the audience is replaced with a different
                    // AADResource value, later calls skip this branch.
                    if (authInfo.OAuthResourceAudience == "https://graph.windows.net")
                    {
                        //Just remove any tokens and let this be recreated
                        var OM = new OAuthManagement();
                        // The connection must be created and opened before the using block, which
                        // then closes it once the token removal finishes.
                        OM.CreateConnection();
                        OM.Connection.Open(_hostServerConnectionString);
                        using (OM.Connection)
                        {
                            // The Guid constructor throws FormatException if the stored resource
                            // ID is not in GUID form, and that aborts the update.
                            Guid oauthResourceId = new Guid(authInfo.OAuthResourceId);
                            //Remove OAuth and App-only Tokens for authorizing user as due to the impersonation, these will never be removed on sign out.
                            OM.RemoveOAuthTokens(oauthResourceId);
                            OM.RemoveOAuthAppOnlyTokens(oauthResourceId);
                        }

                        // All four authentication values are sent, and three are copied from the
                        // loaded settings, so in effect only the audience changes.
                        service_instance_values.Add("OAuthResourceAudience", GetAppSetting("AADResource"));
                        service_instance_values.Add("OAuthResourceId", authInfo.OAuthResourceId);
                        service_instance_values.Add("AuthenticationMode", authInfo.AuthenticationMode.ToString());
                        service_instance_values.Add("EnforceImpersonation", authInfo.EnforceImpersonation.ToString());

                        service.UpdateServiceInstanceAuthentication(AADServiceInstanceGuid, service_instance_values);
                    }
                }
            }
            finally
            {
                // Disposing in finally releases the service connection on both success and
                // failure.
                if (service != null)
                    service.Dispose();

                service_instance_values = null;
            }
        }

        /// <summary>
        /// Returns a one-row table describing the site's SharePoint service instance, creating the
        /// instance if none exists, or filling the OAuth columns when a hosting
        /// AuthenticationException occurs; other exceptions propagate with no table.
        /// </summary>
        internal DataTable EnsureSharePointServiceInstance(string spAppUrl, string siteUrl, string rootSiteUrl, bool isO365, string resourceName, string resourceAudience, string authRequiredReturnUri, bool emptyServiceInstance, bool removePreviousResourceTokens, bool removeSPResourceTokens, string siteRealmGuid)
        {
            string sharepointserviceinstancename = String.Empty;
            SharePointService service = null;
            SharePointServiceInstance service_instance = null;

            Dictionary<string, string> service_instance_values = new Dictionary<string, string>();

            // The caller's principal is saved so that finally can restore it after the block that
            // switches to the process identity.
            var identity = Thread.CurrentPrincipal;

            DataTable resultTable = new DataTable("resultTable");
            DataRow dsRow = null;

            try
            {
                //AuthenticationMode
                if (string.IsNullOrEmpty(resourceName))
                {
                    // Without a resource name the instance uses impersonation, so no OAuth keys
                    // are added to the values.
                    service_instance_values.Add("AuthenticationMode", "Impersonate");
                }
                else
                {
                    // With a resource name the instance uses OAuth with impersonation enforced,
                    // and the resource's ID is looked up by name on the host server.
                    service_instance_values.Add("AuthenticationMode", "OAuth");
                    service_instance_values.Add("EnforceImpersonation", "true");
                    var OM = new OAuthManagement();
                    OM.CreateConnection();
                    OM.Connection.Open(_hostServerConnectionString);
                    using (OM.Connection)
                    {
                        service_instance_values.Add("OAuthResourceId", OM.GetOAuthResourceID(resourceName).ToString());
                    }
                    service_instance_values.Add("OAuthResourceAudience", resourceAudience);
                }

                resultTable.Locale = CultureInfo.InvariantCulture;

                resultTable.Columns.Add("k2_Int_ServiceInstanceDisplayName", typeof(string));
                resultTable.Columns.Add("k2_Int_ServiceInstanceName", typeof(string));
                resultTable.Columns.Add("k2_Int_ServiceInstanceGuid", typeof(System.Guid));
                resultTable.Columns.Add("k2_Int_ServiceInstanceType", typeof(System.String));
                resultTable.Columns.Add("k2_Int_Result", typeof(string));
                resultTable.Columns.Add("k2_Int_OAuth_AuthRequired", typeof(string));
                resultTable.Columns.Add("k2_Int_OAuth_Exception", typeof(string));
                // The row is created before any work so that the catch block can fill and return
                // this same row.
                dsRow = resultTable.NewRow();

                // Impersonate(IntPtr.Zero) reverts to the process identity until disposal, and the
                // principal is set to match so the service calls run as the service account rather
                // than the caller.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    service = new SharePointService(SharePointService.SharePointServiceTypeId, _hostServerConnectionString, _serviceAssembly.ServiceInstanceGuid, _serviceAssembly.ServiceTypeGuid, _serviceAssembly.ServiceInstanceXml, _serviceAssembly.ServiceTypeXml);

                    // The name comes from the root site URL, so every subsite of one site
                    // collection maps to the same instance.
                    sharepointserviceinstancename = ConfigHelper.GenerateInstanceSystemName(rootSiteUrl);

                    // The AAD instance is corrected before the SharePoint instance is loaded or
                    // created.
                    if (isO365)
                        CheckAndUpdateAADServiceInstance(rootSiteUrl);

                    Guid sharepointserviceinstanceguid = service.GetServiceInstanceGuid(sharepointserviceinstancename);

                    //ensure service instance exists
                    if (sharepointserviceinstanceguid != Guid.Empty)
                    {
                        service_instance = service.LoadServiceInstance(sharepointserviceinstanceguid);

                        string serviceAuthID = service_instance.ServiceAuthentication.OAuthResourceId;

                        //We need to delete MS Graph tokens if the service instance has been swopped back to SharePoint
                        if (isO365 && removePreviousResourceTokens && !serviceAuthID.Equals(service_instance_values["OAuthResourceId"], StringComparison.OrdinalIgnoreCase))
                        {
                            //Just remove any tokens and let this be recreated
                            var OM = new OAuthManagement();
                            OM.CreateConnection();
                            OM.Connection.Open(_hostServerConnectionString);
                            using (OM.Connection)
                            {
                                Guid oauthResourceId = new Guid(serviceAuthID);
                                //Remove OAuth and App-only Tokens for authorizing user as due to the impersonation, these will never be removed on sign out.
                                OM.RemoveOAuthTokens(oauthResourceId);
                                OM.RemoveOAuthAppOnlyTokens(oauthResourceId);
                            }
                        }

                        // An existing instance always has its authentication overwritten with the
                        // values built above, even when nothing has changed.
                        service.UpdateServiceInstanceAuthentication(sharepointserviceinstanceguid, service_instance_values);

                        // SkipRER is read from the config file of the executing assembly, not from
                        // the host process's configuration, and a missing key yields null.
                        string skipRERValue = ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetExecutingAssembly().Location).AppSettings.Settings["SkipRER"]?.Value;
                        // Remote event receivers are removed unless SkipRER parses as true; "True"
                        // skips the removal, an absent or empty value runs it, and any value other
                        // than true or false makes bool.Parse throw FormatException.
                        if (isO365 && removeSPResourceTokens && (string.IsNullOrEmpty(skipRERValue) || !bool.Parse(skipRERValue)))
                        {
                            RemoveSiteCollSPResource(spAppUrl, rootSiteUrl, siteRealmGuid);
                        }
                    }
                    else
                    {
                        // The lock makes concurrent creations run one at a time within this
                        // process.
                        lock (_createServiceInstanceLock)
                        {
                            Dictionary<string, string> config = null;

                            //Service Instance does not exist, create it.
                            service.LoadDefaultConfig();
                            config = service.ServiceConfig.ConfigSettings;
                            config["Site URL"] = (emptyServiceInstance) ? rootSiteUrl + "?describetype=empty" : rootSiteUrl; //Update url with Rooturl value
                            config["Office 365"] = isO365.ToString();

                            //Create service instance 
                            Guid serviceinstaceguid = service.CreateServiceInstance(sharepointserviceinstancename, ConfigHelper.GenerateInstanceDisplayName(rootSiteUrl), "", config, service_instance_values);
                            // The new instance is loaded so the table below can report its display
                            // name, name and ID.
                            service_instance = service.LoadServiceInstance(serviceinstaceguid);
                        }
                    }

                    //build return table.
                    if (!(service_instance is null))
                    {
                        dsRow["k2_Int_ServiceInstanceDisplayName"] = service_instance.DisplayName;
                        dsRow["k2_Int_ServiceInstanceName"] = service_instance.Name;
                        dsRow["k2_Int_ServiceInstanceGuid"] = service_instance.Id;
                        dsRow["k2_Int_ServiceInstanceType"] = SharePointServiceType;
                    }
                }

                // This is reached only when every step above succeeded.
                dsRow["k2_Int_Result"] = "Successful";
                resultTable.Rows.Add(dsRow);
                return resultTable;
            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException ex)
            {
                // HandleAuthException fills the same row by reference, using the return URI for
                // the OAuth columns, and a table is still returned instead of the exception.
                HandleAuthException(authRequiredReturnUri, ref dsRow, ex);
                resultTable.Rows.Add(dsRow);
                return resultTable;
            }
            finally
            {
                // Both objects are disposed whether the method returns normally, returns from the
                // catch or throws.
                if (!(service is null))
                    service.Dispose();

                if (!(service_instance is null))
                    service_instance.Dispose();

                service_instance_values = null;
                // Restoring the saved principal undoes the switch made inside the impersonation
                // block.
                if (identity != null)
                {
                    Thread.CurrentPrincipal = identity;
                    identity = null;
                }

                // Clearing these locals does not affect the table already returned, because the
                // return value was evaluated before finally ran.
                resultTable = null;
                dsRow = null;
            }
        }

        /// <summary>
        /// Does nothing when no service instance exists for the site's instance URL; otherwise it
        /// refreshes the instance, regenerates the management SmartObjects and republishes them as
        /// system SmartObjects.
        /// </summary>
        internal void ManageSharePointManagementSmartObjects(string siteUrl)
        {
            SiteUrlManager siteURLManager = null;

            string sharepointserviceinstancename = string.Empty;
            SharePointService service = null;

            // The server object is created up front, but its connection is opened only when the
            // instance exists.
            SmartObjectManagementServer server = new SmartObjectManagementServer();

            Dictionary<string, string> serviceInstanceConfigMethod = new Dictionary<string, string>();

            var identity = Thread.CurrentPrincipal;

            try
            {
                siteURLManager = new SiteUrlManager(siteUrl);
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                    service = new SharePointService(SharePointService.SharePointServiceTypeId, _hostServerConnectionString, _serviceAssembly.ServiceInstanceGuid, _serviceAssembly.ServiceTypeGuid, _serviceAssembly.ServiceInstanceXml, _serviceAssembly.ServiceTypeXml);

                    sharepointserviceinstancename = ConfigHelper.GenerateInstanceSystemName(siteURLManager.InstanceSiteUrl);
                    Guid serviceinstaceguid = service.GetServiceInstanceGuid(sharepointserviceinstancename);

                    if (serviceinstaceguid != Guid.Empty)
                    {
                        server.CreateConnection();
                        server.Connection.Open(_hostServerConnectionString);
                        using (server.Connection)
                        {
                            //build synchronize smartobjects
                            List<string> ServiceObjectList = new List<string>() {
                                        ConfigHelper.GenerateServiceObjectSystemName("Management K2Application"),
                                        ConfigHelper.GenerateServiceObjectSystemName("Management Event"),
                                        ConfigHelper.GenerateServiceObjectSystemName("Management Group"),
                                        ConfigHelper.GenerateServiceObjectSystemName("Management Library"),
                                        ConfigHelper.GenerateServiceObjectSystemName("Management List"),
                                        ConfigHelper.GenerateServiceObjectSystemName("Management ListTemplate"),
                                        ConfigHelper.GenerateServiceObjectSystemName("Management RecycleBin"),
                                        ConfigHelper.GenerateServiceObjectSystemName("Management Role"),
                                        ConfigHelper.GenerateServiceObjectSystemName("Management Site"),
                                        ConfigHelper.GenerateServiceObjectSystemName("Management SiteTemplate"),
                                        ConfigHelper.GenerateServiceObjectSystemName("Management User") };

                            // The SmartObject names are derived from the instance URL and the
                            // eleven service object names, and they form the set to republish.
                            List<string> ServiceObjectsToSync = new List<string>();

                            //System objects
                            foreach (string serviceobject in ServiceObjectList)
                            {
                                ServiceObjectsToSync.Add(ConfigHelper.GenerateSmartObjectSystemName(siteURLManager.InstanceSiteUrl, serviceobject));
                            }

                            var systemSmartObjects = server.GetSmartObjects(ServiceObjectsToSync.ToArray()).SmartObjects;

                            //update the root object, this will include details to produce the new objects
                            string K2AppSOName = ConfigHelper.GenerateSmartObjectSystemName(siteURLManager.InstanceSiteUrl, ConfigHelper.GenerateServiceObjectSystemName("Management K2Application"));
                            string serviceObjectXML = GetManagementServiceObjectXMLforRefresh();

                            // Refreshing with the management XML updates the instance's service
                            // objects, and this must run before generation so that the new objects
                            // exist.
                            server.RefreshServiceInstanceObject(serviceinstaceguid, serviceObjectXML);

                            // SiteCollection and Taxonomy are added only after the refresh, so
                            // they are generated, but they join the publish set only if generation
                            // actually produced them.
                            ServiceObjectList.Add(ConfigHelper.GenerateServiceObjectSystemName("Management SiteCollection"));
                            ServiceObjectList.Add(ConfigHelper.GenerateServiceObjectSystemName("Management Taxonomy"));

                            server.GenerateSmartObjects(serviceinstaceguid, true, true, true, ServiceObjectList.ToArray());

                            SmartObjectDefinitionsPublish publish = new SmartObjectDefinitionsPublish();

                            //publish Admin siteCollection SmartObject
                            string siteCollection_SOName = ConfigHelper.GenerateSmartObjectSystemName(siteURLManager.InstanceSiteUrl, ConfigHelper.GenerateServiceObjectSystemName("Management SiteCollection"));
                            // The count check keeps a name that was not generated out of the
                            // publish set.
                            if (server.GetSmartObjects(siteCollection_SOName).SmartObjects.Count > 0)
                                ServiceObjectsToSync.Add(siteCollection_SOName);

                            string taxonomy_SOName = ConfigHelper.GenerateSmartObjectSystemName(siteURLManager.InstanceSiteUrl, ConfigHelper.GenerateServiceObjectSystemName("Management Taxonomy"));
                            if (server.GetSmartObjects(taxonomy_SOName).SmartObjects.Count > 0)
                                ServiceObjectsToSync.Add(taxonomy_SOName);

                            //publish the SmartObjects
                            foreach (string smartObject in ServiceObjectsToSync)
                            {
                                SmartObjectDefinition smartObjectDef;
                                // XElement.Parse throws on malformed definition XML, which aborts
                                // the whole publish; definitions that TryAddSmartObjectType
                                // rejects are skipped.
                                if (TryAddSmartObjectType(XElement.Parse(server.GetSmartObjectDefinition(smartObject)), "system", out smartObjectDef))
                                {
                                    publish.SmartObjects.Add(smartObjectDef);
                                }
                            }
                            // Publishing is skipped when no definition was accepted.
                            if (publish.SmartObjects.Count > 0)
                                server.PublishSmartObjects(publish.ToPublishXml());
                        }
                    }
                }
            }
            finally
            {
                if (service != null)
                    service.Dispose();
                if (identity != null)
                {
                    Thread.CurrentPrincipal = identity;
                    identity = null;
                }
            }
        }

        /// <summary>
        /// Checks permissions, optionally deactivates the site, then removes the app through the
        /// SharePoint management SmartObject for the site.
        /// </summary>
        private void RemoveK2App(string siteUrl, string subSiteRelativeUrl, bool deactivateSite = true, bool ActivationInProgress = false)
        {
            Uri urlToCheck;
            if (string.IsNullOrEmpty(subSiteRelativeUrl))
            {
                urlToCheck = (new Uri(siteUrl));
            }
            else
            {
                urlToCheck = (new Uri(new Uri(siteUrl), subSiteRelativeUrl));
            }

            // The permission check is skipped while activation is running.
            if (!ActivationInProgress)
            {
                CheckUserHasApproveItemsPermissions(urlToCheck.AbsoluteUri);
            }

            // Deactivation runs before app removal, and both calls target the same management
            // SmartObject.
            if (deactivateSite)
            {
                Dictionary<string, string> inputParamsDeactSite = new Dictionary<string, string>();

                inputParamsDeactSite["K2_Int_SubSiteRelativeUrl"] = subSiteRelativeUrl;

                ExecuteSmartObjectReadMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(siteUrl, ManagmentSmartObjectType.SharePoint), "DeactivateSite", inputParamsDeactSite);
            }

            Dictionary<string, string> inputParamsRemoveApp = new Dictionary<string, string>();

            inputParamsRemoveApp["K2_Int_SubSiteRelativeUrl"] = subSiteRelativeUrl;
            // The product ID comes from the app settings, so the app removed is the one configured
            // there.
            inputParamsRemoveApp["AppProductId"] = GetAppSetting("SharePointAppProductId");

            ExecuteSmartObjectReadMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(siteUrl, ManagmentSmartObjectType.SharePoint), "RemoveApp", inputParamsRemoveApp, false);
        }
    }
}
