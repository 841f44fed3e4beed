/*
 * Turns the category tree of a category server into JSON for a web designer: single categories
 * with their direct children, ancestor paths, and browse results that list sub-categories and
 * deployed workflows. Each public method opens a server connection with
 * ServerConnectionClass.GetBaseApi and disposes it through a using block before returning, and
 * nested calls open further connections of their own. Category paths come from two recursive
 * walks: CategoryPath/Traverse builds slash-joined display names, and GetRootAssetPath builds
 * AssetItem lists. BrowseCategory drives the browse flow through GetCategoryContent, which fills
 * one AssetItem with its path, child categories and the workflows found by GetDeployedWorkflows.
 */
using Newtonsoft.Json;
using SourceCode.Categories.Client;
using SourceCode.Designer.Client;
using SourceCode.Designer.Client.Models;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Categories;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using SourceCode.WebDesigner.Management;
using SourceCode.WebDesigner.Process.ProcessObjects;
using SourceCode.WebDesigner.ServerProvider;
using SourceCode.Workflow.Management;
using System;
using System.Collections.Generic;
using System.Linq;
using ProcessInfo = SourceCode.WebDesigner.Management.ProcessInfo;

namespace SourceCode.WebDesigner.Config {
    public partial class Categories {
        /// <summary>
        /// Get all local categories
        /// </summary>
        /// <returns>JSON categories list</returns>
        public virtual string All(int systemId) {
            // Only the root and its direct children are returned, and no path is set on any of
            // them, so a caller drills deeper by asking ById for a child id.
            var server = ServerConnectionClass.GetBaseApi<CategoryServer>();
            using (server.Connection) {
                // The manager is loaded without category data, which is enough here because only
                // names, ids and child counts are read.
                var rootCategorie = server.GetCategoryManager(systemId).RootCategory;
                var rootItem = new CategoryItem {
                    name = rootCategorie.Metadata.DisplayName,
                    id = rootCategorie.Id,
                    childCount = rootCategorie.GetChildCategories().Length,
                };
                var items = new VariantListCollection<CategoryItem>();
                // GetChildCategories is called again for each child, once for the count and once
                // for this loop, so every child costs a second lookup.
                foreach (var childCategory in rootCategorie.GetChildCategories()) {
                    var childItem = new CategoryItem {
                        childCount = childCategory.GetChildCategories().Length,
                        id = childCategory.Id,
                        name = childCategory.Metadata.DisplayName,
                    };
                    items.Add(childItem);
                }
                rootItem.items = items;
                return JsonConvert.SerializeObject(rootItem);
            }
        }
        /// <summary>
        /// Get category by ID 
        /// </summary>
        /// <returns>JSON category item</returns>
        /// <param name="category">ID of category</param>
        public virtual string ById(string category, int systemId) {
            // Returns either a CategoryItem JSON for the matched category or an error object of
            // type CATEGORY_NOT_FOUND, so callers must handle both shapes.
            var server = ServerConnectionClass.GetBaseApi<CategoryServer>();
            using (server.Connection) {
                var category_id = 0;
                // A failed parse leaves category_id at 0, so non-numeric input is treated as a
                // name; "0" or "-3" also fall through to the name lookup, and null, empty or blank
                // input selects the root.
                Int32.TryParse(category, out category_id);
                var categories = server.GetCategoryManager(systemId, getCategoryData: true);
                var targetCategory = default(Category);
                if (category_id > 0) {
                    // FirstOrDefault yields null when no id matches, which the check below turns
                    // into the not-found response.
                    targetCategory = categories.Categories.Where(x => x.Id.Equals(category_id)).FirstOrDefault();
                } else if (!string.IsNullOrWhiteSpace(category)) {
                    // The name comparison is exact and case-sensitive.
                    targetCategory = categories.Categories.Where(x => x.Name.Equals(category)).FirstOrDefault();
                } else {
                    targetCategory = categories.RootCategory;
                }
                if (targetCategory == null) {
                    return JsonConvert.SerializeObject(new {
                        error = new {
                            message = "The requested category was not found.",
                            type = "CATEGORY_NOT_FOUND"
                        }
                    });
                }
                // The path is built by CategoryPath, so for a category A under B under root it
                // reads "B/A".
                var item = new CategoryItem {
                    name = targetCategory.Metadata.DisplayName,
                    id = targetCategory.Id,
                    path = CategoryPath(targetCategory),
                    childCount = targetCategory.GetChildCategories().Length,
                };
                var items = new VariantListCollection<CategoryItem>();
                foreach (var childCategory in targetCategory.GetChildCategories()) {
                    var childItem = new CategoryItem {
                        childCount = childCategory.GetChildCategories().Length,
                        id = childCategory.Id,
                        name = childCategory.Metadata.DisplayName,
                        path = childCategory.Metadata.DisplayName,
                    };
                    // Children of a top-level target (ParentCatId not positive) keep just their
                    // display name as path; deeper children get the full CategoryPath.
                    if (targetCategory.ParentCatId > 0) {
                        childItem.path = CategoryPath(childCategory);
                    }
                    items.Add(childItem);
                }
                item.items = items;
                return JsonConvert.SerializeObject(item);
            }
        }
        /// <summary>
        /// Get category full path by ID 
        /// </summary>
        /// <returns>path</returns>
        /// <param name="CategoryId">ID of category</param>
        public virtual string GetFullPath(string CategoryId, int systemId) {
            var server = ServerConnectionClass.GetBaseApi<CategoryServer>();
            using (server.Connection) {
                var category_id = 0;
                // Same lookup order as ById: a positive number is an id, other non-blank text is a
                // name, blank means root; unlike ById, First() throws when nothing matches.
                Int32.TryParse(CategoryId, out category_id);
                var rootAssetItem = new List<AssetItem>();
                var categories = server.GetCategoryManager(systemId, getCategoryData: true);
                var cat = categories.RootCategory;
                if (category_id > 0)
                    cat = categories.Categories.Where(x => x.Id.Equals(category_id)).First();
                else if (!string.IsNullOrWhiteSpace(CategoryId))
                    cat = categories.Categories.Where(x => x.Name.Equals(CategoryId)).First();
                else
                    cat = categories.RootCategory;

                // The target itself is added first and ancestors are inserted before it, so it
                // ends up last in the returned list.
                rootAssetItem.Add(CreateAsset(cat.Name, cat.Name, cat.Id.ToString(), AssetItemTypes.category));

                // Walks up parent links, prepending each ancestor, so the list reads from the top
                // down. The loop stops at the first category whose parent id is 1 or not positive,
                // which means category 1 itself is never added. First() throws if a parent id is
                // missing from the loaded set.
                while (cat.ParentCatId > 0 && cat.ParentCatId != 1) {
                    cat = categories.Categories.Where(x => x.Id.Equals(cat.ParentCatId)).First();
                    rootAssetItem.Insert(0, CreateAsset(cat.Name, cat.Name, cat.Id.ToString(), AssetItemTypes.category));
                }

                return JsonConvert.SerializeObject(rootAssetItem);
            }
        }
        /// <summary>
        /// Builds the AssetItem shape used by the browse methods; metaData defaults to empty and
        /// the default sprite class is the category icon.
        /// </summary>
        private AssetItem CreateAsset(string name, string displayName, string id, AssetItemTypes type, string metaData = "", string spriteClass = "icon icon-set-assetbrowser icon-size16 ic-categoryserver") {
            // Only category assets can be drilled into; workflow assets built with this helper are
            // leaves.
            var allowDrillDown = type == AssetItemTypes.category ? true : false;
            return new AssetItem {
                name = name,
                key = id.ToString(),
                title = displayName,
                type = type,
                allowDrillDown = allowDrillDown,
                metaData = metaData,
                spriteClass = spriteClass
            };
        }


