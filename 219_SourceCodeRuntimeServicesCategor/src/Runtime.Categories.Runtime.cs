/*
 * Exposes categories to the runtime service host as model items. Deploying a category complex type
 * creates or updates the category on the category server and links the objects it references. Item
 * lookups and searches build category complex types on demand. Categories are addressed by
 * slash-separated paths in which a backslash escapes a literal slash or backslash. The leading
 * /root folder is dropped before a path is resolved to an id through the data access layer, and
 * every such query carries the caller identity's id. OnInitialize prepares the cached
 * CategoryManager and that identity, which deploy and lookup code then read; server writes go
 * through session marshalling, and ids are re-read by path afterwards.
 */
namespace SourceCode.Runtime.Services.Categories {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Security.Principal;
    using System.Text;
    using System.Xml.XPath;
    using SourceCode.Categories.Client;
    using SourceCode.ComponentModel;
    using SourceCode.ComponentModel.Design;
    using SourceCode.ComponentModel.Services;
    using SourceCode.Deployment.Management;
    using SourceCode.Hosting.Client.BaseAPI;
    using SourceCode.Hosting.Exceptions;
    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.Logging;
    using SourceCode.Logging.Extensions;
    using SourceCode.Runtime.Services.Extensibility;
    using SourceCode.Text.RegularExpressions;
    using Resources = Properties.Resources;
    
    [RuntimeServiceExport]
    [HandlesType("Category", "urn:SourceCode/Category", HandlesTypeFlags.Item | HandlesTypeFlags.Create | HandlesTypeFlags.Delete)]
    [HandlesType("urn:SourceCode/Categories")]
    public partial class CategoriesRuntimeService : RuntimeServiceBase, ISupportSearchOptions {
        /// <summary>
        /// Maps a root namespace to the namespace and name of the category type.
        /// PopulateServiceNamespaces fills it once with the single categories entry and never
        /// rebuilds it.
        /// </summary>
        private Dictionary<string, KeyValuePair<string, string>> _rootNsToBTMappings;
        /// <summary>
        /// Server-side type name passed to every SessionMarshal call that creates or updates
        /// categories or links objects to them.
        /// </summary>
        private const string ServerType = "SourceCode.Categories.Runtime.CategoryServer";
        /// <summary>
        /// Supplies the security and session manager contexts and carries the category write calls.
        /// It is filled by composition after construction, so it is not usable inside the
        /// constructors.
        /// </summary>
        [Import(typeof(IServerMarshaling))]
        private IServerMarshaling _serverMarshalling;
        /// <summary>
        /// Used only to fetch the hosted IIdentityService while the caller identity is being
        /// resolved.
        /// </summary>
        [Import(typeof(IServiceMarshalling))]
        private IServiceMarshalling _serviceMarshalling;
        private IIdentityService _identityService;
        /// <summary>
        /// Identity of the session user. Its ID scopes both data-access queries, and 0 is passed in
        /// its place when it is null.
        /// </summary>
        private ICachedIdentity _identity;
        /// <summary>
        /// Receives the errors that are logged instead of thrown: objects that cannot be found
        /// during registration, annotation failures and connection failures.
        /// </summary>
        [Import(typeof(ILogger))]
        internal ILogger _logger;
        /// <summary>
        /// Resolves category ids from paths and from linked object ids. It is set by the
        /// constructors and never replaced.
        /// </summary>
        private ICategoriesDataService _dataAccessLayer;
        /// <summary>
        /// Annotations imported for this service type. They are read through CategoryAnnotations,
        /// which substitutes an empty sequence when nothing was imported.
        /// </summary>
        [MemberAnnotationImportMany(typeof(CategoriesRuntimeService))]
        private IEnumerable<IMemberAnnotation> _memberAnnotations;
        
        /// <summary>
        /// Cached connection, replaced by SessionConnection when it is null or no longer connected,
        /// and disposed in Dispose.
        /// </summary>
        private BaseAPIConnection _sessionConnection;
        
        /// <summary>
        /// Client-side category cache. A lookup that misses on an id above zero rebuilds it through
        /// BuildCategoryManager and retries once, and newly created categories are added to it by
        /// hand.
        /// </summary>
        private CategoryManager _manager;
        
        /// <summary>
        /// Lazily created category server client whose connection is checked and refreshed on each
        /// access to CategoryClientServer.
        /// </summary>
        private CategoryServer _categoryClientServer;
        
        /// <summary>
        /// Cached connection string for the current session. A null or empty value is fetched again
        /// on the next access.
        /// </summary>
        private string _sessionConnectionString;
        
        /// <summary>
        /// Set once by Dispose. Every lazy accessor checks it and throws ObjectDisposedException
        /// when it is set.
        /// </summary>
        private bool disposed;
        
        /// <summary>
        /// Base type given to every category complex type and category TypeRef this service builds.
        /// </summary>
        private TypeRef btTypeRef = new TypeRef("Category", "urn:SourceCode/Category");

        public CategoriesRuntimeService() {
            // Create the data access layer.
            _dataAccessLayer = new CategoriesDataAccessLayer();
        }

        /// <summary>
        /// Accepts any ICategoriesDataService implementation. A null argument is rejected up front
        /// because every path and data-id lookup goes through this object.
        /// </summary>
        public CategoriesRuntimeService(ICategoriesDataService dataAccessLayer) {
            if (dataAccessLayer == null) {
                throw new ArgumentNullException("dataAccessLayer");
            }
            _dataAccessLayer = dataAccessLayer;
        }

        /// <summary>
        /// Deploy, GetItem and FindItems use _manager, and the data-access queries use _identity's
        /// ID, so both are prepared here before the base initialization runs.
        /// </summary>
        protected override void OnInitialize() {
            PopulateServiceNamespaces();
            BuildCategoryManager();
            GetIdentityFromSessionCookie();
            base.OnInitialize();
        }
        
        /// <summary>
        /// Gives the server client a live connection, then replaces _manager with a freshly loaded
        /// category manager. Other methods call it again whenever an id above zero is missing from
        /// the cache, so categories created since the last load become visible.
        /// </summary>
        private void BuildCategoryManager() {
            if ((CategoryClientServer.Connection == null) || !CategoryClientServer.Connection.IsConnected) {
                CategoryClientServer.Connection = SessionConnection;
            }

            _manager = CategoryClientServer.GetCategoryManager(1, true);
        }

        /// <summary>
        /// Resolves the user behind the current session. The session cookie, or the default server
        /// session when there is none, gives the primary credentials, whose fully qualified name is
        /// looked up as a user identity. The lookup runs inside
        /// WindowsIdentity.Impersonate(IntPtr.Zero), which reverts to the process account until the
        /// using block ends.
        /// </summary>
        private void GetIdentityFromSessionCookie() {
            ISecurityManager securityMgr = _serverMarshalling.GetSecurityManagerContext();
            _identityService = (IIdentityService)_serviceMarshalling.GetHostedService(typeof(IIdentityService));
            using (WindowsIdentity.Impersonate(IntPtr.Zero)) {
                _identity = _identityService.GetIdentityFromName(securityMgr.GetSessionPrimaryCredentials(_serverMarshalling.GetSessionManagerContext().CurrentSessionCookie ?? securityMgr.GetDefaultServerSession()).FullyQualifiedName, IdentityType.User, string.Empty);
            }
        }

