namespace SourceCode.EventBus.Configuration
{
    using System.Configuration;

    /// <summary>
    /// Collection of "mapping" child elements, keyed by Guid. The key is a boxed Guid, so lookups
    /// by key must pass a Guid, not its string form.
    /// </summary>
    [ConfigurationCollection(typeof( MappingConfigurationElementCollection ), AddItemName = "mapping", CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class MappingConfigurationElementCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Initializes a new instance of the MappingConfigurationElementCollection class.
        /// </summary>
        public MappingConfigurationElementCollection()
        {
        }

        /// <summary>
        /// Creates a new <see cref="T:System.Configuration.ConfigurationElement"/>.
        /// </summary>
        /// <returns>
        /// A new <see cref="T:System.Configuration.ConfigurationElement"/>.
        /// </returns>
        protected override ConfigurationElement CreateNewElement()
        {
            // Called by the configuration system for each "mapping" child element it reads.
            return new MappingConfigurationElement();
        }

        /// <summary>
        /// Gets the element key for a specified configuration element when overridden in a derived class.
        /// </summary>
        /// <param name="element">The <see cref="T:System.Configuration.ConfigurationElement"/> to return the key for.</param>
        /// <returns>
        /// An <see cref="T:System.Object"/> that acts as the key for the specified <see cref="T:System.Configuration.ConfigurationElement"/>.
        /// </returns>
        protected override object GetElementKey( ConfigurationElement element )
        {
            // This cast is valid because CreateNewElement only ever produces
            // MappingConfigurationElement.
            return ( ( MappingConfigurationElement )element ).Guid;
        }
    }
}
