/*
 * Turns a user default workspace record into the item that GetUserDefaultWorkspaceID returns,
 * copying only DefaultWorkspaceID and IsUserDefault onto a new instance; null input gives null.
 */
using System.Collections.Generic;
using K2ManagementMetaData = SourceCode.SmartObjects.Services.K2Management.Attributes;

namespace SourceCode.SmartObjects.Services.K2Management.Site
{
  public class NavigationUserDefaultWorkspaceDataItem : NavigationUserDefaultWorkspaceData
  {
    internal static NavigationUserDefaultWorkspaceDataItem Convert(NavigationUserDefaultWorkspaceData navigationUserDefaultWorkspaceData)
    {
      if (navigationUserDefaultWorkspaceData == null)
        return null;
      var item = new NavigationUserDefaultWorkspaceDataItem();
      item.CopyTo(navigationUserDefaultWorkspaceData);
      return item;
    }

    internal void CopyTo(NavigationUserDefaultWorkspaceData value)
    {      
      this.DefaultWorkspaceID = value.DefaultWorkspaceID;
      this.IsUserDefault = value.IsUserDefault;
    }
  }
}