        /// <summary>
        /// Idempotent: the map is built only while it is still null.
        /// </summary>
        private void PopulateServiceNamespaces() {
            if (_rootNsToBTMappings == null) {
                _rootNsToBTMappings = new Dictionary<string, KeyValuePair<string, string>>();
                _rootNsToBTMappings.Add("urn:SourceCode/Categories", new KeyValuePair<string, string>("urn:SourceCode/Category", "Category"));
            }
        }

        /// <summary>
        /// Backslashes are doubled before slashes are escaped; the reverse order would double the
        /// backslash placed in front of each slash. Example: a\b/c becomes a\\b\/c, which
        /// UnescapeCategory reads back as the single segment a\b/c.
        /// </summary>
        private static string EscapeCategory(string categoryName) {
            return categoryName.Replace(@"\", @"\\").Replace("/", @"\/");
        }

        /// <summary>
        /// Builds an absolute path from raw segment names by escaping each one. Example: [A, B/C]
        /// gives /A/B\/C.
        /// </summary>
        private static string JoinCategory(IEnumerable<string> path) {
            return "/" + string.Join("/", path.Select(EscapeCategory).ToArray());
        }

        /// <summary>
        /// Splits a path on unescaped slashes; a backslash makes the next character literal and is
        /// itself dropped. Empty segments from leading, trailing or doubled slashes are skipped,
        /// and a lone trailing backslash is lost. Example: /root/A\/B//C/ gives [root, A/B, C].
        /// </summary>
        private static string[] UnescapeCategory(string categoryPath) {
            var item = new StringBuilder();
            var parts = new List<string>();
            bool inEscapeMode = false;
            for (int i = 0; i < categoryPath.Length; i++) {
                char c = categoryPath[i];
                if (inEscapeMode) {
                    item.Append(c);
                    inEscapeMode = false;
                }
                else if (c == @"\"[0]) {
                    inEscapeMode = true;
                }
                else if (c == @"/"[0]) {
                    if (item.Length > 0) {
                        parts.Add(item.ToString());
                        item.Remove(0, item.Length);
                    }
                }
                else {
                    item.Append(c);
                }
            }
            // Flush the final segment, which has no closing slash.
            if (item.Length > 0) {
                parts.Add(item.ToString());
            }
            return parts.ToArray();
        }

        /// <summary>
        /// Deploys one category complex type under the process account. The namespace's Path atom,
        /// less the leading /root, plus the type name locates the category. A known category gets
        /// its display name and description updated. An unknown one is created under its parent,
        /// and any missing folders are created on the way. The referenced objects are then linked
        /// to the category. Finally the id is written back into the type's Id property and the
        /// annotations run their deployment step. The first failed annotation result becomes the
        /// context result; otherwise Passed is set.
        /// </summary>
        public override void Deploy(IDeploymentContext context) {            
            using (IDisposable impersonation = WindowsIdentity.Impersonate((IntPtr) 0)) {
                ComplexType catComplexType = context.Item as ComplexType;

                FormalNamespace ns = FormalNamespace.Parse(catComplexType.Namespace);
                if (string.Compare(ns.RootNamespace, "urn:SourceCode/Categories") != 0 && ns.ObjectName == null && ns.AtomCount == 1) {
                    throw new Exception("Category namespace is invalid.");
                }

                // take off the name of the category
                string path = ns[0].ItemName;
                UnescapeCategory(path);

                string categoryName = catComplexType.Name;

                // The display name falls back to the type name when none was given.
                string displayName = string.Empty;
                // check if a display name was supplied
                if (!string.IsNullOrEmpty(catComplexType.DisplayName)) {
                    displayName = catComplexType.DisplayName;
                }
                else {
                    displayName = catComplexType.Name;
                }
                // The description stays empty when the Description property or its literal value
                // is missing.
                string description = string.Empty;
                // get the description by iterating over the properties of the category complex type
                Property descriptionProperty = catComplexType.Members.OfType<Property>().Where(x => x.Name.Equals("Description")).FirstOrDefault();
                if (descriptionProperty != null) {
                    ValueRef valueRef = descriptionProperty.Value.GetValueRefFromReference();
                    if (valueRef != null) {
                        description = valueRef.Value.ToString();
                    }
                }

                // Stored paths leave out the root folder.
                path = WithoutRoot(path);


                // Get the CategoryID for this cat complex type
                var categoryId = GetCategoryId(catComplexType, path, categoryName);

                // categoryId is 1 for the root, taken from the Id property, or else the path
                // lookup result: path /root/A/ with name B becomes /A/ and is looked up as /A/B. A
                // cache miss on an id above zero means the category appeared after _manager
                // loaded, so the manager is rebuilt and the lookup retried once.
                var cat = _manager.Categories.GetCategoryById(categoryId);
                if (categoryId > 0 && cat == null) {
                    BuildCategoryManager();
                    cat = _manager.Categories.GetCategoryById(categoryId);
                }

                // if the category exists, update it with whatever info is provided
                if (cat != null) {
                    // The root (id 1) keeps its own metadata. Any other category has its display
                    // name and description overwritten, and the whole category XML is sent with
                    // UpdateCategory.
                    if (categoryId != 1) {
                        cat.Metadata.DisplayName = displayName;
                        cat.Metadata.Description = description;
                        var xml = cat.ToXml(true);
                        _serverMarshalling.SessionMarshal<object>(ServerType, "UpdateCategory", _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie, new object[] { 1, xml });
                    }

                    // This runs for the root as well, so objects referenced by the root are still
                    // linked.
                    RegisterChildrenObjects(catComplexType, categoryId, context);
                }
                else {
                    // this category does not exist, so we need to create it
                    var newCat = _manager.NewCategory();
                    // The new category gets the raw type name; only paths use the escaped form.
                    newCat.Name = catComplexType.Name;
                    newCat.Metadata.DisplayName = displayName;
                    newCat.Metadata.Description = description;

                    Category parentCategory = null;
                    // A path of / means the category sits directly under the root folder.
                    if (path == @"/") {
                        newCat.SetParentCategory(_manager.RootCategory);
                    }
                    else {
                        // check if the parent exists, create it if not
                        var parentCatID = GetCategoryIdByPath(path.Remove(path.Length - 1), "/");
                        if (parentCatID < 0) {
                            string path2 = "";
                            var newParentCatID = 0;
                            // Walks the parent path one segment at a time and creates each missing
                            // folder under the last id found. Example: for /A/B/ with only A
                            // present, A's id is kept and B is created as a blank folder under it.
                            // newParentCatID starts at 0, which CreateBlankCategory places under
                            // the root.
                            foreach (var folder in UnescapeCategory(path)) {
                                // insert it
                                path2 += @"/" + EscapeCategory(folder);
                                // Each prefix is rebuilt from re-escaped segments, so folder names
                                // containing slashes resolve to the same segment they came from.
                                parentCatID = GetCategoryIdByPath(path2, "/");
                                if (parentCatID >= 0) {
                                    // the blank folder exists, so continue on
                                    newParentCatID = parentCatID;
                                }
                                else {
                                    // push in a new blank folder
                                    // we need to create a blank folder here
                                    CreateBlankCategory(folder, newParentCatID, path2);
                                    // The new folder's id is read back by path so that deeper
                                    // folders attach to it.
                                    newParentCatID = GetCategoryIdByPath(path2, "/");
                                }
                            }
                        }

                        // continue on with the parent cat ID
                        var parentCatId = GetCategoryIdByPath(path.Remove(path.Length - 1), "/");
                        // The parent is looked up again after any folders were created. One
                        // rebuild covers a parent the cache has not seen yet, and a parent that is
                        // still missing aborts the deployment with an exception.
                        parentCategory = _manager.Categories.GetCategoryById(parentCatId);
                        if (parentCatId > 0 && parentCategory == null) {
                            BuildCategoryManager();
                            parentCategory = _manager.Categories.GetCategoryById(parentCatId);
                        }
                        if (parentCategory == null) {
                            throw new Exception(string.Format(Resources.exParentCategoryNotFound, path.Remove(path.Length - 1)));
                        }
                        newCat.SetParentCategory(parentCategory);
                    }

                    // The category is added to the local cache before the server call;
                    // CreateCategory receives the full category XML.
                    _manager.Categories.Add(newCat);
                    var catXml = newCat.ToXml(true);
                    _serverMarshalling.SessionMarshal<object>(ServerType, "CreateCategory", _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie, new object[] { 1, catXml });

                    // The server assigns the id, so it is read back by path before the children
                    // are registered under it.
                    categoryId = GetCategoryIdByPath(path + EscapeCategory(categoryName), "/");
                    RegisterChildrenObjects(catComplexType, categoryId, context);
                }

                // Re-read so both branches finish with the stored id. Nothing is written back
                // unless the id is above zero.
                categoryId = GetCategoryIdByPath(path + EscapeCategory(categoryName), "/");
                // now need to write the categoryID into the deployed complex type
                if (categoryId > 0) {
                    // write the cat ID into the item
                    Property catIDProperty = catComplexType.GetMember<Property>("Id");
                    // The id is written inside a model changeset that is committed immediately. A
                    // type without an Id property is left unchanged.
                    if (catIDProperty != null) {
                        using (IModelChangeset modelChangeset = catComplexType.Model.CreateChangeset(Resources.UpdateCategoryID)) {
                            catIDProperty.Value = new ValueRef(categoryId);
                            modelChangeset.Commit();
                        }
                    }

                    // Each annotation reports its own deployment result. Only the first Failed
                    // entry is surfaced, and it stops the Passed result from being set.
                    DeploymentResults result = DeployedCategoryAnnotations(catComplexType);
                    if (result != null) {
                        var failedResult = result.FirstOrDefault(x => x.Result == DeploymentResultStatus.Failed);
                        if (failedResult != null) {
                            context.Result = failedResult;
                            return;
                        }
                    }

                }
                context.Result = new DeploymentResult(DeploymentResultStatus.Passed);
            }
        }

        /// <summary>
        /// Reads the Id property as an integer; a missing property or one that does not parse
        /// throws InvalidOperationException. An id of 1 marks the root and is returned without a
        /// lookup. Any other stored value is not used, and the id is resolved from the path plus
        /// the escaped name instead.
        /// </summary>
        internal int GetCategoryId(ComplexType ct, string path, string categoryName) {
            int categoryId = -1;
            int catProperyCategoryID = 0;
            Property catIDProperty = ct.Members.OfType<Property>().Where(x => x.Name.Equals("Id")).FirstOrDefault();
            if (catIDProperty == null || !int.TryParse(catIDProperty.GetValue(), out catProperyCategoryID)) {
                throw new System.InvalidOperationException(Resources.CategoryIDNotFound);
            }

            if (catProperyCategoryID == 1) {
                categoryId = 1;
            }
            else {
                categoryId = GetCategoryIdByPath(path + EscapeCategory(categoryName), "/");
            }
            return categoryId;
        }

        /// <summary>
        /// Turns an escaped path into segments for the data layer. An unescaped delimiter becomes a
        /// \x001 separator, and a backslash makes the next character literal and is dropped.
        /// Separators are added only after some text, and empty entries are removed, so leading,
        /// trailing and doubled delimiters vanish. Example: /A/B\/C/ becomes A, \x001, B/C, \x001
        /// and splits to [A, B/C]. When only delimiters were present, the original path is split
        /// instead, so / is passed as the single segment /.
        /// </summary>
        internal int GetCategoryIdByPath(string path, string delimiter) {
            var sbPath = new StringBuilder();
            const string delimiterEscape = "\\";
            for (int i = 0; i < path.Length; i++) {
                // The escape check runs first, so an escaped slash never reaches the delimiter
                // branch.
                if (i <= (path.Length - delimiterEscape.Length) && path.Substring(i, delimiterEscape.Length) == delimiterEscape) {
                    i += delimiterEscape.Length;
                    if (i < path.Length) {
                        sbPath.Append(path[i]);
                    }
                }
                else if (i <= (path.Length - delimiter.Length) && path.Substring(i, delimiter.Length) == delimiter) {
                    // Skips the rest of a multi-character delimiter; the loop's own increment
                    // moves past its last character.
                    i += (delimiter.Length - 1);
                    if (sbPath.Length > 0) {
                        sbPath.Append('\x001');
                    }
                }
                else {
                    sbPath.Append(path[i]);
                }
            }
            if (sbPath.Length > 0) {
                path = sbPath.ToString();
            }
            // The identity's id, or 0 when there is no identity, goes with every lookup.
            return _dataAccessLayer.SelectCategoryIdByPath(path.Split(new[] { '\x001' }, StringSplitOptions.RemoveEmptyEntries), (_identity != null ? _identity.ID : 0));
        }

        /// <summary>
        /// Creates an intermediate folder named after the segment, using the name as its display
        /// name and an empty description. It goes under the given parent when the id is above zero
        /// and the parent can be found, after one cache rebuild if needed. A parent that still
        /// cannot be found is logged, and the folder is placed under the root instead. After the
        /// server call, the id is read back by the full escaped path and the folder is added to the
        /// local cache.
        /// </summary>
        private Category CreateBlankCategory(string categoryName, int parentCategoryId, string path) {
            var blankCat = _manager.NewCategory();
            blankCat.Name = categoryName;
            blankCat.Metadata.DisplayName = categoryName;
            blankCat.Metadata.Description = "";
            if (parentCategoryId > 0) {
                Category parentCat = _manager.Categories.GetCategoryById(parentCategoryId);
                if (parentCat == null) {
                    BuildCategoryManager();
                    parentCat = _manager.Categories.GetCategoryById(parentCategoryId);
                }
                if (parentCat != null) {
                    blankCat.SetParentCategory(parentCat);
                }
                else {
                    _logger.LogErrorMessage("CreateBlankCategory(string categoryName, int parentCategoryId, string path)", string.Format(Resources.exParentCategoryNotFound, path));
                    blankCat.SetParentCategory(_manager.RootCategory);
                }
            }
            else {
                blankCat.SetParentCategory(_manager.RootCategory);
            }
            var xml = blankCat.ToXml(true);
            _serverMarshalling.SessionMarshal<object>(ServerType, "CreateCategory", _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie, new object[] { 1, xml });

            // need to refetch the cat ID from the server
            blankCat.Id = GetCategoryIdByPath(path, "/");

            _manager.Categories.Add(blankCat);
            return blankCat;
        }

        /// <summary>
        /// Links each required TypeRef of the category to catID. Targets that are excluded, or
        /// whose comparison result keeps the existing item, are skipped. SmartObjects, views and
        /// forms are linked by their Guid property, web workflows by their ID property, and
        /// workflows by name; other namespaces are ignored. A failure on one reference is collected
        /// and the remaining references are still processed, then all messages are thrown together
        /// as one SCException.
        /// </summary>
        private void RegisterChildrenObjects(ComplexType category, int catID, IDeploymentContext context) {
            StringBuilder errors = new StringBuilder();
            foreach (TypeRef ctr in category.References.Where(x => x is TypeRef && x.Required)) {
                try {
                    TypedItemBase targetReferencedType = ctr.Model.GetItem(GetItemOptions.CreateInclude(ctr, GetOptionFlags.OnlyNew)).Result;
                    if (targetReferencedType == null) {
                        // try to look up this item with the previous name, if it exists
                        PropertyChangeInstruction changeInstruction = ctr.GetChanges().OfType<PropertyChangeInstruction>().Where(change => change.Property.Name == "Name").Where(change => change.OldValue != null).LastOrDefault();
                        if (changeInstruction != null) {
                            targetReferencedType = ctr.Model.GetItem(GetItemOptions.CreateInclude(new TypeRef((string)changeInstruction.OldValue, ctr.Namespace, ctr.BaseType), GetOptionFlags.OnlyNew)).Result;
                        }
                    }

                    if (targetReferencedType != null) {
                        // A reference whose target cannot be found at all is not skipped here; it
                        // still goes on to registration.
                        if (targetReferencedType.Exclude || (context.ComparisonResults[targetReferencedType.Id] != null && context.ComparisonResults[targetReferencedType.Id].Resolution == ConflictResolution.UseExisting)) {
                            continue;
                        }
                    }

                    switch (ctr.Namespace) {
                        case "urn:SourceCode/SmartObjects/SmartObject": {
                            RegisterObject(ctr, catID, "Guid", DataType.Guid, CategoryServer.dataType.SmartObject.ToString());
                        }
                            break;
                        case "urn:SourceCode/SmartForms/View": {
                            RegisterObject(ctr, catID, "Guid", DataType.Guid, CategoryServer.dataType.View.ToString());
                        }
                            break;
                        case "urn:SourceCode/SmartForms/Form": {
                            RegisterObject(ctr, catID, "Guid", DataType.Guid, CategoryServer.dataType.Form.ToString());
                        }
                            break;
                        case "urn:SourceCode/WebWorkflows": {
                            RegisterObject(ctr, catID, "ID", DataType.Int, CategoryServer.dataType.Workflow.ToString());
                        }
                            break;
                        case "urn:SourceCode/Workflows": {
                            RegisterWorkflow(catID, ctr.Name);
                        }
                            break;
                    }
                }
                catch (Exception e) {
                    errors.AppendLine(string.Format(Resources.exErrorRegisteringArtefact, e.Message));
                }
            }
            if (!string.IsNullOrEmpty(errors.ToString())) {
                throw new SCException("SourceCode.Categories.Runtime.CategoryServer.DeployItem", errors.ToString());
            }
        }

        /// <summary>
        /// Workflows are stored by system name, which is sent both as the object id and as the
        /// display name, with the Process data type.
        /// </summary>
        private void RegisterWorkflow(int catID, string workflowSystemName) {
            _serverMarshalling.SessionMarshal<object>(ServerType, "CreateObjectCategory", _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie, new object[] { 1, catID, workflowSystemName, CategoryServer.dataType.Process.ToString(), workflowSystemName });
        }

        /// <summary>
        /// Reads the object's id from the property propertyName of type propertyType and sends it
        /// with dataType to CreateObjectCategory. The property is looked up in the deploying model
        /// first and then through QueryContext. The display name is the type's display name when
        /// set, otherwise the reference name. No call is made when the id value is null, and a
        /// property or type that cannot be found is logged rather than thrown.
        /// </summary>
        private void RegisterObject(TypeRef ctr, int catID, string propertyName, DataType propertyType, string dataType) {

            string displayName = ctr.Name;
            bool oldName = false;

            Property objectIdProperty = (Property)ctr.Model.GetItem(GetItemOptions.Create(new PropertyRef(ctr, propertyName, new TypeRef(propertyType)))).Result;
            if (objectIdProperty == null) {
                // oldName records that the property came from QueryContext rather than the model,
                // which enables the same fallback for the complex type below.
                oldName = true;
                objectIdProperty = (Property)QueryContext.GetItem(GetItemOptions.Create(new PropertyRef(ctr, propertyName, new TypeRef(propertyType)))).Result;
            }

            if (objectIdProperty != null) {
                ValueRef objectId = objectIdProperty.Value.GetValueRefFromReference();

                ComplexType workingTypeRef = (ComplexType)ctr.Model.GetItem(GetItemOptions.CreateInclude(ctr, GetOptionFlags.OnlyNew)).Result;
                if (workingTypeRef == null && oldName) {
                    workingTypeRef = (ComplexType)QueryContext.GetItem(GetItemOptions.CreateInclude(ctr, GetOptionFlags.OnlyNew)).Result;
                }

                if (workingTypeRef != null) {
                    string workingDisplayName = workingTypeRef.DisplayName;
                    if (!string.IsNullOrEmpty(workingDisplayName)) {
                        displayName = workingDisplayName;
                    }

                    // now need to register the object with the catID
                    if (objectId.Value != null) {
                        _serverMarshalling.SessionMarshal<object>(ServerType, "CreateObjectCategory", _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie, new object[] { 1, catID, objectId.Value.ToString(), dataType, displayName });
                    }
                }
                else {
                    _logger.LogErrorMessage("RegisterObject(TypeRef ctr, int catID, string propertyName, DataType propertyType, string dataType)", string.Format(Resources.exObjectCouldNotBeFound, ctr.Name, ctr.Namespace));

                }
            }
            else {
                _logger.LogErrorMessage("RegisterObject(TypeRef ctr, int catID, string propertyName, DataType propertyType, string dataType)", string.Format(Resources.exObjectCouldNotBeFound, ctr.Name, ctr.Namespace));
            }
        }

        /// <summary>
        /// FindReferencing returns the categories that contain the item, together with their
        /// ancestors. FindAll handles property and complex type searches. Every other mode or item
        /// type yields an empty result rather than null.
        /// </summary>
        public override FindItemsResult FindItems(QueryItemOptions options) {
            switch (options.SelectionMode) {
                case QueryItemSelectionMode.FindReferencing: {
                    return new FindItemsResult(FindCategoriesUsingItem(options.Item));
                }
                case QueryItemSelectionMode.FindAll: {
                    switch (options.Item.ItemType) {
                        case ItemTypes.Property: {
                            return new FindItemsResult(FindProperties(options));
                        }
                        case ItemTypes.ComplexType: {
                            return new FindItemsResult(FindComplexTypes(options));
                        }
                    }
                }
                    break;
            }
            return new FindItemsResult(Enumerable.Empty<TypedItemRefBase>());
        }

        /// <summary>
        /// Finds the category that holds the given item, then yields it and each of its ancestors
        /// up to the root. Each is yielded as a TypeRef whose Path atom is the parent folder path.
        /// The item's id comes from its Guid or ID property through QueryContext, or from its name
        /// for workflows. Non-TypeRef items, other namespaces and a data-layer result of -1 yield
        /// nothing. As an iterator, none of this runs until the result is enumerated.
        /// </summary>
        private IEnumerable<TypedItemRefBase> FindCategoriesUsingItem(TypedItemRefBase item) {
            if ((item != null) && item is TypeRef) {
                TypeRef tr = (TypeRef)item;
                string modelItemId = string.Empty;
                string dataType = string.Empty;
                int categoryID = -1;
                switch (tr.Namespace) {
                    case "urn:SourceCode/SmartObjects/SmartObject": {
                        modelItemId = (QueryContext.GetItem(GetItemOptions.Create(new PropertyRef(item, "Guid", new TypeRef(DataType.Guid)))).Result as Property).GetValue();
                        dataType = CategoryServer.dataType.SmartObject.ToString();
                    }
                        break;
                    case "urn:SourceCode/EventBus/Events": {
                        modelItemId = (QueryContext.GetItem(GetItemOptions.Create(new PropertyRef(item, "ID", new TypeRef(DataType.Int)))).Result as Property).GetValue();
                        dataType = CategoryServer.dataType.Event.ToString();
                    }
                        break;
                    case "urn:SourceCode/SmartForms/View": {
                        modelItemId = (QueryContext.GetItem(GetItemOptions.Create(new PropertyRef(item, "Guid", new TypeRef(DataType.Guid)))).Result as Property).GetValue();
                        dataType = CategoryServer.dataType.View.ToString();
                    }
                        break;
                    case "urn:SourceCode/SmartForms/Form": {
                        modelItemId = (QueryContext.GetItem(GetItemOptions.Create(new PropertyRef(item, "Guid", new TypeRef(DataType.Guid)))).Result as Property).GetValue();
                        dataType = CategoryServer.dataType.Form.ToString();
                    }
                        break;
                    case "urn:SourceCode/WebWorkflows": {
                        modelItemId = (QueryContext.GetItem(GetItemOptions.Create(new PropertyRef(item, "ID", new TypeRef(DataType.Int)))).Result as Property).GetValue();
                        dataType = CategoryServer.dataType.Workflow.ToString();
                    }
                        break;
                    case "urn:SourceCode/Workflows": {
                        modelItemId = item.Name;
                        dataType = CategoryServer.dataType.Process.ToString();
                    }
                        break;
                }

                if (!string.IsNullOrEmpty(modelItemId) && !string.IsNullOrEmpty(dataType)) {
                    categoryID = _dataAccessLayer.SelectCategoryIdByDataId(modelItemId, dataType, (_identity != null ? _identity.ID : 0));
                }
                if (categoryID != -1) {
                    // Only categories already in the cached manager are considered; no rebuild is
                    // attempted here, unlike the other id lookups.
                    foreach (Category cat in _manager.Categories) {
                        if (cat.Id == categoryID) {
                            // build the category path
                            string catPath = GetCategoryFullPath(cat);
                            // Example: category B under root/A gets the Path /root/A/, the same
                            // form GetComplexType expects back.
                            yield return new TypeRef(cat.Name, new FormalNamespace("urn:SourceCode/Categories", cat.Name, new FormalNamespaceAtom("Path", catPath)).ToString(), btTypeRef);

                            var parentCat = cat.ParentCategory;
                            // Walks up through ParentCategory until it is null, so the root is
                            // yielded last.
                            while (parentCat != null) {
                                catPath = GetCategoryFullPath(parentCat);
                                yield return new TypeRef(parentCat.Name, new FormalNamespace("urn:SourceCode/Categories", parentCat.Name, new FormalNamespaceAtom("Path", catPath)).ToString(), btTypeRef);
                                parentCat = parentCat.ParentCategory;
                            }
                        }
                    }
                }
            }
            yield break;
        }

        /// <summary>
        /// Returns the folder path that contains the category, with escaped segments and slashes at
        /// both ends. Example: root → A → B gives the segments [root, A, B] and the path /root/A/.
        /// A category with no parent gives /.
        /// </summary>
        private string GetCategoryFullPath(Category category) {
            string[] path = BuildCategoryPath(category).Select(EscapeCategory).ToArray();
            string.Join("/", path);
            string catPath = "";

            if (path.Length > 1) {
                for (int i = 0; i < path.Length - 1; i++) {
                    catPath += @"/" + path[i];
                }
                catPath += @"/";
            }
            else {
                catPath = "/";
            }

            return catPath;
        }

        /// <summary>
        /// Answers property searches over categories. The property name, and the value when one is
        /// given, are case-insensitive wildcard patterns that must match the whole input. For each
        /// category supplied to the callback, a name pattern that matches Description produces the
        /// read-only Description property; otherwise a pattern that matches Id produces the Id
        /// property. Because of the else-if, at most one of the two is produced per category. With
        /// a value pattern, the property's value must match it as well.
        /// </summary>
        private IEnumerable<TypedItemRefBase> FindProperties(QueryItemOptions options) {
            PropertyRef propertyRef = (PropertyRef)options.Item;
            // Because this is an iterator, the wildcard context stays open until enumeration
            // finishes or the enumerator is disposed. The patterns are created inside it.
            using (Wildcard.OpenContext(WildcardOptions.IgnoreCase | WildcardOptions.Compiled | WildcardOptions.Singleline | WildcardOptions.CultureInvariant | WildcardOptions.MatchWholeInput)) {

                ValueRef valRef = propertyRef.Value.GetValueRefFromReference();

                Wildcard wcPropName = Wildcard.Create(propertyRef.Name);
                // A null value pattern means the search is for properties by name only.
                Wildcard wcPropValue = valRef != null && valRef.Value != null ? Wildcard.Create(valRef.Value.ToString()) : null;

                var items = FindItemsInternal<PropertyRef>(propertyRef.FindParentTargetOfType<TypeRef>(), propertyRef.FindParentTargetOfType<TypeRef>().BaseType, x => {
                    // A null description is treated as empty so that value patterns can be matched
                    // against it.
                    var descriptionString = x.Metadata.Description == null ? string.Empty : x.Metadata.Description;
                    var returnVal = new List<Property>();

                    if (wcPropValue == null) {
                        // the search parameters are looking for properties of the category type
                        if (wcPropName.IsMatch("Description")) {
                            returnVal.Add(new Property("Description", new FormalNamespace("urn:SourceCode/Categories", x.Name).ToString(), new TypeRef(DataType.ShortText), AssignableModifiers.ReadOnly, new ValueRef(descriptionString), propagateToInstances: false));
                        }
                        else if (wcPropName.IsMatch("Id")) {
                            returnVal.Add(new Property("Id", new FormalNamespace("urn:SourceCode/Categories", x.Name).ToString(), new TypeRef(DataType.Int), AssignableModifiers.Default, new ValueRef(x.Id), true));
                        }
                    }
                    else {
                        // the search parameters are looking for properties which match a specific value
                        if (wcPropName.IsMatch("Description") && wcPropValue.IsMatch(descriptionString)) {
                            returnVal.Add(new Property("Description", new FormalNamespace("urn:SourceCode/Categories", x.Name).ToString(), new TypeRef(DataType.ShortText), AssignableModifiers.ReadOnly, new ValueRef(descriptionString), propagateToInstances: false));
                        }
                        else if (wcPropName.IsMatch("Id")) {
                            if (wcPropValue.IsMatch(x.Id.ToString())) {
                                returnVal.Add(new Property("Id", new FormalNamespace("urn:SourceCode/Categories", x.Name).ToString(), new TypeRef(DataType.Int), AssignableModifiers.Default, new ValueRef(x.Id), true));
                            }
                        }
                    }

                    return returnVal;
                }, options);

                foreach (PropertyRef skip in items) {
                    yield return skip;
                }
            }
        }

        /// <summary>
        /// Yields the names from the topmost ancestor down to the category itself, e.g. root, A, B
        /// for B. The recursion depth equals the category's depth.
        /// </summary>
        private IEnumerable<string> BuildCategoryPath(Category category) {
            if (category.ParentCategory != null) {
                foreach (var path in BuildCategoryPath(category.ParentCategory)) {
                    yield return path;
                }
            }
            yield return category.Name;
        }

        /// <summary>
        /// Complex type searches go straight to FindItemsInternal with no per-category property
        /// callback.
        /// </summary>
        private IEnumerable<TypedItemRefBase> FindComplexTypes(QueryItemOptions options) {
            TypeRef itemRef = (TypeRef)options.Item;
            return FindItemsInternal<TypedItemRefBase>(itemRef, itemRef.BaseType, null, options);
        }

        /// <summary>
        /// Builds the TypeRef of a workflow named by the stored Data string, with the base chain
        /// Process, Object, PersistableObject. Required is set so the reference is treated like the
        /// other category children, which RegisterChildrenObjects selects by that flag.
        /// </summary>
        internal TypeRef CreateWorkflowTypeRef(CategoryData data) {
            if (data == null) {
                throw new ArgumentNullException("data");
            }

            TypeRef typeRef = new TypeRef(data.Data,
                                          "urn:SourceCode/Workflows",
                                          new TypeRef("Process",
                                                      "urn:SourceCode/Workflow",
                                                      new TypeRef("Object",
                                                                  "urn:SourceCode/Workflow",
                                                                  new TypeRef("PersistableObject",
                                                                              "urn:SourceCode/ComponentModel"))));

            typeRef.Required = true;
            return typeRef;
        }

        /// <summary>
        /// Hands the category type, QueryContext and the request options to the imported
        /// annotations.
        /// </summary>
        private void AnnotateCategory(ComplexType ctCat, GetItemOptions options) {
            CategoryAnnotations.Annotate(ctCat, QueryContext, options);
        }

        /// <summary>
        /// Gives the imported annotations their deployment step for the type and returns their
        /// results, which Deploy scans for a failure.
        /// </summary>
        private DeploymentResults DeployedCategoryAnnotations(ComplexType ct) {
            return CategoryAnnotations.Deployed(ct, QueryContext);
        }

        /// <summary>
        /// Never null: an empty sequence stands in when composition supplied no annotations, so
        /// callers can enumerate it directly.
        /// </summary>
        public IEnumerable<IMemberAnnotation> CategoryAnnotations {
            get {
                if (_memberAnnotations == null) {
                    return Enumerable.Empty<IMemberAnnotation>();
                }
                return _memberAnnotations;
            }
        }

        /// <summary>
        /// Adds the two members every category type exposes: an int Id with default modifiers, and
        /// a read-only short-text Description that does not propagate to instances.
        /// </summary>
        private void AddCategoryProperties(int id, string description, ref ComplexType ctCat) {
            Property catIdProperty = new Property("Id", ctCat.Namespace, new TypeRef(DataType.Int), AssignableModifiers.Default, new ValueRef(DataType.Int, id), true);
            ctCat.Members.Add(catIdProperty);
            Property catDescriptionProperty = new Property("Description", ctCat.Namespace, new TypeRef(DataType.ShortText), AssignableModifiers.ReadOnly, new ValueRef(DataType.ShortText, description), propagateToInstances: false);
            ctCat.Members.Add(catDescriptionProperty);
        }

        /// <summary>
        /// Property requests are answered by building the owning category type. Other item types
        /// return null rather than an empty result.
        /// </summary>
        public override GetItemResult GetItem(GetItemOptions options) {
            switch (options.Item.ItemType) {
                case ItemTypes.Property: {
                    return GetProperty(options);
                }
                case ItemTypes.ComplexType: {
                    return GetComplexType(options);
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the leading "/root" of a category path: "/root/A/" gives "/A/", and "/root/" gives "/".
        /// </summary>
        private static string WithoutRoot(string path) {
            return path.StartsWith("/root/", StringComparison.Ordinal) ? path.Substring("/root".Length) : path;
        }

        /// <summary>
        /// Builds a category complex type from its namespace path and name. The name "root" with
        /// the path "/" is treated as id 1; every other category is resolved by path, with the
        /// leading "/root" removed. A category that is not found, or any exception, gives an empty
        /// result. Returned types disable client caching, so contents are always fetched fresh.
        /// </summary>
        private GetItemResult GetComplexType(GetItemOptions options) {
            TypeRef itemRef = (TypeRef)options.Item;

            FormalNamespace formalNameSpace = FormalNamespace.Parse(itemRef.Namespace);
            if (string.Compare(formalNameSpace.RootNamespace, "urn:SourceCode/Categories") != 0 && formalNameSpace.ObjectName == null && formalNameSpace.AtomCount == 1) {
                return null;
            }
            // path is the namespace's Path atom, the folder that contains the category, such as
            // /root/A/.
            string path = formalNameSpace[0].ItemName;
            string name = itemRef.Name;

            try {
                ComplexType category = new ComplexType(name, new FormalNamespace("urn:SourceCode/Categories", name, new FormalNamespaceAtom("Path", path)).ToString(), btTypeRef);

                int catID = -1;

                // The root arrives as name root with path /, the form GetCategoryFullPath produces
                // for a category with no parent, and it maps straight to id 1.
                if (name.Equals("root", StringComparison.OrdinalIgnoreCase)
                    && path.Equals("/", StringComparison.OrdinalIgnoreCase)) {
                    catID = 1;
                }
                else {
                    // Example: path /root/A/ with name B becomes /A/B.
                    string newPath =
                        WithoutRoot(path) + EscapeCategory(name);
                    catID = GetCategoryIdByPath(newPath, "/");
                }
                var cat = _manager.Categories.GetCategoryById(catID);
                // A miss on an id above zero triggers one cache rebuild and retry. A category that
                // is still missing ends in an empty result.
                if (catID > 0 && cat == null) {
                    BuildCategoryManager();
                    cat = _manager.Categories.GetCategoryById(catID);
                }
                if (cat != null) {
                    // Properties are added only when requested. The root shows the localized
                    // all-items caption instead of its stored display name.
                    if (options.Contains(GetOptionFlags.IncludeProperties)) {
                        string descriptionString = cat.Metadata.Description != null ? cat.Metadata.Description : string.Empty;
                        if (category.Name == "root" && catID == 1) {
                            category.DisplayName = Resources.AllItems;
                        }
                        else {
                            category.DisplayName = cat.Metadata.DisplayName != null ? cat.Metadata.DisplayName : string.Empty;
                        }
                        AddCategoryProperties(cat.Id, descriptionString, ref category);
                    }

                    if (options.Contains(GetOptionFlags.IncludeReferences)) {
                        // Each child is referenced with a Path one level deeper: the current path
                        // plus this category's escaped name and a slash. For example, /root/ and A
                        // give /root/A/ for A's children.
                        IEnumerable<Category> childCategories = cat.GetChildCategories();
                        foreach (Category curChild in childCategories) {
                            string childPath = string.Format("{0}{1}/", path, EscapeCategory(category.Name));
                            TypeRef ctCurChild = new TypeRef(curChild.Name, new FormalNamespace("urn:SourceCode/Categories", curChild.Name, new FormalNamespaceAtom("Path", childPath)).ToString(), btTypeRef);
                            ctCurChild.Required = true;
                            category.References.Add(ctCurChild);
                        }

                        // get the rules, BTs & views & workflows, etc
                        foreach (CategoryData item in cat.DataList) {

                            // handle the mapping here...
                            string propertyName = string.Empty;
                            // For each stored item, the data type selects the id property, the
                            // type namespace, the base type and the parsed id value used to find
                            // the item. A Guid or int that does not parse throws, and the outer
                            // catch then returns an empty result. Process entries are added
                            // directly as workflow TypeRefs, and unknown data types are skipped.
                            string typeUrn = string.Empty;
                            DataType idType = DataType.ShortText;
                            string ns = "*";
                            string fromNs = "*";
                            ValueRef idPropertyVal = null;
                            string escapedName = string.Empty;
                            TypeRef nestedTypeRef = null;

                            switch (item.DataType) {
                                case CategoryServer.dataType.SmartObject: {
                                    propertyName = "GUID";
                                    idType = DataType.Guid;
                                    typeUrn = "urn:SourceCode/SmartObjects/SmartObject";
                                    ns = Enum.GetName(typeof(CategoryServer.dataType), CategoryServer.dataType.SmartObject);
                                    fromNs = "urn:SourceCode/SmartObjects";
                                    idPropertyVal = new ValueRef(new Guid(item.Data));
                                    // SmartObjects are searched with the name * and their GUID
                                    // property, while the other kinds use the stored item name.
                                    escapedName = "*";
                                }
                                    break;
                                case CategoryServer.dataType.Event: {
                                    propertyName = "ID";
                                    idType = DataType.Int;
                                    typeUrn = "urn:SourceCode/EventBus/Events";
                                    ns = Enum.GetName(typeof(CategoryServer.dataType), CategoryServer.dataType.Event);
                                    fromNs = "urn:SourceCode/EventBus";
                                    idPropertyVal = new ValueRef(int.Parse(item.Data));
                                    escapedName = item.Name;
                                }
                                    break;
                                case CategoryServer.dataType.View: {
                                    propertyName = "Guid";
                                    idType = DataType.Guid;
                                    typeUrn = "urn:SourceCode/SmartForms/View";
                                    idPropertyVal = new ValueRef(new Guid(item.Data));
                                    ns = Enum.GetName(typeof(CategoryServer.dataType), CategoryServer.dataType.View);
                                    fromNs = "urn:SourceCode/SmartForms";
                                    escapedName = item.Name;
                                }
                                    break;
                                case CategoryServer.dataType.Form: {
                                    propertyName = "Guid";
                                    idType = DataType.Guid;
                                    typeUrn = "urn:SourceCode/SmartForms/Form";
                                    idPropertyVal = new ValueRef(new Guid(item.Data));
                                    ns = Enum.GetName(typeof(CategoryServer.dataType), CategoryServer.dataType.Form);
                                    fromNs = "urn:SourceCode/SmartForms";
                                    escapedName = item.Name;
                                }
                                    break;
                                case CategoryServer.dataType.Workflow: {
                                    propertyName = "ID";
                                    idType = DataType.Int;
                                    typeUrn = "urn:SourceCode/WebWorkflows";
                                    ns = Enum.GetName(typeof(CategoryServer.dataType), CategoryServer.dataType.Workflow);
                                    fromNs = "urn:SourceCode/Workflow";
                                    idPropertyVal = new ValueRef(int.Parse(item.Data));
                                    escapedName = item.Name;
                                }
                                    break;
                                case CategoryServer.dataType.Process: {
                                    nestedTypeRef = CreateWorkflowTypeRef(item);
                                }
                                    break;
                                default: {
                                    continue;
                                }
                            }

                            if (nestedTypeRef != null) {
                                category.References.Add(nestedTypeRef);
                                continue;
                            }

                            // A TypeRef whose property holds the stored id serves as the search
                            // pattern passed to QueryContext.
                            TypeRef typeRef = new TypeRef(escapedName, typeUrn, new TypeRef(ns, fromNs));
                            PropertyRef propertyRef = new PropertyRef(typeRef, propertyName, new TypeRef(idType), idPropertyVal);
                            PropertyRef resultRef = QueryContext.FindItems(QueryItemOptions.Create(propertyRef)).Result.Cast<PropertyRef>().FirstOrDefault();
                            if (resultRef == null) {
                                // in case the model was recently changed, we need to expire the item cache. This may happen during designer load or global references workspace
                                ((Session)QueryContext).ExpireItemCache(propertyRef);
                                // The retry after expiring the cache happens once. QueryContext
                                // must be a Session for that cast to succeed.
                                resultRef = QueryContext.FindItems(QueryItemOptions.Create(propertyRef)).Result.Cast<PropertyRef>().FirstOrDefault();
                            }
                            if (resultRef != null) {
                                // When the found property has a Target, that Target replaces the
                                // pattern; if it is not a TypeRef, the as-cast gives null and
                                // nothing is added. Without a Target, the search pattern itself is
                                // added.
                                if (resultRef.Target != null) {
                                    typeRef = resultRef.Target as TypeRef;
                                }
                                if (typeRef != null) {
                                    typeRef.Required = true;
                                    category.References.Add(typeRef);
                                }
                            }
                        }
                        // Annotation failures are logged and do not stop the category from being
                        // returned.
                        try {
                            AnnotateCategory(category, options);
                        }
                        catch (Exception e) {
                            _logger.LogErrorMessage("GetItemResult GetComplexType(GetItemOptions options)", e.Message);
                        }
                    }

                    // Only found categories receive the caching flag; a missing category returns
                    // an empty result instead.
                    category.Flags |= ComplexTypeFlags.DisableClientCaching;
                    return new GetItemResult(category);
                }
                return new GetItemResult();
            }
            catch (Exception e) {
                return new GetItemResult();
            }
        }

        /// <summary>
        /// Builds the owning category type with properties included and returns the member whose
        /// name matches exactly. When no member matches, the result wraps null; when the category
        /// is missing, the result is empty.
        /// </summary>
        private GetItemResult GetProperty(GetItemOptions options) {
            PropertyRef propertyRef = (PropertyRef)options.Item;

            ComplexType ctCat = (ComplexType)GetComplexType(GetItemOptions.CreateInclude(propertyRef.FindParentTargetOfType<TypeRef>(), GetOptionFlags.IncludeProperties)).Result;

            if (ctCat != null) {
                return new GetItemResult((Property)ctCat.Members.Where(x => x is Property && x.Name.Equals(propertyRef.Name)).FirstOrDefault());
            }
            return new GetItemResult();
        }

        /// <summary>
        /// Fetched from the security manager for the current session cookie on first use and then
        /// cached. A null or empty value is fetched again on the next access.
        /// </summary>
        private string SessionConnectionString {
            get {
                if (disposed) {
                    throw new ObjectDisposedException(GetType().FullName);
                }
                if (string.IsNullOrEmpty(_sessionConnectionString)) {
                    _sessionConnectionString = GetSessionConnnectionString();
                }
                return _sessionConnectionString;
            }
        }

        private string GetSessionConnnectionString() {
            if (disposed) {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return _serverMarshalling.GetSecurityManagerContext().GetSessionConnectionString(_serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);
        }
        
        /// <summary>
        /// Returns the cached connection, opening a new one whenever it is missing or disconnected.
        /// </summary>
        public BaseAPIConnection SessionConnection {
            get {
                if (disposed) {
                    throw new ObjectDisposedException(GetType().FullName);
                }
                if (_sessionConnection == null || !_sessionConnection.IsConnected) {
                    _sessionConnection = GetSessionConnection();
                }
                return _sessionConnection;
            }
        }
        
        /// <summary>
        /// Creates and opens a connection with the session connection string. Failures are logged
        /// rather than thrown, so the returned connection may not be usable. SessionConnection
        /// replaces a missing or unconnected connection on its next access.
        /// </summary>
        private BaseAPIConnection GetSessionConnection() {
            if (disposed) {
                throw new ObjectDisposedException(GetType().FullName);
            }
            BaseAPI sessionBaseAPI = new BaseAPI();
            try {
                sessionBaseAPI.CreateConnection();
                sessionBaseAPI.Connection.Open(SessionConnectionString);
            }
            catch (Exception ex) {
                this._logger.LogExceptionMsg("SourceCode.Runtime.Services.Categories.CategoriesRuntimeService.cs", 1, new string[] {
                    ex.Message}, ex);
            }
            return sessionBaseAPI.Connection;
        }
        
        /// <summary>
        /// Created on first use with the session connection. On every access, a missing or dropped
        /// connection is replaced with the current SessionConnection.
        /// </summary>
        public CategoryServer CategoryClientServer {
            get {
                if (disposed) {
                    throw new ObjectDisposedException(GetType().FullName);
                }
                if (_categoryClientServer == null) {
                    _categoryClientServer = new CategoryServer() {
                            Connection = SessionConnection};
                }
                if ((_categoryClientServer.Connection == null) || !_categoryClientServer.Connection.IsConnected) {
                    _categoryClientServer.Connection = SessionConnection;
                }
                return _categoryClientServer;
            }
        }

        /// <summary>
        /// Runs only once. The connection is disposed only for explicit disposal, every cached
        /// reference is cleared either way, and the flag makes later accessor calls throw
        /// ObjectDisposedException.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (!disposed) {
                if (disposing) {
                    if (_sessionConnection != null) {
                        _sessionConnection.Dispose();
                    }
                }
                _sessionConnection = null;
                _categoryClientServer = null;
                _sessionConnectionString = null;
                _logger = null;
                _manager = null;
                disposed = true;
            }
        }

        /// <summary>
        /// Builds a Category from an XML node with id, name and displayname children and an
        /// optional description. The first parentcategory element's id attribute becomes
        /// ParentCatId; when there is none, isRoot is set to true. getCategoryData only marks
        /// HasLoadedData, and no data items are read. A missing or non-numeric id throws.
        /// </summary>
        private Category LoadCategory(XPathNavigator navigator, bool getCategoryData, ref bool isRoot) {
            isRoot = false;
            Category cat = new Category();
            cat.Id = int.Parse(navigator.SelectSingleNode("id").Value);
            cat.Name = navigator.SelectSingleNode("name").Value;
            cat.Metadata = new MetaData();
            cat.Metadata.DisplayName = navigator.SelectSingleNode("displayname").Value;
            XPathNavigator descriptionNav = navigator.SelectSingleNode("description");
            if (descriptionNav != null) {
                cat.Metadata.Description = descriptionNav.Value;
            }

            XPathNavigator parentCat = navigator.SelectSingleNode("parentcategories/parentcategory");
            if (parentCat != null) {
                cat.ParentCatId = int.Parse(parentCat.GetAttribute("id", ""));
            }
            else {
                isRoot = true;
            }
            if (getCategoryData) {
                cat.HasLoadedData = true;
            }
            return cat;
        }

        /// <summary>
        /// Tells the host that this service's searches are case sensitive.
        /// </summary>
        public SearchOptions SearchOptions {
            get {
                return SearchOptions.IsCaseSensitive;
            }
        }
    }
}
