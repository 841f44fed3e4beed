/*
 * Wraps a SmartObject client's associated properties as flat name-to-MapTo pairs. Both names go
 * through PrefixInvalidODataPropertyName with the name of the SmartObject that owns the
 * association. The collection overload returns an empty list for null input and maps each element
 * through the single-item overload. The single-item overload gives an empty facade for a null
 * item.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SmartObjectService.Web.Extensions;
using SourceCode.SmartObjects.Client;
namespace SmartObjectService.Web.Models
{
	[DebuggerDisplay("{Name} -> {MapTo}")]
	public class AssociatedPropertyFacade
	{
		public String MapTo { get; set; }
		public String Name { get; set; }

		public static IList<AssociatedPropertyFacade> Create(AssociatedPropertyCollection associatedProperties)
		{
			if (associatedProperties == null)
			{
				return new List<AssociatedPropertyFacade>();
			}
			// Cast throws if any element is not an AssociatedProperty.
			return associatedProperties.Cast<AssociatedProperty>().Select(Create).ToList();
		}

		protected internal static AssociatedPropertyFacade Create(AssociatedProperty associatedProperty)
		{
			if (associatedProperty == null)
			{
				return new AssociatedPropertyFacade();
			}
			return new AssociatedPropertyFacade
			{
				Name = associatedProperty.Name.PrefixInvalidODataPropertyName(associatedProperty.Association.SmartObject.Name),
				MapTo = associatedProperty.MapTo.PrefixInvalidODataPropertyName(associatedProperty.Association.SmartObject.Name)
			};
		}
	}
}
