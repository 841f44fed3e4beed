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

        /// <summary>
        /// The configuration of the application's location: the site's name followed by its path.
        /// </summary>
        public Configuration GetWebConfiguration()
        {
            return new Configuration(Element.Document.Root, (string)Element.Parent.Attribute("name") + Path.TrimEnd('/'));
        }

        public VirtualDirectoryCollection VirtualDirectories => new VirtualDirectoryCollection(Element);
    }
}
