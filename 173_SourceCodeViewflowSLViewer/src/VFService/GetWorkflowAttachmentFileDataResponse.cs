/*
 * Takes the GetWorkflowAttachmentFileData reply as an unwrapped message contract, so Body maps
 * directly onto the single element of the reply body.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.SLViewer.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(IsWrapped = false)]
    public class GetWorkflowAttachmentFileDataResponse
    {
        /// <summary>
        /// Matched under this Name and Namespace when the reply is read into Body.
        /// </summary>
        [MessageBodyMember(Name = "GetWorkflowAttachmentFileDataResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetWorkflowAttachmentFileDataResponseBody Body;

        public GetWorkflowAttachmentFileDataResponse()
        {
        }

        public GetWorkflowAttachmentFileDataResponse(GetWorkflowAttachmentFileDataResponseBody Body)
        {
            this.Body = Body;
        }
    }
}
