/*
 * Holds the single string the service returns for GetWorkflowCommentsAndAttachments.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.SLViewer.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DataContract(Namespace = "http://tempuri.org/")]
    public class GetWorkflowCommentsAndAttachmentsResponseBody
    {
        /// <summary>
        /// Stays null when the reply lacks this element; a null value is also left out when the
        /// body is written.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string GetWorkflowCommentsAndAttachmentsResult;

        public GetWorkflowCommentsAndAttachmentsResponseBody()
        {
        }

        public GetWorkflowCommentsAndAttachmentsResponseBody(string GetWorkflowCommentsAndAttachmentsResult)
        {
            this.GetWorkflowCommentsAndAttachmentsResult = GetWorkflowCommentsAndAttachmentsResult;
        }
    }
}
