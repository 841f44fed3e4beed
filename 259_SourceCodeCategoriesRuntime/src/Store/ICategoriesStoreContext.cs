using System;
using System.Collections.Generic;

namespace SourceCode.Categories.Runtime.Store
{
    /// <summary>
    /// Category Store Context.
    /// </summary>
    public interface ICategoriesStoreContext
    {
        /// <summary>
        /// Checks to see if category exists by its system, parent, and name
        /// </summary>
        /// <param name="systemId">System id</param>
        /// <param name="parentCategoryId">Category parent id</param>
        /// <param name="name">Category name</param>
        /// <returns>true if it does, false if not.</returns>
        bool DoesCategoryExist(int systemId, int parentCategoryId, string name);

        /// <summary>
        /// Checks to see if the parts of the category path are authorized.
        /// </summary>
        /// <param name="systemId">System Id</param>
        /// <param name="parts">Deserialized category path</param>
        /// <param name="neededRights">The needed rights</param>
        /// <returns>true if they are authorized, else false</returns>
        bool CheckAuthorizedForCategoryPath(int systemId, string[] parts, long neededRights);

        /// <summary>
        /// Does a category exist or not.
        /// </summary>
        /// <param name="systemId"></param>
        /// <param name="categoryId"></param>
        /// <returns>true if it exists, otherwise false</returns>
        bool DoesCategoryExist(int systemId, int categoryId);

        /// <summary>
        /// Checks to see if the category data exists or not. Useful checking to see if there is any data for an object.
        /// </summary>
        /// <param name="systemId"></param>
        /// <param name="parentCategoryId"></param>
        /// <param name="data"></param>
        /// <param name="dataType"></param>
        /// <returns>true if it exists, otherwise false</returns>
        bool DoesCategoryDataExist(int systemId, int parentCategoryId, string data, string dataType);

        /// <summary>
        /// Gets the root category of the system specified
        /// </summary>
        /// <param name="system">System</param>
        /// <param name="behaviors">Store behaviors.</param>
        /// <returns>The root category for the system.</returns>
        Category GetRootCategory(CategorySystem system, StoreBehaviors behaviors);

        /// <summary>
        /// Checks to see if the category can be created.
        /// </summary>
        /// <param name="category">The category to check</param>
        /// <param name="behaviors">Store behaviors.</param>
        /// <returns>true if it can be created, else false</returns>
        bool CanCreateCategory(Category category, StoreBehaviors behaviors);

        /// <summary>
        /// Checks to see if the category data can be created.
        /// </summary>
        /// <param name="categoryData"></param>
        /// <param name="behaviors">Store behaviors.</param>
        /// <returns>true if it can be created, else false</returns>
        bool CanCreateCategoryData(CategoryData categoryData, StoreBehaviors behaviors);

        /// <summary>
        /// Creates the category
        /// </summary>
        /// <param name="category">The category</param>
        /// <param name="behaviors">Store behaviors.</param>
        void CreateCategory(Category category, StoreBehaviors behaviors);

        /// <summary>
        /// Deletes the category
        /// </summary>
        /// <param name="category">The category</param>
        /// <param name="destination">Destination category, when moving data.</param>
        /// <param name="deletion">Deletion rules</param>
        /// <param name="behaviors">Store behaviors.</param>
        void DeleteCategory(Category category, Category destination, CategoryDeleteBehaviors deletion, StoreBehaviors behaviors);

        /// <summary>
        /// Gets the specified category
        /// </summary>
        /// <param name="category">The category</param>
        /// <param name="behaviors">Store behaviors.</param>
        void GetCategory(Category category, StoreBehaviors behaviors);

        /// <summary>
        /// Updates the specified category
        /// </summary>
        /// <param name="category">Category definition</param>
        /// <param name="behaviors">Store behaviors.</param>
        /// <returns>Number of rows updated</returns>
        int UpdateCategory(Category category, StoreBehaviors behaviors);

        /// <summary>
        /// Sets the category flags
        /// </summary>
        /// <param name="category">Category definition</param>
        /// <param name="flags">Flags to set</param>
        /// <param name="behaviors">Store behaviors.</param>
        /// <returns>1 if set, otherwise 0</returns>
        int SetCategoryFlags(Category category, int flags, StoreBehaviors behaviors);

        /// <summary>
        /// Gets the specified categories
        /// </summary>
        /// <param name="categories">List of categories to fill in</param>
        /// <param name="behaviors">Store behaviors.</param>
        /// <returns>The list that was passed in filled in with the categories for the information specified, empty list if none found</returns>
        IEnumerable<Category> GetCategories(IEnumerable<Category> categories, StoreBehaviors behaviors);

        /// <summary>
        /// Gets the children of the category specified
        /// </summary>
        /// <param name="category">Parent category</param>
        /// <param name="behaviors">Store behaviors.</param>
        /// <returns>List of category information, empty list if none found.</returns>
        IEnumerable<Category> GetCategoryChildren(Category category, StoreBehaviors behaviors);

        /// <summary>
        /// Gets the Categories that the data is within.
        /// </summary>
        /// <param name="data">Category data to look for</param>
        /// <param name="behaviors">Store behaviors.</param>
        /// <returns>List of Category definitions</returns>
        IEnumerable<Category> GetCategoriesByData(CategoryData data, StoreBehaviors behaviors);

