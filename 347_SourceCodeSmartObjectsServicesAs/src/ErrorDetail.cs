/*
 * Mutable pair of error code and message, exposed through IErrorDetail.
 */
namespace SourceCode.SmartObjects.Services.AssureSign
{
    using SourceCode.SmartObjects.Services.AssureSign.Interfaces;

    public class ErrorDetail : IErrorDetail
    {
        public string ErrorCode { get; set; }

        public string Message { get; set; }
    }
}
