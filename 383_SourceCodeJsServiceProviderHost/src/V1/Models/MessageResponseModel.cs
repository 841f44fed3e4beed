/*
 * Message result that carries only event output, which starts empty.
 */
namespace SourceCode.JsServiceProvider.Host.V1.Models;

public class MessageResponseModel : IResponseModelWithEvent
{
    public EventResponseModel EventResponseModel { get; set; } = new EventResponseModel();
}
