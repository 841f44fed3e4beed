// Stand-in for an application of an IIS site: its virtual path, application pool and virtual directories.
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class Application : ConfigurationElement
    {
        internal Application(XElement element) : base(element)
        {
        }

        public string Path => (string)Element.Attribute("path");

        public string ApplicationPoolName
        {
            get { return (string)Element.Attribute("applicationPool"); }
            set { Element.SetAttributeValue("applicationPool", value); }
        }

        public VirtualDirectoryCollection VirtualDirectories => new VirtualDirectoryCollection(Element);
    }
}
