// Stand-in for a section of IIS configuration.
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class ConfigurationSection : ConfigurationElement
    {
        internal ConfigurationSection(XElement element) : base(element)
        {
        }
    }
}
