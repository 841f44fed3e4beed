/*
 * Service-instance operations that remove SharePoint event registrations and workflow links,
 * report whether a list or site is set up for Office 365 webhooks, and write OAuth resource
 * settings for SharePoint sites. Most methods read their inputs from the first service object's
 * properties. They run their SmartObject or OAuth calls inside a block that temporarily reverts to
 * the process identity, then restore the caller's thread principal in a finally block. Failures
 * usually become a message string passed to GetResultTable, or an error row. The resource methods
 * instead let exceptions reach the caller and return a one-row table naming the resource.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.OAuth;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Caching;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        /// <summary>
        /// Removes event registrations for one list, choosing a path from the list's stored
        /// service-instance row. If the host-server feature flag and the instance's Office 365
        /// value are both true, it may delete the webhook subscription and then updates the
        /// schedule info. Otherwise it asks the site's management SmartObject to remove the listed
        /// receiver types. The ListId Guid and RemoveAllWebhookEvents bool are parsed before the
        /// try, so malformed values throw to the caller rather than becoming a result message.
        /// </summary>
        internal DataTable RemoveSharePointEvents(ServiceInstance Service)
        {
            var resultStr = "";
            SiteUrlManager siteUrlManager =
                _dataService.GetSiteUrlManager(Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString());
            var remoteReceiverTypes = Service.ServiceObjects[0].Properties["RemoteReceiverTypes"].Value.ToString();
            var listId = new Guid(Service.ServiceObjects[0].Properties["ListId"].Value.ToString());
            Service.ServiceObjects[0].Properties["RemoteEventReceiverURL"].Value.ToString();
            // RemoveAllWebhookEvents is optional: a null value leaves this false, and any other
            // value must parse as a bool.
            var removeAllEvents = false;
            if (Service.ServiceObjects[0].Properties["RemoveAllWebhookEvents"].Value != null)
            {
                removeAllEvents = bool.Parse(Service.ServiceObjects[0].Properties["RemoveAllWebhookEvents"].Value.ToString());
            }

            DataTable sharepointServiceInstance;

            // The caller's principal is saved here so the finally block can put it back after the
            // impersonation block replaces it.
            var principal = System.Threading.Thread.CurrentPrincipal;
            try
            {
                // Impersonating the zero token reverts the thread to the process's own Windows
                // identity until the context is disposed. The next line makes
                // Thread.CurrentPrincipal match that identity.
                using (WindowsImpersonationContext impersonationContext = WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    var office = false;
                    var subscriptionId = Guid.Empty;
                    sharepointServiceInstance = _dataService.GetSharepointServiceInstance(listId);
                    // Only the first row is read. If the lookup returns no rows, the indexer
                    // throws, and the general catch below turns that into the result message.
                    var siId = new Guid(sharepointServiceInstance.Rows[0]["ServiceInstance"].ToString());
                    subscriptionId = new Guid(sharepointServiceInstance.Rows[0]["subscriptionId"].ToString());
                    var isOnlineBetaActivated = bool.Parse(sharepointServiceInstance.Rows[0]["hostServerFeature"].ToString());
                    office = _dataService.GetOffice365Value(siId);
                    if (isOnlineBetaActivated && office)
                    {
                        // The subscription is deleted only when removal of all webhook events was
                        // requested and a subscription id is stored. The schedule update that
                        // follows runs on this branch either way.
                        if (removeAllEvents && subscriptionId != Guid.Empty)
                        {
                            try
                            {
                                // The event processor is fetched by name from the hosted services
                                // and cast; a different service type would throw
                                // InvalidCastException here.
                                var eventProcessor =
                                    (IEventProcessor)_serviceMarshalling.GetHostedService("SourceCode.Hosting.Server.Services.EventProcessor");

                                eventProcessor.DeleteListSubscription(listId);
                            }
                            catch (Exception ex)
                            {
                                // The error is logged and rethrown. The outer general catch then
                                // records its message in the result.
                                _logger.LogErrorMessage("Execute.ActivateSiteCollection", ex.Message + ex.StackTrace);
                                throw ex;
                            }
                        }   
                        _execute._dataService.UpdateProcessScheduleInfo(subscriptionId);
                    }
                    else //Office365 Onpremise or Office365 Beta off
                    {
                        Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                        
                        // A null sub-site relative URL is sent as an empty string. The final true
                        // argument is passed through to ExecuteSmartObjectReadMethod unchanged.
                        _dataService.ExecuteSmartObjectReadMethod(
                          ConfigHelper.GenerateManagmentSmartObjectSystemName(siteUrlManager.InstanceSiteUrl,
                            ManagmentSmartObjectType.Management), "RemoveSpecificEvents",
                          new Dictionary<string, string>
                          {
                            { "K2_Int_SubSiteRelativeUrl", siteUrlManager.SubSiteRelativeUrl ?? string.Empty },
                            { "ListId", listId.ToString() },
                            { "RemoteReceiverTypes", remoteReceiverTypes }
                          }, true);
                    }
                }

            }
            catch (SmartObjectException smoEx)
            {
                // SmartObject failures are formatted by GetSmoException. Other exceptions
                // contribute their message plus the inner exception's message, joined by ", ". The
                // accumulated string, empty if nothing failed, goes to GetResultTable.
                resultStr += GetSmoException(smoEx);
            }
            catch (Exception ex)
            {
                resultStr += ex.Message + (ex.InnerException != null ? ", " + ex.InnerException.Message : string.Empty);
            }
            finally
            {
                // Restoring the saved principal in finally keeps the process identity from leaking
                // onto the thread after an error.
                if (principal != null)
                {
                    Thread.CurrentPrincipal = principal;
                    principal = null;
                }
            }
            return GetResultTable(resultStr);
        }

        internal bool IsOffice365(string siteUrl)
        {
            try
            {
                List<string> domains = GetAppSetting("SharePointOnlineDomain", true).ToString().Split(",".ToCharArray()).ToList();
                bool result = false;
                foreach (var domain in domains)
                {
                    result = siteUrl.Contains(domain);
                    if (result)
                        break;
                }
                return result;
            }
            catch
            {
                return siteUrl.Contains("sharepoint.com");
            }
        }

        /// <summary>
        /// Delegates the Office check for a list to the data service under the process identity. A
        /// SmartObject error becomes a one-row table with k2_Int_Result "Error" and the message.
        /// Any other error goes to FormatAndLogException. A null ListId makes the Guid constructor
        /// throw before the try, so that case reaches the caller directly.
        /// </summary>
        internal DataTable CheckIfWorkflowIsOffice(ServiceInstance Service)
        {
            string resultStr = "";
            Guid listId = new Guid(Service.ServiceObjects[0].Properties["ListId"].Value?.ToString());
            try
            {
                using (WindowsImpersonationContext impersonationContext = WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // Guid.Empty is rejected by throwing inside the try, so it ends up in the
                    // general catch and its formatted result.
                    if (listId != Guid.Empty)
                    {
                        return _dataService.CheckIfWorkflowIsOffice(listId);
                    }
                    else
                    {

                        throw new ArgumentNullException("List Id is not valid");
                    }
                }
            }
            catch (SmartObjectException smoEx)
            {
                resultStr = GetSmoException(smoEx);
                // The table uses the invariant culture and two string columns, matching the shape
                // other callers of this error path expect.
                DataTable resultTable = new DataTable()
                {
                    Locale = CultureInfo.InvariantCulture,
                    Columns =
                    {
                        {"k2_Int_Result", typeof (string)},
                        {"Error", typeof (string)}
                    }
                };

                DataRow resultRow = resultTable.NewRow();
                resultRow["k2_Int_Result"] = "Error";
                resultRow["Error"] = resultStr;
                resultTable.Rows.Add(resultRow);

                return resultTable;
            }
            catch (Exception ex)
            {
                string methodNameStr = "Check If Workflow Is Office";

                return FormatAndLogException(ex, methodNameStr, "");
            }
        }

        /// <summary>
        /// Site-level form of the Office check. It resolves the instance site URL through the site
        /// URL manager and always asks about the "Webhooks" setting. Error handling matches
        /// CheckIfWorkflowIsOffice.
        /// </summary>
        internal DataTable CheckIfWorkflowIsOfficeSiteURL(ServiceInstance Service)
        {
            string resultStr = "";
            SiteUrlManager siteUrlManager = this._dataService.GetSiteUrlManager(Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString());
            try
            {
                using (WindowsImpersonationContext impersonationContext = WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // A blank or whitespace instance URL is refused by throwing inside the try, so
                    // the general catch formats it.
                    if (!string.IsNullOrWhiteSpace(siteUrlManager.InstanceSiteUrl))
                    {
                        return _dataService.CheckIfWorkflowIsOfficeSiteURL(siteUrlManager.InstanceSiteUrl, "Webhooks");
                    }
                    else
                    {

                        throw new ArgumentNullException("SiteURL is not valid");
                    }
                }
            }
            catch (SmartObjectException smoEx)
            {
                resultStr = GetSmoException(smoEx);
                DataTable resultTable = new DataTable()
                {
                    Locale = CultureInfo.InvariantCulture,
                    Columns =
                    {
                        {"k2_Int_Result", typeof (string)},
                        {"Error", typeof (string)}
                    }
                };

                DataRow resultRow = resultTable.NewRow();
                resultRow["k2_Int_Result"] = "Error";
                resultRow["Error"] = resultStr;
                resultTable.Rows.Add(resultRow);

                return resultTable;
            }
            catch (Exception ex)
            {
                string methodNameStr = "Check If Workflow Is Office With SiteURL";

                return FormatAndLogException(ex, methodNameStr, "");
            }
        }

        /// <summary>
        /// Removes dynamic workflow links for one list and unregisters the related events. The
        /// stored procedure call and the URL and Guid parsing happen before the try and outside the
        /// impersonation block, so their exceptions reach the caller. The SharePoint and management
        /// removals that follow run as the process identity.
        /// </summary>
        internal DataTable RemoveSharePointDynamicWorkflowLinking(ServiceInstance Service)
        {
            string resultStr = "";
            Uri siteUrl = new Uri(Service?.ServiceObjects[0]?.Properties["SiteURL"]?.Value?.ToString());
            Guid listId = new Guid(Service?.ServiceObjects[0]?.Properties["ListId"]?.Value?.ToString());

            DataTable removeRequired = ProcessSprocProcessDeleteSharePointDynamicLinking(siteUrl, listId);

            var principal = System.Threading.Thread.CurrentPrincipal;

            try
            {
                using (WindowsImpersonationContext impersonationContext = WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    // Groups the rows by (SiteURL, list id) and joins each group's events with
                    // ";". Tuple keys compare by value. For example, rows (siteA, Added), (siteA,
                    // Updated), (siteB, Deleted) give siteA to "Added;Updated" and siteB to
                    // "Deleted", so each site is handled once.
                    Dictionary<Tuple<string, string>, string> eventsToRemove = new Dictionary<Tuple<string, string>, string>();

                    foreach (DataRow dr in removeRequired.Rows)
                    {
                        var tupKey = Tuple.Create(dr["SiteURL"].ToString(), listId.ToString());
                        if (eventsToRemove.ContainsKey(tupKey))
                        {
                            eventsToRemove[tupKey] += ";" + dr["Event"].ToString();
                        }
                        else
                        {
                            eventsToRemove.Add(tupKey, dr["Event"].ToString());
                        }
                    }

                    String siteRelativeUrl;

                    // For each site, the relative URL is looked up first because the management
                    // removal needs it. The events are then removed through the SharePoint helper
                    // SmartObject and after that through the site's management SmartObject. An
                    // exception stops the loop, so later sites are not processed.
                    foreach (var item in eventsToRemove.Keys)
                    {
                        siteRelativeUrl = CallSmoSharePointIntegrationWorkflowHelperMethods_GetSiteRelativeUrlForSite(item.Item1);
                        CallSmoSharePointIntegrationWorkflowHelperMethods_RemoveSharepointEvents(item.Item1, item.Item2, eventsToRemove[item]);

                        var modelName = BuildSmoSysNameManagementEvent(item.Item1);
                        CallSmoManagementEvent_RemoveSpecificEvents(modelName, siteRelativeUrl, item.Item2, eventsToRemove[item]);

                    }
                }
            }
            catch (SmartObjectException smoEx)
            {
                resultStr += GetSmoException(smoEx);
            }
            catch (Exception ex)
            {
                resultStr += ex.Message + (ex.InnerException != null ? ", " + ex.InnerException.Message : string.Empty);
            }
            finally
            {
                // The principal is restored on every path, including when a removal fails part-way
                // through the loop.
                removeRequired = null;
                if (principal != null)
                {
                    Thread.CurrentPrincipal = principal;
                    principal = null;
                }
            }
            return GetResultTable(resultStr);
        }

        /// <summary>
        /// Removes all events for a site through its management SmartObject after checking that the
        /// caller may approve items. That check runs before the try, so its failure reaches the
        /// caller instead of becoming a result message.
        /// </summary>
        internal DataTable RemoveAllSharePointEvents(ServiceInstance Service)
        {
            string resultStr = "";
            string siteUrl = Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString();
            CheckUserHasApproveItemsPermissions(siteUrl); // Only approvers are allowed to execute this

            SiteUrlManager siteUrlManager = new SiteUrlManager(siteUrl);

            // Every parameter of the integration-settings GetList call is listed, and only SiteURL
            // carries a value.
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("Id", null);
            param.Add("SiteURL", siteUrl);
            param.Add("ListId", null);
            param.Add("ListDisplayName", null);
            param.Add("CreateStartForm", null);
            param.Add("StartFormURL", null);
            param.Add("CreateEditForm", null);
            param.Add("EditFormURL", null);
            param.Add("CreateDisplayForm", null);
            param.Add("DisplayFormURL", null);
            param.Add("CreateSmartObjects", null);
            param.Add("CreateForms", null);
            param.Add("CreateWorkflows", null);
            param.Add("FormSubmitted", null);
            param.Add("FormForSubmit", null);
            param.Add("EventOccured", null);
            param.Add("Manual", null);
            param.Add("SmartObjectName", null);
            param.Add("CategoryId", null);
            param.Add("DocumentLibrary", null);
            param.Add("FormResetVersion", null);

            try
            {
                var result = ExecuteSmartObjectListMethod("SharePointIntegrationSetting_SharePoint_Integration", "GetList", param, false, null);

                // RemoveAllEventsForSite is issued once per returned setting row. Its arguments
                // come from siteUrlManager, not from the row, so a result with no rows triggers no
                // removal.
                foreach (DataRow dr in result.Rows)
                {
                    var subSiteRelativeUrl = siteUrlManager.SubSiteRelativeUrl;

                    // Unlike the other methods here, this runs without the impersonation block,
                    // under whatever identity the thread already has.
                    this.ExecuteSmartObjectReadMethod(
                      ConfigHelper.GenerateManagmentSmartObjectSystemName(siteUrlManager.InstanceSiteUrl,
                        ManagmentSmartObjectType.Management), "RemoveAllEventsForSite",
                      new Dictionary<string, string>
                      {
                                { "K2_Int_SubSiteRelativeUrl", subSiteRelativeUrl }
                      }, false);
                }

            }
            catch (SmartObjectException smoEx)
            {
                resultStr += GetSmoException(smoEx);
            }
            catch (Exception ex)
            {
                resultStr += ex.Message + (ex.InnerException != null ? ", " + ex.InnerException.Message : string.Empty);
            }

            return GetResultTable(resultStr);
        }

        /// <summary>
        /// Wraps the four-argument RemoveK2App overload, passing the instance site URL and sub-site
        /// relative URL taken from SiteURL. Any exception becomes the result message.
        /// </summary>
        internal DataTable RemoveK2App(ServiceInstance Service)
        {
            SiteUrlManager siteUrlManager = new SiteUrlManager(Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString());
            string resultStr = "";
            try
            {
                RemoveK2App(siteUrlManager.InstanceSiteUrl, siteUrlManager.SubSiteRelativeUrl, true, false);
            }
            catch (SmartObjectException smoEx)
            {
                resultStr = GetSmoException(smoEx);
            }
            catch (Exception ex)
            {
                resultStr = ex.Message + (ex.InnerException != null ? ", " + ex.InnerException.Message : string.Empty);
            }
            return GetResultTable(resultStr);
        }

        /// <summary>
        /// Saves the site's root URL and relative URL as general settings, then ensures the OAuth
        /// resource for the root URL and realm. It returns one row with the resource's name, type
        /// and id. There is no catch, so errors reach the caller.
        /// </summary>
        internal DataTable ManageSPResource(ServiceInstance Service)
        {
            DataTable resultTable = new DataTable("resultTable");
            DataRow resultRow = null;
            try
            {

                string strSiteUrl = Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString().ToLower();
                string strRootSiteUrl = Service.ServiceObjects[0].Properties["k2_Int_Root_Site_Url"].Value.ToString().TrimStart('/').TrimEnd('/').ToLower();

                ManageGeneralSettings(strSiteUrl, string.Empty, "RootSiteUrl", strRootSiteUrl, SettingSyncType.UPDATE, true);
                string strSiteRelativeUrl = Service.ServiceObjects[0].Properties["k2_Int_Site_Relative_Url"].Value.ToString().ToLower();
                ManageGeneralSettings(strSiteUrl, string.Empty, "SiteRelativeUrl", strSiteRelativeUrl, SettingSyncType.UPDATE, true);

                resultTable.Locale = CultureInfo.InvariantCulture;
                resultTable.Columns.Add("k2_Int_Resource_Name", typeof(string));
                resultTable.Columns.Add("k2_Int_Resource_Type", typeof(string));
                resultTable.Columns.Add("k2_Int_Resource_Guid", typeof(Guid));
                string strK2AppSiteUrl = Service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value.ToString();
                // The realm passed to EnsureSPResource comes from GetSPSiteInfo for the same
                // trimmed root URL.
                OAuthResource resource = EnsureSPResource(strK2AppSiteUrl, strRootSiteUrl, ConfigHelper.GetSPSiteInfo(strRootSiteUrl).RealmGuid);
                resultRow = resultTable.NewRow();
                resultRow["k2_Int_Resource_Name"] = resource.ResourceName;
                resultRow["k2_Int_Resource_Type"] = resource.ResourceType;
                resultRow["k2_Int_Resource_Guid"] = resource.ResourceID;
                resultTable.Rows.Add(resultRow);
                return resultTable;
            }
            finally
            {
                // Clearing the locals does not affect the returned table, because the return value
                // was evaluated before the finally block ran.
                resultTable = null; resultRow = null;
            }
        }

        /// <summary>
        /// Creates or updates the server-to-server OAuth resource for a SharePoint site and writes
        /// each of its values. The resource name is derived from the site's realm, and the type
        /// comes from the SharePointS2SResourceType setting. The general settings are written
        /// before impersonation. The OAuth writes then run as the process identity on a connection
        /// opened with the host server connection string.
        /// </summary>
        internal DataTable ManageSPS2SResource(ServiceInstance Service)
        {
            string strSiteUrl = string.Empty;
            string strSiteRelativeUrl = string.Empty;
            string strRootSiteUrl = string.Empty;
            OAuthManagement oAuthManagement = new OAuthManagement();
            var principal = System.Threading.Thread.CurrentPrincipal;
            DataTable resultTable = new DataTable("resultTable");
            DataRow resultRow = null;
            try
            {
                strSiteUrl = Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString().ToLower();
                strSiteRelativeUrl = Service.ServiceObjects[0].Properties["k2_Int_Site_Relative_Url"].Value.ToString().ToLower();
                strRootSiteUrl = Service.ServiceObjects[0].Properties["k2_Int_Root_Site_Url"].Value.ToString().TrimStart('/').TrimEnd('/').ToLower();
                Uri uri = new Uri(strRootSiteUrl);

                string resourceNamePropertyValue = ConfigHelper.GenerateOAuthResourceNameWithRealmGuid(ConfigHelper.GetSPSiteInfo(uri.AbsoluteUri).RealmGuid);


                Guid resourceId = Guid.Empty;
                string resourceType = GetAppSetting("SharePointS2SResourceType", false);


                ManageGeneralSettings(strSiteUrl, string.Empty, "RootSiteUrl", strRootSiteUrl, SettingSyncType.UPDATE, true);
                ManageGeneralSettings(strSiteUrl, string.Empty, "SiteRelativeUrl", strSiteRelativeUrl, SettingSyncType.UPDATE, true);
                using (WindowsImpersonationContext impersonationContext = WindowsIdentity.Impersonate(System.IntPtr.Zero))
                {
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    // The connection must be created and opened before the using block, which
                    // disposes it when the values have been written.
                    oAuthManagement.CreateConnection();
                    oAuthManagement.Connection.Open(_hostServerConnectionString);

                    using (oAuthManagement.Connection)
                    {
                        // The resource is managed first because every value write below needs the
                        // id it returns.
                        resourceId = ManageOAuthResource(oAuthManagement, resourceNamePropertyValue, resourceType, string.Empty, string.Empty, false);
                        ManageOAuthResourceValue(oAuthManagement, resourceNamePropertyValue, resourceId, resourceType, "application_level_delegation", string.Empty, "false", string.Empty);
                        ManageOAuthResourceValue(oAuthManagement, resourceNamePropertyValue, resourceId, resourceType, "client_id", string.Empty, GetAppSetting("SharePointClientId", false), string.Empty);

                        // issuer_id is written only when the resource type defines that parameter,
                        // and it copies the parameter's authorization, token and refresh defaults.
                        OAuthResourceTypeParameter parameter = oAuthManagement.GetOAuthResourceTypeParameter(resourceType, "issuer_id");
                        if (parameter != null)
                        {
                            ManageOAuthResourceValue(oAuthManagement, resourceNamePropertyValue, resourceId, resourceType, "issuer_id", parameter.AuthorizationDefaultValue, parameter.TokenDefaultValue, parameter.RefreshDefaultValue);
                            parameter = null;
                        }

                        // The name-id and name-id-issuer claim properties are required: a null
                        // value makes ToString throw. The UPN claim is optional and is written as
                        // an empty string when absent.
                        ManageOAuthResourceValue(oAuthManagement, resourceNamePropertyValue, resourceId, resourceType, "k2_static_claim_nameid", string.Empty, Service.ServiceObjects[0].Properties["k2_Int_Static_Claim_Name_Id"].Value.ToString(), string.Empty);
                        ManageOAuthResourceValue(oAuthManagement, resourceNamePropertyValue, resourceId, resourceType, "k2_static_claim_nii", string.Empty, Service.ServiceObjects[0].Properties["k2_Int_Static_Claim_Name_Id_Issuer"].Value.ToString(), string.Empty);
                        string staticClaimUpn = string.Empty;
                        if (Service.ServiceObjects[0].Properties["k2_Int_Static_Claim_Upn"].Value != null) { staticClaimUpn = Service.ServiceObjects[0].Properties["k2_Int_Static_Claim_Upn"].Value.ToString(); }
                        ManageOAuthResourceValue(oAuthManagement, resourceNamePropertyValue, resourceId, resourceType, "k2_static_claim_upn", string.Empty, staticClaimUpn, string.Empty);

                        string sharepointPid = GetAppSetting("SharePointPID", false);
                        ManageOAuthResourceValue(oAuthManagement, resourceNamePropertyValue, resourceId, resourceType, "sharepoint_pid", string.Empty, sharepointPid, string.Empty);
                        // The realm is looked up a second time here and stored as the
                        // sharepoint_site_realm value.
                        ManageOAuthResourceValue(oAuthManagement, resourceNamePropertyValue, resourceId, resourceType, "sharepoint_site_realm", string.Empty, ConfigHelper.GetSPSiteInfo(uri.AbsoluteUri).RealmGuid, string.Empty);
                        ManageOAuthResourceValue(oAuthManagement, resourceNamePropertyValue, resourceId, resourceType, "sharepoint_uri", string.Empty, uri.AbsoluteUri, string.Empty);
                        ManageOAuthResourceValue(oAuthManagement, resourceNamePropertyValue, resourceId, resourceType, "trusted_for_delegation", string.Empty, "true", string.Empty);
                        ManageOAuthResourceValue(oAuthManagement, resourceNamePropertyValue, resourceId, resourceType, "trusted_for_impersonation_claim_type", string.Empty, "trustedfordelegation", string.Empty);
                    }
                }

                resultTable.Locale = CultureInfo.InvariantCulture;
                resultTable.Columns.Add("k2_Int_Resource_Name", typeof(string));
                resultTable.Columns.Add("k2_Int_Resource_Type", typeof(string));
                resultTable.Columns.Add("k2_Int_Resource_Guid", typeof(Guid));
                resultRow = resultTable.NewRow();
                resultRow["k2_Int_Resource_Name"] = resourceNamePropertyValue;
                resultRow["k2_Int_Resource_Type"] = resourceType;
                resultRow["k2_Int_Resource_Guid"] = resourceId;
                resultTable.Rows.Add(resultRow);
                return resultTable;
            }
            finally
            {
                // On every path, the original principal is restored and the locals are cleared.
                // The connection has already been disposed by its using block if it was opened.
                oAuthManagement = null;
                if (principal != null)
                {
                    Thread.CurrentPrincipal = principal;
                    principal = null;
                }
                resultTable = null; resultRow = null;
            }
        }

        /// <summary>
        /// Same flow as ManageSPS2SResource, with two differences: the resource name comes from
        /// GenerateSPUPResourceNameWithRealmGuid, and client_id comes from the
        /// SharePointUserProviderClientId setting. The resource type setting is the same one.
        /// </summary>
        internal DataTable ManageSPUPS2SResource(ServiceInstance Service)
        {
            string strSiteUrl = string.Empty;
            string strSiteRelativeUrl = string.Empty;
            string strRootSiteUrl = string.Empty;
            OAuthManagement oAuthManagement = new OAuthManagement();
            var principal = System.Threading.Thread.CurrentPrincipal;
            DataTable resultTable = new DataTable("resultTable");
            DataRow resultRow = null;
            try
            {
                strSiteUrl = Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString().ToLower();
                strSiteRelativeUrl = Service.ServiceObjects[0].Properties["k2_Int_Site_Relative_Url"].Value.ToString().ToLower();
                strRootSiteUrl = Service.ServiceObjects[0].Properties["k2_Int_Root_Site_Url"].Value.ToString().TrimStart('/').TrimEnd('/').ToLower();
                Uri uri = new Uri(strRootSiteUrl);
                // The realm found here determines the resource name, so a site in another realm
                // gets a separate resource.
                string resourceNamePropertyValue = ConfigHelper.GenerateSPUPResourceNameWithRealmGuid(ConfigHelper.GetSPSiteInfo(uri.AbsoluteUri).RealmGuid);

                Guid resourceId = Guid.Empty;
                string resourceType = GetAppSetting("SharePointS2SResourceType", false);


                ManageGeneralSettings(strSiteUrl, string.Empty, "RootSiteUrl", strRootSiteUrl, SettingSyncType.UPDATE, true);
                ManageGeneralSettings(strSiteUrl, string.Empty, "SiteRelativeUrl", strSiteRelativeUrl, SettingSyncType.UPDATE, true);
                using (WindowsImpersonationContext impersonationContext = WindowsIdentity.Impersonate(System.IntPtr.Zero))
                {
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    oAuthManagement.CreateConnection();
                    oAuthManagement.Connection.Open(_hostServerConnectionString);

                    using (oAuthManagement.Connection)
                    {
                        // The values below are written in the same order and with the same rules
                        // as in ManageSPS2SResource, including the conditional issuer_id and the
                        // optional UPN claim.
                        resourceId = ManageOAuthResource(oAuthManagement, resourceNamePropertyValue, resourceType, string.Empty, string.Empty, false);
                        ManageOAuthResourceValue(oAuthManagement, resourceNamePropertyValue, resourceId, resourceType, "application_level_delegation", string.Empty, "false", string.Empty);
                        ManageOAuthResourceValue(oAuthManagement, resourceNamePropertyValue, resourceId, resourceType, "client_id", string.Empty, GetAppSetting("SharePointUserProviderClientId", false), string.Empty);

                        OAuthResourceTypeParameter parameter = oAuthManagement.GetOAuthResourceTypeParameter(resourceType, "issuer_id");
                        if (parameter != null)
                        {
                            ManageOAuthResourceValue(oAuthManagement, resourceNamePropertyValue, resourceId, resourceType, "issuer_id", parameter.AuthorizationDefaultValue, parameter.TokenDefaultValue, parameter.RefreshDefaultValue);
                            parameter = null;
                        }

                        ManageOAuthResourceValue(oAuthManagement, resourceNamePropertyValue, resourceId, resourceType, "k2_static_claim_nameid", string.Empty, Service.ServiceObjects[0].Properties["k2_Int_Static_Claim_Name_Id"].Value.ToString(), string.Empty);
                        ManageOAuthResourceValue(oAuthManagement, resourceNamePropertyValue, resourceId, resourceType, "k2_static_claim_nii", string.Empty, Service.ServiceObjects[0].Properties["k2_Int_Static_Claim_Name_Id_Issuer"].Value.ToString(), string.Empty);
                        string staticClaimUpn = string.Empty;
                        if (Service.ServiceObjects[0].Properties["k2_Int_Static_Claim_Upn"].Value != null) { staticClaimUpn = Service.ServiceObjects[0].Properties["k2_Int_Static_Claim_Upn"].Value.ToString(); }
                        ManageOAuthResourceValue(oAuthManagement, resourceNamePropertyValue, resourceId, resourceType, "k2_static_claim_upn", string.Empty, staticClaimUpn, string.Empty);

                        string sharepointPid = GetAppSetting("SharePointPID", false);
                        ManageOAuthResourceValue(oAuthManagement, resourceNamePropertyValue, resourceId, resourceType, "sharepoint_pid", string.Empty, sharepointPid, string.Empty);
                        ManageOAuthResourceValue(oAuthManagement, resourceNamePropertyValue, resourceId, resourceType, "sharepoint_site_realm", string.Empty, ConfigHelper.GetSPSiteInfo(uri.AbsoluteUri).RealmGuid, string.Empty);
                        ManageOAuthResourceValue(oAuthManagement, resourceNamePropertyValue, resourceId, resourceType, "sharepoint_uri", string.Empty, uri.AbsoluteUri, string.Empty);

                        ManageOAuthResourceValue(oAuthManagement, resourceNamePropertyValue, resourceId, resourceType, "trusted_for_delegation", string.Empty, "true", string.Empty);
                        ManageOAuthResourceValue(oAuthManagement, resourceNamePropertyValue, resourceId, resourceType, "trusted_for_impersonation_claim_type", string.Empty, "trustedfordelegation", string.Empty);
                    }
                }

                resultTable.Locale = CultureInfo.InvariantCulture;
                resultTable.Columns.Add("k2_Int_Resource_Name", typeof(string));
                resultTable.Columns.Add("k2_Int_Resource_Type", typeof(string));
                resultTable.Columns.Add("k2_Int_Resource_Guid", typeof(Guid));
                resultRow = resultTable.NewRow();
                resultRow["k2_Int_Resource_Name"] = resourceNamePropertyValue;
                resultRow["k2_Int_Resource_Type"] = resourceType;
                resultRow["k2_Int_Resource_Guid"] = resourceId;
                resultTable.Rows.Add(resultRow);
                return resultTable;
            }
            finally
            {
                // The principal saved at entry is put back even when opening the connection or
                // writing a value throws.
                oAuthManagement = null;
                if (principal != null)
                {
                    Thread.CurrentPrincipal = principal;
                    principal = null;
                }

                resultTable = null; resultRow = null;
            }
        }
    }
}
