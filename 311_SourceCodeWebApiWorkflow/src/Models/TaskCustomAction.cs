/*
 * A flag that puts a custom action into the batchable or non-batchable group.
 */
namespace SourceCode.Web.Api.Workflow.Models
{
    public class TaskCustomAction
    {
        public bool Batchable { get; set; }
    }
}
