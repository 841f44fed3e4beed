using System;
using System.Net;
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
            HttpResponseMessage response = Post(new SPWebhookController(hub), "", "{\"value\":[{\"subscriptionId\":\"s1\",\"resource\":\"" + listId + "\"}]}");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.True(hub.Started.Wait(10000));
            Assert.Equal(listId, hub.ListId);
            Assert.Equal("http://sp.test/sites/orders|Orders", hub.SiteAndList);
        }

        [Fact]
        public void AWebhookValidationEchoesTheTokenAndABadBodyIsRefused()
        {
            var hub = new RecordingEventHub();

            HttpResponseMessage validation = Post(new SPWebhookController(hub), "?validationtoken=abc123", "");
            Assert.Equal(HttpStatusCode.OK, validation.StatusCode);
            Assert.Equal("abc123", validation.Content.ReadAsStringAsync().Result);

            Assert.Equal(HttpStatusCode.BadRequest, Post(new SPWebhookController(hub), "", "{not json").StatusCode);
            Assert.False(hub.Started.IsSet);
        }

        [Fact]
        public void AProvisioningEventNeedsItsProperties()
        {
            Assert.Throws<ArgumentNullException>(() => new ProvisioningEventService().ProcessOneWayEvent(null));
            // Without a host server connection string the web provisioned event stops quietly.
            new RemoteEventService().ProcessOneWayEvent(new RemoteEventProperties { EventType = RemoteEventType.WebProvisioned, WebEventProperties = new RemoteWebEventProperties { FullUrl = "http://sp.test/sites/new" } });
        }

        static HttpResponseMessage Post(SPWebhookController controller, string query, string body)
        {
            controller.Configuration = new HttpConfiguration();
            controller.Request = new HttpRequestMessage(HttpMethod.Post, "http://events.test/api/SPWebhook" + query) { Content = new StringContent(body) };
            return controller.HandleRequest();
        }

        sealed class RecordingEventHub : IEventHubHelper
        {
            public readonly ManualResetEventSlim Started = new ManualResetEventSlim();
            public Guid ListId;
            public string SiteAndList;

            public ListSubscription GetSharePointListSubscription(Guid listId)
            {
                return new ListSubscription { ListId = listId.ToString(), SiteURL = "http://sp.test/sites/orders", ListDisplayName = "Orders" };
            }

            public void StartProcess(Guid listId, string siteUrl, string listDisplayName)
            {
                ListId = listId;
                SiteAndList = siteUrl + "|" + listDisplayName;
                Started.Set();
            }
        }
    }
}
