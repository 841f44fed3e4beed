/*
 * Pairs a service's authentication block with a set of named setting values and round-trips both
 * through a serviceconfig element. ReadXml consumes the whole element from the reader and parses
 * it as a document. It hands the serviceauthentication child to ServiceAuthentication.ReadXml and
 * collects every key element into the Settings dictionary. WriteXml writes the same shape back,
 * with the keys nested under a settings element. Dictionary lookups go through
 * ServiceConfigurationKey equality, which compares names only.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace SourceCode.Runtime.Services.SmartObjects
{
    internal class ServiceConfiguration : ContainerXmlTextSerializable, IServiceConfiguration
    {
        private ServiceAuthentication _serviceAuthentication = new ServiceAuthentication();
        private Dictionary<IServiceConfigurationKey, string> _settings = new Dictionary<IServiceConfigurationKey, string>();

   
        public ServiceConfiguration()
        {
        }

        public IServiceAuthentication ServiceAuthentication
        {
            get
            {
                return _serviceAuthentication;
            }
        }

        public Dictionary<IServiceConfigurationKey, string> Settings
        {
            get
            {
                return _settings;
            }
        }

        public override void ReadXml(XmlTextReader reader)
        {
            // ReadOuterXml reads the current element with all its children and moves the reader
            // past its end tag, so the caller's reader is left after serviceconfig.
            XDocument doc = XDocument.Parse(reader.ReadOuterXml());
            if(doc == null)
            {
                return;
            }

            var serviceConfigElement = doc.Element("serviceconfig");
            if(serviceConfigElement == null)
            {
                return;
            }

            _serviceAuthentication.ReadXml(serviceConfigElement.Element("serviceauthentication"));
            // Descendants finds key elements at any depth, so the keys that WriteXml nests under
            // settings are found without naming that element.
            var keyElements = serviceConfigElement.Descendants("key");
            if(keyElements == null)
            {
                return;
            }

            foreach (var keyElement in keyElements)
            {
                // Each key must carry both a name and an isrequired attribute. When either is
                // missing, .Value is read from null and the read throws.
                var keyName = keyElement.Attribute("name").Value;
                var isRequired = bool.Parse(keyElement.Attribute("isrequired").Value);
                var iServiceConfigurationKey = new ServiceConfigurationKey(keyName, isRequired);
                var keyValue = string.Empty;
                if (keyElement.FirstNode != null)
                {
                    // Only the first child node is kept. ToString returns an element as markup and
                    // text as escaped text, e.g. <key name="a" isrequired="true"><x/></key> yields
                    // "<x />".
                    keyValue = keyElement.FirstNode.ToString();
                }

                // A key whose name is already present is skipped, so the first occurrence wins.
                // Entries from earlier reads also stay, because the dictionary is never cleared.
                if (!_settings.ContainsKey(iServiceConfigurationKey))
                {
                    _settings.Add(iServiceConfigurationKey, keyValue);
                }
            }
        }

        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("serviceconfig");

            _serviceAuthentication.WriteXml(writer);

            //Settings
            writer.WriteStartElement("settings");
            foreach (var serviceConfiguration in _settings)
            {
                writer.WriteStartElement("key");
                writer.WriteAttributeString("name", serviceConfiguration.Key.Key);
                writer.WriteAttributeString("isrequired", serviceConfiguration.Key.IsRequired.ToString().ToLower());
                if (!string.IsNullOrEmpty(serviceConfiguration.Value))
                {
                    // WriteRaw emits the stored value unescaped, which restores the markup that
                    // ReadXml captured with ToString.
                    writer.WriteRaw(serviceConfiguration.Value);
                }

                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

    }
}
