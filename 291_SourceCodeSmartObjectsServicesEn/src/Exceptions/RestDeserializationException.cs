using System;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Exceptions
{
	/// <summary>
	///   Exception thrown when deserialization of an object
	///   fails.
	/// </summary>
	[Serializable]
	public class RestDeserializationException : RestBrokerException
	{
		/// <summary>
		/// The inner exception is optional and defaults to null.
		/// </summary>
		public RestDeserializationException(string message, Exception innerException = null)
		: base(message, innerException)
		{
		}
	}
}
