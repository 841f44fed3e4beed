#region Using Directives

using System;
using System.Configuration;
using System.Globalization;

#endregion

namespace SourceCode.Configuration
{
    /// <summary>
    /// Provides an infrastructure for extensible configuration element collection items. 
    /// </summary>
    [CLSCompliant(true)]
    public abstract class ExtensibleConfigurationElementCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Gets the type of the <see cref="T:System.Configuration.ConfigurationElementCollection"></see>.
        /// </summary>
        /// <returns>
        /// The <see cref="T:System.Configuration.ConfigurationElementCollectionType"></see> of this collection.
        /// </returns>
        public override ConfigurationElementCollectionType CollectionType
        {
            //Do not allow to use add/remove/clear ... only valid type is BasicMap
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtensibleConfigurationElementCollection"/> class.
        /// </summary>
        public ExtensibleConfigurationElementCollection()
        {
            // With no add name in a BasicMap, IsElementName alone decides which child tags are
            // accepted. Every child tag must therefore be a registered extension name.
            base.AddElementName = null;
        }

        /// <summary>
        /// Determines whether the specified element name is a known node in the configuration file.
        /// </summary>
        /// <param name="elementName"><c>true</c> if the specified element name is known; otherwise, <c>false</c>.</param>
        protected override bool IsElementName(string elementName)
        {
            // Requires SourceCodeConfigurationSection.Instance to be available while this
            // collection is being deserialized.
            return SourceCodeConfigurationSection.Instance.ExtensionElements.IsExtendedElementName(elementName);
        }

        /// <summary>
        /// Creates a new element for a configuration element name found in the configuration file.
        /// </summary>
        /// <param name="elementName">The name of the element.</param>
        protected override ConfigurationElement CreateNewElement(string elementName)
        {
            // The tag name picks the registered extension. An unregistered name throws
            // ConfigurationErrorsException.
            return SourceCodeConfigurationSection.Instance.ExtensionElements.CreateExtensionElement(this, elementName);
        }

        /// <summary>
        /// Generates the exception indicating that the element is not of the expected type.
        /// </summary>
        /// <param name="expectedBaseType">Type of the expected.</param>
        /// <returns>An exception indicating that the element is not of the expected type.</returns>
        internal ConfigurationErrorsException CreateInvalidElementException(Type expectedBaseType)
        {
            // A null type is reported as ConfigurationElement.
            expectedBaseType = (expectedBaseType ?? typeof(ConfigurationElement));

            // This method throws the exception itself rather than returning it, so a caller's
            // throw statement is never reached.
            throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture, Resources.Configuration_IncorrectElementType, expectedBaseType), ElementInformation.Source, ElementInformation.LineNumber);
        }
    }

    /// <summary>
    /// Provides an infrastructure for extensible configuration element collection items. 
    /// </summary>
    /// <typeparam name="TElement">The expected type of the configuration element.</typeparam>
    public abstract class ExtensibleConfigurationElementCollection<TElement> : ExtensibleConfigurationElementCollection
        where TElement : ConfigurationElement
    {
        /// <summary>
        /// Creates a new <see cref="T:System.Configuration.ConfigurationElement"></see> for a configuration element found in the configuration file.
        /// </summary>
        /// <param name="elementName">The element name of the element to create.</param>
        /// <returns>
        /// A new <see cref="T:System.Configuration.ConfigurationElement"></see>.
        /// </returns>
        protected override ConfigurationElement CreateNewElement(string elementName)
        {
            // The as cast turns a wrong element type into null, so the error names TElement
            // instead of surfacing an InvalidCastException.
            var element = base.CreateNewElement(elementName) as TElement;

            if (element == null)
                throw CreateInvalidElementException(typeof(TElement));

            return element;
        }

        /// <summary>
        /// Throws a not implemented exception, see the <see cref="CreateNewElement(string)"/> override.
        /// </summary>
        /// <exception cref="NotImplementedException">Always thrown.</exception>
        protected override ConfigurationElement CreateNewElement()
        {
            // Elements are only created from a tag name, which selects their type. This form
            // always throws.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the element key for a specified configuration element when overridden in a derived class.
        /// </summary>
        /// <param name="element">The <see cref="T:System.Configuration.ConfigurationElement"></see> to return the key for.</param>
        /// <returns>An <see cref="T:System.Object"></see> that acts as the key for the specified <see cref="T:System.Configuration.ConfigurationElement"></see>.</returns>
        /// <exception cref="ConfigurationErrorsException">element</exception>
        protected sealed override object GetElementKey(ConfigurationElement element)
        {
            // The same type check as in creation, applied to elements whose key is requested.
            var typed = element as TElement;

            if (typed == null)
                throw CreateInvalidElementException(typeof(TElement));

            // Since typed is TElement, overload resolution calls the abstract overload, so this
            // method does not recurse.
            return GetElementKey(typed);
        }

        /// <summary>
        /// When overridden in a derived class, gets the element key for a specified configuration element when overridden in a derived class.
        /// </summary>
        /// <param name="element">The <see cref="T:System.Configuration.ConfigurationElement"></see> to return the key for.</param>
        /// <returns>An <see cref="T:System.Object"></see> that acts as the key for the specified <see cref="T:System.Configuration.ConfigurationElement"></see>.</returns>
        protected abstract object GetElementKey(TElement element);
    }
}
