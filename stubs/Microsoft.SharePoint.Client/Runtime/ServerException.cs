// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client
{
    /// <summary>The error the server answered a request with.</summary>
    public class ServerException : ClientRequestException
    {
        public ServerException(string message, string serverStackTrace, int serverErrorCode, string serverErrorValue, string serverErrorTypeName, string serverErrorTraceCorrelationId)
            : base(message)
        {
            ServerStackTrace = serverStackTrace;
            ServerErrorCode = serverErrorCode;
            ServerErrorValue = serverErrorValue;
            ServerErrorTypeName = serverErrorTypeName ?? string.Empty;
            ServerErrorTraceCorrelationId = serverErrorTraceCorrelationId;
        }

        public string ServerStackTrace { get; }
        public int ServerErrorCode { get; }
        public string ServerErrorValue { get; }
        public string ServerErrorTypeName { get; }
        public string ServerErrorTraceCorrelationId { get; }
        public object ServerErrorDetails { get; set; }
    }
}
