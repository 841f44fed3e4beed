using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.IO;
using Microsoft.SharePoint.Client;

namespace SourceCode.SharePoint.Client
{
    /// <summary>
    /// Item operations on one list, optionally scoped to a content type that narrows GetListItems
    /// to items of that type.
    /// </summary>
    public class ListItemFunctions : ListItemBaseFunctions
    {
        internal ContentType _contentType = null;

        public ListItemFunctions(Context context, List list)
            : base(context, list)
        {
        }

        public ListItemFunctions(Context context, List list, ContentType contentType)
            : base(context, list)
        {
            _contentType = contentType;
        }

        public ListItemFunctions(Context context, string listTitle)
            : base(context, listTitle)
        {
        }

        public ListItemFunctions(Context context, string listTitle, string contentTypeNameOrId)
            : base(context, listTitle)
        {
            ContentTypeFunctions crap = new ContentTypeFunctions(this.Context);

            _contentType = crap.GetContentTypeByNameOrId(contentTypeNameOrId);
        }

        /// <summary>
        /// Create a new list item with the given set of fields.
        /// </summary>
        /// <param name="contentTypeNameOrId">Content Type name or Id of the list item to create.</param>
        /// <param name="folder">Folder in which the list item will be created. (Optional)</param>
        /// <param name="fields">Fields to set on the new item.</param>
        /// <returns>New list item object.</returns>
        public ListItem CreateListItem(string contentTypeNameOrId, string folder, RuntimeField[] fields)
        {
            if (List == null)
                throw new Exception(Resources.error_ListNotLoaded);

            // An empty content type name or id creates the item with the list's default content
            // type rather than looking one up.
            if (string.IsNullOrEmpty(contentTypeNameOrId))
                return this.CreateListItem((ContentType)null, folder, fields);

            return this.CreateListItem(getContentType(this.List, contentTypeNameOrId), folder, fields);
        }

        /// <summary>
        /// Create a new list item with the given set of fields.
        /// </summary>
        /// <param name="contentType">ContentType of the list item to create.</param>
        /// <param name="folder">Folder in which the list item will be created. (Optional)</param>
        /// <param name="fields">Fields to set on the new item.</param>
        /// <returns>New list item object.</returns>
        public ListItem CreateListItem(ContentType contentType, string folder, RuntimeField[] fields)
        {
            if (List == null)
                throw new Exception(Resources.error_ListNotLoaded);

            ListItemCreationInformation itemCreateInfo = new ListItemCreationInformation();

            ListItem newItem = null;

            if (!string.IsNullOrEmpty(folder)) {
                // The folder path is appended to the list root folder, so a folder "Sub/Inner" on
                // a list rooted at "/Lists/Tasks" yields a path under "/Lists/Tasks/".
                itemCreateInfo.FolderUrl = UrlFunctions.GetFormattedRelativeUrl(List.RootFolder.ServerRelativeUrl, true) +
                                           UrlFunctions.GetFormattedRelativeUrl(folder, true, false);
            }

            // Content type ids beginning with 0x0120 belong to the folder family, so the item is
            // created as a folder named by the LinkFilename field instead of having metadata
            // written to it.
            if (contentType != null && contentType.Id.ToString().StartsWith("0x0120")) {
                // We are creating a folder here
                itemCreateInfo.LeafName = fields.Where(rtf => rtf.InternalName.Equals("LinkFilename")).First().Value.ToString();
                itemCreateInfo.UnderlyingObjectType = FileSystemObjectType.Folder;
                newItem = List.AddItem(itemCreateInfo);
            }
            else {
                newItem = List.AddItem(itemCreateInfo);
                updateMetadataFields(newItem, contentType, fields);
            }

            // Nothing reaches the server until ExecuteQuery runs, so Update must be queued before
            // it for the new fields or folder to be saved.
            newItem.Update();
            Context.ClientContext.ExecuteQuery();

            return newItem;
        }

        /// <summary>
        /// Get a list item by its Id.
        /// </summary>
        /// <param name="listItemId">Id of the list item.</param>
        /// <returns>List Item</returns>
        public ListItem GetListItem(int listItemId)
        {
            return getListItem(listItemId);
        }

