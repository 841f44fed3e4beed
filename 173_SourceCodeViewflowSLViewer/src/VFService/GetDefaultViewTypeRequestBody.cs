/*
 * Data contract with the GetDefaultViewType arguments, the process instance ID and the server, in
 * the Order given; a null server is left out of the message.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.SLViewer.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DataContract(Namespace = "http://tempuri.org/")]
    public class GetDefaultViewTypeRequestBody
    {
        [DataMember(Order = 0)]
        public int procInstID;

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string server;

        public GetDefaultViewTypeRequestBody()
        {
        }

        public GetDefaultViewTypeRequestBody(int procInstID, string server)
        {
            this.procInstID = procInstID;
            this.server = server;
        }
    }
}
