// Stand-in for the settings an IIS site gives the applications added to it.
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class ApplicationDefaults : ConfigurationElement
    {
        internal ApplicationDefaults(XElement element) : base(element)
        {
        }

        public string ApplicationPoolName
        {
            get { return (string)Element.Attribute("applicationPool"); }
            set { Element.SetAttributeValue("applicationPool", value); }
        }
    }
}
