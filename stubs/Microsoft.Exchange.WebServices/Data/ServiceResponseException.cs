// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>The service answered a request with an error response code.</summary>
    public class ServiceResponseException : Exception
    {
        public ServiceResponseException(ServiceError errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public ServiceError ErrorCode { get; private set; }
    }
}
