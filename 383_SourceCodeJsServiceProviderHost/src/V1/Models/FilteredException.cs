/*
 * Wraps an exception in a new one whose message has passed through ReplaceSpecialChars with a size
 * limit. The original's stack trace and type name are kept.
 */
using SourceCode.JsServiceProvider.Host.Extensions;
using System.Text;

namespace SourceCode.JsServiceProvider.Host.V1.Models
{
    public class FilteredException : Exception
    {
        /// <summary>
        /// Reports the wrapped exception's trace instead of this instance's own.
        /// </summary>
        public override string StackTrace { get; }

        public string BaseMessageType { get; }

        public FilteredException(Exception ex, int maxStringSize) : base(ex.Message.ReplaceSpecialChars(maxStringSize))
        {
            StackTrace = ex.StackTrace;
            BaseMessageType = ex.GetType().ToString();
        }

        public FilteredException()
        {
        }

        /// <summary>
        /// Prints "Type: message", a newline, then the stack trace. After the parameterless
        /// constructor, the type and trace parts are empty.
        /// </summary>
        public override string ToString()
        {
            var textBuilder = new StringBuilder();
            textBuilder.Append(BaseMessageType);
            textBuilder.Append(": ");
            textBuilder.Append(Message);
            textBuilder.Append("\n");
            textBuilder.Append(StackTrace);
            return textBuilder.ToString();
        }
    }
}
