/*
 * Turns a WCF ContractDescription into log text with one line per property: its names, the
 * contract and callback types, the protection level settings and the session mode. Null input
 * gives null.
 */
using System.Text;

namespace SourceCode.SmartObjects.Services.Endpoints.WCFService.Extensions
{
    public static class ContractDescriptionExtensions
    {
        #region Methods

        public static string ToLogMessage(this System.ServiceModel.Description.ContractDescription contractDescription)
        {
            if (contractDescription == null)
            {
                return null;
            }

            var logBuilder = new StringBuilder();

            // Property names are passed as strings, so the compiler does not check them against
            // ContractDescription. The order of these calls is the order of lines in the log.
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(contractDescription, "Name"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(contractDescription, "ConfigurationName"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(contractDescription, "CallbackContractType"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(contractDescription, "ContractType"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(contractDescription, "HasProtectionLevel"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(contractDescription, "Namespace"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(contractDescription, "ProtectionLevel"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(contractDescription, "SessionMode"));

            return logBuilder.ToString();
        }

        #endregion
    }
}
