using System.Diagnostics.CodeAnalysis;
using System.Web.Mvc;
using System.Web.Routing;

namespace SmartObjectService.Web
{
  [ExcludeFromCodeCoverage]
  public static class RouteConfig
  {
    public static void RegisterRoutes(RouteCollection routes)
    {
      // The service has no MVC controllers: its routes are the Web API and OData routes that the
      // settings sync maps, so only resource handlers are kept out of routing.
      routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
    }
  }
}
