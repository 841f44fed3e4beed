/*
 * Authenticates Web API requests from an HTTP Basic Authorization header. OnAuthorization decodes
 * the header into a K2AuthenticationIdentity, checks it through a WebServerBinding built for the
 * resolved ICurrentUser, and on success installs a GenericPrincipal on the thread and, when one
 * exists, on HttpContext. A missing header, too few parts or a failed check all fall through to
 * the base AlwaysChallengeFilterAttribute. Label lookup and name formatting come from the
 * IUserRoleManagerServer obtained from the MVC dependency resolver.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Net;

using SourceCode.Security.Web;
using SourceCode.Client;
using SourceCode.Client.Identities;
using System.Web.Mvc;

namespace SourceCode.Services.WebApi.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public class BasicAuthenticationFilterAttribute : AlwaysChallengeFilterAttribute
    {
        /// <summary>
        /// Only a request that authenticates here returns early; every other case is handed to the
        /// base class.
        /// </summary>
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            var identity = ParseAuthorizationHeader(actionContext);
            if (identity != null && AuthenticateIdentity(identity))
            {
                // Roles are null, so role checks against this principal find no roles.
                var newPrincipal = new GenericPrincipal(identity, null);
                Thread.CurrentPrincipal = newPrincipal; // works in IIS
                // Support HttpContext.Current.User for Non IIS hosting surfaces. Copied from System.IdentityModel.Services.FederatedAuthentication.SessionAuthenticationModule
                if (HttpContext.Current != null)
                {
                    HttpContext.Current.User = newPrincipal;                  
                }
                return;
            }
            base.OnAuthorization(actionContext);
        }

        /// <summary>
        /// A fresh binding is created for each attempt and disposed after the single
        /// TestUserAuthentication call, so it never outlives the check.
        /// </summary>
        bool AuthenticateIdentity(K2AuthenticationIdentity identity)
        {
            var currentUser = System.Web.Mvc.DependencyResolver.Current.GetService<SourceCode.Client.Identities.ICurrentUser>();
            using (var webServerBinding = new SourceCode.Client.WebServerBinding(currentUser))
            {
                return webServerBinding.TestUserAuthentication(identity);
            }
        }
        // Expects basic credentials in <label>\\<user> format, use the <label>: prefix to be safe, it will default to default label otherwise
        protected virtual K2AuthenticationIdentity ParseAuthorizationHeader(HttpActionContext actionContext)
        {
            string credentials = null;

            var authHeader = actionContext.Request.Headers.Authorization;
            // The scheme match ignores case, so basic and Basic both qualify; any other scheme
            // leaves credentials null.
            if (authHeader != null && string.Equals(authHeader.Scheme, "BASIC", StringComparison.OrdinalIgnoreCase))
            {
                credentials = authHeader.Parameter;
            }

            if (string.IsNullOrEmpty(credentials))
            {
                return null;
            }

            // Invalid base64 makes Convert throw a FormatException here rather than return null.
            credentials = Encoding.UTF8.GetString(Convert.FromBase64String(credentials));
            // Splits into at most three parts, so any further colons stay in the last part:
            // lbl:dom\bob:p:w gives lbl, dom\bob and p:w.
            string[] parts = credentials.Split(new char[] { ':' }, 3);

            // Without any colon there is no password separator, so the header is rejected.
            if (parts.Length < 2)
            {
                return null;
            }

            string label = null;
            string domain = null;
            string username = null;
            string password = null;

            var serv = DependencyResolver.Current.GetService<IUserRoleManagerServer>();

            // If the first part is not a known label, the string is split again into two parts so
            // that everything after the first colon is the password: bob:p:w becomes bob and p:w.
            // The label list is fetched on every request.
            if (!serv.GetLabels().Contains(parts[0]))
            {
                parts = credentials.Split(new char[] { ':' }, 2);
            }

            // Three parts survive only when parts[0] is a known label; an empty label part is
            // mapped to null.
            if (parts.Length > 2)
            {
                label = parts[0] == String.Empty ? null : parts[0];
            }
            else
            {
                // Use default label found in UMC.Config
                label = serv.GetDefaultLabelName();
            }

            // The second-last part is always the user part, for both label:user:pass and
            // user:pass, and it goes through FormatItemName with the label before any domain is
            // split off.
            username = serv.FormatItemName(parts[parts.Length - 2], label);

            // Splits at the first backslash only: dom\bob gives domain dom and username bob;
            // without a backslash the domain stays null.
            var creds = username.Split(new[] { '\\' }, 2);
            username = creds[creds.Length - 1];
            if (creds.Length == 2)
            {
                domain = creds[0];
            }

            // The last part is the password, which keeps any further colons because of the split
            // limits.
            password = parts[parts.Length - 1];

            return new K2AuthenticationIdentity(label, domain, username, password);
        }
    }
}
