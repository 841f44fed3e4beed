/*
 * Carries procInstID and server for GetWorkflowComments, in that element order. The integer is
 * written even when it is 0, and a null server is dropped from the message by EmitDefaultValue
 * false.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.Controls.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DataContract(Namespace = "http://tempuri.org/")]
    public class GetWorkflowCommentsRequestBody
    {
        [DataMember(Order = 0)]
        public int procInstID;

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string server;

        public GetWorkflowCommentsRequestBody()
        {
        }

        public GetWorkflowCommentsRequestBody(int procInstID, string server)
        {
            this.procInstID = procInstID;
            this.server = server;
        }
    }
}
