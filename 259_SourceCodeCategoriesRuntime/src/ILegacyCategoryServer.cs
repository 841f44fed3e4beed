using System.Collections.Generic;

namespace SourceCode.Categories.Runtime
{
    /// <summary>
    /// Contract for the category server. Members pick the category system by integer id or by
    /// system name. Overloads that take a DependentTransaction let the work run inside a
    /// transaction owned by the caller.
    /// </summary>
    public interface ILegacyCategoryServer
    {
        /// <summary>
        /// Creates a sub category under the parent category id that matchs the xml defintion.
        /// </summary>
        /// <param name="systemId"></param>
        /// <param name="categoryXml"></param>
        /// <returns></returns>
        string CreateCategory(int systemId, string categoryXml);

        /// <summary>
        /// Creates a new category system from the system name.
        /// </summary>
        /// <param name="systemName"></param>
        /// <returns></returns>
        int CreateCategorySystem(string systemName);

        /// <summary>
        /// Creates a new category system from the parameters passed in for all elements of the system.
        /// </summary>
        /// <param name="systemName"></param>
        /// <param name="rootName"></param>
        /// <param name="rootDisplayname"></param>
        /// <param name="rootDescription"></param>
        /// <returns></returns>
        int CreateCategorySystem(string systemName, string rootName, string rootDisplayname, string rootDescription);

        /// <summary>
        /// Creates the object data to the category for a single object
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="systemID"></param>
        /// <param name="categoryID"></param>
        /// <param name="dataPath"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        int CreateObjectCategory(CategoryData obj, int systemID, int categoryID, string dataPath, System.Transactions.DependentTransaction transaction);

        /// <summary>
        /// Creates the object data and pushes it to the data field in the category item. This is used to associate Categories with other objects such as views so that we can look up the views by category.
        /// </summary>
        /// <param name="coll"></param>
        /// <param name="systemID"></param>
        /// <param name="categoryID"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        int CreateObjectCategory(CategoryDataCollection coll, int systemID, int categoryID, System.Transactions.DependentTransaction transaction);
        /// <summary>
        /// These overloads take no DependentTransaction, so they cannot join a transaction the
        /// caller has started.
        /// </summary>
        int CreateObjectCategory(int systemId, int categoryId, List<string> dataList);
        int CreateObjectCategory(int systemId, int categoryId, List<string> dataList, string dataType);
        int CreateObjectCategory(int systemId, int categoryId, List<string> dataList, string dataType, string itemName);
        int CreateObjectCategory(int systemId, int categoryId, string objData, string dataType);
        int CreateObjectCategory(int systemId, int categoryId, string objData, string dataType, string itemName);
        int CreateObjectCategory(int systemId, int categoryId, string objData, string dataType, string itemName, string dataPath, bool dataMove);
        /// <summary>
        /// Takes the data collection as a string instead of a CategoryDataCollection. Otherwise it
        /// matches the CategoryDataCollection overload above.
        /// </summary>
        int CreateObjectCategory(string collXml, int systemID, int categoryID, System.Transactions.DependentTransaction transaction);
        int CreateObjectCategory(string objData, string dataTypes, string itemName, string dataPath, bool dataMove);
        /// <summary>
        /// A DependentTransaction stops its parent transaction from committing until Complete is
        /// called on it. Whoever holds one passed to these overloads must complete it on every
        /// path, including failure, or the parent transaction cannot commit.
        /// </summary>
        int CreateObjectCategory(string objData, string dataTypes, string itemName, string dataPath, bool dataMove, int systemId, System.Transactions.DependentTransaction transaction);
        /// <summary>
        /// Same as the previous overload, except the category system is chosen by name instead of
        /// by id.
        /// </summary>
        int CreateObjectCategory(string objData, string dataTypes, string itemName, string dataPath, bool dataMove, string systemName, System.Transactions.DependentTransaction transaction);
        /// <summary>
        /// This overload takes neither a system id nor a system name, so the target system is not
        /// chosen by the caller.
        /// </summary>
        int CreateObjectCategory(string objData, string dataTypes, string itemName, string dataPath, bool dataMove, System.Transactions.DependentTransaction transaction);
        /// <summary>
        /// C# cannot overload on return type alone. The extra bool parameter is the only thing that
        /// separates this int-returning overload from the bool-returning one below.
        /// </summary>
        int CreateObjectCategoryToSystem(int categoryId, string objData, string itemName);
        bool CreateObjectCategoryToSystem(int categoryId, string objData, string itemName, bool myValue);

