/*
 * Skips all header-based authentication when the hosting pipeline has already put an
 * authenticated, non-anonymous user on HttpContext; otherwise it falls through to the
 * bearer-then-basic chain. The authentication type check ignores case, so users whose type is
 * Anonymous are still sent through the header checks.
 */
using System;
using System.Web.Http.Controllers;
using System.Web;
using System.Security.Principal;

namespace SourceCode.Services.WebApi.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public class K2WebApiAuthenticationFilterAttribute : BasicOrAadJwtAuthenticationFilterAttribute
    {
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            var context = HttpContext.Current;
            if (context.User != null
                && context.User.Identity != null
                && context.User.Identity.IsAuthenticated
                && !string.Equals(context.User.Identity.AuthenticationType, "ANONYMOUS", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            base.OnAuthorization(actionContext);
        }
    }
}
