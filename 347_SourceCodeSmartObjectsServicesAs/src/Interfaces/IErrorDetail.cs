/*
 * Describes one error entry as a code plus a message.
 */
namespace SourceCode.SmartObjects.Services.AssureSign.Interfaces
{
    public interface IErrorDetail
    {
        string ErrorCode { get; set; }
        string Message { get; set; }
    }
}
