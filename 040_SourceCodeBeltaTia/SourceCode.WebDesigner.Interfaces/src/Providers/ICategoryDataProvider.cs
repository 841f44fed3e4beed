/*
 * Declares the category lookups the designer site calls. All of them return strings except
 * GetCategoryIdByDataId, which returns an int, and callers should dispose an implementation once
 * done.
 */
using System;
using Newtonsoft.Json.Linq;
using SourceCode.Categories.Client;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.ServerProvider;

namespace SourceCode.WebDesigner.Interfaces.Providers
{
    /// <summary>
    /// What the designer site calls on the category data provider (CategoryDataProvider implements it).
    /// </summary>
    public interface ICategoryDataProvider : IDisposable
    {
        string BrowseCategory(string host, string sourceItem);
        /// <summary>
        /// When systemId and host are left out they default to 1 and "standAlone", as they also do
        /// for GetCategoryById and GetCategoryByPath.
        /// </summary>
        string GetCategoryByDataId(string dataId, CategoryServer.dataType dataType, int systemId = 1, string host = "standAlone");
        int GetCategoryIdByDataId(string dataId, CategoryServer.dataType dataType);
        string GetCategoryById(int categoryId, int systemId = 1, string host = "standAlone");
        /// <summary>
        /// The category path may also be left out.
        /// </summary>
        string GetCategoryByPath(string categoryPath = "", int systemId = 1, string host = "standAlone");
        string GetFullPath(string category, int systemId, string host);
        string GetPrefixedCategoryNameById(string host, int categoryId, string siteUrl, string listId);
    }
}
