/*
 * Wraps repository NavigationConfigurationData records in NavigationConfigurationDataItem objects
 * for the management service, creating a new item and copying fields onto it. Null input gives
 * null, and the list overload converts each element in its original order.
 */
using System.Collections.Generic;
using K2ManagementMetaData = SourceCode.SmartObjects.Services.K2Management.Attributes;

namespace SourceCode.SmartObjects.Services.K2Management.Site
{
  public class NavigationConfigurationDataItem : NavigationConfigurationData
  {
    internal static NavigationConfigurationDataItem Convert(NavigationConfigurationData navigationConfigurationData)
    {
      if (navigationConfigurationData == null)
        return null;
      var item = new NavigationConfigurationDataItem();
      item.CopyTo(navigationConfigurationData);
      return item;
    }

    internal static NavigationConfigurationDataItem[] Convert(IList<NavigationConfigurationData> navigationConfigurationDataList)
    {
      if (navigationConfigurationDataList == null)
        return null;
      var list = new List<NavigationConfigurationDataItem>();
      foreach (var navigationConfigurationData in navigationConfigurationDataList)
      {
        // A null element becomes a null entry at the same position in the array.
        list.Add(Convert(navigationConfigurationData));
      }
      return list.ToArray();
    }

    /// <summary>
    /// Reads from the argument and writes onto this instance; only these six fields are copied, and
    /// a null argument throws.
    /// </summary>
    internal void CopyTo(NavigationConfigurationData value)
    {
      this.ID = value.ID;
      this.TypeID = value.TypeID;
      this.TypeName = value.TypeName;
      this.WorkspaceID = value.WorkspaceID;
      
      this.UserFqn = value.UserFqn;
      this.Value = value.Value;
    }
  }
}
