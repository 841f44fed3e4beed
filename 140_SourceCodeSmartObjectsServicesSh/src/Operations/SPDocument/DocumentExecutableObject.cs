/*
 * Defines and runs the document-library operations of a SharePoint service object. DefineMethods
 * registers the callable methods, choosing them by the excluded method types and by the library's
 * minor-version and moderation settings. ExecuteObject first switches on the requested method's
 * type to reach one of the Call*Method helpers, and that helper then switches on the method name
 * to reach an Execute* routine. Most Execute* routines run the prepared execution plan through
 * TransientPlanExecutor and shape its value into a DataTable. The rest read input properties,
 * refresh List and ContentType through GetListAndContentTypeFromProperties, and call
 * DocumentFunctions or RecycleBinFunctions directly. Every path shares the OperationContext, and
 * its Context is disposed when ExecuteObject finishes, whether the call succeeded or threw.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.SharePoint.Client;
using SourceCode.Logging.Extensions;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.Services.Policy;
using SourceCode.SharePoint15.Client.Shared.RegionalSettings;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Base;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Data;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.ListItem.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument
{
    /// <summary>
    /// This class implements the listitem execution methods
    /// </summary>
    public partial class DocumentExecutableObject : ListItemExecutableObjectBase, IExecutableObject
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentExecutableObject"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="svcObject">The SVC object.</param>
        public DocumentExecutableObject(Context context, ServiceObject svcObject)
            : base(context, svcObject)
        {
            //Intentionally left blank.
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentExecutableObject"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="sourceLibrary">The source library.</param>
        public DocumentExecutableObject(Context context, List sourceLibrary)
            : base(context, sourceLibrary)
        {
            //Intentionally left blank.
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentExecutableObject"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="sourceLibrary">The source library.</param>
        /// <param name="contentType">Type of the content.</param>
        public DocumentExecutableObject(Context context, List sourceLibrary, ContentType contentType)
            : base(context, sourceLibrary, contentType)
        {
            //Intentionally left blank.
        }

        /// <summary>
        /// Forwards the SharePoint library and its K2List model to the base constructor unchanged.
        /// Like the other simple constructors here, the body adds no state of its own.
        /// </summary>
        public DocumentExecutableObject(Context context, List spLibrary, K2List k2Library) : base(context, spLibrary, k2Library)
        {
            //Intentionally left blank.
        }

        /// <summary>
        /// Forwards the library and the content type to the base constructor, each both as a
        /// SharePoint object and as a model. The body adds nothing.
        /// </summary>
        public DocumentExecutableObject(Context context, List spLibrary, K2List k2Library, ContentType spContenttype, IK2ContentType k2ContentType) : base(context, spLibrary, k2Library, spContenttype, k2ContentType)
        {
            //Intentionally left blank.

        }


        public DocumentExecutableObject(IOperationContext operationContext) : base(operationContext)
        {
            // This reads the OperationContext property after the base constructor has run. Only a
            // DocumentOperationContext carries a list, a content type and a client context. For
            // any other context type the as-cast yields null, and List, ContentType and Context
            // stay as the base constructor left them.
            var documentOperationContext = OperationContext as DocumentOperationContext;
            if (documentOperationContext != null)
            {
                // The context's values are copied onto the instance. Later code then sees the
                // context's library, for example new DocumentFunctions(Context, List) in the
                // Execute* routines and the List.EnableMinorVersions and List.EnableModeration
                // checks in DefineMethods and the Define* helpers.
                List = documentOperationContext.List;
                ContentType = documentOperationContext.ContentType;
                Context = documentOperationContext.Context;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Defines the methods.
        /// </summary>
        /// <param name="svcObj">The SVC object.</param>
        /// <exception cref="System.ArgumentNullException">error_ServiceObjectNotSet</exception>
        public override void DefineMethods(ServiceObject svcObj)
        {
            // This guard comes first because every registration below writes into svcObj.Methods.
            // A null service object is reported with the resource message as the
            // ArgumentNullException parameter name.
            if (svcObj == null)
            {
                throw new ArgumentNullException(Resources.error_ServiceObjectNotSet);
            }

            // Each block below is skipped when its method type is in the exclusion set, so a
            // configuration can, for example, hide every delete method and keep the reads. The
            // groups are independent of each other, and listing a type twice in the set has the
            // same effect as listing it once, because only Contains is used.
            var methodTypesToExclude = _methodTypesToExclude;
            if (!methodTypesToExclude.Contains(MethodTypes.List))
            {
                // This List-type method returns the documents. When executed, it is reached
                // through the GetDocuments case of CallListMethod, which runs the plan and expects
                // a list of FileInfoStruct.
                svcObj.Methods.Create(DefineGetDocumentsMethod());
            }

            if (!methodTypesToExclude.Contains(MethodTypes.Metadata))
            {
                // The metadata group registers both list and read methods over item metadata. The
                // by-id definition receives its display label as an argument instead of choosing
                // it itself.
                svcObj.Methods.Create(DefineGetDocumentsMetadataMethod());
                svcObj.Methods.Create(DefineGetDocumentsMetaDataForLookupMethod());
                svcObj.Methods.Create(DefineGetDocumentMetadataMethod());
                svcObj.Methods.Create(DefineGetDocumentMetadataByIdMethod(Resources.labe_GetDocumentMetadataById));
            }

            if (!methodTypesToExclude.Contains(MethodTypes.Read))
            {
                // The read group also carries GetSharePointTimeZone. That method reads the web's
                // regional time zone and needs no document, but it is shown or hidden together
                // with the reads.
                svcObj.Methods.Create(DefineGetDocumentMethod());
                svcObj.Methods.Create(DefineGetDocumentByIdMethod());
                svcObj.Methods.Create(DefineGetSharePointTimeZone());
            }

            if (!methodTypesToExclude.Contains(MethodTypes.SaveDocument))
            {
                // SaveDocument is registered here, but executing it ends in ExecuteSaveDocument,
                // which throws NotSupportedException with a resource message on every call.
                svcObj.Methods.Create(DefineSaveDocumentMethod());
            }

            if (!methodTypesToExclude.Contains(MethodTypes.Create))
            {
                // Only the generic upload method is defined here. On execution, CallCreateMethod
                // also accepts any method name that starts with UploadDocument and derives a
                // content type name from that method's display name.
                svcObj.Methods.Create(DefineUploadDocumentMethod());
            }

            if (!methodTypesToExclude.Contains(MethodTypes.Update))
            {
                #region Update

                // The four permission methods are registered as Update methods. On execution,
                // CallUpdateMethod sends all of them through ExecuteVoidOperation, so their work
                // is done entirely by the prepared plan and no table is returned.
                svcObj.Methods.Create(DefineAddGroupOrUserPermissionToDocumentById());
                svcObj.Methods.Create(DefineRemoveGroupOrUserPermissionFromDocumentById());
                svcObj.Methods.Create(DefineStopInheritingPermissionOnDocumentById());
                svcObj.Methods.Create(DefineDeleteUniquePermissionFromDocumentById());

                // These are the metadata updates by name and by id. The by-id definition receives
                // its label as an argument, as the metadata-by-id read does.
                svcObj.Methods.Create(DefineUpdateDocumentMetadataMethod());
                svcObj.Methods.Create(DefineUpdateDocumentMetadataByIdMethod(Resources.label_UpdateDocumentMetaById));

                #endregion
            }

            if (!methodTypesToExclude.Contains(MethodTypes.Delete))
            {
                // Both delete methods run only the execution plan. CallDeleteMethod returns null
                // for them, so callers receive no result table.
                svcObj.Methods.Create(DefineDeleteDocumentByIdMethod());
                svcObj.Methods.Create(DefineDeleteDocumentMethod());
            }

            if (!methodTypesToExclude.Contains(MethodTypes.Execute))
            {
                // Recycling and restoring are registered as Execute methods. The recycle methods
                // return the recycle bin GUID as a one-row table, while RestoreDocument runs the
                // plan and returns nothing.
                svcObj.Methods.Create(DefineRecycleDocumentByIdMethod());
                svcObj.Methods.Create(DefineRecycleDocumentMethod());
                svcObj.Methods.Create(DefineRestoreDocumentMethod());
            }

            if (!methodTypesToExclude.Contains(MethodTypes.Rename))
            {
                // Rename by name and rename by id both execute through GetFileResultTable, which
                // expects the plan to yield a SharePoint File and returns its link.
                svcObj.Methods.Create(DefineRenameDocumentMethod());
                svcObj.Methods.Create(DefineRenameDocumentByIdMethod());
            }

            if (!methodTypesToExclude.Contains(MethodTypes.Versioning))
            {
                #region CheckIn/CheckOut

                // These six check-in, check-out and discard methods are registered whenever
                // Versioning is not excluded, whether or not the library keeps minor versions.
                svcObj.Methods.Create(DefineCheckInDocumentMethod());
                svcObj.Methods.Create(DefineCheckOutDocumentMethod());
                svcObj.Methods.Create(DefineDiscardDocumentCheckOutMethod());
                svcObj.Methods.Create(DefineCheckInDocumentByIdMethod());
                svcObj.Methods.Create(DefineCheckOutDocumentByIdMethod());
                svcObj.Methods.Create(DefineDiscardDocumentCheckOutByIdMethod());

                #endregion
            }

            // Version methods when enabled
            if (List.EnableMinorVersions && !methodTypesToExclude.Contains(MethodTypes.Versioning))
            {
                #region CheckIn/Publish

                // This block needs both minor versioning on the library and Versioning not
                // excluded. For a library with major versions only, these eight methods do not
                // exist on the service object. Their names match the cases that
                // ExecuteCheckInOrPublish switches on.
                svcObj.Methods.Create(DefineCheckInMinorVersionMethod());
                svcObj.Methods.Create(DefineCheckInMajorVersionMethod());
                svcObj.Methods.Create(DefinePublishDocumentMethod());
                svcObj.Methods.Create(DefineUnPublishDocumentMethod());
                svcObj.Methods.Create(DefineCheckInMinorVersionByIdMethod());
                svcObj.Methods.Create(DefineCheckInMajorVersionByIdMethod());
                svcObj.Methods.Create(DefinePublishDocumentByIdMethod());
                svcObj.Methods.Create(DefineUnPublishDocumentByIdMethod());

                #endregion
            }

            // Approval methods when moderation is enabled
            if (List.EnableModeration)
            {
                // Approval methods depend only on the library's moderation flag. None of the
                // excluded method types suppresses them, so a moderated library always gets both.
                svcObj.Methods.Create(DefineApproveContentMethod());
                svcObj.Methods.Create(DefineApproveContentByIdMethod());
            }

            if (!methodTypesToExclude.Contains(MethodTypes.CopyMove))
            {
                #region Copy/Move

                // Copy and move to a destination come by name and by id. The From variants pull a
                // document in from a source site, library and folder instead.
                svcObj.Methods.Create(DefineCopyDocumentMethod());
                svcObj.Methods.Create(DefineMoveDocumentMethod());
                svcObj.Methods.Create(DefineCopyDocumentByIdMethod());
                svcObj.Methods.Create(DefineMoveDocumentByIdMethod());
                svcObj.Methods.Create(DefineCopyDocumentFromMethod());
                svcObj.Methods.Create(DefineMoveDocumentFromMethod());

                #endregion
            }

            // The base class adds its definitions last, after all document methods are already in
            // svcObj.Methods.
            base.DefineMethods(svcObj);
        }

        /// <summary>
        /// Executes the object.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">error_ExecutionContextNotInstantiated</exception>
        public virtual DataTable ExecuteObject()
        {
            // Every branch below reads OperationContext, so a missing context fails here with
            // ArgumentException instead of a NullReferenceException deep inside a switch.
            if (OperationContext == null)
            {
                throw new ArgumentException(Resources.error_ExecutionContextNotInstantiated);
            }

            DataTable returnTable = null;
            try
            {
                // Dispatch happens first on the method type and then, inside each Call* helper, on
                // the method name. A method type not listed here, or a name that a helper does not
                // handle, leaves returnTable null.
                switch (OperationContext.Method.Type)
                {
                    case MethodType.Create:
                        returnTable = CallCreateMethod();
                        break;

                    case MethodType.Read:
                        returnTable = CallReadMethod();
                        break;

                    case MethodType.Update:
                        returnTable = CallUpdateMethod();
                        break;

                    case MethodType.Delete:
                        returnTable = CallDeleteMethod();
                        break;

                    case MethodType.List:
                        returnTable = CallListMethod();
                        break;

                    case MethodType.Execute:
                        returnTable = CallExecuteMethod();
                        break;
                }

                // A null result is normal here: delete, restore and other void operations leave
                // returnTable unset.
                return returnTable;
            }
            catch (Exception ex)
            {
                // The failing method name is recorded in the exception's Data under "Broker
                // Method", so the name travels with the exception whichever branch below rethrows
                // it.
                var spMethodInfo = OperationContext.Method.Name;

                ex.Data.Add("Broker Method", spMethodInfo);

                // A list validation failure is recognised only by its message text, compared with
                // the resource message case-insensitively. It is replaced with a message that
                // names each input carrying a validation formula. The original exception's Data,
                // including the broker method, is merged into the new one, but the original is not
                // kept as the inner exception.
                if (ex.Message.Equals(Resources.error_ListValidationExceptionMessage, StringComparison.OrdinalIgnoreCase))
                {
                    var executeEx = new Exception(
                        BuildListValidationError(ex, OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties()));
                    ex.MergeDataCollectionInto(executeEx);
                    throw executeEx;
                }

                // An item-not-found failure is matched by message prefix, because the message text
                // continues with details after the fixed part. It is replaced with the
                // document-not-found resource message, and only the original Data entries are
                // carried over.
                if (ex.Message.StartsWith(Resources.error_ListItemWithIdNotFoundExceptionMessage, StringComparison.OrdinalIgnoreCase))
                {
                    var executeEx = new Exception(
                        BuildDocumentNotFoundException(ex));
                    ex.MergeDataCollectionInto(executeEx);
                    throw executeEx;
                }

                // Every other exception is rethrown with its original stack trace, now carrying
                // the Broker Method entry added above.
                throw;
            }
            finally
            {
                // This runs on success and on every throw path, so the client context is disposed
                // after each execution. Any work that needs Context must finish inside the try
                // block.
                OperationContext.Context.Dispose();
            }
        }

        /// <summary>
        /// Executes the get documents.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteGetDocuments()
        {
            // The plan is already prepared in the operation context. Here it is expected to yield
            // a list of FileInfoStruct; the as-cast gives null for any other value type.
            var plan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var files = plan.ExecutePlan().Value as IList<FileInfoStruct>;

            // The columns of the result table follow the executing method's return properties.
            return BuildReturnResultTable(files, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Executes the get documents metadata.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteGetDocumentsMetadata()
        {
            var plan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var items = plan.ExecutePlan().Value as IList<ListItem>;

            #region Return TotalRecordCount for Paging Support

            // The plan keeps its paging data in a dynamic object. TotalRecordCount must be present
            // and convertible to int, otherwise the runtime binder throws at this cast.
            dynamic planData = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;
            var totalRecordCount = (int)(planData.TotalRecordCount);

            // The count and IncludeTotalRecordCount are set together, so the service package
            // reports the total beside the rows of the current page. This has to happen before the
            // table is returned.
            OperationContext.ServiceAssemblyBase.TotalRecordCount = totalRecordCount;
            OperationContext.ServiceAssemblyBase.ServicePackage.IncludeTotalRecordCount = true;

            #endregion

            // This overload receives the whole OperationContext instead of only the return
            // properties.
            return BuildReturnResultTable(items, OperationContext);
        }

        /// <summary>
        /// Executes the get documents metadata by view.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteGetDocumentsMetadataByView()
        {
            // The plan flow is the same as for the other metadata lists, but the table is built
            // dynamically from the items, and no total record count is set.
            var plan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var items = plan.ExecutePlan().Value as IList<ListItem>;

            return BuildDynamicResultTable(items, OperationContext);
        }

        /// <summary>
        /// Executes the get documents metadata without lookup values.
        /// Retrieves all library documents and matches metadata with schema from GetDocumentsMetadata
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteGetDocumentsMetadataWithoutLookupValues()
        {
            var plan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // Here the plan yields raw REST results, one dictionary per item. The hard cast throws
            // InvalidCastException for any other value type, and a null value passes through as
            // null.
            var files = (List<Dictionary<string, object>>)plan.ExecutePlan().Value;

            var planData = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;
            // The site collection URL is written into the plan data before parsing. It comes from
            // the service configuration, not from the plan.
            planData.SiteCollectionUrl = SharePointService.Configuration.SiteUrl;

            var relativeSiteUrl = (string)planData.RelativeSiteUrl;
            IList<Property> methodProperties = planData.ReturnProperties;

            // The REST dictionaries are converted into one list of values per item, matched
            // against the method's return properties and using the relative site URL read just
            // above.
            var listOfListOfValues = RuntimeHelper.ParseRuntimeFieldsFromMultiRESTResult(files, relativeSiteUrl, methodProperties);

            // Folder rows are removed after the table is built, so only documents remain. A
            // library or query that holds only folders gives an empty table.
            return BuildRESTResultTable(listOfListOfValues, OperationContext).RemoveFolderResults();
        }

        /// <summary>
        /// Executes the get documents metadata with options.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteGetDocumentsMetadataWithOptions()
        {
            var plan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // The steps are the same as in ExecuteGetDocumentsMetadata. Any difference in the
            // returned items comes from the plan that the context was prepared with.
            var items = plan.ExecutePlan().Value as IList<ListItem>;

            #region Return TotalRecordCount for Paging Support

            // The paging total is reported exactly as for the plain metadata list, so the same
            // TotalRecordCount entry must exist in the plan data.
            dynamic planData = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;
            var totalRecordCount = (int)(planData.TotalRecordCount);
            OperationContext.ServiceAssemblyBase.TotalRecordCount = totalRecordCount;
            OperationContext.ServiceAssemblyBase.ServicePackage.IncludeTotalRecordCount = true;

            #endregion

            return BuildReturnResultTable(items, OperationContext);
        }

        /// <summary>
        /// Executes the get documents meta data for lookup.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteGetDocumentsMetaDataForLookup()
        {
            var plan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // The plan yields ListItem objects. Only items with a non-empty value in the chosen
            // display column produce a row.
            var items = plan.ExecutePlan().Value as IList<ListItem>;

            // Check for 'Name (for use in forms)' usage which is returned as 'LinkTitleNoMenu'
            var displayColumn =
                ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.LookupDisplayColumn.Name,
                    OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
            // The comparison ignores case, so "linktitlenomenu" is also mapped to Title. Every
            // other column name is used exactly as the caller gave it.
            if (StringComparer.OrdinalIgnoreCase.Equals(displayColumn, "LinkTitleNoMenu"))
            {
                displayColumn = "Title";
            }

            // The table columns come from the method's return properties, which the lookup
            // definition declares as ID followed by the display value.
            var returnTable = OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties().InstantiateNewResultTableForReturnProperties();

            foreach (var item in items)
            {
                // Items whose display value is null or converts to an empty string are skipped.
                // For example, items with Title "A", "" and null give a single row for "A".
                if ((item[displayColumn] != null) && !string.IsNullOrEmpty(item[displayColumn].ToString()))
                {
                    var row = returnTable.NewRow();
                    row["ID"] = item["ID"].ToString();
                    // The value goes into the last return property, the display value declared
                    // after ID. AddFieldValue reads it from the item under displayColumn.
                    AddFieldValue(row, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties().LastOrDefault(), item, false, displayColumn);
                    returnTable.Rows.Add(row);
                }
            }

            return returnTable;
        }

        /// <summary>
        /// Executes the get lookup documents.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteGetLookupDocuments()
        {
            // This is a hard cast: the path needs a DocumentOperationContext for its input
            // properties, query fields and method.
            var opContext = (DocumentOperationContext)OperationContext;
            return ExecuteGetLookupDocuments(opContext.InputProperties, opContext.QueryFields, opContext.Method);
        }

        /// <summary>
        /// Executes the get lookup documents.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <param name="inputFields">Lists of input fields.</param>
        /// <param name="method">method properties.</param>
        /// <returns></returns>
        private DataTable ExecuteGetLookupDocuments(IList<Property> inputs, IList<RuntimeField> inputFields, Method method)
        {
            var documentFunctions = new DocumentFunctions(Context, List);
            // The row limit uses the configured documents throttle as its fallback value and is
            // cast to uint before it reaches GetDocuments.
            var rowLimit = (uint)ServiceObjectHelper.GetPropertyValue("K2_Int_RowLimit", inputs, SharePointService.Configuration.DocumentsThrottle);
            var recursive = ServiceObjectHelper.GetPropertyValue("K2_Int_Recursive", inputs, false);

            #region Get Lookup Field

            // The lookup field name is not an input. It is read from the service properties of the
            // method's grandparent metadata, under the "lookupfield" key.
            var lookupField = method.Parent.Parent.MetaData.ServiceProperties["lookupfield"].ToString();

            #endregion

            // The folder path is read from the inputs by the shared GetFolderValue helper, as in
            // the other name-based routines.
            var path = GetFolderValue(inputs);

            using (var dataTable = new DataTable())
            {
                // The table uses the invariant culture, and the ID is formatted with the invariant
                // culture too. Two columns are created: one named after the lookup field itself,
                // and ID.
                dataTable.Locale = CultureInfo.InvariantCulture;
                dataTable.Columns.Add(lookupField);
                dataTable.Columns.Add("ID");

                // The query fields, folder path, row limit and recursion flag all go to
                // DocumentFunctions.GetDocuments. Each returned file contributes exactly one row.
                foreach (var fileInfo in documentFunctions.GetDocuments(inputFields, path, rowLimit, recursive))
                {
                    var row = dataTable.NewRow();
                    row[lookupField] = fileInfo.ListItem[lookupField];
                    row["ID"] = fileInfo.ListItem.Id.ToString(CultureInfo.InvariantCulture);
                    dataTable.Rows.Add(row);
                }

                return dataTable;
            }
        }

        /// <summary>
        /// Executes the get document.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteGetDocument()
        {
            // Get by name and get by id share one implementation. Which document is fetched
            // depends only on the execution plan held by the context.
            return ExecuteGetDocumentBySingleIdentifier();
        }

        /// <summary>
        /// Executes the get document by id.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteGetDocumentById()
        {
            return ExecuteGetDocumentBySingleIdentifier();
        }

        /// <summary>
        /// Executes the get document by single identifier.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteGetDocumentBySingleIdentifier()
        {
            var plan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // The plan must yield one FileInfoStruct. Unboxing a null value or a value of another
            // type throws here.
            var file = (FileInfoStruct)plan.ExecutePlan().Value;

            // The single file is wrapped in an array so the list-shaped table builder can produce
            // one row.
            return BuildReturnResultTable(new[] { file }, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Executes the get document metadata.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteGetDocumentMetadata()
        {
            var plan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var planResult = plan.ExecutePlan();

            // A null plan result gives a table with the return columns and no rows, instead of an
            // exception.
            if (planResult == null)
            {
                return BuildReturnResultTable(new List<ListItem>(), OperationContext);
            }

            // With the as-cast, a value that is not a ListItem becomes null and is still placed
            // into the one-element list.
            var item = planResult.Value as ListItem;
            return BuildReturnResultTable(new List<ListItem> { item }, OperationContext);
        }

        /// <summary>
        /// Executes the get document metadata without lookup values.
        /// Retrieves all library documents and matches metatdata with schema from GetDocumentMetadata
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteGetDocumentMetadataWithoutLookupValues()
        {
            var plan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var planResult = plan.ExecutePlan();
            // A null plan result is handled by the ListItem table builder, not by the REST builder
            // used below, and gives an empty table.
            if (planResult == null)
            {
                return BuildReturnResultTable(new List<ListItem>(), OperationContext);
            }

            // A non-null value must be a list of REST dictionaries; the hard cast throws
            // otherwise.
            var file = (List<Dictionary<string, object>>)planResult.Value;

            var planData = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;
            // The plan data is completed the same way as in the list variant, but folder rows are
            // not removed from this result.
            planData.SiteCollectionUrl = SharePointService.Configuration.SiteUrl;

            var relativeSiteUrl = (string)planData.RelativeSiteUrl;
            IList<Property> methodProperties = planData.ReturnProperties;

            var listOfListOfValues = RuntimeHelper.ParseRuntimeFieldsFromMultiRESTResult(file, relativeSiteUrl, methodProperties);

            return BuildRESTResultTable(listOfListOfValues, OperationContext);
        }

        /// <summary>
        /// Executes the get document metadata by id.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteGetDocumentMetadataById()
        {
            var plan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // The body matches ExecuteGetDocumentMetadata; the plan decides which item the id
            // selects.
            var planResult = plan.ExecutePlan();

            if (planResult == null)
            {
                return BuildReturnResultTable(new List<ListItem>(), OperationContext);
            }

            var item = planResult.Value as ListItem;
            return BuildReturnResultTable(new List<ListItem> { item }, OperationContext);
        }

        /// <summary>
        /// Executes the get document metadata by id without lookup values.
        /// Retrieves the library document and matches metatdata with schema from GetDocumentMetadaById
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteGetDocumentMetadataByIdWithoutLookupValues()
        {
            var plan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // The body matches ExecuteGetDocumentMetadataWithoutLookupValues, including the
            // empty-table answer for a null plan result.
            var planResult = plan.ExecutePlan();
            if (planResult == null)
            {
                return BuildReturnResultTable(new List<ListItem>(), OperationContext);
            }

            var file = (List<Dictionary<string, object>>)planResult.Value;

            var planData = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;
            planData.SiteCollectionUrl = SharePointService.Configuration.SiteUrl;

            var relativeSiteUrl = (string)planData.RelativeSiteUrl;
            IList<Property> methodProperties = planData.ReturnProperties;

            var listOfListOfValues = RuntimeHelper.ParseRuntimeFieldsFromMultiRESTResult(file, relativeSiteUrl, methodProperties);

            return BuildRESTResultTable(listOfListOfValues, OperationContext);
        }

        /// <summary>
        /// Executes the update document metadata.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteUpdateDocumentMetadata()
        {
            var plan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // The plan performs the update and yields the updated ListItem. The as-cast gives null
            // for any other value type.
            var item = plan.ExecutePlan().Value as ListItem;

            #region Build Resultant DataTable Row

            // The result row carries the link to the updated item.
            return BuildLinkToItemTableListItem(item);

            #endregion
        }

        /// <summary>
        /// Executes the update document metadata.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <param name="inputFields">Lists of input fields.</param>
        /// <returns></returns>
        private DataTable ExecuteUpdateDocumentMetadata(IList<Property> inputs, IList<RuntimeField> inputFields)
        {
            // The document name is required. An empty or missing LinkFilename throws before any
            // SharePoint call, and the error names the Name property.
            var name = inputs.GetPropertyStringValue("LinkFilename");
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, PropertyDefinitions.Name.DisplayName));
            }

            #region Input Properties

            // The content type name or id is resolved from the instance's ContentType together
            // with the inputs.
            var contentTypeNameOrId = ServiceObjectHelper.GetContentTypeNameOrId(ContentType, inputs);
            var folder = GetFolderValue(inputs);
            var continueIfCheckedOut = ServiceObjectHelper.GetPropertyValue("K2_Int_ContinueIfCheckedOut", inputs, false);
            // The new name is not a separate argument to DocumentFunctions. When present, it is
            // appended to the field list under its own internal property name.
            var newNameProp = ServiceObjectHelper.GetProperty("K2_Int_NewName", inputs);

            #endregion

            // The field list is copied first, so adding the new-name field does not change the
            // caller's list.
            var updatedFields = new List<RuntimeField>(inputFields);
            if (newNameProp.Value != null)
            {
                updatedFields.Add(new RuntimeField("K2_Int_NewName", newNameProp.Value.ToString()));
            }

            // List and ContentType are refreshed from the dynamic parameters and service
            // properties before DocumentFunctions is built, so the update acts on the library
            // chosen for this call.
            GetListAndContentTypeFromProperties();
            var documentFunctions = new DocumentFunctions(Context, List);

            return BuildLinkToItemTable(documentFunctions.UpdateDocumentMetadata(name, contentTypeNameOrId, folder, updatedFields.ToArray(), continueIfCheckedOut));
        }

        /// <summary>
        /// Executes the update document metadata by id.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteUpdateDocumentMetadataById()
        {
            // The hard cast to DocumentOperationContext gives access to QueryFields; the inputs
            // come from the executing method.
            return ExecuteUpdateDocumentMetadataById(OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties(), ((DocumentOperationContext)OperationContext).QueryFields);
        }

        /// <summary>
        /// Executes the update document metadata by id.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <param name="inputFields">Lists of input fields.</param>
        /// <returns></returns>
        private DataTable ExecuteUpdateDocumentMetadataById(IList<Property> inputs, IList<RuntimeField> inputFields)
        {
            var continueIfCheckedOut = ServiceObjectHelper.GetPropertyValue("K2_Int_ContinueIfCheckedOut", inputs, false);
            // The content type is resolved from the instance and the inputs, then the work goes to
            // the overload that also serves content-type-specific methods, whose content type name
            // comes from a display name.
            return ExecuteUpdateDocumentMetadataById(ServiceObjectHelper.GetContentTypeNameOrId(ContentType, inputs), inputs, inputFields);
        }

        /// <summary>
        /// Executes the update document metadata by identifier.
        /// </summary>
        /// <param name="contentTypeNameOrId">The content type name or id.</param>
        /// <param name="inputs">The inputs.</param>
        /// <param name="inputFields">Lists of input fields.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">error_FieldNullorEmpty</exception>
        private DataTable ExecuteUpdateDocumentMetadataById(string contentTypeNameOrId, IList<Property> inputs, IList<RuntimeField> inputFields)
        {
            int id;
            // The ID must parse as an int. A missing, empty or non-numeric value such as "12a"
            // throws ArgumentException naming the Id property.
            if (!int.TryParse(inputs.GetPropertyStringValue(PropertyDefinitions.Id.Name), out id))
            {
                throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, PropertyDefinitions.Id.DisplayName));
            }

            var continueIfCheckedOut = ServiceObjectHelper.GetPropertyValue("K2_Int_ContinueIfCheckedOut", inputs, false);

            // List and ContentType are refreshed right before DocumentFunctions is built, so it
            // acts on the current library.
            GetListAndContentTypeFromProperties();
            var documentFunctions = new DocumentFunctions(Context, List);
            return BuildLinkToItemTable(documentFunctions.UpdateDocumentMetadata(id, contentTypeNameOrId, inputFields, continueIfCheckedOut));
        }

        /// <summary>
        /// Executes the rename document.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteRenameDocument()
        {
            // The rename itself happens in the plan. The table holds the link of the renamed file.
            return GetFileResultTable();
        }

        /// <summary>
        /// Executes the rename document by id.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteRenameDocumentById()
        {
            // This is the same as rename by name; the plan locates the file by id.
            return GetFileResultTable();
        }

        /// <summary>
        /// Executes the delete document.
        /// </summary>
        private void ExecuteDeleteDocument()
        {
            // Delete produces no result: the plan does the work, and CallDeleteMethod returns
            // null.
            var plan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            plan.ExecutePlan();
        }

        /// <summary>
        /// Executes the delete document by id.
        /// </summary>
        private void ExecuteDeleteDocumentById()
        {
            // This is the same as ExecuteDeleteDocument; the plan locates the document by id.
            var plan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            plan.ExecutePlan();
        }

        /// <summary>
        /// Executes the upload document.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteUploadDocument()
        {
            // The upload chain takes the executing method's inputs, then resolves the content
            // type, then performs the upload.
            return ExecuteUploadDocument(OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        /// <summary>
        /// Executes the upload document.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <returns></returns>
        private DataTable ExecuteUploadDocument(IList<Property> inputs)
        {
            // An empty content type result selects, further down, the upload overload that takes
            // no content type.
            return ExecuteUploadDocument(ServiceObjectHelper.GetContentTypeNameOrId(ContentType, inputs), inputs);
        }

        /// <summary>
        /// Executes the upload document.
        /// </summary>
        /// <param name="contentTypeNameOrId">The content type name or id.</param>
        /// <param name="inputs">The inputs.</param>
        /// <returns></returns>
        private DataTable ExecuteUploadDocument(string contentTypeNameOrId, IList<Property> inputs)
        {
            // All populated input properties are turned into runtime fields, which are passed
            // along as the document's field values.
            var properties = RuntimeHelper.GetPopulatedInputPropertiesAsRumtimeFields(Context, inputs);

            #region Input Properties

            var folder = GetFolderValue(inputs);
            // This flag chooses between overwriting an existing file and adding a version, with
            // false as the fallback value.
            var overwriteOrAddVersion = ServiceObjectHelper.GetPropertyValue("K2_Int_OverwriteOrUpdateVersion", inputs, false);
            GetListAndContentTypeFromProperties();
            var documentFunctions = new DocumentFunctions(Context, List);

            #endregion

            // The file's name and bytes arrive as a FileProperty on the FileLeafRef input. The
            // as-cast yields null when that input is absent or of another property type.
            var fileLeafProperty = ServiceObjectHelper.GetProperty("FileLeafRef", inputs) as FileProperty;
            var versionComments = ServiceObjectHelper.GetPropertyValue("K2_Int_VersionComments", inputs);
            var ignoreEmptyPayload = ServiceObjectHelper.GetPropertyValue("K2_Int_IgnoreEmptyPayload", inputs, false);
            var continueIfCheckedOut = ServiceObjectHelper.GetPropertyValue("K2_Int_ContinueIfCheckedOut", inputs, false);

            // A null or empty content type calls the upload overload without one; otherwise the
            // named content type is passed along.
            if (string.IsNullOrEmpty(contentTypeNameOrId))
            {
                // Both branches return a table with the ID, the file name and the link of the
                // uploaded document.
                return BuildIdAndFilenameAndLinkResultTable(documentFunctions.UploadDocument(fileLeafProperty.FileName, fileLeafProperty.Content, folder, overwriteOrAddVersion, versionComments, properties, ignoreEmptyPayload, continueIfCheckedOut));
            }

            return BuildIdAndFilenameAndLinkResultTable(documentFunctions.UploadDocument(fileLeafProperty.FileName, contentTypeNameOrId, fileLeafProperty.Content, folder, overwriteOrAddVersion, versionComments, properties, ignoreEmptyPayload, continueIfCheckedOut));
        }

        /// <summary>
        /// Executes the copy document.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteCopyDocument()
        {
            return ExecuteCopyDocument(OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        /// <summary>
        /// Executes the copy document.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <returns></returns>
        private DataTable ExecuteCopyDocument(IList<Property> inputs)
        {
            // The library is refreshed before the name is validated, so the list and content type
            // lookups run even when the name turns out to be missing.
            GetListAndContentTypeFromProperties();
            var documentFunctions = new DocumentFunctions(Context, List);

            // The source document is located by name and folder. A missing name throws with
            // "NameOrTitle" in the message.
            var name = inputs.GetPropertyStringValue("LinkFilename");
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "NameOrTitle"));
            }

            #region Input Properties

            var folder = GetFolderValue(inputs);
            // The destination site, library and folder are read as strings and passed on
            // unchanged. The method definition marks the site and library as required.
            var destinationSiteUrl = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationSiteUrl", inputs);
            var destinationLibraryTitle = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationLibraryTitle", inputs);
            var destinationFolderPath = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationFolderPath", inputs);
            var overwriteOrAddVersion = ServiceObjectHelper.GetPropertyValue("K2_Int_OverwriteOrUpdateVersion", inputs, false);

            #endregion

            // The result table holds the file name and link of the copy.
            return BuildFilenameAndLinkResultTable(documentFunctions.CopyDocument(name, folder, destinationSiteUrl, destinationLibraryTitle, destinationFolderPath, overwriteOrAddVersion));
        }

        /// <summary>
        /// Executes the copy document by identifier.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteCopyDocumentById()
        {
            return ExecuteCopyDocumentById(OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        /// <summary>
        /// Executes the copy document by identifier.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">error_FieldNullorEmpty,ID</exception>
        private DataTable ExecuteCopyDocumentById(IList<Property> inputs)
        {
            GetListAndContentTypeFromProperties();
            var documentFunctions = new DocumentFunctions(Context, List);

            #region Input Properties

            int idProp;
            // The ID must parse as an int; otherwise an ArgumentException naming "ID" is thrown
            // before any copy starts.
            if (!int.TryParse(inputs.GetPropertyStringValue("ID"), out idProp))
            {
                throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "ID"));
            }
            var destinationSiteUrl = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationSiteUrl", inputs);
            var destinationLibraryTitle = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationLibraryTitle", inputs);
            var destinationFolderPath = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationFolderPath", inputs);
            var overwriteOrAddVersion = ServiceObjectHelper.GetPropertyValue("K2_Int_OverwriteOrUpdateVersion", inputs, false);

            #endregion

            // Copying by id needs no source folder, because the id alone locates the document in
            // List.
            return BuildFilenameAndLinkResultTable(documentFunctions.CopyDocument(idProp, destinationSiteUrl, destinationLibraryTitle, destinationFolderPath, overwriteOrAddVersion));
        }

        /// <summary>
        /// Executes the copy document from.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteCopyDocumentFrom()
        {
            // The target file name and folder come from the context's own fields, not from the
            // input property list.
            var opCtx = (DocumentOperationContext)OperationContext;

            GetListAndContentTypeFromProperties();
            var documentFunctions = new DocumentFunctions(Context, List);

            return ExecuteCopyDocumentFrom(opCtx.InputProperties, opCtx.FileName, opCtx.Folder, documentFunctions);
        }

        /// <summary>
        /// Copies a document from a source library into the current one, under the file name and
        /// folder given by the caller. The source site, library and folder and the overwrite flag
        /// are read from the inputs.
        /// </summary>
        private DataTable ExecuteCopyDocumentFrom(IList<Property> inputs, string fileName, string folder, DocumentFunctions documentFunctions)
        {
            #region Input Properties

            var sourceSiteUrl = ServiceObjectHelper.GetPropertyValue("K2_Int_SourceSiteUrl", inputs);
            var sourceLibraryTitle = ServiceObjectHelper.GetPropertyValue("K2_Int_SourceLibraryTitle", inputs);
            var sourceFolderPath = ServiceObjectHelper.GetPropertyValue("K2_Int_SourceFolderPath", inputs);
            var overwriteOrAddVersion = ServiceObjectHelper.GetPropertyValue("K2_Int_OverwriteOrUpdateVersion", inputs, false);

            #endregion

            // A null or empty source site URL selects the overload without a site argument, so
            // only the source library title and folder identify where the document comes from.
            if (string.IsNullOrEmpty(sourceSiteUrl))
            {
                return BuildFilenameAndLinkResultTable(documentFunctions.CopyDocumentFrom(fileName, folder, sourceLibraryTitle, sourceFolderPath, overwriteOrAddVersion));
            }

            return BuildFilenameAndLinkResultTable(documentFunctions.CopyDocumentFrom(fileName, folder, sourceSiteUrl, sourceLibraryTitle, sourceFolderPath, overwriteOrAddVersion));
        }

        /// <summary>
        /// Executes the move document.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteMoveDocument()
        {
            return ExecuteMoveDocument(OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        /// <summary>
        /// Executes the move document.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <returns></returns>
        private DataTable ExecuteMoveDocument(IList<Property> inputs)
        {
            // The library is refreshed before validation, as in the copy routine, so both read
            // their inputs against the same current List.
            GetListAndContentTypeFromProperties();
            var documentFunctions = new DocumentFunctions(Context, List);

            // A missing name throws with the "NameOrTitle" label before any move is attempted.
            var name = inputs.GetPropertyStringValue("LinkFilename");
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "NameOrTitle"));
            }

            #region Input Properties

            var folder = GetFolderValue(inputs);

            var destinationSiteUrl = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationSiteUrl", inputs);
            var destinationLibraryTitle = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationLibraryTitle", inputs);
            var destinationFolderPath = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationFolderPath", inputs);
            var overwriteOrAddVersion = ServiceObjectHelper.GetPropertyValue("K2_Int_OverwriteOrUpdateVersion", inputs, false);

            #endregion

            // The result table holds the file name and link of the moved document.
            return BuildFilenameAndLinkResultTable(documentFunctions.MoveDocument(name, folder, destinationSiteUrl, destinationLibraryTitle, destinationFolderPath, overwriteOrAddVersion));
        }

        /// <summary>
        /// Executes the move document by identifier.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteMoveDocumentById()
        {
            return ExecuteMoveDocumentById(OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        /// <summary>
        /// Executes the move document by identifier.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">error_FieldNullorEmpty,ID</exception>
        private DataTable ExecuteMoveDocumentById(IList<Property> inputs)
        {
            GetListAndContentTypeFromProperties();
            var documentFunctions = new DocumentFunctions(Context, List);

            #region Input Properties

            int idProp;
            // The ID must parse as an int; otherwise an ArgumentException naming "ID" is thrown.
            if (!int.TryParse(inputs.GetPropertyStringValue("ID"), out idProp))
            {
                throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "ID"));
            }
            var destinationSiteUrl = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationSiteUrl", inputs);
            var destinationLibraryTitle = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationLibraryTitle", inputs);
            var destinationFolderPath = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationFolderPath", inputs);
            var overwriteOrAddVersion = ServiceObjectHelper.GetPropertyValue("K2_Int_OverwriteOrUpdateVersion", inputs, false);

            #endregion

            // Moving by id needs no source folder, because the id alone locates the document.
            return BuildFilenameAndLinkResultTable(documentFunctions.MoveDocument(idProp, destinationSiteUrl, destinationLibraryTitle, destinationFolderPath, overwriteOrAddVersion));
        }

        /// <summary>
        /// Executes the move document from.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteMoveDocumentFrom()
        {
            // As in CopyDocumentFrom, the target name and folder come from the context's fields.
            var opCtx = (DocumentOperationContext)OperationContext;

            GetListAndContentTypeFromProperties();
            var documentFunctions = new DocumentFunctions(Context, List);

            return ExecuteMoveDocumentFrom(opCtx.InputProperties, opCtx.FileName, opCtx.Folder, documentFunctions);
        }

        /// <summary>
        /// Moves a document from a source library into the current one. It mirrors
        /// ExecuteCopyDocumentFrom, and each branch calls MoveDocumentFrom instead.
        /// </summary>
        private DataTable ExecuteMoveDocumentFrom(IList<Property> inputs, string fileName, string folder, DocumentFunctions documentFunctions)
        {
            #region Input Properties

            var sourceSiteUrl = ServiceObjectHelper.GetPropertyValue("K2_Int_SourceSiteUrl", inputs);
            var sourceLibraryTitle = ServiceObjectHelper.GetPropertyValue("K2_Int_SourceLibraryTitle", inputs);
            var sourceFolderPath = ServiceObjectHelper.GetPropertyValue("K2_Int_SourceFolderPath", inputs);
            var overwriteOrAddVersion = ServiceObjectHelper.GetPropertyValue("K2_Int_OverwriteOrUpdateVersion", inputs, false);

            #endregion

            // A null or empty source site URL leaves out the site argument; only the source
            // library title and folder are passed.
            if (string.IsNullOrEmpty(sourceSiteUrl))
            {
                return BuildFilenameAndLinkResultTable(documentFunctions.MoveDocumentFrom(fileName, folder, sourceLibraryTitle, sourceFolderPath, overwriteOrAddVersion));
            }

            return BuildFilenameAndLinkResultTable(documentFunctions.MoveDocumentFrom(fileName, folder, sourceSiteUrl, sourceLibraryTitle, sourceFolderPath, overwriteOrAddVersion));
        }

        /// <summary>
        /// Executes the checkout document.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteCheckoutDocument()
        {
            // The checkout happens in the plan, and the table shows the link of the checked-out
            // file.
            return GetFileResultTable();
        }

        /// <summary>
        /// Executes the checkout document by id.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteCheckoutDocumentById()
        {
            return GetFileResultTable();
        }

        /// <summary>
        /// Executes the discard document check out.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteDiscardDocumentCheckOut()
        {
            // The file name, folder and use-checked-in flag are read from the context's fields
            // rather than from the input property list.
            var opCtx = (DocumentOperationContext)OperationContext;

            GetListAndContentTypeFromProperties();
            var documentFunctions = new DocumentFunctions(Context, List);
            // The discard is done directly through DocumentFunctions by name and folder. The by-id
            // variant below passes DocumentId instead.
            return BuildLinkToItemTable(documentFunctions.DiscardDocumentCheckOut(opCtx.FileName, opCtx.Folder, opCtx.UseCheckedInDocument));
        }

        /// <summary>
        /// Executes the discard document check out by id.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteDiscardDocumentCheckOutById()
        {
            var opCtx = (DocumentOperationContext)OperationContext;

            GetListAndContentTypeFromProperties();
            var documentFunctions = new DocumentFunctions(Context, List);
            // Same as the name-based discard, with the document located by the context's
            // DocumentId.
            return BuildLinkToItemTable(documentFunctions.DiscardDocumentCheckOut(opCtx.DocumentId, opCtx.UseCheckedInDocument));
        }

        /// <summary>
        /// Executes the check in or publish.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteCheckInOrPublish()
        {
            var opCtx = (DocumentOperationContext)OperationContext;
            // The context's method and inputs are handed to the switch below, which decides the
            // check-in type from the method name.
            return ExecuteCheckInOrPublish(opCtx.Method, opCtx.InputProperties);
        }

        /// <summary>
        /// Gets the file result table.
        /// </summary>
        /// <returns></returns>
        private DataTable GetFileResultTable()
        {
            #region Execute Plan

            // This is shared by rename, checkout and most execute methods. The plan must yield a
            // SharePoint File, and the hard cast throws for any other value type.
            var plan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var file = (Microsoft.SharePoint.Client.File)plan.ExecutePlan().Value;

            #endregion

            #region Build Return Response DataTable

            // The result table holds the link of the file returned by the plan.
            return BuildLinkToItemTable(file);

            #endregion
        }
        /// <summary>
        /// Executes the check in or publish.
        /// </summary>
        /// <param name="method">method properties.</param>
        /// <param name="inputs">The inputs.</param>
        /// <returns></returns>
        private DataTable ExecuteCheckInOrPublish(Method method, IList<Property> inputs)
        {
            DataTable dataTable = null;

            try
            {
                // The library is refreshed and every input is read up front, whichever branch ends
                // up using it.
                GetListAndContentTypeFromProperties();
                var documentFunctions = new DocumentFunctions(Context, List);

                #region Input Properties

                var idString = inputs.GetPropertyStringValue("ID");
                var nameString = inputs.GetPropertyStringValue("LinkFilename");
                var folder = GetFolderValue(inputs);
                var checkinComment = ServiceObjectHelper.GetPropertyValue("_CheckinComment", inputs);
                // The overwrite, retain, use-checked-in and minor-version flags all use false as
                // their fallback value.
                var overwrite = ServiceObjectHelper.GetPropertyValue("OverwriteMinorVersion", inputs, false);
                var retainCheckout = ServiceObjectHelper.GetPropertyValue("RetainCheckout", inputs, false);
                var useCheckedInVersion = ServiceObjectHelper.GetPropertyValue("K2_Int_UseCheckedInVersion", inputs, false);
                var checkinMinorVersion = ServiceObjectHelper.GetPropertyValue("K2_Int_CheckinMinorVersion", inputs, false);

                #endregion

                // Each method name maps to a check-in type. Minor names use MinorCheckIn, or
                // OverwriteCheckIn when the overwrite flag is true. Major names use MajorCheckIn.
                // Publish and unpublish pass only the comment. By-name cases require a name and
                // by-id cases a parseable ID. An unknown name leaves dataTable null.
                switch (method.Name)
                {
                    case "CheckinMinorVersion":
                        if (string.IsNullOrEmpty(nameString))
                        {
                            throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "NameOrTitle"));
                        }

                        // For example, overwrite false gives MinorCheckIn and overwrite true gives
                        // OverwriteCheckIn. retainCheckout and useCheckedInVersion are passed
                        // through unchanged in both cases.
                        dataTable = BuildLinkToItemTable(overwrite ?
                            documentFunctions.CheckInDocument(nameString, folder, checkinComment, CheckinType.OverwriteCheckIn, retainCheckout, useCheckedInVersion) :
                            documentFunctions.CheckInDocument(nameString, folder, checkinComment, CheckinType.MinorCheckIn, retainCheckout, useCheckedInVersion));
                        break;
                    case "CheckinMinorVersionById":
                        #region check for a valid id

                        int id;
                        // A non-numeric or missing ID throws ArgumentException naming "ID" before
                        // any check-in call.
                        if (!int.TryParse(idString, out id))
                        {
                            throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "ID"));
                        }

                        #endregion

                        dataTable = BuildLinkToItemTable(overwrite ?
                            documentFunctions.CheckInDocument(id, checkinComment, CheckinType.OverwriteCheckIn, retainCheckout, useCheckedInVersion) :
                            documentFunctions.CheckInDocument(id, checkinComment, CheckinType.MinorCheckIn, retainCheckout, useCheckedInVersion));
                        break;
                    case "CheckinMajorVersion":
                        if (string.IsNullOrEmpty(nameString))
                        {
                            throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "NameOrTitle"));
                        }

                        // A major check-in ignores the overwrite flag; only the comment, retain
                        // flag and use-checked-in flag are passed.
                        dataTable = BuildLinkToItemTable(documentFunctions.CheckInDocument(nameString, folder, checkinComment, CheckinType.MajorCheckIn, retainCheckout, useCheckedInVersion));
                        break;

                    case "CheckinMajorVersionById":
                        #region check for a valid id

                        int id2;
                        if (!int.TryParse(idString, out id2))
                        {
                            throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "ID"));
                        }

                        #endregion

                        dataTable = BuildLinkToItemTable(documentFunctions.CheckInDocument(id2, checkinComment, CheckinType.MajorCheckIn, retainCheckout, useCheckedInVersion));
                        break;

                    case "PublishDocument":
                        if (string.IsNullOrEmpty(nameString))
                        {
                            throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "NameOrTitle"));
                        }

                        // Publishing uses the check-in comment as its comment. The retain and
                        // version flags play no part.
                        dataTable = BuildLinkToItemTable(documentFunctions.PublishDocument(nameString, folder, checkinComment));
                        break;

                    case "PublishDocumentById":
                        #region check for a valid id

                        int id4;
                        if (!int.TryParse(idString, out id4))
                        {
                            throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "ID"));
                        }

                        #endregion

                        dataTable = BuildLinkToItemTable(documentFunctions.PublishDocument(id4, checkinComment));
                        break;

                    case "UnPublishDocument":
                        if (string.IsNullOrEmpty(nameString))
                        {
                            throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "NameOrTitle"));
                        }

                        // Unpublishing passes only the name, folder and comment, the same as
                        // publishing.
                        dataTable = BuildLinkToItemTable(documentFunctions.UnPublishDocument(nameString, folder, checkinComment));
                        break;

                    case "UnPublishDocumentById":
                        #region check for a valid id

                        int id5;
                        if (!int.TryParse(idString, out id5))
                        {
                            throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "ID"));
                        }

                        #endregion

                        dataTable = BuildLinkToItemTable(documentFunctions.UnPublishDocument(id5, checkinComment));
                        break;

                    case "CheckinDocument":
                        // For a generic check-in, the minor flag or the overwrite flag selects the
                        // minor path, and inside that path overwrite wins. For example, minor true
                        // and overwrite false gives MinorCheckIn, while minor false and overwrite
                        // true gives OverwriteCheckIn.
                        if (checkinMinorVersion || overwrite)
                        {
                            if (string.IsNullOrEmpty(nameString))
                            {
                                throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "NameOrTitle"));
                            }

                            dataTable = BuildLinkToItemTable(overwrite ?
                                documentFunctions.CheckInDocument(nameString, folder, checkinComment, CheckinType.OverwriteCheckIn, retainCheckout, useCheckedInVersion) :
                                documentFunctions.CheckInDocument(nameString, folder, checkinComment, CheckinType.MinorCheckIn, retainCheckout, useCheckedInVersion));
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(nameString))
                            {
                                throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "NameOrTitle"));
                            }

                            // Outside the minor path, the retain flag picks the type: retain true
                            // gives OverwriteCheckIn with a literal true, and retain false gives
                            // MajorCheckIn with a literal false.
                            dataTable = BuildLinkToItemTable(retainCheckout ? documentFunctions.CheckInDocument(nameString, folder, checkinComment, CheckinType.OverwriteCheckIn, true, useCheckedInVersion) : documentFunctions.CheckInDocument(nameString, folder, checkinComment, CheckinType.MajorCheckIn, false, useCheckedInVersion));
                        }
                        break;

                    case "CheckinDocumentById":
                        // This uses the same decision table as CheckinDocument, with the document
                        // located by the parsed ID instead of name and folder.
                        if (checkinMinorVersion || overwrite)
                        {
                            #region check for a valid id

                            int id7;
                            if (!int.TryParse(idString, out id7))
                            {
                                throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "ID"));
                            }

                            #endregion

                            dataTable = BuildLinkToItemTable(overwrite ?
                                documentFunctions.CheckInDocument(id7, checkinComment, CheckinType.OverwriteCheckIn, retainCheckout, useCheckedInVersion) :
                                documentFunctions.CheckInDocument(id7, checkinComment, CheckinType.MinorCheckIn, retainCheckout, useCheckedInVersion));
                        }
                        else
                        {
                            #region check for a valid id

                            int id8;
                            if (!int.TryParse(idString, out id8))
                            {
                                throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "ID"));
                            }

                            #endregion

                            dataTable = BuildLinkToItemTable(retainCheckout ? documentFunctions.CheckInDocument(id8, checkinComment, CheckinType.OverwriteCheckIn, true, useCheckedInVersion) : documentFunctions.CheckInDocument(id8, checkinComment, CheckinType.MajorCheckIn, false, useCheckedInVersion));
                        }
                        break;
                }

                return dataTable;
            }
            finally
            {
                if (dataTable != null)
                {
                    dataTable.Dispose();
                }
            }
        }

        /// <summary>
        /// Executes the save document.
        /// </summary>
        private void ExecuteSaveDocument()
        {
            // Every call throws NotSupportedException with the resource message; no plan is run.
            throw new NotSupportedException(Resources.error_SaveDocumentToFileLocation);
        }

        /// <summary>
        /// Executes the recycle document.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteRecycleDocument()
        {
            var plan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // The plan yields the recycle bin item GUID. Unboxing a null value or a value of
            // another type throws.
            var recyleBinId = (Guid)plan.ExecutePlan().Value;

            using (var dataTable = new DataTable())
            {
                dataTable.Locale = CultureInfo.InvariantCulture;

                // When the GUID equals new Guid(), the table is returned without columns or rows.
                // Otherwise it gets the single recycle-bin column and one row holding the GUID.
                if (recyleBinId.Equals(new Guid()))
                {
                    return dataTable;
                }

                dataTable.Columns.Add("K2_Int_RecycleBinGuid");
                var dataRow = dataTable.NewRow();
                dataRow["K2_Int_RecycleBinGuid"] = recyleBinId;
                dataTable.Rows.Add(dataRow);

                return dataTable;
            }
        }

        /// <summary>
        /// Executes the recycle document.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <param name="list">The list.</param>
        /// <returns></returns>
        private DataTable ExecuteRecycleDocument(IList<Property> inputs, Microsoft.SharePoint.Client.List list)
        {
            // This overload is given the list explicitly and recycles by name and folder through
            // RecycleBinFunctions instead of through the plan.
            var recycleBinFunctions = new RecycleBinFunctions(Context);

            #region Input Properties

            var name = ServiceObjectHelper.GetPropertyValue("LinkFilename", inputs, string.Empty);
            var ignoreMissingDocument = ServiceObjectHelper.GetPropertyValue("K2_Int_IgnoreMissingDocument", inputs, false);
            var deleteCheckedOutDocument = ServiceObjectHelper.GetPropertyValue("K2_Int_DeleteCheckedOutDocument", inputs, false);
            var folder = GetFolderValue(inputs);

            #endregion

            // The ignore-missing and delete-checked-out flags are passed through unchanged;
            // RecycleBinFunctions applies them.
            var recyleBinId = recycleBinFunctions.RecycleDocument(name, folder, list, ignoreMissingDocument, deleteCheckedOutDocument);

            using (var dataTable = new DataTable())
            {
                dataTable.Locale = CultureInfo.InvariantCulture;

                // The result table has the same shape as in the plan-based routine: empty for a
                // GUID equal to new Guid(), one row otherwise.
                if (recyleBinId.Equals(new Guid()))
                {
                    return dataTable;
                }

                dataTable.Columns.Add("K2_Int_RecycleBinGuid");
                var dataRow = dataTable.NewRow();
                dataRow["K2_Int_RecycleBinGuid"] = recyleBinId;
                dataTable.Rows.Add(dataRow);

                return dataTable;
            }
        }

        /// <summary>
        /// Executes the recycle document by identifier.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteRecycleDocumentById()
        {
            var plan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // Same flow as ExecuteRecycleDocument; the plan locates the document by id.
            var recyleBinId = (Guid)plan.ExecutePlan().Value;

            using (var dataTable = new DataTable())
            {
                dataTable.Locale = CultureInfo.InvariantCulture;

                if (recyleBinId.Equals(new Guid()))
                {
                    return dataTable;
                }

                dataTable.Columns.Add("K2_Int_RecycleBinGuid");
                var dataRow = dataTable.NewRow();
                dataRow["K2_Int_RecycleBinGuid"] = recyleBinId;
                dataTable.Rows.Add(dataRow);

                return dataTable;
            }
        }

        /// <summary>
        /// Executes the recycle document by identifier.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <param name="list">The list.</param>
        /// <returns></returns>
        private DataTable ExecuteRecycleDocumentById(IList<Property> inputs, Microsoft.SharePoint.Client.List list)
        {
            var recycleBinFunctions = new RecycleBinFunctions(Context);

            #region Input Properties

            // The ID is read with 0 as its fallback value and passed straight to
            // RecycleBinFunctions.
            var intProp = ServiceObjectHelper.GetPropertyValue("ID", inputs, 0);
            var ignoreMissingDocument = ServiceObjectHelper.GetPropertyValue("K2_Int_IgnoreMissingDocument", inputs, false);
            var deleteCheckedOutDocument = ServiceObjectHelper.GetPropertyValue("K2_Int_DeleteCheckedOutDocument", inputs, false);

            #endregion

            var recyleBinId = recycleBinFunctions.RecycleDocument(intProp, list, ignoreMissingDocument, deleteCheckedOutDocument);

            using (var dataTable = new DataTable())
            {
                dataTable.Locale = CultureInfo.InvariantCulture;

                if (recyleBinId.Equals(new Guid()))
                {
                    return dataTable;
                }

                dataTable.Columns.Add("K2_Int_RecycleBinGuid");
                var dataRow = dataTable.NewRow();
                dataRow["K2_Int_RecycleBinGuid"] = recyleBinId;
                dataTable.Rows.Add(dataRow);

                return dataTable;
            }
        }

        /// <summary>
        /// Executes the restore document.
        /// </summary>
        private void ExecuteRestoreDocument()
        {
            // The restore happens entirely in the plan; nothing is returned.
            var plan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            plan.ExecutePlan();
        }

        /// <summary>
        /// Executes the approve content.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteApproveContent()
        {
            // The executing method's inputs go to the internal overload, which both ApproveContent
            // and ApproveContentById definitions share.
            return ExecuteApproveContent(OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        /// <summary>
        /// Executes the approve content.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">error_ContentTypesApprovalTypeNotFound</exception>
        internal DataTable ExecuteApproveContent(IList<Property> inputs)
        {
            // The library is refreshed before DocumentFunctions is built, so the approval targets
            // the current list.
            GetListAndContentTypeFromProperties();

            var documentFunctions = new DocumentFunctions(Context, List);
            var idProp = ServiceObjectHelper.GetProperty("ID", inputs);
            var nameProp = ServiceObjectHelper.GetProperty("LinkFilename", inputs);
            var folder = GetFolderValue(inputs);
            var moderationComment = ServiceObjectHelper.GetPropertyValue("_ModerationComments", inputs);
            var moderationStatus = ServiceObjectHelper.GetPropertyValue("_ModerationStatus", inputs);

            ContentApprovalTypes approvalType;
            // The moderation status text is parsed case-insensitively into ContentApprovalTypes,
            // so "APPROVED" and "Approved" parse alike. Numeric text also parses, even when it
            // matches no named member. Text that does not parse throws, with the status included
            // in the message.
            if (!Enum.TryParse(moderationStatus, true, out approvalType))
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_ContentTypesApprovalTypeNotFound, moderationStatus));
            }

            // When a LinkFilename property is present, approval goes by name and folder, even if
            // an ID is also supplied. Otherwise the ID value is parsed with the invariant culture.
            if (nameProp != null)
            {
                return BuildLinkToItemTable(documentFunctions.ApproveContent(nameProp.Value.ToString(), folder, moderationComment, approvalType));
            }

            return BuildLinkToItemTable(documentFunctions.ApproveContent(int.Parse(idProp.Value.ToString(), CultureInfo.InvariantCulture), moderationComment, approvalType));
        }
        #region Non DataTable methods

        /// <summary>
        /// Executes when there is no transient plan execution required.
        /// </summary>
        private void ExecuteVoidOperation()
        {
            // Runs the plan and discards its result. It is used for permission changes,
            // DeleteVersion and RestoreVersion(ById), whose outcome is not returned as a table.
            var plan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            plan.ExecutePlan();
        }

        /// <summary>
        /// Executes the stop inheriting permission on documen by id.
        /// </summary>
        private void ExecuteStopInheritingPermissionOnDocumenById()
        {
            ExecuteStopInheritingPermissionOnDocumenById(OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        /// <summary>
        /// Executes the stop inheriting permission on documen by id.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        private void ExecuteStopInheritingPermissionOnDocumenById(IList<Property> inputs)
        {
            GetListAndContentTypeFromProperties();
            var documentFunctions = new DocumentFunctions(Context, List);

            // int.Parse uses the current culture here and throws when the ID input is missing or
            // not numeric.
            var itemId = int.Parse(ServiceObjectHelper.GetPropertyValue("ID", inputs));

            documentFunctions.StopInheritingPermission(itemId);
        }

        /// <summary>
        /// Executes the delete unique permission on document by id.
        /// </summary>
        private void ExecuteDeleteUniquePermissionOnDocumentById()
        {
            ExecuteDeleteUniquePermissionOnDocumentById(OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        /// <summary>
        /// Executes the delete unique permission on document by id.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        private void ExecuteDeleteUniquePermissionOnDocumentById(IList<Property> inputs)
        {
            GetListAndContentTypeFromProperties();
            var documentFunctions = new DocumentFunctions(Context, List);

            // The ID is parsed the same way as for stopping inheritance; an invalid value throws
            // before DocumentFunctions is called.
            var itemId = int.Parse(ServiceObjectHelper.GetPropertyValue("ID", inputs));

            documentFunctions.DeleteUniquePermission(itemId);
        }

        /// <summary>
        /// Executes the get share point time zone.
        /// </summary>
        /// <returns></returns>
        private DataTable ExecuteGetSharePointTimeZone()
        {
            return ExecuteGetSharePointTimeZone(OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Executes the get share point time zone.
        /// </summary>
        /// <param name="returns">The returns.</param>
        /// <returns></returns>
        private DataTable ExecuteGetSharePointTimeZone(IList<Property> returns)
        {
            // Any pending client requests are sent before the regional time zone is read from the
            // web.
            Context.ClientContext.ExecuteQuery();

            // The table columns come from the method's return properties. The row fills the
            // "SharePoint_TimeZone" column, which the time zone method definition declares.
            using (var functionTable = RuntimeHelper.InstantiateResultTable(returns))
            {
                functionTable.Locale = CultureInfo.InvariantCulture;

                var dataRow = functionTable.NewRow();

                // The SharePoint time zone id is converted to a .NET time zone id through
                // SharePointTimeZoneInfo.
                var sharePointTimeZoneInfo = new SharePointTimeZoneInfo(Context.ClientContext.Web.RegionalSettings.TimeZone.Id);
                // Only support return of .Net time zone id.
                dataRow["SharePoint_TimeZone"] = sharePointTimeZoneInfo.DotNetTimeZoneId;
                functionTable.Rows.Add(dataRow);

                return functionTable;
            }
        }
        #endregion

        #endregion

        #region Private Helpers

        /// <summary>
        /// Method which adds the shared Name and Comments Properties - Used for certian methods
        /// </summary>
        /// <param name="method">The method.</param>
        private void AddNameAndCommentsProperties(Method method)
        {
            // First throws InvalidOperationException when SmoSPFields has no field with the
            // requested internal name. This helper therefore needs the LinkFilename, Folder and
            // _CheckinComment fields to be present.
            var name =
                SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkFilename"))
                    .GetProperty();
            // The name is required, while the folder and the comment stay optional inputs.
            method.Validation.RequiredProperties.Add(name);

            var folder =
                SmoSPFields.First(smoField => smoField.InternalName.Equals("Folder"))
                    .GetProperty();
            var commentProp =
                SmoSPFields.First(smoField => smoField.InternalName.Equals("_CheckinComment"))
                    .GetProperty();

            method.InputProperties.Add(name);
            method.InputProperties.Add(folder);
            method.InputProperties.Add(commentProp);
        }

        /// <summary>
        /// Method which adds the shared Name and Link return properties - Used for certian methods
        /// </summary>
        /// <param name="method">The method.</param>
        private void AddIdAndNameAndLinkReturnProperties(Method method)
        {
            // The return properties are added in the order ID, name, link, each built from its
            // SmoSPFields entry.
            method.ReturnProperties.Add(
                SmoSPFields.First(smoField => smoField.InternalName.Equals("ID")).GetProperty());
            method.ReturnProperties.Add(
                SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkFilename"))
                    .GetProperty());
            method.ReturnProperties.Add(
                SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem")).GetProperty());
        }

        /// <summary>
        /// Method which adds the shared Name and Link return properties - Used for certian methods
        /// </summary>
        /// <param name="method">The method.</param>
        private void AddNameAndLinkReturnProperties(Method method)
        {
            // Only the name and link are returned; the ID is left out, unlike the helper above.
            var name =
                SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkFilename"))
                    .GetProperty();
            var link =
                SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem")).GetProperty();

            method.ReturnProperties.Add(name);
            method.ReturnProperties.Add(link);
        }

        /// <summary>
        /// Defines the get document by id method.
        /// </summary>
        /// <returns></returns>
        private Method DefineGetDocumentByIdMethod()
        {
            // The parameterless form supplies the standard label to the labelled overload.
            return DefineGetDocumentByIdMethod(Resources.label_GetDocumentById);
        }

        /// <summary>
        /// Builds the List-type method used for lookups. The caller names a display column, and
        /// each result row carries the item ID and that column's value.
        /// </summary>
        private Method DefineGetDocumentsMetaDataForLookupMethod()
        {
            var getDocsMetadataForLookupMethod = new Method("GetDocumentsMetaDataForLookup");
            getDocsMetadataForLookupMethod.Type = MethodType.List;
            getDocsMetadataForLookupMethod.MetaData.DisplayName = Resources.label_GetDocumentsMetadata + Resources.label_ForLookups;

            #region Parameters

            // The site URL parameter is added only when the service is configured as Dynamic.
            // Every Define* method in this class repeats the same check.
            if (SharePointService.Configuration.Dynamic)
            {
                getDocsMetadataForLookupMethod.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            // The display column name is declared both as an input and as a required property.
            var lookupDisplayColumnProp = ServiceObjectHelper.LookupDisplayColumn("K2_Int_LookupDisplayColumnName", Resources.label_LookupDisplayColumnName);
            getDocsMetadataForLookupMethod.InputProperties.Add(lookupDisplayColumnProp);
            getDocsMetadataForLookupMethod.Validation.RequiredProperties.Add(lookupDisplayColumnProp);

            #endregion

            // The order of these return properties matters: ExecuteGetDocumentsMetaDataForLookup
            // writes the display value into the last one.
            getDocsMetadataForLookupMethod.ReturnProperties.Add(SmoSPFields.First(smoField => smoField.InternalName.Equals("ID")).GetProperty());
            getDocsMetadataForLookupMethod.ReturnProperties.Add(ServiceObjectHelper.LookupDisplayColumn("K2_Int_LookupDisplayColumnValue", Resources.label_LookupDisplayColumnValue));

            return getDocsMetadataForLookupMethod;
        }

        /// <summary>
        /// Defines the save file location method.
        /// </summary>
        /// <returns></returns>
        private Method DefineSaveDocumentMethod()
        {
            // SaveDocument is defined as an Execute method with a file location and a checkout
            // flag, although its execution always throws NotSupportedException.
            var method = new Method("SaveDocument");
            var fileLocationProperty = ServiceObjectHelper.FileLocationProp(Resources.label_FileLocation);
            var checkoutOnLoadProperty = ServiceObjectHelper.CheckOutDocumentProp(Resources.label_CheckOutDocument);
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_SaveDocumentToFileLocation;

            #region Parameters

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            // The file location is required; the checkout-on-load flag stays optional.
            method.Validation.RequiredProperties.Add(fileLocationProperty);

            AddNameAndFolderProperties(method);
            method.InputProperties.Add(fileLocationProperty);
            method.InputProperties.Add(checkoutOnLoadProperty);

            #endregion

            AddNameAndLinkReturnProperties(method);

            return method;
        }

        /// <summary>
        /// Defines the upload document method.
        /// </summary>
        /// <returns></returns>
        private Method DefineUploadDocumentMethod()
        {
            return DefineUploadDocumentMethod(Resources.label_UploadDocument);
        }

        /// <summary>
        /// Defines the rename document method.
        /// </summary>
        /// <returns></returns>
        private Method DefineRenameDocumentMethod()
        {
            var method = new Method("RenameDocument");
            var newNameProperty = ServiceObjectHelper.NewNameProp(Resources.label_NewName);
            method.Type = MethodType.Update;
            method.MetaData.DisplayName = Resources.label_RenameDocument;

            #region Parameters

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            // The new name is required; the name and folder of the existing document are added by
            // AddNameAndFolderProperties.
            method.Validation.RequiredProperties.Add(newNameProperty);

            AddNameAndFolderProperties(method);
            method.InputProperties.Add(newNameProperty);

            #endregion

            // Only the link is returned, matching the table that GetFileResultTable builds.
            var link = SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"));
            method.ReturnProperties.Add(link.GetProperty());

            return method;
        }

        /// <summary>
        /// Defines the rename document by id method.
        /// </summary>
        /// <returns></returns>
        private Method DefineRenameDocumentByIdMethod()
        {
            var method = new Method("RenameDocumentById");
            var newNameProperty = ServiceObjectHelper.NewNameProp(Resources.label_NewName);
            method.Type = MethodType.Update;
            method.MetaData.DisplayName = Resources.label_RenameDocumentById;

            #region Parameters

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            // The ID and the new name are both required when renaming by id.
            var idProperty = SmoSPFields.First(smoField => smoField.InternalName.Equals("ID")).GetProperty();
            method.Validation.RequiredProperties.Add(idProperty);
            method.Validation.RequiredProperties.Add(newNameProperty);
            method.InputProperties.Add(idProperty);
            method.InputProperties.Add(newNameProperty);

            #endregion

            var link = SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"));
            method.ReturnProperties.Add(link.GetProperty());

            return method;
        }

        /// <summary>
        /// Defines the delete document by id method.
        /// </summary>
        /// <returns></returns>
        private Method DefineDeleteDocumentByIdMethod()
        {
            // Delete by id has no return properties, which matches the null result of
            // CallDeleteMethod.
            var method = new Method("DeleteDocumentById");
            method.Type = MethodType.Delete;
            method.MetaData.DisplayName = Resources.label_DeleteDocumentById;

            #region Parameters

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            method.InputProperties.Add(
                SmoSPFields.First(smoField => smoField.InternalName.Equals("ID")).GetProperty());

            #region Require ID Property

            // The ID property is fetched from SmoSPFields a second time, so the input list and the
            // required list hold separate property objects.
            method.Validation.RequiredProperties.Add(
                SmoSPFields.First(smoField => smoField.InternalName.Equals("ID")).
                    GetProperty());


            // The ignore-missing and delete-checked-out flags are optional inputs.
            var ignProp = ServiceObjectHelper.IgnoreMissingDocumentProp(Resources.label_IgnoreMissingDocument);
            method.InputProperties.Add(ignProp);


            var delProp = ServiceObjectHelper.DeleteCheckedOutDocumentProp(Resources.label_DeleteCheckedOutDocument);
            method.InputProperties.Add(delProp);

            #endregion

            #endregion

            return method;
        }

        /// <summary>
        /// Defines the recycle document by id method.
        /// </summary>
        /// <returns></returns>
        private Method DefineRecycleDocumentByIdMethod()
        {
            var method = new Method("RecycleDocumentById");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_RecycleDocumentById;

            #region Parameters

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            method.InputProperties.Add(
                SmoSPFields.First(smoField => smoField.InternalName.Equals("ID")).GetProperty());

            #region Require ID Property

            method.Validation.RequiredProperties.Add(
                SmoSPFields.First(smoField => smoField.InternalName.Equals("ID")).
                    GetProperty());


            // The same optional flags as delete by id, which ExecuteRecycleDocumentById(inputs,
            // list) reads.
            var ignProp = ServiceObjectHelper.IgnoreMissingDocumentProp(Resources.label_IgnoreMissingDocument);
            method.InputProperties.Add(ignProp);


            var delProp = ServiceObjectHelper.DeleteCheckedOutDocumentProp(Resources.label_DeleteCheckedOutDocument);
            method.InputProperties.Add(delProp);

            #endregion

            #endregion

            // The single return property is the recycle bin GUID that the recycle execution writes
            // into its one row.
            method.ReturnProperties.Add(ServiceObjectHelper.RecycleBinGuidProp(Resources.label_RecycleBinGuid));

            return method;
        }

        /// <summary>
        /// Defines the restore document method.
        /// </summary>
        /// <returns></returns>
        private static Method DefineRestoreDocumentMethod()
        {
            // This method is static because it uses only configuration and ServiceObjectHelper, no
            // instance fields.
            var method = new Method("RestoreDocument");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_RestoreRecycleBinDocument;

            #region Parameters

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            // The recycle bin GUID is the only input and is required. Two separate property
            // objects are created for the two collections.
            method.InputProperties.Add(ServiceObjectHelper.RecycleBinGuidProp(Resources.label_RecycleBinGuid));
            method.Validation.RequiredProperties.Add(ServiceObjectHelper.RecycleBinGuidProp(Resources.label_RecycleBinGuid));

            #endregion

            return method;
        }

        /// <summary>
        /// Defines the check in major version method.
        /// </summary>
        /// <returns></returns>
        private Method DefineCheckInMajorVersionMethod()
        {
            var method = new Method("CheckinMajorVersion");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_CheckInMajorVersionPublish;

            #region Parameters

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            // The name is required, the folder and check-in comment optional.
            AddNameAndCommentsProperties(method);

            var useCheckedInVerProp = ServiceObjectHelper.UseCheckedInVersionProp(Resources.label_UseCheckedInVersion);
            method.InputProperties.Add(useCheckedInVerProp);

            #endregion

            var link =
                SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"));
            method.ReturnProperties.Add(link.GetProperty());

            return method;
        }

        /// <summary>
        /// Defines the check in major version by id method.
        /// </summary>
        /// <returns></returns>
        private Method DefineCheckInMajorVersionByIdMethod()
        {
            var method = new Method("CheckinMajorVersionById");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_CheckInMajorVersionPublishById;

            #region Parameters

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            // The ID is required; the comment and use-checked-in flag stay optional.
            var idProperty = SmoSPFields.First(smoField => smoField.InternalName.Equals("ID")).GetProperty();
            method.Validation.RequiredProperties.Add(idProperty);
            method.InputProperties.Add(idProperty);

            var commentProp = SmoSPFields.First(smoField => smoField.InternalName.Equals("_CheckinComment")).GetProperty();
            method.InputProperties.Add(commentProp);

            var useCheckedInVerProp = ServiceObjectHelper.UseCheckedInVersionProp(Resources.label_UseCheckedInVersion);
            method.InputProperties.Add(useCheckedInVerProp);

            #endregion

            var link = SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"));
            method.ReturnProperties.Add(link.GetProperty());

            return method;
        }

        /// <summary>
        /// Defines the check in document method.
        /// </summary>
        /// <returns></returns>
        private Method DefineCheckInDocumentMethod()
        {
            var method = new Method("CheckinDocument");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_CheckInDocument;

            #region Parameters

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            // The retain-checkout flag is always offered; it steers the type choice in
            // ExecuteCheckInOrPublish.
            var retainCheckoutProp = ServiceObjectHelper.RetainCheckoutProp(Resources.label_RetainCheckOut);
            method.InputProperties.Add(retainCheckoutProp);


            // The overwrite and minor-version flags are offered only when the library has minor
            // versions. Without them, ExecuteCheckInOrPublish reads false for both and takes the
            // retain or major path.
            if (List.EnableMinorVersions)
            {
                var overwriteProp = ServiceObjectHelper.OverwriteMinorVersionProp(Resources.label_OverwriteCurrentMinorVersion);
                method.InputProperties.Add(overwriteProp);

                var checkinMinorVersionProp = ServiceObjectHelper.CheckInMinorVersionProp(Resources.label_CheckInMinorVersion);
                method.InputProperties.Add(checkinMinorVersionProp);

            }

            AddNameAndCommentsProperties(method);
            var useCheckedInVerProp = ServiceObjectHelper.UseCheckedInVersionProp(Resources.label_UseCheckedInVersion);
            method.InputProperties.Add(useCheckedInVerProp);

            #endregion

            var link =
                SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"));
            method.ReturnProperties.Add(link.GetProperty());

            return method;
        }

        /// <summary>
        /// Defines the check in document by id method.
        /// </summary>
        /// <returns></returns>
        private Method DefineCheckInDocumentByIdMethod()
        {
            var method = new Method("CheckinDocumentById");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_CheckInDocumentById;

            #region Parameters

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            var retainCheckoutProp = ServiceObjectHelper.RetainCheckoutProp(Resources.label_RetainCheckOut);
            method.InputProperties.Add(retainCheckoutProp);


            // Same condition as the by-name check-in: the minor-version inputs exist only for
            // libraries with minor versions.
            if (List.EnableMinorVersions)
            {

                var overwriteProp = ServiceObjectHelper.OverwriteMinorVersionProp(Resources.label_OverwriteCurrentMinorVersion);
                method.InputProperties.Add(overwriteProp);

                var checkinMinorVersionProp = ServiceObjectHelper.CheckInMinorVersionProp(Resources.label_CheckInMinorVersion);
                method.InputProperties.Add(checkinMinorVersionProp);

            }

            var idProperty = SmoSPFields.First(smoField => smoField.InternalName.Equals("ID")).GetProperty();
            method.Validation.RequiredProperties.Add(idProperty);
            method.InputProperties.Add(idProperty);

            var commentProp = SmoSPFields.First(smoField => smoField.InternalName.Equals("_CheckinComment")).GetProperty();
            method.InputProperties.Add(commentProp);

            var useCheckedInVerProp = ServiceObjectHelper.UseCheckedInVersionProp(Resources.label_UseCheckedInVersion);
            method.InputProperties.Add(useCheckedInVerProp);

            #endregion

            var link = SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"));
            method.ReturnProperties.Add(link.GetProperty());

            return method;
        }

        /// <summary>
        /// Defines the check out document method.
        /// </summary>
        /// <returns></returns>
        private Method DefineCheckOutDocumentMethod()
        {
            // Checkout by name returns only the link of the checked-out file.
            var method = new Method("CheckoutDocument");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_CheckOutDocument;

            #region Parameters

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            AddNameAndFolderProperties(method);

            // The use-checked-out-version flag is an optional input.
            var useCheckedOutVerProp = ServiceObjectHelper.UseCheckedOutVersionProp(Resources.label_UseCheckedOutVersion);
            method.InputProperties.Add(useCheckedOutVerProp);


            #endregion

            var link =
                SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"));
            method.ReturnProperties.Add(link.GetProperty());

            return method;
        }

        /// <summary>
        /// Defines the check out document by id method.
        /// </summary>
        /// <returns></returns>
        private Method DefineCheckOutDocumentByIdMethod()
        {
            var method = new Method("CheckoutDocumentById");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_CheckOutDocumentById;


            #region Parameters

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            // The ID is required; the use-checked-out flag is optional.
            var idProperty = SmoSPFields.First(smoField => smoField.InternalName.Equals("ID")).GetProperty();
            method.Validation.RequiredProperties.Add(idProperty);
            method.InputProperties.Add(idProperty);


            var useCheckedOutVerProp = ServiceObjectHelper.UseCheckedOutVersionProp(Resources.label_UseCheckedOutVersion);
            method.InputProperties.Add(useCheckedOutVerProp);


            #endregion

            var link = SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"));
            method.ReturnProperties.Add(link.GetProperty());

            return method;
        }

        /// <summary>
        /// Defines the discard file check out method.
        /// </summary>
        /// <returns></returns>
        private Method DefineDiscardDocumentCheckOutMethod()
        {
            var method = new Method("DiscardDocumentCheckOut");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_DiscardDocumentCheckOut;


            #region Parameters

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            AddNameAndFolderProperties(method);


            // The use-checked-in flag becomes the context's UseCheckedInDocument, which
            // ExecuteDiscardDocumentCheckOut passes to DocumentFunctions.
            var useCheckedInVerProp = ServiceObjectHelper.UseCheckedInVersionProp(Resources.label_UseCheckedInVersion);
            method.InputProperties.Add(useCheckedInVerProp);


            #endregion

            var link = SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"));
            method.ReturnProperties.Add(link.GetProperty());

            return method;
        }

        /// <summary>
        /// Defines the discard document check out by id method.
        /// </summary>
        /// <returns></returns>
        private Method DefineDiscardDocumentCheckOutByIdMethod()
        {
            var method = new Method("DiscardDocumentCheckOutById");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_DiscardDocumentCheckOutById;

            #region Parameters

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            // The ID is required and becomes the context's DocumentId for the by-id discard.
            var idProperty = SmoSPFields.First(smoField => smoField.InternalName.Equals("ID")).GetProperty();
            method.Validation.RequiredProperties.Add(idProperty);
            method.InputProperties.Add(idProperty);


            var useCheckedInVerProp = ServiceObjectHelper.UseCheckedInVersionProp(Resources.label_UseCheckedInVersion);
            method.InputProperties.Add(useCheckedInVerProp);


            #endregion

            var link = SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"));
            method.ReturnProperties.Add(link.GetProperty());

            return method;
        }

        /// <summary>
        /// Defines the publish document method.
        /// </summary>
        /// <returns></returns>
        private Method DefinePublishDocumentMethod()
        {
            var method = new Method("PublishDocument");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_PublishDocument;

            #region Parameters

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            // The name is required, the folder and check-in comment optional; the comment becomes
            // the publish comment.
            AddNameAndCommentsProperties(method);

            #endregion

            var link = SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"));
            method.ReturnProperties.Add(link.GetProperty());

            return method;
        }

        /// <summary>
        /// Defines the publish document by id method.
        /// </summary>
        /// <returns></returns>
        private Method DefinePublishDocumentByIdMethod()
        {
            // The object initializer sets Type and DisplayName, with the same effect as setting
            // them after construction.
            var method = new Method("PublishDocumentById") { Type = MethodType.Execute, MetaData = { DisplayName = Resources.label_PublishDocumentById } };

            #region Parameters

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            var idProperty = SmoSPFields.First(smoField => smoField.InternalName.Equals("ID")).GetProperty();
            method.Validation.RequiredProperties.Add(idProperty);
            // The comment is an optional input; ExecuteCheckInOrPublish passes it as the publish
            // comment.
            var commentProp = SmoSPFields.First(smoField => smoField.InternalName.Equals("_CheckinComment")).GetProperty();
            method.InputProperties.Add(idProperty);
            method.InputProperties.Add(commentProp);


            #endregion

            var link = SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"));
            method.ReturnProperties.Add(link.GetProperty());

            return method;
        }

        /// <summary>
        /// Defines the un publish document method.
        /// </summary>
        /// <returns></returns>
        private Method DefineUnPublishDocumentMethod()
        {
            var method = new Method("UnPublishDocument");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_UnPublishDocument;

            #region Parameters

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            // Unpublishing by name declares only the name and folder inputs.
            AddNameAndFolderProperties(method);

            #endregion

            var link = SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"));
            method.ReturnProperties.Add(link.GetProperty());

            return method;
        }

        /// <summary>
        /// Defines the un publish document by id method.
        /// </summary>
        /// <returns></returns>
        private Method DefineUnPublishDocumentByIdMethod()
        {
            // Unpublishing by id declares only the required ID.
            var method = new Method("UnPublishDocumentById") { Type = MethodType.Execute, MetaData = { DisplayName = Resources.label_UnPublishDocumentById } };

            #region Parameters

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            var idProperty = SmoSPFields.First(smoField => smoField.InternalName.Equals("ID")).GetProperty();
            method.Validation.RequiredProperties.Add(idProperty);
            method.InputProperties.Add(idProperty);

            #endregion

            var link = SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"));
            method.ReturnProperties.Add(link.GetProperty());

            return method;
        }

        /// <summary>
        /// Defines the copy document method.
        /// </summary>
        /// <returns></returns>
        private Method DefineCopyDocumentMethod()
        {
            var method = new Method("CopyDocument");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_CopyDocument;

            #region Parameters

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            // The destination site and library are required; the destination folder and the
            // overwrite flag are optional.
            var destinationSiteUrlProp = ServiceObjectHelper.DestinationSiteUrlProp(Resources.DestinationSiteUrl);
            var destinationLibraryTitleProp = ServiceObjectHelper.DestinationLibraryTitleProp(Resources.DestinationLibrary);
            var destinationFolderPathProp = ServiceObjectHelper.DestinationFolderPathProp(Resources.DestinationFolder);
            var overwriteOrAddVersionProp = ServiceObjectHelper.OverwriteOrNewVersionProp(Resources.label_OverwriteOrNewVersion);

            method.InputProperties.Add(destinationSiteUrlProp);
            method.Validation.RequiredProperties.Add(destinationSiteUrlProp);
            method.InputProperties.Add(destinationLibraryTitleProp);
            method.Validation.RequiredProperties.Add(destinationLibraryTitleProp);
            method.InputProperties.Add(destinationFolderPathProp);
            method.InputProperties.Add(overwriteOrAddVersionProp);

            // The name and folder of the document being copied are added after the destination
            // inputs.
            AddNameAndFolderProperties(method);

            #endregion

            AddNameAndLinkReturnProperties(method);

            return method;
        }

        /// <summary>
        /// Defines the copy document by id method.
        /// </summary>
        /// <returns></returns>
        private Method DefineCopyDocumentByIdMethod()
        {
            var method = new Method("CopyDocumentById");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_CopyDocumentById;

            #region Parameters

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            var destinationSiteUrlProp = ServiceObjectHelper.DestinationSiteUrlProp(Resources.DestinationSiteUrl);
            var destinationLibraryTitleProp = ServiceObjectHelper.DestinationLibraryTitleProp(Resources.DestinationLibrary);
            var destinationFolderPathProp = ServiceObjectHelper.DestinationFolderPathProp(Resources.DestinationFolder);
            var overwriteOrAddVersionProp = ServiceObjectHelper.OverwriteOrNewVersionProp(Resources.label_OverwriteOrNewVersion);
            // The ID replaces name and folder as the way to locate the document and is required.
            var idProperty = SmoSPFields.First(smoField => smoField.InternalName.Equals("ID")).GetProperty();

            method.InputProperties.Add(idProperty);
            method.Validation.RequiredProperties.Add(idProperty);
            method.InputProperties.Add(destinationSiteUrlProp);
            method.Validation.RequiredProperties.Add(destinationSiteUrlProp);
            method.InputProperties.Add(destinationLibraryTitleProp);
            method.Validation.RequiredProperties.Add(destinationLibraryTitleProp);
            method.InputProperties.Add(destinationFolderPathProp);
            method.InputProperties.Add(overwriteOrAddVersionProp);

            #endregion

            AddNameAndLinkReturnProperties(method);

            return method;
        }

        /// <summary>
        /// Defines the copy document from method.
        /// </summary>
        /// <returns></returns>
        private Method DefineCopyDocumentFromMethod()
        {
            var method = new Method("CopyDocumentFrom");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_CopyDocumentFrom;

            #region Parameters

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            // The source site and library are marked required; the source folder and overwrite
            // flag are optional.
            var sourceSiteUrlProp = ServiceObjectHelper.SourceSiteUrlProp(Resources.SourceSiteUrl);
            var sourceLibraryTitleProp = ServiceObjectHelper.SourceLibraryTitleProp(Resources.SourceLibrary);
            var sourceFolderPathProp = ServiceObjectHelper.SourceFolderPathProp(Resources.SourceFolder);
            var overwriteOrAddVersionProp = ServiceObjectHelper.OverwriteOrNewVersionProp(Resources.label_OverwriteOrNewVersion);

            method.InputProperties.Add(sourceSiteUrlProp);
            method.Validation.RequiredProperties.Add(sourceSiteUrlProp);
            method.InputProperties.Add(sourceLibraryTitleProp);
            method.Validation.RequiredProperties.Add(sourceLibraryTitleProp);
            method.InputProperties.Add(sourceFolderPathProp);
            method.InputProperties.Add(overwriteOrAddVersionProp);

            // The name and folder here describe the document in the current library.
            AddNameAndFolderProperties(method);

            #endregion

            AddNameAndLinkReturnProperties(method);

            return method;
        }

        /// <summary>
        /// Defines the move document by id method.
        /// </summary>
        /// <returns></returns>
        private Method DefineMoveDocumentByIdMethod()
        {
            var method = new Method("MoveDocumentById");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_MoveDocumentById;

            #region Parameters

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            var destinationSiteUrlProp = ServiceObjectHelper.DestinationSiteUrlProp(Resources.DestinationSiteUrl);
            var destinationLibraryTitleProp = ServiceObjectHelper.DestinationLibraryTitleProp(Resources.DestinationLibrary);
            var destinationFolderPathProp = ServiceObjectHelper.DestinationFolderPathProp(Resources.DestinationFolder);
            var overwriteOrAddVersionProp = ServiceObjectHelper.OverwriteOrNewVersionProp(Resources.label_OverwriteOrNewVersion);
            // As in the copy-by-id definition, the required ID locates the document.
            var idProperty = SmoSPFields.First(smoField => smoField.InternalName.Equals("ID")).GetProperty();

            method.InputProperties.Add(idProperty);
            method.Validation.RequiredProperties.Add(idProperty);
            method.InputProperties.Add(destinationSiteUrlProp);
            method.Validation.RequiredProperties.Add(destinationSiteUrlProp);
            method.InputProperties.Add(destinationLibraryTitleProp);
            method.Validation.RequiredProperties.Add(destinationLibraryTitleProp);
            method.InputProperties.Add(destinationFolderPathProp);
            method.InputProperties.Add(overwriteOrAddVersionProp);

            #endregion

            AddNameAndLinkReturnProperties(method);

            return method;
        }

        /// <summary>
        /// Defines the move document method.
        /// </summary>
        /// <returns></returns>
        private Method DefineMoveDocumentMethod()
        {
            var method = new Method("MoveDocument");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_MoveDocument;

            #region Parameters

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            var destinationSiteUrlProp = ServiceObjectHelper.DestinationSiteUrlProp(Resources.DestinationSiteUrl);
            var destinationLibraryTitleProp = ServiceObjectHelper.DestinationLibraryTitleProp(Resources.DestinationLibrary);
            var destinationFolderPathProp = ServiceObjectHelper.DestinationFolderPathProp(Resources.DestinationFolder);
            var overwriteOrAddVersionProp = ServiceObjectHelper.OverwriteOrNewVersionProp(Resources.label_OverwriteOrNewVersion);

            method.InputProperties.Add(destinationSiteUrlProp);
            method.Validation.RequiredProperties.Add(destinationSiteUrlProp);
            method.InputProperties.Add(destinationLibraryTitleProp);
            method.Validation.RequiredProperties.Add(destinationLibraryTitleProp);
            method.InputProperties.Add(destinationFolderPathProp);
            method.InputProperties.Add(overwriteOrAddVersionProp);

            // The name and folder of the document being moved follow the destination inputs, as in
            // CopyDocument.
            AddNameAndFolderProperties(method);

            #endregion

            AddNameAndLinkReturnProperties(method);

            return method;
        }

        /// <summary>
        /// Defines the move document from method.
        /// </summary>
        /// <returns></returns>
        private Method DefineMoveDocumentFromMethod()
        {
            var method = new Method("MoveDocumentFrom");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_MoveDocumentFrom;

            #region Parameters

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            var sourceSiteUrlProp = ServiceObjectHelper.SourceSiteUrlProp(Resources.SourceSiteUrl);
            var sourceLibraryTitleProp = ServiceObjectHelper.SourceLibraryTitleProp(Resources.SourceLibrary);
            var sourceFolderPathProp = ServiceObjectHelper.SourceFolderPathProp(Resources.SourceFolder);
            var overwriteOrAddVersionProp = ServiceObjectHelper.OverwriteOrNewVersionProp(Resources.label_OverwriteOrNewVersion);

            method.InputProperties.Add(sourceSiteUrlProp);
            method.Validation.RequiredProperties.Add(sourceSiteUrlProp);
            method.InputProperties.Add(sourceLibraryTitleProp);
            method.Validation.RequiredProperties.Add(sourceLibraryTitleProp);
            method.InputProperties.Add(sourceFolderPathProp);
            method.InputProperties.Add(overwriteOrAddVersionProp);

            // The name and folder are those of the document in the current library, as in
            // CopyDocumentFrom.
            AddNameAndFolderProperties(method);

            #endregion

            AddNameAndLinkReturnProperties(method);

            return method;
        }

        /// <summary>
        /// Defines the get share point time zone.
        /// </summary>
        /// <returns></returns>
        private Method DefineGetSharePointTimeZone()
        {
            var sharePointTimeZone = new Method("GetSharePointTimeZone");
            sharePointTimeZone.Type = MethodType.Read;
            sharePointTimeZone.MetaData.DisplayName = Resources.label_GetSharePointTimeZone;

            #region Parameters

            if (SharePointService.Configuration.Dynamic)
            {
                sharePointTimeZone.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            // The only return property is the time zone value that ExecuteGetSharePointTimeZone
            // writes.
            var timeZoneProp = ServiceObjectHelper.SharePointTimeZone(Resources.label_SharePointTimeZone);
            sharePointTimeZone.ReturnProperties.Add(timeZoneProp);

            #endregion

            return sharePointTimeZone;
        }

        /// <summary>
        /// Defines the add group or user permission to document by id.
        /// </summary>
        /// <returns></returns>
        private Method DefineAddGroupOrUserPermissionToDocumentById()
        {
            var groupPermission = new Method("AddGroupOrUserPermissionToDocumentById");
            groupPermission.Type = MethodType.Update;
            groupPermission.MetaData.DisplayName = Resources.label_AddUserOrGroupPermissionToDocumentById;

            #region Parameters

            // The ID and permission level are required; the user or group input stays optional.
            var permissionLevel = ServiceObjectHelper.PermissionLevel(Resources.label_PermissionLevel);
            var user = ServiceObjectHelper.UserOrGroup(Resources.label_UserAndOrGroup);
            var id = SmoSPFields.First(smoField => smoField.InternalName.Equals("ID")).GetProperty();

            if (SharePointService.Configuration.Dynamic)
            {
                groupPermission.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            groupPermission.Validation.RequiredProperties.Add(id);
            groupPermission.Validation.RequiredProperties.Add(permissionLevel);
            groupPermission.InputProperties.Add(id);
            groupPermission.InputProperties.Add(user);
            groupPermission.InputProperties.Add(permissionLevel);


            #endregion

            return groupPermission;
        }

        /// <summary>
        /// Defines the remove group or user permission from document by id.
        /// </summary>
        /// <returns></returns>
        private Method DefineRemoveGroupOrUserPermissionFromDocumentById()
        {
            var removeGroupPermission = new Method("RemoveGroupOrUserPermissionFromDocumentById");
            removeGroupPermission.Type = MethodType.Update;
            removeGroupPermission.MetaData.DisplayName = Resources.label_RemoveGroupOrUserPermissionFromDocumentById;

            #region Parameters

            // Removing a permission needs the ID; the user or group input is optional.
            var user = ServiceObjectHelper.UserOrGroup(Resources.label_UserAndOrGroup);
            var id = SmoSPFields.First(smoField => smoField.InternalName.Equals("ID")).GetProperty();

            if (SharePointService.Configuration.Dynamic)
            {
                removeGroupPermission.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            removeGroupPermission.Validation.RequiredProperties.Add(id);
            removeGroupPermission.InputProperties.Add(id);
            removeGroupPermission.InputProperties.Add(user);

            #endregion

            return removeGroupPermission;
        }

        /// <summary>
        /// Defines the delete unique permission from document by id.
        /// </summary>
        /// <returns></returns>
        private Method DefineDeleteUniquePermissionFromDocumentById()
        {
            var deleteUniquePermission = new Method("DeleteUniquePermissionFromDocumentById");
            deleteUniquePermission.Type = MethodType.Update;
            deleteUniquePermission.MetaData.DisplayName = Resources.label_DeleteUniquePermissionFromDocumentById;

            #region Parameters

            // The ID is the only input and is required.
            var id = SmoSPFields.First(smoField => smoField.InternalName.Equals("ID")).GetProperty();

            if (SharePointService.Configuration.Dynamic)
            {
                deleteUniquePermission.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            deleteUniquePermission.Validation.RequiredProperties.Add(id);
            deleteUniquePermission.InputProperties.Add(id);

            #endregion

            return deleteUniquePermission;
        }

        /// <summary>
        /// Defines the stop inheriting permission on document by id.
        /// </summary>
        /// <returns></returns>
        private Method DefineStopInheritingPermissionOnDocumentById()
        {
            var deleteUniquePermission = new Method("StopInheritingPermissionOnDocumentById");
            deleteUniquePermission.Type = MethodType.Update;
            deleteUniquePermission.MetaData.DisplayName = Resources.label_StopInheritingPermissionOnDocumentById;

            #region Parameters

            // The ID is the only input and is required; the plan performs the break in
            // inheritance.
            var id = SmoSPFields.First(smoField => smoField.InternalName.Equals("ID")).GetProperty();

            if (SharePointService.Configuration.Dynamic)
            {
                deleteUniquePermission.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            deleteUniquePermission.Validation.RequiredProperties.Add(id);
            deleteUniquePermission.InputProperties.Add(id);

            #endregion

            return deleteUniquePermission;
        }

        /// <summary>
        /// Builds the list validation error.
        /// </summary>
        /// <param name="ex">The Exception.</param>
        /// <param name="inputs">The input params.</param>
        /// <returns></returns>
        private string BuildListValidationError(Exception ex, IList<Property> inputs)
        {
            var errorMessageBuilder = new StringBuilder();
            // The message starts with the resource header and then lists each input that has a
            // validation formula.
            errorMessageBuilder.Append(string.Format(CultureInfo.InvariantCulture, Resources.error_ListValidationErrorMessage));

            // LastOrDefault gives null when no input has a validation formula. The separator rule
            // below depends on finding the last such property.
            var lastPropertyInErrorList = inputs.LastOrDefault(p => p.MetaData.ServiceProperties["validationformula"] != null);

            // Each entry is a space and the display name, then " - message" when a validation
            // message exists, then ";" unless it is the last entry. For example, Amount with
            // message "must be positive" and Date without one give the header, " Amount - must be
            // positive; Date" and the closing ".".
            foreach (var property in inputs.Where(p => p.MetaData.ServiceProperties["validationformula"] != null))
            {
                var message = property.MetaData.ServiceProperties["validationmessage"];
                errorMessageBuilder.Append(string.Format(CultureInfo.InvariantCulture, " {0}", property.MetaData.DisplayName));
                if (message != null)
                {
                    errorMessageBuilder.Append(string.Format(CultureInfo.InvariantCulture, " - {0}", message));
                }
                // The separator is left out only for the property equal to the last one with a
                // validation formula.
                if (!property.Equals(lastPropertyInErrorList))
                {
                    errorMessageBuilder.Append(string.Format(CultureInfo.InvariantCulture, ";"));
                }
            }

            // The closing period is appended even when no input has a formula, which leaves the
            // header followed by ".".
            errorMessageBuilder.Append(string.Format(CultureInfo.InvariantCulture, "."));

            var message2 = errorMessageBuilder.ToString();
            return message2;
        }

        /// <summary>
        /// Builds the document not found exception.
        /// </summary>
        /// <param name="ex">The Exception.</param>
        /// <returns></returns>
        private string BuildDocumentNotFoundException(Exception ex)
        {
            var errorMessageBuilder = new StringBuilder();
            // Only the resource message is used; the exception argument is not read.
            errorMessageBuilder.Append(string.Format(CultureInfo.InvariantCulture, Resources.error_DocumentNotFoundErrorMessage));

            return errorMessageBuilder.ToString();
        }

        /// <summary>
        /// Calls the create method.
        /// </summary>
        /// <returns></returns>
        private DataTable CallCreateMethod()
        {
            DataTable returnTable = null;
            var opCtx = (DocumentOperationContext)OperationContext;

            // Exact names are matched first. In the default branch, any name starting with
            // UploadDocument, compared case-insensitively, is treated as a content-type-specific
            // upload.
            switch (opCtx.Method.Name)
            {
                case "UploadDocument":
                    returnTable = ExecuteUploadDocument();
                    break;

                case "CreateFolder":
                    returnTable = ExecuteCreateFolder();
                    break;

                default:
                    if (OperationContext.Method.Name.StartsWith(
                        "UploadDocument",
                        StringComparison.OrdinalIgnoreCase))
                    {
                        #region Get Content Type Name

                        // The content type name is recovered from the display name by removing the
                        // upload prefix plus a space and a space plus the document suffix. If
                        // those labels were "Upload" and "Document", then "Upload Invoice
                        // Document" would give "Invoice".
                        var contentType = opCtx.Method.MetaData.DisplayName
                            .Replace(Resources.label_MethodNamingUpload + " ", string.Empty)
                            .Replace(" " + Resources.labe_MethodNamingDocument, string.Empty);

                        #endregion

                        // The derived name replaces the one that would be resolved from
                        // ContentType and the inputs.
                        returnTable = ExecuteUploadDocument(contentType, opCtx.InputProperties);
                    }
                    break;
            }

            return returnTable;
        }

        /// <summary>
        /// Calls the read method.
        /// </summary>
        /// <returns></returns>
        private DataTable CallReadMethod()
        {
            DataTable returnTable;
            switch (((DocumentOperationContext)OperationContext).Method.Name)
            {
                case "GetDocument":
                    returnTable = ExecuteGetDocument();
                    break;

                case "GetDocumentById":
                    returnTable = ExecuteGetDocumentById();
                    break;

                case "GetDocumentMetadata":
                    returnTable = ExecuteGetDocumentMetadata();
                    break;

                case "GetDocumentMetadataById":
                    returnTable = ExecuteGetDocumentMetadataById();
                    break;

                case "GetDocumentMetadataByIdWithoutLookupValues":
                    returnTable = ExecuteGetDocumentMetadataByIdWithoutLookupValues();
                    break;

                case "GetDocumentMetadataWithoutLookupValues":
                    returnTable = ExecuteGetDocumentMetadataWithoutLookupValues();
                    break;

                case "GetVersion":
                    returnTable = ExecuteGetVersionMethod();
                    break;

                case "GetSharePointTimeZone":
                    returnTable = ExecuteGetSharePointTimeZone();
                    break;

                // An unknown read name gives null rather than an exception.
                default:
                    returnTable = null;
                    break;
            }

            return returnTable;
        }

        /// <summary>
        /// Calls the update method.
        /// </summary>
        /// <returns></returns>
        private DataTable CallUpdateMethod()
        {
            DataTable returnTable = null;
            var opCtx = (DocumentOperationContext)OperationContext;
            // Folder permission names share the void plan path with the document permission names.
            switch (opCtx.Method.Name)
            {
                case "RemoveGroupOrUserPermissionFromDocumentById":
                case "AddGroupOrUserPermissionToDocumentById":
                case "StopInheritingPermissionOnDocumentById":
                case "DeleteUniquePermissionFromDocumentById":
                case "AddGroupOrUserPermissionToFolder":
                case "RemoveGroupOrUserPermissionFromFolder":
                case "StopInheritingPermissionOnFolder":
                case "DeleteUniquePermissionFromFolder":
                    ExecuteVoidOperation();
                    break;

                case "UpdateDocumentMetadata":
                    returnTable = ExecuteUpdateDocumentMetadata();
                    break;

                case "UpdateDocumentMetadataById":
                    returnTable = ExecuteUpdateDocumentMetadataById();
                    break;

                case "RenameDocument":
                    returnTable = ExecuteRenameDocument();
                    break;

                case "RenameDocumentById":
                    returnTable = ExecuteRenameDocumentById();
                    break;

                case "RenameFolder":
                    returnTable = ExecuteRenameFolder();
                    break;

                default:
                    // Names that begin with UpdateDocumentMetadataById but are not exactly equal
                    // to it are content-type-specific updates; the exact name was already handled
                    // above.
                    if (opCtx.Method.Name.StartsWith(
                        "UpdateDocumentMetadataById",
                        StringComparison.OrdinalIgnoreCase))
                    {
                        #region Get Content Type Name

                        // The display name is stripped as for uploads, with the update prefix
                        // instead of the upload prefix.
                        var contentType = opCtx.Method.MetaData.DisplayName
                            .Replace(Resources.label_MethodNamingUpdate + " ", string.Empty)
                            .Replace(" " + Resources.labe_MethodNamingDocument, string.Empty);

                        #endregion

                        returnTable = ExecuteUpdateDocumentMetadataById(contentType, opCtx.InputProperties, opCtx.QueryFields);
                    }
                    break;
            }

            return returnTable;
        }

        /// <summary>
        /// Calls the delete method.
        /// </summary>
        /// <returns></returns>
        private DataTable CallDeleteMethod()
        {
            DataTable returnTable = null;
            // No branch here assigns returnTable, so delete methods always return null.
            switch (((DocumentOperationContext)OperationContext).Method.Name)
            {
                case "DeleteDocument":
                    ExecuteDeleteDocument();
                    break;

                case "DeleteDocumentById":
                    ExecuteDeleteDocumentById();
                    break;

                case "DeleteFolder":
                    ExecuteDeleteFolder();
                    break;

                case "DeleteVersion":
                    // DeleteVersion only runs the plan, while DeleteAllVersions and
                    // DeleteMinorVersions refresh the library and call the version helpers with
                    // the inputs.
                    ExecuteVoidOperation();
                    break;

                case "DeleteAllVersions":
                    ExecuteDeleteAllVersions();
                    break;

                case "DeleteMinorVersions":
                    ExecuteDeleteMinorVersions();
                    break;
            }

            return returnTable;
        }

        /// <summary>
        /// Calls the list method.
        /// </summary>
        /// <returns></returns>
        private DataTable CallListMethod()
        {
            DataTable returnTable = null;
            // List names dispatch to document, version, folder, field and permission readers. An
            // unknown name returns null.
            switch (OperationContext.Method.Name)
            {
                case "GetDocuments":
                    returnTable = ExecuteGetDocuments();
                    break;

                case "GetLookupDocuments":
                    returnTable = ExecuteGetLookupDocuments();
                    break;

                case "GetDocumentsMetadata":
                    returnTable = ExecuteGetDocumentsMetadata();
                    break;

                case "GetDocumentsMetadataWithOptions":
                    returnTable = ExecuteGetDocumentsMetadataWithOptions();
                    break;

                case "GetDocumentsMetaDataForLookup":
                    returnTable = ExecuteGetDocumentsMetaDataForLookup();
                    break;

                case "GetDocumentsMetadataWithoutLookupValues":
                    returnTable = ExecuteGetDocumentsMetadataWithoutLookupValues();
                    break;

                case "GetVersions":
                    returnTable = ExecuteGetVersions();
                    break;

                case "GetFolders":
                    returnTable = ExecuteGetFolders();
                    break;

                case "GetFieldMetaData":
                    returnTable = ExecuteGetFieldMetaData();
                    break;

                case "GetPermissionsOnFolder":
                    returnTable = ExecuteGetPermissionsOnFolder();
                    break;

                case "GetPermissionsOnDocumentById":
                    returnTable = ExecuteGetPermissions();
                    break;

                case "GetDocumentsMetadataByView":
                    returnTable = ExecuteGetDocumentsMetadataByView();
                    break;
            }

            return returnTable;
        }

        /// <summary>
        /// Calls the execute method.
        /// </summary>
        /// <returns></returns>
        private DataTable CallExecuteMethod()
        {
            DataTable returnTable = null;
            // The check-in, publish, approve, checkout-by-id and discard names all run only the
            // plan and return the file link. CheckoutDocument reaches the same helper through
            // ExecuteCheckoutDocument.
            switch (OperationContext.Method.Name)
            {
                case "CheckinMinorVersion":
                case "CheckinMinorVersionById":
                case "CheckinMajorVersion":
                case "CheckinMajorVersionById":
                case "PublishDocument":
                case "PublishDocumentById":
                case "CheckinDocument":
                case "CheckinDocumentById":
                case "UnPublishDocument":
                case "UnPublishDocumentById":
                case "ApproveContent":
                case "ApproveContentById":
                case "CheckoutDocumentById":
                case "DiscardDocumentCheckOutById":
                case "DiscardDocumentCheckOut":
                    returnTable = this.GetFileResultTable();
                    break;

                case "CheckoutDocument":
                    returnTable = ExecuteCheckoutDocument();
                    break;

                case "CopyDocument":
                    returnTable = ExecuteCopyDocument();
                    break;

                case "CopyDocumentById":
                    returnTable = ExecuteCopyDocumentById();
                    break;

                case "CopyDocumentFrom":
                    returnTable = ExecuteCopyDocumentFrom();
                    break;

                case "MoveDocument":
                    returnTable = ExecuteMoveDocument();
                    break;

                case "MoveDocumentById":
                    returnTable = ExecuteMoveDocumentById();
                    break;

                case "MoveDocumentFrom":
                    returnTable = ExecuteMoveDocumentFrom();
                    break;

                case "RestoreVersion":
                    // Restoring a version by name or by id runs only the plan and returns no
                    // table.
                    ExecuteVoidOperation();
                    break;

                case "RestoreVersionById":
                    ExecuteVoidOperation();
                    break;

                case "SaveDocument":
                    // This branch always throws NotSupportedException through ExecuteSaveDocument.
                    ExecuteSaveDocument();
                    break;

                case "RecycleFolder":
                    returnTable = ExecuteRecycleFolder();
                    break;

                case "RestoreFolder":
                    ExecuteRestoreFolder();
                    break;

                case "RecycleDocument":
                    // The plan-based recycle routines return the GUID table. RestoreDocument and
                    // RestoreFolder return nothing.
                    returnTable = ExecuteRecycleDocument();
                    break;

                case "RecycleDocumentById":
                    returnTable = ExecuteRecycleDocumentById();
                    break;

                case "RestoreDocument":
                    ExecuteRestoreDocument();
                    break;

                case "CopyFolder":
                    returnTable = ExecuteCopyFolder();
                    break;

                case "MoveFolder":
                    returnTable = ExecuteMoveFolder();
                    break;
            }

            return returnTable;
        }

        /// <summary>
        /// Gets the list and content type from properties.
        /// </summary>
        private void GetListAndContentTypeFromProperties()
        {
            // Try to get List which may be dynamic return List
            var listId = RuntimeHelper.GetDynamicParameterListId(OperationContext, true);
            // When GetDynamicParameterListId returns a GUID other than Guid.Empty, List is
            // replaced by that list. Otherwise List keeps the value set at construction.
            if (listId != Guid.Empty)
            {
                List = new ListFunctions(Context).GetListById(listId);
            }

            // A content type id found in the service properties replaces ContentType. It is looked
            // up in the List chosen just above, so the list step must run first.
            var contentTypeId = OperationContext.ServiceAssemblyBase.GetServiceProperties().GetServicePropertyValue(PropertyDefinitions.ContentTypeId.Name);
            if (!string.IsNullOrEmpty(contentTypeId))
            {
                var contentTypeFunctions = new ContentTypeFunctions(Context);
                ContentType = contentTypeFunctions.GetContentTypeById(List, contentTypeId);
            }

            #region talk directly to web #951273
            // Load only queues the request for the web's Url and ServerRelativeUrl; the values are
            // fetched on the next ExecuteQuery.
            Context.ClientContext.Load(Context.ClientContext.Web, w => w.Url, w => w.ServerRelativeUrl);
            #endregion
        }

        /// <summary>
        /// Runs the plan, then builds the version table from the executing method's return
        /// properties.
        /// </summary>
        private DataTable ExecuteGetVersionMethod()
        {
            var plan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            plan.ExecutePlan();

            return ExecuteGetVersionMethod(OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        private DataTable ExecuteRenameFolder()
        {
            return RenameFolder();
        }

        private void ExecuteDeleteFolder()
        {
            // The library is refreshed before the folder delete reads its inputs.
            GetListAndContentTypeFromProperties();
            ExecuteDeleteFolder(OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        private void ExecuteDeleteVersion()
        {
            // Refreshes the library, then deletes a version using the executing method's inputs.
            GetListAndContentTypeFromProperties();
            ExecuteDeleteVersionMethod(OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        private void ExecuteDeleteAllVersions()
        {
            // Refreshes the library before all versions are deleted by the input-driven helper.
            GetListAndContentTypeFromProperties();
            ExecuteDeleteAllVersionsMethod(OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        private void ExecuteDeleteMinorVersions()
        {
            // Refreshes the library before the minor versions are deleted.
            GetListAndContentTypeFromProperties();
            ExecuteDeleteMinorVersionMethod(OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        private DataTable ExecuteGetVersions()
        {
            // The plan runs first, and the version list is then shaped by the return properties.
            var plan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            plan.ExecutePlan();

            return ExecuteGetVersionsMethod(OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }
        private DataTable ExecuteGetFolders()
        {
            // The library is refreshed before the folders are read.
            GetListAndContentTypeFromProperties();
            return GetFolders();
        }

        private DataTable ExecuteGetPermissionsOnFolder()
        {
            return GetPermissionsOnFolder();
        }

        /// <summary>
        /// Lists each role assignment from the plan's RoleAssignmentCollection as the principal's
        /// title and a comma-joined list of its role definition names.
        /// </summary>
        private DataTable ExecuteGetPermissions()
        {
            var plan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var planResult = plan.ExecutePlan();

            var returnTable = new DataTable("ResultSet");
            var returnColumn = new DataColumn("K2_Int_UserAndOrGroupDisplay");
            returnTable.Columns.Add(returnColumn);

            returnColumn = new DataColumn("K2_Int_PermissionLevelDisplay");
            returnTable.Columns.Add(returnColumn);

            foreach (var roleAssignment in planResult.Value as RoleAssignmentCollection)
            {
                var principal = roleAssignment.Member;
                var roleCol = roleAssignment.RoleDefinitionBindings;
                var row = returnTable.NewRow();

                var roleDefinitionString = new StringBuilder();
                // Every name except the last is followed by a comma, and the last is appended
                // after the loop. For example, Read, Contribute and Design become
                // "Read,Contribute,Design".
                for (var i = 0; i < roleCol.Count - 1; i++)
                {
                    var role = roleCol[i];
                    roleDefinitionString.Append(role.Name);
                    roleDefinitionString.Append(',');
                }
                roleDefinitionString.Append(roleCol[roleCol.Count - 1].Name);

                row["K2_Int_UserAndOrGroupDisplay"] = principal.Title;
                row["K2_Int_PermissionLevelDisplay"] = roleDefinitionString.ToString();
                returnTable.Rows.Add(row);
            }

            return returnTable;
        }

        private DataTable ExecuteGetFieldMetaData()
        {
            var opCtx = (DocumentOperationContext)OperationContext;

            // The hard cast supplies the method whose fields are described by the field metadata
            // overload.
            return ExecuteGetFieldMetaData(opCtx.Method);
        }

        private void ExecuteRestoreVersion()
        {
            // Refreshes the library before the version restore helper reads its inputs.
            GetListAndContentTypeFromProperties();
            ExecuteRestoreVersionMethod(OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        private DataTable ExecuteRecycleFolder()
        {
            var plan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // Unboxing the plan value to Guid throws if it is null or of another type.
            var recyleBinId = (Guid)plan.ExecutePlan().Value;

            using (var dataTable = new DataTable())
            {
                dataTable.Locale = CultureInfo.InvariantCulture;


                // Unlike document recycling, the folder result always has its column and one row,
                // holding whatever GUID the plan returned.
                dataTable.Columns.Add(PropertyDefinitions.RecycleBinItemId.Name);
                var dataRow = dataTable.NewRow();
                dataRow[PropertyDefinitions.RecycleBinItemId.Name] = recyleBinId;
                dataTable.Rows.Add(dataRow);

                return dataTable;
            }
        }

        private void ExecuteRestoreFolder()
        {
            var plan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // The folder restore happens entirely in the plan; nothing is returned.
            plan.ExecutePlan();
        }

        private DataTable ExecuteCopyFolder()
        {
            // The folder copy takes the executing method's inputs.
            return ExecuteCopyFolder(OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        private DataTable ExecuteMoveFolder()
        {
            // The folder move takes the executing method's inputs, like the folder copy.
            return ExecuteMoveFolder(OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }
        #endregion
    }
}
