using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions.Bases;
using SourceCode.SharePoint15.Client.Shared;
using SourceCode.SharePoint15.Client.Properties;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    /// <summary>
    /// Class that contains functions that can be called in the ClientContext of a particular SharePoint List Item.
    /// </summary>
    public partial class ListItemFunctions : ListItemBaseFunctions
    {
        #region Operations

        /// <summary>
        /// This function will approve or reject the item (depending on type) in an approval queue with a comment..
        /// </summary>
        /// <param name="listItemId">This is the ID of the list item.</param>
        /// <param name="approverComments">The approver comments.</param>
        /// <param name="type">The task outcome.</param>
        /// <returns>The list item is returned.</returns>
        public ListItem ApproveContent(int listItemId, string approverComments, ContentApprovalTypes type)
        {
            ListItem listItem = GetListItem(listItemId);
            ApproveContent(listItem, approverComments, type);

            return listItem;
        }

        /// <summary>
        /// This function creates a new copy of an existing list item and adds it to a SharePoint List. This function can also copy between Site Collections.
        /// </summary>
        /// <param name="listItemId">This is the ID of the list item to be copied.</param>
        /// <param name="destinationSiteUrl">This is the site URL of the list for where the list item should be copied.</param>
        /// <param name="destinationListTitle">This is the title of the list for where the list item should be copied.</param>
        /// <param name="destinationFolderPath">This is the folder path that the list item should be copied into.</param>
        /// <returns>The copied list item.</returns>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public ListItem CopyListItem(int listItemId, string destinationSiteUrl, string destinationListTitle, string destinationFolderPath)
        {
            Context destinationContext = null;

            try
            {
                //Determine if it is a cross Site Collection copy
                destinationContext = new Uri(this.Context.SiteUrl) == new Uri(destinationSiteUrl) ? this.Context : new Context(destinationSiteUrl, this.Context);

                ListFunctions listFunctions = new ListFunctions(destinationContext);

                List destinationList = listFunctions.GetListByTitle(destinationListTitle);

                FieldCollection destinationFields = destinationList.Fields;

                ListItem sourceListItem = GetListItem(listItemId);

                // The destination field collection must be loaded and executed before
                // AddFieldsToRecreate reads it. Until then, the client-side collection has no data
                // to match source fields against.
                destinationContext.ClientContext.Load(destinationFields);
                destinationContext.ClientContext.ExecuteQuery();

                // Only the fields that the matching step returns are written to the new item.
                // Source fields that the destination list does not have are not carried over.
                List<RuntimeField> fieldsToSet = AddFieldsToRecreate(sourceListItem, destinationFields);

                ListItemFunctions listItemFunctionsDestination = new ListItemFunctions(destinationContext, destinationList);

                // The new item takes the source item's content type and is created in
                // destinationFolderPath inside the destination list.
                ListItem destinationListItem = listItemFunctionsDestination.CreateListItem(sourceListItem.ContentType, destinationFolderPath, fieldsToSet.ToArray());

                // A row limit of 0 asks for every attachment, so all of the source item's
                // attachments are copied onto the new item.
                foreach (FileInfoStruct attachment in GetAttachments(listItemId, 0))
                {
                    ListItemFunctions itemFunctions = new ListItemFunctions(destinationContext, destinationList);
                    itemFunctions.AddAttachment(destinationListItem.Id, attachment.File.Name, attachment.FileContents);
                }

                // This flushes any requests still queued on the destination context before the new
                // item is returned.
                destinationContext.ClientContext.ExecuteQuery();

                return destinationListItem;
            }
            finally
            {
                if (!ReferenceEquals(destinationContext, this.Context))
                    destinationContext?.Dispose();
            }
        }

        /// <summary>
        /// This function copies an existing Folder (with files/folders within) to a new location. This function can also move a folder cross Lists/Site Collections/Site URLs.
        /// </summary>
        /// <param name="folderPath">This is the current path where the folder is located.</param>
        /// <param name="destinationSiteUrl">This is the site URL of the list for where the folder should be moved.</param>
        /// <param name="destinationListTitle">This is the title of the list for where the folder should be moved.</param>
        /// <param name="destinationFolderPath">This is the folder path where the folder should be moved into.</param>
        /// <param Name="overwrite"><c>True</c> to overwrite the list item if a list item with that same name exists in SharePoint; otherwise <c>false</c> to throw an error if the list item already exists in SharePoint.</param>
        /// <param Name="throwException">If <c>true</c> then an exception is returned to the developer; otherwise if <c>false</c> this prevents the exception from being returned to the developer.</param>
        /// <returns>The new folder object once the folder is copied is returned.</returns>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public Folder CopyFolder(string folderPath, string destinationSiteUrl, string destinationListTitle, string destinationFolderPath, bool overwrite, bool throwException)
        {
            Context destinationContext = null;

            try
            {
                //Determine if it is a cross Site Collection copy
                destinationContext = new Uri(this.Context.SiteUrl) == new Uri(destinationSiteUrl) ? this.Context : new Context(destinationSiteUrl, this.Context);

                // The source folder is looked up in this instance's list, not in the destination
                // list.
                Folder folder = GetFolder(List, folderPath);

                if (folder == null)
                {
                    // A missing source folder stops the copy before anything is created at the
                    // destination.
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_FolderNotFound));
                }

                //Get the following things out of the folder
                Context.ClientContext.Load(folder, sf => sf.Files, sf => sf.Folders);
                // Files and Folders are loaded in one round trip so that the loop over files below
                // can enumerate them.
                Context.ClientContext.ExecuteQuery();

                //Create required subfolders
                ListFunctions listFunctions = new ListFunctions(destinationContext);

                List destinationList = listFunctions.GetListByTitle(destinationListTitle);

                // The new folder path is built from the last segment of folderPath. For example,
                // folderPath "A/B" with an empty destinationFolderPath gives "B", and with "Dest/"
                // gives "Dest/B". folderPath "B" gives "B" or "Dest/B". If folderPath is empty and
                // destinationFolderPath is not, the path stays an empty string.
                string destinationFolderRelativePath = string.Empty;
                if (string.IsNullOrEmpty(destinationFolderPath))
                {
                    if (!string.IsNullOrEmpty(folderPath) && folderPath.Contains('/'))        //The folder to move has a folder structure, move everything under the last link
                    {
                        // Substring keeps the leading '/' of the last segment, so TrimStart
                        // removes it. For example, "A/B" becomes "/B", which becomes "B".
                        destinationFolderRelativePath = folderPath.Substring(folderPath.LastIndexOf('/')).TrimStart('/');
                    }
                    else    //The folder to move has no subfolder structure
                    {
                        destinationFolderRelativePath = folderPath;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(folderPath) && folderPath.Contains('/')) //The folder to move has a folder structure, move everything under the last link
                    {
                        // TrimEnd on the destination prevents a double slash when the caller
                        // passes a trailing '/'.
                        destinationFolderRelativePath = destinationFolderPath.TrimEnd('/') + "/" + folderPath.Substring(folderPath.LastIndexOf('/')).TrimStart('/');
                    }
                    else if (!string.IsNullOrEmpty(folderPath)) //The folder to move has no subfolder structure
                    {
                        destinationFolderRelativePath = destinationFolderPath.TrimEnd('/') + "/" + folderPath.TrimStart('/');
                    }
                }

                // The target folder is created before any content is copied, so files and
                // sub-items have a place to go.
                Folder newFolder = listFunctions.CreateFolder(destinationList, destinationFolderRelativePath);

                //Copy all of the files
                if (List.BaseType == BaseType.DocumentLibrary)
                {
                    DocumentFunctions documentFunctions = new DocumentFunctions(Context, List);
                    foreach (Microsoft.SharePoint.Client.File file in folder.Files)
                    {
                        FileInfoStruct fileInfo = documentFunctions.GetDocument(file.Name, folderPath);

                        // Each file is read back through GetDocument with its folder path and
                        // copied into the newly built relative path. The overwrite and
                        // throwException flags are passed through unchanged.
                        documentFunctions.CopyDocument(fileInfo, destinationSiteUrl, destinationListTitle, destinationFolderRelativePath, overwrite, throwException);
                    }

                    //Copy and Document Sets
                    IQueryable<ContentType> documentSetContentType = List.ContentTypes.Where(c => c.Name == Resources.label_DocumentSetContentTypeName);
                    if (documentSetContentType.Any())
                    {
                        List<RuntimeField> fieldsToRetrieve = new List<RuntimeField>();
                        // This filter matches items whose ContentTypeId equals the document set
                        // content type, so only document sets in folderPath are returned.
                        fieldsToRetrieve.Add(new RuntimeField("Content Type", "ContentTypeId", "ContentTypeId", false, false, documentSetContentType.First().Id.ToString(), ""));

                        // At most 100 document sets are copied from a single folder.
                        IEnumerable<ListItem> docSets = GetListItems(fieldsToRetrieve, folderPath, false, 100, false, null);
                        foreach (ListItem docSet in docSets)
                        {
                            DocumentSetFunctions docSetFunctions = new DocumentSetFunctions(Context, List, documentSetContentType.First());

                            // DisplayName has to be loaded before it is used as the document set
                            // name. This costs one round trip per document set.
                            Context.ClientContext.Load(docSet, ds => ds.DisplayName);
                            Context.ClientContext.ExecuteQuery();

                            docSetFunctions.CopyDocumentSet(docSet.DisplayName, folderPath, destinationSiteUrl, destinationListTitle, destinationFolderRelativePath, overwrite, throwException);                                
                        }
                    }
                }
                else
                {
                    //Copy all of the files
                    foreach (ListItem listItem in GetListItems(folderPath, 0, false))
                    {
                        // Each item is copied separately, so every item opens and disposes its own
                        // destination context when the site differs.
                        CopyListItem(listItem.Id, destinationSiteUrl, destinationListTitle, destinationFolderRelativePath);
                    }
                }

                //Go through each folder
                ListFunctions innerListFunctions = new ListFunctions(Context);
                // Subfolders are read from the source list on the current context.
                IEnumerable<Folder> subFolders = innerListFunctions.GetFolders(List, folderPath);
                foreach (Folder subFolder in subFolders)
                {
                    // The new folder's relative path is passed as the destination, so each
                    // subfolder is created beneath the folder made above. The recursion goes as
                    // deep as the source folder tree does.
                    CopyFolder(folderPath + "/" + subFolder.Name, destinationSiteUrl, destinationListTitle, destinationFolderRelativePath, overwrite, throwException);
                }

                return newFolder;
            }
            finally
            {
                if (!ReferenceEquals(destinationContext, this.Context))
                    destinationContext?.Dispose();
            }
        }

        /// <summary>
        /// This function moves an existing Folder (with files/folders within) to a new location.
        /// </summary>
        /// <param name="folderPath">This is the current path where the folder is located.</param>
        /// <param name="destinationSiteUrl">This is the site URL of the list for where the folder should be moved.</param>
        /// <param name="destinationListTitle">This is the title of the list for where the folder should be moved.</param>
        /// <param name="destinationFolderPath">This is the folder path where the folder should be moved into.</param>
        /// <param Name="overwrite"><c>True</c> to overwrite the list item if a list item with that same name exists in SharePoint; otherwise <c>false</c> to throw an error if the list item already exists in SharePoint.</param>
        /// <param Name="throwException">If <c>true</c> then an exception is returned to the developer; otherwise if <c>false</c> this prevents the exception from being returned to the developer.</param>
        /// <returns>The new folder that was moved.</returns>
        public Folder MoveFolder(string folderPath, string destinationSiteUrl, string destinationListTitle, string destinationFolderPath, bool overwrite, bool throwException)
        {
            // The copy runs first, and the source is deleted only if it returns without throwing.
            // A failed copy therefore leaves the source in place.
            Folder newFolder = CopyFolder(folderPath, destinationSiteUrl, destinationListTitle, destinationFolderPath, overwrite, throwException);

            // The folder is fetched again after the copy, because the copy issued many requests on
            // the same context.
            Folder reloadFolder = GetFolder(List, folderPath);
            Context.ClientContext.Load(reloadFolder);
            Context.ClientContext.ExecuteQuery();

            // Deleting the source folder also removes everything inside it, so the move completes
            // only after the whole tree has been copied.
            reloadFolder.DeleteObject();
            Context.ClientContext.ExecuteQuery();

            return newFolder;
        }

        /// <summary>
        /// This function gets the attachments for the list item specified from an existing SharePoint List. This function will return a maximum number of attachments as specified by the rowLimit parameter.
        /// </summary>
        /// <param name="listItemId">This ID of the List Item in SharePoint.</param>
        /// <param name="rowLimit">Maximum number of attachments that will be returned from SharePoint. Set this to '0' to return all attachments.</param>
        /// <returns>A list of attachments (in FileInfoStruct format) for the list item specified is returned to the developer.</returns>
        public FileInfoStruct[] GetAttachments(int listItemId, uint rowLimit)
        {
            return GetAttachments(listItemId, string.Empty, rowLimit);
        }

        /// <summary>
        /// Iterates over a generic Client Execution Plan Context object to return the retrieved dynamic data structure of a whole SharePoint List Item of some fashion.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The generic Client Execution Plan Context object to be parsed by this utility method.</param>
        /// <returns>A list of the SharePoint File Info Structure objects that represent the attachments pertaining to a SharePoint List Item.</returns>
        public IList<FileInfoStruct> GetAttachments(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // PlanData is read dynamically. It must provide List, with ParentWebUrl and
            // RootFolder.Name loaded, and ListItem, with Id loaded. This method writes
            // AttachmentsFolderPath, AttachmentsFolder and AttachmentFileInfoCollection back into
            // it.
            var planData = (dynamic)clientExecutionPlanContext.PlanData;
            var list = (List)planData.List;
            var listItem = (ListItem)planData.ListItem;
            // Removing a trailing '/' avoids a double slash in the path. For example, "/sites/a/"
            // plus list "Tasks" and item 7 gives "/sites/a/Lists/Tasks/Attachments/7".
            var siteUrl = list.ParentWebUrl.EndsWith("/") ? list.ParentWebUrl.TrimEnd('/') : list.ParentWebUrl;
            var serverRelativeFolderPath = $"{siteUrl}/Lists/{list.RootFolder.Name}/Attachments/{listItem.Id}";
            planData.AttachmentsFolderPath = serverRelativeFolderPath;
            var attachmentsFolder = Context.ClientContext.Web.GetFolderByServerRelativeUrl(serverRelativeFolderPath);
            planData.AttachmentsFolder = attachmentsFolder;
            var attachmentFiles = attachmentsFolder.Files;

            Context.ClientContext.Load(attachmentFiles);
            Context.ClientContext.ExecuteQuery();

            var attachmentFileInfoCollection = new List<FileInfoStruct>();
            foreach (var attachmentFile in attachmentFiles)
            {
                // Each attachment's content needs its own round trip, so the number of requests
                // grows with the number of attachments.
                var fileContentStream = attachmentFile.OpenBinaryStream();
                Context.ClientContext.ExecuteQuery();
                var fileContents = FileFunctions.GetFileContents(fileContentStream.Value);
                var attachmentFileInfo = new FileInfoStruct(attachmentFile, fileContents, listItem);
                attachmentFileInfoCollection.Add(attachmentFileInfo);
            }
            planData.AttachmentFileInfoCollection = attachmentFileInfoCollection;
            return attachmentFileInfoCollection;
        }

        /// <summary>
        /// This function gets an individual attachment for the list item from an existing SharePoint List. This function will return no attachments if the 'Allow attachments' option was disabled for this SharePoint list.
        /// </summary>
        /// <param name="listItemId">This ID of the List Item in SharePoint.</param>
        /// <param name="fileName">The name of the attachment to retrieve the information. Send in '*' to return everything.</param>
        /// <param name="rowLimit">Maximum number of attachments that will be returned from SharePoint. Set this to '0' to return all attachments.</param>
        /// <returns>An array of attachments (in FileInfoStruct format) for the list item specified is returned to the developer.</returns>
        public FileInfoStruct[] GetAttachments(int listItemId, string fileName, uint rowLimit)
        {
            // The root folder URL must be loaded before it can be used to build the attachments
            // path.
            Context.ClientContext.Load(List, l => l.RootFolder.ServerRelativeUrl);
            Context.ClientContext.ExecuteQuery();

            FileFunctions fileFunctions = new FileFunctions(this.Context, this.List);
            ListItem listItem = GetListItem(listItemId);

            // The attachments path has the form "<list root>/Attachments/<item id>". The uint row
            // limit is cast to int before it is passed on.
            return fileFunctions.GetFilesForAttachments(fileName, List.RootFolder.ServerRelativeUrl + "/Attachments/" + listItem.Id, listItem, (int)rowLimit).ToArray();
        }

        /// <summary>
        /// This function returns a collection of <c>File</c> objects that represent the attachments to a particular list item in SP.
        /// </summary>
        /// <param name="listItemId">The identifier of the list item for which to get the attachments.</param>
        /// <returns>A list of attachments</returns>
        public List<File> GetAttachmentsList(int listItemId)
        {
            ListItem listItem = GetListItem(listItemId);

            List<File> attachmentsList = new List<File>();

            // AttachmentFiles is loaded first, because it supplies the server-relative URL of each
            // file.
            Context.ClientContext.Load(listItem, li => li.AttachmentFiles);
            Context.ClientContext.ExecuteQuery();

            foreach (Attachment attachment in listItem.AttachmentFiles)
            {
                File attachmentFile = Context.ClientContext.Web.GetFileByServerRelativeUrl(attachment.ServerRelativeUrl);

                // The exception scope lets the server retry within the same request. If loading
                // the file with Author fails, the catch branch loads it without Author, so Author
                // may be unloaded on the returned files.
                ExceptionHandlingScope eScope = new ExceptionHandlingScope(Context.ClientContext);

                using (eScope.StartScope())
                {
                    using (eScope.StartTry())
                    {
                        Context.ClientContext.Load(attachmentFile, f => f.Author, f => f.Name, f => f.ServerRelativeUrl, f => f.TimeCreated);
                    }
                    using (eScope.StartCatch())
                    {
                        Context.ClientContext.Load(attachmentFile, f => f.Name, f => f.ServerRelativeUrl, f => f.TimeCreated);
                    }
                    using (eScope.StartFinally()) { }
                }

                // One round trip is made per attachment.
                Context.ClientContext.ExecuteQuery();

                attachmentsList.Add(attachmentFile);
            }

            return attachmentsList;
        }

        /// <summary>
        /// This function gets an individual attachment for the list item from an existing SharePoint List. This function will return no attachments if the 'Allow attachments' option was disabled for this SharePoint list.
        /// </summary>
        /// <param name="listItemId">This ID of the List Item in SharePoint.</param>
        /// <param name="fileName">The name of the attachment to retrieve the information. Send in '*' to return top 100 attachments.</param>
        /// <returns>The attachment (in FileInfoStruct format) for the list item specified is returned to the developer.</returns>
        public FileInfoStruct GetAttachment(int listItemId, string fileName)
        {
            Context.ClientContext.Load(List, l => l.RootFolder.ServerRelativeUrl);
            Context.ClientContext.ExecuteQuery();

            FileFunctions fileFunctions = new FileFunctions(this.Context, this.List);
            ListItem listItem = GetListItem(listItemId);

            // An attachment is looked up by name under "<list root>/Attachments/<item id>".
            return fileFunctions.GetFileForAttachment(List.RootFolder.ServerRelativeUrl + "/Attachments/" + listItem.Id, listItem, fileName);
        }

        /// <summary>
        /// This function adds an attachment (byte stream) to an existing SharePoint List Item in a SharePoint List.
        /// </summary>
        /// <param name="listItemId">The ListItemID of where the file should be attached.</param>
        /// <param name="fileName">This is the filename of the attachment.</param>
        /// <param name="fileContents">The file contents to be added into SharePoint.</param>
        /// <returns>The attachments added to the SharePoint list</returns>
        public File AddAttachment(int listItemId, string fileName, byte[] fileContents)
        {
            FileFunctions fileFunctions = new FileFunctions(this.Context, this.List);
            return fileFunctions.UploadAttachment(listItemId, fileName, fileContents);
        }

        /// <summary>
        /// This function adds an attachment (base64 encoded string) to an existing SharePoint List Item in a SharePoint List.
        /// </summary>
        /// <param name="listItemId">The ListItemID of where the file should be attached.</param>
        /// <param name="fileName">This is the filename of the attachment.</param>
        /// <param name="fileContents">The file contents as a base64 encoded string to be added into SharePoint.</param>
        /// <returns>The attachments added to the SharePoint list</returns>
        public File AddAttachment(int listItemId, string fileName, string fileContents)
        {
            // Convert.FromBase64String throws a FormatException if the string is not valid base64.
            // In that case nothing is uploaded.
            return AddAttachment(listItemId, fileName, Convert.FromBase64String(fileContents));
        }

        /// <summary>
        /// This function deletes an attachment with a specific name to an existing SharePoint List Item in a SharePoint List.
        /// </summary>
        /// <param name="listItemId">The ListItemID of where the file should be attached.</param>
        /// <param name="fileName">This is the filename of the attachment.</param>
        public void DeleteAttachment(int listItemId, string fileName)
        {
            string listUrl = UrlFunctions.GetFormattedRelativeUrl(List.RootFolder.ServerRelativeUrl, true, true);
            const string AttachmentsFolderName = "Attachments";
            // Invariant culture keeps the item id formatted as plain digits. For example, item 12
            // and "a.txt" give "<listUrl>Attachments/12/a.txt".
            var itemAttachmentFolderName = $"{AttachmentsFolderName}/{listItemId.ToString(CultureInfo.InvariantCulture)}";
            string itemAttachmentsFolderUrl = $"{listUrl}{itemAttachmentFolderName}/{fileName}";
            // Deleting a name that does not exist fails at ExecuteQuery, not here.
            Context.ClientContext.Web.GetFileByServerRelativeUrl(itemAttachmentsFolderUrl).DeleteObject();
            Context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// Deletes all the attachments from a specific list item.
        /// </summary>
        /// <param name="listItemId">The identifier for the list item.</param>
        public void DeleteAllAttachments(int listItemId)
        {
            string listUrl = "/Attachments/" + listItemId;
            // The attachment folder is addressed relative to the list as "/Attachments/<id>".
            Folder attachmnetFolder = GetFolder(List, listUrl);
            Context.ClientContext.Load(attachmnetFolder, f => f.Files);
            Context.ClientContext.ExecuteQuery();

            // Files are deleted from the last index down, so indices that have not been visited
            // yet stay valid while deletions are queued.
            for (int i = attachmnetFolder.Files.Count - 1; i >= 0; i--)
            {
                attachmnetFolder.Files[i].DeleteObject();
            }

            // All the queued deletions are sent in one request. If there are no files, this call
            // does nothing.
            Context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// This function will return all the file versions associated with a list item.
        /// </summary>
        /// <param name="listItemId">This is the ID of the list item.</param>
        /// <returns>Returns a file version collection object.</returns>
        public FileVersionCollection GetVersions(int listItemId)
        {
            // Only items that have a backing file, such as items in document libraries, have a
            // File whose versions can be read.
            var itemFile = GetListItem(listItemId).File;

            Context.ClientContext.Load
                (
                    itemFile
                );

            // The file must be loaded before GetVersions can query its version collection.
            Context.ClientContext.ExecuteQuery();

            return GetVersions(itemFile);
        }

        #endregion Operations
    

        #region Copy plan steps

        /// <summary>
        /// The plan step that copies the plan's ListItem of its List to the ForeignList of the
        /// ForeignContext, into the plan's Folder; a move (IsMoveOperation) then deletes the source.
        /// </summary>
        public ListItem CopyListItem(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            return CopyListItem(clientExecutionPlanContext.Context, (List)planData.List, (ListItem)planData.ListItem,
                (Context)planData.ForeignContext, (List)planData.ForeignList, PlanFolder(clientExecutionPlanContext), IsMove(clientExecutionPlanContext));
        }

        /// <summary>
        /// The plan step that copies the ForeignListItem of the ForeignList on the ForeignContext
        /// into the plan's List, in its Folder; a move (IsMoveOperation) then deletes the source.
        /// </summary>
        public ListItem CopyListItemFrom(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            return CopyListItem((Context)planData.ForeignContext, (List)planData.ForeignList, (ListItem)planData.ForeignListItem,
                clientExecutionPlanContext.Context, (List)planData.List, PlanFolder(clientExecutionPlanContext), IsMove(clientExecutionPlanContext));
        }

        /// <summary>
        /// The plan step for the items in the plan's document set (FolderServerRelativeUrl), all
        /// levels down; the folders themselves are left out.
        /// </summary>
        public IList<ListItem> GetListItemsForDocumentSet(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            return GetListItems(clientExecutionPlanContext).Where(item => item.FileSystemObjectType != FileSystemObjectType.Folder).ToList();
        }

        private static string PlanFolder(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            return clientExecutionPlanContext.PropertyExistsInPlanData("Folder") ? (string)clientExecutionPlanContext.PlanData.Folder : null;
        }

        private static bool IsMove(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            return clientExecutionPlanContext.PropertyExistsInPlanData("IsMoveOperation") && (bool)clientExecutionPlanContext.PlanData.IsMoveOperation;
        }

        private static ListItem CopyListItem(Context sourceContext, List sourceList, ListItem sourceListItem, Context destinationContext, List destinationList, string destinationFolderPath, bool move)
        {
            destinationContext.ClientContext.Load(destinationList.Fields);
            destinationContext.ClientContext.ExecuteQuery();

            var source = new ListItemFunctions(sourceContext, sourceList);
            var destination = new ListItemFunctions(destinationContext, destinationList);

            // As CopyListItem by id does: the fields the destination has, then the attachments.
            List<RuntimeField> fieldsToSet = source.AddFieldsToRecreate(sourceListItem, destinationList.Fields);
            ListItem destinationListItem = destination.CreateListItem(sourceListItem.ContentType, destinationFolderPath, fieldsToSet.ToArray());

            foreach (FileInfoStruct attachment in source.GetAttachments(sourceListItem.Id, 0))
            {
                destination.AddAttachment(destinationListItem.Id, attachment.File.Name, attachment.FileContents);
            }

            if (move)
            {
                sourceListItem.DeleteObject();
                sourceContext.ClientContext.ExecuteQuery();
            }

            return destinationListItem;
        }

        #endregion
    }
}
