/*
 * An error code and message, both as settable strings.
 */
namespace SourceCode.SmartObjects.Services.DocuSign.Interfaces
{
    public interface IErrorDetail
    {
        string ErrorCode { get; set; }
        string Message { get; set; }
    }
}
