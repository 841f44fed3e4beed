// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>The service is too busy to answer (HTTP 503, or ErrorServerBusy).</summary>
    public class ServerBusyException : ServiceResponseException
    {
        public ServerBusyException(string message)
            : base(ServiceError.ErrorServerBusy, message)
        {
        }
    }
}
