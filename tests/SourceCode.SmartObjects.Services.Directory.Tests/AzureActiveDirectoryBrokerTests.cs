/*
 * Runs the Azure Active Directory broker's User and Group methods against a local Graph server
 * that answers fixed JSON replies, keyed by an HTTP verb and path string. Each test registers its
 * replies with graph.Answer, describes a service instance through BrokerHost with OAuth turned on,
 * executes one method, and then checks both the rows returned and what graph recorded in Requests,
 * Bodies and Authorizations. The filter test needs no server: it builds the filter XML of a
 * GetList method and converts it to Graph filter text directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SourceCode.SmartObjects.Services.AzureActiveDirectory;
using SourceCode.SmartObjects.Services.AzureActiveDirectory.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.Tests;
using Xunit;

namespace SourceCode.SmartObjects.Services.Directory.Tests
{
    /// <summary>
    /// The Azure Active Directory broker (005), loaded through the service broker, signed in with
    /// the instance's OAuth token and sending its Graph requests to a stand-in on this machine.
    /// </summary>
    public class AzureActiveDirectoryBrokerTests
    {
        /// <summary>
        /// The user's id, placed in the request paths the tests answer.
        /// </summary>
        const string UserId = "1b2c3d4e-0000-4000-8000-000000000001";

        /// <summary>
        /// Appended to each read of a user by id. An answer only matches when its path has exactly
        /// this query, so any change to the property list the broker selects leaves the Get tests
        /// unanswered.
        /// </summary>
        const string Select = "?$select=Id,BusinessPhones,DisplayName,GivenName,JobTitle,Mail,MobilePhone,OfficeLocation,PreferredLanguage,Surname,UserPrincipalName,AccountEnabled,City,Country,Department,PasswordProfile,MailNickname,Manager,OtherMails,PasswordPolicies,CompanyName,PostalCode,State,StreetAddress,UsageLocation,FaxNumber";

        static XElement Describe(GraphStandIn graph)
        {
            // Every test uses the same Realm and Client ID keys, and differs only in the replies
            // it registers.
            return BrokerHost.Describe(typeof(AadServiceBroker), new Dictionary<string, string> { ["Realm"] = "contoso.example", ["Client ID"] = "app-1" }, config =>
            {
                // Turning on useoauth with token-1 is why the first request must carry "Bearer
                // token-1".
                XElement authentication = config.Element("serviceauthentication");
                authentication.SetAttributeValue("useoauth", "true");
                authentication.Element("oauthtoken").Value = "token-1";
            });
        }

        [Fact]
        public void UserGet_ReadsTheUserFromGraph_WithTheInstancesToken()
        {
            using (var graph = new GraphStandIn())
            {
                // Get makes three reads: the user, the user's manager link, and then the manager
                // by the id that link returns (m-7).
                graph.Answer("GET /v1.0/users/" + UserId + Select, "{\"id\":\"" + UserId + "\",\"displayName\":\"Ann Lee\",\"userPrincipalName\":\"ann@contoso.example\",\"accountEnabled\":true,\"otherMails\":[\"a@x.example\",\"b@x.example\"]}");
                graph.Answer("GET /v1.0/users/" + UserId + "/manager", "{\"@odata.type\":\"#microsoft.graph.user\",\"id\":\"m-7\",\"displayName\":\"Bo Kim\"}");
                graph.Answer("GET /v1.0/users/m-7" + Select, "{\"id\":\"m-7\",\"displayName\":\"Bo Kim\",\"accountEnabled\":true}");
                var instance = Describe(graph);
                // The described object names are sorted before comparing, so their order in the
                // description does not matter.
                Assert.Equal(new[] { "Group", "User", "UserGroups" }, instance.Descendants("object").Select(o => (string)o.Attribute("name")).OrderBy(n => n));

                var doc = new XmlDocument();
                var result = BrokerHost.Execute(typeof(AadServiceBroker), instance, "User", "Get", doc, new Dictionary<string, string> { ["Account"] = UserId });

                // On failure the message shows the broker's messages and every request seen, which
                // reveals a path that got no answer.
                Assert.True(result.Status, BrokerHost.Messages(doc) + string.Join("\n", graph.Requests));
                var row = Assert.Single(BrokerHost.Rows(result));
                Assert.Equal("Ann Lee", row["DisplayName"]);
                // The otherMails array comes back as one string joined by commas, without spaces.
                Assert.Equal("a@x.example,b@x.example", row["OtherMails"]);
                Assert.Equal("m-7", row["ManagerId"]);
                Assert.Equal("Bearer token-1", graph.Authorizations.First());
            }
        }
    
        [Fact]
        public void UserUpdate_SendsAClearedPropertyAsEmpty_AsAClearedParameterIs()
        {
            using (var graph = new GraphStandIn())
            {
                // Update reads the user without the select query, patches it, and then reads it
                // back with the query. All three paths need answers.
                graph.Answer("GET /v1.0/users/" + UserId, "{\"id\":\"" + UserId + "\",\"jobTitle\":\"Clerk\",\"accountEnabled\":true}");
                graph.Answer("PATCH /v1.0/users/" + UserId, "{}");
                graph.Answer("GET /v1.0/users/" + UserId + Select, "{\"id\":\"" + UserId + "\",\"userPrincipalName\":\"ann@contoso.example\",\"accountEnabled\":true}");
                var instance = Describe(graph);

                var doc = new XmlDocument();
                // JobTitle is given as scnull, which the broker treats as a cleared parameter.
                var result = BrokerHost.Execute(typeof(AadServiceBroker), instance, "User", "Update", doc, new Dictionary<string, string> { ["Account"] = UserId, ["JobTitle"] = "scnull" });

                Assert.True(result.Status, BrokerHost.Messages(doc) + string.Join("\n", graph.Requests));
                // The PATCH body is found at the same index as its request, and spaces are removed
                // so JSON formatting does not affect the check.
                Assert.Contains("\"jobTitle\":\"\"", graph.Bodies[graph.Requests.IndexOf("PATCH /v1.0/users/" + UserId)].Replace(" ", ""));
            }
        }

        [Fact]
        public void UserGet_TurnsAGuestsPrincipalNameBackIntoItsMail_AtTheLastUnderscore()
        {
            using (var graph = new GraphStandIn())
            {
                // A guest's principal name: the mail address with @ replaced by _, followed by
                // #EXT# and the tenant domain.
                graph.Answer("GET /v1.0/users/" + UserId + Select, "{\"id\":\"" + UserId + "\",\"userPrincipalName\":\"ann_lee_partner.example#EXT#@contoso.example\",\"accountEnabled\":true}");
                graph.Answer("GET /v1.0/users/" + UserId + "/manager", "{\"@odata.type\":\"#microsoft.graph.user\",\"id\":\"m-7\"}");
                graph.Answer("GET /v1.0/users/m-7" + Select, "{\"id\":\"m-7\",\"accountEnabled\":true}");
                var instance = Describe(graph);

                var doc = new XmlDocument();
                var result = BrokerHost.Execute(typeof(AadServiceBroker), instance, "User", "Get", doc, new Dictionary<string, string> { ["Account"] = UserId });

                Assert.True(result.Status, BrokerHost.Messages(doc) + string.Join("\n", graph.Requests));
                Assert.Equal("ann_lee@partner.example", Assert.Single(BrokerHost.Rows(result))["UserPrincipalName"]);
            }
        }

        [Fact]
        public void ListFilter_KeepsBooleanClauses_AndANestedOrGroupUnderItsAnd()
        {
            // Builds one equals clause of the filter XML, comparing a property with a value.
            string equals(string property, string value) => "<equals><left><propertyexp name=\"" + property + "\" /></left><right><valueexp>" + value + "</valueexp></right></equals>";
            var serviceObject = new ServiceObject("User");
            serviceObject.Methods.Add(new Method("GetList")
            {
                Filter = "<filterexp><and><left>" + equals("AccountEnabled", "true") + "</left><right><or><left>" + equals("Department", "Sales") + "</left><right>"
                    + equals("City", "Oslo") + "</right></or></right></and></filterexp>"
            });

            // The boolean value stays unquoted, the string values are quoted, and the nested or
            // group is wrapped in parentheses under the top-level And.
            Assert.Equal("AccountEnabled eq true And (Department eq 'Sales' Or City eq 'Oslo')", serviceObject.BuildFilterGeneratorFromFilter<Microsoft.Graph.User>(string.Empty));
        }

        [Fact]
        public void AllocateLicense_AssignsTheFirstEnabledSkuWithThePlan_ThatHasFreeSeats()
        {
            using (var graph = new GraphStandIn())
            {
                // The account is a principal name, so the user is read first to get the id used in
                // the assignLicense path.
                graph.Answer("GET /v1.0/users/ann@contoso.example", "{\"id\":\"" + UserId + "\",\"displayName\":\"Ann Lee\"}");
                // Both SKUs share the part number and are Enabled. The first has consumed 5 of its
                // 5 enabled units and the second 1 of 5, so only the second, a2, has free seats.
                graph.Answer("GET /v1.0/subscribedSkus", "{\"value\":["
                    + "{\"skuId\":\"00000000-0000-0000-0000-0000000000a1\",\"skuPartNumber\":\"ENTERPRISEPACK\",\"capabilityStatus\":\"Enabled\",\"consumedUnits\":5,\"prepaidUnits\":{\"enabled\":5},\"servicePlans\":[{\"servicePlanId\":\"00000000-0000-0000-0000-0000000000b1\",\"servicePlanName\":\"EXCHANGE_S_ENTERPRISE\"}]},"
                    + "{\"skuId\":\"00000000-0000-0000-0000-0000000000a2\",\"skuPartNumber\":\"ENTERPRISEPACK\",\"capabilityStatus\":\"Enabled\",\"consumedUnits\":1,\"prepaidUnits\":{\"enabled\":5},\"servicePlans\":[{\"servicePlanId\":\"00000000-0000-0000-0000-0000000000b1\",\"servicePlanName\":\"EXCHANGE_S_ENTERPRISE\"}]}]}");
                graph.Answer("POST /v1.0/users/" + UserId + "/assignLicense", "{\"id\":\"" + UserId + "\"}");
                var instance = Describe(graph);

                var doc = new XmlDocument();
                // The ServicePlanName EXCHANGE selects the plan named EXCHANGE_S_ENTERPRISE, so
                // plans are not matched by whole name.
                var result = BrokerHost.Execute(typeof(AadServiceBroker), instance, "User", "AllocateLicense", doc, new Dictionary<string, string> { ["Account"] = "ann@contoso.example" },
                    new Dictionary<string, string> { ["LicenseSku"] = "ENTERPRISEPACK", ["ServicePlanName"] = "EXCHANGE" });

                Assert.True(result.Status, BrokerHost.Messages(doc) + string.Join("\n", graph.Requests));
                Assert.Equal("True", Assert.Single(BrokerHost.Rows(result))["Succeeded"].ToString());
                // The last request body must add only a2 and remove nothing. Whitespace and line
                // breaks are removed before comparing.
                Assert.Equal("{\"addLicenses\":[{\"skuId\":\"00000000-0000-0000-0000-0000000000a2\"}],\"removeLicenses\":[]}", graph.Bodies.Last().Replace(" ", "").Replace("\r", "").Replace("\n", ""));
            }
        }

        [Fact]
        public void GroupGet_RefusesAnIdThatIsNoGuid_BeforeAskingGraph()
        {
            using (var graph = new GraphStandIn())
            {
                var instance = Describe(graph);
                var doc = new XmlDocument();
                // The id is checked before any request is made, so no Graph reply is registered
                // for it.
                var result = BrokerHost.Execute(typeof(AadServiceBroker), instance, "Group", "Get", doc, new Dictionary<string, string> { ["ObjectId"] = "not-a-guid" });

                Assert.False(result.Status);
                Assert.Contains("'not-a-guid' is not a valid GUID.", BrokerHost.Messages(doc));
                // No request was sent at all, which shows the refusal happened before the broker
                // asked Graph.
                Assert.Empty(graph.Requests);
            }
        }
    }
}
