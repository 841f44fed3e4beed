/*
 * Runs one SharePoint list operation for a SmartObject broker call and returns its result as a
 * DataTable. ExecuteObject switches on the method type, then a CallXXX method switches on the
 * method name, and each ExecuteXXX method runs the operation context's execution plan through a
 * TransientPlanExecutor and casts the plan's final value to the type it expects. BuildXXX and
 * CreateTableRowXXX methods turn that value into rows whose columns come from the executing
 * method's return properties. A separate internal path builds an OData query from caller-named
 * properties and returns the raw JSON response in a single cell. ExecuteObject disposes the
 * context after every call and passes a flag that only deletes set. Compiler warning CS0618, for
 * use of obsolete members, is silenced across the whole file.
 */
#pragma warning disable CS0618
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.Shared;
using SourceCode.SharePoint15.Client.Shared.REST;
using SourceCode.SharePoint15.Client.Shared.RegionalSettings;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.SharePoint;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Batch;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.SharePoint;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.SharePoint.Object;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.View;
using Microsoft.SharePoint.Client;
using System.Text;
using Newtonsoft.Json;
using Microsoft.SharePoint.Client.Workflow;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPList
{
    /// <summary>
    /// Implements IExecutableObject. ExecuteObject and the internal
    /// ExecuteGetListWithSpecifiedProperties(inputs, returns) are the only non-private methods, and
    /// every other method is a private helper reached from one of these two.
    /// </summary>
    public class ListExecutableObject : IExecutableObject 
    {
        /// <summary>
        /// Connection settings used directly by this class: the REST path reads the site URL,
        /// timeout and OAuth token from it, and list rows read ClientContext.Url from it. With the
        /// IOperationContext constructor it is the same object as OperationContext.Context, which
        /// ExecuteObject disposes.
        /// </summary>
        private Context _context;

        #region Constructor

        /// <summary>
        /// Supplies the method being executed (its type, name and return properties), the execution
        /// plan and the service assembly. ExecuteObject throws ArgumentException when it is null,
        /// so an instance built with the Context-only constructor must have it assigned before
        /// ExecuteObject runs.
        /// </summary>
        public IOperationContext OperationContext { get; set; }

        /// <summary>
        /// Sets only the connection context and leaves OperationContext null. The internal REST
        /// path reads nothing but _context, so it works without an operation context, but
        /// ExecuteObject does not.
        /// </summary>
        public ListExecutableObject(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// Takes the connection context from the operation context, so _context and
        /// OperationContext.Context point to the same object unless the property is reassigned
        /// later.
        /// </summary>
        public ListExecutableObject(IOperationContext listOperationContext)
        {
            OperationContext = listOperationContext;
            _context = OperationContext.Context;
        }

        #endregion
        /// <summary>
        /// Executes the SmartObject Service broker method
        /// </summary>
        /// <returns>A data table containing the results of the method execution</returns>
        public DataTable ExecuteObject()
        {
            // The check runs before the try block, so a missing operation context throws before
            // the finally block's Dispose call, which itself dereferences OperationContext.
            if (OperationContext == null)
                throw new ArgumentException(Resources.error_ExecutionContextNotInstantiated);

            // Passed to Context.Dispose in the finally block. Only the Delete branch sets it to
            // true, so every other method type disposes with false.
            var disposeContext = false;

            try
            {
                // Each case returns from inside the try, so the finally block still runs after the
                // CallXXX method has built its table.
                switch (OperationContext.Method.Type)
                {
                    case MethodType.Create:
                        return CallCreateMethod();

                    case MethodType.Read:
                        return CallReadMethod();

                    case MethodType.Update:
                        return CallUpdateMethod();

                    case MethodType.Delete:
                        // Set before the call, so the flag is already true if CallDeleteMethod
                        // throws.
                        disposeContext = true;
                        return CallDeleteMethod();

                    case MethodType.List:
                        return CallListMethod();

                    case MethodType.Execute:
                        return CallExecuteMethod();
                }
            }
            catch (Exception e)
            {
                // Adds the broker method name to the exception's Data under the key 'Broker
                // Method', then rethrows with a bare throw so the original stack trace is kept.
                var name = OperationContext.Method.Name;
                e.Data.Add("Broker Method", name);
                throw;
            }
            finally
            {
                // Runs on success, on exception and on the fall-through below alike.
                OperationContext.Context.Dispose(disposeContext);
            }

            // Reached only when Method.Type matches none of the six cases above.
            return null;
        }

        #region Leveraging the SharePoint 2013 REST API

        /// <summary>
        /// Reads three values from the inputs: the id-or-title selector, the selector's value and a
        /// delimited list of property names. Only the selector is checked here. The value passes
        /// through unchecked, and on the Id path a value that cannot be parsed fails later in the
        /// Guid constructor.
        /// </summary>
        internal DataTable ExecuteGetListWithSpecifiedProperties(IList<Property> inputs, IList<Property> returns)
        {
            var argIdOrTitleProperty = inputs.GetPropertyStringValue(PropertyDefinitions.SpecifiedPropertiesByIdOrTitle.Name);
            var argIdOrTitlePropertyValue = inputs.GetPropertyStringValue(PropertyDefinitions.SpecifiedPropertiesByIdOrTitleValue.Name);
            if (string.IsNullOrEmpty(argIdOrTitleProperty))
            {
                // Thrown for a null or empty selector. The parameter name given is the whole
                // inputs list rather than the specific property.
                throw new ArgumentNullException("inputs");
            }
            // RuntimeHelper splits the SpecifiedProperties string into field names, which become
            // the select and expand query options.
            var selectFields = RuntimeHelper.GetDelimitedSharePointObjectProperties(inputs.GetPropertyStringValue(PropertyDefinitions.SpecifiedProperties.Name));
            return ExecuteGetListPropertiesREST(argIdOrTitleProperty, argIdOrTitlePropertyValue, returns, selectFields);
        }

        /// <summary>
        /// Builds the OData URL in three parts: first the list base query chosen by the selector,
        /// then a select option listing the fields, then an expand option for every navigation
        /// property used in a path. The response string is returned without parsing.
        /// </summary>
        private DataTable ExecuteGetListPropertiesREST(string idOrTitleProperty, string idOrTitlePropertyValue, IList<Property> returns, string[] selectFields)
        {
            var queryURL = new StringBuilder();
            var odataOperations = new ODataOperations(_context.ServiceTimeOut, _context.SiteUrl);

            // Selector matching ignores case, so 'title', 'TITLE' and 'Title' all choose the title
            // lookup. Any selector other than Title or Id throws ArgumentException.
            if (idOrTitleProperty.Equals("Title", StringComparison.OrdinalIgnoreCase))
            {
                // The title lookup passes the raw title string, while the Id lookup below parses
                // the value into a Guid first.
                queryURL.Append(odataOperations.PrepareListBaseQuery(_context.SiteUrl, idOrTitlePropertyValue));
            }
            else if (idOrTitleProperty.Equals("Id", StringComparison.OrdinalIgnoreCase))
            {
                // new Guid throws FormatException for a string that is not a GUID and
                // ArgumentNullException for null, so a bad id fails before any request is sent.
                var argId = new Guid(idOrTitlePropertyValue);
                queryURL.Append(odataOperations.PrepareListBaseQuery(_context.SiteUrl, argId));
            }
            else
            {
                throw new ArgumentException(Resources.error_SpecifiedInputPropertiesIdOrTitleInvalid);
            }

            // With no requested fields the URL is only the base list query, and neither option is
            // appended.
            if (selectFields != null && selectFields.Length > 0)
            {
                // The select option is appended as the first query-string parameter and the expand
                // option with an ampersand prefix, so the expand part is built to follow the
                // select part.
                queryURL.Append(odataOperations.AddSelectQueryOption(selectFields, QueryStringParameterType.FirstQueryStringParameter));

                // Collects the distinct first segments of slash paths. For example, fields Title,
                // Author/Title, Author/Email and Editor/Id give the set {Author, Editor}, so each
                // navigation property is expanded once.
                var argCollectionOfFieldNamesForExpansionSet = new HashSet<string>();
                foreach (var fieldName in selectFields)
                {
                    if (fieldName.Contains("/"))
                    {
                        // Only the first segment counts, so 'Author/Manager/Title' still adds just
                        // Author.
                        var nonSimpleTypeFieldName = fieldName.Split('/')[0];
                        if (!argCollectionOfFieldNamesForExpansionSet.Contains(nonSimpleTypeFieldName))
                        {
                            argCollectionOfFieldNamesForExpansionSet.Add(nonSimpleTypeFieldName);
                        }
                    }
                }

                // Called whenever any fields were requested. If none of them contains a slash, an
                // empty array is passed.
                queryURL.Append(odataOperations.AddExpandQueryOption(argCollectionOfFieldNamesForExpansionSet.ToArray(), QueryStringParameterType.AmpersandPrefix));
            }

            // Sends a GET request with the context's OAuth token and keeps the body as a string.
            var resultString = odataOperations.ExecuteRESTSingleResultQueryWithoutParsing(queryURL.ToString(), HTTPMethodType.GET, _context.OAuthToken);
            return BuildListJSONResultDataTable(returns, resultString);
        }

        /// <summary>
        /// The generic function to build the result table based on the defined static method result schema.
        /// </summary>
        /// <param name="returns">Contract return properties</param>
        /// <param name="resultString">The valid JSON string</param>
        private DataTable BuildListJSONResultDataTable(IList<Property> returns, string resultString)
        {
            // Columns come from the contract return properties and must include
            // SpecifiedReturnProperties, because the row indexer below throws ArgumentException
            // for a missing column.
            using (DataTable resultTable = RuntimeHelper.InstantiateResultTable(returns))
            {
                // The invariant locale makes sorting and comparison in the table independent of
                // the server's culture.
                resultTable.Locale = CultureInfo.InvariantCulture;
                var toAdd = resultTable.NewRow();
                // The whole JSON payload is stored as a single string value in the one row the
                // table gets.
                toAdd[PropertyDefinitions.SpecifiedReturnProperties.Name] = resultString;
                resultTable.Rows.Add(toAdd);
                return resultTable;
            }
        }
        #endregion

        #region CallXXXMethod Methods

        /// <summary>
        /// Executes an SharePoint Method if called method Type is 'List'
        /// </summary>
        /// <returns>The result of the executed method in a data table</returns>
        private DataTable CallListMethod()
        {
            // Stays null when the method name matches no case, and ExecuteObject then returns
            // null.
            DataTable returnValue = null;

            switch (OperationContext.Method.Name)
            {
                // A switch on a string compares ordinally and is case-sensitive, so 'getlists'
                // matches nothing, the plan is not run and the result is null.
                case "GetLists":
                    returnValue = ExecuteGetListsMethod();
                    break;
                case "GetListsForPAndD":
                    returnValue = ExecuteGetListsForPAndDMethod();
                    break;
                case "GetContentTypesByListTitle":
                    returnValue = ExecuteGetContentTypesMethod();
                    break;
                case "GetContentTypesByListId":
                    returnValue = ExecuteGetContentTypesByListIdMethod();
                    break;
                case "GetListFieldsById":
                    returnValue = ExecuteGetListFieldsById();
                    break;
                case "GetListItemFieldValuesById":
                    returnValue = ExecuteGetListItemFieldValuesByIdMethod();
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Executes an SharePoint Method if called method Type is 'Create'
        /// </summary>
        /// <returns>The result of the executed method in a data table</returns>
        private DataTable CallCreateMethod()
        {
            // Only CreateList is handled. Any other name returns null without running the plan.
            switch (OperationContext.Method.Name)
            {
                case "CreateList":
                    return ExecuteCreateListMethod();

                default:
                    return null;
            }
        }

        /// <summary>
        /// Executes an SharePoint Method if called method Type is 'Read'
        /// </summary>
        /// <returns>The result of the executed method in a data table</returns>
        private DataTable CallReadMethod()
        {
            // Each case returns straight from its ExecuteXXX method. An unrecognised name returns
            // null and the plan is not executed.
            switch (OperationContext.Method.Name)
            {
                case "GetListByTitle":
                    return ExecuteGetListByTitleMethod();

                case "GetListById":
                    return ExecuteGetListByIdMethod();

                case "GetListByName":
                    return ExecuteGetListByNameMethod();

                case "GetListForPAndD":
                    return ExecuteGetListForPAndD();

                case "GetListWithSpecifiedProperties":
                    return ExecuteGetListWithSpecifiedProperties();

                case "IsListSupported":
                    return ExecuteIsListSupportedMethod();

                // The GetListFieldById name maps to ExecuteGetListFieldMethod, which returns a
                // field list rather than a single field.
                case "GetListFieldById":
                    return ExecuteGetListFieldMethod();

                case "GetListFieldByInternalName":
                    return ExecuteGetListFieldsByInternalName();

                // The case label includes the 'Method' suffix, so the SmartObject method name must
                // match it exactly.
                case "CheckIfListExistsByIdMethod":
                    return ExecuteCheckIfListExistsByIdMethod();

                default:
                    return null;
            }
        }

        /// <summary>
        /// Executes an SharePoint Method if called method Type is 'Update'
        /// </summary>
        /// <returns>The result of the executed method in a data table</returns>
        private DataTable CallUpdateMethod()
        {
            // The permission and content type operations produce no table, so only the two
            // UpdateList names set this. Every other case leaves it null.
            DataTable returnValue = null;

            switch (OperationContext.Method.Name)
            {
                // The same code runs for all four permission methods, so whatever differs between
                // them lies in the execution plan. The plan's result is discarded.
                case "RemoveUserOrGroupPermissionFromListById":
                case "DeleteUniquePermissionsFromListById":
                case "StopInheritingPermissionsOnListById":
                case "AddUserOrGroupPermissionToListById":
                    ExecuteVoidOperation();
                    break;

                case "UpdateList":
                case "UpdateListById":
                    returnValue = ExecuteUpdateListMethod();
                    break;

                case "AddContentTypes":
                    ExecuteAddContentTypesToListMethod();
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Executes an SharePoint Method if called method Type is 'Delete'
        /// </summary>
        /// <returns>The result of the executed method in a data table</returns>
        private DataTable CallDeleteMethod()
        {
            // Both names run the same plan-driven delete and return null. ExecuteObject has
            // already set its dispose flag to true for this call.
            switch (OperationContext.Method.Name)
            {
                case "DeleteListByTitle":
                case "DeleteListById":
                    ExecuteDeleteListMethod();
                    break;
            }

            return null;
        }

        /// <summary>
        /// Executes an SharePoint Method if called method Type is 'Execute'
        /// </summary>
        /// <returns>The result of the executed method in a data table</returns>
        private DataTable CallExecuteMethod()
        {
            // Only the two recycle methods return a table, which holds the recycle bin id.
            // RestoreList returns null directly.
            DataTable returnValue = null;

            switch (OperationContext.Method.Name)
            {
                case "RestoreList":
                    ExecuteRestoreList();
                    return null;

                case "RecycleListById":
                    returnValue = ExecuteRecycleListByIdMethod();
                    break;

                case "RecycleListByTitle":
                    returnValue = ExecuteRecycleListMethod();
                    break;
            }

            return returnValue;
        }

        #endregion

        #region ExecuteXXX Methods

        /// <summary>
        /// Executes the 'GetLists' SharePoint method
        /// </summary>
        /// <returns>The result of the list of object from SharePoint</returns>
        private DataTable ExecuteGetListsMethod()
        {
            // Every ExecuteXXX method follows the same pattern: wrap the current execution plan in
            // a new TransientPlanExecutor, run it, and cast the returned Value with 'as'. A value
            // of another type therefore becomes null rather than throwing.
            var transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var lastArgument = transientPlanExecutor.ExecutePlan().Value as IEnumerable<List>;
                
            // A null or mistyped result gives a DataTable with no columns at all. A filtered
            // result is different: it keeps the contract columns even when no row passes the
            // filter.
            if (lastArgument != null)
            {
                return BuildListsTable(MethodType.List, lastArgument, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            }

            return new DataTable();
        }

        /// <summary>
        /// Executes the 'GetListsForPAndD' SharePoint method
        /// </summary>
        /// <returns>The result of the list of object from SharePoint</returns>
        private DataTable ExecuteGetListsForPAndDMethod()
        {
            var transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // The result is not checked for null here. A null value goes to the IEnumerable
            // overload, where lists.Where throws ArgumentNullException.
            var lastArgument = transientPlanExecutor.ExecutePlan().Value as IEnumerable<List>;
            return BuildListsForPAndDDataTable(OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties(), lastArgument);
        }
        /// <summary>
        /// Executes the 'GetListForPAndD' SharePoint method
        /// </summary>
        /// <returns>The result of the object from SharePoint</returns>
        private DataTable ExecuteGetListForPAndD()
        {
            var transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // A single list, or null, goes to the List overload, which wraps it in a one-item
            // collection. A null list is then filtered out there, giving the contract columns with
            // zero rows.
            var list = transientPlanExecutor.ExecutePlan().Value as List;
            return BuildListsForPAndDDataTable(OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties(), list);
        }

        /// <summary>
        /// Executes the 'CreateList' SharePoint method
        /// </summary>
        /// <returns>The result of the CreateList operation that was performed in SharePoint</returns>
        private DataTable ExecuteCreateListMethod()
        {
            var transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var createdList = transientPlanExecutor.ExecutePlan().Value as List;
            // Returned when the plan yields no list. It is an empty table with invariant locale
            // and no columns, not the contract schema.
            var returnTable = new DataTable { Locale = CultureInfo.InvariantCulture };

            if (createdList == null)
                return returnTable;

            return BuildListTable(MethodType.Create, createdList, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Executes the 'GetListItemFieldValuesById' SharePoint method
        /// </summary>
        /// <returns>The field values of the list item from SharePoint</returns>
        private DataTable ExecuteGetListItemFieldValuesByIdMethod()
        {
            var transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // The plan's value is a map from field name to value. Each pair becomes one Name/Value
            // row.
            var listItemFieldValues = transientPlanExecutor.ExecutePlan().Value as Dictionary<string, object>;
            
            if (listItemFieldValues != null)
            {
                return BuildFieldsTable(listItemFieldValues, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            }

            return new DataTable();
        }

        /// <summary>
        /// Executes the 'GetListFieldsById' SharePoint method
        /// </summary>
        /// <returns>The result of the list fields from SharePoint</returns>
        private DataTable ExecuteGetListFieldsById()
        {
            var transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // The plan value must be a List<IK2Field>. Any other type becomes null and yields a
            // table with no columns.
            var listFields = transientPlanExecutor.ExecutePlan().Value as List<IK2Field>;

            if (listFields != null)
            {
                // The list is read from the plan's shared PlanData after ExecutePlan has run, and
                // only its BaseType is used: whether it is a document library changes how the file
                // leaf name field is adjusted.
                List list = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData.List;
                
                // The three adjustments are called before any row is built, and their return
                // values are not used, so their effect lands on the collection or its fields and
                // shows up in the rows. A null PlanData.List would throw when BaseType is read.
                listFields.AdjustFileLeafNameFieldForPackageAndDeployment(list.BaseType == BaseType.DocumentLibrary);
                listFields.AdjustLinkToItemFieldForPackageAndDeployment();
                listFields.AdjustLinkFileNameFieldForPackageAndDeployment();

                return BuildFieldsTable(listFields, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            }

            return new DataTable();
        }

        /// <summary>
        /// Executes the 'GetListFieldByInternalName' SharePoint method
        /// </summary>
        /// <returns>The result of the list fields from SharePoint</returns>
        private DataTable ExecuteGetListFieldsByInternalName()
        {
            var transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // Follows the same steps as ExecuteGetListFieldsById. The plan behind this method name
            // decides which fields come back.
            var listFields = transientPlanExecutor.ExecutePlan().Value as List<IK2Field>;

            if (listFields != null)
            {
                List list = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData.List;

                listFields.AdjustFileLeafNameFieldForPackageAndDeployment(list.BaseType == BaseType.DocumentLibrary);
                listFields.AdjustLinkToItemFieldForPackageAndDeployment();
                listFields.AdjustLinkFileNameFieldForPackageAndDeployment();

                return BuildFieldsTable(listFields, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            }

            return new DataTable();
        }

        /// <summary>
        /// Executes the 'GetListField' SharePoint method
        /// </summary>
        /// <returns>The result of the list fields from SharePoint</returns>
        private DataTable ExecuteGetListFieldMethod()
        {
            var transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // Despite the singular name, the value is cast to a field list. A plan returning a
            // lone field object would therefore yield a table with no columns.
            var listField = transientPlanExecutor.ExecutePlan().Value as List<IK2Field>;

            if (listField != null)
            {
                List list = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData.List;
                
                listField.AdjustFileLeafNameFieldForPackageAndDeployment(list.BaseType == BaseType.DocumentLibrary);
                listField.AdjustLinkToItemFieldForPackageAndDeployment();
                listField.AdjustLinkFileNameFieldForPackageAndDeployment();

                return BuildFieldsTable(listField, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            }

            return new DataTable();
        }

        /// <summary>
        /// Executes the 'GetListById' SharePoint method
        /// </summary>
        /// <returns>The result of the list object from SharePoint</returns>
        private DataTable ExecuteGetListByIdMethod()
        {
            var transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // A null list gives a DataTable with no columns here. ExecuteGetListByTitleMethod
            // instead passes null on and gets the contract columns with no rows.
            var list = transientPlanExecutor.ExecutePlan().Value as List;

            if (list != null)
            {
                return BuildListTable(MethodType.Read, list, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            }

            return new DataTable();
        }

        /// <summary>
        /// Executes the 'GetListByTitle' SharePoint method
        /// </summary>
        /// <returns>The result of the list object from SharePoint</returns>
        private DataTable ExecuteGetListByTitleMethod()
        {
            var transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // No null check here: BuildListTable handles a null list itself and returns the schema
            // table with zero rows.
            var list = transientPlanExecutor.ExecutePlan().Value as List;
            return BuildListTable(MethodType.Read, list, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Executes the 'GetListWithSpecifiedProperties' SharePoint method
        /// </summary>
        /// <returns>The result of the list object from SharePoint</returns>
        private DataTable ExecuteGetListWithSpecifiedProperties()
        {
            var transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // ToString turns the plan's payload into the string stored in the single result cell.
            // A null Value throws NullReferenceException at this point.
            var returnedJSONPayloadString = transientPlanExecutor.ExecutePlan().Value.ToString();
            var returns = OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties();
            return BuildListJSONResultDataTable(returns, returnedJSONPayloadString);
        }

        /// <summary>
        /// Executes the 'GetListByName' SharePoint method
        /// </summary>
        /// <returns>The result of the list object from SharePoint</returns>
        private DataTable ExecuteGetListByNameMethod()
        {
            var transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // Handles a null list the same way as ExecuteGetListByIdMethod.
            var list = transientPlanExecutor.ExecutePlan().Value as List;

            if (list != null)
            {
                return BuildListTable(MethodType.Read, list, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            }

            return new DataTable();
        }

        /// <summary>
        /// Executes the 'IsListSupported' SharePoint method
        /// </summary>
        /// <returns>Whether the list is supported</returns>
        private DataTable ExecuteIsListSupportedMethod()
        {
            var transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var list = transientPlanExecutor.ExecutePlan().Value as List;
            // The SharePoint version read from the operation context is checked against the list.
            // The list is used without a null check, so the plan must return a List.
            var isListSupported = list.IsListSupported(RuntimeHelper.GetSharePointVersion(OperationContext.Context));

            return BuildIsListSupportedTable(isListSupported, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Executes the 'UpdateList' SharePoint method
        /// </summary>
        /// <returns>The result of the list object that was updated in SharePoint</returns>
        private DataTable ExecuteUpdateListMethod()
        {
            var transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // Update rows get the base columns and the template block but not the List/Read-only
            // properties, as laid out in CreateTableRowForFields. A null list gives the schema
            // with no rows.
            var updatedList = transientPlanExecutor.ExecutePlan().Value as List;

            return BuildListTable(MethodType.Update, updatedList, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Executes the 'AddContentTypes' SharePoint method
        /// </summary>
        private void ExecuteAddContentTypesToListMethod()
        {
            var transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // The plan's returned value is not used. Only an exception signals failure, and
            // CallUpdateMethod returns null afterwards.
            transientPlanExecutor.ExecutePlan();
        }

        /// <summary>
        /// Exectues the 'DeleteList' SharePoint method
        /// </summary>
        private void ExecuteDeleteListMethod()
        {
            var transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // As with the other void operations, only an exception signals that the delete failed.
            transientPlanExecutor.ExecutePlan();
        }

        /// <summary>
        /// Executes the method once it has recycled a list
        /// </summary>
        private DataTable ExecuteRecycleListMethod()
        {
            var transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // This is a direct unboxing cast rather than 'as'. A null value throws
            // NullReferenceException and any value that is not a boxed Guid throws
            // InvalidCastException, so the plan must return a Guid.
            Guid recycleBinGuid = (Guid)transientPlanExecutor.ExecutePlan().Value;
            return BuildRecycledListTable(recycleBinGuid, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Executes the method when using the Id parameter to recycle a list
        /// </summary>
        private DataTable ExecuteRecycleListByIdMethod()
        {
            var transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // Identical to ExecuteRecycleListMethod, so the difference between recycling by id and
            // by title lies in the execution plan.
            Guid recycleBinGuid = (Guid)transientPlanExecutor.ExecutePlan().Value;

            return BuildRecycledListTable(recycleBinGuid, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Executes the method when attempting to restore a list
        /// </summary>
        private void ExecuteRestoreList()
        {
            var transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // The result is discarded, and CallExecuteMethod returns null for RestoreList.
            transientPlanExecutor.ExecutePlan();
        }
        
        /// <summary>
        /// Executes the 'GetContentTypesByListTitle' SharePoint method
        /// </summary>
        /// <returns>The result of the content types of a list from SharePoint</returns>
        private DataTable ExecuteGetContentTypesMethod()
        {
            var transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var contentTypeCollection = transientPlanExecutor.ExecutePlan().Value as IEnumerable<ContentType>;

            // IncludeUnsupportedContentTypes is read from PlanData after the plan has run. When it
            // is true, the collection goes through unfiltered, and BuildContentTypesTable accepts
            // null.
            var planData = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;
            
            if (planData.IncludeUnsupportedContentTypes)
            {
                return BuildContentTypesTable(contentTypeCollection, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            }

            // Filtering needs the SharePoint version from the context. ToList on a null collection
            // throws ArgumentNullException, so only the unfiltered branch copes with a missing
            // result.
            var supportedContentTypes = contentTypeCollection.ToList().FilterContentTypesByConfiguredProperties(RuntimeHelper.GetSharePointVersion(OperationContext.Context));
            return BuildContentTypesTable(supportedContentTypes, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Executes the 'GetContentTypesByListId' SharePoint method
        /// </summary>
        /// <returns>The result of the content types of a list from SharePoint</returns>
        private DataTable ExecuteGetContentTypesByListIdMethod()
        {
            var transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // Same logic as ExecuteGetContentTypesMethod. Looking the content types up by list id
            // is handled by the plan.
            var contentTypeCollection = transientPlanExecutor.ExecutePlan().Value as IEnumerable<ContentType>;

            var planData = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;

            if (planData.IncludeUnsupportedContentTypes)
            {
                return BuildContentTypesTable(contentTypeCollection, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            }
            
            var supportedContentTypes = contentTypeCollection.ToList().FilterContentTypesByConfiguredProperties(RuntimeHelper.GetSharePointVersion(OperationContext.Context));
            return BuildContentTypesTable(supportedContentTypes, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Executes the 'CheckIfListExistsById' SharePoint method
        /// </summary>
        /// <returns>The result of the CheckIfListExistsById operation that was performed in SharePoint</returns>
        private DataTable ExecuteCheckIfListExistsByIdMethod()
        {
            var transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // Keeps the whole result rather than a cast Value, and writes Value unchanged into the
            // single ListExists cell.
            var executionResult = transientPlanExecutor.ExecutePlan();

            // The table is named ResultTable and is not built from the return properties, so
            // ListExists is its only column whatever the contract declares.
            using (var resultTable = new DataTable("ResultTable"))
            {
                resultTable.Locale = CultureInfo.InvariantCulture;
                // Columns.Add with only a name creates a column of the default string type.
                resultTable.Columns.Add(PropertyDefinitions.ListExists.Name);
                DataRow toAdd = resultTable.NewRow();
                toAdd[PropertyDefinitions.ListExists.Name] = executionResult.Value;
                resultTable.Rows.Add(toAdd);
                return resultTable;
            }
        }
        
        /// <summary>
        /// Shared by the four permission-changing update methods. It runs the plan and ignores the
        /// value.
        /// </summary>
        private void ExecuteVoidOperation()
        {
            var transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            transientPlanExecutor.ExecutePlan();
        }

        #endregion

        #region BuildXXX Methods

        /// <summary>
        /// Builds a data table that contains the CALRELIO fields defined for the specified list
        /// </summary>
        /// <param name="fields">The CALRELIO fields from SharePoint</param>
        /// <param name="returns">Contract return properties</param>
        /// <returns>A data table that contains the fields defined for the specified list</returns>
        private DataTable BuildFieldsTable(IEnumerable<IK2Field> fields, IList<Property> returns)
        {
            // Adds one row per field in enumeration order, using the contract columns as the
            // schema.
            var resultTable = RuntimeHelper.InstantiateResultTable(returns);
            foreach (var field in fields)
            {
                CreateTableRowForK2Fields(resultTable, field);
            }
            return resultTable;
        }

        /// <summary>
        /// The return properties must include columns named exactly Name and Value, because
        /// CreateTableRow writes to those names and the row indexer throws ArgumentException for a
        /// missing column. Row order follows the dictionary's enumeration order.
        /// </summary>
        private DataTable BuildFieldsTable(Dictionary<string, object> resultFieldValues, IList<Property> returns)
        {
            var resultTable = RuntimeHelper.InstantiateResultTable(returns);
            foreach (var fieldValue in resultFieldValues)
            {
                CreateTableRow(resultTable, fieldValue);
            }
            return resultTable;
        }

        private void CreateTableRow(DataTable dt, KeyValuePair<string, object> fieldValue)
        {
            var row = dt.NewRow();

            row["Name"] = fieldValue.Key;
            row["Value"] = fieldValue.Value;

            dt.Rows.Add(row);
        }

        /// <summary>
        /// Builds a single-row table whose IsListSupported cell holds the flag. Any other contract
        /// columns stay empty.
        /// </summary>
        private DataTable BuildIsListSupportedTable(bool isSupported, IList<Property> returns)
        {
            var resultTable = RuntimeHelper.InstantiateResultTable(returns);
            var resultRow = resultTable.NewRow();
            resultRow[PropertyDefinitions.IsListSupported.Name] = isSupported;
            resultTable.Rows.Add(resultRow);
            return resultTable;
        }

        /// <summary>
        /// Builds a data table out of the SharePoint lists passed
        /// </summary>
        /// <param name="type">Specified whether the use origins from a List or by its Id and title</param>
        /// <param name="listColl">Collection of SharePoint lists</param>
        /// <returns>A data table representing the specified list's properties</returns>
        private DataTable BuildListsTable(MethodType type, IEnumerable<List> listColl, IList<Property> returns)
        {
            var resultTable = RuntimeHelper.InstantiateResultTable(returns);
            // The method's IsListSupported property, defaulting to an empty string, acts as a
            // filter and is read once before the loop.
            var isListSupported = OperationContext.Method.GetPropertyValue(PropertyDefinitions.IsListSupported, "");

            foreach (var list in listColl)
            {
                var createRow = true;
                bool isFilterEnabled;
                // Filtering happens only when bool.TryParse accepts the value, which it does
                // case-insensitively. For example, 'true' keeps only supported lists, 'False'
                // keeps only unsupported ones, and '' or 'yes' keeps every list.
                if (!string.IsNullOrEmpty(isListSupported) && bool.TryParse(isListSupported, out isFilterEnabled))
                {
                    // While filtering is on, the SharePoint version is fetched again for each
                    // list.
                    createRow = isFilterEnabled == list.IsListSupported(RuntimeHelper.GetSharePointVersion(OperationContext.Context));
                }
                if (createRow)
                {
                    CreateTableRowForFields(resultTable, type, list);
                }
            }

            return resultTable;
        }

        /// <summary>
        /// Builds a data table out of the properties from a SharePoint list
        /// </summary>
        /// <param name="type">Specified whether the use origins from a List or by its Id and title</param>
        /// <param name="list">The SharePoint list for which to create the table</param>
        /// <returns>A data table representing the specified list's properties</returns>
        private DataTable BuildListTable(MethodType type, List list, IList<Property> returns)
        {
            using (var resultTable = RuntimeHelper.InstantiateResultTable(returns))
            {
                resultTable.Locale = CultureInfo.InvariantCulture;
                // A null list yields the contract columns with zero rows, so callers that skip
                // their own null check still get a schema.
                if (list == null)
                    return resultTable;
                CreateTableRowForFields(resultTable, type, list);
                return resultTable;
            }
        }

        /// <summary>
        /// Builds the data table from the recycled list's recycle bin id.
        /// </summary>
        /// <param name="id">The recycle bin item's Guid</param>
        /// <returns>A data table that contains the properties of the recycled list</returns>
        private DataTable BuildRecycledListTable(Guid id, IList<Property> returns)
        {
            // One row whose only filled column is the recycle bin id.
            var resultTable = RuntimeHelper.InstantiateResultTable(returns);
            CreateTableRowForRecycleFields(resultTable, id);

            return resultTable;
        }

        /// <summary>
        /// Builds a data table out of the content types SharePoint content types
        /// </summary>
        /// <param name="contentTypeCol">Collection of SharePoint Content Types</param>
        /// <param name="returns">Contract return properties</param>
        /// <returns>A data table representing the specified content type's properties</returns>
        private DataTable BuildContentTypesTable(IEnumerable<ContentType> contentTypeCol, IList<Property> returns)
        {
            // Creates the schema through the return-properties extension rather than
            // RuntimeHelper. A null collection returns that schema empty.
            var resultTable = returns.InstantiateNewResultTableForReturnProperties();
            resultTable.Locale = CultureInfo.InvariantCulture;
            if (contentTypeCol == null)
                return resultTable;
            foreach (var ct in contentTypeCol)
            {
                CreateTableRowForContentTypeFields(resultTable, ct);
            }
            return resultTable;
        }

        /// <summary>
        /// Build the Lists for Package and Deployment data table from a List
        /// </summary>
        /// <param name="returns">Contract return properties</param>
        /// <param name="list">SharePoint list</param>
        /// <returns>Lists for Package and Deployment data table</returns>
        private DataTable BuildListsForPAndDDataTable(IList<Property> returns, List list)
        {
            // Wraps a single list so both PAndD entry points share one row builder. A null list
            // survives the wrapping and is dropped by the Where filter.
            var lists = new List<List> {list};
            return BuildListsForPAndDDataTable(returns, lists);
        }

        /// <summary>
        /// Build the Lists for Package and Deployment data table from a list of SharePoint lists
        /// </summary>
        /// <param name="returns">Contract return properties</param>
        /// <param name="lists">SharePoint list collection</param>
        /// <returns>Lists for Package and Deployment data table</returns>
        private DataTable BuildListsForPAndDDataTable(IList<Property> returns, IEnumerable<List> lists)
        {
            using (var resultDataTable = RuntimeHelper.InstantiateResultTable(returns))
            {
                resultDataTable.Locale = CultureInfo.InvariantCulture;
                // Null entries are skipped, so a collection holding only nulls gives the schema
                // with no rows.
                foreach (var list in lists.Where(l => l != null))
                {
                    var row = resultDataTable.NewRow();
                    row[PropertyDefinitions.Id.Name] = list.Id.ToString();
                    row[PropertyDefinitions.Title.Name] = list.Title;
                    row[PropertyDefinitions.Name.Name] = list.RootFolder.Name;
                    // The template collections come from the plan's shared PlanData and are read
                    // again for each list.
                    var planData = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;
                    ListTemplateCollection customTemplates = planData.CustomListTemplates;
                    ListTemplateCollection standardTemplates = planData.SharePointListTemplates;
                    string listTemplateName = null;
                    var found = false;

                    // Standard templates are searched first, and the first whose
                    // ListTemplateTypeKind equals the list's BaseTemplate wins. Custom templates
                    // are searched only when no standard template matched.
                    foreach (ListTemplate sharepointTemplate in standardTemplates)
                    {
                        if (sharepointTemplate.ListTemplateTypeKind != list.BaseTemplate)
                            continue;
                        listTemplateName = sharepointTemplate.Name;
                        found = true;
                        break;
                    }
                    if (found == false)
                    {
                        foreach (ListTemplate customTemplate in customTemplates)
                        {
                            if(customTemplate.ListTemplateTypeKind != list.BaseTemplate)
                                continue;
                            listTemplateName = customTemplate.Name;
                            break;
                        }
                    }
                    // A list whose BaseTemplate matches no template in either collection is
                    // labelled 'Custom List'.
                    row[PropertyDefinitions.ListTemplate.Name] = listTemplateName ?? "Custom List";
                    // The root folder's server-relative URL is unescaped before it is stored.
                    row[PropertyDefinitions.RelativeUrl.Name] = list.RootFolder.ServerRelativeUrl.UnEscapeUrl();
                    row[PropertyDefinitions.EntityTypeName.Name] = list.EntityTypeName;
                    // The first entry of the root folder's content type order becomes the default
                    // content type id. With an empty order the column is left unset.
                    if (list.RootFolder.ContentTypeOrder.Count > 0)
                    {
                        row[PropertyDefinitions.DefaultContentTypeId.Name] = list.RootFolder.ContentTypeOrder[0].StringValue;
                    }
                    row[PropertyDefinitions.ContentTypesEnabled.Name] = list.ContentTypesEnabled;
                    // Stores the raw BaseTemplate value next to the resolved template name above.
                    row[PropertyDefinitions.ListTemplateId.Name] = list.BaseTemplate;
                    resultDataTable.Rows.Add(row);
                }
                return resultDataTable;
            }
        }

        /// <summary>
        /// This method creates a row for a parameter table
        /// </summary>
        /// <param name="dt">The table of parameters to create a row for</param>
        /// <param name="field">The field for the row to create.</param>
        private void CreateTableRowForK2Fields(DataTable dt, IK2Field field)
        {
            // Each column is read through the field's GetProperty with the expected type. The
            // SmartObject type and the source id come from static K2Field helpers.
            var newRow = dt.NewRow();

            newRow[PropertyDefinitions.Title.Name] = field.GetProperty<string>(SharePointField.Title);
            newRow[PropertyDefinitions.FieldTypeAsString.Name] = field.GetProperty<string>(SharePointField.TypeAsString);
            newRow[PropertyDefinitions.FieldId.Name] = field.GetProperty<Guid>(SharePointField.Id);
            newRow[PropertyDefinitions.FieldSmartObjectType.Name] = K2Field.GetK2SmOType(field);
            newRow[PropertyDefinitions.FieldInternalName.Name] = field.GetProperty<string>(SharePointField.InternalName);
            newRow[PropertyDefinitions.FieldDefaultValue.Name] = field.GetProperty<string>(SharePointField.DefaultValue);
            newRow[PropertyDefinitions.EntityPropertyName.Name] = field.GetProperty<string>(SharePointField.EntityPropertyName);
            // The MetaDataXml column holds the whole field serialized by Json.NET, not an XML
            // document.
            newRow[PropertyDefinitions.MetaDataXml.Name] = JsonConvert.SerializeObject(field);
            newRow[PropertyDefinitions.Hidden.Name] = field.GetProperty<bool>(SharePointField.Hidden);
            newRow[PropertyDefinitions.FieldSourceId.Name] = K2Field.GetFieldSourceId(field);
            newRow[PropertyDefinitions.ReadOnly.Name] = field.GetProperty<bool>(SharePointField.ReadOnlyField);
            dt.Rows.Add(newRow);
        }

        /// <summary>
        /// This method creates a row for a parameter table
        /// </summary>
        /// <param name="dt">The table of parameters to create a row for</param>
        /// <param name="type">The service type of the SmartObject method</param>
        /// <param name="list">The list object that the row needs to be built for</param>
        private void CreateTableRowForFields(DataTable dt, MethodType type, List list)
        {
            // Fills columns in layers by method type: identity and URL columns for every type,
            // template and description columns for List, Read, Create and Update, detailed
            // settings for List and Read, and field, view and workflow summaries for Read only.
            // For example, a Create call fills only the first two layers, and a Delete or Execute
            // type would get only the identity and URL columns.
            var newRow = dt.NewRow();

            newRow[PropertyDefinitions.Id.Name] = list.Id.ToString();
            newRow[PropertyDefinitions.Title.Name] = list.Title;
            newRow[PropertyDefinitions.Name.Name] = list.RootFolder.Name;
            // The default content type rule is the same as in BuildListsForPAndDDataTable: first
            // entry of the order, or left unset when the order is empty.
            if (list.RootFolder.ContentTypeOrder.Count > 0)
            {
                newRow[PropertyDefinitions.DefaultContentTypeId.Name] = list.RootFolder.ContentTypeOrder[0].StringValue;
            }
            if (type == MethodType.List || type == MethodType.Read || type == MethodType.Create || type == MethodType.Update)
            {
                // The parent web URL is converted to a relative form and unescaped for the
                // SubSiteRelativeUrl column.
                var subWebUrl = list.ParentWebUrl.GetFormattedRelativeUrl(true, false).UnEscapeUrl();
                newRow[PropertyDefinitions.SubSiteRelativeUrl.Name] = subWebUrl;
                newRow[PropertyDefinitions.Description.Name] = list.Description;
                newRow[PropertyDefinitions.ListTemplateId.Name] = list.BaseTemplate;
                newRow[PropertyDefinitions.BaseType.Name] = list.BaseType;
                // BaseType is written twice, once as the enum value and once as its integer.
                newRow[PropertyDefinitions.ListBaseTypeId.Name] = (int)list.BaseType;
                var planData = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;
                ListTemplateCollection customTemplates = planData.CustomListTemplates;
                ListTemplateCollection standardTemplates = planData.SharePointListTemplates;
                string listTemplateName = null;
                bool found = false;
                // Uses the same lookup as BuildListsForPAndDDataTable: standard templates first,
                // custom templates only when no standard one matched, then 'Custom List' as the
                // fallback.
                foreach (ListTemplate sharepointTemplate in standardTemplates)
                {
                    if (sharepointTemplate.ListTemplateTypeKind != list.BaseTemplate)
                        continue;
                    listTemplateName = sharepointTemplate.Name;
                    found = true;
                    break;
                }
                if (found == false)
                {
                    foreach (ListTemplate customTemplate in customTemplates)
                    {
                        if(customTemplate.ListTemplateTypeKind != list.BaseTemplate)
                            continue;
                        listTemplateName = customTemplate.Name;
                        break;
                    }
                }
                if (listTemplateName != null)
                {
                    newRow[PropertyDefinitions.ListTemplate.Name] = listTemplateName;
                }
                else
                {
                    newRow[PropertyDefinitions.ListTemplate.Name] = "Custom List";
                }
            }
            newRow[PropertyDefinitions.EntityTypeName.Name] = list.EntityTypeName;
            // The full URL joins the client context's site URL with the root folder's
            // server-relative URL. The RelativeUrl column keeps only the unescaped server-relative
            // path.
            newRow[PropertyDefinitions.Url.Name] = ConfigHelper.CombineUrlWithRelativeUrl(_context.ClientContext.Url, list.RootFolder.ServerRelativeUrl, true, true);
            newRow[PropertyDefinitions.RelativeUrl.Name] = list.RootFolder.ServerRelativeUrl.UnEscapeUrl();
            if (type == MethodType.List || type == MethodType.Read)
            {
                newRow[PropertyDefinitions.AllowContentTypes.Name] = list.AllowContentTypes;
                newRow[PropertyDefinitions.ContentTypesEnabled.Name] = list.ContentTypesEnabled;
                // Converts the date from SharePoint time using the time zone id from the regional
                // settings. The two last-item dates below use the same conversion.
                newRow[PropertyDefinitions.Created.Name] =
                    DateTimeFunctions.ConvertFromSharePointDateTime(list.Created, SharePointRegionalSettings.SharePointTimeZoneInfo.SharePointTimeZoneId);
                newRow[PropertyDefinitions.DefaultContentApprovalWorkflowId.Name] = list.DefaultContentApprovalWorkflowId;
                newRow[PropertyDefinitions.DefaultDisplayFormUrl.Name] = list.DefaultDisplayFormUrl.UnEscapeUrl();
                newRow[PropertyDefinitions.DefaultEditFormUrl.Name] = list.DefaultEditFormUrl.UnEscapeUrl();
                newRow[PropertyDefinitions.DefaultNewFormUrl.Name] = list.DefaultNewFormUrl.UnEscapeUrl();
                newRow[PropertyDefinitions.DocumentTemplateUrl.Name] = list.DocumentTemplateUrl.UnEscapeUrl();
                newRow[PropertyDefinitions.DraftVersionVisibility.Name] = list.DraftVersionVisibility;
                newRow[PropertyDefinitions.AttachmentsEnabled.Name] = list.EnableAttachments;
                newRow[PropertyDefinitions.FolderCreationEnabled.Name] = list.EnableFolderCreation;
                newRow[PropertyDefinitions.ModerationEnabled.Name] = list.EnableModeration;
                newRow[PropertyDefinitions.VersioningEnabled.Name] = list.EnableVersioning;
                newRow[PropertyDefinitions.HasExternalDataSource.Name] = list.HasExternalDataSource;
                newRow[PropertyDefinitions.Hidden.Name] = list.Hidden;
                newRow[PropertyDefinitions.IsApplicationList.Name] = list.IsApplicationList;
                newRow[PropertyDefinitions.IsCatalog.Name] = list.IsCatalog;
                newRow[PropertyDefinitions.ItemCount.Name] = list.ItemCount;
                newRow[PropertyDefinitions.LastItemDeletedDate.Name] =
                    DateTimeFunctions.ConvertFromSharePointDateTime(list.LastItemDeletedDate, SharePointRegionalSettings.SharePointTimeZoneInfo.SharePointTimeZoneId);
                newRow[PropertyDefinitions.LastItemModifiedDate.Name] =
                    DateTimeFunctions.ConvertFromSharePointDateTime(list.LastItemModifiedDate, SharePointRegionalSettings.SharePointTimeZoneInfo.SharePointTimeZoneId);
                newRow[PropertyDefinitions.MultipleDataList.Name] = list.MultipleDataList;
                newRow[PropertyDefinitions.NoCrawlEnabled.Name] = list.NoCrawl;
                newRow[PropertyDefinitions.OnQuickLaunch.Name] = list.OnQuickLaunch;
                newRow[PropertyDefinitions.ParentWebUrl.Name] = list.ParentWebUrl.UnEscapeUrl();
                newRow[PropertyDefinitions.TemplateFeatureId.Name] = list.TemplateFeatureId;
                // Written only when the executing method declares an IsListSupported return
                // property, so the version check is skipped otherwise.
                if (OperationContext.Method.ReturnProperties.Contains(PropertyDefinitions.IsListSupported.Name))
                {
                    newRow[PropertyDefinitions.IsListSupported.Name] = list.IsListSupported(RuntimeHelper.GetSharePointVersion(OperationContext.Context));
                }
            }
            // Extra columns for Read only. ItemCount is set again here with the same value already
            // written above.
            if (type == MethodType.Read)
            {
                // Fields, views and workflow associations are flattened into semicolon-joined
                // strings by the helpers at the end of the class.
                newRow[PropertyDefinitions.Fields.Name] = GetFieldCollectionAsString(list.Fields);
                newRow[PropertyDefinitions.ItemCount.Name] = list.ItemCount;
                newRow[PropertyDefinitions.RootFolderName.Name] = list.RootFolder.Name;
                newRow[PropertyDefinitions.ParentWebTitle.Name] = list.ParentWeb.Title;
                newRow[PropertyDefinitions.Views.Name] = GetViewCollectionAsString(list.Views);
                newRow[PropertyDefinitions.SchemaXml.Name] = list.SchemaXml;
                // Unlike RelativeUrl, this column keeps the root folder's server-relative URL
                // without unescaping.
                newRow[PropertyDefinitions.ServerRelativeUrl.Name] = list.RootFolder.ServerRelativeUrl;
                newRow[PropertyDefinitions.WorkflowAssociationIds.Name] = GetWfAssociationCollectionAsString(list.WorkflowAssociations);
            }
            dt.Rows.Add(newRow);
        }

        /// <summary>
        /// Creates a row for a table of recycled list properties.
        /// </summary>
        /// <param name="dt">The data table to create a row for</param>
        /// <param name="id">The GUID of the recycled list</param>
        private void CreateTableRowForRecycleFields(DataTable dt, Guid id)
        {
            var newRow = dt.NewRow();

            newRow[PropertyDefinitions.ListRecycleBinGuid.Name] = id;
            dt.Rows.Add(newRow);
        }

        /// <summary>
        /// This method creates a row for a table of Content Type field parameters
        /// </summary>
        /// <param name="dt">The data table of Content Types to build a row for</param>
        /// <param name="contentType">The current Content Type to build a row for</param>
        private void CreateTableRowForContentTypeFields(DataTable dt, ContentType contentType)
        {
            var newRow = dt.NewRow();

            newRow[PropertyDefinitions.ContentTypeName.Name] = contentType.Name;
            newRow[PropertyDefinitions.Description.Name] = contentType.Description;
            newRow[PropertyDefinitions.ContentTypeGroup.Name] = contentType.Group;
            newRow[PropertyDefinitions.Hidden.Name] = contentType.Hidden;
            newRow[PropertyDefinitions.ReadOnly.Name] = contentType.ReadOnly;
            // Stores the content type id in its string form.
            newRow[PropertyDefinitions.ContentTypeId.Name] = contentType.Id.StringValue;

            dt.Rows.Add(newRow);
        }

        /// <summary>
        /// Joins field titles with semicolons and trims the trailing separator. Titles 'Title' and
        /// 'Created' give 'Title;Created', and an empty collection gives an empty string. A title
        /// that contains a semicolon reads the same as two titles.
        /// </summary>
        private static string GetFieldCollectionAsString(IEnumerable<Field> fields)
        {
            var sb = new StringBuilder("");

            foreach (var f in fields)
            {
                sb.Append(f.Title);
                sb.Append(";");
            }
            // Removes only the final separator. The length check stops an empty builder from
            // calling Remove at index -1, which would throw ArgumentOutOfRangeException.
            if (sb.Length > 0)
                sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        /// <summary>
        /// Applies the same join as GetFieldCollectionAsString to view titles.
        /// </summary>
        private static string GetViewCollectionAsString(IEnumerable<View> views)
        {
            var sb = new StringBuilder("");

            foreach (var v in views)
            {
                sb.Append(v.Title);
                sb.Append(";");
            }
            if (sb.Length > 0)
                sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        /// <summary>
        /// Joins the workflow association ids, written as Guid strings, with semicolons. No
        /// associations give an empty string.
        /// </summary>
        private static string GetWfAssociationCollectionAsString(IEnumerable<WorkflowAssociation> workflowAssociations)
        {
            var sb = new StringBuilder("");

            foreach (var v in workflowAssociations)
            {
                sb.Append(v.Id);
                sb.Append(";");
            }
            if (sb.Length > 0)
                sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }
        #endregion
    }
}
#pragma warning restore CS0618
