/*
 * Configures Web API by installing an exception handler, enabling CORS through the shared provider
 * factory, and mapping attribute routes plus a root 'swagger' route that redirects to the UI.
 */
using System;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.ExceptionHandling;
using Swashbuckle.Application;
using SourceCode.Web.Api.Common.Logging;

namespace SourceCode.Web.Api.Scim
{
  public static class WebApiConfig
  {
    public static void Register(HttpConfiguration config)
    {
      Register(config, new GlobalExceptionHandler());
    }

    public static void Register(HttpConfiguration config, IExceptionHandler exceptionHandler)
    {
      // Replace swaps the registered IExceptionHandler; the one-argument overload passes a new
      // GlobalExceptionHandler.
      config.Services.Replace(typeof(IExceptionHandler), exceptionHandler);

      DevLog.Debug($"Initializing {nameof(CorsPolicyProviderFactory)}");
      ICorsPolicyProviderFactory policyProvider = new CorsPolicyProviderFactory();
      config.SetCorsPolicyProviderFactory(policyProvider);
      DevLog.Debug("Enabling CORS.");
      // Called without a policy argument, EnableCors uses the factory set just above.
      config.EnableCors();

      // Web API routes.
      config.MapHttpAttributeRoutes();
      // Every trailing '/' is trimmed from the request URL before the redirect to 'index'; for
      // example, '/swagger/' becomes '/swagger'.
      config.Routes.MapHttpRoute(
                  name: "swagger_root",
                  routeTemplate: "swagger",
                  defaults: null,
                  constraints: null,
                  handler: new RedirectHandler((message) => message.RequestUri.ToString().TrimEnd(Convert.ToChar("/")), "index"));
    }
  }
}
