using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint.Client.CopyService;

namespace SourceCode.SharePoint.Client
{
    /// <summary>
    /// File reading, upload and delete helpers for one list, working through the given context.
    /// </summary>
    public partial class FileFunctions
    {
        private Context _context = null;
        private List _list = null;

        public FileFunctions(Context context, List list)
        {
            this._context = context;
            this._list = list;
        }

        internal FileInfoStruct getFile(Microsoft.SharePoint.Client.File file)
        {
            FileInfoStruct fileInfoStruct = new FileInfoStruct();

            using (FileInformation fileInfo = Microsoft.SharePoint.Client.File.OpenBinaryDirect(this._context.ClientContext, file.ServerRelativeUrl))
            {
                // The whole file body is read into memory while the binary stream is still open.
                fileInfoStruct = new FileInfoStruct(file, getFileContents(fileInfo.Stream), file.ListItemAllFields);
            }
            return fileInfoStruct;
        }

        /// <summary>
        /// Delete a file.
        /// </summary>
        /// <param name="fileRelativePath">Relative file path which needs to deleted.</param>
        internal void deleteFile(string fileRelativePath)
        {
            string[] splitArray = fileRelativePath.Split(new char[] { '/' });
            string fileName = splitArray.GetValue(splitArray.Length - 1).ToString();
            // Replace removes every occurrence of the name, so a folder part that contains the
            // file name also changes the path.
            string path = fileRelativePath.Replace(fileName, "");

            deleteFile(path, fileName);
        }
        
        /// <summary>
        /// Delete a file.
        /// </summary>
        /// <param name="path">Path where the file to be deleted resides.</param>
        /// <param name="fileName">File name which needs to deleted.</param>
        internal void deleteFile(string path, string fileName)
        {
            FileCollection files = this._context.ClientContext.Web.GetFolderByServerRelativeUrl(path).Files;
            this._context.ClientContext.Load(files, 
                fileColl => fileColl.Where(file => file.Name == fileName));
            this._context.ClientContext.ExecuteQuery();
            // Only the first match is deleted, and the delete is sent by the caller's next
            // ExecuteQuery.
            if (files.Count() > 0)
            {
                files.ToArray()[0].DeleteObject();
                return;
            }

            // The file is reported missing when the name filter finds no match in the folder.
            throw new Exception(string.Format(Resources.error_FileWithNameNotFound, fileName));
        }

        /// <summary>
        /// Get all files from a folder.
        /// </summary>
        /// <param name="path">Folder in which to search.</param>
        /// <param name="fileNames">File names to look for.</param>
        /// <param name="rowlimit">Max number of items to retrieve. Zero indicates unlimited.</param>        
        /// <returns>List of files.</returns>
        internal List<FileInfoStruct> getFiles(string path, string[] fileNames, int rowlimit)
        {
            Microsoft.SharePoint.Client.FileCollection files = this._context.ClientContext.Web.GetFolderByServerRelativeUrl(path).Files;
            List<FileInfoStruct> fileInfoStructList = new List<FileInfoStruct>();

            IQueryable<Microsoft.SharePoint.Client.File> queryFiles = files.IncludeWithDefaultProperties(
                file => file.Name, file => file.ServerRelativeUrl,
                file => file.ListItemAllFields, file => file.ListItemAllFields.Id, file => file.ListItemAllFields.ContentType);

            IEnumerable<Microsoft.SharePoint.Client.File> loadedFiles = this._context.ClientContext.LoadQuery(queryFiles);
            this._context.ClientContext.ExecuteQuery();

            foreach (Microsoft.SharePoint.Client.File file in loadedFiles)
            {
                if (fileNames != null && fileNames.Length > 0 && !fileNames.Contains(file.Name, StringComparer.OrdinalIgnoreCase))
                    continue;
                if (rowlimit > 0 && fileInfoStructList.Count >= rowlimit)
                    break;
                using (FileInformation fileInfo = Microsoft.SharePoint.Client.File.OpenBinaryDirect(this._context.ClientContext, file.ServerRelativeUrl))
                {
                    fileInfoStructList.Add(new FileInfoStruct(file, getFileContents(fileInfo.Stream), file.ListItemAllFields));
                }
            }

            return fileInfoStructList;
        }

