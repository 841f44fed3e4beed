using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Categories.Client;
using SourceCode.Forms.Management;
using SourceCode.Forms.Management.Filters;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Services.K2Management.Attributes;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.SmartObjects.Services.K2Management.Properties;
using SourceCode.SmartObjects.Services.K2Management.Workflow.Management;

namespace SourceCode.SmartObjects.Services.K2Management.Categories.Client
{
	/// <summary>
	/// ManagementService
	/// </summary>
	public class ManagementService : K2ManagementServer<CategoryServer>
	{
		/// <summary>
		/// System ID
		/// </summary>
		public const int SystemId = 1;

		/// <summary>
		/// ManagementService
		/// </summary>
		/// <param name="brokerBase">The broker base.</param>
		public ManagementService(BrokerBase brokerBase)
			: base(brokerBase)
		{ }

		/// <summary>
		/// Returns back Count by Categoryid
		/// </summary>
		/// <param name="CategoryId">Category Id</param>
		/// <returns>CategoryDataCount[]</returns>
		public CategoryDataCount[] GetCategoryItemCounts(int CategoryId)
		{
			var baseApiHelper = GetBaseAPIServer();
			using (baseApiHelper.Connection)
			using (var categoryDeleteHelper = new CategoryDeleteHelper(baseApiHelper.Connection))
			{
				var categoryData = new List<CategoryDataCount>();

				//Combine Root Category and Sub Category
				var categoryDetails = categoryDeleteHelper.GetCategoryDetails(CategoryId);

				var subCategory = new CategoryDataCount { Name = Resources.SubCategories, Type = CategoryServer.dataType.Category.ToString() };
				var formCategory = new CategoryDataCount { Name = Resources.Forms, Type = CategoryServer.dataType.Form.ToString() };
				var smartObjectCategory = new CategoryDataCount { Name = Resources.SmartObjects, Type = CategoryServer.dataType.SmartObject.ToString() };
				var viewCategory = new CategoryDataCount { Name = Resources.Views, Type = CategoryServer.dataType.View.ToString() };
				var workflowCategory = new CategoryDataCount { Name = Resources.Workflows, Type = CategoryServer.dataType.Process.ToString() };

				foreach (var categoryItem in categoryDetails)
				{
					// Every entry returned by GetCategoryDetails is counted here, the requested
					// category included; the decrement after the loop corrects for that.
					subCategory.Count++;
					foreach (var data in categoryItem.Value)
					{
						switch (data.DataType)
						{
							case CategoryServer.dataType.Form:
								formCategory.Count++;
								break;
							// Processes, process instances and worklist items all add to the single
							// Workflows total; any other data type is ignored.
							case CategoryServer.dataType.Process:
							case CategoryServer.dataType.ProcessInstance:
								workflowCategory.Count++;
								break;
							case CategoryServer.dataType.SmartObject:
								smartObjectCategory.Count++;
								break;
							case CategoryServer.dataType.Worklist:
								workflowCategory.Count++;
								break;
							case CategoryServer.dataType.View:
								viewCategory.Count++;
								break;
							default: break;
						}
					}
				}
				// The loop counted one entry per category in the details, including the requested
				// category itself, so a count of 1 means no subcategories and the group is left
				// out.
				if (subCategory.Count > 1)
				{
					subCategory.Count--;//To remove the category itself from the count.
					categoryData.Add(subCategory);
				}
				// Only groups with a nonzero count are returned, so an empty category yields an
				// empty array in the order subcategories, forms, SmartObjects, views, workflows.
				if (formCategory.Count > 0)
				{
					categoryData.Add(formCategory);
				}
				if (smartObjectCategory.Count > 0)
				{
					categoryData.Add(smartObjectCategory);
				}
				if (viewCategory.Count > 0)
				{
					categoryData.Add(viewCategory);
				}
				if (workflowCategory.Count > 0)
				{
					categoryData.Add(workflowCategory);
				}

				return categoryData.ToArray();
			}
		}

