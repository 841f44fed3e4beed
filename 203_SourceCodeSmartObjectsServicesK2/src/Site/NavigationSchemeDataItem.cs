/*
 * Turns NavigationSchemeData entities from the repository into NavigationSchemeDataItem objects
 * for ManagementService, creating a new derived instance and copying each scheme field into it.
 * Both Convert forms return null for null input, and the list form keeps element order, with null
 * elements becoming null entries.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.K2Management.Site
{
    public class NavigationSchemeDataItem : NavigationSchemeData
    {
        internal static NavigationSchemeDataItem Convert(NavigationSchemeData navigationSchemeData)
        {
            if (navigationSchemeData == null)
            {
                return null;
            }

            NavigationSchemeDataItem result = new NavigationSchemeDataItem();
            // CopyTo reads from the argument and fills this new instance.
            result.CopyTo(navigationSchemeData);

            return result;
        }

        /// <summary>
        /// Each element goes through the single Convert, and the results are returned as a new
        /// array.
        /// </summary>
        internal static NavigationSchemeDataItem[] Convert(IList<NavigationSchemeData> navigationSchemeDataList)
        {
            if (navigationSchemeDataList == null)
            {
                return null;
            }

            List<NavigationSchemeDataItem> navigationSchemeDataItemList = new List<NavigationSchemeDataItem>();
            foreach (NavigationSchemeData navigationSchemeData in navigationSchemeDataList)
            {
                navigationSchemeDataItemList.Add(Convert(navigationSchemeData));
            }

            return navigationSchemeDataItemList.ToArray();
        }

        #region Convert NavigationSchemeData to NavigationSchemeDataItem

        /// <summary>
        /// Copies every scheme field, including IsDefault, which GetSystemDefaultWorkspaceID
        /// filters on, from value into this instance.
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

        #endregion Convert NavigationSchemeData to NavigationSchemeDataItem
    }
}
