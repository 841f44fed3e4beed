/*
 * Builds and runs SharePoint client object model requests for lists, list fields, folders and
 * content types over one Context supplied at construction. The list query methods only compose
 * IQueryable expressions: getListsQuery starts from getBasicListQuery, can narrow it by base type
 * or by one search field, and getRootFolderQuery can add root folder properties. Nothing in those
 * reaches the server until a caller loads the query and calls ExecuteQuery. The field and folder
 * helpers send their own requests with ExecuteQuery before returning, so each call costs one or
 * more server round trips. Content type lookups go to a fresh ContentTypeFunctions bound to the
 * same Context.
 */
using Microsoft.SharePoint.Client;
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
namespace SourceCode.SharePoint.Client
{
    public partial class ListBaseFunctions
    {
        #region Fields

        #region Private

        /// <summary>
        /// Set only by the constructor and never replaced, so every method of the instance sends
        /// its requests through the same client context; nothing checks it for null, so a null
        /// context fails at the first request.
        /// </summary>
        private Context _context;

        /// <summary>
        /// Created once with the instance and handed out through the internal CamlQueryFunctions
        /// property, so callers in the assembly share this one object.
        /// </summary>
        private CamlQueryFunctions _camlQueryFunctions = new CamlQueryFunctions();

        #endregion

        #endregion

        #region Properties

        #region Public

        public Context Context
        {
            get { return _context; }
        }

        #endregion

        #region Internal

        internal CamlQueryFunctions CamlQueryFunctions
        {
            get { return _camlQueryFunctions; }
        }

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Stores the context as given; the caller keeps ownership, since the code here disposes
        /// only the temporary contexts it creates itself.
        /// </summary>
        public ListBaseFunctions(Context context)
        {
            _context = context;
        }

        #endregion

        #region Internal

        /// <summary>
        /// Each call creates a new ContentTypeFunctions on this instance's Context and returns
        /// whatever its name-or-id lookup yields, with no further loading or checks here.
        /// </summary>
        internal Microsoft.SharePoint.Client.ContentType getContentType(string contentTypeNameOrId)
        {
            var contentTypeFunctions = new ContentTypeFunctions(Context);

            var contentType = contentTypeFunctions.GetContentTypeByNameOrId(contentTypeNameOrId);

            return contentType;
        }

        /// <summary>
        /// Same as the overload above, but passes the list along so the lookup is made against that
        /// list.
        /// </summary>
        internal Microsoft.SharePoint.Client.ContentType getContentType(Microsoft.SharePoint.Client.List list, string contentTypeNameOrId)
        {
            var contentTypeFunctions = new ContentTypeFunctions(Context);

            var contentType = contentTypeFunctions.GetContentTypeByNameOrId(list, contentTypeNameOrId);

            return contentType;
        }

        /// <summary>
        /// Resolves a field by internal name or title and loads fifteen of its properties. With
        /// useTempContext the work runs in a separate Context built from the current site URL and
        /// disposed in the finally block, so these loads go through that context rather than the
        /// shared one.
        /// </summary>
        internal Microsoft.SharePoint.Client.Field getFieldByTitleOrInternalName(Microsoft.SharePoint.Client.List list, string titleOrInternalName, bool useTempContext = false)
        {
            Microsoft.SharePoint.Client.Field spField = null;
            Context context = null;

            try
            {
                if (useTempContext)
                {
                    context = new Client.Context(this.Context.SiteUrl, this.Context);
                    // Client objects are bound to the context that created them, so the list is
                    // fetched again by Id in the temporary context; the passed-in list must
                    // already have its Id available.
                    list = context.ClientContext.Web.Lists.GetById(list.Id);
                }
                else
                {
                    context = this.Context;
                }

                // A temporary context always starts empty, so its list needs Fields loaded; with
                // the shared context this extra round trip is skipped when Fields were already
                // retrieved.
                if (useTempContext || list.IsObjectPropertyInstantiated("Fields") == false)
                {
                    context.ClientContext.Load(list, l => l.Fields);
                    context.ClientContext.ExecuteQuery();
                }

                // GetByInternalNameOrTitle only queues the lookup; a name that matches no field
                // surfaces as an exception from the ExecuteQuery below, and the finally block
                // still disposes a temporary context.
                spField = list.Fields.GetByInternalNameOrTitle(titleOrInternalName);

                // All fifteen properties travel in the same request as the lookup; properties
                // outside this list stay unloaded and throw if read later.
                context.ClientContext.Load(spField,

                    field => field.DefaultValue,
                    field => field.FieldTypeKind,
                    field => field.FromBaseType,
                    field => field.Group,
                    field => field.Hidden,
                    field => field.InternalName,
                    field => field.ReadOnlyField,
                    field => field.Required,
                    field => field.Scope,
                    field => field.Sealed,
                    field => field.Sortable,
                    field => field.StaticName,
                    field => field.Title,
                    field => field.TypeAsString,
                    field => field.ValidationFormula
                    );

                context.ClientContext.ExecuteQuery();

            }
            finally
            {
                // Only the temporary context is disposed; the shared one belongs to the caller and
                // stays open.
                if (useTempContext)
                {
                    if (context != null)
                    {
                        context.Dispose();
                    }
                }
            }

            return spField;
        }


