/*
 * Holds the reply of GetWorkflowAttachmentFileData, which the service returns as a single string.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.SLViewer.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DataContract(Namespace = "http://tempuri.org/")]
    public class GetWorkflowAttachmentFileDataResponseBody
    {
        /// <summary>
        /// Null when the reply omits the element; when this body is written, a null value is
        /// omitted in turn.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string GetWorkflowAttachmentFileDataResult;

        public GetWorkflowAttachmentFileDataResponseBody()
        {
        }

        public GetWorkflowAttachmentFileDataResponseBody(string GetWorkflowAttachmentFileDataResult)
        {
            this.GetWorkflowAttachmentFileDataResult = GetWorkflowAttachmentFileDataResult;
        }
    }
}
