namespace SourceCode.JsServiceProvider.Host.V1.Models;

/// <summary>
/// Data part of a multipart execute response, carried as text.
/// </summary>
public class MultipartExecuteDataContent : IMultipartResultContent
{
    public required string ContentType { get; set; }

    /// <summary>
    /// Only event parts carry an id; the layout and data parts have none.
    /// </summary>
    public string Id { get; set; }

    public required string ContentDispositionName { get; set; }

    public required string Content { get; set; }
}
