/*
 * Boots the web application: it sets up object mapping, areas, Web API, filters, routes and API
 * versioning, then fills one Autofac container and gives it to both the Web API and MVC resolvers.
 * All registrations have to be made before the container is built, so RegisterDependencies runs
 * before SetDependencyResolver. The versioning setup gets the same builder before either of them.
 * When WS-Federation is configured, four handlers are attached to its modules. They clear stale or
 * failed sessions, and for script requests they turn 302 and 401 responses into 403, so the caller
 * gets a status code instead of a redirect.
 */
using Autofac;
using Autofac.Integration.Mvc;
using Autofac.Integration.WebApi;
using SourceCode.Categories.Client;
using SourceCode.Client;
using SourceCode.Client.AssignedTo;
using SourceCode.Client.Groups;
using SourceCode.Client.Identities;
using SourceCode.Client.Participants;
using SourceCode.Client.SmartObjects;
using SourceCode.Client.Workflow;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Forms.Client;
using SourceCode.Forms.Management;
using SourceCode.Hosting.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Services.WebApi.Configuration;
using SourceCode.Services.WebApi.Controllers.V1_0;
using SourceCode.Services.WebApi.Services;
using SourceCode.Workflow.Client;
using SourceCode.Workspace.Management;
using System;
using System.Reflection;
using System.Security.Claims;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;
using System.Configuration;
using System.Net;
using System.IdentityModel.Services;
using Autofac.Builder;
using WebActivatorEx;

