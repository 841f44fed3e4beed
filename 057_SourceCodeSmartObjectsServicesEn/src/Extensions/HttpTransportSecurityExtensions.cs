/*
 * Produces log text for the transport security of an HTTP binding, one line each for the client
 * credential type, the proxy credential type and the realm. Null input returns null.
 */
using System.ServiceModel;
using System.Text;

namespace SourceCode.SmartObjects.Services.Endpoints.WCFService.Extensions
{
    public static class HttpTransportSecurityExtensions
    {
        #region Methods

        public static string ToLogMessage(this HttpTransportSecurity httpTransportSecurity)
        {
            if (httpTransportSecurity == null)
            {
                return null;
            }

            var logBuilder = new StringBuilder();

            logBuilder.AppendLine(Logging.GetPropertyLogMessage(httpTransportSecurity, "ClientCredentialType"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(httpTransportSecurity, "ProxyCredentialType"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(httpTransportSecurity, "Realm"));

            return logBuilder.ToString();
        }

        #endregion
    }
}
