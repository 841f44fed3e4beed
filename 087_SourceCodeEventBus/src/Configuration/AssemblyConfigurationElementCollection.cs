/*
 * Holds the event bus's list of "assembly" configuration entries, creating each as an
 * AssemblyConfigurationElement and keying it by its display name.
 */
using System.Configuration;
using System.Xml.Serialization;

namespace SourceCode.EventBus.Configuration
{
    [ConfigurationCollection(typeof (AssemblyConfigurationElementCollection), AddItemName= "assembly", CollectionType= ConfigurationElementCollectionType.BasicMap)]
    public class AssemblyConfigurationElementCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Creates a new AssemblyConfigurationElementCollection.
        /// </summary>
        public AssemblyConfigurationElementCollection()
        {
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new AssemblyConfigurationElement();
        }

        /// <summary>
        /// The key is DisplayName, so two entries with the same display name share one key in the
        /// map.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((AssemblyConfigurationElement) element).DisplayName;
        }
    }
}
