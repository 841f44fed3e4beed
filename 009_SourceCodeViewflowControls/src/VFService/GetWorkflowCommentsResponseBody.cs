/*
 * Carries the reply's GetWorkflowCommentsResult string, which the client hands on as the event's
 * result. A null value is not written, and a missing element leaves the field null.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.Controls.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DataContract(Namespace = "http://tempuri.org/")]
    public class GetWorkflowCommentsResponseBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string GetWorkflowCommentsResult;

        public GetWorkflowCommentsResponseBody()
        {
        }

        public GetWorkflowCommentsResponseBody(string GetWorkflowCommentsResult)
        {
            this.GetWorkflowCommentsResult = GetWorkflowCommentsResult;
        }
    }
}
