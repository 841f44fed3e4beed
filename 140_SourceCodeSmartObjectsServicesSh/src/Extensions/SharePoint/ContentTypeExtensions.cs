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
	/// This extension class for the Content Type element
	/// Provides convenient methods for managing the required operations related to the Content Type element
	/// </summary>
	internal static class ContentTypeExtensions
	{
		#region Methods

		/// <summary>
		/// This method checks if the Content Type is supported
		/// </summary>
		/// <param name="contentType">SharePoint Content Type</param>
		/// <param name="sharePointVersion">The SharePoint version</param>
		/// <returns>Boolean value representing whether Content Type is supported or not</returns>
		internal static bool IsContentTypeSupported(this ContentType contentType, SharePointVersion sharePointVersion)
		{
			// Wrapping the single content type in a list reuses the same include and exclude
			// pipeline, so one item and a whole collection are judged by identical rules.
			var supportedContentTypes = FilterContentTypesByConfiguredProperties(new List<ContentType> { contentType }, sharePointVersion);
			return supportedContentTypes != null && supportedContentTypes.Count > 0;
		}

		/// <summary>
		/// This method returns a list of the supported content types
		/// </summary>
		/// <param name="contentTypeCollection">An enumerable list of SharePoint content types.</param>
		/// <param name="sharePointVersion">The version of SharePoint being used. This also determines the internal config parameters to use.</param>
		/// <returns>A list of SharePoint content types that match the include and exclude configuration.</returns>
		internal static List<ContentType> FilterContentTypesByConfiguredProperties(this IEnumerable<ContentType> contentTypeCollection, SharePointVersion sharePointVersion)
		{
			if (contentTypeCollection == null)
				throw new ArgumentNullException(nameof(contentTypeCollection));

			// The collection is enumerated more than once below, so it is materialised once here
			// unless it is already an IList.
			var fieldList = contentTypeCollection as IList<ContentType> ?? contentTypeCollection.ToList();

			var contentTypeExpressionFilters = fieldList.Select(contentType => new ContentTypeExpressionFilter(contentType)).ToList();
			// A null result means no exclusions are configured, which is different from an empty
			// list where everything was excluded.
			var exclusionresult = FilterContentTypesByExcludeConfiguration(contentTypeExpressionFilters, sharePointVersion);
			// Inclusion runs on what survived exclusion, or on every content type when no
			// exclusion rules exist.
			var includeResult = exclusionresult != null ? ExpressionFilterExtensions.FilterContentTypesByIncludeConfiguration(exclusionresult, sharePointVersion) : ExpressionFilterExtensions.FilterContentTypesByIncludeConfiguration(contentTypeExpressionFilters, sharePointVersion);

			// A null include result is treated as a broken inclusion configuration rather than as
			// "nothing matched".
			if (includeResult == null)
			{
				throw new ConfigurationErrorsException(string.Format(Properties.Resources.error_InvalidInclusionConfiguration, "Content Types"));
			}

			var result = new List<ContentType>();

			// Matching by Id maps the filter wrappers back to the original ContentType objects and
			// keeps the input order; the break stops a duplicate filter entry from adding the same
			// content type twice.
			foreach (var contentType in fieldList)
			{
				foreach (var spConfigContentType in includeResult)
				{
					if (spConfigContentType.Id == contentType.Id.ToString())
					{
						result.Add(contentType);
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// This method returns a list of the unsupported content type
		/// </summary>
		/// <param name="contentTypeCollection">A collection of SharePoint content types</param>
		/// <param name="sharePointVersion">The SharePoint version</param>
		/// <returns>List of unsupported content types</returns>
		internal static List<ContentType> GetUnsupportedContentTypes(this IEnumerable<ContentType> contentTypeCollection, SharePointVersion sharePointVersion)
		{
			var contentTypes = contentTypeCollection as IList<ContentType> ?? contentTypeCollection.ToList();
			var configFilteredValidContentTypes = FilterContentTypesByConfiguredProperties(contentTypes, sharePointVersion);

			// Anything not returned by the configured filter counts as unsupported, so the two
			// lists always partition the input.
			return contentTypes.Where(ctCollection => configFilteredValidContentTypes.All(configCts => configCts.Id != ctCollection.Id))
				.ToList();
		}

		/// <summary>
		/// Filters the specified Content Type by exclude configuration.
		/// </summary>
		/// <param name="contentTypeExpressionFilters">List of SharePoint Content Types</param>
		/// <param name="sharePointVersion">The SharePoint version</param>
		/// <returns>The content types that are not excluded, or null when no exclusions are configured</returns>
		private static IEnumerable<ContentTypeExpressionFilter> FilterContentTypesByExcludeConfiguration(List<ContentTypeExpressionFilter> contentTypeExpressionFilters, SharePointVersion sharePointVersion)
		{
			// The list is created here, so it is never null and the null check below never throws.
			List<ConfigProperty> excludedContentTypeProperties = new List<ConfigProperty>();

			// Only Client14 has its own exclusion rules; every other version falls back to the
			// Client15 configuration.
			switch (sharePointVersion)
			{
				case SharePointVersion.Client14:
					excludedContentTypeProperties.AddRange(SharePointConfig.Client14Config.ExcludedContentTypeProperties.ToList());
					break;
				default:
					excludedContentTypeProperties.AddRange(SharePointConfig.Client15Config.ExcludedContentTypeProperties.ToList());
					break;
			}

			if (excludedContentTypeProperties == null)
				throw new ArgumentNullException(nameof(contentTypeExpressionFilters));

			// Returning null tells the caller to skip exclusion and pass the full set to
			// inclusion.
			if (excludedContentTypeProperties.Count <= 0)
				return null;

			var filterExpression = ExpressionBuilder.GetExpression<ContentTypeExpressionFilter>(excludedContentTypeProperties).Compile();
			var contentTypesToExclude = contentTypeExpressionFilters.Where(filterExpression).ToList();
			// Exclusion is by Id, so a content type whose Id matches an excluded one is removed as
			// well.
			var filterdContentTypes = contentTypeExpressionFilters.Where(fct => contentTypesToExclude.All(cte => cte.Id != fct.Id)).ToList();

			return filterdContentTypes;
		}
		#endregion Methods
	}
}