		/// <summary>
		/// Allows client to set CategoryData to a category
		/// </summary>
		/// <param name="CategoryData">CategoryData</param>
		public void AddCategoryData(CategoryData CategoryData)
		{
			var baseApiHelper = GetBaseAPIServer();
			using (baseApiHelper.Connection)
			{
				CategoryManager categoryManager = baseApiHelper.GetCategoryManager(SystemId, false);
				baseApiHelper.AddCategoryData(categoryManager, CategoryData);
			}
		}

		/// <summary>
		/// Attempts to delete a category and all its subcategories and data
		/// </summary>
		/// <param name="CategoryId">Category Id</param>
		/// <param name="RemoveLogs">Remove Logs</param>
		/// <param name="RaiseException">Raise Exception</param>
		/// <returns>CategoryInformation</returns>
		public CategoryInformation DeleteCategoryAndData(int CategoryId, bool RemoveLogs = false, bool RaiseException = false)
		{
			var response = new CategoryInformation();
			// Only server administrators may delete; others either get an exception or an error
			// response, depending on RaiseException, before any connection is opened.
			if (BrokerBase.ManagementSitePermission != ManagementSitePermission.ServerAdmin)
			{
				if (RaiseException)
				{
					throw new Exception(string.Format(Resources.OnlyServerAdminCanDeleteCategory, BrokerBase.UserName));
				}
				else
				{
					response.ErrorMessage = string.Format(Resources.OnlyServerAdminCanDeleteCategory, BrokerBase.UserName);
					response.ErrorDetail = Resources.OnlyServerAdminCanDeleteCategory_Detail;
					return response;
				}
			}

			var baseApiHelper = GetBaseAPIServer();
			using (baseApiHelper.Connection)
			using (var categoryDeleteHelper = new CategoryDeleteHelper(baseApiHelper.Connection))
			{
				return categoryDeleteHelper.DeleteCategory(CategoryId, RemoveLogs, BrokerBase.UserName, RaiseException);
			}
		}

		/// <summary>
		/// Copies the category-data to destination category
		/// </summary>
		/// <param name="CategoryData">CategoryData</param>
		public void CopyCategoryData(CategoryData CategoryData)
		{
			var baseApiHelper = GetBaseAPIServer();
			using (baseApiHelper.Connection)
			{
				CategoryManager categoryManager = baseApiHelper.GetCategoryManager(SystemId, false);
				var formHelper = new FormsHelper(baseApiHelper.Connection);
				// Checks that the target category exists before any name check or write.
				categoryManager.VerifyCategory(CategoryData.CategoryId);

				// The duplicate display name check applies only to views, forms and SmartObjects;
				// other data types go straight to AddCategoryData. ToLower uses the current
				// culture here, unlike MoveCategoryData.
				switch (CategoryData.DataType.ToLower())
				{
					case "view":
						if (formHelper.DoesViewDisplayNameExistInCategory(CategoryData.DisplayName, CategoryData.CategoryId))
						{
							throw new Exception(String.Format(Resources.errorNameExistsInTargetCategory, "View", CategoryData.DisplayName));
						}
						break;
					case "form":
						if (formHelper.DoesFormDisplayNameExistInCategory(CategoryData.DisplayName, CategoryData.CategoryId))
						{
							throw new Exception(String.Format(Resources.errorNameExistsInTargetCategory, "Form", CategoryData.DisplayName));
						}
						break;
					case "smartobject":
						if (formHelper.DoesSmartObjectDisplayNameExistInCategory(CategoryData.DisplayName, CategoryData.CategoryId))
						{
							throw new Exception(String.Format(Resources.errorNameExistsInTargetCategory, "SmartObject", CategoryData.DisplayName));
						}
						break;
				}
				baseApiHelper.AddCategoryData(categoryManager, CategoryData);
			}
		}

