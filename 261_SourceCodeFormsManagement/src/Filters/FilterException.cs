namespace SourceCode.Forms.Management.Filters
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// FilterException is the base exception for any exceptions in the filter functionality.
    /// </summary>
    [Serializable()]
    public class FilterException : Exception
    {
        /// <summary>
        /// Parameterless form, which carries the base Exception's default message.
        /// </summary>
        public FilterException()
            : base()
        {
        }

        /// <summary>
        /// Constructor for FilterException.
        /// </summary>
        /// <param name="message">The message that will be shown about the error that occurred.</param>
        public FilterException(string message)
            :   base(message)
        {
        }

        /// <summary>
        /// Constructor for FilterException.
        /// </summary>
        /// <param name="message">The message that will be shown about the error that occurred.</param>
        /// <param name="innerException">innerException</param>
        public FilterException(string message, Exception innerException)
            :   base(message, innerException)
        {
        }

        /// <summary>
        /// Constructor for serialization purposes.
        /// </summary>
        protected FilterException(SerializationInfo info, StreamingContext context  )
            : base(info, context) 
        {
        }
    }
}
