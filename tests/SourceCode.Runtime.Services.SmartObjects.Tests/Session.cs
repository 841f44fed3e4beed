using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Deployment.Runtime.Extensibility;
using SourceCode.Hosting.Server.Runtime;
using SourceCode.Logging;
using SourceCode.Server.Extensibility;

// Host engines share their log file: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.Runtime.Services.SmartObjects.Tests
{
    /// <summary>
    /// A deployment session's runtime services, composed as the session manager composes them: a
    /// host server started from the test configuration, a caller's session on the host, and the
    /// session's container built from the catalogs the configuration names, with the session's
    /// query context and the host's logger exported to it. Each service is then initialized with
    /// the query context; without the SmartObject database that stops at its first query, kept in
    /// InitializeError.
    /// </summary>
    internal sealed class Session : IDisposable
    {
        public readonly HostServerEngine Engine = new HostServerEngine();
        public readonly RuntimeServiceCollection RuntimeServices = new RuntimeServiceCollection();
        public readonly CollationServiceCollection Collators = new CollationServiceCollection();
        public readonly IQueryContext QueryContext = StandardQueryContext.Default;
        public readonly Exception InitializeError;
        private readonly CompositionContainer _container;

        public Session()
        {
            Engine.StartHostServer();
            var services = Engine.GetServiceMarshallingContext();
            var sessions = Engine.GetServerMarshallingContext().GetSessionManagerContext();
            sessions.CurrentSessionCookie = sessions.StartSession("tests");

            var composition = new CompositionServices();
            composition.Init(services, Engine.GetServerMarshallingContext());
            _container = composition.GetContainerInstance("sourceCode.runtime.primaryCatalog", null);
            _container.ComposeExportedValue(QueryContext);
            _container.ComposeExportedValue((ILogger)services.GetHostedService(typeof(ILogger)));
            composition.ComposeWithLogging(_container, RuntimeServices, Collators);
            foreach (var service in RuntimeServices.Services)
            {
                try { service.Initialize(QueryContext, "tests"); }
                catch (Exception e) { InitializeError = e; }
            }
        }

        public void Dispose()
        {
            RuntimeServices.Dispose();
            _container.Dispose();
            Engine.StopHostServer();
            Engine.Dispose();
        }
    }
}
