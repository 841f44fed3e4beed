using System;
using System.Runtime.Serialization;

namespace SourceCode.Forms.Client.Filters
{
   /// <summary>
   /// Used to report exceptions that only occur in the Filters API.
   /// </summary>
   [Serializable]
   public class FilterException : Exception
   {
      /// <summary>
      /// Initializes a new instance of the SourceCode.Forms.Client.Filters.FilterException class.
      /// </summary>
      public FilterException() { }
      /// <summary>
      /// Initializes a new instance of the SourceCode.Forms.Client.Filters.FilterException class with a specified
      ///  error message.
      /// </summary>
      /// <param name="message">The message that describes the error.</param>
      public FilterException(string message) : base(message) { }
      /// <summary>
      /// Initializes a new instance of the SourceCode.Forms.Client.Filters.FilterException class with a specified
      ///  error message.
      /// </summary>
      /// <param name="message">The message that describes the error.</param>
      /// <param name="innerException">The exception that is the cause of the current exception.</param>
      public FilterException(string message, Exception innerException) : base(message, innerException) { }
      /// <summary>
      /// Initializes a new instance of the SourceCode.Forms.Client.Filters.FilterException class with serialized
      ///  data.
      /// </summary>
      /// <param name="info">The object that holds the serialized object data.</param>
      /// <param name="context">The contextual information about the source or destination.</param>
      protected FilterException(SerializationInfo info, StreamingContext context) : base(info, context) { }
   }
}
