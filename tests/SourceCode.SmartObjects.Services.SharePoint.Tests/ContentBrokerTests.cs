/*
 * Runs the content broker against an in-process site that answers client object model queries and
 * the taxonomy SOAP service from canned JSON and XML. Site records each request and routes it by
 * path. Answer reads the query XML, looks up the object path each Query action loads, and replies
 * with the canned object for that path's name under the query's id. Each test describes a service
 * instance through BrokerHost, then inspects the described Tasks object or executes a taxonomy
 * method, and finally checks the requests the site received.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Tests;
using SourceCode.SmartObjects.Services.SharePoint.Content;
using SourceCode.SmartObjects.Services.Tests;
using Xunit;

namespace SourceCode.SmartObjects.Services.SharePoint.Tests
{
    /// <summary>
    /// The older SharePoint content broker (163, on the client 056 and the common part 061) loaded
    /// by the SmartObjects broker (339), against a site on 127.0.0.1 that answers its client
    /// (CSOM) queries.
    /// </summary>
    public class ContentBrokerTests
    {
        /// <summary>
        /// The client query namespace; Answer looks up the ObjectPaths and Actions elements only in
        /// it.
        /// </summary>
        private static readonly XNamespace Ns = "http://schemas.microsoft.com/sharepoint/clientquery/2009";

        /// <summary>
        /// Three list fields: a read-only counter ID, a Text field Title and a hidden File field
        /// FileLeafRef. Each field is written as Field1, the last digit of its id, its own
        /// properties, then Field2.
        /// </summary>
        private const string Fields = "{\"_ObjectType_\":\"SP.FieldCollection\",\"_Child_Items_\":["
            + Field1 + "1)/\",\"InternalName\":\"ID\",\"StaticName\":\"ID\",\"Title\":\"ID\",\"TypeAsString\":\"Counter\",\"Hidden\":false,\"ReadOnlyField\":true" + Field2 + ","
            + Field1 + "2)/\",\"InternalName\":\"Title\",\"StaticName\":\"Title\",\"Title\":\"Title\",\"TypeAsString\":\"Text\",\"Hidden\":false,\"ReadOnlyField\":false" + Field2 + ","
            + Field1 + "3)/\",\"InternalName\":\"FileLeafRef\",\"StaticName\":\"FileLeafRef\",\"Title\":\"Name\",\"TypeAsString\":\"File\",\"Hidden\":true,\"ReadOnlyField\":false" + Field2 + "]}";

        /// <summary>
        /// The start of a field object, up to the last digit of its id; every use in Fields
        /// completes it with a digit and the end of the id.
        /// </summary>
        private const string Field1 = "{\"_ObjectType_\":\"SP.Field\",\"Id\":\"/Guid(33333333-0000-4000-8000-00000000000";
        /// <summary>
        /// The properties all three fields share, ending with the close of the field object.
        /// </summary>
        private const string Field2 = ",\"Description\":\"\",\"Required\":false,\"Sealed\":false,\"SchemaXml\":\"<Field />\"}";

        /// <summary>
        /// A single content type, Item, which carries the same three fields as the list.
        /// </summary>
        private const string ContentTypes = "{\"_ObjectType_\":\"SP.ContentTypeCollection\",\"_Child_Items_\":["
            + "{\"_ObjectType_\":\"SP.ContentType\",\"Id\":{\"_ObjectType_\":\"SP.ContentTypeId\",\"StringValue\":\"0x0100AA\"},\"Name\":\"Item\",\"Hidden\":false,\"Fields\":" + Fields + "}]}";

        /// <summary>
        /// The site's only list, with its root folder, fields and content types inline, so the same
        /// JSON answers a query by title, by id or through the list collection.
        /// </summary>
        private const string TasksList = "{\"_ObjectType_\":\"SP.List\",\"Id\":\"/Guid(22222222-0000-4000-8000-000000000002)/\",\"Title\":\"Tasks\",\"Description\":\"\",\"BaseType\":0,\"BaseTemplate\":100,"
            + "\"Hidden\":false,\"AllowContentTypes\":true,\"ContentTypesEnabled\":false,\"EnableAttachments\":true,\"EnableFolderCreation\":false,\"EnableModeration\":false,\"EnableVersioning\":false,\"EnableMinorVersions\":false,\"ItemCount\":1,\"ImageUrl\":\"/_layouts/images/itgen.gif\","
            + "\"RootFolder\":{\"_ObjectType_\":\"SP.Folder\",\"Name\":\"Tasks\",\"ServerRelativeUrl\":\"/sites/team/Lists/Tasks\",\"ItemCount\":1},"
            + "\"Fields\":" + Fields + ",\"ContentTypes\":" + ContentTypes + "}";

        // What the site answers to a client query, by the name of the object path it loads.
        private static readonly Dictionary<string, string> Objects = new Dictionary<string, string>
        {
            ["Web"] = "{\"_ObjectType_\":\"SP.Web\",\"Id\":\"/Guid(11111111-0000-4000-8000-000000000001)/\",\"Title\":\"Team Site\",\"ServerRelativeUrl\":\"/sites/team\",\"Language\":1033,"
                + "\"RegionalSettings\":{\"_ObjectType_\":\"SP.RegionalSettings\",\"TimeZone\":{\"_ObjectType_\":\"SP.TimeZone\",\"Id\":13}}}",
            ["Site"] = "{\"_ObjectType_\":\"SP.Site\",\"Url\":\"http://127.0.0.1/sites/team\",\"ServerRelativeUrl\":\"/sites/team\"}",
            ["Lists"] = "{\"_ObjectType_\":\"SP.ListCollection\",\"_Child_Items_\":[" + TasksList + "]}",
            ["GetByTitle"] = TasksList,
            ["GetById"] = TasksList,
            ["Fields"] = Fields,
            ["ContentTypes"] = ContentTypes,
            ["Folders"] = "{\"_ObjectType_\":\"SP.FolderCollection\",\"_Child_Items_\":[]}"
        };

        // The taxonomy web service's term set: one term with children, and one without, for which
        // the service leaves out the child flag (a69).
        private static readonly string TermSet = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
            + "<GetChildTermsInTermSetResponse xmlns=\"http://schemas.microsoft.com/sharepoint/taxonomy/soap/\"><GetChildTermsInTermSetResult>"
            + System.Security.SecurityElement.Escape("<TermStore>"
                + "<T a9=\"44444444-0000-4000-8000-000000000001\"><LS><TL a32=\"Europe\" a31=\"true\" /></LS><TMS><TM a24=\"55555555-0000-4000-8000-000000000001\" a69=\"true\" /></TMS></T>"
                + "<T a9=\"44444444-0000-4000-8000-000000000002\"><LS><TL a32=\"Asia\" a31=\"true\" /></LS><TMS><TM a24=\"55555555-0000-4000-8000-000000000001\" /></TMS></T>"
                + "</TermStore>")
            + "</GetChildTermsInTermSetResult></GetChildTermsInTermSetResponse></soap:Body></soap:Envelope>";

        /// <summary>
        /// Starts a local service whose handler logs every request as its HTTP method and path,
        /// adding to the list under a lock on the list itself. It answers only the client query
        /// path and the taxonomy path under /sites/team; every other path gets a 404 with an empty
        /// body but is still logged.
        /// </summary>
        private static LocalService Site(List<string> requests)
        {
            return new LocalService((request, body) =>
            {
                lock (requests)
                    requests.Add(request.HttpMethod + " " + request.Url.AbsolutePath);
                if (request.Url.AbsolutePath == "/sites/team/_vti_bin/client.svc/ProcessQuery")
                    return Tuple.Create(200, "application/json", Answer(XElement.Parse(body)));
                if (request.Url.AbsolutePath == "/sites/team/Taxonomy.asmx")
                    return Tuple.Create(200, "text/xml; charset=utf-8", TermSet);
                return Tuple.Create(404, "text/plain", "");
            });
        }

        /// <summary>
        /// Builds a client query reply: a header object, then the Id of each Query action followed
        /// by the JSON for the Name of the object path it loads. For example, a Query with Id 7 and
        /// ObjectPathId 5, where path 5 is named Lists, appends ,7, and then the list collection
        /// JSON. A Query whose path name has no entry in Objects adds nothing.
        /// </summary>
        private static string Answer(XElement request)
        {
            // The header object the reply array begins with; every query result that follows goes
            // in the same array as an id and value pair.
            var answer = new System.Text.StringBuilder("[{\"SchemaVersion\":\"15.0.0.0\",\"LibraryVersion\":\"16.0.0.0\",\"ErrorInfo\":null,\"TraceCorrelationId\":\"7f2e0c9e-1111-4c22-9d33-000000000002\"}");
            // Indexes the declared object paths by their Id attribute; ToDictionary throws if two
            // paths share an Id.
            var paths = request.Element(Ns + "ObjectPaths").Elements().ToDictionary(p => (string)p.Attribute("Id"));
            // Descendants also finds Query elements nested inside other actions. Queries without
            // an ObjectPathId are skipped.
            foreach (var query in request.Element(Ns + "Actions").Descendants(Ns + "Query").Where(q => q.Attribute("ObjectPathId") != null))
            {
                string json;
                // The indexer throws if a query refers to a path id the request did not declare.
                if (Objects.TryGetValue((string)paths[(string)query.Attribute("ObjectPathId")].Attribute("Name"), out json))
                    answer.Append(",").Append((string)query.Attribute("Id")).Append(",").Append(json);
            }
            return answer.Append("]").ToString();
        }

        [Fact]
        public void TheContentBroker_DescribesTheSiteListsAsServiceObjects()
        {
            var requests = new List<string>();
            using (var site = Site(requests))
            {
                // The site URL is the local service's URL plus sites/team, so the broker's calls
                // land on the /sites/team paths Site answers.
                var instance = BrokerHost.Describe(typeof(ContentService), new Dictionary<string, string> { ["SiteUrl"] = site.Url + "sites/team" });

                var tasks = BrokerHost.Object(instance, "Tasks");
                var properties = tasks.Element("properties").Elements("property").Select(p => (string)p.Attribute("name")).ToList();
                // The literal set must be a subset of the described properties. LinkFilename and
                // LinkToItem appear in none of the canned replies, so they can only come from the
                // broker itself.
                Assert.Subset(new HashSet<string>(properties), new HashSet<string> { "ID", "Title", "FileLeafRef", "LinkFilename", "LinkToItem" });
                Assert.Contains("CreateListItem", tasks.Element("methods").Elements("method").Select(m => (string)m.Attribute("name")));

                // Every logged request must be a client query POST. A taxonomy call or a request
                // to any other path fails the test.
                Assert.All(requests, request => Assert.Equal("POST /sites/team/_vti_bin/client.svc/ProcessQuery", request));
            }
        }

        [Fact]
        public void TheTaxonomy_ListsTheTermsOfATermSet_WithATermThatHasNoChildFlag()
        {
            var requests = new List<string>();
            using (var site = Site(requests))
            {
                // The TermSetId passed below matches the a24 value on the TM element of both
                // canned terms.
                var instance = BrokerHost.Describe(typeof(ContentService), new Dictionary<string, string> { ["SiteUrl"] = site.Url + "sites/team", ["TermStoreId"] = "66666666-0000-4000-8000-000000000001" });

                var doc = new System.Xml.XmlDocument();
                var result = BrokerHost.Execute(typeof(ContentService), instance, "Taxonomy", "GetChildTermsInTermSet", doc,
                    new Dictionary<string, string> { ["TermSetId"] = "55555555-0000-4000-8000-000000000001" });

                Assert.True(result.Status, BrokerHost.Messages(doc));
                var rows = BrokerHost.Rows(result);
                // One row per T element, with labels in document order.
                Assert.Equal(new[] { "Europe", "Asia" }, rows.Select(row => row["Label"]));
                // The second term has no a69 attribute, yet the call succeeds and its row reads
                // False.
                Assert.Equal("False", rows[1]["HasChildTerms"].ToString());
            }
        }
    }
}
