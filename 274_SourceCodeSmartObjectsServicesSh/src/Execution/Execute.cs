/*
 * Exposes service broker operations that each read input values from the first service object of a
 * ServiceInstance, check them, and return a DataTable. Most of the methods get an OAuth token for
 * the site through _dataService.GetAuthToken and hand the inputs and token to one IDataService
 * method. Exceptions raised inside their try blocks are turned into a returned table by
 * FormatAndLogException instead of being rethrown, while failures before the try propagate to the
 * caller. Other methods check whether a site is on-premises or online, look up a user's claims
 * through the SharePoint client object model, rewrite a service instance's settings XML under the
 * process identity, and build OAuth URLs from app settings.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Linq;
    using System.Net.Http;
    using System.Security.Principal;
    using System.Threading;
    using System.Xml.Linq;
    using Caching;
    using Helpers;
    using Newtonsoft.Json.Linq;
    using SharePoint15.Common.Helpers;
    using SmartObjects.Client;
    using SmartObjects.Services.Management;
    using SmartObjects.Services.ServiceSDK.Objects;
    using System.Web;
    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.Logging;
    using Interfaces;
    using EnvironmentLibrary.Management;

    /// <summary>
    /// ServiceBroker manager implementation.
    /// </summary>
    public partial class Execute
    {
        #region Fields

        /// <summary>
        /// Name of the assembly.
        /// </summary>
        private const string AssemblyName = "SourceCode.SmartObjects.Services.SharePoint.Integration";

        /// <summary>
        /// The name of this class (used for logging).
        /// </summary>
        private const string ClassName = "SourceCode.SmartObjects.Services.SharePoint.Integration.Execution.Execute";

        /// <summary>
        /// String representing the name for VERSION setting in management smartobject.
        /// </summary>
        private const string ManagementSmOVersionSettingName = "VERSION";

        /// <summary>
        /// Guid used for helper methods.
        /// </summary>
        private const string SharePointIntegrationHelpersSmoGuid = "f343a8d0-c7c6-4ad1-b72d-07ed5b568c46";

        /// <summary>
        /// Name used for helper methods.
        /// </summary>
        private const string SharePointIntegrationWorkflowHelpersName = "SharePoint_Integration_Workflow_Helper_Methods";

        /// <summary>
        /// Displayed name used for helper methods.
        /// </summary>
        private const string SharePointIntegrationWorkflowHelpersDisplayName = "SharePoint Integration Helper Methods";

        /// <summary>
        /// AppSettings name for spfx enumeration.
        /// </summary>
        private const string SpfxAppSettings = "1d666175-9fc2-4080-8e14-7fefa555428d";

        /// <summary>
        /// A boolean indicating if service is already running or not.
        /// </summary>
#pragma warning disable S1450 // Private fields only used as local variables in methods should become local variables
        private bool firstRun;
#pragma warning restore S1450 // Private fields only used as local variables in methods should become local variables

        /// <summary>
        /// The auto discover response.
        /// </summary>
        private AutoDiscoverResponse _autoDiscoverResponse;

        /// <summary>
        /// The logged in users password.
        /// </summary>
        private System.Security.SecureString _password;

        /// <summary>
        /// Service Marshalling
        /// </summary>
        internal IServiceMarshalling _serviceMarshalling;

        internal IServerMarshaling _serverMarshalling;

        /// <summary>
        /// Logger used by SubscribeListWebhooks to write debug messages before and after the
        /// subscribe call.
        /// </summary>
        private ILogger _logger;

        /// <summary>
        /// The singleton instance that this class exposes,
        /// use 'Init()' to create it.
        /// </summary>
        private static Execute _execute;

        /// <summary>
        /// The dataservice refers to all of the methods that get data. 
        /// </summary>
        internal readonly IDataService _dataService;

        /// <summary>
        /// The _service.
        /// </summary>
        private readonly IntegrationService _serviceAssembly;

        /// <summary>The _management SM version.</summary>
        private Version _managementSmOVersion;

        /// <summary>The _badger enabled.</summary>
        private bool? _badgerEnabled;

        /// <summary>The aad provider name.</summary>
        private const string AadProviderName = "AAD";

        /// <summary>The smart object name.</summary>
        private const string SmartObjectName = "com_K2_System_CloudIdentity_Provider";

        /// <summary>Gets or sets the badger providers.</summary>
        private HashSet<string> _badgerProviders;

        /// <summary>The smart box service Type.</summary>
        private const string SmartBoxServiceType = "SourceCode.SmartObjects.Services.SmartBox.SBService";

        /// <summary>
        /// The SharePoint Service Type
        /// </summary>
        private const string SharePointServiceType = "SourceCode.SmartObjects.Services.SharePoint.SharePointService";

        /// <summary>
        /// The SharePoint Internal Name property name used for SharePoint service
        /// </summary>
        private const string SharePointInternalNamePropertyName = "InternalName";

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the SPFx app details for the site in SiteURL by fetching an auth token and passing
        /// it, with the trimmed URL, to the data service.
        /// </summary>
        public System.Data.DataTable GetSPFXAppDetails(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance Service)
        {
            // Method parameters are not validated internally, because CALRELIO Data Source handles them.
            var siteUrl = Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString().TrimEnd('/');

            // The check runs after TrimEnd, so a value made only of slashes such as "//" trims to
            // "" and is rejected here. A null Value would already have thrown a
            // NullReferenceException from ToString above.
            if (string.IsNullOrWhiteSpace(siteUrl))
            {
                // Thrown before any token is requested, and outside the try, so the caller sees
                // the exception itself rather than a formatted result table.
                throw new ArgumentNullException("Site url cannot be empty");
            }

                //Get OAuth Token
            string token = this._dataService.GetAuthToken(siteUrl);
            // Placeholder that the data service result replaces on success; the catch path returns
            // its own table, so this empty instance is never returned on failure.
            var oTable = new DataTable("resultTable");
            // The token request above sits outside this try, so an authentication failure
            // propagates as an exception; only failures of the details query are formatted.
            try
            {
                oTable = this._dataService.GetSPFXAppDetails(siteUrl, token);
            }
            catch (Exception ex)
            {
                string indicator = "Get SPFX App Details";
                // FormatAndLogException turns the exception into a DataTable that is returned in
                // place of the data, so callers receive the failure as a result table.
                return Execute.FormatAndLogException(ex, indicator);
            }
            return oTable;
        }

        /// <summary>
        /// Registers a webhook on a SharePoint list so that change notifications go to
        /// NotificationURL until ExpirationDateTime; the data service performs the request and
        /// returns its response as a table.
        /// </summary>
        public System.Data.DataTable SubscribeListWebhooks(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance Service)
        {
            // Method parameters are not validated internally, because CALRELIO Data Source handles them.
            var siteUrl = (Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString()).TrimEnd('/');
            if (string.IsNullOrWhiteSpace(siteUrl))
            {
                throw new ArgumentNullException("Site url cannot be empty");
            }

            // The Guid constructor throws FormatException for text that is not a GUID, and this
            // runs outside the try, so a malformed ListId reaches the caller as an exception.
            var listId = new Guid(Service.ServiceObjects[0].Properties["ListId"].Value.ToString());
            var notificationUrl = Service.ServiceObjects[0].Properties["NotificationURL"].Value.ToString();
            // DateTime.Parse with no provider reads the text using the current thread culture, so
            // the same text can parse to different values under different cultures.
            var expirationDateTime = DateTime.Parse(Service.ServiceObjects[0].Properties["ExpirationDateTime"].Value.ToString());
            // ClientState is optional: a null Value becomes an empty string, whereas a null value
            // in the properties read above makes ToString throw.
            string clientState = (Service.ServiceObjects[0].Properties["ClientState"].Value)?.ToString() ?? string.Empty;

            //Get Webhook Response
            var oTable = new DataTable("resultTable");
            // Unlike GetSPFXAppDetails, the token request is inside this try, so authentication
            // failures are also returned as a formatted table.
            try
            {
                // Written before the remote call so that the log shows the attempt even when the
                // subscription request fails.
                _logger.LogDebugMessage("Execute.SubscribeListWebhooks", string.Format("Subscribing List '{0}' on '{1}' to Webhooks with notificationUrl '{2}...'", listId, siteUrl, notificationUrl));

                //Get OAuth Token
                string token = this._dataService.GetAuthToken(siteUrl);

                //Get Webhook Response
                oTable = this._dataService.QuerySubscribeListWebhooks(siteUrl, listId, notificationUrl, expirationDateTime, clientState, token);
                // Logged only after QuerySubscribeListWebhooks returns without throwing.
                _logger.LogDebugMessage("Execute.SubscribeListWebhooks", string.Format("Subscribing List '{0}' on '{1}' to Webhooks with notificationUrl '{2}'. Done. Check ValidationToken received on SPWebhookController.", listId, siteUrl, notificationUrl));
            }
            catch (Exception ex)
            {
                string indicator = "Subscribe List Webhooks";
                return Execute.FormatAndLogException(ex, indicator);
            }

            return oTable;
        }

        /// <summary>
        /// Changes an existing webhook subscription, identified by SubscriptionId on the list
        /// ListId, to the new notification URL, expiry and client state.
        /// </summary>
        public System.Data.DataTable UpdateWebhookSubscription(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance Service)
        {
            // Method parameters are not validated internally, because CALRELIO Data Source handles them.
            var siteUrl = (Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString()).TrimEnd('/');
            if (string.IsNullOrWhiteSpace(siteUrl))
            {
                throw new ArgumentNullException("Site url cannot be empty");
            }

            // ListId and SubscriptionId are both parsed with the Guid constructor outside the try,
            // so a malformed value of either throws to the caller.
            var listId = new Guid(Service.ServiceObjects[0].Properties["ListId"].Value.ToString());
            var notificationUrl = Service.ServiceObjects[0].Properties["NotificationURL"].Value.ToString();
            var expirationDateTime = DateTime.Parse(Service.ServiceObjects[0].Properties["ExpirationDateTime"].Value.ToString());
            string clientState = (Service.ServiceObjects[0].Properties["ClientState"].Value)?.ToString() ?? string.Empty;
            var subscriptionId = new Guid(Service.ServiceObjects[0].Properties["SubscriptionId"].Value.ToString());

            //Get Webhook Response
            var oTable = new DataTable("resultTable");

            DataRow row = oTable.NewRow();

            // Both the token request and the update request are inside this try, so failures from
            // either are returned through FormatAndLogException.
            try
            {
                //Get OAuth Token
                string token = this._dataService.GetAuthToken(siteUrl);

                //Get Webhook Response
                oTable = this._dataService.QueryUpdateWebhookSubscription(siteUrl, listId, subscriptionId, notificationUrl, expirationDateTime, clientState, token);
            }
            catch (Exception ex)
            {
                string indicator = "Update Webhook Subscription";
                return Execute.FormatAndLogException(ex, indicator);
            }
            finally
            {
                oTable.ImportRow(row);
            }

            return oTable;
        }

        /// <summary>
        /// Removes a webhook subscription from a list and, for each result row reporting success,
        /// clears the locally stored webhook details and checkout status for that list.
        /// </summary>
        public System.Data.DataTable UnSubscribeListWebhooks(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance Service)
        {
            // Method parameters are not validated internally, because CALRELIO Data Source handles them.
            var siteUrl = (Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString()).TrimEnd('/');
            if (string.IsNullOrWhiteSpace(siteUrl))
            {
                throw new ArgumentNullException("Site url cannot be empty");
            }

            // Both ids must be valid GUID text; an all-zero GUID is not rejected here.
            var listId = new Guid(Service.ServiceObjects[0].Properties["ListId"].Value.ToString());
            var subscriptionId = new Guid(Service.ServiceObjects[0].Properties["SubscriptionId"].Value.ToString());

            //Get Webhook Response
            var oTable = new DataTable("resultTable");

            DataRow row = oTable.NewRow();

            try
            {
                //Get OAuth Token
                string token = this._dataService.GetAuthToken(siteUrl);
                //Get Webhook Response
                oTable = this._dataService.UnSubscribeListWebhooks(siteUrl, listId, subscriptionId, token);

                // A result row counts as success only when k2_Int_Result is exactly "Success",
                // compared case-sensitively; other rows leave the stored details untouched.
                foreach (DataRow orow in oTable.Rows)
                {
                    if (orow["k2_Int_Result"].ToString() == "Success")
                    {
                        // Resets the stored subscription for the list with an empty subscription
                        // id, DateTime.MinValue as the expiry and an empty client state. Both
                        // clean-up calls are inside the try, so their failures also come back as a
                        // formatted table.
                        this._dataService.UpdateWebhookDetails(listId, Guid.Empty, DateTime.MinValue, string.Empty);
                        _dataService.ClearCheckoutStatusForList(listId);
                    }
                }
            }
            catch (Exception ex)
            {
                string indicator = "UnSubscribe List Webhooks";
                return Execute.FormatAndLogException(ex, indicator);
            }
            finally
            {
                oTable.ImportRow(row);
            }

            return oTable;
        }

        /// <summary>
        /// Lists the webhook subscriptions of a list, identified either by ListId or, when that is
        /// not a GUID, by K2_Int_ListTitle.
        /// </summary>
        public System.Data.DataTable GetListSubscriptions(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance Service)
        {
            // Method parameters are not validated internally, because CALRELIO Data Source handles them.
            var siteUrl = Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString().TrimEnd('/');
            if (string.IsNullOrWhiteSpace(siteUrl))
            {
                throw new ArgumentNullException("Site url cannot be empty");
            }

            // TryParse leaves listId as Guid.Empty when the value is null or not a GUID, so a
            // ListId of "abc" with a title of "Tasks" makes the lookup go by title.
            Guid.TryParse(Service.ServiceObjects[0].Properties["ListId"].Value?.ToString(), out Guid listId);
            // Null-conditional access lets a null property or null value give a null title instead
            // of throwing.
            string listTitle = Service.ServiceObjects[0].Properties["K2_Int_ListTitle"]?.Value?.ToString();

            // At least one identifier is required: an empty id together with a null or empty title
            // throws, whereas either one alone is enough.
            if (listId == Guid.Empty && string.IsNullOrEmpty(listTitle))
            {
                throw new ArgumentException("List id or Title is invalid");
            }

            // Fetched outside the try, so a token failure propagates while a failure of the
            // subscription query is formatted.
            string token = this._dataService.GetAuthToken(siteUrl);
            var oTable = new DataTable("resultTable");

            //Get Subscription Response
            try
            {
                oTable = this._dataService.GetListSubscriptions(siteUrl, listId, listTitle, token);
            }
            catch (Exception ex)
            {
                string indicator = "Get List Subscriptions";
                return Execute.FormatAndLogException(ex, indicator);
            }
            return oTable;
        }

        /// <summary>
        /// Reads the details of one subscription on a list, given the site, list id and
        /// subscription id.
        /// </summary>
        public System.Data.DataTable GetSubscriptionDetails(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance Service)
        {
            var oTable = new DataTable("resultTable");

            // Method parameters are not validated internally, because CALRELIO Data Source handles them.
            var siteUrl = Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString().TrimEnd('/');
            var listId = new Guid(Service.ServiceObjects[0].Properties["ListId"].Value.ToString());
            // The Guid constructor has already rejected non-GUID text; this additionally rejects
            // the all-zero GUID.
            if (listId == Guid.Empty)
            {
                throw new ArgumentException("List id is invalid");
            }

            var subscriptionId = new Guid(Service.ServiceObjects[0].Properties["SubscriptionId"].Value.ToString());
            string token = this._dataService.GetAuthToken(siteUrl);

            //Get Subscription Details
            try
            {
                oTable = this._dataService.GetSubscriptionDetails(siteUrl, listId, subscriptionId, token);
            }
            catch (Exception ex)
            {
                string indicator = "Get Subscription Details";
                return Execute.FormatAndLogException(ex, indicator);
            }

            return oTable;
        }

        /// <summary>
        /// Fetches the changes on a list since ChangeToken by way of GetListChangesExec, after
        /// null-guarding each input read.
        /// </summary>
        public System.Data.DataTable GetListChanges(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance Service)
        {
            var oTable = new DataTable("resultTable");

            // A null SiteURL value becomes an empty string, so it reaches the emptiness check
            // below and raises ArgumentNullException instead of NullReferenceException.
            var siteUrl = Service.ServiceObjects[0].Properties["SiteURL"].Value == null ? string.Empty : Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString().TrimEnd('/');
            if (string.IsNullOrWhiteSpace(siteUrl))
            {
                throw new ArgumentNullException("Site url cannot be empty");
            }

            // A null ListId gives the Guid constructor an empty string, which throws
            // FormatException; this happens outside the try, so it propagates.
            var listId = new Guid(Service.ServiceObjects[0].Properties["ListId"].Value == null ? string.Empty : Service.ServiceObjects[0].Properties["ListId"].Value.ToString());
            // A null ChangeToken is passed on as an empty string.
            var changeToken = Service.ServiceObjects[0].Properties["ChangeToken"].Value == null ? string.Empty : Service.ServiceObjects[0].Properties["ChangeToken"].Value.ToString();
            var token = string.Empty;

            //Get List Changes
            try
            {
                // Token acquisition and the change query share this try, so failures from either
                // become a formatted result table.
                token = this._dataService.GetAuthToken(siteUrl);
                oTable = this._dataService.GetListChangesExec(siteUrl, listId, changeToken, token);
            }
            catch (Exception ex)
            {
                string indicator = "Get List Changes";
                return Execute.FormatAndLogException(ex, indicator);
            }

            return oTable;
        }

        /// <summary>
        /// Processes the recorded changes for the list whose id is in the Id property, passing the
        /// id to the data service as text.
        /// </summary>
        public System.Data.DataTable ProcessListChanges(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance Service)
        {
            var oTable = new DataTable();

            try
            {
                // The id stays a string and is compared with the default "D" format text of the
                // empty GUID, so only that exact spelling is rejected here. A null Value throws
                // inside the try and is formatted like any other failure.
                var listIdStr = Service.ServiceObjects[0].Properties["Id"].Value.ToString();
                if (listIdStr == Guid.Empty.ToString())
                {
                    // Thrown inside the try, so this message comes back through
                    // FormatAndLogException instead of escaping the method.
                    throw new ArgumentException("List id is invalid, cannot be empty guid");
                }

                oTable = this._dataService.ProcessListChanges(listIdStr);
            }
            catch (Exception ex)
            {
                string indicator = "Process List Changes";
                return Execute.FormatAndLogException(ex, indicator);
            }

            return oTable;
        }

        /// <summary>
        /// Creates a stored list subscription for ListId with the given site and notification URLs;
        /// no token is requested here.
        /// </summary>
        public System.Data.DataTable CreateListSubscription(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance Service)
        {
            var listId = new Guid(Service.ServiceObjects[0].Properties["ListId"].Value.ToString());
            if (listId == Guid.Empty)
            {
                throw new ArgumentException("List id is invalid, cannot be empty guid");
            }

            // Only the property entry is checked for null: a missing entry gives an empty string,
            // but an entry whose Value is null still throws from ToString. The URL is not trimmed
            // of trailing slashes here.
            var siteUrl = Service.ServiceObjects[0].Properties["SiteURL"] != null ? Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString() : string.Empty;
            var notificationUrl = Service.ServiceObjects[0].Properties["NotificationURL"] != null ? Service.ServiceObjects[0].Properties["NotificationURL"].Value.ToString() : string.Empty;

            var oTable = new DataTable();
            try
            {
                oTable = this._dataService.CreateListSubscription(listId, siteUrl, notificationUrl);
            }
            catch (Exception ex)
            {
                string indicator = "Create List Subscription";
                return Execute.FormatAndLogException(ex, indicator);
            }

            return oTable;
        }

        /// <summary>
        /// Deletes the stored subscription for ListId; the id must be valid GUID text other than
        /// the all-zero GUID.
        /// </summary>
        public System.Data.DataTable DeleteListSubscription(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance Service)
        {
            var oTable = new DataTable();
            var listId = new Guid(Service.ServiceObjects[0].Properties["ListId"].Value.ToString());
            if (listId == Guid.Empty)
            {
                throw new ArgumentException("List id is invalid, cannot be empty guid");
            }

            try
            {
                oTable = this._dataService.DeleteListSubscription(listId);
            }
            catch (Exception ex)
            {
                string indicator = "Delete List Subscription";
                return Execute.FormatAndLogException(ex, indicator);
            }

            return oTable;
        }

        /// <summary>
        /// Refreshes the stored list subscriptions, passing the RefreshAll flag through to the data
        /// service.
        /// </summary>
        public System.Data.DataTable RefreshAllListSubscription(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance Service)
        {
            var oTable = new DataTable();

            // A null RefreshAll value means false. bool.Parse accepts "true" or "false" in any
            // letter case but throws FormatException for values like "1" or "yes", and that throw
            // happens outside the try.
            var refreshAll = Service.ServiceObjects[0].Properties["RefreshAll"].Value != null ? bool.Parse(Service.ServiceObjects[0].Properties["RefreshAll"].Value.ToString()) : false;

            try
            {
                oTable = this._dataService.RefreshAllListSubscription(refreshAll);
            }
            catch (Exception ex)
            {
                string indicator = "Refresh All List Subscription";
                return Execute.FormatAndLogException(ex, indicator);
            }

            return oTable;
        }

        /// <summary>
        /// Gets the list changes response.
        /// </summary>
        /// <param name="siteUrl">The site url.</param>
        /// <param name="listId">The list ID.</param>
        /// <param name="changeToken">The change Token of the List.</param>
        /// <param name="oAuthToken">The OAuth Token.</param>
        /// <returns>The Http response model of SP changes</returns>
        public RestModel.HttpResponseModel<List<RestModel.SpChange>> GetListChanges(string siteUrl, Guid listId, string changeToken, string oAuthToken)
        {
            // Pass-through: the caller supplies the OAuth token, so no token is requested and no
            // exception is translated here.
            return this._dataService.GetListChangesResponse(siteUrl, listId, changeToken, oAuthToken);
        }

        /// <summary>
        /// Pass-through that returns the field definitions of a list as an HTTP response model; the
        /// caller supplies the token and handles any exception.
        /// </summary>
        public RestModel.HttpResponseModel<List<RestModel.Field>> GetListFields(string siteUrl, Guid listId, string oAuthToken)
        {
            return this._dataService.GetListFields(siteUrl, listId, oAuthToken);
        }

        public RestModel.HttpResponseModel<IList<JObject>> GetListItemVersions(string siteUrl, string oAuthToken, string listId, int itemId)
        {
            // Pass-through for the version history of one list item; the list id is passed as a
            // string and the exceptions of the data service reach the caller.
            return this._dataService.GetListItemVersions(siteUrl, oAuthToken, listId, itemId);
        }

        /// <summary>
        /// Resets the stored change token of a list to the value given in ChangeToken, after
        /// requiring a non-empty site URL and a valid, non-empty list id.
        /// </summary>
        public DataTable ResetChangeToken(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance Service)
        {
            var oTable = new DataTable("resultTable");

            // Method parameters are not validated internally, because CALRELIO Data Source handles them.
            var siteUrl = Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString().TrimEnd('/');
            if (string.IsNullOrWhiteSpace(siteUrl))
            {
                throw new ArgumentNullException("Site url cannot be empty");
            }

            var listId = new Guid(Service.ServiceObjects[0].Properties["ListId"].Value.ToString());
            if (listId == Guid.Empty)
            {
                throw new ArgumentException("List id is invalid");
            }

            // Unlike GetListChanges, ChangeToken is not null-guarded here: a null value throws
            // before the try.
            var changeToken = Service.ServiceObjects[0].Properties["ChangeToken"].Value.ToString();

            var token = string.Empty;
            try
            {
                token = this._dataService.GetAuthToken(siteUrl);
                // The data service result is returned straight from the try, so the only other
                // exit is the formatted table from the catch.
                return _dataService.ResetChangeToken(siteUrl, listId, changeToken, token);
            }
            catch (Exception ex)
            {
                string indicator = "Reset Change Token";
                return Execute.FormatAndLogException(ex, indicator);
            }
        }

        /// <summary>
        /// Removes discarded checkouts for a list by asking the data service, with a fresh token,
        /// to do the clean-up on the site.
        /// </summary>
        public DataTable RemoveDiscardedCheckouts(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance Service)
        {
            _ = new DataTable("resultTable");

            // Method parameters are not validated internally, because CALRELIO Data Source handles them.
            var siteUrl = Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString().TrimEnd('/');
            if (string.IsNullOrWhiteSpace(siteUrl))
            {
                throw new ArgumentNullException("Site url cannot be empty");
            }

            var listId = new Guid(Service.ServiceObjects[0].Properties["ListId"].Value.ToString());
            if (listId == Guid.Empty)
            {
                throw new ArgumentException("List id is invalid");
            }

            var token = string.Empty;
            try
            {
                // The token request is inside the try, so authentication errors are returned as a
                // formatted table as well.
                token = this._dataService.GetAuthToken(siteUrl);
                return _dataService.RemoveDiscardedCheckouts(siteUrl, listId, token);
            }
            catch (Exception ex)
            {
                string indicator = "Remove Discarded Checkouts";
                return Execute.FormatAndLogException(ex, indicator);
            }
        }

        /// <summary>
        /// Determines whether given site collection is on-premises or online
        /// </summary>
        /// <param name="service">The service to examine</param>
        /// <returns>The result of the service</returns>
        public DataTable IsSiteOnline(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance service)
        {
            // IsSiteOnline reports whether the site at the app catalog URL is SharePoint Online;
            // ValidateSmartProperty is applied to the property before its Value is read.
            Property appCatSiteProperty = service.ServiceObjects[0].Properties["k2_Int_K2_App_Cat_Site_URL"];
            ValidateSmartProperty(appCatSiteProperty);

            DataTable dtResult = new DataTable();
            // Invariant culture keeps the table's formatting independent of the server's regional
            // settings.
            dtResult.Locale = CultureInfo.InvariantCulture;
            dtResult.Columns.Add("k2_Int_Result", typeof(string));
            SPSiteInfo siteInfo = null;

            try
            {
                // ConfigHelper.GetSPSiteInfo resolves the site from the URL text; its failures are
                // sorted in the catch blocks below.
                siteInfo = ConfigHelper.GetSPSiteInfo(appCatSiteProperty.Value.ToString());
            }
            catch (UriFormatException iaex)
            {
                // A malformed URL is rewrapped with the invalid app catalog URL resource message,
                // keeping the original as the inner exception.
                throw new Exception(Properties.Resources.error_InvalidAppCatalogUrlFormat, iaex);
            }
            catch (Exception ex)
            {
                // A failure whose message is "NOTFOUND", in any letter case, gets the same
                // invalid-URL message as a malformed URL.
                if (ex.Message.Equals("NOTFOUND", StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new Exception(Properties.Resources.error_InvalidAppCatalogUrlFormat, ex);
                }

                // Any other failure is rethrown with a bare throw, which keeps its original stack
                // trace.
                throw;
            }

            DataRow row = dtResult.NewRow();
            // The result is the inverse of IsOnPrem written as text: an on-premises site gives
            // "False" and an online site gives "True".
            row["k2_Int_Result"] = (!siteInfo.IsOnPrem).ToString();
            dtResult.Rows.Add(row);

            return dtResult;
        }

        /// <summary>
        /// Gets the claim values
        /// </summary>
        /// <param name="service">The service</param>
        /// <returns>The results of the service</returns>
        public DataTable GetClaimValues(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance service)
        {
            // GetClaimValues looks up the service account on an on-premises site and returns its
            // name id, name id issuer and login name as one row.
            Property appCatSiteProperty = service.ServiceObjects[0].Properties["k2_Int_K2_App_Cat_Site_URL"];
            ValidateSmartProperty(appCatSiteProperty);

            string appCatSiteUrl = appCatSiteProperty.Value.ToString();
            SPSiteInfo siteInfo = ConfigHelper.GetSPSiteInfo(appCatSiteUrl);

            // Claims are read only for on-premises sites; an online site throws with the catalog
            // URL included in the message.
            if (!siteInfo.IsOnPrem)
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_GetClaimsOnPremOnly, appCatSiteUrl));
            }

            DataTable dtResult = new DataTable();
            dtResult.Locale = CultureInfo.InvariantCulture;
            dtResult.Columns.Add("k2_Int_Static_Claim_Name_Id", typeof(string));
            dtResult.Columns.Add("k2_Int_Static_Claim_Name_Id_Issuer", typeof(string));
            dtResult.Columns.Add("k2_Int_Static_Claim_Upn", typeof(string));

            SourceCode.SharePoint15.Client.CSOMFunctions.UserFunctions userFunctions = null;
            SourceCode.SharePoint15.Client.Context oContext = new SourceCode.SharePoint15.Client.Context(appCatSiteProperty.Value.ToString(), 30000); userFunctions = new SourceCode.SharePoint15.Client.CSOMFunctions.UserFunctions(oContext);

            string userToSearch = service.ServiceConfiguration.ServiceAuthentication.UserName;
            // Anything up to and including the first ':' is removed from the user name, so
            // "abc:user1" has the colon at index 3 and becomes Substring(4, 5), which is "user1".
            // A colon at index 0 is left in place because the check requires a position above
            // zero.
            int indexOfSlash = userToSearch.IndexOf(":");

            if (indexOfSlash > 0)
            {
                userToSearch = userToSearch.Substring(indexOfSlash + 1, userToSearch.Length - indexOfSlash - 1);
            }

            List<Microsoft.SharePoint.Client.User> users;
            try
            {
                users = userFunctions.GetUser(userToSearch);
            }
            finally
            {
                // The context is disposed in finally, so it is released even when GetUser throws.
                oContext.Dispose();
            }

            // Exactly one matching user is required; zero or several matches both throw the
            // user-not-found error.
            if (users.Count == 1)
            {
                var user = users[0];

                string staticClaimNameId = user.UserId.NameId;
                string staticClaimNameIdIssuer = user.UserId.NameIdIssuer;
                string staticClaimUpn = user.LoginName;

                DataRow row = dtResult.NewRow();
                row["k2_Int_Static_Claim_Name_Id"] = staticClaimNameId;
                row["k2_Int_Static_Claim_Name_Id_Issuer"] = staticClaimNameIdIssuer;
                row["k2_Int_Static_Claim_Upn"] = staticClaimUpn;
                dtResult.Rows.Add(row);
            }
            else
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_UserNotFoundOnSiteCollection, userToSearch));
            }

            return dtResult;
        }

        /// <summary>
        /// Ensure application settings
        /// </summary>
        /// <param name="service">The service to execute</param>
        /// <returns>The result from the service</returns>
        public DataTable EnsureApplicationSettings(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance service)
        {
            // All three inputs go through ValidateSmartProperty before any settings are changed.
            Property serviceInstanceGuidProperty = service.ServiceObjects[0].Properties["k2_Int_ServiceInstanceGuid"];
            ValidateSmartProperty(serviceInstanceGuidProperty);

            Property appCatSiteUrlProperty = service.ServiceObjects[0].Properties["k2_Int_K2_App_Cat_Site_URL"];
            ValidateSmartProperty(appCatSiteUrlProperty);

            Property appSiteUrlProperty = service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"];
            ValidateSmartProperty(appSiteUrlProperty);

            DataTable dtResult = new DataTable();
            dtResult.Locale = CultureInfo.InvariantCulture;
            dtResult.Columns.Add("k2_Int_Result", typeof(string));
            DataRow row = dtResult.NewRow();

            // The caller's principal is saved so that the finally block can put it back after the
            // work below runs under the process identity.
            IPrincipal impersinatePrincipal = Thread.CurrentPrincipal;

            try
            {
                // Impersonating IntPtr.Zero reverts the thread to the process account for the
                // duration of the using block, and disposing the context restores the previous
                // impersonation.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // The thread principal is set to match the reverted identity, so the
                    // management connection opened below runs as the process account.
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    ServiceManagementServer smServer = new ServiceManagementServer();
                    using (smServer.CreateConnection())
                    {
                        smServer.Connection.Open(this.ConnectionString);
                        string runtimeUrlValue = this.GetDefaultEnvironmentFieldValue(EnvironmentFieldType.SmartFormsRuntimeUrl);
                        string runtimeFieldName = this.GetDefaultEnvironmentFieldValue(EnvironmentFieldType.SmartFormsRuntimeUrlName);
                        string designerFieldName = this.GetDefaultEnvironmentFieldValue(EnvironmentFieldType.SmartFormsDesignerUrlName);

                        // Guid.Parse throws FormatException for text that is not a GUID; the
                        // exception leaves through the finally block, which still restores the
                        // principal.
                        Guid serviceInstanceGuid = Guid.Parse(serviceInstanceGuidProperty.Value.ToString());
                        string serviceInstanceConfiguration = smServer.GetExistingServiceInstanceConfiguration(serviceInstanceGuid);

                        // The configuration XML is edited in place through settingsElement, and
                        // serviceConfigElement is serialized later for UpdateServiceInstance, so
                        // every setting change must happen before that call.
                        XDocument serviceInstanceConfigurationXml = XDocument.Parse(serviceInstanceConfiguration);
                        XElement serviceConfigElement = serviceInstanceConfigurationXml.Root.Element("serviceconfig");
                        XElement settingsElement = serviceConfigElement.Element("settings");

                        string appSiteUrl = appSiteUrlProperty.Value.ToString();
                        // The runtime and designer field names are each written under two keys,
                        // SmartForms_Runtime and SmartFormsRuntimeFieldName for the runtime name
                        // and SmartForms_Designer and SmartFormsDesignerFieldName for the designer
                        // name.
                        CreateOrUpdateSettings(settingsElement, "AppCatSiteUrl", appCatSiteUrlProperty.Value.ToString());
                        CreateOrUpdateSettings(settingsElement, "SmartForms_Runtime_URL", runtimeUrlValue);
                        CreateOrUpdateSettings(settingsElement, "SmartForms_Runtime", runtimeFieldName);
                        CreateOrUpdateSettings(settingsElement, "SmartForms_Designer", designerFieldName);
                        CreateOrUpdateSettings(settingsElement, "SmartFormsRuntimeFieldName", runtimeFieldName);
                        CreateOrUpdateSettings(settingsElement, "SmartFormsDesignerFieldName", designerFieldName);
                        CreateOrUpdateSettings(settingsElement, "Application_Version", K2SPVersion);

                        // The same group id string from the app catalog site is stored for both
                        // Solution_Designers and Solution_Participants.
                        string appCatGroupId = GetGroupIds(appCatSiteUrlProperty.Value.ToString());
                        CreateOrUpdateSettings(settingsElement, "Solution_Designers", appCatGroupId);
                        CreateOrUpdateSettings(settingsElement, "Solution_Participants", appCatGroupId);

                        // The AppSiteUrl general setting is synced only when an app site URL was
                        // supplied, with both the site and the value URL-decoded.
                        if (!string.IsNullOrWhiteSpace(appSiteUrl))
                        {
                            ManageGeneralSettings(HttpUtility.UrlDecode(appSiteUrl),
                                                string.Empty,
                                                "AppSiteUrl",
                                                HttpUtility.UrlDecode(appSiteUrl),
                                                SettingSyncType.UPDATE,
                                                true);
                        }

                        string appCatSiteUrl = appCatSiteUrlProperty.Value.ToString();
                        if (!string.IsNullOrWhiteSpace(appCatSiteUrl))
                        {
                            // This call also passes the decoded app site URL as its first
                            // argument, while the value written is the decoded catalog URL; it
                            // runs only when the catalog URL is not blank.
                            ManageGeneralSettings(HttpUtility.UrlDecode(appSiteUrl),
                                                  string.Empty,
                                                  "AppCatSiteUrl",
                                                  HttpUtility.UrlDecode(appCatSiteUrl),
                                                  SettingSyncType.UPDATE,
                                                  true);
                        }

                        // The field name settings are written against the app site URL and then
                        // against the catalog site URL, and these calls run without an emptiness
                        // check.
                        ManageGeneralSettings(HttpUtility.UrlDecode(appSiteUrl),
                                              string.Empty,
                                              "SmartFormsRuntimeFieldName",
                                              runtimeFieldName,
                                              SettingSyncType.UPDATE,
                                              true);

                        ManageGeneralSettings(HttpUtility.UrlDecode(appSiteUrl),
                                             string.Empty,
                                             "SmartFormsDesignerFieldName",
                                             designerFieldName,
                                             SettingSyncType.UPDATE,
                                             true);

                        ManageGeneralSettings(HttpUtility.UrlDecode(appCatSiteUrlProperty.Value.ToString()),
                                              string.Empty,
                                              "SmartFormsRuntimeFieldName",
                                              runtimeFieldName,
                                              SettingSyncType.UPDATE,
                                              true);

                        ManageGeneralSettings(HttpUtility.UrlDecode(appCatSiteUrlProperty.Value.ToString()),
                                             string.Empty,
                                             "SmartFormsDesignerFieldName",
                                             designerFieldName,
                                             SettingSyncType.UPDATE,
                                             true);

                        //Get instance display name and description
                        string serviceMetadata = smServer.GetExistingServiceInstanceMetadata(serviceInstanceGuid);
                        // The display name and description are read from metadata/display so the
                        // update keeps them unchanged; a missing element makes the chained Element
                        // calls throw NullReferenceException.
                        var serviceMetadataXml = XDocument.Parse(serviceMetadata);
                        string serviceName = serviceMetadataXml.Root.Attribute("name").Value;
                        string displayName = serviceMetadataXml.Root.Element("metadata").Element("display").Element("displayname").Value;
                        string description = serviceMetadataXml.Root.Element("metadata").Element("display").Element("description").Value;

                        //Update the instance
                        bool result = smServer.UpdateServiceInstance(this.SharePointFeature_Broker_Id, serviceInstanceGuid, serviceName, displayName, description, serviceConfigElement.ToString());
                        // UpdateServiceInstance's boolean outcome is mapped to "Success" or
                        // "Failed".
                        row["k2_Int_Result"] = result ? "Success" : "Failed";
                    }
                }
            }
            finally
            {
                // Runs whether or not the update succeeded, putting back the principal captured
                // before impersonation.
                if (impersinatePrincipal != null)
                {
                    Thread.CurrentPrincipal = impersinatePrincipal;
                    impersinatePrincipal = null;
                }
            }

            return dtResult;
        }

        /// <summary>
        /// Gets the ms online redirect uri.
        /// </summary>
        /// <returns>Redirect Uri</returns>
        public DataTable GetMSOnlineRedirectUri()
        {
            DataTable dtResult = new DataTable();

            dtResult.Locale = CultureInfo.InvariantCulture;

            // Missing MSOnlineRedirectUri app setting is reported with the app-setting-not-found
            // message instead of a null reference.
            KeyValueConfigurationElement kvRedirectUri = this._appSettings["MSOnlineRedirectUri"];
            if (kvRedirectUri == null)
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_AppSettingNotFound, "MSOnlineRedirectUri"));
            }

            string k2WebServiceUrl = this.GetDefaultEnvironmentFieldValue(EnvironmentFieldType.WebServiceUrl);
            // The app setting value is a composite format string whose {0} is replaced by the web
            // service URL, so a value "A{0}B" with the URL "W" gives "AWB".
            string oAuthAuthorizeUrl = string.Format(CultureInfo.InvariantCulture, kvRedirectUri.Value, k2WebServiceUrl);

            dtResult.Columns.Add("K2_Int_SiteUrl", typeof(string));
            DataRow row = dtResult.NewRow();
            row["K2_Int_SiteUrl"] = oAuthAuthorizeUrl;
            dtResult.Rows.Add(row);

            return dtResult;
        }

        /// <summary>
        /// Gets the share point online trust URL.
        /// </summary>
        /// <returns>The share point online trust URL.</returns>
        /// <exception cref="Exception">The exception.</exception>
        public string GetSharePointOnlineTrustUrl()
        {
            KeyValueConfigurationElement keyValueRedirectUri = this._appSettings["MSOnlineAppOnlyTokenEndpoint"];
            // Each of the three app settings must exist and have a non-empty value; they are
            // checked in order and the first one missing is named in the exception.
            if (string.IsNullOrEmpty(keyValueRedirectUri?.Value))
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_AppSettingNotFound, "MSOnlineAppOnlyTokenEndpoint"));
            }

            KeyValueConfigurationElement kvSPClientId = this._appSettings["SharePointClientId"];
            if (string.IsNullOrEmpty(kvSPClientId?.Value))
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_AppSettingNotFound, "SharePointClientId"));
            }

            KeyValueConfigurationElement kvMSClientId = this._appSettings["MSOnlineClientId"];
            if (string.IsNullOrEmpty(kvMSClientId?.Value))
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_AppSettingNotFound, "MSOnlineClientId"));
            }

            // Only the scheme and host of the token endpoint setting are used; its path and query
            // are dropped when the URL is built below.
            Uri uriRedirect = new Uri(keyValueRedirectUri.Value);
            string k2WebServiceUrl = this.GetDefaultEnvironmentFieldValue(EnvironmentFieldType.WebServiceUrl);
            // Placeholder {2}, the web service URL, appears twice, in k2url and at the start of
            // returnUrl, and values are inserted without URL-encoding. rpGuid is a new GUID in "D"
            // format, so each call returns a different URL.
            string oAuthAuthorizeUrl = string.Format(CultureInfo.InvariantCulture, "{0}://{1}/relyingparty/create/apponly?k2url={2}&sp_cid={3}&mso_cid={4}&rpGuid={5}&useAppOnly=true&returnUrl={2}/Identity/Token/oauth/2/Authorized", uriRedirect.Scheme, uriRedirect.Host, k2WebServiceUrl, kvSPClientId.Value, kvMSClientId.Value, Guid.NewGuid().ToString("D"));

            return oAuthAuthorizeUrl;
        }

        #endregion
    }
}
