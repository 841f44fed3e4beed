namespace SourceCode.JsServiceProvider.Host.V1.Models;

/// <summary>
/// Data part of a multipart execute response, carried as text.
/// </summary>
public class MultipartExecuteDataContent : IMultipartResultContent
{
    public required string ContentType { get; set; }

    public required string Id { get; set; }

    public required string ContentDispositionName { get; set; }

    public required string Content { get; set; }
}