        /// <summary>
        /// Walks the folder tree depth first, listing each folder before its subfolders and issuing
        /// one ExecuteQuery per folder visited. Example: a root holding A (which holds A1) and B
        /// returns [root, A, A1, B].
        /// </summary>
        internal Microsoft.SharePoint.Client.Folder[] getFolders(
            Microsoft.SharePoint.Client.Folder parentFolder)
        {
            var folders = new List<Microsoft.SharePoint.Client.Folder>();

            folders.Add(parentFolder);

            // Subfolders must be loaded before Count or enumeration can be read; this round trip
            // happens even for leaf folders, whose Count then comes back as zero and ends the
            // recursion.
            this.Context.ClientContext.Load(parentFolder.Folders);
            this.Context.ClientContext.ExecuteQuery();

            if (parentFolder.Folders.Count > 0)
            {
                foreach (var f in parentFolder.Folders)
                {
                    folders.AddRange(getFolders(f));
                }
            }

            return folders.ToArray();
        }

        /// <summary>
        /// Returns the folder at folderPath below the list's root folder, or null when it cannot be
        /// loaded. list.RootFolder.ServerRelativeUrl must already be loaded; lists retrieved
        /// through getBasicListQuery include it.
        /// </summary>
        internal Microsoft.SharePoint.Client.Folder getFolder(Microsoft.SharePoint.Client.List list, string folderPath)
        {
            // The root URL gets a leading and a trailing slash and the folder path loses its leading
            // one, so they join with one slash; a null or empty folderPath yields the list's root
            // folder.
            var serverRelativeUrl = UrlFunctions.GetFormattedRelativeUrl(list.RootFolder.ServerRelativeUrl, includeFrontSlash: true, includeTrailingSlash: true);
            Microsoft.SharePoint.Client.Folder folder = null;
            // The exception handling scope lets a server-side failure, such as a path that does
            // not exist, be caught on the server, so the ExecuteQuery below does not throw for it.
            var clientActionHandler = new Microsoft.SharePoint.Client.ExceptionHandlingScope(this._context.ClientContext);

            if (!String.IsNullOrEmpty(folderPath))
            {
                serverRelativeUrl += UrlFunctions.GetFormattedRelativeUrl(folderPath, includeFrontSlash: false);
            }

            using (clientActionHandler.StartScope())
            {
                using (clientActionHandler.StartTry())
                {
                    folder = this._context.ClientContext.Web.GetFolderByServerRelativeUrl(serverRelativeUrl);
                    this.Context.ClientContext.Load(folder);
                }

                // With an empty catch block a failure leaves no trace except that the folder's
                // properties stay unloaded, which the Name check below relies on.
                using (clientActionHandler.StartCatch())
                {
                }
            }

            // One round trip both resolves the URL and loads the folder.
            this._context.ClientContext.ExecuteQuery();


            // Name is filled only when the load succeeded, so its absence marks a path that could
            // not be resolved and the caller gets null.
            if (!folder.IsPropertyAvailable("Name"))
            {
                folder = null;
            }

            return folder;
        }

        /// <summary>
        /// Retreive a list without any extra info.  This can be used when all we need
        /// to retrieve is a single list property, such as RootFolder or ID.
        /// </summary>
        /// <param name="includeCollections"></param>
        /// <returns></returns>
        internal IQueryable<Microsoft.SharePoint.Client.List> getListsQuery(Boolean includeCollections)
        {
            var lists = this.Context.ClientContext.Web.Lists;



            // The basic query is built first; when includeCollections is true it is replaced
            // outright by getListWithFieldsAndContentTypesQuery, so the two are never combined.
            // Both only compose an expression and send nothing to the server.
            IQueryable<Microsoft.SharePoint.Client.List> query = getBasicListQuery(lists);

            if (includeCollections)
            {
                query = getListWithFieldsAndContentTypesQuery(lists);
            }

            return query;
        }

        internal IQueryable<Microsoft.SharePoint.Client.List> getListsQuery(Boolean includeCollections, BaseType baseType)
        {
            var query = getListsQuery(includeCollections);

            // Narrows the composed query to lists of the given base type; the filter is part of
            // the query sent when a caller executes it.
            return query.Where(l => l.BaseType == baseType);
        }

