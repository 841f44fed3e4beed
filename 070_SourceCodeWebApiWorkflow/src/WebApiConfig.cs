using System;
using System.Configuration;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using System.Web.Http.ExceptionHandling;
using Autofac;
using Autofac.Integration.WebApi;
using AutoMapper;
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Common.Caching;
using SourceCode.Web.Api.Common.Extensions;
using SourceCode.Web.Api.Workflow.Autofac;
using SourceCode.Web.Api.Workflow.Handlers;
using SourceCode.Web.Api.Workflow.Models.Profiles;

namespace SourceCode.Web.Api.Workflow
{
    /// <summary>
    /// The workflow API's start, which the site's Global.asax runs with its configuration: the
    /// services behind the dependency resolver, the model mappings, the attribute routes of the
    /// controllers, the enabled check around every request, the handler of
    /// unhandled exceptions, and the timer that refreshes the settings from the server.
    /// </summary>
    public static class WebApiConfig
    {
        private static Timer _settingsSync;

        public static void Register(HttpConfiguration config)
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<WorkflowModule>();
            var container = builder.Build();
            config.DependencyResolver = new AutofacWebApiDependencyResolver(container);

            Mapper.Initialize(cfg => cfg.AddProfiles(typeof(ApiProfile).Assembly));

            // The controllers are this assembly's: Web API would otherwise test every type of every
            // assembly in bin, some of which (the SAML token parts of the claims assembly) don't
            // load on Mono.
            config.Services.Replace(typeof(IHttpControllerTypeResolver), new DefaultHttpControllerTypeResolver(
                t => t.Assembly == typeof(WebApiConfig).Assembly && t.IsClass && t.IsVisible && !t.IsAbstract
                     && typeof(IHttpController).IsAssignableFrom(t) && t.Name.EndsWith(ApiConstants.ControllerSuffix, StringComparison.OrdinalIgnoreCase)));
            config.MapHttpAttributeRoutes();
            // LoggingMessageHandler, the ETW request log, is not added: its logging scope sets the
            // thread's activity id through EventSource, which Mono doesn't implement, so every
            // request would end in a 500.
            config.MessageHandlers.Add(new ApiEnabledHandler());
            config.Services.Replace(typeof(IExceptionHandler), new GlobalExceptionHandler());

            var interval = ConfigurationManager.AppSettings.GetInt(ApiConstants.AppSettings.RefreshIntervalSeconds, 300);
            _settingsSync = WorkflowSettingsSync.Start(container.Resolve<IApplicationCache>(), TimeSpan.FromSeconds(interval));
        }
    }
}
