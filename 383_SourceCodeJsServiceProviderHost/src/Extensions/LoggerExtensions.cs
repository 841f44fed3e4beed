using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;

namespace SourceCode.JsServiceProvider.Host.Extensions;

/// <summary>
/// Trace entries for the start and end of a method, with its arguments destructured; a missing logger logs nothing.
/// </summary>
internal static class LoggerExtensions
{
    public static void MethodStart(this ILogger? logger, object? args = null, [CallerMemberName] string method = "")
        => logger?.LogTrace("{Method} started {@Arguments}", method, args);

    public static void MethodComplete(this ILogger? logger, object? args = null, [CallerMemberName] string method = "")
        => logger?.LogTrace("{Method} completed {@Arguments}", method, args);

    public static void Exception(this ILogger? logger, object? args, in System.Exception ex, [CallerMemberName] string method = "")
        => logger?.LogError(ex, "{Method} failed {@Arguments}", method, args);
}
