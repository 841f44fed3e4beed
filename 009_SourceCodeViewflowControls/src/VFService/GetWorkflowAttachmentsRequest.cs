/*
 * Message contract for the GetWorkflowAttachments request. IsWrapped false means no extra wrapper
 * is added, so Body itself becomes the SOAP body element GetWorkflowAttachments, in the namespace
 * named in its attribute.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.Controls.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(IsWrapped = false)]
    public class GetWorkflowAttachmentsRequest
    {
        [MessageBodyMember(Name = "GetWorkflowAttachments", Namespace = "http://tempuri.org/", Order = 0)]
        public GetWorkflowAttachmentsRequestBody Body;

        public GetWorkflowAttachmentsRequest()
        {
        }

        public GetWorkflowAttachmentsRequest(GetWorkflowAttachmentsRequestBody Body)
        {
            this.Body = Body;
        }
    }
}
