using System;
using SourceCode.Forms;
using SourceCode.Forms.Properties;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// Exception that is thrown when an asynchronous operation failed.
    /// </summary>
    public class AsyncException : Exception
    {
         /// <summary>
        /// Initializes a new instance of the <see cref="AsyncException"/> class.
        /// </summary>
        /// <param name="innerException">The inner exception.</param>
        public AsyncException(Exception innerException)
            : base(SourceCode.Forms.Properties.Resources.ErrorAsyncOperationFailed, innerException)
        {
        }
    }
}
