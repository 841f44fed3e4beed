/*
 * Message handler that wraps the rest of the pipeline in an ETW logging scope. It logs a request
 * start with the URL and method and awaits the inner handlers. It then logs the status code and
 * response body as the stop event, and disposing the scope restores the previous activity ID.
 */
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Workflow.Logging;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Dependencies;

namespace SourceCode.Web.Api.Workflow.Handlers
{
    public class LoggingMessageHandler : DelegatingHandler
    {
        private IWorkflowApiLogger _logger;
        /// <summary>
        /// Resolved lazily from the global dependency resolver on first use, unless a logger was
        /// passed to the internal constructor.
        /// </summary>
        private IWorkflowApiLogger Logger => _logger ?? (_logger = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(IWorkflowApiLogger)) as IWorkflowApiLogger);

        public LoggingMessageHandler() : base() { }

        internal LoggingMessageHandler(IWorkflowApiLogger logger) : base()
        {
            _logger = logger;
        }


        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requires.NotNull(request, nameof(request));

            using (WorkflowApiLoggingScope scope = Logger.ExecuteRequestStart<LoggingMessageHandler>(request.RequestUri?.ToString(), request.Method?.ToString()))
            {
                // The rest of the pipeline is awaited, so the stop event is written inside the scope
                // before the activity ID is restored.
                Task<HttpResponseMessage> result = base.SendAsync(request, cancellationToken);
                // A null task from the inner handler is handled the same way as a null response.
                HttpResponseMessage response = result == null ? null : await result.ConfigureAwait(false);

                if (response is null)
                {
                    // A null response is logged as 500, and the original result is still returned.
                    Logger.ExecuteRequestStop(scope, HttpStatusCode.InternalServerError, "<NULL response>");
                    return response;
                }

                string content;
                // The body is read as a string only for the stop event; a response without content
                // logs null.
                content = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Logger.ExecuteRequestStop(scope, response.StatusCode, content);

                return response;
            }
        }
    }
}
