using System.Web.Http;

namespace SourceCode.Services.WebApi.Configuration
{
    /// <summary>
    /// The API's routes, which the application start configures: the controllers' own attribute routes,
    /// then each controller by name under the "api/" and "fed/" prefixes.
    /// </summary>
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();
            config.Routes.MapHttpRoute("DefaultApi", ApiConstants.ApiConst + "{controller}/{id}", new { id = RouteParameter.Optional });
            config.Routes.MapHttpRoute("DefaultFed", ApiConstants.FedConst + "{controller}/{id}", new { id = RouteParameter.Optional });
        }
    }
}
