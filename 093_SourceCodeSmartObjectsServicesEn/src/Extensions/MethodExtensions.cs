/*
 * Resolves a method's input property names to Property objects on its service object and writes
 * the non-key ones as URI parameters, plus a name test for list-style methods.
 */
using System;
using System.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Helpers;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions
{
	using System.Collections.Generic;

	internal static class MethodExtensions
	{
		#region Methods (4) 

		/// <summary>
		/// Properties with a KeyName are excluded here, since BindOperationToEntity turns those
		/// into query filters. A non-key property with a null value is skipped unless the method
		/// lists it as required, in which case the call throws InvalidOperationException before it
		/// adds any further parameters.
		/// </summary>
		internal static void AddParametersToUri(this Method method, IEndpointFormatter endpointFormatter, ODataUriBuilder uriBuilder)
		{
			foreach (Property property in method.GetEntityInputProperties().Where(x => string.IsNullOrEmpty(x.MetaData.GetKeyName())))
			{
				object propertyValue = property.GetFormattedValue();
				if (propertyValue == null)
				{
					if (method.Validation.RequiredProperties.Contains(property))
					{
						throw new InvalidOperationException(Resources.AllRequiredPropertiesMustBePopulated);
					}
					continue;
				}

				uriBuilder.AddParameter(property.MetaData.DisplayName, property.GetResolvedType(endpointFormatter), propertyValue);
			}
		}

		internal static IEnumerable<Property> GetEntityInputProperties(this Method method)
		{
			// Properties with a custom property type are dropped, leaving only the entity
			// properties.
			return method.GetInputProperties().Where(p => !p.GetCustomPropertyType().HasValue);
		}

		internal static IEnumerable<Property> GetInputProperties(this Method method)
		{
			// Each input name is looked up in method.Parent.Parent.Properties, which gives the
			// Property objects in the order of the input names.
			return method
				.InputProperties
				.Select(n => new { n, p = method.Parent.Parent.Properties[n] })
				.Select(e => e.p);
		}

		internal static bool IsListMethod(this Method method)
		{
			// Returns true for an exact, case-sensitive match against any of these four names.
			return method.Name == "List" || method.Name == "ListWithoutContent" || method.Name == "ListToSerializedItem" || method.Name == "ReadToSerializedItem";
		}

		#endregion Methods
	}
}
