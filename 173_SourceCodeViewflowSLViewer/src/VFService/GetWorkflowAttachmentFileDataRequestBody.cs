/*
 * Carries the GetWorkflowAttachmentFileData arguments, attachmentID then server, in the order
 * their Order values fix.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.SLViewer.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DataContract(Namespace = "http://tempuri.org/")]
    public class GetWorkflowAttachmentFileDataRequestBody
    {
        /// <summary>
        /// An int that is always serialized, 0 included, because EmitDefaultValue keeps its default
        /// of true.
        /// </summary>
        [DataMember(Order = 0)]
        public int attachmentID;

        /// <summary>
        /// A null server yields no element in the request.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string server;

        public GetWorkflowAttachmentFileDataRequestBody()
        {
        }

        public GetWorkflowAttachmentFileDataRequestBody(int attachmentID, string server)
        {
            this.attachmentID = attachmentID;
            this.server = server;
        }
    }
}