        /// <summary>
        /// Create a new category
        /// </summary>
        /// <returns>Result</returns>
        /// <param name="name">Name</param>
        /// <param name="parentCategoryId">Parent category ID</param>
        /// <param name="systemId">System ID</param>
        public virtual string CreateCategory(string name, int systemId, string parentCategoryId) {
            var result = string.Empty;
            var server = ServerConnectionClass.GetBaseApi<SourceCode.Categories.Client.CategoryServer>();
            using (server.Connection) {
                var parentId = 0;
                // A parent id that does not parse or is not positive attaches the new category to
                // the root.
                Int32.TryParse(parentCategoryId, out parentId);
                var manager = server.GetCategoryManager(systemId);

                var parent = default(SourceCode.Categories.Client.Category);
                if (parentId > 0) {
                    parent = manager.Categories.GetCategoryById(parentId);
                } else {
                    parent = manager.RootCategory;
                }
                var category = manager.NewCategory();
                // A null name throws here; surrounding spaces are removed before the name is used
                // anywhere else.
                category.Metadata.DisplayName = name.Trim();
                category.SetParentCategory(parent);
                // The internal name is the trimmed display name with spaces turned into
                // underscores, e.g. " Sales Reports " becomes display "Sales Reports" and name
                // "Sales_Reports"; other characters are kept.
                category.Name = category.Metadata.DisplayName.Replace(" ", "_");

                // A true result from ValidateCategory produces an error result with the
                // duplicate-category message and nothing is added to the server.
                if (server.ValidateCategory(category, category.Metadata.DisplayName)) {
                    result = SourceCode.WebDesigner.Config.ServerResult.Result.WrapResultToJson(String.Format(Wizards_Resources.Error_Create_Duplicate_Category, name), ServerResult.ResultType.Error);
                } else {
                    server.AddCategory(category);
                    var categoryDisplayName = category.Metadata.DisplayName;
                    // The path is read after AddCategory, so it reflects the parent set above; a
                    // category whose ParentCatId is not positive is reported by display name only.
                    if (category.ParentCatId > 0) {
                        categoryDisplayName = this.CategoryPath(category);
                    }
                    result = ServerResult.Result.WrapResultToJson(Newtonsoft.Json.JsonConvert.SerializeObject(new ServerResult.CategoryResult(category.Id, categoryDisplayName)), ServerResult.ResultType.Success);
                }
            }
            return result;
        }
        /// <summary>
        /// Get category by Data 
        /// </summary>
        /// <returns>JSON category item</returns>
        /// <param name="id">ID of category</param>
        /// <param name="datatype">Datatype of the given ID</param>
        public virtual string ByData(string id, CategoryServer.dataType datatype, int systemId) {
            var server = ServerConnectionClass.GetBaseApi<CategoryServer>();
            using (server.Connection) {
                // A return of -1 falls back to category id 1, so data with no category is shown in
                // category 1 rather than as not found.
                var data_category = server.GetCategoryDataById(id, datatype);
                if (data_category == -1)
                    data_category = 1;
                // ById opens its own connection while this one is still open, and its result keeps
                // ById's JSON shape, including the not-found error.
                return this.ById(data_category.ToString(), systemId);
            }
        }
        /// <summary>
        /// Traverse collects names from the item upward; reversing gives top-down order, e.g. C
        /// under B under A under "Root" gives "A/B/C".
        /// </summary>
        private string CategoryPath(Category item) {
            List<string> strings = new List<string>();
            Traverse(item, ref strings);
            strings.Reverse();
            return string.Join("/", strings);
        }
        private void Traverse(Category item, ref List<string> strings) {
            // Recursion stops at null or at a category whose display name is "root" or "public
            // folder" in any letter case; that category and everything above it are left out of
            // the path.
            if (item != null && !item.Metadata.DisplayName.ToLower().Equals("root") && !item.Metadata.DisplayName.ToLower().Equals("public folder")) {
                strings.Add(item.Metadata.DisplayName);
                Traverse(item.ParentCategory, ref strings);
            }
        }

