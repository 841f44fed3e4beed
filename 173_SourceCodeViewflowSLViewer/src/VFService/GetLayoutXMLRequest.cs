/*
 * Message contract for the GetLayoutXML request, unwrapped so the body member alone forms the SOAP
 * body.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.SLViewer.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(IsWrapped = false)]
    public class GetLayoutXMLRequest
    {
        /// <summary>
        /// Body is written as an element with this Name in this Namespace.
        /// </summary>
        [MessageBodyMember(Name = "GetLayoutXML", Namespace = "http://tempuri.org/", Order = 0)]
        public GetLayoutXMLRequestBody Body;

        public GetLayoutXMLRequest()
        {
        }

        public GetLayoutXMLRequest(GetLayoutXMLRequestBody Body)
        {
            this.Body = Body;
        }
    }
}
