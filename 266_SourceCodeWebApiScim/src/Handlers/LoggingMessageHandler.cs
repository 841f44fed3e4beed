/*
 * Logs every request passing through this Web API message handler with a start entry and a stop
 * entry. SendAsync opens a request scope, awaits the rest of the pipeline, and reads the response
 * body as text. It then logs the status code and body before returning the response.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Scim.Logging;

namespace SourceCode.Web.Api.Scim.Handlers
{
    public class LoggingMessageHandler : DelegatingHandler
    {
        #region Member Variables

        private IScimApiLogger _logger;

        #endregion Member Variables

        #region Properties

        /// <summary>
        /// The logger is resolved on first use and then kept. If the resolver returns nothing, the
        /// field stays null and resolution is tried again on the next access.
        /// </summary>
        private IScimApiLogger Logger => this._logger ?? (this._logger = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(IScimApiLogger)) as IScimApiLogger);

        #endregion Properties

        #region Constructors

        public LoggingMessageHandler()
        {
        }

        /// <summary>
        /// Supplying a logger here means the dependency resolver is never used.
        /// </summary>
        internal LoggingMessageHandler(IScimApiLogger logger)
        {
            this._logger = logger;
        }

        #endregion Constructors

        #region Overrides

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requires.NotNull(request, nameof(request));

            Task<HttpResponseMessage> toReturn;
            // The request scope is disposed only after the stop entry is written.
            using (var requestId = Logger.ExecuteRequestStart<LoggingMessageHandler>(request.RequestUri?.ToString(), request.Method?.ToString(), nameof(SendAsync)))
            {
                toReturn = base.SendAsync(request, cancellationToken);
                // Awaits the rest of the pipeline producing a response, so the whole request is
                // logged here.
                var response = toReturn == null ? null : await toReturn.ConfigureAwait(false);
                if (response == null)
                {
                    // A missing response is logged as 500, but the original result is still returned
                    // unchanged.
                    Logger.ExecuteRequestStop(requestId, HttpStatusCode.InternalServerError, "<NULL response>");
                    return response;
                }

                var responseContent = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                Logger.ExecuteRequestStop(requestId, response.StatusCode, responseContent);
            }

            // This awaits the task that has already finished, so it returns the same response
            // without running the pipeline again.
            return await toReturn.ConfigureAwait(false);
        }

        #endregion
    }
}
