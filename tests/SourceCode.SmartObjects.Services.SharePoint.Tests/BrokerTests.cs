using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Security.UserRoleManager.Tests;
using SourceCode.SmartObjects.Services.Endpoints.Tests;
using SourceCode.SmartObjects.Services.Tests;
using Xunit;

namespace SourceCode.SmartObjects.Services.SharePoint.Tests
{
    /// <summary>
    /// The SharePoint broker (140) loaded by the SmartObjects broker (339), against a site on
    /// 127.0.0.1 that answers its REST reads and its client (CSOM) queries.
    /// </summary>
    public class BrokerTests
    {
        private static readonly XNamespace Ns = "http://schemas.microsoft.com/sharepoint/clientquery/2009";

        // What the site answers to a client query, by the name of the object path it loads.
        private static readonly Dictionary<string, string> Objects = new Dictionary<string, string>
        {
            ["Web"] = "{\"_ObjectType_\":\"SP.Web\",\"Title\":\"Team\",\"ServerRelativeUrl\":\"/sites/team\",\"Language\":1033,"
                + "\"RegionalSettings\":{\"_ObjectType_\":\"SP.RegionalSettings\",\"TimeZone\":{\"_ObjectType_\":\"SP.TimeZone\",\"Id\":13}}}",
            ["GetById"] = "{\"_ObjectType_\":\"SP.List\",\"Id\":\"/Guid(22222222-0000-4000-8000-000000000002)/\",\"Title\":\"Tasks\",\"BaseType\":0,"
                + "\"Fields\":{\"_ObjectType_\":\"SP.FieldCollection\",\"_Child_Items_\":[]},\"RootFolder\":{\"_ObjectType_\":\"SP.Folder\",\"ServerRelativeUrl\":\"/sites/team/Lists/Tasks\"}}",
            ["GetItemById"] = "{\"_ObjectType_\":\"SP.ListItem\",\"Id\":7,\"ID\":7,\"Title\":\"Buy milk\",\"ContentType\":{\"_ObjectType_\":\"SP.ContentType\",\"Name\":\"Item\"}}"
        };

        public BrokerTests()
        {
            // As the host server hosts the type: its logger and security manager, shared by every
            // instance the broker loads.
            var logger = Fake<ILogger>.Create((name, args) => null);
            new SharePointService().Init(
                Fake<IServiceMarshalling>.Create((name, args) => name == "GetHostedService" && (Type)args[0] == typeof(ILogger) ? logger : null),
                Fake<IServerMarshaling>.Create((name, args) => name == "GetSecurityManagerContext" ? Fake<ISecurityManager>.Create((n, a) => null) : null));
        }

        private static LocalService Site(List<string> requests)
        {
            return new LocalService((request, body) =>
            {
                lock (requests)
                    requests.Add(request.HttpMethod + " " + request.Url.AbsolutePath);
                if (request.Url.AbsolutePath == "/sites/team/_vti_bin/client.svc/ProcessQuery")
                    return Tuple.Create(200, "application/json", Answer(XElement.Parse(body)));
                if (request.Url.AbsolutePath == "/sites/team/_api/web")
                    return Tuple.Create(200, "application/json", "{\"d\":{\"Title\":\"Team\",\"Url\":\"http://" + request.Url.Authority + "/sites/team\",\"WebTemplate\":\"STS\",\"Lists\":{\"results\":[{\"Id\":\"22222222-0000-4000-8000-000000000002\",\"Title\":\"Tasks\",\"BaseTemplate\":100,\"Hidden\":false}]}}}");
                return Tuple.Create(404, "text/plain", "");
            });
        }

        private static string Answer(XElement request)
        {
            var answer = new System.Text.StringBuilder("[{\"SchemaVersion\":\"15.0.0.0\",\"LibraryVersion\":\"16.0.0.0\",\"ErrorInfo\":null,\"TraceCorrelationId\":\"7f2e0c9e-1111-4c22-9d33-000000000001\"}");
            var paths = request.Element(Ns + "ObjectPaths").Elements().ToDictionary(p => (string)p.Attribute("Id"));
            foreach (var query in request.Element(Ns + "Actions").Descendants(Ns + "Query").Where(q => q.Attribute("ObjectPathId") != null))
            {
                string json;
                if (Objects.TryGetValue((string)paths[(string)query.Attribute("ObjectPathId")].Attribute("Name"), out json))
                    answer.Append(",").Append((string)query.Attribute("Id")).Append(",").Append(json);
            }
            return answer.Append("]").ToString();
        }

        /// <summary>
        /// The site is described with an OAuth token (the mode the broker describes under), the
        /// describe type riding on the site url.
        /// </summary>
        private static XElement Describe(string siteUrl)
        {
            return BrokerHost.Describe(typeof(SharePointService), new Dictionary<string, string> { ["Site Url"] = siteUrl }, config =>
            {
                var authentication = config.Element("serviceauthentication");
                authentication.SetAttributeValue("useoauth", "true");
                authentication.SetAttributeValue("impersonate", "false");
                authentication.Element("oauthtoken").Value = "token-1";
            });
        }

        [Fact]
        public void TheBroker_DescribesTheSiteObjects_AndReadsAListItemThroughTheClientQuery()
        {
            var requests = new List<string>();
            using (var site = Site(requests))
            {
                var instance = Describe(site.Url + "sites/team?describetype=BySiteOrRootWeb");
                var objects = instance.Element("serviceobject").Element("objects").Elements("object").Select(o => (string)o.Attribute("name")).ToList();
                Assert.Contains("Management_List", objects);
                Assert.Contains("Management_Library", objects);

                var doc = new XmlDocument();
                var result = BrokerHost.Execute(typeof(SharePointService), instance, "Management_List", "GetListItemFieldValuesById", doc,
                    new Dictionary<string, string> { ["Id"] = "22222222-0000-4000-8000-000000000002", ["ListItemId"] = "7" });

                Assert.True(result.Status, BrokerHost.Messages(doc));
                var values = BrokerHost.Rows(result).ToDictionary(row => (string)row["Name"], row => (string)row["Value"]);
                Assert.Equal("Buy milk", values["Title"]);
                Assert.Equal("Item", values["ContentType"]);
                Assert.All(requests, request => Assert.Equal("POST /sites/team/_vti_bin/client.svc/ProcessQuery", request));
            }
        }
    

        /// <summary>
        /// A list's own content type id extends its parent's, so it is named after the longest
        /// known prefix: a task, not an item.
        /// </summary>
        [Fact]
        public void AContentTypeId_IsNamedAfterItsLongestKnownPrefix()
        {
            Assert.Equal("Task", RuntimeHelper.GetContentTypeNameFromStringId("0x010800A1B2C3D4E5F60718293A4B5C6D7E8F90"));
        }

        /// <summary>
        /// Describing the site's lists reads the web, its lists and their fields in one REST
        /// request, then the inclusion rules from the host server database, which is not here:
        /// the describe stops there with no objects.
        /// </summary>
        [Fact]
        public void TheListDescribe_ReadsTheWebOverRest_ThenStopsAtTheHostServerDatabase()
        {
            var requests = new List<string>();
            using (var site = Site(requests))
            {
                var instance = Describe(site.Url + "sites/team?describetype=ByList");

                Assert.Empty(instance.Element("serviceobject").Element("objects").Elements("object"));
                Assert.Equal(new[] { "GET /sites/team/_api/web" }, requests);
            }
        }
    }
}
