/*
 * Property-level wrappers over the MetaData enum annotation helpers and over the property's
 * formatted value.
 */
using System;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;

using Entities = SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions
{
	internal static class PropertyExtensions
	{
		#region Methods (3) 

		internal static void AddEnumServiceElement<TEnum>(this Entities.Property property, TEnum value) where TEnum : struct
		{
			if (property == null) { throw new ArgumentNullException("property"); }
			property.MetaData.AddEnumServiceElement(value);
		}

		internal static TEnum? GetEnumServiceElement<TEnum>(this Entities.Property property) where TEnum : struct
		{
			// Reading is lenient, so a null property gives null, whereas adding throws
			// ArgumentNullException.
			if (property == null) { return null; }
			return property.MetaData.GetEnumServiceElement<TEnum>();
		}

		internal static string GetStringValue(this Entities.Property property)
		{
			// Gives null when the property or its formatted value is null; otherwise gives the
			// value's ToString text.
			return property?.GetFormattedValue()?.ToString();
		}

		#endregion Methods
	}
}