		/// <summary>
		/// Creates A New Category
		/// </summary>
		/// <param name="CategoryName">Category Name</param>
		/// <param name="ParentCategoryId">Parent Category Id</param>
		public void CreateCategory(string CategoryName, int ParentCategoryId)
		{
			// Null and empty names are both rejected with ArgumentNullException.
			if (string.IsNullOrEmpty(CategoryName))
			{
				throw new ArgumentNullException("CategoryName");
			}

			var baseApiHelper = GetBaseAPIServer();
			using (baseApiHelper.Connection)
			{
				CategoryManager categoryManager = baseApiHelper.GetCategoryManager(SystemId, false);
				// The parent is looked up by id and attached to the new category before the
				// category is added.
				SourceCode.Categories.Client.Category parentCategory = categoryManager.Categories.GetCategoryById(ParentCategoryId);

				SourceCode.Categories.Client.Category newCategory = categoryManager.NewCategory();
				newCategory.Name = CategoryName;
				newCategory.Metadata.DisplayName = CategoryName;
				newCategory.SetParentCategory(parentCategory);
				baseApiHelper.AddCategory(newCategory);
			}
		}

		/// <summary>
		/// Allows client to delete CategoryData
		/// </summary>
		/// <param name="CategoryData">CategoryData</param>
		public void DeleteCategoryData(CategoryData CategoryData)
		{
			var baseApiHelper = GetBaseAPIServer();
			using (baseApiHelper.Connection)
			{
				CategoryManager categoryManager = baseApiHelper.GetCategoryManager(SystemId, false);
				baseApiHelper.DeleteCategoryData(categoryManager, CategoryData);
			}
		}

