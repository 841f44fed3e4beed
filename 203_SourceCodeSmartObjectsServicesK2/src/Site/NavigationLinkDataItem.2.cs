/*
 * Wraps repository NavigationLinkData records in NavigationLinkDataItem objects for the management
 * service's link lookups. Each conversion creates a new item and copies the fields onto it. Null
 * input gives null, and the list overload keeps element order.
 */
using System.Collections.Generic;
using System.ComponentModel;
using K2ManagementMetaData = SourceCode.SmartObjects.Services.K2Management.Attributes;

namespace SourceCode.SmartObjects.Services.K2Management.Site
{
  public class NavigationLinkDataItem : NavigationLinkData
  {
    internal static NavigationLinkDataItem Convert(NavigationLinkData navigationLinkData)
    {
      if (navigationLinkData == null)
        return null;
      var item = new NavigationLinkDataItem();
      item.CopyTo(navigationLinkData);
      return item;
    }

    internal static NavigationLinkDataItem[] Convert(IList<NavigationLinkData> navigationLinkDataList)
    {
      if (navigationLinkDataList == null)
        return null;
      var list = new List<NavigationLinkDataItem>();
      foreach (var navigationLinkData in navigationLinkDataList)
      {
        // A null element becomes a null entry at the same position.
        list.Add(Convert(navigationLinkData));
      }
      return list.ToArray();
    }

    internal void CopyTo(NavigationLinkData value)
    {
      // Copies from the argument onto this instance; Icon, IconID and IconName are each copied
      // separately, as are the style and target fields.
      this.ID = value.ID;
      this.SchemeID = value.SchemeID;
      this.Name = value.Name;
      this.Description = value.Description;
      this.Tooltip = value.Tooltip;
      this.StyleID = value.StyleID;
      this.StyleName = value.StyleName;
      this.Sequence = value.Sequence;
      this.IsVisible = value.IsVisible;
      this.ForceRefresh = value.ForceRefresh;
      this.Icon = value.Icon;
      this.IconID = value.IconID;
      this.IconName = value.IconName;
      this.TargetTypeID = value.TargetTypeID;
      this.TargetTypeName = value.TargetTypeName;
      this.TargetPath = value.TargetPath;
    }
  }
}
