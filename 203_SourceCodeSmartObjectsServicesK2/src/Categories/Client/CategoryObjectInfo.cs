/*
 * Builds the detail rows listed for category contents by adding audit data and resolved user
 * display names to CategoryObject entries. GetEnumerable walks the objects lazily: entries without
 * CategoryData, which are categories, get only the basic fields from Convert. Data items are
 * routed by CategoryDataType to a type-specific converter. Each converter calls Convert for Id,
 * Name, DisplayName and Type, then copies creator, modifier and dates from its info object and
 * asks UserRoleManagerCache for display names. A converter returns null when its info object is
 * missing; such items, like data types the switch does not list, are left out.
 */
using System;
using SourceCode.SmartObjects.Services.K2Management.Model.Cache;
using SourceCode.SmartObjects.Services.K2Management.Properties;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.K2Management.Categories.Client
{
    /// <summary>
    /// CategoryObject information.
    /// </summary>
    public class CategoryObjectInfo
    {
        /// <summary>
        /// CreatedBy name.
        /// </summary>
        public string CreatedBy
        {
            get;
            set;
        }

        /// <summary>
        /// CreatedBy display name.
        /// </summary>
        public string CreatedByDisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// CreatedDate.
        /// </summary>
        public DateTime CreatedDate
        {
            // Stays at default(DateTime) for category rows and workflow steps, since neither path
            // sets it.
            get;
            set;
        }

        /// <summary>
        /// Item unique identifier.
        /// </summary>
        public string Id
        {
            // Starts as CategoryObject.Id; forms and views overwrite it with their Guid string.
            get;
            set;
        }

        /// <summary>
        /// ModifiedBy name.
        /// </summary>
        public string ModifiedBy
        {
            get;
            set;
        }

        /// <summary>
        /// ModifiedBy display name.
        /// </summary>
        public string ModifiedByDisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// ModifiedDate.
        /// </summary>
        public DateTime ModifiedDate
        {
            get;
            set;
        }

        /// <summary>
        /// Item name.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Item display name.
        /// </summary>
        public string DisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// Item status.
        /// </summary>
        public string Status
        {
            // Set only for checked-out forms and views; null for everything else.
            get;
            set;
        }

        /// <summary>
        /// Item type.
        /// </summary>
        public string Type
        {
            get;
            set;
        }

        /// <summary>
        /// Lazy iterator: items are converted one at a time as the caller enumerates, and
        /// enumerating again repeats every conversion and call to the cache.
        /// </summary>
        internal static IEnumerable<CategoryObjectInfo> GetEnumerable(IEnumerable<CategoryObject> categoryObjects, UserRoleManagerCache userRoleManagerCache)
        {
            foreach (CategoryObject categoryObject in categoryObjects)
            {
                // A null CategoryData marks a category row built by
                // CategoryObject.Convert(Category), so only the base fields apply.
                if (categoryObject.CategoryData == null)
                {
                    yield return Convert(categoryObject);
                }
                else
                {
                    // Stays null for any data type other than the six named in the switch, so
                    // those items are skipped.
                    CategoryObjectInfo categoryObjectInfo = null;
                    switch (categoryObject.CategoryData.CategoryDataType)
                    {
                        case SourceCode.Categories.Client.CategoryServer.dataType.SmartObject:
                            categoryObjectInfo = ConvertSmartObject(categoryObject, userRoleManagerCache);
                        break;
                        case SourceCode.Categories.Client.CategoryServer.dataType.View:
                            categoryObjectInfo = ConvertView(categoryObject, userRoleManagerCache);
                        break;
                        case SourceCode.Categories.Client.CategoryServer.dataType.Form:
                            categoryObjectInfo = ConvertForm(categoryObject, userRoleManagerCache);
                        break;
                        // Both thin-client kinds read ProcessInfo and so go through the same
                        // converter.
                        case SourceCode.Categories.Client.CategoryServer.dataType.ThinClientProcess:
                        case SourceCode.Categories.Client.CategoryServer.dataType.ThinClientServiceObject:
                            categoryObjectInfo = ConvertThinClientProcess(categoryObject, userRoleManagerCache);
                        break;
                        case SourceCode.Categories.Client.CategoryServer.dataType.WorkflowStep:
                            categoryObjectInfo = ConvertWorkflowStep(categoryObject, userRoleManagerCache);
                        break;
                    }

                    // Also null when the matching info object is missing; such items are dropped
                    // rather than yielded as partial rows.
                    if (categoryObjectInfo != null)
                    {
                        yield return categoryObjectInfo;
                    }
                }
            }
        }

        /// <summary>
        /// Copies only the four identity fields; the audit fields stay null or default(DateTime)
        /// until a type-specific converter fills them.
        /// </summary>
        private static CategoryObjectInfo Convert(CategoryObject categoryObject)
        {
            if (categoryObject == null)
            {
                throw new ArgumentNullException("categoryObject");
            }

            return new CategoryObjectInfo()
            {
                Id = categoryObject.Id,
                Name = categoryObject.Name,
                DisplayName = categoryObject.DisplayName,
                Type = categoryObject.Type
            };
        }

        private static CategoryObjectInfo ConvertForm(CategoryObject categoryObject, UserRoleManagerCache userRoleManagerCache)
        {
            // Without FormInfo the item yields nothing; the null-conditional access also covers a
            // null categoryObject or CategoryData.
            if (categoryObject?.CategoryData?.FormInfo == null)
            {
                return null;
            }

            CategoryObjectInfo categoryObjectInfo = Convert(categoryObject);

            categoryObjectInfo.CreatedBy = categoryObject.CategoryData.FormInfo.CreatedBy;
            categoryObjectInfo.CreatedDate = categoryObject.CategoryData.FormInfo.CreatedDate;
            categoryObjectInfo.ModifiedBy = categoryObject.CategoryData.FormInfo.ModifiedBy;
            categoryObjectInfo.ModifiedDate = categoryObject.CategoryData.FormInfo.ModifiedDate;
            // Display names for both creator and modifier come from the cache, while the raw names
            // stay in CreatedBy and ModifiedBy.
            categoryObjectInfo.CreatedByDisplayName = userRoleManagerCache.GetUserGroupDisplayName(categoryObject.CategoryData.FormInfo.CreatedBy);
            categoryObjectInfo.ModifiedByDisplayName = userRoleManagerCache.GetUserGroupDisplayName(categoryObject.CategoryData.FormInfo.ModifiedBy);
            // Overrides the Id from Convert with the form's Guid, so form rows are keyed by Guid
            // rather than by the category data string.
            categoryObjectInfo.Id = categoryObject.CategoryData.FormInfo.Guid.ToString();
            if (categoryObject.CategoryData.FormInfo.IsCheckedOut)
            {
                // Status joins the resource prefix and the checking-out user's display name, with
                // no separator added here. When the form is not checked out, Status stays null.
                categoryObjectInfo.Status = Resources.CheckedOutByMessage + userRoleManagerCache.GetUserGroupDisplayName(categoryObject.CategoryData.FormInfo.CheckedOutBy);
            }

            return categoryObjectInfo;
        }

        private static CategoryObjectInfo ConvertSmartObject(CategoryObject categoryObject, UserRoleManagerCache userRoleManagerCache)
        {
            // SmartObject rows keep the Id from Convert and never get a Status.
            if (categoryObject?.CategoryData?.SmartObjectInfo == null)
            {
                return null;
            }

            CategoryObjectInfo categoryObjectInfo = Convert(categoryObject);

            categoryObjectInfo.ModifiedBy = categoryObject.CategoryData.SmartObjectInfo.ModifiedBy;
            categoryObjectInfo.ModifiedByDisplayName = userRoleManagerCache.GetUserGroupDisplayName(categoryObject.CategoryData.SmartObjectInfo.ModifiedBy);
            categoryObjectInfo.CreatedBy = categoryObject.CategoryData.SmartObjectInfo.CreatedBy;
            categoryObjectInfo.CreatedByDisplayName = userRoleManagerCache.GetUserGroupDisplayName(categoryObject.CategoryData.SmartObjectInfo.CreatedBy);
            // SmartObjectInfo names its creation timestamp CreateDate, unlike the CreatedDate read
            // from the other info types.
            categoryObjectInfo.CreatedDate = categoryObject.CategoryData.SmartObjectInfo.CreateDate;
            categoryObjectInfo.ModifiedDate = categoryObject.CategoryData.SmartObjectInfo.ModifiedDate;

            return categoryObjectInfo;
        }

        private static CategoryObjectInfo ConvertThinClientProcess(CategoryObject categoryObject, UserRoleManagerCache userRoleManagerCache)
        {
            // ProcessInfo serves both ThinClientProcess and ThinClientServiceObject items; no
            // Status or Id override is applied.
            if (categoryObject?.CategoryData?.ProcessInfo == null)
            {
                return null;
            }

            CategoryObjectInfo categoryObjectInfo = Convert(categoryObject);

            categoryObjectInfo.ModifiedBy = categoryObject.CategoryData.ProcessInfo.ModifiedBy;
            categoryObjectInfo.ModifiedByDisplayName = userRoleManagerCache.GetUserGroupDisplayName(categoryObject.CategoryData.ProcessInfo.ModifiedBy);
            categoryObjectInfo.CreatedBy = categoryObject.CategoryData.ProcessInfo.CreatedBy;
            categoryObjectInfo.CreatedByDisplayName = userRoleManagerCache.GetUserGroupDisplayName(categoryObject.CategoryData.ProcessInfo.CreatedBy);
            categoryObjectInfo.CreatedDate = categoryObject.CategoryData.ProcessInfo.CreatedDate;
            categoryObjectInfo.ModifiedDate = categoryObject.CategoryData.ProcessInfo.ModifiedDate;

            return categoryObjectInfo;
        }

        private static CategoryObjectInfo ConvertWorkflowStep(CategoryObject categoryObject, UserRoleManagerCache userRoleManagerCache)
        {
            // Only checks that WizardStepInfo exists; the row carries just the base fields from
            // Convert, with no audit data or display names.
            if (categoryObject?.CategoryData?.WizardStepInfo == null)
            {
                return null;
            }

            CategoryObjectInfo categoryObjectInfo = Convert(categoryObject);

            return categoryObjectInfo;
        }

        private static CategoryObjectInfo ConvertView(CategoryObject categoryObject, UserRoleManagerCache userRoleManagerCache)
        {
            if (categoryObject?.CategoryData?.ViewInfo == null)
            {
                return null;
            }

            CategoryObjectInfo categoryObjectInfo = Convert(categoryObject);

            categoryObjectInfo.CreatedBy = categoryObject.CategoryData.ViewInfo.CreatedBy;
            categoryObjectInfo.CreatedDate = categoryObject.CategoryData.ViewInfo.CreatedDate;
            categoryObjectInfo.ModifiedBy = categoryObject.CategoryData.ViewInfo.ModifiedBy;
            categoryObjectInfo.ModifiedDate = categoryObject.CategoryData.ViewInfo.ModifiedDate;
            categoryObjectInfo.CreatedByDisplayName = userRoleManagerCache.GetUserGroupDisplayName(categoryObject.CategoryData.ViewInfo.CreatedBy);
            categoryObjectInfo.ModifiedByDisplayName = userRoleManagerCache.GetUserGroupDisplayName(categoryObject.CategoryData.ViewInfo.ModifiedBy);
            // As with forms, the view's Guid replaces the Id, and a checked-out view gets a Status
            // built the same way.
            categoryObjectInfo.Id = categoryObject.CategoryData.ViewInfo.Guid.ToString();
            if (categoryObject.CategoryData.ViewInfo.IsCheckedOut)
            {
                categoryObjectInfo.Status = Resources.CheckedOutByMessage + userRoleManagerCache.GetUserGroupDisplayName(categoryObject.CategoryData.ViewInfo.CheckedOutBy);
            }

            return categoryObjectInfo;
        }
    }
}
