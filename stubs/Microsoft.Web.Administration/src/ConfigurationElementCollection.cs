// Stand-in for a collection element of IIS configuration: its child elements, each with its tag name.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class ConfigurationElementCollection : ConfigurationElement, IEnumerable<ConfigurationElement>
    {
        internal ConfigurationElementCollection(XElement element) : base(element)
        {
        }

        /// <summary>
        /// Every child element counts here, &lt;clear/&gt; and &lt;remove&gt; too; IIS counts only
        /// the entries they leave.
        /// </summary>
        public int Count => Element.Elements().Count();

        public ConfigurationElement this[int index] => new ConfigurationElement(Element.Elements().ElementAt(index));

        /// <summary>
        /// Any tag name is accepted here; IIS rejects one its schema does not allow.
        /// </summary>
        public ConfigurationElement CreateElement(string elementTagName)
        {
            return new ConfigurationElement(new XElement(elementTagName));
        }

        public ConfigurationElement CreateElement()
        {
            return CreateElement("add");
        }

        public ConfigurationElement Add(ConfigurationElement element)
        {
            Element.Add(element.Element);
            return element;
        }

        public void AddAt(int index, ConfigurationElement element)
        {
            var children = Element.Elements().ToList();
            if (index < children.Count)
                children[index].AddBeforeSelf(element.Element);
            else
                Element.Add(element.Element);
        }

        public void Remove(ConfigurationElement element)
        {
            element.Element.Remove();
        }

        public void RemoveAt(int index)
        {
            Element.Elements().ElementAt(index).Remove();
        }

        public void Clear()
        {
            Element.RemoveNodes();
        }

        public IEnumerator<ConfigurationElement> GetEnumerator()
        {
            return Element.Elements().Select(e => new ConfigurationElement(e)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
