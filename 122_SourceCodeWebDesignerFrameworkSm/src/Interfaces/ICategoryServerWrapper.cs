/*
 * Defines a category server that builds category managers for a system id, with options to load
 * category data filtered by data type and to include orphan categories. It can also look up data
 * by id.
 */
using SourceCode.Categories.Client;

namespace SourceCode.WebDesigner.Framework.SmartForms.Interfaces
{
    public interface ICategoryServerWrapper
    {
        ICategoryManagerWrapper GetCategoryManager(int systemId, bool getCategoryData, bool includeOrphanCategories);

        ICategoryManagerWrapper GetCategoryManagerData(int systemId, bool getCategoryData, CategoryServer.dataType dataTypes, bool includeOrphanCategories);

        int GetCategoryDataById(string dataId, string dataTypes);
    }
}
