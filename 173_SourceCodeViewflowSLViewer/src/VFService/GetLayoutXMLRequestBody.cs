/*
 * Carries the GetLayoutXML arguments; Order fixes their sequence on the wire as procInstID,
 * viewType, server, so moving the fields in the source alone changes nothing.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.SLViewer.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DataContract(Namespace = "http://tempuri.org/")]
    public class GetLayoutXMLRequestBody
    {
        /// <summary>
        /// Always written, even as 0, because EmitDefaultValue is not turned off.
        /// </summary>
        [DataMember(Order = 0)]
        public int procInstID;

        /// <summary>
        /// With EmitDefaultValue=false, a null string produces no element at all, and the same
        /// holds for server.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string viewType;

        [DataMember(EmitDefaultValue = false, Order = 2)]
        public string server;

        public GetLayoutXMLRequestBody()
        {
        }

        public GetLayoutXMLRequestBody(int procInstID, string viewType, string server)
        {
            this.procInstID = procInstID;
            this.viewType = viewType;
            this.server = server;
        }
    }
}
