/*
 * Runs SharePoint library operations for SmartObject broker calls. ExecuteObject picks a router by
 * the method's type, and the router picks a handler by the method's name. Each handler runs the
 * execution plan held by OperationContext through a new TransientPlanExecutor and casts the plan's
 * result to lists, content types, a Guid or a flag. Each builder creates a table whose columns
 * come from the executing method's return properties and fills its rows through the row
 * constructors. OperationContext must be set before ExecuteObject, and its Context is disposed at
 * the end of every call, whether the call succeeds or throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.Shared;
using SourceCode.SharePoint15.Client.Shared.RegionalSettings;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.SharePoint;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPLibrary
{
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System;
    /// <summary>
    /// Each instance serves one broker call: ExecuteObject reads OperationContext and then disposes
    /// OperationContext.Context, so an instance is not reused after that call.
    /// </summary>
    public class LibraryExecutableObject : IExecutableObject
    {
        #region Fields

        /// <summary>
        /// Context used only in CreateTableRowForFields, where its ClientContext.Url is the base
        /// for each list's absolute Url column; both constructors assign it.
        /// </summary>
        private Context _context;
        private const string AssemblyName = "SourceCode.SmartObjects.Services.SharePoint";
        private const string ClassName = @"SourceCode.SmartObjects.Services.SharePoint.SmoSPLibrary";

        #endregion

        #region Properties

        /// <summary>
        /// Represents object containing environment information such as whether the current call is being made during design or runtime
        /// </summary>
        public IOperationContext OperationContext { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Sets only _context and leaves OperationContext null, so ExecuteObject throws
        /// ArgumentException unless the OperationContext property is assigned before the call.
        /// </summary>
        public LibraryExecutableObject(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// _context takes whatever OperationContext.Context returns at construction, so both
        /// constructors end with _context set; this one also makes ExecuteObject usable without
        /// further setup.
        /// </summary>
        public LibraryExecutableObject(IOperationContext libraryExecutionContextInfo)
        {
            OperationContext = libraryExecutionContextInfo;
            _context = OperationContext.Context;
        }

        #endregion

        #region IExecutableObject

        /// <summary>
        /// Executes the execution plan.
        /// </summary>
        /// <returns>Returns the results of the operation.</returns>
        public DataTable ExecuteObject()
        {
            // Guard: every router, handler and builder reads OperationContext, and the finally
            // block disposes its Context, so nothing can run without it.
            if (OperationContext == null)
            {
                throw new ArgumentException(Resources.error_ExecutionContextNotInstantiated);
            }

            // Passed to Context.Dispose in the finally block; it becomes true only when the Delete
            // branch runs, and stays false on every other path, including when an exception is
            // thrown before the switch sets it.
            var isCreate = false;

            try
            {
                DataTable resultTable = null;

                // Method types not listed here fall through with resultTable still null, so the
                // caller receives null rather than an exception.
                switch (OperationContext.Method.Type)
                {
                    case MethodType.Create:
                        resultTable = CallCreateMethod();
                        break;
                    case MethodType.Read:
                        resultTable = CallReadMethod();
                        break;
                    case MethodType.Update:
                        resultTable = CallUpdateMethod();
                        break;
                    case MethodType.Delete:
                        // Set before CallDeleteMethod runs, so the Delete value still reaches
                        // Dispose if the delete handler throws.
                        isCreate = true;
                        CallDeleteMethod();
                        break;
                    case MethodType.List:
                        resultTable = CallListMethod();
                        break;
                    case MethodType.Execute:
                        // Returns directly instead of using resultTable; the finally block still
                        // disposes the context on this path.
                        return CallExecuteMethod();
                }

                return resultTable;
            }
            catch (Exception ex)
            {
                // Tags the exception with the broker method name under the "Broker Method" key so
                // callers can see which operation failed. Exception.Data.Add throws
                // ArgumentException if that key is already present, and that exception then
                // propagates instead of the original one.
                var brokerMethod = OperationContext.Method.Name;
                ex.Data.Add("Broker Method", brokerMethod);
                // A bare throw rethrows the same exception object with its original stack trace,
                // now carrying the added Data entry.
                throw;
            }
            finally
            {
                // Runs on success, on an early return and on an exception, so the context is
                // released once per ExecuteObject call.
                OperationContext.Context.Dispose(isCreate);
            }
        }

        #endregion

        #region Call Method Routers

        /// <summary>
        /// List-type router. Names are matched exactly and case-sensitively; any other name returns
        /// null. Both content-type names lead to handlers that differ only in which plan they run.
        /// </summary>
        private DataTable CallListMethod()
        {
            DataTable resultTable = null;

            switch (OperationContext.Method.Name)
            {
                case "GetLibraries":
                    resultTable = ExecuteGetLibrariesMethod();
                    break;
                case "GetLibrariesForPAndD":
                    resultTable = ExecuteGetLibrariesForPAndDMethod();
                    break;
                case "GetContentTypesByLibraryTitle":
                    resultTable = ExecuteGetContentTypesMethod();
                    break;
                case "GetContentTypesByLibraryId":
                    resultTable = ExecuteGetContentTypesByLibraryIdMethod();
                    break;
            }

            return resultTable;
        }

        /// <summary>
        /// Create-type router with a single name; any other name returns null.
        /// </summary>
        private DataTable CallCreateMethod()
        {
            DataTable resultTable = null;

            switch (OperationContext.Method.Name)
            {
                case "CreateLibrary":
                    resultTable = ExecuteCreateLibraryMethod();
                    break;
            }

            return resultTable;
        }

        /// <summary>
        /// Read-type router; each handler returns a table, and an unmatched name returns null.
        /// </summary>
        private DataTable CallReadMethod()
        {
            DataTable resultTable = null;

            switch (OperationContext.Method.Name)
            {
                case "GetLibraryByTitle":
                    resultTable = ExecuteGetLibraryByTitleMethod();
                    break;
                case "GetLibraryById":
                    resultTable = ExecuteGetLibraryByIdMethod();
                    break;
                case "IsLibrarySupported":
                    resultTable = ExecuteIsLibrarySupportedMethod();
                    break;
                case "CheckIfLibraryExistsByIdMethod":
                    resultTable = ExecuteCheckIfLibraryExistsByIdMethod();
                    break;
            }

            return resultTable;
        }

        /// <summary>
        /// Update-type router. The four permission handlers and AddContentTypes only run their
        /// plans and leave resultTable null, so only the two library-update names return data, and
        /// both share ExecuteUpdateLibraryMethod.
        /// </summary>
        private DataTable CallUpdateMethod()
        {
            DataTable resultTable = null;

            switch (OperationContext.Method.Name)
            {
                case "AddGroupOrUserPermissionToLibraryById":
                    ExecuteAddGroupOrUserPermissionToLibraryById();
                    break;
                case "RemoveGroupOrUserPermissionFromLibraryById":
                    ExecuteRemoveGroupOrUserPermissionOnLibraryById();
                    break;
                case "StopInheritingPermissionOnLibraryById":
                    ExecuteStopInheritingPermissionOnLibraryById();
                    break;
                case "DeleteUniquePermissionFromLibraryById":
                    ExecuteDeleteUniquePermissionOnLibraryById();
                    break;
                case "AddContentTypes":
                    ExecuteAddContentTypesToLibraryMethod();
                    break;
                case "UpdateLibrary":
                    resultTable = ExecuteUpdateLibraryMethod();
                    break;
                case "UpdateLibraryById":
                    resultTable = ExecuteUpdateLibraryMethod();
                    break;
            }

            return resultTable;
        }

        /// <summary>
        /// Delete-type router; both handlers only run their plans, and ExecuteObject returns null
        /// for every Delete call.
        /// </summary>
        private void CallDeleteMethod()
        {
            switch (OperationContext.Method.Name)
            {
                case "DeleteLibraryByTitle":
                    ExecuteDeleteLibraryMethod();
                    break;
                case "DeleteLibraryById":
                    ExecuteDeleteLibraryByIdMethod();
                    break;
            }
        }

        /// <summary>
        /// Execute-type router. RestoreLibrary returns null, while both recycle names return a
        /// one-row table holding the recycle-bin Guid.
        /// </summary>
        private DataTable CallExecuteMethod()
        {
            DataTable resultTable = null;

            switch (OperationContext.Method.Name)
            {
                case "RestoreLibrary":
                    ExecuteRestoreLibraryMethod();
                    break;
                case "RecycleLibraryById":
                    resultTable = ExecuteRecycleLibraryByIdMethod();
                    break;
                case "RecycleLibraryByTitle":
                    resultTable = ExecuteRecycleLibraryMethod();
                    break;
            }

            return resultTable;
        }

        #endregion

        #region Execute Methods

        /// <summary>
        /// Runs the plan, and if its value is a list sequence, builds rows in List mode, subject to
        /// the optional supported filter in BuildListsTable. Any other value yields an empty table
        /// with no columns.
        /// </summary>
        private DataTable ExecuteGetLibrariesMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var resultObject = planExecutor.ExecutePlan();

            IEnumerable<List> listColl = resultObject.Value as IEnumerable<List> ?? null;

            if (listColl != null)
            {
                return BuildListsTable(MethodType.List, listColl, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            }

            return new DataTable();
        }

        /// <summary>
        /// Unlike ExecuteGetLibrariesMethod, this passes the cast result straight to the builder
        /// without a null check, and it uses the compact row layout of
        /// BuildLibrariesForPAndDDataTable.
        /// </summary>
        private DataTable ExecuteGetLibrariesForPAndDMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var resultObject = planExecutor.ExecutePlan();

            IEnumerable<List> listColl = resultObject.Value as IEnumerable<List>;

            return BuildLibrariesForPAndDDataTable(OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties(), listColl);
        }

        /// <summary>
        /// A created list yields one row in Create mode. A plan value that is not a List yields an
        /// empty invariant-culture table with no columns.
        /// </summary>
        private DataTable ExecuteCreateLibraryMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var resultObject = planExecutor.ExecutePlan();

            var list = resultObject.Value as List;
            // Built before the check but returned only when the plan value is not a List.
            var emptyResultTable = new DataTable {Locale = CultureInfo.InvariantCulture};

            return list == null ? emptyResultTable : BuildListTable(MethodType.Create, list, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// A missing list (value not a List) still returns a table with the return-property columns
        /// and no rows, because BuildListTable handles null.
        /// </summary>
        private DataTable ExecuteGetLibraryByTitleMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var resultObject = planExecutor.ExecutePlan();

            var list = resultObject.Value as List;

            return BuildListTable(MethodType.Read, list, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Same flow as the by-title read; only the plan, and thus how the library is located,
        /// differs.
        /// </summary>
        private DataTable ExecuteGetLibraryByIdMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var resultObject = planExecutor.ExecutePlan();

            var list = resultObject.Value as List;

            return BuildListTable(MethodType.Read, list, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Only runs the plan for its side effect; the Update router returns null for this method.
        /// </summary>
        private void ExecuteAddContentTypesToLibraryMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            planExecutor.ExecutePlan();
        }

        /// <summary>
        /// The support check depends on the list and on the SharePoint version read from the
        /// current context, and the answer is returned as a single-row table.
        /// </summary>
        private DataTable ExecuteIsLibrarySupportedMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var resultObject = planExecutor.ExecutePlan();

            var val = resultObject.Value as List;
            var isListSupported = val.IsListSupported(RuntimeHelper.GetSharePointVersion(OperationContext.Context));

            return BuildIsLibrarySupportedTable(isListSupported, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Shared by UpdateLibrary and UpdateLibraryById; the updated list is written in Update
        /// mode, which skips the List/Read-only columns.
        /// </summary>
        private DataTable ExecuteUpdateLibraryMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var resultObject = planExecutor.ExecutePlan();

            var resultEntity = resultObject.Value as List;

            return BuildListTable(MethodType.Update, resultEntity, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Runs the plan only; CallDeleteMethod returns nothing and ExecuteObject returns null.
        /// </summary>
        private void ExecuteDeleteLibraryMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            planExecutor.ExecutePlan();
        }

        private void ExecuteDeleteLibraryByIdMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            planExecutor.ExecutePlan();
        }

        /// <summary>
        /// Expects the plan's value to be the recycle-bin Guid; the cast unboxes it, so any other
        /// value type throws InvalidCastException.
        /// </summary>
        private DataTable ExecuteRecycleLibraryMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var resultObject = planExecutor.ExecutePlan();

            Guid recycleId = (Guid)resultObject.Value;

            return BuildRecycledLibraryTable(recycleId, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Same flow as ExecuteRecycleLibraryMethod; only the plan that selects the library
        /// differs.
        /// </summary>
        private DataTable ExecuteRecycleLibraryByIdMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var resultObject = planExecutor.ExecutePlan();

            Guid recycleId = (Guid)resultObject.Value;

            return BuildRecycledLibraryTable(recycleId, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Runs the plan only; the Execute router returns null for RestoreLibrary.
        /// </summary>
        private void ExecuteRestoreLibraryMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            planExecutor.ExecutePlan();
        }

        /// <summary>
        /// When the plan data's IncludeUnsupportedContentTypes flag is set, every content type is
        /// written. Otherwise the sequence is materialised with ToList and filtered against the
        /// SharePoint version before rows are built.
        /// </summary>
        private DataTable ExecuteGetContentTypesMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var resultObject = planExecutor.ExecutePlan();

            var contentTypeCol = resultObject.Value as IEnumerable<ContentType>;

            if (OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData.IncludeUnsupportedContentTypes)
            {
                return BuildContentTypesTable(contentTypeCol, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            }

            return BuildContentTypesTable(contentTypeCol.ToList().FilterContentTypesByConfiguredProperties(RuntimeHelper.GetSharePointVersion(OperationContext.Context)), OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Same flow as ExecuteGetContentTypesMethod; only the plan that locates the library
        /// differs.
        /// </summary>
        private DataTable ExecuteGetContentTypesByLibraryIdMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var resultObject = planExecutor.ExecutePlan();

            var contentTypeCol = resultObject.Value as IEnumerable<ContentType>;

            if (OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData.IncludeUnsupportedContentTypes)
            {
                return BuildContentTypesTable(contentTypeCol, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            }

            return BuildContentTypesTable(contentTypeCol.ToList().FilterContentTypesByConfiguredProperties(RuntimeHelper.GetSharePointVersion(OperationContext.Context)), OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Builds its own table instead of using the return properties. A ListExists column added
        /// by name only has string type, so a plan value of true is stored as "True".
        /// </summary>
        private DataTable ExecuteCheckIfLibraryExistsByIdMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var resultObject = planExecutor.ExecutePlan();

            using (var dt = new DataTable("ResultTable"))
            {
                dt.Locale = CultureInfo.InvariantCulture;
                dt.Columns.Add(PropertyDefinitions.ListExists.Name);
                var dr = dt.NewRow();
                dr[PropertyDefinitions.ListExists.Name] = resultObject.Value;
                dt.Rows.Add(dr);

                return dt;
            }
        }


        /// <summary>
        /// Runs the plan only; the Update router returns null for this method.
        /// </summary>
        private void ExecuteAddGroupOrUserPermissionToLibraryById()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            planExecutor.ExecutePlan();
        }

        /// <summary>
        /// Runs the plan only; the Update router returns null for this method.
        /// </summary>
        private void ExecuteRemoveGroupOrUserPermissionOnLibraryById()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            planExecutor.ExecutePlan();
        }

        /// <summary>
        /// Runs the plan only; the Update router returns null for this method.
        /// </summary>
        private void ExecuteStopInheritingPermissionOnLibraryById()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            planExecutor.ExecutePlan();
        }

        /// <summary>
        /// Runs the plan only; the Update router returns null for this method.
        /// </summary>
        private void ExecuteDeleteUniquePermissionOnLibraryById()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            planExecutor.ExecutePlan();
        }

        #endregion

        #region DataTable Builders

        /// <summary>
        /// Writes one List-mode row per list, optionally filtered by the IsListSupported input. An
        /// empty or unparsable input keeps every list. For example, "false" keeps only lists whose
        /// support check returns false for the current SharePoint version.
        /// </summary>
        private DataTable BuildListsTable(MethodType type, IEnumerable<List> listColl, IList<Property> returns)
        {
            var dt = RuntimeHelper.InstantiateResultTable(returns);

            // Defaults to an empty string when the input is not supplied, which disables the
            // filter.
            var listSupportedString = OperationContext.Method.GetPropertyValue(PropertyDefinitions.IsListSupported, "");

            foreach (var list in listColl)
            {
                var isListMatch = true;
                bool isListSupported;

                // Parsed again for each list; the result does not change between iterations, but
                // only lists where the filter applies pay for the support check.
                if (!string.IsNullOrEmpty(listSupportedString) && bool.TryParse(listSupportedString, out isListSupported))
                {
                    isListMatch = isListSupported == list.IsListSupported(RuntimeHelper.GetSharePointVersion(OperationContext.Context));
                }

                if (isListMatch)
                {
                    CreateTableRowForFields(dt, type, list);
                }
            }

            return dt;
        }

        /// <summary>
        /// A null list produces the return-property columns with no rows, so callers get a
        /// correctly shaped empty result.
        /// </summary>
        private DataTable BuildListTable(MethodType type, List list, IList<Property> returns)
        {
            using (var dt = RuntimeHelper.InstantiateResultTable(returns))
            {
                dt.Locale = CultureInfo.InvariantCulture;
                if (list == null)
                {
                    return dt;
                }
                CreateTableRowForFields(dt, type, list);
                return dt;
            }
        }


        /// <summary>
        /// Always one row holding the recycle-bin Guid.
        /// </summary>
        private DataTable BuildRecycledLibraryTable(Guid id, IList<Property> returns)
        {
            var dt = RuntimeHelper.InstantiateResultTable(returns);

            CreateTableRowForRecycleFields(dt, id);

            return dt;
        }

        /// <summary>
        /// Always one row; the table from the return properties must contain an IsListSupported
        /// column, or the indexer throws.
        /// </summary>
        private DataTable BuildIsLibrarySupportedTable(bool isSupported, IList<Property> returns)
        {
            var dt = RuntimeHelper.InstantiateResultTable(returns);
            var dr = dt.NewRow();
            dr[PropertyDefinitions.IsListSupported.Name] = isSupported;
            dt.Rows.Add(dr);

            return dt;
        }

        /// <summary>
        /// A null collection gives a shaped table with no rows; otherwise it writes one row per
        /// content type, in sequence order.
        /// </summary>
        private DataTable BuildContentTypesTable(IEnumerable<ContentType> contentTypeCol, IList<Property> returns)
        {
            using (var dt = RuntimeHelper.InstantiateResultTable(returns))
            {
                dt.Locale = CultureInfo.InvariantCulture;
                if (contentTypeCol == null)
                {
                    return dt;
                }
                foreach (var contentType in contentTypeCol)
                {
                    CreateTableRowForContentTypeFields(dt, contentType);
                }
                return dt;
            }
        }

        /// <summary>
        /// Compact library rows: null entries are skipped and each remaining list gets id, names,
        /// template, URL, entity type, default content type and template id.
        /// </summary>
        private DataTable BuildLibrariesForPAndDDataTable(IList<Property> returns, IEnumerable<List> libraries)
        {
            using (var dt = RuntimeHelper.InstantiateResultTable(returns))
            {
                dt.Locale = CultureInfo.InvariantCulture;
                foreach (var list in libraries.Where(l => l != null))
                {
                    var dr = dt.NewRow();
                    dr[PropertyDefinitions.Id.Name] = list.Id.ToString();
                    dr[PropertyDefinitions.Title.Name] = list.Title;
                    dr[PropertyDefinitions.Name.Name] = list.RootFolder.Name;

                    // Both template collections come from the plan data and are read again for
                    // each library, so every row is resolved against the same sets.
                    ListTemplateCollection customListTemplateCollection = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData.CustomListTemplates;
                    ListTemplateCollection sharePointListTemplateCollection = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData.SharePointListTemplates;

                    string listTemplateName = null;
                    var listTemplateFound = false;

                    // SharePoint templates are searched first; the flag lets the custom templates
                    // be checked only when no built-in template has a matching kind.
                    foreach (ListTemplate template in sharePointListTemplateCollection)
                    {
                        if (template.ListTemplateTypeKind == list.BaseTemplate)
                        {
                            listTemplateName = template.Name;
                            listTemplateFound = true;
                            break;
                        }
                    }

                    if (!listTemplateFound)
                    {
                        foreach (ListTemplate template in customListTemplateCollection)
                        {
                            if (template.ListTemplateTypeKind == list.BaseTemplate)
                            {
                                listTemplateName = template.Name;
                                break;
                            }
                        }
                    }

                    // A library whose BaseTemplate matches no template in either collection is
                    // reported as "Document Library".
                    dr[PropertyDefinitions.ListTemplate.Name] = listTemplateName ?? "Document Library";
                    dr[PropertyDefinitions.RelativeUrl.Name] = list.RootFolder.ServerRelativeUrl.UnEscapeUrl();
                    dr[PropertyDefinitions.EntityTypeName.Name] = list.EntityTypeName;
                    // Takes the first entry of the root folder's content type order as the
                    // default, so the order must contain at least one entry or the index throws.
                    dr[PropertyDefinitions.DefaultContentTypeId.Name] = list.RootFolder.ContentTypeOrder[0].StringValue;
                    dr[PropertyDefinitions.ContentTypesEnabled.Name] = list.ContentTypesEnabled;
                    dr[PropertyDefinitions.ListTemplateId.Name] = list.BaseTemplate;


                    dt.Rows.Add(dr);
                }
                return dt;
            }
        }

        #endregion

        #region Data Row Constructors

        /// <summary>
        /// Populates a DataTable with List fields.
        /// </summary>
        /// <param name="dt">DataTable to populate.</param>        
        /// <param name="type">The list MethodType.></param>
        /// <param name="list">List containing the fields.</param>
        private void CreateTableRowForFields(DataTable dt, MethodType type, List list)
        {
            // The identity columns and the default content type id, taken from the first
            // root-folder content type entry, are written for every method type.
            var dr = dt.NewRow();
            dr[PropertyDefinitions.Id.Name] = list.Id.ToString();
            dr[PropertyDefinitions.Title.Name] = list.Title;
            dr[PropertyDefinitions.Name.Name] = list.RootFolder.Name;
            dr[PropertyDefinitions.DefaultContentTypeId.Name] = list.RootFolder.ContentTypeOrder[0].StringValue;

            // All shown callers pass List, Read, Create or Update, so this block runs for every
            // row they build; it adds the URL, template and base-type columns.
            if (type == MethodType.List ||
                 type == MethodType.Read ||
                 type == MethodType.Create ||
                 type == MethodType.Update)
            {
                var relativeUrl = list.ParentWebUrl.GetFormattedRelativeUrl(true, false);
                dr[PropertyDefinitions.SubSiteRelativeUrl.Name] = relativeUrl.UnEscapeUrl();
                dr[PropertyDefinitions.Description.Name] = list.Description;
                dr[PropertyDefinitions.ListTemplateId.Name] = list.BaseTemplate;
                dr[PropertyDefinitions.BaseType.Name] = list.BaseType;
                // BaseType is written once as the enum value and once as its integer, so consumers
                // can use either form.
                dr[PropertyDefinitions.ListBaseTypeId.Name] = (int)list.BaseType;

                ListTemplateCollection customListTemplateCollection = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData.CustomListTemplates;
                ListTemplateCollection sharePointListTemplateCollection = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData.SharePointListTemplates;

                string listTemplateName = null;
                var listTemplateFound = false;
                // Same lookup as in BuildLibrariesForPAndDDataTable: built-in templates first,
                // then custom ones; the first template whose kind matches BaseTemplate wins.
                foreach (ListTemplate template in sharePointListTemplateCollection)
                {
                    if (template.ListTemplateTypeKind == list.BaseTemplate)
                    {
                        listTemplateName = template.Name;
                        listTemplateFound = true;
                        break;
                    }
                }
                if (!listTemplateFound)
                {
                    foreach (ListTemplate template in customListTemplateCollection)
                    {
                        if (template.ListTemplateTypeKind == list.BaseTemplate)
                        {
                            listTemplateName = template.Name;
                            break;
                        }
                    }
                }
                if (listTemplateName != null)
                {
                    dr[PropertyDefinitions.ListTemplate.Name] = listTemplateName;
                }
                else
                {
                    // The fallback name here is "Custom List", while the compact library table
                    // falls back to "Document Library".
                    dr[PropertyDefinitions.ListTemplate.Name] = "Custom List";
                }
            }

            dr[PropertyDefinitions.EntityTypeName.Name] = list.EntityTypeName;
            // The absolute URL joins the client context's site URL with the root folder's
            // server-relative URL.
            dr[PropertyDefinitions.Url.Name] = ConfigHelper.CombineUrlWithRelativeUrl(_context.ClientContext.Url, list.RootFolder.ServerRelativeUrl, true, true);
            dr[PropertyDefinitions.RelativeUrl.Name] = list.RootFolder.ServerRelativeUrl.UnEscapeUrl();

            // Settings, flags and dates are added only for List and Read, so Create and Update
            // rows leave these columns unset.
            if (type == MethodType.List ||
                 type == MethodType.Read)
            {
                dr[PropertyDefinitions.AllowContentTypes.Name] = list.AllowContentTypes;
                dr[PropertyDefinitions.ContentTypesEnabled.Name] = list.ContentTypesEnabled;
                // Each date property of the list is passed through the same conversion with the
                // SharePoint time zone id from the regional settings.
                dr[PropertyDefinitions.Created.Name] = DateTimeFunctions.ConvertFromSharePointDateTime(list.Created, SharePointRegionalSettings.SharePointTimeZoneInfo.SharePointTimeZoneId);
                dr[PropertyDefinitions.DefaultContentApprovalWorkflowId.Name] = list.DefaultContentApprovalWorkflowId;
                dr[PropertyDefinitions.DefaultDisplayFormUrl.Name] = list.DefaultDisplayFormUrl.UnEscapeUrl();
                dr[PropertyDefinitions.DefaultEditFormUrl.Name] = list.DefaultEditFormUrl.UnEscapeUrl();
                dr[PropertyDefinitions.DefaultNewFormUrl.Name] = list.DefaultNewFormUrl.UnEscapeUrl();
                dr[PropertyDefinitions.DocumentTemplateUrl.Name] = list.DocumentTemplateUrl.UnEscapeUrl();
                dr[PropertyDefinitions.DraftVersionVisibility.Name] = list.DraftVersionVisibility;
                dr[PropertyDefinitions.FolderCreationEnabled.Name] = list.EnableFolderCreation;
                dr[PropertyDefinitions.MinorVersionsEnabled.Name] = list.EnableMinorVersions;
                dr[PropertyDefinitions.ModerationEnabled.Name] = list.EnableModeration;
                dr[PropertyDefinitions.VersioningEnabled.Name] = list.EnableVersioning;
                dr[PropertyDefinitions.ForceCheckout.Name] = list.ForceCheckout;
                dr[PropertyDefinitions.HasExternalDataSource.Name] = list.HasExternalDataSource;
                dr[PropertyDefinitions.Hidden.Name] = list.Hidden;
                dr[PropertyDefinitions.IsApplicationList.Name] = list.IsApplicationList;
                dr[PropertyDefinitions.IsCatalog.Name] = list.IsCatalog;
                dr[PropertyDefinitions.LastItemDeletedDate.Name] = DateTimeFunctions.ConvertFromSharePointDateTime(list.LastItemDeletedDate, SharePointRegionalSettings.SharePointTimeZoneInfo.SharePointTimeZoneId);
                dr[PropertyDefinitions.LastItemModifiedDate.Name] = DateTimeFunctions.ConvertFromSharePointDateTime(list.LastItemModifiedDate, SharePointRegionalSettings.SharePointTimeZoneInfo.SharePointTimeZoneId);
                dr[PropertyDefinitions.MultipleDataList.Name] = list.MultipleDataList;
                dr[PropertyDefinitions.NoCrawlEnabled.Name] = list.NoCrawl;
                dr[PropertyDefinitions.OnQuickLaunch.Name] = list.OnQuickLaunch;
                dr[PropertyDefinitions.ParentWebUrl.Name] = list.ParentWebUrl.UnEscapeUrl();
                dr[PropertyDefinitions.TemplateFeatureId.Name] = list.TemplateFeatureId;
                // The support check runs only when the executing method asks for IsListSupported
                // among its return properties.
                if (OperationContext.Method.ReturnProperties.Contains(PropertyDefinitions.IsListSupported.Name))
                {
                    dr[PropertyDefinitions.IsListSupported.Name] = list.IsListSupported(RuntimeHelper.GetSharePointVersion(OperationContext.Context));
                }
            }

            // Read-only extras: fields, views and workflow associations are flattened to
            // semicolon-separated strings, together with the item count and schema XML.
            if (type == MethodType.Read)
            {
                dr[PropertyDefinitions.Fields.Name] = GetFieldCollectionAsString(list.Fields);
                dr[PropertyDefinitions.ItemCount.Name] = list.ItemCount;
                dr[PropertyDefinitions.RootFolderName.Name] = list.RootFolder.Name;
                dr[PropertyDefinitions.Views.Name] = GetViewCollectionAsString(list.Views);
                dr[PropertyDefinitions.SchemaXml.Name] = list.SchemaXml;
                dr[PropertyDefinitions.WorkflowAssociationIds.Name] = GetWfAssociationCollectionAsString(list.WorkflowAssociations);
            }


            dt.Rows.Add(dr);
        }

        /// <summary>
        /// Writes a single row holding only the recycle-bin Guid.
        /// </summary>
        private void CreateTableRowForRecycleFields(DataTable dt, Guid id)
        {
            var dr = dt.NewRow();
            dr[PropertyDefinitions.LibraryRecycleBinGuid.Name] = id;
            dt.Rows.Add(dr);
        }

        /// <summary>
        /// One row per content type; the Id column holds the id's string value.
        /// </summary>
        private void CreateTableRowForContentTypeFields(DataTable dt, ContentType contentType)
        {
            var dr = dt.NewRow();

            dr[PropertyDefinitions.ContentTypeName.Name] = contentType.Name;
            dr[PropertyDefinitions.Description.Name] = contentType.Description;
            dr[PropertyDefinitions.ContentTypeGroup.Name] = contentType.Group;

            dr[PropertyDefinitions.Hidden.Name] = contentType.Hidden;
            dr[PropertyDefinitions.ReadOnly.Name] = contentType.ReadOnly;
            dr[PropertyDefinitions.ContentTypeId.Name] = contentType.Id.StringValue;
            dt.Rows.Add(dr);
        }


        #endregion

        #region Helpers

        /// <summary>
        /// Joins the field titles with semicolons and removes the trailing separator. For example,
        /// fields titled Title and Modified give "Title;Modified"; an empty collection gives "".
        /// </summary>
        private static string GetFieldCollectionAsString(FieldCollection fields)
        {
            var titleList = new StringBuilder(@"");

            foreach (var fld in fields)
            {
                titleList.Append(fld.Title);
                titleList.Append(@";");
            }

            // Trims only the separator appended last; a single field with an empty title gives
            // ";", which becomes "".
            if (titleList.Length > 0)
            {
                titleList.Remove(titleList.Length - 1, 1);
            }

            return titleList.ToString();
        }

        /// <summary>
        /// Same joining rule as the fields string, applied to view titles.
        /// </summary>
        private static string GetViewCollectionAsString(ViewCollection views)
        {
            var viewList = new StringBuilder(@"");

            foreach (var view in views)
            {
                viewList.Append(view.Title);
                viewList.Append(@";");
            }

            if (viewList.Length > 0)
            {
                viewList.Remove(viewList.Length - 1, 1);
            }

            return viewList.ToString();
        }

        /// <summary>
        /// Joins the association Ids with semicolons, using their default string form; with no
        /// associations the result is "".
        /// </summary>
        private static string GetWfAssociationCollectionAsString(Microsoft.SharePoint.Client.Workflow.WorkflowAssociationCollection workflowAssociations)
        {
            var wfIdList = new StringBuilder(@"");

            foreach (var wf in workflowAssociations)
            {
                wfIdList.Append(wf.Id);
                wfIdList.Append(@";");
            }

            if (wfIdList.Length > 0)
            {
                wfIdList.Remove(wfIdList.Length - 1, 1);
            }

            return wfIdList.ToString();
        }

        #endregion
    }
}
