// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System;
using System.Net;

namespace Microsoft.Graph
{
    /// <summary>
    /// A request that the service answered with an error status.
    /// </summary>
    public class ServiceException : Exception
    {
        public ServiceException(HttpStatusCode statusCode, string message, string code = null)
            : base(message)
        {
            StatusCode = statusCode;
            Error = new Error { Code = code, Message = message };
        }

        public HttpStatusCode StatusCode { get; private set; }

        public Error Error { get; private set; }
    }
}
