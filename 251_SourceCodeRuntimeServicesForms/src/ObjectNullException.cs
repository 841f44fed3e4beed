using System;
using System.Runtime.Serialization;

namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>
    /// A null <see cref="object"/> exception.
    /// </summary>
    [Serializable]
    public class ObjectNullException : System.Exception
    {
        /// <summary>
        /// Creates a new <see cref="ObjectNullException"/> instance.
        /// </summary>
        public ObjectNullException()
        {
        }

        /// <summary>
        /// Creates a new <see cref="ObjectNullException"/> instance with the 
        /// object name.
        /// </summary>
        /// <param name="objectName">The object name.</param>
        public ObjectNullException(string objectName)
            : base(string.Format(Properties.Resources.ObjectNullExceptionGenericMessage, objectName))
        {
            // The object name is formatted into a resource message template.
            return;
        }

        /// <summary>
        /// Creates a new <see cref="ObjectNullException"/> instance with the specified
        /// message and inner exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public ObjectNullException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectNullException"/> class 
        /// with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the 
        /// serialized object data about the exception being thrown.</param>
		/// <param name="context">
		///     <para type="description">
		///       The <see cref="StreamingContext"/> that contains contextual 
        ///       information about the source or destination.
        ///     </para>
		///   </param>
        protected ObjectNullException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Needed for serialization so the exception can be rebuilt when it crosses
            // serialization boundaries.
            return;
        }
    }
}
