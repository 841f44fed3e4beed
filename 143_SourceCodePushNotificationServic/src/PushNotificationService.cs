/*
 * Turns worklist events into push notifications as a hosted service. Init gets the logger, reads
 * the HostServer connection string and subscribes to two action-rights events. Each handler only
 * wraps the work in a closure and passes it to the throttler, so the sending runs later on the
 * throttler's timer. That deferred work checks that push is enabled and that the event carries
 * destinations. It then builds the push sender and destination resolver on first use, expands the
 * destinations into recipients and sends one push to all of them.
 */
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Services;
using SourceCode.KO.Eventing;
using SourceCode.Logging;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace SourceCode.PushNotification.Service
{
    public class PushNotificationService : HostableService
    {
        private ILogger _logger = null;
        private INotifications _notification = null;
        private ICheckPushEnabled _notificationSettings = null;
        private DestinationResolver _destinationResolver = null;
        private IActionThrottler _throttler = null;
        private IIdentityService _idSvc = null;
        private const int NOTIFICATION_SERVICE_INIT = 31001;
        private const int ACTION_INSTANCE_RIGHTS_ADDED_EVENT_RECEIVED = 31002;
        private const int WORKLIST_ITEM_ADDED_EVENT_RECEIVED = 31003;
        private const int EVENT_CONTEXT_NULL = 31004;
        private const int PUSH_RECIPIENTS_EXTRACTED = 31005;
        private const int PUSH_SEND_ERROR = 31006;
        private const int PUSH_NOT_ENABLED = 31007;
        private const int NO_RECIPIENTS_IN_CONTEXT = 31008;
        private const int NO_ID_SERVICE = 31009;
        private const int NO_DESTINATION_RESOLVER = 31010;
        private IServiceMarshalling _serviceMarshalling = null;
        /// <summary>
        /// This flag is read and written from timer callbacks, which may run on different threads.
        /// It limits the push-not-enabled message to once for each stretch in which push is
        /// disabled.
        /// </summary>
        private volatile bool _hasLoggedPushEnabled = false;
        private string _connectionString = "";
        public override void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            if (serviceMarshalling != null)
            {
                // The logger stays null when no marshalling object is passed, and every log call
                // below checks for that.
                _logger = (ILogger) serviceMarshalling.GetHostedService(typeof(ILogger).FullName);
            }
            _serviceMarshalling = serviceMarshalling;
            _connectionString = ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString;
            _notificationSettings = new AzureConfigNotificationSettings(_connectionString);
            // The throttler's send rate is read from configuration once, here.
            _throttler = new InMemoryPushThrottler(new GeneralServerSettings(), _logger);
            KO.Eventing.ActionRightsEvents.OnActionInstanceRightsAdded += ActionRightsEvents_OnActionInstanceRightsAdded;
            KO.Eventing.ActionRightsEvents.OnWorklistItemAdded += ActionRightsEvents_OnWorklistItemAdded;
            LogMessage(NOTIFICATION_SERVICE_INIT);
        }

        private void SetupNotifications()
        {
            // Creation is retried on each event until it succeeds, because a failed attempt is
            // only logged and leaves the field null.
            if(_notification != null) return;
            try
            {
                _notification = new PushNotifications(new AzureConfigNotificationSettings(_connectionString), new EnvironmentIdLoader(_connectionString), _logger);
            }
            catch (Exception ex)
            {
                if (_logger != null)
                    _logger.LogExceptionMsg(typeof(PushNotificationService).FullName, PUSH_SEND_ERROR, new string[] { "Push Setup " + ex.ToString() }, ex);
            }
        }

        private void SetupDestinationResolver()
        {
            if (_idSvc == null)
            {
                // The identity service is looked up on first use rather than in Init. A failed
                // lookup is logged and tried again on later events.
                _idSvc = (IIdentityService)_serviceMarshalling.GetHostedService(typeof(IIdentityService).FullName);
                if (_idSvc == null)
                {
                    LogMessage(NO_ID_SERVICE);
                }
            }
            if (_destinationResolver == null )
            {
                if (_idSvc != null)
                {
                    _destinationResolver = new DestinationResolver(_idSvc);
                }
            }
        }

        public void ActionRightsEvents_OnActionInstanceRightsAdded(WorklistItemContext worklistitem)
        {
            LogMessage(ACTION_INSTANCE_RIGHTS_ADDED_EVENT_RECEIVED);
            // The closure captures this event's context so the work can run later, when the
            // throttler's timer reaches it.
            _throttler.OnEventReceived(() => ManageEventReceived(worklistitem));
        }

        public void ActionRightsEvents_OnWorklistItemAdded(WorklistItemInstanceContext worklistitem)
        {
            LogMessage(WORKLIST_ITEM_ADDED_EVENT_RECEIVED);
            _throttler.OnEventReceived(() => ManageEventReceived(worklistitem));
        }

        private void ManageEventReceived(WorklistItemContext worklistitem)
        {
            // When push is disabled or the event has no destination list, the method returns
            // without building the sender.
            if (!CheckPushPassesPrerequisite(worklistitem))
            {
                return;
            }

            SetupNotifications();

            if (_notification == null)
            {
                LogMessage(PUSH_SEND_ERROR, new[] { "Notifications is null" });
                return;
            }
            string destinations = ExtractDestination(worklistitem);

            // An empty result comes only from an empty destination list, since names that cannot
            // be expanded are still kept.
            if (string.IsNullOrEmpty(destinations))
            {
                LogMessage(NO_RECIPIENTS_IN_CONTEXT);
                return;
            }

            LogMessage(PUSH_RECIPIENTS_EXTRACTED, new[] { destinations });

            // Send failures are logged and not rethrown.
            try
            {
                _notification.SendPush(destinations);
            }
            catch (Exception ex)
            {
                if (_logger != null)
                    _logger.LogExceptionMsg(typeof(PushNotificationService).FullName, PUSH_SEND_ERROR, new string[] { ex.ToString() }, ex);
            }
        }

        private bool CheckPushPassesPrerequisite(WorklistItemContext worklistitem)
        {
            if (!_notificationSettings.IsPushEnabled)
            {
                if (!_hasLoggedPushEnabled)
                {
                    LogMessage(PUSH_NOT_ENABLED);
                    _hasLoggedPushEnabled = true;
                }

                return false;
            }

            // Clearing the flag once push is enabled lets a later disable be logged again.
            _hasLoggedPushEnabled = false;

            if (worklistitem?.EventDestinations == null)
            {
                LogMessage(EVENT_CONTEXT_NULL);
                return false;
            }

            return true;

        }

        private string ExtractDestination(WorklistItemContext itemContext)
        {
            string destinations = "";
            SetupDestinationResolver();
            var uniqueRecipients = new Dictionary<string, int>();

            // Names are de-duplicated here. When the same name appears twice, the type of its
            // first occurrence is kept.
            foreach (KO.Destination destination in itemContext.EventDestinations)
            {
                if (!uniqueRecipients.ContainsKey(destination.Name))
                    uniqueRecipients.Add(destination.Name, (int) destination.Type);
            }
            try
            {
                if (_destinationResolver == null)
                {
                    LogMessage(NO_DESTINATION_RESOLVER);
                    // Without an identity service, the names are sent as given.
                    destinations = GetDefaultDestinations(uniqueRecipients);
                }
                else
                {
                    destinations = _destinationResolver.ResolveDestinations(uniqueRecipients);
                }
                
            }
            catch (Exception ex)
            {
                if (_logger != null)
                    _logger.LogExceptionMsg(typeof(PushNotificationService).FullName, PUSH_SEND_ERROR, new string[] {ex.ToString()}, ex);
                // If resolving throws, the raw destination names are sent instead, joined the same
                // way as the resolver's output.
                destinations = GetDefaultDestinations(uniqueRecipients);
            }

            return destinations;
        }

        private string GetDefaultDestinations(Dictionary<string, int> dictionary)
        {
            // Joins the names without expanding them; for example, keys A and B give "A,B".
            return string.Join(",", dictionary.Select(x => x.Key));
        }

        private void LogMessage(int messageId)
        {
            if (_logger != null)
                _logger.LogMessage(typeof(PushNotificationService).FullName, messageId);
        }
        private void LogMessage(int messageId, string[] message)
        {
            if (_logger != null)
                _logger.LogMessage(typeof(PushNotificationService).FullName, messageId, message);
        }
    }
}