        /// <summary>
        /// Get a list item by the given set of fields.
        /// </summary>
        /// <param name="searchFields"></param>
        /// <returns>A list item which matches the search criteria.</returns>
        public ListItem GetListItem(RuntimeField[] searchFields)
        {
            return getListItem(searchFields, "");
        }

        /// <summary>
        /// Execute a CAML Query and get matching list items.
        /// </summary>
        /// <param name="query">CAML Query Object</param>
        /// <returns>Collection of list items which match the search criteria.</returns>
        public ListItem GetListItem(CamlQuery query)
        {
            return getListItem(query);
        }

        /// <summary>
        /// Update an existing list item with the given set of fields.
        /// </summary>
        /// <param name="listItemId">Id of the list item to update.</param>
        /// <param name="contentTypeNameOrId">Content Type name or Id of the list item to update. (Optional)</param>
        /// <param name="metadataFields">Fields to set on the list item.</param>
        /// <returns>Updated list item object.</returns>
        public ListItem UpdateListItem(int listItemId, string contentTypeNameOrId, RuntimeField[] metadataFields)
        {
            // The content type stays null when none is named, and that null is passed on to the
            // metadata update.
            ContentType contentType = null;
            if (!string.IsNullOrEmpty(contentTypeNameOrId))
            {
                contentType = getContentType(this.List, contentTypeNameOrId);
            }

            return UpdateListItem(listItemId, contentType, metadataFields);
        }

        /// <summary>
        /// Update an existing list item with the given set of fields.
        /// </summary>
        /// <param name="listItemId">Id of the list item to update.</param>
        /// <param name="contentType">ContentType of the list item to update. (Optional)</param>
        /// <param name="metadataFields">Fields to set on the list item.</param>
        /// <returns>Updated list item object.</returns>
        public ListItem UpdateListItem(int listItemId, ContentType contentType, RuntimeField[] metadataFields)
        {


            ListItem updateItem = getListItem(listItemId);
            // A missing id is turned into an error that names the id, so the caller sees which
            // item was not found.
            if (updateItem == null)
                throw new Exception(string.Format(Resources.error_ItemWithIdNotFound, listItemId));

            updateMetadataFields(updateItem, contentType, metadataFields);
            updateItem.Update();
            Context.ClientContext.ExecuteQuery();

            return updateItem;
        }

