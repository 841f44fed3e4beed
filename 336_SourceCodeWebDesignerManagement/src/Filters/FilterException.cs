/*
 * Error type that the filter operand setters throw for a wrong expression type. The protected
 * constructor lets this [Serializable] exception be rebuilt during deserialization.
 */
using System;

namespace SourceCode.WebDesigner.Management.Filters
{
	[Serializable()]
    public class FilterException : Exception
    {
        public FilterException() { }
        public FilterException(string message) :
            base(message) { }
        public FilterException(string message, Exception innerException) :
            base(message, innerException) { }

        protected FilterException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
