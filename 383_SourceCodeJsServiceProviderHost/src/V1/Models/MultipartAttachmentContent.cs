/*
 * One attachment part of a multipart result. All four members are required and must be set in the
 * object initializer.
 */
namespace SourceCode.JsServiceProvider.Host.V1.Models;

public class MultipartAttachmentContent : IMultipartResultContent
{
    public required string ContentType { get; set; }
    public required string FileName { get; set; }
    public required string Id { get; set; }
    public required Stream Stream { get; set; }
}
