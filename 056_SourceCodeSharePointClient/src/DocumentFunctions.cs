/*
 * Wraps document-library operations for one SharePoint list through the client object model:
 * reading files with their contents, uploading, editing metadata, check-in and check-out,
 * publishing, renaming, deleting, copying, moving and managing versions. Most public methods first
 * resolve the document from a file name and folder path, then queue one or more requests on the
 * shared Context.ClientContext and send them with ExecuteQuery before returning the resulting
 * File. Upload checks out an existing target before replacing it and checks the result back in
 * afterwards. Cross-site copy opens a second Context on the destination site and sends the bytes
 * through the Copy web service, and cross-site move is that copy followed by a delete of the
 * source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using File = Microsoft.SharePoint.Client.File;
using CopyServiceFieldInformation = SourceCode.SharePoint.Client.CopyService.FieldInformation;
using CopyServiceCopyResult = SourceCode.SharePoint.Client.CopyService.CopyResult;

namespace SourceCode.SharePoint.Client
{
    public class DocumentFunctions : ListItemBaseFunctions
    {
        public DocumentFunctions(Context context, List list)
            : base(context, list)
        {
        }

        public FileInfoStruct GetDocument(string fileName, string folderPath)
        {
            var fileInfo = new FileInfoStruct();
            // The FileFunctions helper is used only to turn the downloaded stream into the
            // contents stored in the returned struct.
            var ff = new FileFunctions(Context, List);
            ListItem li = getListItem(fileName, folderPath);
            File f = li.File;
            // Only these properties are queued, and the round trip below fetches them all at once;
            // ServerRelativeUrl must be loaded here because the binary download below is addressed
            // by it.
            Context.ClientContext.Load(f, f1 => f1.Name, f1 => f1.ServerRelativeUrl, f1 => f1.ListItemAllFields, f1 => f1.ListItemAllFields.ContentType, f1 => f1.CheckOutType);
            Context.ClientContext.ExecuteQuery();
            // The file body is streamed directly by URL rather than through the batched query, and
            // the stream is disposed once its contents have been read into the struct.
            using (FileInformation fi = File.OpenBinaryDirect(Context.ClientContext, f.ServerRelativeUrl)) {
                fileInfo = new FileInfoStruct(f, ff.getFileContents(fi.Stream), f.ListItemAllFields);
            }
            return fileInfo;
        }

        public ListItem GetDocumentItem(string fileName, string folderPath)
        {
            return getListItem(fileName, folderPath);
        }

        public ListItem GetDocumentMetadata(string fileName, string folder)
        {
            return getListItem(fileName, folder);
        }

        public FileInfoStruct[] GetDocuments(string folderPath, uint rowLimit, bool recursiveAll)
        {
            return GetDocuments(new RuntimeField[0], folderPath, rowLimit, recursiveAll).ToArray();
        }

        public FileInfoStruct[] GetDocuments(RuntimeField[] fields, string folder, uint rowLimit, bool recursiveAll)
        {
            // The query matches items whose folder path begins with the given folder, applies the
            // row limit and the inherited Filter, and searches subfolders when recursiveAll is
            // set.
            CamlQuery query = CamlQueryFunctions.CreateCamlQuery(rowLimit, fields, "BeginsWith", List, folder, recursiveAll, Filter);
            return GetDocuments(query, rowLimit).ToArray();
        }

        public File UploadDocument(string fileName, string fileContents, string subfolderPath, bool overwrite, string versionComment, RuntimeField[] metadataFields)
        {
            // With no content type given, the first content type in the list's collection is used.
            ContentType contentType = List.ContentTypes[0];
            return UploadDocument(fileName, contentType, fileContents, subfolderPath, overwrite, versionComment, metadataFields);
        }

        public File UploadDocument(string fileName, string contentType, string fileContents, string subfolderPath, bool overwrite, string versionComment, RuntimeField[] metadataFields)
        {
            if (string.IsNullOrEmpty(contentType))
            {
                // An empty name or id falls back to the id of the list's first content type, which
                // getContentType then resolves back to a ContentType, so both paths end up in the
                // same overload.
                contentType = List.ContentTypes[0].Id.ToString();
            }
            return UploadDocument(fileName, getContentType(List, contentType), fileContents, subfolderPath, overwrite, versionComment, metadataFields);
        }

        public File UploadDocument(string fileName, ContentType contentType, string fileContents, string subfolderPath, bool overwrite, string versionComment, RuntimeField[] metadataFields)
        {
            var ff = new FileFunctions(Context, List);
            File file = null;
            Folder folder = null;
            var filePath = string.Empty;
            // An empty subfolder path targets the list's root folder; a named subfolder that
            // cannot be found stops the upload before any file request is sent.
            if (string.IsNullOrEmpty(subfolderPath)) {
                folder = getFolder(List, null);
            } else {
                folder = getFolder(List, subfolderPath);
                if (folder == null) {
                    throw new InvalidOperationException(Resources.error_InvalidFolderName);
                }
            }
            filePath = ff.getFileUploadPath(fileName, folder);
            //Check if a file exists at the specified path.
            file = Context.ClientContext.Web.GetFileByServerRelativeUrl(filePath);
            // Only Exists is loaded so that the check costs one small round trip;
            // GetFileByServerRelativeUrl returns a File object even when nothing is stored at that
            // path.
            Context.ClientContext.Load(file, f => f.Exists);
            Context.ClientContext.ExecuteQuery();
            // An existing file is replaced only when overwrite is true, and it is checked out
            // first unless it already is, so the replacement goes in under a check-out and is
            // checked in by the block below.
            if (file.Exists) {
                if (!overwrite) {
                    throw new Exception(string.Format(Resources.error_FileAlreadyExist, fileName));
                }
                Context.ClientContext.Load(file, f => f.CheckOutType);
                Context.ClientContext.ExecuteQuery();
                if (file.CheckOutType.Equals(CheckOutType.None)) {
                    CheckOutDocument(file);
                }
            }
            // The contents arrive as a Base64 string; text that is not valid Base64 makes
            // Convert.FromBase64String throw a FormatException before anything is uploaded.
            file = ff.uploadDocument(fileName, folder, Convert.FromBase64String(fileContents), contentType, metadataFields, overwrite);
            // After upload, a file still checked out is checked in and released (retainCheckOut
            // false). It becomes a minor version when the list allows minor versions, and a major
            // version otherwise. Without versioning it is checked in as a major version.
            if (!file.CheckOutType.Equals(CheckOutType.None)) {
                if (List.EnableMinorVersions) {
                    CheckInDocument(file, versionComment, CheckinType.MinorCheckIn, false);
                } else {
                    CheckInDocument(file, versionComment, CheckinType.MajorCheckIn, false);
                }
            }
            return file;
        }

        public File UpdateDocumentMetadata(string fileName, string contentTypeNameOrId, string folder, RuntimeField[] metadataFields)
        {
            // A blank name or id leaves contentType null, and that null is passed on to the
            // overload unchanged.
            ContentType contentType = null;
            if (!string.IsNullOrEmpty(contentTypeNameOrId)) {
                contentType = getContentType(List, contentTypeNameOrId);
            }
            return UpdateDocumentMetadata(fileName, contentType, folder, metadataFields);
        }

        public File UpdateDocumentMetadata(string fileName, ContentType contentType, string folder, RuntimeField[] metadataFields)
        {
            // GetDocument is used so that the returned File carries its loaded list item; it also
            // downloads the file contents, which this method does not use.
            FileInfoStruct fileInfo = GetDocument(fileName, folder);
            File file = fileInfo.File;
            // The field changes are only queued on the item; Update and the following ExecuteQuery
            // send them in one round trip.
            updateMetadataFields(file.ListItemAllFields, contentType, metadataFields);
            file.ListItemAllFields.Update();
            Context.ClientContext.ExecuteQuery();
            return file;
        }

        public File ApproveContent(string fileName, string folder, string approverComments, ContentApprovalTypes type)
        {
            // The list item loaded by GetDocument is what approveContent acts on, and the File
            // from the same read is returned.
            FileInfoStruct fileInfo = GetDocument(fileName, folder);
            approveContent(fileInfo.ListItem, approverComments, type);
            return fileInfo.File;
        }

        public File CheckInDocument(string fileName, string folder, string checkInComment, CheckinType checkinType, bool retainCheckOut)
        {
            File targetFile = GetDocument(fileName, folder).File;
            return CheckInDocument(targetFile, checkInComment, checkinType, retainCheckOut);
        }

        public File CheckInDocument(File targetFile, string checkInComment, CheckinType checkinType, bool retainCheckOut)
        {
            // Check-in requires an existing check-out of any kind; a file that is not checked out
            // raises an error instead of a server call.
            if (targetFile.CheckOutType == CheckOutType.None) {
                throw new Exception(Resources.error_DocumentNotCheckedOut);
            }
            targetFile.CheckIn(checkInComment, checkinType);
            Context.ClientContext.ExecuteQuery();
            // Keeping the check-out takes a second round trip: the new version is checked in first
            // and then checked out again, so the file ends up checked out to the caller with the
            // comment recorded.
            if (retainCheckOut) {
                targetFile.CheckOut();
                Context.ClientContext.ExecuteQuery();
            }
            return targetFile;
        }

        public File PublishDocument(string fileName, string folder, string checkInComment)
        {
            File file = GetDocument(fileName, folder).File;
            file.Publish(checkInComment);
            Context.ClientContext.ExecuteQuery();
            return file;
        }

        public File UnPublishDocument(string fileName, string folder, string checkInComment)
        {
            File file = GetDocument(fileName, folder).File;
            file.UnPublish(checkInComment);
            Context.ClientContext.ExecuteQuery();
            return file;
        }

        public File CheckOutDocument(string fileName, string folder)
        {
            File targetFile = GetDocument(fileName, folder).File;
            return CheckOutDocument(targetFile);
        }

        public File CheckOutDocument(File file)
        {
            // Only an online check-out is rejected; a file with no check-out or an offline
            // check-out goes on to CheckOut.
            if (file.CheckOutType == CheckOutType.Online) {
                throw new Exception(Resources.error_DocumentAlreadyCheckedOut);
            }
            file.CheckOut();
            Context.ClientContext.ExecuteQuery();
            return file;
        }

        public File UndoCheckOutDocument(string fileName, string folder)
        {
            File file = GetDocument(fileName, folder).File;
            if (file.CheckOutType == CheckOutType.None) {
                throw new Exception(Resources.error_DocumentNotCheckedOut);
            }
            file.UndoCheckOut();
            Context.ClientContext.ExecuteQuery();
            return file;
        }

        public File RenameDocument(string fileName, string newFileName, string folder)
        {
            FileInfoStruct fileInfo = GetDocument(fileName, folder);
            // Renaming sets the item's FileLeafRef field, the leaf name in the library, rather
            // than moving the file, so it stays in the same folder.
            fileInfo.ListItem["FileLeafRef"] = newFileName;
            fileInfo.ListItem.Update();
            Context.ClientContext.ExecuteQuery();
            return fileInfo.File;
        }

        public void DeleteDocument(string fileName, string folder)
        {
            File file = GetDocument(fileName, folder).File;
            file.DeleteObject();
            Context.ClientContext.ExecuteQuery();
        }

        public File CopyDocument(string fileName, string folder, string destinationLibraryTitle, string destinationFolderPath, bool overwrite)
        {
            var lf = new ListFunctions(Context);
            File sourceFile = GetDocument(fileName, folder).File;
            List destinationLibrary = lf.GetListByTitle(destinationLibraryTitle);
            Folder destinationFolder = lf.getFolder(destinationLibrary, destinationFolderPath);
            File targetFile = null;
            // The copy keeps the source file name and is placed directly in the destination
            // folder, e.g. folder '/sites/a/Docs/Sub' and name 'x.docx' give
            // '/sites/a/Docs/Sub/x.docx'.
            string destinationFilePath = destinationFolder.ServerRelativeUrl + "/" + sourceFile.Name;
            sourceFile.CopyTo(destinationFilePath, overwrite);
            Context.ClientContext.ExecuteQuery();
            targetFile = Context.ClientContext.Web.GetFileByServerRelativeUrl(destinationFilePath);
            // The copied file is read back by its path so the caller gets a File whose Name and
            // FileRef are loaded.
            Context.ClientContext.Load(targetFile, f => f.Name, f => f.ListItemAllFields["FileRef"]);
            Context.ClientContext.ExecuteQuery();
            return targetFile;
        }

        public File CopyDocument(string fileName, string folder, string destinationSiteUrl, string destinationLibraryTitle, string destinationFolderPath, bool overwrite)
        {
            List destinationLibrary = null;
            string[] destinationFileArr = null;
            string docSiteUrl = string.Empty;
            string destSiteURL = string.Empty;
            string destinationPath = string.Empty;
            ListItem currItem = getListItem(fileName, folder);
            // The stored leaf name from FileLeafRef replaces the caller's fileName, so the
            // destination path and any error message use the name the file actually has.
            fileName = currItem.FieldValues["FileLeafRef"].ToString();
            // The destination Context is used only to resolve the target library and folder,
            // compute the URLs and check for an existing file; it is disposed before the web
            // service call.
            using (var destCtx = new Context(destinationSiteUrl, this.Context)) {
                ListFunctions destLF = new ListFunctions(destCtx);
                destinationLibrary = destLF.GetListByTitle(destinationLibraryTitle);
                Folder destFolder = destLF.getFolder(destinationLibrary, destinationFolderPath);
                docSiteUrl = UrlFunctions.GetFormattedUrl(Context.ClientContext.Site.Url, true);
                destSiteURL = UrlFunctions.GetFormattedUrl(destCtx.ClientContext.Site.Url, true);
                string destp = UrlFunctions.GetFormattedUrl(Context.ClientContext.Site.ServerRelativeUrl, true);
                if (docSiteUrl.EndsWith(destp)) {
                    docSiteUrl = docSiteUrl.Replace(destp, "/");
                }
                destp = UrlFunctions.GetFormattedUrl(destCtx.ClientContext.Site.ServerRelativeUrl, true);
                if (destSiteURL.EndsWith(destp)) {
                    destSiteURL = destSiteURL.Replace(destp, "/");
                }
                // destinationPath is the destination folder path plus the leaf name without a
                // leading slash, which is why the lookups below prefix it with '/'.
                destinationPath = UrlFunctions.GetFormattedRelativeUrl(destFolder.ServerRelativeUrl, false, true) + fileName;
                destinationFileArr = new[] { destSiteURL + destinationPath };
                // With overwrite false an existing destination file raises an error before any
                // bytes are read; with overwrite true the Copy service is simply allowed to write
                // over it.
                if (!overwrite) {
                    File existingFile = destCtx.ClientContext.Web.GetFileByServerRelativeUrl("/" + destinationPath);
                    destCtx.ClientContext.Load(existingFile, f => f.Exists);
                    destCtx.ClientContext.ExecuteQuery();
                    if (existingFile.Exists) {
                        throw new Exception(string.Format(Resources.error_FileAlreadyExist, fileName));
                    }
                }
            }
            // The source is addressed by its absolute URL, built from the host root and the item's
            // FileRef.
            var source = docSiteUrl + UrlFunctions.GetFormattedRelativeUrl(currItem.FieldValues["FileRef"].ToString(), false);
            CopyServiceFieldInformation[] destfieldInfo = null;
            CopyServiceCopyResult[] copyResults = null;
            Byte[] destByteArr = null;
            var copyClient = new SourceCode.SharePoint.Client.CopyService.Copy();
            ServiceFunctions.CreateWSClient(copyClient, Context, Resources.CopyWebService);
            // Get Destination FieldInfo and ByteArray
            copyClient.GetItem(source, out destfieldInfo, out destByteArr);
            uint ret = copyClient.CopyIntoItems(source, destinationFileArr, destfieldInfo, destByteArr, out copyResults);
            File destFile = null;
            // A zero return only means the service call succeeded; each per-destination result
            // still carries its own ErrorMessage, and the first non-null one is thrown.
            if (ret == 0) {
                foreach (CopyServiceCopyResult result in copyResults) {
                    if (result.ErrorMessage == null) {
                        // A fresh Context on the destination site is opened to read back the new
                        // file's Name and FileRef, because the earlier one has already been
                        // disposed.
                        using (var destCtx = new Context(destinationSiteUrl, this.Context)) {
                            destFile = destCtx.ClientContext.Web.GetFileByServerRelativeUrl("/" + destinationPath);
                            destCtx.ClientContext.Load(destFile, f => f.Name, f => f.ListItemAllFields["FileRef"]);
                            destCtx.ClientContext.ExecuteQuery();
                        }
                    } else {
                        throw new Exception(result.ErrorMessage);
                    }
                }
            } else {
                throw new Exception(string.Format("CopyIntoItems returned status {0}.", ret));
            }
            return destFile;
        }

        public File MoveDocument(string fileName, string folder, string destinationLibraryTitle, string destinationFolderPath, bool overwrite)
        {
            var lf = new ListFunctions(Context);
            File sourceFile = GetDocument(fileName, folder).File;
            List destinationLibrary = lf.GetListByTitle(destinationLibraryTitle);
            Folder destinationFolder = lf.getFolder(destinationLibrary, destinationFolderPath);
            File targetFile = null;
            string destinationFilePath = destinationFolder.ServerRelativeUrl + "/" + sourceFile.Name;
            // The overwrite flag selects MoveOperations.Overwrite; with MoveOperations.None the
            // move is sent without permission to overwrite an existing file at the destination
            // path.
            if (overwrite) {
                sourceFile.MoveTo(destinationFilePath, MoveOperations.Overwrite);
            } else {
                sourceFile.MoveTo(destinationFilePath, MoveOperations.None);
            }
            Context.ClientContext.ExecuteQuery();
            // As with the same-site copy, the moved file is looked up again at its new path so
            // that Name and FileRef are loaded for the caller.
            targetFile = Context.ClientContext.Web.GetFileByServerRelativeUrl(destinationFilePath);
            Context.ClientContext.Load(targetFile, f => f.Name, f => f.ListItemAllFields["FileRef"]);
            Context.ClientContext.ExecuteQuery();
            return targetFile;
        }

        public File MoveDocument(string fileName, string folder, string destinationSiteUrl, string destinationLibraryTitle, string destinationFolderPath, bool overwrite)
        {
            // The source is deleted only after CopyDocument returns; any failure in the copy
            // throws first, so the original stays in place.
            File destFile = CopyDocument(fileName, folder, destinationSiteUrl, destinationLibraryTitle, destinationFolderPath, overwrite);
            DeleteDocument(fileName, folder);
            return destFile;
        }

        public FileVersionCollection GetVersions(string fileName, string folder)
        {
            // The version reads go through GetDocumentItem, which does not download the file
            // contents, unlike the version-changing methods below.
            File file = GetDocumentItem(fileName, folder).File;
            return getVersions(file);
        }

        public K2FileVersion GetVersion(string fileName, string folder, string versionLabel)
        {
            File file = GetDocumentItem(fileName, folder).File;
            return getVersion(file, versionLabel);
        }

        public void RestoreVersion(string fileName, string folder, string versionLabel)
        {
            // The version-changing methods below resolve the file through GetDocument, which also
            // downloads its contents, before passing the File to the inherited helper.
            File file = GetDocument(fileName, folder).File;
            restoreVersion(file, versionLabel);
        }

        public void DeleteAllVersions(string fileName, string folder)
        {
            File file = GetDocument(fileName, folder).File;
            deleteAllVersions(file);
        }

        public void DeleteMinorVersions(string fileName, string folder)
        {
            File file = GetDocument(fileName, folder).File;
            deleteMinorVersions(file);
        }

        public void DeleteVersion(string fileName, string folder, string versionLabel)
        {
            File file = GetDocument(fileName, folder).File;
            deleteVersion(file, versionLabel);
        }
    }
}
