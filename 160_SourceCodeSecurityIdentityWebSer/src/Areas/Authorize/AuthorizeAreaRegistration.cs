/*
 * Registers the Authorize MVC area with routes shaped Authorize/{controller}/{id}/{action}, so the
 * id comes before the action. The action defaults to Index and the id may be left out, as in
 * Authorize/OAuth/2.
 */
using System.Web.Mvc;

namespace SourceCode.Security.Identity.WebServices.Areas.Authorize
{
    public class authorizeAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "Authorize";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
                "Authorize",
                "Authorize/{controller}/{id}/{action}",
                new { action = "Index", id = UrlParameter.Optional}
            );
        }
    }
}
