using System;
using System.Web;

// Stand-in (see the project file): ends the lifetime scope that AutofacDependencyResolver began
// for a web request when the request ends. The site names it among its modules (Web.config).
namespace Autofac.Integration.Mvc
{
    public class RequestLifetimeHttpModule : IHttpModule
    {
        internal static readonly object ScopeKey = typeof(RequestLifetimeHttpModule);

        public void Init(HttpApplication context)
        {
            context.EndRequest += (sender, e) =>
            {
                var items = ((HttpApplication)sender).Context.Items;
                (items[ScopeKey] as IDisposable)?.Dispose();
                items.Remove(ScopeKey);
            };
        }

        public void Dispose()
        {
        }
    }
}
