/*
 * Manages SharePoint lists, their content types, document templates, fields and folders through
 * the client object model held by the shared Context. Each public method either queues changes on
 * Context.ClientContext and ends with ExecuteQuery, or loads a list or query and returns the
 * loaded objects. Overloads taking a title or Guid resolve the List first through GetListByTitle
 * or GetListById, then delegate to the overload that takes the List itself. Folder creation walks
 * a path one segment at a time: it reuses folders that already exist and creates the rest.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace SourceCode.SharePoint.Client
{
    public partial class ListFunctions : ListBaseFunctions
    {
        public ListFunctions(Context context) : base(context)
        { }

        /// <summary>
        /// Queues the new list on the web's Lists collection, then passes it to loadList and
        /// returns the same List object.
        /// </summary>
        public List CreateList(string title, string description, QuickLaunchOptions quickLaunchOptions, int listTemplateType)
        {
            List newList = null;

            ListCreationInformation createInformation = new ListCreationInformation();
            createInformation.Description = description;
            // This is the same fixed value for every call, whatever list template type is
            // requested.
            createInformation.DocumentTemplateType = 1;
            createInformation.QuickLaunchOption = quickLaunchOptions;
            createInformation.TemplateType = listTemplateType;
            createInformation.Title = title;

            newList = this.Context.ClientContext.Web.Lists.Add(createInformation);
            this.loadList(newList);

            return newList;
        }

        /// <summary>
        /// Casts the enum to its integer value and delegates, so both overloads share one creation
        /// path.
        /// </summary>
        public List CreateList(string title, string description, QuickLaunchOptions quickLaunchOptions, ListTemplateType listTemplateType)
        {
            return this.CreateList(title, description, quickLaunchOptions, (int)listTemplateType);
        }

        /// <summary>
        /// The list is looked up by its current title, and newTitle renames it. The returned object
        /// is the same one the shared overload updated.
        /// </summary>
        public List UpdateList(
            string title, string newTitle, string description, bool? contentTypesEnabled,
            bool? enableAttachments, bool? enableFolderCreation, bool? enableMinorVersions,
            bool? enableModeration, bool? enableVersioning, bool? forceCheckout, bool? hidden,
            bool? noCrawl, bool? onQuickLaunch)
        {
            List list = this.GetListByTitle(title);
            this.UpdateList(list, newTitle, description, contentTypesEnabled, enableAttachments, enableFolderCreation, enableMinorVersions, enableModeration, enableVersioning, forceCheckout, hidden, noCrawl, onQuickLaunch);

            return list;
        }

        public List UpdateList(
            Guid id, string title, string description, bool? contentTypesEnabled,
            bool? enableAttachments, bool? enableFolderCreation, bool? enableMinorVersions,
            bool? enableModeration, bool? enableVersioning, bool? forceCheckout, bool? hidden,
            bool? noCrawl, bool? onQuickLaunch)
        {
            List list = this.GetListById(id);
            this.UpdateList(list, title, description, contentTypesEnabled, enableAttachments, enableFolderCreation, enableMinorVersions, enableModeration, enableVersioning, forceCheckout, hidden, noCrawl, onQuickLaunch);

            return list;
        }

        /// <summary>
        /// Changes only the properties whose arguments carry a value. For example, passing
        /// enableVersioning true with every other argument null changes EnableVersioning alone.
        /// </summary>
        public void UpdateList(
            List list, string title, string description, bool? contentTypesEnabled,
            bool? enableAttachments, bool? enableFolderCreation, bool? enableMinorVersions,
            bool? enableModeration, bool? enableVersioning, bool? forceCheckout, bool? hidden,
            bool? noCrawl, bool? onQuickLaunch)
        {
            // A null or empty title leaves the current title in place, so a list cannot be renamed
            // to an empty title here.
            if (!string.IsNullOrEmpty(title))
            { list.Title = title; }

            // This check differs from the title check: only null is skipped, so an empty string
            // clears the description.
            if (description != null)
            { list.Description = description; }

            if (contentTypesEnabled.HasValue)
            { list.ContentTypesEnabled = contentTypesEnabled.Value; }

            if (enableAttachments.HasValue)
            { list.EnableAttachments = enableAttachments.Value; }

            if (enableFolderCreation.HasValue)
            { list.EnableFolderCreation = enableFolderCreation.Value; }

            if (enableMinorVersions.HasValue)
            { list.EnableMinorVersions = enableMinorVersions.Value; }

            if (enableModeration.HasValue)
            { list.EnableModeration = enableModeration.Value; }

            if (enableVersioning.HasValue)
            { list.EnableVersioning = enableVersioning.Value; }

            if (forceCheckout.HasValue)
            { list.ForceCheckout = forceCheckout.Value; }

            if (hidden.HasValue)
            { list.Hidden = hidden.Value; }

            if (noCrawl.HasValue)
            { list.NoCrawl = noCrawl.Value; }

            if (onQuickLaunch.HasValue)
            { list.OnQuickLaunch = onQuickLaunch.Value; }

            // All property changes go to the server together in one Update and one ExecuteQuery
            // round trip.
            list.Update();
            this.Context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// DeleteObject only queues the deletion. It takes effect on the ExecuteQuery that follows.
        /// </summary>
        public void DeleteList(string title)
        {
            List list = this.GetListByTitle(title);
            list.DeleteObject();
            this.Context.ClientContext.ExecuteQuery();
        }

        public void DeleteList(Guid id)
        {
            List list = this.GetListById(id);
            list.DeleteObject();
            this.Context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// The content type is resolved by name or id through getContentType before the shared
        /// overload attaches it.
        /// </summary>
        public void AddExistingContentType(Guid id, string contentTypeNameOrId, bool enableMultipleContentTypes)
        {
            List list = this.GetListById(id);
            ContentType contentType = this.getContentType(contentTypeNameOrId);

            this.AddExistingContentType(list, contentType, enableMultipleContentTypes);
        }

        public void AddExistingContentType(string title, string contentTypeNameOrId, bool enableMultipleContentTypes)
        {
            List list = this.GetListByTitle(title);
            ContentType contentType = this.getContentType(contentTypeNameOrId);

            this.AddExistingContentType(list, contentType, enableMultipleContentTypes);
        }

        /// <summary>
        /// Reads AllowContentTypes and ContentTypesEnabled from the client object, so both must
        /// already be loaded on the list passed in.
        /// </summary>
        public void AddExistingContentType(List list, ContentType contentType, bool enableMultipleContentTypes)
        {
            // If either flag is false, enableMultipleContentTypes decides between turning content
            // types on and failing. Only ContentTypesEnabled is set; AllowContentTypes is left as
            // it is.
            if (!list.AllowContentTypes || !list.ContentTypesEnabled)
            {
                if (enableMultipleContentTypes)
                {
                    list.ContentTypesEnabled = true;
                }
                else
                {
                    throw new Exception(Resources.error_ListDoesNotAllowMultipleContentTypes);
                }
            }

            // The enabling change and the content type addition are sent in the same round trip.
            list.ContentTypes.AddExistingContentType(contentType);
            list.Update();
            this.Context.ClientContext.ExecuteQuery();
        }

        public void RemoveContentType(string title, string contentTypeNameOrId)
        {
            List list = this.GetListByTitle(title);
            ContentType contentType = this.getContentType(contentTypeNameOrId);

            this.RemoveContentType(list, contentType);
        }

        public void RemoveContentType(Guid id, string contentTypeNameOrId)
        {
            List list = this.GetListById(id);
            ContentType contentType = this.getContentType(contentTypeNameOrId);

            this.RemoveContentType(list, contentType);
        }

        public void RemoveContentType(List list, ContentType contentType)
        {
            // The content type is looked up on the list by the id of the one passed in, or by the
            // id of its parent. It must already be on the list, or the server round trip fails.
            var listContentTypes = this.Context.ClientContext.LoadQuery(list.ContentTypes.Include(ct => ct.Id, ct => ct.Parent.Id));
            // The LoadQuery result stays empty until this round trip runs, so it must come before
            // the search on the next line.
            this.Context.ClientContext.ExecuteQuery();
            // Ids are compared as strings, and the first match wins. If nothing matches, the
            // passed id is used directly through GetById.
            var listContentType = listContentTypes.FirstOrDefault(ct => ct.Id.ToString() == contentType.Id.ToString() || ct.Parent.Id.ToString() == contentType.Id.ToString());
            (listContentType ?? list.ContentTypes.GetById(contentType.Id.ToString())).DeleteObject();
            this.Context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// fileContents must be Base64 text, because Convert.FromBase64String throws a
        /// FormatException on anything else before any upload starts.
        /// </summary>
        public string AddDocumentTemplate(List list, string fileName, string fileContents)
        {
            var fileFunc = new FileFunctions(this.Context, list);
            // Reads RootFolder.ServerRelativeUrl, so the list's root folder must be loaded. For a
            // root of "/sites/a/Docs", the value is "/sites/a/Docs/Forms".
            var rootUrl = list.RootFolder.ServerRelativeUrl + "/Forms";

            fileFunc.uploadDocument(
                fileName,
                (Folder)null,
                Convert.FromBase64String(fileContents),
                true);

            // The template URL is set to the Forms folder path only, without fileName appended.
            list.DocumentTemplateUrl = rootUrl;
            list.Update();
            this.Context.ClientContext.ExecuteQuery();

            // Returns the value just assigned on the client object, which is the Forms folder
            // path.
            return list.DocumentTemplateUrl;
        }

        /// <summary>
        /// The file is removed from the list's Forms folder, and the template URL is then replaced
        /// by the caller's value in a separate update and round trip.
        /// </summary>
        public void DeleteDocumentTemplate(List list, string fileName, string newDocumentTemplateUrl)
        {
            var fileFunc = new FileFunctions(this.Context, list);

            fileFunc.deleteFile(list.RootFolder.ServerRelativeUrl + "/Forms", fileName);

            list.DocumentTemplateUrl = newDocumentTemplateUrl;
            list.Update();
            this.Context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// Loads the list's Fields collection in its own round trip and returns the populated
        /// collection.
        /// </summary>
        public FieldCollection GetFields(List list)
        {
            this.Context.ClientContext.Load(list, l => l.Fields);
            this.Context.ClientContext.ExecuteQuery();

            return list.Fields;
        }
		
		/// <summary>
		/// Delegates to getFieldByTitleOrInternalName with false as the third argument.
		/// </summary>
		public Field GetField(List list, string titleOrInternalName)
        {
            return getFieldByTitleOrInternalName(list, titleOrInternalName, false);
        }

        /// <summary>
        /// GetByTitle only builds a lookup. The List returned is whatever loadList gives back for
        /// it.
        /// </summary>
        public List GetListByTitle(string listTitle)
        {
            List list = this.Context.ClientContext.Web.Lists.GetByTitle(listTitle);

            return this.loadList(list);
        }

        /// <summary>
        /// Matches on the name of the list's root folder, which is part of the list URL, not on the
        /// display title. For example, a list titled "Project Docs" stored at ".../ProjDocs" is
        /// found by "ProjDocs".
        /// </summary>
        public List GetListByName(string listName)
        {
            var query = from l in this.Context.ClientContext.Web.Lists
                        where l.RootFolder.Name == listName
                        select l;

            var result = this.Context.ClientContext.LoadQuery(query);
            this.Context.ClientContext.ExecuteQuery();

            // If several lists share the folder name, the first one the query returned is used.
            if (result.Count() > 0)
            {
                var list = result.First();
                this.Context.ClientContext.ExecuteQuery();

                return this.loadList(list);
            }

            // Reached only when no list has a root folder with that name.
            throw new Exception(Resources.error_ListNotFound);
        }

        public List GetListById(Guid listId)
        {
            List list = this.Context.ClientContext.Web.Lists.GetById(listId);

            return this.loadList(list);
        }

        /// <summary>
        /// Every overload below ends here: the query is loaded and executed in one round trip, then
        /// copied into an array.
        /// </summary>
        public List[] GetLists(IQueryable<List> query)
        {
            var result = this.Context.ClientContext.LoadQuery(query);
            this.Context.ClientContext.ExecuteQuery();
            
            return result.ToArray();
        }

        public List[] GetLists(bool includeCollections)
        {
            return this.GetLists(this.getListsQuery(includeCollections));
        }

        public List[] GetLists(bool includeCollections, Dictionary<string, string> searchFields)
        {
            return this.GetLists(this.getListsQuery(includeCollections, searchFields));
        }

        public List[] GetLists(bool includeCollections, BaseType baseType)
        {
            return this.GetLists(this.getListsQuery(includeCollections, baseType));
        }

        /// <summary>
        /// Reuses the search-field query with a single "ListTemplateId" entry holding the id as
        /// text.
        /// </summary>
        public List[] GetLists(bool includeCollections, int listTemplateTypeId)
        {
            return this.GetLists(this.getListsQuery(includeCollections, new Dictionary<string, string> { { "ListTemplateId", listTemplateTypeId.ToString() } }));
        }

        /// <summary>
        /// A null or empty path returns the list's root folder unchanged. Otherwise each path
        /// segment is looked up, and missing ones are created. For "A/B/C" where A exists but B
        /// does not, A is reused, B is created under A, and C is created without a lookup.
        /// </summary>
        public Folder CreateFolder(List list, string folderPath)
        {
            Folder folder = list.RootFolder;

            if (!string.IsNullOrEmpty(folderPath))
            {
                // A path that already starts with the list's root URL is cut down to a
                // list-relative path. The folder names that remain keep their case.
                if (folderPath.StartsWith(list.RootFolder.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase))
                    folderPath = folderPath.Substring(list.RootFolder.ServerRelativeUrl.Length);

                // Once one segment is missing, every deeper segment must be missing too, so
                // lookups stop and only creation continues.
                bool folderCreationStarted = false;
                // Empty entries are dropped, so "/A//B/" yields the same segments as "A/B".
                var folderNames = folderPath.Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                var folderRelativeUri = string.Empty;
                // The base from UrlFunctions.RemoveSubSite has trailing slashes trimmed so it can
                // be joined directly to the root folder's server-relative URL.
                var subSite = UrlFunctions.RemoveSubSite(this.Context).TrimEnd(new char[] { '/' });
                var parentFolderUrl = subSite + list.RootFolder.ServerRelativeUrl;
                string lastFolderUrl = parentFolderUrl; 

                foreach (var name in folderNames)
                {
                    // Whitespace around each segment is trimmed, so " A / B " names the folders
                    // "A" and "B".
                    var folderName = name.Trim();
                    // folderRelativeUri grows by one segment each pass: "A/", then "A/B/", then
                    // "A/B/C/". It is the path handed to getFolder and AddFolder.
                    folderRelativeUri += string.Format(CultureInfo.InvariantCulture, "{0}/", folderName);
                    var currentFolderUrl = parentFolderUrl.TrimEnd(new char[] { '/' }) + "/" + folderRelativeUri;

                    // lastFolderUrl still holds the previous segment's URL here, so it serves as
                    // the parent for the new folder.
                    if (folderCreationStarted)
                    {
                        folder = this.AddFolder(list, folder, lastFolderUrl, folderName, folderRelativeUri);
                    }
                    else
                    {
                        // A null result from getFolder is treated as a missing folder and switches
                        // the loop into creation mode.
                        Folder tmpFolder = null;
                        tmpFolder = this.getFolder(list, folderRelativeUri);

                        if(tmpFolder != null)
                        {
                            this.Context.ClientContext.Load(tmpFolder, f => f.ServerRelativeUrl);
                            this.Context.ClientContext.ExecuteQuery();
                            folder = tmpFolder;
                            lastFolderUrl = currentFolderUrl;
                        }
                        else
                        {
                            folderCreationStarted = true;
                            folder = this.AddFolder(list, folder, lastFolderUrl, folderName, folderRelativeUri);
                        }
                    }

                    // Advances the parent URL for the next segment, whether this one was found or
                    // created.
                    lastFolderUrl = currentFolderUrl;
                }
            }

            return folder;
        }

        /// <summary>
        /// Throws NotSupportedException when the list does not allow folder creation, so a path
        /// with missing folders fails at the first missing segment.
        /// </summary>
        private Folder AddFolder(List list, Folder currentFolder, string parentFolderUrl, string folderName, string folderRelativeUri)
        {
            if (list.EnableFolderCreation)
            {
                var createInformation = new ListItemCreationInformation();
                createInformation.UnderlyingObjectType = FileSystemObjectType.Folder;
                createInformation.LeafName = folderName;
                // FolderUrl is the parent folder's URL without a trailing slash. LeafName supplies
                // the new folder's own name.
                createInformation.FolderUrl = parentFolderUrl.TrimEnd(new char[] { '/' });

                // The folder is added as a list item of folder type, and its Title is set to the
                // same name as its leaf.
                ListItem item = list.AddItem(createInformation);
                item["Title"] = folderName;

                item.Update();
                // The item update and this load are only queued on the client context until the
                // next ExecuteQuery.
                list.Context.Load(currentFolder, f => f.ServerRelativeUrl);

                // The created folder is not taken from the item. It is fetched again through
                // getFolder using the accumulated list-relative path.
                return this.getFolder(list, folderRelativeUri);
            }
            else
            {
                throw new NotSupportedException(Resources.error_FolderCreationNotAllowed);
            }
        }

        public Folder GetFolder(List list, string folderPath)
        {
            return this.getFolder(list, folderPath);
        }

        /// <summary>
        /// folderPath is relative to the list, since it is joined to the root folder URL with a
        /// single "/". The list's RootFolder must be loaded.
        /// </summary>
        public void DeleteFolder(List list, string folderPath)
        {
            this.Context.ClientContext.Web.GetFolderByServerRelativeUrl(list.RootFolder.ServerRelativeUrl + "/" + folderPath).DeleteObject();
            this.Context.ClientContext.ExecuteQuery();
        }
    }
}
