// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// SharePoint's own localized strings. Their texts ship with SharePoint, so a string is given
    /// by its name, followed by its arguments.
    /// </summary>
    public static class SPResource
    {
        public static string GetString(string name, params object[] values)
        {
            return values == null || values.Length == 0 ? name : name + ": " + string.Join(", ", values);
        }
    }
}
