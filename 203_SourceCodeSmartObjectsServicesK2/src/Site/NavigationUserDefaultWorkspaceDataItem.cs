/*
 * Wraps a NavigationUserDefaultWorkspaceData entity as a NavigationUserDefaultWorkspaceDataItem
 * for GetUserDefaultWorkspaceID, returning null for null input and otherwise copying both fields
 * into a new instance.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Site
{
    public class NavigationUserDefaultWorkspaceDataItem : NavigationUserDefaultWorkspaceData
    {
        internal static NavigationUserDefaultWorkspaceDataItem Convert(NavigationUserDefaultWorkspaceData navigationUserDefaultWorkspaceData)
        {
            if (navigationUserDefaultWorkspaceData == null)
            {
                return null;
            }

            NavigationUserDefaultWorkspaceDataItem result = new NavigationUserDefaultWorkspaceDataItem();
            result.CopyTo(navigationUserDefaultWorkspaceData);

            return result;
        }

        #region Convert NavigationUserDefaultWorkspaceData to NavigationUserDefaultWorkspaceDataItem

        /// <summary>
        /// Copies DefaultWorkspaceID and IsUserDefault from value into this instance.
        /// </summary>
        internal void CopyTo(NavigationUserDefaultWorkspaceData value)
        {
            DefaultWorkspaceID = value.DefaultWorkspaceID;
            IsUserDefault = value.IsUserDefault;
        }

        #endregion Convert NavigationUserDefaultWorkspaceData to NavigationUserDefaultWorkspaceDataItem
    }
}
