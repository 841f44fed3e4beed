/*
 * Sends template push notifications through an Azure Notification Hub to recipients given as one
 * delimited string. The constructor checks its dependencies and reads the hub connection string
 * and hub name once. It then loads the environment id and builds both the hub client and a
 * DestinationExtractor seeded with that id. SendPush starts an async void send and returns without
 * waiting, so callers get no result and no exception, and failures are only logged.
 */
using Microsoft.Azure.NotificationHubs;
using SourceCode.Logging;
using System;
using System.Collections.Generic;

namespace SourceCode.PushNotification
{
    public class PushNotifications:INotifications
    {
        private const int PUSH_SEND_ERROR = 31006;
        private readonly string _envId;
        private NotificationHubClient Hub { get; }
        private DestinationExtractor DestinationExtractor { get; }
        private ILogger _logger;
        public PushNotifications(IAzurePushConfiguration notificationSettings, IUniqueIdLoader uniqueIdLoader, ILogger logger)
        {
            if (notificationSettings == null)
            {
                throw new ArgumentNullException("notificationSettings");
            }

            if (uniqueIdLoader == null)
            {
                throw new ArgumentNullException("uniqueIdLoader");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            string connectionString = notificationSettings.PushConnectionString;
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new Exception(Properties.Resource.AzureConnectionStringEmpty);
            }

            string hubName = notificationSettings.HubName;
            if (string.IsNullOrEmpty(hubName))
            {
                throw new Exception(Properties.Resource.AzureHubNameEmpty);
            }

            // A null id becomes empty, so the tags are then just the stripped addresses.
            _envId = uniqueIdLoader.RetrieveUniqueId ?? string.Empty;
             this.DestinationExtractor = new DestinationExtractor(_envId);
            Hub = NotificationHubClient.CreateClientFromConnectionString(connectionString, hubName);
           _logger = logger;
        }

        private async void SendPushImpl(string to)
        {
            try
            {
                var tos = this.DestinationExtractor.BuildDestinationFromEmails(to);
                // With no usable recipient, nothing is sent.
                if (tos?.Count < 1)
                {
                    return;
                }

                var templateParamList = new Dictionary<string, string>();
                // Every tag receives the same parameters: an empty messageParam and
                // contentAvailable set to "true".
                templateParamList["messageParam"] = string.Empty;
                templateParamList["contentAvailable"] = "true";

                await Hub.SendTemplateNotificationAsync(templateParamList, tos);

            }
            catch (Exception e)
            {
                // The inner exception, when present, is logged in place of its wrapper, with its
                // text as the message argument.
                var innerException = e.InnerException ?? e;
             _logger?.LogExceptionMsg(typeof(PushNotifications).FullName, PUSH_SEND_ERROR, new string[] { innerException.ToString()}, innerException);
            }
            
        }

        public void SendPush(string to)
        {
            SendPushImpl(to);
        }

    }
}