        internal IQueryable<Microsoft.SharePoint.Client.List> getListsQuery(
            Boolean includeCollections,
            Dictionary<string, string> searchFields)
        {
            var query = getListsQuery(includeCollections);

            // Only one search field ever filters the query: the loop stops after the first key, in
            // the dictionary's enumeration order, that matches a case below. Keys matching no case
            // are skipped, and an empty dictionary or one with no matching key returns the
            // unfiltered query.
            var searchFound = false;
            foreach (var keyValue in searchFields)
            {
                var searchField = keyValue.Key;
                var searchFieldValue = keyValue.Value;
                // These locals are declared inside the loop body so each lambda below captures its
                // own variable holding the parsed value.
                var searchFieldBoolean = false;
                var baseType = Microsoft.SharePoint.Client.BaseType.GenericList;
                var listTemplateId = 0;
                var draftVisibilityValue = Microsoft.SharePoint.Client.DraftVisibilityType.Reader;

                switch (searchField)
                {
                    case "Title":
                        query = query
                                    .Where(l => l.Title == searchFieldValue);
                        searchFound = true;
                        break;
                    case "Description":
                        query = query
                                    .Where(l => l.Description == searchFieldValue);
                        searchFound = true;
                        break;
                    // The value must be in a format the Guid constructor accepts; otherwise
                    // constructing it throws FormatException.
                    case "Id":
                        query = query
                                    .Where(l => l.Id == new Guid(searchFieldValue));
                        searchFound = true;
                        break;
                    case "ListTemplate":

                        // Parses case-insensitively into BaseType, so "genericlist" matches
                        // GenericList, while an unknown name throws ArgumentException. This
                        // compares BaseType; the numeric template is handled by ListTemplateId.
                        baseType = (Microsoft.SharePoint.Client.BaseType)Enum.Parse(typeof(Microsoft.SharePoint.Client.BaseType), searchFieldValue, true);
                        query = query
                                        .Where(l => l.BaseType == baseType);
                        searchFound = true;
                        break;
                    case "ListTemplateId":

                        // Int32.Parse throws FormatException for non-numeric text and
                        // OverflowException beyond the Int32 range; the number is compared with
                        // BaseTemplate.
                        listTemplateId = Int32.Parse(searchFieldValue);
                        query = query
                                        .Where(l => l.BaseTemplate == listTemplateId);
                        searchFound = true;
                        break;
                    case "AllowContentTypes":
                        // Boolean.Parse accepts only "true" or "false" in any letter case, with
                        // surrounding whitespace allowed; anything else throws FormatException.
                        // Every boolean case below parses the same way.
                        searchFieldBoolean = Boolean.Parse(searchFieldValue);
                        query = query
                                        .Where(l => l.AllowContentTypes == searchFieldBoolean);
                        searchFound = true;
                        break;
                    case "ContentTypesEnabled":
                        searchFieldBoolean = Boolean.Parse(searchFieldValue);
                        query = query
                                        .Where(l => l.ContentTypesEnabled == searchFieldBoolean);
                        searchFound = true;
                        break;

                    case "DraftVersionVisibility":
                        // Unlike ListTemplate, this parse is case-sensitive, so "reader" throws
                        // while "Reader" matches.
                        draftVisibilityValue = (Microsoft.SharePoint.Client.DraftVisibilityType)Enum.Parse(typeof(Microsoft.SharePoint.Client.DraftVisibilityType), searchFieldValue);
                        query = query
                                        .Where(l => l.DraftVersionVisibility == draftVisibilityValue);
                        searchFound = true;
                        break;
                    case "EnableAttachments":
                        searchFieldBoolean = Boolean.Parse(searchFieldValue);
                        query = query
                                        .Where(l => l.EnableAttachments == searchFieldBoolean);
                        searchFound = true;
                        break;
                    case "EnableFolderCreation":
                        searchFieldBoolean = Boolean.Parse(searchFieldValue);
                        query = query
                                        .Where(l => l.EnableFolderCreation == searchFieldBoolean);
                        searchFound = true;
                        break;
                    case "EnableMinorVersions":
                        searchFieldBoolean = Boolean.Parse(searchFieldValue);
                        query = query
                                    .Where(l => l.EnableMinorVersions == searchFieldBoolean);
                        searchFound = true;
                        break;
                    case "EnableModeration":
                        searchFieldBoolean = Boolean.Parse(searchFieldValue);
                        query = query
                                    .Where(l => l.EnableModeration == searchFieldBoolean);
                        searchFound = true;
                        break;
                    case "EnableVersioning":
                        searchFieldBoolean = Boolean.Parse(searchFieldValue);
                        query = query
                                    .Where(l => l.EnableVersioning == searchFieldBoolean);
                        searchFound = true;
                        break;
                    case "ForceCheckout":
                        searchFieldBoolean = Boolean.Parse(searchFieldValue);
                        query = query
                                    .Where(l => l.ForceCheckout == searchFieldBoolean);
                        searchFound = true;
                        break;
                    case "Hidden":
                        searchFieldBoolean = Boolean.Parse(searchFieldValue);
                        query = query
                                    .Where(l => l.Hidden == searchFieldBoolean);
                        searchFound = true;
                        break;
                    case "OnQuickLaunch":
                        searchFieldBoolean = Boolean.Parse(searchFieldValue);
                        query = query
                                    .Where(l => l.OnQuickLaunch == searchFieldBoolean);
                        searchFound = true;
                        break;
                }
                if (searchFound)
                {
                    break;
                }
            }
            // The composed query is returned unexecuted; callers still load and run it.
            return query.AsQueryable<Microsoft.SharePoint.Client.List>();
        }

