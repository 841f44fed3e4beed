/*
 * Authentication callbacks returning tickets for Basic, Windows and API-key requests. In the Basic
 * path, ValidateBasicCredentials resolves an IDataContext, TryParseAuthorizationHeader turns the
 * header into an identity using the context's labels and username formatting, the context
 * authenticates it, and the principal is stored on the thread and the HttpContext. Every Basic and
 * Windows path returns a ticket with no identity, so success there shows only through the current
 * principal. ValidateApiKey alone puts an identity in the ticket, for refresh requests carrying a
 * token the data context accepts.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using SourceCode.Forms.AppFramework;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Security.Web;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Common.Logging;

namespace SourceCode.Web.Api.Common.Security
{
    public class Validation
    {
        private static IDataContext _dataContext;
        internal static IDataContext DataContext
        {
            // Static, so one lazily resolved context is shared by all callers; only ValidateApiKey
            // reads it, and the internal setter can replace it.
            private get => _dataContext ?? (_dataContext = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(IDataContext)) as IDataContext);
            set => _dataContext = value;
        }

        public static Task<AuthenticationTicket> ValidateBasicCredentials(AuthenticationHeaderValue authHeader)
        {
            DevLog.Debug($"{nameof(ValidateBasicCredentials)}()");

            SourceCode.Security.Web.K2AuthenticationIdentity k2Identity = null;
            // Resolved on every call; without a context the request ends with an empty ticket.
            var dataContext = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(IDataContext)) as IDataContext;
            if (dataContext == null)
            {
                DevLog.Warn("No IDataContext provided.");
                return Task.FromResult(new AuthenticationTicket(null, null));
            }

            if (!TryParseAuthorizationHeader(authHeader, out k2Identity, ref dataContext))
            {
                DevLog.Warn("Failed to parse Authorization header.");
                return Task.FromResult(new AuthenticationTicket(null, null));
            }

            // Parsing only builds the identity; the credentials are checked here, and a failure
            // leaves the current principal unchanged.
            if (!dataContext.Authenticate(k2Identity))
            {
                DevLog.Warn($"{nameof(IDataContext)}.{nameof(dataContext.Authenticate)}('{k2Identity.K2UserID}') failed.");
                return Task.FromResult(new AuthenticationTicket(null, null));
            }

            // Success is recorded by replacing the thread principal with a role-less
            // GenericPrincipal around the authenticated identity.
            Thread.CurrentPrincipal = new GenericPrincipal(k2Identity, null);
            if (HttpContext.Current != null)
            {
                // For a Basic login on a request that has no user yet, the per-user connection
                // cached in Items is cleaned up and removed and the stored identity identifier is
                // cleared before the new user is set. The scheme comparison is ordinal and
                // case-sensitive.
                if (Thread.CurrentPrincipal.Identity.AuthenticationType == "BASIC" && HttpContext.Current.User == null)
                {
                    var currentUserConnection = HttpContext.Current.Items["Forms.BaseAPIConnection.User"] as BaseAPIConnection;
                    if (currentUserConnection != null)
                    {
                        ConnectionClass.Cleanup(currentUserConnection);
                        HttpContext.Current.Items.Remove("Forms.BaseAPIConnection.User");
                    }

                    HttpContext.Current.Items["SFIdentityIdentifier"] = null;
                    DevLog.Debug("Removed user connection and set SFIdentityName to null");
                }

                DevLog.Debug("HttpContext exists - setting User.");
                // This is the user that ServerRightsAuthorizationFilterAttribute passes to
                // IsAdminUser.
                HttpContext.Current.User = Thread.CurrentPrincipal;
            }

            return Task.FromResult(new AuthenticationTicket(null, null));
        }

        /// <summary>
        /// Accepts "user:password" or "label:user:password". A leading segment counts as a label
        /// only if it is one of the known security labels, so passwords that contain ':' still
        /// parse. With label "CALRELIO" known, "CALRELIO:bob:p:w" gives label CALRELIO, user bob,
        /// password "p:w"; "bob:p:w" gives the default label, user bob, password "p:w".
        /// </summary>
        internal static bool TryParseAuthorizationHeader(AuthenticationHeaderValue authorizationHeader, out K2AuthenticationIdentity k2Identity, ref IDataContext dataContext)
        {
            DevLog.Debug($"{nameof(TryParseAuthorizationHeader)}()");

            Requires.NotNull(dataContext, nameof(dataContext));

            k2Identity = null;
            var authHeaderValue = authorizationHeader?.Parameter;
            if (string.IsNullOrEmpty(authHeaderValue))
            {
                DevLog.Warn("Authorization header did not include Basic Auth credentials.");
                return false;
            }

            try
            {
                // The header parameter is Base64 of UTF-8 bytes; invalid Base64 returns false
                // instead of throwing.
                authHeaderValue = Encoding.UTF8.GetString(Convert.FromBase64String(authHeaderValue));
            }
            catch (FormatException)
            {
                DevLog.Warn("Authorization header is not valid Base64.");
                return false;
            }

            // At most three parts, so the last part keeps any further colons; fewer than two parts
            // means the text held no colon.
            var credArray = authHeaderValue.Split(new[] { ':' }, 3);
            if (credArray.Length < 2)
            {
                DevLog.Warn("Credentials are not in expected format.");
                return false;
            }

            // if the first member is not a valid security label
            // split into two parts only (there is a password trying to split into three)
            if (!dataContext.SecurityLabels.Contains(credArray[0]))
            {
                credArray = authHeaderValue.Split(new[] { ':' }, 2);
            }

            string label;
            if (credArray.Length > 2)
            {
                // Reached only when the first segment is a known label; an empty one is passed on
                // as a null label.
                label = credArray[0] == string.Empty ? null : credArray[0];
            }
            else
            {
                label = dataContext.DefaultSecurityLabel;
            }

            DevLog.Debug($"Label: '{label}'");
            // In both the two- and three-part forms the user is second to last and the password
            // last: ":pw" fails here, while "bob:" gives an empty password.
            var usernameInput = credArray[credArray.Length - 2];
            if (string.IsNullOrWhiteSpace(usernameInput))
            {
                DevLog.Warn($"Username is empty.");
                return false;
            }

            var username = dataContext.FormatUsername(usernameInput, label);
            DevLog.Debug($"FQN: '{username}'");
            // Split at the first backslash only: "DOM\bob" gives domain DOM and user bob, "a\b\c"
            // gives domain a and user "b\c", and no backslash leaves the domain null.
            var splitUsername = username.Split(new[] { '\\' }, 2);
            username = splitUsername[splitUsername.Length - 1];
            string domain = null;
            if (splitUsername.Length == 2)
            {
                domain = splitUsername[0];
            }

            DevLog.Debug($"Domain: '{domain}'");
            // Arguments are label, domain, user and password, in that order.
            k2Identity = new K2AuthenticationIdentity(label, domain, username, credArray[credArray.Length - 1]);
            return true;
        }

        public static Task<AuthenticationTicket> ValidateWindowsCredentials()
        {
            DevLog.Debug($"{nameof(ValidateWindowsCredentials)}()");
            // No check is made here; the ticket carries no identity.
            return Task.FromResult(new AuthenticationTicket(null, null));
        }

        public static Task<AuthenticationTicket> ValidateApiKey(IOwinRequest request)
        {
            // Only paths ending in op/refresh, ignoring a trailing slash and case, are considered;
            // any other request gets an empty ticket without a warning.
            if (request?.Path.Value?.TrimEnd('/').EndsWith("op/refresh", StringComparison.OrdinalIgnoreCase) == true)
            {
                string[] tokens = null;
                if (request?.Headers?.TryGetValue("X-Api-Key", out tokens) == true
                    && tokens?.Length == 1)
                {
                    if (DataContext == null)
                    {
                        DevLog.Warn("No IDataContext provided. Cannot validate API key.");
                        return Task.FromResult(new AuthenticationTicket(null, null));
                    }

                    if (DataContext.ValidateApiToken(tokens[0]))
                    {
                        // On a valid token the ticket carries the process's current Windows
                        // identity plus a claim whose type is the token itself and whose value is
                        // "True", which the authorization filter looks for.
                        var identity = WindowsIdentity.GetCurrent();
                        identity.AddClaim(new Claim(tokens[0], true.ToString()));
                        return Task.FromResult(new AuthenticationTicket(identity, null));
                    }
                }

                // Reached when the header is missing, holds more than one value or its token fails
                // validation.
                DevLog.Warn("{0} header token is not present.", "X-Api-Key");
            }

            return Task.FromResult(new AuthenticationTicket(null, null));
        }
    }
}
