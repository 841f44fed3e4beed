using System;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Client;
using SourceCode.Categories.Client;

namespace SourceCode.Workflow.Common.HostedServers
{
    /// <summary>
    /// Category access for one named category system, over the connection held by Common.
    /// </summary>
    public class Categories : Common
    {
        private string _systemName = String.Empty;

        /// <summary>
        /// Initializes a new instance of the Categories class.
        /// </summary>
        /// <param name="connectionString">ConnectionString to K2 server.</param>
        /// <param name="systemName">Category System Name</param>
        public Categories(string connectionString, string systemName)
            : base(connectionString)
        {
            _systemName = systemName;
        }

        /// <summary>
        /// Initializes a new instance of the Categories class.
        /// </summary>
        /// <param name="serverName">Server on which K2 is installed.</param>
        /// <param name="serverPort">Port on which K2 is installed.</param>
        /// <param name="systemName">Category System Name</param>
        public Categories(string serverName, int serverPort, string systemName)
            : base(serverName, serverPort)
        {
            _systemName = systemName;
        }

        /// <summary>
        /// Initializes a new instance of the Categories class.
        /// </summary>
        /// <param name="connection">Connection to K2 server.</param>
        /// <param name="systemName">System Name</param>
        public Categories(BaseAPIConnection connection, string systemName)
            : base(connection)
        {
            _systemName = systemName;
        }

        /// <summary>
        /// Get the root category id
        /// </summary>
        /// <returns>root category id</returns>
        public int GetRootCategoryID()
        {
            // Each call builds a new CategoryServer on the shared connection. It returns -1 when
            // there is no manager or no root category.
            CategoryServer catServer = new CategoryServer { Connection = this.Connection };
            CategoryManager catManager = catServer.GetCategoryManager(this._systemName, false);
            if (catManager == null || catManager.RootCategory == null) return -1;
            return catManager.RootCategory.Id;
        }

        /// <summary>
        /// get category child collection
        /// </summary>
        /// <param name="categoryId">category id</param>
        /// <returns>categories array</returns>
        public Category[] GetCategories(int categoryId)
        {
            CategoryServer catServer = new CategoryServer { Connection = this.Connection };
            CategoryManager catManager = catServer.GetCategoryManager(this._systemName, true);
            // Returns null when there are no categories at all, but an empty array when only the
            // given id is not found; callers must handle both.
            if (catManager == null || catManager.Categories == null || catManager.Categories.Count == 0) return null;

            Category selectedCategory = catManager.Categories.GetCategoryById(categoryId);
            if (selectedCategory != null) return selectedCategory.GetChildCategories();

            return new Category[0];
        }

        /// <summary>
        /// Delete a Category Data - get id with getcategorydatacollection, for new category type specify GUID type
        /// </summary>
        /// <param name="data">Category Data</param>
        /// <param name="dataType">type</param>
        public void DeleteCategoryData(string data, CategoryServer.dataType dataType)
        {
            CategoryServer catServer = new CategoryServer { Connection = this.Connection };
            catServer.DeleteCategoryData(data, dataType);
        }

        /// <summary>
        /// Gets category data associated with a category
        /// </summary>
        /// <param name="categoryId"></param>
        /// <returns></returns>
        public CategoryDataCollection GetCategoryDataCollection(int categoryId)
        {
            CategoryServer catServer = new CategoryServer { Connection = this.Connection };

            // Unlike the two methods above, this one looks the system up by its id, which is
            // resolved from the name first.
            CategoryManager catManager = catServer.GetCategoryManager(catServer.GetCategorySystemId(this._systemName), true);

            if (catManager == null) return null;

            // Categories is not checked for null here, unlike in GetCategories.
            Category selectedCategory = catManager.Categories.GetCategoryById(categoryId);

            if (selectedCategory == null) return null;

            return selectedCategory.DataList;
        }

        /// <summary>
        /// Gets Categorydata associated with a category
        /// </summary>
        /// <param name="categoryId"></param>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public CategoryDataCollection GetCategoryDataCollection(int categoryId, CategoryServer.dataType dataType)
        {
            CategoryServer catServer = new CategoryServer { Connection = this.Connection };

            CategoryManager catManager = catServer.GetCategoryManagerData(catServer.GetCategorySystemId(this._systemName),
                true, dataType);

            if (catManager == null) return null;

            Category selectedCategory = catManager.Categories.GetCategoryById(categoryId);

            if (selectedCategory == null) return null;

            return selectedCategory.DataList;
        }
    }
}
