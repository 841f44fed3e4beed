/*
 * Takes the GetWorkflowCommentsAndAttachments reply as an unwrapped message contract, so its
 * single body member stands for the content of the reply body.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.SLViewer.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(IsWrapped = false)]
    public class GetWorkflowCommentsAndAttachmentsResponse
    {
        /// <summary>
        /// Read under this Name, the operation name with Response appended, in this Namespace.
        /// </summary>
        [MessageBodyMember(Name = "GetWorkflowCommentsAndAttachmentsResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetWorkflowCommentsAndAttachmentsResponseBody Body;

        public GetWorkflowCommentsAndAttachmentsResponse()
        {
        }

        public GetWorkflowCommentsAndAttachmentsResponse(GetWorkflowCommentsAndAttachmentsResponseBody Body)
        {
            this.Body = Body;
        }
    }
}
