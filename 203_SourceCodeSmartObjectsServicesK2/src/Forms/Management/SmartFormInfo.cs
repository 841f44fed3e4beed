/*
 * Flattens a FormInfo from the forms management API into a plain object. It adds display names for
 * the creator and last modifier and a vanity-encoded copy of the name. Convert maps one form and
 * returns null for null input. GetEnumerable maps a sequence lazily and yields nothing when the
 * sequence is null. ManagementService uses these for its single-form lookup and its form listings.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Forms.Management
{
    using SourceCode.Forms.Management;
    using SourceCode.Forms.Utilities;
    using Model.Cache;
    using Extensions;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class SmartFormInfo
    {
        public Guid Guid { get; set; }

        public string DisplayName { get; set; }

        public string VanityEncodedName { get; set; }

        public string Name { get; set; }

        public bool IsApplication { get; set; }

        public FormParameter[] Parameters { get; set; }

        public int Version { get; set; }

        public string CreatedBy { get; set; }

        public string CheckedOutBy { get; set; }

        public bool IsCheckedOut { get; set; }

        public string CreatedByDisplayName { get; set; }

        public DateTime CreatedDate { get; set; }

        public string ModifiedBy { get; set; }

        public string ModifiedByDisplayName { get; set; }

        public DateTime ModifiedDate { get; set; }

        public string CategoryPath { get; set; }

        /// <summary>
        /// The setter is private, so only Convert in this class assigns IsSystem.
        /// </summary>
        public bool IsSystem { get; private set; }

        /// <summary>
        /// userRoleManagerCache must be non-null whenever formInfo is non-null, because both
        /// display name lookups call it. Parameters are converted right away with ToArray, and
        /// VanityEncodedName is computed from Name, not from DisplayName.
        /// </summary>
        internal static SmartFormInfo Convert(FormInfo formInfo, UserRoleManagerCache userRoleManagerCache)
        {
            if (formInfo == null)
            {
                return null;
            }

            return new SmartFormInfo
            {
                DisplayName = formInfo.DisplayName, Name = formInfo.Name, IsApplication = formInfo.IsApplication, Parameters = FormParameter.GetEnumerable(formInfo.Parameters).ToArray(),
                Version = formInfo.Version, CreatedBy = formInfo.CreatedBy, CreatedByDisplayName = userRoleManagerCache.GetUserGroupDisplayName(formInfo.CreatedBy), CreatedDate = formInfo.CreatedDate,
                ModifiedBy = formInfo.ModifiedBy, ModifiedByDisplayName = userRoleManagerCache.GetUserGroupDisplayName(formInfo.ModifiedBy), CheckedOutBy = formInfo.CheckedOutBy,
                ModifiedDate = formInfo.ModifiedDate, IsCheckedOut = formInfo.IsCheckedOut, Guid = formInfo.Guid, VanityEncodedName = UrlHelper.VanityEncode(formInfo.Name), CategoryPath = formInfo.CategoryPath, IsSystem = formInfo.IsSystem
            };
        }

        internal static IEnumerable<SmartFormInfo> GetEnumerable(IEnumerable<FormInfo> formInfoCollection, UserRoleManagerCache userRoleManagerCache)
        {
            if (formInfoCollection == null)
            {
                yield break;
            }

            // A null entry in the collection produces a null element, because Convert returns null
            // for it.
            foreach (FormInfo formInfo in formInfoCollection)
            {
                yield return Convert(formInfo, userRoleManagerCache);
            }
        }
    }
}
