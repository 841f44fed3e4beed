/*
 * An HTTP response carrying a typed response object alongside the common fields.
 */
namespace SourceCode.SmartObjects.Services.DocuSign.Interfaces
{
    public interface IRestResponse<TResponse> : IHttpResponse where TResponse : class
    {
        TResponse ResponseObject { get; set; }
    }
}