		/// <summary>
		/// Obtains Array of Categories
		/// </summary>
		/// <returns>Category[]</returns>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
		[AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
		public Category[] GetCategories()
		{
			return Category.GetEnumerable(GetCategoryManager(false)).ToArray();
		}

		/// <summary>
		/// Obtains Array of Categories
		/// </summary>
		/// <param name="ParentCategoryId">Parent Category Id</param>
		/// <returns>Category[]</returns>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
		[AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
		public Category[] GetCategories(int ParentCategoryId)
		{
			return Category.GetEnumerable(GetCategoryChildren(getCategoryData: false, parentCategoryId: ParentCategoryId)).ToArray();
		}

		/// <summary>
		/// Returns categories below the root APPLICATIONFORMS
		/// </summary>
		/// <param name="CategoryPath">The category path.</param>
		/// <returns>Categories in below the root APPLICATIONFORMS</returns>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
		[AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
		public Category[] GetApplicationFormCategories(string CategoryPath = null)
		{
			var formsManager = GetBaseAPIServer<FormsManager>();
			// A null path becomes empty so the StartsWith filter matches every application form
			// and BuildCategories treats it as the top level.
			CategoryPath = CategoryPath ?? "";

			using (formsManager.Connection)
			{
				var startsWith = new StartsWith(new PropertyExpression(FilterProperty.CategoryPath), new ValueExpression(CategoryPath));
				var criteria = new Criteria(FilterOption.None, 0, startsWith);
				FormExplorer explorer = formsManager.GetApplicationForms(criteria);

				return BuildCategories(explorer.Forms, CategoryPath);
			}
		}

		/// <summary>
		/// Builds the categories.
		/// </summary>
		/// <param name="appForms">The application forms.</param>
		/// <param name="rootPath">The root path.</param>
		/// <returns></returns>
		internal Category[] BuildCategories(FormInfoCollection appForms, string rootPath)
		{
			var appFormCategories = new Dictionary<string, Category>();
			// Depth of the root path in backslash-separated segments; splitting an empty root
			// gives one element, so it is adjusted to zero below. For example "A\B" gives 2, and a
			// form at "A\B\C\D" yields child "C".
			int lastPathLevel = rootPath.Split('\\').Count();

			lastPathLevel = String.IsNullOrEmpty(rootPath) ? lastPathLevel - 1 : lastPathLevel;
			foreach (FormInfo appForm in appForms)
			{
				string[] categoryPaths = appForm.CategoryPath.Split('\\');
				int categoryPathCount = categoryPaths.Count();

				// Forms filed directly in the root, or above it, have no segment at this depth and
				// add no category.
				if (categoryPathCount > lastPathLevel)
				{
					string lastPathCategory = categoryPaths[lastPathLevel];

					// Children are keyed by segment name alone, so forms in the same child folder
					// collapse into one entry.
					if (!appFormCategories.ContainsKey(lastPathCategory))
					{
						var category = new Category()
						{
							Name = lastPathCategory,
							DisplayName = lastPathCategory,
							Path = String.IsNullOrEmpty(rootPath) ? lastPathCategory : rootPath + "\\" + lastPathCategory
						};

						appFormCategories.Add(lastPathCategory, category);
					}

					// A form lying more than one level below the root marks the child as having
					// children; |= keeps a true set by an earlier form. For root "A" and path
					// "A\B\C", 3 - 1 = 2 sets HasChildren.
					appFormCategories[lastPathCategory].HasChildren |= (categoryPathCount - lastPathLevel) > 1;
				}
			}

			return appFormCategories.Values.ToArray();
		}

		/// <summary>
		/// Retrieves back the CategoryId By Name, Path or Not-Found (-1)
		/// </summary>
		/// <param name="CategoryPath">Category Path</param>
		/// <param name="RaiseException">Raise Exception</param>
		/// <returns>CategoryInformation</returns>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public CategoryInformation GetCategoryIdByPath(string CategoryPath, bool RaiseException = false)
		{
			if (string.IsNullOrEmpty(CategoryPath))
			{
				throw new ArgumentNullException("CategoryPath");
			}

			// Id starts at -1, which is the not-found result callers see when no exception is
			// raised.
			var response = new CategoryInformation { Id = -1 };

			try
			{
				var baseApiHelper = GetBaseAPIServer();
				using (baseApiHelper.Connection)
				{
					SourceCode.Categories.Client.Category foundCategory = null;
					CategoryManager categoryManager = baseApiHelper.GetCategoryManager(SystemId, false, true);
					// With no backslash the value is matched as a display name only,
					// case-sensitively, and the first match wins when names repeat.
					int lastIndex = CategoryPath.LastIndexOf('\\');
					if (lastIndex == -1)
					{
						//Path is one(displayname) is supplied hence we just need to find the display name...
						foundCategory = categoryManager.Categories.Where(x => x.Metadata.DisplayName == CategoryPath).FirstOrDefault();
					}
					else
					{
						//Path given, is a lot more than just root level category. We need to dig much deeper...
						string pathPart = CategoryPath.Substring(0, lastIndex);
						// The text after the last backslash is the display name and the text
						// before it must equal the category's Path; both comparisons ignore case.
						string namePart = CategoryPath.Substring(lastIndex + 1, CategoryPath.Length - lastIndex - 1);
						foundCategory = categoryManager.Categories.Where(x => string.Compare(x.Path, pathPart, true) == 0 && string.Compare(x.Metadata.DisplayName, namePart, true) == 0).FirstOrDefault();
					}

					if (foundCategory != null)
					{
						response.Id = foundCategory.Id;
					}
					else
					{
						response.ErrorMessage = string.Format(Resources.CategoryNotFound, CategoryPath);
					}
				}
			}
			catch (Exception ex)
			{
				// Without RaiseException a lookup failure is reported in the response instead of
				// thrown, with the exception message in ErrorTrace.
				if (!RaiseException)
				{
					response.ErrorMessage = string.Format(Resources.CategoryError, CategoryPath);
					response.ErrorTrace = ex.Message;
					response.Id = -1;
				}
				else
				{
					throw ex;
				}
			}

			// With RaiseException set, a path that was simply not found is also turned into an
			// exception.
			if (RaiseException && response.Id == -1)
			{
				throw new Exception(string.Format(Resources.CategoryError, CategoryPath));
			}

			return response;
		}

		/// <summary>
		/// Obtains Category by Name
		/// </summary>
		/// <param name="CategoryName">Category Name</param>
		/// <returns>Category</returns>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
		[AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
		public Category GetCategory(string CategoryName)
		{
			if (string.IsNullOrEmpty(CategoryName))
			{
				throw new ArgumentNullException("CategoryName");
			}

			var server = GetBaseAPIServer();
			using (server.Connection)
			{
				// Matches on Name, not on display name, and is case-sensitive; returns null when
				// nothing matches.
				return Category.GetEnumerable(server.GetCategoryManager(SystemId, false)).FirstOrDefault(c => c.Name == CategoryName);
			}
		}

		/// <summary>
		/// Obtain Category by CategoryGuid
		/// </summary>
		/// <param name="CategoryGuid">CategoryGuid</param>
		/// <returns>Category</returns>
		public Category GetCategoryByGuid(Guid CategoryGuid)
		{
			var server = GetBaseAPIServer();
			using (server.Connection)
			{
				Category.GetEnumerable(server.GetCategoryManager(SystemId, false));
				return null;
			}
		}

		/// <summary>
		/// Obtains Category by CategoryId
		/// </summary>
		/// <param name="CategoryId">Category Id</param>
		/// <returns>Category</returns>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public Category GetCategoryById(int CategoryId)
		{
			using (GetBaseAPIServer().Connection)
			{
				// The explorer is limited to the one id, and the result is filtered again to that
				// id; null when it is not found.
				return Category.GetEnumerable(GetCategoryExplorer(false, new List<int> { CategoryId })).FirstOrDefault(c => c.CategoryId == CategoryId);
			}
		}

		/// <summary>
		/// Obtains a CategoryData
		/// </summary>
		/// <returns>CategoryData[]</returns>
		/// <remarks>Should use GetCategoryData(int CategoryId, bool SearchAllChildren) instead of this method to work properly with Category Explorer.</remarks>
		public CategoryData[] GetCategoryData()
		{
			return CategoryData.GetEnumerable(GetCategoryManager(getCategoryData: true).Categories.OfType<SourceCode.Categories.Client.Category>().SelectMany(c => c.DataList, (c, d) => d), this.BrokerBase).ToArray();
		}

		/// <summary>
		/// Gets the category data.
		/// </summary>
		/// <param name="CategoryId">The category id.</param>
		/// <param name="SearchAllChildren">if set to <c>true</c> [search all children].</param>
		/// <returns>Category Data.</returns>
		public CategoryData[] GetCategoryData(int CategoryId, bool SearchAllChildren = false)
		{
			List<int> categoryIds = new List<int>();
			categoryIds.Add(CategoryId);

			if (SearchAllChildren)
			{
				// Adds the ids of the categories returned as children of CategoryId so their data
				// is loaded in the same explorer call.
				categoryIds.AddRange(GetCategoryChildren(getCategoryData: false, parentCategoryId: CategoryId).Categories.Select(c => c.Id));
			}

			return CategoryData.GetEnumerable(GetCategoryExplorer(true, new List<int>(categoryIds)).Categories.SelectMany(c => c.DataList, (c, d) => d), this.BrokerBase).ToArray();
		}

		/// <summary>
		/// Get CategoryData with CategoryDataGuid
		/// </summary>
		/// <param name="CategoryDataGuid">Category Data Guid</param>
		/// <returns>CategoryData</returns>
		public CategoryData GetCategoryDataByGuid(Guid CategoryDataGuid)
		{
			// Data entries are matched by comparing their Data string with the Guid text, ignoring
			// case; the Guid is formatted with hyphens and no braces.
			var categoryDataResult = GetCategoryManager(getCategoryData: true).Categories.OfType<SourceCode.Categories.Client.Category>().SelectMany(c => c.DataList).FirstOrDefault(d => CategoryDataGuid.ToString().Equals(d.Data, StringComparison.OrdinalIgnoreCase));

			// When no entry matches, a list holding null is passed on.
			return CategoryData.GetEnumerable(new List<SourceCode.Categories.Client.CategoryData> { categoryDataResult }, this.BrokerBase).FirstOrDefault();
		}

		/// <summary>
		/// Gets the full name of the categories (Including Tree)
		/// </summary>
		/// <param name="CategoryId">Category Identifier</param>
		/// <returns>Full Name of the category, Including Tree</returns>
		public string GetCategoryFullName(int CategoryId)
		{
			var manager = GetCategoryManager(false);
			var entity = manager.VerifyCategory(CategoryId);
			return manager.GetFullName(entity);
		}

		/// <summary>
		/// Obtains CategoryId from CategoryXml (serialized Category)
		/// </summary>
		/// <param name="CategoryXml">Category Xml</param>
		/// <returns>int</returns>
		public int GetCategoryId(string CategoryXml)
		{
			return Category.GetCategoryId(CategoryXml);
		}

		/// <summary>
		/// Obtains a list of objects that have existing categories
		/// </summary>
		/// <param name="ParentCategoryId">Parent Category Id</param>
		/// <returns>CategoryObject[]</returns>
		public CategoryObject[] GetCategoryObjects(string ParentCategoryId = null)
		{
			int categoryId;
			// A value that is not an integer, null included, falls back to the objects across
			// every category.
			if (int.TryParse(ParentCategoryId, out categoryId))
			{
				var categoryIds = new List<int> { categoryId };
				// The requested category and its returned children are gathered first so the data
				// query covers all of them at once.
				CategoryExplorer explorer = GetCategoryChildren(getCategoryData: false, parentCategoryId: categoryId);
				categoryIds.AddRange(explorer.Categories.Select(c => c.Id));

				explorer = GetCategoryExplorer(getCategoryData: true, categoryIds: categoryIds);
				return CategoryObject.GetEnumerable(explorer, this.BrokerBase, categoryId).ToArray();
			}
			else
			{
				return CategoryObject.GetEnumerable(GetCategoryManager(getCategoryData: true), this.BrokerBase).ToArray();
			}
		}

		/// <summary>
		/// Gets the category object information.
		/// </summary>
		/// <param name="categoryId">The category id.</param>
		/// <returns>Category Object Infomation</returns>
		public CategoryObjectInfo[] GetCategoryObjectsInfo(string categoryId = null)
		{
			return CategoryObjectInfo.GetEnumerable(GetCategoryObjects(categoryId), CacheClient.UserRoleManager).ToArray();
		}

		/// <summary>
		/// Allows client to move category with categoryid to a destination category, Parent
		/// </summary>
		/// <param name="CategoryId">Category Id</param>
		/// <param name="ParentCategoryId">Parent Category Id</param>
		public void MoveCategory(int CategoryId, int ParentCategoryId)
		{
			var server = GetBaseAPIServer();
			using (server.Connection)
			{
				CategoryManager categoryManager = server.GetCategoryManager(SystemId, false);

				SourceCode.Categories.Client.Category category = categoryManager.Categories.Where(c => c.Id == CategoryId).FirstOrDefault();
				if (category == null)
				{
					throw new Exception(string.Format(Resources.NoCategoryFound, CategoryId));
				}

				// A category without a parent is a root category and cannot be moved.
				if (category.ParentCategory == null)
				{
					throw new Exception(string.Format(Resources.CannotMoveRootCategory, category.Metadata.DisplayName));
				}

				SourceCode.Categories.Client.Category parentCategory = categoryManager.Categories.Where(c => c.Id == ParentCategoryId).FirstOrDefault();
				if (parentCategory == null)
				{
					throw new Exception(string.Format(Resources.NoParentCategoryFound, ParentCategoryId));
				}

				// The new parent is set on the loaded category and then written back with
				// UpdateCategory.
				category.SetParentCategory(parentCategory);
				server.UpdateCategory(category);
			}
		}

		/// <summary>
		/// Allows client to move CategoryData to destination category
		/// </summary>
		/// <param name="CategoryData">CategoryData</param>
		public void MoveCategoryData(CategoryData CategoryData)
		{
			var baseApiHelper = GetBaseAPIServer();
			using (baseApiHelper.Connection)
			{
				CategoryManager categoryManager = baseApiHelper.GetCategoryManager(SystemId, false);
				var formHelper = new FormsHelper(baseApiHelper.Connection);
				categoryManager.VerifyCategory(CategoryData.CategoryId);

				// Same duplicate display name check as in CopyCategoryData, using the invariant
				// culture; the move itself is carried out by AddCategoryData.
				switch (CategoryData.DataType.ToLowerInvariant())
				{
					case "view":
						if (formHelper.DoesViewDisplayNameExistInCategory(CategoryData.DisplayName, CategoryData.CategoryId))
						{
							throw new Exception(String.Format(Resources.errorNameExistsInTargetCategory, "View", CategoryData.DisplayName));
						}
						break;
					case "form":
						if (formHelper.DoesFormDisplayNameExistInCategory(CategoryData.DisplayName, CategoryData.CategoryId))
						{
							throw new Exception(String.Format(Resources.errorNameExistsInTargetCategory, "Form", CategoryData.DisplayName));
						}
						break;
					case "smartobject":
						if (formHelper.DoesSmartObjectDisplayNameExistInCategory(CategoryData.DisplayName, CategoryData.CategoryId))
						{
							throw new Exception(String.Format(Resources.errorNameExistsInTargetCategory, "SmartObject", CategoryData.DisplayName));
						}
						break;
				}
				baseApiHelper.AddCategoryData(categoryManager, CategoryData);
			}
		}

		/// <summary>
		/// Allows client to Rename the Category
		/// </summary>
		/// <param name="CategoryId">Category Id</param>
		/// <param name="CategoryName">Category Name</param>
		public void UpdateCategoryName(int CategoryId, string CategoryName)
		{
			if (string.IsNullOrEmpty(CategoryName))
			{
				throw new Exception(Resources.CategoryEmptyExceptionMessage.ToString());
			}

			var server = GetBaseAPIServer();
			using (server.Connection)
			{
				SourceCode.Categories.Client.Category category = server.GetCategoryManager(SystemId, false).Categories.Where(c => c.Id == CategoryId).FirstOrDefault();
				if (category == null)
				{
					throw new Exception(string.Format(Resources.NoCategoryFound, CategoryId));
				}

				// Name gets spaces replaced with underscores while DisplayName keeps the text as
				// given, e.g. "My Forms" becomes Name "My_Forms".
				category.Name = CategoryName.Replace(" ", "_");
				category.Metadata.DisplayName = CategoryName;
				server.UpdateCategory(category);
			}
		}

		/// <summary>
		/// Gets the category manager.
		/// </summary>
		/// <param name="getCategoryData">if set to <c>true</c> [get category data].</param>
		/// <returns>Category Manager</returns>
		internal CategoryManager GetCategoryManager(bool getCategoryData)
		{
			var server = GetBaseAPIServer();
			using (server.Connection)
			{
				// The manager is returned after the using block disposes the connection, so it
				// must already hold the requested categories and data.
				return server.GetCategoryManager(SystemId, getCategoryData);
			}
		}

		/// <summary>
		/// Gets the category explorer.
		/// </summary>
		/// <param name="getCategoryData">if set to <c>true</c> [get category data].</param>
		/// <param name="categoryIds">The category ids.</param>
		/// <returns>Category Explorer</returns>
		internal CategoryExplorer GetCategoryExplorer(bool getCategoryData, IEnumerable<int> categoryIds)
		{
			var server = GetBaseAPIServer();
			using (server.Connection)
			{
				// The ids are copied into a new list before being passed to the server call.
				return server.GetCategoryExplorer(SystemId, getCategoryData, new List<int>(categoryIds));
			}
		}

		/// <summary>
		/// Gets the category children.
		/// </summary>
		/// <param name="getCategoryData">if set to <c>true</c> [get category data].</param>
		/// <param name="parentCategoryId">The parent category id.</param>
		/// <returns>Category Children</returns>
		internal CategoryExplorer GetCategoryChildren(bool getCategoryData, int parentCategoryId)
		{
			var server = GetBaseAPIServer();
			using (server.Connection)
			{
				return server.GetCategoryChildren(SystemId, getCategoryData, parentCategoryId);
			}
		}

		/// <summary>
		/// Gets the category id by data id.
		/// </summary>
		/// <param name="dataId">The data id.</param>
		/// <param name="dataType">Type of the data.</param>
		/// <returns>Category Id</returns>
		internal int GetCategoryIdByDataId(string dataId, CategoryServer.dataType dataType)
		{
			var server = GetBaseAPIServer();
			using (server.Connection)
			{
				return server.GetCategoryDataById(dataId, dataType);
			}
		}
	}
}
