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
    /// Interface for Add, Get, List comment methods
    /// </summary>
    public interface IWorkflowCommentMethods
    {
        /// <summary>
        /// Add's a comment to the current user on the current process
        /// </summary>
        /// <param name="piid">Process Instance ID to add the comment to, 0 for current</param>
        /// <param name="message">Comment to add</param>
        /// <returns>Returns the new comment</returns>
        IWorkflowComment AddComment(Int32 piid, string message);

        /// <summary>
        /// Lists all comments for the specified process instance with the specified id, fqn, createdby, comments, createddate and optional queryemail
        /// </summary>
        /// <param name="piid">Process Instance ID</param>
        /// <param name="id">Comment ID</param>
        /// <param name="fqn">The fully qualified name (processname.activityname)</param>
        /// <param name="createdBy">User commented on</param>
        /// <param name="comment">The comment</param>
        /// <param name="createdDate">User commented on</param>
        /// <returns>A list of commentobjects</returns>
        IEnumerable<IWorkflowComment> GetWorkflowCommentList(Int32 piid, Int32 id, string fqn, string createdBy, string comment, DateTime createdDate);

        /// <summary>
        /// Replys on a comment 
        /// </summary>
        /// <param name="replyOnId">Comment ID to reply on</param>
        /// <param name="message">The reply message</param>
        /// <param name="fqn">The fully qualified name (processname.activityname)</param>
        /// <param name="createdBy">User commented on</param>
        IWorkflowComment ReplyComment(Int32 replyOnId, string message, string fqn, string createdBy);

        /// <summary>
        /// Executes the methodname speficied on process instance.
        /// </summary>
        /// <param name="broker">The service Asasembly to write log to</param>
        /// <param name="cachedIdentity">Cached identity to apply to the call</param>
        /// <param name="methodName">The workflow method name to execute</param>
        void Execute(ServiceAssemblyBase broker, ICachedIdentity cachedIdentity, String methodName);
    }
}
