/*
 * Exception raised by the filter classes when an operand has the wrong expression type, such as
 * mismatched comparison sides or a non-Boolean predicate; the protected constructor supports
 * deserialization.
 */
namespace SourceCode.Forms.Authoring.Filters
{
	using System;
	using System.Runtime.Serialization;

	[Serializable]
	public class FilterException : Exception
	{
		public FilterException() {}
		public FilterException(string message) :base(message) {}
		public FilterException(string message, Exception innerException)
			: base(message, innerException)
		{}
		/// <summary>
		/// Ctor for serialization.
		/// </summary>
		/// <param name="info">SerializationInfo.</param>
		/// <param name="context">StreamingContext.</param>
		protected FilterException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
	}
}
