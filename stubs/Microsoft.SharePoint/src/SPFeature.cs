// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// A feature activated on its parent: a web application, site collection or web.
    /// </summary>
    public class SPFeature
    {
        public SPFeature(SPFeatureDefinition definition, object parent)
        {
            Definition = definition;
            Parent = parent;
            Properties = new SPFeaturePropertyCollection();
        }

        public SPFeaturePropertyCollection Properties { get; private set; }

        public SPFeatureDefinition Definition { get; private set; }

        public object Parent { get; private set; }
    }
}
