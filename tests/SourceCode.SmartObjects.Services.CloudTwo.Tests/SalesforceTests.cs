/*
 * Runs the Salesforce broker against StandIn, with the host's OAuth service faked so the broker
 * finds an OAuth resource for the instance's resource ID. Api answers the requests the description
 * needs: user info gives the REST URL with a version placeholder, the version list gives 45.0, and
 * the sobject list and Account's describe give one object with Id and Name. Every other request
 * goes to the test's records handler. The last test checks SalesforceFilter's text directly,
 * without a host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.OAuth;
using SourceCode.Security.UserRoleManager.Tests;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Filters;
using SourceCode.SmartObjects.Services.Service.Filters;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.Management.Tests;
using Xunit;

namespace SourceCode.SmartObjects.Services.CloudTwo.Tests
{
    /// <summary>
    /// The Salesforce broker (277), hosted with the host's OAuth service, against a local
    /// stand-in of the Salesforce REST API.
    /// </summary>
    public class SalesforceTests
    {
        /// <summary>
        /// The OAuth resource ID set on the instance; the fake OAuth service returns a resource
        /// only for this ID.
        /// </summary>
        static readonly Guid Resource = new Guid("5d0c7a1e-2b3f-4c8d-9e0a-6f1b2c3d4e5f");

        /// <summary>
        /// Builds sobject describe JSON in which every capability flag is true, so the object is
        /// expected to get create, update, delete and query methods. The URLs use version 45.0 to
        /// match the version list.
        /// </summary>
        static string Describe(string name, string fields) =>
            "{\"name\":\"" + name + "\",\"label\":\"" + name + "\",\"labelPlural\":\"" + name + "s\",\"createable\":true,\"updateable\":true,\"deletable\":true,\"queryable\":true,\"retrieveable\":true,\"fields\":[" + fields + "],\"childRelationships\":[],\"urls\":{\"describe\":\"/services/data/v45.0/sobjects/" + name + "/describe\",\"sobject\":\"/services/data/v45.0/sobjects/" + name + "\",\"rowTemplate\":\"/services/data/v45.0/sobjects/" + name + "/{ID}\"}}";

        /// <summary>
        /// Fields of type id are neither createable nor updateable, and every other field is both;
        /// Field("Id", "id") gives createable:false.
        /// </summary>
        static string Field(string name, string type) =>
            "{\"name\":\"" + name + "\",\"label\":\"" + name + "\",\"type\":\"" + type + "\",\"createable\":" + (type != "id" ? "true" : "false") + ",\"updateable\":" + (type != "id" ? "true" : "false") + ",\"filterable\":true,\"nillable\":true,\"picklistValues\":[],\"referenceTo\":[]}";

        static StandIn Api(Func<string, string, Tuple<int, string>> records)
        {
            // api is assigned before any request arrives, so api.Url is available when user info
            // is answered.
            StandIn api = null;
            api = new StandIn((request, body) =>
            {
                // User info is matched by prefix; the other requests are matched by exact path and
                // query.
                if (request.StartsWith("GET /services/oauth2/userinfo"))
                    return StandIn.Ok("{\"urls\":{\"rest\":\"" + api.Url + "services/data/v{version}/\"}}");
                if (request == "GET /services/data")
                    return StandIn.Ok("[{\"version\":\"45.0\",\"url\":\"/services/data/v45.0\"}]");
                if (request == "GET /services/data/v45.0/sobjects/")
                    return StandIn.Ok("{\"sobjects\":[" + Describe("Account", "") + "]}");
                if (request == "GET /services/data/v45.0/sobjects/Account/describe")
                    return StandIn.Ok(Describe("Account", Field("Id", "id") + "," + Field("Name", "string")));
                return records(request, body);
            });
            return api;
        }

        static BrokerHost Host(StandIn api)
        {
            // GetOAuthResource returns an authorization endpoint under api only for Resource;
            // every other call on this fake gives null.
            var oauth = Fake<IOAuthService>.Create((name, args) => name == "GetOAuthResource" && (Guid)args[0] == Resource
                ? new OAuthResource { AuthorizationEndpoint = api.Url + "services/oauth2/authorize" } : null);
            // Only the OAuth service's type name counts as hosted, and GetHostedService hands out
            // the fake OAuth service only when asked for IOAuthService.
            var services = Fake<IServiceMarshalling>.Create((name, args) =>
                name == "IsServiceHosted" ? (object)((string)args[0] == "SourceCode.Security.OAuth.Service.OAuthService")
                : name == "GetHostedService" && (Type)args[0] == typeof(IOAuthService) ? oauth : null);
            // No settings are given; the authentication switches to OAuth with Resource and the
            // token sf-token.
            return Instance.Describe(typeof(Broker), new Dictionary<string, string>(), auth =>
            {
                auth.SetAttributeValue("useoauth", "true");
                auth.SetAttributeValue("oauthresourceid", Resource.ToString());
                auth.Element("oauthtoken").Value = "sf-token";
            }, services, Fake<IServerMarshaling>.Create((name, args) => null));
        }

        [Fact]
        public void ListAccounts_DescribesTheOrgsObjects_AndQueriesTheInstanceTheUserInfoNames()
        {
            using (var api = Api((request, body) => StandIn.Ok("{\"totalSize\":1,\"done\":true,\"records\":[{\"attributes\":{\"type\":\"Account\"},\"Id\":\"001A\",\"Name\":\"Acme\"}]}")))
            {
                var host = Host(api);
                // The order of the methods is part of the expected description.
                Assert.Equal(new[] { "Create", "Load", "List", "Update", "Delete", "Merge" }, host.Object("Account").Element("methods").Elements("method").Select(m => (string)m.Attribute("name")));

                var rows = host.Execute("Account", "List", new Dictionary<string, string>(), "Id", "Name");

                Assert.True(rows != null, host.Messages);
                Assert.Equal("001A|Acme", string.Join("|", rows[0]["Id"], rows[0]["Name"]));
                // The query text is URL-encoded, with %20 for each space and a lower-case %2c for
                // the comma.
                Assert.Equal("GET /services/data/v45.0/query?q=SELECT%20Id%2c%20Name%20FROM%20Account", api.Requests.Last());
                Assert.Equal("Bearer sf-token", api.Headers.Last()["Authorization"]);
            }
        }

        [Fact]
        public void AFailedCall_ReportsTheFirstApiError()
        {
            // Every records request fails with a 404 error array, while Api still answers the
            // other requests, so Describe succeeds.
            using (var api = Api((request, body) => Tuple.Create(404, "[{\"message\":\"The requested resource does not exist\",\"errorCode\":\"NOT_FOUND\"}]")))
            {
                var host = Host(api);
                // Load asks for the single record by the Id in its path.
                Assert.Null(host.Execute("Account", "Load", new Dictionary<string, string> { ["Id"] = "001B" }, "Name"));
                // Only the first error's message is reported, without its error code.
                Assert.Equal("The requested resource does not exist", host.Messages);
                Assert.Equal("GET /services/data/v45.0/sobjects/Account/001B", api.Requests.Last());
            }
        }

        [Fact]
        public void AFilter_MatchesWildcardsAndQuotesInLikeTextLiterally()
        {
            // Activator with nonPublic set to true also accepts a non-public parameterless
            // constructor.
            var value = (ValueExp)Activator.CreateInstance(typeof(ValueExp), true);
            value.Value = "50%_O'Brien";
            value.SoType = SoType.Text;

            // Contains wraps the value in % and escapes %, _ and the quote with a backslash, so
            // 50%_O'Brien becomes '%50\%\_O\'Brien%' in the LIKE clause.
            Assert.Equal("Name LIKE '%50\\%\\_O\\'Brien%'", new SalesforceFilter(new Contains(new PropertyExp("Name"), value)).ToString());
        }
    }
}
