/*
 * Web API authorization filter that, when RequireAdmin is set, answers 401 unless
 * IDataContext.IsAdminUser accepts the current user. A request whose path ends in op/refresh can
 * pass without that check if its principal carries a claim whose type is the single X-Api-Key
 * header value and whose value parses as true, which is the claim Validation.ValidateApiKey adds
 * after validating the token. The data context is resolved lazily, or supplied through the
 * internal setter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Principal;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Web.Mvc;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Common.Extensions;
using SourceCode.Web.Api.Common.Logging;

namespace SourceCode.Web.Api.Common.Security
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public sealed class ServerRightsAuthorizationFilterAttribute : AuthorizationFilterAttribute
    {
        private IDataContext _dataContext;
        internal IDataContext DataContext
        {
            private get
            {
                if (_dataContext == null)
                {
                    // Resolved on first use and kept for this attribute instance; the Web API
                    // resolver is tried first, then the MVC one.
                    _dataContext = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(IDataContext)) as IDataContext ?? DependencyResolver.Current.GetService<IDataContext>();
                }

                return _dataContext;
            }

            set => _dataContext = value;
        }

        /// <summary>
        /// False by default, in which case every request passes.
        /// </summary>
        public bool RequireAdmin { get; set; }

        public override void OnAuthorization(HttpActionContext actionContext)
        {
            if (!RequireAdmin)
            {
                // Returning without setting Response lets the request continue.
                return;
            }

            if (actionContext == null)
            {
                throw new ArgumentNullException(nameof(actionContext));
            }

            var principle = actionContext?.RequestContext?.Principal;
            IEnumerable<string> headerValues = null;
            if (actionContext?.Request?.DoesLocalPathEndWith("op/refresh") == true
                && principle != null
                && actionContext?.Request?.Headers?.TryGetValues("X-Api-Key", out headerValues) == true)
            {
                var tokens = headerValues?.ToArray();
                // Every condition must hold: exactly one non-blank header value, a claims
                // principal with a claim of that type whose value parses as true, and an
                // authenticated identity; otherwise the admin check below decides.
                if (tokens?.Length == 1
                    && !string.IsNullOrWhiteSpace(tokens[0])
                    && principle is ClaimsPrincipal
                    && (principle as ClaimsPrincipal)?.Claims?.FirstOrDefault(c => c?.Type == tokens[0])?.Value is string strValue
                    && principle.Identity?.IsAuthenticated == true
                    && bool.TryParse(strValue, out var isValid)
                    && isValid)
                {
                    return;
                }
            }

            var userIsAdmin = false;
            // With no data context, userIsAdmin stays false and the request is rejected. The check
            // reads HttpContext.Current.User, which Validation.ValidateBasicCredentials sets after
            // a successful Basic login.
            if (DataContext != null)
            {
                userIsAdmin = DataContext.IsAdminUser(HttpContext.Current.User);
            }

            DevLog.Debug("IsAdmin? {0}", userIsAdmin);
            if (!userIsAdmin)
            {
                // Setting Response ends the pipeline here with 401.
                actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
            }
        }
    }
}