        /// <summary>
        /// Browse the content of a category
        /// </summary>
        /// <returns>JSON asset item</returns>
        /// <param name="sourceItem">JSON asset item of the category</param>
        public virtual string BrowseCategory(string sourceItem) {
            // Empty input means the root; otherwise the JSON must hold an AssetItem whose key
            // parses as an integer, or int.Parse throws.
            var currentCategory = !string.IsNullOrEmpty(sourceItem) ? JsonConvert.DeserializeObject<AssetItem>(sourceItem) : null;
            var newCategory = new AssetItem();
            var server = ServerConnectionClass.GetBaseApi<CategoryServer>();
            using (server.Connection) {
                // A non-category asset skips the lookup and the empty AssetItem is returned.
                if (currentCategory == null || currentCategory.type == AssetItemTypes.category) {
                    newCategory = GetCategoryContent(server, currentCategory == null ? 0 : int.Parse(currentCategory.key));
                }
            }
            // Nulls and default values are dropped from the JSON, so false flags and empty fields
            // do not appear in the output.
            return JsonConvert.SerializeObject(newCategory, new JsonSerializerSettings {
                NullValueHandling = NullValueHandling.Ignore,
                DefaultValueHandling = DefaultValueHandling.Ignore
            });
        }
        /// <summary>
        /// The system id is fixed at 1 here regardless of what other methods were called with.
        /// </summary>
        public AssetItem GetCategoryContent(CategoryServer categoryServer, int CategoryId = 0) {

            var categories = categoryServer.GetCategoryManager(1, getCategoryData: true);

            // Any id below 1 selects the root category.
            var CatId = CategoryId < 1 ? categories.RootCategory.Id : CategoryId;

            var category = categories.Categories.GetCategoryById(CatId);

            // Category 1 is titled "*" instead of its display name.
            var rootAsset = CreateAsset(category.Name, category.Id == 1 ? "*" : category.Metadata.DisplayName, category.Id.ToString(), AssetItemTypes.category);

            // The order below fixes the layout of items: child categories come first, then
            // deployed workflows appended by GetDeployedWorkflows.
            GetRootAssetPath(category, rootAsset);

            GetChildCategories(category, rootAsset);

            GetDeployedWorkflows(category.Id, rootAsset);

            return rootAsset;
        }

