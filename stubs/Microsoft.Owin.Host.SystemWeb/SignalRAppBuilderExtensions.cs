// Stand-in (see the project file) for SignalR's MapSignalR: requests under the path go to SignalR's
// hub dispatcher with the hub configuration, others on down the pipeline.
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hosting;
using Microsoft.AspNet.SignalR.Infrastructure;
using Microsoft.AspNet.SignalR.Owin.Middleware;
using Microsoft.Owin;
using Microsoft.Owin.Host.SystemWeb;

namespace Owin
{
    public static class SignalRAppBuilderExtensions
    {
        public static IAppBuilder MapSignalR(this IAppBuilder builder, string path, HubConfiguration configuration)
        {
            return builder.Use(typeof(HubPathMiddleware), new PathString(path), configuration);
        }

        private sealed class HubPathMiddleware : OwinMiddleware
        {
            private readonly PathString _path;
            private readonly HubDispatcherMiddleware _hubs;

            public HubPathMiddleware(OwinMiddleware next, PathString path, HubConfiguration configuration) : base(next)
            {
                _path = path;
                configuration.Resolver.InitializeHost("site", OwinHttpModule.AppDisposing.Token);
                // Connection tokens are protected with the machine's data protection unless the
                // application's resolver holds its own.
                if (configuration.Resolver.Resolve<IProtectedData>() == null)
                {
                    var protectedData = new DefaultProtectedData();
                    configuration.Resolver.Register(typeof(IProtectedData), () => protectedData);
                }
                _hubs = new HubDispatcherMiddleware(next, configuration);
            }

            public override Task Invoke(IOwinContext context)
            {
                if (!context.Request.Path.StartsWithSegments(_path, out PathString remaining))
                    return Next.Invoke(context);
                context.Request.PathBase = context.Request.PathBase.Add(_path);
                context.Request.Path = remaining;
                return _hubs.Invoke(context);
            }
        }
    }
}
