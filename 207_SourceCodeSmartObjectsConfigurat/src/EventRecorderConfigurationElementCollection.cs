using System.Configuration;

namespace SourceCode.SmartObjects.Configuration
{
    /// <summary>
    /// Configuration Element Collection for Event Recorder configuration
    /// </summary>
    [ConfigurationCollection(typeof(EventRecorderConfigurationElement), AddItemName = "eventrecorder", CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class EventRecorderConfigurationElementCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// When overridden in a derived class, creates a new <see cref="T:System.Configuration.ConfigurationElement" />.
        /// </summary>
        /// <returns>A new <see cref="T:System.Configuration.ConfigurationElement" />.</returns>
        protected override ConfigurationElement CreateNewElement()
        {
            // The framework calls this for each eventrecorder tag it reads from the file.
            return new EventRecorderConfigurationElement();
        }

        /// <summary>
        /// Gets the element key for a specified configuration element when overridden in a derived class.
        /// </summary>
        /// <param name="element">The <see cref="T:System.Configuration.ConfigurationElement" /> to return the key for.</param>
        /// <returns>An <see cref="T:System.Object" /> that acts as the key for the specified <see cref="T:System.Configuration.ConfigurationElement" />.</returns>
        protected override object GetElementKey(ConfigurationElement element)
        {
            // Each element is its own key, so two entries with identical settings stay separate
            // instead of one replacing the other.
            return element;
        }
    }
}
