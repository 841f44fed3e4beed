using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Net;

using SourceCode.Data;
using SourceCode.HostClientAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Services.Interfaces;
using SourceCode.Logging;
using SourceCode.SharePoint15.Utilities;

namespace SourceCode.Hosting.Server.Services
{
    /// <summary>
    /// Result of List subscription
    /// </summary>
    public class ListSubscription
    { 
        /// <summary>
        /// Gets and sets Site URL
        /// </summary>
        public string SiteURL { get; set; }
       
        /// <summary>
        /// Gets and sets List GUID
        /// </summary>
        public string ListId { get; set; }
       
        /// <summary>
        ///  Gets and sets Subscription GUID
        /// </summary>
        public string SubscriptionId { get; set; }

        /// <summary>
        /// Gets and sets Client State
        /// </summary>
        public string ClientState { get; set; }

        /// <summary>
        /// Gets and sets Resource
        /// </summary>
        public string Resource { get; set; }
       
        /// <summary>
        /// Gets and sets Notification URL
        /// </summary>
        public string NotificationUrl { get; set; }
       
        /// <summary>
        /// Gets and sets List Display Name
        /// </summary>
        public string ListDisplayName { get; set; }
       
        /// <summary>
        /// Gets and sets Change Token
        /// </summary>
        public string ChangeToken { get; set; }
       
        /// <summary>
        /// Gets and sets Experation Date
        /// </summary>
        public string ExpirationDate { get; set; }
    }

    /// <summary>
    /// Hosted service that creates, renews and removes list webhook subscriptions and runs change
    /// processing for a list. Every public operation catches its own exceptions and logs them, so
    /// callers see false or nothing rather than an exception.
    /// </summary>
    [ServiceInterfaceType(typeof(IEventProcessor))]
    public class EventProcessor : HostableService, IEventProcessor
    {
        // These are required for the Logger to retrieve the correct logging configuration settings 
        private const string ExecutingAssembly = "SourceCode.HostServer.EventProcessor";
        private const string ExecutingClass = "SourceCode.HostServer.EventProcessor";

        private IEventProcessorDataService _dataService;
        private ILogger _logger;

        private IConfigurationManager _cfgMgr;
        private IServerMarshaling _serverBroker;
        private IServiceMarshalling _serviceMarshalling;

        /// <summary>
        /// Initializes HostableService
        /// </summary>
        public override void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            if (serviceMarshalling == null)
            {
                throw new ArgumentNullException("serviceMarshalling");
            }

            if (serverMarshaling == null)
            {
                throw new ArgumentNullException("serverMarshaling");
            }

            // The logger is optional; when the host does not provide one, the startup message is
            // simply not written.
            if (serviceMarshalling.IsServiceHosted(typeof(ILogger).ToString()))
            {
                _logger = (ILogger)serviceMarshalling.GetHostedService(typeof(ILogger));
            }

            if (_logger != null)
            {
                // Logged with the first address of the local host entry as the system identity.
                _logger.LogMessage(this.GetType() + ".Init", 1006, new string[] { this.GetType().ToString() }, new MessageIdentityObject("system", Dns.GetHostEntry("").AddressList[0].ToString()));
            }

            // Read before the try block so ProcessListChanges can pass it on even if collecting
            // connection settings fails.
            _cfgMgr = serverMarshaling.GetConfigurationManagerContext();

            try
            {
                _serviceMarshalling = serviceMarshalling;
                _serverBroker = serverMarshaling;

                // Collect database settings from the configuration manager
                _dataService.CollectConnectionSettings(_cfgMgr);
            }
            catch (Exception ex)
            {
                m_SCLogger.LogErrorMessage(this.GetType().ToString() + ".Init", ex.Message, new MessageIdentityObject("system", Dns.GetHostEntry("").AddressList[0].ToString()));
            }
        }

