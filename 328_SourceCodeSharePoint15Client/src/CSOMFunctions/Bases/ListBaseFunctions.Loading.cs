namespace SourceCode.SharePoint15.Client.CSOMFunctions.Bases
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;

    using Microsoft.SharePoint.Client;

    /// <summary>
    /// The property sets lists are loaded with, and folders created by path.
    /// </summary>
    public partial class ListBaseFunctions
    {
        /// <summary>
        /// What a list is loaded with when no retrievals are given: its identity, kind, root folder
        /// and the settings the functions read.
        /// </summary>
        internal static Expression<Func<Microsoft.SharePoint.Client.List, object>>[] LoadListDefaultProperties()
        {
            return new Expression<Func<Microsoft.SharePoint.Client.List, object>>[]
            {
                l => l.Id, l => l.Title, l => l.Description, l => l.BaseType, l => l.BaseTemplate,
                l => l.EntityTypeName, l => l.ContentTypesEnabled, l => l.EnableFolderCreation,
                l => l.Hidden, l => l.ItemCount, l => l.ParentWebUrl,
                l => l.RootFolder.Name, l => l.RootFolder.ServerRelativeUrl, l => l.RootFolder.ContentTypeOrder
            };
        }

        /// <summary>
        /// The basic list query with each list's fields and content types as well.
        /// </summary>
        internal static IQueryable<Microsoft.SharePoint.Client.List> GetListWithFieldsAndContentTypesQuery(ListCollection lists)
        {
            return GetBasicListQuery(lists).Include(l => l.Fields, l => l.ContentTypes);
        }

        /// <summary>
        /// Loads what the form URL functions read: the list's root folder and default forms and
        /// each content type's forms.
        /// </summary>
        internal Microsoft.SharePoint.Client.List LoadListForFormUrls(Microsoft.SharePoint.Client.List list, bool returnNull)
        {
            return LoadList(list, returnNull,
                l => l.Id, l => l.Title, l => l.RootFolder.ServerRelativeUrl, l => l.RootFolder.ContentTypeOrder,
                l => l.DefaultNewFormUrl, l => l.DefaultEditFormUrl, l => l.DefaultDisplayFormUrl,
                l => l.ContentTypes.Include(ct => ct.Id, ct => ct.Name, ct => ct.NewFormUrl, ct => ct.EditFormUrl, ct => ct.DisplayFormUrl));
        }

        internal Microsoft.SharePoint.Client.List LoadList(Microsoft.SharePoint.Client.List list)
        {
            return LoadList(list, false);
        }

        /// <summary>
        /// Creates the folders of folderPath under the list's root folder that do not exist yet and
        /// returns the last one.
        /// </summary>
        public Microsoft.SharePoint.Client.Folder CreateFolder(Microsoft.SharePoint.Client.List list, string folderPath)
        {
            _context.ClientContext.Load(list, l => l.EnableFolderCreation, l => l.RootFolder.ServerRelativeUrl);
            _context.ClientContext.ExecuteQuery();

            var currentFolder = list.RootFolder;
            var folderRelativeUri = string.Empty;
            foreach (var folderName in (folderPath ?? string.Empty).Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries).Select(f => f.Trim()))
            {
                folderRelativeUri += folderName + "/";
                var existingFolder = GetFolder(list, folderRelativeUri);
                if (existingFolder != null)
                {
                    currentFolder = existingFolder;
                    continue;
                }

                currentFolder = AddFolder(list, currentFolder, currentFolder.ServerRelativeUrl + "/", folderName, folderRelativeUri);
            }

            return currentFolder;
        }
    }
}
