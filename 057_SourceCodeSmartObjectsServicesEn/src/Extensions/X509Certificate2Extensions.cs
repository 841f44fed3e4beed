/*
 * Formats an X509Certificate2 for logging with one line per property: archive flag, friendly name,
 * private key presence, issuer, validity dates, serial number, subject and thumbprint. When the
 * certificate is null, the caller's defaultMessage is returned unchanged, so the log still shows
 * which certificate slot was empty.
 */
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SourceCode.SmartObjects.Services.Endpoints.WCFService.Extensions
{
    public static class X509Certificate2Extensions
    {
        #region Methods

        /// <summary>
        /// defaultMessage is returned only for a null certificate. It is not added as a header when
        /// a certificate exists.
        /// </summary>
        public static string ToLogMessage(this X509Certificate2 certificate, string defaultMessage)
        {
            if (certificate == null)
            {
                return defaultMessage;
            }

            var logBuilder = new StringBuilder();

            logBuilder.AppendLine(Logging.GetPropertyLogMessage(certificate, "Archived"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(certificate, "FriendlyName"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(certificate, "HasPrivateKey"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(certificate, "Issuer"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(certificate, "IssuerName"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(certificate, "NotAfter"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(certificate, "NotBefore"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(certificate, "SerialNumber"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(certificate, "Subject"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(certificate, "Thumbprint"));

            return logBuilder.ToString();
        }

        #endregion
    }
}
