using Microsoft.Net.Http.Headers;
using SourceCode.JsServiceProvider.Host.Properties;
using SourceCode.JsServiceProvider.Host.V1.Models;

namespace SourceCode.JsServiceProvider.Host.Extensions;

/// <summary>
/// Reads the parts of a multipart request: what each section holds, by its content disposition.
/// </summary>
internal static class MultipartExtensions
{
    public static bool IsTypeOfAttachment(this ContentDispositionHeaderValue contentDisposition)
        => contentDisposition.DispositionType.Equals("attachment", StringComparison.OrdinalIgnoreCase);

    public static bool IsTypeOfConfiguration(this ContentDispositionHeaderValue contentDisposition) => contentDisposition.IsNamed("configuration");

    public static bool IsTypeOfParameters(this ContentDispositionHeaderValue contentDisposition) => contentDisposition.IsNamed("parameters");

    public static bool IsTypeOfProperties(this ContentDispositionHeaderValue contentDisposition) => contentDisposition.IsNamed("properties");

    public static bool IsTypeOfMessage(this ContentDispositionHeaderValue contentDisposition) => contentDisposition.IsNamed("message");

    private static bool IsNamed(this ContentDispositionHeaderValue contentDisposition, string name)
        => HeaderUtilities.RemoveQuotes(contentDisposition.Name).Equals(name, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The boundary that separates the sections of a multipart body.
    /// </summary>
    public static string GetBoundary(this MediaTypeHeaderValue mediaType)
    {
        var boundary = HeaderUtilities.RemoveQuotes(mediaType.Boundary);
        if (boundary.Length == 0)
        {
            throw new InvalidOperationException(Resources.MissingContentTypeBoundary);
        }

        return boundary.ToString();
    }

    /// <summary>
    /// The values of a section, with each "#id" that names an attachment of the request replaced by that attachment.
    /// </summary>
    public static List<object> GetExecuteData(this List<object> values, IReadOnlyDictionary<string, Attachment> attachments)
        => values.Select(value => value is string text && text.StartsWith('#') && attachments.TryGetValue(text[1..], out var attachment) ? attachment : value).ToList();
}
