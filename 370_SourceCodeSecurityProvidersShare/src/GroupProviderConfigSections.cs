/*
 * Defines a configuration section holding a required "exclusions" collection whose entries are
 * written as add elements, each with a required name attribute. The collection keys every element
 * by that name and gives read access by position.
 */
using System.Configuration;

namespace SourceCode.Security.Providers.SharePoint
{
    public class GroupProviderConfigurationExclusionSection : ConfigurationSection
    {
        [ConfigurationProperty("exclusions", IsRequired = true)]
        public GroupProviderConfigurationExclusionElementCollection Exclusions
        {
            get
            {
                // Returns the collection the configuration system built for the exclusions
                // element.
                return this["exclusions"] as GroupProviderConfigurationExclusionElementCollection;
            }
        }
    }

    [ConfigurationCollection(typeof(GroupProviderConfigurationExclusionElement), AddItemName = "add")]
    public class GroupProviderConfigurationExclusionElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new GroupProviderConfigurationExclusionElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            GroupProviderConfigurationExclusionElement config = element as GroupProviderConfigurationExclusionElement;
            if (config != null)
            {
                // The name attribute is the key; an element of another type yields a null key.
                return config.Value;
            }
            return null;
        }

        /// <summary>
        /// Read-only positional access to entries in configuration order, through the base class
        /// lookup.
        /// </summary>
        public GroupProviderConfigurationExclusionElement this[int index]
        {
            get
            {
                return BaseGet(index) as GroupProviderConfigurationExclusionElement;
            }
        }
    }

    public class GroupProviderConfigurationExclusionElement : ConfigurationElement
    {
        /// <summary>
        /// The name attribute is both required and the element's key, and is exposed as Value.
        /// </summary>
        [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
        public string Value
        {
            get
            {
                return this["name"] as string;
            }
            set
            {
                this["name"] = value;
            }
        }
    }
}
