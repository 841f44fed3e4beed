/*
 * Registers the Token MVC area with routes shaped Token/{controller}/{id}/{action}, the action
 * defaulting to Index and the id optional; the Authorize area forwards authorization codes here.
 */
using System.Web.Mvc;

namespace SourceCode.Security.Identity.WebServices.Areas.Token
{
    public class TokenAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "Token";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
                "Token",
                "Token/{controller}/{id}/{action}",
                new { action = "Index", id = UrlParameter.Optional}
            );
        }
    }
}