        /// <summary>
        /// Initializes a new instance of EventProcessor
        /// </summary>
        public EventProcessor()
        {
            // The data service gets this instance as its argument; Init later supplies its
            // connection settings.
            _dataService = new EventProcessorDataService(this);
        }

        /// <summary>
        /// Initializes a new instance of EventProcessor.
        /// </summary>
        /// <param name="dataService">IEventProcessorDataService dataService.</param>
        public EventProcessor(IEventProcessorDataService dataService)
        {
            if (dataService == null)
            {
                throw new ArgumentNullException("dataService");
            }

            _dataService = dataService;
        }

        /// <summary>
        /// Initializes a new instance of EventProcessor.
        /// </summary>
        /// <param name="dacSettings">DacSettings dacSettings.</param>
        /// <param name="serviceMarshalling">IServiceMarshalling serviceMarshalling.</param>
        /// <param name="serverMarshaling">IServerMarshaling serverMarshaling.</param>
        public EventProcessor(DacSettings dacSettings, IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            if (dacSettings == null)
            {
                throw new ArgumentNullException("dacSettings");
            }

            if (serviceMarshalling == null)
            {
                throw new ArgumentNullException("serviceMarshalling");
            }

            if (serverMarshaling == null)
            {
                throw new ArgumentNullException("serverMarshaling");
            }

            _serverBroker = serverMarshaling;
            _serviceMarshalling = serviceMarshalling;

            // Set up before Init runs, because Init calls CollectConnectionSettings on the data
            // service.
            _dataService = new EventProcessorDataService(dacSettings);

            // Init assigns both marshalling fields again, so the two assignments above it hold the
            // same values.
            Init(serviceMarshalling, serverMarshaling);
        }

        /// <summary>
        /// Unload instance of EventProcessor
        /// </summary>
        public override void Unload()
        {
            base.Unload();
        }

        /// <summary>
        ///  Return instance of EventProcessor
        /// </summary>
        /// <param name="serviceType">Service type</param>
        /// <returns>instance of EventProcessor Service</returns>
        public object GetService(Type serviceType)
        {
            // Only IEventProcessor resolves to this instance; any other type gets null.
            if (serviceType == typeof(IEventProcessor))
            {
                return this;
            }
            else
            {
                return null;
            }
        }
        #region Subscription

