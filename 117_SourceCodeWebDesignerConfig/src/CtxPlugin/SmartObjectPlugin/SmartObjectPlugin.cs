/*
 * Serves a configuration panel's SmartObject item provider. Requests arrive as JSON-serialized
 * SmartObjectItem values and are answered as JSON trees of categories, SmartObjects, methods,
 * properties, execution results or service details, read from the category, SmartObject client and
 * SmartObject management servers. Most entry points deserialize the request, branch on its item
 * type, build a root item in the shared `head` field, place it in `result.update` and serialize
 * that wrapper through `general`. Most failures come back as error strings built by `exception`,
 * while execution errors and a few argument checks are thrown to the caller instead. Because
 * `head`, `item` and `result` are instance fields that each call overwrites, an instance's state
 * reflects whichever call ran last.
 */
using Newtonsoft.Json;
using SourceCode.Categories.Client;
using SourceCode.Hosting.Exceptions;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.WebDesigner.Config.Properties;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartObjectResult;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;
using SourceCode.WebDesigner.ServerProvider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SourceCode.WebDesigner.Config.CtxPlugin.SmartObjectPlugin
{
    /// <summary>
    /// Holds per-call state in instance fields rather than in locals. Each public builder replaces
    /// `head` and reassigns `result.update`, and `result` itself is kept across calls except in
    /// EvaluateReferenceSmartObject, which replaces it. Most methods reach the servers through the
    /// static ServerConnectionClass.GetBaseApi, while the interface-based methods near the end go
    /// through `serviceProvider`.
    /// </summary>
    public class SmartObjectPlugin
    {
        #region Private Fields

        /// <summary>
        /// Backing store for the serviceProvider property. It stays null until the first read,
        /// which fills it.
        /// </summary>
        private IServiceProvider _serviceProvider;
        /// <summary>
        /// Root item of the tree that the current call returns. Builders assign a fresh instance
        /// and then add children to its `items`, so any helper that writes to `head.items` must run
        /// after the builder that created it.
        /// </summary>
        private SmartObjectItem head = null;
        /// <summary>
        /// Scratch reference to the item most recently built. Several methods assign it and add it
        /// to a collection on the next line, so its value after a call is whatever was built last.
        /// </summary>
        private SmartObjectItem item = null;

        /// <summary>
        /// Standard Serializer for CTXPlugin Pages
        /// </summary>
        private CtxPluginGeneral general = new CtxPluginGeneral();

        /// <summary>
        /// Standard Exception Handler for CTXPlugin Pages
        /// </summary>
        private CtxPluginException exception = new CtxPluginException();

        /// <summary>
        /// The data to be returned will be generic for SmartObject. This is to return the generic structure needed for the ConfigPanel.
        /// </summary>
        private ItemProviderResult<SmartObjectItem> result = new ItemProviderResult<SmartObjectItem>();

        #endregion Private Fields

        #region Public Methods

        public IServiceProvider serviceProvider
        {
            get
            {
                // Lazily creates a ServerConnectionClass on first read and caches it, so later
                // reads return the same provider. If null is assigned through the setter, the next
                // read creates a new one. Only the ISmartObject…-based methods near the end of the
                // class read this property.
                return _serviceProvider ?? (_serviceProvider = new ServerConnectionClass());
            }
            set
            {
                // Replaces the provider that the interface-based methods resolve their server
                // clients from. It has no effect on methods that call
                // ServerConnectionClass.GetBaseApi directly.
                _serviceProvider = value;
            }
        }

        /// <summary>
        /// Returns the data for the SmartObject Item Provider
        /// </summary>
        /// <param name="sourceItem">The SmartObjectItem to be populated</param>
        /// <returns>The generic Json structure that will populate the Item Provider. This is generic for all Item Providers.</returns>
        public string GetDataForSmartObjectItemProvider(string sourceItem)
        {
            // A null or empty request yields a null item. Null is handled by the first branch as a
            // request for the top-level categories, so no member is read from it.
            SmartObjectItem sourceItemField = !string.IsNullOrEmpty(sourceItem) ? JsonConvert.DeserializeObject<SmartObjectItem>(sourceItem) : null;

            // Dispatches on the item type. A null item and category items both produce a category
            // listing. Any type not named in the branches falls through to the method-properties
            // branch.
            if (sourceItemField == null || sourceItemField.type == SmartObjectItemTypes.default_SmartObjectPluginCategories)
            {
                // Picks the category to expand. A null item or a missing catId becomes 0, which
                // ReturnSmartObjectPluginCategories treats as the top level, and targetControl
                // becomes "" when there is no item. For example, {"type": category, "catId": 7}
                // lists the children and SmartObjects of category 7.
                return ReturnSmartObjectPluginCategories(sourceItemField == null || !sourceItemField.catId.HasValue ? 0 : sourceItemField.catId.Value, sourceItemField != null ? sourceItemField.targetControl : "");
            }
            else if (sourceItemField.type == SmartObjectItemTypes.default_SmartObject)
            {
                // Passes false for isFromToolbox, so Read and Execute methods are listed alongside
                // list methods. The toolbox variant passes true instead.
                return ReturnSmartObjectMethods(sourceItemField.sysName, false);
            }
            else if (sourceItemField.type == SmartObjectItemTypes.default_SmartObjectExecution)
            {
                // Unlike the other branches, ExecuteSmartObject rethrows most failures instead of
                // returning an error string, so exceptions can escape this method.
                return ExecuteSmartObject(sourceItemField);
            }
            else if (sourceItemField.type == SmartObjectItemTypes.default_SmartObjectSearch)
            {
                return ReturnSmartObjectTypes(sourceItemField);
            }
            else
            {
                //Item Provider Types are undefined, but they are needed to expand each type at a time. Thus, this is required to expand all types
                return ReturnSmartObjectMethodProperties(sourceItemField);
            }
        }

        /// <summary>
        /// Search SmartObjects in category and return the generic item provider structure that will populate the ConfigPanel
        /// </summary>
        /// <param name="sourceItem">The SmartObjectItem to be populated</param>
        /// <param name="searchValue">The search keyword to be used for searching</param>
        /// <param name="smartObjectItems">Optional generic smart object item collection. Use this for recursive search.</param>
        /// <param name="smoInfoMatches">Optional smart object info dictionary. Use this for recursive search.</param>
        /// <returns>The generic Json structure that will populate the Item Provider. This is generic for all Item Providers.</returns>
        public string SearchSmartObjectsInCategory(string sourceItem, string searchValue, List<SmartObjectItem> smartObjectItems = null, Dictionary<Guid, SmartObjectInfo> smoInfoMatches = null)
        {
            // A null or empty request leaves the item null. The recursive search then starts from
            // the root category of the category manager.
            SmartObjectItem sourceItemField = !string.IsNullOrEmpty(sourceItem) ? JsonConvert.DeserializeObject<SmartObjectItem>(sourceItem) : null;

            // The category server and manager are created once here and passed down, so every
            // recursive step reuses the same pair instead of creating its own.
            CategoryServer svrCategory = ServerConnectionClass.GetBaseApi<CategoryServer>();
            CategoryManager manager = svrCategory.GetCategoryManager(1, true, true);

            // This local `result` shadows the ItemProviderResult field. The response is therefore
            // a plain JSON array of the matching SmartObjectItem values, not the `update` wrapper
            // that the other item provider methods return.
            var result = SearchSmartObjectsInCategoryAndPopulateCategoryInfo(sourceItemField, searchValue, smartObjectItems, smoInfoMatches, svrCategory, manager);
            
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Walks the category tree depth-first from `sourceItem`, using the root category on the
        /// first call. It appends a SmartObjectItem to the shared `smartObjectItems` list for every
        /// SmartObject in a visited category whose Guid is among the display-name matches. It
        /// returns that same list, which recursive calls keep filling.
        /// </summary>
        private List<SmartObjectItem> SearchSmartObjectsInCategoryAndPopulateCategoryInfo(
            SmartObjectItem sourceItem,
            string searchValue,
            List<SmartObjectItem> smartObjectItems = null,
            Dictionary<Guid, SmartObjectInfo> smoInfoMatches = null,
            CategoryServer categoryServer = null,
            CategoryManager categoryManager = null)
        {
            // Supplies a server and manager when the method is called without them. Recursive
            // calls always pass both, so this only runs at the top level.
            if (categoryServer == null || categoryManager == null)
            {
                categoryServer = ServerConnectionClass.GetBaseApi<CategoryServer>();
                categoryManager = categoryServer.GetCategoryManager(1, true, true);
            }

            // The list is created once by the outermost call and passed to every recursive call,
            // so matches from all categories accumulate in one list.
            if (smartObjectItems == null)
            {
                smartObjectItems = new List<SmartObjectItem>();
            }

            // Matching SmartObjects are fetched only when no dictionary is passed in, which
            // happens at the top level. The server is therefore asked once for display names
            // containing `searchValue`, and deeper levels only test Guids against the result.
            if (smoInfoMatches == null)
            {
                smoInfoMatches = new Dictionary<Guid, SmartObjectInfo>();

                SmartObjectManagementServer svr = ServerConnectionClass.GetBaseApi<SmartObjectManagementServer>();

                using (svr.Connection)
                {
                    var smoInfoResults = svr.GetSmartObjects(SearchProperty.DisplayName, SearchOperator.Contains, searchValue);
                    // Keyed by Guid so that the category walk below can test each category entry
                    // with a dictionary lookup.
                    smoInfoMatches = smoInfoResults.SmartObjectList.ToList().ToDictionary(x => x.Guid);
                }
            }

            // When no SmartObject's display name matches, the category tree is not walked at all
            // and the empty list is returned.
            if (smoInfoMatches.Count > 0)
            {
                // Starts the walk at the manager's root category. The item is given the category
                // type so that the branch below processes it.
                if (sourceItem == null)
                {
                    //First call
                    sourceItem = new SmartObjectItem
                    {
                        catId = categoryManager.RootCategory.Id,
                        type = SmartObjectItemTypes.default_SmartObjectPluginCategories,
                        name = categoryManager.RootCategory.Name
                    };
                }

                // Only category items are expanded. An item of any other type returns the list
                // unchanged.
                if (sourceItem.type == SmartObjectItemTypes.default_SmartObjectPluginCategories)
                {
                    using (categoryServer.Connection)
                    {
                        CategoryExplorer explorer = categoryManager.Categories;
                        // Category items carry a catId, and `.Value` assumes it is set. The root
                        // item built above takes it from RootCategory.Id.
                        Category cat = explorer.GetCategoryById(sourceItem.catId.Value);

                        // A category with neither child categories nor data entries contributes
                        // nothing, so both the SmartObject lookup and the recursion are skipped.
                        if (cat.ChildCategoryIds.Count > 0 || cat.DataList.Count > 0)
                        {
                            
                            // Maps each matching SmartObject Guid to the category entry that holds
                            // it, so each SmartObject loaded below can be tied back to its
                            // category id.
                            Dictionary<Guid, CategoryData> categoryDataDictionary = new Dictionary<Guid, CategoryData>();

                            foreach (var data in cat.DataList)
                            {
                                if (data.DataType == CategoryServer.dataType.SourceCode_SmartObjects)
                                {
                                    // SmartObject entries store their Guid as text in Data. A
                                    // value that is not a Guid makes the Guid constructor throw a
                                    // FormatException.
                                    var categoryDataGuid = new Guid(data.Data);
                                    if (smoInfoMatches.Keys.Contains(categoryDataGuid))
                                    {
                                        // Uses the indexer rather than Add, so a Guid listed twice
                                        // in one category overwrites the earlier entry instead of
                                        // throwing.
                                        categoryDataDictionary[categoryDataGuid] = data;
                                    }
                                }
                            }
                            // The SmartObject client server is only contacted when this category
                            // holds at least one match.
                            if (categoryDataDictionary.Keys.Count > 0)
                            {
                                var smoServer = ServerConnectionClass.GetBaseApi<SmartObjectClientServer>();
                                // Loads every matching SmartObject of the category in one batch by
                                // Guid rather than one call per object.
                                var smos = smoServer.GetSmartObjects(categoryDataDictionary.Keys.ToList().ToArray());

                                using (smoServer.Connection)
                                {
                                    foreach (var smo in smos)
                                    {
                                        // The category id comes from the data entry that listed
                                        // this SmartObject, and convertToSmartObjectItem uses it
                                        // to look up the category title.
                                        SmartObjectItem newSmartObjectItem = convertToSmartObjectItem(smo, categoryDataDictionary[smo.Guid].Category.Id, categoryServer, categoryManager);
                                        smartObjectItems.Add(newSmartObjectItem);
                                    }
                                }
                            }

                            // Recurses into each child category after the current category's
                            // matches have been added. Results are therefore ordered parent first,
                            // then each child's subtree in ChildCategoryIds order.
                            foreach (var catId in cat.ChildCategoryIds)
                            {
                                var newCategoryItem = new SmartObjectItem();
                                newCategoryItem.catId = catId.Value;
                                newCategoryItem.type = SmartObjectItemTypes.default_SmartObjectPluginCategories;
                                newCategoryItem.name = categoryManager.Categories.GetCategoryById(catId.Value).Name;

                                var p = JsonConvert.SerializeObject(newCategoryItem);

                                // The return value is not used, because the recursive call adds
                                // directly to the shared list it was passed.
                                SearchSmartObjectsInCategoryAndPopulateCategoryInfo(newCategoryItem, searchValue, smartObjectItems, smoInfoMatches, categoryServer, categoryManager);
                            }
                        }
                    }
                }
            }
            return smartObjectItems;
        }

        /// <summary>
        /// Flattens a loaded SmartObject into a default_SmartObject item. Both name and sysName
        /// receive the system name, and title and smartObjectDisplayName receive the display name.
        /// categoryTitle is filled by looking up `catId` in the category manager.
        /// </summary>
        private SmartObjectItem convertToSmartObjectItem(SmartObject smo, int catId, CategoryServer categoryServer, CategoryManager categoryManager)
        {
            var newSmartObjectItem = new SmartObjectItem();
            newSmartObjectItem.smartObjectDisplayName = smo.Metadata.DisplayName;
            newSmartObjectItem.name = smo.Name;
            newSmartObjectItem.sysName = smo.Name;
            newSmartObjectItem.smartObjectDescription = smo.Metadata.Description;
            newSmartObjectItem.type = SmartObjectItemTypes.default_SmartObject;
            newSmartObjectItem.title = smo.Metadata.DisplayName;

            newSmartObjectItem.catId = catId;
            
            using (categoryServer.Connection)
            {
                CategoryExplorer explorer = categoryManager.Categories;
                Category cat = explorer.GetCategoryById(newSmartObjectItem.catId.Value);
                newSmartObjectItem.categoryTitle = cat.Name;
            }
            return newSmartObjectItem;
        }
        /// <summary>
        /// The data to be returned will be for the ToolBox. This is to return the generic structure needed for the ConfigPanel.
        /// </summary>
        /// <param name="sourceItem">The SmartObjectItem to be populated</param>
        /// <returns>The generic Json structure that will populate the Item Provider. This is generic for all Item Providers and used specifically for the ToolBox.</returns>
        public string GetDataForSmartObjectItemProviderToolbox(string sourceItem)
        {
            // Toolbox counterpart of GetDataForSmartObjectItemProvider. It uses the same dispatch
            // and the same defaults for a null or empty request.
            SmartObjectItem sourceItemField = !string.IsNullOrEmpty(sourceItem) ? JsonConvert.DeserializeObject<SmartObjectItem>(sourceItem) : null;

            if (sourceItemField == null || sourceItemField.type == SmartObjectItemTypes.default_SmartObjectPluginCategories)
            {
                // Produces the same category id as the non-toolbox variant, written the other way
                // round. A null item or a missing catId gives 0, and otherwise catId.Value is
                // used.
                return ReturnSmartObjectPluginCategories(sourceItemField != null && sourceItemField.catId.HasValue ? sourceItemField.catId.Value : 0, sourceItemField != null ? sourceItemField.targetControl : "");
            }
            else if (sourceItemField.type == SmartObjectItemTypes.default_SmartObject)
            {
                // Passes true for isFromToolbox, so AddReadAndExecuteMethodsToSmartObjectItem
                // skips Read and Execute methods and only list methods are listed.
                return ReturnSmartObjectMethods(sourceItemField.sysName, true);
            }
            else if (sourceItemField.type == SmartObjectItemTypes.default_SmartObjectExecution)
            {
                return ExecuteSmartObject(sourceItemField);
            }
            else if (sourceItemField.type == SmartObjectItemTypes.default_SmartObjectSearch)
            {
                return ReturnSmartObjectTypes(sourceItemField);
            }
            else
            {
                //Item Provider Types are undefined, but they are needed to expand each type at a time. Thus, this is required to expand all Smart Objects.
                return ReturnSmartObjectMethodProperties(sourceItemField);
            }
        }

        /// <summary>
        /// Returns the Smart Object Categories based upon the Parent ID. If the Parent ID is not there, it will return the top level Category Information
        /// </summary>
        /// <param name="parentID">The ID of the parent category. 0 will retrieve the top level information</param>
        /// <returns>The generic Json structure that will populate the item provider</returns>
        private string ReturnSmartObjectPluginCategories(int parentID, string targetControl)
        {
            try
            {
                // Everything in this block shares one category server connection. It builds the
                // root "SmartObjects" item, adds the child categories of the requested category,
                // then adds the category's SmartObjects sorted by display name.
                var svr = ServerConnectionClass.GetBaseApi<CategoryServer>();
                using (svr.Connection)
                {
                    // targetControl from the request is copied onto the root item so the response
                    // says which control it belongs to.
                    this.head = new SmartObjectItem
                    {
                        name = Resources.SmartObjects,
                        title = Resources.SmartObjects,
                        isCategory = true,
                        isDraggable = false,
                        items = new VariantListCollection<SmartObjectItem>(),
                        defaultType = SmartObjectItemTypes.default_SmartObject,
                        targetControl = targetControl
                    };

                    // Maps parent id 0 to category 1, which this class treats as the top level
                    // (GetCategoryPath and GetCategoryTree also stop at id 1). For example,
                    // parentID 0 explores [1] and parentID 12 explores [12].
                    var explorer = svr.GetCategoryExplorer(1, true, new List<int> { parentID == 0 ? 1 : parentID });
                    // If the explorer returns no category, the root item is returned with an empty
                    // `items` list rather than an error.
                    if (explorer.Categories.Count() > 0)
                    {
                        var category = explorer.Categories[0];
                        // Child categories are added as category items that carry their own catId
                        // and childrenCount, so the panel can request each one later through the
                        // category branch.
                        var children = svr.GetCategoryChildren(1, false, category.Id).Categories.ToArray();
                        if (children != null)
                        {
                            foreach (var cat in children)
                            {
                                var items = head.items;
                                // This local `item` shadows the field of the same name. Only the
                                // SmartObject loop below updates the field.
                                var item = new SmartObjectItem
                                {
                                    name = cat.Metadata.DisplayName,
                                    title = cat.Metadata.DisplayName,
                                    catId = cat.Id,
                                    isCategory = true,
                                    type = SmartObjectItemTypes.default_SmartObjectPluginCategories,
                                    childrenCount = cat.ChildCategoryIds.Count
                                };
                                items.Add(item);
                            }
                        }

                        // Parses the Guid of every SmartObject entry in the category. The query is
                        // lazy, so Count() and ToArray() each parse the entries again, and a
                        // non-Guid Data value throws from Guid.Parse.
                        var objGuids = category.DataList.Where(d => d.DataType == CategoryServer.dataType.SourceCode_SmartObjects).Select(d => Guid.Parse(d.Data));
                        if (objGuids.Count() > 0)
                        {
                            List<SmartObjectItem> smos = new List<SmartObjectItem>();

                            var client = ServerConnectionClass.GetBaseApi<SmartObjectClientServer>();
                            using (client.Connection)
                            {
                                // Loads all SmartObjects of the category in a single batch call.
                                var svo = client.GetSmartObjects(objGuids.ToArray());

                                foreach (SmartObject smart in svo)
                                {
                                    // Stays empty when the SmartObject has no default methods or
                                    // none of type Default.
                                    string method = string.Empty;
                                    // Loop through the collection of default methods searching for the method of type "Default"
                                    if (smart.Default != null && smart.Default.DefaultMethods != null && smart.Default.DefaultMethods.Count > 0)
                                    {
                                        // The loop has no break, so when several default methods
                                        // are of type Default the last one wins.
                                        // SearchSmartObjects stops at the first one instead.
                                        foreach (DefaultMethod smoDefaultMethod in smart.Default.DefaultMethods)
                                        {
                                            if (smoDefaultMethod.Type == DefaultsMethodType.Default)
                                            {
                                                method = smoDefaultMethod.Method.Name;
                                            }
                                        }
                                    }

                                    // SmartObjects are flagged isCategory so the panel can expand
                                    // them into methods. smartObjectPath holds the
                                    // backslash-joined category path and groupings holds the
                                    // category chain from leaf to top.
                                    var smoItem = new SmartObjectItem
                                    {
                                        name = smart.Metadata.DisplayName,
                                        title = smart.Metadata.DisplayName,
                                        smartObjectDescription = smart.Metadata.Description,
                                        sysName = smart.Name,
                                        isCategory = true,
                                        parentName = category.Name,
                                        type = SmartObjectItemTypes.default_SmartObject,
                                        spriteClass = "icon-set-steps ic-executesmartobject",
                                        url = "uiComponents/configPanel/plugins/smartWizards/wizards/general/smartObjectWizard/layout.json",
                                        smartObjectName = smart.Name,
                                        smartObjectDisplayName = smart.Metadata.DisplayName,
                                        smartObjectDefaultLoadMethod = method,
                                        smartObjectPath = GetCategoryPath(category),
                                        groupings = GetCategoryTree(category)
                                    };
                                    item = smoItem;
                                    smos.Add(item);
                                }
                                // Child categories stay first, in server order, and the
                                // SmartObjects follow them sorted by display name.
                                head.items.AddRange(smos.OrderBy(s => s.smartObjectDisplayName));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Returns the serialized error instead of the result. `result` keeps whatever
                // update it held before this call.
                return exception.BuildErrorFromException(ex);
            }

            result.update = this.head;
            return general.SerializeObject(result);
        }

        /// <summary>
        /// Return a list of Smart Object Methods and Lists for the selected Smart Object Name
        /// </summary>
        /// <param name="smartObjectSystemName">The system name of the Smart Object to get the methods and lists for
        /// </param>
        /// <returns>The generic JSON structure that will populate the ConfigPanel</returns>
        public string ReturnSmartObjectMethods(string smartObjectSystemName, bool isFromToolbox = false)
        {
            try
            {
                var svr = ServerConnectionClass.GetBaseApi<SmartObjectClientServer>();
                using (svr.Connection)
                {
                    var smo = svr.GetSmartObject(smartObjectSystemName);
                    // When the SmartObject is not found, `head` is not rebuilt here, so the
                    // `result.update` assignment below reuses whatever `head` the instance already
                    // held.
                    if (smo != null)
                    {
                        this.head = new SmartObjectItem
                        {
                            name = smo.Metadata.DisplayName,
                            title = smo.Metadata.DisplayName,
                            smartObjectDescription = smo.Metadata.Description,
                            isCategory = true,
                            isDraggable = false,
                            items = new VariantListCollection<SmartObjectItem>(),
                            defaultType = SmartObjectItemTypes.default_SmartObjectMethodWithReference
                        };
                        // Fills the root item's `items` with the SmartObject's methods. Read and
                        // Execute methods come first (unless the request comes from the toolbox),
                        // followed by list methods.
                        this.AddMethodsToSmartObjectItem(this.head, smo, smartObjectSystemName, isFromToolbox);
                    }
                    result.update = this.head;
                }
            }
            catch (Exception ex)
            {
                return exception.BuildErrorFromException(ex);
            }

            return general.SerializeObject(result);
        }

        /// <summary>
        /// Turns one method into an item. childrenCount is the number of return properties, and
        /// only methods with at least one return property are added. For example, a method with 3
        /// return properties is added with childrenCount 3, and a method with none is dropped.
        /// </summary>
        private void AddMethodToSmartObjectItems(VariantListCollection<SmartObjectItem> items, SmartMethodBase method, string smartObjectSystemName)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (string.IsNullOrEmpty(smartObjectSystemName))
            {
                throw new ArgumentException("smartObjectSystemName");
            }

            // Assigns the `item` field, so after this call the field holds the last method item
            // built, even if that item was not added.
            item = new SmartObjectItem
            {
                name = method.Metadata.DisplayName,
                title = method.Metadata.DisplayName,
                smartObjectDescription = method.Metadata.Description,
                sysName = method.Name,
                childrenCount = method.ReturnProperties.Count,
                parentName = smartObjectSystemName,
                smartObjectMethodType = method.Type.ToString(),
                spriteClass = "icon-set-steps ic-executesmartobject"
            };

            if (item.childrenCount > 0)
            {
                items.Add(item);
            }
        }

        /// <summary>
        /// Adds only methods whose type is Read or Execute, and adds nothing when isFromToolbox is
        /// true or the collection is empty.
        /// </summary>
        private void AddReadAndExecuteMethodsToSmartObjectItem(SmartObjectItem smartObjectItem, SmartMethodCollection smartObjectMethodCollection, string smartObjectSystemName, bool isFromToolbox)
        {
            if (smartObjectItem == null)
            {
                throw new ArgumentNullException("smartObjectItem");
            }

            if (smartObjectMethodCollection == null)
            {
                throw new ArgumentNullException("smartObjectMethodCollection");
            }

            if (string.IsNullOrEmpty(smartObjectSystemName))
            {
                throw new ArgumentException("smartObjectSystemName");
            }

            if (smartObjectMethodCollection.Count != 0 && isFromToolbox == false)
            {
                foreach (SmartMethod method in smartObjectMethodCollection)
                {
                    if (method.Type == MethodType.Read || method.Type == MethodType.Execute)
                    {
                        this.AddMethodToSmartObjectItems(smartObjectItem.items, method, smartObjectSystemName);
                    }
                }
            }
        }

        /// <summary>
        /// Adds every list method, whatever the value of isFromToolbox. Each still passes through
        /// the return-property filter in AddMethodToSmartObjectItems.
        /// </summary>
        private void AddListMethodsToSmartObjectItem(SmartObjectItem smartObjectItem, SmartListMethodCollection smartObjectListMethodCollection, string smartObjectSystemName)
        {
            if (smartObjectItem == null)
            {
                throw new ArgumentNullException("smartObjectItem");
            }

            if (smartObjectListMethodCollection == null)
            {
                throw new ArgumentNullException("smartObjectListMethodCollection");
            }

            if (string.IsNullOrEmpty(smartObjectSystemName))
            {
                throw new ArgumentException("smartObjectSystemName");
            }

            foreach (SmartListMethod listMethod in smartObjectListMethodCollection)
            {
                this.AddMethodToSmartObjectItems(smartObjectItem.items, listMethod, smartObjectSystemName);
            }
        }

        /// <summary>
        /// Add all of the Smart Object Methods and Lists to the Smart Object Item the Methods need to access will depend on if it is a standard method or list
        /// </summary>
        /// <param name="smartObjectItem">The Smart Object Item</param>
        /// <param name="smartObject">The Smart Object</param>
        /// <param name="smartObjectSystemName">The system name of the smart object. Ex: Expense_Item_List</param>
        public void AddMethodsToSmartObjectItem(SmartObjectItem smartObjectItem, SmartObject smartObject, string smartObjectSystemName, bool isFromToolbox)
        {
            if (smartObjectItem == null)
            {
                throw new ArgumentNullException("smartObjectItem");
            }

            if (smartObject == null)
            {
                throw new ArgumentNullException("smartObject");
            }

            if (string.IsNullOrEmpty(smartObjectSystemName))
            {
                throw new ArgumentException("smartObjectSystemName");
            }
            // Regular methods and list methods come from separate collections on the SmartObject.
            // They are added in that order, so list methods appear after the Read and Execute
            // methods.
            var readExecuteMethods = smartObject.Methods;
            var listMethods = smartObject.ListMethods;

            this.AddReadAndExecuteMethodsToSmartObjectItem(smartObjectItem, readExecuteMethods, smartObjectSystemName, isFromToolbox);
            this.AddListMethodsToSmartObjectItem(smartObjectItem, listMethods, smartObjectSystemName);
        }

        /// <summary>
        /// Return the properties in the Method to be populated in the ConfigPanel
        /// </summary>
        /// <param name="sourceItemField">The item holding the Smart Object name, the Method name, whether to return the input or the output fields, the reference method and the method filters</param>
        /// <returns>The generic Json structure that will populate the ConfigPanel with the Method properties</returns>
        public string ReturnSmartObjectMethodProperties(SmartObjectItem sourceItemField)
        {
            // Unpacks the request. parentName holds the SmartObject system name, sysName holds the
            // method, and the remaining fields choose inputs or returns, the reference method to
            // exclude from, and the name and metadata filters.
            string smartObjectName = sourceItemField.parentName;
            string methodSystemName = sourceItemField.sysName;
            bool returnInputProperties = sourceItemField.returnInputProperties;
            string loadReferenceMethod = sourceItemField.referenceMethod;
            string methodNameFilter = sourceItemField.methodNameFilter;
            string methodMetadataKey = sourceItemField.methodMetadataKey;
            string definition = sourceItemField.definition;

            try
            {
                // With no SmartObject name but a definition XML in the request, the properties are
                // read from that XML alone and no server is contacted.
                if (string.IsNullOrEmpty(smartObjectName) && !string.IsNullOrEmpty(definition))
                {
                    result.update = ReturnSmartObjectPropertiesFromDefinitionXml(methodSystemName, definition, methodNameFilter, methodMetadataKey, sourceItemField.methodTypeFilter, returnInputProperties, loadReferenceMethod);
                    return general.SerializeObject(result);
                }

                var svr = ServerConnectionClass.GetBaseApi<SmartObjectClientServer>();

                using (svr.Connection)
                {
                    SmartObject smo = svr.GetSmartObject(smartObjectName);
                    if (smo != null)
                    {
                        this.head = new SmartObjectItem
                        {
                            name = smo.Metadata.DisplayName,
                            title = smo.Metadata.DisplayName,
                            isCategory = true,
                            componentId = 10005,
                            isDraggable = false,
                            items = new VariantListCollection<SmartObjectItem>(),
                            defaultType = SmartObjectItemTypes.default_SmartObjectMethodProperty,
                            groupings = new VariantListCollection<SmartObjectMethodGrouping>()
                        };

                        List<SmartMethodBase> executingMethods = new List<SmartMethodBase>();
                        // Resolves the requested method by name. When it is missing, `head` gets
                        // no properties and the response holds an empty item list.
                        SmartMethodBase executingMethod = smo.GetMethod(methodSystemName);
                        if (executingMethod != null)
                        {
                            // With a name filter, every method of the same type as the requested
                            // method whose name matches the pattern is included, each added as a
                            // grouping. Without one, only the requested method is used.
                            if (!string.IsNullOrEmpty(methodNameFilter))
                            {
                                var filterType = "None";

                                var manSvr = ServerConnectionClass.GetBaseApi<SmartObjectManagementServer>();
                                using (manSvr.Connection)
                                {
                                    // The definition XML is loaded only to read per-method
                                    // metadata keys, which the client SmartObject does not expose
                                    // here.
                                    var definitionXml = XElement.Parse(manSvr.GetSmartObjectDefinition(smartObjectName));
                                    var methods = definitionXml.Element("methods");

                                    //The method name filter may start with *, end with *, or have * in the middle of the string.

                                    if (methodNameFilter.StartsWith("*") & methodNameFilter.EndsWith("*"))
                                    {
                                        // Converts the wildcard pattern into a filter type and a
                                        // bare text. "*Read*" splits into ["", "Read", ""], giving
                                        // Contains "Read". "*Read" gives EndsWith "Read", and
                                        // "Get*" gives StartsWith "Get". A pattern such as
                                        // "Get*All" matches no branch, so filterType stays "None"
                                        // and MethodNameMatchesFilter accepts every method.
                                        filterType = "Contains";
                                        methodNameFilter = methodNameFilter.Split('*').ToList()[1];
                                    }
                                    else if (methodNameFilter.StartsWith("*"))
                                    {
                                        filterType = "EndsWith";
                                        methodNameFilter = methodNameFilter.Split('*').ToList()[1];
                                    }
                                    else if (methodNameFilter.EndsWith("*"))
                                    {
                                        filterType = "StartsWith";
                                        methodNameFilter = methodNameFilter.Split('*').ToList()[0];
                                    }

                                    // Only methods of the same type as the requested method are
                                    // considered. For example, when a Read method is requested,
                                    // list methods never match.
                                    foreach (var method in smo.AllMethods.Where(m => m.Type == executingMethod.Type))
                                    {
                                        if (MethodNameMatchesFilter(method.Name, filterType, methodNameFilter))
                                        {
                                            executingMethods.Add(method);
                                            var metadataDisplayName = method.Metadata.DisplayName;
                                            //check for metadata display key
                                            if (!string.IsNullOrEmpty(methodMetadataKey))
                                            {
                                                // Looks up the named metadata key under the method's
                                                // metadata/service element. If the key is found, its
                                                // text replaces the method's display name in the
                                                // grouping title.
                                                var keyElement = methods.XPathSelectElement("method[@name='" + method.Name + "']/metadata/service/key[@name='" + methodMetadataKey + "']");
                                                if (keyElement != null)
                                                {
                                                    metadataDisplayName = keyElement.Value;
                                                }
                                            }

                                            // Adds one grouping per matched method, so the panel
                                            // can show which properties belong to which method.
                                            head.groupings.Add(new SmartObjectMethodGrouping
                                            {
                                                sysName = method.Name,
                                                title = metadataDisplayName
                                            });
                                        }
                                    }
                                }
                            }
                            else
                            {
                                executingMethods.Add(executingMethod);
                            }

                            // Shared across all matched methods, so a property used by several
                            // methods becomes one item whose parentGroupings lists each of those
                            // methods.
                            var addedPropertyNames = new List<string>();
                            foreach (var apiSmartMethod in executingMethods)
                            {
                                PropertyReferenceCollection smoPropertyCollection = null;
                                PropertyReferenceCollection referencePropertiesToExclude = null;
                                if (returnInputProperties)
                                {
                                    smoPropertyCollection = apiSmartMethod.InputProperties;

                                    if (!string.IsNullOrEmpty(loadReferenceMethod))
                                    {
                                        SmartMethodBase loadSmartMethod = smo.GetMethod(loadReferenceMethod);

                                        if (loadSmartMethod != null)
                                        {
                                            // When returning inputs, the required properties of
                                            // the reference load method are excluded. The
                                            // properties that identify the record are then not
                                            // offered a second time as inputs.
                                            referencePropertiesToExclude = loadSmartMethod.RequiredProperties;
                                        }
                                    }
                                }
                                else
                                {
                                    smoPropertyCollection = apiSmartMethod.ReturnProperties;
                                }

                                AddSmoProperties(sourceItemField, smo, apiSmartMethod,
                                    smoPropertyCollection, referencePropertiesToExclude, addedPropertyNames);
                            }
                        }
                    }
                    result.update = this.head;
                }
            }
            catch (Exception ex)
            {
                return exception.BuildErrorFromException(ex);
            }
            return general.SerializeObject(result);
        }


        private void AddSmoProperties(SmartObjectItem sourceItemField, SmartObject smo, SmartMethodBase smoMethodBase, PropertyReferenceCollection propRefCollection, PropertyReferenceCollection referencePropertiesToExclude, List<string> propertiesAdded)
        {
            string smartObjectName = sourceItemField.parentName;
            bool returnInputProperties = sourceItemField.returnInputProperties;
            if (propRefCollection != null && propRefCollection.Count != 0)
            {
                // Collects the method's parameter names, so each property item can be flagged as a
                // parameter by name.
                string[] parameterPropertyArray = new string[smoMethodBase.Parameters.Count];
                for (int currentParam = 0; currentParam < smoMethodBase.Parameters.Count; currentParam++)
                {
                    parameterPropertyArray[currentParam] = smoMethodBase.Parameters[currentParam].Name;
                }

                foreach (SmartProperty prop in propRefCollection)
                {
                    // Properties excluded by the reference load method are skipped entirely, and
                    // no grouping is recorded for them.
                    if (referencePropertiesToExclude == null || !referencePropertiesToExclude.Contains(prop))
                    {
                        // A property name seen for the first time becomes a new item. A name
                        // already added by an earlier method only gains that method in its
                        // parentGroupings.
                        if (!propertiesAdded.Contains(prop.Name))
                        {
                            Framework.ObjectModel.Workflow.ItemProvider.SmartObjectItemTypes smoType = Framework.ObjectModel.Workflow.ItemProvider.SmartObjectItemTypesConverter.FromSmartObjectPropertyType(prop.Type);
                            
                            // isRequired can only be true when input properties are being returned
                            // and the method lists the property as required. Return properties are
                            // therefore never marked required here.
                            this.item = new SmartObjectItem
                            {
                                name = prop.Metadata.DisplayName,
                                title = prop.Metadata.DisplayName,
                                smartObjectMethod = smoMethodBase.Name,
                                smartObjectName = smartObjectName,
                                smartObjectDisplayName = smo.Metadata.DisplayName,
                                sysName = prop.Name,
                                type = smoType,
                                isRequired = returnInputProperties && smoMethodBase.RequiredProperties.Contains(prop) ? true : false,
                                parentGroupings = new List<string>(),
                                isParameter = parameterPropertyArray.Contains(prop.Name)
                            };
                            item.parentGroupings.Add(smoMethodBase.Name);
                            this.head.items.Add(item);
                            propertiesAdded.Add(prop.Name);
                        }
                        else
                        {
                            // Finds the first item with the same system name and records the
                            // current method on it. For example, "ID" used by Load and Save ends
                            // up as one item with parentGroupings ["Load", "Save"].
                            foreach (SmartObjectItem itemField in head.items)
                            {
                                if (itemField.sysName == prop.Name)
                                {
                                    itemField.parentGroupings.Add(smoMethodBase.Name);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the same property tree as ReturnSmartObjectMethodProperties from a definition
        /// string instead of the server. The string is expected to have method elements as direct
        /// children of its root. In filter mode, a method must match both the name pattern and
        /// methodTypeFilter, compared case-insensitively.
        /// </summary>
        public SmartObjectItem ReturnSmartObjectPropertiesFromDefinitionXml(string methodSystemName, string definition, string methodNameFilter, string methodMetadataKey, string methodTypeFilter, bool returnInputs, string loadReferenceMethod)
        {
            XElement definitionXml = null;
            var wrapper = new XElement("methods");

            try
            {
                // An empty definition throws ArgumentNullException. Only XPathException is caught
                // below, so this exception reaches the caller unchanged.
                if (string.IsNullOrEmpty(definition)) { throw new ArgumentNullException("definition"); }
                definitionXml = XElement.Parse(definition);

                // When no method has this name the result is null. Adding null to the wrapper adds
                // nothing, so the non-filter path then returns a root item with no properties.
                var methodsXElement = definitionXml.XPathSelectElement("method[@name='" + methodSystemName + "']");

                // The root item has empty name and title, because no SmartObject name is known
                // when working from the XML alone.
                this.head = new SmartObjectItem
                {
                    name = "",
                    title = "",
                    isCategory = true,
                    componentId = 10005,
                    isDraggable = false,
                    items = new VariantListCollection<SmartObjectItem>(),
                    defaultType = SmartObjectItemTypes.default_SmartObjectMethodProperty,
                    groupings = new VariantListCollection<SmartObjectMethodGrouping>()
                };

                if (!string.IsNullOrEmpty(methodNameFilter))
                {
                    var filterType = "None";

                    //The method name filter may start with *, end with *, or have * in the middle of the string.

                    if (methodNameFilter.StartsWith("*") & methodNameFilter.EndsWith("*"))
                    {
                        filterType = "Contains";
                        // Uses the same wildcard conversion as the server path: "*x*" gives
                        // Contains, "*x" gives EndsWith and "x*" gives StartsWith. A pattern with
                        // no leading or trailing star stays "None", which matches every name.
                        methodNameFilter = methodNameFilter.Split('*').ToList()[1];
                    }
                    else if (methodNameFilter.StartsWith("*"))
                    {
                        filterType = "EndsWith";
                        methodNameFilter = methodNameFilter.Split('*').ToList()[1];
                    }
                    else if (methodNameFilter.EndsWith("*"))
                    {
                        filterType = "StartsWith";
                        methodNameFilter = methodNameFilter.Split('*').ToList()[0];
                    }


                    // A method is kept only if its name matches the pattern, methodTypeFilter is
                    // non-empty, and its type attribute equals methodTypeFilter ignoring case.
                    // With an empty methodTypeFilter no method is kept. For example, "*List*" with
                    // type filter "list" keeps a method named GetList of type "List".
                    foreach (var method in definitionXml.XPathSelectElements("method"))
                    {
                        var methodName = method.Attribute("name") != null ? method.Attribute("name").Value : string.Empty;
                        var methodType = method.Attribute("type") != null ? method.Attribute("type").Value : string.Empty;
                        if (MethodNameMatchesFilter(methodName, filterType, methodNameFilter)
                            && !string.IsNullOrEmpty(methodTypeFilter)
                            && methodType.ToLowerInvariant().Equals(methodTypeFilter.ToLowerInvariant()))
                        {
                            // Adding an element that already has a parent puts a copy into the
                            // wrapper, so the parsed definition keeps its own method elements for
                            // the reference-method lookups below.
                            wrapper.Add(method);

                            var metadataDisplayName = method.Attribute("displayName") != null ? method.Attribute("displayName").Value : string.Empty;
                            //check for metadata display key
                            if (!string.IsNullOrEmpty(methodMetadataKey))
                            {
                                // Here the key is looked up under service/key directly beneath the
                                // method element, which is a different path from the
                                // metadata/service/key path the server-based method reads.
                                var keyElement = method.XPathSelectElement("service/key[@name='" + methodMetadataKey + "']");
                                if (keyElement != null)
                                {
                                    metadataDisplayName = keyElement.Value;
                                }
                            }

                            head.groupings.Add(new SmartObjectMethodGrouping
                            {
                                sysName = methodName,
                                title = metadataDisplayName
                            });
                        }
                    }

                }
                else
                {
                    wrapper.Add(methodsXElement);
                }

                foreach (var definedMethod in wrapper.Elements())
                {
                    // A new list is created for each method, so duplicates are only merged within
                    // one method. A property that appears in two methods becomes two items here,
                    // unlike the server-based path.
                    var addedProperties = new List<string>();

                    XElement propertyListXElement = null;

                    // Names of properties that the reference load method requires. These are left
                    // out of the input list.
                    var nonTraversablePropertyNames = new List<string>();
                    var smoName = definedMethod.Attribute("name") != null ? definedMethod.Attribute("name").Value : string.Empty;
                    // Method elements without a name attribute contribute no properties.
                    if (!string.IsNullOrEmpty(smoName))
                    {
                        if (returnInputs)
                        {
                            propertyListXElement = definedMethod.Element("input");

                            if (!string.IsNullOrEmpty(loadReferenceMethod))
                            {
                                // The reference method is looked up by name among the root's
                                // method children, independently of the name filter.
                                var loadMethod = definitionXml.XPathSelectElement("method[@name='" + loadReferenceMethod + "']");

                                if (loadMethod != null)
                                {
                                    foreach (var property in loadMethod.XPathSelectElements("input/property"))
                                    {
                                        if (property.Attribute("required") != null)
                                        {
                                            var isRequired = false;
                                            // TryParse accepts "true" in any letter case. Any
                                            // other value, or a value that fails to parse, leaves
                                            // isRequired false, so the property is not excluded.
                                            bool.TryParse(property.Attribute("required").Value, out isRequired);

                                            if (isRequired && property.Attribute("name") != null && !string.IsNullOrEmpty(property.Attribute("name").Value))
                                            {
                                                nonTraversablePropertyNames.Add(property.Attribute("name").Value);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            propertyListXElement = definedMethod.Element("return");
                        }

                        if (propertyListXElement != null)
                        {
                            foreach (var prop in propertyListXElement.Elements())
                            {
                                // Missing attributes become empty strings. A property without a
                                // name is skipped by the check below, and a missing display name
                                // falls back to the system name.
                                var propertyName = prop.Attribute("name") != null ? prop.Attribute("name").Value : string.Empty;
                                var propertyDisplayName = prop.Attribute("displayName") != null ? prop.Attribute("displayName").Value : string.Empty;
                                var propertyType = prop.Attribute("sotype") != null ? prop.Attribute("sotype").Value : string.Empty;
                                var mandatory = false;
                                if (prop.Attribute("required") != null)
                                {
                                    // The required attribute is read for inputs and returns alike,
                                    // so in this path return properties can be marked required
                                    // too.
                                    bool.TryParse(prop.Attribute("required").Value, out mandatory);
                                }

                                if (!string.IsNullOrEmpty(propertyName) && !nonTraversablePropertyNames.Contains(propertyName))
                                {

                                    if (!addedProperties.Contains(propertyName))
                                    {
                                        // smartObjectName is empty because the XML path has no
                                        // SmartObject name. The type comes from the sotype
                                        // attribute through the same converter that the server
                                        // path uses.
                                        item = new SmartObjectItem
                                        {
                                            name = !string.IsNullOrEmpty(propertyDisplayName) ? propertyDisplayName : propertyName,
                                            title = !string.IsNullOrEmpty(propertyDisplayName) ? propertyDisplayName : propertyName,
                                            smartObjectMethod = smoName,
                                            smartObjectName = "",
                                            sysName = propertyName,
                                            type = Framework.ObjectModel.Workflow.ItemProvider.SmartObjectItemTypesConverter.FromSmartObjectPropertyType(propertyType),
                                            isRequired = mandatory,
                                            parentGroupings = new List<string>()

                                        };
                                        this.head.items.Add(item);

                                        item.parentGroupings.Add(smoName);
                                        addedProperties.Add(propertyName);
                                    }
                                    else
                                    {
                                        foreach (SmartObjectItem property in head.items)
                                        {
                                            if (property.sysName == propertyName)
                                            {
                                                property.parentGroupings.Add(smoName);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Returns the root item directly. The caller places it into `result.update`
                // itself.
                return this.head;
            }
            catch (XPathException ex)
            {
                // An XPathException is rewrapped in a plain Exception with the same message and
                // the original as inner exception. Other exceptions pass through unchanged.
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                // Clears the locals after the return value has already been taken, so the returned
                // `head` is unaffected.
                definitionXml = null;
                wrapper = null;
            }
        }

        /// <summary>
        /// Execute the Smart Object Method
        /// </summary>
        /// <param name="sourceItemField">A Smart Object Item Field containing the information of the Smart Object to be executed</param>
        /// <returns>The generic json object structure that populates the ConfigPanel. It displays the method executed and the return values of the Method that was executed.</returns>
        public string ExecuteSmartObject(SmartObjectItem sourceItemField)
        {
            string serializedResult = string.Empty;
            try
            {
                string smartObjectName = sourceItemField.parentName;
                string methodSystemName = sourceItemField.sysName;
                // Each input entry has the form "Name|Value", and each return entry has the form
                // "Name|Control|Type".
                var smartObjectInputProperties = sourceItemField.inputs;
                var smartObjectResultProperties = sourceItemField.returns;

                var svr = ServerConnectionClass.GetBaseApi<SmartObjectClientServer>();

                using (svr.Connection)
                {
                    SmartObject smo = svr.GetSmartObject(smartObjectName);
                    SmartMethodBase method = smo.GetMethod(methodSystemName);
                    
                    if (method == null)
                    {
                        // A missing method raises an exception that the general handler below
                        // rethrows, so the caller receives an exception rather than an error
                        // string.
                        throw new Exception(string.Format(Resources.NoMethod, methodSystemName, smartObjectName));
                    }

                    string propertyName = string.Empty;
                    //Get the properties from the input field
                    foreach (string prop in smartObjectInputProperties)
                    {
                        // Only the first two pipe-separated segments are used. "Name|a|b" sets
                        // Name to "a", and an entry with no pipe throws IndexOutOfRangeException.
                        propertyName = prop.Split('|')[0];
                        if (method.InputProperties.Contains(propertyName))
                        {
                            method.InputProperties[propertyName].Value = prop.Split('|')[1];
                        }
                        else
                        {
                            // An input naming a property the method does not take stops execution
                            // before anything runs on the server.
                            throw new Exception(string.Format(Resources.NoProperty, propertyName, method.Name, smartObjectName));
                        }
                    }

                    // Selects which method runs. This must be set before ExecuteList or
                    // ExecuteScalar, which run the SmartObject's selected method.
                    smo.MethodToExecute = method.Name;
                    SmartObjectList obj = new SmartObjectList();
                    // List methods return a SmartObjectList directly. Any other method type runs
                    // as scalar and its single result is wrapped in a list, so one loop below
                    // handles both.
                    if (method.Type == MethodType.List)
                    {
                        obj = svr.ExecuteList(smo);
                    }
                    else
                    {
                        obj.SmartObjectsList.Add(svr.ExecuteScalar(smo));
                    }

                    SmartObjectResult resultField = new SmartObjectResult
                    {
                        targetControl = sourceItemField.targetControl,
                        resultItems = new VariantListCollection<SmartObjectResultItems>()
                    };
                    // Produces one group of result items per returned row. Each group contains one
                    // entry for each requested return property.
                    foreach (SmartObject smartObject in obj.SmartObjectsList)
                    {
                        SmartObjectResultItems resultItems = new SmartObjectResultItems
                        {
                            resultItems = new VariantListCollection<SmartObjectResultItem>()
                        };
                        string returnProperty = string.Empty;
                        string returnControl = string.Empty;
                        string returnType = string.Empty;
                        foreach (string returnProp in smartObjectResultProperties)
                        {
                            SmartObjectResultItem returnedItem = new SmartObjectResultItem();
                            // Each return entry must have three pipe-separated segments, otherwise
                            // indexing [2] throws.
                            propertyName = returnProp.Split('|')[0];
                            returnControl = returnProp.Split('|')[1];
                            returnType = returnProp.Split('|')[2];
                            if (!method.ReturnProperties.Contains(propertyName))
                            {
                                throw new Exception(string.Format(Resources.NoProperty, propertyName, method.Name, smartObjectName));
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(returnControl))
                                {
                                    // The strings "undefined" and "null", in any case, mean that
                                    // no control was chosen, so they are stored as empty.
                                    if (returnControl.ToLowerInvariant().Equals("undefined") || returnControl.ToLowerInvariant().Equals("null"))
                                    {
                                        returnControl = string.Empty;
                                    }
                                }
                                returnedItem.returnControl = returnControl;
                                // Reads the row's value for the property by scanning the row's
                                // properties for a matching name.
                                foreach (SmartProperty property in smartObject.Properties)
                                {
                                    if (property.Name.Equals(propertyName))
                                    {
                                        returnProperty = property.Value;
                                        break;
                                    }
                                }

                                // Names each result entry. "key" and "value" are lower-cased, any
                                // other type is used as given, and an empty or "undefined" type
                                // falls back to the property name. For example, "Name|txt1|KEY"
                                // gives name "key", and "ID|txt1|undefined" gives name "ID".
                                if (!string.IsNullOrEmpty(returnType) && !returnType.ToLowerInvariant().Equals("undefined"))
                                {
                                    if (returnType.ToLowerInvariant().Equals("key"))
                                    {
                                        returnedItem.name = "key";
                                        returnedItem.value = returnProperty;
                                        resultItems.resultItems.Add(returnedItem);
                                    }
                                    else if (returnType.ToLowerInvariant().Equals("value"))
                                    {
                                        returnedItem.name = "value";
                                        returnedItem.value = returnProperty;
                                        resultItems.resultItems.Add(returnedItem);
                                    }
                                    else
                                    {
                                        returnedItem.name = returnType;
                                        returnedItem.value = returnProperty;
                                        resultItems.resultItems.Add(returnedItem);
                                    }
                                }
                                else
                                {
                                    returnedItem.name = propertyName;
                                    returnedItem.value = returnProperty;
                                    resultItems.resultItems.Add(returnedItem);
                                }
                            }
                        }
                        resultField.resultItems.Add(resultItems);
                    }
                    // The results are attached to the request item, which is then returned as the
                    // single child of a new execution root.
                    sourceItemField.result = resultField;
                    this.head = new SmartObjectItem
                    {
                        name = Resources.SmartObjects,
                        title = Resources.SmartObjects,
                        isCategory = false,
                        isDraggable = false,
                        items = new VariantListCollection<SmartObjectItem>(),
                        defaultType = SmartObjectItemTypes.default_SmartObjectExecution
                    };
                    head.targetControl = sourceItemField.targetControl;
                    head.items.Add(sourceItemField);
                    result.update = this.head;
                    serializedResult = general.SerializeObject(result);
                }
            }
            catch (AuthenticationException ex)
            {
                // Authentication failures are the one case returned as a serialized error instead
                // of being thrown.
                return exception.BuildOAuthErrorFromException(ex);
            }
            catch (SmartObjectException ex)
            {
                // Joins the broker's messages one per line, each prefixed "Error Message: ", and
                // throws them as a plain Exception to the caller.
                StringBuilder contents = new StringBuilder();
                foreach (SmartObjectExceptionData exceptionData in ex.BrokerData)
                {
                    string errorMessage = exceptionData.Message;
                    contents.AppendLine("Error Message: " + errorMessage);
                }
                serializedResult = contents.ToString();
                throw new Exception(contents.ToString());
            }
            catch (Exception ex)
            {
                // Every other failure, including a missing method or property, is rethrown to the
                // caller.
                serializedResult = ex.Message;
                throw ex;
            }
            return serializedResult;
        }

        /// <summary>
        /// Return the service types and the service object types and names used by a given Smart Object method
        /// </summary>
        /// <param name="sourceItemField">The Smart Object method to return the types for</param>
        /// <returns>The generic Json structure of this object that will populate the ConfigPanel item provider</returns>
        public string ReturnSmartObjectTypes(SmartObjectItem sourceItemField)
        {
            string serializedResult = string.Empty;
            // The root item is created before the server is contacted, so even when the definition
            // or method is missing, the request item is still returned inside it.
            this.head = new SmartObjectItem
            {
                name = Resources.SmartObjects,
                title = Resources.SmartObjects,
                isCategory = false,
                isDraggable = false,
                items = new VariantListCollection<SmartObjectItem>(),
                defaultType = SmartObjectItemTypes.default_SmartObjectExecution
            };

            try
            {
                var svr = ServerConnectionClass.GetBaseApi<SmartObjectManagementServer>();

                using (svr.Connection)
                {
                    // parentName holds the SmartObject system name, and its management definition
                    // XML is the source of the service details.
                    var definition = svr.GetSmartObjectDefinition(sourceItemField.parentName);

                    if (!string.IsNullOrEmpty(definition))
                    {
                        var definitionXml = XElement.Parse(definition);

                        if (!string.IsNullOrEmpty(sourceItemField.sysName))
                        {
                            // The method is looked up under the root's `methods` element by the
                            // request's sysName.
                            var methodNode = definitionXml.XPathSelectElement("methods/method[@name='" + sourceItemField.sysName + "']");

                            if (methodNode != null)
                            {
                                //Get Types
                                var typeNodes = methodNode.XPathSelectElements("serviceinstances/serviceinstance");

                                // Collects the type attribute of each service instance used by the
                                // method, skipping instances without one. If the method has no
                                // service instances, serviceTypes is left as the request supplied
                                // it.
                                if (typeNodes != null && typeNodes.Count() > 0)
                                {
                                    List<string> serviceTypes = new List<string>();
                                    foreach (var node in typeNodes)
                                    {
                                        if (node.Attribute("type") != null)
                                        {
                                            serviceTypes.Add(node.Attribute("type").Value);
                                        }
                                    }

                                    sourceItemField.serviceTypes = serviceTypes;
                                }

                                //Get Object Names
                                var objectNodes = methodNode.XPathSelectElements("serviceinstances/serviceinstance/objects/object");

                                // Types and names are collected independently, each only when its
                                // attribute is present, so the two lists can differ in length.
                                if (objectNodes != null && objectNodes.Count() > 0)
                                {
                                    List<string> objectTypes = new List<string>();
                                    List<string> objectNames = new List<string>();
                                    foreach (var node in objectNodes)
                                    {
                                        if (node.Attribute("type") != null)
                                        {
                                            objectTypes.Add(node.Attribute("type").Value);
                                        }

                                        if (node.Attribute("name") != null)
                                        {
                                            objectNames.Add(node.Attribute("name").Value);
                                        }
                                    }

                                    sourceItemField.objectTypes = objectTypes;
                                    sourceItemField.objectNames = objectNames;
                                }
                            }
                        }
                    }

                    // Added whether or not any service details were found, so the response always
                    // echoes the request item.
                    head.items.Add(sourceItemField);
                    result.update = this.head;

                    serializedResult = general.SerializeObject(result);
                }
            }
            catch (Exception ex)
            {
                return exception.BuildErrorFromException(ex);
            }

            return serializedResult;
        }

        /// <summary>
        /// Return the given Service Object Names using the Service Object Name and Service Instance Names. To be used with a Smart Object Execution item.
        /// </summary>
        /// <param name="sourceItem">The item with the Smart Object Service and Service Instance Names to get the Service Object Names</param>
        /// <returns>A generic json structure that will populate the ConfigPanel item provider with the proper Smart Object information</returns>
        public string ReturnSmartObjectServiceObjectNames(string sourceItem)
        {
            // The request here is a JSON array of items, each naming a SmartObject in parentName
            // and a method in sysName.
            SmartObjectItem[] sourceItemField = !string.IsNullOrEmpty(sourceItem) ? JsonConvert.DeserializeObject<SmartObjectItem[]>(sourceItem) : null;

            this.head = new SmartObjectItem
            {
                name = Resources.SmartObjects,
                title = Resources.SmartObjects,
                isCategory = false,
                isDraggable = false,
                items = new VariantListCollection<SmartObjectItem>(),
                defaultType = SmartObjectItemTypes.default_SmartObjectExecution
            };

            try
            {
                var svr = ServerConnectionClass.GetBaseApi<SmartObjectManagementServer>();

                using (svr.Connection)
                {
                    // A null or empty request skips the loop and returns an empty root item.
                    if (sourceItemField != null)
                    {
                        // This loop variable shadows the `item` field, which keeps its previous
                        // value.
                        foreach (SmartObjectItem item in sourceItemField)
                        {
                            var definition = svr.GetSmartObjectDefinition(item.parentName);

                            if (!string.IsNullOrEmpty(definition))
                            {
                                var definitionXml = XElement.Parse(definition);

                                if (!string.IsNullOrEmpty(item.sysName))
                                {
                                    var methodNode = definitionXml.XPathSelectElement("methods/method[@name='" + item.sysName + "']");

                                    if (methodNode != null)
                                    {
                                        //Get Object Names
                                        var objectNodes = methodNode.XPathSelectElements("serviceinstances/serviceinstance/objects/object");

                                        if (objectNodes != null && objectNodes.Count() > 0)
                                        {
                                            List<string> objectNames = new List<string>();
                                            foreach (var node in objectNodes)
                                            {
                                                if (node.Attribute("name") != null)
                                                {
                                                    objectNames.Add(node.Attribute("name").Value);
                                                }
                                            }

                                            item.objectNames = objectNames;
                                        }

                                        // Only items whose definition and method were found are
                                        // returned. Items that fail either lookup are left out of
                                        // the response.
                                        head.items.Add(item);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return exception.BuildErrorFromException(ex);
            }

            result.update = this.head;
            return general.SerializeObject(result);
        }

        /// <summary>
        /// Search the Smart Objects by display name using the keyword
        /// </summary>
        /// <param name="value">The keyword to help with the filtering</param>
        /// <returns>A generic json structure that will populate the ConfigPanel item provider with the proper Smart Objects returned from the search</returns>
        public Object SearchSmartObjects(string value)
        {
            try
            {
                var svr = ServerConnectionClass.GetBaseApi<SmartObjectManagementServer>();

                using (svr.Connection)
                {
                    // Finds SmartObjects whose display name contains the search value. The
                    // declared return type is Object, but every path returns a string.
                    SmartObjectExplorer objectExplorer = svr.GetSmartObjects(SearchProperty.DisplayName, SearchOperator.Contains, value);

                    this.head = new SmartObjectItem
                    {
                        name = Resources.SmartObjects,
                        title = Resources.SmartObjects,
                        isCategory = true,
                        isDraggable = false,
                        items = new VariantListCollection<SmartObjectItem>(),
                        defaultType = SmartObjectItemTypes.default_SmartObject
                    };

                    foreach (SmartObjectInfo obj in objectExplorer.SmartObjectList)
                    {
                        var method = string.Empty;
                        // Loop through the collection of default methods searching for the method of type "Default"
                        if (obj.Defaults != null && obj.Defaults.DefaultMethods != null && obj.Defaults.DefaultMethods.Count > 0)
                        {
                            // Stops at the first default method of type Default. This uses the
                            // SmartObjectInfo defaults types, not the DefaultMethod types used for
                            // loaded SmartObjects.
                            foreach (SmartObjectDefaultMethod smoObjectDefaultMethod in obj.Defaults.DefaultMethods)
                            {
                                if (smoObjectDefaultMethod.Type == SmartObjectDefaultsMethodType.Default)
                                {
                                    method = smoObjectDefaultMethod.Name;
                                    break;
                                }
                            }
                        }

                        // Builds the same item as the category listing does, but without category
                        // path, groupings or parent name, because search results are not tied to a
                        // category.
                        var smoItem = new SmartObjectItem
                        {
                            name = obj.Metadata.DisplayName,
                            title = obj.Metadata.DisplayName,
                            sysName = obj.Name,
                            isCategory = true,
                            type = SmartObjectItemTypes.default_SmartObject,
                            spriteClass = "icon-set-steps ic-executesmartobject",
                            url = "uiComponents/configPanel/plugins/smartWizards/wizards/general/smartObjectWizard/layout.json",
                            smartObjectName = obj.Name,
                            smartObjectDescription = obj.Metadata.Description,
                            smartObjectDefaultLoadMethod = method,
                            smartObjectDisplayName = obj.Metadata.DisplayName
                        };
                        item = smoItem;
                        head.items.Add(item);
                    }

                    result.update = this.head;
                }

                return general.SerializeObject(result);
            }
            catch (Exception ex)
            {
                return exception.BuildErrorFromException(ex);
            }
        }

        /// <summary>
        /// This will evaluate the reference Smart Object and update the Smart Object item provider with the appropriate information so it can be executed it so it will be the same as a regular Smart Object that is not a reference
        /// </summary>
        /// <param name="sourceItemField">The Smart Object item provider field to be populated with the Smart Object's information</param>
        /// <returns>A generic json structure that will populate the ConfigPanel with the proper Smart Object execute item</returns>
        public string EvaluateReferenceSmartObject(SmartObjectItem sourceItemField)
        {
            string serializedItem = string.Empty;
            // Replaces the shared `result`, unlike the other methods, although this method
            // serializes the request item itself rather than the wrapper.
            this.result = new ItemProviderResult<SmartObjectItem>();

            try
            {
                string smartObjectName = sourceItemField.parentName;
                string smartObjectMethodName = sourceItemField.sysName;
                //Need to validate that the Smart Object and Smart Method exist
                var svr = ServerConnectionClass.GetBaseApi<SmartObjectClientServer>();

                using (svr.Connection)
                {
                    SmartObject smo = svr.GetSmartObject(smartObjectName);

                    if (smo != null)
                    {
                        // The request item is enriched in place with the SmartObject's display
                        // name, method type and service details.
                        sourceItemField.smartObjectDisplayName = smo.Metadata.DisplayName;
                        //Will be null if it is not a method but is an object that has a default method metadata
                        SmartMethodBase method = smo.GetMethod(smartObjectMethodName);

                        bool isMethodDefined = false;
                        // A method resolved by name supplies its real type. Otherwise the
                        // SmartObject's default method of type Default stands in for it.
                        if (method != null)
                        {
                            sourceItemField.smartObjectMethodType = method.Type.ToString();
                            isMethodDefined = true;
                        }
                        else
                        {
                            string methodName = string.Empty;
                            //Replace the Method name with the default method that is defined in the metadata
                            if (smo.Default != null && smo.Default.DefaultMethods != null && smo.Default.DefaultMethods.Count > 0)
                            {
                                foreach (DefaultMethod smoDefaultMethod in smo.Default.DefaultMethods)
                                {
                                    if (smoDefaultMethod.Type == DefaultsMethodType.Default)
                                    {
                                        methodName = smoDefaultMethod.Method.Name;
                                        sourceItemField.sysName = methodName;
                                        // The method type is set to the literal "read" here rather
                                        // than being taken from the default method.
                                        sourceItemField.smartObjectMethodType = "read";
                                        isMethodDefined = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // When neither a named nor a default method exists, nothing is serialized
                        // and an empty string is returned.
                        if (isMethodDefined)
                        {
                            //If the Smart Object exists and has methods, then it is enough to evaluate. If it doesn't just return it, since the information will be the same
                            var manSvr = ServerConnectionClass.GetBaseApi<SmartObjectManagementServer>();

                            using (manSvr.Connection)
                            {
                                // Performs the same service type and object extraction as
                                // ReturnSmartObjectTypes, but applies it to the possibly replaced
                                // method name.
                                var definition = manSvr.GetSmartObjectDefinition(sourceItemField.parentName);
                                if (!string.IsNullOrEmpty(definition))
                                {
                                    var definitionXml = XElement.Parse(definition);

                                    if (!string.IsNullOrEmpty(sourceItemField.sysName))
                                    {
                                        var methodNode = definitionXml.XPathSelectElement("methods/method[@name='" + sourceItemField.sysName + "']");

                                        if (methodNode != null)
                                        {
                                            //Get Types
                                            var typeNodes = methodNode.XPathSelectElements("serviceinstances/serviceinstance");

                                            if (typeNodes != null && typeNodes.Count() > 0)
                                            {
                                                List<string> serviceTypes = new List<string>();
                                                foreach (var node in typeNodes)
                                                {
                                                    if (node.Attribute("type") != null)
                                                    {
                                                        serviceTypes.Add(node.Attribute("type").Value);
                                                    }
                                                }

                                                sourceItemField.serviceTypes = serviceTypes;
                                            }

                                            //Get Object Names
                                            var objectNodes = methodNode.XPathSelectElements("serviceinstances/serviceinstance/objects/object");

                                            if (objectNodes != null && objectNodes.Count() > 0)
                                            {
                                                List<string> objectTypes = new List<string>();
                                                List<string> objectNames = new List<string>();
                                                foreach (var node in objectNodes)
                                                {
                                                    if (node.Attribute("type") != null)
                                                    {
                                                        objectTypes.Add(node.Attribute("type").Value);
                                                    }

                                                    if (node.Attribute("name") != null)
                                                    {
                                                        objectNames.Add(node.Attribute("name").Value);
                                                    }
                                                }

                                                sourceItemField.objectTypes = objectTypes;
                                                sourceItemField.objectNames = objectNames;
                                            }
                                        }
                                    }
                                }

                                // Serialized whether or not the definition or method node was
                                // found, so the item may carry only the display name and method
                                // type.
                                serializedItem = general.SerializeObject(sourceItemField);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure yields an empty string without an error message, so callers cannot
                // tell a failure from an undefined method.
                return string.Empty;
            }

            return serializedItem;
        }

        /// <summary>
        /// Gets SmartObject Details based on the passed System Name
        /// </summary>
        /// <param name="systemName">The SmartObject Name to get Metadata and Additional Information</param>
        /// <returns>JSON object with SmartObject Guid, System Name, Display Name, Description</returns>
        public string GetSmartObjectDetails(string systemName)
        {
            // A missing or whitespace name throws before the try, so this case escapes as an
            // exception rather than an error string.
            if (string.IsNullOrWhiteSpace(systemName))
            {
                throw new ArgumentNullException(nameof(systemName));
            }

            try
            {
                var smartObject = GetSmartObject(systemName);

                // Returns a small anonymous object with the Guid, names, description and Types of
                // the SmartObject.
                return JsonConvert.SerializeObject(new { Guid = smartObject.Guid, Name = smartObject.Name, DisplayName = smartObject.Metadata.DisplayName, Description = smartObject.Metadata.Description, Types = smartObject.Types });
            }
            catch (Exception ex)
            {
                return exception.BuildErrorFromException(ex);
            }
        }

        /// <summary>
        /// Gets SmartObjectMethod Details based on the passed System Names
        /// </summary>
        /// <param name="smartObjectSystemName">The SmartObject the SmartObjectMethod belongs to Name</param>
        /// <param name="methodSystemName">The SmartObjectMethod Name to get Metadata and Additional Information</param>
        /// <returns>JSON object with SmartObjectMethod Metadata and MethodType</returns>
        public string GetSmartObjectMethodDetails(string smartObjectSystemName, string methodSystemName)
        {
            if (string.IsNullOrWhiteSpace(smartObjectSystemName))
            {
                throw new ArgumentNullException(nameof(smartObjectSystemName));
            }

            if (string.IsNullOrWhiteSpace(methodSystemName))
            {
                throw new ArgumentNullException(nameof(methodSystemName));
            }

            try
            {
                var smartObject = GetSmartObject(smartObjectSystemName);

                // Throws InvalidOperationException when the method is missing. The catch below
                // turns that into an error string.
                var method = this.getSmartObjectMethod(smartObject, methodSystemName);
                var displayName = method.Metadata.DisplayName;
                var methodType = method.Type;

                return JsonConvert.SerializeObject(new { DisplayName = displayName, MethodType = methodType.ToString() });
            }
            catch (Exception ex)
            {
                return exception.BuildErrorFromException(ex);
            }
        }

        /// <summary>
        /// Checks list methods before regular methods, so a name present in both collections
        /// resolves to the list method.
        /// </summary>
        public SmartMethodBase getSmartObjectMethod(SmartObject smartObject, string methodSystemName)
        {
            SmartMethodBase wizardMethodDetails = null;

            if (smartObject.ListMethods.Contains(methodSystemName))
            {
                wizardMethodDetails = smartObject.ListMethods[methodSystemName];
            }
            else if (smartObject.Methods.Contains(methodSystemName))
            {
                wizardMethodDetails = smartObject.Methods[methodSystemName];
            }
            else
            {
                // The error message names the SmartObject by its display name, or by its system
                // name when the display name is empty or missing.
                var smartWizardDisplayName = smartObject.Metadata?.DisplayName;
                var smartObjectName = !string.IsNullOrEmpty(smartWizardDisplayName) ? smartWizardDisplayName : smartObject.Name;

                throw new InvalidOperationException(string.Format(Properties.Resource.ex_unable_to_find_smo_method, smartObjectName, methodSystemName));
            }

            return wizardMethodDetails;
        }


        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Holds the client connection only for the fetch. Callers read the metadata of the
        /// returned SmartObject after the connection block has ended.
        /// </summary>
        private SmartObject GetSmartObject(string smartObjectSystemName)
        {
            var serverClient = ServerConnectionClass.GetBaseApi<SmartObjectClientServer>();
            using (serverClient.Connection)
            {
                return serverClient.GetSmartObject(smartObjectSystemName);
            }
        }

        /// <summary>
        /// Rebuilds an authoring definition from the management server's XML, then returns the
        /// service instance name of every execution block of every method. Duplicates are kept: two
        /// methods each with one block on "X" give ["X", "X"].
        /// </summary>
        public List<string> GetServiceInstanceNameBySmartObjectName(string smartObjectName)
        {
            if (string.IsNullOrWhiteSpace(smartObjectName))
            {
                throw new ArgumentNullException(nameof(smartObjectName));
            }

            try
            {
                using (var svr = (ISmartObjectManagementServer)serviceProvider.GetService(typeof(ISmartObjectManagementServer)))
                {
                    var sod = (ISmartObjectDefinition)serviceProvider.GetService(typeof(ISmartObjectDefinition));
                    var definition = svr.GetSmartObjectDefinition(smartObjectName);
                    var smartObject = sod.Create(definition);

                    return smartObject.Methods.Cast<SmartMethodDefinition>().SelectMany(method => method.ExecutionBlocks.Cast<ExecutionBlock>(), (method, executionBlock) => executionBlock.ServiceInstance.Name).ToList();
                }
            }
            catch (Exception ex)
            {
                // The error string built by `exception` becomes the message of a new Exception, so
                // this method reports failures by throwing.
                throw new Exception(exception.BuildErrorFromException(ex));
            }
        }

        /// <summary>
        /// Works like GetServiceInstanceNameBySmartObjectName but keeps only service instances
        /// whose ServiceType text equals serviceType ignoring case.
        /// </summary>
        public List<string> GetServiceInstanceNameBySmoNameAndServiceType(string smartObjectName, string serviceType)
        {
            if (string.IsNullOrWhiteSpace(smartObjectName))
            {
                throw new ArgumentNullException(nameof(smartObjectName));
            }
            if (string.IsNullOrWhiteSpace(serviceType))
            {
                throw new ArgumentNullException(nameof(serviceType));
            }

            try
            {
                using (var svr = (ISmartObjectManagementServer)serviceProvider.GetService(typeof(ISmartObjectManagementServer)))
                {
                    var sod = (ISmartObjectDefinition)serviceProvider.GetService(typeof(ISmartObjectDefinition));
                    var definition = svr.GetSmartObjectDefinition(smartObjectName);
                    var smartObject = sod.Create(definition);

                    return smartObject.Methods.Cast<SmartMethodDefinition>().SelectMany(method => method.ExecutionBlocks.Cast<ExecutionBlock>(), (method, executionBlock) => executionBlock.ServiceInstance).Where(x => x.ServiceType.ToString().Equals(serviceType, StringComparison.OrdinalIgnoreCase))
                        .Select(x => x.Name).ToList();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(exception.BuildErrorFromException(ex));
            }
        }

        /// <summary>
        /// Describes the requested methods of one SmartObject as parameters, inputs and returns.
        /// The request JSON gives the SmartObject systemName and a methods list of systemNames. A
        /// null request leads to a NullReferenceException that the catch turns into an error
        /// string.
        /// </summary>
        public string GetSmartObjectFields(string jsonRequest)
        {
            var smartObjectFieldRequest = !string.IsNullOrEmpty(jsonRequest) ? JsonConvert.DeserializeObject<SmartObjectField>(jsonRequest) : null;

            var smartObjectField = new SmartObjectField();

            try
            {
                using (var client = (ISmartObjectClientServerClient)serviceProvider.GetService(typeof(ISmartObjectClientServerClient)))
                {
                    var smartObject = client.GetSmartObject(smartObjectFieldRequest.systemName);
                    smartObjectField.systemName = smartObjectFieldRequest.systemName;
                    smartObjectField.displayName = smartObject.Metadata.DisplayName;
                    smartObjectField.description = smartObject.Metadata.Description;

                    var smartObjectMethodNames = smartObjectFieldRequest.methods.Select(m => m.systemName).ToList();

                    foreach (var smartObjectMethodName in smartObjectMethodNames)
                    {
                        // Requested method names that the SmartObject does not have are skipped
                        // without an error.
                        var smartObjectMethod = smartObject.GetMethod(smartObjectMethodName);

                        if (smartObjectMethod != null)
                        {
                            var parameters = new List<SmartObjectPropertyField>();

                            foreach (SmartProperty property in smartObjectMethod.Parameters)
                            {
                                var smartObjectProperty = new SmartObjectPropertyField()
                                {
                                    systemName = property.Name,
                                    displayName = property.Metadata.DisplayName,
                                    description = property.Metadata.Description,
                                };

                                var smartObjectType = Framework.ObjectModel.Workflow.ItemProvider.SmartObjectItemTypesConverter.FromSmartObjectPropertyType(property.Type);
                                smartObjectProperty.type = smartObjectType.ToString();
                                // Required status is checked by property name against the method's
                                // required properties.
                                smartObjectProperty.isRequired = smartObjectMethod.RequiredProperties.Contains(property.Name);

                                parameters.Add(smartObjectProperty);
                            }


                            var inputs = new List<SmartObjectPropertyField>();

                            foreach (SmartProperty property in smartObjectMethod.InputProperties)
                            {
                                // Inputs leave out properties already listed as parameters, so
                                // each name appears in only one of the two lists.
                                if (!parameters.Exists(p => p.systemName == property.Name))
                                {
                                    var smartObjectType = Framework.ObjectModel.Workflow.ItemProvider.SmartObjectItemTypesConverter.FromSmartObjectPropertyType(property.Type);
                                    var smartObjectFieldType = smartObjectType.ToString();

                                    var smartObjectProperty = new SmartObjectPropertyField()
                                    {
                                        systemName = property.Name,
                                        displayName = property.Metadata.DisplayName,
                                        description = property.Metadata.Description,
                                        type = smartObjectFieldType,
                                        isRequired = smartObjectMethod.RequiredProperties.Contains(property.Name)
                                    };

                                    inputs.Add(smartObjectProperty);
                                }
                            }


                            var returns = new List<SmartObjectPropertyField>();

                            foreach (SmartProperty property in smartObjectMethod.ReturnProperties)
                            {
                                // Return properties get no isRequired value here, whereas
                                // GetSmartObjectReferences does set one.
                                var smartObjectType = Framework.ObjectModel.Workflow.ItemProvider.SmartObjectItemTypesConverter.FromSmartObjectPropertyType(property.Type);

                                var smartObjectProperty = new SmartObjectPropertyField()
                                {
                                    systemName = property.Name,
                                    displayName = property.Metadata.DisplayName,
                                    description = property.Metadata.Description,
                                    type = smartObjectType.ToString()
                                };

                                returns.Add(smartObjectProperty);
                            }

                            var method = new SmartObjectMethodField();
                            method.systemName = smartObjectMethod.Name;
                            method.type = smartObjectMethod.Type.ToString();
                            method.displayName = smartObjectMethod.Metadata.DisplayName;
                            method.description = smartObjectMethod.Metadata.Description;
                            method.returns.AddRange(returns);
                            method.inputs.AddRange(inputs);
                            method.parameters.AddRange(parameters);

                            smartObjectField.methods.Add(method);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                return exception.BuildErrorFromException(ex);
            }

            return general.SerializeObject(smartObjectField);
        }

        /// <summary>
        /// Batch form of GetSmartObjectFields, with one SmartObjectField per SmartObject returned
        /// by the server. Return properties also get isRequired, and File or FileInfo properties
        /// are expanded into extra fields.
        /// </summary>
        public string GetSmartObjectReferences(string jsonRequest)
        {
            var smartObjectFieldRequests = !string.IsNullOrEmpty(jsonRequest) ? JsonConvert.DeserializeObject<VariantListCollection<SmartObjectField>>(jsonRequest) : null;

            var smartObjectFieldSet = new VariantListCollection<SmartObjectField>();

            // Runs outside the try, so a null request throws here instead of returning an error
            // string. An empty array skips the server call and returns an empty list.
            var systemNames = smartObjectFieldRequests.Select(s => s.systemName).ToArray();

            if (systemNames.Length > 0)
            {
                try
                {
                    using (var client = (ISmartObjectClientServerClient)serviceProvider.GetService(typeof(ISmartObjectClientServerClient)))
                    {
                        var smartObjects = client.GetSmartObjects(systemNames);

                        foreach (var smo in smartObjects)
                        {
                            // Finds the request entry whose systemName matches the loaded
                            // SmartObject. The first such entry supplies the method names when a
                            // name appears more than once.
                            var smartObjectFieldRequest = smartObjectFieldRequests.First(s => s.systemName == smo.Name);

                            var smartObjectField = new SmartObjectField();
                            smartObjectField.systemName = smo.Name;
                            smartObjectField.displayName = smo.Metadata.DisplayName;
                            smartObjectField.description = smo.Metadata.Description;

                            var smartObjectMethodNames = smartObjectFieldRequest.methods.Select(m => m.systemName).ToList();

                            foreach (var smartObjectMethodName in smartObjectMethodNames)
                            {
                                var smartObjectMethod = smo.GetMethod(smartObjectMethodName);

                                if (smartObjectMethod != null)
                                {
                                    var method = new SmartObjectMethodField();
                                    method.systemName = smartObjectMethod.Name;
                                    method.type = smartObjectMethod.Type.ToString();
                                    method.displayName = smartObjectMethod.Metadata.DisplayName;
                                    method.description = smartObjectMethod.Metadata.Description;

                                    foreach (SmartProperty property in smartObjectMethod.Parameters)
                                    {
                                        var smartObjectProperty = new SmartObjectPropertyField()
                                        {
                                            systemName = property.Name,
                                            displayName = property.Metadata.DisplayName,
                                            description = property.Metadata.Description,
                                        };

                                        var smartObjectType = Framework.ObjectModel.Workflow.ItemProvider.SmartObjectItemTypesConverter.FromSmartObjectPropertyType(property.Type);
                                        smartObjectProperty.type = smartObjectType.ToString();
                                        smartObjectProperty.isRequired = smartObjectMethod.RequiredProperties.Contains(property.Name);

                                        method.parameters.Add(smartObjectProperty);
                                    }


                                    foreach (SmartProperty property in smartObjectMethod.InputProperties)
                                    {
                                        // Same exclusion as in GetSmartObjectFields: inputs whose
                                        // names already appear among the parameters are left out.
                                        if (method.parameters.Count(p => p.systemName == property.Name) == 0)
                                        {
                                            var smartObjectType = Framework.ObjectModel.Workflow.ItemProvider.SmartObjectItemTypesConverter.FromSmartObjectPropertyType(property.Type);
                                            var smartObjectFieldType = smartObjectType.ToString();

                                            var smartObjectProperty = new SmartObjectPropertyField()
                                            {
                                                systemName = property.Name,
                                                displayName = property.Metadata.DisplayName,
                                                description = property.Metadata.Description,
                                                type = smartObjectFieldType,
                                                isRequired = smartObjectMethod.RequiredProperties.Contains(property.Name)
                                            };

                                            method.inputs.Add(smartObjectProperty);
                                        }
                                    }


                                    foreach (SmartProperty property in smartObjectMethod.ReturnProperties)
                                    {
                                        var smartObjectType = Framework.ObjectModel.Workflow.ItemProvider.SmartObjectItemTypesConverter.FromSmartObjectPropertyType(property.Type);

                                        var smartObjectProperty = new SmartObjectPropertyField()
                                        {
                                            systemName = property.Name,
                                            displayName = property.Metadata.DisplayName,
                                            description = property.Metadata.Description,
                                            type = smartObjectType.ToString(),
                                            isRequired = smartObjectMethod.RequiredProperties.Contains(property.Name)
                                        };

                                        // File and FileInfo returns are preceded by three derived
                                        // fields. A property "Doc" yields "Doc.XML",
                                        // "Doc.FileName" and "Doc.Content", followed by "Doc"
                                        // itself.
                                        if (property.Type == PropertyType.File || property.Type == PropertyType.FileInfo)
                                        {
                                            method.returns.AddRange(CreateFileProperties(property));
                                        }

                                        method.returns.Add(smartObjectProperty);
                                    }

                                    smartObjectField.methods.Add(method);
                                }
                            }

                            smartObjectFieldSet.Add(smartObjectField);
                        }
                    }
                }
                catch (Exception ex)
                {
                    return exception.BuildErrorFromException(ex);

                }
            }

            return general.SerializeObject(smartObjectFieldSet);
        }


        /// <summary>
        /// Compares names ignoring case. "STARTSWITH", "ENDSWITH" and "CONTAINS" test the name, and
        /// any other filter type, including "None", matches everything. For example, ("GetList",
        /// "StartsWith", "get") returns true and ("GetList", "EndsWith", "get") returns false.
        /// </summary>
        public bool MethodNameMatchesFilter(string methodName, string filterType, string filterMethodName)
        {
            switch (filterType.ToUpperInvariant())
            {
                case "STARTSWITH":
                    if (methodName.StartsWith(filterMethodName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }

                    break;
                case "ENDSWITH":
                    if (methodName.EndsWith(filterMethodName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }

                    break;
                case "CONTAINS":
                    // Contains has no comparison overload here, so both strings are upper-cased
                    // first to make the test case-insensitive.
                    if (methodName.ToUpperInvariant().Contains(filterMethodName.ToUpperInvariant())) { return true; }
                    break;
                default:
                    return true;

            }
            return false;
        }

        /// <summary>
        /// Builds a backslash-separated path from the top down by walking parent categories and
        /// stopping at id 1, which is not included. For example, "Sales" under "Finance" under
        /// category 1 gives "Finance\Sales". The starting category is always included, even when
        /// its own id is 1.
        /// </summary>
        public static string GetCategoryPath(Category category)
        {
            var categoryPath = string.Empty;

            if (category != null)
            {
                categoryPath = category.Metadata.DisplayName;

                category = category.ParentCategory;

                while (category != null && category.Id != 1)
                {
                    categoryPath = category.Metadata.DisplayName + "\\" + categoryPath;
                    category = category.ParentCategory;
                }
            }

            return categoryPath;
        }

        /// <summary>
        /// Walks the same parent chain as GetCategoryPath but returns one grouping per category
        /// from the leaf upward, with the category id as sysName. For example, "Sales" under
        /// "Finance" gives [Sales, Finance].
        /// </summary>
        private VariantListCollection<SmartObjectMethodGrouping> GetCategoryTree(Category category)
        {
            var tree = new VariantListCollection<SmartObjectMethodGrouping>();
            if (category != null)
            {
                tree.Add(new SmartObjectMethodGrouping()
                {
                    sysName = category.Id.ToString(),
                    title = category.Metadata.DisplayName
                });

                category = category.ParentCategory;

                while (category != null && category.Id != 1)
                {
                    tree.Add(new SmartObjectMethodGrouping()
                    {
                        sysName = category.Id.ToString(),
                        title = category.Metadata.DisplayName
                    });

                    category = category.ParentCategory;
                }
            }

            return tree;
        }

        /// <summary>
        /// Derives three companion fields for a file property. The ".XML" field is typed String for
        /// File and Memo for FileInfo. The ".FileName" and ".Content" fields carry the
        /// method-property type and append resource captions to the display name.
        /// </summary>
        private VariantListCollection<SmartObjectPropertyField> CreateFileProperties(SmartProperty property)
        {
            VariantListCollection<SmartObjectPropertyField> results = new VariantListCollection<SmartObjectPropertyField>();

            results.Add(new SmartObjectPropertyField()
            {
                systemName = property.Name + ".XML",
                displayName = property.Metadata.DisplayName,
                type = property.Type == PropertyType.File ? SmartObjectItemTypes.String.ToString() : SmartObjectItemTypes.Memo.ToString(),
            });

            results.Add(new SmartObjectPropertyField()
            {
                systemName = property.Name + ".FileName",
                displayName = property.Metadata.DisplayName + " " + Resources.Property_Name,
                type = SmartObjectItemTypes.default_SmartObjectMethodProperty.ToString(),
            });

            results.Add(new SmartObjectPropertyField()
            {
                systemName = property.Name + ".Content",
                displayName = property.Metadata.DisplayName + " " + Resources.Property_Content,
                type = SmartObjectItemTypes.default_SmartObjectMethodProperty.ToString(),
            });

            return results;
        }

        #endregion Private Methods
    }
}
