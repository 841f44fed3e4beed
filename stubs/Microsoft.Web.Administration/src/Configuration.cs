// Stand-in for a configuration file of IIS: its sections, found by path and by the location they apply to.
using System;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class Configuration
    {
        private readonly XElement _root;
        private readonly string _locationPath;

        internal Configuration(XElement root) : this(root, null)
        {
        }

        /// <summary>
        /// The configuration of a site or application: its sections stand under the location of that path.
        /// </summary>
        internal Configuration(XElement root, string locationPath)
        {
            _root = root;
            _locationPath = locationPath;
        }

        public SectionGroup RootSectionGroup => new SectionGroup(_root);

        /// <summary>
        /// A section of this configuration's own location, or of the root when it has none.
        /// </summary>
        public ConfigurationSection GetSection(string sectionPath)
        {
            if (_locationPath != null)
                return GetSection(sectionPath, _locationPath);

            return new ConfigurationSection(Walk(_root, sectionPath));
        }

        /// <summary>
        /// A section bound to an instance of the typed section class asked for.
        /// </summary>
        public ConfigurationSection GetSection(string sectionPath, Type type)
        {
            var section = (ConfigurationSection)Activator.CreateInstance(type, true);
            section.Element = GetSection(sectionPath).Element;
            return section;
        }

        private static XElement Walk(XElement element, string sectionPath)
        {
            foreach (var name in sectionPath.Split('/'))
            {
                var child = element.Element(name);
                if (child == null)
                    element.Add(child = new XElement(name));
                element = child;
            }
            return element;
        }

        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            var location = _root.Elements("location").FirstOrDefault(l => (string)l.Attribute("path") == locationPath);
            if (location == null)
                _root.Add(location = new XElement("location", new XAttribute("path", locationPath)));

            return new ConfigurationSection(Walk(location, sectionPath));
        }
    }
}
