/*
 * Renames, deletes and changes permissions on SharePoint folders through the client object model.
 * The plan-driven rename and both permission methods pick a folder from the plan data's preloaded
 * Folders by a case-insensitive match on its server-relative URL, then act on that folder's list
 * item. The plan-driven rename only queues its changes and loads, and sends them only when the
 * plan step is terminal. The direct rename finds the folder with a CAML query, saves at once, then
 * reads the folder back through GetFolder. The permission methods place the matched item in the
 * plan data's SecurableObject and pass the plan to SecurableObjectFunctions, differing only in the
 * boolean flag they pass.
 */
namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    using Microsoft.SharePoint.Client;

    using SourceCode.SharePoint15.Client.CSOMFunctions.Bases;
    using SourceCode.SharePoint15.Client.Properties;
    using SourceCode.SharePoint15.Client.Shared;

    #endregion

    /// <summary>
    /// Used to provide list Specific functions.
    /// </summary>
    public partial class ListFunctions : ListBaseFunctions, IListFunctions
    {
        /// <summary>
        /// Renames the folder that matches the folder server relative URL in the plan data.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        /// <returns>Renamed folder.</returns>
        public Folder RenameFolder(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            Expression<Func<Web, object>>[] webRetrievals = planData.WebRetrievals;
            // The cast needs the concrete ClientExecutionPlanContext type, so any other
            // IClientExecutionPlanContext implementation throws InvalidCastException here.
            if (!((ClientExecutionPlanContext)clientExecutionPlanContext).PropertyExistsInPlanData("NewFolderName"))
            {
                throw new ArgumentNullException(Resources.error_FolderNameNotSpecified);
            }

            string newFolderName = planData.NewFolderName;
            // A slash would turn the new name into a path instead of a single leaf name, so it is
            // rejected. A null name also fails here with an exception.
            if (newFolderName.Contains('/'))
            {
                throw new Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.error_InvalidCharacters, "New Folder Name"));
            }

            Expression<Func<Folder, object>>[] folderRetrievals = planData.FolderRetrievals;
            List<Folder> allFolders = planData.Folders;
            string folderServerRelativeUrl = planData.FolderServerRelativeUrl;
            if (allFolders.Any())
            {
                foreach (Folder folder in allFolders)
                {
                    // The comparison is ordinal and case-insensitive, and the method returns on
                    // the first match, so any later duplicates are never renamed.
                    if (folder.ServerRelativeUrl.Equals(folderServerRelativeUrl, StringComparison.OrdinalIgnoreCase))
                    {
                        ListItem folderItem = folder.ListItemAllFields;

                        // Title and FileLeafRef are both set. FileLeafRef holds the item's leaf
                        // name, which is what changes the folder's URL.
                        folderItem["Title"] = newFolderName;
                        folderItem["FileLeafRef"] = newFolderName;

                        // The web and folder loads go into the same batch as the update, so the
                        // caller's requested properties arrive together with the rename.
                        clientExecutionPlanContext.Context.ClientContext.Load(clientExecutionPlanContext.Context.ClientContext.Web, webRetrievals);
                        clientExecutionPlanContext.Context.ClientContext.Load(folder, folderRetrievals);
                        folderItem.Update();

                        // This queues a load of the folder's new server-relative URL, so the
                        // returned Folder carries the renamed path once the batch runs.
                        clientExecutionPlanContext.Context.ClientContext.Load(folderItem, i => i.Folder.ServerRelativeUrl);
                        // When the step is not terminal, nothing is sent yet. The caller must
                        // execute the batch before reading properties from the returned folder.
                        if (clientExecutionPlanContext.IsTerminal)
                        {
                            clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
                        }

                        return folderItem.Folder;
                    }
                }
            }

            // This is reached when Folders is empty or no folder URL matched.
            throw new IndexOutOfRangeException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.error_FolderNotFound));
        }

        public Folder RenameFolder(List list, string folderName, string newFolderName)
        {
            if (string.IsNullOrEmpty(folderName))
            {
                throw new ArgumentNullException(Resources.error_FolderNameNotSpecified);
            }

            if (newFolderName.Contains('/'))
            {
                throw new Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.error_InvalidCharacters, "New Folder Name"));
            }

            string currentName = folderName;
            string currentPath = string.Empty;

            // Example: "Docs/Old" gives currentName "Old" and currentPath "Docs". A plain "Old"
            // keeps currentPath empty and is used whole as the name.
            if (folderName.Contains('/'))
            {
                currentName = folderName.Substring(folderName.LastIndexOf('/') + 1);
                currentPath = folderName.Remove(folderName.LastIndexOf('/'));
            }

            // The query filters on a content type ID and on FileLeafRef equal to the leaf name
            // only. The parent path is passed to the query builder separately.
            List<RuntimeField> runtimeFields = new List<RuntimeField>
            {
                new RuntimeField("Content Type", "ContentTypeId", "ContentTypeId", false, false, "0x0120", string.Empty),
                new RuntimeField("Folder", "FileLeafRef", "Folder", false, false, currentName, string.Empty),
            };

            CamlQuery camlQuery = CamlQueryFunctions.CreateCamlQuery(0, runtimeFields.ToArray(), "BeginsWith", list, currentPath);
            ListItemFunctions listItemFunctions = new ListItemFunctions(Context, list);
            IList<ListItem> listitems = listItemFunctions.GetListItems(camlQuery);

            if (!listitems.Any())
            {
                throw new IndexOutOfRangeException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.error_FolderNotFound));
            }

            // When several items match, only the first one returned is renamed.
            ListItem folderItem = listitems.First();
            // Loading the item requires its own round trip before the fields are set. The update
            // then runs in a second ExecuteQuery.
            Context.ClientContext.Load(folderItem);
            Context.ClientContext.ExecuteQuery();
            folderItem["Title"] = newFolderName;
            folderItem["FileLeafRef"] = newFolderName;

            folderItem.Update();
            Context.ClientContext.ExecuteQuery();

            // The parent path is put back in front of the new leaf, so GetFolder looks the folder
            // up under its original parent rather than by the bare name.
            if (folderName.Contains('/'))
            {
                newFolderName = UrlFunctions.Combine(currentPath.TrimEnd('/'), "/" + newFolderName);
            }

            return GetFolder(list, newFolderName);
        }

        /// <summary>
        /// Deletes the folder.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="folderPath">The folder path.</param>
        /// <exception cref="System.ArgumentNullException">
        /// List not Found.
        /// </exception>
        public void DeleteFolder(List list, string folderPath)
        {
            if (list == null)
            {
                throw new ArgumentNullException(Resources.error_ListNotFound);
            }

            // folderPath is joined to the list root URL with a slash, so it must be relative to
            // the root. Example: root "/sites/a/Lists/L" plus "X/Y" gives "/sites/a/Lists/L/X/Y".
            // A leading slash would produce a double slash.
            Context.ClientContext.Web.GetFolderByServerRelativeUrl(list.RootFolder.ServerRelativeUrl + "/" + folderPath).DeleteObject();
            Context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// Adds the group or user permission to folder.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        public void AddGroupOrUserPermissionToFolder(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            List<Folder> allFolders = planData.Folders;
            string folderServerRelativeUrl = planData.FolderServerRelativeUrl;
            if (allFolders.Any())
            {
                foreach (var folder in allFolders)
                {
                    if (folder.ServerRelativeUrl.Equals(folderServerRelativeUrl, StringComparison.OrdinalIgnoreCase))
                    {
                        // The loop keeps running after a match, so when several folders match, the
                        // last one becomes SecurableObject. When none match, SecurableObject keeps
                        // whatever value the plan data already had.
                        var folderItem = folder.ListItemAllFields;
                        planData.SecurableObject = folderItem;
                    }
                }
            }

            // The false flag is what separates this method from the remove method, which passes
            // true. Everything else in the two methods is the same.
            SecurableObjectFunctions.UpdateSecurableObjectRoleAssignments(clientExecutionPlanContext, false);
        }

        /// <summary>
        /// Removes the group or user permission from folder.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        public void RemoveGroupOrUserPermissionFromFolder(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            List<Folder> allFolders = planData.Folders;
            string folderServerRelativeUrl = planData.FolderServerRelativeUrl;
            if (allFolders.Any())
            {
                foreach (var folder in allFolders)
                {
                    if (folder.ServerRelativeUrl.Equals(folderServerRelativeUrl, StringComparison.OrdinalIgnoreCase))
                    {
                        // The selection works as in the add method: the last matching folder wins,
                        // and with no match the existing SecurableObject is left unchanged.
                        var folderItem = folder.ListItemAllFields;
                        planData.SecurableObject = folderItem;
                    }
                }
            }

            SecurableObjectFunctions.UpdateSecurableObjectRoleAssignments(clientExecutionPlanContext, true);
        }
    }
}