        /// <summary>
        /// Add the RootFolder information into a list query
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        internal IQueryable<Microsoft.SharePoint.Client.List> getRootFolderQuery(IQueryable<Microsoft.SharePoint.Client.List> query)
        {
            // Adds root folder name, server-relative URL and item count to whatever the incoming
            // query already retrieves, which gives getFolder the root URL it builds paths from.
            return query
                        .Include(l => l.RootFolder.Name,
                                 l => l.RootFolder.ServerRelativeUrl,
                                 l => l.RootFolder.ItemCount);
        }

        /// <summary>
        /// Get the LIST object for the 'basic' properties.  This will leverage IncludeWithDefaultProperties
        /// and retrieve with only these properties:
        /// DataSource,
        /// DefaultDisplayFormUrl,
        /// DefaultEditFormUrl,
        /// DefaultNewFormUrl,
        /// DocumentTemplateUrl,
        /// DraftVersionVisibility,
        /// EnableAttachments,
        /// EnableFolderCreation,
        /// EnableMinorVersions,
        /// EnableModeration,
        /// EnableVersioning,
        /// ForceCheckout,
        /// HasExternalDataSource,
        /// Hidden,
        /// IsApplicationList,
        /// IsCatalog,
        /// ItemCount,
        /// IsSiteAssetsLibrary,
        /// LastItemDeletedDate,
        /// LastItemModifiedDate,
        /// MultipleDataList,
        /// NoCrawl,
        /// OnQuickLaunch,
        /// ParentWebUrl,
        /// RootFolder,
        /// SchemaXml,
        /// TemplateFeatureId
        /// 
        /// </summary>
        /// <param name="lists"></param>
        /// <returns></returns>
        internal IQueryable<Microsoft.SharePoint.Client.List> getBasicListQuery(
                    ListCollection lists)
        {
            // IncludeWithDefaultProperties keeps the list's default properties and adds those
            // named here; for RootFolder only Name and ServerRelativeUrl are requested, so callers
            // that also need the root folder's ItemCount go through getRootFolderQuery.
            return
                lists.IncludeWithDefaultProperties<Microsoft.SharePoint.Client.List>(l => l.DataSource,
                                                            l => l.DefaultDisplayFormUrl,
                                                            l => l.DefaultEditFormUrl,
                                                            l => l.DefaultNewFormUrl,
                                                            l => l.DocumentTemplateUrl,
                                                            l => l.DraftVersionVisibility,
                                                            l => l.EnableAttachments,
                                                            l => l.EnableFolderCreation,
                                                            l => l.EnableMinorVersions,
                                                            l => l.EnableModeration,
                                                            l => l.EnableVersioning,
                                                            l => l.ForceCheckout,
                                                            l => l.HasExternalDataSource,
                                                            l => l.Hidden,
                                                            l => l.IsApplicationList,
                                                            l => l.IsCatalog,
                                                            l => l.ItemCount,
                                                            l => l.IsSiteAssetsLibrary,
                                                            l => l.LastItemDeletedDate,
                                                            l => l.LastItemModifiedDate,
                                                            l => l.MultipleDataList,
                                                            l => l.NoCrawl,
                                                            l => l.OnQuickLaunch,
                                                            l => l.ParentWebUrl,
                                                            l => l.RootFolder.Name,
                                                            l => l.RootFolder.ServerRelativeUrl,
                                                            l => l.SchemaXml,
                                                            l => l.TemplateFeatureId
                                                        );
        }
        #endregion

    }
}
