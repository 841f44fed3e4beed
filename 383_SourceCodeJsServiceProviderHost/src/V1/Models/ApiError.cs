namespace SourceCode.JsServiceProvider.Host.V1.Models;

/// <summary>
/// The JSON body of an error response.
/// </summary>
public sealed class ApiError
{
    public ApiError(string correlationId, string message, string? stackTrace)
    {
        CorrelationId = correlationId;
        Message = message;
        StackTrace = stackTrace;
    }

    public string CorrelationId { get; }

    public string Message { get; }

    public string? StackTrace { get; }
}
