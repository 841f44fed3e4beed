/*
 * Registers MVC routing. Requests for .axd handlers bypass routing, and all other paths map to
 * controller/action/id, defaulting to Home/Index with an optional id.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace SourceCode.SharePoint15.Event.WebService
{
    public class RouteConfig
    {
        /// <summary>
        /// The register routes.
        /// </summary>
        /// <param name="routes">
        /// The routes.
        /// </param>
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.MapRoute(
                "Default", 
                "{controller}/{action}/{id}", 
                new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }
    }
}
