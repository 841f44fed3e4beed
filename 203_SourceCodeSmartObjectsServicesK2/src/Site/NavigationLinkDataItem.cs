/*
 * Turns NavigationLinkData entities from the repository into NavigationLinkDataItem objects for
 * ManagementService to return, building a new derived instance and copying each link field into
 * it. Null input gives null for both the single and the list Convert, and the list form keeps
 * element order, with a null element becoming a null entry.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.K2Management.Site
{
    public class NavigationLinkDataItem : NavigationLinkData
    {
        internal static NavigationLinkDataItem Convert(NavigationLinkData navigationLinkData)
        {
            if (navigationLinkData == null)
            {
                return null;
            }

            NavigationLinkDataItem result = new NavigationLinkDataItem();
            // CopyTo reads from the argument and writes into this new instance.
            result.CopyTo(navigationLinkData);

            return result;
        }

        /// <summary>
        /// Converts each element with the single overload and collects the results into a new
        /// array.
        /// </summary>
        internal static NavigationLinkDataItem[] Convert(IList<NavigationLinkData> navigationLinkDataList)
        {
            if (navigationLinkDataList == null)
            {
                return null;
            }

            List<NavigationLinkDataItem> navigationLinkDataItemList = new List<NavigationLinkDataItem>();
            foreach (NavigationLinkData navigationLinkData in navigationLinkDataList)
            {
                navigationLinkDataItemList.Add(Convert(navigationLinkData));
            }

            return navigationLinkDataItemList.ToArray();
        }

        #region Convert NavigationLinkData to NavigationLinkDataItem

        /// <summary>
        /// Copies every link field, including Culture and the style, icon and target fields, from
        /// value into this instance.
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
            Culture = value.Culture;
        }

        #endregion Convert NavigationLinkData to NavigationLinkDataItem
    }
}
