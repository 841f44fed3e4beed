namespace SourceCode.EventBus.Configuration
{
    using System.Configuration;

    /// <summary>
    /// Collection of "recorder" child elements, keyed by Name. As a BasicMap, a repeated name is
    /// treated as the same entry rather than added twice.
    /// </summary>
    [ConfigurationCollection(typeof( EventRecorderConfigurationElementCollection ), AddItemName = "recorder", CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class EventRecorderConfigurationElementCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Initializes a new instance of the EventRecorderConfigurationElementCollection class.
        /// </summary>
        public EventRecorderConfigurationElementCollection()
        {
        }

        /// <summary>
        /// When overridden in a derived class, creates a new <see cref="T:System.Configuration.ConfigurationElement"/>.
        /// </summary>
        /// <returns>
        /// A new <see cref="T:System.Configuration.ConfigurationElement"/>.
        /// </returns>
        protected override ConfigurationElement CreateNewElement()
        {
            // Called by the configuration system for each "recorder" child element it reads.
            return new EventRecorderConfigurationElement();
        }

        /// <summary>
        /// When overridden in a derived class, gets the element key for a specified configuration element.
        /// </summary>
        /// <param name="element">The <see cref="T:System.Configuration.ConfigurationElement"/> to return the key for.</param>
        /// <returns>
        /// An <see cref="T:System.Object"/> that acts as the key for the specified <see cref="T:System.Configuration.ConfigurationElement"/>.
        /// </returns>
        protected override object GetElementKey( ConfigurationElement element )
        {
            // Every element in this collection is created by CreateNewElement, so the cast always
            // holds. A null Name would make the key null.
            return ( ( EventRecorderConfigurationElement )element ).Name;
        }
    }
}
