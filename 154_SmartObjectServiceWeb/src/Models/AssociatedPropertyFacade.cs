using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SmartObjectService.Web.Extensions;
using SourceCode.SmartObjects.Client;

namespace SmartObjectService.Web.Models
{
    /// <summary>
    /// A endpoint class designed for working with <see cref="AssociatedProperty"/> objects.
    /// </summary>
    [DebuggerDisplay("{Name} -> {MapTo}")]
    public class AssociatedPropertyFacade
    {
        #region Properties

        /// <summary>
        /// Gets or sets the name of the property to which the current property is mapped.
        /// </summary>
        /// <value>A <see cref="string"/> value.</value>
        public string MapTo { get; set; }

        /// <summary>
        /// Gets or sets the the name of the current property.
        /// </summary>
        /// <value>A <see cref="string"/> value.</value>
        public string Name { get; set; }

        #endregion

        /// <summary>
        /// Initializes a new list of <see cref="AssociatedPropertyFacade"/> objects
        /// from the specified collection of <see cref="AssociatedProperty"/> objects.
        /// </summary>
        /// <param name="associatedProperties">The collection of <see cref="AssociatedProperty"/> objects from which to initialize the new list.</param>
        /// <returns>A new instance of a <see cref="IList{T}"/> containing <see cref="AssociatedPropertyFacade"/> objects.</returns>
        public static IList<AssociatedPropertyFacade> Create(AssociatedPropertyCollection associatedProperties)
        {
            // A null collection yields an empty list rather than null, so callers can always
            // enumerate the result.
            return associatedProperties == null ?
                new List<AssociatedPropertyFacade>() :
                associatedProperties.Cast<AssociatedProperty>().Select(Create).ToList();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="AssociatedPropertyFacade"/> with the specified <see cref="AssociatedProperty"/> object.
        /// </summary>
        protected internal static AssociatedPropertyFacade Create(AssociatedProperty associatedProperty)
        {
            // The association's SmartObject name is passed to the prefixing helper, so both Name
            // and MapTo are made valid OData property names the same way the properties of that
            // object are, and the two sides still match by name.
            return associatedProperty == null ?
                new AssociatedPropertyFacade() :
                new AssociatedPropertyFacade
                {
                    Name = associatedProperty.Name.PrefixInvalidODataPropertyName(associatedProperty.Association.SmartObject.Name),
                    MapTo = associatedProperty.MapTo.PrefixInvalidODataPropertyName(associatedProperty.Association.SmartObject.Name)
                };
        }
    }
}
