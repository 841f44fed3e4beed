/*
 * Holds resolver elements written directly as "resolver" children in the BasicMap form, and
 * identifies each one by its id.
 */
using System.Configuration;

namespace SourceCode.EventBus.Configuration
{
    /// <summary>
    /// Collection of "resolver" child elements, keyed by their id.
    /// </summary>
    [ConfigurationCollection(typeof (ResolverConfigurationElementCollection), AddItemName= "resolver", CollectionType= ConfigurationElementCollectionType.BasicMap)]
    public class ResolverConfigurationElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ResolverConfigurationElement();
        }

        /// <summary>
        /// The configuration system calls this for each child after CreateNewElement has built it,
        /// so the element is a ResolverConfigurationElement, and its id is the key.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ResolverConfigurationElement) element).ID;
        }
    }
}
