/*
 * Wraps repository NavigationSchemeData records in NavigationSchemeDataItem objects for the
 * management service's scheme lookups. Each conversion creates a new item and copies the fields
 * onto it. Null input gives null, and the list overload keeps element order.
 */
using System.Collections.Generic;
using System.ComponentModel;
using K2ManagementMetaData = SourceCode.SmartObjects.Services.K2Management.Attributes;

namespace SourceCode.SmartObjects.Services.K2Management.Site
{
  public class NavigationSchemeDataItem : NavigationSchemeData
  {
    internal static NavigationSchemeDataItem Convert(NavigationSchemeData navigationSchemeData)
    {
      if (navigationSchemeData == null)
        return null;
      var item = new NavigationSchemeDataItem();
      item.CopyTo(navigationSchemeData);
      return item;
    }

    internal static NavigationSchemeDataItem[] Convert(IList<NavigationSchemeData> navigationSchemeDataList)
    {
      if (navigationSchemeDataList == null)
        return null;
      var list = new List<NavigationSchemeDataItem>();
      foreach (var navigationSchemeData in navigationSchemeDataList)
      {
        // A null element becomes a null entry at the same position.
        list.Add(Convert(navigationSchemeData));
      }
      return list.ToArray();
    }

    internal void CopyTo(NavigationSchemeData value)
    {
      // Copies from the argument onto this instance, including IsDefault, the flag
      // GetSystemDefaultWorkspaceID filters on.
      this.ID = value.ID;
      this.Name = value.Name;
      this.Description = value.Description;
      this.Tooltip = value.Tooltip;
      this.IsDefault = value.IsDefault;
      this.IsSystem = value.IsSystem;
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
