/*
 * Configures Web API routing by mapping attribute routes first and then the convention route
 * api/{controller}/{id}. The id is optional, so /api/Items and /api/Items/5 both reach
 * ItemsController.
 */
using System.Web.Http;

namespace SourceCode.SharePoint15.Event.WebService
{
    /// <summary>
    /// The my web api config.
    /// </summary>
    public static class WebApiConfig
    {
        /// <summary>
        /// The register.
        /// </summary>
        /// <param name="config">
        ///     The config.
        /// </param>
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional });
        }
    }
}
