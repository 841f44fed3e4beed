/*
 * Wraps the GetProcessInstanceData arguments as an unwrapped message contract, so the Body object
 * becomes the single element of the SOAP body.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.SLViewer.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(IsWrapped = false)]
    public class GetProcessInstanceDataRequest
    {
        /// <summary>
        /// Written under this Name and Namespace; changing either changes the element the service
        /// receives.
        /// </summary>
        [MessageBodyMember(Name = "GetProcessInstanceData", Namespace = "http://tempuri.org/", Order = 0)]
        public GetProcessInstanceDataRequestBody Body;

        public GetProcessInstanceDataRequest()
        {
        }

        public GetProcessInstanceDataRequest(GetProcessInstanceDataRequestBody Body)
        {
            this.Body = Body;
        }
    }
}
