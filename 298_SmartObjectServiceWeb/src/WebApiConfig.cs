/*
 * Sets up Web API for the OData service. Register runs once at startup: it sets the MVC resolver,
 * installs the CORS policy provider factory, enables CORS and tracing, and drops the XML
 * formatter. MapHttpRoutes is the callback the settings sync passes to the OData mapper on each
 * refresh. It maps the operations route, a media-resource route constrained by the current
 * facades, and a "ml" OData route exposing the MethodList function, then reruns the configuration
 * initializer. SmartObjectFactory returns the factory given to SetServerContext, or creates a
 * default one on first read.
 */
using Microsoft.AspNet.OData.Builder;
using Microsoft.AspNet.OData.Extensions;
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Common.Extensions;
using SourceCode.Web.Api.Common.Logging;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Formatting;
using System.Web.Http;
using System.Web.Http.Routing;
using System.Web.Http.Cors;
using System.Web.Mvc;
using SmartObjectService.Web.OData;
using SmartObjectService.Web.DataContexts;
using System.Web.Http.Dispatcher;
using SourceCode.Web.Api.Common.Interfaces;
using System.Collections.Concurrent;
using SmartObjectService.Web.Models;

namespace SmartObjectService.Web
{
  [ExcludeFromCodeCoverage]
  public static class WebApiConfig
  {
    private static ISmartObjectContextFactory _smartObjectFactory;

    internal static ISmartObjectContextFactory SmartObjectFactory
    {
      // If SetServerContext has not supplied a factory, the first read creates and stores a
      // SmartObjectContextFactory.
      get => _smartObjectFactory ?? (_smartObjectFactory = new SmartObjectContextFactory());
    }

    public static void Register(HttpConfiguration config, IDependencyResolver dependencyResolver)
    {
      DependencyResolver.SetResolver(dependencyResolver);
      DevLog.Debug($"Initializing {nameof(Cors.CorsPolicyProviderFactory)}");
      ICorsPolicyProviderFactory factory = new Cors.CorsPolicyProviderFactory();
      config.SetCorsPolicyProviderFactory(factory);
      DevLog.Debug($"Enabling CORS.");
      config.EnableCors();
      
      config.EnableSystemDiagnosticsTracing();

      // Without the XML formatter, content negotiation falls back to JSON even when a client asks
      // for XML.
      config.Formatters.Remove(config.Formatters.XmlFormatter);
    }

    public static void SetServerContext(ISmartObjectContextFactory smartObjectContextFactory)
    {
      _smartObjectFactory = smartObjectContextFactory;
    }
    internal static void MapHttpRoutes(HttpConfiguration config, List<ISmartObjectFacade> smartObjectFacades)
    {
      config.Routes.MapHttpRoute("Operations", "op/{operation}", new { @controller = Constants.OperationsController });
      // The template expands to "resources/{smartobjectName}({keyValue})/{mediaPropertyName}", so
      // a path such as resources/Orders(5)/Photo matches, but only if ResourcesHttpRouteConstraint
      // accepts it against the facades passed in.
      config.Routes.MapHttpRoute("MediaResources",
        $"{Constants.ResourcesRootRoute}/{{{Constants.ResourcesSmartObjectNameRoute}}}({{keyValue}})/{{{Constants.ResourcesSmartObjectPropertyNameRoute}}}",
        new { @controller = Constants.MediaResourcesController },
        new { @constraints = new ResourcesHttpRouteConstraint(smartObjectFacades)});

      var methodModelBuilder = new ODataConventionModelBuilder();
      // Declares the entity set "Methods" and a function bound to its entity type, MethodList,
      // which takes a string "name" and returns entities from the same set.
      methodModelBuilder.EntitySet<SmartObjectMethodList>("Methods").EntityType.Function("MethodList").ReturnsFromEntitySet<SmartObjectMethodList>("Methods").Parameter<string>("name");
      var methodModel = methodModelBuilder.GetEdmModel();
      // The literal "ml" matches Constants.MethodsRootRoute.
      config.MapODataServiceRoute("Methods", "ml", methodModel);

      // Re-applies the initializer so the newly added routes take effect; the sync's
      // RefreshSmartObjects invokes it again after the mapper returns.
      config.Initializer.Invoke(config);
    }
  }
}
