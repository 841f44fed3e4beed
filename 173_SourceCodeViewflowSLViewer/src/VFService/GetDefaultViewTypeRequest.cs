/*
 * Message contract for the GetDefaultViewType request; with IsWrapped false, Body alone fills the
 * SOAP body under the element name set on its attribute.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.SLViewer.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(IsWrapped = false)]
    public class GetDefaultViewTypeRequest
    {
        [MessageBodyMember(Name = "GetDefaultViewType", Namespace = "http://tempuri.org/", Order = 0)]
        public GetDefaultViewTypeRequestBody Body;

        public GetDefaultViewTypeRequest()
        {
        }

        public GetDefaultViewTypeRequest(GetDefaultViewTypeRequestBody Body)
        {
            this.Body = Body;
        }
    }
}
