using Autofac;
using Autofac.Integration.WebApi;
using Autofac.Integration.SignalR;

using Microsoft.AspNet.SignalR.Configuration;

using Newtonsoft.Json;

using Owin;

using SourceCode.Designer.Client;

using SourceCode.Hosting.Client.BaseAPI;

using SourceCode.BeltaTia.Clients.Legacy;
using SourceCode.BeltaTia.Helpers;
using SourceCode.BeltaTia.Interfaces;
using SourceCode.BeltaTia.Pipeline.Http;
using SourceCode.BeltaTia.Pipeline.SignalR;

using SourceCode.SmartObjects.Client;
using SourceCode.WebDesigner.Interfaces.Clients;
using SourceCode.WebDesigner.ServerProvider;

using System;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Http;
using Serilog;
using Serilog.Context;

namespace SourceCode.BeltaTia.SignalR
{
    /// <summary>
    /// OWIN startup class. Builds one Autofac container and shares it between the SignalR hub
    /// pipeline and the Web API pipeline, so both resolve the same registrations.
    /// </summary>
    public class StartUp
    {
        public void Configuration(IAppBuilder app)
        {
            var config = new HttpConfiguration();

            //Web API routes
            config.Routes.MapHttpRoute(
                name: "ApiRouteWithAction",
                routeTemplate: "api/{controller}/{action}",
                defaults: new { },
                constraints: new { action = @"[A-Za-z_]\w*" });

            // Routes are matched in the order added, so "api/{controller}/{action}" is tried
            // first. Its action segment must be an identifier, so a two-segment URL such as
            // api/items/5 falls through to this route with id 5.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional });

            var builder = new ContainerBuilder();

            //Autofac setup for Web API
            builder.RegisterApiControllers(Assembly.GetExecutingAssembly());
            // Lets Web API filter attributes get their properties injected from the container, as
            // the Http AuthorizeK2Attribute registered below expects.
            builder.RegisterWebApiFilterProvider(config);

            //Autofac setup for SignalR
            builder.RegisterHubs(Assembly.GetExecutingAssembly());

            // Global registrations go first. The legacy registrations resolve BaseAPI lazily
            // inside their lambdas, so the order only matters where a later registration of the
            // same service replaces an earlier one.
            RegisterGlobalDependencies(builder);
            RegisterLegacyTenantDependencies(builder);

            // Remove the size limit on incoming websocket messages
            var configurationManager = new DefaultConfigurationManager { MaxIncomingWebSocketMessageSize = null };
            // The hub resolver below is built from this container, so SignalR reads this
            // configuration manager instead of its own default.
            builder.Register(x => configurationManager).As<IConfigurationManager>();

            var hubConfig = new Microsoft.AspNet.SignalR.HubConfiguration()
            {
                EnableJavaScriptProxies = true,
                EnableDetailedErrors = Utilities.GetConfigurationAppSettingAsBoolean("IncludeExceptionDetails")
            };

            // ReSharper disable once ReturnValueOfPureMethodIsNotUsed
            builder.RegisterType<Pipeline.SignalR.AuthorizeK2Attribute>().PropertiesAutowired();

            // Every registration must come before Build. Registrations added to the builder after
            // this line are not seen by the resolvers.
            var container = builder.Build();

            // Both pipelines are handed resolvers over the same container, so a singleton such as
            // ILogger is one instance across hubs and controllers.
            hubConfig.Resolver = new AutofacDependencyResolver(container);
            config.DependencyResolver = new AutofacWebApiDependencyResolver(container);

            // SignalR is mapped before Web API in the OWIN pipeline, so requests under /signalR
            // are handled there first.
            SignalRAppBuilderExtensions.MapSignalR(app, "/signalR", hubConfig);
            app.UseWebApi(config);
        }

