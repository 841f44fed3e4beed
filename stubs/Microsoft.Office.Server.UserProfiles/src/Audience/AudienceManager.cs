// Stand-in for SharePoint Server's user profile service (see the project file): only the members
// the SharePoint web services call.
namespace Microsoft.Office.Server.Audience
{
    /// <summary>
    /// The audiences of the shared services; the web services name its namespace and call none of
    /// its members, so it holds none.
    /// </summary>
    public class AudienceManager
    {
    }
}
