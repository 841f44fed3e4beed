/*
 * Configures the OWIN Web API host. Configuration maps two routes and builds an Autofac container
 * from this assembly's controllers and the two registration methods. It stores the container in
 * Container and installs it as the dependency resolver before adding Web API to the pipeline. The
 * registrations center on a BaseAPI connection opened under the caller's Windows identity, which
 * the designer, authorization and SmartObject clients borrow before being passed to
 * ConnectionClass.Cleanup on release. A convention scan also registers types named with a
 * "Provider" suffix in namespaces containing "Legacy", such as UpgradeProvider, under their
 * interfaces.
 */
using Autofac;
using Autofac.Integration.WebApi;
using Newtonsoft.Json;
using Owin;
using Serilog;
using SourceCode.Authorization.Client;
using SourceCode.Designer.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.BeltaTia.Clients.Legacy;
using SourceCode.BeltaTia.Helpers;
using SourceCode.BeltaTia.Interfaces;
using SourceCode.BeltaTia.Pipeline.Http;
using SourceCode.BeltaTia.ProcessBase.Interfaces;
using SourceCode.SmartObjects.Client;
using SourceCode.WebDesigner.Interfaces.Clients;
using SourceCode.WebDesigner.ServerProvider;
using System;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Http;
using System.Web.Http.Dependencies;
using System.Web.Http.Filters;

namespace SourceCode.BeltaTia.ProcessBase
{
    public class StartUp
    {
        /// <summary>
        /// The container Configuration builds, for what Web API creates without injection (the
        /// Swagger document filters).
        /// </summary>
        public static IContainer Container { get; private set; }

        public void Configuration(IAppBuilder app)
        {
            HttpConfiguration httpConfig = new HttpConfiguration();

            // The action route is mapped first, so "api/{controller}/{action}" is tried before the
            // id route for two-segment paths whose second segment has the form of an action name.
            httpConfig.Routes.MapHttpRoute("ApiRouteWithAction", "api/{controller}/{action}", null, new { action = @"[A-Za-z_]\w*" });
            // For example, api/processes/42 fails the action constraint, because an action must
            // start with a letter or underscore, so it falls through to this route with id 42;
            // api/processes alone also matches here, since id is optional.
            httpConfig.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{id}", new { id = RouteParameter.Optional });

            ContainerBuilder builder = new ContainerBuilder();
            builder.RegisterApiControllers(Assembly.GetExecutingAssembly());
#pragma warning disable CS0618 // Type or member is obsolete
            builder.RegisterWebApiFilterProvider(httpConfig);
#pragma warning restore CS0618 // Type or member is obsolete
            // Both registration methods are public and static, so another host can apply the same
            // registrations to its own builder.
            RegisterGlobalDependencies(builder);
            RegisterLegacyTenantDependencies(builder);

            var autofacContainer = builder.Build();
            // Container is assigned only after Build, so it stays null until Configuration has
            // run.
            Container = autofacContainer;
            httpConfig.DependencyResolver = new AutofacWebApiDependencyResolver(autofacContainer);

            //register route config for WebAPI
            app.UseWebApi(httpConfig);
        }

        public static void RegisterGlobalDependencies(ContainerBuilder builder)
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

            // The logger is built once from appSettings and shared as a single instance by every
            // resolution.
            builder.Register(ctx =>
            {
                var logger = new LoggerConfiguration()
                    .ReadFrom.AppSettings()
                    .Enrich.FromLogContext()
                    .CreateLogger();

                return logger;
            }).As<Serilog.ILogger>().SingleInstance();

            builder.RegisterType<FileWrapper>().As<IFileWrapper>();

            builder.RegisterInstance(GlobalJsonSerializerSettings.GetJsonSerializerSettings()).As<JsonSerializerSettings>();

            builder.RegisterType<ResourceWrapper>().As<IResourceWrapper>();
            builder.RegisterType<FileWrapper>().As<IFileWrapper>();

            builder.Register(x => new IsolatedFileStore()).SingleInstance().As<IIsolatedFileStore>();

            builder.RegisterType<AuthorizeK2Attribute>()
                .PropertiesAutowired()
                .InstancePerLifetimeScope();

            // Resolution of ConnectionClass dependency
            builder.Register(x =>
            {
                // Registered without a lifetime, so Autofac opens a new connection for each
                // resolution, and OnRelease passes it to ConnectionClass.Cleanup when its lifetime
                // scope ends.
                BaseAPI b = null;
                // The identity comes from the current HTTP request when there is one, otherwise
                // from the thread principal.
                var impersonationIdentity = HttpContext.Current?.User.Identity ?? Thread.CurrentPrincipal.Identity;

                // Only a Windows identity is impersonated while the connection is opened. For any
                // other identity the using statement holds null, which C# permits, and no
                // impersonation takes place. Impersonation is undone when the block exits.
                using (impersonationIdentity is WindowsIdentity ? WindowsIdentity.Impersonate((impersonationIdentity as WindowsIdentity).Token) : null)
                {
                    b = ConnectionClass.GetBaseApi<BaseAPI>();
                }

                return b;
            }).OnRelease(ConnectionClass.Cleanup);

            builder.Register(x =>
            {
                // Each resolution resolves its own BaseAPI and reuses its Connection; both that
                // BaseAPI and this client are passed to ConnectionClass.Cleanup on release.
                BeltaTiaManagementClient a = new BeltaTiaManagementClient()
                {
                    Connection = x.Resolve<BaseAPI>().Connection
                };

                return a;
            }).OnRelease(ConnectionClass.Cleanup)
            .As<IDesignerClient>();
        }

        public static void RegisterLegacyTenantDependencies(ContainerBuilder builder)
        {
            builder.Register(x =>
            {
                // Same pattern as the designer client: it borrows the connection of a newly
                // resolved BaseAPI and is cleaned up on release.
                SourceCode.Authorization.Client.AuthorizationClient a = new SourceCode.Authorization.Client.AuthorizationClient()
                {
                    Connection = x.Resolve<BaseAPI>().Connection
                };
                return a;
            }).OnRelease(ConnectionClass.Cleanup).As<SourceCode.Authorization.Client.AuthorizationClient>();

            builder.Register(x =>
            {
                SmartObjectClientServer a = new SmartObjectClientServer()
                {
                    Connection = x.Resolve<BaseAPI>().Connection
                };
                return a;
            }).OnRelease(ConnectionClass.Cleanup)
            .As<SmartObjectClientServer>();

            builder.Register(x => new ConnectionClassContext())
                .As<IConnectionClassContext>();

            builder.RegisterType<SourceCode.BeltaTia.Clients.Legacy.AuthorizationClient>().As<IAuthorizationClient>();

            builder.RegisterType<SmartObjectServerClient>().As<ISmartObjectServerClient>();

            // Register MVC controllers providers
            builder.RegisterAssemblyTypes(Assembly.GetExecutingAssembly())
                .Where(t => t.Name.EndsWith("Provider")
                && t.Namespace.Contains("Legacy"))
                .AsImplementedInterfaces();
        }
    }
}