        /// <summary>
        /// Create subscription for the list
        /// </summary>
        /// <param name="listId">The list id.</param>
        /// <param name="siteURL">The site url.</param>
        /// <param name="notificationUrl">The notification url.</param>
        /// <returns>
        /// True if the subscription was created, otherwise false
        /// </returns>
        public bool CreateListSubscription(Guid listId, string siteURL, string notificationUrl)
        {
            if (string.IsNullOrWhiteSpace(siteURL))
            {
                // An empty or whitespace site URL fails before anything is stored, and it surfaces
                // as an exception, not as false.
                throw new ArgumentNullException("Invalid Site Url");
            }

            // The subscription expiry is five months from local time; the model and both stored
            // updates use this same value.
            DateTime expirationDateTime = DateTime.Now.AddMonths(5);

            try
            {
                // Change token shaped as "1;3;{list id};{UTC ticks};-1", which starts reading
                // changes from two days back. For example, if now is T, the ticks are those of T
                // minus two days in UTC.
                const string changeTokenFormat = @"1;3;{0};{1};-1";
                string id = listId.ToString();
                string taicksValue = DateTime.Now.AddDays(-2).ToUniversalTime().Ticks.ToString();
                string changeToken = string.Format(changeTokenFormat, id, taicksValue);

                // Create Webhook Subscription Model
                var webhooksSubscriptionModel = new Models.WebhooksSubscriptionModel
                {
                    ListId = listId,
                    SiteUrl = siteURL,
                    NotificationUrl = notificationUrl,
                    ExpirationDate = expirationDateTime
                };

                // The webhook details are stored before the subscription exists, with no
                // subscription id yet, so the list already has a start token.
                _dataService.UpdateWebhookDetails(listId, null, expirationDateTime, changeToken);
                ListSubscription listSubscription = _dataService.CreateListSubscription(webhooksSubscriptionModel);

                // When ResetChangeToken returns null, the locally built token is stored instead.
                string resultChangeToken = _dataService.ResetChangeToken(changeToken, siteURL, listId) ?? changeToken;

                // The second update records the new subscription id and the final token. It throws
                // if SubscriptionId is not a GUID string, and then the method returns false.
                _dataService.UpdateWebhookDetails(listId, new Guid(listSubscription.SubscriptionId), expirationDateTime, resultChangeToken);
            }
            catch (Exception exception)
            {
                using (var logger = new Logger())
                {
                    LogMessage(logger, string.Empty, exception, LogType.Error, "CreateListSubscription");
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Renew the subscription.<br />
        /// It checks for all subscriptions that are expired, and renews those subscriptions.
        /// to refresh all subscription, set the input parameter to true
        /// </summary>
        /// <param name="refreshAll">To refresh all subscribed lists</param>
        /// <returns></returns>
        public bool RenewSubscription(bool refreshAll = false)
        {
            try
            {
                List<ListSubscription> subscriptions;

                // By default only subscriptions returned by GetExpiredSubscriptions are renewed;
                // refreshAll renews every stored subscription.
                if (refreshAll == false)
                {
                    subscriptions = _dataService.GetExpiredSubscriptions();
                }
                else
                {
                    subscriptions = _dataService.GetAllSubscriptions();
                }

                return _dataService.RenewSubscription(subscriptions);
            }
            catch (Exception exception)
            {
                using (var logger = new Logger())
                {
                    LogMessage(logger, string.Empty, exception, LogType.Error, "UpdateWebhookSubscription");
                }

                return false;
            }
        }

        /// <summary>
        /// Renew the subscription for a particular list
        /// </summary>
        /// <param name="listId">The ListId</param>
        /// <returns></returns>
        public bool UpdateListSubscription(Guid listId)
        {
            Guid subscriptionId = Guid.Empty;
            try
            {
                List<ListSubscription> subscriptions = _dataService.GetSubscriptions(listId);

                // A list with no stored subscriptions reports false and makes no renewal call.
                if (subscriptions == null || subscriptions.Count == 0)
                {
                    return false;
                }

                // After the loop, subscriptionId holds the id of the last subscription in the
                // list. That is the id written back after renewal.
                foreach (var subscription in subscriptions)
                {
                    string subId = subscriptions.Find(x => x.SubscriptionId == subscription.SubscriptionId).SubscriptionId;
                    subscriptionId = new Guid(subId);
                }
                var result = _dataService.RenewSubscription(subscriptions);
                if (result)
                {
                    //update subscription id in WebHooks table after the subscription is renewed
                    _dataService.UpdateWebhookDetails(listId, subscriptionId);
                }
                return result;

            }
            catch (Exception exception)
            {
                using (var logger = new Logger())
                {
                    LogMessage(logger, string.Empty, exception, LogType.Error, "UpdateListSubscription");
                }

                return false;
            }
        }

        /// <summary>
        /// Removes the webhook subscription of a list that has no workflows
        /// </summary>
        /// <param name="listId">Guid listId</param>
        /// <returns>True if the subscription was removed or kept, false on failure.</returns>
        public bool DeleteListSubscription(Guid listId)
        {
            // Stays true when the list still has workflows, so keeping the subscription counts as
            // success.
            bool bReturn = true;

            try
            {
                // An empty list id returns false without reading any data.
                if (listId == Guid.Empty)
                {
                    return false;
                }

                DataTable dataTableResult = _dataService.ProcessListChanges(listId);

                // The first returned row is used; an empty result throws here and the method
                // returns false.
                string siteURL = dataTableResult.Rows[0]["SiteURL"].ToString();
                if (string.IsNullOrWhiteSpace(siteURL))
                {
                    throw new ArgumentNullException("Site Url cannot be null");
                }

                Guid IDOfList = new Guid(dataTableResult.Rows[0]["ListId"].ToString());
                string ChangeToken = dataTableResult.Rows[0]["ChangeToken"].ToString();
                Guid SubscriptionId = new Guid(dataTableResult.Rows[0]["SubscriptionId"].ToString());
                // An empty GUID is passed as the client state when deleting.
                Guid ClientStateId = Guid.Empty;

                var workflows = _dataService.GetWorkflowByListId(listId);

                // The subscription is deleted only when no workflow is found for the list.
                if (!workflows.Any())
                {
                    bReturn = _dataService.DeleteListSubscription(siteURL, IDOfList, ChangeToken, ClientStateId, SubscriptionId);
                }
            }
            catch (Exception exception)
            {
                using (var logger = new Logger())
                {
                    LogMessage(logger, string.Empty, exception, LogType.Error, "UnSubscribeListWebhooks");
                }

                return false;
            }

            return bReturn;
        }

        #endregion

        #region Event Processor

        /// <summary>
        /// Run event processor for given List ID.
        /// <para>
        /// This function is the main event processor. It checks for the list changes from last execution 
        /// allow to process minimum time.
        /// </para>
        /// <para>
        /// Note: Please go through the Change Token USES section in this article:
        ///       https://msdn.microsoft.com/en-us/library/office/dn292552.aspx
        /// </para>
        /// </summary>
        /// <param name="listId">List id.</param>
        public void ProcessListChanges(Guid listId)
        {
            try
            {
                // The stored site URL, change token and display name for the list come from the
                // first row of this result.
                DataTable dataTableResult = _dataService.ProcessListChanges(listId);

                string siteURL = dataTableResult.Rows[0]["SiteURL"].ToString();
                if (string.IsNullOrWhiteSpace(siteURL))
                {
                    throw new ArgumentNullException("Site Url cannot be null");
                }

                string changeToken = dataTableResult.Rows[0]["ChangeToken"].ToString();
                string listDisplayName = dataTableResult.Rows[0]["ListDisplayName"].ToString();

                // Reads and passes on the list's changes since the stored token.
                _dataService.ExecuteProcessListChanges(_cfgMgr, siteURL, listId, changeToken, listDisplayName);

                // remove checked out items from the destination site, if they have been discarded in source site
                _dataService.RemoveDiscardedCheckouts(siteURL, listId);
            }
            catch (Exception exception)
            {
                // Exceptions are only logged; callers get no sign that this run failed.
                using (var logger = new Logger())
                {
                    LogMessage(logger, string.Empty, exception, LogType.Error, "GetChangedListItems");
                }    
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Log Message
        /// </summary>
        /// <param name="logger">Logger</param>
        /// <param name="message">Message</param>
        /// <param name="exception">Exception</param>
        /// <param name="logtype">LogType</param>
        /// <param name="methodName">MethodName</param>
        public void LogMessage(Logger logger, string message, Exception exception, LogType logtype, string methodName)
        {
            // The Message case passes the message text for three arguments. A LogType not listed
            // here logs nothing.
            switch (logtype)
            {
                case LogType.Message:
                    logger.LogInformation(LogSourceTypes.SitefinityProcess, ExecutingAssembly, ExecutingClass, methodName, message, message, message);
                    break;
                case LogType.Warning:
                    logger.LogWarning(LogSourceTypes.SitefinityProcess, ExecutingAssembly, ExecutingClass, methodName, message);
                    break;
                case LogType.Error:
                    logger.LogError(LogSourceTypes.SitefinityProcess, ExecutingAssembly, ExecutingClass, methodName, exception, message);
                    break;
            }
        }
        #endregion
    }
}
