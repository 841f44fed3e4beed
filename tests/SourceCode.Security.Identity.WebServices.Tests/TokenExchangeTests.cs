/*
 * Calls the token area's OAuthController.Index directly, with HttpContextBase, request and session
 * stubs and a data-context stub, so no web server runs. Call parses the query, wires the
 * controller to the context, and returns the result, the context and the stub. ErrorModel.Load
 * reads any error back from that context, and the stub records any exchange in Exchanged. The
 * stub's session holds a saved user and a different Originator. The current user must match the
 * saved user, while a refusal names the Originator.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using SourceCode.Security.Identity.WebServices.DataContext;
using SourceCode.Security.Identity.WebServices.Models;
using SourceCode.Security.OAuth;
using Xunit;
using TokenController = SourceCode.Security.Identity.WebServices.Areas.Token.Controllers.OAuthController;

namespace SourceCode.Security.Identity.WebServices.Tests
{
    /// <summary>
    /// The token area's callback (Token/OAuth/2) as a signed-in user reaches it, with the saved session
    /// state that the host server would return.
    /// </summary>
    public class TokenExchangeTests
    {
        /// <summary>
        /// Random per run; the stub turns any id into a session, so only its round trip into
        /// Exchanged is checked.
        /// </summary>
        private static readonly Guid SessionId = Guid.NewGuid();

        [Fact]
        public void Provider_error_without_description_is_described()
        {
            // Without code or state, the provider's error alone sends the user to Home, and the
            // standard description for access_denied is filled in.
            var (result, context, data) = Call("error=access_denied", "K2:DOM\\alice");

            Assert.Equal("Home", ((RedirectToRouteResult)result).RouteValues["controller"]);
            // The error is read back from the same context the controller ran against.
            Assert.Equal("access_denied: The resource owner or the authorization server denied the request.", ErrorModel.Load(context).Description);
            Assert.Null(data.Exchanged);
        }

        [Fact]
        public void Token_completed_by_another_user_is_refused()
        {
            var (_, context, data) = Call("code=code-1&state=" + SessionId, "K2:DOM\\eve");

            // The refusal names the session's Originator as the requester, not the saved user, and
            // nothing is exchanged.
            Assert.Equal("The token was requested by K2:DOM\\bob and cannot be completed by K2:DOM\\eve.", ErrorModel.Load(context).Description);
            Assert.Null(data.Exchanged);
        }

        [Fact]
        public void Token_completed_by_its_user_is_exchanged_and_returns()
        {
            var (result, _, data) = Call("code=code-1&state=" + SessionId, "K2:DOM\\alice");

            // DoOAuthTokenExchange receives the code and the state string unchanged, and the
            // redirect then goes to the saved return_uri.
            Assert.Equal("code-1 " + SessionId, data.Exchanged);
            Assert.Equal("https://site.test/back", ((RedirectResult)result).Url);
        }

        private static (ActionResult, HttpContextBase, DataContext) Call(string query, string currentUser)
        {
            // A fresh stub and context for each call, so Exchanged is null unless this call
            // exchanged.
            var data = new DataContext { CurrentUser = currentUser };
            var context = new Context(HttpUtility.ParseQueryString(query));
            var controller = new TokenController(data);
            controller.ControllerContext = new ControllerContext(context, new RouteData(), controller);
            // The argument 2 matches the last segment of the site route Token/OAuth/2.
            return (controller.Index(2), context, data);
        }

        private sealed class DataContext : IOAuthDataContext
        {
            public string CurrentUser;
            public string Exchanged;

            /// <summary>
            /// Returns a session for any id, never null, carrying the return address and the two
            /// user values the controller compares.
            /// </summary>
            public OAuthSessionState GetOAuthSessionState(Guid sessionId)
            {
                var session = new OAuthSessionState { SessionId = sessionId };
                session.OAuthState.CustomValues["return_uri"] = "https://site.test/back";
                session.OAuthState.CustomValues["K2FQN"] = "K2:DOM\\alice";
                session.OAuthState.CustomValues["Originator"] = "K2:DOM\\bob";
                return session;
            }

            public void DoOAuthTokenExchange(string authcode, string state) => Exchanged = authcode + " " + state;
            public string GetCurrentUser() => CurrentUser;
            /// <summary>
            /// Members the callback does not reach in these tests throw, so an unexpected call
            /// fails the test.
            /// </summary>
            public OAuthResource GetOAuthResource(Guid realmId, string clientId) => throw new NotSupportedException();
            public OAuthResource GetOAuthResource(Guid resourceId) => throw new NotSupportedException();
            public List<OAuthResourceValueEx> GetOAuthResourceValues(string resourceName) => throw new NotSupportedException();
            public string SaveSessionState(Guid resourceID, string resourceAudience, Dictionary<string, string> customValues) => throw new NotSupportedException();
            public string SaveSessionState(string returnUrl, NameValueCollection customValues) => throw new NotSupportedException();
            public void DeleteOAuthSessionState(Guid sessionId) => throw new NotSupportedException();
        }

        private sealed class Context : HttpContextBase
        {
            private readonly Request _request;
            private readonly Session _session = new Session();

            /// <summary>
            /// Only Request and Session are overridden; every other HttpContextBase member keeps
            /// the base behaviour of throwing NotImplementedException.
            /// </summary>
            public Context(NameValueCollection query) { _request = new Request(query); }
            public override HttpRequestBase Request => _request;
            public override HttpSessionStateBase Session => _session;
        }

        private sealed class Request : HttpRequestBase
        {
            private readonly NameValueCollection _query;

            public Request(NameValueCollection query) { _query = query; }
            /// <summary>
            /// The indexer reads only the query string, while the framework's request also searches
            /// form, cookies and server variables.
            /// </summary>
            public override string this[string key] => _query[key];
            public override NameValueCollection QueryString => _query;
        }

        private sealed class Session : HttpSessionStateBase
        {
            private readonly Dictionary<string, object> _items = new Dictionary<string, object>();

            /// <summary>
            /// A missing key reads as null instead of throwing, as session state does.
            /// </summary>
            public override object this[string name] { get => _items.TryGetValue(name, out var value) ? value : null; set => _items[name] = value; }
            public override void Remove(string name) => _items.Remove(name);
        }
    }
}
