namespace SourceCode.JsServiceProvider.Domain.Models;

/// <summary>
/// The readyState values of a script's XMLHttpRequest, handed to the script as numbers.
/// </summary>
public static class XhrReadyState
{
    public const int Unsent = 0;
    public const int Opened = 1;
    public const int HeadersReceived = 2;
    public const int Loading = 3;
    public const int Done = 4;
}
