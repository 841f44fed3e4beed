/*
 * ASP.NET application class that wires the Web API at startup and hooks each request.
 * Application_Start builds an app-lifetime data context and a cache over the global
 * configuration's properties. Under the app pool identity, it registers Autofac dependencies that
 * share that context and cache. It then adds message handlers, filters, formatters, routes and
 * mappings, reads the refresh interval and list limit from appSettings, and starts a
 * settings-refresh timer that Application_End disposes. Each request logs, forces per-request
 * connections and may have its swagger path rewritten. At the end, its connections are cleaned up.
 */
using SourceCode.Forms.AppFramework;
using SourceCode.Web.Api.Common.Extensions;
using System;
using System.Reflection;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;
using Autofac;
using Autofac.Core;
using Autofac.Integration.WebApi;

namespace SourceCode.Web.Api.Scim
{
    public class WebApiApplication : HttpApplication
    {
        /// <summary>
        /// Holds the timer returned by ScimSettingsSync.Start so that Application_End can dispose
        /// it.
        /// </summary>
        private System.Threading.Timer _refreshTimer;

        /// <summary>
        /// Strips headers that would reveal the server and framework versions from every response.
        /// </summary>
        protected void Application_PreSendRequestHeaders()
        {
            Response.Headers.Remove("Server");
            Response.Headers.Remove("X-AspNet-Version");
            Response.Headers.Remove("X-AspNetMvc-Version");
        }

        protected void Application_BeginRequest()
        {
            Common.Logging.DevLog.Debug(nameof(Application_BeginRequest));
            Common.Logging.DevLog.Debug($"{Request?.HttpMethod} {Request?.Url}");
            Common.Logging.DevLog.Debug("Request Headers: {0}", Request?.Headers?.ToSafeString());

            // Make sure connections are not pooled. We need this to ensure customers with a load-balanced
            // environment do not run into multiple environment authentication issues
            ConnectionClass.UseConnectionPerRequest = true;

            // Workaround to convert Swashbuckle's generated path into that of V1
            var path = Context?.Request?.Path?.ToLower();
            // The path was lower-cased first, so the case-sensitive Replace below still matches
            // the lowercase constant. For example, "/Scim/Swagger/Docs" becomes
            // "/scim/swagger/docs" and then "/scim/V1/swagger/docs". The rewritten path stays
            // lowercase apart from the inserted "V1".
            if(path?.EndsWith(ScimApiConstants.SwaggerPathToCheck, StringComparison.OrdinalIgnoreCase) == true)
            {
                Context.RewritePath(path.Replace(ScimApiConstants.SwaggerPathToCheck, ScimApiConstants.SwaggerPathToRewrite));
            }
        }

        protected void Application_Start()
        {
            Common.Logging.DevLog.Debug(nameof(Application_Start));

            // Disable the "X-AspNetMvc-Version" Header
            MvcHandler.DisableMvcResponseHeader = true;

            // default context that exists for the lifespan of the app
            DataContext.IScimDataContext serverContext = new DataContext.ScimDataContext();
            // The same cache instance goes to the container and to the refresh timer, so
            // controllers see what each refresh writes.
            Common.Caching.IApplicationCache cache = new Common.Caching.ApplicationCache(GlobalConfiguration.Configuration?.Properties);

            // The container returned here is discarded. What matters is that RegisterDependencies
            // installs it as the global Web API and MVC resolver.
            serverContext.RunAsAppPool(() => RegisterDependencies(serverContext, cache));

            RegisterMessageHandlers(GlobalConfiguration.Configuration);
            RegisterFilters(GlobalConfiguration.Configuration);
            RegisterFormatters(GlobalConfiguration.Configuration);
            GlobalConfiguration.Configure(WebApiConfig.Register);

            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            RouteConfig.RegisterRoutes(RouteTable.Routes);
            AutoMapperConfig.Register();

            // A missing or non-numeric RefreshIntervalSeconds falls back to 30, so "abc" gives a
            // 30-second refresh.
            if (!int.TryParse(System.Configuration.ConfigurationManager.AppSettings.Get("RefreshIntervalSeconds"), out int refreshInterval)) refreshInterval = 30;

            //Set MaxListResults in WebConfig. (10-100) will suffice for any normal usage.
            if(int.TryParse(System.Configuration.ConfigurationManager.AppSettings.Get(ScimApiConstants.MaxListResults), out int maxListResults))
            {
                // Any parsed integer is stored as-is, with no clamping to a range.
                ScimApiConstants.MaxListResultsCount = maxListResults;
            }
            else
            {
                ScimApiConstants.MaxListResultsCount = 100;
            }

            // Started after dependency registration, so refreshes fill the same cache the
            // container hands out.
            _refreshTimer = ScimSettingsSync.Start(cache, TimeSpan.FromSeconds(refreshInterval));

            SwaggerConfig.Register(GlobalConfiguration.Configuration);
        }

        internal static void RegisterFilters(System.Web.Http.HttpConfiguration httpConfig)
        {
            // These filters apply to every controller action. The AuthorizeAttribute added last
            // requires an authenticated user on all of them.
            httpConfig.Filters.Add(new Common.Security.ServerRightsAuthorizationFilterAttribute());
            httpConfig.Filters.Add(new Common.Pipeline.InvalidModelStateFilterAttribute());
            httpConfig.Filters.Add(new System.Web.Http.AuthorizeAttribute());
        }

