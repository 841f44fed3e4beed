#region Using Directives

using System;
using System.Configuration;
using System.Globalization;

#endregion

namespace SourceCode.Configuration
{
    /// <summary>
    /// Represents the collection of extended configuration elements.
    /// </summary>
    [CLSCompliant(true)]
    public class ConfigurationElementExtensionCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Determines whether the specified element name represents an extension. 
        /// </summary>
        /// <param name="elementName">The name of the element.</param>
        /// <returns>
        /// <c>true</c> if the specified element name is an extension name; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool IsExtendedElementName(string elementName)
        {
            // Lookup is by key, which is the extension's Name, so a tag name counts only if an
            // entry with that name is registered.
            return (base.BaseGet(elementName) != null);
        }

        /// <summary>
        /// When overridden in a derived class, creates a new <see cref="T:System.Configuration.ConfigurationElement"></see>.
        /// </summary>
        /// <returns>
        /// A new <see cref="T:System.Configuration.ConfigurationElement"></see>.
        /// </returns>
        protected override ConfigurationElement CreateNewElement()
        {
            // Each entry in this collection only describes an extension by name and type. The real
            // elements come from CreateExtensionElement.
            return new ConfigurationElementExtension();
        }

        /// <summary>
        /// Gets the element key for a specified configuration element when overridden in a derived class.
        /// </summary>
        /// <param name="element">The <see cref="T:System.Configuration.ConfigurationElement"></see> to return the key for.</param>
        /// <returns>
        /// An <see cref="T:System.Object"></see> that acts as the key for the specified <see cref="T:System.Configuration.ConfigurationElement"></see>.
        /// </returns>
        protected override object GetElementKey(ConfigurationElement element)
        {
            // Name is the key, so lookups by element name go through it.
            return ((ConfigurationElementExtension)element).Name;
        }

        /// <summary>
        /// Creates the extension element.
        /// </summary>
        /// <param name="collection">The extensible configuration collection to which the element belongs.</param>
        /// <param name="elementName">The name of the element.</param>
        /// <returns>A configuration element representing an extended element.</returns>
        /// <exception cref="ConfigurationErrorsException">elementName</exception>
        public virtual ConfigurationElement CreateExtensionElement(ExtensibleConfigurationElementCollection collection, string elementName)
        {
            // The cast holds because CreateNewElement only produces ConfigurationElementExtension.
            var element = (ConfigurationElementExtension)base.BaseGet(elementName);

            // The error carries this collection's source and line, not those of the element that
            // used the unknown name.
            if (element == null)
                throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture, Resources.Configuration_UnknownElementType, elementName), ElementInformation.Source, ElementInformation.LineNumber);

            return element.CreateElement(collection);
        }
    }
}
