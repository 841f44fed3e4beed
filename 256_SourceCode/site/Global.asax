<%@ Application Language="C#" %>
<%@ Import Namespace="System.Web.Http" %>
<%@ Import Namespace="System.Web.Http.Controllers" %>
<%@ Import Namespace="System.Web.Http.Dispatcher" %>
<%@ Import Namespace="Autofac" %>
<%@ Import Namespace="Autofac.Integration.Mvc" %>
<%@ Import Namespace="Autofac.Integration.WebApi" %>
<%@ Import Namespace="AutoMapper" %>
<%@ Import Namespace="SourceCode.Client" %>
<%@ Import Namespace="SourceCode.Client.Identities" %>
<%@ Import Namespace="SourceCode.Client.SmartObjects" %>
<%@ Import Namespace="SourceCode.Forms.Management" %>
<%@ Import Namespace="SourceCode.Hosting.Client" %>
<%@ Import Namespace="SourceCode.Hosting.Client.BaseAPI" %>
<%@ Import Namespace="SourceCode.Services.WebApi.Services" %>
<%@ Import Namespace="SourceCode.Workspace.Management" %>
<script runat="server">
    // The client services API. Its own start (Global.asax.cs) stays out of the build (see the project
    // file); this one registers, as that start does, the host server binding of the signed-in user, its
    // host server and workflow connections, the clients and services the controllers and the sign-in
    // filter take, and the mapper of the API's mapping profiles, in one container behind both Web API
    // and MVC (whose resolver the sign-in filter asks), then the API's routes (Configuration.WebApiConfig).
    // Web API tests only the API's own types for controllers. Mono's System.IdentityModel lacks the
    // metadata types the AAD token filter reads, so the controllers are taken from the types that load.
    void Application_Start()
    {
        var api = typeof(SourceCode.Services.WebApi.ApiConstants).Assembly;
        Predicate<Type> isController = t => t != null && t.Assembly == api && t.IsClass && t.IsVisible && !t.IsAbstract && typeof(IHttpController).IsAssignableFrom(t);
        GlobalConfiguration.Configuration.Services.Replace(typeof(IHttpControllerTypeResolver), new DefaultHttpControllerTypeResolver(isController));
        Type[] types;
        try { types = api.GetTypes(); }
        catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types; }

        var builder = new ContainerBuilder();
        builder.RegisterType<CurrentUserInfo>().As<ICurrentUser>().InstancePerLifetimeScope();
        builder.RegisterType<WebServerBinding>().As<IServerBinding>().InstancePerLifetimeScope();
        builder.Register(c => c.Resolve<IServerBinding>().CreateHostServerConnection()).InstancePerLifetimeScope();
        builder.Register(c => new LicenseManagementAPI { Connection = c.Resolve<BaseAPIConnection>() });
        builder.Register(c => c.Resolve<IServerBinding>().CreateWorkflowConnection()).InstancePerLifetimeScope();
        builder.Register(c => new WorkspaceManagement { Connection = c.Resolve<BaseAPIConnection>() });
        builder.Register(c => new FormsManager { Connection = c.Resolve<BaseAPIConnection>() }).InstancePerLifetimeScope();
        builder.RegisterType<SmartObjectServerProxy>().As<ISmartObjectServer>().InstancePerLifetimeScope();
        builder.RegisterInstance(new MapperConfiguration(cfg => cfg.AddProfiles(Array.FindAll(types, t => t != null && t.IsVisible && !t.IsAbstract && typeof(Profile).IsAssignableFrom(t)))).CreateMapper());
        builder.RegisterType<UserRoleManagerServerProxy>().As<IUserRoleManagerServer>().InstancePerLifetimeScope();
        builder.RegisterType<AutoMapperTranslatorService>().As<ITranslatorService>().InstancePerLifetimeScope();
        foreach (var controller in Array.FindAll(types, isController))
            builder.RegisterType(controller).InstancePerLifetimeScope();
        var container = builder.Build();
        GlobalConfiguration.Configuration.DependencyResolver = new AutofacWebApiDependencyResolver(container);
        System.Web.Mvc.DependencyResolver.SetResolver(new AutofacDependencyResolver(container));

        GlobalConfiguration.Configure(SourceCode.Services.WebApi.Configuration.WebApiConfig.Register);
    }
</script>