        /// <summary>
        /// Get all files from a folder.
        /// </summary>
        /// <param name="path">Folder in which to search.</param>
        /// <param name="rowlimit">Max number of items to retrieve. Zero indicates unlimited.</param>
        /// <returns>List of files.</returns>
        internal List<FileInfoStruct> getFiles(string path, int rowlimit)
        {
            return getFiles(path, new string[0], rowlimit);
        }

        /// <summary>
        /// Upload a document to a document library.
        /// </summary>
        /// <param name="fileName">File Name.</param>
        /// <param name="folder">Destination library folder.</param>
        /// <param name="documentStream">Document contents</param>
        /// <param name="overwrite">True to overwrite, false otherwise.</param>
        /// <returns>File object.</returns>
        internal Microsoft.SharePoint.Client.File uploadDocument(string fileName, Folder folder, byte[] documentStream, bool overwrite)
        {
            Microsoft.SharePoint.Client.File uploadedFile = null;
            MemoryStream ms = new MemoryStream(documentStream);

            // Office365 contexts upload through the list's root file collection, while other
            // contexts use SaveBinaryDirect against the full path.
            if (this._context.Office365)
            {
                FileCreationInformation attr = new FileCreationInformation();
                attr.Content = documentStream;
                attr.Overwrite = overwrite;
                attr.Url = getFileUploadPath(fileName, folder);
                // Files.Add is only queued, and the upload is sent with the ExecuteQuery further
                // down.
                uploadedFile = this._list.RootFolder.Files.Add(attr);
            }
            else
            {
                Microsoft.SharePoint.Client.File.SaveBinaryDirect(this._context.ClientContext,
                    this.getFileUploadPath(fileName, folder), ms, overwrite);

                uploadedFile = this._context.ClientContext.Web.GetFileByServerRelativeUrl(this.getFileUploadPath(fileName, folder));
            }
            
            // Load just the properties needed for FileInfoStruct
            this._context.ClientContext.Load(uploadedFile, 
                f => f.Name, f => f.CheckOutType, f => f.ListItemAllFields);

            this._context.ClientContext.ExecuteQuery();

            return uploadedFile;
        }

        /// <summary>
        /// Upload a document to a document library.
        /// </summary>
        /// <param name="fileName">File Name.</param>
        /// <param name="folder">Destination library folder.</param>
        /// <param name="documentStream">Document contents</param>
        /// <param name="contentType">Content type to set on the file. (Optional)</param>
        /// <param name="metadataFields">List of fields to set on the file once it is uploaded.</param>
        /// <param name="overwrite">True to overwrite, false otherwise.</param>
        /// <returns>File object.</returns>
        internal Microsoft.SharePoint.Client.File uploadDocument(string fileName, Folder folder, byte[] documentStream, 
            ContentType contentType, RuntimeField[] metadataFields, bool overwrite)
        {
            Microsoft.SharePoint.Client.File uploadedFile = null;

            Copy copyWS = new Copy();
            // The Copy service needs an absolute target URL, so the server-relative upload path is
            // resolved against the site URL.
            string[] targets = { new Uri(new Uri(this._context.ClientContext.Url), this.getFileUploadPath(fileName, folder)).AbsoluteUri };
            
            CopyService.CopyResult[] results = { };

            List<CopyService.FieldInformation> fieldInfoList = new List<CopyService.FieldInformation>();

            // Create the WS Client for Copy Web Service.
            ServiceFunctions.CreateWSClient(copyWS, this._context, Resources.CopyWebService);
            
            if (contentType != null)
            {
                // The content type is sent as a ContentTypeId field written together with the
                // other metadata.
                fieldInfoList.Add(new CopyService.FieldInformation()
                {
                    DisplayName = "Content Type Id",
                    InternalName = "ContentTypeId",
                    Type = CopyService.FieldType.Text,
                    Value = contentType.Id.ToString()
                });
            }

            foreach (RuntimeField field in metadataFields)
            {
                fieldInfoList.Add(new CopyService.FieldInformation()
                {
                    DisplayName = field.DisplayName,
                    InternalName = field.InternalName,
                    Type = (CopyService.FieldType)Enum.Parse(typeof(CopyService.FieldType), field.TypeAsString, true),
                    Value = ((field.Value == null) ? null : field.Value.ToString())
                });
            }
            
            // The file is looked up only when the call returns 0; for any other return value the
            // method gives back null.
            if (copyWS.CopyIntoItems(fileName, targets, fieldInfoList.ToArray(), documentStream, out results) == 0)
            {
                foreach (CopyService.CopyResult result in results)
                {
                    if (result.ErrorMessage == null)
                    {
                        uploadedFile = this._context.ClientContext.Web.GetFileByServerRelativeUrl(this.getFileUploadPath(fileName, folder));

                        // Load just the properties needed for FileInfoStruct
                        this._context.ClientContext.Load(uploadedFile, f => f.Name, f => f.CheckOutType, f => f.ListItemAllFields);
                        this._context.ClientContext.ExecuteQuery();
                    }
                    else
                        throw new Exception(result.ErrorMessage);
                }
            }
            
            return uploadedFile;
        }
        

