/*
 * Describes a WCF EndpointAddress for logging as four lines: its URI, its identity, and whether it
 * is the anonymous address or the none address. A null address yields null instead of text.
 */
using System.ServiceModel;
using System.Text;

namespace SourceCode.SmartObjects.Services.Endpoints.WCFService.Extensions
{
    public static class EndpointAddressExtensions
    {
        #region Methods

        public static string ToLogMessage(this EndpointAddress endpointAddress)
        {
            if (endpointAddress == null)
            {
                return null;
            }

            var logBuilder = new StringBuilder();

            logBuilder.AppendLine(Logging.GetPropertyLogMessage(endpointAddress, "Uri"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(endpointAddress, "Identity"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(endpointAddress, "IsAnonymous"));
            logBuilder.AppendLine(Logging.GetPropertyLogMessage(endpointAddress, "IsNone"));

            return logBuilder.ToString();
        }

        #endregion
    }
}
