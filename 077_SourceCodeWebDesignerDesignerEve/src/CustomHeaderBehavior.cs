/*
 * Carries a connection string into client calls: once attached to a client endpoint, this behavior
 * registers an inspector that holds the string, and that inspector adds it to each outgoing
 * request as a header. The other interface methods do nothing.
 */
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace SourceCode.WebDesigner.Designer.Events
{
    public class CustomHeaderBehavior : IEndpointBehavior
    {
        private string hostServerConnectionString = string.Empty;

        public CustomHeaderBehavior(string conString)
        {
            hostServerConnectionString = conString;
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(new CustomHeaderInspector(hostServerConnectionString));
        }

        /// <summary>
        /// Service-side dispatch is left unchanged, so attaching this to a service endpoint adds no
        /// header.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
