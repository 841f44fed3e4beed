// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The properties of an activated feature, by name; a missing name gives null.
    /// </summary>
    public class SPFeaturePropertyCollection
    {
        readonly Dictionary<string, SPFeatureProperty> _properties = new Dictionary<string, SPFeatureProperty>();

        internal SPFeaturePropertyCollection()
        {
        }

        public SPFeatureProperty this[string name]
        {
            get
            {
                SPFeatureProperty property;
                return _properties.TryGetValue(name, out property) ? property : null;
            }
        }

        public void Add(SPFeatureProperty property)
        {
            _properties[property.Name] = property;
        }
    }
}
