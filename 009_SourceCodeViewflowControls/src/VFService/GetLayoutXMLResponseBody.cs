/*
 * Holds the string answer of GetLayoutXML as read from the reply.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.Controls.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DataContract(Namespace = "http://tempuri.org/")]
    public class GetLayoutXMLResponseBody
    {
        /// <summary>
        /// A null result is not written, and a missing element leaves the field null.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string GetLayoutXMLResult;

        public GetLayoutXMLResponseBody()
        {
        }

        public GetLayoutXMLResponseBody(string GetLayoutXMLResult)
        {
            this.GetLayoutXMLResult = GetLayoutXMLResult;
        }
    }
}
