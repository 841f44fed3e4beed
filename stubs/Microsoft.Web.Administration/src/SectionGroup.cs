// Stand-in for the group of section declarations at the root of an IIS configuration file.
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class SectionGroup
    {
        private readonly XElement _root;

        internal SectionGroup(XElement root)
        {
            _root = root;
        }

        public string Name => _root.Name.LocalName;
    }
}
