namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Microsoft.SharePoint.Client;

    using File = Microsoft.SharePoint.Client.File;

    /// <summary>
    /// Reads and uploads the files of one document library through the given context.
    /// </summary>
    public class FileFunctions
    {
        private readonly Context _context;
        private readonly List _list;

        public FileFunctions(Context context, List list)
        {
            _context = context;
            _list = list;
        }

        /// <summary>
        /// The item's file with its contents, read in the same request as the file's name, item and
        /// content type.
        /// </summary>
        public static FileInfoStruct GetFile(ListItem listItem, Context context)
        {
            File file = listItem.File;
            context.ClientContext.Load(file, f => f.Name, f => f.ServerRelativeUrl, f => f.ListItemAllFields);
            ClientResult<Stream> stream = file.OpenBinaryStream();
            context.ClientContext.ExecuteQuery();

            return new FileInfoStruct(file, GetFileContents(stream.Value), file.ListItemAllFields);
        }

        /// <summary>
        /// Reads the whole stream and closes it.
        /// </summary>
        public static byte[] GetFileContents(Stream fileStream)
        {
            using (fileStream)
            using (var contents = new MemoryStream())
            {
                fileStream.CopyTo(contents);
                return contents.ToArray();
            }
        }

        /// <summary>
        /// The server relative path of fileName in folder, or in the library's root folder when
        /// folder is null.
        /// </summary>
        public string GetFileUploadPath(string fileName, Folder folder)
        {
            return (folder == null ? _list.RootFolder.ServerRelativeUrl : folder.ServerRelativeUrl) + "/" + fileName;
        }

        /// <summary>
        /// Adds the file to folder (or the library root) and returns it with its name, check-out
        /// state and item loaded.
        /// </summary>
        public File UploadFile(string fileName, Folder folder, byte[] contents, bool overwrite)
        {
            var target = folder ?? _list.RootFolder;
            File uploadedFile = target.Files.Add(new FileCreationInformation
            {
                Content = contents,
                Overwrite = overwrite,
                Url = GetFileUploadPath(fileName, folder)
            });
            _context.ClientContext.Load(uploadedFile, f => f.Name, f => f.CheckOutType, f => f.ListItemAllFields);
            _context.ClientContext.ExecuteQuery();

            return uploadedFile;
        }

        /// <summary>
        /// Uploads the file, then gives its item the content type and field values.
        /// </summary>
        public File UploadDocument(string fileName, Folder folder, byte[] contents, ContentType contentType, IList<RuntimeField> metadataFields, bool overwrite)
        {
            File uploadedFile = UploadFile(fileName, folder, contents, overwrite);
            new Bases.ListItemBaseFunctions(_context, _list).UpdateMetadataFields(uploadedFile.ListItemAllFields, contentType, metadataFields);
            uploadedFile.ListItemAllFields.Update();
            _context.ClientContext.Load(uploadedFile, f => f.CheckOutType);
            _context.ClientContext.ExecuteQuery();

            return uploadedFile;
        }
    

        /// <summary>
        /// The attachments of the item in its attachments folder, with their contents: those named
        /// fileName, or all when it is empty or "*"; a row limit of 0 sets no limit.
        /// </summary>
        public IEnumerable<FileInfoStruct> GetFilesForAttachments(string fileName, string attachmentsFolderUrl, ListItem listItem, int rowLimit)
        {
            var files = _context.ClientContext.Web.GetFolderByServerRelativeUrl(attachmentsFolderUrl).Files;
            _context.ClientContext.Load(files);
            _context.ClientContext.ExecuteQuery();

            var attachments = files.Where(file => string.IsNullOrEmpty(fileName) || fileName == "*" || file.Name.Equals(fileName, StringComparison.OrdinalIgnoreCase));
            if (rowLimit > 0)
            {
                attachments = attachments.Take(rowLimit);
            }

            return attachments.Select(file => GetAttachmentFile(file, listItem)).ToList();
        }

        /// <summary>
        /// The attachment named fileName in the item's attachments folder, with its contents.
        /// </summary>
        public FileInfoStruct GetFileForAttachment(string attachmentsFolderUrl, ListItem listItem, string fileName)
        {
            var file = _context.ClientContext.Web.GetFileByServerRelativeUrl(attachmentsFolderUrl + "/" + fileName);
            _context.ClientContext.Load(file, f => f.Name, f => f.ServerRelativeUrl);
            return GetAttachmentFile(file, listItem);
        }

        /// <summary>
        /// Attaches the contents under fileName to the item of the library's list.
        /// </summary>
        public File UploadAttachment(int listItemId, string fileName, byte[] contents)
        {
            var listItem = _list.GetItemById(listItemId);
            var attachment = listItem.AttachmentFiles.Add(new AttachmentCreationInformation { FileName = fileName, ContentStream = new MemoryStream(contents) });
            _context.ClientContext.Load(attachment, a => a.ServerRelativeUrl);
            _context.ClientContext.ExecuteQuery();

            var file = _context.ClientContext.Web.GetFileByServerRelativeUrl(attachment.ServerRelativeUrl);
            _context.ClientContext.Load(file, f => f.Name, f => f.ServerRelativeUrl, f => f.TimeCreated);
            _context.ClientContext.ExecuteQuery();
            return file;
        }

        private FileInfoStruct GetAttachmentFile(File file, ListItem listItem)
        {
            ClientResult<Stream> stream = file.OpenBinaryStream();
            _context.ClientContext.ExecuteQuery();
            return new FileInfoStruct(file, GetFileContents(stream.Value), listItem);
        }
    }
}
