/*
 * Creates, finds, updates, renames, deletes, copies and moves document sets in a SharePoint list
 * through the client object model, using list item and document helpers inherited from
 * DocumentFunctions. A set is recognized by a content type id that starts with 0x0120D520, so
 * derived content types count too. Plan steps read their inputs from the dynamic PlanData of an
 * execution plan context, and they run ExecuteQuery only when they are terminal, so earlier steps
 * leave work queued. The operations take explicit arguments, find the set by name and folder or by
 * id, and execute at once. Copy builds a second instance bound to the destination site and list
 * and reuses the same helpers there.
 */
namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Linq.Expressions;

    using Microsoft.SharePoint.Client;

    using SourceCode.SharePoint15.Client.Properties;
    using SourceCode.SharePoint15.Client.Shared;

    /// <summary>
    /// The document sets of a library: folders whose content type derives from the document set
    /// content type (0x0120D520), with metadata of their own and the documents they hold.
    /// </summary>
    public class DocumentSetFunctions : DocumentFunctions
    {
        private const string DocumentSetContentTypeId = "0x0120D520";

        /// <summary>
        /// Only the three-argument constructor sets this. CreateDocumentSet(folderPath, fields)
        /// reads its StringId, so that overload needs an instance built with a content type.
        /// </summary>
        private readonly ContentType _documentSetContentType;

        /// <summary>
        /// Leaves Context, List and the content type unset. The plan steps either set Context and
        /// List from the plan or use the plan's context directly.
        /// </summary>
        public DocumentSetFunctions()
        {
        }

        public DocumentSetFunctions(Context context, List list, ContentType contentType)
            : base(context, list)
        {
            _documentSetContentType = contentType;
        }

        #region Plan steps

        /// <summary>
        /// The plan step that creates the document set named by FolderPath in the plan's List,
        /// with the content type ContentTypeID and the plan's Queryfields as its metadata.
        /// </summary>
        public ListItem CreateDocumentSet(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // PlanData is dynamic, so member names such as FolderPath and Queryfields are bound at
            // run time, and a missing member throws at run time rather than failing to compile.
            dynamic planData = clientExecutionPlanContext.PlanData;
            // Context and List are assigned before AddDocumentSetItem because it reads both of
            // them.
            Context = clientExecutionPlanContext.Context;
            List = planData.List;

            string name = planData.FolderPath;
            string contentTypeId = planData.ContentTypeID;
            // Folder is optional, so its presence is checked first. A null parent puts the set in
            // the list root.
            string parentFolder = clientExecutionPlanContext.PropertyExistsInPlanData("Folder") ? planData.Folder : null;
            IList<RuntimeField> fields = planData.Queryfields;

            var item = AddDocumentSetItem(parentFolder, name, contentTypeId);
            // Name fields are left out of the metadata because AddDocumentSetItem has already set
            // the name as the leaf name and the Title.
            UpdateMetadataFields(item, null, fields.Where(f => !IsNameField(f)).ToList());
            item.Update();
            // Stores the item back into the plan so a later step can use it; RenameDocumentSet,
            // for example, reads planData.ListItem.
            planData.ListItem = item;

            // AddDocumentSetItem has already executed one query to load the root folder. The
            // Update queued after it is sent here only when this step is terminal; otherwise a
            // later step sends it.
            if (clientExecutionPlanContext.IsTerminal)
            {
                Context.ClientContext.ExecuteQuery();
            }

            return item;
        }

        /// <summary>
        /// The plan step for the document sets of the plan's List that its query selects.
        /// </summary>
        public IList<ListItem> GetDocumentSets(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // IsDocumentSet filters in memory after ListItemFunctions has run the plan's query,
            // and it reads ContentType.Id, which must be among the loaded properties.
            return new ListItemFunctions().GetListItems(clientExecutionPlanContext).Where(IsDocumentSet).ToList();
        }

        /// <summary>
        /// The plan step for the page of the plan's list items that are document sets.
        /// </summary>
        public IList<ListItem> GetPagedAndSortedDocumentSets(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // Paging happens before this filter, so a page can hold fewer items than the page
            // size. For example, a page of 10 items that includes 3 plain folders gives 7 sets.
            return new ListItemFunctions().GetPagedAndSortedListItems(clientExecutionPlanContext).Where(IsDocumentSet).ToList();
        }

        /// <summary>
        /// The plan step that gives the plan's ListItem the name NewFileName.
        /// </summary>
        public ListItem RenameDocumentSet(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            ListItem item = planData.ListItem;
            string newName = planData.NewFileName;

            // Rename only queues the change. The Load below asks for the values callers read, and
            // both reach the server in the same ExecuteQuery when the step is terminal.
            Rename(item, newName);
            clientExecutionPlanContext.Context.ClientContext.Load(item, i => i.Id, i => i.DisplayName, i => i.Folder.ServerRelativeUrl);

            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }

            return item;
        }

        #endregion

        #region Operations

        /// <summary>
        /// Creates the document set named by the LinkFilename (or Title) field in folderPath, with
        /// the other fields as its metadata.
        /// </summary>
        public ListItem CreateDocumentSet(string folderPath, IList<RuntimeField> fields)
        {
            var nameField = fields.FirstOrDefault(IsNameField);
            // The null-conditional chain treats a missing name field, a null value and an empty
            // string alike: each throws ArgumentException with an empty name in the message.
            if (string.IsNullOrEmpty(nameField?.Value?.ToString()))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Resources.error_DocSetNotFound, string.Empty));
            }

            var item = AddDocumentSetItem(folderPath, nameField.Value.ToString(), _documentSetContentType.StringId);
            UpdateMetadataFields(item, null, fields.Where(f => !IsNameField(f)).ToList());
            item.Update();
            // The single ExecuteQuery in LoadDocumentSet sends the add, the metadata update and
            // the load together.
            return LoadDocumentSet(item);
        }

        /// <summary>
        /// The document sets in folderPath that match the fields, all levels down when
        /// recursiveAll is set; a row limit of 0 sets no limit.
        /// </summary>
        public IList<ListItem> GetDocumentSets(string folderPath, IList<RuntimeField> fields, uint rowLimit, bool recursiveAll)
        {
            // Null fields become an empty list, so no field filter applies. Only folder items are
            // requested, and folders that are not sets are then dropped.
            return GetListItems(fields ?? new List<RuntimeField>(), folderPath, false, rowLimit, FileSystemObjectType.Folder, recursiveAll, null)
                .Where(IsDocumentSet).ToList();
        }

        /// <summary>
        /// The document set with the name in folderPath; null when there is none, unless
        /// throwIfNotFound is set.
        /// </summary>
        public ListItem GetDocumentSet(string name, string folderPath, bool throwIfNotFound)
        {
            // Loads the id, display name, content type id and folder url and name, which
            // IsDocumentSet, DocumentSetPath and Copy read later.
            var item = GetListItem(name, folderPath, false, true, i => i.Id, i => i.DisplayName, i => i.ContentType.Id, i => i.Folder.ServerRelativeUrl, i => i.Folder.Name);
            // An item that exists but is a plain folder is handled like no item: it throws when
            // throwIfNotFound is set and otherwise returns null.
            if ((item == null || !IsDocumentSet(item)) && throwIfNotFound)
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_DocSetNotFound, name));
            }

            return item != null && IsDocumentSet(item) ? item : null;
        }

        /// <summary>
        /// The document set with the item id; throws when the item is none.
        /// </summary>
        public ListItem GetDocumentSet(int id)
        {
            // A found item that is not a document set throws, with the id in the message.
            var item = GetListItem(id, false, i => i.Id, i => i.DisplayName, i => i.ContentType.Id, i => i.Folder.ServerRelativeUrl, i => i.Folder.Name);
            if (!IsDocumentSet(item))
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_DocSetNotFound, id));
            }

            return item;
        }

        /// <summary>
        /// The documents of the document set, those of its sub folders too.
        /// </summary>
        public FileInfoStruct[] GetDocumentSetDocuments(string name, string folderPath)
        {
            // The lookup uses throwIfNotFound, so a missing name throws before DocumentSetPath
            // could receive null.
            return GetDocuments(DocumentSetPath(GetDocumentSet(name, folderPath, true)), 0, true);
        }

        public FileInfoStruct[] GetDocumentSetDocuments(int id)
        {
            return GetDocuments(DocumentSetPath(GetDocumentSet(id)), 0, true);
        }

        public ListItem UpdateDocumentSet(string name, string folderPath, IList<RuntimeField> fields)
        {
            // The private UpdateDocumentSet writes every given field and does not filter name
            // fields, unlike create and copy.
            return UpdateDocumentSet(GetDocumentSet(name, folderPath, true), fields);
        }

        public ListItem UpdateDocumentSet(int id, IList<RuntimeField> fields)
        {
            return UpdateDocumentSet(GetDocumentSet(id), fields);
        }

        public void DeleteDocumentSet(string name, string folderPath)
        {
            // Delete runs ExecuteQuery itself, so the set is removed before this returns.
            Delete(GetDocumentSet(name, folderPath, true));
        }

        public void DeleteDocumentSet(int id)
        {
            Delete(GetDocumentSet(id));
        }

        public ListItem RenameDocumentSet(string name, string folderPath, string newName)
        {
            var item = GetDocumentSet(name, folderPath, true);
            // Rename writes both FileLeafRef and Title, so the folder name and the title stay
            // equal.
            Rename(item, newName);
            return LoadDocumentSet(item);
        }

        public ListItem RenameDocumentSet(int id, string newName)
        {
            var item = GetDocumentSet(id);
            Rename(item, newName);
            return LoadDocumentSet(item);
        }

        /// <summary>
        /// Copies the document set, its metadata and documents, to the list (given by id or title)
        /// of the destination site, into destinationFolderPath; an existing set of that name is
        /// kept and its documents overwritten when overwrite is set.
        /// </summary>
        public ListItem CopyDocumentSet(string name, string folderPath, string destinationSiteUrl, string destinationList, string destinationFolderPath, bool overwrite, bool ignoreConflicts)
        {
            return Copy(GetDocumentSet(name, folderPath, true), destinationSiteUrl, destinationList, destinationFolderPath, overwrite, ignoreConflicts);
        }

        public ListItem CopyDocumentSet(int id, string destinationSiteUrl, string destinationList, string destinationFolderPath, bool overwrite, bool ignoreConflicts)
        {
            return Copy(GetDocumentSet(id), destinationSiteUrl, destinationList, destinationFolderPath, overwrite, ignoreConflicts);
        }

        /// <summary>
        /// Copies the document set as CopyDocumentSet does, then deletes it here.
        /// </summary>
        public ListItem MoveDocumentSet(string name, string folderPath, string destinationSiteUrl, string destinationList, string destinationFolderPath, bool overwrite, bool ignoreConflicts)
        {
            var source = GetDocumentSet(name, folderPath, true);
            // Delete runs only after Copy returns, so if copying throws, the source set stays in
            // place.
            var copy = Copy(source, destinationSiteUrl, destinationList, destinationFolderPath, overwrite, ignoreConflicts);
            Delete(source);
            return copy;
        }

        public ListItem MoveDocumentSet(int id, string destinationSiteUrl, string destinationList, string destinationFolderPath, bool overwrite, bool ignoreConflicts)
        {
            var source = GetDocumentSet(id);
            var copy = Copy(source, destinationSiteUrl, destinationList, destinationFolderPath, overwrite, ignoreConflicts);
            Delete(source);
            return copy;
        }

        #endregion

        #region Helpers

        private static bool IsDocumentSet(ListItem item)
        {
            // StartsWith is used instead of equality so that content types derived from the
            // document set, whose ids extend this prefix, also match. Case is ignored.
            return item.ContentType.Id.StringValue.StartsWith(DocumentSetContentTypeId, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsNameField(RuntimeField field)
        {
            // Both internal names count as the name field. Create, plan create and copy exclude
            // them from metadata because the name is set separately.
            return field.InternalName.Equals("LinkFilename") || field.InternalName.Equals("FileLeafRef");
        }

        private ListItem AddDocumentSetItem(string parentFolderPath, string name, string contentTypeId)
        {
            // The root folder url is needed to build FolderUrl, which costs one round trip on
            // every call.
            Context.ClientContext.Load(List, l => l.RootFolder.ServerRelativeUrl);
            Context.ClientContext.ExecuteQuery();

            var creationInformation = new ListItemCreationInformation
            {
                UnderlyingObjectType = FileSystemObjectType.Folder,
                LeafName = name
            };
            // A null or empty parent leaves FolderUrl unset, so the set is created in the list
            // root.
            if (!string.IsNullOrEmpty(parentFolderPath))
            {
                creationInformation.FolderUrl = UrlFunctions.GetFormattedRelativeUrl(List.RootFolder.ServerRelativeUrl, true, true) + UrlFunctions.GetFormattedRelativeUrl(parentFolderPath, false);
            }

            var item = List.AddItem(creationInformation);
            // Setting ContentTypeId on the new folder item is what makes it a document set rather
            // than a plain folder, and Title mirrors the name.
            item["ContentTypeId"] = contentTypeId;
            item["Title"] = name;
            return item;
        }

        private ListItem UpdateDocumentSet(ListItem item, IList<RuntimeField> fields)
        {
            UpdateMetadataFields(item, null, fields);
            item.Update();
            return LoadDocumentSet(item);
        }

        private static void Rename(ListItem item, string newName)
        {
            item["FileLeafRef"] = newName;
            item["Title"] = newName;
            item.Update();
        }

        private void Delete(ListItem item)
        {
            item.DeleteObject();
            Context.ClientContext.ExecuteQuery();
        }

        private ListItem LoadDocumentSet(ListItem item)
        {
            Context.ClientContext.Load(item, i => i.Id, i => i.DisplayName, i => i.ContentType.Id, i => i.Folder.ServerRelativeUrl, i => i.Folder.Name);
            Context.ClientContext.ExecuteQuery();
            return item;
        }

        private string DocumentSetPath(ListItem item)
        {
            Context.ClientContext.Load(List, l => l.RootFolder.ServerRelativeUrl);
            Context.ClientContext.ExecuteQuery();
            // Removes the root url prefix and the surrounding slashes. For example, a root of
            // /sites/a/Docs and a set folder of /sites/a/Docs/Sub/Set give Sub/Set.
            return item.Folder.ServerRelativeUrl.Substring(List.RootFolder.ServerRelativeUrl.Length).Trim('/');
        }

        private ListItem Copy(ListItem source, string destinationSiteUrl, string destinationList, string destinationFolderPath, bool overwrite, bool ignoreConflicts)
        {
            // The content type name is loaded because the destination content type is matched by
            // name. The documents are read before any destination work, with false where
            // GetDocumentSetDocuments passes true.
            Context.ClientContext.Load(source, i => i.ContentType.Name);
            Context.ClientContext.ExecuteQuery();
            var documents = GetDocuments(DocumentSetPath(source), 0, false);

            // Uri equality decides whether this is the same site. On the same site the current
            // context is reused; otherwise a new Context is built for the destination from the
            // current one.
            var destinationContext = new Uri(Context.SiteUrl) == new Uri(destinationSiteUrl) ? Context : new Context(destinationSiteUrl, Context);
            var lists = destinationContext.ClientContext.Web.Lists;
            Guid destinationListId;
            // A destinationList that parses as a Guid is used as the list id, and any other value
            // is used as the title.
            var targetList = Guid.TryParse(destinationList, out destinationListId) ? lists.GetById(destinationListId) : lists.GetByTitle(destinationList);
            destinationContext.ClientContext.Load(targetList, l => l.Fields, l => l.RootFolder.ServerRelativeUrl, l => l.ContentTypes.Include(ct => ct.Name, ct => ct.StringId));
            destinationContext.ClientContext.ExecuteQuery();

            var target = new DocumentSetFunctions(destinationContext, targetList, targetList.ContentTypes.FirstOrDefault(ct => ct.Name == source.ContentType.Name));
            // The destination list must have a content type with the same name as the source's
            // content type, or the copy throws.
            if (target._documentSetContentType == null)
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_DocSetNotFound, source.DisplayName));
            }

            var copy = target.GetDocumentSet(source.DisplayName, destinationFolderPath, false);
            // An existing set with the same name throws only when both overwrite and
            // ignoreConflicts are false. With either flag set, it is reused, and a new set is
            // created only when none exists.
            if (copy != null && !overwrite && !ignoreConflicts)
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_FileWithNameNotFound, source.DisplayName));
            }

            if (copy == null)
            {
                copy = target.AddDocumentSetItem(destinationFolderPath, source.DisplayName, target._documentSetContentType.StringId);
            }

            // The metadata comes from AddFieldsToRecreate over the source item and the destination
            // list's fields. Name fields are dropped because the set already has its name.
            target.UpdateMetadataFields(copy, null, AddFieldsToRecreate(source, targetList.Fields).Where(f => !IsNameField(f)).ToList());
            copy.Update();
            // This executes the queued create and update and loads Folder, which the uploads below
            // use as their target.
            target.LoadDocumentSet(copy);

            var files = new FileFunctions(destinationContext, targetList);
            foreach (var document in documents)
            {
                // Files are overwritten when either flag is set, so ignoreConflicts also replaces
                // documents with the same name.
                files.UploadFile(document.File.Name, copy.Folder, document.FileContents, overwrite || ignoreConflicts);
            }

            return copy;
        }

        #endregion
    }
}
