// Stand-in for the attributes of an IIS configuration element, by name or by position.
using System.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class ConfigurationAttributeCollection
    {
        private readonly ConfigurationElement _element;

        internal ConfigurationAttributeCollection(ConfigurationElement element)
        {
            _element = element;
        }

        public int Count => _element.Element.Attributes().Count();

        public ConfigurationAttribute this[string name] => new ConfigurationAttribute(_element, name);

        public ConfigurationAttribute this[int index] => this[_element.Element.Attributes().ElementAt(index).Name.LocalName];
    }
}
