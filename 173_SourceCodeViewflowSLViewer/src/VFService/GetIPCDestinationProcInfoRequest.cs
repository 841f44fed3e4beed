/*
 * Message contract for the GetIPCDestinationProcInfo request; with IsWrapped false, Body alone
 * fills the SOAP body, under the element name and namespace set on its attribute.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.SLViewer.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(IsWrapped = false)]
    public class GetIPCDestinationProcInfoRequest
    {
        [MessageBodyMember(Name = "GetIPCDestinationProcInfo", Namespace = "http://tempuri.org/", Order = 0)]
        public GetIPCDestinationProcInfoRequestBody Body;

        public GetIPCDestinationProcInfoRequest()
        {
        }

        public GetIPCDestinationProcInfoRequest(GetIPCDestinationProcInfoRequestBody Body)
        {
            this.Body = Body;
        }
    }
}
