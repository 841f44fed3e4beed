// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client
{
    public class ClientRequestException : Exception
    {
        public ClientRequestException()
        {
        }

        public ClientRequestException(string message)
            : base(message)
        {
        }

        public ClientRequestException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
