/*
 * Sends requests and returns typed responses. TResponse must be a class, and multipart requests go
 * through their own method.
 */
namespace SourceCode.SmartObjects.Services.DocuSign.Interfaces
{
    public interface IRequestHandler
    {
        IRestResponse<TResponse> Execute<TResponse>(IRestRequest request) where TResponse : class;
        IRestResponse<TResponse> ExecuteMultipart<TResponse>(IMultipartRestRequest request) where TResponse : class;
    }
}
