/*
 * Writes the logged parts of a WCF ClientCredentials object as text, one line per part, and
 * returns null for null credentials. The user name goes through its own extension. Each
 * certificate part passes a label, and that label is written in its place when the certificate
 * part is null.
 */
using System.ServiceModel.Description;
using System.Text;

namespace SourceCode.SmartObjects.Services.Endpoints.WCFService.Extensions
{
    public static class ClientCredentialsExtensions
    {
        #region Methods

        public static string ToLogMessage(this ClientCredentials credentials)
        {
            if (credentials == null)
            {
                return null;
            }

            var logBuilder = new StringBuilder();

            logBuilder.AppendLine(Logging.GetPropertyLogMessage(credentials, "SupportInteractive"));
            logBuilder.AppendLine(credentials.UserName.ToLogMessage());
            logBuilder.AppendLine(credentials.ClientCertificate.ToLogMessage("ClientCredentials.ClientCertificate:"));
            logBuilder.AppendLine(credentials.ServiceCertificate.DefaultCertificate.ToLogMessage("ClientCredentials.ServiceCertificate.DefaultCertificate:"));

            return logBuilder.ToString();
        }

        #endregion
    }
}
