// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// A named value of an activated feature.
    /// </summary>
    public class SPFeatureProperty
    {
        public SPFeatureProperty(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; set; }
    }
}
