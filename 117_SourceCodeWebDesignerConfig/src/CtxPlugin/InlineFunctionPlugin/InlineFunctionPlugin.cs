/*
 * Builds a tree of callable functions grouped into categories and returns only what a client's
 * cached copy lacks, plus the names of categories it should drop. GetList reads the client's
 * per-category hashes and loads the stored hashes from the database. It then scans every DLL in
 * the configured Functions folder for public static methods grouped by category, and adds a
 * per-user SavedFunctions category, an Expression item and a FormulaFunction under Mathematical. A
 * category is sent only when the client has no hash for it or a hash that differs from the stored
 * one. Categories seen for the first time are stored with hash 0. GetList and
 * LoadFunctionsFromAssembly share their per-call state through instance fields, so one instance
 * serves one GetList call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Configuration;
using SourceCode.Data;
using SourceCode.Designer.Client;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Functions;
using SourceCode.Workflow.Functions.Design;
using SourceCode.Workflow.Management.Criteria;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider.Criteria;
using SourceCode.WebDesigner.Framework.ObjectModel.SmartForms.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider.Criteria;
using SourceCode.WebDesigner.Management;
using SourceCode.WebDesigner.ObjectModel.Util;
using Microsoft.CSharp;
using WorkflowContextBrowserItem = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider.InlineFunctionItem;
using SourceCode.WebDesigner.ServerProvider;
using System.ComponentModel;
using System.Data.SqlClient;
using SourceCode.WebDesigner.Framework.SmartForms.DataLayer;
using System.Net.Http;
using SourceCode.WebDesigner.ObjectModel.ItemProvider;
using SourceCode.Extensions.ConfigurationManager;
using System.Configuration;

namespace SourceCode.WebDesigner.Config.CtxPlugin.InlineFunctionPlugin
{
    public class InlineFunctionPlugin
    {
        /// <summary>
        /// Used to resolve environment ids for new hash rows and to serialize the final result.
        /// </summary>
        private CtxPluginGeneral general = new CtxPluginGeneral();
        private CtxPluginException exception = new CtxPluginException();
        /// <summary>
        /// Stored hashes by category name for the current environment, loaded in GetList and
        /// extended with 0 for each category seen for the first time in this call.
        /// </summary>
        private Dictionary<string, int> dbDictionary = new Dictionary<string, int>();
        /// <summary>
        /// Hashes the client sent, keyed by category name.
        /// </summary>
        private Dictionary<string, int> inputDictionary = new Dictionary<string, int>();
        /// <summary>
        /// Client categories that stay on the client; every key of inputDictionary not listed here
        /// ends up in itemsToRemove.
        /// </summary>
        private List<string> removedInputs = new List<string>();
        /// <summary>
        /// New categories queued to be written to the database with hash 0 once the scan is done.
        /// </summary>
        private List<CategoryHash> listOfHasedToAddToDB = new List<CategoryHash>();
        /// <summary>
        /// Name-only items returned in the remove part of the result.
        /// </summary>
        private VariantListCollection<InlineFunctionItem> itemsToRemove = new VariantListCollection<InlineFunctionItem>();
        
        /// <summary>
        /// hashesString is a JSON array of CategoryHash objects, and hostEnvironment selects which
        /// stored hashes apply. Returns "OK" when nothing needs sending. Otherwise it returns the
        /// serialized result, with update holding the root whose children are the new or changed
        /// categories sorted by title, and remove holding name-only entries. The root's own fields
        /// are fixed, so only its children and the removals decide the answer.
        /// </summary>
        public string GetList(string securityLabel, string user, string hostEnvironment, string hashesString)
        {
            #region Variables

            InlineFunctionItem rootItem = new InlineFunctionItem();
            rootItem.name = LookupTypes.InlineFunctions.ToString();
            rootItem.title = LookupTypes.InlineFunctions.ToString();
            rootItem.isCategory = true;
            rootItem.isDraggable = false;
            rootItem.componentId = (int)LookupTypes.InlineFunctions;
            rootItem.defaultIsDraggable = true;
            rootItem.parameters = new VariantListCollection<InlineParameter>();
            rootItem.items = new VariantListCollection<InlineFunctionItem>();
            rootItem.defaultType = WorkflowContextBrowserItemTypes.property;

            InlineFunctionItem root = rootItem;
            DataTable customFunctions = new DataTable();
            List<WorkflowContextBrowserItem> customFunctionTypes = new List<WorkflowContextBrowserItem>();
            

            #endregion

            //Create Hashed from CategoryHash Object from input string
            foreach (CategoryHash currentCategoryHashObject in JsonConvert.DeserializeObject<CategoryHash[]>(hashesString))
            {
                // Add throws on a repeated categoryId, so the client must send each category at
                // most once.
                inputDictionary.Add(currentCategoryHashObject.categoryId, currentCategoryHashObject.hash);
            }

            //Load all saved functions
            customFunctions = new DataTable();

            using (Dac da = CreateDac())
            {
                // Rows are read by position below: column 0 must be the category name string and
                // column 1 its int hash.
                customFunctions = da.ExecuteDataTable("[Designer].[GetContextHash]", 
                new object[] { "Environment", hostEnvironment, "PlugId", (int)LookupTypes.InlineFunctions });
            }
               
            foreach (DataRow row in customFunctions.Rows)
            {
                // A category name returned twice would make Add throw here.
                dbDictionary.Add((string)row[0], (int)row[1]);
            }
            
            //Inital load of all functions
            customFunctionTypes = new List<WorkflowContextBrowserItem>();
            var assemblies = GetAssemblies();
            // With no DLLs this whole block is skipped: no saved functions, no Expression item and
            // no removals are produced, AddFormulaFunction finds no Mathematical category, and the
            // call returns "OK".
            if (assemblies.Count() !=0 )
            {
                
                foreach (var filename in assemblies)
                {
                    // LoadFile takes the full path from GetAssemblies; a file that is not a .NET
                    // assembly makes it throw, and that exception leaves GetList.
                    var assembly = Assembly.LoadFile(filename);
                    if (assembly != null)
                    {
                        // Besides returning the categories to send, this call adds entries to
                        // dbDictionary, listOfHasedToAddToDB and removedInputs for every category
                        // it meets.
                        var functionTypes = LoadFunctionsFromAssembly(assembly, hostEnvironment);
                        if (functionTypes.Count > 0)
                        {
                            customFunctionTypes.AddRange(functionTypes);
                        }
                    }
                }

                //This will load the saved functions.
                if (!dbDictionary.Keys.Contains("SavedFunctions"))
                {
                    //This will save a new Saved Function Hash in the DB
                    int environmentId = general.ReturnEnvironmentId(hostEnvironment);
                    // Hash 0 is the starting stored value for a category; it is written to the
                    // database further below with the other new categories.
                    CategoryHash d = new CategoryHash{environmentId = environmentId, pluginId = (int)LookupTypes.InlineFunctions, categoryId = "SavedFunctions", hash = 0};
                    listOfHasedToAddToDB.Add(d);
                    dbDictionary.Add("SavedFunctions", 0);
                }

                // Null here means the client sent no SavedFunctions hash.
                int? fnJSONChecksum = inputDictionary.ContainsKey("SavedFunctions") ? new int?(inputDictionary["SavedFunctions"]) : new int?();
                // The stored side always has a value, so the test below reduces to: resend when
                // the client has no hash or a different one. Example: client 3 and stored 3 skips
                // it; client 3 and stored 4 resends it with checksum 4; no client hash resends it
                // with the stored value.
                int? newChecksum = new int?(dbDictionary["SavedFunctions"]);

                //This logic below will determine whether to send the lookup item for Saved Functions to the UI element
                //or not. If the local checksum for the lookup item is not equal, then the values need to be updated that 
                //the lookup item holds
                if ((newChecksum.GetValueOrDefault() != fnJSONChecksum.GetValueOrDefault() || newChecksum.HasValue != fnJSONChecksum.HasValue) || !fnJSONChecksum.HasValue)
                {
                    // The user's saved functions are queried only when the category is resent; an
                    // exception from that query leaves GetList.
                    InlineFunctionItem savedFunctionsItem = LoadSavedFunctions(securityLabel,user);
                    savedFunctionsItem.checksum = newChecksum;
                    customFunctionTypes.Add(savedFunctionsItem);
                }
                // The browser's SavedFunctions category is marked as handled whether or not the
                // item was resent, so it is not queued for removal below.
                if (inputDictionary.ContainsKey("SavedFunctions"))
                {
                   removedInputs.Add("SavedFunctions");
                }

                // This will check to see if there are new hashes to add to the database
                var envIdAndCatNameGrouping = listOfHasedToAddToDB
                    .GroupBy(x => x.categoryId)
                    .Select(y => y.First());

               

                // Grouping by categoryId keeps the first entry per category, so each category is
                // inserted at most once.
                if (envIdAndCatNameGrouping.ToList().Count != 0)
                {
                    //The below function adds the database
                    using (Dac dataAccess = CreateDac())
                    {
                        foreach (CategoryHash catHash in envIdAndCatNameGrouping.ToList())
                        {
                            // Each new category is stored with the hash it was queued with, 0, so
                            // the next call compares the client's hash against 0.
                            dataAccess.ExecuteNonQuery("[Designer].[InsertContextHash]", new object[]
                            {
                            "EnvId",catHash.environmentId,
                            "PlugId",catHash.pluginId,
                            "Check",catHash.hash,
                            "CatName",catHash.categoryId
                            });
                        }
                    }
                }

                //After the saved functions are accounted for 
                //we continue to check to see if new DLL files need to be sent down
                if (!inputDictionary.ContainsKey("Expression"))
                {
                    // The Expression item is sent only to clients that have no Expression hash,
                    // always with checksum 0, and has no items or parameters set here.
                    InlineFunctionItem InlineFunctionItem = new InlineFunctionItem();
                    InlineFunctionItem.name = "Expression";
                    InlineFunctionItem.title = Resources.Expression;
                    InlineFunctionItem.checksum = 0;
                    InlineFunctionItem.type = WorkflowContextBrowserItemTypes.expression;
                    InlineFunctionItem linq = InlineFunctionItem;
                    customFunctionTypes.Add(linq);
                }
                // Marks the browser's Expression category as handled so the loop below keeps it.
                if (inputDictionary.ContainsKey("Expression"))
                {
                    removedInputs.Add("Expression");
                }

                //This will remove the dlls that do not have a match in the database
                foreach (KeyValuePair<string, int> key in inputDictionary)
                {
                    // Entries are matched by category name, so a browser category counts as
                    // handled only when that category itself was handled above.
                    if (!removedInputs.Contains(key.Key))
                    {
                        // Only the name is set. A category resent in this call with a changed hash
                        // is not in removedInputs either, so its name appears here as well as in
                        // update.
                        InlineFunctionItem itmRemove = new InlineFunctionItem();
                        itmRemove.name = key.Key;
                        InlineFunctionItem i = itmRemove;
                        itemsToRemove.Add(i);
                    }
                }
            }
            // Runs whether or not DLLs were found; it only changes anything when a Mathematical
            // category is among the items being sent.
            AddFormulaFunction(customFunctionTypes);

            ItemProviderResult<InlineFunctionItem> ipr = new ItemProviderResult<InlineFunctionItem>();
            // Top-level entries are ordered by title with the default, culture-sensitive string
            // comparer.
            root.items.AddRange(customFunctionTypes.OrderBy(ft => ft.title));
            ipr.update = root;
            ipr.remove = itemsToRemove;

            // update is root itself at this point, so only its child count and the removal count
            // decide.
            if (ipr.update.items.Count == 0 && ipr.remove.Count == 0)
            {
                return "OK";
            }
            else
            {
                // Empty parts are sent as null rather than as empty collections.
                ipr.update = ipr.update.items.Count != 0 ? root : null;
                ipr.remove = ipr.remove.Count != 0 ? ipr.remove : null;
                return general.SerializeObject(ipr);
            }
        }

        /// <summary>
        /// Looks for a category named Mathematical, ignoring case, among the items being sent and
        /// inserts a FormulaFunction entry into it in title order. If that category was not resent
        /// in this call, it is not in the list and nothing changes.
        /// </summary>
        protected void AddFormulaFunction(List<InlineFunctionItem> functionTypes)
        {
            var mathCategory = functionTypes.FirstOrDefault(x => x.name.Equals("Mathematical", StringComparison.OrdinalIgnoreCase));
            if (mathCategory != null)
            {
                //Add Formula
                // parameters = TYPE_DECIMAL
                InlineFunctionItem item = new InlineFunctionItem();
                item.name = "FormulaFunction";
                item.title = SourceCode.WebDesigner.Config.CtxPlugin.InlineFunctionPlugin.Resources.FormulaFunction;
                // Unlike the scanned functions, this entry has assemblyId -1 and an empty class
                // name, and its single parameter is a decimal.
                item.assemblyId = -1;
                item.className = string.Empty;
                item.type = WorkflowContextBrowserItemTypes.function;
                item.methodReturnType = "System.Decimal";
                item.parameters =
                    new VariantListCollection<InlineParameter>()
                    {
                        new InlineParameter()
                        {
                            title = SourceCode.WebDesigner.Config.CtxPlugin.InlineFunctionPlugin.Resources.FormulaFunction,
                            type = WorkflowContextBrowserItemTypes.function,
                            parameterType = "System.Decimal"
                        }
                    };

                var item2 = item;

                // Sorting the list
                int i;
                // Stops at the first item whose title sorts at or after the new title, using the
                // same culture-sensitive comparison as the OrderBy that sorted the items, so
                // inserting there keeps them sorted. Example: titles Abs, Max, Round and a new
                // title Formula stop at Max, index 1; if no title sorts after it, i ends at Count
                // and the item is appended.
                for (i = 0; i < mathCategory.items.Count; i++)
                {
                    if (mathCategory.items[i].title.CompareTo(((WorkflowContextBrowserItem)item2).title) >= 0)
                    {
                        break;
                    }
                }
                
                mathCategory.items.Insert(i, item2);
            }
        }

        /// <summary>
        /// Builds the SavedFunctions category from the rows GetProcessFunctionPerUsername returns
        /// for user. Each row's FunctionJson is parsed into an item. The title read from that JSON
        /// then becomes the item's name, and the row's FunctionName becomes its title. Saved items
        /// are leaves, with items and componentId cleared.
        /// </summary>
        private InlineFunctionItem LoadSavedFunctions(string securityLabel, string user)
        {
            InlineFunctionItem InlineFunctionItem = new InlineFunctionItem();
            try
            {
                {
                    InlineFunctionItem rootItem2 = new InlineFunctionItem();
                    rootItem2.name = "SavedFunctions";
                    rootItem2.title = Resources.SavedFunctions;
                    rootItem2.isCategory = true;
                    rootItem2.isDraggable = false;
                    rootItem2.assemblyId = 1;
                    // The class name is the full display name of the assembly running this code.
                    rootItem2.className = Assembly.GetExecutingAssembly().ToString();
                    rootItem2.items = new VariantListCollection<InlineFunctionItem>();
                    InlineFunctionItem = rootItem2;

                    WebDesignerManagementServer mgr = new WebDesignerManagementServer();

                    using (SQLConnectionClass sql = new SQLConnectionClass(string.Empty))
                    {
                        List<SqlParameter> parms = new List<SqlParameter>();
                        parms.Add(new SqlParameter("@Username", user));

                        var sqlResult = sql.ExecuteStoredProcedure(true, "[Designer].[GetProcessFunctionPerUsername]", parms);

                        foreach (DataRow row in sqlResult.Rows)
                        {
                            // Trailing double-quote characters are trimmed before parsing. The
                            // remaining text must parse to a JSON object, or the JObject cast
                            // throws and the exception is passed on out of GetList.
                            string fnString = row["FunctionJson"].ToString().TrimEnd('"');
                            string functionName = row["FunctionName"].ToString();

                            InlineFunctionItem newFn = new InlineFunctionItem(new ComponentController(), null, (JObject)JsonConvert.DeserializeObject(fnString));
                            var tempFunctionName = newFn.title;
                            newFn.name = tempFunctionName;
                            newFn.title = functionName;
                            newFn.items = null;
                            var temp = newFn.methodReturnType;
                            newFn.componentId = null;

                            // Only a System.DateTime return type gets the datetime type; every
                            // other return type is typed as property.
                            if (temp == "System.DateTime")
                            {
                                newFn.type = WorkflowContextBrowserItemTypes.datetime;
                            }
                            else
                            {
                                newFn.type = WorkflowContextBrowserItemTypes.property;
                            }

                            InlineFunctionItem.items.Add(newFn);
                        }
                    }
                }
            }
            catch (Exception er)
            {
                throw er;
            }
            return InlineFunctionItem;
        }

        /// <summary>
        /// Turns each category-attributed type in assembly into a category item holding its public
        /// static methods, but only for categories the client must receive. The category comes from
        /// the type's CategoryAttribute; types without one, with an empty one, or marked with
        /// ExcludeFromBeltaTiaAttribute are ignored. The returned list may hold several items with
        /// the same category name when several types share a category.
        /// </summary>
        private List<InlineFunctionItem> LoadFunctionsFromAssembly(Assembly assembly, string hostEnvironment)
        {
            List<InlineFunctionItem> methodInfos = new List<InlineFunctionItem>();

            try
            {
                //Category variables used as placeholders
                string cat = string.Empty;
                string paraMeter = string.Empty;
                int? fnJSONChecksum = null;
                int? newChecksum = null;

                // If GetTypes or reading the lookup file throws, the outer catch returns the list
                // as it stands, which is empty at this point.
                Type[] assemblytype = assembly.GetTypes();

                // The lookup file in the application base directory maps integer-string keys to
                // JSON values that carry an AssemblyName; it is read again for every assembly
                // scanned.
                var jsonString = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                    "InlineFunctionLookup.json"));
                var jsonlookup = JsonConvert.DeserializeObject<Dictionary<string,object>>(jsonString);

                // A file whose JSON is the literal null gives no dictionary, so no category can be
                // matched and none is returned.
                if (jsonlookup == null)
                {
                    return methodInfos;
                }

                foreach (Type type in assemblytype)
                {
                    // Any exception while handling one type skips the rest of that type and moves
                    // on; a category item already added for it stays in the list.
                    try
                    {
                        string catName = string.Empty;
                        var isHidden = false;

                        var customCatAttribute = type.GetCustomAttribute<CategoryAttribute>();
                        if (customCatAttribute != null)
                        {
                            catName = customCatAttribute.Category;
                        }
                        if (type.GetCustomAttribute<ExcludeFromBeltaTiaAttribute>() != null)
                        {
                            isHidden = true;
                        }

                        if (catName != null && catName != string.Empty && !isHidden)
                        {

                            // The first type seen with a category not yet stored queues it with
                            // hash 0; adding it to dbDictionary stops a later type with the same
                            // category from queuing it again.
                            if (!dbDictionary.ContainsKey(catName))
                            {
                                int environmentId = general.ReturnEnvironmentId(hostEnvironment);
                                CategoryHash d = new CategoryHash{environmentId = environmentId,pluginId = (int)LookupTypes.InlineFunctions,categoryId = catName,hash = 0};
                                listOfHasedToAddToDB.Add(d);
                                dbDictionary.Add(catName, 0);

                            }
                            int? fnCheck = !inputDictionary.ContainsKey(catName) ? new int?() : new int?(inputDictionary[catName]);
                            newChecksum = new int?(dbDictionary[catName]);
                            fnJSONChecksum = fnCheck;
                            // Same test as for SavedFunctions: rebuild when the client lacks the
                            // category or holds a different hash. Example: client 2 and stored 2
                            // takes the else branch, and the client's copy is kept.
                            if (!(fnJSONChecksum.GetValueOrDefault() == newChecksum.GetValueOrDefault() & fnJSONChecksum.HasValue == newChecksum.HasValue) || !fnCheck.HasValue)
                            {
                                // The assembly's full display name, with version, culture and
                                // public key token, must equal an entry's AssemblyName exactly,
                                // case included.
                                var jsonObject = jsonlookup.FirstOrDefault(x =>
                                    SourceCode.Designer.Client.BeltaTiaManagementClient
                                        .ParseJSON(x.Value.ToString())
                                        .Value<string>("AssemblyName")
                                        .Equals(assembly.GetName().ToString()));
                                // When nothing matches, FirstOrDefault returns the default pair
                                // with a null key and value, which this comparison detects.
                                if (!jsonObject.Equals(default(KeyValuePair<string, object>)))
                                {
                                    // The lookup key must be an integer string; otherwise Parse
                                    // throws and the per-type catch drops this type.
                                    int assemblyId = Int32.Parse(jsonObject.Key);
                                    InlineFunctionItem currentType = new InlineFunctionItem { className = type.FullName, assemblyId = assemblyId };
                                    currentType.name = catName;
                                    currentType.title = catName;
                                    currentType.isCategory = true;
                                    currentType.isDraggable = false;
                                    currentType.checksum = newChecksum;
                                    currentType.items = new VariantListCollection<InlineFunctionItem>();
                                    
                                    InlineFunctionItem it = currentType;
                                    // The category is added before its functions are built; it is
                                    // the same object, so the functions added to it below still
                                    // show up in the returned list.
                                    methodInfos.Add(it);
                                    List<InlineFunctionItem> dll = new List<InlineFunctionItem>();

                                    foreach (MethodInfo method in type.GetMethods())
                                    {
                                        var isExcluded = false;
                                        if (method.GetCustomAttribute<ExcludeFromBeltaTiaAttribute>() != null)
                                        {
                                            isExcluded = true;
                                        }
                                        // GetMethods returns public methods; the static test
                                        // leaves out instance methods, including those inherited
                                        // from Object.
                                        if (method.IsPublic && method.IsStatic && !isExcluded)
                                        {

                                            // The title comes from a DisplayNameAttribute if
                                            // present, otherwise the method name; name always
                                            // keeps the actual method name.
                                            cat = GetName(method);

                                            InlineFunctionItem func = new InlineFunctionItem { className = type.FullName, assemblyId = assemblyId };
                                            func.name = method.Name;
                                            func.title = cat;
                                            func.type = WorkflowContextBrowserItemTypesConverter.FromDotNetType(method.ReturnType);
                                            func.methodReturnType = method.ReturnType.ToString();
                                            func.description = GetDescription(method);
                                            InlineFunctionItem i = func;
                                            i.parameters = new VariantListCollection<InlineParameter>();
                                            ParameterInfo[] methodInfo = method.GetParameters();
                                            foreach (ParameterInfo param in methodInfo)
                                            {
                                                paraMeter = GetName(param);
                                                InlineParameter parameter2 = new InlineParameter
                                                {
                                                    title = paraMeter,
                                                    type = WorkflowContextBrowserItemTypesConverter.FromDotNetType(param.ParameterType),
                                                    parameterType = param.ParameterType.ToString()
                                                };
                                                i.parameters.Add(parameter2);
                                            }
                                            // Parameterless functions carry null parameters, not
                                            // an empty collection.
                                            if (i.parameters.Count == 0)
                                            {
                                                i.parameters = null;
                                            }
                                            i.items = null;
                                            dll.Add(i);
                                        }
                                    }

                                    // Functions within a category are ordered by their display
                                    // title.
                                    it.items.AddRange(dll.OrderBy(f => f.title));
                                }
                                else if (inputDictionary.ContainsKey(catName))
                                {
                                    // With no lookup entry the category cannot be rebuilt, so the
                                    // client's copy is kept rather than removed even though its
                                    // hash differs.
                                    removedInputs.Add(catName);
                                }
                            }
                            else
                            {
                                // The hash is unchanged, so the client's copy is kept and nothing
                                // is added to the result.
                                removedInputs.Add(catName);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }

            return methodInfos;
        }

        /// <summary>
        /// Returns the int that GetHash yields for the name "InlineFunctions" in hostEnvironment.
        /// The scalar must be a boxed int: a null result or another type makes the cast throw, and
        /// any exception is rethrown to the caller.
        /// </summary>
        public int InlineFunction(string hostEnvironment)
        {
            CtxPluginGeneral general = new CtxPluginGeneral();
            int catHash = 0;
            string strHash = "InlineFunctions";
            try
            {
                using (Dac dataAccess = CreateDac())
                {
                    //This function gets the appropriate hash for each lookup item
                    catHash = (int)dataAccess.ExecuteScalar("[Designer].[GetHash]", new object[]
                    {
                    "Name",strHash,
                    "Env",hostEnvironment
                    });
                }
            }
            catch (Exception er)
            {
                throw er;
            }
            return catHash;
        }


        /// <summary>
        /// Retrieves the list of assemblies from the configuration\Functions directory.
        /// </summary>
        /// <returns></returns>
        static string[] GetAssemblies()
        {
            // Only the top level of the Functions folder is searched, and the folder path is
            // joined by plain concatenation, so a ConfigurationFolder of C:\Cfg returns the full
            // paths of the DLLs directly in C:\Cfg\Functions.
            var configurationFolder = string.Empty;

            try
            {
                configurationFolder = SourceCode.Configuration.ConfigurationManager.ConfigurationFolder;

                if (!string.IsNullOrEmpty(configurationFolder)
                    && Directory.Exists(configurationFolder + "\\Functions"))
                {
                    return Directory.GetFiles(configurationFolder + "\\Functions", "*.dll");
                }
                else
                {
                    return new string[0];
                }
            }
            catch (Exception ex)
            {
                // When the configuration is not yet initialized, the folder is read instead from
                // the appSettings key ConfigurationFolder; any other exception falls through to an
                // empty array.
                if (ex is ConfigurationNotInitializedException)
                {
                    configurationFolder = System.Configuration.ConfigurationManager.AppSettings["ConfigurationFolder"];

                    if (!string.IsNullOrEmpty(configurationFolder)
                        && Directory.Exists(configurationFolder + @"\Functions"))
                    {
                        return Directory.GetFiles(configurationFolder + @"\Functions", "*.dll");
                    }
                    else
                    {
                        return new string[0];
                    }
                }
            }
            return new string[0];
        }

        /// <summary>
        /// Get the Name attribute for the provided object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string GetName(object obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            object[] customAttributes = null;
            string ret = "No name";

            // Only MethodInfo and ParameterInfo are recognized; for any other object no attributes
            // are read and "No name" is returned. Attributes are read without inheritance, and the
            // first DisplayNameAttribute found wins.
            MethodInfo mi = obj as MethodInfo;
            if (mi != null)
            {
                customAttributes = mi.GetCustomAttributes(false);
                ret = mi.Name;
            }

            ParameterInfo pi = obj as ParameterInfo;
            if (pi != null)
            {
                customAttributes = pi.GetCustomAttributes(false);
                ret = pi.Name;
            }

            if (customAttributes != null)
            {
                foreach (object o in customAttributes)
                {
                    DisplayNameAttribute nameAttr = o as DisplayNameAttribute;
                    if (nameAttr != null)
                    {
                        return nameAttr.DisplayName;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Get the Description attribute for the provided object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string GetDescription(object obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            object[] customAttributes = null;
            // The "No description" default applies only to objects that are neither MethodInfo nor
            // ParameterInfo. A method or parameter without a DescriptionAttribute returns its own
            // name, so a method Round with no attribute gets the description Round.
            string ret = "No description";

            var mi = obj as MethodInfo;
            if (mi != null)
            {
                customAttributes = mi.GetCustomAttributes(false);
                ret = mi.Name;
            }

            var pi = obj as ParameterInfo;
            if (pi != null)
            {
                customAttributes = pi.GetCustomAttributes(false);
                ret = pi.Name;
            }

            if (customAttributes != null)
            {
                foreach (object o in customAttributes)
                {
                    DescriptionAttribute descriptionAttr = o as DescriptionAttribute;
                    if (descriptionAttr != null)
                    {
                        return descriptionAttr.Description;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Create a new DataAccessClass to handle connection to the database
        /// </summary>
        /// <returns>New Dac to a K2 Database</returns>
        private Dac CreateDac()
        {
            // Each call makes a new instance for the named connection "WebWorkflowDB"; every
            // caller here disposes it with a using block.
            return new Dac("WebWorkflowDB");
        }
    }
}
