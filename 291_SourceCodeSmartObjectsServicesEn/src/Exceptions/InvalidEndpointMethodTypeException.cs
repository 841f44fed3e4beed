using System;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Exceptions
{
	/// <summary>
	///   Exception thrown when we fail to determine the REST service endpoint method type.
	/// </summary>
	[Serializable]
	public class InvalidEndpointMethodTypeException : RestBrokerException
	{
		/// <summary>
		/// Always passes a null inner exception to the base class.
		/// </summary>
		public InvalidEndpointMethodTypeException(string message)
			: base(message, null)
		{
		}
	}
}
