/*
 * Wraps NavigationConfigurationData entities from the repository as
 * NavigationConfigurationDataItem objects that ManagementService returns, copying each field into
 * a new instance of the derived type. Both Convert forms return null for null input, and the list
 * form keeps element order, with each null element becoming a null entry in the array.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.K2Management.Site
{
    public class NavigationConfigurationDataItem : NavigationConfigurationData
    {
        internal static NavigationConfigurationDataItem Convert(NavigationConfigurationData navigationConfigurationData)
        {
            if (navigationConfigurationData == null)
            {
                return null;
            }

            NavigationConfigurationDataItem result = new NavigationConfigurationDataItem();
            // CopyTo fills this new instance from the argument, despite the direction its name
            // suggests.
            result.CopyTo(navigationConfigurationData);

            return result;
        }

        /// <summary>
        /// The list form calls the single Convert for each element and returns a new array.
        /// </summary>
        internal static NavigationConfigurationDataItem[] Convert(IList<NavigationConfigurationData> navigationConfigurationDataList)
        {
            if (navigationConfigurationDataList == null)
            {
                return null;
            }

            List<NavigationConfigurationDataItem> navigationConfigurationDataItemList = new List<NavigationConfigurationDataItem>();
            foreach (NavigationConfigurationData navigationConfigurationData in navigationConfigurationDataList)
            {
                navigationConfigurationDataItemList.Add(Convert(navigationConfigurationData));
            }

            return navigationConfigurationDataItemList.ToArray();
        }

        #region Convert NavigationConfigurationData to NavigationConfigurationDataItem

        /// <summary>
        /// Copies six fields from value into this instance.
        /// </summary>
        internal void CopyTo(NavigationConfigurationData value)
        {
            ID = value.ID;
            TypeID = value.TypeID;
            TypeName = value.TypeName;
            WorkspaceID = value.WorkspaceID;
            UserFqn = value.UserFqn;
            Value = value.Value;
        }

        #endregion Convert NavigationConfigurationData to NavigationConfigurationDataItem
    }
}
