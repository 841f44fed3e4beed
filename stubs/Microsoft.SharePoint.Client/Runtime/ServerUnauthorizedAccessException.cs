// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
namespace Microsoft.SharePoint.Client
{
    /// <summary>The server refused the request to the signed-in user.</summary>
    public class ServerUnauthorizedAccessException : ServerException
    {
        public ServerUnauthorizedAccessException(string message, string serverStackTrace, int serverErrorCode, string serverErrorValue, string serverErrorTypeName, string serverErrorTraceCorrelationId)
            : base(message, serverStackTrace, serverErrorCode, serverErrorValue, serverErrorTypeName, serverErrorTraceCorrelationId)
        {
        }
    }
}
