using System;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace SourceCode.SharePoint.Client
{
    public partial class ListFunctions
    {
        /// <summary>
        /// Every folder of the list, all levels down; the root folder itself is left out.
        /// </summary>
        public Folder[] GetFolders(List list)
        {
            this.Context.ClientContext.Load(list, l => l.RootFolder.ServerRelativeUrl);
            this.Context.ClientContext.ExecuteQuery();

            return this.getFolders(list.RootFolder).Skip(1).ToArray();
        }

        /// <summary>
        /// Gives the folder at folderPath (relative to the list's root folder) the new name and
        /// returns it as it is found under that name.
        /// </summary>
        public Folder RenameFolder(List list, string folderPath, string newName)
        {
            // A slash would move the folder rather than rename it.
            if (newName.Contains('/'))
            {
                throw new Exception(string.Format(Resources.error_InvalidFolderName, newName));
            }

            Folder folder = this.getFolder(list, folderPath);
            if (folder == null)
            {
                throw new Exception(string.Format(Resources.error_InvalidFolderName, folderPath));
            }

            ListItem folderItem = folder.ListItemAllFields;
            folderItem["FileLeafRef"] = newName;
            folderItem.Update();
            this.Context.ClientContext.ExecuteQuery();

            string trimmedPath = folderPath.TrimEnd('/');
            string parentPath = trimmedPath.Contains('/') ? trimmedPath.Remove(trimmedPath.LastIndexOf('/') + 1) : string.Empty;
            return this.getFolder(list, parentPath + newName);
        }
    }
}