        internal static void RegisterMessageHandlers(System.Web.Http.HttpConfiguration httpConfig)
        {
            // Web API runs message handlers in the order they were added, so ApiEnabledHandler
            // sees each request before LoggingMessageHandler.
            httpConfig.MessageHandlers.Add(new Handlers.ApiEnabledHandler());
            httpConfig.MessageHandlers.Add(new Handlers.LoggingMessageHandler());
        }

        internal static void RegisterFormatters(System.Web.Http.HttpConfiguration httpConfig)
        {
            // Remove XML formatter as we accept only JSON content
            httpConfig.Formatters.Remove(httpConfig.Formatters.XmlFormatter);
            // JSON output is indented, omits null properties and writes enums by name. The added
            // media type lets the formatter handle application/scim+json bodies.
            httpConfig.Formatters.JsonFormatter.SerializerSettings.Formatting = Newtonsoft.Json.Formatting.Indented;
            httpConfig.Formatters.JsonFormatter.SerializerSettings.NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore;
            httpConfig.Formatters.JsonFormatter.SerializerSettings.Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter());
            httpConfig.Formatters.JsonFormatter.SupportedMediaTypes.Add(new System.Net.Http.Headers.MediaTypeHeaderValue(ScimApiConstants.ScimJsonContentType));
        }

        internal static Autofac.IContainer RegisterDependencies(DataContext.IScimDataContext serverContext, Common.Caching.IApplicationCache cache)
        {
            // Convenience overload that builds a logger keyed by the context's environment ID and
            // uses the singleton settings context.
            return RegisterDependencies(serverContext, new Logging.ScimApiLogger(serverContext.GetEnvironmentID()), cache, settings: DataContext.ScimSettingsContext.Instance);
        }

        /// <summary>
        /// Builds the container and installs it as both the Web API and the MVC dependency
        /// resolver, so both pipelines share the same registered instances. The container is
        /// returned to the caller.
        /// </summary>
        internal static Autofac.IContainer RegisterDependencies(DataContext.IScimDataContext serverContext, Logging.IScimApiLogger logger, Common.Caching.IApplicationCache cache, DataContext.IScimSettingsContext settings)
        {
            var builder = new Autofac.ContainerBuilder();

            // Register dependencies in controllers
            builder.RegisterType<Common.Sync.RefreshContext>().As<Common.Sync.IRefreshContext>();
            // The logger and the data context are registered as ready-made instances, so every
            // resolve returns the objects passed in.
            builder.RegisterInstance(logger).As<Logging.IScimApiLogger>();
            builder.RegisterInstance(serverContext).As<DataContext.IScimDataContext>()
                                                   .As<Common.DataContexts.IDataContext>();
            builder.RegisterType<Logging.ScimAuditLogger>().As<Interfaces.IScimAuditLogger>().SingleInstance();
            // ExternallyOwned keeps the container from disposing the cache, which the refresh
            // timer also uses.
            builder.RegisterInstance(cache).SingleInstance().ExternallyOwned();
            // A null settings argument falls back to the shared singleton.
            settings = settings ?? DataContext.ScimSettingsContext.Instance;
            builder.RegisterInstance(settings).As<DataContext.IScimSettingsContext>()
                                              .As<Common.DataContexts.ISettingsContext>().SingleInstance();

            // Register WebApi controller
            builder.RegisterAssemblyTypes(Assembly.GetExecutingAssembly())
                   .Where(type => !type.IsAbstract && typeof(Controllers.ScimApiController).IsAssignableFrom(type))
                .InstancePerRequest()
                .WithParameter(new ResolvedParameter((pInfo, ctx) => pInfo.Name == "dataContext",
                                                    (pInfo, ctx) => ctx.Resolve<DataContext.IScimDataContext>()));
            // Before the build, every non-abstract ScimApiController subclass in this assembly is
            // registered per request. Any constructor parameter named "dataContext" is resolved as
            // IScimDataContext.
            var container = builder.Build();

            // Set the dependency resolver to be Autofac.
            var resolver = new AutofacWebApiDependencyResolver(container);
            GlobalConfiguration.Configuration.DependencyResolver = resolver;

            System.Web.Mvc.DependencyResolver.SetResolver(new Autofac.Integration.Mvc.AutofacDependencyResolver(container));

            return container;
        }

        /// <summary>
        /// Connection cleanup runs only when the request context holds items, so requests that
        /// stored nothing skip it.
        /// </summary>
        protected void Application_EndRequest()
        {
            Common.Logging.DevLog.Debug(nameof(Application_EndRequest));
            Common.Logging.DevLog.Debug("Response Headers: {0}", Response?.Headers?.ToSafeString());
            // Mark the connection for reuse
            if(Context?.Items is object && Context.Items.Count > 0) ConnectionClass.Cleanup(Context);
        }

        protected void Application_End()
        {
            Common.Logging.DevLog.Debug("Disposing refresh timer...");
            // The null-conditional covers a start-up that failed before the timer was assigned.
            _refreshTimer?.Dispose();
        }
    }
}
