/*
 * Unwraps the SOAP reply of GetIPCDestinationProcInfo into its response body.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.Controls.VFService
{
    /// <summary>
    /// The message is unwrapped, so the GetIPCDestinationProcInfoResponse element is read directly
    /// from the SOAP body.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(IsWrapped = false)]
    public class GetIPCDestinationProcInfoResponse
    {
        [MessageBodyMember(Name = "GetIPCDestinationProcInfoResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetIPCDestinationProcInfoResponseBody Body;

        /// <summary>
        /// Body stays null until it is assigned.
        /// </summary>
        public GetIPCDestinationProcInfoResponse()
        {
        }

        public GetIPCDestinationProcInfoResponse(GetIPCDestinationProcInfoResponseBody Body)
        {
            this.Body = Body;
        }
    }
}
