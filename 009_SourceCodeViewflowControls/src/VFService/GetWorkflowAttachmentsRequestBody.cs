/*
 * Holds the two GetWorkflowAttachments arguments in wire order, procInstID then server. procInstID
 * is always serialized, while a null server is left out because EmitDefaultValue is false.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.Controls.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DataContract(Namespace = "http://tempuri.org/")]
    public class GetWorkflowAttachmentsRequestBody
    {
        [DataMember(Order = 0)]
        public int procInstID;

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string server;

        public GetWorkflowAttachmentsRequestBody()
        {
        }

        public GetWorkflowAttachmentsRequestBody(int procInstID, string server)
        {
            this.procInstID = procInstID;
            this.server = server;
        }
    }
}
