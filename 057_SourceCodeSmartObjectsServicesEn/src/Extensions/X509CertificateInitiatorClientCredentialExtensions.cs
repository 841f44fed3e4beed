/*
 * Logs the certificate held by an X509CertificateInitiatorClientCredential by passing it to the
 * X509Certificate2 formatter with its own label. If the credential itself is null, the caller's
 * defaultMessage is returned instead. Absence at either level therefore still leaves a label in
 * the log.
 */
using System.ServiceModel.Security;
using System.Text;

namespace SourceCode.SmartObjects.Services.Endpoints.WCFService.Extensions
{
    public static class X509CertificateInitiatorClientCredentialExtensions
    {
        #region Methods

        public static string ToLogMessage(this X509CertificateInitiatorClientCredential clientCredential, string defaultMessage)
        {
            if (clientCredential == null)
            {
                return defaultMessage;
            }

            var logBuilder = new StringBuilder();

            logBuilder.Append(clientCredential.Certificate.ToLogMessage("ClientCredentials.ClientCertificate.Certificate:"));

            return logBuilder.ToString();
        }

        #endregion
    }
}
