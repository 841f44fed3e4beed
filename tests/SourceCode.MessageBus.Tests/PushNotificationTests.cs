/*
 * Checks how PushNotifications turns a recipient list into a single request to a hub that
 * HubServer serves on this machine, and what it logs when nothing can be sent. Settings supplies
 * both the hub connection and the unique id prefix. Record hooks a recording extension into the
 * host engine's logger, and Logged polls that recording for a message id. The tests share the
 * HostFixture of the Host collection, so each recording gets a name of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.KO.Eventing;
using SourceCode.Logging;
using SourceCode.Logging.Extension;
using SourceCode.PushNotification;
using SourceCode.PushNotification.Service;
using Xunit;

namespace SourceCode.MessageBus.Tests
{
    /// <summary>
    /// Push notifications: built for the recipients of a worklist item and handed to the
    /// environment's notification hub, here a hub on this machine.
    /// </summary>
    [Collection("Host")]
    public class PushNotificationTests
    {
        /// <summary>
        /// Implements both interfaces, so the same instance is passed twice to the
        /// PushNotifications constructor; the endpoint is a local address rather than a cloud hub.
        /// </summary>
        private class Settings : IAzurePushConfiguration, IUniqueIdLoader
        {
            public string PushConnectionString { get { return "Endpoint=http://127.0.0.1:5474/;SharedAccessKeyName=DefaultFullSharedAccessSignature;SharedAccessKey=c2VjcmV0"; } }
            public string HubName { get { return "tasks"; } }
            /// <summary>
            /// Prefixed to each recipient's tag, as in the tags the first test expects.
            /// </summary>
            public string RetrieveUniqueId { get { return "env1-"; } }
        }

        private readonly HostFixture _host;

        public PushNotificationTests(HostFixture host)
        {
            _host = host;
        }

        private RecordingExtension Record()
        {
            // A new name on each call keeps this test's log location apart from those that earlier
            // tests added to the shared host.
            var recorded = new RecordingExtension { Name = "Push" + Guid.NewGuid().ToString("N") };
            var logger = (Logger)_host.Engine.GetServiceMarshallingContext().GetHostedService(typeof(Logger).ToString());
            logger.AddExtension(recorded);
            // Routes every severity of the default scope to the recording, so any message id the
            // push code logs is captured.
            logger.AddLogLocation(Logger.DefaultScope, recorded.Name, true, Severity.All);
            return recorded;
        }

        private static bool Logged(RecordingExtension recorded, long id, int timeout = 5000)
        {
            // Polls until a message with the id is recorded, or returns false once the timeout in
            // milliseconds passes; the lock guards the list while the logger may still be adding
            // to it.
            return System.Threading.SpinWait.SpinUntil(() => { lock (recorded.Messages) return recorded.Messages.Any(m => m.MessageID == id); }, timeout);
        }

        [Fact]
        public void NotificationGoesToTheHubTaggedWithTheRecipients()
        {
            using (var hub = new HubServer())
            {
                var settings = new Settings();
                // The trailing comma and the space after the semicolon must not produce extra
                // recipients: the expected tags hold exactly two entries.
                new PushNotifications(settings, settings, (Logger)_host.Engine.GetServiceMarshallingContext().GetHostedService(typeof(Logger).ToString())).SendPush("alice@example.com; bob.smith@example.com,");

                Assert.True(hub.Received.Wait(5000));
                var request = hub.Requests.Single();
                Assert.Equal("/tasks/messages/?api-version=2015-01", request.RawUrl);
                Assert.Equal("template", request.Headers["ServiceBusNotification-Format"]);
                // Each recipient becomes the prefix plus its address with the at sign and dots
                // removed, and the tags are joined by " || ".
                Assert.Equal("env1-aliceexamplecom || env1-bobsmithexamplecom", request.Headers["ServiceBusNotification-Tags"]);
                Assert.StartsWith("SharedAccessSignature sr=", request.Headers["Authorization"]);
                Assert.Contains("&skn=DefaultFullSharedAccessSignature", request.Headers["Authorization"]);
                // The template body carries an empty message parameter and asks for background
                // content delivery.
                Assert.Equal("{\"messageParam\":\"\",\"contentAvailable\":\"true\"}", hub.Bodies.Single());
            }
        }

        [Fact]
        public void HubRefusalIsLoggedAndNoAddressSendsNothing()
        {
            var recorded = Record();
            var logger = (Logger)_host.Engine.GetServiceMarshallingContext().GetHostedService(typeof(Logger).ToString());
            using (var hub = new HubServer { Status = 401 })
            {
                var settings = new Settings();
                var push = new PushNotifications(settings, settings, logger);
                // Separators alone give no recipient and no request, so the refused call below is
                // the only one that reaches the hub.
                push.SendPush("; ,");
                push.SendPush("alice@example.com");

                // 31006 is also the id that a null recipient list logs in the next test.
                Assert.True(Logged(recorded, 31006));
                Assert.Single(hub.Requests);
            }
        }

        [Fact]
        public void NoRecipientAtAllIsLoggedAndSendsNothing()
        {
            var recorded = Record();
            var logger = (Logger)_host.Engine.GetServiceMarshallingContext().GetHostedService(typeof(Logger).ToString());
            using (var hub = new HubServer())
            {
                var settings = new Settings();
                new PushNotifications(settings, settings, logger).SendPush(null);

                Assert.True(Logged(recorded, 31006));
                Assert.Empty(hub.Requests);
            }
        }

        [Fact]
        public void HostedServiceHearsOfNewWorklistItemsAndStopsWhereItReadsThePushSettings()
        {
            var recorded = Record();
            var service = new PushNotificationService();
            service.Init(_host.Engine.GetServiceMarshallingContext(), _host.Engine.GetServerMarshallingContext());
            // An empty item context is enough to start the throttled push path.
            service.ActionRightsEvents_OnWorklistItemAdded(new WorklistItemInstanceContext());

            // The throttled push first reads whether push is on, from the workspace management
            // server: there is none, so neither "not enabled" (31007) nor "no context" (31004) follows.
            Assert.True(Logged(recorded, 31001));
            Assert.True(Logged(recorded, 31003));
            // The first check waits up to a second; the second can use a zero timeout because that
            // second has already passed, and || skips it if 31007 turns up.
            Assert.False(Logged(recorded, 31007, 1000) || Logged(recorded, 31004, 0));
        }
    }
}
