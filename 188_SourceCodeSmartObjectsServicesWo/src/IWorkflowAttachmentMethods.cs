using System;
using System.Collections.Generic;
using SourceCode.Workflow.Client;
using SourceCode.Xml;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK;

namespace SourceCode.SmartObjects.Services.Workflow
{
    /// <summary>
    /// Interface for Add, Get attachment methods.
    /// </summary>
    public interface IWorkflowAttachmentMethods
    {
        /// <summary>
        /// Add Attachment to the process for the corelated activity event or subprocess.
        /// </summary>
        IWorkflowAttachment AddAttachment(Int32 piid, string fileName, byte[] content);

        /// <summary>
        /// Gets the list of attachments for the PIID or a specific attachment using ID or other method attributes.
        /// </summary>
        /// <param name="piid">Process Instance ID of the level to get the attachment for.</param>
        /// <param name="id">Attachment ID</param>
        /// <param name="fileName">Filename of the attachment</param> 
        /// <param name="createdDate">Attachment created date</param>
        /// <param name="createdBy">FQN of the user that created the attachment</param>
        /// <param name="getFile">Wheter or not we should retrieve the file content of the attachment.</param>
        /// <param name="fqn">Fully qualified name the process (Processname.activityname)</param>
        IEnumerable<IWorkflowAttachment> GetAttachmentList(Int32 piid, Int32 id, string fileName, DateTime createdDate, string fqn, string createdBy, Boolean getFile);

        /// <summary>
        /// Gets the attachment specified by ID in the argument.
        /// </summary>
        IWorkflowAttachment GetAttachment(Int32 id, Boolean getFile);

        /// <summary>
        /// Execute the method on the Process Instance.
        /// </summary>
        void Execute(ServiceAssemblyBase broker, ICachedIdentity cachedIdentity, String methodName);
    }
}
