// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// A list template.
    /// </summary>
    public class SPListTemplate
    {
        public SPListTemplate(string name, SPListTemplateType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; private set; }

        public SPListTemplateType Type { get; private set; }
    }
}
