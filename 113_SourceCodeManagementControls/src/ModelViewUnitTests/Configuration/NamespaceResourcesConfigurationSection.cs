/*
 * Configuration section whose serialization and deserialization overrides pass straight through to
 * the ConfigurationSection base behavior.
 */
using System.Configuration;
using System.Xml;

namespace ModelViewUnitTests.Configuration
{
    public sealed class NamespaceResourcesConfigurationSection : ConfigurationSection
    {
        protected override string SerializeSection(ConfigurationElement parentElement, string name, ConfigurationSaveMode saveMode)
        {
            return base.SerializeSection(parentElement, name, saveMode);
        }

        protected override void DeserializeSection(XmlReader reader)
        {
            base.DeserializeSection(reader);
        }
    }
}
