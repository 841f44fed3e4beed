/*
 * Wraps the GetActivityInstanceData request body as the SOAP message for that operation.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.Controls.VFService
{
    /// <summary>
    /// The message is unwrapped, so the body element named below sits directly in the SOAP body.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(IsWrapped = false)]
    public class GetActivityInstanceDataRequest
    {
        [MessageBodyMember(Name = "GetActivityInstanceData", Namespace = "http://tempuri.org/", Order = 0)]
        public GetActivityInstanceDataRequestBody Body;

        /// <summary>
        /// Body stays null until it is assigned.
        /// </summary>
        public GetActivityInstanceDataRequest()
        {
        }

        public GetActivityInstanceDataRequest(GetActivityInstanceDataRequestBody Body)
        {
            this.Body = Body;
        }
    }
}
