using System;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.ServerProvider;

namespace SourceCode.WebDesigner.Interfaces.Providers
{
    /// <summary>
    /// What the designer site calls on the category management provider (CategoryManagementProvider implements it).
    /// </summary>
    public interface ICategoryManagementProvider : IDisposable
    {
        string CreateCategory(string name, int systemId = 1, int parentCategoryId = 1, string host = "standAlone");
        void LinkProcessToCategory(string host, string categoryId, string processId, string processName);
    }
}
