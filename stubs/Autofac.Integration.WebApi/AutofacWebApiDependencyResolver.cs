using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.Dependencies;
using Autofac.Core.Lifetime;

// Stand-in (see the project file): answers Web API's service requests from an Autofac lifetime
// scope; a service the container doesn't hold is null, so Web API falls back to its own. Each
// request's scope is tagged as the request scope, so registrations made InstancePerRequest resolve.
namespace Autofac.Integration.WebApi
{
    public class AutofacWebApiDependencyResolver : IDependencyResolver
    {
        private readonly ILifetimeScope _scope;

        public AutofacWebApiDependencyResolver(ILifetimeScope container)
        {
            _scope = container ?? throw new ArgumentNullException(nameof(container));
        }

        public object GetService(Type serviceType)
        {
            return _scope.ResolveOptional(serviceType);
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            var all = typeof(IEnumerable<>).MakeGenericType(serviceType);
            return ((IEnumerable<object>)_scope.Resolve(all)).ToList();
        }

        internal void InjectProperties(object instance)
        {
            if (_scope.IsRegistered(instance.GetType()))
                _scope.InjectProperties(instance);
        }

        public IDependencyScope BeginScope()
        {
            return new AutofacWebApiDependencyResolver(_scope.BeginLifetimeScope(MatchingScopeLifetimeTags.RequestLifetimeScopeTag));
        }

        public void Dispose()
        {
            _scope.Dispose();
        }
    }
}
