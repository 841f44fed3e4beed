/*
 * Authenticates each Web API request before it reaches the inner handler. The IDataContext comes
 * from the Web API resolver, or else the MVC one; with neither, the request gets a 401 Basic
 * challenge. A single X-Api-Key header on a path ending in op/refresh is validated as the app
 * pool, and if it is accepted the process Windows identity becomes the principal. Otherwise the
 * credentials come from the existing principal or the Basic header and are checked by
 * IDataContext.Authenticate. On success a GenericPrincipal is set on both the thread and the
 * request context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Mvc;
using SourceCode.Security.Web;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Common.Extensions;
using SourceCode.Web.Api.Common.Logging;
using SWH = System.Web.Http;

namespace SourceCode.Web.Api.Common.Security
{
    /// <summary>
    /// Legacy HttpHandler. *** OBSOLETED by all of the Auth*  (AuthenticationOptions, etc.) ****
    /// </summary>
    /// <seealso cref="System.Net.Http.DelegatingHandler" />
    public class AuthenticationHandler : DelegatingHandler
    {
        /// <summary>
        /// This method makes an asynchronous request to the inner handler
        /// </summary>
        /// <param name="request">The HTTP request message to send to the inner handler.</param>
        /// <param name="cancellationToken">A cancellation token to cancel operation.</param>
        /// <returns>Returns <see cref="T:System.Threading.Tasks.Task`1" />. The task object representing the asynchronous operation.</returns>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            DevLog.Error("** OLD AUTH HANDLER STILL RUNNING");
            Requires.NotNull(request, nameof(request));
            var dataContext = (GlobalConfiguration.Configuration?.DependencyResolver
                                   ?.GetService(typeof(IDataContext)) as IDataContext)
                              ?? DependencyResolver.Current.GetService<IDataContext>();
            if (dataContext == null)
            {
                DevLog.Warn("No IDataContext provided.");
                return Task.FromResult(Challenge(request));
            }

            var apiKey = GetApiKey(request);
            if (ValidateApiKey(request, dataContext, apiKey))
            {
                // The principal is the process's current Windows identity plus one claim, whose
                // type is the key string and whose value is "True".
                var identity = WindowsIdentity.GetCurrent();
                identity.AddClaim(new Claim(apiKey, true.ToString()));
                Thread.CurrentPrincipal = new ClaimsPrincipal(identity);
                var context = request.GetRequestContext();
                if (context != null)
                    context.Principal = Thread.CurrentPrincipal;
                return base.SendAsync(request, cancellationToken);
            }

            // Check if already authorized, and just re-auth against the server
            K2AuthenticationIdentity k2Identity = null;
            // When the request is already authenticated the identity is taken from its principal;
            // otherwise it is parsed from the authorization header.
            var isAuthenticated = request.IsAuthenticated();
            if (isAuthenticated)
            {
                K2AuthenticationIdentity.TryCast(request.GetRequestContext()?.Principal, out k2Identity);
            }
            // When no identity came from the principal, the Basic header is parsed instead.
            if (k2Identity == null)
            {
                if (!TryParseAuthorizationHeader(request.Headers?.Authorization, out k2Identity))
                {
                    return Task.FromResult(Challenge(request));
                }
            }

            // Credentials are checked against the server again on every request, including
            // requests already authenticated; a failure becomes a 401 challenge.
            if (!dataContext.Authenticate(k2Identity))
            {
                return Task.FromResult(Challenge(request));
            }

            // The principal carries no roles; it is set on both the thread and the request context
            // so that either can be read downstream.
            Thread.CurrentPrincipal = new GenericPrincipal(k2Identity, null);
            var requestContext = request.GetRequestContext();
            if (requestContext != null)
                requestContext.Principal = Thread.CurrentPrincipal;
            return base.SendAsync(request, cancellationToken);
        }

        /// <summary>
        /// Tries to parse the authentication header.
        /// </summary>
        /// <param name="authorizationHeader">The authentication header.</param>
        /// <param name="k2Identity">The identity.</param>
        /// <returns><c>true</c> if the <paramref name="authorizationHeader"/> was successfully parsed; <c>false</c> otherwise.</returns>
        internal static bool TryParseAuthorizationHeader(AuthenticationHeaderValue authorizationHeader, out K2AuthenticationIdentity k2Identity)
        {
            k2Identity = null;
            string userLabelDomainPair = null;
            // Only the Basic scheme is read, compared without regard to case; any other scheme or
            // an empty parameter returns false.
            if (authorizationHeader != null
                && string.Equals(authorizationHeader.Scheme, AuthenticationSchemes.Basic.ToString("G"),
                    StringComparison.OrdinalIgnoreCase))
            {
                userLabelDomainPair = authorizationHeader.Parameter;
            }
            if (string.IsNullOrEmpty(userLabelDomainPair))
                return false;

            // The payload is decoded as UTF-8; bad base64 throws rather than returning false.
            var param = Encoding.UTF8.GetString(Convert.FromBase64String(userLabelDomainPair));
            var authTokens = param.Split(new[] { ':' }, 3);
            if (authTokens.Length < 2)
                return false;

            string label = null;
            string domainName = null;
            string username = null;
            // Resolved from the MVC resolver only; its label list decides whether the first part
            // of the text is a label.
            IUserRoleManagerServer userroleManager = DependencyResolver.Current.GetService<IUserRoleManagerServer>();
            // Possibly a security label is not part of format
            if (!userroleManager.GetLabels().Contains(authTokens[0]))
            {
                authTokens = param.Split(new[] { ':' }, 2);
            }
            // Three parts means a label was given; an empty first part gives a null label rather
            // than the default one.
            if (authTokens.Length > 2)
            {
                label = string.IsNullOrEmpty(authTokens[0]) ? null : authTokens[0];
            }
            else
            {
                label = userroleManager.GetDefaultLabelName();
            }

            // In both the two-part and three-part forms, the second-to-last part is the user name
            // and the last part is the password.
            username = userroleManager.FormatItemName(authTokens[authTokens.Length - 2], label);
            var atokens = username.Split(new[] { '\\' }, 2);
            username = atokens[atokens.Length - 1];
            if (atokens.Length == 2)
            {
                domainName = atokens[0];
            }
            k2Identity = new K2AuthenticationIdentity(label, domainName, username, authTokens[authTokens.Length - 1]);
            return true;
        }

        /// <summary>
        /// Returns the X-Api-Key value only when the header occurs exactly once; none or several
        /// give null, and several are also logged.
        /// </summary>
        internal static string GetApiKey(HttpRequestMessage request)
        {
            IEnumerable<string> keys;
            var success = request.Headers.TryGetValues("X-Api-Key", out keys);
            var apiKeyValues = keys?.ToArray();
            if (success && apiKeyValues.Length == 1)
            {
                return apiKeyValues[0];
            }
            if (apiKeyValues != null && apiKeyValues.Length > 1)
                DevLog.Warn("Multiple API keys has been passed in the header.");
            return null;
        }

        internal static bool ValidateApiKey(HttpRequestMessage request, IDataContext dataContext, string apiKey)
        {
            if (dataContext == null)
            {
                DevLog.Warn("No IDataContext provided when doing API key validation.");
                return false;
            }
            // API keys are accepted only for requests whose local path ends with op/refresh;
            // everywhere else this returns false and the request goes on to the credential checks.
            if (request.DoesLocalPathEndWith("op/refresh"))
            {
                if (string.IsNullOrWhiteSpace(apiKey))
                    return false;
                bool isValidToken = false;
                // Runs the token check inside RunAsAppPool, which sets ConnectAsAppPool for the
                // length of the call.
                dataContext.RunAsAppPool(() => { isValidToken = dataContext.ValidateApiToken(apiKey); });
                return isValidToken;
            }
            return false;
        }

        /// <summary>
        /// Challenges the request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>HttpResponseMessage.</returns>
        private static HttpResponseMessage Challenge(HttpRequestMessage request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Answers 401 with a Basic challenge that carries an empty realm, which tells the
            // client to resend Basic credentials.
            var response = request.CreateResponse(HttpStatusCode.Unauthorized);
            response.Headers.SetAuthenticationChallenge(AuthenticationSchemes.Basic, "realm=\"\"");
            return response;
        }
    }
}
