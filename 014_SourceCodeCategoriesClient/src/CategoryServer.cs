using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;

using System.IO;
using System.Xml;
using System.Xml.Linq;

using System.Transactions;

using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Serialization;
using SourceCode.Xml;

namespace SourceCode.Categories.Client
{
    /// <summary>
    /// A LiteAPI class that abstracts much of the communication between the client and host server.
    /// It is available as a stand-alone class or accessed via SourceCode.Categories.Client.CategorySystem.
    /// </summary>
    /// <remarks>You can create a new CategoryServer object, call Open on the object, and that will create a new connection.
    /// I would not typically recommend this. If instead you can use the Connection object from SourceCode.Hosting.Client.BaseAPI, the
    /// base class is initialized via the Connection object and you do not have to manage your own connection.</remarks>
    public class CategoryServer : BaseAPI
    {
        #region Members

        /// <summary>
        /// Cached XML reader settings with DTD processing disabled.
        /// </summary>
        static private XmlReaderSettings _xmlReaderSettings;

        /// <summary>
        /// A cached crc of the category data.
        /// </summary>
        private int _categoriesCrc = 0;

        /// <summary>
        /// A cached crc of the category data.
        /// </summary>
        private int _dataCrc = 0;

        /// <summary>
        /// A cache of category data that can be used on subsequent calls to reduce network traffic.
        /// Will be null until category data is fetched. The crc of the data returned from the host
        /// will be checked against this value. If/when they are the same, this collection will be
        /// used to populate the CategoryManager.
        /// </summary>
        private CategoryCollection _categoriesCollectionCache;

        /// <summary>
        /// A cache of category data that can be used on subsequent calls to reduce network traffic.
        /// Will be null until category data is fetched. The crc of the data returned from the host
        /// will be checked against this value. If/when they are the same, this collection will be
        /// used to populate the CategoryManager.
        /// </summary>
        private CategoryCollection _categoriesCollectionCacheWithOrphans;

        /// <summary>
        /// A cache of category data that can be used on subsequent calls to reduce network traffic.
        /// Will be null until category data is fetched. The crc of the data returned from the host
        /// will be checked against this value. If/when they are the same, this collection will be
        /// used to populate the CategoryManager.
        /// </summary>
        private IDictionary<Category, CategoryDataCollection> _dataCollectionCache;

        /// <summary>
        /// A cache of category data that can be used on subsequent calls to reduce network traffic.
        /// Will be null until category data is fetched. The crc of the data returned from the host
        /// will be checked against this value. If/when they are the same, this collection will be
        /// used to populate the CategoryManager.
        /// </summary>
        private IDictionary<Category, CategoryDataCollection> _dataCollectionCacheWithOrphans;

        private const string CategoryServerRuntime = "SourceCode.Categories.Runtime.CategoryServer";

        #endregion Members

        /// <summary>
        /// Creates a new CategoryServer
        /// </summary>
        public CategoryServer()
        {
        }

        /// <summary>
        /// Every call in this class passes its parameters in the params form.
        /// </summary>
        private new object RemoteSessionCall(string TypeName, string MethodName, params object[] Parameters)
        {
            return base.RemoteSessionCall(TypeName, MethodName, Parameters);
        }

        /// <summary>
        /// Creates an empty category system.
        /// WARNING: This will delete existing categories and data.
        /// </summary>
        /// <param name="systemName">The name of the new system.</param>
        /// <returns>The identifier of the newly created system.</returns>
        public int CreateCategorySystem(string systemName)
        {
            return (int)RemoteSessionCall(CategoryServerRuntime, "CreateCategorySystem", systemName);
        }

        /// <summary>
        /// Create a new category system and specify the root category.
        /// </summary>
        /// <param name="systemName">name of new category system</param>
        /// <param name="rootName">name of root category</param>
        /// <param name="rootDisplayname">display name of category</param>
        /// <param name="rootDescription">description of category</param>
        /// <returns>Returns the newly created system Id.</returns>
        public int CreateCategorySystem(string systemName, string rootName, string rootDisplayname, string rootDescription)
        {
            return (int)RemoteSessionCall(CategoryServerRuntime, "CreateCategorySystem", systemName, rootName, rootDisplayname, rootDescription);
        }


        /// <summary>
        /// Retrieves the Id of the requested category system.
        /// </summary>
        /// <param name="systemName">The name of the category system to look for.</param>
        /// <returns>The identifier of the requested system.
        /// An exception will be thrown if the system cannot be found.</returns>
        public int GetCategorySystemId(string systemName)
        {
            return (int)RemoteSessionCall(CategoryServerRuntime, "GetCategorySystemId", systemName);
        }

        /// <summary>
        /// Populates the CategoryManager with data from the host server. This fills in all Category and CategoryData objects
        /// based on what is in the host server for the passed in CategoryManager. If the CategoryManager.SystemId is set,
        /// it will use that when the communication with the host server occurs. If the CategoryManager.SystemName is set, it will attempt
        /// to resolve the Id, and Open Category Systems that do not exist if automatically create on demand is turned on.
        /// </summary>
        /// <param name="systemId">Category system Id.</param>
        /// <param name="getCategoryData">Whether to get the category data or not.</param>
        /// <param name="dataType">Either 'Default', defined as data objects that don't have a specific type or the Fully Qualified Name(FQN) of the data object, such as 'SourceCode.Workflow.Management.Criteria' or 'SourceCode.Advanced.CategoryData.List'. This should only be used by DataSet to get the categories/category data 
        /// they are using for their UI. Get the Fully Qualified Name using the Gettypes.ps1 or categorydatatypes.ps1 scripts in Categories sample folder.</param>
        /// <returns>The populated CategoryManager with data</returns>
        public CategoryManager GetCategoryManagerData(int systemId, bool getCategoryData, string dataType, bool includeOrphanCategories)
        {
            // we are using a string here, to validate that dataType is an Enum of CategoryServer.dataType
            CheckDataTypeEnumByName(dataType);
            // create Category system
            CategoryManager categoryManager = new CategoryManager(systemId);

            // Populate the categories and the category data collections from the host
            RefreshCategoryManagerDataType(categoryManager, getCategoryData, dataType, includeOrphanCategories);

            return categoryManager;
        }

        /// <summary>
        /// Populates the CategoryManager with data from the host server. This fills in all Category and CategoryData objects
        /// based on what is in the host server for the passed in CategoryManager. If the CategoryManager.SystemId is set,
        /// it will use that when the communication with the host server occurs. If the CategoryManager.SystemName is set, it will attempt
        /// to resolve the Id, and Open Category Systems that do not exist if automatically create on demand is turned on.
        /// </summary>
        /// <param name="systemId">Category system Id.</param>
        /// <param name="getCategoryData">Whether to get the category data or not.</param>
        /// <param name="dataType">Either 'Default' or the Fully Qualified Name(FQN) of the data object, such as 'SourceCode.Workflow.Management.Criteria' or 'SourceCode.Advanced.CategoryData.List'. This should only be used by DataSet to get the categories/category data 
        /// they are using for their UI. Get the Fully Qualified Name using the Gettypes.ps1 or categorydatatypes.ps1 scripts in Categories sample folder.</param>
        /// <returns>The populated CategoryManager with data</returns>
        public CategoryManager GetCategoryManagerData(int systemId, bool getCategoryData, dataType dataTypes, bool includeOrphanCategories)
        {
            return GetCategoryManagerData(systemId, getCategoryData, dataTypes.ToString(), includeOrphanCategories);
        }

        /// <summary>
        /// Populates the CategoryManager with data from the host server. This fills in all Category and CategoryData objects
        /// based on what is in the host server for the passed in CategoryManager. If the CategoryManager.SystemId is set,
        /// it will use that when the communication with the host server occurs. If the CategoryManager.SystemName is set, it will attempt
        /// to resolve the Id, and Open Category Systems that do not exist if automatically create on demand is turned on.
        /// </summary>
        /// <param name="systemId">Category system Id.</param>
        /// <param name="getCategoryData">Whether to get the category data or not.</param>
        /// <param name="dataType">Either 'Default', defined as data objects that don't have a specific type or the Fully Qualified Name(FQN) of the data object, such as 'SourceCode.Workflow.Management.Criteria' or 'SourceCode.Advanced.CategoryData.List'. This should only be used by DataSet to get the categories/category data 
        /// they are using for their UI. Get the Fully Qualified Name using the Gettypes.ps1 or categorydatatypes.ps1 scripts in Categories sample folder.</param>
        /// <returns>The populated CategoryManager with data</returns>
        public CategoryManager GetCategoryManagerData(int systemId, bool getCategoryData, string dataType)
        {
            return GetCategoryManagerData(systemId, getCategoryData, dataType, false);
        }

        /// <summary>
        /// Populates the CategoryManager with data from the host server. This fills in all Category and CategoryData objects
        /// based on what is in the host server for the passed in CategoryManager. If the CategoryManager.SystemId is set,
        /// it will use that when the communication with the host server occurs. If the CategoryManager.SystemName is set, it will attempt
        /// to resolve the Id, and Open Category Systems that do not exist if automatically create on demand is turned on.
        /// </summary>
        /// <param name="systemId">Category system Id.</param>
        /// <param name="getCategoryData">Whether to get the category data or not.</param>
        /// <param name="dataType">Either 'Default' or the Fully Qualified Name(FQN) of the data object, such as 'SourceCode.Workflow.Management.Criteria' or 'SourceCode.Advanced.CategoryData.List'. This should only be used by DataSet to get the categories/category data 
        /// they are using for their UI. Get the Fully Qualified Name using the Gettypes.ps1 or categorydatatypes.ps1 scripts in Categories sample folder.</param>
        /// <returns>The populated CategoryManager with data</returns>
        public CategoryManager GetCategoryManagerData(int systemId, bool getCategoryData, dataType dataTypes)
        {
            return GetCategoryManagerData(systemId, getCategoryData, dataTypes.ToString(), false);
        }

        /// <summary>
        /// Populates the CategoryManager with data from the host server. This fills in all Category and CategoryData objects
        /// based on what is in the host server for the passed in CategoryManager. If the CategoryManager.SystemId is set,
        /// it will use that when the communication with the host server occurs. If the CategoryManager.SystemName is set, it will attempt
        /// to resolve the Id, and Open Category Systems that do not exist if automatically create on demand is turned on.
        /// </summary>
        /// <param name="systemId">Category system Id.</param>
        /// <param name="getCategoryData">Whether to get the category data or not.</param>
        /// <returns>The populated CategoryManager with data</returns>
        public CategoryManager GetCategoryManager(int systemId, bool getCategoryData = false)
        {
            return GetCategoryManager(systemId, getCategoryData, false);
        }


        /// <summary>
        /// Populates the CategoryManager with data from the host server. This fills in all Category and CategoryData objects
        /// based on what is in the host server for the passed in CategoryManager. If the CategoryManager.SystemId is set,
        /// it will use that when the communication with the host server occurs. If the CategoryManager.SystemName is set, it will attempt
        /// to resolve the Id, and Open Category Systems that do not exist if automatically create on demand is turned on.
        /// </summary>
        /// <param name="systemId">Category system Id.</param>
        /// <param name="getCategoryData">Whether to get the category data or not.</param>
        /// <returns>The populated CategoryManager with data</returns>
        public CategoryManager GetCategoryManager(int systemId, bool getCategoryData, bool includeOrphanCategories)
        {
            // Create the new category manager
            CategoryManager categoryManager = new CategoryManager(systemId);

            // Populate the categories and the category data collections from the host
            RefreshCategoryManager(categoryManager, getCategoryData, includeOrphanCategories);

            return categoryManager;
        }


        /// <summary>
        /// Populates the CategoryManager with data from the host server. This fills in all Category and CategoryData objects
        /// based on what is in the host server for the passed in CategoryManager. If the CategoryManager.SystemId is set,
        /// it will use that when the communication with the host server occurs. If the CategoryManager.SystemName is set, it will attempt
        /// to resolve the Id, and Open Category Systems that do not exist if automatically create on demand is turned on.
        /// </summary>
        /// <param name="systemId">Category system Id.</param>
        /// <param name="getCategoryData">Whether to get the category data or not.</param>
        /// <returns>The populated CategoryManager with data</returns>
        public CategoryManager GetCategoryManager(string systemName, bool getCategoryData)
        {
            return GetCategoryManager(GetCategorySystemId(systemName), getCategoryData);
        }


