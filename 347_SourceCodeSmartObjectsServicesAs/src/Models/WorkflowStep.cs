namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    /// <summary>
    /// A step of a submission's signing workflow; the connector sends none of its own.
    /// </summary>
    public class WorkflowStep
    {
    }
}
