/*
 * Unwraps the SOAP reply of GetLayoutXML into its response body.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.Controls.VFService
{
    /// <summary>
    /// The message is unwrapped, so the GetLayoutXMLResponse element is read directly from the SOAP
    /// body.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(IsWrapped = false)]
    public class GetLayoutXMLResponse
    {
        [MessageBodyMember(Name = "GetLayoutXMLResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetLayoutXMLResponseBody Body;

        /// <summary>
        /// Body stays null until it is assigned.
        /// </summary>
        public GetLayoutXMLResponse()
        {
        }

        public GetLayoutXMLResponse(GetLayoutXMLResponseBody Body)
        {
            this.Body = Body;
        }
    }
}
