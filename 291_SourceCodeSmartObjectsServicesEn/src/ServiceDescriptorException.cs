using System;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Exceptions;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest
{
	/// <summary>
	/// Exception thrown when there's an error with the service descriptor.
	/// </summary>
	[Serializable]
	public class ServiceDescriptorException : RestBrokerException
	{
		/// <summary>
		/// Creates an instance of the exception.
		/// </summary>
		/// <param name="message">Exception message.</param>
		/// <param name="innerException">Inner exception of <see cref="Exception" />.</param>
		public ServiceDescriptorException(string message, Exception innerException = null)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Creates an instance of the exception.
		/// </summary>
		/// <param name="message">Exception message.</param>
		/// <param name="data">Data used to append to <paramref name="message" />.</param>
		/// <param name="innerException">Inner exception of <see cref="Exception" />.</param>
		public ServiceDescriptorException(string message, string data, Exception innerException = null)
			: this($"{message} '{data}'", innerException)
		{
		}
	}
}
