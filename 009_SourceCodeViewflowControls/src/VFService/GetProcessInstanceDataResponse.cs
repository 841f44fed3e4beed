/*
 * Message contract for the GetProcessInstanceData reply. With IsWrapped false, the SOAP body's
 * single GetProcessInstanceDataResponse element is read straight into Body, which the client
 * unpacks to get the result string.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.Controls.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(IsWrapped = false)]
    public class GetProcessInstanceDataResponse
    {
        [MessageBodyMember(Name = "GetProcessInstanceDataResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetProcessInstanceDataResponseBody Body;

        public GetProcessInstanceDataResponse()
        {
        }

        public GetProcessInstanceDataResponse(GetProcessInstanceDataResponseBody Body)
        {
            this.Body = Body;
        }
    }
}
