// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// A site template.
    /// </summary>
    public class SPWebTemplate
    {
        public SPWebTemplate(string name, string title)
        {
            Name = name;
            Title = title;
        }

        public string Name { get; private set; }

        public string Title { get; private set; }

        public int ID { get; set; }

        public string Description { get; set; }

        public bool IsHidden { get; set; }
    }
}