        /// <summary>
        /// Each step inserts at the front, so the path reads top-down and ends with the category
        /// itself; the first category whose ParentCatId is not positive is not added.
        /// </summary>
        private void GetRootAssetPath(SourceCode.Categories.Client.Category category, Framework.ObjectModel.Core.ItemProvider.AssetItem rootAsset) {
            if (category.ParentCatId > 0) {
                var asset = CreateAsset(category.Name, category.Metadata.DisplayName, category.Id.ToString(), AssetItemTypes.category);
                rootAsset.path.Insert(0, asset);
                GetRootAssetPath(category.ParentCategory, rootAsset);
            }
        }

        /// <summary>
        /// Every direct child becomes a drill-down category asset appended to rootAsset.items,
        /// keyed by its id.
        /// </summary>
        private void GetChildCategories(SourceCode.Categories.Client.Category category, Framework.ObjectModel.Core.ItemProvider.AssetItem rootAsset) {
            var categories = category.GetChildCategories();
            if (category.GetChildCategories().Any()) {
                foreach (var cat in categories) {
                    rootAsset.items.Add(CreateAsset(cat.Name, cat.Metadata.DisplayName, cat.Id.ToString(), AssetItemTypes.category));
                }
            }
        }

        /// <summary>
        /// Opens a separate category connection, so the server passed to GetCategoryContent is not
        /// used for this part; results are appended to rootAsset.items sorted by display name.
        /// </summary>
        public AssetItem GetDeployedWorkflows(int categoryID, AssetItem rootAsset) {
            var server = ServerConnectionClass.GetBaseApi<CategoryServer>();
            using (server.Connection) {
                var categories = server.GetCategoryManager(1);
                // The category and its direct children are loaded with data so the category's
                // DataList can be read below.
                var cats2 = new List<int> { categoryID };
                cats2.AddRange(categories.Categories.Where(c => c.ParentCatId == categoryID).Select(c => c.Id));

                var category = server.GetCategoryExplorer(1, true, cats2).Categories.GetCategoryById(categoryID);

                var catIDs = new List<int>();
                // A second explorer covers every category with a positive id; it is used only for
                // the category 1 sub-workflow check.
                catIDs.AddRange(categories.Categories.Where(x => x.Id > 0).Select(y => y.Id));
                var explorer = server.GetCategoryExplorer(1, true, catIDs);

                List<ProcessSet> procSets = new List<ProcessSet>();
                // All process sets are copied into a list so GetProcSetInfo can match workflow
                // names against their full names.
                SourceCode.Workflow.Management.WorkflowManagementServer s = ServerConnectionClass.GetBaseApi<WorkflowManagementServer>();
                using (s.Connection) {
                    SourceCode.Workflow.Management.ProcessSets procSetsLocal = s.GetProcSets();
                    for (int i = 0; i < procSetsLocal.Count; i++) {
                        procSets.Add(procSetsLocal[i]);
                    }
                };

                // DataList entries are split by type: Workflow and HTML5Process data are numeric
                // ids (int.Parse throws otherwise), Process data are full workflow names; these
                // queries are lazy and re-run on each enumeration.
                var processIDs = category.DataList.Where(d => d.DataType == CategoryServer.dataType.Workflow).Select(d => int.Parse(d.Data));
                var h5ProcessIDs = category.DataList.Where(d => d.DataType == CategoryServer.dataType.HTML5Process).Select(d => int.Parse(d.Data));
                var subWorkflows = category.DataList.Where(d => d.DataType == CategoryServer.dataType.Process).Select(d => d.Data);
                var processSetItems = new List<ProcessField>();

                if (processIDs.Any()) {
                    List<ProcessInfo> Processes = null;

                    WebDesignerManagementServer managementServer = ServerConnectionClass.GetBaseApi<WebDesignerManagementServer>();
                    using (managementServer.Connection) {
                        // The returned list is read after the connection is disposed, so it must
                        // already hold all results.
                        Processes = managementServer.GetProcesses(processIDs.ToArray());
                    }
                    for (int i = 0; i < Processes.Count; i++) {
                        // Only processes whose status is "deployed", in any case, are listed, and
                        // only when a process set with that full name exists.
                        if (string.Equals(Processes[i].Status, "deployed", StringComparison.OrdinalIgnoreCase)) {
                            var procssInfo = GetProcSetInfo(Processes[i].Name, procSets);
                            if (procssInfo != null) {
                                processSetItems.Add(procssInfo);
                            }
                        }
                    }
                }

                //get workflow subworkflow items
                foreach (var workflowFqn in subWorkflows) {
                    // In category 1, a sub-workflow name is listed only when no category anywhere
                    // holds a Workflow entry with that name.
                    if (category.Id == 1)
                    {
                        // Searches the all-categories explorer for a Workflow entry whose Name
                        // equals this full name.
                        var subworkflows = explorer.Categories.SelectMany(x => x.DataList.Where(y => y.DataType == SourceCode.Categories.Client.CategoryServer.dataType.Workflow
                                    && y.Name == workflowFqn));
                        if (subworkflows.Count() == 0)
                        {
                            var procssInfo = GetProcSetInfo(workflowFqn, procSets);
                            if (procssInfo != null)
                            {
                                if (!processSetItems.Any(x => x.processSystemName == workflowFqn))
                                {
                                    processSetItems.Add(procssInfo);
                                }
                            }
                        }
                    }                    
                    else
                    {
                        // In any other category the sub-workflow is listed whenever a matching
                        // process set exists.
                        var procssInfo = GetProcSetInfo(workflowFqn, procSets);
                        if (procssInfo != null)
                        {
                            // Skips names already added, so a workflow found under several data
                            // types appears once.
                            if (!processSetItems.Any(x => x.processSystemName == workflowFqn))
                            {
                                processSetItems.Add(procssInfo);
                            }
                        }
                    }
                }

                if (h5ProcessIDs.Any())
                {
                    var h5Processes = new List<ProcessInfo>(0);
                    var smartFormClient = ServerConnectionClass.GetBaseApi<BeltaTiaManagementClient>();
                    using (smartFormClient.Connection)
                    {
                        // The ids are passed as one array argument and the call's result is read
                        // as JSON text.
                        var data = smartFormClient.ExecuteFrameworkMethod(
                        FrameworkMethodInfoConstants.Hosts.SmartForms,
                        FrameworkMethodInfoConstants.Id.Process,
                        FrameworkMethodInfoConstants.ClassId.Processdataservice,
                        FrameworkMethodInfoConstants.Method.GetProcessesPerIds, "", new object[] { h5ProcessIDs.ToArray() });
                        // The result text must deserialize to a list of ProcessInfo; a null result
                        // would throw at ToString.
                        h5Processes.AddRange(JsonConvert.DeserializeObject<List<ProcessInfo>>(data.ToString()));
                    }

                    for (int i = 0; i < h5Processes.Count; i++)
                    {
                        var procssInfo = GetProcSetInfo(h5Processes[i].Name, procSets);
                        if (procssInfo != null)
                        {
                            // The duplicate check uses the trimmed name, matching how
                            // GetProcSetInfo trims before comparing.
                            if (!processSetItems.Any(x => x.processSystemName == h5Processes[i].Name.Trim()))
                            {
                                processSetItems.Add(procssInfo);
                            }
                        }
                    }
                }

                // Sorting by display name makes the workflow order independent of which source
                // found each one.
                var sortedProcessSetItems = processSetItems.OrderBy(x => x.processDisplayName).ToList();

                for (int i = 0; i < sortedProcessSetItems.Count(); i++) {
                    // Workflow assets are keyed by process identifier, use the sub-workflow icon
                    // and, not being categories, cannot be drilled into.
                    rootAsset.items.Add(CreateAsset(sortedProcessSetItems[i].processSystemName, sortedProcessSetItems[i].processDisplayName, sortedProcessSetItems[i].processIdentifier.ToString(), AssetItemTypes.deployedWorkflow, "", "icon icon-size16 icon-set-steps ic-callsubworkflow"));
                }
            }
            return rootAsset;
        }

        /// <summary>
        /// Returns null when no process set matches, which every caller checks before adding.
        /// </summary>
        private ProcessField GetProcSetInfo(string workflowNameFqn, List<ProcessSet> procSets) {

            // The input is trimmed but FullName is compared exactly and case-sensitively; the
            // first match wins if names repeat.
            var procset = procSets.FirstOrDefault(x => x.FullName == workflowNameFqn.Trim());
            if (procset != null) {
                var processItem = new ProcessField(procset.Name, procset.ProcID, procset.FullName);
                return processItem;
            }
            return null;
        }
    }
}
