// Stand-in for a virtual directory of an IIS application: its path and the folder it serves.
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class VirtualDirectory : ConfigurationElement
    {
        internal VirtualDirectory(XElement element) : base(element)
        {
        }

        public string Path => (string)Element.Attribute("path");

        public string PhysicalPath
        {
            get { return (string)Element.Attribute("physicalPath"); }
            set { Element.SetAttributeValue("physicalPath", value); }
        }
    }
}
