/*
 * Internal exception deriving from RestBrokerException that carries a message and an optional
 * inner exception.
 */
using System;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Exceptions
{
    [Serializable]
    class ServiceConfigurationException : RestBrokerException
    {
        public ServiceConfigurationException(string message, Exception innerException = null)
        : base(message, innerException)
        { }
    }
}
