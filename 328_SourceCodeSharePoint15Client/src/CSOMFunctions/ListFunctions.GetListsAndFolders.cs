namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using Microsoft.SharePoint.Client;

    using SourceCode.SharePoint15.Client.CSOMFunctions.Bases;
    using SourceCode.SharePoint15.Client.Objects;
    using SourceCode.SharePoint15.Client.Shared;

    /// <summary>
    /// The lists of the web and the folders of a list, as IListFunctions gives them.
    /// </summary>
    public partial class ListFunctions : ListBaseFunctions, IListFunctions
    {
        public List[] GetLists(bool includeCollections, BaseType baseType, bool excludedBaseType)
        {
            return GetLists(GetListsQuery(includeCollections, baseType, excludedBaseType));
        }

        public IEnumerable<List> GetLists(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var lists = Context.ClientContext.LoadQuery(GetListsQuery(clientExecutionPlanContext));
            Context.ClientContext.ExecuteQuery();
            return lists;
        }

        /// <summary>
        /// Runs the query, then keeps the lists that the query fields (title, name, description,
        /// draft visibility) match.
        /// </summary>
        public List[] GetLists(IQueryable<List> query, IList<QueryField> queryField)
        {
            var lists = Context.ClientContext.LoadQuery(query);
            Context.ClientContext.ExecuteQuery();
            return new CsomFilters().FilterLists(lists, queryField, new List<ListTemplate>(), new List<ListTemplate>()).ToArray();
        }

        /// <summary>
        /// The folder items under the plan's FolderPath of its List, all levels down when
        /// RecursiveAll is set.
        /// </summary>
        public IList<ListItem> GetFolders(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            Context = clientExecutionPlanContext.Context;
            List list = planData.List;
            string folderPath = clientExecutionPlanContext.PropertyExistsInPlanData("FolderPath") ? planData.FolderPath : null;
            bool recursiveAll = clientExecutionPlanContext.PropertyExistsInPlanData("RecursiveAll") && planData.RecursiveAll;
            return GetFolderItems(list, folderPath, recursiveAll, 0).ToList();
        }

        public Folder[] GetFolders(List list, string sourceFolderPath, bool recursiveAll, uint rowLimit)
        {
            return GetFolderItems(list, sourceFolderPath, recursiveAll, rowLimit).Select(item => item.Folder).ToArray();
        }

        public Folder[] GetFolders(List list, uint rowLimit)
        {
            return GetFolders(list, null, false, rowLimit);
        }

        public Folder[] GetFolders(List list, string sourceFolderPath)
        {
            return GetFolders(list, sourceFolderPath, false, 0);
        }

        /// <summary>
        /// The plan step that reads every folder of the plan's List, all levels down, into
        /// Folders (with their list items when LoadFolderItems is set), and the server relative
        /// url of the plan's FolderPath into FolderServerRelativeUrl, which the folder steps
        /// find their folder by.
        /// </summary>
        public List<Folder> GetAllFoldersAllLevelsDeep(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            Context = clientExecutionPlanContext.Context;
            List list = planData.List;

            var folders = GetFolderItems(list, null, true, 0).Select(item => item.Folder).ToList();
            if (clientExecutionPlanContext.PropertyExistsInPlanData("LoadFolderItems") && planData.LoadFolderItems)
            {
                folders.ForEach(folder => Context.ClientContext.Load(folder.ListItemAllFields, i => i.Id, i => i.HasUniqueRoleAssignments));
                Context.ClientContext.ExecuteQuery();
            }

            string folderPath = clientExecutionPlanContext.PropertyExistsInPlanData("FolderPath") ? planData.FolderPath : null;
            if (!string.IsNullOrEmpty(folderPath))
            {
                planData.FolderServerRelativeUrl = UrlFunctions.GetFormattedRelativeUrl(list.RootFolder.ServerRelativeUrl, true, true) + UrlFunctions.GetFormattedRelativeUrl(folderPath, false);
            }

            planData.Folders = folders;
            return folders;
        }

        public void DeleteFolder(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            Context = clientExecutionPlanContext.Context;
            DeleteFolder((List)planData.List, (string)planData.FolderPath);
        }

        /// <summary>
        /// The items of the folders in sourceFolderPath (the list's root folder when empty); a row
        /// limit of 0 sets no limit. The list's RootFolder.ServerRelativeUrl must be loaded.
        /// </summary>
        private ListItemCollection GetFolderItems(List list, string sourceFolderPath, bool recursiveAll, uint rowLimit)
        {
            var query = new CamlQuery
            {
                ViewXml = string.Format(CultureInfo.InvariantCulture,
                    "<View{0}><Query><Where><Eq><FieldRef Name=\"FSObjType\" /><Value Type=\"Integer\">1</Value></Eq></Where></Query>{1}</View>",
                    recursiveAll ? " Scope=\"RecursiveAll\"" : string.Empty,
                    rowLimit > 0 ? "<RowLimit>" + rowLimit.ToString(CultureInfo.InvariantCulture) + "</RowLimit>" : string.Empty)
            };
            if (!string.IsNullOrEmpty(sourceFolderPath))
            {
                query.FolderServerRelativeUrl = UrlFunctions.GetFormattedRelativeUrl(list.RootFolder.ServerRelativeUrl, true, true) + UrlFunctions.GetFormattedRelativeUrl(sourceFolderPath, false);
            }

            var items = list.GetItems(query);
            Context.ClientContext.Load(items, i => i.Include(item => item.Folder, item => item.Id));
            Context.ClientContext.ExecuteQuery();
            return items;
        }
    }
}
