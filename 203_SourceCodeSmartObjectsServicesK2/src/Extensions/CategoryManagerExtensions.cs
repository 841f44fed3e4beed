/*
 * Walks a category tree held by a CategoryManager to collect descendant ids, stored data entries
 * and SmartObject GUIDs, builds backslash-separated category paths, and looks up a category by id,
 * throwing when it is absent. GetCategoryData uses GetAllChildCategories for the full list of
 * descendants, and GetSmartObjects filters that output. All three are lazy iterators, so nothing
 * is read until the result is enumerated. The SetCategories overloads start at the category whose
 * id is SystemId and descend through GetChildCategories, writing the paths they build into the
 * Categories text of matching SmartObjectInfo items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Categories.Client;
using SourceCode.SmartObjects.Services.K2Management.Properties;
using SourceCode.SmartObjects.Services.K2Management.SmartObjects.Management;
namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    static class CategoryManagerExtensions
    {
        /// <summary>
        /// Depth-first and post-order: every descendant of a child is yielded before that child, so
        /// for A with child B and grandchild C the sequence is C, B. An unknown id yields nothing
        /// rather than throwing.
        /// </summary>
        internal static IEnumerable<int> GetAllChildCategories(this CategoryManager categoryManager, int categoryId)
        {
            var category = categoryManager.Categories.OfType<Category>().FirstOrDefault(i => i.Id == categoryId);
            if (category == null)
                yield break;

            foreach (var childId in category.ChildCategoryIds)
            {
                foreach (var childChildId in GetAllChildCategories(categoryManager, childId.Value))
                {
                    yield return childChildId;
                }
                yield return childId.Value;
            }
        }

        internal static IEnumerable<CategoryData> GetCategoryData(this CategoryManager categoryManager, int CategoryId, bool SearchAllChildren)
        {
            var category = categoryManager.Categories.FirstOrDefault(i => i.Id == CategoryId);
            if (category == null)
                yield break;

            foreach (var data in category.DataList.EmptyIfNull())
            {
                yield return data;
            }
            // The recursive call passes false because GetAllChildCategories already returns
            // descendants at every level; passing true would yield grandchildren's data more than
            // once.
            if (SearchAllChildren)
            {
                foreach (var childId in GetAllChildCategories(categoryManager, CategoryId))
                {
                    foreach (var categoryData in GetCategoryData(categoryManager, childId, false))
                    {
                        yield return categoryData;
                    }
                }
            }
        }

        /// <summary>
        /// Recursion stops at a category with no parent and returns empty for it, so the top
        /// category's name never appears: for root &gt; A &gt; B the result is A\B, and a direct
        /// child of the root gets just its own name.
        /// </summary>
        internal static string GetFullName(this CategoryManager categoryManager, Category category)
        {
            if (category == null || category.ParentCategory == null)
                return string.Empty;
            var name = categoryManager.GetFullName(category.ParentCategory);
            if (!string.IsNullOrEmpty(name))
                return $@"{name}\{category.Name}";
            return category.Name;
        }
        internal static IEnumerable<Guid> GetSmartObjects(this CategoryManager categoryManager, int CategoryId, bool SearchAllChildren)
        {
            // new Guid throws FormatException when the Data of a SmartObject entry is not a GUID
            // string.
            return categoryManager.GetCategoryData(CategoryId, SearchAllChildren).Where((c) => c.DataType == CategoryServer.dataType.SmartObject).Select((c) => new Guid(c.Data));
        }

        internal static void SetCategories(this CategoryManager catManager, IEnumerable<SmartObjectInfo> smartObjects)
        {
            var cat = catManager.Categories.GetCategoryById(catManager.SystemId);
            if (cat != null)
            {
                // Starting from the system category's children with an empty path keeps the system
                // category's own name out of every path.
                SetCategories(cat.GetChildCategories(), smartObjects);
            }
        }

        internal static void SetCategories(Category[] categories, IEnumerable<SmartObjectInfo> smartObjects)
        {
            foreach (var cat in categories)
            {
                SetCategories(cat, smartObjects, string.Empty);
            }
        }

        /// <summary>
        /// Builds the path from Metadata.DisplayName, not Name as GetFullName does. For each
        /// SmartObject entry whose Data parses as a GUID, it appends the path to the matching
        /// SmartObjectInfo, comma-separated after any existing value; an object listed under
        /// Finance and Finance\Reports ends with Finance,Finance\Reports. Entries that are not
        /// GUIDs, or that have no matching info, are skipped.
        /// </summary>
        internal static void SetCategories(Category category, IEnumerable<SmartObjectInfo> smartObjects, string currentCategory)
        {
            var childCats = category.GetChildCategories();

            // The separator is added only when a parent path exists, so top-level categories get
            // no leading backslash.
            if (!string.IsNullOrEmpty(currentCategory))
                currentCategory += "\\";

            currentCategory += category.Metadata.DisplayName;

            foreach (var data in category.DataList)
            {
                if (data.DataType == CategoryServer.dataType.SmartObject)
                {
                    Guid smartObjectGuid;
                    if (Guid.TryParse(data.Data, out smartObjectGuid))
                    {
                        var info = smartObjects.FirstOrDefault(i => i.Guid == smartObjectGuid);
                        if (info != null)
                        {
                            if (!string.IsNullOrEmpty(info.Categories))
                            {
                                info.Categories = info.Categories + "," + currentCategory;
                            }
                            else
                            {
                                info.Categories = currentCategory;
                            }
                        }
                    }
                }
            }
            foreach (var childCat in childCats)
            {
                SetCategories(childCat, smartObjects, currentCategory);
            }
        }

        /// <summary>
        /// Throws a plain Exception naming the missing id, so callers can use the returned category
        /// without a null check.
        /// </summary>
        internal static Category VerifyCategory(this CategoryManager categoryManager, int CategoryId)
        {
            var category = categoryManager.Categories.Where(i => i.Id == CategoryId).FirstOrDefault();
            if (category == null)
            {
                string versionMessage = Resources.ErrorCategoryDoesNotExist + " " + Resources.CategoryId + ":" + CategoryId;
                throw new Exception(versionMessage);
            }

            return category;
        }
    }
}
