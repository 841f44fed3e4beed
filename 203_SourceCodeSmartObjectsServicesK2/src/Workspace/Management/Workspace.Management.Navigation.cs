/*
 * Wraps navigation configuration, target type and link style records in item subclasses. Each
 * single Convert creates a new item and fills it through CopyTo, and each list Convert maps every
 * element into an array in the same order. A null record or null list gives null, so a null
 * element inside a list becomes a null entry in the result.
 */
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.K2Management.Workspace.Management
{
    /// <summary>
    /// Item form of a navigation configuration record, built only through Convert.
    /// </summary>
    public class NavigationConfigurationDataItem : NavigationConfigurationData
    {
        internal static NavigationConfigurationDataItem Convert(NavigationConfigurationData navigationConfigurationData)
        {
            if(navigationConfigurationData == null)
            {
                return null;
            }
            NavigationConfigurationDataItem result = new NavigationConfigurationDataItem();
            // CopyTo reads from its argument and writes into the new item, so the argument is left
            // unchanged.
            result.CopyTo(navigationConfigurationData);
            return result;
        }

        internal static NavigationConfigurationDataItem[] Convert(IList<NavigationConfigurationData> navigationConfigurationDataList)
        {
            if(navigationConfigurationDataList == null)
            {
                return null;
            }

            List<NavigationConfigurationDataItem> result = new List<NavigationConfigurationDataItem>();

            foreach(NavigationConfigurationData navigationConfigurationData in navigationConfigurationDataList)
            {
                // Order and count match the input; a null element is added as null.
                result.Add(Convert(navigationConfigurationData));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Copies six fields; any other members of the base type keep their defaults on the new
        /// item.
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

    /// <summary>
    /// Item form of a navigation target type record.
    /// </summary>
    public class NavigationTargetTypeDataItem : NavigationTargetTypeData
    {
        internal static NavigationTargetTypeDataItem Convert(NavigationTargetTypeData navigationTargetTypeData)
        {
            if(navigationTargetTypeData == null)
            {
                return null;
            }
            NavigationTargetTypeDataItem result = new NavigationTargetTypeDataItem();
            // Fills the new item from the record through CopyTo.
            result.CopyTo(navigationTargetTypeData);
            return result;
        }

        internal static NavigationTargetTypeDataItem[] Convert (IList<NavigationTargetTypeData> navigationTargetTypeDataList)
        {
            if(navigationTargetTypeDataList == null)
            {
                return null;
            }

            List<NavigationTargetTypeDataItem> result = new List<NavigationTargetTypeDataItem>();

            foreach(NavigationTargetTypeData navigationTargetTypeData in navigationTargetTypeDataList)
            {
                // Same element-by-element mapping as the configuration list Convert.
                result.Add(Convert(navigationTargetTypeData));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Copies only ID, Name and Description.
        /// </summary>
        internal void CopyTo(NavigationTargetTypeData value)
        {
            this.ID = value.ID;
            this.Name = value.Name;
            this.Description = value.Description;
        }
    }

    /// <summary>
    /// Item form of a navigation link style record.
    /// </summary>
    public class NavigationLinkStyleDataItem : NavigationLinkStyleData
    {
        internal static NavigationLinkStyleDataItem Convert(NavigationLinkStyleData navigationLinkStyleData)
        {
            if(navigationLinkStyleData == null)
            {
                return null;
            }
            NavigationLinkStyleDataItem result = new NavigationLinkStyleDataItem();
            // Fills the new item from the record through CopyTo.
            result.CopyTo(navigationLinkStyleData);
            return result;
        }

        internal static NavigationLinkStyleDataItem[] Convert(IList<NavigationLinkStyleData> navigationLinkStyleDataList)
        {
            if(navigationLinkStyleDataList == null)
            {
                return null;
            }

            List<NavigationLinkStyleDataItem> result = new List<NavigationLinkStyleDataItem>();

            foreach(NavigationLinkStyleData navigationLinkStyleData in navigationLinkStyleDataList)
            {
                // Order and count match the input; a null element is added as null.
                result.Add(Convert(navigationLinkStyleData));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Copies ID, Name, Description and IsSystem.
        /// </summary>
        internal void CopyTo(NavigationLinkStyleData value)
        {
            this.ID = value.ID;
            this.Name = value.Name;
            this.Description = value.Description;
            this.IsSystem = value.IsSystem;
        }
    }
}