        /// <summary>
        /// Populates the CategoryManager with data from the host server. This fills in all Category and CategoryData objects
        /// based on what is in the host server for the passed in CategoryManager. If the CategoryManager.SystemId is set,
        /// it will use that when the communication with the host server occurs. If the CategoryManager.SystemName is set, it will attempt
        /// to resolve the Id, and Open Category Systems that do not exist if automatically create on demand is turned on.
        /// </summary>
        /// <param name="systemId">Category system Id.</param>
        /// <param name="getCategoryData">Whether to get the category data or not.</param>
        /// <returns>The populated CategoryManager with data</returns>
        public CategoryManager GetCategoryManager(string systemName, bool getCategoryData, bool includeOrphanCategories)
        {
            return GetCategoryManager(GetCategorySystemId(systemName), getCategoryData, includeOrphanCategories);
        }

        /// <summary>
        /// Gets a CategoryExplorer for the specified system. It includes the root category, and all categories under
        /// the root category that start with 'startsWithName'. Passing a null for the third parameter, will return every category.
        /// </summary>
        /// <param name="systemId">Category system Id.</param>
        /// <param name="getCategoryData">Whether to get the category data or not.</param>
        /// <param name="startWithName">Starts with name.</param>
        /// <returns>CategoryExplorer</returns>
        public CategoryExplorer GetCategoryExplorer(int systemId, bool getCategoryData, string startWithName)
        {
            //Create the new category explorer
            return RefreshCategoryExplorer(systemId, null, startWithName, null, getCategoryData, true);
        }

        /// <summary>
        /// Gets a CategoryExplorer for the specified system. It includes the root category, and all categories under
        /// the root category that start with 'startsWithName'. Passing a null for the third parameter, will return every category.
        /// </summary>
        /// <param name="systemName">Category system name.</param>
        /// <param name="getCategoryData">Whether to get the category data or not.</param>
        /// <param name="startWithName">Starts with name.</param>
        /// <returns>CategoryExplorer</returns>
        public CategoryExplorer GetCategoryExplorer(string systemName, bool getCategoryData, string startWithName)
        {
            return GetCategoryExplorer(GetCategorySystemId(systemName), getCategoryData, startWithName);
        }

        /// <summary>
        /// Gets a CategoryExplorer for the specified system. It includes the root category, and all categories under
        /// the root category that start with 'startsWithName'. Passing a null for the third parameter, will return every category.
        /// </summary>
        /// <param name="systemId">Category system Id.</param>
        /// <param name="getCategoryData">Whether to get the category data or not.</param>
        /// <param name="startWithName">Starts with name.</param>
        /// <param name="fromCache">Whether to get the category explorer from the locally cached category manager (if available)</param>
        /// <returns>CategoryExplorer</returns>
        public CategoryExplorer GetCategoryExplorer(int systemId, bool getCategoryData, string startWithName, bool fromCache)
        {
            //Create the new category explorer
            return RefreshCategoryExplorer(systemId, null, startWithName, null, getCategoryData, fromCache);
        }

        /// <summary>
        /// Gets a CategoryExplorer for the specified system. It includes the root category, and all categories under
        /// the root category that start with 'startsWithName'. Passing a null for the third parameter, will return every category.
        /// </summary>
        /// <param name="systemName">Category system name.</param>
        /// <param name="getCategoryData">Whether to get the category data or not.</param>
        /// <param name="startWithName">Starts with name.</param>
        /// <param name="fromCache">Whether to get the category explorer from the locally cached category manager (if available)</param>
        /// <returns>CategoryExplorer</returns>
        public CategoryExplorer GetCategoryExplorer(string systemName, bool getCategoryData, string startWithName, bool fromCache)
        {
            return GetCategoryExplorer(GetCategorySystemId(systemName), getCategoryData, startWithName, fromCache);
        }


        /// <summary>
        /// Gets a CategoryExplorer for the specified system. It includes the root category, and all categories with IDs in the specified list.
        /// </summary>
        /// <param name="systemId">Category system Id</param>
        /// <param name="getCategoryData">Whether to get the category data or not.</param>
        /// <param name="categoryIds">List of category IDs. Omit to return every category.</param>
        /// <returns>CategoryExplorer</returns>
        public CategoryExplorer GetCategoryExplorer(int systemId, bool getCategoryData, List<int> categoryIds)
        {
            //Create the new category explorer
            return GetCategoryExplorer(systemId, getCategoryData, categoryIds, true);
        }


        /// <summary>
        /// Gets a CategoryExplorer for the specified system. It includes the root category, and all categories with IDs in the specified list.
        /// </summary>
        /// <param name="systemId">Category system Id</param>
        /// <param name="getCategoryData">Whether to get the category data or not.</param>
        /// <param name="categoryIds">List of category IDs. Omit to return every category.</param>
        /// <param name="fromCache">Whether to get the category explorer from the locally cached category manager (if available)</param>
        /// <returns>CategoryExplorer</returns>
        public CategoryExplorer GetCategoryExplorer(int systemId, bool getCategoryData, List<int> categoryIds, bool fromCache)
        {
            //Create the new category explorer
            return RefreshCategoryExplorer(systemId, categoryIds, null, null, getCategoryData, fromCache);
        }

        /// <summary>
        /// Gets a CategoryExplorer for the specified system. It includes the root category, and all categories with IDs in the specified list.
        /// </summary>
        /// <param name="systemName">Category system Id</param>
        /// <param name="getCategoryData">Whether to get the category data or not.</param>
        /// <param name="categoryIds">List of category IDs. Omit to return every category.</param>
        /// <returns>CategoryExplorer</returns>
        public CategoryExplorer GetCategoryExplorer(string systemName, bool getCategoryData, List<int> categoryIds)
        {
            //Create the new category explorer
            return GetCategoryExplorer(GetCategorySystemId(systemName), getCategoryData, categoryIds);
        }

        /// <summary>
        /// Gets a CategoryExplorer for the specified system. It includes the root category, and all categories that are directly
        /// under the parent category (specified by ID).
        /// </summary>
        /// <param name="systemId">Category system Id.</param>
        /// <param name="getCategoryData">Whether to get the category data or not.</param>
        /// <param name="parentCategoryId">Parent category Id.</param>
        /// <returns>CategoryExplorer</returns>
        public CategoryExplorer GetCategoryChildren(int systemId, bool getCategoryData, int parentCategoryId)
        {
            //Create the new category explorer
            return RefreshCategoryExplorer(systemId, null, null, parentCategoryId, getCategoryData, true);
        }

        /// <summary>
        /// Gets a CategoryExplorer for the specified system. It includes the root category, and all categories that are directly
        /// under the parent category (specified by ID).
        /// </summary>
        /// <param name="systemId">Category system Id.</param>
        /// <param name="getCategoryData">Whether to get the category data or not.</param>
        /// <param name="parentCategoryId">Parent category Id.</param>
        /// <param name="fromCache">Whether to get the category explorer from the locally cached category manager (if available)</param>
        /// <returns>CategoryExplorer</returns>
        public CategoryExplorer GetCategoryChildren(int systemId, bool getCategoryData, int parentCategoryId, bool fromCache)
        {
            //Create the new category explorer
            return RefreshCategoryExplorer(systemId, null, null, parentCategoryId, getCategoryData, fromCache);
        }

        /// <summary>
        /// Gets a CategoryExplorer for the specified system. It includes the root category, and all categories that are directly
        /// under the parent category (specified by ID).
        /// </summary>
        /// <param name="systemName">Category system name.</param>
        /// <param name="getCategoryData">Whether to get the category data or not.</param>
        /// <param name="parentCategoryId">Parent category Id.</param>
        /// <returns>CategoryExplorer</returns>
        public CategoryExplorer GetCategoryChildren(string systemName, bool getCategoryData, int parentCategoryId)
        {
            return GetCategoryChildren(GetCategorySystemId(systemName), getCategoryData, parentCategoryId);
        }

        /// <summary>
        /// Gets a CategoryExplorer of the categories under the category (specified by ID): only those directly under it,
        /// or, with cascade, those under them too.
        /// </summary>
        /// <param name="systemId">Category system Id.</param>
        /// <param name="categoryId">Parent category Id.</param>
        /// <param name="cascade">Whether to get the categories under the children too.</param>
        /// <returns>CategoryExplorer</returns>
        public CategoryExplorer GetCategoryChildren(int systemId, int categoryId, bool cascade)
        {
            CategoryExplorer categoryExplorer = GetCategoryChildren(systemId, false, categoryId);
            foreach (Category child in cascade ? categoryExplorer.Categories.ToList() : new List<Category>())
            {
                foreach (Category descendant in GetCategoryChildren(systemId, child.Id, true).Categories)
                {
                    categoryExplorer.Categories.Add(descendant);
                }
            }
            return categoryExplorer;
        }

        /// <summary>
        /// Gets a CategoryExplorer, with the category data, of the categories with IDs in the specified list. This server
        /// keeps no system categories apart, so every category asked for is shown.
        /// </summary>
        /// <param name="systemId">Category system Id</param>
        /// <param name="categoryIds">List of category IDs.</param>
        /// <param name="showSystemCategories">Whether system categories are shown.</param>
        /// <returns>CategoryExplorer</returns>
        public CategoryExplorer GetCategoryExplorer(int systemId, List<int> categoryIds, bool showSystemCategories)
        {
            return GetCategoryExplorer(systemId, true, categoryIds);
        }
        #region Category

        /// <summary>
        /// Method to refresh / load the data for the specified category object.
        /// </summary>
        /// <param name="category">The category object.</param>
        public void LoadCategoryData(Category category)
        {
            // A reload starts from a fresh DataList, so items deleted on the server do not stay
            // around locally.
            if (!category.HasLoadedData)
            {
                //This category hasn't been accessed before so load all of the data.
                GetCategoryData(category);

                category.HasLoadedData = true;
            }
            else
            {
                //Otherwise We are deliberately reloading existing data. 
                //Make sure that if data has been deleted at the database permanently that this object
                //no longer has access to such data that no longer exists there.
                category.DataList = new CategoryDataCollection(category);

                GetCategoryData(category);

                category.HasLoadedData = true;
            }


        }
        #endregion

        #region CRUD - Categories

        /// <summary>
        /// Adds a new category to the host system.
        /// 
        /// Note: If the parent category does not exist, it creates that category first. If the parent
        /// category does exist, any changes to the parent's metadata will be ignored.
        /// </summary>
        /// <param name="category">Category object to add.</param>
        public void AddCategory(Category category)
        {

            // The client-side id is kept so the parent's child-id entry can be found and renamed
            // once the server assigns the real id.
            int tempCatId = category.Id;

            // If the category being added does not have any parent, then its parent is the root 
            AddRootParentCategory(category, category.CategoryManager.RootCategory);

            XmlDocument categoryDoc = category.ToXmlDocument(true);


            // Only the first returned category is read. A response with no category element makes
            // xml null and the next line throws.
            XElement xml = XDocument.Parse((string)RemoteSessionCall(CategoryServerRuntime, "CreateCategory",
                category.CategoryManager.SystemId, categoryDoc.DocumentElement.OuterXml))
                .Elements("categories").Elements("category").FirstOrDefault();

            category.Id = XmlConvert.ToInt32(xml.Attribute("id").Value);
            category.Guid = XmlConvert.ToGuid(xml.Attribute("guid").Value);
            category.ObjectRights = XmlConvert.ToInt64(xml.Attribute("objectrights").Value);

            // Since this method may have been called to update this category - we need to fix up
            // the Id of this category so that the parent is now correct. The following assumes
            // that the category we were passed was the root of a heirachy that was changed on the
            // client side but not on the host side. This should be the case.
            if (category.ParentCategory != null)
            {
                // Only the first matching child entry is renamed. If no entry matches,
                // MyCategoryId keeps its old value.
                foreach (CategoryId catId in category.ParentCategory.ChildCategoryIds)
                {
                    if (catId.Value == tempCatId)
                    {
                        catId.Value = category.Id;
                        category.MyCategoryId.Value = category.Id;
                        break;
                    }
                }
            }

            category.CategoryManager.Categories.Add(category);
        }


