/*
 * Message contract for the GetWorkflowComments request. It is not wrapped, so Body is serialized
 * as the lone SOAP body element GetWorkflowComments, in the namespace its attribute gives.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.Controls.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(IsWrapped = false)]
    public class GetWorkflowCommentsRequest
    {
        [MessageBodyMember(Name = "GetWorkflowComments", Namespace = "http://tempuri.org/", Order = 0)]
        public GetWorkflowCommentsRequestBody Body;

        public GetWorkflowCommentsRequest()
        {
        }

        public GetWorkflowCommentsRequest(GetWorkflowCommentsRequestBody Body)
        {
            this.Body = Body;
        }
    }
}
