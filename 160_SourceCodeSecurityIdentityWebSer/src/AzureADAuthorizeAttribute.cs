using SourceCode.Security.Identity.WebServices.Models;
using SourceCode.Security.Identity.WebServices.Properties;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace SourceCode.Security.Identity.WebServices
{
    /// <summary>
    /// Provides Azure ActiveDirectory Authorization 
    /// </summary>
    public class AzureADAuthorizeAttribute : AuthorizeAttribute
    {
        /// <summary>
        /// Anonymous requests get the base behaviour, an HTTP 401 that the sign-in middleware can
        /// turn into a challenge. Signed-in users who lack a role are sent to the error page
        /// instead, so they are not looped back through sign-in.
        /// </summary>
        protected override void HandleUnauthorizedRequest(AuthorizationContext filterContext)
        {
            // Do standard processing if anonymous
            if (!filterContext.HttpContext.Request.IsAuthenticated)
            {
                base.HandleUnauthorizedRequest(filterContext);
            }
            else
            {
                // Save the error to be shown on the error page.
                new ErrorModel(Resources.Common_UnauthorizedAccess_Error, Resources.Common_UserNotAdmin_Error).Save();

                // The user is authenticated, but is trying to access a page they are not authorised for, redirect to the error page.
                filterContext.Result = new RedirectToRouteResult(new RouteValueDictionary(new { controller = "Home", action = "Error", id = "" }));
            }
        }
    }
}
