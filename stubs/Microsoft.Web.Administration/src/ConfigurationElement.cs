// Stand-in for an element of IIS configuration: its attributes, read and set by name.
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public class ConfigurationElement
    {
        internal ConfigurationElement(XElement element)
        {
            Element = element;
        }

        internal XElement Element { get; set; }

        public object this[string attributeName]
        {
            get { return GetAttributeValue(attributeName); }
            set { SetAttributeValue(attributeName, value); }
        }

        public ConfigurationAttribute GetAttribute(string attributeName)
        {
            return new ConfigurationAttribute(this, attributeName);
        }

        public object GetAttributeValue(string attributeName)
        {
            return (string)Element.Attribute(attributeName);
        }

        public void SetAttributeValue(string attributeName, object value)
        {
            Element.SetAttributeValue(attributeName, value);
        }

        internal XElement Child(string name)
        {
            var child = Element.Element(name);
            if (child == null)
                Element.Add(child = new XElement(name));
            return child;
        }
    }
}