        /// <summary>
        /// Adds new categories to the host system.
        /// 
        /// Note: If the parent category does not exist, it creates that category first. If the parent
        /// category does exist, any changes to the parent's metadata will be ignored.
        /// </summary>
        /// <param name="categories">Category objects to add.</param>
        public void AddCategory(List<Category> categories)
        {
            if (categories.Count == 0)
            {
                return;
            }

            // The first category sets the system id, and every other category must belong to the
            // same system or an exception is thrown.
            int systemId = categories[0].CategoryManager.SystemId;

            // Generate xml and create the categories that don't exists or get the new category ids.
            XmlDocument categoriesDoc = new XmlDocument();
            categoriesDoc.AppendChild(categoriesDoc.CreateElement("categories")); // root
            foreach (Category c in categories)
            {
                if (systemId != c.CategoryManager.SystemId)
                {
                    throw new Exception(Properties.Resources.errorOneCatOnly);
                }

                // If the category being added does not have any parent, then its parent is the root 
                AddRootParentCategory(c, c.CategoryManager.RootCategory);

                categoriesDoc.DocumentElement.AppendChild(c.ToXmlElement(categoriesDoc, true));
            }

            // call add categories
            XDocument resultDoc = XDocument.Parse((string)RemoteSessionCall(CategoryServerRuntime, "CreateCategory",
                systemId, categoriesDoc.DocumentElement.OuterXml));

            // Results are matched to the inputs by exact, case-sensitive name. If two inputs share
            // a name, only the first one receives the server's values.
            foreach (XElement xml in
                resultDoc.Elements("categories").Elements("category"))
            {
                string name = xml.Attribute("name").Value;

                foreach (Category c2 in categories)
                {
                    if (c2.Name.Equals(name))
                    {
                        c2.Id = XmlConvert.ToInt32(xml.Attribute("id").Value);
                        c2.Guid = XmlConvert.ToGuid(xml.Attribute("guid").Value);
                        c2.ObjectRights = XmlConvert.ToInt64(xml.Attribute("objectrights").Value);

                        XElement parentXml = xml.Elements("parentcategories").Elements("parentcategory").FirstOrDefault();
                        if (parentXml != null)
                        {
                            if (c2.ParentCategory == null)
                            {
                                // A placeholder parent object is created only so ParentCategory is
                                // not null. Its real identity is carried by ParentCatId.
                                c2.ParentCategory = new Category();
                            }

                            c2.ParentCatId = XmlConvert.ToInt32(parentXml.Attribute("id").Value);
                        }
                        else
                        {
                            c2.ParentCategory = null;
                        }

                        c2.CategoryManager.Categories.Add(c2);
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Update category metadata.
        /// 
        /// Note: If the parent category does not exist, it creates that category first.
        /// </summary>
        /// <param name="category">Category object to update.</param>
        public void UpdateCategory(Category category)
        {
            // If the category being added does not have any parent, then its parent is the root 
            AddRootParentCategory(category, category.CategoryManager.RootCategory);

            XmlDocument categoryDoc = category.ToXmlDocument(true);
            RemoteSessionCall(CategoryServerRuntime, "UpdateCategory", category.CategoryManager.SystemId, categoryDoc.DocumentElement.OuterXml);
        }


        /// <summary>
        /// Update category metadata.
        /// 
        /// Note: If the parent category does not exist, it creates that category first.
        /// </summary>
        /// <param name="categories">Category objects to update.</param>
        public void UpdateCategory(List<Category> categories)
        {
            if (categories.Count == 0)
            {
                return;
            }

            int systemId = categories[0].CategoryManager.SystemId;

            // Generate xml
            XmlDocument categoriesDoc = new XmlDocument();
            categoriesDoc.AppendChild(categoriesDoc.CreateElement("categories")); // root
            foreach (Category c in categories)
            {
                if (systemId != c.CategoryManager.SystemId)
                {
                    throw new Exception(Properties.Resources.errorMoreThanOneCatMgr);
                }

                // If the category being added does not have any parent, then its parent is the root 
                AddRootParentCategory(c, c.CategoryManager.RootCategory);

                categoriesDoc.DocumentElement.AppendChild(c.ToXmlElement(categoriesDoc, true));
            }

            // call update categories
            RemoteSessionCall(CategoryServerRuntime, "UpdateCategory", systemId, categoriesDoc.DocumentElement.OuterXml);
        }


        /// <summary>
        /// Update category flags.
        /// 
        /// </summary>
        /// <param name="category">Category object to update.</param>
        public void SetCategoryFlags(Category category, CategoryFlags flags)
        {
            // The server returns the flags it actually stored, and those, rather than the
            // requested flags, are pushed down to the children.
            category.CategoryFlags = (CategoryFlags)RemoteSessionCall(CategoryServerRuntime, "SetCategoryFlags",
                category.Id, (int)flags);

            //Immediately update any internal flags of child objects....
            foreach (var child in category.GetChildCategories())
            {
                SetCategoryChildFlags(child, category.CategoryFlags);
            }
        }


        /// <summary>
        /// This applies the parent's flags recursively. No descendant ever keeps App: under an App
        /// parent each child gains AppChild, and otherwise the flags are passed down without App.
        /// </summary>
        private void SetCategoryChildFlags(Category category, CategoryFlags flags)
        {

            //In the uber category app - the flags should always be set to either "AppChild", or "Normal" (which is now the Regular flag).
            //no child category should ever have the "app" flag set for it.
            if ((flags & CategoryFlags.App) == CategoryFlags.App)
            {
                // For example, a child with Default (0) under an App (1) parent becomes AppChild
                // (2). The child's own other flags are kept.
                flags = (category.CategoryFlags | CategoryFlags.AppChild) & ~CategoryFlags.App;

            }
            else if ((flags & CategoryFlags.AppChild) == CategoryFlags.AppChild)
            {
                flags = flags & ~CategoryFlags.App;
            }
            else
            {
                // Flags are cleared against the original value of flags, since this assignment
                // happens only in the final else.
                flags = flags & ~CategoryFlags.App & ~CategoryFlags.AppChild;
            }

            category.CategoryFlags = flags;
            var childCats = category.GetChildCategories();
            if (childCats == null || childCats.Length == 0)
            {
                return;
            }

            foreach (var child in childCats)
            {
                SetCategoryChildFlags(child, flags);
            }

        }

        /// <summary>
        /// Deletes the specified category from the host system.
        ///
        /// You cannot delete the root node. In order to reassign items to other categories
        /// you will need to use <see cref="M:Category.UpdateData"/>.
        /// <seealso cref="M:CategoryServer.UpdateCategoryData"/>.
        /// </summary>
        /// <returns>A list of the paths relative to the category organizer that were deleted.</returns>
        public List<string> DeleteCategory(Category category)
        {
            // The root is identified by comparing ids with the manager's root, and deleting it
            // throws.
            if (category.Id == category.CategoryManager.RootCategory.Id)
            {
                throw new Exception(Properties.Resources.errorCannotDeleteRootCat);
            }

            int systemId = category.CategoryManager.SystemId;

            // Generate xml (add all associated child cat before delete)
            XmlDocument childCategoriesDoc = new XmlDocument();
            childCategoriesDoc.AppendChild(childCategoriesDoc.CreateElement("categories")); // root
            // The target category goes first, followed by every descendant found in the local
            // tree. Descendants that are not loaded locally are not sent.
            childCategoriesDoc.DocumentElement.AppendChild(category.ToXmlElement(childCategoriesDoc, false));
            RemoveChildren(category.CategoryManager, category, childCategoriesDoc);

            List<string> list = (List<string>)RemoteSessionCall(CategoryServerRuntime, "DeleteCategory",
                systemId,
                childCategoriesDoc.DocumentElement.OuterXml);

            //Deletes the child category in the category object locally...
            if (category.ParentCategory != null)
                category.ParentCategory.ChildCategoryIds.Remove(category.Id);

            //Remove from the list on the category manager's collection
            category.CategoryManager.Categories.Remove(category);

            return list;
        }

        /// <summary>
        /// Deletes the specified category from the host system and assigns data to the specified category.
        ///
        /// You cannot delete the root node. In order to reassign items to other categories
        /// you will need to use <see cref="M:Category.UpdateData"/>.
        /// <seealso cref="M:CategoryServer.UpdateCategoryData"/>.
        /// </summary>
        public void DeleteCategory(Category category, int newCatId)
        {
            if (category.Id == category.CategoryManager.RootCategory.Id)
            {
                throw new Exception(Properties.Resources.errorCannotDeleteRootCat);
            }

            int systemId = category.CategoryManager.SystemId;

            // Generate xml (add all associated child cat before delete)
            XmlDocument childCategoriesDoc = new XmlDocument();
            childCategoriesDoc.AppendChild(childCategoriesDoc.CreateElement("categories")); // root
            childCategoriesDoc.DocumentElement.AppendChild(category.ToXmlElement(childCategoriesDoc, false));
            RemoveChildren(category.CategoryManager, category, childCategoriesDoc);

            RemoteSessionCall(CategoryServerRuntime, "DeleteCategory",
                systemId, category.Id, newCatId,
                childCategoriesDoc.DocumentElement.OuterXml);
        }

        /// <summary>
        /// Deletes the specified category from the host system.
        ///
        /// You cannot delete the root node. In order to reassign items to other categories
        /// you will need to use <see cref="M:Category.UpdateData"/>.
        /// <seealso cref="M:CategoryServer.UpdateCategoryData"/>.
        /// </summary>
        public void DeleteCategory(int categoryID)
        {
            RemoteSessionCall(CategoryServerRuntime, "DeleteCategory", categoryID);
        }
        #endregion

        #region CRUD - CategoryData

        /// <summary>
        ///Associates a new piece of data with the specified category.
        ///<seealso cref="M:UpdateCategoryData"/>.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="data">The data.</param>
        [Obsolete("This overload is deprecated. Use the AddCategoryData(Category, string, string, string) overload instead.", true)]
        public void AddCategoryData(Category category, string data)
        {
            int systemId = category.CategoryManager.SystemId;

            RemoteSessionCall(CategoryServerRuntime, "CreateObjectCategory", systemId, category.Id, data);

            CategoryData categoryData = new CategoryData();
            categoryData.Data = data;
            categoryData.CategoryId = category.Id;
            category.DataList.Add(categoryData);
        }


        /// <summary>
        /// Associates new pieces of data to a category with specified category, including data types.
        /// <seealso cref="M:UpdateCategoryData(Category, string, dataType)"/>.
        /// <seealso cref="M:UpdateCategoryData(Category, List(string), dataType)"/>
        /// <seealso cref="M:categoryServer.AddCategoryData(Category, CategoryData)"/>
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="dataList">The data List.</param>
        [Obsolete("This overload is deprecated. Use the AddCategoryData(Category, CategoryDataCollection) overload instead.", true)]
        public void AddCategoryData(Category category, List<string> dataList)
        {
            int systemId = category.CategoryManager.SystemId;

            RemoteSessionCall(CategoryServerRuntime, "CreateObjectCategory", systemId, category.Id, dataList);

            foreach (string data in dataList)
            {
                CategoryData categoryData = new CategoryData();
                categoryData.Data = data;
                categoryData.CategoryId = category.Id;
                category.DataList.Add(categoryData);
            }
        }


        /// <summary>
        /// Associate a new report with the specified category, updates category data.
        /// <seealso cref="M:UpdateCategoryData(Category, string, dataType)"/>.
        /// <seealso cref="M:UpdateCategoryData(Category, List(string), dataType)"/>
        /// <seealso cref="M:categoryServer.AddCategoryData(Category, CategoryData)"/>
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="data">The data.</param>
        [Obsolete("This overload is deprecated. Use the AddCategoryData(Category, CategoryDataCollection) overload instead.", true)]
        public void AddCategoryData(Category category, List<string> dataList, string dataType)
        {
            int systemId = category.CategoryManager.SystemId;

            RemoteSessionCall(CategoryServerRuntime, "CreateObjectCategory",
                systemId, category.Id, dataList, dataType);

            foreach (string data in dataList)
            {
                CategoryData categoryData = new CategoryData();
                categoryData.Data = data;
                categoryData.CategoryId = category.Id;
                category.DataList.Add(categoryData);
            }
        }


        /// <summary>
        /// Associate a new report with the specified category, updates category data.
        /// <seealso cref="M:UpdateCategoryData(Category, string, dataType)"/>.
        /// <seealso cref="M:UpdateCategoryData(Category, List(string), dataType)"/>
        /// <seealso cref="M:categoryServer.AddCategoryData(Category, CategoryData)"/>
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="data">The data.</param>
        [Obsolete("This overload is deprecated. Use the AddCategoryData(Category, CategoryDataCollection) overload instead.", true)]
        public void AddCategoryData(Category category, List<string> dataList, dataType dataTypes)
        {
            AddCategoryData(category, dataList, dataTypes.ToString());
        }


        /// <summary>
        /// Associate a new report with the specified category, updates category data.
        /// <seealso cref="M:UpdateCategoryData(Category, string, dataType)"/>.
        /// <seealso cref="M:UpdateCategoryData(Category, List(string), dataType)"/>
        /// <seealso cref="M:categoryServer.AddCategoryData(Category, CategoryData)"/>
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="data">The data.</param>
        [Obsolete("This overload is deprecated. Use the AddCategoryData(Category, string, string, string) overload instead.", true)]
        public void AddCategoryData(Category category, string data, string dataType)
        {
            int systemId = category.CategoryManager.SystemId;

            RemoteSessionCall(CategoryServerRuntime, "CreateObjectCategory",
                systemId, category.Id, data, dataType);

            CategoryData categoryData = new CategoryData();
            categoryData.Data = data;
            categoryData.CategoryId = category.Id;
            category.DataList.Add(categoryData);
        }


        /// <summary>
        /// Associate a new report with the specified category, updates category data.
        /// <seealso cref="M:UpdateCategoryData(Category, string, dataType)"/>.
        /// <seealso cref="M:UpdateCategoryData(Category, List(string), dataType)"/>
        /// <seealso cref="M:categoryServer.AddCategoryData(Category, CategoryData)"/>
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="data">The data.</param>
        [Obsolete("This overload is deprecated. Use the AddCategoryData(Category, string, string, string) overload instead.", true)]
        public void AddCategoryData(Category category, string data, dataType dataTypes)
        {
            AddCategoryData(category, data, dataTypes.ToString());
        }

        /// <summary>
        /// Associates new pieces of data to a category using a CategoryDataCollection. The CategoryDataCollection contain
        /// categorydata info such as category id, objectrights, the category data, category path, category data guid etc...
        /// The category path is used when you call this method rather than the category id. The data value is the itemKey.
        /// </summary>
        /// <param name="catData">CategoryData object.</param>
        /// <example>
        /// AddCategoryData(Category, new CategoryData.list())
        /// {
        ///                    CategoryData.List cd = new CategoryData.List("SmartObjectDataViewModel001",
        ///                                                                  "SourceCode.Process.MyProcess001",
        ///                                                                  "SourceCode.Weather.WeatherSourceSmObj.MyApp001.Root.Created",
        ///                                                                  new Guid("ad4a5932-0bb6-463a-988c-16f24ec90d45"),
        ///                                                                  4,
        ///                                                                  SourceCode.Categories.Client.CategoryServer.dataType.SmartObject);
        ///                    CategoryData.List cd2 = new global::SourceCode.Advanced.CategoryData.List("SmartObjectDataViewModel002",
        ///                                                                                             "SourceCode.Process.MyProcess002",
        ///                                                                                             "SourceCode.Weather.WeatherSourceSmObj.MyApp002.Root.Created",
        ///                                                                                             xguid,
        ///                                                                                             4,
        ///                                                                                             SourceCode.Categories.Client.CategoryServer.dataType.SmartObject);
        ///                    CategoryData.List cd3 = new global::SourceCode.Advanced.CategoryData.List("MyWorkflowDataViewModel003",
        ///                                                                                             "MyWorkflow",
        ///                                                                                             "SourceCode.Weather.WeatherSource.MYWorkflow.Created",
        ///                                                                                             new Guid("c9060086-a602-4b8b-9a39-9b47143b98ad"),
        ///                                                                                             4,
        ///                                                                                             SourceCode.Categories.Client.CategoryServer.dataType.Workflow);
        ///                    CategoryData.List cd4 = new global::SourceCode.Advanced.CategoryData.List("https://www.google.co.nz",
        ///                                                                                             "https://www.google.co.nz",
        ///                                                                                             "SourceCode.Weather.MyHTMLSite.Root",
        ///                                                                                             new Guid("6f76b955-a1e4-41b3-9e2c-35d8502c2d9e"),
        ///                                                                                             4,
        ///                                                                                             SourceCode.Categories.Client.CategoryServer.dataType.HTML);
        ///                    CategoryData.List catDatalist = new global::SourceCode.Advanced.CategoryData.List();
        ///                    catDatalist.Add(cd);
        ///                    catDatalist.Add(cd2);
        ///                    catDatalist.Add(cd3);
        ///                    catDatalist.Add(cd4);
        ///
        /// //you must add the following reference to the project (\Source\Framework\CategoryOrganizer\CategoryServer\bin\Debug\SourceCode.Advanced.CategoryData.dll)
        /// var categoryDataList = new SourceCode.Advanced.CategoryData.List();
        ///  var data = new SourceCode.Advanced.CategoryData.List
        ///             {
        ///                 new SourceCode.Advanced.CategoryData.List(
        ///                         "https://www.google.co.nz",
        ///                         "My Category Name",
        ///                         "SourceCode.Demo.My.Category.Path.That.Is.It",
        ///                         Guid.NewGuid(),
        ///                         (int)SourceCode.Advanced.CategoryData.ObjectRights.fcsGroupList.fcsGroupAdd,
        ///                         SourceCode.Advanced.CategoryData.DataType.Smart_Function)
        ///             };
        ///  categoryServer.AddCategoryData(myCat, data);
        ///
        /// </example>
        public void AddCategoryData(Category category, CategoryDataCollection coll)
        {
            RemoteSessionCall(
                CategoryServerRuntime,
                "CreateObjectCategory",
                category.CategoryManager.SystemId,
                category.Id,
                coll.ToXml());
        }

        /// <summary>
        /// Associates new pieces of data to a category using a CategoryDataCollection. The CategoryDataCollection contain
        /// categorydata info such as category id, objectrights, the category data, category path, category data guid etc...
        /// The category path is used when you call this method rather than the category id. The data value is the itemKey.
        /// This method also supports DTC transactions, curious enough you also need to have a Application wide SourceCode.Hosting.Server.Extensibility.IManagementInterceptor registered. 
        /// </summary>
        /// <param name="category">Category</param>
        /// <param name="coll">CategoryDataCollection</param>
        /// <param name="transaction">Transaction</param>
        public void AddCategoryData(Category category, CategoryDataCollection coll, DependentTransaction transaction)
        {
            RemoteSessionCall(
                CategoryServerRuntime,
                "CreateObjectCategory",
                category.CategoryManager.SystemId,
                category.Id,
                coll.ToXml(),
                transaction);
        }

        /// <summary>
        /// Associate a new report with the specified category, updates category data.
        /// <seealso cref="M:UpdateCategoryData(Category, categoryData)"/>.
        /// <seealso cref="M:UpdateCategoryData(Category, string, dataType)"/>.
        /// <seealso cref="M:UpdateCategoryData(Category, List(string), dataType)"/>
        /// <seealso cref="M:categoryServer.AddCategoryData(Category, CategoryData)"/>
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="data">The data.</param>
        /// <param name="dataPath">The category path of the category that the category data object will be added to.</param>
        /// <param name="dataMove">Whether this is a move operation or not</param>
        public void AddCategoryData(Category category, string data, string dataType, String itemName, String dataPath, bool dataMove)
        {
            CheckDataTypeEnumByName(dataType);
            RemoteSessionCall(
                CategoryServerRuntime,
                "CreateObjectCategory",
                category.CategoryManager.SystemId,
                category.Id,
                data,
                dataType,
                itemName,
                dataPath,
                dataMove);
            CategoryData catData = new CategoryData();
            catData.Data = data;
            catData.Name = itemName;
            // A name that passed CheckDataTypeEnumByName parses here. Enum.IsDefined is
            // case-sensitive, so the two checks agree on which names are valid.
            catData.DataType = (dataType)Enum.Parse(typeof(dataType), dataType);
            catData.CategoryId = category.Id;
            category.DataList.Add(catData);
        }

        /// <summary>
        /// Associate a new report with the specified category, updates category data.
        /// <seealso cref="M:UpdateCategoryData(Category, categoryData)"/>.
        /// <seealso cref="M:UpdateCategoryData(Category, string, dataType)"/>.
        /// <seealso cref="M:UpdateCategoryData(Category, List(string), dataType)"/>
        /// <seealso cref="M:categoryServer.AddCategoryData(Category, CategoryData)"/>
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="data">The data.</param>
        /// <param name="dataPath">The category path of the category that the category data object will be added to.</param>
        /// <param name="dataMove">Whether this is a move operation or not</param>
        public void AddCategoryData(Category category, string data, dataType dataTypes, String itemName, String dataPath, bool dataMove)
        {
            AddCategoryData(category, data, dataTypes.ToString(), itemName, dataPath, dataMove);
        }

        /// <summary>
        /// Associate a new report with the specified category, updates category data.
        /// <seealso cref="M:UpdateCategoryData(Category, categoryData)"/>.
        /// <seealso cref="M:UpdateCategoryData(Category, string, dataType)"/>.
        /// <seealso cref="M:UpdateCategoryData(Category, List(string), dataType)"/>
        /// <seealso cref="M:categoryServer.AddCategoryData(Category, CategoryData)"/>
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="dataPath">The category path of the category that the category data object will be added to.</param>
        /// <param name="dataMove">Whether this is a move operation or not</param>
        /// <param name="transaction">Transaction</param>
        public void AddCategoryData(string data, string dataType, String itemName, String dataPath, bool dataMove, DependentTransaction transaction)
        {
            CheckDataTypeEnumByName(dataType);
            RemoteSessionCall(CategoryServerRuntime, "CreateObjectCategory", data, dataType, itemName, dataPath, dataMove, transaction);
        }

        /// <summary>
        /// Associate a new report with the specified category, updates category data.
        /// <seealso cref="M:UpdateCategoryData(Category, categoryData)"/>.
        /// <seealso cref="M:UpdateCategoryData(Category, string, dataType)"/>.
        /// <seealso cref="M:UpdateCategoryData(Category, List(string), dataType)"/>
        /// <seealso cref="M:categoryServer.AddCategoryData(Category, CategoryData)"/>
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="dataPath">The category path of the category that the category data object will be added to.</param>
        /// <param name="dataMove">Whether this is a move operation or not</param>
        /// <param name="transaction">Transaction</param>
        public void AddCategoryData(string data, dataType dataTypes, String itemName, String dataPath, bool dataMove, DependentTransaction transaction)
        {
            AddCategoryData(data, dataTypes.ToString(), itemName, dataPath, dataMove, transaction);
        }


        /// <summary>
        /// Associate a new report with the specified category, updates category data.
        /// <seealso cref="M:UpdateCategoryData(Category, categoryData)"/>.
        /// <seealso cref="M:UpdateCategoryData(Category, string, dataType)"/>.
        /// <seealso cref="M:UpdateCategoryData(Category, List(string), dataType)"/>
        /// <seealso cref="M:categoryServer.AddCategoryData(Category, CategoryData)"/>
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="data">The data.</param>
        public void AddCategoryData(Category category, string data, string dataType, String itemName)
        {
            CheckDataTypeEnumByName(dataType);
            RemoteSessionCall(CategoryServerRuntime, "CreateObjectCategory", category.CategoryManager.SystemId, category.Id, data, dataType, itemName);

            CategoryData catData = new CategoryData();
            catData.Data = data;
            catData.CategoryId = category.Id;
            catData.DataType = (dataType)Enum.Parse(typeof(dataType), dataType);
            catData.Name = itemName;
            category.DataList.Add(catData);
        }

        /// <summary>
        /// Associate a new report with the specified category, updates category data.
        /// <seealso cref="M:UpdateCategoryData(Category, categoryData)"/>.
        /// <seealso cref="M:UpdateCategoryData(Category, string, dataType)"/>.
        /// <seealso cref="M:UpdateCategoryData(Category, List(string), dataType)"/>
        /// <seealso cref="M:categoryServer.AddCategoryData(Category, CategoryData)"/>
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="data">The data.</param>
        public void AddCategoryData(Category category, string data, dataType dataTypes, String itemName)
        {
            AddCategoryData(category, data, dataTypes.ToString(), itemName);
        }


        /// <summary>
        /// Associate a new report with the specified category, updates category data.
        /// <seealso cref="M:UpdateCategoryData(Category, categoryData)"/>.
        /// <seealso cref="M:UpdateCategoryData(Category, string, dataType)"/>.
        /// <seealso cref="M:UpdateCategoryData(Category, List(string), dataType)"/>
        /// <seealso cref="M:categoryServer.AddCategoryData(Category, CategoryData)"/>
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="dataList">The data.</param>
        public void AddCategoryData(Category category, List<string> dataList, string dataType, String itemName)
        {
            CheckDataTypeEnumByName(dataType);
            RemoteSessionCall(CategoryServerRuntime, "CreateObjectCategory",
                category.CategoryManager.SystemId, category.Id, dataList, dataType, itemName);

            foreach (string data in dataList)
            {
                CategoryData catData = new CategoryData();
                catData.Data = data;
                catData.CategoryId = category.Id;
                category.DataList.Add(catData);
            }
        }

        /// <summary>
        /// Associate a new report with the specified category, updates category data.
        /// <seealso cref="M:UpdateCategoryData(Category, categoryData)"/>.
        /// <seealso cref="M:UpdateCategoryData(Category, string, dataType)"/>.
        /// <seealso cref="M:UpdateCategoryData(Category, List(string), dataType)"/>
        /// <seealso cref="M:categoryServer.AddCategoryData(Category, CategoryData)"/>
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="dataList">The data.</param>
        public void AddCategoryData(Category category, List<string> dataList, dataType dataTypes, String itemName)
        {
            AddCategoryData(category, dataList, dataTypes.ToString(), itemName);
        }

        /// <summary>
        /// Associate a new category data object to a specified category system.
        /// </summary>
        /// <param name="catId">System category Id.</param>
        /// <param name="data">category data.</param>
        /// <param name="itemName">displayname of category.</param>
        public void AddCategoryDataToSystem(int catId, string data, string itemName)
        {
            RemoteSessionCall(CategoryServerRuntime, "CreateObjectCategoryToSystem", catId, data, itemName);
        }

        /// <summary>
        /// Associate a new category data object to a specified category system. CategoryServer method 
        /// only, non LiteAPI
        /// </summary>
        /// <param name="systemId">Category SystemId</param>
        /// <param name="categoryId">CAtegory ParentCategoryId</param>
        /// <param name="data">category data.</param>
        /// <param name="itemName">displayname of category.</param>
        public void AddCategoryData(int systemId, int categoryId, string data, dataType dataType, string itemName)
        {
            RemoteSessionCall(CategoryServerRuntime, "CreateObjectCategory", systemId, categoryId, new List<string>() { data }, ServerName(dataType.ToString()), itemName);
        }

        /// <summary>
        /// Associate a new category data object to a specified category system.
        /// </summary>
        /// <param name="catId">System category Id.</param>
        /// <param name="data">category data.</param>
        /// <param name="itemName">displayname of category.</param>
        public bool AddCategoryDataToSystem(int catId, string data, string itemName, bool myValue)
        {
            return (bool)RemoteSessionCall(CategoryServerRuntime, "CreateObjectCategoryToSystem", catId, data, itemName, myValue);
        }


        /// <summary>
        /// Updates the category data.
        /// <seealso cref="M:UpdateCategoryData(Category, string, dataType)"/>.
        /// <seealso cref="M:UpdateCategoryData(Category, List(string), dataType)"/>
        /// <seealso cref="M:categorys.AddCategoryData(Category, CategoryData)"/>
        /// </summary>
        /// <param name="newCategory">The category.</param>
        /// <param name="categoryData">The data item.</param>
        public void UpdateCategoryData(Category newCategory, CategoryData categoryData)
        {
            RemoteSessionCall(CategoryServerRuntime, "UpdateObjectCategory",
                newCategory.CategoryManager.SystemId, newCategory.Id, categoryData.CategoryId, categoryData.Data);

            // The item is moved locally by removing it from its old category and adding it to the
            // new one. This assumes categoryData.Category is set.
            categoryData.Category.DataList.Remove(categoryData);
            categoryData.Category = null;

            newCategory.DataList.Add(categoryData);
        }

        /// <summary>
        /// Update the category data name. For example, a category data name with guid of 
        /// d4d6c5ad-c3a9-4d39-978f-11b9a389c34c could be changed to a nice displayName, 
        /// 'Silly Me'.
        /// </summary>
        /// <param name="dataId">
        /// GUID of the data value, typically application guid.
        /// </param>
        /// <param name="itemName">
        /// New DisplayName
        /// </param>
        /// <param name="dataType">
        /// Type of data, "Workflow" or "SmartObject"
        /// </param>
        /// <returns>
        /// 0 = Success
        /// 1= Category data guid does not exist.
        /// 2= Category data type does not exist.
        /// </returns>
        public int UpdateCategoryDataName(String dataId, String itemName, string dataType)
        {
            CheckDataTypeEnumByName(dataType);
            return (int)RemoteSessionCall(CategoryServerRuntime, "UpdateCategoryDataName", dataId, itemName, dataType);
        }


        /// <summary>
        /// Update the category data name. For example, a category data name with guid of 
        /// d4d6c5ad-c3a9-4d39-978f-11b9a389c34c could be changed to a nice displayName, 
        /// 'Silly Me'.
        /// </summary>
        /// <param name="dataId">
        /// GUID of the data value, typically application guid.
        /// </param>
        /// <param name="itemName">
        /// New DisplayName
        /// </param>
        /// <param name="dataType">
        /// Type of data, "Workflow" or "SmartObject"
        /// </param>
        /// <returns>
        /// 0 = Success
        /// 1= Category data guid does not exist.
        /// 2= Category data type does not exist.
        /// </returns>
        public int UpdateCategoryDataName(String dataId, String itemName, dataType dataTypes)
        {
            return UpdateCategoryDataName(dataId, itemName, dataTypes.ToString());
        }


        /// <summary>
        /// Disassociates the data from the specified category.
        ///<seealso cref="M:AddCategoryData"/>.
        /// </summary>
        /// <param name="categoryData">The data.</param>
        public void DeleteCategoryData(CategoryData categoryData)
        {
            RemoteSessionCall(CategoryServerRuntime, "DeleteObjectCategoryData",
                categoryData.Category.CategoryManager.SystemId, categoryData.CategoryId, categoryData.Data);

            categoryData.Category.DataList.Remove(categoryData);
            categoryData.Category = null;
        }


        /// <summary>
        /// Deletes the specified category data from the category heirarchy.
        /// </summary>
        /// <param name="systemName">CategoryServer system name.</param>
        /// <param name="data">The data value to remove.</param>
        /// <param name="dataType">The type of data value to remove.</param>
        public void DeleteCategoryData(String systemName, String data, string dataType)
        {
            CheckDataTypeEnumByName(dataType);
            RemoteSessionCall(CategoryServerRuntime, "DeleteObjectCategory", systemName, data, dataType);
        }


        /// <summary>
        /// Deletes the specified category data from the category heirarchy.
        /// </summary>
        /// <param name="systemId">CategoryServer system Id.</param>
        /// <param name="data">The data value to remove.</param>
        /// <param name="dataType">The type of data value to remove.</param>
        public void DeleteCategoryData(int systemId, String data, string dataType)
        {
            CheckDataTypeEnumByName(dataType);
            RemoteSessionCall(CategoryServerRuntime, "DeleteObjectCategory", systemId, data, dataType);
        }

        /// <summary>
        /// Deletes the specified category data from the category heirarchy.
        /// </summary>
        /// <param name="systemName">CategoryServer system name.</param>
        /// <param name="data">The data value to remove.</param>
        public void DeleteCategoryData(String systemName, String data)
        {
            // Without a type given, the server removes the data value whatever its type.
            RemoteSessionCall(CategoryServerRuntime, "DeleteObjectCategory", systemName, data);
        }


        /// <summary>
        /// Disassociates the data from the specified category.
        ///<seealso cref="M:AddCategoryData"/>.
        /// </summary>
        /// <param name="data">The data.</param>
        public void DeleteCategoryData(string data, dataType dataTypes)
        {
            RemoteSessionCall(CategoryServerRuntime, "DeleteObjectCategoryData", data, ServerName(dataTypes.ToString()));
        }

        /// <summary>
        /// Delete specified category data for any given category.
        /// </summary>
        /// <param name="data">List of category data values to delete.</param>
        /// <param name="dataType">List of category data types to delete</param>
        /// <param name="categoryID">The category to delete data for.</param>
        public void DeleteCategoryData(List<string> data, List<string> dataType, int categoryID)
        {
            DeleteCategoryData(data, dataType, categoryID, false);
        }

        /// <summary>
        /// Delete specified category data for any given category.
        /// </summary>
        /// <param name="data">List of category data values to delete.</param>
        /// <param name="dataType">List of category data types to delete</param>
        /// <param name="categoryID">The category to delete data for.</param>
        /// <param name="deleteParentCategoryIfEmpty">Specifies whether the parent category should be deleted if the category being deleted contains 
        /// no data.  This does not include any child categories that also have no data.  Only the immediate parent category.</param>
        public void DeleteCategoryData(List<string> data, List<string> dataType, int categoryID, bool deleteParentCategoryIfEmpty)
        {
            RemoteSessionCall(CategoryServerRuntime, "DeleteCategoryData", data, dataType, categoryID, deleteParentCategoryIfEmpty);
        }

        #endregion

        #region Misc Explorer and Manager Methods

        /// <summary>
        /// Determine if the category data exists in a given category hierarchy.
        /// </summary>
        /// <param name="category">The category to search in.</param>
        /// <param name="data">The data to search for.</param>
        public bool FindCategoryData(Category category, string data)
        {
            return (bool)RemoteSessionCall(CategoryServerRuntime, "FindObjectCategory",
                category.CategoryManager.SystemId, category.Id, data);
        }

        /// <summary>
        /// Determines if the specified category object is located below the category object passed in from the host server.
        /// </summary>
        /// <param name="category">The category to search in.</param>
        /// <param name="displayname">The displayname of the category to search for.</param>
        /// <returns>
        /// Returns true if the category is found and false if not.
        /// </returns>
        public bool ValidateCategory(Category category, string displayname)
        {
            return (bool)RemoteSessionCall(CategoryServerRuntime, "ValidateCategory",
                category.CategoryManager.SystemId, category.ParentCategory != null ? category.ParentCategory.Id : 0, displayname);
        }

        /// <summary>
        /// Determine if the data path given corresponds to a Category Server category which the current user has enough rights to.
        /// </summary>
        /// <param name="systemId">The category system ID to search in.</param>
        /// <param name="dataPath">The path to search for.</param>
        /// <param name="delimiter">The string that is the delimiter.</param>
        /// <param name="neededRights">Needed rights.</param>
        public bool CheckAuthorizedForCategoryPath(int systemId, string dataPath, String delimiter, long neededRights)
        {
            return (bool)RemoteSessionCall(CategoryServerRuntime, "CheckAuthorizedForCategoryPath",
                systemId, dataPath, delimiter, neededRights);
        }

        /// <summary>
        /// Determines if a category with the given name exists under the parent category.
        /// </summary>
        /// <param name="parentCategory">The parent category to search in.</param>
        /// <param name="name">The name to search for.</param>
        public bool DoesCategoryExist(Category parentCategory, String name)
        {
            return (bool)RemoteSessionCall(CategoryServerRuntime, "DoesCategoryExist",
                parentCategory.CategoryManager.SystemId, parentCategory.Id, name);
        }


        /// <summary>
        /// Determines if the passed catId belongs to the systemId passed in.
        /// </summary>
        /// <param name="catId">The id to search for</param>
        /// <param name="systemId">The system ID to search for the catId in.</param>
        public bool DoesCategoryExist(int systemId, int catId)
        {
            return (bool)RemoteSessionCall(CategoryServerRuntime, "DoesCategoryExist", systemId, catId);
        }

        /// <summary>
        /// Determines if the category data exists
        /// </summary>
        /// <param name="systemId">The systemID</param>
        /// <param name="parentCategoryId"></param>
        /// <param name="data">The category data value</param>
        /// <param name="dataType">The type of data that defines what the category data value is for. </param>
        public bool DoesCategoryDataExist(int systemId, int parentCategoryId, String data, string dataType)
        {
            return (bool)RemoteSessionCall(CategoryServerRuntime, "DoesCategoryDataExist", systemId, parentCategoryId, data, ServerName(dataType));
        }

        /// <summary>
        /// Validates category name.
        /// <remarks>
        /// Note: 
        /// categoryboundry=48 ('0')
        /// categoryboundry=57 ('9')
        /// categoryboundry=65 ('A')
        /// categoryboundry=90 ('Z')
        /// categoryboundry=97 ('a')
        /// categoryboundry=122 ('z')
        /// basically you can not have --> ! " $ % ' + - 0 1 2 3 4 ... 9 < > A B C ... Z^ _ ` a b c ... z | and space.
        /// </remarks>
        /// </summary>
        /// <param name="systemId">Category system Id.</param>
        /// <param name="parentCategoryId">Parent Category Id.</param>
        /// <param name="displayName">Display name.</param>
        /// <param name="dataType">Category data object type.</param>
        /// <param name="allowExceptions">if <c>true</c> send back error message e.g 'category is not valid as it is broken: Category names cannot start with a .'.</param>
        /// <returns>True if valid otherwise False.</returns>
        public bool ValidateCategoryData(int systemId, int parentCategoryId, String displayName, dataType dataType, bool allowExceptions)
        {
            return (bool)RemoteSessionCall(CategoryServerRuntime, "ValidateCategoryData", systemId, parentCategoryId, displayName, dataType.ToString(), allowExceptions);
        }


        /// <summary>
        /// Finds the category ID that corresponds to the specified data path.
        /// This method returns -1 if the passed in category path is not found.
        /// </summary>
        /// <param name="manager">The manager that corresponds to the data path.</param>
        /// <param name="dataPath">The path to find the category ID for.</param>
        /// <param name="delimiter">The string delimiter to look for in the data path. System default is to use a .</param>
        /// <param name="create">Whether to attempt to create the category if it does not exist.</param>
        /// <returns>int</returns>
        public int FindCategoryIdByPathName(CategoryManager manager, string dataPath, string delimiter, bool create)
        {
            return (int)RemoteSessionCall(CategoryServerRuntime, "FindCategoryIdByPathName",
                manager.SystemId, dataPath, delimiter, create);
        }


        /// <summary>
        /// Finds the category ID that corresponds to the specified data path. This method is a convenience method that takes in a system Id instead of a category manager as the
        /// other method does. If the systemId passed in is -1, the method will return -1. If the dataPath passed in is an empty string, the method will return -1.
        /// </summary>
        /// <param name="systemId">The category system ID.</param>
        /// <param name="dataPath">The path to find the category ID for.</param>
        /// <param name="delimiter">The string delimiter to look for in the data path. System default is to use a .</param>
        /// <param name="create">Whether to attempt to create the category if it does not exist.</param>
        /// <returns>int</returns>
        public int GetCategoryIdFromDisplayName(int systemId, string dataPath, String delimiter, bool create)
        {
            return (int)RemoteSessionCall(CategoryServerRuntime, "FindCategoryIdByPathName",
                systemId, dataPath, delimiter, create);
        }

        public string Test(Type type)
        {
            return type.Name;
        }


        /// <summary>
        /// Finds the category ID that corresponds to the specified data path. This method is a convenience method that takes in a system Id instead of a category manager as the
        /// other method does. If the systemId passed in is -1, the method will return -1. If the dataPath passed in is an empty string, the method will return -1.
        /// This method works off the system name, for example, the system name called Advanced exists in the SystemCategories folder. If you want to get the Category Id which represents
        /// Advanced then you use Advanced as the systemnamePath, for example, passing in an empty string it will just return the Id of the system.
        /// </summary>
        /// <param name="systemId">The category system ID.</param>
        /// <param name="systemnamepath">The system namepath.</param>
        /// <param name="delimiter">The string delimiter to look for in the data path. System default is to use a .</param>
        /// <param name="create">Whether to attempt to create the category if it does not exist.</param>
        /// <returns>int</returns>
        public int GetCategoryIdFromSystemName(int systemId, string systemnamepath, string delimiter, bool create)
        {
            return (int)RemoteSessionCall(CategoryServerRuntime, "GetCategoryIdFromSystemName",
                systemId, systemnamepath, delimiter, create);
        }

        /// <summary>
        /// Search for Categories and Data that "contains" the given wildcard.
        /// </summary>
        /// <param name="wildcard">Filter data, for example, 1234</param>
        /// <param name="underCategory">Filter data, for example, 4321</param>
        /// <param name="maxRows">Filter data, for example, 50</param>
        /// <returns>A list of CategoryData. The CategoryData.CategoryId is used to indentify it as a category</returns>
        public CategoryDataCollection SearchCategoriesAndData(String wildcard, int underCategory, int maxRows)
        {

            var archive = new ArchiveX((byte[])RemoteSessionCall(CategoryServerRuntime, "SearchCategoriesAndData", wildcard, underCategory, maxRows));

            var result = new CategoryDataCollection(null);

            // Each result row starts with a marker byte of 1. The second string in the row is read
            // and thrown away so the following fields stay aligned.
            while (archive.GetByte() == 1)
            {
                var data = archive.GetString();
                archive.GetString();
                var id = archive.GetInt32();
                var path = archive.GetString();
                var guid = archive.GetString();
                // The type name is parsed case-insensitively here, unlike the checks on input.
                var dataType = (dataType)Enum.Parse(typeof(dataType), archive.GetString(), true);
                var categoryData = new CategoryData(data, path, guid, dataType);
                // A negative id marks a row that has no category, and Category is left null for
                // it.
                if (id >= 0)
                    categoryData.Category = new Category { Id = id };
                result.Add(categoryData);

            }
            return result;
        }
        #endregion


        /// <summary>
        /// Adds the root parent category.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="rootCategory">The _localManager.Categories.RootCategory.</param>
        private void AddRootParentCategory(Category category, Category rootCategory)
        {
            // Any non-root category without a parent is attached to the root before it is
            // serialized, so the server always receives a parent.
            if (!category.Equals(rootCategory) && (category.ParentCategory == null))
            {
                category.SetParentCategory(rootCategory);
            }
        }


        /// <summary>
        /// Removes all of the child categories. Child categories get allocated new ids
        /// when un-deleted so they need to exist remotely.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="childCategoriesDoc">The child categories _doc.</param>
        private void RemoveChildren(CategoryManager manager, Category category, XmlDocument childCategoriesDoc)
        {
            foreach (CategoryId childId in category.ChildCategoryIds)
            {
                Debug.Assert(category != null);
                int childCatId = childId.Value;
                Category childCat = manager.Categories.GetCategoryById(childId);
                if (childCat != null)
                {
                    childCategoriesDoc.DocumentElement.AppendChild(childCat.ToXmlElement(childCategoriesDoc, false));
                    // The recursion runs before the child is removed, so each grandchild is added
                    // and removed too. Removal happens while the parent's child-id list is being
                    // enumerated, but it only touches the manager's collection.
                    RemoveChildren(manager, childCat, childCategoriesDoc);
                    //Remove the child categories locally...
                    manager.Categories.Remove(childCat);
                }
            }
        }


        /// <summary>
        /// Populates the CategoryManager with data from the host server. This fills in all Category and CategoryData objects
        /// based on what is in the host server for the passed in CategoryManager. If the CategoryManager.SystemId is set,
        /// it will use that when the communication with the host server occurs. If the CategoryManager.SystemName is set, it will attempt
        /// to resolve the Id, and Open Category Systems that do not exist if automatically create on demand is turned on.
        /// </summary>
        /// <param name="getCategoryData">If true, the category data will be returned.</param>
        private void RefreshCategoryManager(CategoryManager categoryManager, bool getCategoryData, bool includeOrphanCategories = false)
        {
            RefreshCategoryManagerDataType(categoryManager, getCategoryData, null, includeOrphanCategories);
        }


        /// <summary>
        /// Populates the CategoryManager with data from the host server. This fills in all Category and CategoryData objects
        /// based on what is in the host server for the passed in CategoryManager. If the CategoryManager.SystemId is set,
        /// it will use that when the communication with the host server occurs. If the CategoryManager.SystemName is set, it will attempt
        /// to resolve the Id, and Open Category Systems that do not exist if automatically create on demand is turned on.
        /// </summary>
        /// <param name="getCategoryData">If true, the category data will be returned.</param>
        private void RefreshCategoryManagerDataType(CategoryManager categoryManager, bool getCategoryData, string dataType, bool includeOrphanCategories = false)
        {
            ArchiveX archive =
                new ArchiveX(
                    (byte[])
                    RemoteSessionCall(
                        CategoryServerRuntime,
                        "GetCategoriesAndDataAx",
                        categoryManager.SystemId, dataType ?? string.Empty, getCategoryData, _categoriesCrc, _dataCrc));
            int categoriesCrcExists = archive.GetInt32();
            int numberOfCategories = archive.GetInt32();
            int dataCrc = archive.GetInt32();
            int numberOfData = archive.GetInt32();
            Dictionary<int, Category> categoryIdMapppings = new Dictionary<int, Category>();

            // The server echoes the category CRC it was sent when nothing has changed, so a match
            // with the cached CRC means the cached collections can be reused without reading the
            // category payload. A zero CRC never counts as a match, so the first call, with both
            // CRCs at 0, always takes the full path.
            if (categoriesCrcExists != 0 && categoriesCrcExists == _categoriesCrc)
            {
                // When the CRC matches, the category byte array in the archive is never read. The
                // data byte array further on is read from this position, which assumes the server
                // leaves the category payload out when it reports no change.
                categoryManager.Categories = includeOrphanCategories ? _categoriesCollectionCacheWithOrphans : _categoriesCollectionCache;
                categoryManager.RootCategory = categoryManager.Categories.GetRootCategory();
            }
            else
            {
                // The CRC is stored before parsing, so if parsing throws here, the next call can
                // match this CRC against caches that were never rebuilt.
                _categoriesCrc = categoriesCrcExists;
                // The categories arrive as a nested byte array inside the outer archive. The
                // fields below must be read in exactly the order the server writes them.
                ArchiveX dataArc = new ArchiveX(archive.GetByteArray());

                for (int i = 0; i < numberOfCategories; i++)
                {
                    Category thisCategory = new Category();
                    thisCategory.Id = dataArc.GetInt32();
                    thisCategory.ParentCatId = dataArc.GetInt32();
                    thisCategory.Name = dataArc.GetString();
                    thisCategory.Metadata = new MetaData()
                    {
                        DisplayName = dataArc.GetString(),
                        Description = dataArc.GetString()
                    };
                    thisCategory.CategoryFlags = (CategoryFlags)dataArc.GetInt32();
                    thisCategory.Guid = dataArc.GetGuid();
                    thisCategory.ObjectRights = dataArc.GetInt64();
                    thisCategory.Path = dataArc.GetString();

                    // The server may send no display name, so the name stands in for it and later
                    // code that calls StartsWith on DisplayName never sees null.
                    if (thisCategory.Metadata.DisplayName == null)
                    {
                        thisCategory.Metadata.DisplayName = thisCategory.Name;
                    }

                    // A parent id of 0 marks the root. If several records carry 0, the last one
                    // read becomes RootCategory.
                    if (thisCategory.ParentCatId == 0)
                    {
                        thisCategory.IsRoot = true;
                        categoryManager.RootCategory = thisCategory;
                    }

                    if (getCategoryData)
                    {
                        // HasLoadedData is set before any data is parsed. LoadCategoryData checks
                        // this flag to decide whether a first fetch is needed.
                        thisCategory.HasLoadedData = true;
                    }

                    thisCategory.CategoryManager = categoryManager;
                    categoryManager.Categories.Add(thisCategory);
                    categoryIdMapppings.Add(thisCategory.Id, thisCategory);
                }

                // Parents are linked only after every category is in the map, because a child can
                // come before its parent in the stream.
                SetCategoryParentsAndChildIds(categoryManager.Categories, categoryIdMapppings);


                //Generate a list of all categories that include all the ones that could potentially be "orphaned". 
                _categoriesCollectionCacheWithOrphans = new CategoryCollection(categoryManager);

                // The with-orphans cache is a separate collection holding the same Category
                // objects. Removing orphans from the other cache therefore leaves this one whole.
                foreach (var c in categoryManager.Categories)
                {
                    _categoriesCollectionCacheWithOrphans.Add(c);
                }

                // This cache is the manager's own collection, so the orphan removal below also
                // changes categoryManager.Categories.
                _categoriesCollectionCache = categoryManager.Categories;

                //After the set, we need to remove any "orphans" that might hang around...
                RemoveAnyOrphanedCategories(_categoriesCollectionCache, categoryIdMapppings);

                // The manager ends up pointing at one of the two cache collections itself, not at
                // a copy. Any later change made through the manager also changes the cache that
                // the next CRC hit will hand out.
                if (!includeOrphanCategories)
                {
                    categoryManager.Categories = _categoriesCollectionCache;
                }
                else
                {
                    categoryManager.Categories = _categoriesCollectionCacheWithOrphans;
                }
            }

            if (getCategoryData)
            {
                // category data crc exists
                if (dataCrc != 0 && dataCrc == _dataCrc && _dataCollectionCache != null)
                {
                    // Both data caches are built from the same lists, so the two branches differ
                    // only in which dictionary is passed.
                    if (!includeOrphanCategories)
                    {
                        categoryManager.CopyCategoryData(_dataCollectionCache);
                    }
                    else
                    {
                        categoryManager.CopyCategoryData(_dataCollectionCacheWithOrphans);
                    }

                }
                else
                {
                    _dataCrc = dataCrc;
                    _dataCollectionCache = new Dictionary<Category, CategoryDataCollection>();
                    _dataCollectionCacheWithOrphans = new Dictionary<Category, CategoryDataCollection>();

                    // The map is empty when the categories came from the CRC cache, so it is
                    // rebuilt from the manager's current collection to resolve the data rows.
                    if (categoryIdMapppings.Count == 0)
                    {
                        foreach (Category cat in categoryManager.Categories)
                        {
                            categoryIdMapppings.Add(cat.Id, cat);
                        }
                    }

                    Category childCategory = null;
                    Category childCategoryLast = null;
                    // Read this only after the category payload has been consumed or skipped,
                    // because it is the next byte array in the outer archive.
                    ArchiveX childArc = new ArchiveX(archive.GetByteArray());

                    for (int i = 0; i < numberOfData; i++)
                    {
                        int catId = childArc.GetInt32();
                        string data = childArc.GetString();
                        string name = childArc.GetString();
                        string catPath = childArc.GetString();
                        Guid dataGuid = childArc.GetGuid();
                        Int64 objRights = childArc.GetInt64();
                        int dataTypeValue = childArc.GetInt32();

                        //Zip up the last child category to prevent another lookup into the hashtable.
                        if (childCategoryLast == null || childCategoryLast.Id != catId)
                        {
                            if (!categoryIdMapppings.TryGetValue(catId, out childCategory))
                            {
                                //might just belong to a trashed category)
                                childCategory = null;
                            }
                            childCategoryLast = childCategory;
                        }
                        else
                        {
                            childCategory = childCategoryLast;
                        }

                        // Rows whose category is not in the map are dropped. These may belong to
                        // orphaned or trashed categories.
                        if (childCategory != null)
                        {
                            CategoryData catData = new CategoryData();
                            catData.CategoryId = catId;
                            catData.Category = childCategory;
                            catData.Data = data;
                            catData.Name = name;
                            catData.CategoryPath = catPath;
                            catData.DataType = (dataType)dataTypeValue;
                            catData.Guid = dataGuid;
                            catData.ObjectRights = objRights;

                            // A row with a Guid already in the list replaces the earlier entry, so
                            // data Guids stay unique within a category.
                            CategoryData existingCatData = childCategory.DataList.FirstOrDefault(d => d.Guid == catData.Guid);

                            if (existingCatData != null)
                                childCategory.DataList.Remove(existingCatData);

                            childCategory.DataList.Add(catData);
                        }
                    }

                    foreach (Category cat in categoryManager.Categories)
                    {
                        if (cat.DataList.Count > 0)
                        {
                            // The dictionaries hold the categories' own DataList objects, not
                            // copies.
                            _dataCollectionCache.Add(cat, cat.DataList);
                            _dataCollectionCacheWithOrphans.Add(cat, cat.DataList);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Populate the specified category explorer via Configurable filter criteria.
        /// </summary>
        /// <param name="systemId">System Id e.g 1234</param>
        /// <param name="categoryIds">if NOT null, just return categories in array e.g {12,34,56,78}</param>
        /// <param name="startsWithName">Get category children that start with the name e.g "Sour*", "Advanced.Workflow.EmailService". If null, don't start with a name</param>
        /// <param name="getCategoryData">True to bring CategoryData objects also.</param>
        /// <returns>CategoryExplorer</returns>
        private CategoryExplorer RefreshCategoryExplorer(int systemId, IEnumerable<int> categoryIds, string startsWithName, int? parentCategoryId, bool getCategoryData, bool fromCache)
        {
            CategoryExplorer categoryExplorer = new CategoryExplorer(systemId);

            // The cache path is used only when a full manager refresh has already filled the
            // with-orphans cache. Otherwise the server is queried.
            if (fromCache && _categoriesCollectionCacheWithOrphans != null && _categoriesCollectionCacheWithOrphans.Count > 0)
            {
                foreach (Category c in _categoriesCollectionCacheWithOrphans)
                {
                    if (categoryIds != null && !categoryIds.Contains(c.Id))
                    {
                        continue;
                    }

                    // Matching is a case-insensitive prefix match on either the display name or
                    // the name.
                    if (startsWithName != null && !c.Metadata.DisplayName.StartsWith(startsWithName, StringComparison.OrdinalIgnoreCase) && !c.Name.StartsWith(startsWithName, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    if (parentCategoryId.HasValue && c.ParentCatId != parentCategoryId.Value)
                    {
                        continue;
                    }

                    // New Category objects are built so the explorer does not share state with the
                    // cached manager. They have no CategoryManager and no parent link.
                    Category category = new Category()
                    {
                        Id = c.Id,
                        ParentCatId = c.ParentCatId,
                        Name = c.Name,
                        Metadata = new MetaData()
                        {
                            DisplayName = c.Metadata.DisplayName,
                            Description = c.Metadata.Description
                        },
                        CategoryFlags = c.CategoryFlags,
                        Guid = c.Guid,
                        ObjectRights = c.ObjectRights,
                        Path = c.Path,
                        HasLoadedData = false,
                    };

                    categoryExplorer.Categories.Add(category);

                    if (getCategoryData && c.HasLoadedData)
                    {
                        category.HasLoadedData = true;
                        foreach (CategoryData cd in c.DataList)
                        {
                            category.DataList.Add(
                                new CategoryData()
                                {
                                    CategoryId = category.Id,
                                    Category = category,
                                    Data = cd.Data,
                                    Name = cd.Name,
                                    CategoryPath = cd.CategoryPath,
                                    Guid = cd.Guid,
                                    ObjectRights = cd.ObjectRights,
                                    DataType = cd.DataType
                                });
                        }
                    }
                }

                //The cache will only work if the category data was also included in the cache, for example CategoryManager.GetCategoryExplorer(..., bool getCategoryData = true)
                if (getCategoryData && _categoriesCollectionCacheWithOrphans[0].HasLoadedData)
                {
                    return categoryExplorer;
                }
            }
            else
            {
                byte[] data;

                if (parentCategoryId.HasValue)
                {
                    data = (byte[])RemoteSessionCall(CategoryServerRuntime, "GetCategoryChildrenAx",systemId, parentCategoryId);
                }
                else if (startsWithName != null)
                {
                    //Populate the category explorer...
                    data = (byte[])RemoteSessionCall(CategoryServerRuntime, "GetCategoriesStartsWithAx", startsWithName, systemId);
                }
                else
                {
                    data = (byte[])RemoteSessionCall(CategoryServerRuntime, "GetCategoriesAx",systemId, categoryIds);
                }

                Dictionary<int, Category> categoryIdMapppings = new Dictionary<int, Category>();
                var archive = new ArchiveX(data);

                // Each record starts with a marker byte of 1, and any other value ends the stream.
                // The fields are read in the server's order inside the initializer.
                while (archive.GetByte() == 1)
                {
                    Category thisCategory = new Category()
                    {
                        Id = archive.GetInt32(),
                        ParentCatId = archive.GetInt32(),
                        Name = archive.GetString(),
                        Metadata = new MetaData()
                        {
                            DisplayName = archive.GetString(),
                            Description = archive.GetString()
                        },
                        CategoryFlags = (CategoryFlags)archive.GetInt32(),
                        Guid = archive.GetGuid(),
                        ObjectRights = archive.GetInt64(),
                        Path = archive.GetString()
                    };

                    if (getCategoryData)
                    {
                        thisCategory.HasLoadedData = true;
                    }

                    if (thisCategory.ParentCatId == 0)
                    {
                        thisCategory.IsRoot = true;
                    }

                    categoryExplorer.Categories.Add(thisCategory);
                    categoryIdMapppings.Add(thisCategory.Id, thisCategory);
                }
            }

            if (getCategoryData)
            {
                // dataArchive
                var dataArchive = new ArchiveX((byte[])RemoteSessionCall(CategoryServerRuntime, "GetCategoryDataAx", categoryIds ?? (parentCategoryId.HasValue ? new List<int>() { parentCategoryId.Value } : new List<int>())));

                while (dataArchive.GetByte() == 1)
                {
                    int categoryId = dataArchive.GetInt32();
                    String data = dataArchive.GetString();
                    String displayName = dataArchive.GetString();
                    String categoryPath = dataArchive.GetString();
                    Guid guid = dataArchive.GetGuid();
                    Int64 objectRights = dataArchive.GetInt64();
                    String dataType = dataArchive.GetString();
                    // Data rows for categories that are not in this explorer are skipped.
                    Category parentCategory = categoryExplorer.Categories.GetCategoryById(categoryId);

                    if (parentCategory != null)
                    {
                        CategoryData categoryData = new CategoryData
                                                       {
                                                           CategoryId = categoryId,
                                                           Category = parentCategory,
                                                           Data = data,
                                                           Name = displayName,
                                                           CategoryPath = categoryPath,
                                                           Guid = guid,
                                                           ObjectRights = objectRights,
                                                           DataType = (dataType)Enum.Parse(typeof(dataType), dataType)
                                                       };
                        parentCategory.DataList.Add(categoryData);
                    }
                }
            }

            return categoryExplorer;
        }


        /// <summary>
        /// Sets the category parents and child ids.
        /// </summary>
        /// <param name="categories">The categories.</param>
        /// <param name="catMap">The cat map.</param>
        private void SetCategoryParentsAndChildIds(CategoryCollection categories, Dictionary<int, Category> catMap)
        {
            Category parentCategory = null;
            Category prevParentCategory = null;

            // Now that all Category objects are created, set the parent and child category Ids
            foreach (var category in categories)
            {
                if (category.IsRoot)
                {
                    continue;
                }

                // If the previous category had the same parent, that parent is reused to avoid a
                // lookup. This works best when the stream groups siblings together.
                if ((prevParentCategory != null) && (prevParentCategory.Id == category.ParentCatId))
                {
                    parentCategory = prevParentCategory;
                }
                else
                {
                    if (!catMap.TryGetValue(category.ParentCatId, out parentCategory))
                    {
                        parentCategory = null;
                    }
                    prevParentCategory = parentCategory;
                }

                if (parentCategory != null)
                {
                    category.ParentCategory = parentCategory;
                    parentCategory.ChildCategoryIds.Add(category.MyCategoryId);
                }
                else
                {
                    // A parent id that cannot be resolved is reset to 0.
                    // RemoveAnyOrphanedCategories then finds the category as a non-root item with
                    // ParentCatId 0.
                    category.ParentCategory = null;
                    category.ParentCatId = 0;
                }
            }
        }

        private void RemoveAnyOrphanedCategories(CategoryCollection categories, Dictionary<int, Category> categoryIdMapppings)
        {
            List<Category> categoriesToRemove = null;
            // The scan repeats until a full pass removes nothing. Each removed category is dropped
            // from both the map and the collection.
            do
            {
                //First scan for all the top level orphaned cateories...
                categoriesToRemove = new List<Category>();
                // Top-level orphans are non-root categories whose parent id is 0 or negative,
                // which includes those reset by SetCategoryParentsAndChildIds.
                foreach (var category in categories.Where(x => x.ParentCatId <= 0 && !x.IsRoot))
                {
                    categoriesToRemove.AddRange(SelectCategoryAndChildren(category, categoryIdMapppings));
                }

                foreach (Category category in categoriesToRemove)
                {
                    categoryIdMapppings.Remove(category.Id);
                    categories.Remove(category);
                }
            }
            while (categoriesToRemove.Count > 0);
        }

        /// <summary>
        /// This yields the category first and then its descendants depth-first, through children
        /// still in the map. It is lazy, so the map must not change while it is being enumerated.
        /// </summary>
        private IEnumerable<Category> SelectCategoryAndChildren(Category category, Dictionary<int, Category> categoryIdMapppings)
        {
            yield return category;
            foreach (var child in category.ChildCategoryIds)
            {
				Category childCategory;
				// A child id that is no longer in the map is skipped, so subtrees removed earlier
				// are not visited again.
				if (!categoryIdMapppings.TryGetValue(child.Value, out childCategory))
					continue;

				var items = SelectCategoryAndChildren(childCategory, categoryIdMapppings);
                foreach (var next in items)
                {
                    yield return next;
                }
            }
        }

        private void GetCategoryData(Category category)
        {
            // Records are marker-prefixed: a byte of 1 comes before each data row.
            ArchiveX categoryDataArc = new ArchiveX((byte[])RemoteSessionCall(CategoryServerRuntime, "GetObjectsByCategoryIdAx",
               category.CategoryManager.SystemId, category.Id));

            while (categoryDataArc.GetByte() == 1)
            {
                String data = categoryDataArc.GetString();
                String name = categoryDataArc.GetString();
                String catPath = categoryDataArc.GetString();
                String dataType = categoryDataArc.GetString();

                CategoryData catData = new CategoryData()
                {
                    CategoryId = category.Id,
                    CategoryPath = catPath,
                    Category = category,
                    Data = data,
                    Name = name,
                    DataType = (dataType)Enum.Parse(typeof(dataType), dataType)
                };

                category.DataList.Add(catData);
            }
        }


        /// <summary>
        /// Gets the data associated to the specified category, filtered by data type.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="dataType">A string that identifies what type of data to go after</param>
        public XmlDocument GetCategoryData(Category category, string dataType)
        {
            string xmlFormattedByte;
            // xmlFormattedByte = xml format byte array
            xmlFormattedByte = (string)RemoteSessionCall(CategoryServerRuntime, "GetObjectsByCategoryId", category.CategoryManager.SystemId, category.Id, ServerName(dataType));
            XmlDocument doc = new XmlDocument();

            using (StringReader responseStringReader = new StringReader(xmlFormattedByte))
            {
                using (XmlReader reader = XmlReader.Create(responseStringReader, XmlReaderSettings))
                {
                    doc.Load(reader);
                }
            }

            return doc;
        }

        /// <summary>
        /// Gets the category data by an identifier.
        /// </summary>
        /// <param name="dataId">Identifies the data Guid</param>
        /// <param name="dataTypes">The data types.</param>
        /// <returns>
        /// Returns 0 if the dataId is not found
        /// </returns>
        public int GetCategoryDataById(string dataId, CategoryServer.dataType dataTypes)
        {
            return (int)RemoteSessionCall(CategoryServerRuntime, "GetCategoryDataById", dataId, ServerName(dataTypes.ToString()));
        }

        /// <summary>
        /// Gets the category data by an identifier.
        /// </summary>
        /// <param name="dataId">Identifies the data Guid</param>
        /// <param name="dataTypes">The data types.</param>
        /// <returns>
        /// Returns 0 if the dataId is not found
        /// </returns>
        public int GetCategoryDataById(string dataId, string dataTypes)
        {
            CheckDataTypeEnumByName(dataTypes);
            return (int)RemoteSessionCall(CategoryServerRuntime, "GetCategoryDataById", dataId, dataTypes);
        }

        /// <summary>
        /// Get the category ids containing the workflow or smart object.
        /// </summary>
        /// <param name="dataId">Identifies the data Guid</param>
        /// <param name="dataType">The data types.</param>
        /// <returns>int[], an array of category Ids</returns>
        public int[] GetCategoriesByDataId(string dataId, string dataType)
        {
            CheckDataTypeEnumByName(dataType);
            List<int> categoryIds = (List<int>)RemoteSessionCall(CategoryServerRuntime, "GetCategoriesByDataId", dataId, dataType);
            // An empty server list becomes a new empty array. A null list throws here.
            return categoryIds.Count > 0 ? categoryIds.ToArray() : new int[] { };
        }

        /// <summary>
        /// Gets the data based on its root element.  Useful for those categories that have data stored that does not conform to a 
        /// specific type.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="dataType">A string that identifies what type of data to go after</param>
        public XmlDocument GetCategoryDataRoot(Category category, string dataType, string xmlRootDoc)
        {
            string xmlFormattedByte;
            xmlFormattedByte = (string)RemoteSessionCall(CategoryServerRuntime, "GetObjectsByCategoryRoot",
                category.CategoryManager.SystemId, category.Id, dataType, xmlRootDoc);
            XmlDocument doc = new XmlDocument();

            using (StringReader responseStringReader = new StringReader(xmlFormattedByte))
            {
                using (XmlReader reader = XmlReader.Create(responseStringReader, XmlReaderSettings))
                {
                    doc.Load(reader);
                }
            }

            return doc;
        }



        public IEnumerable<CategoryDeniedObject> GetCategoriesAndDataWithoutRights(int identityId, int systemId, long neededRights, bool explicitlySetOnly)
        {
            byte[] arrData = (byte[])RemoteSessionCall(CategoryServerRuntime, "GetCategoriesAndDataWithoutRights",
 identityId, systemId, neededRights, explicitlySetOnly);

            ArchiveX archive = new ArchiveX(arrData);
            // The count comes first in the stream. Because this method is an iterator, the server
            // call happens only when enumeration begins, and it happens again on every
            // enumeration.
            int count = archive.GetInt32();

            for (int x = 0; x < count; x++)
            {
                yield return CategoryDeniedObject.Create(archive);
            }
        }


        /// <summary>
        /// Checks if the user has rights to the category data on the server.
        /// </summary>
        /// <param name="identityId">The identity id of the user.</param>
        /// <param name="systemId">The system id.</param>
        /// <param name="neededRights">The rights to check for.</param>
        /// <returns></returns>
        public Boolean CheckAuthorizedForCategoryData(int identityId, int systemId, int categoryId, long neededRights, bool explicitlySetOnly)
        {
            return (bool)RemoteSessionCall(CategoryServerRuntime, "CheckAuthorizedForCategoryData", identityId, systemId, categoryId, neededRights, explicitlySetOnly);
        }

        private void CheckDataTypeEnumByName(string dataType)
        {
            // throws ArgumentException if dataType is an invalid Enum name of CategoryServer.dataType
            try
            {
                // A null name reaches the catch as an ArgumentNullException and is rethrown with
                // the same message, so callers see one exception type.
                if (!Enum.IsDefined(typeof(CategoryServer.dataType), dataType))
                    throw new ArgumentException(ExceptionMessages.InvalidDataTypeException);
            }
            catch (ArgumentException argEx)
            {
                throw new ArgumentException(ExceptionMessages.InvalidDataTypeException, argEx);
            }
        }

        /// <summary>
        /// XML reader settings with DTD processing disabled, created on first use.
        /// </summary>
        private static XmlReaderSettings XmlReaderSettings
        {
            get
            {
                // The settings are created lazily without locking. Two threads racing here may
                // each build settings, and both copies have DTD processing disabled.
                if (_xmlReaderSettings == null)
                {
                    _xmlReaderSettings = new XmlReaderSettings();
                    XmlExtensions.DisableDtdProcessing(_xmlReaderSettings);
                }

                return _xmlReaderSettings;
            }
        }

        #region -- Enumerations ------------------------

        /// <summary>
        /// Category flag property enumeration
        /// </summary>
        [Flags]
        public enum CategoryFlags : int
        {
            /// <summary>Default is the 'Normal' flag.</summary>
            Default = 0,
            /// <summary>This was formerly called 'Normal'</summary>
            App = 1,

            AppChild = 2
        }

        /// <summary>
        /// Data type enumeration for the KnowledgeBase subsystem.
        /// </summary>
        public enum dataType
        {
            /// <summary>
            /// (0) An alias to the 'ConnectEndpoint' data type for windows based client.
            /// </summary>
            Application,

            /// <summary>
            /// (1) An internal type used to support the categorisation of categories. 
            /// A category may be assigned to multiple categories implementing a tertiary tagging structure.
            /// 
            /// Internal data type. Do not use. 
            /// The supported way to hierarchically organise categories is by creating a new category object for each sub-category.
            /// </summary>
            /// <remarks>
            /// As of Categories v3.3 the 'Tag' data type is obsolete.
            /// </remarks>
            Category,
            ConnectEndpoint,
            /// <summary>
            /// (3) Catch-all that stores all data as text - whether or not a more specialised data type exists.
            /// </summary>
            Default,
            /// <summary>
            /// (4) A .NET SqlDependency for KnowledgeBase search and cache lookups.
            /// </summary>
            EventBus,
            /// <summary>
            /// (5) A Form object type, which extends a view with Form specific metadata.
            /// </summary>
            Form,
            /// <summary>
            /// (6) A container for an HTML5 process from the HTML5 viewer
            /// </summary>
            HTML5Process,
            /// <summary>
            /// (7) A report.
            /// </summary>
            Report,
            /// <summary>
            /// (8) A smart function (smart service).
            /// </summary>
            SmartFunction,
            /// <summary>
            /// (9) A smart object, or an xml service (aka smart service) using 'Output' query.
            /// </summary>
            SmartObject,
            /// <summary>
            /// (10) A container for a ThinClient Process
            /// </summary>
            ThinClientProcess,
            /// <summary>
            /// (11) A View.
            /// </summary>
            View,
            /// <summary>
            /// (12) A workflow.
            /// </summary>
            Workflow,
            /// <summary>
            /// (13) A workflow step
            /// </summary>
            WorkflowStep,

            StyleProfile,

            /// <summary>
            /// A web designer process; the designer links its processes to categories under this type.
            /// </summary>
            Process,

            // The names the forms utilities and the web designer's deployment look their objects up by; each is sent
            // under the name of the type it stands for (ServerName), as the forms, views, style profiles, SmartObjects
            // and processes are linked.
            FormID, ViewId, ObjectId, StyleProfileId, ProcessInstanceId, LinkId, kprx, Processes,

            // A SmartObject's guid, as the web designer's forms framework lists the SmartObjects of a category.
            ObjectGuid,

            // The forms of a category, as the web designer's SharePoint forms framework asks for them (sent as Form).
            Forms,
            // A custom step's definition, as the web designer's configuration keeps it on its category.
            XML
        }

        /// <summary>
        /// The name the server knows a data type by: the forms utilities' and the designer deployment's names map to the type their objects are
        /// linked under. A link has no type of its own and keeps its name.
        /// </summary>
        private static string ServerName(string dataTypeName)
        {
            switch (dataTypeName)
            {
                case nameof(dataType.FormID):
                case nameof(dataType.Forms): return nameof(dataType.Form);
                case nameof(dataType.ViewId): return nameof(dataType.View);
                case nameof(dataType.ObjectId): return nameof(dataType.SmartObject);
                case nameof(dataType.StyleProfileId): return nameof(dataType.StyleProfile);
                case nameof(dataType.ProcessInstanceId):
                case nameof(dataType.kprx):
                case nameof(dataType.Processes): return nameof(dataType.Process);
                default: return dataTypeName;
            }
        }

        #endregion -- Enumerations ------------------------

    }
}
