using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Xml;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities.Properties;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Authoring;
using Category = SourceCode.Categories.Client.Category;
using CategoryExplorer = SourceCode.Categories.Client.CategoryExplorer;
using CategoryManager = SourceCode.Categories.Client.CategoryManager;
using CategoryServer = SourceCode.Categories.Client.CategoryServer;
using dataType = SourceCode.Categories.Client.CategoryServer.dataType;
using SourceCodeCategoryServer = SourceCode.Categories.Client.CategoryServer;
using SourceCodeCategory = SourceCode.Categories.Client.Category;

namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// Helper class for getting Category information.
    /// </summary>
    public sealed class CategoryHelper : IDisposable
    {
        /// <summary>
        /// Category class for holding info about a specific category.
        /// </summary>
        public sealed class Category
        {
            private readonly string _fullPath;
            private readonly int _id;
            private readonly string _path;
            private readonly string _parentPath;
            private readonly string _name;
            private readonly string _description;
            private readonly bool _hasChildren;
            private readonly bool _system;
            private readonly Guid _guid;
            /// <summary>
            /// Not readonly because ParentGuid has a setter; every other field is fixed at
            /// construction.
            /// </summary>
            private Guid _parentGuid;

            /// <summary>
            /// Built only inside this assembly, through GetCategoryOrDefault and
            /// GetCategoryWithInfo, so the paths and the system flag always come from
            /// BuildCategoryPath and SystemCategories.
            /// </summary>
            internal Category(int id, Guid guid, Guid parentGuid, string path, string fullPath, string parentPath, string name, string description, bool hasChildren, bool systemCategory)
            {
                _id = id;
                _guid = guid;
                _parentGuid = parentGuid;
                _path = path;
                _fullPath = fullPath;
                _parentPath = parentPath;
                _name = name;
                _description = description;
                _hasChildren = hasChildren;
                _system = systemCategory;
            }

            /// <summary>
            /// Gets the category GUID.
            /// </summary>
            public Guid Guid => _guid;

            /// <summary>
            /// Gets or sets the parent category Guid.
            /// </summary>
            public Guid ParentGuid
            {
                get => _parentGuid;
                set => _parentGuid = value;
            }

            /// <summary>
            /// Gets the category FullDisplayPath.
            /// </summary>
            public string FullPath => _fullPath;

            /// <summary>
            /// Gets the category ParentDisplayPath.
            /// </summary>
            public string ParentPath => _parentPath;

            /// <summary>
            /// Gets the category Id.
            /// </summary>
            public int Id => _id;

            /// <summary>
            /// Gets the category DisplayPath.
            /// </summary>
            public string Path => _path;

            /// <summary>
            /// Gets the category name (display name).
            /// </summary>
            public string Name => _name;

            /// <summary>
            /// Gets the category description.
            /// </summary>
            public string Description => _description;

            /// <summary>
            /// Returns true if the category has child nodes.
            /// </summary>
            public bool HasChildren => _hasChildren;

            /// <summary>
            /// Returns if the category is a system category or not.
            /// </summary>
            public bool IsSystemCategory => _system;
        }

        /// <summary>
        /// Either supplied by the caller or created and opened lazily by CategoryServer. Only in
        /// the second case is _closeConnection set, so Dispose closes only connections this
        /// instance opened.
        /// </summary>
        private BaseAPIConnection _connection;
        private readonly string _connectionString;
        private bool _closeConnection;
        private CategoryManager _categoryManager;
        private CategoryServer _categoryServer;
        private List<string> _systemCategories;
        /// <summary>
        /// Passed as the system id on every category server call. GetCategory(int, ...) also uses
        /// it as the category id when it is given -1.
        /// </summary>
        private readonly int _systemId = 1;
        /// <summary>
        /// Prefix for FullPath. It is not part of Path, so the system category list and path
        /// lookups see paths without it.
        /// </summary>
        private const string _rootCategoryDisplayName = "Public Folder";

        /// <summary>
        /// The connection is opened on first use of CategoryServer, not here. A bad connection
        /// string fails on the first query.
        /// </summary>
        public CategoryHelper(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// The caller keeps ownership: Dispose leaves this connection open.
        /// </summary>
        public CategoryHelper(BaseAPIConnection connection)
        {
            _connection = connection;
        }

        #region IDisposable implementation

        /// <summary>
        /// Only closes a connection this instance opened itself. Clearing the flag makes a second
        /// Dispose do nothing.
        /// </summary>
        public void Dispose()
        {
            if (_closeConnection && _connection != null)
            {
                _connection.Close();
                _connection = null;
                _closeConnection = false;
            }
        }
        #endregion

        #region Helper methods


        /// <summary>
        /// Cached per instance. The first access creates CategoryServer and may open a connection.
        /// </summary>
        private CategoryManager CategoryManager =>
            _categoryManager ?? (_categoryManager = CategoryServer.GetCategoryManager(_systemId, false));

        private SourceCodeCategoryServer CategoryServer
        {
            get
            {
                // Created once per instance. Later calls reuse the same server and connection.
                if (_categoryServer == null)
                {
                    _categoryServer = new CategoryServer();
                    if (_connection != null)
                    {
                        ((BaseAPI)_categoryServer).Connection = _connection;
                    }
                    else
                    {
                        // The connection must be open before the server is used. _closeConnection
                        // is set only after Open returns, so a failed Open leaves Dispose with
                        // nothing to close.
                        _connection = ((BaseAPI)_categoryServer).CreateConnection();
                        _connection.Open(_connectionString);
                        _closeConnection = true;
                    }
                }

                return _categoryServer;
            }
        }

        private List<string> SystemCategories
        {
            get
            {
                if (_systemCategories == null)
                {
                    // Semicolon-separated list, read once per instance and compared exactly
                    // (case-sensitive) with Path, e.g. "System;System\Forms". With the setting
                    // missing, the list holds one empty entry, which matches the empty Path of the
                    // root category.
                    _systemCategories = new List<string>((ConfigurationManager.AppSettings["Forms.Designer.SystemCategories"] ?? "").Split(';'));
                }
                return _systemCategories;
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Adds category data to a category as an additionial data.
        /// </summary>
        /// <param name="categoryId">Category id.</param>
        /// <param name="data">Data.</param>
        /// <param name="dataType">Data type.</param>
        /// <param name="objectName">Object Name</param>
        public void AddCategoryData(int categoryId, string data, dataType dataType, string objectName)
        {
            // The data string is the object's key in the category. Lookups such as
            // GetCategoryDataById later search by this same string.
            CategoryServer.AddCategoryData(_systemId, categoryId, data, dataType, objectName);
        }

        /// <summary>
        /// Adds category data to a category as an additionial data.
        /// </summary>
        /// <param name="categoryPath">Category path.</param>
        /// <param name="data">Data.</param>
        /// <param name="dataType">Data type.</param>
        /// <param name="objectName">Object Name</param>
        public void AddCategoryData(string categoryPath, string data, dataType dataType, string objectName)
        {
            // createPath is true, so any missing segments of a backslash-separated path are
            // created. Adding data can therefore create new categories as a side effect.
            int catId = GetCategoryId(categoryPath, true);
            AddCategoryData(catId, data, dataType, objectName);
        }

        /// <summary>
        /// Deletes category data.
        /// </summary>
        /// <param name="data">Data.</param>
        /// <param name="dataType">Data type.</param>
        public void DeleteCategoryData(string data, dataType dataType)
        {
            CategoryServer.DeleteCategoryData(data, dataType);
        }

        /// <summary>
        /// Gets category info.
        /// </summary>
        /// <param name="categoryId">Category id.</param>
        /// <returns>Category with its info or null if not found.</returns>
        public Category GetCategory(int categoryId)
        {
            return GetCategory(categoryId, (Func<string>)null);
        }

        /// <summary>
        /// Gets category info.
        /// </summary>
        /// <param name="categoryId">Category id.</param>
        /// <param name="categoryNameForException"></param>
        /// <returns>Category with its info or null if not found.</returns>
        public Category GetCategory(int categoryId, Func<string> categoryNameForException)
        {
            // -1 comes back from GetCategoryId when no category is linked. Here it resolves to
            // category 1, which BuildCategoryPath renders as the root.
            if (categoryId == -1)
            {
                categoryId = _systemId;
            }

            return GetCategoryOrDefault(categoryId, categoryNameForException, null);
        }

        /// <summary>
        /// Gets category linked to an object by id.
        /// </summary>
        /// <param name="objectId">Object id.</param>
        /// <param name="dataType">Data type.</param>
        /// <param name="categoryNameForException"></param>
        /// <param name="defaultCategory"></param>
        /// <returns>Category or default if not found.</returns>
        public Category GetCategoryOrDefault(Guid objectId, dataType dataType, Func<string> categoryNameForException, Category defaultCategory)
        {
            // Unlike GetCategory, -1 is not mapped to the root here. It falls under the "< 1"
            // check and yields defaultCategory.
            int categoryId = GetCategoryId(objectId, dataType);

            return GetCategoryOrDefault(categoryId, categoryNameForException, defaultCategory);
        }

        /// <summary>
        /// Gets category info.
        /// </summary>
        /// <param name="categoryId">Category id.</param>
        /// <param name="categoryNameForException"></param>
        /// <param name="defaultCategory"></param>
        /// <returns>Category with its info or defaultCategory if not found.</returns>
        public Category GetCategoryOrDefault(int categoryId, Func<string> categoryNameForException, Category defaultCategory)
        {
            // Zero, -1 and other non-positive ids return defaultCategory without a server call.
            if (categoryId < 1)
            {
                return defaultCategory;
            }

            CategoryServer server = CategoryServer;
            try
            {
                // Throws NotAuthorizedException or Exception when the category cannot be read.
                // Only XmlException is turned into defaultCategory below, so those propagate.
                SourceCodeCategory category = GetCategoryInternal(categoryId, _systemId, server, categoryNameForException);
                // cascade: false asks for direct children only. That is enough to decide
                // HasChildren.
                CategoryExplorer children = server.GetCategoryChildren(_systemId, cascade: false, categoryId: categoryId);

                // Linked data counts as content, so a folder holding only forms or views still
                // reports HasChildren.
                bool hasSubCategories = category.DataList.Count > 0 || children.Categories.Count > 0;
                string displayName = category.Metadata.DisplayName;
                string description = category.Metadata.Description;
                // category.Path is the parent's display path. BuildCategoryPath appends the name
                // to it.
                string displayPath = category.Path;

                string path, fullPath, parentPath;
                BuildCategoryPath(categoryId, displayName, displayPath, out path, out fullPath, out parentPath);
                // The check uses the relative Path (without "Public Folder"), matching the format
                // of the configured list.
                bool system = SystemCategories.Contains(path);

                return new Category(categoryId, category.Guid, category.ParentCategory?.Guid ?? Guid.Empty, path, fullPath, parentPath, displayName, description, hasSubCategories, system);
            }
            catch (XmlException)
            {
                // An unreadable category payload yields the caller's default instead of failing
                // the whole lookup.
                return defaultCategory;
            }
        }

        /// <summary>
        /// Gets a <see cref="Category"/> with info from a <see cref="SourceCodeCategory"/> object.
        /// </summary>
        /// <param name="category"><see cref="SourceCodeCategory"/> object.</param>
        /// <returns><see cref="Category"/> with info.</returns>
        public Category GetCategoryWithInfo(SourceCodeCategory category)
        {
            // Uses the child ids already on the object, so unlike GetCategoryOrDefault this makes
            // no server call for children.
            bool hasSubCategories = category.DataList.Count > 0 || category.ChildCategoryIds.Count > 0;

            string path, fullPath, parentPath;
            BuildCategoryPath(category.Id, category.Metadata.DisplayName, category.Path, out path, out fullPath, out parentPath);
            bool system = SystemCategories.Contains(path);

            return new Category(category.Id, category.Guid, category.ParentCategory?.Guid ?? Guid.Empty, path, fullPath, parentPath, category.Metadata.DisplayName, category.Metadata.Description, hasSubCategories, system);
        }

        /// <summary>
        /// Example: id 5, name "Reports", catPath "\Finance\" gives parentPath "Finance", path
        /// "Finance\Reports", fullPath "Public Folder\Finance\Reports". For id 1 with empty
        /// catPath, path and parentPath are "" and fullPath is "Public Folder".
        /// </summary>
        internal static void BuildCategoryPath(int categoryId, string catName, string catPath, out string path, out string fullPath, out string parentPath)
        {
            path = string.Empty;
            if (!string.IsNullOrEmpty(catPath))
            {
                // Leading and trailing backslashes are removed so the joins below never double
                // them.
                path = catPath.Trim('\\');
            }
            parentPath = path;
            if (!string.IsNullOrEmpty(path))
            {
                path = path + @"\";
            }
            // Ids of 1 or less are treated as the root, whose name is not part of the path.
            if (categoryId > 1)
            {
                path = path + catName;
            }

            fullPath = _rootCategoryDisplayName;
            if (!string.IsNullOrEmpty(path))
            {
                fullPath = fullPath + @"\" + path;
            }
        }

        /// <summary>
        /// Reads one category by id, including system categories. The name callback is only invoked
        /// when an authorization error has to be reported, so callers can defer building it.
        /// </summary>
        private static SourceCodeCategory GetCategoryInternal(int categoryId, int systemId, CategoryServer categoryServer, Func<string> categoryNameForException)
        {
            if (categoryServer == null)
            {
                throw new ArgumentNullException(nameof(categoryServer));
            }

            var categoryIds = new List<int> { categoryId };
            CategoryExplorer ce = categoryServer.GetCategoryExplorer(systemId, showSystemCategories: true, categoryIds: categoryIds);

            if (ce != null)
            {
                // An empty result means either no such category or no right to view it.
                // DoesCategoryExist tells the two apart.
                if (ce.Categories.Count == 0)
                {
                    // If the user has rights to see category children but not to the category itself
                    if (categoryServer.DoesCategoryExist(systemId, categoryId))
                    {
                        string currentUser = ConnectionClass.GetCurrentUser();
                        string categoryName = categoryNameForException?.Invoke();
                        // Falls back to the message without a category name when the callback is
                        // null or returns blank text.
                        throw new NotAuthorizedException(string.IsNullOrWhiteSpace(categoryName) ? string.Format(Properties.Resources.CategoryAuthorizationException, ConnectionClass.GetUserDisplayName(currentUser)) :
                            string.Format(Properties.Resources.CategoryAuthorizationExceptionWithCatName, ConnectionClass.GetUserDisplayName(currentUser), categoryName), currentUser, "GeneralRights.ViewObject", "Category");
                    }
                    // Plain Exception, so GetCategoryOrDefault's XmlException handler does not
                    // catch it.
                    throw new Exception(Properties.Resources.CategoryNotFoundException);
                }

                return ce.Categories[0];
            }

            // Null only when the server returns no explorer at all.
            return null;
        }

        /// <summary>
        /// Gets category linked to an object by id.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if no category is linked to the object.
        /// </remarks>
        /// <param name="objectId">Object id.</param>
        /// <param name="dataType">Data type.</param>
        /// <returns>Category.</returns>
        public Category GetCategory(Guid objectId, dataType dataType)
        {
            return GetCategory(objectId, dataType, false);
        }

        /// <summary>
        /// Gets category linked to an object by id.
        /// </summary>
        /// <param name="objectId">Object id.</param>
        /// <param name="dataType">Data type.</param>
        /// <param name="returnNullIfNotFound">Return null if not found defaults to false</param>
        /// <returns>Category or null if </returns>
        public Category GetCategory(Guid objectId, dataType dataType, bool returnNullIfNotFound)
        {
            int categoryId = GetCategoryId(objectId, dataType);
            // -1 marks "not linked". Without returnNullIfNotFound it is passed on, and
            // GetCategory(int) maps it to the root category.
            if (categoryId == -1 && returnNullIfNotFound)
            {
                return null;
            }
            return GetCategory(categoryId);
        }

        /// <summary>
        /// Gets category linked to an object by id.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if no category is linked to the object.
        /// </remarks>
        /// <param name="objectId">Object id.</param>
        /// <param name="dataType">Data type.</param>
        /// <returns>Category.</returns>
        public Category GetCategory(int objectId, dataType dataType)
        {
            // No -1 check here, so an unlinked object resolves to the root category.
            int categoryId = GetCategoryId(objectId, dataType);
            return GetCategory(categoryId);
        }

        /// <summary>
        /// Gets category linked to an object by id.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if no category is found.
        /// </remarks>
        /// <param name="objectId">Object id.</param>
        /// <param name="dataType">Data type.</param>
        /// <returns>Category with its info.</returns>
        public Category GetCategory(string objectId, dataType dataType)
        {
            // No -1 check here, so an unlinked object resolves to the root category.
            int categoryId = GetCategoryId(objectId, dataType);
            return GetCategory(categoryId);
        }

        /// <summary>
        /// Gets category id given a path.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if no CategoryId is linked to the path.
        /// </remarks>
        /// <param name="categoryPath">Category path.</param>
        /// <returns>Category id.</returns>
        public int GetCategoryId(string categoryPath)
        {
            return GetCategoryId(categoryPath, false);
        }

        /// <summary>
        /// Gets category id linked to an object by id.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if no CategoryId is linked to the object.
        /// </remarks>
        /// <param name="objectId">Object id.</param>
        /// <param name="dataType">Data type.</param>
        /// <returns>Category id.</returns>
        public int GetCategoryId(Guid objectId, dataType dataType)
        {
            // The Guid is sent in its default ToString form, lowercase with hyphens.
            return CategoryServer.GetCategoryDataById(objectId.ToString(), dataType);
        }

        /// <summary>
        /// Gets category id linked to an object by id.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if no CategoryId is linked to the object.
        /// </remarks>
        /// <param name="objectId">Object id.</param>
        /// <param name="dataType">Data type.</param>
        /// <returns>Category id.</returns>
        public int GetCategoryId(int objectId, dataType dataType)
        {
            return CategoryServer.GetCategoryDataById(objectId.ToString(), dataType);
        }

        /// <summary>
        /// Gets category id linked to an object by id.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if no CategoryId is linked to the object.
        /// </remarks>
        /// <param name="objectId">Object id.</param>
        /// <param name="dataType">Data type.</param>
        /// <returns>Category id.</returns>
        public int GetCategoryId(string objectId, dataType dataType)
        {
            return CategoryServer.GetCategoryDataById(objectId, dataType);
        }

        /// <summary>
        /// Returns the parent category id of the category with catid
        /// </summary>
        /// <param name="catid">Category ID</param>
        /// <returns>The category ID of the parent category</returns>
        public int GetParentCategoryId(int catid)
        {
            // Builds a new category manager on each call instead of using the cached
            // CategoryManager property.
            SourceCodeCategory category = CategoryServer.GetCategoryManager(_systemId, false).Categories.GetCategoryById(catid);

            // 0 when no category has this id.
            return category?.ParentCatId ?? 0;
        }

        /// <summary>
        /// Gets category linked to object id.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if no category is linked to the object.
        /// </remarks>
        /// <param name="objectId">Object id.</param>
        /// <returns>Category.</returns>
        public Category GetObjectCategory(Guid objectId)
        {
            return GetCategory(objectId, dataType.ObjectId);
        }

        /// <summary>
        /// Gets category id linked to object id.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if no category is linked to the object.
        /// </remarks>
        /// <param name="objectId">Object id.</param>
        /// <returns>Category id.</returns>
        public int GetObjectCategoryId(Guid objectId)
        {
            return GetCategoryId(objectId, dataType.ObjectId);
        }

        /// <summary>
        /// Is an object added to a category
        /// </summary>
        /// <param name="objectId">Object id.</param>
        /// <returns>true if the object is added to a category</returns>
        public bool DoesObjectExistInCategory(Guid objectId)
        {
            // The data type is sent by its enum name as a string here, unlike the typed overloads
            // that pass the enum.
            return CategoryServer.DoesCategoryDataExist(_systemId, 0, objectId.ToString(), dataType.ObjectId.ToString());
        }

        /// <summary>
        /// Gets category linked to form id.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if no category is linked to the form.
        /// </remarks>
        /// <param name="formId">Form id.</param>
        /// <returns>Category.</returns>
        public Category GetFormCategory(Guid formId)
        {
            return GetFormCategory(formId, false);
        }

        /// <summary>
        /// Gets category linked to form id.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if no category is linked to the form.
        /// </remarks>
        /// <param name="formId">Form id.</param>
        /// <param name="returnNullIfNotFound">Return null if not found defaults to false</param>
        /// <returns>Category or null if </returns>
        public Category GetFormCategory(Guid formId, bool returnNullIfNotFound)
        {
            return GetCategory(formId, dataType.FormID, returnNullIfNotFound);
        }

        /// <summary>
        /// Gets category id linked to form id.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if no category is linked to the form.
        /// </remarks>
        /// <param name="formId">Form id.</param>
        /// <returns>Category id.</returns>
        public int GetFormCategoryId(Guid formId)
        {
            return GetCategoryId(formId, dataType.FormID);
        }

        /// <summary>
        /// Gets category linked to profile id.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if no category is linked to the profile.
        /// </remarks>
        /// <param name="styleProfileId">Profile id.</param>
        /// <returns>Category.</returns>
        public Category GetStyleProfileCategory(Guid styleProfileId)
        {
            return GetStyleProfileCategory(styleProfileId, false);
        }

        /// <summary>
        /// Gets category linked to profile id.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if no category is linked to the profile.
        /// </remarks>
        /// <param name="styleProfileId">Profile id.</param>
        /// <param name="returnNullIfNotFound">Return null if not found defaults to false</param>
        /// <returns>Category or null.</returns>
        public Category GetStyleProfileCategory(Guid styleProfileId, bool returnNullIfNotFound)
        {
            return GetCategory(styleProfileId, dataType.StyleProfileId, returnNullIfNotFound);
        }

        /// <summary>
        /// Gets category id linked to profile id.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if no category is linked to the profile.
        /// </remarks>
        /// <param name="styleProfileId">Profile id.</param>
        /// <returns>Category id.</returns>
        public int GetStyleProfileCategoryId(Guid styleProfileId)
        {
            return GetCategoryId(styleProfileId, dataType.StyleProfileId);
        }

        /// <summary>
        /// Gets category linked to view id.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if no category is linked to the view.
        /// </remarks>
        /// <param name="viewId">View id.</param>
        /// <returns>Category.</returns>
        public Category GetViewCategory(Guid viewId)
        {
            return GetCategory(viewId, dataType.ViewId);
        }

        /// <summary>
        /// Gets category id linked to view id.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if no category is linked to the view.
        /// </remarks>
        /// <param name="viewId">View id.</param>
        /// <returns>Category id.</returns>
        public int GetViewCategoryId(Guid viewId)
        {
            return GetCategoryId(viewId, dataType.ViewId);
        }

        /// <summary>
        /// Gets category linked to process id.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if no category is linked to the process.
        /// </remarks>
        /// <param name="processId">Process id.</param>
        /// <returns>Category.</returns>
        public Category GetProcessCategory(int processId)
        {
            // Process ids are looked up under the ProcessInstanceId data type.
            return GetCategory(processId, dataType.ProcessInstanceId);
        }

        /// <summary>
        /// Gets category linked to process system name.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if no category is linked to the process.
        /// </remarks>
        /// <param name="systemName">Process system name.</param>
        /// <returns>Category.</returns>
        public Category GetProcessCategory(string systemName)
        {
            // System names use the same ProcessInstanceId data type as numeric process ids; only
            // the key string differs.
            return GetCategory(systemName, dataType.ProcessInstanceId);
        }

        /// <summary>
        /// Gets category id linked to process id.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if no category is linked to the process.
        /// </remarks>
        /// <param name="processId">Process id.</param>
        /// <returns>Category id.</returns>
        public int GetProcessCategoryId(int processId)
        {
            return GetCategoryId(processId, dataType.ProcessInstanceId);
        }

        /// <summary>
        /// Gets category id given a path.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if no CategoryId is linked to the path.
        /// </remarks>
        /// <param name="categoryPath">Category path.</param>
        /// <param name="createPath">True to create the path if it doesn't exist.</param>
        /// <returns>Category id.</returns>
        private int GetCategoryId(string categoryPath, bool createPath)
        {
            // Path segments are separated by a backslash, e.g. "Finance\Reports", relative to the
            // root without "Public Folder".
            return CategoryServer.GetCategoryIdFromDisplayName(_systemId, categoryPath, @"\", createPath);
        }

        /// <summary>
        /// Gets category linked to Link id.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if no category is linked to the Link.
        /// </remarks>
        /// <param name="linkId">Link id.</param>
        /// <returns>Category.</returns>
        public Category GetLinkCategory(Guid linkId)
        {
            return GetLinkCategory(linkId, false);
        }

        /// <summary>
        /// Gets category linked to Link id.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if no category is linked to the form.
        /// </remarks>
        /// <param name="linkId">Link id.</param>
        /// <param name="returnNullIfNotFound">Return null if not found defaults to false</param>
        /// <returns>Category or null if </returns>
        public Category GetLinkCategory(Guid linkId, bool returnNullIfNotFound)
        {
            return GetCategory(linkId, dataType.LinkId, returnNullIfNotFound);
        }

        /// <summary>
        /// Gets category id linked to form id.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if no category is linked to the form.
        /// </remarks>
        /// <param name="linkId">Link id.</param>
        /// <returns>Category id.</returns>
        public int GetLinkCategoryId(Guid linkId)
        {
            return GetCategoryId(linkId, dataType.LinkId);
        }
        #endregion
    }
}
