using System.Net.Http.Headers;

namespace SourceCode.JsServiceProvider.Domain.Extensions;

public static class HttpHeadersExtensions
{
    /// <summary>
    /// Adds a header as given by a script, refusing a name or value that would break the header block (CR or LF).
    /// </summary>
    public static bool TryAddSafeValueHeader(this HttpHeaders headers, string name, string value)
    {
        if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny(['\r', '\n']) >= 0 || (value ?? string.Empty).IndexOfAny(['\r', '\n']) >= 0)
        {
            return false;
        }

        return headers.TryAddWithoutValidation(name, value);
    }
}
