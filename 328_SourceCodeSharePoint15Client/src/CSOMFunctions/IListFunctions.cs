namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    #region SourceCode.SharePoint15.Client.CSOMFunctions.IListFunction

    using Microsoft.SharePoint.Client;
    using SourceCode.Logging;
    using SourceCode.SharePoint15.Client.Objects;
    using ListItem = Microsoft.SharePoint.Client.ListItem;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using ClientObjects = SourceCode.SharePoint15.Client.Objects;

    /// <summary>
    /// Defines a set of method for manipulating <see cref="List"/> object.
    /// </summary>
    public interface IListFunctions
    {
        /// <summary>
        /// Adds the content types to a list.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        void AddContentTypes(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// Adds the group or user permission.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        void AddGroupOrUserPermission(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// Adds the group or user Permission to folder.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        void AddGroupOrUserPermissionToFolder(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// Checks whether lists with the specified predicate exist.
        /// </summary>
        List CheckExist(Expression<Func<List, bool>> predicate, params Expression<Func<List, object>>[] retrievals);

        /// <summary>
        /// Checks whether a list with the specified title exists.
        /// </summary>
        List CheckExist(string listTitle);

        /// <summary>
        /// Checks whether the list exists in SharePoint
        /// </summary>
        bool CheckExistById(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// Creates a list and apply content types.
        /// </summary>
        List CreateList(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// Deletes a folder.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        void DeleteFolder(IClientExecutionPlanContext clientExecutionPlanContext);
        /// <summary>
        /// This path-based form locates the folder inside the given list by folderPath instead of
        /// reading it from plan data.
        /// </summary>
        void DeleteFolder(List list, string folderPath);

        /// <summary>
        /// Deletes a list.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        void DeleteList(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// Deletes the item-level/unique permissions.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        void DeleteUniquePermissions(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// Gets the folders.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        IList<ListItem> GetFolders(IClientExecutionPlanContext clientExecutionPlanContext);
        /// <summary>
        /// rowLimit is unsigned, so negative limits cannot be passed. The result is an array, so
        /// every matching folder is loaded before the method returns.
        /// </summary>
        Folder[] GetFolders(List list, string sourceFolderPath, bool recursiveAll, uint rowLimit);
        /// <summary>
        /// This form takes no source path or recursion flag; only the row limit is supplied.
        /// </summary>
        Folder[] GetFolders(List list, uint rowLimit);

        /// <summary>
        /// Gets the list by id CSOM.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="listId">The list id.</param>
        /// <param name="returnNullIfNotExists">if set to <c>true</c> [return null if not exists].</param>
        /// <param name="retrievals">The retrievals.</param>
        List GetListById(Context context, Guid listId, bool returnNullIfNotExists, params Expression<Func<List, object>>[] retrievals);

        /// <summary>
        /// Gets the list by id. This function will throw if the List does not exist.
        /// </summary>
        /// <param name="listId">The list id.</param>
        List GetListById(Guid listId);

        /// <summary>
        /// Gets the list by id. will return null list if it does not exist
        /// </summary>
        /// <param name="listId">The list id.</param>
        /// <param name="returnNullIfNotExists">Whether to return or throw if the list does not exists.</param>
        List GetListById(Guid listId, bool returnNullIfNotExists);

        /// <summary>
        /// Gets the list by id.
        /// </summary>
        /// <param name="listId">The list id.</param>
        /// <param name="returnNullIfNotExists">if set to <c>true</c> [return null if not exists].</param>
        /// <param name="retrievals">The retrievals.</param>
        List GetListById(Guid listId, bool returnNullIfNotExists, params Expression<Func<List, object>>[] retrievals);

        /// <summary>
        /// Gets the list by id. This method will return null if the list was not found.
        /// </summary>
        /// <param name="executionPlanContext">The ExecutionPlanContext</param>
        List GetListById(IClientExecutionPlanContext executionPlanContext);

        /// <summary>
        /// Gets the list by id for form urls.
        /// </summary>
        /// <param name="listId">The list id.</param>
        /// <param name="returnNullIfNotExists">if set to <c>true</c> [return null if not exists].</param>
        List GetListByIdForFormUrls(Guid listId, bool returnNullIfNotExists);

        /// <summary>
        /// Gets the list by name.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        List GetListByName(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// Gets the list by title.
        /// </summary>
        /// <param name="executionPlanContext">The execution plan context.</param>
        List GetListByTitle(IClientExecutionPlanContext executionPlanContext);

        /// <summary>
        /// Gets the list by title.
        /// </summary>
        /// <param name="listTitle">The list title.</param>
        /// <param name="returnNullIfNotExists">if set to <c>true</c> [return null if not exists].</param>
        List GetListByTitle(string listTitle, bool returnNullIfNotExists);

        /// <summary>
        /// Gets the list by title.
        /// </summary>
        /// <param name="listTitle">The list title.</param>
        /// <param name="returnNullIfNotExists">if set to <c>true</c> [return null if not exists].</param>
        /// <param name="retrievals">The retrievals.</param>
        List GetListByTitle(string listTitle, bool returnNullIfNotExists, params Expression<Func<List, object>>[] retrievals);

        /// <summary>
        /// Gets the list by title.
        /// </summary>
        /// <param name="listTitle">The list title.</param>
        /// <param name="retrievals">The retrievals.</param>
        List GetListByTitle(string listTitle, params Expression<Func<List, object>>[] retrievals);

        /// <summary>
        /// Gets the list by title for foreign context.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        List GetListByTitleForForeignContext(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// Gets the list by title for form urls.
        /// </summary>
        /// <param name="listTitle">The list title.</param>
        /// <param name="returnNullIfNotExists">if set to <c>true</c> [return null if not exists].</param>
        List GetListByTitleForFormUrls(string listTitle, bool returnNullIfNotExists);

        /// <summary>
        /// Gets the list ContentTypes.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        IEnumerable<ContentType> GetListContentTypes(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// Gets the list field meta data.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="titleOrInternalName">Name of the title or internal.</param>
        FieldMultiChoice GetListFieldMetaData(List list, string titleOrInternalName);

        /// <summary>
        /// Gets the list properties.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        string GetListProperties(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// This returns an array, so all matching lists are loaded before the call returns.
        /// </summary>
        List[] GetLists(bool includeCollections, BaseType baseType, bool excludedBaseType);

        /// <summary>
        /// Gets the lists.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        IEnumerable<List> GetLists(IClientExecutionPlanContext clientExecutionPlanContext);
        /// <summary>
        /// This takes a caller-built LINQ query over lists. CSOM sends it to the server only when
        /// it is executed against the context, not when it is composed.
        /// </summary>
        List[] GetLists(IQueryable<List> query);
        /// <summary>
        /// Gets the lists.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="queryField">The query field.</param>
        List[] GetLists(IQueryable<List> query, IList<SourceCode.SharePoint15.Client.Objects.QueryField> queryField);

        /// <summary>
        /// Gets the list view fields.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        ViewFieldCollection GetListViewFields(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// Gets the lookup list. List is loaded with ctx.Web.GetListById(listGuid).
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        List GetLookupListById(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// Gets the lookup list. List is loaded with ctx.Web.GetListById(listGuid). out parameter will return the lookup context.
        /// </summary>
        List GetLookupListById(string rootWebUrl, Guid listId, Expression<Func<List, object>>[] listRetrievals, out Context context);

        /// <summary>
        /// Removes the group or user permission.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        void RemoveGroupOrUserPermission(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// Removes the group or user Permission from folder.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        void RemoveGroupOrUserPermissionFromFolder(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// Renames a folder.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        Folder RenameFolder(IClientExecutionPlanContext clientExecutionPlanContext);
        Folder RenameFolder(List list, string folderName, string newFolderName);

        /// <summary>
        /// Stops the inheriting permissions.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        void StopInheritingPermissions(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// Stops the inheriting permissions on folder.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        void StopInheritingPermissionsOnFolder(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// Retrieves the folder permissions.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        RoleAssignmentCollection GetPermissionsOnFolder(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// Updates the list by field.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        List UpdateListByField(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// Updates the list column.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        void UpdateListColumn(IClientExecutionPlanContext clientExecutionPlanContext);

        #endregion
    }
}
