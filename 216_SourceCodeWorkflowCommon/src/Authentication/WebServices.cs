namespace SourceCode.Workflow.Common.Authentication
{
    /// <summary>
    /// Sets up the SharePoint web service clients; ClientEventService keeps one beside the client
    /// event service it wraps.
    /// </summary>
    public class WebServices
    {
    }
}
