// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// A field value submitted with a file to a records center.
    /// </summary>
    public class RecordsRepositoryProperty
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Type { get; set; }

        public string Value { get; set; }
    }
}
