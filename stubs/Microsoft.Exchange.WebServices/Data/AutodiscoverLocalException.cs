// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>Autodiscover found no service for the mailbox.</summary>
    public class AutodiscoverLocalException : Exception
    {
        public AutodiscoverLocalException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
