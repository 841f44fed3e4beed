/*
 * Turns an unhandled exception recorded by ASP.NET Core's exception-handling middleware into a
 * JSON 500 response. Invoke reads the error from IExceptionHandlerFeature and passes it through
 * the filtered-exception factory. It then logs the result, builds an ApiError with BuildError and
 * serializes that error to the response body. The two Include flags are set in the constructor and
 * can be changed afterwards; they decide whether the exception message and stack trace appear in
 * the response.
 */
namespace SourceCode.JsServiceProvider.Host.Middleware
{
  using System;
  using System.Threading.Tasks;
  using Microsoft.AspNetCore.Diagnostics;
  using Microsoft.AspNetCore.Http;
  using Microsoft.Extensions.Logging;
  using SourceCode.JsServiceProvider.Host.Helpers;
  using SourceCode.JsServiceProvider.Host.Properties;
  using SourceCode.JsServiceProvider.Host.V1.Models;

  internal sealed class JsonExceptionHandler
  {
    private const string DefaultErrorMessage = "A server error occurred.";

    private readonly IBasicJsonSerializer _jsonSerializer;

    private readonly ILogger _logger;

    private readonly IFilteredExceptionFactory _filteredExceptionFactory;

    public JsonExceptionHandler(IBasicJsonSerializer jsonSerializer, ILogger<JsonExceptionHandler> logger, IFilteredExceptionFactory filteredExceptionFactory, bool includeExceptionMessage = false, bool includeExceptionStackTrace = false)
    {
      _jsonSerializer = jsonSerializer ?? throw new ArgumentNullException(nameof(jsonSerializer));
      _logger = logger ?? throw new ArgumentNullException(nameof(logger));
      _filteredExceptionFactory = filteredExceptionFactory ?? throw new ArgumentNullException(nameof(filteredExceptionFactory));
      IncludeExceptionStackTrace = includeExceptionStackTrace;
      IncludeExceptionMessage = includeExceptionMessage;
    }

    public bool IncludeExceptionStackTrace { get; set; }

    public bool IncludeExceptionMessage { get; set; }

    public async Task Invoke(HttpContext context)
    {
      // The feature is only present when the pipeline is re-executed after an exception, so a null
      // here means there is nothing to report.
      var ex = context.Features.Get<IExceptionHandlerFeature>()?.Error;
      // Without an exception nothing is written, and the response keeps whatever status and body
      // it already had.
      if (ex == null)
      {
        _logger.LogWarning(Resources.JsonExceptionMiddlewareInvokedWithoutException);
        return;
      }
      // The filtered exception, not the original, is what gets logged and supplies the message and
      // stack trace.
      var fex = _filteredExceptionFactory.Create(ex);
      _logger.LogError(fex, fex.ToString());

      var error = BuildError(context.TraceIdentifier, IncludeExceptionStackTrace, IncludeExceptionMessage, fex);

      context.Response.StatusCode = StatusCodes.Status500InternalServerError;
      context.Response.ContentType = "application/json";
      // Headers are set before the body is written, because they cannot change once the response
      // has started.
      context.Response.Headers["Request-Id"] = context.TraceIdentifier;
      await _jsonSerializer.SerializeAsync(context.Response.Body, error).ConfigureAwait(false);
    }

    internal static ApiError BuildError(string correlationId, bool includeExceptionStackTrace, bool includeExceptionMessage, Exception ex)
    {
      // With both flags false, only the fixed message is returned: BuildError("abc", false, false,
      // ex) gives ("abc", "A server error occurred.", null).
      var message = DefaultErrorMessage;
      string stackTrace = null;

      if (includeExceptionMessage)
      {
        message = ex.Message;
      }
      if (includeExceptionStackTrace)
      {
        stackTrace = ex.StackTrace;
      }

      var error = new ApiError(correlationId, message, stackTrace);
      return error;
    }
  }
}
