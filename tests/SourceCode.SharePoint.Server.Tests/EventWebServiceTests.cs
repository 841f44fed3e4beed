/*
 * Tests the SharePoint event web service in two ways. The first posts webhook bodies straight to
 * an SPWebhookController that is built around a recording IEventHubHelper. The second starts the
 * site under xsp4 on a free loopback port and sends it SOAP remote events and a webhook
 * validation. The recording hub answers subscription lookups from its Subscriptions dictionary and
 * records each StartProcess call, setting an event so tests can wait for starts that may come
 * after the response. Post puts a fresh configuration and request on a controller before it calls
 * HandleRequest.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.Http;
using System.Threading;
using System.Web.Http;
using SourceCode.SharePoint15.Event.WebService;
using SourceCode.SharePoint15.Event.WebService.Controllers;
using SourceCode.SharePoint15.Event.WebService.Helpers;
using SourceCode.SharePoint15.Event.WebService.Models;
using Xunit;

namespace SourceCode.SharePoint.Server.Tests
{
    public class EventWebServiceTests
    {
        [Fact]
        public void AWebhookNotificationStartsTheProcessOfItsList()
        {
            Guid listId = Guid.NewGuid();
            var hub = new RecordingEventHub();
            // The subscription stored for the list has to match the notification's subscriptionId
            // before anything starts; the test with "s9" shows a mismatch.
            hub.Subscriptions[listId] = "s1";
            HttpResponseMessage response = Post(new SPWebhookController(hub), "", "{\"value\":[{\"subscriptionId\":\"s1\",\"resource\":\"" + listId + "\"}]}");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // A bounded wait, because the start may only happen after HandleRequest has returned.
            Assert.True(hub.Started.Wait(10000));
            Assert.Equal(listId, hub.ListId);
            // The site URL and list title come from the hub's own subscription answer, and
            // StartProcess joins them with "|".
            Assert.Equal("http://sp.test/sites/orders|Orders", hub.SiteAndList);
        }

        [Fact]
        public void EveryNotificationOfABatchedWebhookCallStartsItsListAndAnEmptyBatchIsRefused()
        {
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            var hub = new RecordingEventHub();
            hub.Subscriptions[first] = "s1";
            hub.Subscriptions[second] = "s2";
            HttpResponseMessage response = Post(new SPWebhookController(hub), "", "{\"value\":[{\"subscriptionId\":\"s1\",\"resource\":\"" + first + "\"},{\"subscriptionId\":\"s2\",\"resource\":\"" + second + "\"}]}");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Polls until both lists are recorded. The order is compared after sorting because the
            // two starts may arrive either way round.
            Assert.True(SpinWait.SpinUntil(() => hub.ListIds.Count == 2, 10000));
            Assert.Equal(new[] { first, second }.OrderBy(g => g), hub.ListIds.OrderBy(g => g));
            // A body whose value array is empty is answered with BadRequest, so a batch needs at
            // least one notification.
            Assert.Equal(HttpStatusCode.BadRequest, Post(new SPWebhookController(hub), "", "{\"value\":[]}").StatusCode);
        }

        [Fact]
        public void ANotificationFromAnotherSubscriptionThanTheListsStartsNothing()
        {
            Guid listId = Guid.NewGuid();
            var hub = new RecordingEventHub();
            hub.Subscriptions[listId] = "s1";
            // The notification names "s9" while the list's subscription is "s1".
            Post(new SPWebhookController(hub), "", "{\"value\":[{\"subscriptionId\":\"s9\",\"resource\":\"" + listId + "\"}]}");

            // This wait is expected to time out. Two seconds is all the time a wrongly started
            // process has to show up.
            Assert.False(hub.Started.Wait(2000));
        }

        [Fact]
        public void AWebhookValidationEchoesTheTokenAndABadBodyIsRefused()
        {
            var hub = new RecordingEventHub();

            // A validationtoken query with an empty body is answered with the token itself as the
            // content.
            HttpResponseMessage validation = Post(new SPWebhookController(hub), "?validationtoken=abc123", "");
            Assert.Equal(HttpStatusCode.OK, validation.StatusCode);
            Assert.Equal("abc123", validation.Content.ReadAsStringAsync().Result);

            Assert.Equal(HttpStatusCode.BadRequest, Post(new SPWebhookController(hub), "", "{not json").StatusCode);
            // IsSet is read without waiting, since neither request should lead to a start.
            Assert.False(hub.Started.IsSet);
        }

        [Fact]
        public void AProvisioningEventNeedsItsProperties()
        {
            // Null properties throw ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new ProvisioningEventService().ProcessOneWayEvent(null));
            // Without a host server connection string the web provisioned event stops quietly.
            new RemoteEventService().ProcessOneWayEvent(new RemoteEventProperties { EventType = RemoteEventType.WebProvisioned, WebEventProperties = new RemoteWebEventProperties { FullUrl = "http://sp.test/sites/new" } });
        }

        [Fact]
        public void TheSiteTakesRemoteEventsAndWebhookCallsAsSharePointPostsThem()
        {
            // Climbs five directories up from the test output folder to reach the site folder.
            string site = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../073_SourceCodeSharePoint15EventWebSe/site"));
            string log = Path.Combine(Path.GetTempPath(), "events-log-" + Guid.NewGuid().ToString("N"));
            // Binding to port 0 lets the system choose a free port. The listener is stopped again
            // so the server can take that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var start = new ProcessStartInfo("mono", $"\"{typeof(Xsp4.Program).Assembly.Location}\" --root \"{site}\" --port {port}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // The receivers log to the event log, which Mono keeps in files there.
            start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + log;
            var server = Process.Start(start);
            try
            {
                // The first output line, "Listening on", shows the server is ready before any
                // request is sent.
                Assert.StartsWith("Listening on", server.StandardOutput.ReadLine());
                string url = $"http://127.0.0.1:{port}/";
                // In the envelope, {0} takes the operation element name and {1} the contents of
                // properties.
                const string Envelope = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><{0} xmlns=\"http://schemas.microsoft.com/sharepoint/remoteapp/\"><properties xmlns:a=\"http://schemas.datacontract.org/2004/07/Microsoft.SharePoint.Client.EventReceivers\">{1}</properties></{0}></s:Body></s:Envelope>";

                // An event SharePoint waits on is answered with the receiver's result.
                Assert.Contains("<ProcessEventResponse xmlns=\"http://schemas.microsoft.com/sharepoint/remoteapp/\"><ProcessEventResult",
                    Soap(url, "ProcessEvent", string.Format(Envelope, "ProcessEvent", "<a:EventType>ItemAdding</a:EventType>")));

                // An item added event is logged and runs up to the host server, which is not running.
                Soap(url, "ProcessOneWayEvent", string.Format(Envelope, "ProcessOneWayEvent", "<a:EventType>ItemAdded</a:EventType><a:ItemEventProperties><a:AfterProperties /><a:ListId>5a0e1b4c-5f0e-4c36-9a48-2c1c0c6e2f11</a:ListId><a:ListItemId>1</a:ListItemId><a:ListTitle>Orders</a:ListTitle><a:WebUrl>http://sp.test/sites/orders</a:WebUrl></a:ItemEventProperties>"));
                // Polls for up to 30 seconds for a log file that mentions "Connection refused",
                // which shows the receiver reached its host server connection.
                Assert.True(SpinWait.SpinUntil(() => Directory.Exists(log) && Directory.GetFiles(log, "*.log", SearchOption.AllDirectories).Any(f => File.ReadAllText(f).Contains("Connection refused")), 30000));

                // A webhook subscription is validated by its token coming back.
                Assert.Equal("abc123", new WebClient { Proxy = null }.UploadString(url + "api/SPWebhook?validationtoken=abc123", ""));
            }
            finally
            {
                // The server is killed in finally so that it does not outlive a failing test, and
                // the log directory is removed.
                server.Kill();
                if (Directory.Exists(log))
                    Directory.Delete(log, true);
            }
        }

        /// <summary>
        /// Posts a SOAP envelope to RemoteEventService.svc. The SOAPAction header names the
        /// IRemoteEventService operation, and the response body is returned.
        /// </summary>
        static string Soap(string url, string operation, string envelope)
        {
            // With Proxy null, loopback requests are sent directly.
            var client = new WebClient { Proxy = null };
            client.Headers["Content-Type"] = "text/xml; charset=utf-8";
            client.Headers["SOAPAction"] = "\"http://schemas.microsoft.com/sharepoint/remoteapp/IRemoteEventService/" + operation + "\"";
            return client.UploadString(url + "RemoteEventService.svc", envelope);
        }

        static HttpResponseMessage Post(SPWebhookController controller, string query, string body)
        {
            // Configuration and Request are set before HandleRequest is called. The query is
            // appended to the URL, so a validation token arrives as a query parameter.
            controller.Configuration = new HttpConfiguration();
            controller.Request = new HttpRequestMessage(HttpMethod.Post, "http://events.test/api/SPWebhook" + query) { Content = new StringContent(body) };
            return controller.HandleRequest();
        }

        sealed class RecordingEventHub : IEventHubHelper
        {
            /// <summary>
            /// Set by each StartProcess call, so tests can wait on the first start.
            /// </summary>
            public readonly ManualResetEventSlim Started = new ManualResetEventSlim();
            /// <summary>
            /// Holds every started list id, so batched starts can be counted.
            /// </summary>
            public readonly System.Collections.Concurrent.ConcurrentQueue<Guid> ListIds = new System.Collections.Concurrent.ConcurrentQueue<Guid>();
            public readonly System.Collections.Concurrent.ConcurrentDictionary<Guid, string> Subscriptions = new System.Collections.Concurrent.ConcurrentDictionary<Guid, string>();
            public Guid ListId;
            public string SiteAndList;

            public ListSubscription GetSharePointListSubscription(Guid listId)
            {
                // A list with no stored subscription gets a null SubscriptionId, so no
                // notification can match it.
                return new ListSubscription { ListId = listId.ToString(), SiteURL = "http://sp.test/sites/orders", ListDisplayName = "Orders", SubscriptionId = Subscriptions.TryGetValue(listId, out string subscriptionId) ? subscriptionId : null };
            }

            public void StartProcess(Guid listId, string siteUrl, string listDisplayName)
            {
                ListId = listId;
                SiteAndList = siteUrl + "|" + listDisplayName;
                ListIds.Enqueue(listId);
                // Set comes last so the fields are written before a waiting test reads them.
                Started.Set();
            }
        }
    }
}
