/*
 * Wraps the GetWorkflowCommentsAndAttachments arguments so that Body, being unwrapped, is the only
 * element inside the SOAP body.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.SLViewer.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(IsWrapped = false)]
    public class GetWorkflowCommentsAndAttachmentsRequest
    {
        /// <summary>
        /// Body is serialized under this Name and Namespace, which the request element on the wire
        /// then carries.
        /// </summary>
        [MessageBodyMember(Name = "GetWorkflowCommentsAndAttachments", Namespace = "http://tempuri.org/", Order = 0)]
        public GetWorkflowCommentsAndAttachmentsRequestBody Body;

        public GetWorkflowCommentsAndAttachmentsRequest()
        {
        }

        public GetWorkflowCommentsAndAttachmentsRequest(GetWorkflowCommentsAndAttachmentsRequestBody Body)
        {
            this.Body = Body;
        }
    }
}
