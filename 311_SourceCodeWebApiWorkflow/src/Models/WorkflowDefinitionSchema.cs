/*
 * Schema provider with no properties of its own; it requests its example with include set to true.
 */
using SourceCode.Web.Api.Workflow.Discovery;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class WorkflowDefinitionSchema : SchemaProvider
    {
        public override object CreateExample()
            => GetSwaggerExample<WorkflowDefinitionSchema>(include: true);
    }
}
