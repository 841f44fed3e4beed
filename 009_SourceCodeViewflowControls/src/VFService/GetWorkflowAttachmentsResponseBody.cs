/*
 * Holds the reply's single GetWorkflowAttachmentsResult string. It is omitted from the message
 * when null, and the client puts it at index 0 of the Completed event's results.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.Controls.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DataContract(Namespace = "http://tempuri.org/")]
    public class GetWorkflowAttachmentsResponseBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string GetWorkflowAttachmentsResult;

        public GetWorkflowAttachmentsResponseBody()
        {
        }

        public GetWorkflowAttachmentsResponseBody(string GetWorkflowAttachmentsResult)
        {
            this.GetWorkflowAttachmentsResult = GetWorkflowAttachmentsResult;
        }
    }
}
