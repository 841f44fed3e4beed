using SourceCode.SmartObjects.Services.DocuSign.Interfaces;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.DocuSign
{
    /// <summary>
    /// Settable implementation of IErrorDetail; ThrowHelper.ThrowDetailException reads only Message
    /// from it.
    /// </summary>
    public class ErrorDetail : IErrorDetail
    {
        /// <summary>
        /// Gets the error code.
        /// </summary>
        /// <value>
        /// The error code.
        /// </value>
        public string ErrorCode { get; set; }

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; set; }
    }
}