        /// <summary>
        /// Deletes the category and all the data in categorytotrans for that id.
        /// </summary>
        /// <param name="categoryID"></param>
        /// <returns></returns>
        int DeleteCategory(int categoryID);
        /// <summary>
        /// Takes newCatId as well as the category being deleted. The store's DeleteCategory
        /// likewise accepts a destination category when data is moved.
        /// </summary>
        int DeleteCategory(int systemId, int categoryId, int newCatId, string categoryXml);
        /// <summary>
        /// Unlike the other DeleteCategory overloads, this one returns a list of strings instead of
        /// a count.
        /// </summary>
        List<string> DeleteCategory(int systemId, string categoryXml);
        /// <summary>
        /// data and dataType are separate lists passed side by side for one category.
        /// </summary>
        int DeleteCategoryData(List<string> data, List<string> dataType, int categoryID, bool deleteParentCategoryIfEmpty);
        int DeleteObjectCategory(int systemId, string objData, string dataType);
        int DeleteObjectCategory(int systemId, string objData, string dataType, System.Transactions.DependentTransaction transaction);
        int DeleteObjectCategory(string objData, System.Transactions.DependentTransaction transaction);
        int DeleteObjectCategory(string systemName, string objData);
        int DeleteObjectCategory(string systemName, string objData, string dataType);
        /// <summary>
        /// Removes one object's data from a single category. The overload below works from data and
        /// type strings with no system or category id.
        /// </summary>
        int DeleteObjectCategoryData(int systemId, int categoryId, string objData);
        int DeleteObjectCategoryData(string objData, string dataTypes);

        /// <summary>
        /// Find a category id by pathname. If the create flag is on it will create the record if it is not found.
        /// </summary>
        /// <param name="systemId"></param>
        /// <param name="dataPath"></param>
        /// <param name="delimiter"></param>
        /// <param name="create"></param>
        /// <returns></returns>
        int FindCategoryIdByPathName(int systemId, string dataPath, string delimiter, bool create);

        /// <summary>
        /// Finds an object in a category by it's id.
        /// </summary>
        /// <param name="systemId"></param>
        /// <param name="categoryId"></param>
        /// <param name="data"></param>
        bool FindObjectCategory(int systemId, int categoryId, string data);

        /// <summary>
        /// Each Get query in this group comes in two forms with identical parameters: one returns
        /// byte[] (the Ax form) and one returns string. A change to one form's parameters needs the
        /// same change to the other.
        /// </summary>
        byte[] GetCategoriesAx(int systemId);

        byte[] GetCategoriesAx(int systemId, List<int> categoryIds);

        byte[] GetCategoriesAx(int systemId, string dataType);

        string GetCategories(int systemId);

        string GetCategories(int systemId, List<int> categoryIds);

        string GetCategories(int systemId, string dataType);

        /// <summary>
        /// Finds and returns a list of category ids that the object id is associated with.
        /// </summary>
        List<int> GetCategoriesByDataId(string dataId, string dataType);

        byte[] GetCategoriesStartsWithAx(string startsWithName, int systemId);

        string GetCategoriesStartsWith(string startsWithName, int systemId);

        byte[] GetCategoryChildrenAx(int systemId, int parentCatId);

        string GetCategoryChildren(int systemId, int parentCatId);

        byte[] GetCategoryDataAx(List<int> catIds);

        byte[] GetCategoryDataAx(int systemId);

        byte[] GetCategoryDataAx(int systemId, string dataType);

        string GetCategoryData(List<int> catIds);

        string GetCategoryData(int systemId);

        string GetCategoryData(int systemId, string dataType);


        /// <summary>
        /// Finds the category data for an object by id.
        /// </summary>
        /// <param name="dataId"></param>
        /// <param name="dataType"></param>
        int GetCategoryDataById(string dataId, string dataType);

        /// <summary>
        /// Returns the category system id from the system name
        /// </summary>
        /// <param name="systemName"></param>
        int GetCategorySystemId(string systemName);

        /// <summary>
        /// Same pairing as above: byte[] from the Ax form and string from the other, with matching
        /// parameters.
        /// </summary>
        byte[] GetObjectsByCategoryIdAx(int systemId, int categoryId);

        byte[] GetObjectsByCategoryIdAx(int systemId, int categoryId, string dataType);

        string GetObjectsByCategoryId(int systemId, int categoryId);

        string GetObjectsByCategoryId(int systemId, int categoryId, string dataType);

        /// <summary>
        /// Has no byte[] counterpart, and is the only query that takes an xmlDocRoot argument.
        /// </summary>
        string GetObjectsByCategoryRoot(int systemId, int categoryId, string dataType, string xmlDocRoot);

        int UpdateCategory(int systemId, string categoryXml);

        /// <summary>
        /// Updates the name of a category data item. Typically this would be a view name or something like it.
        /// </summary>
        /// <param name="dataId"></param>
        /// <param name="itemName"></param>
        /// <param name="dataTypes"></param>
        int UpdateCategoryDataName(string dataId, string itemName, string dataTypes);
        /// <summary>
        /// Takes both the new categoryId and oldCatId, so the caller must know which category the
        /// object is currently in.
        /// </summary>
        int UpdateObjectCategory(int systemId, int categoryId, int oldCatId, string objData);

        /// <summary>
        /// Checks to see if the category being moved is going under one of its child categories.
        /// </summary>
        /// <param name="systemId"></param>
        /// <param name="categoryId"></param>
        /// <param name="displayname"></param>
        bool ValidateCategory(int systemId, int categoryId, string displayname);
    }
}
