using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using SourceCode.Categories.Client;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities.Properties;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Forms.Utilities
{
	/// <summary>
	/// Most Options in this class are being handled via the Category Explorer.
	/// The change was done due to Categories that only have data in child categories are not found
	/// when called from the Category Manager.
	/// </summary>
	public sealed class CategoryHelper : IDisposable
	{
		/// <summary>
		/// Only closed by Dispose when this helper opened it itself; a connection passed in by the
		/// caller is left open.
		/// </summary>
		private BaseAPIConnection _connection;
		private readonly string _connectionString;
		private bool _closeConnection;

		private CategoryManager _categoryManager;

		private CategoryServer _categoryServer;

		private List<string> _systemCategories;

		private readonly int _systemId = 1;

		private const string _rootCategoryDisplayName = "Public Folder";

		public CategoryHelper(string connectionString)
		{
			_connectionString = connectionString;
		}

		public CategoryHelper(BaseAPIConnection connection)
		{
			_connection = connection;
		}

		public void Dispose()
		{
			if (_closeConnection && _connection != null)
			{
				_connection.Close();
				_connection = null;
				_closeConnection = false;
			}
		}

		private CategoryManager CategoryManager
		{
			get { return _categoryManager ?? (_categoryManager = CategoryServer.GetCategoryManager(_systemId, false)); }
		}

		/// <summary>
		/// Created on first use. A caller-supplied connection is reused, otherwise one is opened
		/// from the connection string and marked to be closed on Dispose.
		/// </summary>
		private CategoryServer CategoryServer
		{
			get
			{
				if (_categoryServer == null)
				{
					_categoryServer = new CategoryServer();
					if (_connection != null)
					{
						_categoryServer.Connection = _connection;
					}
					else
					{
						_connection = _categoryServer.CreateConnection();
						_connection.Open(_connectionString);
						_closeConnection = true;
					}
				}
				return _categoryServer;
			}
		}

		/// <summary>
		/// Read once from app settings and split on ';'. A missing setting gives a list holding one
		/// empty string, so a category whose path is empty counts as a system category.
		/// </summary>
		private List<string> SystemCategories => _systemCategories ?? (_systemCategories = new List<string>((ConfigurationManager.AppSettings["Forms.Designer.SystemCategories"] ?? string.Empty).Split(';')));

		public void AddCategoryData(int categoryId, string data, CategoryServer.dataType dataType, string objectName)
		{
			CategoryServer.AddCategoryData(_systemId, categoryId, data, dataType, objectName);
		}

		public void AddCategoryData(string categoryPath, string data, CategoryServer.dataType dataType, string objectName)
		{
			var categoryId = GetCategoryId(categoryPath, true);
			AddCategoryData(categoryId, data, dataType, objectName);
		}

		public void DeleteCategoryData(string data, CategoryServer.dataType dataType)
		{
			CategoryServer.DeleteCategoryData(data, dataType);
		}

		/// <summary>
		/// Gets the category with the specified id.
		/// </summary>
		/// <param name="categoryId">The category id.</param>
		/// <returns>Category with all the information populated.</returns>
		public Category GetCategory(int categoryId)
		{
			return GetCategory(categoryId, categoryNameForException: null);
		}

		/// <summary>
		/// Gets the category with the specified id.
		/// </summary>
		/// <param name="categoryId">The category id.</param>
		/// <param name="categoryNameForException">Func to load category name if access exception is to be thrown.</param>
		/// <returns>Category with all the information populated.</returns>
		public Category GetCategory(int categoryId, Func<string> categoryNameForException)
		{
			// -1 is the "not found" id from the lookups below, so it falls back to the root
			// category of the system.
			if (categoryId == -1)
			{
				categoryId = _systemId;
			}
			return GetCategoryOrDefault(categoryId, categoryNameForException, null);
		}

		/// <summary>
		/// Gets the category with the specified id or the default value if a category is not defined for the object guid and datatype.
		/// </summary>
		/// <param name="objectId"></param>
		/// <param name="dataType"></param>
		/// <param name="categoryNameForException">Func to load category name if access exception is to be thrown.</param>
		/// <param name="defaultCategory">The default category to return.</param>
		/// <returns>Category with all the information populated otherwise default category.</returns>
		public Category GetCategoryOrDefault(Guid objectId, CategoryServer.dataType dataType, Func<string> categoryNameForException, Category defaultCategory)
		{
			var categoryId = GetCategoryId(objectId, dataType);
			return GetCategoryOrDefault(categoryId, categoryNameForException, defaultCategory);
		}

		/// <summary>
		/// Gets the category with the specified id or the default value if the category id is not a valid category in the category system.
		/// </summary>
		/// <param name="categoryId"></param>
		/// <param name="categoryNameForException">Func to load category name if access exception is to be thrown.</param>
		/// <param name="defaultCategory">The default category to return.</param>
		/// <returns></returns>
		public Category GetCategoryOrDefault(int categoryId, Func<string> categoryNameForException, Category defaultCategory)
		{
			// Ids below 1 (such as -1 for an object that is not filed in a category) return the
			// default without calling the server.
			if (categoryId < 1)
			{
				return defaultCategory;
			}

			var categoryServer = CategoryServer;
			try
			{
				var category = GetCategoryInternal(categoryId, _systemId, categoryServer, categoryNameForException);
				// Children are fetched as well because a category that only holds data in its
				// child categories would otherwise look empty.
				var categoryExplorer = categoryServer.GetCategoryChildren(_systemId, false, categoryId);

				var hasChildren = category.DataList.Count > 0
				                  || categoryExplorer.Categories.Count > 0;
				var name = category.Metadata.DisplayName;
				var description = category.Metadata.Description;
				var catPath = category.Path;
				string fullPath;
				string path;
				string parentPath;
				BuildCategoryPath(categoryId, name, catPath, out path, out fullPath, out parentPath);
				return new Category(categoryId, category.Guid, category.ParentCategory == null ? Guid.Empty : category.ParentCategory.Guid, path, fullPath, parentPath, name, description, hasChildren, SystemCategories.Contains(path));
			}
			catch (System.Xml.XmlException)
			{
				return defaultCategory;
			}
		}

		public Category GetCategoryWithInfo(SourceCode.Categories.Client.Category category)
		{
			var hasChildren = category.DataList.Count > 0
							  || category.ChildCategoryIds.Count > 0;
			string path;
			string fullPath;
			string parentPath;
			
			BuildCategoryPath(category.Id, category.Metadata.DisplayName, category.Path, out path, out fullPath, out parentPath);
			return new Category(category.Id, category.Guid, category.ParentCategory == null ? Guid.Empty : category.ParentCategory.Guid, path, fullPath, parentPath, category.Metadata.DisplayName, category.Metadata.Description, hasChildren, SystemCategories.Contains(path));
		}

		/// <summary>
		/// Builds the three path forms. For example, a category with id 5 named "Sales" and catPath
		/// "\Dept\" gives parentPath "Dept", path "Dept\Sales" and fullPath "Public
		/// Folder\Dept\Sales". For id 1 the name is not appended, so the root gets an empty path
		/// and a fullPath of "Public Folder".
		/// </summary>
		internal static void BuildCategoryPath(int categoryId, string catName, string catPath, out string path, out string fullPath, out string parentPath)
		{
			path = String.Empty;
			if (!String.IsNullOrEmpty(catPath))
			{
				path = catPath.Trim('\\');
			}
			parentPath = path;

			if (!String.IsNullOrEmpty(path))
			{
				path += @"\";
			}
			if (categoryId > 1)
			{
				path += catName;
			}
			fullPath = _rootCategoryDisplayName;
			if (!String.IsNullOrEmpty(path))
			{
				fullPath += @"\" + path;
			}
		}

		/// <summary>
		/// Throws NotAuthorizedException when the category exists but is not returned, and a plain
		/// Exception when it does not exist. Returns null only if the explorer itself is null.
		/// </summary>
		private static SourceCode.Categories.Client.Category GetCategoryInternal(int categoryId, int systemId, CategoryServer categoryServer, Func<string> categoryNameForException)
		{
			if (categoryServer == null)
			{
				throw new ArgumentNullException(nameof(categoryServer));
			}
			var categories = categoryServer.GetCategoryExplorer(systemId, true, categories: new List<int> { categoryId });
			if (categories != null)
			{
				// No categories being returned, this occurs when the categoryId is incorrect or the user doesn't have the View category right.
				if (categories.Categories.Count == 0)
				{
					// Throw not authorized exception if categoryId exists but GetCategoryExplorer doesn't return it.
					if (categoryServer.DoesCategoryExist(systemId, categoryId))
					{
						var userName = ConnectionClass.GetCurrentUser();
						// The name is only loaded when an authorization message is needed; a blank
						// name uses the message without the category name.
						var categoryName = categoryNameForException?.Invoke();
						throw new NotAuthorizedException(string.IsNullOrWhiteSpace(categoryName) ? string.Format(Resources.CategoryAuthorizationException, ConnectionClass.GetUserDisplayName(userName)) : string.Format(Resources.CategoryAuthorizationExceptionWithCatName, ConnectionClass.GetUserDisplayName(userName), categoryName), userName, "GeneralRights.ViewObject", "Category");
					}

					throw new Exception(Resources.CategoryNotFoundException);
				}
				return categories.Categories[0];
			}
			return null;
		}

		/// <summary>
		/// Gets the category that the object is saved in.
		/// </summary>
		/// <param name="objectId"></param>
		/// <param name="dataType"></param>
		/// <returns></returns>
		public Category GetCategory(Guid objectId, CategoryServer.dataType dataType)
		{
			return GetCategory(objectId, dataType, returnNullIfNotFound: false);
		}

		/// <summary>
		/// Gets the category that the object is saved in.
		/// </summary>
		/// <param name="objectId"></param>
		/// <param name="dataType"></param>
		/// <param name="returnNullIfNotFound"></param>
		/// <returns></returns>
		public Category GetCategory(Guid objectId, CategoryServer.dataType dataType, bool returnNullIfNotFound)
		{
			var categoryId = GetCategoryId(objectId, dataType);
			// A non-short-circuit '&' is used, but both sides are plain values, so it behaves like
			// '&&'. Without the flag, -1 falls through to GetCategory, which maps it to the root.
			if (categoryId == -1 & returnNullIfNotFound)
			{
				return null;
			}
			return GetCategory(categoryId);
		}

		/// <summary>
		/// Gets the category that the object is saved in.
		/// </summary>
		/// <param name="objectId"></param>
		/// <param name="dataType"></param>
		/// <returns></returns>
		public Category GetCategory(int objectId, CategoryServer.dataType dataType)
		{
			var categoryId = GetCategoryId(objectId, dataType);
			return GetCategory(categoryId);
		}

		/// <summary>
		/// Gets the category that the object is saved in.
		/// </summary>
		/// <param name="objectId"></param>
		/// <param name="dataType"></param>
		/// <returns></returns>
		public Category GetCategory(string objectId, CategoryServer.dataType dataType)
		{
			var categoryId = GetCategoryId(objectId, dataType);
			return GetCategory(categoryId);
		}

		public int GetCategoryId(string categoryPath)
		{
			return GetCategoryId(categoryPath, false);
		}

		public int GetCategoryId(Guid objectId, CategoryServer.dataType dataType)
		{
			return CategoryServer.GetCategoryDataById(objectId.ToString(), dataType);
		}

		public int GetCategoryId(int objectId, CategoryServer.dataType dataType)
		{
			return CategoryServer.GetCategoryDataById(objectId.ToString(), dataType);
		}

		public int GetCategoryId(string objectId, CategoryServer.dataType dataType)
		{
			return CategoryServer.GetCategoryDataById(objectId, dataType);
		}

		public int GetParentCategoryId(int catid)
		{
			// System id 1 is hard-coded here, which matches _systemId. A missing category returns
			// 0, not -1.
			var cat = CategoryServer.GetCategoryManager(1, false).Categories.GetCategoryById(catid);
			return cat == null ? 0 : cat.ParentCatId;
		}

		/// <summary>
		/// Gets the object category used for saving a event handler object or a code object.
		/// </summary>
		public Category GetObjectCategory(Guid objectId)
		{
			return GetCategory(objectId, CategoryServer.dataType.NET);
		}

		/// <summary>
		/// Gets the object category id used for saving a event handler object or a code object.
		/// </summary>
		public int GetObjectCategoryId(Guid objectId)
		{
			return GetCategoryId(objectId, CategoryServer.dataType.NET);
		}

		public bool DoesObjectExistInCategory(Guid objectId)
		{
			// A category id of 0 is passed, and the data type is passed as its enum name.
			return CategoryServer.DoesCategoryDataExist(_systemId, 0, objectId.ToString(), CategoryServer.dataType.NET.ToString());
		}

		/// <summary>
		/// Gets the category the Form used.
		/// </summary>
		/// <param name="formId"></param>
		public Category GetFormCategory(Guid formId)
		{
			return GetFormCategory(formId, false);
		}

		/// <summary>
		/// Gets the category the Form used.
		/// </summary>
		/// <param name="formId"></param>
		/// <param name="returnNullIfNotFound"></param>
		public Category GetFormCategory(Guid formId, bool returnNullIfNotFound)
		{
			return GetCategory(formId, CategoryServer.dataType.forms, returnNullIfNotFound);
		}

		/// <summary>
		/// Gets the category the Form used.
		/// </summary>
		/// <param name="formId"></param>
		public int GetFormCategoryId(Guid formId)
		{
			return GetCategoryId(formId, CategoryServer.dataType.forms);
		}

		/// <summary>
		/// Gets the category the StyleProfile saved in.
		/// </summary>
		/// <param name="styleProfileId"></param>
		public Category GetStyleProfileCategory(Guid styleProfileId)
		{
			return GetStyleProfileCategory(styleProfileId, false);
		}

		/// <summary>
		/// Gets the category the StyleProfile saved in.
		/// </summary>
		/// <param name="styleProfileId"></param>
		/// <param name="returnNullIfNotFound"></param>
		public Category GetStyleProfileCategory(Guid styleProfileId, bool returnNullIfNotFound)
		{
			return GetCategory(styleProfileId, CategoryServer.dataType.StyleProfiles, returnNullIfNotFound);
		}

		/// <summary>
		/// Gets the category the StyleProfile saved in.
		/// </summary>
		/// <param name="styleProfileId"></param>
		public int GetStyleProfileCategoryId(Guid styleProfileId)
		{
			return GetCategoryId(styleProfileId, CategoryServer.dataType.StyleProfiles);
		}

		/// <summary>
		/// Gets the category the View is saved in.
		/// </summary>
		/// <param name="viewId"></param>
		public Category GetViewCategory(Guid viewId)
		{
			return GetCategory(viewId, CategoryServer.dataType.Views);
		}

		/// <summary>
		/// Gets the category the View is saved in.
		/// </summary>
		/// <param name="viewId"></param>
		public int GetViewCategoryId(Guid viewId)
		{
			return GetCategoryId(viewId, CategoryServer.dataType.Views);
		}

		/// <summary>
		/// Gets the category for the Process Associated with the view.
		/// </summary>
		/// <param name="processId"></param>
		public Category GetProcessCategory(int processId)
		{
			return GetCategory(processId, CategoryServer.dataType.process);
		}

		/// <summary>
		/// Gets the category for the Process Associated with the view.
		/// </summary>
		/// <param name="systemName"></param>
		public Category GetProcessCategory(string systemName)
		{
			return GetCategory(systemName, CategoryServer.dataType.process);
		}

        /// <summary>
		/// Gets the category id for the Process Associated with the view.
		/// </summary>
		/// <param name="processId"></param>
		public int GetProcessCategoryId(int processId)
		{
			return GetCategoryId(processId, CategoryServer.dataType.process);
		}

		private int GetCategoryId(string categoryPath, bool createPath)
		{
			// With createPath set, missing segments of the backslash-separated path are created.
			// AddCategoryData relies on this to file data under new paths.
			return CategoryServer.GetCategoryIdFromDisplayName(_systemId, categoryPath, "\\", createPath);
		}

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
			/// This is the only mutable field, so ParentGuid can be reassigned after construction.
			/// </summary>
			private Guid _parentGuid;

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
			/// Gets the guid of the category.
			/// </summary>
			public Guid Guid
			{
				get { return _guid; }
			}

			/// <summary>
			/// Gets the guid of the parent category
			/// </summary>
			public Guid ParentGuid
			{
				get { return _parentGuid; }
				set { _parentGuid = value; }
			}

			/// <summary>
			/// Gets the full path of the category including the category name 
			/// and parent categories separated by a backslash.
			/// When the category is a root category this will include the Categories root.
			/// </summary>
			public string FullPath
			{
				get { return _fullPath; }
			}

			/// <summary>
			/// Gets the parent path of the category, excluding the category name
			/// and parent categories separated by a backslash.
			/// </summary>
			public string ParentPath
			{
				get { return _parentPath; }
			}

			/// <summary>
			/// Gets the id of the category.
			/// </summary>
			public int Id
			{
				get { return _id; }
			}

			/// <summary>
			/// Gets the path of the category including the category name
			/// and parent categories separated by a backslash, excluding the Categories root.
			/// </summary>
			public string Path
			{
				get { return _path; }
			}

			/// <summary>
			/// Gets the name of the category.
			/// </summary>
			public string Name
			{
				get { return _name; }
			}

			/// <summary>
			/// Gets the description property of the category.
			/// </summary>
			public string Description
			{
				get { return _description; }
			}

			/// <summary>
			/// Does the category contain sub categories.
			/// </summary>
			public bool HasChildren
			{
				get { return _hasChildren; }
			}

			/// <summary>
			/// If the category is required and should not be deleted.
			/// </summary>
			public bool IsSystemCategory
			{
				get { return _system; }
			}
		}
	}
}