        /// <summary>
        /// Search For Category by a name and system id
        /// </summary>
        /// <param name="nameLike">Wildcard search filter</param>
        /// <param name="systemId">System id to filter by</param>
        /// <param name="behaviors">Store behaviors.</param>
        /// <returns></returns>
        IEnumerable<Category> FindCategories(string nameLike, int systemId, StoreBehaviors behaviors);

        /// <summary>
        /// Gets the data categories and items according to the wildcard and parent category
        /// </summary>
        /// <param name="wildcard">Wildcard search filter</param>
        /// <param name="pc">Parent category</param>
        /// <param name="storeBehaviors">Store behaviors.</param>
        /// <returns></returns>
        IEnumerable<Tuple<Category, CategoryData>> FindCategoriesAndData(string wildcard, Category pc, StoreBehaviors storeBehaviors);

        /// <summary>
        /// Gets the category headers
        /// </summary>
        /// <param name="system">System</param>
        /// <param name="behaviors">Store behaviors.</param>
        /// <returns>The list of category headers</returns>
        IEnumerable<Category> GetCategoryHeaders(CategorySystem system, StoreBehaviors behaviors);

        /// <summary>
        /// Gets the category system
        /// </summary>
        /// <param name="system">The system</param>
        /// <param name="behaviors">Store behaviors.</param>
        void GetCategorySystem(CategorySystem system, StoreBehaviors behaviors);

        /// <summary>
        /// Creates the category system
        /// </summary>
        /// <param name="system">The system</param>
        /// <param name="behaviors">Store behaviors.</param>
        void CreateCategorySystem(CategorySystem system, StoreBehaviors behaviors);

        /// <summary>
        /// Gets the category data items of the specified type
        /// </summary>
        /// <param name="system">The system of the category</param>
        /// <param name="dataType">Type of data to retrieve</param>
        /// <param name="behaviors">Store behaviors.</param>
        /// <returns></returns>
        IEnumerable<CategoryData> GetCategoryDataItems(CategorySystem system, string dataType, StoreBehaviors behaviors);

        /// <summary>
        /// Gets all category data items that are within all of the categories.
        /// </summary>
        /// <param name="categories">Categories to evaluate</param>
        /// <param name="dataType">Type of data to retrieve.</param>
        /// <param name="behaviors">Store behaviors.</param>
        /// <returns>The list of category data</returns>
        IEnumerable<CategoryData> GetCategoryDataItems(IEnumerable<Category> categories, string dataType, StoreBehaviors behaviors);

        /// <summary>
        /// Adds data items to the category
        /// </summary>
        /// <param name="enumerable">Data to add</param>
        /// <param name="behaviors">Store behaviors.</param>
        int AddDataToCategory(IEnumerable<CategoryData> enumerable, StoreBehaviors behaviors);

        /// <summary>
        /// Updates the name of a category data item
        /// </summary>
        /// <param name="categoryData">Category data to update</param>
        /// <param name="behaviors">Store behaviors.</param>
        int UpdateDataName(CategoryData categoryData, StoreBehaviors behaviors);

        /// <summary>
        /// Ensures the categories specified in a category path unrolled will be created.
        /// </summary>
        /// <param name="category">The category</param>
        /// <param name="parts">Deserialized data from a category path.</param>
        /// <param name="options">Options</param>
        /// <param name="behaviors">Store behaviors.</param>
        void EvaluateCategoryPath(Category category, string[] parts, CategoryPathEvaluationOptions options, StoreBehaviors behaviors);

        /// <summary>
        /// Deletes data in all categories
        /// </summary>
        /// <param name="categoryData">The list of category data to delete.</param>
        /// <param name="behaviors">Store behaviors.</param>
        int DeleteData(IEnumerable<CategoryData> categoryData, StoreBehaviors behaviors);

        /// <summary>
        /// Evaluates a list of category definitions to see if they have all of a certain data item.
        /// </summary>
        /// <param name="cat">Categories to evaluate.</param>
        /// <param name="data">The data to check for.</param>
        /// <param name="storeBehaviors">Store behaviors.</param>
        /// <returns>true if the categories have the data, otherwise false</returns>
        bool CategoriesHaveData(IEnumerable<Category> cat, string data, StoreBehaviors storeBehaviors);

        /// <summary>
        /// Gets the categories and category data the user does not have the needed rights for.
        /// </summary>
        /// <param name="identityId">Id of the user to evaluate sec for.</param>
        /// <param name="systemId">Id of the DB category system.</param>
        /// <param name="neededRights">Permission bits needed to have access to each category and category data.</param>
        /// <param name="explicitlySetOnly">Is the declared security actually explicitly set or neededRights by default.</param>
        /// <param name="storeBehaviors">Store behaviors.</param>
        /// <returns>The list of blocked data, empty if none</returns>
        byte[] GetCategoriesAndDataWithoutRights(int identityId, int systemId, long neededRights, bool explicitlySetOnly, StoreBehaviors storeBehaviors);

        /// <summary>
        /// Checks to see if the user is authorized for the data of a category.
        /// </summary>
        /// <param name="identityId">Id of the user to evaluate sec for.</param>
        /// <param name="systemId">Id of the DB category system.</param>
        /// <param name="categoryId">Id of the category.</param>
        /// <param name="neededRights">Permission bits needed to have access to each category and category data.</param>
        /// <param name="explicitlySetOnly">Is the declared security actually explicitly set or neededRights by default.</param>
        /// <returns>true if authorized, otherwise false</returns>
        bool CheckAuthorizedForCategoryData(int identityId, int systemId, int categoryId, long neededRights, bool explicitlySetOnly);
    }
}
