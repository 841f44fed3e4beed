/*
 * Message contract for the GetWorkflowAttachments reply. The unwrapped SOAP body element
 * GetWorkflowAttachmentsResponse deserializes into Body, from which the client's end delegate
 * takes the result string.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.Controls.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(IsWrapped = false)]
    public class GetWorkflowAttachmentsResponse
    {
        [MessageBodyMember(Name = "GetWorkflowAttachmentsResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetWorkflowAttachmentsResponseBody Body;

        public GetWorkflowAttachmentsResponse()
        {
        }

        public GetWorkflowAttachmentsResponse(GetWorkflowAttachmentsResponseBody Body)
        {
            this.Body = Body;
        }
    }
}