        /// <summary>
        /// Delete an existing ListItem.
        /// </summary>
        /// <param name="listItemId">Id of the list item to delete.</param>
        public void DeleteListItem(int listItemId)
        {
            ListItem deleteItem = this.GetListItem(listItemId);
            if (deleteItem == null)
                throw new Exception(string.Format(Resources.error_ItemWithIdNotFound, listItemId));

            // The delete is only queued here and is sent by the following ExecuteQuery.
            deleteItem.DeleteObject();
            Context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// List all the list items in a list. List's root folder is default folder if no 'folder' path name is provided.
        /// </summary>
        /// <param name="folder">Folder in which to search the list items. (Optional)</param>
        /// <param name="rowlimit">Max number of items to retrieve. Zero indicates unlimited.</param>
        /// <param name="recursiveAll">Should all nested subfolders be queried as well</param>
        /// <returns>Collection of list items.</returns>
        public ListItem[] GetListItems(string folder, uint rowlimit, bool recursiveAll)
        {
            // Without a scoping content type the query is limited to file items; with one, the
            // content type decides which items match.
            if (this._contentType == null)
                return this.getListItems(null, folder, false, rowlimit, FileSystemObjectType.File, recursiveAll);

            return this.getListItems(this._contentType, null, folder, false, rowlimit, recursiveAll);
        }

        /// <summary>
        /// List all the list items in a list. List's root folder is default folder if no 'folder' path name is provided.
        /// </summary>
        /// <param name="fields">List of fields containing query parameters</param>
        /// <param name="folder">Folder in which to search the list items. (Optional)</param>
        /// <param name="rowlimit">Max number of items to retrieve. Zero indicates unlimited.</param>
        /// <param name="recursiveAll">Should all nested subfolders be queried as well</param>
        /// <returns>Collection of list items.</returns>
        public ListItem[] GetListItems(RuntimeField[] fields, string folder, uint rowlimit, bool recursiveAll)
        {
            if (this._contentType == null)
                return this.getListItems(fields, folder, false, rowlimit, FileSystemObjectType.File, recursiveAll);

            return this.getListItems(this._contentType, fields, folder, false, rowlimit, recursiveAll);
        }

        /// <summary>
        /// Execute a CAML Query and get matching list items.
        /// </summary>
        /// <param name="query">CAML Query Object</param>
        /// <returns>Collection of list items which match the search criteria.</returns>
        public ListItem[] GetListItems(CamlQuery query)
        {
            // The list fields are loaded before the query runs, so the field values on the
            // returned items can be read.
            this.Context.ClientContext.Load(this.List, l => l.Fields);
            this.Context.ClientContext.ExecuteQuery();

            ListItemCollection itemCollection = this.List.GetItems(query);

            this.Context.ClientContext.Load(itemCollection);
            this.Context.ClientContext.ExecuteQuery();

            // ToArray runs only after ExecuteQuery, because the collection holds nothing until
            // then.
            return itemCollection.ToArray();
        }

        /// <summary>
        /// Approve/Reject/Cancel a list item.
        /// </summary>
        /// <param name="listItemId">Item Id</param>
        /// <param name="approverComments">Reviewer's Comments</param>
        /// <param name="type">Whether to Approve/Reject/Cancel the approval request for a list Item.</param>
        /// <returns>Approved ListItem object.</returns>
        public ListItem ApproveContent(int listItemId, string approverComments, ContentApprovalTypes type)
        {
            ListItem item = this.GetListItem(listItemId);
            approveContent(item, approverComments, type);
            return item;
        }

        /// <summary>
        /// Copy a list item to a destination list (on the same site) and destination folder(optional).
        /// </summary>
        /// <param name="listItemId">Id of the list item to be copied.</param>
        /// <param name="destinationListTitle">Title of the destination list.</param>
        /// <param name="destinationFolderPath">Optional destination folder path. Could be null or empty.</param>
        /// <returns>Copied ListItem object.</returns>
        public ListItem CopyListItem(int listItemId, string destinationListTitle, string destinationFolderPath)
        {

            ListFunctions lsFuncs = new ListFunctions(this.Context);

            // The source item is read from this list, and its fields are mapped onto the fields
            // that exist in the destination list.
            ListItem li = this.getListItem(listItemId);
            
            //Query for list and then query the fields on the destination list
            List destinationList = lsFuncs.GetListByTitle(destinationListTitle);
            FieldCollection destinationListFields = destinationList.Fields;

            // The destination fields must be loaded before mapping, since addFieldsToRecreate
            // compares them with the source item.
            this.Context.ClientContext.Load(destinationListFields);
            this.Context.ClientContext.ExecuteQuery();

            List<RuntimeField> fieldsToCreate = this.addFieldsToRecreate(li, destinationListFields);
            
            //Create the copied list item in the destination list.
            ListItemFunctions destinationListItemFuncs = new ListItemFunctions(this.Context, destinationList);
            // The copy keeps the source content type, so a folder item is created again as a
            // folder in the destination.
            return destinationListItemFuncs.CreateListItem(li.ContentType, destinationFolderPath, fieldsToCreate.ToArray());

        }

        /// <summary>
        /// Copies a list item across sites.
        /// </summary>
        /// <param name="listItemId">Id of the list item to be copied.</param>
        /// <param name="destinationSiteUrl">Destination site URL.</param>
        /// <param name="destinationListTitle">Title of the destination list.</param>
        /// <param name="destinationFolderPath">Optional destination folder path. Could be null.</param>
        /// <returns>Copied ListItem object.</returns>
        public ListItem CopyListItem(int listItemId, string destinationSiteUrl, string destinationListTitle, string destinationFolderPath)
        {
            ListItem listItemToCopy = this.getListItem(listItemId);

            List destinationList = null; 
            FieldCollection destinationListFields = null;

            // The destination context is disposed when this block ends, so the returned item
            // belongs to a context that is already closed.
            using (Context destinationContext = new Context(destinationSiteUrl, this.Context))
            {
                //Load the managed client on the destination site
                ListFunctions destinationListFuncs = new ListFunctions(destinationContext);

                //Query for list and then query the fields on the destination list
                destinationList = destinationListFuncs.GetListByTitle(destinationListTitle);
                destinationListFields = destinationList.Fields;
                destinationContext.ClientContext.Load(destinationListFields);
                destinationContext.ClientContext.ExecuteQuery();

                List<RuntimeField> fieldsToCreate = this.addFieldsToRecreate(listItemToCopy, destinationListFields);
                
                //Create the copied list item in the destination list.
                ListItemFunctions destinationListItemFuncs = new ListItemFunctions(destinationContext, destinationList);
                return destinationListItemFuncs.CreateListItem(listItemToCopy.ContentType, destinationFolderPath, fieldsToCreate.ToArray());
            }
        }

        /// <summary>
        /// Move a list item to a destination list (on the same site) and destination folder(optional).
        /// </summary>
        /// <param name="listItemId">Id of the list item to be copied.</param>
        /// <param name="destinationListTitle">Title of the destination list.</param>
        /// <param name="destinationFolderPath">Optional destination folder path. Could be null or empty.</param>
        /// <returns>Moved ListItem object.</returns>
        public ListItem MoveListItem(int listItemId, string destinationListTitle, string destinationFolderPath)
        {
            // Copy runs before delete, so if the copy throws, the original item is left in place.
            ListItem copiedItem = this.CopyListItem(listItemId, destinationListTitle, destinationFolderPath);
            
            // Delete the original list item
            this.DeleteListItem(listItemId);

            return copiedItem;
        }

        /// <summary>
        /// Moves a list item across sites.
        /// </summary>
        /// <param name="listItemId">Id of the list item to be copied.</param>
        /// <param name="destinationSiteUrl">Destination site URL.</param>
        /// <param name="destinationListTitle">Title of the destination list.</param>
        /// <param name="destinationFolderPath">Optional destination folder path. Could be null or empty.</param>
        /// <returns>Moved ListItem object.</returns>
        public ListItem MoveListItem(int listItemId, string destinationSiteUrl, string destinationListTitle, string destinationFolderPath)
        {
            ListItem copiedItem = this.CopyListItem(listItemId, destinationSiteUrl, destinationListTitle, destinationFolderPath);

            // Delete the original list item
            this.DeleteListItem(listItemId);

            return copiedItem;
        }

        /// <summary>
        /// Get all attachments of a list item.
        /// </summary>
        /// <param name="listItemId">List item Id.</param>
        /// <param name="rowlimit">Max number of items to retrieve. Zero indicates unlimited.</param>
        /// <returns>Array of attachments</returns>
        public FileInfoStruct[] GetAttachments(int listItemId, uint rowlimit)
        {
            // The root folder URL is loaded first because the attachment folder path is built from
            // it.
            this.Context.ClientContext.Load(this.List, l => l.RootFolder.ServerRelativeUrl);
            this.Context.ClientContext.ExecuteQuery();
            FileFunctions fileFunc = new FileFunctions(this.Context, this.List);

            ListItem parentItem = this.getListItem(listItemId);


            // Attachments live under <list root>/Attachments/<item id>; for example root
            // "/Lists/Tasks" and item 7 give "/Lists/Tasks/Attachments/7".
            return fileFunc.getFilesForAttachments(this.List.RootFolder.ServerRelativeUrl + @"/Attachments/" + parentItem.Id,
                                            parentItem, (int)rowlimit).ToArray();

        }

        /// <summary>
        /// Get specific attachment of a list item.
        /// </summary>
        /// <param name="listItemId">List item Id.</param>
        /// <param name="fileName">Name of the attachment.</param>
        /// <returns>Attachment.</returns>
        public FileInfoStruct GetAttachment(int listItemId, string fileName)
        {
            this.Context.ClientContext.Load(this.List, l => l.RootFolder.ServerRelativeUrl);
            this.Context.ClientContext.ExecuteQuery();
            FileFunctions fileFunc = new FileFunctions(this.Context, this.List);

            ListItem parentItem = this.getListItem(listItemId);

            return fileFunc.getFileForAttachment(this.List.RootFolder.ServerRelativeUrl + @"/Attachments/" + parentItem.Id,
                                                    parentItem, fileName);
        }

        /// <summary>
        /// Add an attachment to a list item.
        /// </summary>
        /// <param name="listItemId">Id of the list item.</param>
        /// <param name="fileName">Name of the attachment file.</param>
        /// <param name="fileContents">Contents of the attachment file.</param>
        /// <param name="overwrite">True to overwrite, false otherwise.</param>
        /// <returns>Attachment just added.</returns>
        public Microsoft.SharePoint.Client.File AddAttachment(int listItemId, string fileName, byte[] fileContents, bool overwrite)
        {
            FileFunctions fileFunc = new FileFunctions(this.Context, this.List);

            // The upload call takes no overwrite flag, so an existing attachment of that name is
            // deleted first when overwriting.
            if (overwrite)
            {
                Microsoft.SharePoint.Client.File existing = this.Context.ClientContext.Web.GetFileByServerRelativeUrl(AttachmentPath(listItemId, fileName));
                this.Context.ClientContext.Load(existing, f => f.Exists);
                this.Context.ClientContext.ExecuteQuery();
                if (existing.Exists)
                    this.DeleteAttachment(listItemId, fileName);
            }
            return fileFunc.uploadAttachment(listItemId, fileName, fileContents);
        }

        /// <summary>
        /// Add an attachment to a list item.
        /// </summary>
        /// <param name="listItemId">Id of the list item.</param>
        /// <param name="fileName">Name of the attachment file.</param>
        /// <param name="fileContents">Contents of the attachment file.</param>
        /// <param name="overwrite">True to overwrite, false otherwise.</param>
        /// <returns>Attachment just added.</returns>
        public Microsoft.SharePoint.Client.File AddAttachment(int listItemId, string fileName, string fileContents, bool overwrite)
        {
            // The string form must be Base64; Convert.FromBase64String throws FormatException on
            // any other text.
            return this.AddAttachment(listItemId, fileName, Convert.FromBase64String(fileContents), overwrite);
        }

        /// <summary>
        /// Delete an attachment of a list item.
        /// </summary>
        /// <param name="listItemId">Id of the list item.</param>
        /// <param name="fileName">Attachment file name.</param>
        public void DeleteAttachment(int listItemId, string fileName)
        {
            string filePath = AttachmentPath(listItemId, fileName);

            this.Context.ClientContext.Web.GetFileByServerRelativeUrl(filePath).DeleteObject();
            this.Context.ClientContext.ExecuteQuery();

        }

        private string AttachmentPath(int listItemId, string fileName)
        {
            // The file path is <root>/Attachments/<id>/<fileName>, and it relies on the list root
            // folder URL having been loaded already.
            return UrlFunctions.GetFormattedRelativeUrl(this.List.RootFolder.ServerRelativeUrl, true, true) + "Attachments/" + listItemId + "/" + fileName;
        }

        /// <summary>
        /// Delete all attachments for a list item.
        /// </summary>
        /// <param name="listItemId">Id of the list item.</param>
        public void DeleteAllAttachments(int listItemId)
        {
            string pathToFolder = "/Attachments/" + listItemId;
            Microsoft.SharePoint.Client.Folder folder = this.getFolder(this.List, pathToFolder);

            this.Context.ClientContext.Load(folder, f => f.Files);
            this.Context.ClientContext.ExecuteQuery();
            // Files are deleted from the last to the first, and every delete is sent in a single
            // ExecuteQuery.
            for (int fileCtr = folder.Files.Count - 1; fileCtr >= 0; fileCtr--)
            {
                folder.Files[fileCtr].DeleteObject();
            }
            this.Context.ClientContext.ExecuteQuery();
        }

        public FileVersionCollection GetVersions(int listItemId)
        {
            // Only items that have a file behind them, as in document libraries, carry versions.
            Microsoft.SharePoint.Client.File file = this.GetListItem(listItemId).File;

            this.Context.ClientContext.Load(file);
            this.Context.ClientContext.ExecuteQuery();

            return this.getVersions(file);;
        }
    }
}
