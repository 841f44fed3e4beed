using System.Diagnostics;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using SourceCode.PdfConverter.Api.Controllers.Models;
using SourceCode.PdfConverter.Api.Converter;

namespace SourceCode.PdfConverter.Api.Middleware
{
    /// <summary>
    /// Answers a request that failed with an ApiError: 400 with the message for the errors the service raises itself
    /// (KnownArgumentException, KnownLoadException), 500 with a general message for the rest. The stack trace goes with it
    /// only when IncludeExceptionStackTrace is set.
    /// </summary>
    public class ExceptionHandler
    {
        private const string UnexpectedErrorMessage = "An unexpected error occurred while converting the document.";
        private readonly ILogger<ExceptionHandler> _logger;

        public ExceptionHandler(ILogger<ExceptionHandler> logger)
        {
            _logger = logger;
        }

        public bool IncludeExceptionStackTrace { get; set; }

        public async Task Invoke(HttpContext context)
        {
            var exception = context.Features.Get<IExceptionHandlerFeature>()?.Error;
            // The conversion waits on its tasks, so its own errors arrive wrapped.
            if (exception is AggregateException aggregate)
            {
                exception = aggregate.GetBaseException();
            }

            var known = exception is KnownArgumentException || exception is KnownLoadException;
            var requestId = Activity.Current?.Id ?? context.TraceIdentifier;
            _logger?.LogError(exception, "Request {RequestId} failed", requestId);

            context.Response.StatusCode = known ? StatusCodes.Status400BadRequest : StatusCodes.Status500InternalServerError;
            await context.Response.WriteAsJsonAsync(new ApiError(requestId, exception?.Message, known ? exception.Message : UnexpectedErrorMessage, IncludeExceptionStackTrace ? exception?.StackTrace : null));
        }
    }
}
