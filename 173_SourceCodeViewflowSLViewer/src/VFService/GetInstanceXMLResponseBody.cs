/*
 * Holds the string the service returns for GetInstanceXML; WSViewFlowSoapClient takes it from Body
 * and reports it as Result.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.SLViewer.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DataContract(Namespace = "http://tempuri.org/")]
    public class GetInstanceXMLResponseBody
    {
        /// <summary>
        /// Stays null when the reply has no such element.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string GetInstanceXMLResult;

        public GetInstanceXMLResponseBody()
        {
        }

        public GetInstanceXMLResponseBody(string GetInstanceXMLResult)
        {
            this.GetInstanceXMLResult = GetInstanceXMLResult;
        }
    }
}
