/*
 * Performs document-library work through the SharePoint client object model: reading file bytes,
 * uploading, editing metadata, approval, check-in and check-out, publishing, renaming, deleting,
 * copying and moving between sites, version lookups, uploading page and script files, item
 * permissions and saving a file to local disk. Most operations have two forms. Direct overloads
 * find the item by id or by name and folder, then delegate to an overload that takes a File.
 * Execution-plan overloads read inputs from a dynamic PlanData bag filled by earlier actions, and
 * some write results back into it. Work is queued on a ClientContext and sent by ExecuteQuery,
 * which some plan actions call only when IsTerminal is set.
 */
namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    #region Using directives.

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;

    using Microsoft.SharePoint.Client;

    using SourceCode.SharePoint15.Client.CSOMFunctions.Bases;
    using SourceCode.SharePoint15.Client.Properties;
    using SourceCode.SharePoint15.Client.Shared;

    using File = Microsoft.SharePoint.Client.File;
    #endregion

    /// <summary>
    /// Document operations built on ListItemBaseFunctions. Most instance methods use the inherited
    /// Context and List for lookups and round trips. Static helpers and the metadata writer run on
    /// the File's own context instead, so they also work on files from another site.
    /// </summary>
    public class DocumentFunctions : ListItemBaseFunctions
    {
        #region Constructors.

        public DocumentFunctions()
        {
        }

        /// <summary>
        /// Binds the functions to a list object that is already resolved; the base class stores it
        /// together with the context.
        /// </summary>
        public DocumentFunctions(Context context, List list)
            : base(context, list)
        {
        }

        /// <summary>
        /// Binds the functions to a list given by title; the base class resolves the title.
        /// </summary>
        public DocumentFunctions(Context context, string listTitle)
            : base(context, listTitle)
        {
        }

        #endregion

        #region (Source Out) Actions.

        #region Get Document.

        #region Non-ExecutionPlan Version.

        /// <summary>
        /// Uses returnNullIfNotExists = false, so what happens on a missing item is decided by
        /// GetListItem's strict path, not by this class.
        /// </summary>
        public FileInfoStruct GetDocument(int itemId)
        {
            return GetDocument(itemId, false);
        }

        /// <summary>
        /// When returnNullIfNotExists is true and no item is found, returns an empty FileInfoStruct
        /// whose File the callers test for null; DeleteDocument relies on this to honour its
        /// ignoreMissingDocument flag.
        /// </summary>
        public FileInfoStruct GetDocument(int itemId, bool returnNullIfNotExists)
        {
            ListItem listItem = GetListItem(itemId, returnNullIfNotExists);

            if (listItem == null)
                return new FileInfoStruct();

            FileInfoStruct fileInfoStruct = GetDocument(listItem);
            // The id path overwrites ListItem with the item it queried, so ApproveContent and the
            // permission methods can use docInfo.ListItem after an id lookup; the name and folder
            // overload below keeps whatever the FileInfoStruct constructor set.
            fileInfoStruct.ListItem = listItem;

            return fileInfoStruct;
        }

        public FileInfoStruct GetDocument(string fileName, string folderPath)
        {
            return GetDocument(fileName, folderPath, false);
        }

        public FileInfoStruct GetDocument(string fileName, string folderPath, bool returnNullIfNotExists)
        {
            // Same contract as the id overload: a missing document yields an empty FileInfoStruct
            // only when returnNullIfNotExists is true.
            ListItem listItem = GetListItem(fileName, folderPath, false, returnNullIfNotExists);

            if (listItem == null)
                return new FileInfoStruct();

            return GetDocument(listItem);
        }

        #endregion

        #region ExecutionPlan Version.

        /// <remarks>
        /// PreviousAction: GetDocumentItem;
        /// </remarks>
        public FileInfoStruct GetDocument(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // PlanData is dynamic, so these assignments are bound at run time; a missing or
            // wrongly typed ListItem fails here with a binder error rather than at compile time.
            dynamic planData = clientExecutionPlanContext.PlanData;
            ListItem listItem = planData.ListItem;

            // The cast requires the concrete ClientExecutionPlanContext; any other
            // IClientExecutionPlanContext implementation makes this line throw
            // InvalidCastException.
            if (((ClientExecutionPlanContext)clientExecutionPlanContext).PropertyExistsInPlanData("List"))
            {
                // Setting the base type manually because it will be lost in planData.
                List tempList = planData.List;
                // The value is copied onto planData so that BaseType can still be read from
                // planData by later plan steps.
                planData.BaseType = tempList.BaseType;
            }

            if (listItem == null)
                return new FileInfoStruct();

            // OpenBinaryStream is only queued here; the ExecuteQuery on the next lines fetches the
            // stream in one round trip. The content-type check below runs after that request, so a
            // document set is rejected only once the stream has been requested.
            File file = listItem.File;
            ClientResult<Stream> stream = file.OpenBinaryStream();
            clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

            // Items whose content type id starts with this prefix are refused with the
            // document-set error instead of being downloaded.
            if (listItem.ContentType.Id.ToString().StartsWith("0x0120D520"))
                throw new NotSupportedException(Resources.error_ItemIsDocumentSet);

            // Turns the server stream into a byte array, so the FileInfoStruct holds the complete
            // contents in memory.
            byte[] fileContents = FileFunctions.GetFileContents(stream.Value);

            FileInfoStruct fileInfoStruct = new FileInfoStruct(file, fileContents, file.ListItemAllFields);
            // Stored in planData so that follow-up actions can read planData.FileInfoStruct:
            // ApproveContent, CheckInDocument, CheckOutDocument, PublishDocument, RenameDocument,
            // DiscardDocumentCheckOut and SaveDocument.
            planData.FileInfoStruct = fileInfoStruct;

            return fileInfoStruct;
        }

        /// <summary>
        /// Downloads a list item's file as bytes. A null item gives an empty FileInfoStruct, and a
        /// document set throws before any download starts.
        /// </summary>
        public FileInfoStruct GetDocument(ListItem listItem)
        {
            if (listItem == null)
                return new FileInfoStruct();

            if (listItem.ContentType.Id.ToString().StartsWith("0x0120D520"))
                throw new NotSupportedException(Resources.error_ItemIsDocumentSet);

            File file = listItem.File;

            byte[] contents;
            // Picks the download method by server major version. For example, version 15 takes
            // OpenBinaryStream with one ExecuteQuery, while version 14 or lower falls back to
            // File.OpenBinaryDirect, which needs file.ServerRelativeUrl to be available on the
            // File object.
            if (Context.ClientContext.ServerVersion.Major > 14)
            {
                ClientResult<Stream> stream = file.OpenBinaryStream();
                Context.ClientContext.ExecuteQuery();
                contents = FileFunctions.GetFileContents(stream.Value);
            }
            else
            {
                // The using block disposes the FileInformation, and with it the HTTP stream, once
                // the bytes have been read.
                using (FileInformation fileInfo = File.OpenBinaryDirect(Context.ClientContext, file.ServerRelativeUrl))
                    contents = FileFunctions.GetFileContents(fileInfo.Stream);
            }

            return new FileInfoStruct(file, contents, file.ListItemAllFields);
        }

        #endregion

        #region Items Version.

        /// <summary>
        /// Returns only the list item, without downloading file contents; the version lookups use
        /// this lighter path.
        /// </summary>
        public ListItem GetDocumentItem(int itemId)
        {
            return GetListItem(itemId);
        }

        public ListItem GetDocumentItem(string fileName, string folderPath)
        {
            // Same name and folder lookup as GetDocument, but returns the bare ListItem and skips
            // the download.
            return GetListItem(fileName, folderPath, false);
        }

        #endregion

        #region Metadata Version.

        /// <summary>
        /// Performs the same lookup as GetDocumentItem(int): the metadata comes back on the
        /// ListItem and no file bytes are read.
        /// </summary>
        public ListItem GetDocumentMetadata(int itemId)
        {
            return GetListItem(itemId);
        }

        public ListItem GetDocumentMetadata(string fileName, string folder)
        {
            return GetListItem(fileName, folder, false);
        }

        #endregion

        #endregion

        #region Get Documents.

        #region Non-ExecutionPlan Version.

        /// <summary>
        /// An empty field array means the query adds no field conditions of its own.
        /// </summary>
        public FileInfoStruct[] GetDocuments(string folderPath, uint rowLimit, bool recursiveAll)
        {
            return GetDocuments(new RuntimeField[0], folderPath, rowLimit, recursiveAll);
        }

        public FileInfoStruct[] GetDocuments(IList<RuntimeField> fields, string folder, uint rowLimit, bool recursiveAll)
        {
            // Passes the row limit, folder, recursion flag and this instance's Filter to
            // CamlQueryFunctions.CreateCamlQuery with an Eq comparison. GetDocuments(CamlQuery)
            // then runs the resulting query.
            CamlQuery camlQuery = CamlQueryFunctions.CreateCamlQuery(rowLimit, fields, "Eq", this.List, folder, recursiveAll, this.Filter, null, new string[0], null);
            return this.GetDocuments(camlQuery);
        }

        #endregion

        #region ExecutionPlan Version.

        /// <remarks>
        /// PreviousAction: GetDocumentItems;
        /// </remarks>
        public IList<FileInfoStruct> GetDocuments(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // Expects planData.ListItems to be set by an earlier GetDocumentItems action.
            dynamic planData = clientExecutionPlanContext.PlanData;

            ListItemCollection listItems = planData.ListItems;
            var fileInfos = from listItem in listItems
                            select FileFunctions.GetFile(listItem, clientExecutionPlanContext.Context);

            // The LINQ projection is lazy, so ToList is the point where FileFunctions.GetFile
            // runs, once per item and in collection order.
            return fileInfos.ToList();
        }

        #endregion

        #endregion

        #region Upload Document.

        #region Non-ExecutionPlan Version.

        /// <summary>
        /// Takes the list's first content type, so a plain upload gets the library's default
        /// content type.
        /// </summary>
        public File UploadDocument(string fileName, string fileContents, string subfolderPath, bool overwrite, string versionComment, IList<RuntimeField> metadataFields, bool ignoreEmptyPayload, bool continueIfCheckedOut)
        {
            // Note: ContentType[0] will be the default on any Document List. Other ContentTypes are interchangable.
            ContentType contentType = List.ContentTypes[0];
            return UploadDocument(fileName, contentType, fileContents, subfolderPath, overwrite, versionComment, metadataFields, ignoreEmptyPayload, continueIfCheckedOut);
        }

        public File UploadDocument(string fileName, string contentType, string fileContents, string subfolderPath, bool overwrite, string versionComment, IList<RuntimeField> metadataFields, bool ignoreEmptyPayload, bool continueIfCheckedOut)
        {
            // An empty content type string falls back to the id of the list's first content type.
            // That keeps GetContentType from being asked to resolve an empty value.
            if(String.IsNullOrEmpty(contentType))
            {
                contentType = List.ContentTypes[0].Id.ToString();
            }

            // Note: ContentType[0] will be the default on any Document List. Other ContentTypes are interchangable.
            ContentType type = GetContentType(List, contentType);
            return UploadDocument(fileName, type, fileContents, subfolderPath, overwrite, versionComment, metadataFields, ignoreEmptyPayload, continueIfCheckedOut);
        }

        #endregion

        #region ExecutionPlan Version.

        /// <summary>
        /// Upload flow: validate the payload, ensure the folder, and test whether the target
        /// exists. If an existing file is not already checked out it is checked out here, then the
        /// base64 bytes are uploaded and the file is checked in again. Each test costs a separate
        /// ExecuteQuery round trip.
        /// </summary>
        public File UploadDocument(string fileName, ContentType contentType, string fileContents, string subfolderPath, bool overwrite, string versionComment, IList<RuntimeField> metadataFields, bool ignoreEmptyPayload, bool continueIfCheckedOut)
        {
            // The literal "scnull" counts as empty, just like null or an empty string.
            // ignoreEmptyPayload then decides between returning null and throwing.
            if (String.IsNullOrEmpty(fileContents) || fileContents.Equals("scnull"))
            {
                if (ignoreEmptyPayload)
                {
                    return null;
                }

                throw new Exception(String.Format(CultureInfo.InvariantCulture, Resources.log_FileHasNoContent, "Upload Document event"));
            }

            FileFunctions fileFunctions = new FileFunctions(Context, List);
            // CreateFolder makes sure subfolderPath exists, so GetFileUploadPath can build the
            // full server-relative URL inside it.
            Folder uploadFolder = CreateFolder(List, subfolderPath);

            string fileFullName = fileFunctions.GetFileUploadPath(fileName, uploadFolder);

            // Check if file exists.
            File uploadFile = Context.ClientContext.Web.GetFileByServerRelativeUrl(fileFullName);
            // Only Exists is loaded at first; CheckOutType is fetched later, and only when the
            // file exists and overwriting is allowed.
            Context.ClientContext.Load(uploadFile, f => f.Exists);
            Context.ClientContext.ExecuteQuery();

            if (uploadFile.Exists)
            {
                if (!overwrite)
                {
                    throw new Exception(String.Format(CultureInfo.InvariantCulture, Resources.error_FileAlreadyExist, fileName));
                }

                Context.ClientContext.Load(uploadFile, f => f.CheckOutType);
                Context.ClientContext.ExecuteQuery();

                // Any online checkout counts as blocked, whoever holds it. continueIfCheckedOut
                // turns the exception into a null return without uploading.
                if (uploadFile.CheckOutType.Equals(CheckOutType.Online))
                {
                    if (continueIfCheckedOut)
                    {
                        return null;
                    }

                    throw new Exception(Resources.error_DocumentAlreadyCheckedOut);
                }

                // Checkout File.
                CheckOutDocument(uploadFile, true);
            }

            // Upload file.
            uploadFile = fileFunctions.UploadDocument(fileName, uploadFolder, Convert.FromBase64String(fileContents), contentType, metadataFields, overwrite);

            // A file that ends up checked out, either by the checkout above or by the upload, is
            // checked in at once. useCheckedInVersion is true, so a file that is already checked
            // in does not throw.
            if (uploadFile.CheckOutType.Equals(CheckOutType.Online))
            {
                // Check-in the document with the defined versioning.
                CheckInDocument(uploadFile, versionComment, List.EnableMinorVersions ? CheckinType.MinorCheckIn : CheckinType.MajorCheckIn, false, true);
            }

            return uploadFile;
        }

        #endregion

        #endregion

        #region Update Document Metadata.

        #region Non-ExecutionPlan Version.

        /// <summary>
        /// Resolves an optional content type by name or id, then updates metadata on the file found
        /// by name and folder. A null content type is passed on when none is given.
        /// </summary>
        public File UpdateDocumentMetadata(string fileName, string contentTypeNameOrId, string folder, IList<RuntimeField> metadataFields, bool continueIfCheckedOut)
        {
            ContentType contentType = null;

            if (!String.IsNullOrEmpty(contentTypeNameOrId))
            {
                contentType = GetContentType(List, contentTypeNameOrId);
            }

            return UpdateDocumentMetadata(fileName, contentType, folder, metadataFields, continueIfCheckedOut);
        }

        public File UpdateDocumentMetadata(int itemId, string contentTypeNameOrId, IList<RuntimeField> metadataFields, bool continueIfCheckedOut)
        {
            ContentType contentType = null;

            if (!String.IsNullOrEmpty(contentTypeNameOrId))
            {
                contentType = GetContentType(List, contentTypeNameOrId);
            }

            ListItem listItem = GetDocumentItem(itemId);
            // Only items that are files are updated; a folder item makes the method return null
            // without changes.
            if (listItem.FileSystemObjectType == FileSystemObjectType.File)
            {
                return UpdateDocumentMetadata(listItem.File, contentType, metadataFields, continueIfCheckedOut);
            }

            return null;
        }

        #endregion

        #region ExecutionPlan Version.

        /// <remarks>
        /// PreviousAction: GetDocument;
        /// </remarks>
        public File UpdateDocumentMetadata(string fileName, ContentType contentType, string folder, IList<RuntimeField> metadataFields, bool continueIfCheckedOut)
        {
            // GetDocument also downloads the file bytes, though only the File is used here. A
            // missing document fails inside that lookup, because returnNullIfNotExists is false.
            FileInfoStruct fileInfoStruct = GetDocument(fileName, folder);
            File file = fileInfoStruct.File;

            return UpdateDocumentMetadata(file, contentType, metadataFields, continueIfCheckedOut);
        }

        /// <summary>
        /// Writes metadata fields, and optionally a content type, onto a file's list item. A file
        /// checked out to someone else either throws or is returned unchanged, depending on
        /// continueIfCheckedOut.
        /// </summary>
        public File UpdateDocumentMetadata(File file, ContentType contentType, IList<RuntimeField> metadataFields, bool continueIfCheckedOut)
        {
            if (file == null)
                throw new ArgumentNullException(nameof(file));

            bool isAvailableForChange = true;
            // Validate if the file is checkedout.
            if (file.CheckOutType == CheckOutType.Online)
            {
                isAvailableForChange = false;
                // Validate if it's checkout to the current user.
                if (file.CheckedOutByUser.IsPropertyAvailable("LoginName") && Context.ClientContext.Web.CurrentUser.IsPropertyAvailable("LoginName"))
                {
                    // The checkout owner and the current user are compared case-insensitively, so
                    // ABC\x and abc\x match. If either LoginName was not loaded, the file stays
                    // marked as unavailable.
                    isAvailableForChange = file.CheckedOutByUser.LoginName.ToLowerInvariant() == Context.ClientContext.Web.CurrentUser.LoginName.ToLowerInvariant();
                }

                if (!isAvailableForChange)
                {
                    if(continueIfCheckedOut)
                    {
                        return file;
                    }

                    throw new Exception(Resources.error_DocumentAlreadyCheckedOut);
                }
            }

            // Updating the document if available.
            if (isAvailableForChange)
            {
                UpdateMetadataFields(file.ListItemAllFields, contentType, metadataFields);
                file.ListItemAllFields.Update();
                // Runs on the file's own context, not on this.Context, so the update also works
                // for a destination file on another site during a copy.
                file.Context.ExecuteQuery();
            }

            return file;
        }

        #region Copy/Move Functions.

        /// <summary>
        /// Finds the destination list's content type by the source item's content type name. The
        /// source lookups use the source file's context and the destination lookup uses
        /// destinationContext.
        /// </summary>
        public ContentType GetDocumentContentType(File sourceDocument, Context destinationContext, List destinationList)
        {
            if (sourceDocument == null)
                throw new ArgumentNullException(nameof(sourceDocument));

            if (destinationContext == null)
                throw new ArgumentNullException(nameof(destinationContext));

            if (destinationList == null)
                throw new ArgumentNullException(nameof(destinationList));

            ListItem resultItem = sourceDocument.ListItemAllFields;

            sourceDocument.Context.Load(resultItem);
            sourceDocument.Context.Load(resultItem.ContentType);
            // One round trip loads the source item and its content type, so that ContentType.Name
            // can be read on the next lines.
            sourceDocument.Context.ExecuteQuery();

            // Get Content Type.
            ContentTypeFunctions contentTypeFunctions = new ContentTypeFunctions(destinationContext);
            return contentTypeFunctions.GetContentTypeByName(destinationList, resultItem.ContentType.Name, false);
        }

        /// <summary>
        /// Copies the source item's field values onto the destination document's item, then writes
        /// them through UpdateDocumentMetadata with no content type change.
        /// </summary>
        public File UpdateDocumentMetadata(File sourceDocument, Context destinationContext, File destinationDocument, bool continueIfCheckedOut)
        {
            if (sourceDocument == null)
                throw new ArgumentNullException(nameof(sourceDocument));

            if (destinationContext == null)
                throw new ArgumentNullException(nameof(destinationContext));

            if (destinationDocument == null)
                throw new ArgumentNullException(nameof(destinationDocument));

            List<RuntimeField> fieldStructs = new List<RuntimeField>();
            ListItem sourceListItem = sourceDocument.ListItemAllFields;

            // Prepare document metadata.
            sourceDocument.Context.Load(sourceListItem.FieldValuesAsText);
            // The source values are loaded in the source context and the destination fields in the
            // destination context; each site gets its own ExecuteQuery.
            sourceDocument.Context.ExecuteQuery();

            ListItem dstListItem = destinationDocument.ListItemAllFields;
            var dstListItemFields = dstListItem.ParentList.Fields;

            destinationContext.ClientContext.Load(dstListItem.FieldValuesForEdit);
            destinationContext.ClientContext.Load(dstListItemFields);
            destinationContext.ClientContext.ExecuteQuery();

            // The loop follows the destination list's fields, so source fields that the
            // destination list lacks are never copied.
            foreach (Field field in dstListItemFields)
            {
                // Skips read-only fields, the ContentType field and fields with no entry in the
                // source values; everything else becomes one RuntimeField.
                if (field.ReadOnlyField)
                    continue;

                string fieldInternalName = field.InternalName;
                if (fieldInternalName == "ContentType")
                    continue;

                if (!sourceListItem.FieldValues.ContainsKey(fieldInternalName))
                    continue;

                object value = sourceListItem[fieldInternalName];

                // Only visible, non-attachment fields with a non-null value are reformatted.
                // Hidden fields keep the raw source value.
                if (!field.Hidden && field.FieldTypeKind != FieldType.Attachments)
                {
                    if (sourceListItem[fieldInternalName] != null)
                    {
                        // Format lookup fields to contain only the lookup id.
                        switch (field.TypeAsString)
                        {
                            case "Lookup":
                                FieldLookupValue fieldLookupValue = sourceListItem[fieldInternalName] as FieldLookupValue;
                                if (fieldLookupValue == null)
                                    continue;

                                string lookupId = fieldLookupValue.LookupId.ToString(CultureInfo.InvariantCulture);
                                if (!String.IsNullOrEmpty(lookupId))
                                    value = lookupId;

                                break;

                            case "LookupMulti":
                                var fieldLookupValues = sourceListItem[fieldInternalName] as FieldLookupValue[];
                                if (fieldLookupValues == null)
                                    continue;

                                // Joins the lookup ids with a trailing separator: ids 3 and 9
                                // become "3;9;". An empty array leaves an empty string, so the raw
                                // value is kept.
                                string lookupIds = fieldLookupValues.Aggregate(
                                    string.Empty,
                                    (current, lookup) => current + lookup.LookupId.ToString(CultureInfo.InvariantCulture) + ";");

                                if (!String.IsNullOrEmpty(lookupIds))
                                    value = lookupIds;

                                break;
                        }
                    }
                }

                RuntimeField fieldStruct = new RuntimeField(field.Title, fieldInternalName, field.TypeAsString, field.ReadOnlyField, field.Hidden, value, string.Empty);
                fieldStructs.Add(fieldStruct);
            }

            return UpdateDocumentMetadata(destinationDocument, null, fieldStructs.ToArray(), continueIfCheckedOut);
        }

        /// <summary>
        /// Builds the same list of RuntimeField values as UpdateDocumentMetadata(File, Context,
        /// File, bool), with the same field filtering and lookup formatting, but returns the list
        /// instead of writing it.
        /// </summary>
        public RuntimeField[] GetDocumentMetadataFields(File sourceDocument, Context destinationContext,
            File destinationDocument, bool continueIfCheckedOut)
        {
            if (sourceDocument == null)
                throw new ArgumentNullException(nameof(sourceDocument));

            if (destinationContext == null)
                throw new ArgumentNullException(nameof(destinationContext));

            if (destinationDocument == null)
                throw new ArgumentNullException(nameof(destinationDocument));

            List<RuntimeField> fieldStructs = new List<RuntimeField>();
            ListItem sourceListItem = sourceDocument.ListItemAllFields;

            // Prepare document metadata.
            sourceDocument.Context.Load(sourceListItem.FieldValuesAsText);
            sourceDocument.Context.ExecuteQuery();

            ListItem dstListItem = destinationDocument.ListItemAllFields;
            var dstListItemFields = dstListItem.ParentList.Fields;

            destinationContext.ClientContext.Load(dstListItem.FieldValuesForEdit);
            destinationContext.ClientContext.Load(dstListItemFields);
            destinationContext.ClientContext.ExecuteQuery();

            foreach (Field field in dstListItemFields)
            {
                if (field.ReadOnlyField)
                    continue;

                string fieldInternalName = field.InternalName;
                if (fieldInternalName == "ContentType")
                    continue;

                // The source values come from the item's FieldValues dictionary; a field absent
                // from that dictionary is skipped, not written as null.
                if (!sourceListItem.FieldValues.ContainsKey(fieldInternalName))
                    continue;

                object value = sourceListItem[fieldInternalName];

                if (!field.Hidden && field.FieldTypeKind != FieldType.Attachments)
                {
                    if (sourceListItem[fieldInternalName] != null)
                    {
                        // Format lookup fields to contain only the lookup id.
                        switch (field.TypeAsString)
                        {
                            case "Lookup":
                                FieldLookupValue fieldLookupValue = sourceListItem[fieldInternalName] as FieldLookupValue;
                                if (fieldLookupValue == null)
                                    continue;

                                string lookupId = fieldLookupValue.LookupId.ToString(CultureInfo.InvariantCulture);
                                if (!String.IsNullOrEmpty(lookupId))
                                    value = lookupId;

                                break;

                            case "LookupMulti":
                                var fieldLookupValues = sourceListItem[fieldInternalName] as FieldLookupValue[];
                                if (fieldLookupValues == null)
                                    continue;

                                // Same id formatting as the copy path: lookup ids 4 and 12 give
                                // "4;12;".
                                string lookupIds = fieldLookupValues.Aggregate(
                                    string.Empty,
                                    (current, lookup) => current + lookup.LookupId.ToString(CultureInfo.InvariantCulture) + ";");

                                if (!String.IsNullOrEmpty(lookupIds))
                                    value = lookupIds;

                                break;
                        }
                    }
                }

                RuntimeField fieldStruct = new RuntimeField(field.Title, fieldInternalName, field.TypeAsString, field.ReadOnlyField, field.Hidden, value, string.Empty);
                fieldStructs.Add(fieldStruct);
            }

            return fieldStructs.ToArray();
        }

        #endregion

        #endregion

        #endregion

        #endregion (Source out) Action Definitions.

        #region (Source Out) Approval Actions.

        #region ApproveRejectDocument

        /// <summary>
        /// Finds the document by id, so ListItem is the queried item, then applies the approval
        /// through the base class.
        /// </summary>
        public File ApproveContent(int id, string approverComments, ContentApprovalTypes type)
        {
            FileInfoStruct fileInfoStruct = GetDocument(id);
            return ApproveContent(fileInfoStruct, approverComments, type);
        }

        public File ApproveContent(string fileName, string folderPath, string approverComments, ContentApprovalTypes type)
        {
            FileInfoStruct fileInfoStruct = GetDocument(fileName, folderPath);
            return ApproveContent(fileInfoStruct, approverComments, type);
        }

        /// <summary>
        /// The approval is applied to fileInfoStruct.ListItem, and the File is returned so that
        /// callers can chain further file actions.
        /// </summary>
        public File ApproveContent(FileInfoStruct fileInfoStruct, string approverComments, ContentApprovalTypes type)
        {
            base.ApproveContent(fileInfoStruct.ListItem, approverComments, type);
            return fileInfoStruct.File;
        }

        /// <summary>
        /// Plan version of approval: writes the moderation status and comments straight onto the
        /// item. This needs planData.FileInfoStruct from an earlier GetDocument plan action.
        /// </summary>
        public File ApproveContent(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            // _ModerationStatus
            dynamic approvalType = planData.ApprovalType;
            // _ModerationComments
            object approverComments = planData.ApproverComments;
            // A File can be derived from the ListItem.
            FileInfoStruct fileInfoStruct = planData.FileInfoStruct;
            ListItem fileListItem = fileInfoStruct.ListItem;
            // Update Approval status.
            fileListItem["_ModerationStatus"] = (int)approvalType;
            fileListItem["_ModerationComments"] = approverComments;
            fileListItem.Update();

            // Unlike RenameDocument and DeleteDocument, this plan action always executes at once
            // rather than waiting for IsTerminal.
            clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

            return fileInfoStruct.File;
        }

        #endregion

        #region CheckInCheckOutDocument

        public File CheckInDocument(int id, string checkInComment, CheckinType checkinType, bool retainCheckout, bool useCheckedInVersion)
        {
            // GetDocument downloads the file bytes before checking in; only File is used.
            File file = GetDocument(id).File;

            return CheckInDocument(file, checkInComment, checkinType, retainCheckout, useCheckedInVersion);
        }

        public File CheckInDocument(string fileName, string folder, string checkInComment, CheckinType checkinType, bool retainCheckout, bool useCheckedInVersion)
        {
            File file = GetDocument(fileName, folder).File;

            return CheckInDocument(file, checkInComment, checkinType, retainCheckout, useCheckedInVersion);
        }

        /// <summary>
        /// Static so that other methods and other sites can use it; every call goes through
        /// targetFile.Context. CheckOutType must already be loaded on the file, or reading it
        /// throws.
        /// </summary>
        public static File CheckInDocument(File targetFile, string checkInComment, CheckinType checkinType, bool retainCheckout, bool useCheckedInVersion)
        {
            if (targetFile == null) return null;

            // File already checked in.
            if (targetFile.CheckOutType == CheckOutType.None)
            {
                if (useCheckedInVersion)
                    return targetFile;

                throw new Exception(Resources.error_DocumentNotCheckedOut);
            }

            targetFile.CheckIn(checkInComment, checkinType);
            targetFile.Context.ExecuteQuery();

            // retainCheckout is done as a second round trip: the check-in commits a version, then
            // CheckOut locks the file again.
            if (retainCheckout)
            {
                targetFile.CheckOut();
                targetFile.Context.ExecuteQuery();
            }

            return targetFile;
        }

        /// <summary>
        /// Mirrors the static CheckInDocument but takes every input from planData. The dynamic
        /// useCheckedInVersion and retainCheckout must hold booleans at run time, or the if
        /// statements throw a binder error.
        /// </summary>
        public File CheckInDocument(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            // A File can be derived from the ListItem.
            FileInfoStruct fileInfoStruct = planData.FileInfoStruct;
            File file = fileInfoStruct.File;
            // Choose whether the document item is used or checked in.
            dynamic useCheckedInVersion = planData.UseCheckedInVersion;
            // Comments left on checkin.
            dynamic checkInComment = planData.CheckInComment;
            // Minor or any checkin.
            dynamic checkinType = planData.CheckInType;
            // To Retain checkout?
            dynamic retainCheckout = planData.RetainCheckOut;
            // Checkin the file.
            if (file == null) return null;

            // File already checked in.
            if (file.CheckOutType == CheckOutType.None)
            {
                if (useCheckedInVersion)
                    return file;

                throw new Exception(Resources.error_DocumentNotCheckedOut);
            }

            // checkinType is dynamic, so the CheckIn overload is chosen at run time from whatever
            // value the plan supplied.
            file.CheckIn(checkInComment, checkinType);
            file.Context.ExecuteQuery();

            if (retainCheckout)
            {
                file.CheckOut();
                file.Context.ExecuteQuery();
            }

            return file;
        }

        /// <summary>
        /// Plan checkout: only an online checkout counts as already checked out.
        /// UseCheckedOutVersion chooses between returning the file as it is and throwing.
        /// </summary>
        public File CheckOutDocument(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            // A File can be derived from the ListItem.
            FileInfoStruct fileInfoStruct = planData.FileInfoStruct;
            File file = fileInfoStruct.File;
            // Choose whether the document item is used or checked in.
            dynamic useCheckedOutVersion = planData.UseCheckedOutVersion;
            if (file == null) return null;

            // File already checked out.
            if (file.CheckOutType == CheckOutType.Online)
            {
                if (useCheckedOutVersion)
                    return file;

                throw new Exception(Resources.error_DocumentAlreadyCheckedOut);
            }

            file.CheckOut();
            file.Context.ExecuteQuery();

            return file;
        }

        public File PublishDocument(int id, string checkInComment)
        {
            File file = GetDocument(id).File;

            return PublishDocument(file, checkInComment);
        }

        public File PublishDocument(string fileName, string folderPath, string checkInComment)
        {
            File file = GetDocument(fileName, folderPath).File;

            return PublishDocument(file, checkInComment);
        }

        /// <summary>
        /// Publishes the file with the given comment. The request runs on this instance's Context,
        /// so the file must belong to the same ClientContext.
        /// </summary>
        public File PublishDocument(File file, string checkInComment)
        {
            if (file == null)
                throw new ArgumentNullException(nameof(file));

            file.Publish(checkInComment);
            Context.ClientContext.ExecuteQuery();

            return file;
        }

        /// <summary>
        /// Plan version of PublishDocument. A missing FileInfoStruct.File throws
        /// ArgumentNullException instead of returning null.
        /// </summary>
        public File PublishDocument(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            // A File can be derived from the ListItem.
            FileInfoStruct fileInfoStruct = planData.FileInfoStruct;
            File file = fileInfoStruct.File;

            // Comments left on publishing.
            dynamic checkInComment = planData.CheckInComment;

            if (file == null)
                throw new ArgumentNullException(nameof(file));

            file.Publish(checkInComment);
            clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

            return file;
        }

        public File UnPublishDocument(int id, string checkInComment)
        {
            File file = GetDocument(id).File;

            return UnPublishDocument(file, checkInComment);
        }

        public File UnPublishDocument(string fileName, string folderPath, string checkInComment)
        {
            File file = GetDocument(fileName, folderPath).File;

            return UnPublishDocument(file, checkInComment);
        }

        /// <summary>
        /// An existing check-in comment on the file replaces the caller's comment whenever it is
        /// non-null. For example, a stored comment of "v2 notes" is used even if another comment is
        /// passed. CheckInComment must be loaded for this test.
        /// </summary>
        public File UnPublishDocument(File file, string checkInComment)
        {
            if (file == null)
                throw new ArgumentNullException(nameof(file));

            if (file.CheckInComment != null)
            {
                checkInComment = file.CheckInComment;
            }

            file.UnPublish(checkInComment);
            Context.ClientContext.ExecuteQuery();

            return file;
        }

        /// <summary>
        /// Plan version of UnPublishDocument, with the same rule that a stored comment takes
        /// precedence over the one in planData.
        /// </summary>
        public File UnPublishDocument(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            // Comments left on checkin.
            dynamic checkInComment = planData.CheckInComment;

            // A File can be derived from the ListItem.
            FileInfoStruct fileInfoStruct = planData.FileInfoStruct;
            File file = fileInfoStruct.File;

            if (file == null)
                throw new ArgumentNullException(nameof(file));
            
            if (file.CheckInComment != null)
            {
                checkInComment = file.CheckInComment;
            }

            file.UnPublish(checkInComment);
            clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

            return file;
        }

        public File CheckOutDocument(int id, bool useCheckedOutVersion)
        {
            File file = GetDocument(id).File;

            return CheckOutDocument(file, useCheckedOutVersion);
        }

        public File CheckOutDocument(string fileName, string folder, bool useCheckedOutVersion)
        {
            File file = GetDocument(fileName, folder).File;

            return CheckOutDocument(file, useCheckedOutVersion);
        }

        /// <summary>
        /// Static checkout on the file's own context. Only CheckOutType.Online counts as already
        /// checked out, so an offline checkout still leads to a CheckOut call.
        /// </summary>
        public static File CheckOutDocument(File file, bool useCheckedOutVersion)
        {
            if (file == null) return null;

            if (file.CheckOutType == CheckOutType.Online)
            {
                if (useCheckedOutVersion)
                    return file;

                throw new Exception(Resources.error_DocumentAlreadyCheckedOut);
            }

            file.CheckOut();
            file.Context.ExecuteQuery();

            return file;
        }

        public File DiscardDocumentCheckOut(int id, bool useCheckedInVersion)
        {
            File file = GetDocument(id).File;

            return DiscardDocumentCheckOut(file, useCheckedInVersion);
        }

        public File DiscardDocumentCheckOut(string fileName, string folder, bool useCheckedInVersion)
        {
            File file = GetDocument(fileName, folder).File;

            return DiscardDocumentCheckOut(file, useCheckedInVersion);
        }

        /// <summary>
        /// Discards a pending checkout. A file already checked in is returned when
        /// useCheckedInVersion is true; otherwise it throws. The request runs on this instance's
        /// Context.
        /// </summary>
        public File DiscardDocumentCheckOut(File file, bool useCheckedInVersion)
        {
            if (file == null) return null;

            if (file.CheckOutType == CheckOutType.None)
            {
                if (useCheckedInVersion)
                    return file;

                throw new Exception(Resources.error_DocumentNotCheckedOut);
            }

            file.UndoCheckOut();
            Context.ClientContext.ExecuteQuery();

            return file;
        }

        /// <summary>
        /// Plan version of DiscardDocumentCheckOut; it executes on the plan's context instead of
        /// this instance's.
        /// </summary>
        public File DiscardDocumentCheckOut(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            // A File can be derived from the ListItem.
            FileInfoStruct fileInfoStruct = planData.FileInfoStruct;
            File file = fileInfoStruct.File;
            // Choose whether the document item is used or checked in.
            dynamic useCheckedInVersion = planData.UseCheckedInVersion;
            if (file == null) return null;

            // File already checked in.
            if (file.CheckOutType == CheckOutType.None)
            {
                if (useCheckedInVersion)
                    return file;

                throw new Exception(Resources.error_DocumentNotCheckedOut);
            }

            file.UndoCheckOut();
            clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

            return file;
        }

        #endregion

        #region RenameDocument

        /// <summary>
        /// Renames by writing the FileLeafRef field, then loads the item again by id to return its
        /// File under the new name.
        /// </summary>
        public File RenameDocument(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            FileInfoStruct fileInfoStruct = planData.FileInfoStruct;
            string newFileName = planData.NewFileName;

            fileInfoStruct.ListItem["FileLeafRef"] = newFileName;
            fileInfoStruct.ListItem.Update();

            int itemId = fileInfoStruct.ListItem.Id;
            // Reads the item's Id and ParentList from the ListItem in planData, so Id must be
            // loaded there already; the renamed item is fetched fresh by id.
            ListItem renamedItem = fileInfoStruct.ListItem.ParentList.GetItemById(itemId);
            clientExecutionPlanContext.Context.ClientContext.Load(renamedItem, item => item.File, item => item.File.ListItemAllFields);

            // When this is not the last action, the rename and the reload stay queued for a later
            // ExecuteQuery, and the returned File is not populated until then.
            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }

            return renamedItem.File;
        }

        #endregion

        #endregion (Source out) Action Definitions.

        #region (Source Out) Delete Document Actions.

        #region Non-ExecutionPlan Version.

        /// <summary>
        /// Delete a Document Library item.
        /// </summary>
        /// <param name="itemId">The item id of the document to be deleted.</param>
        /// <param name="ignoreMissingDocument">A flag indicating whether to ignore the event if document does not exists.</param>
        /// <param name="deleteCheckedOutDocument">A flag indicating whether is should delete the document if it is checked out.</param>
        public void DeleteDocument(int itemId, bool ignoreMissingDocument, bool deleteCheckedOutDocument)
        {
            // Passing returnNullIfNotExists = true turns a missing item into a null File, so
            // ignoreMissingDocument can decide whether to return quietly or throw.
            FileInfoStruct fileInfoStruct = GetDocument(itemId, true);
            DeleteDocument(fileInfoStruct.File, ignoreMissingDocument, deleteCheckedOutDocument);
        }

        /// <summary>
        /// Delete a Document Library item.
        /// </summary>
        /// <param name="fileName">The File Name of the document to be deleted.</param>
        /// <param name="folder">The Folder path of the document to be deleted.</param>
        /// <param name="ignoreMissingDocument">A flag indicating whether to ignore the event if document does not exists.</param>
        /// <param name="deleteCheckedOutDocument">A flag indicating whether is should delete the document if it is checked out.</param>
        public void DeleteDocument(string fileName, string folder, bool ignoreMissingDocument, bool deleteCheckedOutDocument)
        {
            FileInfoStruct fileInfoStruct = GetDocument(fileName, folder, true);
            DeleteDocument(fileInfoStruct.File, ignoreMissingDocument, deleteCheckedOutDocument);
        }

        public void DeleteDocument(File file)
        {
            DeleteDocument(file, false, false);
        }

        /// <summary>
        /// Loads CheckOutType in a separate round trip before deciding. A file checked out online
        /// is deleted only when deleteCheckedOutDocument is set; otherwise it throws.
        /// </summary>
        public void DeleteDocument(File file, bool ignoreMissingDocument, bool deleteCheckedOutDocument)
        {
            if (file == null)
            {
                if (ignoreMissingDocument) return;
                throw new Exception(Resources.error_DocumentNotExists);
            }

            Context.ClientContext.Load(file, f => f.CheckOutType);
            Context.ClientContext.ExecuteQuery();

            if (file.CheckOutType.Equals(CheckOutType.Online))
            {
                if (deleteCheckedOutDocument)
                {
                    // Errors from the delete of a checked-out file are swallowed, so the method
                    // returns normally whether or not the file was removed.
                    try
                    {
                        file.DeleteObject();
                        Context.ClientContext.ExecuteQuery();
                    }
                    catch
                    {
                        // Unable to delete document.
                    }
                }
                else
                {
                    throw new Exception(Resources.error_DocumentAlreadyCheckedOut);
                }
            }
            else
            {
                file.DeleteObject();
                Context.ClientContext.ExecuteQuery();
            }
        }

        #endregion

        #region ExecutionPlan Version.

        /// <remarks>
        /// PreviousAction: GetList, GetDocumentItem;
        /// </remarks>
        /// <remarks>
        /// CheckOutType Ref: https://msdn.microsoft.com/en-us/library/office/microsoft.sharepoint.client.checkouttype.aspx.
        /// </remarks>
        public void DeleteDocument(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // Plan delete: needs List and ListItem from earlier GetList and GetDocumentItem
            // actions, plus both flags in planData. CheckOutType must already be loaded on the
            // item's File.
            dynamic planData = clientExecutionPlanContext.PlanData;
            bool ignoreMissingDocument = planData.IgnoreMissingDocument;

            bool deleteCheckedOutDocument = planData.DeleteCheckedOutDocument;

            List queryList = planData.List;
            ListItem listItem = planData.ListItem;

            if (listItem == null || listItem.File == null)
            {
                if (ignoreMissingDocument) return;
                throw new Exception(Resources.error_DocumentNotExists);
            }

            File file = listItem.File;

            if (file.CheckOutType.Equals(CheckOutType.Online))
            {
                if (deleteCheckedOutDocument)
                {
                    try
                    {
                        file.DeleteObject();
                    }
                    catch
                    {
                        // Unable to delete document.
                        return;
                    }
                }
                else
                {
                    throw new Exception(Resources.error_DocumentAlreadyCheckedOut);
                }
            }
            else
            {
                file.DeleteObject();
            }

            // The delete is only queued above; without IsTerminal it is sent by a later action's
            // ExecuteQuery.
            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
        }

        #endregion

        #endregion

        #region (Source Out) Copy Document Actions.

        #region Non-ExecutionPlan Version.

        /// <summary>
        /// Copies with throwException = true, so every blocked case raises an exception instead of
        /// returning null.
        /// </summary>
        public File CopyDocument(int id, string destinationSiteUrl, string destinationLibraryTitle, string destinationFolderPath, bool overwrite)
        {
            FileInfoStruct sourceFileInfo = GetDocument(id);
            return CopyDocument(sourceFileInfo, destinationSiteUrl, destinationLibraryTitle, destinationFolderPath, overwrite, true);
        }

        public File CopyDocument(string fileName, string folder, string destinationSiteUrl, string destinationLibraryTitle, string destinationFolderPath, bool overwrite)
        {
            FileInfoStruct sourceFileInfo = GetDocument(fileName, folder);
            return CopyDocument(sourceFileInfo, destinationSiteUrl, destinationLibraryTitle, destinationFolderPath, overwrite, true);
        }

        /// <summary>
        /// Copies the already downloaded bytes from fileInfo into a library on the same or another
        /// site, then copies the content type and metadata. With throwException false, a
        /// checked-out source, an existing target without overwrite, or a checked-out target
        /// returns null instead of throwing.
        /// </summary>
        public File CopyDocument(FileInfoStruct fileInfo, string destinationSiteUrl, string destinationLibraryTitle, string destinationFolderPath, bool overwrite, bool throwException)
        {
            if (fileInfo.File == null) return null;

            // Assert values and destination context.
            Context destinationContext = null;
            if (new Uri(Context.SiteUrl) == new Uri(destinationSiteUrl))
            {
                // Use the Source context for destination actions.
                destinationContext = Context;
            }
            else
            {
                // Create a new context for Destination actions.
                destinationContext = new Context(destinationSiteUrl, this.Context);
            }

            try
            {
                ListFunctions destinationListFunctions = new ListFunctions(destinationContext);

                // Prepare the Destination List and HotPlate.
                List destinationList = destinationListFunctions.GetListByTitle(destinationLibraryTitle);
                // Ensures the destination folder exists before the target path is built and
                // probed.
                Folder uploadFolder = destinationListFunctions.CreateFolder(destinationList, destinationFolderPath);

                // Check if file exists on destination.
                string destinationFileName = fileInfo.File.Name;

                FileFunctions destinationFileFunctions = new FileFunctions(destinationContext, destinationList);
                string destFileUploadPath = destinationFileFunctions.GetFileUploadPath(destinationFileName, uploadFolder);

                File uploadFile = destinationContext.ClientContext.Web.GetFileByServerRelativeUrl(destFileUploadPath);
                destinationContext.ClientContext.Load(uploadFile, f => f.Exists);
                destinationContext.ClientContext.ExecuteQuery();

                // Copy/Move File.
                File file = fileInfo.File;
                // Name, CheckOutType and the item's content type are loaded on the source file's
                // own context. The checkout test and GetDocumentContentType below depend on them.
                file.Context.Load(file,
                    f => f.Name,
                    f => f.ListItemAllFields,
                    f => f.CheckOutType,
                    f => f.ListItemAllFields.ContentType);
                file.Context.ExecuteQuery();

                // The source is checked before the destination's existence, so a checked-out
                // source is refused even when the target is free.
                if (file.CheckOutType.Equals(CheckOutType.Online))
                {
                    if (throwException)
                        throw new Exception(Resources.error_DocumentAlreadyCheckedOut);

                    return null;
                }

                if (uploadFile.Exists)
                {
                    if (!overwrite)
                    {
                        Exception ex = new Exception(String.Format(CultureInfo.InvariantCulture, Resources.error_FileAlreadyExist, destinationFileName));

                        if (throwException) throw ex;
                        return null;
                    }

                    destinationContext.ClientContext.Load(uploadFile, f => f.CheckOutType);
                    destinationContext.ClientContext.ExecuteQuery();

                    if (uploadFile.CheckOutType.Equals(CheckOutType.Online))
                    {
                        // Checked out by another user.
                        Exception ex = new Exception(Resources.error_DocumentAlreadyCheckedOut + ": " + destinationFileName);

                        if (throwException) throw ex;
                        return null;
                    }

                    // Checkout File.
                    CheckOutDocument(uploadFile, true);
                }

                destinationContext.ClientContext.Load(uploadFile, f => f.Name, f => f.ListItemAllFields);
                destinationContext.ClientContext.ExecuteQuery();

                // Validate Content Type.
                ContentType destinationContentType = GetDocumentContentType(file, destinationContext, destinationList);
                // Get Fields.
                FieldCollection destinationListFields = destinationList.Fields;
                // AddFieldsToRecreate builds the destination field values from the source ListItem
                // and the destination list's fields.
                List<RuntimeField> destinationMetadataFields = AddFieldsToRecreate(fileInfo.ListItem, destinationListFields);

                // Upload file.
                uploadFile = destinationFileFunctions.UploadFile(destinationFileName, uploadFolder, fileInfo.FileContents, overwrite);

                UpdateMetadataFields(uploadFile.ListItemAllFields, destinationContentType, destinationMetadataFields);
                uploadFile.ListItemAllFields.Update();

                // One round trip sends the content type and field values queued by
                // UpdateMetadataFields together with the item update.
                destinationContext.ClientContext.ExecuteQuery();

                if (!uploadFile.CheckOutType.Equals(CheckOutType.None))
                {
                    string url = $"{UrlFunctions.RemoveSubSite(destinationContext)}/{destinationLibraryTitle}";
                    // The check-in comment records the destination site and library with a date
                    // and a twelve-hour time; 14:05 is written as 02:05 PM.
                    string comments = String.Format(CultureInfo.InvariantCulture, "Copied from {0} on {1} at {2}",
                                                    url,
                                                    DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                                                    DateTime.Now.ToString("hh:mm tt", CultureInfo.InvariantCulture));
                    // CheckIn Document.
                    CheckInDocument(uploadFile, comments, destinationList.EnableMinorVersions ?
                                                          CheckinType.MinorCheckIn : CheckinType.MajorCheckIn, false, true);
                }

                return uploadFile;
            }
            finally
            {
                // The destination context is disposed only when it is not the current Context,
                // which it is when both site URLs are equal.
                if (!ReferenceEquals(destinationContext, Context))
                    destinationContext?.Dispose();
            }
        }

        /// <summary>
        /// Uses the root web URL as the source site, then copies into this instance's list.
        /// </summary>
        public File CopyDocumentFrom(string fileName, string folder,
                                     string sourceLibraryTitle, string sourceFolderPath, bool overwrite)
        {
            return CopyDocumentFrom(fileName, folder, Context.RootWebUrl, sourceLibraryTitle, sourceFolderPath, overwrite);
        }

        /// <summary>
        /// Pulls a document from a source library into this instance's list under the same file
        /// name. The destination is checked first, then the source is read, the bytes are uploaded
        /// and the metadata is copied across.
        /// </summary>
        public File CopyDocumentFrom(string fileName, string folder,
                                     string sourceSiteUrl, string sourceLibraryTitle, string sourceFolderPath, bool overwrite)
        {
            // Assert values and Source context.
            Context sourceContext = null;
            if (new Uri(Context.SiteUrl) == new Uri(sourceSiteUrl))
            {
                // Use the Destination context for source actions.
                sourceContext = Context;
            }
            else
            {
                // Create a new context for Source actions.
                sourceContext = new Context(sourceSiteUrl, Context);
            }

            try
            {
                // Prepare the Destination List and HotPlate.
                FileFunctions destinationFileFunctions = new FileFunctions(Context, List);
                Folder uploadFolder = CreateFolder(List, folder);

                // Check if file exists on destination.
                string destFileUploadPath = destinationFileFunctions.GetFileUploadPath(fileName, uploadFolder);

                File uploadFile = Context.ClientContext.Web.GetFileByServerRelativeUrl(destFileUploadPath);
                uploadFile.Context.Load(uploadFile, f => f.Exists);
                uploadFile.Context.ExecuteQuery();

                if (uploadFile.Exists)
                {
                    // Unlike CopyDocument there is no throwException switch: an existing target
                    // without overwrite, or a checked-out target, always throws.
                    if (!overwrite)
                    {
                        throw new Exception(String.Format(CultureInfo.InvariantCulture, Resources.error_FileAlreadyExist, fileName));
                    }

                    Context.ClientContext.Load(uploadFile, f => f.CheckOutType);
                    Context.ClientContext.ExecuteQuery();

                    if (uploadFile.CheckOutType.Equals(CheckOutType.Online))
                    {
                        // Checked out by another user.
                        throw new Exception(Resources.error_DocumentAlreadyCheckedOut);
                    }

                    // Checkout File.
                    CheckOutDocument(uploadFile, true);
                }

                ListFunctions sourceListFunctions = new ListFunctions(sourceContext);

                // Prepare the Source List and HotPlate.
                Microsoft.SharePoint.Client.List sourceList = sourceListFunctions.GetListByTitle(sourceLibraryTitle);

                // A separate DocumentFunctions bound to the source context and list finds the
                // source file by the same fileName in sourceFolderPath and downloads its bytes.
                DocumentFunctions documentFunctions = new DocumentFunctions(sourceContext, sourceList);
                FileInfoStruct sourceFileInfo = documentFunctions.GetDocument(fileName, sourceFolderPath);

                // Copy/Move File.
                File sourceFile = sourceFileInfo.File;
                sourceContext.ClientContext.Load(sourceFile, f => f.Name, f => f.ListItemAllFields, f => f.CheckOutType);
                sourceContext.ClientContext.ExecuteQuery();

                if (sourceFile.CheckOutType.Equals(CheckOutType.Online))
                {
                    // Checked out by another user.
                    throw new Exception(Resources.error_DocumentAlreadyCheckedOut);
                }

                // Upload file.
                uploadFile = destinationFileFunctions.UploadFile(fileName, uploadFolder, sourceFileInfo.FileContents, overwrite);
                
                // Loading CheckedOutByUser.LoginName matters: UpdateDocumentMetadata(File, ...)
                // reads it in its ownership test, and treats a checked-out file as unavailable
                // when it is not loaded.
                Context.ClientContext.Load(uploadFile, f => f.Name, f => f.CheckedOutByUser.LoginName, f => f.ListItemAllFields);
                Context.ClientContext.ExecuteQuery();

                // Copies the field values across with continueIfCheckedOut false, so a target
                // checked out to another user makes the copy throw.
                uploadFile = UpdateDocumentMetadata(sourceFile, Context, uploadFile, false);

                // CheckOutType is reloaded after the metadata update, so the decision to check in
                // uses the current state.
                Context.ClientContext.Load(uploadFile, f => f.CheckOutType);
                Context.ClientContext.ExecuteQuery();

                if (!uploadFile.CheckOutType.Equals(CheckOutType.None))
                {
                    string url = $"{UrlFunctions.RemoveSubSite(Context)}/{List.Title}";
                    string comments = String.Format(CultureInfo.InvariantCulture, "Copied from {0} on {1} at {2}",
                                                    url,
                                                    DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                                                    DateTime.Now.ToString("hh:mm tt", CultureInfo.InvariantCulture));
                    // Check-in Document.
                    CheckInDocument(uploadFile, comments, List.EnableMinorVersions ?
                                                          CheckinType.MinorCheckIn : CheckinType.MajorCheckIn, false, true);
                }

                return uploadFile;
            }
            finally
            {
                if (!ReferenceEquals(sourceContext, Context))
                    sourceContext?.Dispose();
            }
        }

        public File MoveDocument(int id, string destinationSiteUrl, string destinationLibraryTitle, string destinationFolderPath, bool overwrite)
        {
            FileInfoStruct fileInfo = GetDocument(id);
            return MoveDocument(fileInfo, destinationSiteUrl, destinationLibraryTitle, destinationFolderPath, overwrite);
        }

        public File MoveDocument(string fileName, string folder, string destinationSiteUrl, string destinationLibraryTitle, string destinationFolderPath, bool overwrite)
        {
            FileInfoStruct fileInfo = GetDocument(fileName, folder);
            return MoveDocument(fileInfo, destinationSiteUrl, destinationLibraryTitle, destinationFolderPath, overwrite);
        }

        /// <summary>
        /// Move is copy then delete. The copy runs with throwException true, so the source is
        /// deleted only after a copy that returned. DeleteDocument(File) uses strict flags, so a
        /// source that has become checked out makes the delete throw.
        /// </summary>
        public File MoveDocument(FileInfoStruct fileInfo, string destinationSiteUrl, string destinationLibraryTitle, string destinationFolderPath, bool overwrite)
        {
            if (fileInfo.File == null) return null;

            File destinationFile = CopyDocument(fileInfo, destinationSiteUrl, destinationLibraryTitle, destinationFolderPath, overwrite, true);
            DeleteDocument(fileInfo.File);

            return destinationFile;
        }

        public File MoveDocumentFrom(string fileName, string folder, string sourceLibraryTitle, string sourceFolderPath, bool overwrite)
        {
            return MoveDocumentFrom(fileName, folder, Context.RootWebUrl, sourceLibraryTitle, sourceFolderPath, overwrite);
        }

        /// <summary>
        /// Copies into this list, then deletes the source file through a DocumentFunctions on the
        /// source context. The delete ignores a missing source and attempts removal even when the
        /// source is checked out.
        /// </summary>
        public File MoveDocumentFrom(string fileName, string folder, string sourceSiteUrl, string sourceLibraryTitle, string sourceFolderPath, bool overwrite)
        {
            // Assert values and Source context.
            Context sourceContext = null;
            if (new Uri(Context.SiteUrl) == new Uri(sourceSiteUrl))
            {
                // Use the source context for source actions.
                sourceContext = Context;
            }
            else
            {
                // Create a new context for source actions.
                sourceContext = new Context(sourceSiteUrl, Context);
            }

            try
            { 
                File destinationFile = CopyDocumentFrom(fileName, folder, sourceSiteUrl, sourceLibraryTitle, sourceFolderPath, overwrite);

                ListFunctions sourceListFunctions = new ListFunctions(sourceContext);
                List sourceList = sourceListFunctions.GetListByTitle(sourceLibraryTitle);

                DocumentFunctions sourceDocumentFunctions = new DocumentFunctions(sourceContext, sourceList);
                // The source is found again by name because CopyDocumentFrom returns only the
                // destination file.
                sourceDocumentFunctions.DeleteDocument(fileName, sourceFolderPath, true, true);

                return destinationFile;
            }
            finally
            {
                if (!ReferenceEquals(sourceContext, Context))
                    sourceContext?.Dispose();
            }
        }
        #endregion

        #endregion (Source out) Action Definitions.

        #region (Source Out) Document Versioning Actions.

        #region GetVersions

        /// <summary>
        /// Gets the versions for the item.
        /// </summary>
        /// <param name="id">The item id.</param>
        /// <returns>
        /// A collection of file versions.
        /// </returns>
        public FileVersionCollection GetVersions(int id)
        {
            // Read-only version lookups use GetDocumentItem, so no file bytes are downloaded.
            File file = GetDocumentItem(id).File;
            return GetVersions(file);
        }

        /// <summary>
        /// Gets the versions for the item.
        /// </summary>
        /// <param name="fileName">The file name of the document.</param>
        /// <param name="folder">The folder where the document is stored.</param>
        /// <returns>
        /// A collection of file versions.
        /// </returns>
        public FileVersionCollection GetVersions(string fileName, string folder)
        {
            File file = GetDocumentItem(fileName, folder).File;
            return GetVersions(file);
        }

        #endregion

        #region GetVersion

        /// <summary>
        /// Gets the version for the item.
        /// </summary>
        /// <param name="id">The item id.</param>
        /// <param name="versionLabel">The version label.</param>
        /// <returns>
        /// A file version.
        /// </returns>
        public K2FileVersion GetVersion(int id, string versionLabel)
        {
            File file = GetDocumentItem(id).File;
            return GetVersion(file, versionLabel);
        }

        /// <summary>
        /// Gets the version for the item.
        /// </summary>
        /// <param name="fileName">The file name of the document.</param>
        /// <param name="folder">The folder where the document is stored.</param>
        /// <param name="versionLabel">The version label.</param>
        /// <returns>
        /// A file version.
        /// </returns>
        public K2FileVersion GetVersion(string fileName, string folder, string versionLabel)
        {
            File file = GetDocumentItem(fileName, folder).File;
            return GetVersion(file, versionLabel);
        }

        #endregion

        #region RestoreVersion

        /// <summary>
        /// Restores the version to the current version.
        /// </summary>
        /// <param name="id">The item id.</param>
        /// <param name="versionLabel">The version label.</param>
        public void RestoreVersion(int id, string versionLabel)
        {
            // The version-changing methods use GetDocument, which downloads the file contents
            // before the File is used.
            File file = GetDocument(id).File;
            RestoreVersion(file, versionLabel);
        }

        /// <summary>
        /// Restores the version to the current version.
        /// </summary>
        /// <param name="fileName">The file name of the document.</param>
        /// <param name="folder">The folder where the document is stored.</param>
        /// <param name="versionLabel">The version label.</param>
        public void RestoreVersion(string fileName, string folder, string versionLabel)
        {
            File file = GetDocument(fileName, folder).File;
            RestoreVersion(file, versionLabel);
        }

        #endregion

        #region DeleteVersions

        /// <summary>
        /// Deletes all versions for the item.
        /// </summary>
        /// <param name="id">The item id.</param>
        public void DeleteAllVersions(int id)
        {
            // Finds the file by id and passes it on to DeleteAllVersions(File).
            File file = GetDocument(id).File;
            DeleteAllVersions(file);
        }

        /// <summary>
        /// Deletes all versions for the item.
        /// </summary>
        /// <param name="fileName">The file name of the document.</param>
        /// <param name="folder">The folder where the document is stored.</param>
        public void DeleteAllVersions(string fileName, string folder)
        {
            File file = GetDocument(fileName, folder).File;
            DeleteAllVersions(file);
        }


        /// <summary>
        /// Removes all minor versions of the file.
        /// </summary>
        /// <param name="id">The item id.</param>
        public void DeleteMinorVersions(int id)
        {
            // Finds the file by id and passes it on to DeleteMinorVersions(File).
            File file = GetDocument(id).File;
            DeleteMinorVersions(file);
        }

        /// <summary>
        /// Removes all minor versions of the file.
        /// </summary>
        /// <param name="fileName">The file name of the document.</param>
        /// <param name="folder">The folder where the document is stored.</param>
        public void DeleteMinorVersions(string fileName, string folder)
        {
            File file = GetDocument(fileName, folder).File;
            DeleteMinorVersions(file);
        }


        /// <summary>
        /// Deletes the version for the item.
        /// </summary>
        /// <param name="id">The item id.</param>
        /// <param name="versionLabel">The version label.</param>
        public void DeleteVersion(int id, string versionLabel)
        {
            // Finds the file by id and passes it on to DeleteVersion(File, string).
            File file = GetDocument(id).File;
            DeleteVersion(file, versionLabel);
        }

        /// <summary>
        /// Deletes the version for the item.
        /// </summary>
        /// <param name="fileName">The file name of the document.</param>
        /// <param name="folder">The folder where the document is stored.</param>
        /// <param name="versionLabel">The version label.</param>
        public void DeleteVersion(string fileName, string folder, string versionLabel)
        {
            File file = GetDocument(fileName, folder).File;
            DeleteVersion(file, versionLabel);
        }

        #endregion

        #endregion (Source out) Action Definitions.

        #region (Source Out) Upload CALRELIO Form Actions.

        #region ExecutionPlan Version

        /// <remarks>
        /// PreviousAction: GetDocumentEvent, Set-pageToUpload;
        /// </remarks>
        public void UploadK2ListForms(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            List<CustomPage> customPages = planData.CustomPages;
            List list = planData.List;

            // ToDictionary throws ArgumentException when two custom pages share a Name, so
            // duplicate page names stop the upload before any file is sent.
            Dictionary<string, string> fileCollection = customPages.ToDictionary(customPage => customPage.Name, customPage => customPage.Content);
            this.UploadK2PagesLibraryItem(fileCollection, list, clientExecutionPlanContext.Context);
        }

        public void UploadK2ListForms(CustomPage customPage)
        {
            // Accepts only a list whose id matches the list titled K2Pages or Site Pages. The
            // second title is looked up only when the first does not match, because ||
            // short-circuits.
            if (List.Id.Equals(new ListFunctions(Context).GetListByTitle("K2Pages").Id) ||
                List.Id.Equals(new ListFunctions(Context).GetListByTitle("Site Pages").Id))
            {
                UploadFile(customPage.Content, customPage.Name, List, Context);
            }
            else
            {
                throw new Exception(Resources.error_UploadFormOnlyToSitePages);
            }
        }

        /// <summary>
        /// Uploads a name-to-content map into a pages library chosen by root folder name; the
        /// comparison is case-sensitive and RootFolder.Name must already be loaded. Each file is
        /// its own round trip, so a failure partway leaves the earlier files uploaded.
        /// </summary>
        private void UploadK2PagesLibraryItem(Dictionary<string, string> fileCollection, List list, Context context)
        {
            if (list.RootFolder.Name.Equals("K2Pages") ||
                list.RootFolder.Name.Equals("Site Pages") ||
                list.RootFolder.Name.Equals("SitePages"))
            {
                foreach (KeyValuePair<string, string> file in fileCollection)
                {
                    UploadFile(file.Value, file.Key, list, context);
                }
            }
            else
            {
                throw new Exception(Resources.error_UploadFormOnlyToSitePages);
            }
        }

        /// <remarks>
     /// PreviousAction: GetDocumentEvent;
     /// </remarks>
        public void UploadK2JavaScriptFiles(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // Uploads three embedded script resources under fixed file names into the list from
            // planData, with the same library check as the forms upload.
            dynamic planData = clientExecutionPlanContext.PlanData;

            List list = planData.List;

            // Create a library item
            Dictionary<string, string> fileCollection = new Dictionary<string, string>
            {
                {"jquery-2.1.1.min.js", Resources.jquery_2_1_1_min},
                {"k2helpers.js", Resources.k2helpers},
                {"k2helpers-min.js", Resources.k2helpersmin}
            };

            UploadK2PagesLibraryItem(fileCollection, list, clientExecutionPlanContext.Context);
        }
    
        // Upload files to root site library
        public void UploadK2JavascriptFiles()
        {
            // Same list check as UploadK2ListForms(CustomPage): it matches by list id, not by root
            // folder name as the plan version does.
            if (List.Id.Equals(new ListFunctions(Context).GetListByTitle("K2Pages").Id) ||
                List.Id.Equals(new ListFunctions(Context).GetListByTitle("Site Pages").Id))
            {
                UploadFile(Resources.jquery_2_1_1_min, "jquery-2.1.1.min.js", List, Context);
                UploadFile(Resources.k2helpers, "k2helpers.js", List, Context);
                UploadFile(Resources.k2helpersmin, "k2helpers-min.js", List, Context);
            }
            else
            {
                throw new Exception(Resources.error_UploadFormOnlyToSitePages);
            }
        }

        /// <summary>
        /// Encodes the text as UTF-8 and adds it to the list's root folder, replacing any existing
        /// file with that name. list.RootFolder.ServerRelativeUrl must already be loaded to build
        /// the URL.
        /// </summary>
        private static void UploadFile(string fileContent, string filename, List list, Context context)
        {
            FileCreationInformation file = new FileCreationInformation();
            file.Content = Encoding.UTF8.GetBytes(fileContent);
            file.Url = list.RootFolder.ServerRelativeUrl + "/" + filename;
            file.Overwrite = true;
            list.RootFolder.Files.Add(file);
            context.ClientContext.ExecuteQuery();
        }
        #endregion

        #endregion (Source out) Action Definitions.

        #region Add Document Permissions.

        /// <summary>
        /// Grants permission levels on one document to users or groups. Unique permissions are
        /// first broken off, copying the inherited assignments, then each principal is resolved and
        /// bound to the named role definitions.
        /// </summary>
        public void AddGroupOrUserPermissionForDocument(int id, string userOrGroup, string permissionLevel)
        {
            if (String.IsNullOrEmpty(userOrGroup))
                throw new ArgumentNullException(nameof(userOrGroup));

            if (String.IsNullOrEmpty("permissionLevel"))
                throw new ArgumentNullException(nameof(permissionLevel));

            FileInfoStruct docInfo = this.GetDocument(id);
            
            this.Context.ClientContext.Load(docInfo.ListItem, items => items.HasUniqueRoleAssignments);
            this.Context.ClientContext.ExecuteQuery();

            // BreakRoleInheritance(true, false) copies the current role assignments and leaves
            // child scopes alone. It runs only when the item does not already have unique
            // permissions.
            if (!docInfo.ListItem.HasUniqueRoleAssignments)
            {
                docInfo.ListItem.BreakRoleInheritance(true, false);
                this.Context.ClientContext.ExecuteQuery();
            }
            
            GroupFunctions groupFunctions = new GroupFunctions(this.Context);
            UserFunctions userFunctions = new UserFunctions(this.Context);

            RoleDefinitionBindingCollection roleDefinitionBindingCollection = new RoleDefinitionBindingCollection(this.Context.ClientContext);

            // Both inputs are split on semicolons with empty entries dropped, so GroupA;;UserB
            // gives two principals.
            string[] userOrGroups = userOrGroup.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            string[] permissionLevels = permissionLevel.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string grpName in userOrGroups)
            {
                // Each name is tried as a group first, then as a user, where only the first match
                // is used. A name that matches neither is skipped without error.
                Group group = groupFunctions.GetGroup(grpName, false);
                if (group != null)
                {
                    foreach (string permLevel in permissionLevels)
                    {
                        // Permission level names are lowercased before GetByName, so Contribute is
                        // looked up as contribute.
                        string level = permLevel.ToLower();
                        roleDefinitionBindingCollection.Add(this.Context.ClientContext.Web.RoleDefinitions.GetByName(level));
                    }

                    docInfo.ListItem.RoleAssignments.Add(group, roleDefinitionBindingCollection);
                    this.Context.ClientContext.ExecuteQuery();
                }
                else
                {
                    List<User> u = userFunctions.GetUser(grpName, false);
                    if (u.Count > 0)
                    {
                        foreach (string permLevel in permissionLevels)
                        {
                            string level = permLevel.ToLower();
                            roleDefinitionBindingCollection.Add(this.Context.ClientContext.Web.RoleDefinitions.GetByName(level));
                        }

                        docInfo.ListItem.RoleAssignments.Add(u[0], roleDefinitionBindingCollection);
                        this.Context.ClientContext.ExecuteQuery();
                    }
                }
            }
        }

        #endregion

        #region Delete Document Permissions.

        /// <summary>
        /// ResetRoleInheritance drops the document's unique permissions so it inherits from its
        /// parent again.
        /// </summary>
        public void DeleteUniquePermission(int id)
        {
            FileInfoStruct docInfo = GetDocument(id);
            docInfo.ListItem.ResetRoleInheritance();

            Context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// Breaks inheritance unconditionally, copying the current assignments into the new unique
        /// set.
        /// </summary>
        public void StopInheritingPermission(int id)
        {
            FileInfoStruct docInfo = GetDocument(id);
            docInfo.ListItem.BreakRoleInheritance(true, false);

            Context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// Removes role assignments for each semicolon-separated name. Groups are removed through
        /// the Groups collection, users through GetByPrincipal; names matching neither are skipped.
        /// </summary>
        public void RemoveGroupOrUserPermission(int id, string userOrGroup)
        {
            if (String.IsNullOrEmpty(userOrGroup))
                throw new ArgumentNullException(nameof(userOrGroup));

            GroupFunctions groupFunctions = new GroupFunctions(this.Context);
            UserFunctions userFunctions = new UserFunctions(this.Context);

            var splitString = userOrGroup.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

            FileInfoStruct docInfo = this.GetDocument(id);

            foreach (string grpName in splitString)
            {
                Group group = groupFunctions.GetGroup(grpName, false);
                if (group != null)
                {
                    docInfo.ListItem.RoleAssignments.Groups.Remove(group);
                    this.Context.ClientContext.ExecuteQuery();
                }
                else
                {
                    List<User> foundUser = userFunctions.GetUser(grpName, false);
                    if (foundUser.Count > 0)
                    {
                        try
                        {
                            // A user who has no assignment on the item makes the server call fail;
                            // that ServerException is caught, so the loop goes on to the next
                            // name.
                            docInfo.ListItem.RoleAssignments.GetByPrincipal(foundUser[0]).DeleteObject();
                            this.Context.ClientContext.ExecuteQuery();
                        }
                        catch (ServerException)
                        {
                            // Principal not found.
                        }
                    }
                }
            }
        }

        #endregion

        #region (Destination in) Save Document Actions.

        #region ExecutionPlan Version.

        /// <remarks>
        /// PreviousAction: GetDocumentEvent;
        /// </remarks>
        public FileInfoStruct SaveDocument(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // Writes the FileInfoStruct bytes from an earlier GetDocument action to a local path,
            // then returns the same struct unchanged for the next action.
            dynamic planData = clientExecutionPlanContext.PlanData;

            FileInfoStruct fileInfoStruct = planData.FileInfoStruct;
            string fileLocation = planData.FileLocation;

            // A backslash is added only when missing: C:\Out with a.docx gives C:\Out\a.docx, and
            // C:\Out\ gives the same path. File.WriteAllBytes replaces any existing file there.
            System.IO.File.WriteAllBytes(fileLocation + (fileLocation.EndsWith(@"\", StringComparison.OrdinalIgnoreCase) ? fileInfoStruct.File.Name : @"\" + fileInfoStruct.File.Name),
                                fileInfoStruct.FileContents);

            return fileInfoStruct;
        }

        #endregion

        #endregion (Destination in) Action Definitions.
    }
}
