/*
 * Runs the AssureSign broker through Instance.Describe against SecureStandIn, which takes the
 * broker's https traffic through the process proxy. Each test's handler goes through SignIn first,
 * so sign-in and the account lookup are answered the same way in every test, and only other calls
 * reach the test's own lambda. The tests then read SecureStandIn's recorded requests, headers and
 * bodies to check addresses, the user context header and the JSON sent. When Execute gives null,
 * they read BrokerHost.Messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.UserRoleManager.Tests;
using SourceCode.SmartObjects.Services.AssureSign;
using SourceCode.SmartObjects.Services.Management.Tests;
using Xunit;

namespace SourceCode.SmartObjects.Services.CloudTwo.Tests
{
    /// <summary>
    /// The AssureSign broker (347), hosted, against a local stand-in of the AssureSign API at its
    /// fixed https addresses.
    /// </summary>
    public class AssureSignTests
    {
        /// <summary>
        /// A session token as the sign-in gives it, good for an hour.
        /// </summary>
        static readonly string Token = "h." + Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"exp\":" + DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds() + "}")).TrimEnd('=') + ".s";

        /// <summary>
        /// Describes an instance with fixed credentials and the given environment. Both marshalling
        /// fakes answer every call with null, so the broker gets no hosted services.
        /// </summary>
        static BrokerHost Host(string environment = "www.assuresign.net")
        {
            return Instance.Describe(typeof(AssureSignService), new Dictionary<string, string>
            {
                ["Cytemex AssureSign Environment"] = environment, ["API Username"] = "api-user", ["API Key"] = "api-key", ["Context Username"] = "signer@example.com"
            }, null, Fake<IServiceMarshalling>.Create((name, args) => null), Fake<IServerMarshaling>.Create((name, args) => null));
        }

        /// <summary>
        /// Answers the API-user sign-in with Token and the account lookup with two accounts, of
        /// which only the second, acc-1, is the default; any other request goes to calls. The user
        /// context header is expected to carry acc-1, so the broker must pick the default account,
        /// not the first one listed.
        /// </summary>
        static Tuple<int, string> SignIn(string request, Func<string, Tuple<int, string>> calls) =>
            request.EndsWith("/authentication/apiUser") ? StandIn.Ok("{\"result\":{\"token\":\"" + Token + "\"}}")
            : request.EndsWith("/users/signer@example.com/accounts") ? StandIn.Ok("{\"result\":{\"userAccounts\":[{\"accountID\":\"other\",\"isDefault\":false},{\"accountID\":\"acc-1\",\"accountName\":\"Main\",\"isDefault\":true}]}}")
            : calls(request);

        [Fact]
        public void GetTemplates_SignsInAsTheApiUser_AndListsTheDefaultAccountsTemplates()
        {
            // Every request other than sign-in or the account lookup gets the same one-template
            // list.
            using (var api = new SecureStandIn((request, body) => SignIn(request, call => StandIn.Ok(
                "{\"result\":{\"templates\":[{\"templateID\":\"t-1\",\"name\":\"Lease\",\"permission\":\"Account\",\"owner\":{\"fullName\":\"Ann\",\"emailAddress\":\"ann@example.com\"}}]}}"))))
            {
                var host = Host();
                // Describe has already signed in once to build this object list, which is why two
                // sign-ins are counted below.
                Assert.Contains("Template", host.Instance.Descendants("object").Select(o => (string)o.Attribute("name")));

                var rows = host.Execute("Template", "GetTemplates", new Dictionary<string, string>(), "templateID", "name", "owner", "permission");

                Assert.True(rows != null, host.Messages);
                Assert.Equal("t-1|Lease|Ann<ann@example.com>|Account", string.Join("|", rows[0]["templateID"], rows[0]["name"], rows[0]["owner"], rows[0]["permission"]));
                // The two query flags are expected as capitalised False.
                Assert.Equal("GET https://www.assuresign.net/api/documentnow/v3.7/templates?includeArchived=False&includeContent=False", api.Requests.Last());
                Assert.Equal("signer@example.com:acc-1", api.Headers.Last()["X-AS-UserContext"]);
                Assert.Equal("Bearer " + Token, api.Headers.Last()["Authorization"]);
                // One sign-in comes from Describe and one from Execute, so the session token is
                // not carried from one to the other.
                Assert.Equal(2, api.Requests.Count(r => r.EndsWith("/authentication/apiUser")));
                // Bodies[0] is the first sign-in; the 60-minute session length matches the hour in
                // Token's exp claim.
                Assert.Equal("{\"request\":{\"apiUsername\":\"api-user\",\"key\":\"api-key\",\"contextUsername\":\"signer@example.com\",\"sessionLengthInMinutes\":60}}", api.Bodies[0]);
            }
        }

        [Fact]
        public void GetEnvelope_ReturnsTheCompletionDate()
        {
            // The completion date has no offset; the test only requires it to convert back to the
            // same DateTime.
            using (var api = new SecureStandIn((request, body) => SignIn(request, call => StandIn.Ok("{\"result\":{\"envelope\":{\"envelopeID\":\"env-1\",\"completionDate\":\"2024-05-06T07:08:09\"}}}"))))
            {
                var host = Host();
                var rows = host.Execute("Envelope", "GetEnvelope", new Dictionary<string, string> { ["envelopeID"] = "env-1" }, "completionDate");

                Assert.True(rows != null, host.Messages);
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), Convert.ToDateTime(rows[0]["completionDate"]));
            }
        }

        [Fact]
        public void Describe_TakesTheHostOfAKnownEnvironment_AndRefusesOtherHostsAndRefusedSignIns()
        {
            Tuple<int, string> answer = null;
            // Once answer is set, it overrides SignIn for every request. SignIn gets null for
            // calls, so any request other than sign-in or the account lookup would fail inside the
            // handler.
            using (var api = new SecureStandIn((request, body) => answer ?? SignIn(request, null)))
            {
                // A full URL with a scheme, an upper-case host and a path is reduced to the
                // lower-case host in the stored key, and sign-in goes to the account host rather
                // than to that host.
                var host = Host("https://EU1.assuresign.net/signing");
                Assert.Equal("eu1.assuresign.net", (string)host.Instance.Descendants("key").Single(k => (string)k.Attribute("name") == "Cytemex AssureSign Environment"));
                // Only the sign-in request is made here; Describe makes no account lookup.
                Assert.Equal(new[] { "POST https://account.assuresign.net/api/v3.7/authentication/apiUser" }, api.Requests);

                // A host outside the known environments yields no objects and sends no request, so
                // the count stays at one.
                Assert.Empty(Host("www.example.com").Instance.Descendants("object"));
                Assert.Single(api.Requests);

                // A 401 at sign-in also leaves the description without objects; the second
                // recorded request is that refused sign-in.
                answer = Tuple.Create(401, "{\"errorCode\":\"UNAUTHORIZED\",\"summary\":\"The API key is wrong\"}");
                Assert.Empty(Host().Instance.Descendants("object"));
                Assert.Equal(2, api.Requests.Count);
            }
        }

        [Fact]
        public void Submit_SendsTheTemplatesPlaceholderValues_AndJoinsTheDetailsOfARefusal()
        {
            var refusal = (Tuple<int, string>)null;
            // When refusal is set, it replaces the answer to every call after sign-in, so the same
            // host can be driven into the failure path.
            using (var api = new SecureStandIn((request, body) => SignIn(request, call => refusal ?? StandIn.Ok("{\"result\":{\"envelopeID\":\"env-9\",\"authToken\":\"auth-9\"}}"))))
            {
                var host = Host();
                // values is passed as a JSON array string and is expected in the submit body as a
                // real array, not as an escaped string.
                var inputs = new Dictionary<string, string> { ["templateID"] = "t-1", ["values"] = "[{\"name\":\"Signer 1 Name\",\"value\":\"Ann\"}]" };

                var rows = host.Execute("SimpleSubmission", "Submit", inputs, "envelopeID", "authToken");

                Assert.True(rows != null, host.Messages);
                Assert.Equal("env-9|auth-9", rows[0]["envelopeID"] + "|" + rows[0]["authToken"]);
                Assert.Equal("POST https://www.assuresign.net/api/documentnow/v3.7/submit", api.Requests.Last());
                Assert.Equal("{\"request\":{\"templates\":[{\"templateID\":\"t-1\",\"values\":[{\"name\":\"Signer 1 Name\",\"value\":\"Ann\"}]}]}}", api.Bodies.Last());

                // The summary and details are expected joined as "summary: detail1\ndetail2".
                refusal = Tuple.Create(400, "{\"errorCode\":\"INVALID_REQUEST\",\"summary\":\"The submission is invalid\",\"details\":[\"Signer 1 Email is required\",\"Signer 1 Name is too long\"]}");
                Assert.Null(host.Execute("SimpleSubmission", "Submit", inputs, "envelopeID"));
                Assert.Equal("The submission is invalid: Signer 1 Email is required\nSigner 1 Name is too long", host.Messages);
            }
        }
    }
}
