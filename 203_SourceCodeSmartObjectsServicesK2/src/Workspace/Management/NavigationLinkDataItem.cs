/*
 * Extends NavigationLinkData with an optional header reference, HeaderID or HeaderName, which
 * ManagementService reads when positioning a link. Convert builds items from repository records.
 * The list overload returns null for a null list and keeps a null entry for each null element.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.K2Management.Workspace.Management
{
	public class NavigationLinkDataItem : NavigationLinkData
	{
		public Guid? HeaderID { get; set; }
		public string HeaderName { get; set; }

		internal static NavigationLinkDataItem Convert(NavigationLinkData navigationLinkData)
		{
			if (navigationLinkData == null)
				return null;
			var navigationLinkDataItemConvert = new NavigationLinkDataItem();
			navigationLinkDataItemConvert.CopyTo(navigationLinkData);
			return navigationLinkDataItemConvert;
		}

		internal static NavigationLinkDataItem[] Convert(IList<NavigationLinkData> navigationLinkDataList)
		{
			if (navigationLinkDataList == null)
				return null;
			var navigationLinkDataItems = new List<NavigationLinkDataItem>();
			foreach (var navigationLinkData in navigationLinkDataList)
				navigationLinkDataItems.Add(Convert(navigationLinkData));
			return navigationLinkDataItems.ToArray();
		}

		/// <summary>
		/// Reads from its argument and writes into this instance, covering every listed field
		/// except HeaderID and HeaderName, so converted items leave those unset.
		/// </summary>
		internal void CopyTo(NavigationLinkData value)
		{
			ID = value.ID;
			SchemeID = value.SchemeID;
			Name = value.Name;
			Description = value.Description;
			Tooltip = value.Tooltip;
			StyleID = value.StyleID;
			StyleName = value.StyleName;
			Sequence = value.Sequence;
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
