using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.ExceptionHandling;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Web.Api.Scim;
using SourceCode.Web.Api.Scim.Logging;
using SourceCode.Web.Api.Scim.Resources;
using CommonResources = SourceCode.Web.Api.Common.Resources;

namespace SourceCode.Web.Api.Scim
{
    /// <summary>
    /// A global exception handler to process exceptions that have propagated this far.
    /// </summary>
    public class GlobalExceptionHandler : IExceptionHandler
    {
        private IScimApiLogger _logger;
        /// <summary>
        /// Resolved on first use: an injected logger wins, otherwise ErrorHelper.Logger is used and
        /// then kept.
        /// </summary>
        private IScimApiLogger Logger => _logger ?? (_logger = ErrorHelper.Logger);

        internal GlobalExceptionHandler(IScimApiLogger logger) : this()
        {
            _logger = logger;
        }

        /// <summary>
        /// Creates an instance of <see cref="GlobalExceptionHandler"/> used for custom error handling outside the framework.
        /// </summary>
        public GlobalExceptionHandler() { }

        /// <inheritdoc />
        public Task HandleAsync(ExceptionHandlerContext context, CancellationToken cancellationToken)
        {
            if (!ShouldHandle(context))
            {
                // NOTE: Return early because the exception will be handled elsewhere
                return Task.FromResult(0);
            }

            // Assigning a result replaces the framework's default error response, so clients only
            // ever receive the generic 500 message and never the exception text.
            context.Result = new UnhandledExceptionResult()
            {
                Request = context.Request,
                OriginalException = context.Exception
            };

            // The result is already set, so with no logger the response is still sent, just
            // without a log entry.
            Logger?.RecordExceptionInfo<GlobalExceptionHandler>(context.Exception);

            return Task.FromResult(0);
        }

        private bool ShouldHandle(ExceptionHandlerContext context)
        {
            // Both the catch block and the exception are needed; if either is missing, nothing is
            // handled here and the framework's own response stands.
            if (context?.ExceptionContext?.CatchBlock is { } catchBlock && context.Exception is { })
            {
                return
                      // NOTE: Here we specifically ensure only top-level exceptions are handled.
                      catchBlock.IsTopLevel

                      // NOTE: Here we specifically decline exceptions handled by the framework.
                      && !(context.Exception is HttpResponseException);
            }
            else
            {
                DevLog.Warn("Missing Exception and/or ExceptionContext. Cannot globally handle exception.");
            }

            return false;
        }
    }

    internal class UnhandledExceptionResult : IHttpActionResult
    {
        public HttpRequestMessage Request { get; set; }

        public Exception OriginalException { get; set; }

        Task<HttpResponseMessage> IHttpActionResult.ExecuteAsync(CancellationToken cancellationToken)
        {
            var httpError = new HttpError(HttpResponses.GenericFailureException);

            HttpResponseMessage response;
            // With no request there is no content negotiation, so a plain-text body is built by
            // hand, falling back to a default message when the resource string is missing.
            if (Request == null)
            {
                response = new HttpResponseMessage(HttpStatusCode.InternalServerError);
                response.Content = new StringContent(httpError.Message ?? CommonResources.ExceptionMsg.NoErrorMessageProvided);
            }
            else
            {
                response = Request.CreateErrorResponse(HttpStatusCode.InternalServerError, httpError);
            }

            return Task.FromResult(response);
        }
    }
}
