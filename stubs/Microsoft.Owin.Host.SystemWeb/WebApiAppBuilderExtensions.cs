// Stand-in (see the project file) for Web API's UseWebApi: the configuration's server behind Web
// API's own OWIN adapter, with the configuration's exception logger and handler.
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.ExceptionHandling;
using System.Web.Http.Owin;
using Microsoft.Owin.Host.SystemWeb;

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration)
        {
            return builder.Use(typeof(HttpMessageHandlerAdapter), new HttpMessageHandlerOptions
            {
                MessageHandler = new HttpServer(configuration),
                BufferPolicySelector = new OwinBufferPolicySelector(),
                ExceptionLogger = new ConfiguredLoggers(configuration),
                ExceptionHandler = configuration.Services.GetExceptionHandler() ?? new ConfiguredLoggers(configuration),
                AppDisposing = OwinHttpModule.AppDisposing.Token
            });
        }

        private sealed class ConfiguredLoggers : IExceptionLogger, IExceptionHandler
        {
            private readonly HttpConfiguration _configuration;

            public ConfiguredLoggers(HttpConfiguration configuration)
            {
                _configuration = configuration;
            }

            public Task LogAsync(ExceptionLoggerContext context, CancellationToken cancellationToken)
            {
                return Task.WhenAll(_configuration.Services.GetExceptionLoggers().Select(l => l.LogAsync(context, cancellationToken)));
            }

            // No handler configured: the exception goes on to the adapter, which answers 500.
            public Task HandleAsync(ExceptionHandlerContext context, CancellationToken cancellationToken)
            {
                return Task.FromResult(0);
            }
        }
    }
}