        /// <summary>
        /// The main global dependencies to be registered, or diruptive versions
        /// </summary>
        /// <param name="builder"></param>
        public static void RegisterGlobalDependencies(ContainerBuilder builder)
        {
            // The result is not used anywhere in this method.
            var path = AppDomain.CurrentDomain.BaseDirectory;

            // A single logger for the whole application, configured from appSettings.
            // FromLogContext lets properties pushed with LogContext appear on events.
            builder.Register(ctx =>
                    new LoggerConfiguration()
                        .ReadFrom.AppSettings()
                        .Enrich.FromLogContext()
                        .CreateLogger())
                .As<ILogger>()
                .SingleInstance();

            //Add a file wrapper to help with testing of the autoupgrade process
            builder.RegisterType<FileWrapper>()
                .As<IFileWrapper>();

            // Register CALRELIO Json Settings
            var jsonSerializerSettings = GlobalJsonSerializerSettings.GetJsonSerializerSettings();
            // The same settings instance is shared by every consumer. The upgrade classes add
            // converters to it, so those changes are visible to everyone.
            builder.RegisterInstance(jsonSerializerSettings).As<JsonSerializerSettings>();

            // This repeats the registration above. In Autofac the last registration wins for
            // IFileWrapper, and both point to the same type.
            builder.RegisterType<FileWrapper>()
                .As<IFileWrapper>();

            builder.RegisterType<SqlRepository>()
                .As<IRepository>();

            // Register IsolatedFS as a single instance
            builder.Register(x => new IsolatedFileStore())
                .SingleInstance()
                .As<IIsolatedFileStore>();

            // Register AuthorizeK2Attribute per LifetimeScope
            builder.RegisterType<Pipeline.Http.AuthorizeK2Attribute>()
                .PropertiesAutowired()
                .InstancePerLifetimeScope();

            //Register dependencies that are referencing offical CALRELIO resources
            // Authentication
            builder.Register(x =>
            {
                BaseAPI baseAPI = null;
                // The current HTTP user is preferred. When there is no HttpContext, for example on
                // a SignalR or background thread, the thread principal is used instead.
                var identity = HttpContext.Current?.User.Identity ?? Thread.CurrentPrincipal.Identity;
                // Only Windows identities can be impersonated. For any other identity the using
                // block gets null, which is allowed, and the connection opens under the process
                // identity.
                var impersonationContext = identity is WindowsIdentity ? ((WindowsIdentity)identity).Impersonate() : null;
                using (impersonationContext)
                {
                    // The connection is opened while impersonating, so it carries the caller's
                    // identity. Impersonation ends when the using block exits.
                    baseAPI = ConnectionClass.GetBaseApi<BaseAPI>();
                }

                return baseAPI;
            }).OnRelease(ConnectionClass.Cleanup);

            // Designer Management Client
            builder.Register(x =>
            {

                // Each designer client borrows the connection of a BaseAPI resolved in the same
                // scope, and is cleaned up on release through the same ConnectionClass.Cleanup.
                var designerMC = new BeltaTiaManagementClient { Connection = x.Resolve<BaseAPI>().Connection };

                return designerMC;
            })
                .As< IDesignerClient>()
                .OnRelease(ConnectionClass.Cleanup);
        }

        /// <summary>
        /// Legacy tenant dependencies used to maintain backwards compatibility
        /// </summary>
        /// <param name="builder"></param>
        public static void RegisterLegacyTenantDependencies(ContainerBuilder builder)
        {
            // Authorization Client hides it's base interface so a typed client is required to use it with autofac
            builder.Register(x =>
            {
                // Registered as the concrete type, not an interface. It shares the scope's BaseAPI
                // connection.
                var authorizationClient = new SourceCode.Authorization.Client.AuthorizationClient { Connection = x.Resolve<BaseAPI>().Connection };

                return authorizationClient;
            })
                .As<SourceCode.Authorization.Client.AuthorizationClient>()
                .OnRelease(ConnectionClass.Cleanup);

            builder.Register(x =>
            {
                var smartObjectClient = new SmartObjectClientServer { Connection = x.Resolve<BaseAPI>().Connection };

                return smartObjectClient;
            })
                .As<SmartObjectClientServer>()
                .OnRelease(ConnectionClass.Cleanup);

            // This creates a new context on every resolve, because no lifetime is specified.
            builder.Register(x => new ConnectionClassContext()).As<IConnectionClassContext>();

            // Register Smartobject Server provider
            builder.RegisterType<AuthorizationClient>()
                .As<IAuthorizationClient>();

            builder.RegisterType<SmartObjectServerClient>()
                .As<ISmartObjectServerClient>();

            // Picks up every type in this assembly whose name ends in "Provider" and whose
            // namespace contains "Legacy", and registers it as all the interfaces it implements. A
            // type with a null namespace would throw inside this predicate.
            builder.RegisterAssemblyTypes(Assembly.GetExecutingAssembly())
                .Where(t => t.Name.EndsWith("Provider") && t.Namespace.Contains("Legacy"))
                .AsImplementedInterfaces();
        }
    }
}
