/*
 * Builds 400 results for invalid input. Each helper fills a fixed message and logs it as a warning
 * through the optional logger. CallerMemberName supplies the calling member's name, so callers
 * pass only the logger.
 */
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace SourceCode.JsServiceProvider.Host.Helpers;

/// <summary>
/// Bad request results for invalid input, each logged as a warning with the method that refused it.
/// </summary>
internal static class ThrowHelpers
{
    public static BadRequestObjectResult GetEnvironmentIdBadRequest(this ILogger? logger, [CallerMemberName] string method = "")
        => GetBadRequestObjectResult(logger, "A valid environment id is required.", method);

    public static BadRequestObjectResult GetIdBadRequest(this ILogger? logger, [CallerMemberName] string method = "")
        => GetBadRequestObjectResult(logger, "A valid script id is required.", method);

    /// <summary>
    /// The refused URL is echoed into both the message and the log.
    /// </summary>
    public static BadRequestObjectResult GetUriBadRequest(this ILogger? logger, string uri, [CallerMemberName] string method = "")
        => GetBadRequestObjectResult(logger, $"The URL '{uri}' is not valid.", method);

    public static BadRequestObjectResult GetBadRequestObjectResult(this ILogger? logger, string message, [CallerMemberName] string method = "")
    {
        // With a null logger nothing is logged, but the result is still returned.
        logger?.LogWarning("{Method}: {Message}", method, message);
        return new BadRequestObjectResult(message);
    }
}
