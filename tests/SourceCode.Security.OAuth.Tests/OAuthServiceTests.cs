/*
 * Runs the OAuth service, its management server and its extensions inside a test Host whose data
 * lives in MemoryDataLayer. TokenServer stands in for the providers' token endpoints. Tests add
 * resources through host.Data and call the service through host.Delegate or the broker. They then
 * check the bodies and Authorization headers TokenServer captured, and the tokens and sessions
 * left in memory. Work that needs the host server database, such as Init, certificate signing and
 * most management reads, is expected to fail, and the tests pin that failure's type and message.
 * One fixed user id serves as the primary credential throughout.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.OAuth.Extensions;
using SourceCode.Security.OAuth.Service;
using Xunit;

namespace SourceCode.Security.OAuth.Tests
{
    public class OAuthServiceTests
    {
        /// <summary>
        /// Full type name of the management server, used for its hosted status and for broker
        /// calls.
        /// </summary>
        private const string Management = "SourceCode.Security.OAuth.OAuthManagement";
        /// <summary>
        /// A fixed primary credential id, compared with the PrimaryCredentialID of stored tokens.
        /// </summary>
        private static readonly Guid User = new Guid("5d1c2b8e-0c43-4d3e-9d7a-0b6f5e3a9c11");

        [Fact]
        public void TheHostLoadsTheOAuthExtensionsByTypeNameAndTheOAuthServiceStopsAtTheHostServerDatabase()
        {
            using (var host = new Host())
            {
                // Each extension is found by its full type name and is an instance of exactly that
                // type.
                foreach (Type extension in new[] { typeof(TokenAuthHeader), typeof(ClientCredentials), typeof(UiPath), typeof(SharePoint), typeof(SharePointS2S), typeof(MicrosoftOnlineAppOnly) })
                {
                    Assert.IsType(extension, host.Security.GetOAuthExtension(extension.FullName));
                }
                // A name with no matching extension gives null rather than an exception.
                Assert.Null(host.Security.GetOAuthExtension("SourceCode.Security.OAuth.Extensions.MicrosoftOnline"));

                // Its Init reads the host server's configuration, which the database holds.
                Assert.False(host.Engine.IsServiceHosted(OAuthService.TYPE));
                var init = Assert.Throws<Exception>(() => new OAuthService().Init(host.Engine.GetServiceMarshallingContext(), host.Broker));
                Assert.Equal("HostServer DB not connected..", init.Message);
            }
        }

        [Fact]
        public void AServerThatTakesTheRoleFromAnUnknownHolderKeepsIt()
        {
            using (var host = new Host())
            using (var monitor = new ServerMonitor(host.Engine.GetServiceMarshallingContext(), host.Data))
            {
                var events = new System.Collections.Generic.List<string>();
                monitor.ThisServerAllocated += (s, e) => events.Add("allocated");
                monitor.ThisServerDeallocated += (s, e) => events.Add("deallocated");
                // Holder starts at 999, which no server here has. Start claims the role once,
                // raising only ThisServerAllocated, and the holder becomes this monitor's id.
                monitor.Start();

                Assert.Equal(new[] { "allocated" }, events);
                Assert.Equal(monitor._myId, host.Data.Holder);
            }
        }

        [Fact]
        public void TheManagementServerHandsTheAuthorizationCodeToTheServiceWhichExchangesItThroughTheResourcesExtension()
        {
            using (var host = new Host())
            using (var idp = new TokenServer())
            {
                // No licence loads without the database, so the host leaves the server unhosted.
                Assert.Equal(HostedTypeStatus.TypeNotHosted, host.Engine.GetHostedTypeStatus(Management));
                // The service and the management server are hosted by hand, since the engine will
                // not host the server itself.
                host.HostService();
                host.Serve<OAuthManagement>();
                OAuthResource resource = host.Data.Add(OAuthData.Of(typeof(TokenAuthHeader), idp.Url));
                // The management server resolves the name to the id Add assigned, so it reads the
                // same in-memory store the test writes.
                Assert.Equal(resource.ResourceID, host.Broker.SingletonMarshal(Management, "GetOAuthResourceID", new object[] { "TokenAuthHeader" }));

                // The link lists the authorization values in order plus a state. The session must
                // be saved under that state here, because the exchange below looks it up, and the
                // in-memory lookup throws for an unknown id.
                string link = host.Delegate.GetAuthorizationRequest(resource, new OAuthState(User, resource.ResourceID, null));
                Assert.Equal("http://127.0.0.1:1/authorize?client_id=abc&response_type=code&state=" + OAuthData.StateOf(link), link);

                idp.Reply = "{\"access_token\":\"at-1\",\"refresh_token\":\"rt-1\",\"expires_in\":3600}";
                // The code c/1 contains a slash, so the form below shows the code encoded as c%2F1
                // although it carries no encoding flag.
                host.Broker.SingletonMarshal(Management, "DoOAuthTokenExchange", new object[] { "c/1", OAuthData.StateOf(link) });

                // Empty values stay out of the form, and only those marked are encoded.
                Assert.Equal("client_id=abc&client_secret=x+y&grant_type=authorization_code&code=c%2F1", idp.Bodies.Single());
                // client_id and the raw, unencoded secret are also sent as a Basic Authorization
                // header.
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("abc:x y")), idp.Authorizations.Single());
                // The stored token takes expires_in as a number and has RefreshTokenUpdated set;
                // its user and resource come from the saved state.
                OAuthToken token = host.Data.Tokens.Single();
                Assert.Equal(new object[] { "at-1", "rt-1", 3600, true, User, resource.ResourceID },
                    new object[] { token.AccessToken, token.RefreshToken, token.ExpiresIn, token.RefreshTokenUpdated, token.PrimaryCredentialID, token.ResourceID });
                // The session is deleted after the exchange, so a second exchange with the same
                // state would find none.
                Assert.Empty(host.Data.Sessions);

                // The other management calls read the host server database, whose connection never opens.
                Assert.Throws<InvalidOperationException>(() => host.Broker.SingletonMarshal(Management, "GetListOfOAuthResources", null));
            }
        }

        [Fact]
        public void MicrosoftOnlineTakesTheUsersObjectIdFromTheExchangedTokenAndSignsAppOnlyRequestsWithTheHostsCertificate()
        {
            using (var host = new Host())
            using (var idp = new TokenServer())
            {
                host.HostService();
                OAuthResource resource = host.Data.Add(OAuthData.Of(typeof(MicrosoftOnlineAppOnly), idp.Url));
                // Its authorization link asks for the administrator's consent until an app-only
                // token is stored, which it looks up as the host's own server session: that session
                // opens with the database. The state is saved as the link leaves it.
                var state = new OAuthSessionState { SessionId = Guid.NewGuid(), OAuthState = new OAuthState(User, resource.ResourceID, "https://graph.example") };
                host.Data.SaveOAuthSessionState(state);

                // An unsigned token whose oid claim becomes the stored token's ObjectID.
                string accessToken = OAuthData.Jwt("{\"oid\":\"u-1\",\"aud\":\"https://graph.example\"}");
                idp.Reply = "{\"access_token\":\"" + accessToken + "\",\"expires_in\":60}";
                // Called on the delegate directly, with no management server involved.
                host.Delegate.DoOAuthTokenExchange("c", state.SessionId.ToString());

                // The state's audience is asked for as the resource of the token.
                Assert.EndsWith("&resource=https%3A%2F%2Fgraph.example&code=c", idp.Bodies.Single());
                OAuthToken token = host.Data.Tokens.Single();
                Assert.Equal(new[] { "u-1", "https://graph.example" }, new[] { token.ObjectID, token.ResourceAudience });

                // App-only tokens come from the tenant's authority, with the host's signing
                // certificate, which the host server database holds.
                resource.AuthorizationEndpoint = "https://127.0.0.1:1/tenant";
                // The certificate read fails with the database error before the tenant address is
                // used, which is why an unreachable address works here.
                var extension = (MicrosoftOnlineAppOnly)host.Security.GetOAuthExtension(typeof(MicrosoftOnlineAppOnly).FullName);
                var noCertificate = Assert.Throws<Exception>(() => extension.IssueAppOnlyToken(resource, "https://graph.example"));
                Assert.Equal("HostServer DB not connected..", noCertificate.Message);
            }
        }

        [Fact]
        public void UserTokenExtensionsPostTheirOwnRequestToTheTokenEndpoint()
        {
            using (var host = new Host())
            using (var idp = new TokenServer())
            {
                host.HostService();

                // Extra token values for this extension: a tenancy name, a user name, and an empty
                // password.
                OAuthResource robots = host.Data.Add(OAuthData.Of(typeof(UiPath), idp.Url));
                OAuthData.Add(robots.TokenValues, "TenancyName", "Default", false);
                OAuthData.Add(robots.TokenValues, "usernameOrEmailAddress", "admin", false);
                OAuthData.Add(robots.TokenValues, "password", "", false);
                idp.Reply = "{\"result\":\"ui-1\",\"success\":\"true\"}";
                // An empty audience is passed and the reply carries no expires_in, yet the token
                // gets 3600 seconds, as the next check shows.
                OAuthToken uiPath = host.Delegate.IssueOAuthTokenFromExtension(User, robots, "", false, null);

                // Only the service's own fields are sent, whatever their case, and none that is empty.
                Assert.Equal("{\"tenancyName\":\"Default\",\"usernameOrEmailAddress\":\"admin\"}", idp.Bodies[0]);
                Assert.Equal(new object[] { "ui-1", 3600, User, robots.ResourceID }, new object[] { uiPath.AccessToken, uiPath.ExpiresIn, uiPath.PrimaryCredentialID, uiPath.ResourceID });

                OAuthResource daemon = host.Data.Add(OAuthData.Of(typeof(ClientCredentials), idp.Url));
                idp.Reply = "{\"access_token\":\"" + OAuthData.Jwt("{\"oid\":\"app-1\"}") + "\",\"expires_in\":300}";
                // This extension posts every token value as a form, including the empty scope that
                // the code exchange left out, and takes ObjectID from the token's oid claim.
                OAuthToken clientCredentials = host.Delegate.IssueOAuthTokenFromExtension(User, daemon, "aud", false, null);
                Assert.Equal("client_id=abc&client_secret=x+y&scope=&grant_type=authorization_code", idp.Bodies[1]);
                Assert.Equal(new object[] { "app-1", 300, "aud" }, new object[] { clientCredentials.ObjectID, clientCredentials.ExpiresIn, clientCredentials.ResourceAudience });

                // A refusal reaches the caller with the token server's reply.
                idp.Status = 401;
                // The 401 reply surfaces as an AggregateException whose innermost exception has
                // the reply body as its message.
                idp.Reply = "{\"error\":\"invalid_client\"}";
                var refused = Assert.Throws<AggregateException>(() => host.Delegate.IssueOAuthTokenFromExtension(User, daemon, "aud", false, null));
                Assert.Equal("{\"error\":\"invalid_client\"}", refused.GetBaseException().Message);
            }
        }
    
        [Fact]
        public void ARefreshedTokenOfAnotherUserIsReturnedButNotStoredWhenTheResourceAsksForTheCheck()
        {
            using (var host = new Host())
            using (var idp = new TokenServer())
            {
                host.HostService();
                OAuthResource resource = host.Data.Add(OAuthData.Of(typeof(MicrosoftOnlineAppOnly), idp.Url));
                // The refresh reads RefreshTokenExpiration by this type name from ResourceTypes,
                // where a missing name throws, so the two names must match.
                resource.ResourceType = "Microsoft Online";
                OAuthData.Add(resource.RefreshValues, "grant_type", "refresh_token", false);
                // This token value asks for the check that a refreshed token belongs to the same
                // user.
                OAuthData.Add(resource.TokenValues, "validate_refreshed_access_token_user", "true", false);
                host.Data.ResourceTypes["Microsoft Online"] = new OAuthResourceType { Name = "Microsoft Online", RefreshTokenExpiration = 90 };
                // Identity 7 links the user and resource to the stored token, whose refresh token
                // contains a slash.
                host.Data.Identities.Add(new OAuthIdentity { ID = 7, PrimaryCredentialID = User, ResourceID = resource.ResourceID, RefreshToken = "rt/1" });
                // Updated two hours ago with a 3600-second lifetime, so it is an hour past expiry
                // and must be refreshed.
                host.Data.Tokens.Add(new OAuthToken { OAuthIdentityID = 7, PrimaryCredentialID = User, ResourceID = resource.ResourceID, ResourceAudience = "aud", AccessToken = OAuthData.Jwt("{\"oid\":\"u-1\"}"), RefreshToken = "rt/1", ExpiresIn = 3600, TokenUpdatedUtc = DateTime.UtcNow.AddHours(-2) });

                // The stored token expired: it is refreshed with its refresh token, not encoded.
                idp.Reply = "{\"access_token\":\"" + OAuthData.Jwt("{\"oid\":\"u-1\"}") + "\",\"expires_in\":3600}";
                host.Delegate.IssueOAuthUserToken(User, resource, "aud", false, false);
                // The refresh values come first, then resource from the requested audience, then
                // the stored refresh token.
                Assert.Equal("grant_type=refresh_token&resource=aud&refresh_token=rt/1", idp.Bodies[0]);
                // The refreshed token has the same oid, so it is stored through UpdateOAuthToken.
                Assert.Single(host.Data.Updates);

                idp.Reply = "{\"access_token\":\"" + OAuthData.Jwt("{\"oid\":\"u-2\"}") + "\",\"expires_in\":3600}";
                // The stored token is unchanged in memory, so it is still expired and is refreshed
                // again. This time the reply's oid differs, so the token comes back to the caller,
                // but no second update is made.
                OAuthToken other = host.Delegate.IssueOAuthUserToken(User, resource, "aud", true, false);
                Assert.Equal("u-2", other.ObjectID);
                Assert.Single(host.Data.Updates);
            }
        }

        [Fact]
        public void AStoredAppOnlyTokenServesUntilItsOwnExpiryAndIsThenIssuedAgainByTheExtension()
        {
            using (var host = new Host())
            {
                host.HostService();
                OAuthResource resource = host.Data.Add(OAuthData.Of(typeof(SharePointS2S), "http://127.0.0.1:1/token"));
                OAuthData.Add(resource.TokenValues, "sharepoint_site_realm", "realm-2", false);
                // Unix seconds one hour from now, used as the stored token's exp claim.
                long inAnHour = (long)(DateTime.UtcNow.AddHours(1) - new DateTime(1970, 1, 1)).TotalSeconds;
                // ExpiresIn would give two hours and exp gives one; both still lie ahead, so the
                // stored token is returned as it is.
                var stored = new OAuthToken { ResourceID = resource.ResourceID, ResourceAudience = "aud", AccessToken = OAuthData.Jwt("{\"exp\":" + inAnHour + "}"), ExpiresIn = 7200, TokenUpdatedUtc = DateTime.UtcNow };
                host.Data.AppOnlyTokens.Add(stored);
                Assert.Same(stored, host.Delegate.IssueOAuthAppOnlyToken(Guid.Empty, resource, "aud", false));

                // A token past the expiry it carries is issued again, though its stored lifetime
                // has not run out: the high-trust extension signs it with the host's certificate,
                // which the host server database holds.
                stored.AccessToken = OAuthData.Jwt("{\"exp\":" + (inAnHour - 7200) + "}");
                // Through the delegate, the database failure arrives wrapped in an
                // AuthenticationException with the OAuthException code. A direct call on an
                // extension instead throws the plain Exception, as the last test shows.
                var error = Assert.Throws<AuthenticationException>(() => host.Delegate.IssueOAuthAppOnlyToken(Guid.Empty, resource, "aud", false));
                Assert.Equal(AuthExceptionCode.OAuthException, error.ExceptionCode);
                Assert.Equal("HostServer DB not connected..", error.InnerException.Message);
            }
        }

        [Fact]
        public void ExtensionsOfAHostWithoutTheLoggingServiceStillSignTheirRequestsAndBuildTheirAudiences()
        {
            // Their Init takes a logger only when the logging service is hosted.
            OAuthResource resource = OAuthData.Of(typeof(TokenAuthHeader), "http://127.0.0.1:1/token");
            // Extensions made with new and never initialised still build the Basic header from
            // client_id and the raw secret.
            WebRequest request = new TokenAuthHeader().CustomizeTokenWebRequest(WebRequest.Create(resource.TokenEndpoint), resource);
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("abc:x y")), request.Headers[HttpRequestHeader.Authorization]);

            OAuthData.Add(resource.TokenValues, "resource", "sp/*@realm-1", false);
            // The '*' in the configured resource is replaced by the given site, here a bare name.
            Assert.Equal("sp/contoso@realm-1", new SharePoint().BuildResourceAudience(resource, "contoso"));
        }

        [Fact]
        public void SharePointExtensionsBuildTheAudienceOfASiteFromTheirConfiguredPrincipalAndRealm()
        {
            using (var host = new Host())
            {
                var lowTrust = (SharePoint)host.Security.GetOAuthExtension(typeof(SharePoint).FullName);
                OAuthResource online = OAuthData.Of(typeof(SharePoint), "https://127.0.0.1:1/token");
                OAuthData.Add(online.TokenValues, "resource", "00000003-0000-0ff1-ce00-000000000000/*@realm-1", false);
                // Without a client secret it signs its request with the host's certificate.
                online.TokenValues.Remove("client_secret");
                // For a site URL, its host and port replace '*'. An empty site keeps '*', and a
                // site already in full audience form is returned unchanged.
                Assert.Equal("00000003-0000-0ff1-ce00-000000000000/contoso.example:8443@realm-1", lowTrust.BuildResourceAudience(online, "https://contoso.example:8443/sites/a"));
                Assert.Equal("00000003-0000-0ff1-ce00-000000000000/*@realm-1", lowTrust.BuildResourceAudience(online, ""));
                Assert.Equal("00000003-0000-0ff1-ce00-000000000000/x@realm-1", lowTrust.BuildResourceAudience(online, "00000003-0000-0ff1-ce00-000000000000/x@realm-1"));

                var highTrust = (SharePointS2S)host.Security.GetOAuthExtension(typeof(SharePointS2S).FullName);
                OAuthResource onPremises = OAuthData.Of(typeof(SharePointS2S), "");
                OAuthData.Add(onPremises.TokenValues, "sharepoint_pid", "pid-1", false);
                OAuthData.Add(onPremises.TokenValues, "sharepoint_site_realm", "realm-2", false);
                OAuthData.Add(onPremises.TokenValues, "sharepoint_uri", "https://portal.example:444/", false);
                // The high-trust audience is sharepoint_pid, then a slash and the host and any
                // port, then @ and sharepoint_site_realm. The host comes from sharepoint_uri when
                // no site is given, and from the site's URL otherwise.
                Assert.Equal("pid-1/portal.example:444@realm-2", highTrust.BuildResourceAudience(onPremises, null));
                Assert.Equal("pid-1/team.example@realm-2", highTrust.BuildResourceAudience(onPremises, "https://team.example/sites/b"));

                // Their app-only tokens are signed with the host's certificate, which the database holds.
                Assert.Equal("HostServer DB not connected..", Assert.Throws<Exception>(() => lowTrust.IssueAppOnlyToken(online, "aud")).Message);
                // Called directly, both extensions throw a plain Exception carrying the database
                // message, with no AuthenticationException around it.
                Assert.Equal("HostServer DB not connected..", Assert.Throws<Exception>(() => highTrust.IssueAppOnlyToken(onPremises, "aud")).Message);
            }
        }
    }
}
