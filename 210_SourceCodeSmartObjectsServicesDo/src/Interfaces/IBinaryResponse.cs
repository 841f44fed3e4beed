/*
 * An HTTP response that also carries raw bytes alongside the IHttpResponse fields.
 */
namespace SourceCode.SmartObjects.Services.DocuSign.Interfaces
{
    public interface IBinaryResponse : IHttpResponse
    {
        byte[] DataContent { get; set; }
    }
}
