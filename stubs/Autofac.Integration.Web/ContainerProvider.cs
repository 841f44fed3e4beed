// Stand-in (see the project file): the request's lifetime scope is begun on first use, kept in the
// request's items and disposed with the request.
using System;
using System.Web;

namespace Autofac.Integration.Web
{
    public class ContainerProvider : IContainerProvider
    {
        private static readonly object RequestKey = new object();

        public ContainerProvider(IContainer applicationContainer)
        {
            ApplicationContainer = applicationContainer ?? throw new ArgumentNullException(nameof(applicationContainer));
        }

        public ILifetimeScope ApplicationContainer { get; }

        public ILifetimeScope RequestLifetime
        {
            get
            {
                var context = HttpContext.Current;
                if (context == null)
                    throw new InvalidOperationException("There is no HTTP request.");
                var scope = context.Items[RequestKey] as ILifetimeScope;
                if (scope == null)
                {
                    scope = ApplicationContainer.BeginLifetimeScope("AutofacWebRequest");
                    context.Items[RequestKey] = scope;
                    context.DisposeOnPipelineCompleted(scope);
                }
                return scope;
            }
        }
    }
}
