/*
 * Message contract for the GetDefaultViewType reply; with IsWrapped false, Body alone is read from
 * the SOAP body under the element name set on its attribute.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.SLViewer.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(IsWrapped = false)]
    public class GetDefaultViewTypeResponse
    {
        [MessageBodyMember(Name = "GetDefaultViewTypeResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetDefaultViewTypeResponseBody Body;

        public GetDefaultViewTypeResponse()
        {
        }

        public GetDefaultViewTypeResponse(GetDefaultViewTypeResponseBody Body)
        {
            this.Body = Body;
        }
    }
}