        /// <summary>
        /// Upload attachment to list item.
        /// </summary>
        /// <param name="listItemId">List Item Id.</param>
        /// <param name="fileName">File Name.</param>
        /// <param name="documentStream">Document to upload.</param>
        /// <returns>Uploaded attachment object.</returns>
        internal Microsoft.SharePoint.Client.File uploadAttachment(int listItemId, string fileName, byte[] documentStream)
        {
            ListsService.Lists listWS = new ListsService.Lists();

            // Create the Lists Web Service Client.
            ServiceFunctions.CreateWSClient(listWS, this._context, Resources.ListsWebService);

            // The Lists service identifies the list and the item by their string forms.
            listWS.AddAttachment(this._list.Id.ToString(), listItemId.ToString(), fileName, documentStream);

            string rootUrl = UrlFunctions.GetFormattedRelativeUrl(this._list.RootFolder.ServerRelativeUrl, true, true);
            string relativeUrl = "Attachments" + @"/" + (listItemId).ToString();

            string filePath = rootUrl + relativeUrl + @"/" + fileName;
            Microsoft.SharePoint.Client.File uploadedFile = this._context.ClientContext.Web.GetFileByServerRelativeUrl(filePath);
            
            // Load just the needed properties in FileInfoStruct
            this._context.ClientContext.Load(uploadedFile, att => att.ServerRelativeUrl);
            this._context.ClientContext.ExecuteQuery();
 
            return uploadedFile;
        }

        /// <summary>
        /// Get the contents of a file stream.
        /// </summary>
        /// <param name="spFileStream">File stream.</param>
        /// <returns>Byte Stream array for the File</returns>
        public byte[] getFileContents(Stream spFileStream)
        {
            byte[] buffer = new byte[4096];
            int bytes;

            using (MemoryStream memStream = new MemoryStream())
            {
                // The stream is read in 4096-byte blocks until Read returns 0; a 10000-byte file
                // takes three reads (4096, 4096, 1808).
                while ((bytes = spFileStream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    memStream.Write(buffer, 0, bytes);
                }

                // ToArray still returns the data after Close, and the source stream is closed
                // here, on behalf of the caller.
                memStream.Close();
                spFileStream.Close();

                return memStream.ToArray();
            }
        }

        /// <summary>
        /// Get complete file upload path (Folder/file path) of a file.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <param name="folder">Folder.</param>
        /// <returns>Complete file path.</returns>
        public string getFileUploadPath(string fileName, Folder folder)
        {
            // A null folder means the list root, so "a.docx" lands at "<root>/a.docx".
            return (folder == null ? this._list.RootFolder.ServerRelativeUrl : folder.ServerRelativeUrl) + @"/" + fileName;
        }
        
    }
}
