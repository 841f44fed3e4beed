/*
 * Flattens a ViewInfo from the forms management API into a plain object. Creator and modifier
 * display names come from the supplied cache, and a vanity-encoded name is derived from Name. It
 * differs from SmartFormInfo in having no IsApplication or CategoryPath. Convert handles one view,
 * and GetEnumerable maps a sequence lazily.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Forms.Management
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Extensions;

    using SourceCode.Forms.Management;
    using SourceCode.Forms.Utilities;

    using SourceCode.SmartObjects.Services.K2Management.Model.Cache;

    public class SmartViewInfo
    {
        public Guid Guid { get; set; }

        public string DisplayName { get; set; }

        public string VanityEncodedName { get; set; }

        public string Name { get; set; }

        public ViewParameter[] Parameters { get; set; }

        public int Version { get; set; }

        public string CreatedBy { get; set; }

        public string CheckedOutBy { get; set; }

        public bool IsCheckedOut { get; set; }

        public string CreatedByDisplayName { get; set; }

        public DateTime CreatedDate { get; set; }

        public string ModifiedBy { get; set; }

        public string ModifiedByDisplayName { get; set; }

        public DateTime ModifiedDate { get; set; }

        /// <summary>
        /// IsSystem can be set only inside this class, which Convert does.
        /// </summary>
        public bool IsSystem { get; private set; }

        /// <summary>
        /// Returns null for a null view. Otherwise userRoleManagerCache must not be null, since
        /// both display name lookups call it. Parameters are converted eagerly with ToArray.
        /// </summary>
        internal static SmartViewInfo Convert(ViewInfo viewInfo, UserRoleManagerCache userRoleManagerCache)
        {
            if (viewInfo == null)
            {
                return null;
            }

            return new SmartViewInfo
            {
                DisplayName = viewInfo.DisplayName, Name = viewInfo.Name, Parameters = ViewParameter.GetEnumerable(viewInfo.Parameters).ToArray(),
                Version = viewInfo.Version, CreatedBy = viewInfo.CreatedBy, CreatedByDisplayName = userRoleManagerCache.GetUserGroupDisplayName(viewInfo.CreatedBy), CreatedDate = viewInfo.CreatedDate,
                ModifiedBy = viewInfo.ModifiedBy, ModifiedByDisplayName = userRoleManagerCache.GetUserGroupDisplayName(viewInfo.ModifiedBy), ModifiedDate = viewInfo.ModifiedDate, CheckedOutBy = viewInfo.CheckedOutBy,
                IsCheckedOut = viewInfo.IsCheckedOut, Guid = viewInfo.Guid, VanityEncodedName = UrlHelper.VanityEncode(viewInfo.Name), IsSystem = viewInfo.IsSystem
            };
        }

        /// <summary>
        /// A null collection yields an empty sequence instead of throwing. Each element is
        /// converted only as the caller reaches it, and null elements come out as null.
        /// </summary>
        internal static IEnumerable<SmartViewInfo> GetEnumerable(IEnumerable<ViewInfo> viewInfoCollection, UserRoleManagerCache userRoleManagerCache)
        {
            if (viewInfoCollection == null)
            {
                yield break;
            }

            foreach (ViewInfo viewInfo in viewInfoCollection)
            {
                yield return Convert(viewInfo, userRoleManagerCache);
            }
        }
    }
}
