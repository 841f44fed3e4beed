using System;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Exceptions
{
	/// <summary>
	///   Exception thrown when the REST service failed to return a success response.
	/// </summary>
	[Serializable]
	public class RestServiceException : RestBrokerException
	{
		/// <summary>
		/// The inner exception is optional and defaults to null.
		/// </summary>
		public RestServiceException(string message, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
