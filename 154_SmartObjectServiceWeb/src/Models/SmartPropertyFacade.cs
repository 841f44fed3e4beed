using System.Diagnostics;
using SmartObjectService.Web.Extensions;
using SourceCode.SmartObjects.Client;
using System;

namespace SmartObjectService.Web.Models
{
    /// <summary>
    /// A endpoint class designed for working with <see cref="SmartProperty"/> objects.
    /// Data is mapped to and from <see cref="SmartProperty"/> objects and this class instance
    /// for use by processing.
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class SmartPropertyFacade
    {
        #region Properties

        /// <summary>
        /// Gets or sets the unique name of the property.
        /// </summary>
        /// <value>A <see cref="String"/> value.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the type of the property.
        /// </summary>
        /// <value>A <see cref="PropertyType"/> value.</value>
        public PropertyType Type { get; set; }

        /// <summary>
        /// Gets or sets whether the set of values of this property must be unique.
        /// </summary>
        /// <value>A <see cref="Boolean"/> value.</value>
        public bool IsUnique { get; set; }

        /// <summary>
        /// Gets or sets the primary value associated with this property.
        /// </summary>
        public object Value { get; set; }

        #endregion

         /// <summary>
         /// Private so that instances come only from the Create methods, which enforce a non-empty
         /// name except for the null-property case.
         /// </summary>
         private SmartPropertyFacade() { }

        /// <summary>
        /// Initializes a new instance of <see cref="SmartPropertyFacade"/>
        /// with the specified <see cref="SmartProperty"/> object.
        /// </summary>
        public static SmartPropertyFacade Create(SmartProperty property)
        {
            // A null property yields a facade with a null Name, the one path that bypasses the
            // name check.
            return property == null ?
                new SmartPropertyFacade() :
                Create(property.Name.PrefixInvalidODataPropertyName(property.SmartObject.Name),
                    property.Type, property.GetValue(), property.IsUnique);
        }

        /// <summary>
        /// Initializes a new instance of <see cref="SmartPropertyFacade"/>
        /// with the specified property name, type, and value.
        /// </summary>
        public static SmartPropertyFacade Create(string name, PropertyType type, bool isUnique)
        {
            // Empty or whitespace names are rejected with ArgumentNullException, the same as null.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            return new SmartPropertyFacade
            {
                Name = name.PrefixInvalidODataPropertyName(null),
                Type = type,
                IsUnique = isUnique
            };
        }

        /// <summary>
        /// Initializes a new instance of <see cref="SmartPropertyFacade" />
        /// with the specified property name, type and value.
        /// </summary>
        public static SmartPropertyFacade Create(string name, PropertyType type, object value, bool isUnique)
        {
            var result = Create(name, type, isUnique);
            result.Value = value;
            return result;
        }
    }
}
