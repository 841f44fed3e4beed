#region Using Directives

using System;
using System.Configuration;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;

#endregion

namespace SourceCode.Configuration
{
    /// <summary>
    /// Represents an extended configuration element.
    /// </summary>
    [CLSCompliant(true)]
    public class ConfigurationElementExtension : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the name of the extension.
        /// </summary>
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            // The first non-null value read is cached. Later changes made through the indexer
            // rather than this setter are not seen here.
            get { return _name ?? (_name = (string)this["name"]); }
            set { this["name"] = _name = value; }
        }
        private string _name;
        
        /// <summary>
        /// Gets or sets the name of the type of the extension.
        /// </summary>
        [ConfigurationProperty("type", IsRequired = true, IsKey = false)]
        public string TypeName
        {
            get { return _type ?? (_type = (string)this["type"]); }
            set { this["type"] = _type = value; }
        }
        private string _type;

        /// <summary>
        /// When overridden in a derived class, creates a new <see cref="T:System.Configuration.ConfigurationElement"></see>. 
        /// </summary>
        /// <param name="collection">The <see cref="ExtensibleConfigurationElementCollection"/> that contains the element.</param>
        /// <returns>
        /// A new <see cref="T:System.Configuration.ConfigurationElement"></see>.
        /// </returns>
        public virtual ConfigurationElement CreateElement(ExtensibleConfigurationElementCollection collection)
        {
            // The factory is built once per extension and reused. An unknown type or a type
            // without a public parameterless constructor also caches a factory, one that throws on
            // every call.
            var create = _create;

            if (create == null)
            {
                // With false, an unknown type name gives null instead of an exception.
                var type = Type.GetType(TypeName, false);

                if (type == null)
                    create = () => { throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture, Resources.Configuration_InvalidElementType, TypeName, Name), ElementInformation.Source, ElementInformation.LineNumber); };
                else if (type.GetConstructor(BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null) == null)
                    create = () => { throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture, Resources.Configuration_ElementTypeHasNoCtor, Name, TypeName), ElementInformation.Source, ElementInformation.LineNumber); };
                else
                    create = Expression.Lambda<Func<ConfigurationElement>>(Expression.New(type)).Compile();

                _create = create;
            }

            return create();
        }
        private Func<ConfigurationElement> _create;
    }
}
