/*
 * Adapts a CategoryServer to ICategoryServerWrapper. The two manager calls pass their arguments
 * unchanged and wrap the returned CategoryManager in a new CategoryManagerWrapper.
 * GetCategoryDataById returns the server's integer result as is. FormsServiceProvider creates this
 * wrapper around a CategoryServer that carries the forms manager's connection.
 */
using SourceCode.Categories.Client;
using SourceCode.WebDesigner.Framework.SmartForms.Interfaces;
// ReSharper disable UnusedMember.Global

namespace SourceCode.WebDesigner.Framework.SmartForms.Wrappers
{
    /// <summary>
    /// Wrapper for <see cref="SourceCode.Categories.Client.CategoryServer"/>
    /// </summary>
    public class CategoryServerWrapper : ICategoryServerWrapper
    {
        private readonly CategoryServer _categoryServer;

        public CategoryServerWrapper(CategoryServer categoryServer)
        {
            _categoryServer = categoryServer;
        }

        public ICategoryManagerWrapper GetCategoryManager(int systemId, bool getCategoryData, bool includeOrphanCategories) { return _categoryServer.GetCategoryManager(systemId, getCategoryData, includeOrphanCategories).ToCategoryManagerWrapper(); }
        /// <summary>
        /// Takes the same arguments as GetCategoryManager plus a dataTypes value, which goes to the
        /// server unchanged.
        /// </summary>
        public ICategoryManagerWrapper GetCategoryManagerData(int systemId, bool getCategoryData, CategoryServer.dataType dataTypes, bool includeOrphanCategories) { return _categoryServer.GetCategoryManagerData(systemId, getCategoryData, dataTypes, includeOrphanCategories).ToCategoryManagerWrapper(); }
        public int GetCategoryDataById(string dataId, string dataTypes) { return _categoryServer.GetCategoryDataById(dataId, dataTypes); }
    }
}
