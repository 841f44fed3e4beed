/*
 * Starts the web application. It builds an Autofac container, installs the Web API and MVC
 * resolvers, and adds filters, routes and message handlers. It then starts a periodic settings
 * sync that maps the SmartObject OData routes. Calls that touch the server run inside
 * serverContext.RunAsAppPool. The order matters: the container must be built before
 * WebApiConfig.Register receives an MVC resolver over it, and both the sync timer and the
 * immediate Execute take IApplicationCache from the Web API resolver that SetDependencyResolver
 * installs. On each request, BeginRequest turns on connection-per-request and EndRequest cleans up
 * those connections for the HttpContext.
 */
using Autofac;
using Autofac.Builder;
using Autofac.Integration.WebApi;

using SmartObjectService.Web.DataContexts;
using SmartObjectService.Web.Handlers;
using SmartObjectService.Web.OData;

using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Common.Caching;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Common.Extensions;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Web.Api.Common.Sync;
using SourceCode.Web.Api.Common.Security;

using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.Http;
using System.Web.Http.Dependencies;
using System.Web.Mvc;
using System.Web.Optimization;
using System.Web.Routing;
using SourceCode.SmartObjects.Client;
using System.Diagnostics;

namespace SmartObjectService.Web
{
  [ExcludeFromCodeCoverage]
  public class WebApiApplication : HttpApplication
  {
    /// <summary>
    /// Holding the timer in a field keeps it referenced for the application's lifetime, so it is
    /// not garbage collected and keeps firing.
    /// </summary>
    Timer _refreshTimer;

    protected void Application_Start()
    {
      var builder = new ContainerBuilder();

      // This one instance is registered as a singleton under two interfaces, and later supplies
      // the environment ID for logging.
      SmartObjectServerContext serverContext = new SmartObjectServerContext();

      serverContext.RunAsAppPool(() =>
      {
        RegisterDependencies(builder, GlobalConfiguration.Configuration, serverContext);
      });

      // The container is returned because the MVC resolver passed to WebApiConfig.Register below
      // must wrap this same container.
      var container = SetDependencyResolver(builder);
      AreaRegistration.RegisterAllAreas();
      GlobalConfiguration.Configuration.Filters.Add(new ServerRightsAuthorizationFilterAttribute());
      GlobalConfiguration.Configuration.Filters.Add(new System.Web.Http.AuthorizeAttribute());
      serverContext.RunAsAppPool(() =>
      {
        WebApiConfig.Register(GlobalConfiguration.Configuration, new Autofac.Integration.Mvc.AutofacDependencyResolver(container));
      });
      FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
      RouteConfig.RegisterRoutes(RouteTable.Routes);
      BundleConfig.RegisterBundles(BundleTable.Bundles);
      // Web API runs message handlers in the order they are added, so this handler sees each
      // request before the LoggingMessageHandler does.
      GlobalConfiguration.Configuration.MessageHandlers.Add(new ODataServiceDisabledHandler());
      serverContext.RunAsAppPool(() =>
      {
        Guid envID = serverContext.GetEnvironmentID();
        GlobalConfiguration.Configuration.MessageHandlers.Add(new LoggingMessageHandler(envID));
      });

      // A missing or non-numeric RefreshIntervalSeconds falls back to 30. For example, "45"
      // becomes a TimeSpan of 0:00:45.
      if (!int.TryParse(System.Configuration.ConfigurationManager.AppSettings.Get("RefreshIntervalSeconds"), out int refreshRate))
      {
        DevLog.Warn("Failed to find '{0}' in appSettings; using default (30 seconds)", "RefreshIntervalSeconds");
        refreshRate = 30;
      }
      _refreshTimer = SmartObjectSettingsSync.Start(
        GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(IApplicationCache)) as IApplicationCache,
        new TimeSpan(0, 0, refreshRate));
      // Runs one sync now instead of waiting for the first tick. The timer runs and this call
      // share a static guard in SmartObjectSettingsSync, so any run that overlaps another is
      // abandoned.
      SmartObjectSettingsSync.Execute(
        GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(IApplicationCache)) as IApplicationCache,
        GlobalConfiguration.Configuration);
      // Finalizes the configuration after the first sync has mapped its routes.
      GlobalConfiguration.Configuration.EnsureInitialized();
    }

    /// <summary>
    /// Builds the container and makes it the Web API dependency resolver.
    /// </summary>
    private IContainer SetDependencyResolver(ContainerBuilder builder)
    {
      var container = builder.Build();
      var webApiResolver = new AutofacWebApiDependencyResolver(container);
      GlobalConfiguration.Configuration.DependencyResolver = webApiResolver;
      return container;
    }
    private void RegisterDependencies(ContainerBuilder builder, HttpConfiguration config, ISmartObjectServerContext serverContext)
    {
      builder.RegisterInstance(serverContext).As<ISmartObjectServerContext>().As<IDataContext>().SingleInstance();

      builder.RegisterType<RefreshContext>().As<IRefreshContext>();
      // ApplicationCache is handed the configuration's property bag, or a fresh empty
      // ConcurrentDictionary when config is null.
      builder.RegisterType<ApplicationCache>().As<IApplicationCache>().WithParameter("configProperties", config?.Properties ?? new ConcurrentDictionary<object, object>()).SingleInstance();
      builder.RegisterType<SmartObjectSettingsContext>().As<ISmartObjectSettingsContext>().WithParameter("httpConfiguration", config).SingleInstance();
      // Per-request registrations need a request lifetime scope, which is why the sync opens one
      // with BeginScope before it resolves services.
      builder.RegisterType<SmartObjectContext>().As<ISmartObjectContext>().InstancePerRequest();
      builder.RegisterType<UserRoleManagerServerProxy>().As<IUserRoleManagerServer>().InstancePerRequest();
      builder.RegisterApiControllers(Assembly.GetExecutingAssembly());
    }

    protected void Application_BeginRequest()
    {
      DevLog.Debug($"Application_BeginRequest");
      DevLog.Debug($"{Request?.HttpMethod} {Request?.Url}");
      DevLog.Debug("Request Headers: {0}", Request?.Headers?.ToSafeString());
      // A static flag, set again on every request.
      ConnectionClass.UseConnectionPerRequest = true;
    }

    protected void Application_EndRequest()
    {
      DevLog.Debug($"Application_EndRequest");
      DevLog.Debug("Response Headers: {0}", Response?.Headers?.ToSafeString());
      // Cleanup runs only when the context has items and connection-per-request is on, and then
      // only if the app-pool identity is used or the user is authenticated.
      if (Context?.Items != null && Context.Items.Count > 0 && ConnectionClass.UseConnectionPerRequest)
      {
        if (ConnectionClass.ConnectAsAppPool || (User?.Identity != null && User.Identity.IsAuthenticated))
        {
          ConnectionClass.Cleanup(Context);
        }
      }
    }
  }
}
