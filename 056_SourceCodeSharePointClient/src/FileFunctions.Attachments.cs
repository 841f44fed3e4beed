using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace SourceCode.SharePoint.Client
{
    public partial class FileFunctions
    {
        /// <summary>
        /// The attachments in the item's attachment folder, with their contents, at most rowlimit
        /// of them (0: all); each carries the item it is attached to.
        /// </summary>
        internal List<FileInfoStruct> getFilesForAttachments(string path, ListItem parentItem, int rowlimit)
        {
            IEnumerable<Microsoft.SharePoint.Client.File> files = this._context.ClientContext.LoadQuery(
                this._context.ClientContext.Web.GetFolderByServerRelativeUrl(path).Files.Include(file => file.Name, file => file.ServerRelativeUrl));
            this._context.ClientContext.ExecuteQuery();

            if (rowlimit > 0)
                files = files.Take(rowlimit);

            return files.Select(file => getAttachment(file, parentItem)).ToList();
        }

        /// <summary>
        /// The attachment with the name in the item's attachment folder, with its contents.
        /// </summary>
        internal FileInfoStruct getFileForAttachment(string path, ListItem parentItem, string fileName)
        {
            Microsoft.SharePoint.Client.File file = this._context.ClientContext.Web.GetFileByServerRelativeUrl(path + "/" + fileName);
            this._context.ClientContext.Load(file, f => f.Name, f => f.ServerRelativeUrl);
            this._context.ClientContext.ExecuteQuery();

            return getAttachment(file, parentItem);
        }

        private FileInfoStruct getAttachment(Microsoft.SharePoint.Client.File file, ListItem parentItem)
        {
            using (FileInformation fileInfo = Microsoft.SharePoint.Client.File.OpenBinaryDirect(this._context.ClientContext, file.ServerRelativeUrl))
            {
                return new FileInfoStruct(file, getFileContents(fileInfo.Stream), parentItem);
            }
        }
    }
}
