/*
 * Contract for response models that carry an attached event response model.
 */
namespace SourceCode.JsServiceProvider.Host.V1.Models;

public interface IResponseModelWithEvent
{
    EventResponseModel EventResponseModel { get; set; }
}
