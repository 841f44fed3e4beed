using System.Linq;
using System.ServiceModel.Description;
using System.Text;

namespace SourceCode.SmartObjects.Services.Endpoints.WCFService.Extensions
{
    /// <summary>
    /// Represents extension methods for the <see cref="ServiceEndpoint" /> class.
    /// </summary>
    public static class ServiceEndpointExtensions
    {
        /// <summary>
        /// Builds the log message from the source <see cref="ServiceEndpoint" />.
        /// </summary>
        /// <param name="serviceEndpoint">The source <see cref="ServiceEndpoint" />.</param>
        /// <returns>The built log message, or <see langword="null" /> if <paramref name="serviceEndpoint" /> is <see langword="null" />.</returns>
        public static string ToLogMessage(this ServiceEndpoint serviceEndpoint)
        {
            if (serviceEndpoint == null)
            {
                return null;
            }

            var stringBuilder = new StringBuilder();

            // Each property is written on its own line, so the address, binding, contract and
            // credential sections that follow begin on a fresh line.
            stringBuilder.AppendLine(Logging.GetPropertyLogMessage(serviceEndpoint, "Name"));
            stringBuilder.AppendLine(Logging.GetPropertyLogMessage(serviceEndpoint, "ListenUri"));
            stringBuilder.AppendLine(Logging.GetPropertyLogMessage(serviceEndpoint, "ListenUriMode"));

            var endpointAddressLogMessage = serviceEndpoint.Address.ToLogMessage();

            // The address, binding and contract sections are appended without a separator, so each
            // relies on its own message ending with a line break.
            stringBuilder.Append(endpointAddressLogMessage);

            var bindingLogMessage = serviceEndpoint.Binding.ToLogMessage();

            stringBuilder.Append(bindingLogMessage);

            var contractLogMessage = serviceEndpoint.Contract.ToLogMessage();

            stringBuilder.Append(contractLogMessage);

            // An endpoint can carry more than one ClientCredentials behavior; each one found is
            // logged, and none at all simply adds nothing.
            var clientCredentials = serviceEndpoint.Behaviors.OfType<ClientCredentials>();

            foreach (var clientCredential in clientCredentials)
            {
                stringBuilder.Append(clientCredential.ToLogMessage());
            }

            return stringBuilder.ToString();
        }
    }
}
