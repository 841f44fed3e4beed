/*
 * Turns category-server content into a flat sequence of CategoryObject rows: one per matching
 * category, followed by one per data item. Each GetEnumerable overload reads a CategoryManager or
 * a CategoryExplorer and converts the matching categories through Convert(Category). It then wraps
 * their data items with CategoryData.GetEnumerable and the broker, and converts each item through
 * Convert(CategoryData). The CategoryData property stays null on category rows and holds the
 * wrapper on data-item rows, which is how later code tells the two kinds apart.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Categories.Client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SourceCode.Categories.Client;

    /// <summary>
    /// Represents a Category.
    /// </summary>
    public class CategoryObject
    {
        private const string _categoryType = "Category";

        /// <summary>
        /// DisplayName.
        /// </summary>
        public string DisplayName
        {
            get; set;
        }

        /// <summary>
        /// Has children information.
        /// </summary>
        public bool HasChildren
        {
            // Only category rows set this: it is true when the category has any child category or
            // any data item. Data-item rows leave it false.
            get; set;
        }

        /// <summary>
        /// CategoryObject Id.
        /// </summary>
        public string Id
        {
            get; set;
        }

        /// <summary>
        /// CategoryObject Name.
        /// </summary>
        public string Name
        {
            get; set;
        }

        /// <summary>
        /// Id of parent category.
        /// </summary>
        public string ParentCategoryId
        {
            get; set;
        }

        /// <summary>
        /// CategoryObject Type.
        /// </summary>
        public string Type
        {
            get; set;
        }

        internal CategoryData CategoryData
        {
            // Null for rows built from a Category; set to the source wrapper for data-item rows.
            get; set;
        }

        /// <summary>
        /// Type here is the constant "Category", and Id and ParentCategoryId are the numeric ids as
        /// strings, e.g. 42 becomes "42".
        /// </summary>
        internal static CategoryObject Convert(SourceCode.Categories.Client.Category value)
        {
            return new CategoryObject()
            {
                Id = value.Id.ToString(),
                ParentCategoryId = value.ParentCatId.ToString(),
                Name = value.Name,
                DisplayName = value.Metadata.DisplayName,
                Type = _categoryType,
                HasChildren = value.ChildCategoryIds.Any() || value.DataList.Any(),
            };
        }

        /// <summary>
        /// Id takes the item's Data string rather than a number, and Type is the name of the item's
        /// DataType, so data-item rows differ in both from category rows.
        /// </summary>
        internal static CategoryObject Convert(CategoryData value)
        {
            return new CategoryObject()
            {
                Id = value.Data,
                ParentCategoryId = value.CategoryId.ToString(),
                Name = value.Name,
                DisplayName = value.DisplayName,
                Type = value.DataType.ToString(),
                CategoryData = value
            };
        }

        internal static IEnumerable<CategoryObject> GetEnumerable(CategoryManager categoryManager, BrokerBase brokerBase, int? parentCategoryId = null)
        {
            // With a parent id, keeps only direct children, whose ParentCatId equals it. With
            // null, every category is kept.
            IEnumerable<Category> categories = categoryManager.Categories.OfType<Category>()
                .Where(i => parentCategoryId.HasValue ? i.ParentCatId == parentCategoryId : true);

            foreach (Category category in categories)
            {
                yield return Convert(category);
            }

            // Data items come from the parent category itself (Id equal to parentCategoryId), not
            // from its children, and are yielded after all categories. As an iterator, nothing is
            // read until the caller enumerates.
            IEnumerable<SourceCode.Categories.Client.CategoryData> categoryData = categoryManager.Categories.OfType<Category>()
                .Where(c => parentCategoryId.HasValue ? c.Id == parentCategoryId : true)
               .SelectMany(c => c.DataList, (c, d) => d);

            foreach (CategoryData data in CategoryData.GetEnumerable(categoryData, brokerBase))
            {
                yield return Convert(data);
            }
        }

        internal static IEnumerable<CategoryObject> GetEnumerable(CategoryExplorer categoryExplorer, BrokerBase brokerBase, int? parentCategoryId = null)
        {
            IEnumerable<Category> categories = categoryExplorer.Categories.Where(i => parentCategoryId.HasValue ? i.ParentCatId == parentCategoryId : true);

            foreach (Category category in categories)
            {
                yield return Convert(category);
            }

            // Data items are taken from every category the explorer holds; parentCategoryId
            // filters only the category rows above.
            IEnumerable<SourceCode.Categories.Client.CategoryData> categoryData = categoryExplorer.Categories
               .SelectMany(c => c.DataList, (c, d) => d);

            foreach (CategoryData data in CategoryData.GetEnumerable(categoryData, brokerBase))
            {
                yield return Convert(data);
            }
        }
    }
}
