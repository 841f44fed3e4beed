/*
 * Runs the DocuSign broker against StandIn, whose address goes into the instance's DocuSign URL
 * setting. Api sends the login_information call to a sign-in handler and everything else to a call
 * handler. Accounts builds the login answer, whose baseUrl points back into the same StandIn so
 * that later calls return to it. Host applies the settings and lets each test fill in the service
 * authentication element, either as OAuth with a token or as a user name and password.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SourceCode.SmartObjects.Services.DocuSign;
using SourceCode.SmartObjects.Services.Management.Tests;
using Xunit;

namespace SourceCode.SmartObjects.Services.CloudTwo.Tests
{
    /// <summary>
    /// The DocuSign broker (210) against a local stand-in of the DocuSign REST API; the instance's
    /// DocuSign URL points at it.
    /// </summary>
    public class DocuSignTests
    {
        /// <summary>
        /// The account GUID configured on the instance. The login answer must list this same GUID,
        /// or sign-in is refused.
        /// </summary>
        const string Account = "4a7e1c2d-0b3f-4e5a-9c8d-1f2e3d4c5b6a";

        /// <summary>
        /// calls may be left null when a test only signs in; any other request would then fail
        /// inside the handler.
        /// </summary>
        static StandIn Api(Func<string, string, Tuple<int, string>> signIn, Func<string, string, Tuple<int, string>> calls = null)
        {
            return new StandIn((request, body) => request.StartsWith("GET /restapi/v2/login_information") ? signIn(request, body) : calls(request, body));
        }

        /// <summary>
        /// accountId 1001 is the number that appears in later call paths, while accountIdGuid is
        /// the value compared with the configured Account.
        /// </summary>
        static Tuple<int, string> Accounts(StandIn api, string account) => StandIn.Ok(
            "{\"loginAccounts\":[{\"accountId\":\"1001\",\"accountIdGuid\":\"" + account + "\",\"baseUrl\":\"" + api.Url + "restapi/v2/accounts/1001\",\"isDefault\":\"true\"}]}");

        static BrokerHost Host(StandIn api, Action<XElement> authenticate, string integratorKey = "key") =>
            Instance.Describe(typeof(Broker), new Dictionary<string, string> { ["DocuSign URL"] = api.Url, ["Account Id"] = Account, ["Integrator Key"] = integratorKey }, authenticate);

        /// <summary>
        /// Switches the authentication to OAuth. The broker is then expected to send "Bearer
        /// token-1" on every request, sign-in included.
        /// </summary>
        static void OAuth(XElement authentication)
        {
            authentication.SetAttributeValue("useoauth", "true");
            authentication.Element("oauthtoken").Value = "token-1";
        }

        [Fact]
        public void ListBrands_SignsInWithTheOAuthToken_AndReadsTheAccountsBrands()
        {
            // api is declared first so the handlers can close over it. They read api.Url only when
            // the broker sends requests, which happens after the assignment.
            StandIn api = null;
            using (api = Api((request, body) => Accounts(api, Account), (request, body) => StandIn.Ok(
                "{\"brands\":[{\"brandId\":\"b1\",\"brandName\":\"Main\",\"brandCompany\":\"Acme\"},{\"brandId\":\"b2\",\"brandName\":\"Other\"}],\"senderBrandIdDefault\":\"b1\",\"recipientBrandIdDefault\":\"b2\"}")))
            {
                var host = Host(api, OAuth);
                Assert.Equal("list", (string)host.Object("Brand").Descendants("method").Single(m => (string)m.Attribute("name") == "List").Attribute("type"));

                var rows = host.Execute("Brand", "List", new Dictionary<string, string>(), "ID", "Name", "company", "IsSenderDefault", "IsRecipientDefault");

                Assert.True(rows != null, host.Messages);
                // Brand b1 is expected as the sender default but not the recipient default.
                Assert.Equal("b1|Main|Acme|True|False", string.Join("|", rows[0]["ID"], rows[0]["Name"], rows[0]["company"], rows[0]["IsSenderDefault"], rows[0]["IsRecipientDefault"]));
                Assert.Equal("GET /restapi/v2/accounts/1001/brands", api.Requests.Last());
                // Assert.All covers the login call as well as the brands call.
                Assert.All(api.Headers, h => Assert.Equal("Bearer token-1", h["Authorization"]));
            }
        }

        [Fact]
        public void SignIn_SendsTheUsersCredentials_AndRefusesAnUnlistedAccountOrAFailedSignIn()
        {
            StandIn api = null;
            // answer overrides Accounts whenever it is not null. It is cleared before the first
            // Host call so that call sees the real account list.
            var answer = Tuple.Create(200, "");
            using (api = Api((request, body) => answer ?? Accounts(api, Account)))
            {
                answer = null;
                // With an empty integrator key, the broker is expected to send the demo key in the
                // XML credentials header instead of a bearer token.
                Host(api, a => { a.Element("username").Value = "ann@example.com"; a.Element("password").Value = "pw"; }, integratorKey: "");
                Assert.Equal("<DocuSignCredentials><Username>ann@example.com</Username><Password>pw</Password><IntegratorKey><DEMO_INTEGRATOR_KEY></IntegratorKey></DocuSignCredentials>",
                    api.Headers.Single()["X-DocuSign-Authentication"]);

                // refused sets the sign-in answer, expects Host to throw, and returns the
                // exception text.
                Func<Tuple<int, string>, string> refused = signIn => { answer = signIn; return Assert.ThrowsAny<Exception>(() => Host(api, OAuth)).Message; };
                // A login answer that lists only some other GUID is refused with this message.
                Assert.Equal("Empty AccountId passed.", refused(Accounts(api, Guid.NewGuid().ToString())));
                // A JSON error body is reported by its message; a non-JSON body from a 503 is
                // reported as it stands, after a generic prefix.
                Assert.Equal("DocuSign Error: The password is wrong", refused(Tuple.Create(401, "{\"errorCode\":\"USER_AUTHENTICATION_FAILED\",\"message\":\"The password is wrong\"}")));
                Assert.Equal("An internal error occurred: Service down", refused(Tuple.Create(503, "Service down")));
            }
        }

        [Fact]
        public void SignIn_SendsAPasswordWithAnAmpersandAsTheTextOfItsElement()
        {
            StandIn api = null;
            using (api = Api((request, body) => Accounts(api, Account)))
            {
                Host(api, a => { a.Element("username").Value = "ann@example.com"; a.Element("password").Value = "salt&pepper"; });

                // Parsing the header as XML succeeds only if the ampersand was escaped; reading
                // the element's text then gives the password back unchanged.
                var credentials = XElement.Parse(api.Headers.Single()["X-DocuSign-Authentication"]);
                Assert.Equal("salt&pepper", (string)credentials.Element("Password"));
                // Without an integratorKey argument, Host configures "key", and that value must
                // appear instead of the demo key.
                Assert.Equal("key", (string)credentials.Element("IntegratorKey"));
            }
        }
    }
}
