/*
 * Common response data: body text, a ResponseStatus outcome, the HTTP status code and headers.
 * Typed and binary responses extend it.
 */
using System.Net;
using SourceCode.SmartObjects.Services.DocuSign.Messaging;

namespace SourceCode.SmartObjects.Services.DocuSign.Interfaces
{
    public interface IHttpResponse
    {
        string ContentString { get; set; }
        ResponseStatus Status { get; set; }
        HttpStatusCode StatusCode { get; set; }
        WebHeaderCollection Headers { get; set; }
    }
}
