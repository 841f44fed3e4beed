// Stand-in for an element of IIS configuration: its attributes, read and set by name.
using System;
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
            // Any name is accepted here; IIS throws for an attribute its schema lacks.
            return new ConfigurationAttribute(this, attributeName);
        }

        public object GetAttributeValue(string attributeName)
        {
            // Always a string here, or null when unset; IIS returns the value typed by its schema,
            // and the schema default when unset.
            return (string)Element.Attribute(attributeName);
        }

        public void SetAttributeValue(string attributeName, object value)
        {
            Element.SetAttributeValue(attributeName, value);
        }

        public string ElementTagName => Element.Name.LocalName;

        public ConfigurationAttributeCollection Attributes => new ConfigurationAttributeCollection(this);

        /// <summary>
        /// The element's own child elements as a collection.
        /// </summary>
        public ConfigurationElementCollection GetCollection()
        {
            return new ConfigurationElementCollection(Element);
        }

        public ConfigurationElementCollection GetCollection(string collectionName)
        {
            return new ConfigurationElementCollection(Child(collectionName));
        }

        public ConfigurationElement GetChildElement(string elementName)
        {
            return new ConfigurationElement(Child(elementName));
        }

        internal TimeSpan GetTimeSpan(string attributeName, TimeSpan defaultValue)
        {
            var value = (string)Element.Attribute(attributeName);
            return value == null ? defaultValue : TimeSpan.Parse(value);
        }

        internal bool GetBoolean(string attributeName, bool defaultValue)
        {
            var value = (string)Element.Attribute(attributeName);
            return value == null ? defaultValue : bool.Parse(value);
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
