using System;
using System.Collections.Concurrent;
using Autofac;
using SourceCode.Web.Api.Common.Caching;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Workflow.DataContext;
using SourceCode.Web.Api.Workflow.Logging;

namespace SourceCode.Web.Api.Workflow.Autofac
{
    /// <summary>
    /// The services the workflow API's pipeline asks the dependency resolver for: the one
    /// application cache that the settings sync refreshes, the settings read from it, the data
    /// context the enabled check and the admin check ask the servers with, and the request logger.
    /// </summary>
    public class WorkflowModule : global::Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterInstance(new ApplicationCache(new ConcurrentDictionary<object, object>()))
                   .As<IApplicationCache>();
            builder.RegisterInstance(WorkflowSettingsContext.Instance)
                   .As<IWorkflowSettingsContext>()
                   .As<ISettingsContext>();
            builder.RegisterInstance(new WorkflowDataContext())
                   .As<IWorkflowDataContext>()
                   .As<IDataContext>();
            // The environment the events are logged under comes from the host server, through the
            // data context when one is registered.
            builder.Register(c => new WorkflowApiLogger(c.ResolveOptional<IDataContext>()?.GetEnvironmentID() ?? Guid.Empty))
                   .As<IWorkflowApiLogger>()
                   .SingleInstance();
        }
    }
}
