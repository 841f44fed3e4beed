#region References

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

#endregion

namespace SourceCode.SmartObjects.Services.SharePoint.Extensions.K2Objects
{
	/// <summary>
	/// This extension class for the Content Type element
	/// Provides convenient methods for managing the required operations related to the Content Type element
	/// </summary>
	internal static class ContentTypeExtensions
	{
		#region Methods

		/// <summary>
		/// This method filters the supported content types
		/// </summary>
		/// <param name="contentTypeCollection">An enumerable list of SharePoint content types.</param>
		/// <param name="sharePointVersion">The version of SharePoint being used. This also determines the internal config parameters to use.</param>
		/// <returns>A list of SharePoint content types that match the include and exclude configuration.</returns>
		internal static List<K2ContentType> FilterContentTypesByConfiguredProperties(this IEnumerable<K2ContentType> contentTypeCollection, SharePointVersion sharePointVersion)
		{
			if (contentTypeCollection == null)
				throw new ArgumentNullException(nameof(contentTypeCollection));

			// The input is materialised once because it is enumerated again in the final Where.
			var fieldList = contentTypeCollection as IList<K2ContentType> ?? contentTypeCollection.ToList();
			var contentTypeExpressionFilters = fieldList.Select(contentType => new ContentTypeExpressionFilter(contentType)).ToList();
			// Null from exclusion means no exclusion rules, so inclusion then runs on every
			// content type.
			var exclusionresult = ExpressionFilterExtensions.FilterContentTypesByExcludeConfiguration(contentTypeExpressionFilters, sharePointVersion);
			var includeResult = exclusionresult != null ? ExpressionFilterExtensions.FilterContentTypesByIncludeConfiguration(exclusionresult, sharePointVersion) : ExpressionFilterExtensions.FilterContentTypesByIncludeConfiguration(contentTypeExpressionFilters, sharePointVersion);

			if (includeResult == null)
			{
				throw new ConfigurationErrorsException(string.Format(Properties.Resources.error_InvalidInclusionConfiguration, "Content Types"));
			}

			// Content types are kept in input order when their "Id" property equals the Id of a
			// content type that passed inclusion.
			return fieldList.Where(contentType => includeResult.Any(expressionFilter => expressionFilter.Id == contentType.GetProperty<string>("Id"))).ToList();
		}
		/// <summary>
		/// This method gets the valid content types
		/// </summary>
		/// <param name="contentTypes">List of SharePoint Content Types</param>
		/// <param name="includeDocumentSets">Whether document set content types are included</param>
		/// <returns>List of valid Content Types</returns>
		internal static IEnumerable<K2ContentType> GetValidContentTypes(this IEnumerable<K2ContentType> contentTypes, bool includeDocumentSets)
		{
			// The method is lazy, so the filtering below only runs when the result is enumerated.
			foreach (var ct in contentTypes)
			{
				// Hidden content types are never returned.
				if (!ct.GetProperty<bool>("Hidden"))
				{
					if (!includeDocumentSets)
					{
						// Without document sets, Ids starting with 0x0120 are skipped unless they
						// also start with 0x0120D520A808.
						if (!ct.GetProperty<string>("Id").StartsWith("0x0120D520A808") && ct.GetProperty<string>("Id").StartsWith("0x0120"))
							continue;
					}
					else
					{
						// With document sets, Ids starting with 0x0120 are kept only when they
						// start with 0x0120D520.
						if (!ct.GetProperty<string>("Id").StartsWith("0x0120D520") && ct.GetProperty<string>("Id").StartsWith("0x0120"))
							continue;
					}

					yield return ct;
				}
			}
		}

		/// <summary>
		/// Gets the default SharePoint ContentType
		/// </summary>
		/// <param name="contentTypes">List of supported SharePoint ContentTypes</param>
		/// <param name="list">SharePoint list</param>
		/// <returns>Return the first ContentType which exists in supported SharePoint ContentTypes and ContentTypeOrder</returns>
		public static K2ContentType GetDefaultContentType(this IEnumerable<K2ContentType> contentTypes, IK2List list)
		{
			if (list == null)
				throw new ArgumentNullException(nameof(list));

			// A null collection is treated as empty, which leads to the not-found exception below.
			foreach (var ct in contentTypes ?? Enumerable.Empty<K2ContentType>())
			{
				// Only the first entry of the root folder's ContentTypeOrder is compared, ignoring
				// case; an empty order throws an index error here.
				if (!ct.GetProperty<bool>(SharePointContentType.Hidden) && ct.GetProperty<string>(SharePointContentType.Id).Equals(list.RootFolder.ContentTypeOrder[0], StringComparison.OrdinalIgnoreCase))
					return ct;
			}

			throw new Exception("Default ContentType not found");
		}
		#endregion Methods
	}
}
