/*
 * Wraps the GetWorkflowAttachmentFileData arguments in an unwrapped message contract, which makes
 * Body the only element of the SOAP body.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.SLViewer.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(IsWrapped = false)]
    public class GetWorkflowAttachmentFileDataRequest
    {
        /// <summary>
        /// The element name and namespace given here are the ones the request body is serialized
        /// under.
        /// </summary>
        [MessageBodyMember(Name = "GetWorkflowAttachmentFileData", Namespace = "http://tempuri.org/", Order = 0)]
        public GetWorkflowAttachmentFileDataRequestBody Body;

        public GetWorkflowAttachmentFileDataRequest()
        {
        }

        public GetWorkflowAttachmentFileDataRequest(GetWorkflowAttachmentFileDataRequestBody Body)
        {
            this.Body = Body;
        }
    }
}
