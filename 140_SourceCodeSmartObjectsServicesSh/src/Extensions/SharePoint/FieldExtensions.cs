#region References

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Microsoft.SharePoint.Client;
using SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig;

#endregion

namespace SourceCode.SmartObjects.Services.SharePoint.Extensions.SharePoint
{
	/// <summary>
	/// THis extension class for the Field element
	/// Provides convenient methods for managing the required operations related to the Field element
	/// </summary>
	internal static class FieldExtensions
	{
		#region Methods

		/// <summary>
		/// This method gets the fields that match the configuration
		/// </summary>
		/// <param name="fieldCollection">An enumerable collection of SharePoint content fields.</param>
		/// <param name="sharePointVersion">The version of SharePoint being used. This also determines the internal config parameters to use.</param>
		/// <returns>A list of SharePoint fields that match the include and exclude configuration.</returns>
		internal static IList<Field> FilterFieldsByConfiguredProperties(this IEnumerable<Field> fieldCollection, SharePointVersion sharePointVersion)
		{
			if (fieldCollection == null)
				throw new ArgumentNullException(nameof(fieldCollection));

			// The input is materialised once because it is enumerated both for the filter wrappers
			// and for the matching loop.
			var fieldList = fieldCollection as IList<Field> ?? fieldCollection.ToList();
			var fieldExpressionFilters = fieldList.Select(field => new FieldExpressionFilter(field)).ToList();
			// Null means no exclusion rules are configured; the full field set then goes straight
			// to inclusion.
			var exclusionresult = fieldExpressionFilters.FilterFieldsByExcludeConfiguration(sharePointVersion);
			var includeResult = exclusionresult != null ? exclusionresult.FilterFieldsByIncludeConfiguration(sharePointVersion) : fieldExpressionFilters.FilterFieldsByIncludeConfiguration(sharePointVersion);

			// A null include result signals an invalid inclusion configuration and is reported as
			// a configuration error.
			if (includeResult == null)
			{
				throw new ConfigurationErrorsException(string.Format(Properties.Resources.error_InvalidInclusionConfiguration, "Fields"));
			}

			var result = new List<Field>();

			// Fields are matched by InternalName, so every field sharing a surviving InternalName
			// is kept, and the break prevents adding one field twice.
			foreach (var field in fieldList)
			{
				foreach (var spConfigField in includeResult)
				{
					if (spConfigField.InternalName == field.InternalName)
					{
						result.Add(field);
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// This method checks fiels is supported or not
		/// </summary>
		/// <param name="field">Field element</param>
		/// <param name="sharePointVersion">The SharePoint version</param>
		/// <returns>Boolean value represeting the Field is supported</returns>
		internal static bool IsFieldSupported(this Field field, SharePointVersion sharePointVersion)
		{
			// A single field is run through the collection filter so support is decided by exactly
			// the same rules.
			var supportedFields = FilterFieldsByConfiguredProperties(new List<Field> { field }, sharePointVersion);
			return supportedFields != null && supportedFields.Count > 0;
		}

		/// <summary>
		/// This method returns the list of the unsupported fields
		/// </summary>
		/// <param name="fieldCollection">A collection of SharePoint fields</param>
		/// <param name="sharePointVersion">The SharePoint version</param>
		/// <returns>List of unsupported fields</returns>
		public static List<Field> GetUnsupportedFields(this IEnumerable<Field> fieldCollection, SharePointVersion sharePointVersion)
		{
			var fields = fieldCollection as IList<Field> ?? fieldCollection.ToList();
			var configFilteredValidFields = FilterFieldsByConfiguredProperties(fields, sharePointVersion);

			// Every field whose InternalName is not among the supported ones is returned, making
			// this the complement of the configured filter.
			return fields.Where(tfs => configFilteredValidFields.All(cfs => cfs.InternalName != tfs.InternalName))
					.ToList();
		}
		#endregion Methods
	}
}
