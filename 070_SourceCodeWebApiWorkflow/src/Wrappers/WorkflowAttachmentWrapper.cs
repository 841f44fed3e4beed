/*
 * Wraps another IWorkflowAttachment and passes its file metadata, its instance IDs and GetFile
 * through to it. No values are cached, so every read goes to the inner object.
 */
using SourceCode.Workflow.Client;
using System;
using System.IO;

namespace SourceCode.Web.Api.Workflow.Wrappers
{
    public class WorkflowAttachmentWrapper : IWorkflowAttachment
    {
        /// <summary>
        /// The wrapped value is typed as the interface, so any IWorkflowAttachment implementation
        /// can be wrapped, another wrapper included.
        /// </summary>
        internal IWorkflowAttachment WorkflowAttachment { get; set; }

        public WorkflowAttachmentWrapper(IWorkflowAttachment workflowAttachment)
        {
            WorkflowAttachment = workflowAttachment;
        }

        public int FileSize => WorkflowAttachment.FileSize;
        public string FileName => WorkflowAttachment.FileName;
        public int ParentId => WorkflowAttachment.ParentId;
        public DateTime CreatedDate => WorkflowAttachment.CreatedDate;
        public string CreatedBy => WorkflowAttachment.CreatedBy;
        public string FQN => WorkflowAttachment.FQN;
        public int Id => WorkflowAttachment.Id;
        public int ActInstDestId => WorkflowAttachment.ActInstDestId;
        public int ProcInstId => WorkflowAttachment.ProcInstId;
        /// <summary>
        /// The explicit IAttachment member returns the same value as the public FileSize, so both
        /// views of the object agree.
        /// </summary>
        int IAttachment.FileSize => FileSize;

        /// <summary>
        /// Returns whatever stream the inner attachment provides; disposing it is left to the
        /// caller.
        /// </summary>
        public Stream GetFile()
        {
            return WorkflowAttachment.GetFile();
        }
    }
}
