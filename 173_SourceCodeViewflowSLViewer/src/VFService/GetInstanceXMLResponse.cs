/*
 * Receives the GetInstanceXML reply as an unwrapped message contract whose one body member is the
 * response body.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.SLViewer.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(IsWrapped = false)]
    public class GetInstanceXMLResponse
    {
        /// <summary>
        /// The reply's body element is read under this Name and Namespace.
        /// </summary>
        [MessageBodyMember(Name = "GetInstanceXMLResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetInstanceXMLResponseBody Body;

        public GetInstanceXMLResponse()
        {
        }

        public GetInstanceXMLResponse(GetInstanceXMLResponseBody Body)
        {
            this.Body = Body;
        }
    }
}