namespace SourceCode.Services.WebApi
{
    public class WebApiApplication : HttpApplication
    {
        /// <summary>
        /// Configures the Application
        /// </summary>
        protected void Application_Start()
        {
            // The builder is created first because the versioning setup below adds to it before
            // the remaining registrations and the single Build call.
            var builder = new ContainerBuilder();

            Configuration.AutoMapperConfig.Configure();

            AreaRegistration.RegisterAllAreas();
            GlobalConfiguration.Configure(Configuration.WebApiConfig.Register);
            Configuration.FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            Configuration.RouteConfig.RegisterRoutes(RouteTable.Routes);

            VersioningConfig.RegisterVersions(GlobalConfiguration.Configuration, builder);

            this.RegisterDependencies(builder);
            this.SetDependencyResolver(builder);


            // When the federation module is absent this is null, and none of the four handlers is
            // attached.
            var wsfam = FederatedAuthentication.WSFederationAuthenticationModule;
            if (wsfam != null)
            {
                wsfam.AuthorizationFailed += WSFederationAuthenticationModule_AuthorizationFailed;
                FederatedAuthentication.SessionAuthenticationModule.SessionSecurityTokenReceived += SessionAuthenticationModule_SessionSecurityTokenReceived;
                wsfam.SignInError += WSFederationAuthenticationModule_SignInError;
                wsfam.RedirectingToIdentityProvider += WSFederationAuthenticationModule_RedirectingToIdentityProvider;
            }
        }
        protected void SessionAuthenticationModule_SessionSecurityTokenReceived(object sender, SessionSecurityTokenReceivedEventArgs e)
        {
            // Handles when the session token goes stale while the browser is still open.
            if (e.SessionToken.ValidTo < DateTime.UtcNow)
            {
                ((SessionAuthenticationModule)sender).DeleteSessionTokenCookie();
                e.Cancel = true;
                return;
            }

            // This is a case-insensitive substring test on the whole URL. For example, with login
            // path "/Login.aspx", a request for "/app/LOGIN.ASPX?x=1" matches.
            if (Request.Url.ToString().ToUpperInvariant().Contains(System.Web.Security.FormsAuthentication.LoginUrl.ToUpperInvariant()))
            {
                // If the request is for the forms login page, sign out as user is switching identity.

                FederatedAuthentication.SessionAuthenticationModule.DeleteSessionTokenCookie();
                FederatedAuthentication.SessionAuthenticationModule.SignOut();
                // Both the session module and the federation module are signed out, so neither the
                // cookie nor the federated sign-in survives.
                FederatedAuthentication.WSFederationAuthenticationModule.SignOut();
                // If the request has a non-empty _sessionUpdate value, the redirect is skipped and
                // the request goes on after sign-out. Every other request is sent to the
                // UnauthorisedAccessPath setting, or to "~/NotAuthorised.aspx" when that setting
                // is missing, and the true argument ends the response.
                if (string.IsNullOrEmpty(Request["_sessionUpdate"]))
                {
                    Response.Redirect(ConfigurationManager.AppSettings["UnauthorisedAccessPath"] ?? "~/NotAuthorised.aspx", true);
                }
            }
        }
        /// <summary>
        /// If the module is about to redirect to the identity provider, the local session is
        /// cleared first. After that, only script requests (X-Requested-With equal to
        /// XMLHttpRequest) whose status is 302 or 401 are changed: the status becomes 403 and the
        /// redirect is switched off.
        /// </summary>
        protected void WSFederationAuthenticationModule_AuthorizationFailed(object sender, AuthorizationFailedEventArgs e)
        {
            var context = HttpContext.Current;

            var request = context.Request;
            var response = context.Response;
            if (request == null || response == null) return;

            if (e.RedirectToIdentityProvider)
            {
                FederatedAuthentication.SessionAuthenticationModule.DeleteSessionTokenCookie();
                FederatedAuthentication.SessionAuthenticationModule.SignOut();
            }

            // For example, a script request answered with 302 ends as 403 with no redirect. A 200
            // response, or any request without the XMLHttpRequest header, is left as it is.
            if ((response.StatusCode != (int)HttpStatusCode.Redirect) && response.StatusCode != (int)HttpStatusCode.Unauthorized)
                return;

            if (request.Headers["X-Requested-With"] != "XMLHttpRequest") return;

            response.StatusCode = (int)HttpStatusCode.Forbidden;
            e.RedirectToIdentityProvider = false;
        }
        /// <summary>
        /// Only messages that begin with one of the three listed codes are handled here: the
        /// session cookie is deleted and the error event is cancelled. Any other sign-in error is
        /// left to the module.
        /// </summary>
        protected void WSFederationAuthenticationModule_SignInError(object sender, ErrorEventArgs e)
        {
            if (e.Exception.Message.StartsWith("ID4148") || e.Exception.Message.StartsWith("ID4243") || e.Exception.Message.StartsWith("ID4223"))
            {
                // There's an issue with the session token and as such, we should sign this user out...
                FederatedAuthentication.SessionAuthenticationModule.DeleteSessionTokenCookie();
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Uses the same script-request rule as the authorization-failure handler, but cancels the
        /// redirect event itself. Unlike that handler, it does not check the request or response
        /// for null.
        /// </summary>
        private void WSFederationAuthenticationModule_RedirectingToIdentityProvider(object sender, RedirectingToIdentityProviderEventArgs e)
        {
            var context = HttpContext.Current;

            var request = context.Request;
            var response = context.Response;

            if ((response.StatusCode != (int)HttpStatusCode.Redirect) && response.StatusCode != (int)HttpStatusCode.Unauthorized)
                return;

            if (request.Headers["X-Requested-With"] != "XMLHttpRequest") return;

            response.StatusCode = (int)HttpStatusCode.Forbidden;
            e.Cancel = true;
        }

        /// <summary>
        /// Builds the container once and shares it between Web API and MVC, so controllers of both
        /// kinds resolve from the same registrations and the same per-request scopes.
        /// </summary>
        private void SetDependencyResolver(ContainerBuilder builder)
        {
            var container = builder.Build();

            var apiResolver = new AutofacWebApiDependencyResolver(container);
            GlobalConfiguration.Configuration.DependencyResolver = apiResolver;

            var mvcResolver = new AutofacDependencyResolver(container);
            DependencyResolver.SetResolver(mvcResolver);
        }
        /// <summary>
        /// Most services are registered per request, so each HTTP request gets its own server
        /// binding and the connections, contexts and repositories built from it. The category
        /// manager, license and workspace registrations set no lifetime, so they use the Autofac
        /// default: a new instance on every resolve.
        /// </summary>
        private void RegisterDependencies(ContainerBuilder builder)
        {
            builder.RegisterType<WebServerBinding>().As<IServerBinding>().InstancePerRequest();
            // Both connections are created from the request's IServerBinding, so every service
            // resolved in one request shares them.
            builder.Register(c => c.Resolve<IServerBinding>().CreateHostServerConnection()).InstancePerRequest();
            builder.Register(c => c.Resolve<IServerBinding>().CreateWorkflowConnection()).InstancePerRequest();
            builder.Register(c => new WorkflowContext(c.Resolve<Connection>())).As<IWorkflowContext>().InstancePerRequest();
            builder.Register(c => new IdentityContext(c.Resolve<BaseAPIConnection>())).As<IIdentityContext>().InstancePerRequest();
            builder.Register(c => new CategoryServer { Connection = c.Resolve<BaseAPIConnection>() }.GetCategoryManager(1, true));
            builder.Register(c => new LicenseManagementAPI { Connection = c.Resolve<BaseAPIConnection>() });
            builder.Register(c => new WorkspaceManagement { Connection = c.Resolve<BaseAPIConnection>() });

            builder.Register(c => new FormsManager { Connection = c.Resolve<BaseAPIConnection>() }).InstancePerRequest();
            builder.Register(c => new FormsClient { Connection = c.Resolve<BaseAPIConnection>() }).InstancePerRequest();
            builder.RegisterType<RuntimeUrlRetriever>().As<IRetrieveRuntimeUrl>().InstancePerRequest();

            builder.Register(c => new EnvironmentSettingsManager(false, false)
            {
                ConnectionString = c.Resolve<IServerBinding>().BaseAPIConnectionString()
            }).InstancePerRequest();

            builder.RegisterType<ErrorFinder>().As<IErrorFinder>().InstancePerRequest();
            builder.RegisterType<SmartObjectServerProxy>().As<ISmartObjectServer>().InstancePerRequest();
            builder.RegisterType<SmartObjectFilterBuilder>().As<ISmartObjectFilterBuilder>().InstancePerRequest();
            builder.RegisterType<UserProcessRights>().As<IUserProcessRights>().InstancePerRequest();
            builder.RegisterType<SmartObjectAssignedToRepository>().As<IAssignedToRepository>().InstancePerRequest();
            builder.Register(c => AutoMapper.Mapper.Engine).InstancePerRequest();
            builder.RegisterType<SmartObjectParticipantsRepository>().As<IParticipantsRepository>().InstancePerRequest();

            builder.RegisterType<UrmGroupRepository>().As<IGroupsRepository>().InstancePerRequest();
            builder.RegisterType<UserRoleManagerServerProxy>().As<IUserRoleManagerServer>().InstancePerRequest();
            builder.RegisterType<AutoMapperTranslatorService>().As<ITranslatorService>().InstancePerRequest();
            builder.RegisterType<SmartObjectActivityInstanceDestinationRepository>().As<IActivityInstanceDestinationRepository>().InstancePerRequest();
            builder.RegisterType<SmartObjectActivityInstanceAuditRepository>().As<IActivityInstanceAuditRepository>().InstancePerRequest();
            builder.RegisterType<CurrentUserInfo>().As<ICurrentUser>().InstancePerRequest();

            // Scans this assembly and registers each Web API controller as its own type. The
            // ICurrentUserFetcher registration below depends on this.
            builder.RegisterApiControllers(Assembly.GetExecutingAssembly());

            // ICurrentUserFetcher is supplied by resolving UserController, so it is that
            // controller with its dependencies taken from the current request scope.
            builder.Register(c => c.Resolve<UserController>()).As<ICurrentUserFetcher>().InstancePerRequest();
        }
    }
}
