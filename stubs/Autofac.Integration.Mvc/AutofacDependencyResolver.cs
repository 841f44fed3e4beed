using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Autofac.Core.Lifetime;

// Stand-in (see the project file): answers MVC's service requests from the lifetime scope of the
// current web request, begun on first use and tagged as the request scope, so that registrations
// made InstancePerRequest resolve; RequestLifetimeHttpModule ends it with the request. Outside a
// request the container answers. A service the container doesn't hold is null, so MVC falls back
// to its own.
namespace Autofac.Integration.Mvc
{
    public class AutofacDependencyResolver : IDependencyResolver
    {
        private readonly ILifetimeScope _container;

        public AutofacDependencyResolver(ILifetimeScope container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public ILifetimeScope RequestLifetimeScope
        {
            get
            {
                var context = HttpContext.Current;
                if (context == null)
                {
                    return _container;
                }

                if (!(context.Items[RequestLifetimeHttpModule.ScopeKey] is ILifetimeScope scope))
                {
                    scope = _container.BeginLifetimeScope(MatchingScopeLifetimeTags.RequestLifetimeScopeTag);
                    context.Items[RequestLifetimeHttpModule.ScopeKey] = scope;
                }
                return scope;
            }
        }

        public object GetService(Type serviceType)
        {
            return RequestLifetimeScope.ResolveOptional(serviceType);
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            var all = typeof(IEnumerable<>).MakeGenericType(serviceType);
            return ((IEnumerable<object>)RequestLifetimeScope.Resolve(all)).ToList();
        }
    }
}
