/*
 * Adds or removes category data entries on a CategoryServer. The DataType text is converted to the
 * server's data type enum by case-insensitive name, and Enum.Parse throws ArgumentException for an
 * unknown name.
 */
using System;
using System.Linq;
using SourceCode.Categories.Client;

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    static class CategoryServerExtensions
    {
        internal static void AddCategoryData(this CategoryServer categoryServer, CategoryManager categoryManager, Categories.Client.CategoryData CategoryData)
        {
            var dType = (CategoryServer.dataType)Enum.Parse(typeof(CategoryServer.dataType), CategoryData.DataType, true);
            // VerifyCategory throws before anything is added if the target category id does not
            // exist.
            var timeUpdatedChildCategory = categoryManager.VerifyCategory(CategoryData.CategoryId);

            categoryServer.AddCategoryData(timeUpdatedChildCategory, CategoryData.Data, dType, CategoryData.DisplayName);
        }

        internal static void DeleteCategoryData(this CategoryServer categoryServer, CategoryManager categoryManager, Categories.Client.CategoryData CategoryData)
        {
            var dataType = (CategoryServer.dataType)Enum.Parse(typeof(CategoryServer.dataType), CategoryData.DataType, true);

            // Matches by type and data only, across category 1 and all its descendants, so
            // CategoryId does not limit what is deleted. ToArray takes a snapshot of the matches
            // before any entry is deleted.
            foreach (var categoryData in categoryManager.GetCategoryData(1, SearchAllChildren: true).Where(d => d.DataType == dataType && d.Data == CategoryData.Data).ToArray())
            {
                categoryServer.DeleteCategoryData(categoryData);
            }
        }
    }
}
