/*
 * Contract for a multipart result part exposing its content type and id.
 */
namespace SourceCode.JsServiceProvider.Host.V1.Models;

public interface IMultipartResultContent
{
    string ContentType { get; set; }
    string Id { get; set; }
}
