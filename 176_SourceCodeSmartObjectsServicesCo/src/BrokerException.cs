using System;

namespace SourceCode.SmartObjects.Services.Common
{
    /// <summary>
    /// <see cref="Exception"/> for all Service broker exceptions.
    /// </summary>
    public class BrokerException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BrokerException"/> class.
        /// </summary>
        /// <param name="message">Error message describing the exception.</param>
        public BrokerException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="BrokerException"/> class.
        /// </summary>
        /// <param name="message">Error message describing the exception.</param>
        /// <param name="innerException">The inner exception.</param>
        public BrokerException(string message, Exception innerException) : base(message, innerException) { }
    }    
}
