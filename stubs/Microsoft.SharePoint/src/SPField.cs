// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// A column of a list.
    /// </summary>
    public class SPField
    {
        public SPField(string title, SPFieldType type, bool required)
        {
            Title = title;
            InternalName = title;
            Type = type;
            Required = required;
        }

        public string Title { get; set; }

        public string InternalName { get; private set; }

        public SPFieldType Type { get; set; }

        public bool Required { get; set; }
    }
}
