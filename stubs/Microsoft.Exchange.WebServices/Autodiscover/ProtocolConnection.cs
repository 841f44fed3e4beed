// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
namespace Microsoft.Exchange.WebServices.Autodiscover
{
    /// <summary>A host and port a protocol (such as SMTP) is served on.</summary>
    public class ProtocolConnection
    {
        public string Hostname { get; set; }
        public int Port { get; set; }
        public string EncryptionMethod { get; set; }
    }
}
