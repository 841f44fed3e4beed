// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
namespace Microsoft.Exchange.WebServices.Autodiscover
{
    public enum UserSettingName
    {
        ExternalEwsUrl,
        InternalEwsUrl,
        ExternalSmtpConnections,
        InternalSmtpConnections,
        InternalEcpUrl
    }
}
