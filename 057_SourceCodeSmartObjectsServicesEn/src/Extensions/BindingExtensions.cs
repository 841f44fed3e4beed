/*
 * Builds a multi-line text description of a WCF binding for logging. Each line comes from
 * Logging.GetPropertyLogMessage for one named property. The properties every Binding has come
 * first, followed by extra ones when the binding is a WSHttpBinding or a BasicHttpBinding. A null
 * binding gives null rather than an empty string, so a missing binding can be told apart from one
 * with nothing to report.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;

namespace SourceCode.SmartObjects.Services.Endpoints.WCFService.Extensions
{
    public static class BindingExtensions
    {
        #region Methods

        public static string ToLogMessage(this Binding binding)
        {
            if (binding == null)
            {
                return null;
            }

            var logBuilder = new StringBuilder();

            logBuilder.AppendLine(Logging.GetPropertyLogMessage(binding, "Name"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(binding, "CloseTimeout"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(binding, "MessageVersion"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(binding, "OpenTimeout"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(binding, "Namespace"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(binding, "ReceiveTimeout"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(binding, "Scheme"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(binding, "SendTimeout"));

            // WSHttpBinding and BasicHttpBinding are separate classes, so at most one of the two
            // type-specific blocks below runs for a given binding. Any other binding type stops
            // after the common properties.
            if (binding is WSHttpBinding wsHttpBinding)
            {
                logBuilder.AppendLine(Logging.GetPropertyLogMessage(wsHttpBinding, "AllowCookies"));
                logBuilder.AppendLine(Logging.GetPropertyLogMessage(wsHttpBinding, "BypassProxyOnLocal"));
                logBuilder.AppendLine(Logging.GetPropertyLogMessage(wsHttpBinding, "EnvelopeVersion"));
                logBuilder.AppendLine(Logging.GetPropertyLogMessage(wsHttpBinding, "HostNameComparisonMode"));
                logBuilder.AppendLine(Logging.GetPropertyLogMessage(wsHttpBinding, "MaxBufferSize"));
                logBuilder.AppendLine(Logging.GetPropertyLogMessage(wsHttpBinding, "MaxReceivedMessageSize"));
                logBuilder.AppendLine(Logging.GetPropertyLogMessage(wsHttpBinding, "MessageEncoding"));
                logBuilder.AppendLine(Logging.GetPropertyLogMessage(wsHttpBinding, "ProxyAddress"));
                logBuilder.AppendLine(Logging.GetPropertyLogMessage(wsHttpBinding, "TextEncoding"));
                logBuilder.AppendLine(Logging.GetPropertyLogMessage(wsHttpBinding, "TransactionFlow"));
                logBuilder.AppendLine(Logging.GetPropertyLogMessage(wsHttpBinding, "UseDefaultWebProxy"));
                // Append, not AppendLine, adds the security description as it comes back. If it is
                // null, StringBuilder.Append adds nothing.
                logBuilder.Append(wsHttpBinding.Security.ToLogMessage());
            }

            if (binding is BasicHttpBinding basicHttpBinding)
            {
                // For a BasicHttpBinding only the two size limits are logged.
                logBuilder.AppendLine(Logging.GetPropertyLogMessage(basicHttpBinding, "MaxBufferSize"));
                logBuilder.AppendLine(Logging.GetPropertyLogMessage(basicHttpBinding, "MaxReceivedMessageSize"));
            }

            return logBuilder.ToString();
        }

        #endregion
    }
}
