/*
 * Swagger schema provider with no members of its own, whose example is built with justValidJson
 * set to true.
 */
using Newtonsoft.Json;
using SourceCode.Web.Api.Workflow.Discovery;
using SourceCode.Web.Api.Workflow.Interfaces;

namespace SourceCode.Web.Api.Workflow.Models
{
  public class WorkflowDefinitionSchema : SchemaProvider
  {
    public override object CreateExample() { return GetSwaggerExample<WorkflowDefinitionSchema>(justValidJson: true); }
  }
}
