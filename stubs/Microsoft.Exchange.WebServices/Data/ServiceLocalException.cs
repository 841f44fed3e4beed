// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>A request could not be made or its answer not be used.</summary>
    public class ServiceLocalException : Exception
    {
        public ServiceLocalException(string message)
            : base(message)
        {
        }
    }
}
