// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>The request did not reach the service or got no answer it could read.</summary>
    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
