/*
 * Message contract for the GetActivityInstanceData reply; with IsWrapped false, Body alone is read
 * from the SOAP body under the element name set on its attribute.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.SLViewer.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(IsWrapped = false)]
    public class GetActivityInstanceDataResponse
    {
        [MessageBodyMember(Name = "GetActivityInstanceDataResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetActivityInstanceDataResponseBody Body;

        public GetActivityInstanceDataResponse()
        {
        }

        public GetActivityInstanceDataResponse(GetActivityInstanceDataResponseBody Body)
        {
            this.Body = Body;
        }
    }
}
