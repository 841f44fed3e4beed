/*
 * Exposes SharePoint document-set operations as service object methods and runs whichever one the
 * current request names. DefineMethods registers each method's name, inputs, required properties
 * and returns, mostly built from the SmoSPFields list. At run time ExecuteObject switches on the
 * method's type, a Call*Method helper then switches on its name, and a matching Execute* method
 * produces a DataTable. Most no-argument Execute* methods run the prepared execution plan through
 * TransientPlanExecutor, while rename-by-id, copy and move read the executing method's input
 * properties and call DocumentSetFunctions directly. Once ExecuteObject passes its null check, the
 * context held by the operation context is disposed whether the call returns or throws.
 */
#pragma warning disable CEM0005 // Required sync, returns a .NET type

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocumentSet
{
    using SharePointService = SourceCode.SmartObjects.Services.SharePoint.SharePointService;
    using ListItem = Microsoft.SharePoint.Client.ListItem;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Microsoft.SharePoint.Client;
    using SourceCode.Logging;
    using SourceCode.SharePoint15.Client;
    using SourceCode.SharePoint15.Client.CSOMFunctions;
    using SourceCode.SharePoint15.Client.CSOMFunctions.Bases;
    using SourceCode.SharePoint15.Client.Shared;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument;
    using SourceCode.SmartObjects.Services.SharePoint.Properties;
    using SourceCode.SmartObjects.Services.SharePoint15.Common;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;

    /// <summary>
    /// Executable object for document set.
    /// </summary>
    public partial class DocumentSetExecutableObject : DocumentExecutableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentSetExecutableObject" /> class.
        /// </summary>
        /// <param name="context">SharePoint Context</param>
        /// <param name="svcObject">Service Object</param>
        public DocumentSetExecutableObject(Context context, ServiceObject svcObject)
            : base(context, svcObject)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentSetExecutableObject" /> class.
        /// </summary>
        /// <param name="context">SharePoint15 Context</param>
        /// <param name="sourceLibrary">SharePoint List</param>
        public DocumentSetExecutableObject(Context context, List sourceLibrary)
            : base(context, sourceLibrary)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentSetExecutableObject" /> class.
        /// </summary>
        /// <param name="context">SharePoint15 Context</param>
        /// <param name="sourceLibrary">SharePoint List</param>
        /// <param name="contentType">SharePoint ContentType</param>
        public DocumentSetExecutableObject(Context context, List sourceLibrary, ContentType contentType)
            : base(context, sourceLibrary, contentType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentSetExecutableObject" /> class.
        /// </summary>
        /// <param name="context">SharePoint Context</param>
        /// <param name="spLibrary">SharePoint List</param>
        /// <param name="k2Library">CALRELIO List</param>
        public DocumentSetExecutableObject(Context context, List spLibrary, SharePoint15.Common.Models.K2List k2Library)
            : base(context, spLibrary, k2Library)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentSetExecutableObject" /> class.
        /// </summary>
        /// <param name="context">SharePoint Context</param>
        /// <param name="spLibrary">SharePoint Library</param>
        /// <param name="k2Library">CALRELIO Library</param>
        /// <param name="spContentType">SharePoint Content Type</param>
        /// <param name="k2ContentType">CALRELIO Content Type</param>
        public DocumentSetExecutableObject(Context context, List spLibrary, SharePoint15.Common.Models.K2List k2Library, ContentType spContentType, SharePoint15.Common.Models.Interfaces.IK2ContentType k2ContentType)
            : base(context, spLibrary, k2Library, spContentType, k2ContentType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentSetExecutableObject" /> class.
        /// </summary>
        /// <param name="executionContext">The Execution Context</param>
        public DocumentSetExecutableObject(IOperationContext executionContext)
            : base(executionContext)
        {
            // This constructor serves the run-time path. It keeps the operation context for
            // ExecuteObject and copies the list, content type and SharePoint context out of it.
            // These are the fields that the direct DocumentSetFunctions and RecycleBinFunctions
            // calls further down are built from.
            this.OperationContext = executionContext;
            // The argument must really be a DocumentSetOperationContext. Any other
            // IOperationContext makes this cast throw InvalidCastException, and List, ContentType
            // and Context are then left unset.
            var context = (DocumentSetOperationContext)executionContext;
            this.List = context.List;
            this.ContentType = context.ContentType;
            this.Context = context.Context;
        }

        /// <summary>
        /// Defines the Methods
        /// </summary>
        /// <param name="svcObj">The ServiveObject</param>
        public override void DefineMethods(ServiceObject svcObj)
        {
            // Registers nineteen methods on the service object. The name each Define* method gives
            // its Method is the same string the Call*Method switches compare against Method.Name.
            // If a name is changed in only one of the two places, calls to that method fall
            // through the switch and return no table.
            svcObj.Methods.Create(this.DefineGetDocumentSetsMethod());
            svcObj.Methods.Create(this.DefineCreateDocumentSetMethod());
            svcObj.Methods.Create(this.DefineGetDocumentSetMethod());
            svcObj.Methods.Create(this.DefineGetDocumentSetByIdMethod());
            svcObj.Methods.Create(this.DefineGetDocumentSetDocumentsMethod());
            svcObj.Methods.Create(this.DefineGetDocumentSetDocumentsByIdMethod());
            svcObj.Methods.Create(this.DefineUpdateDocumentSetMethod());
            svcObj.Methods.Create(this.DefineUpdateDocumentSetByIdMethod());
            svcObj.Methods.Create(this.DefineRenameDocumentSetMethod());
            svcObj.Methods.Create(this.DefineRenameDocumentSetByIdMethod());
            svcObj.Methods.Create(this.DefineDeleteDocumentSetMethod());
            svcObj.Methods.Create(this.DefineDeleteDocumentSetByIdMethod());
            svcObj.Methods.Create(this.DefineRecycleDocumentSetMethod());
            svcObj.Methods.Create(this.DefineRecycleDocumentSetByIdMethod());
            svcObj.Methods.Create(this.DefineRestoreDocumentSetMethod());
            svcObj.Methods.Create(this.DefineCopyDocumentSetMethod());
            svcObj.Methods.Create(this.DefineCopyDocumentSetByIdMethod());
            svcObj.Methods.Create(this.DefineMoveDocumentSetMethod());
            svcObj.Methods.Create(this.DefineMoveDocumentSetByIdMethod());
        }

        /// <summary>
        /// Executes the Object
        /// </summary>
        /// <returns>A DataTable</returns>
        /// <exception cref="ArgumentException">Thrown when execution context is not instantaited</exception>
        public override DataTable ExecuteObject()
        {
            // The guard sits outside the try block, so the finally block never runs against a
            // missing context. Without it, the finally block would fail with a
            // NullReferenceException that hides the real cause.
            if (this.OperationContext == null)
            {
                throw new ArgumentException(Resources.error_ExecutionContextNotInstantiated);
            }

            try
            {
                DataTable returnResultTable = null;

                // Dispatch happens in two steps: first on the method type, then on the name inside
                // the helper. A type outside these six cases leaves returnResultTable null. Delete
                // never assigns it either, so every delete returns null to the caller.
                switch (this.OperationContext.Method.Type)
                {
                    case MethodType.Create:
                        returnResultTable = this.CallCreateMethod();
                        break;
                    case MethodType.Read:
                        returnResultTable = this.CallReadMethod();
                        break;
                    case MethodType.Update:
                        returnResultTable = this.CallUpdateMethod();
                        break;
                    case MethodType.Delete:
                        this.CallDeleteMethod();
                        break;
                    case MethodType.List:
                        returnResultTable = this.CallListMethod();
                        break;
                    case MethodType.Execute:
                        returnResultTable = this.CallExecuteMethod();
                        break;
                }

                return returnResultTable;
            }
            catch (Exception ex)
            {
                //// Get Broker defined method name
                string brokerDefinedMethodName = ((DocumentSetOperationContext)this.OperationContext).Method.MetaData.DisplayName;

                // Tags the exception with the failing method's display name under the key "Broker
                // Method". The bare throw rethrows the same exception object with its original
                // stack trace intact.
                ex.Data.Add("Broker Method", brokerDefinedMethodName);

                throw;
            }
            finally
            {
                // Runs on success and on failure alike. The disposed context should not be used by
                // any later call on this instance, including a second ExecuteObject.
                this.OperationContext.Context.Dispose();
            }
        }

        /// <summary>
        /// Calls the create method
        /// </summary>
        /// <returns>A DataTable</returns>
        private DataTable CallCreateMethod()
        {
            DataTable returnResultTable = null;
            string methodName = this.OperationContext.Method.Name;

            // Only CreateDocumentSet is recognised for the Create type; any other name leaves the
            // result null.
            switch (methodName)
            {
                case "CreateDocumentSet":
                    returnResultTable = this.ExecuteCreateDocumentSet();
                    break;
                default:
                    break;
            }

            return returnResultTable;
        }

        /// <summary>
        /// Calls the read method
        /// </summary>
        /// <returns>A DataTable</returns>
        private DataTable CallReadMethod()
        {
            DataTable returnResultTable = null;
            string methodName = this.OperationContext.Method.Name;

            // Reads can target a document set by name (GetDocumentSet) or by ID
            // (GetDocumentSetById); an unrecognised name returns null.
            switch (methodName)
            {
                case "GetDocumentSet":
                    returnResultTable = this.ExecuteGetDocumentSet();
                    break;
                case "GetDocumentSetById":
                    returnResultTable = this.ExecuteGetDocumentSetById();
                    break;
                default:
                    break;
            }

            return returnResultTable;
        }

        /// <summary>
        /// Calls the update method
        /// </summary>
        /// <returns>A DataTable</returns>
        private DataTable CallUpdateMethod()
        {
            DataTable returnResultTable = null;
            string methodName = this.OperationContext.Method.Name;

            // The Update type covers update and rename, because both rename methods are defined
            // with MethodType.Update. All four branches return a table built from the affected
            // item.
            switch (methodName)
            {
                case "UpdateDocumentSet":
                    returnResultTable = this.ExecuteUpdateDocumentSet();
                    break;
                case "UpdateDocumentSetById":
                    returnResultTable = this.ExecuteUpdateDocumentSetById();
                    break;
                case "RenameDocumentSet":
                    returnResultTable = this.ExecuteRenameDocumentSet();
                    break;
                case "RenameDocumentSetById":
                    returnResultTable = this.ExecuteRenameDocumentSetById();
                    break;
                default:
                    break;
            }

            return returnResultTable;
        }

        /// <summary>
        /// Calls the delete method
        /// </summary>
        private void CallDeleteMethod()
        {
            string methodName = this.OperationContext.Method.Name;

            // There is no default case here. An unrecognised delete name does nothing, and
            // ExecuteObject still returns null.
            switch (methodName)
            {
                case "DeleteDocumentSet":
                    this.ExecuteDeleteDocumentSet();
                    break;
                case "DeleteDocumentSetById":
                    this.ExecuteDeleteDocumentSetById();
                    break;
            }
        }

        /// <summary>
        /// Calls the List method
        /// </summary>
        /// <returns>A DataTable</returns>
        private DataTable CallListMethod()
        {
            DataTable returnResultTable = null;
            string methodName = this.OperationContext.Method.Name;

            // The List type covers the set listing and the two document listings. The document
            // listings build their rows through the FileInfoStruct overload of
            // BuildReturnResultTable instead of the ListItem one.
            switch (methodName)
            {
                case "GetDocumentSets":
                    returnResultTable = this.ExecuteGetDocumentSets();
                    break;
                case "GetDocumentSetDocuments":
                    returnResultTable = this.ExecuteGetDocumentSetDocuments();
                    break;
                case "GetDocumentSetDocumentsById":
                    returnResultTable = this.ExecuteGetDocumentSetDocumentsById();
                    break;
                default:
                    break;
            }

            return returnResultTable;
        }

        /// <summary>
        /// Calls the execute method
        /// </summary>
        /// <returns>A DataTable</returns>
        private DataTable CallExecuteMethod()
        {
            DataTable returnResultTable = null;
            string methodName = this.OperationContext.Method.Name;

            // The Execute type covers recycle, restore, copy and move. The restore branch discards
            // any result, so RestoreDocumentSet always returns null.
            switch (methodName)
            {
                case "RecycleDocumentSet":
                    returnResultTable = this.ExecuteRecycleDocumentSet();
                    break;
                case "RecycleDocumentSetById":
                    returnResultTable = this.ExecuteRecycleDocumentSetById();
                    break;
                case "RestoreDocumentSet":
                    this.ExecuteRestoreDocumentSet();
                    break;
                case "CopyDocumentSet":
                    returnResultTable = this.ExecuteCopyDocumentSet();
                    break;
                case "CopyDocumentSetById":
                    returnResultTable = this.ExecuteCopyDocumentSetById();
                    break;
                case "MoveDocumentSet":
                    returnResultTable = this.ExecuteMoveDocumentSet();
                    break;
                case "MoveDocumentSetById":
                    returnResultTable = this.ExecuteMoveDocumentSetById();
                    break;
                default:
                    break;
            }

            return returnResultTable;
        }

        /// <summary>
        /// Builds the link to item result table
        /// </summary>
        /// <param name="item">The List Item</param>
        /// <returns>A DataTable</returns>
        private DataTable BuildLinkToItemTable(Microsoft.SharePoint.Client.ListItem item)
        {
            // Builds a table named ResultSet with one LinkToItem column and one row. Rename, copy,
            // move and the input-based update overloads return through this table, and it matches
            // the single LinkToItem return property those methods declare.
            DataTable dt = new DataTable("ResultSet");
            DataRow newlyCreatedRow = dt.NewRow();

            dt.Columns.Add("LinkToItem");
            // The link value comes from the list-item base helper. It is computed for the supplied
            // item together with this object's ContentType.
            newlyCreatedRow["LinkToItem"] = Operations.SPListItem.Base.ListItemExecutableObjectBase.GetLinkToDocumentSetValue(item, this.ContentType, false);
            dt.Rows.Add(newlyCreatedRow);

            return dt;
        }

        /// <summary>
        /// Creates a table row holding the values of the return properties for a document.
        /// </summary>
        /// <param name="dt">The specified <see cref="DataTable"/>.</param>
        /// <param name="document">File Document.</param>
        /// <param name="returns">The specified <see cref="IList{Property}"/>.</param>
        internal override void CreateTableRowForFields(DataTable dt, FileInfoStruct document, IList<Property> returns)
        {
            // Builds one row for one document. The caller's table must already have a column for
            // every property name in returns, or the row indexer throws ArgumentException. Each
            // property is filled by the first source that applies: file content, then a special
            // field, then the item's own field value.
            DataRow dr = dt.NewRow();
            foreach (var p in returns)
            {
                // The match on "File" is case-sensitive. Only a typeasstring value that is exactly
                // "File" gets the file's name and content, and every other property falls through
                // to field handling.
                var fileTypeObject = p.MetaData.ServiceProperties["typeasstring"];
                if (fileTypeObject != null && fileTypeObject.ToString().Equals("File"))
                {
                    var fileProperty = new ServiceSDK.Objects.FileProperty(document.File.Name);
                    // The content is Base64-encoded. For example, file bytes {1, 2, 3} become
                    // "AQID". The cell receives the FileProperty's Value, not the raw Base64
                    // string.
                    fileProperty.Content = Convert.ToBase64String(document.FileContents);
                    dr[p.Name] = ((Property)fileProperty).Value;
                    continue;
                }

                // AddSpecialFieldValue gets the first chance at each property. The plain field
                // value is written only when it returns false and the item's FieldValues contains
                // that exact name. A property that matches neither leaves its cell as DBNull.
                var r = this.AddSpecialFieldValue(document.ListItem, dr, p);
                if (r is false && document.ListItem.FieldValues.ContainsKey(p.Name))
                {
                    this.AddFieldValue(dr, p, document.ListItem, false, string.Empty);
                }
            }

            // The row is added even when none of its properties was filled, so each document
            // listed gets one row.
            dt.Rows.Add(dr);
        }

        /// <summary>
        /// The Execute Create Document Set
        /// </summary>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteCreateDocumentSet()
        {
            // The prepared plan creates the set, and its Value must be the new ListItem or the
            // cast throws. The item is wrapped in a one-element array so the list-based result
            // builder can be reused.
            var executor = new TransientPlanExecutor(this.OperationContext.ExecutionPlan);
            var item = (ListItem)executor.ExecutePlan().Value;
            return this.BuildReturnResultTable(new[] { item }, this.OperationContext);
        }

        /// <summary>
        /// The Execute Create Document Set
        /// </summary>
        /// <param name="inputs">The inputs</param>
        /// <param name="returns">The return values list</param>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteCreateDocumentSet(IList<Property> inputs, IList<Property> returns)
        {
            // The input-based create binds DocumentSetFunctions to this list and content type.
            // Only the inputs that carry values are turned into runtime fields, and these become
            // the new set's field values.
            var csomFunctions = new DocumentSetFunctions(this.Context, this.List, this.ContentType);
            var runtimeFields = RuntimeHelper.GetPopulatedInputPropertiesAsRumtimeFields(this.Context, inputs);

            // The Folder input chooses where the set is created.
            string folder = Operations.SPListItem.Base.ListItemExecutableObjectBase.GetFolderValue(inputs);

            return this.BuildReturnResultTable(new[] { csomFunctions.CreateDocumentSet(folder, runtimeFields) }, this.OperationContext);
        }

        /// <summary>
        /// The Execute Get Document Sets
        /// </summary>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteGetDocumentSets()
        {
            // The plan performs the query. The as cast yields null instead of throwing when Value
            // is not an IList<ListItem>, and that null goes straight to BuildReturnResultTable.
            var executor = new TransientPlanExecutor(this.OperationContext.ExecutionPlan);

            var resultItems = executor.ExecutePlan().Value as IList<ListItem>;

            // The total count is read from the plan's data rather than from the number of items
            // returned. IncludeTotalRecordCount is switched on so that the service package carries
            // this total alongside the rows.
            int numberOfResultsAvailable = this.OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData.TotalRecordCount;

            this.OperationContext.ServiceAssemblyBase.TotalRecordCount = numberOfResultsAvailable;
            this.OperationContext.ServiceAssemblyBase.ServicePackage.IncludeTotalRecordCount = true;

            return this.BuildReturnResultTable(resultItems, this.OperationContext);
        }

        /// <summary>
        /// The Execute Get Document Sets
        /// </summary>
        /// <param name="method">The ServiceObject Method</param>
        /// <param name="inputs">The inputs</param>
        /// <param name="returns">The return values list</param>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteGetDocumentSets(Method method, IList<Property> inputs, IList<Property> returns)
        {
            var csomFunctions = new DocumentSetFunctions(this.Context, this.List, this.ContentType);
            var runtimeFields = RuntimeHelper.GetPopulatedInputPropertiesAsRumtimeFields(this.Context, inputs);

            // When the row-limit input is absent, the configured DocumentsThrottle is used.
            // Recursive defaults to false, and the folder comes from the Folder input.
            uint rowLimit = (uint)SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue("K2_Int_RowLimit", inputs, SharePointService.Configuration.DocumentsThrottle);
            bool recursive = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<bool>("K2_Int_Recursive", inputs, false);
            string folder = Operations.SPListItem.Base.ListItemExecutableObjectBase.GetFolderValue(inputs);

            // A filter is applied only when the method carries a non-empty filter string. That
            // string is parsed into a logical filter and converted to CAML against runtime fields
            // built from all the inputs.
            if (string.IsNullOrEmpty(method.Filter) is false)
            {
                var k2Filter = SourceCode.SmartObjects.Services.SharePoint15.Common.FilterObjects.GetLogicalFilter(method.Filter);
                var filterRtFields = RuntimeHelper.BuildBasicRuntimeFieldListFromProperties(inputs);
                // The filter is assigned through the ListItemBaseFunctions type and must be set
                // before GetDocumentSets runs the query on the next line.
                var convertedFilter = new CAMLLogicalFilter(k2Filter, filterRtFields);
                ((ListItemBaseFunctions)csomFunctions).Filter = convertedFilter;
            }

            var results = csomFunctions.GetDocumentSets(folder, runtimeFields, rowLimit, recursive);

            return this.BuildReturnResultTable(results, this.OperationContext);
        }

        /// <summary>
        /// The Execute Get Document Set
        /// </summary>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteGetDocumentSet()
        {
            // The plan looks up one set, and its Value must be a ListItem or the cast throws.
            var executor = new TransientPlanExecutor(this.OperationContext.ExecutionPlan);

            var item = (ListItem)executor.ExecutePlan().Value;

            return this.BuildReturnResultTable(new[] { item }, this.OperationContext);
        }

        /// <summary>
        /// The Execute Get Document Set
        /// </summary>
        /// <param name="inputs">The inputs</param>
        /// <param name="returns">The return values list</param>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteGetDocumentSet(IList<Property> inputs, IList<Property> returns)
        {
            var csomFunctions = new DocumentSetFunctions(this.Context, this.List, this.ContentType);

            // LinkFilename names the set to fetch and defaults to an empty string when absent. The
            // folder narrows where the lookup searches.
            string documentSetName = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<string>("LinkFilename", inputs, string.Empty);

            string folder = Operations.SPListItem.Base.ListItemExecutableObjectBase.GetFolderValue(inputs);

            ListItem item = null;

            item = csomFunctions.GetDocumentSet(documentSetName, folder, false);
            // A missing set raises an Exception whose message is the error_DocSetNotFound resource
            // filled with the requested name. The caller therefore gets an error rather than an
            // empty table.
            if (item is null)
            {
                throw new Exception(string.Format(Resources.error_DocSetNotFound, documentSetName));
            }

            return this.BuildReturnResultTable(new[] { item }, this.OperationContext);
        }

        /// <summary>
        /// The Execute Get Document Set By Id
        /// </summary>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteGetDocumentSetById()
        {
            // The by-ID read runs its own prepared plan, which returns a single ListItem in the
            // same shape as the by-name read.
            var executor = new TransientPlanExecutor(this.OperationContext.ExecutionPlan);

            var item = (ListItem)executor.ExecutePlan().Value;

            return this.BuildReturnResultTable(new[] { item }, this.OperationContext);
        }

        /// <summary>
        /// The Execute Get Document Set By Id
        /// </summary>
        /// <param name="inputs">The inputs</param>
        /// <param name="returns">The return values list</param>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteGetDocumentSetById(IList<Property> inputs, IList<Property> returns)
        {
            var csomFunctions = new DocumentSetFunctions(this.Context, this.List, this.ContentType);
            // ID defaults to 0 when the input is absent. An absent ID that matches no set
            // therefore produces the not-found message formatted with "0".
            int docSetId = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<int>("ID", inputs, 0);

            ListItem item = null;
            item = csomFunctions.GetDocumentSet(docSetId);
            if (item is null)
            {
                throw new Exception(string.Format(Resources.error_DocSetNotFound, docSetId.ToString()));
            }

            return this.BuildReturnResultTable(new[] { item }, this.OperationContext);
        }

        /// <summary>
        /// The Execute Get Document Set Documents
        /// </summary>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteGetDocumentSetDocuments()
        {
            // The plan's Value must be an enumerable of FileInfoStruct or the cast throws. The
            // executing method's return properties pick which columns CreateTableRowForFields
            // fills for each document.
            var executor = new TransientPlanExecutor(this.OperationContext.ExecutionPlan);

            var docSetDocuments = executor.ExecutePlan();

            return this.BuildReturnResultTable((IEnumerable<FileInfoStruct>)docSetDocuments.Value, this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// The Execute Get Document Set Documents
        /// </summary>
        /// <param name="inputs">The inputs</param>
        /// <param name="returns">The return values list</param>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteGetDocumentSetDocuments(IList<Property> inputs, IList<Property> returns)
        {
            var csomFunctions = new DocumentSetFunctions(this.Context, this.List, this.ContentType);

            // Documents are found through their set's LinkFilename, which defaults to empty, and
            // the Folder input.
            string documentSetName = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<string>("LinkFilename", inputs, string.Empty);

            string folder = Operations.SPListItem.Base.ListItemExecutableObjectBase.GetFolderValue(inputs);

            // Unlike the plan path, this overload uses the returns list its caller passes in, not
            // the executing method's properties.
            return this.BuildReturnResultTable(csomFunctions.GetDocumentSetDocuments(documentSetName, folder), returns);
        }

        /// <summary>
        /// The Execute Get Document Set Documents by Id
        /// </summary>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteGetDocumentSetDocumentsById()
        {
            // Works the same as the by-name listing, but the prepared plan locates the set by ID.
            var executor = new TransientPlanExecutor(this.OperationContext.ExecutionPlan);

            var docSetDocuments = executor.ExecutePlan();

            return this.BuildReturnResultTable((IEnumerable<FileInfoStruct>)docSetDocuments.Value, this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// The Execute Get Document Set Documents by Id
        /// </summary>
        /// <param name="inputs">The inputs</param>
        /// <param name="returns">The return values list</param>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteGetDocumentSetDocumentsById(IList<Property> inputs, IList<Property> returns)
        {
            var csomFunctions = new DocumentSetFunctions(this.Context, this.List, this.ContentType);
            // ID defaults to 0 when the input is absent.
            int id = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<int>("ID", inputs, 0);

            return this.BuildReturnResultTable(csomFunctions.GetDocumentSetDocuments(id), returns);
        }

        /// <summary>
        /// The Execute Update Document Set
        /// </summary>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteUpdateDocumentSet()
        {
            var executor = new TransientPlanExecutor(this.OperationContext.ExecutionPlan);

            // The plan applies the update and must yield the ListItem. The result table comes from
            // BuildIdAndLinkToItemResultTableForDocumentSet, which carries more than the link-only
            // table the input-based overload returns.
            var item = (ListItem)executor.ExecutePlan().Value;

            return this.BuildIdAndLinkToItemResultTableForDocumentSet(item);
        }

        /// <summary>
        /// The Execute Update Document Set
        /// </summary>
        /// <param name="inputs">The inputs</param>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteUpdateDocumentSet(IList<Property> inputs)
        {
            var csomFunctions = new DocumentSetFunctions(this.Context, this.List, this.ContentType);
            // Only populated inputs become runtime fields, so only those fields are passed to
            // UpdateDocumentSet.
            var runtimeFields = RuntimeHelper.GetPopulatedInputPropertiesAsRumtimeFields(this.Context, inputs);

            string documentSetName = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<string>("LinkFilename", inputs, string.Empty);

            string folder = Operations.SPListItem.Base.ListItemExecutableObjectBase.GetFolderValue(inputs);

            // The set is found by LinkFilename (default empty) and Folder. The ListItem that
            // UpdateDocumentSet returns supplies the link.
            return this.BuildLinkToItemTable(csomFunctions.UpdateDocumentSet(documentSetName, folder, runtimeFields));
        }

        /// <summary>
        /// The Execute Update Document Set
        /// </summary>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteUpdateDocumentSetById()
        {
            var executor = new TransientPlanExecutor(this.OperationContext.ExecutionPlan);

            // Same shape as the by-name plan update: the plan must yield a ListItem, and the table
            // holds its ID and link.
            var item = (ListItem)executor.ExecutePlan().Value;

            return this.BuildIdAndLinkToItemResultTableForDocumentSet(item);
        }

        /// <summary>
        /// Executes the update document set record for the specified method.
        /// </summary>
        /// <param name="inputs">The inputs</param>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteUpdateDocumentSetById(IList<Property> inputs)
        {
            var csomFunctions = new DocumentSetFunctions(this.Context, this.List, this.ContentType);
            var runtimeFields = RuntimeHelper.GetPopulatedInputPropertiesAsRumtimeFields(this.Context, inputs);

            // The target is found by ID, which defaults to 0. The populated inputs are the new
            // field values.
            int id = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<int>("ID", inputs, 0);

            return this.BuildLinkToItemTable(csomFunctions.UpdateDocumentSet(id, runtimeFields));
        }

        /// <summary>
        /// The Execute Delete Document Set
        /// </summary>
        private void ExecuteDeleteDocumentSet()
        {
            var executor = new TransientPlanExecutor(this.OperationContext.ExecutionPlan);

            // The plan carries out the delete, and its Value is ignored.
            executor.ExecutePlan();
        }

        /// <summary>
        /// The Execute Delete Document Set
        /// </summary>
        /// <param name="inputs">The inputs</param>
        private void ExecuteDeleteDocumentSet(IList<Property> inputs)
        {
            var csomFunctions = new DocumentSetFunctions(this.Context, this.List, this.ContentType);

            // The target is the set named by LinkFilename (default empty) in the given folder.
            string documentSetName = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<string>("LinkFilename", inputs, string.Empty);

            string folder = Operations.SPListItem.Base.ListItemExecutableObjectBase.GetFolderValue(inputs);

            csomFunctions.DeleteDocumentSet(documentSetName, folder);
        }

        /// <summary>
        /// The Execute Delete Document Set
        /// </summary>
        private void ExecuteDeleteDocumentSetById()
        {
            var executor = new TransientPlanExecutor(this.OperationContext.ExecutionPlan);

            // The plan deletes by ID, and any Value it returns is ignored.
            executor.ExecutePlan();
        }

        /// <summary>
        /// The Execute Delete Document Set
        /// </summary>
        /// <param name="inputs">The inputs</param>
        private void ExecuteDeleteDocumentSetById(IList<Property> inputs)
        {
            var csomFunctions = new DocumentSetFunctions(this.Context, this.List, this.ContentType);

            // ID defaults to 0 when the input is absent.
            int id = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<int>("ID", inputs, 0);

            csomFunctions.DeleteDocumentSet(id);
        }

        /// <summary>
        /// The Execute Recycle Document Set
        /// </summary>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteRecycleDocumentSet()
        {
            var executor = new TransientPlanExecutor(this.OperationContext.ExecutionPlan);

            // The plan's Value, rendered with ToString, must be a GUID string. Otherwise
            // Guid.Parse throws FormatException, and a null Value throws NullReferenceException.
            // This GUID is the recycle-bin entry that RestoreDocumentSet accepts.
            var result = Guid.Parse(executor.ExecutePlan()
                .Value.ToString());

            return this.BuildReturnRecycleReturnTable(result);
        }

        /// <summary>
        /// The Execute Recycle Document Set
        /// </summary>
        /// <param name="inputs">The inputs</param>
        /// <param name="list">The SharePoint List</param>
        /// <returns>
        /// A DataTable
        /// </returns>
        private DataTable ExecuteRecycleDocumentSet(IList<Property> inputs, List list)
        {
            // Recycling goes through RecycleBinFunctions, which is bound only to the context. The
            // list comes from the list parameter rather than this.List.
            var csomFunctions = new RecycleBinFunctions(this.Context);

            Guid result = new Guid();

            string documentSetName = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<string>("LinkFilename", inputs, string.Empty);

            string folder = Operations.SPListItem.Base.ListItemExecutableObjectBase.GetFolderValue(inputs);

            // The set is chosen by content type, LinkFilename (default empty) and folder. The GUID
            // returned identifies its recycle-bin entry.
            result = csomFunctions.RecycleDocumentSet(list, this.ContentType, documentSetName, folder);

            // The column name is the same property name that ExecuteRestoreDocumentSet reads, so
            // this returned value can be passed straight back to restore the set.
            DataTable dt = new DataTable
            {
                Columns = { "K2_Int_RecycleBinGuid" },
            };

            DataRow newlyCreatedRow = dt.NewRow();
            newlyCreatedRow["K2_Int_RecycleBinGuid"] = result;
            dt.Rows.Add(newlyCreatedRow);

            return dt;
        }

        /// <summary>
        /// The Execute Recycle Document Set
        /// </summary>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteRecycleDocumentSetById()
        {
            var executor = new TransientPlanExecutor(this.OperationContext.ExecutionPlan);
            // Same as the by-name recycle: the plan's Value must render as a GUID string or
            // Guid.Parse throws.
            var result = Guid.Parse(executor.ExecutePlan()
                .Value.ToString());

            return this.BuildReturnRecycleReturnTable(result);
        }

        /// <summary>
        /// The Execute Recycle Document Set By Id
        /// </summary>
        /// <param name="inputs">The inputs</param>
        /// <param name="list">The SharePoint List</param>
        /// <returns>
        /// A DataTable
        /// </returns>
        private DataTable ExecuteRecycleDocumentSetById(IList<Property> inputs, List list)
        {
            var csomFunctions = new RecycleBinFunctions(this.Context);

            Guid result = new Guid();

            // ID defaults to 0 when the input is absent.
            int id = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<int>("ID", inputs, 0);

            result = csomFunctions.RecycleDocumentSet(list, this.ContentType, id);

            // This builds the same one-column, one-row GUID table as the by-name input overload.
            DataTable dt = new DataTable
            {
                Columns = { "K2_Int_RecycleBinGuid" },
            };

            DataRow newlyCreatedRow = dt.NewRow();
            newlyCreatedRow["K2_Int_RecycleBinGuid"] = result;
            dt.Rows.Add(newlyCreatedRow);

            return dt;
        }

        /// <summary>
        /// The Execute Restore Document Set
        /// </summary>
        private void ExecuteRestoreDocumentSet()
        {
            var executor = new TransientPlanExecutor(this.OperationContext.ExecutionPlan);

            // The plan performs the restore. Nothing is returned, which matches CallExecuteMethod
            // discarding this branch's result.
            executor.ExecutePlan();
        }

        /// <summary>
        /// The Execute Restore Document Set
        /// </summary>
        /// <param name="inputs">The inputs</param>
        internal void ExecuteRestoreDocumentSet(IList<Property> inputs)
        {
            var csomFunctions = new RecycleBinFunctions(this.Context);

            // The recycle-bin GUID is read as a string. The Guid constructor throws
            // FormatException for text that is not a GUID and ArgumentNullException for null.
            Guid recycleBinId = new Guid(SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<string>("K2_Int_RecycleBinGuid", inputs));

            csomFunctions.RestoreItem(recycleBinId);
        }

        /// <summary>
        /// The Execute Rename Document Set
        /// </summary>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteRenameDocumentSet()
        {
            var executor = new TransientPlanExecutor(this.OperationContext.ExecutionPlan);

            // The plan renames the set and must yield its ListItem, whose link is returned.
            var item = (ListItem)executor.ExecutePlan().Value;

            return this.BuildLinkToItemTable(item);
        }

        /// <summary>
        /// The Execute Rename Document Set
        /// </summary>
        /// <param name="inputs">The inputs</param>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteRenameDocumentSet(IList<Property> inputs)
        {
            var csomFunctions = new DocumentSetFunctions(this.Context, this.List, this.ContentType);

            // LinkFilename identifies the current set and defaults to empty. K2_Int_NewName holds
            // the new name and has no default supplied.
            string documentSetName = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<string>("LinkFilename", inputs, string.Empty);
            string newDocumentSetName = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<string>("K2_Int_NewName", inputs);

            string folder = Operations.SPListItem.Base.ListItemExecutableObjectBase.GetFolderValue(inputs);

            // The link is built from the ListItem that RenameDocumentSet returns, so it reflects
            // the item after the rename.
            return this.BuildLinkToItemTable(csomFunctions.RenameDocumentSet(documentSetName, folder, newDocumentSetName));
        }

        /// <summary>
        /// The Execute Rename Document Set By Id
        /// </summary>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteRenameDocumentSetById()
        {
            // No execution plan is used here. The executing method's input properties are read and
            // handed to the overload below.
            return this.ExecuteRenameDocumentSetById(this.OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        /// <summary>
        /// The Execute Rename Document Set By Id
        /// </summary>
        /// <param name="inputs">The inputs</param>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteRenameDocumentSetById(IList<Property> inputs)
        {
            var csomFunctions = new DocumentSetFunctions(this.Context, this.List, this.ContentType);

            // ID defaults to 0. The new name is read from K2_Int_NewName, and both are required by
            // the method definition.
            int id = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<int>("ID", inputs, 0);
            string newDocumentSetName = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<string>("K2_Int_NewName", inputs);

            return this.BuildLinkToItemTable(csomFunctions.RenameDocumentSet(id, newDocumentSetName));
        }

        /// <summary>
        /// The Execute Copy Document Set
        /// </summary>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteCopyDocumentSet()
        {
            // Copy bypasses the execution plan and works from the executing method's input
            // properties.
            return this.ExecuteCopyDocumentSet(this.OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        /// <summary>
        /// The Execute Copy Document Set
        /// </summary>
        /// <param name="inputs">The inputs</param>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteCopyDocumentSet(IList<Property> inputs)
        {
            // The source set is identified by LinkFilename (default empty) and its folder. The
            // destination is identified by site URL, list title and folder path.
            string documentSetName = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<string>("LinkFilename", inputs, string.Empty);
            string sourceFolder = Operations.SPListItem.Base.ListItemExecutableObjectBase.GetFolderValue(inputs);
            string destinationSiteUrl = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<string>("K2_Int_DestinationSiteUrl", inputs);
            string destinationStringId = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<string>("K2_Int_DestinationListTitle", inputs);
            string destinationFolder = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<string>("K2_Int_DestinationFolderPath", inputs);
            // Overwrite-or-update-version defaults to false when the input is absent.
            bool overwriteOrUpdateVersion = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<bool>("K2_Int_OverwriteOrUpdateVersion", inputs, false);
            bool ignoreConflicts = !SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<bool>("K2_Int_IgnoreConflicts", inputs, true);

            // The functions are bound to this object's list and content type, which form the
            // source side of the copy.
            var csomFunctions = new DocumentSetFunctions(this.Context, this.List, this.ContentType);

            // The result table holds the link of the ListItem that CopyDocumentSet returns.
            return this.BuildLinkToItemTable(csomFunctions.CopyDocumentSet(documentSetName, sourceFolder, destinationSiteUrl, destinationStringId, destinationFolder, overwriteOrUpdateVersion, ignoreConflicts));
        }

        /// <summary>
        /// The Execute Copy Document Set
        /// </summary>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteCopyDocumentSetById()
        {
            // Like the by-name copy, this reads the executing method's inputs directly instead of
            // running a plan.
            return this.ExecuteCopyDocumentSetById(this.OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        /// <summary>
        /// The Execute Copy Document Set
        /// </summary>
        /// <param name="inputs">The inputs</param>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteCopyDocumentSetById(IList<Property> inputs)
        {
            // The source is identified by ID, which defaults to 0. The destination inputs are read
            // the same way as in the by-name copy.
            int documentSetId = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<int>("ID", inputs, 0);
            string destinationSiteUrl = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<string>("K2_Int_DestinationSiteUrl", inputs);
            string destinationStringId = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<string>("K2_Int_DestinationListTitle", inputs);
            string destinationFolder = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<string>("K2_Int_DestinationFolderPath", inputs);
            bool overwriteOrUpdateVersion = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<bool>("K2_Int_OverwriteOrUpdateVersion", inputs, false);
            bool ignoreConflicts = !SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<bool>("K2_Int_IgnoreConflicts", inputs, true);

            var csomFunctions = new DocumentSetFunctions(this.Context, this.List, this.ContentType);

            // The result table holds the link of the ListItem that CopyDocumentSet returns.
            return this.BuildLinkToItemTable(csomFunctions.CopyDocumentSet(documentSetId, destinationSiteUrl, destinationStringId, destinationFolder, overwriteOrUpdateVersion, ignoreConflicts));
        }

        /// <summary>
        /// The Execute Move Document Set
        /// </summary>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteMoveDocumentSet()
        {
            // Move also skips the execution plan and reads the executing method's input
            // properties.
            return this.ExecuteMoveDocumentSet(this.OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        /// <summary>
        /// The Execute Move Document Set
        /// </summary>
        /// <param name="inputs">The inputs</param>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteMoveDocumentSet(IList<Property> inputs)
        {
            // Takes the same inputs as the by-name copy. The only difference is that
            // MoveDocumentSet is called instead of CopyDocumentSet.
            string documentSetName = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<string>("LinkFilename", inputs, string.Empty);
            string sourceFolder = Operations.SPListItem.Base.ListItemExecutableObjectBase.GetFolderValue(inputs);
            string destinationSiteUrl = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<string>("K2_Int_DestinationSiteUrl", inputs);
            string destinationStringId = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<string>("K2_Int_DestinationListTitle", inputs);
            string destinationFolder = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<string>("K2_Int_DestinationFolderPath", inputs);
            bool overwriteOrUpdateVersion = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<bool>("K2_Int_OverwriteOrUpdateVersion", inputs, false);
            bool ignoreConflicts = !SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<bool>("K2_Int_IgnoreConflicts", inputs, true);

            var csomFunctions = new DocumentSetFunctions(this.Context, this.List, this.ContentType);

            // The link is built from the ListItem that MoveDocumentSet returns.
            return this.BuildLinkToItemTable(csomFunctions.MoveDocumentSet(documentSetName, sourceFolder, destinationSiteUrl, destinationStringId, destinationFolder, overwriteOrUpdateVersion, ignoreConflicts));
        }

        /// <summary>
        /// The Execute Move Document Set
        /// </summary>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteMoveDocumentSetById()
        {
            // Like the other direct methods, this reads the executing method's inputs instead of
            // running a plan.
            return this.ExecuteMoveDocumentSetById(this.OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        /// <summary>
        /// The Execute Move Document Set
        /// </summary>
        /// <param name="inputs">The inputs</param>
        /// <returns>A DataTable</returns>
        private DataTable ExecuteMoveDocumentSetById(IList<Property> inputs)
        {
            // The source is identified by ID, which defaults to 0. The destination, overwrite and
            // conflict inputs are read as in the by-name move.
            int documentSetId = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<int>("ID", inputs, 0);
            string destinationSiteUrl = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<string>("K2_Int_DestinationSiteUrl", inputs);
            string destinationStringId = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<string>("K2_Int_DestinationListTitle", inputs);
            string destinationFolder = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<string>("K2_Int_DestinationFolderPath", inputs);
            bool overwriteOrUpdateVersion = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<bool>("K2_Int_OverwriteOrUpdateVersion", inputs, false);
            bool ignoreConflicts = !SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper.GetPropertyValue<bool>("K2_Int_IgnoreConflicts", inputs, true);

            var csomFunctions = new DocumentSetFunctions(this.Context, this.List, this.ContentType);

            return this.BuildLinkToItemTable(csomFunctions.MoveDocumentSet(documentSetId, destinationSiteUrl, destinationStringId, destinationFolder, overwriteOrUpdateVersion, ignoreConflicts));
        }

        /// <summary>
        /// Defines the Get Method.
        /// </summary>
        /// <returns>The SmartObject Method</returns>
        private Method DefineGetDocumentSetsMethod()
        {
            // Defines the set listing. Its name "GetDocumentSets" is the key CallListMethod
            // switches on.
            var result = new Method("GetDocumentSets") { Type = MethodType.List };

            result.MetaData.DisplayName = Resources.label_GetDocumentSets;

            // In Dynamic mode a site URL method parameter is added. Every definition in this class
            // repeats this check.
            if (SharePointService.Configuration.Dynamic)
            {
                result.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            // The recursive flag is added first. Every field except FileLeafRef, ContentType,
            // ContentTypeId and LinkToItem then becomes an input property.
            result.InputProperties.Add(ServiceObjectHelper.RecursiveProp(Resources.label_Recursive));
            foreach (var prop in this.SmoSPFields
                .Where(f => !f.InternalName.Equals("FileLeafRef"))
                .Where(f => !f.InternalName.Equals("ContentType"))
                .Where(f => !f.InternalName.Equals("ContentTypeId"))
                .Where(f => !f.InternalName.Equals("LinkToItem")))
            {
                result.InputProperties.Add(prop.GetProperty());
            }

            // All fields are returned, including the four left out of the inputs.
            foreach (var prop in this.SmoSPFields)
            {
                result.ReturnProperties.Add(prop.GetProperty());
            }

            return result;
        }

        /// <summary>
        /// Defines the Get Document Set Documents.
        /// </summary>
        /// <returns>The SmartObject Method</returns>
        private Method DefineGetDocumentSetDocumentsMethod()
        {
            // Defines the document listing by set name. Its return columns are the fields that
            // CreateTableRowForFields fills for each document.
            var result = new Method("GetDocumentSetDocuments") { Type = MethodType.List };

            result.MetaData.DisplayName = Resources.label_GetDocumentsInDocumentSet;

            if (SharePointService.Configuration.Dynamic)
            {
                result.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            // First throws InvalidOperationException if SmoSPFields has no LinkFilename or Folder
            // field. Every definition that uses First below relies on the same fields being
            // present.
            var linkFilename = this.SmoSPFields.First(f => f.InternalName.Equals("LinkFilename"))
                .GetProperty();
            var folderPath = this.SmoSPFields.First(f => f.InternalName.Equals("Folder"))
                .GetProperty();

            // LinkFilename is required and Folder stays optional.
            result.Validation.RequiredProperties.Add(linkFilename);
            result.InputProperties.Add(linkFilename);
            result.InputProperties.Add(folderPath);

            foreach (var prop in this.SmoSPFields)
            {
                result.ReturnProperties.Add(prop.GetProperty());
            }

            return result;
        }

        /// <summary>
        /// Defines the Get Document Set Documents by Id.
        /// </summary>
        /// <returns>The SmartObject Method</returns>
        private Method DefineGetDocumentSetDocumentsByIdMethod()
        {
            // Defines the document listing by ID. ID is its only input and it is required.
            var result = new Method("GetDocumentSetDocumentsById") { Type = MethodType.List };

            result.MetaData.DisplayName = Resources.label_GetDocumentsInDocumentSetById;

            if (SharePointService.Configuration.Dynamic)
            {
                result.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            var id = this.SmoSPFields.First(f => f.InternalName.Equals("ID"))
                .GetProperty();

            result.Validation.RequiredProperties.Add(id);
            result.InputProperties.Add(id);

            foreach (var prop in this.SmoSPFields)
            {
                result.ReturnProperties.Add(prop.GetProperty());
            }

            return result;
        }

        /// <summary>
        /// Defines the Rename Document Set Method.
        /// </summary>
        /// <returns>The SmartObject Method</returns>
        private Method DefineRenameDocumentSetMethod()
        {
            // Defines rename as an Update-type method, which is why CallUpdateMethod handles it.
            var result = new Method("RenameDocumentSet") { Type = MethodType.Update };

            result.MetaData.DisplayName = Resources.label_RenameDocumentSet;

            if (SharePointService.Configuration.Dynamic)
            {
                result.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            var linkFilename = this.SmoSPFields.First(f => f.InternalName.Equals("LinkFilename"))
                .GetProperty();
            var folderPath = this.SmoSPFields.First(f => f.InternalName.Equals("Folder"))
                .GetProperty();
            // The new-name property comes from a helper rather than from SmoSPFields, and it is
            // the value the rename overloads read as K2_Int_NewName.
            var newName = ServiceObjectHelper.NewNameProp(SourceCode.SmartObjects.Services.SharePoint.Properties.Resources.label_NewName);

            result.InputProperties.Add(linkFilename);
            result.InputProperties.Add(folderPath);
            result.InputProperties.Add(newName);
            // The current name and the new name are both required. Folder is optional.
            result.Validation.RequiredProperties.Add(linkFilename);
            result.Validation.RequiredProperties.Add(newName);

            // LinkToItem is the only return property, matching the single column of
            // BuildLinkToItemTable.
            result.ReturnProperties.Add(
                this.SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"))
                    .GetProperty());

            return result;
        }

        /// <summary>
        /// Defines the Rename Document Set by Id Method.
        /// </summary>
        /// <returns>The SmartObject Method</returns>
        private Method DefineRenameDocumentSetByIdMethod()
        {
            var result = new Method("RenameDocumentSetById") { Type = MethodType.Update };

            result.MetaData.DisplayName = Resources.label_RenameDocumentSetById;

            if (SharePointService.Configuration.Dynamic)
            {
                result.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            // By-ID rename needs only the ID and the new name, and both are required.
            var id = this.SmoSPFields.First(f => f.InternalName.Equals("ID"))
                .GetProperty();
            var newName = ServiceObjectHelper.NewNameProp(SourceCode.SmartObjects.Services.SharePoint.Properties.Resources.label_NewName);

            result.InputProperties.Add(id);
            result.InputProperties.Add(newName);
            result.Validation.RequiredProperties.Add(id);
            result.Validation.RequiredProperties.Add(newName);

            // Returns only LinkToItem, like the by-name rename.
            result.ReturnProperties.Add(
                this.SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"))
                    .GetProperty());

            return result;
        }

        /// <summary>
        /// Defines the Delete Document Set Method.
        /// </summary>
        /// <returns>The SmartObject Method</returns>
        private Method DefineDeleteDocumentSetMethod()
        {
            // Delete declares no return properties, which matches ExecuteObject returning null for
            // deletes.
            var result = new Method("DeleteDocumentSet") { Type = MethodType.Delete };

            result.MetaData.DisplayName = Resources.label_DeleteDocumentSet;

            if (SharePointService.Configuration.Dynamic)
            {
                result.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            var linkFilename = this.SmoSPFields.First(f => f.InternalName.Equals("LinkFilename")).
                GetProperty();
            var folderField = this.SmoSPFields.First(f => f.InternalName.Equals("Folder")).
                GetProperty();

            // LinkFilename is required, and Folder is an optional input that narrows the lookup.
            result.Validation.RequiredProperties.Add(linkFilename);
            result.InputProperties.Add(linkFilename);
            result.InputProperties.Add(folderField);

            return result;
        }

        /// <summary>
        /// Defines the Delete Document Set by Id Method.
        /// </summary>
        /// <returns>The SmartObject Method</returns>
        private Method DefineDeleteDocumentSetByIdMethod()
        {
            // The by-ID delete takes only the required ID and declares no return properties.
            var result = new Method("DeleteDocumentSetById") { Type = MethodType.Delete };

            result.MetaData.DisplayName = Resources.label_DeleteDocumentSetById;

            if (SharePointService.Configuration.Dynamic)
            {
                result.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            var id = this.SmoSPFields.First(f => f.InternalName.Equals("ID"))
                .GetProperty();

            result.Validation.RequiredProperties.Add(id);
            result.InputProperties.Add(id);

            return result;
        }

        /// <summary>
        /// Defines the Recycle Document Set Method.
        /// </summary>
        /// <returns>The SmartObject Method</returns>
        private Method DefineRecycleDocumentSetMethod()
        {
            // Recycle is an Execute-type method and is dispatched by CallExecuteMethod.
            var result = new Method("RecycleDocumentSet") { Type = MethodType.Execute };

            result.MetaData.DisplayName = Resources.label_RecycleDocumentSet;

            if (SharePointService.Configuration.Dynamic)
            {
                result.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            var linkFilename = this.SmoSPFields.First(f => f.InternalName.Equals("LinkFilename"))
                .GetProperty();
            var folderPath = this.SmoSPFields.First(f => f.InternalName.Equals("Folder"))
                .GetProperty();

            // LinkFilename is required and Folder is optional, the same as for delete.
            result.Validation.RequiredProperties.Add(linkFilename);
            result.InputProperties.Add(linkFilename);
            result.InputProperties.Add(folderPath);

            // The only return property is the recycle-bin GUID that RestoreDocumentSet takes as
            // its input.
            result.ReturnProperties.Add(ServiceObjectHelper.RecycleBinGuidProp(SourceCode.SmartObjects.Services.SharePoint.Properties.Resources.label_RecycleBinGuid));

            return result;
        }

        /// <summary>
        /// Defines the Recycle Document Set by Id Method.
        /// </summary>
        /// <returns>The SmartObject Method</returns>
        private Method DefineRecycleDocumentSetByIdMethod()
        {
            var result = new Method("RecycleDocumentSetById") { Type = MethodType.Execute };

            result.MetaData.DisplayName = Resources.label_RecycleDocumentSetById;

            if (SharePointService.Configuration.Dynamic)
            {
                result.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            // The by-ID recycle takes only the required ID and returns the same GUID property.
            var id = this.SmoSPFields.First(f => f.InternalName.Equals("ID"))
                .GetProperty();

            result.Validation.RequiredProperties.Add(id);
            result.InputProperties.Add(id);

            result.ReturnProperties.Add(ServiceObjectHelper.RecycleBinGuidProp(SourceCode.SmartObjects.Services.SharePoint.Properties.Resources.label_RecycleBinGuid));

            return result;
        }

        /// <summary>
        /// Defines the Restore Document Set Method.
        /// </summary>
        /// <returns>The SmartObject Method</returns>
        private Method DefineRestoreDocumentSetMethod()
        {
            // Restore takes the recycle-bin GUID produced by either recycle method and declares no
            // return properties.
            var result = new Method("RestoreDocumentSet") { Type = MethodType.Execute };

            result.MetaData.DisplayName = Resources.label_RestoreRecycleBinDocumentSet;

            if (SharePointService.Configuration.Dynamic)
            {
                result.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            // The GUID input is both added and marked required, because ExecuteRestoreDocumentSet
            // cannot build a Guid without it.
            result.InputProperties.Add(ServiceObjectHelper.RecycleBinGuidProp(SourceCode.SmartObjects.Services.SharePoint.Properties.Resources.label_RecycleBinGuid));

            result.Validation.RequiredProperties.Add(ServiceObjectHelper.RecycleBinGuidProp(SourceCode.SmartObjects.Services.SharePoint.Properties.Resources.label_RecycleBinGuid));

            return result;
        }

        /// <summary>
        /// Defines the Copy Document Set Method.
        /// </summary>
        /// <returns>The SmartObject Method</returns>
        private Method DefineCopyDocumentSetMethod()
        {
            var result = new Method("CopyDocumentSet") { Type = MethodType.Execute };

            result.MetaData.DisplayName = Resources.label_CopyDocumentSet;

            if (SharePointService.Configuration.Dynamic)
            {
                result.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            // The destination site URL, list title and folder path properties come from helpers,
            // not from SmoSPFields. They feed the destination values read by the copy overloads.
            var destinationSiteUrlProp = ServiceObjectHelper.DestinationSiteUrlProp(SourceCode.SmartObjects.Services.SharePoint.Properties.Resources.DestinationSiteUrl);
            var destinationList = ServiceObjectHelper.DestinationListTitleProp(SourceCode.SmartObjects.Services.SharePoint.Properties.Resources.DestinationList);
            var destinationFolder = ServiceObjectHelper.DestinationFolderPathProp(SourceCode.SmartObjects.Services.SharePoint.Properties.Resources.DestinationFolder);
            var overwriteOrUpdateVersion = ServiceObjectHelper.OverwriteOrNewVersionProp(Resources.label_OverwriteOrNewVersion);
            var ignoreConflicts = ServiceObjectHelper.IgnoreConflictsProp(Resources.label_IgnoreConflicts);

            result.InputProperties.Add(destinationSiteUrlProp);
            // The destination site URL and list are required. The destination folder is optional.
            result.Validation.RequiredProperties.Add(destinationSiteUrlProp);
            result.InputProperties.Add(destinationList);
            result.Validation.RequiredProperties.Add(destinationList);
            result.InputProperties.Add(destinationFolder);

            var linkFilename = this.SmoSPFields.First(f => f.InternalName.Equals("LinkFilename"))
                .GetProperty();
            var folderPath = this.SmoSPFields.First(f => f.InternalName.Equals("Folder"))
                .GetProperty();

            // The source LinkFilename is required. Folder, overwrite-or-new-version and
            // ignore-conflicts are optional.
            result.Validation.RequiredProperties.Add(linkFilename);
            result.InputProperties.Add(linkFilename);
            result.InputProperties.Add(folderPath);
            result.InputProperties.Add(overwriteOrUpdateVersion);
            result.InputProperties.Add(ignoreConflicts);
            // Returns only LinkToItem, matching the table that BuildLinkToItemTable produces for
            // the copied item.
            result.ReturnProperties.Add(this.SmoSPFields.First(field => field.InternalName.Equals("LinkToItem"))
                .GetProperty());

            return result;
        }

        /// <summary>
        /// Defines the Copy Document Set by Id Method.
        /// </summary>
        /// <returns>The SmartObject Method</returns>
        private Method DefineCopyDocumentSetByIdMethod()
        {
            var result = new Method("CopyDocumentSetById") { Type = MethodType.Execute };

            result.MetaData.DisplayName = Resources.label_CopyDocumentSetById;

            if (SharePointService.Configuration.Dynamic)
            {
                result.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            // Uses the same destination properties as the by-name copy, with the required ID as
            // the source.
            var destinationSiteUrlProp = ServiceObjectHelper.DestinationSiteUrlProp(SourceCode.SmartObjects.Services.SharePoint.Properties.Resources.DestinationSiteUrl);
            var destinationList = ServiceObjectHelper.DestinationListTitleProp(SourceCode.SmartObjects.Services.SharePoint.Properties.Resources.DestinationList);
            var destinationFolder = ServiceObjectHelper.DestinationFolderPathProp(SourceCode.SmartObjects.Services.SharePoint.Properties.Resources.DestinationFolder);
            var overwriteOrUpdateVersion = ServiceObjectHelper.OverwriteOrNewVersionProp(Resources.label_OverwriteOrNewVersion);
            var ignoreConflicts = ServiceObjectHelper.IgnoreConflictsProp(Resources.label_IgnoreConflicts);

            result.InputProperties.Add(destinationSiteUrlProp);
            result.Validation.RequiredProperties.Add(destinationSiteUrlProp);
            result.InputProperties.Add(destinationList);
            result.Validation.RequiredProperties.Add(destinationList);
            result.InputProperties.Add(destinationFolder);

            var id = this.SmoSPFields.First(f => f.InternalName.Equals("ID"))
                .GetProperty();

            // ID is required. The overwrite and ignore-conflicts inputs are optional.
            result.Validation.RequiredProperties.Add(id);
            result.InputProperties.Add(id);
            result.InputProperties.Add(overwriteOrUpdateVersion);
            result.InputProperties.Add(ignoreConflicts);
            // Returns only LinkToItem, matching the table that BuildLinkToItemTable produces for
            // the copied item.
            result.ReturnProperties.Add(this.SmoSPFields.First(field => field.InternalName.Equals("LinkToItem"))
                .GetProperty());

            return result;
        }

        /// <summary>
        /// Defines the Move Document Set Method.
        /// </summary>
        /// <returns>The SmartObject Method</returns>
        private Method DefineMoveDocumentSetMethod()
        {
            // Move has the same inputs and requirements as copy. Only the order in which the
            // properties are added differs.
            var result = new Method("MoveDocumentSet") { Type = MethodType.Execute };

            result.MetaData.DisplayName = Resources.label_MoveDocumentSet;

            if (SharePointService.Configuration.Dynamic)
            {
                result.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            var linkFilename = this.SmoSPFields.First(f => f.InternalName.Equals("LinkFilename"))
                .GetProperty();
            var folderPath = this.SmoSPFields.First(f => f.InternalName.Equals("Folder"))
                .GetProperty();
            var destinationSiteUrlProp = ServiceObjectHelper.DestinationSiteUrlProp(SourceCode.SmartObjects.Services.SharePoint.Properties.Resources.DestinationSiteUrl);
            var destinationList = ServiceObjectHelper.DestinationListTitleProp(SourceCode.SmartObjects.Services.SharePoint.Properties.Resources.DestinationList);
            var destinationFolder = ServiceObjectHelper.DestinationFolderPathProp(SourceCode.SmartObjects.Services.SharePoint.Properties.Resources.DestinationFolder);
            var overwriteOrUpdateVersion = ServiceObjectHelper.OverwriteOrNewVersionProp(Resources.label_OverwriteOrNewVersion);
            var ignoreConflicts = ServiceObjectHelper.IgnoreConflictsProp(Resources.label_IgnoreConflicts);

            // The source name and the destination site URL and list are required. The remaining
            // inputs are optional.
            result.InputProperties.Add(linkFilename);
            result.Validation.RequiredProperties.Add(linkFilename);
            result.InputProperties.Add(folderPath);
            result.InputProperties.Add(destinationSiteUrlProp);
            result.Validation.RequiredProperties.Add(destinationSiteUrlProp);
            result.InputProperties.Add(destinationList);
            result.Validation.RequiredProperties.Add(destinationList);
            result.InputProperties.Add(destinationFolder);
            result.InputProperties.Add(overwriteOrUpdateVersion);
            result.InputProperties.Add(ignoreConflicts);

            // Returns only LinkToItem, matching the table that BuildLinkToItemTable produces for
            // the moved item.
            result.ReturnProperties.Add(this.SmoSPFields.First(field => field.InternalName.Equals("LinkToItem"))
                .GetProperty());

            return result;
        }

        /// <summary>
        /// Defines the Move Document Set by Id Method.
        /// </summary>
        /// <returns>The SmartObject Method</returns>
        private Method DefineMoveDocumentSetByIdMethod()
        {
            // The by-ID move mirrors the by-ID copy: the ID is required and the destination inputs
            // are the same.
            var result = new Method("MoveDocumentSetById") { Type = MethodType.Execute };

            result.MetaData.DisplayName = Resources.label_MoveDocumentSetById;

            if (SharePointService.Configuration.Dynamic)
            {
                result.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            var destinationSiteUrlProp = ServiceObjectHelper.DestinationSiteUrlProp(SourceCode.SmartObjects.Services.SharePoint.Properties.Resources.DestinationSiteUrl);
            var destinationList = ServiceObjectHelper.DestinationListTitleProp(SourceCode.SmartObjects.Services.SharePoint.Properties.Resources.DestinationList);
            var destinationFolder = ServiceObjectHelper.DestinationFolderPathProp(SourceCode.SmartObjects.Services.SharePoint.Properties.Resources.DestinationFolder);
            var overwriteOrUpdateVersion = ServiceObjectHelper.OverwriteOrNewVersionProp(Resources.label_OverwriteOrNewVersion);
            var ignoreConflicts = ServiceObjectHelper.IgnoreConflictsProp(Resources.label_IgnoreConflicts);

            result.InputProperties.Add(destinationSiteUrlProp);
            result.Validation.RequiredProperties.Add(destinationSiteUrlProp);
            result.InputProperties.Add(destinationList);
            result.Validation.RequiredProperties.Add(destinationList);
            result.InputProperties.Add(destinationFolder);

            var id = this.SmoSPFields.First(f => f.InternalName.Equals("ID"))
                .GetProperty();

            // ID is required alongside the destination site URL and list. The remaining inputs are
            // optional.
            result.Validation.RequiredProperties.Add(id);
            result.InputProperties.Add(id);
            result.InputProperties.Add(overwriteOrUpdateVersion);
            result.InputProperties.Add(ignoreConflicts);

            // Returns only LinkToItem, matching the table that BuildLinkToItemTable produces for
            // the moved item.
            result.ReturnProperties.Add(this.SmoSPFields.First(field => field.InternalName.Equals("LinkToItem"))
                .GetProperty());

            return result;
        }
    }
}
#pragma warning restore CEM0005
