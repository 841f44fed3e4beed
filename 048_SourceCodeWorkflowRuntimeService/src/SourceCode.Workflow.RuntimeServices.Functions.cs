namespace SourceCode.Workflow.RuntimeServices.Functions
{
}
