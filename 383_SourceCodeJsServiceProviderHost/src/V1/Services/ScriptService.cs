/*
 * Downloads script source as text with the injected HttpClient. GetScriptAsync issues a GET to the
 * given URI, checks the status and returns the whole body as one string, logging the URI on entry
 * and exit.
 */
using System.Net.Http;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;

using SourceCode.JsServiceProvider.Domain;
using SourceCode.JsServiceProvider.Host.Extensions;

using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace SourceCode.JsServiceProvider.Host.V1.Services;

public class ScriptService : IScriptService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<ScriptService> _logger;

    public ScriptService(HttpClient httpClient, ILoggerFactory loggerFactory)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = loggerFactory?.CreateLogger<ScriptService>();
    }

    public async Task<string> GetScriptAsync(Uri uri)
    {
        _logger.MethodStart(new { uri });

        var response = await _httpClient.GetAsync(uri).ConfigureAwait(false);
        // A non-success status throws HttpRequestException before the body is read, so callers
        // never receive an error response body as script text.
        response.EnsureSuccessStatusCode();
        var scriptText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

        _logger.MethodComplete(new { uri });

        return scriptText;
    }
}
