/*
 * Message contract for the GetWorkflowComments reply. Because IsWrapped is false, the SOAP body's
 * GetWorkflowCommentsResponse element is read directly into Body.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.Controls.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(IsWrapped = false)]
    public class GetWorkflowCommentsResponse
    {
        [MessageBodyMember(Name = "GetWorkflowCommentsResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetWorkflowCommentsResponseBody Body;

        public GetWorkflowCommentsResponse()
        {
        }

        public GetWorkflowCommentsResponse(GetWorkflowCommentsResponseBody Body)
        {
            this.Body = Body;
        }
    }
}
