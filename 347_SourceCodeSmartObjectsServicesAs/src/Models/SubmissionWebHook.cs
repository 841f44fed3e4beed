namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    /// <summary>
    /// A web hook a submission notifies; the connector sends none of its own.
    /// </summary>
    public class SubmissionWebHook
    {
    }
}
