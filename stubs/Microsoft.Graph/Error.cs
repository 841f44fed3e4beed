// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    /// <summary>
    /// The error the service answered with: its code (such as ErrorSendAsDenied) and message.
    /// </summary>
    public class Error
    {
        public string Code { get; set; }

        public string Message { get; set; }
    }
}
