/*
 * Replaces unhandled top-level Web API exceptions with a generic 500 response and logs each
 * handled exception. HandleAsync asks ShouldHandle whether to act. If so, it swaps the context
 * result for an UnhandledExceptionResult. When the framework executes that result, it builds an
 * error response carrying a generic message rather than the exception's own text.
 */
using System.Threading;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.ExceptionHandling;
using SourceCode.Web.Api.Scim.Resources;
using System;
using SourceCode.Web.Api.Scim.Logging;

namespace SourceCode.Web.Api.Scim
{
    public class GlobalExceptionHandler : IExceptionHandler
    {
        private IScimApiLogger _logger;
        /// <summary>
        /// Lazily falls back to ErrorHelper.Logger when no logger was injected, and caches that
        /// choice in the field.
        /// </summary>
        private IScimApiLogger Logger => _logger ?? (_logger = ErrorHelper.Logger);

        #region Constructors

        internal GlobalExceptionHandler(IScimApiLogger logger) : this()
        {
            _logger = logger;
        }

        public GlobalExceptionHandler()
        {
        }

        #endregion Constructors

        /// <inheritdoc />
        public Task HandleAsync(ExceptionHandlerContext context, CancellationToken cancellationToken)
        {
            // When the exception is not handled here, the result is left unset, so the framework's
            // default handling applies.
            if(!ShouldHandle(context)) return Task.FromResult(0);

            // Set to our own type to serve the response
            context.Result = new UnhandledExceptionResult { Request = context.Request, OriginalException = context.Exception };

            Logger?.RecordExceptionInfo<GlobalExceptionHandler>(context.Exception);

            return Task.FromResult(0);
        }

        private bool ShouldHandle(ExceptionHandlerContext context)
        {
            var block = context?.ExceptionContext?.CatchBlock;
            // Requires both a catch block and an exception. It acts only on top-level catches and
            // skips HttpResponseException, which already carries its own response.
            if(block is object && context.Exception is object) return block.IsTopLevel && !(context.Exception is HttpResponseException);

            Common.Logging.DevLog.Warn("Missing Exception and/or ExceptionContext. Cannot globally handle exception.");

            return false;
        }
    }

    // Reference: https://docs.microsoft.com/en-us/aspnet/web-api/overview/error-handling/web-api-global-error-handling#returning-a-different-http-response-message
    internal class UnhandledExceptionResult : IHttpActionResult
    {
        public HttpRequestMessage Request { get; set; }
        public Exception OriginalException { get; set; }

        Task<HttpResponseMessage> IHttpActionResult.ExecuteAsync(CancellationToken cancellationToken)
        {
            var errorMsg = new HttpError(HttpResponses.GenericFailureException);
            // Without a request, the response is a plain-text 500 using the generic message, or a
            // fallback text if that message is null. With a request, CreateErrorResponse
            // negotiates the body format.
            var message = Request == null ? new HttpResponseMessage(HttpStatusCode.InternalServerError)
                                          { Content = new StringContent(errorMsg.Message ?? Common.Resources.ExceptionMsg.NoErrorMessageProvided) }
                                          : Request.CreateErrorResponse(HttpStatusCode.InternalServerError, errorMsg);
            return Task.FromResult(message);
        }
    }
}
