using System;
using Newtonsoft.Json;

namespace SourceCode.Designer.Client.Exceptions.Deployment
{
    /// <summary>
    /// Data for Deployment exception error serialization
    /// </summary>
    /// <seealso cref="SourceCode.Designer.Client.Exceptions.Deployment.IDeploymentError" />
    public class DeploymentError : IDeploymentError
    {
        /// <summary>
        /// Keeps only message, stack trace, source and HResult; the exception type and inner
        /// exceptions are lost. A null ex throws NullReferenceException.
        /// </summary>
        public DeploymentError(Exception ex)
        {
            Message = ex.Message;
            StackTrace = ex.StackTrace;
            Source = ex.Source;
            HResult = ex.HResult;
        }

        /// <summary>
        /// Json.NET builds instances through this overload, matching parameter names to JSON
        /// properties, instead of through the Exception-based one.
        /// </summary>
        [JsonConstructor]
        public DeploymentError(string message, string stackTrace, string source, int hResult)
        {
            Message = message;
            StackTrace = stackTrace;
            Source = source;
            HResult = hResult;
        }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the stack trace.
        /// </summary>
        /// <value>
        /// The stack trace.
        /// </value>
        public string StackTrace { get; set; }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets the h result.
        /// </summary>
        /// <value>
        /// The h result.
        /// </value>
        public int HResult { get; set; }
    }
}
