/*
 * Turns a workflow comment into a JSON-ready object. The wrapped comment is hidden from
 * serialization, and its fields are flattened into eight named, ordered JSON properties that read
 * through to the inner comment.
 */
using Newtonsoft.Json;
using SourceCode.Workflow.Client;
using System;

namespace SourceCode.Web.Api.Workflow.Wrappers
{
    public class WorkflowCommentWrapper : IWorkflowComment
    {
        /// <summary>
        /// Without JsonIgnore, Newtonsoft would also try to serialize the inner comment and repeat
        /// every field under a nested object.
        /// </summary>
        [JsonIgnore]
        internal IWorkflowComment WorkflowComment { get; set; }

        public WorkflowCommentWrapper(IWorkflowComment workflowComment)
        {
            WorkflowComment = workflowComment;
        }

        /// <summary>
        /// Order sets the output sequence: message is written first and procInstId last (Order 1 to
        /// 8), whatever the declaration order is.
        /// </summary>
        [JsonProperty(PropertyName = "message", Order = 1)]
        public string Message { get => WorkflowComment.Message; }

        [JsonProperty(PropertyName = "parentId", Order = 2)]
        public int ParentId { get => WorkflowComment.ParentId; }

        [JsonProperty(PropertyName = "createdDate", Order = 3)]
        public DateTime CreatedDate { get => WorkflowComment.CreatedDate; }

        [JsonProperty(PropertyName = "createdBy", Order = 4)]
        public string CreatedBy { get => WorkflowComment.CreatedBy; }

        [JsonProperty(PropertyName = "fqn", Order = 5)]
        public string FQN { get => WorkflowComment.FQN; }

        [JsonProperty(PropertyName = "id", Order = 6)]
        public int Id { get => WorkflowComment.Id; }

        [JsonProperty(PropertyName = "actInstDestId", Order = 7)]
        public int ActInstDestId { get => WorkflowComment.ActInstDestId; }

        [JsonProperty(PropertyName = "procInstId", Order = 8)]
        public int ProcInstId { get => WorkflowComment.ProcInstId; }
    }
}
