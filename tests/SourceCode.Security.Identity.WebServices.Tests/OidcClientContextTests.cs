/*
 * Tests the two steps OidcClientContext takes in an authorization-code flow. The request URL is
 * checked by parsing its query back. The code exchange is checked against a local HttpListener
 * that captures the posted form and answers with a JSON token. The last test shows the exchange
 * refusing a state that lacks the saved custom values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Web;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using SourceCode.Security.Identity.WebServices.DataContext;
using SourceCode.Security.OAuth;
using Xunit;

namespace SourceCode.Security.Identity.WebServices.Tests
{
    public class OidcClientContextTests
    {
        [Fact]
        public void Consent_request_carries_the_session_as_state_and_the_resource_values()
        {
            // The third argument, the session id, is sent as both state and nonce, and prompt is
            // fixed to admin_consent.
            string url = OidcClientContext.GetAuthorizationRequestUrl("https://idp.test/authorize", "https://site.test/Identity/AadConsent/Authorize", "abc",
                new[] { new KeyValuePair<string, string[]>("client_id", new[] { "client-1" }) });

            var query = HttpUtility.ParseQueryString(new Uri(url).Query);
            Assert.StartsWith("https://idp.test/authorize?", url);
            Assert.Equal("client-1", query["client_id"]);
            Assert.Equal("abc", query["state"]);
            Assert.Equal("abc", query["nonce"]);
            Assert.Equal("admin_consent", query["prompt"]);
            Assert.Equal("https://site.test/Identity/AadConsent/Authorize", query["redirect_uri"]);
        }

        [Fact]
        public async Task Code_exchange_posts_the_code_to_the_token_endpoint_and_reads_its_answer()
        {
            // HttpListener needs a concrete port in its prefix, so a TcpListener on port 0 lets
            // the system pick a free one, and it is released for the HttpListener to bind.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                // Handles exactly one request on a background task, so the exchange must make a
                // single POST. The access_token in the JSON answer becomes reply.AccessToken.
                var answer = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    string form = new StreamReader(context.Request.InputStream).ReadToEnd();
                    byte[] body = System.Text.Encoding.UTF8.GetBytes("{\"access_token\":\"token-1\"}");
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                    return form;
                });
                // The form takes resource from ResourceAudience and client_id from CustomValues;
                // return_uri stands for the other value saved with the session.
                var state = new OAuthState { ResourceAudience = "https://graph.test" };
                state.CustomValues["client_id"] = "client-1";
                state.CustomValues["return_uri"] = "https://site.test/back";
                var message = new OpenIdConnectMessage { Code = "code-1", TokenEndpoint = $"http://127.0.0.1:{port}/token" };

                var reply = await new OidcClientContext("https://idp.test/{0}/.well-known/openid-configuration").ExchangeCodeAsync(state, message);

                // Awaiting answer after the reply ensures the listener has finished reading the
                // posted form before it is checked.
                var form = HttpUtility.ParseQueryString(await answer);
                Assert.Equal("token-1", reply.AccessToken);
                Assert.Equal("code-1", form["code"]);
                Assert.Equal("authorization_code", form["grant_type"]);
                Assert.Equal("https://graph.test", form["resource"]);
                Assert.Equal("client-1", form["client_id"]);
            }
        }

        [Fact]
        public async Task Code_exchange_needs_the_saved_session_values()
        {
            var context = new OidcClientContext("https://idp.test/{0}");
            // An empty state and message are refused with ArgumentOutOfRangeException.
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => context.ExchangeCodeAsync(new OAuthState(), new OpenIdConnectMessage()));
        }
    }
}
