/*
 * ContentType is fixed at construction and defaults to application/octet-stream. ContentLength
 * starts at -1 until it is set.
 */
namespace SourceCode.JsServiceProvider.Host.V1.Models;

public class MessageContent
{
	public string? Content { get; set; }

	public string ContentType { get; }
	public int ContentLength { get; set; } = -1;

	public MessageContent(string contentType = "application/octet-stream")
	{
		ContentType=contentType;
	}
}
