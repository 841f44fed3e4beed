/*
 * Contract converting between multipart HTTP bodies and the execute and message models. The two
 * Generate methods read a body stream, its headers and its boundary into a request model for a
 * named object and method, or for an inbox. The two Create methods turn response models into
 * multipart action results.
 */
using SourceCode.JsServiceProvider.Host.V1.Controllers;
using SourceCode.JsServiceProvider.Host.V1.Models;

namespace SourceCode.JsServiceProvider.Host.V1.Services;

public interface IMultipartService
{
    Task<ExecuteRequestModel> GenerateExecuteRequestModelAsync(
        Stream requestBodyStream,
        IHeaderDictionary requestHeaders,
        string boundary,
        string objectName,
        string methodName,
        CancellationToken cancellationToken = default);

    Task<MessageRequestModel> GenerateMessageRequestModelAsync(
        Stream requestBodyStream,
        IHeaderDictionary requestHeaders,
        string boundary,
        string inboxName,
        CancellationToken cancellationToken = default);

    MultipartActionResult CreateExecuteMultipartActionResult(ExecuteResponseModel responseModel);

    MultipartActionResult CreateMessageMultipartActionResult(MessageResponseModel responseModel);
}
