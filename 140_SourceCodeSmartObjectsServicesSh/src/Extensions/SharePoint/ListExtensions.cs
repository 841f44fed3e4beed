#region References

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Microsoft.SharePoint.Client;
using SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

#endregion

namespace SourceCode.SmartObjects.Services.SharePoint.Extensions.SharePoint
{
	/// <summary>
	/// THis extension class for the List element
	/// Provides convenient methods for managing the required operations related to the List element
	/// </summary>
	public static class ListExtensions
	{
		#region Methods

		/// <summary>
		///  This method filters the SharePoint lists by the configured properties
		///  </summary>
		/// <param name="listCollection">A collection of SharePoint lists.</param>
		/// <param name="sharePointVersion">The version of SharePoint being used. This also determines the internal config parameters to use.</param>
		/// <returns>A list of SharePoint lists that match the include and exclude configuration.</returns>
		internal static List<List> FilterListsByConfiguredProperties(this IList<List> listCollection, SharePointVersion sharePointVersion)
		{
			if (listCollection == null)
				throw new ArgumentNullException(nameof(listCollection));

			// The IList parameter is enumerated twice here, for the wrappers and again in the
			// matching loop.
			var listExpressionFilters = listCollection.Select(list => new ListExpressionFilter(list)).ToList();
			var exclusionresult = listExpressionFilters.FilterListsByExcludeConfiguration(sharePointVersion);
			// Exclusion returning null means no exclusion rules exist, so inclusion runs over all
			// lists.
			var includeResult = exclusionresult != null ? exclusionresult.FilterListsByIncludeConfiguration(sharePointVersion) : listExpressionFilters.FilterListsByIncludeConfiguration(sharePointVersion);

			if (includeResult == null)
			{
				throw new ConfigurationErrorsException(string.Format(Properties.Resources.error_InvalidInclusionConfiguration, "Lists"));
			}

			var result = new List<List>();

			// Lists are matched by root folder server-relative URL, which requires
			// RootFolder.ServerRelativeUrl to be loaded on each list before this call.
			foreach (var list in listCollection)
			{
				foreach (var spConfigList in includeResult)
				{
					if (spConfigList.RootFolderServerRelativeUrl == list.RootFolder.ServerRelativeUrl)
					{
						result.Add(list);
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// This method Checks a list is supported or not
		/// </summary>
		/// <param name="list">SharePoint list</param>
		/// <param name="sharePointVersion">SharePoint Version</param>
		/// <returns>Boolean value representing a list is supported or not</returns>
		internal static bool IsListSupported(this List list, SharePointVersion sharePointVersion)
		{
			// A list with no content types in its root folder order is rejected before the
			// configuration is consulted; RootFolder.ContentTypeOrder must be loaded for this
			// check.
			if (list.RootFolder.ContentTypeOrder.Count == 0)
			{
				return false;
			}

			// The list is wrapped in a collection so it uses the same filter as bulk filtering.
			var supportedList = FilterListsByConfiguredProperties(new List<List> { list }, sharePointVersion);

			return supportedList != null && supportedList.Count > 0;
		}

		/// <summary>
		/// This method Checks a list is supported or not
		/// </summary>
		/// <param name="k2List">SmartBox list interface</param>
		/// <param name="sharePointVersion">SharePoint Version</param>
		/// <returns>Boolean value representing a list is supported or not</returns>
		internal static bool IsListSupported(this IK2List k2List, SharePointVersion sharePointVersion)
		{
			// Same single-item check as the SharePoint list overload, but without the content type
			// order test.
			var supportedList = FilterK2ListsByConfiguredProperties(new List<IK2List> { k2List }, sharePointVersion);

			return supportedList != null && supportedList.Count > 0;
		}

		/// <summary>
		/// This method filters the lists by the configured properties
		/// </summary>
		/// <param name="listCollection">A collection of SmartBox lists.</param>
		/// <param name="sharePointVersion">The version of SharePoint being used. This also determines the internal config parameters to use.</param>
		/// <returns>A list of SmartBox lists that match the include and exclude configuration.</returns>
		internal static List<IK2List> FilterK2ListsByConfiguredProperties(this IList<IK2List> listCollection, SharePointVersion sharePointVersion)
		{
			if (listCollection == null)
				throw new ArgumentNullException(nameof(listCollection));

			var listExpressionFilters = listCollection.Select(list => new ListExpressionFilter(list)).ToList();
			var exclusionresult = listExpressionFilters.FilterListsByExcludeConfiguration(sharePointVersion);
			var includeResult = exclusionresult != null ? exclusionresult.FilterListsByIncludeConfiguration(sharePointVersion) : listExpressionFilters.FilterListsByIncludeConfiguration(sharePointVersion);

			if (includeResult == null)
			{
				throw new ConfigurationErrorsException(string.Format(Properties.Resources.error_InvalidInclusionConfiguration, "Lists"));
			}

			var result = new List<IK2List>();

			foreach (var list in listCollection)
			{
				// The URL is read through the root folder's stored properties, so RootFolder must
				// be a K2Object or the cast throws.
				var listRootFolderServerRelativeUrl = ((K2Object)list.RootFolder).GetProperty<string>(SharePointRootFolder.ServerRelativeUrl);

				// Any one filter with the same root folder URL is enough to keep the list, and
				// each list is added at most once.
				if (includeResult.Any(expFilter => expFilter.RootFolderServerRelativeUrl == listRootFolderServerRelativeUrl))
				{
					result.Add(list);
				}
			}

			return result;
		}
		#endregion Methods
	}
}
