/*
 * Wraps NavigationSchemeData as the item type ManagementService returns, built by copying a
 * repository record field by field. A null record converts to null, a null list to null, and a
 * null element to a null array entry.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.K2Management.Workspace.Management
{
	public class NavigationSchemeDataItem : NavigationSchemeData
	{
		internal static NavigationSchemeDataItem Convert(NavigationSchemeData navigationSchemeData)
		{
			if (navigationSchemeData == null)
				return null;
			var navigationSchemeDataItemConvert = new NavigationSchemeDataItem();
			navigationSchemeDataItemConvert.CopyTo(navigationSchemeData);
			return navigationSchemeDataItemConvert;
		}

		internal static NavigationSchemeDataItem[] Convert(IList<NavigationSchemeData> navigationSchemeDataList)
		{
			if (navigationSchemeDataList == null)
				return null;
			var navigationSchemeDataItems = new List<NavigationSchemeDataItem>();
			foreach (var navigationSchemeData in navigationSchemeDataList)
				navigationSchemeDataItems.Add(Convert(navigationSchemeData));
			return navigationSchemeDataItems.ToArray();
		}

		/// <summary>
		/// Reads from its argument and writes into this instance, carrying over the ID, name,
		/// description, tooltip, flags, icon and target fields.
		/// </summary>
		internal void CopyTo(NavigationSchemeData value)
		{
			ID = value.ID;
			Name = value.Name;
			Description = value.Description;
			Tooltip = value.Tooltip;
			IsDefault = value.IsDefault;
			IsSystem = value.IsSystem;
			IsVisible = value.IsVisible;
			ForceRefresh = value.ForceRefresh;
			Icon = value.Icon;
			IconID = value.IconID;
			IconName = value.IconName;
			TargetTypeID = value.TargetTypeID;
			TargetTypeName = value.TargetTypeName;
			TargetPath = value.TargetPath;
		}
	}
}
