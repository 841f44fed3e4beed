/*
 * Maps one resolver element to three required string attributes, id, assembly and assemblytype,
 * read and written through the ConfigurationElement indexer.
 */
using System.Configuration;

namespace SourceCode.EventBus.Configuration
{
    // an element within the Resolver collection: the runtime data resolver class for one resolver id
    public class ResolverConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// The id is not marked as a key here; the collection identifies elements by this value
        /// through its GetElementKey.
        /// </summary>
        [ConfigurationProperty("id", IsRequired = true)]
        public string ID
        {
            get { return (string) this["id"]; }
            set { this["id"] = value; }
        }

        [ConfigurationProperty("assembly", IsRequired = true)]
        public string Assembly
        {
            get { return (string) this["assembly"]; }
            set { this["assembly"] = value; }
        }

        [ConfigurationProperty("assemblytype", IsRequired = true)]
        public string AssemblyType
        {
            get { return (string) this["assemblytype"]; }
            set { this["assemblytype"] = value; }
        }
    }
}
