/*
 * Wraps the GetInstanceXML arguments as an unwrapped message contract, so the body object itself
 * is the only element inside the SOAP body.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.SLViewer.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(IsWrapped = false)]
    public class GetInstanceXMLRequest
    {
        /// <summary>
        /// The body element is written under this Name and Namespace.
        /// </summary>
        [MessageBodyMember(Name = "GetInstanceXML", Namespace = "http://tempuri.org/", Order = 0)]
        public GetInstanceXMLRequestBody Body;

        public GetInstanceXMLRequest()
        {
        }

        public GetInstanceXMLRequest(GetInstanceXMLRequestBody Body)
        {
            this.Body = Body;
        }
    }
}
