/*
 * Internal contract for navigation link data. It lists, loads, saves and deletes links, toggles
 * visibility by Guid, and lists link styles and target types, each through its own filter object.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.K2Management
{
    internal interface INavigationLinkDataRepository
    {
        IList<NavigationLinkData> List(NavigationLinkData filter);
        NavigationLinkData Load(Guid id);
        Guid Save(NavigationLinkData navigationLinkData);
        void Delete(Guid id);
        /// <summary>
        /// Answers whether a link name is already present under a header of the given scheme.
        /// </summary>
        bool ExistsInHeader(Guid schemeID, string headerName, string linkName);
        IList<NavigationLinkStyleData> ListNavigationLinkStyles(NavigationLinkStyleData navigationLinkStyleDataFilter);
        IList<NavigationTargetTypeData> ListNavigationTargetTypes(NavigationTargetTypeData navigationTargetTypeDataFilter);
        void SetItemVisible(Guid id, bool visible);
    }
}
