using System;
using System.Runtime.Serialization;
using System.Data.Common;
using System.Security.Permissions;
using System.Security;

namespace SourceCode.Data.SmartObjectsClient
{
    /// <summary>
    /// Defines the exception that is thrown when a fatal error peculiar to the SODataProvider occurs.
    /// </summary>
    [Serializable]
    [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
    public sealed class SODataProviderException : DbException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SODataProviderException"/> class.
        /// </summary>
        public SODataProviderException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SODataProviderException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        public SODataProviderException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SODataProviderException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">The exception that caused this exception.</param>
        public SODataProviderException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SODataProviderException"/> class.
        /// </summary>
        /// <param name="info">The serialized object data.</param>
        /// <param name="context">The source and destination of the serialization.</param>
        private SODataProviderException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
