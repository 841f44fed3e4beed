/*
 * Pairs a boolean status with a message text to report the outcome of an operation.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
  public class ExecutionResult
  {
    public bool Status { get; set; }
    public string Message { get; set; }
  }
}
