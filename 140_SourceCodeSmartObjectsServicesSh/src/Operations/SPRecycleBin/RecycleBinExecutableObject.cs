namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRecycleBin
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Microsoft.SharePoint.Client;
    using SourceCode.SmartObjects.Services.ServiceSDK;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using SourceCode.SmartObjects.Services.SharePoint.Extensions.ServiceSDK;
    using SourceCode.SmartObjects.Services.SharePoint.Properties;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
    
    /// <summary>
    ///     Encapsulates behavior to execute SmartObject methods.
    /// </summary>
    public class RecycleBinExecutableObject : IExecutableObject
    {
        /// <summary>
        ///     Gets or sets the <see cref="IOperationContext" /> instance.
        /// </summary>
        public IOperationContext OperationContext { get; set; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="RecycleBinExecutableObject" /> class.
        /// </summary>
        /// <param name="recycleBinExecutionContextInfo">
        ///     A valid <see cref="RecycleBinOperationContext" /> reference.
        /// </param>
        public RecycleBinExecutableObject(IOperationContext recycleBinExecutionContextInfo)
        {
            OperationContext = recycleBinExecutionContextInfo;
        }

        /// <summary>
        ///     Executes the SmartObject method
        /// </summary>
        /// <returns>
        ///     A <see cref="DataTable" /> instance representing the returns of the executed operation.
        /// </returns>
        public DataTable ExecuteObject()
        {
            // Without a context, Method, the plan and Context cannot be reached, so execution
            // stops before the try block.
            if (OperationContext == null)
            {
                throw new ArgumentException(Resources.error_ExecutionContextNotInstantiated);
            }

            try
            {
                DataTable results = null;

                // Method types not handled here, such as Create or Update, fall through and return
                // null.
                switch (OperationContext.Method.Type)
                {
                    case MethodType.Read:
                        results = CallReadMethod();
                        break;
                    case MethodType.List:
                        results = CallListMethod();
                        break;
                    case MethodType.Delete:
                        // Delete and Execute return no rows, so results stays null.
                        CallDeleteMethod();
                        break;
                    case MethodType.Execute:
                        CallExecuteMethod();
                        break;
                }

                return results;
            }
            catch (Exception ex)
            {
                // The broker method name is added to the exception data before it is rethrown, and
                // the original stack trace is kept.
                string method = OperationContext.Method.Name;
                // Data.Add throws if the key "Broker Method" is already present, which would
                // replace the original exception.
                ex.Data.Add("Broker Method", method);
                throw;
            }
            finally
            {
                // The client context is disposed after every call, whether it succeeds or fails,
                // so this object cannot be executed a second time.
                OperationContext.Context.Dispose();
            }
        }

        /// <summary>
        ///     Emit results for a given “list” request.
        /// </summary>
        private DataTable CallListMethod()
        {
            var dataTable = new DataTable("ResultsTable");
            string smoMethodName = OperationContext.Method.Name;
            // Names are compared with exact, case-sensitive matching. Any other name returns an
            // empty table with no columns.
            if (smoMethodName == "GetRecycleBinItems")
            {
                dataTable = ExecuteGetRecycleBinItems();
            }

            return dataTable;
        }

        /// <summary>
        ///     Executes a given “delete” request.
        /// </summary>
        private void CallDeleteMethod()
        {
            // Any other delete method name does nothing at all.
            string smoMethodName = OperationContext.Method.Name;
            if (smoMethodName == "DeleteRecycleBinItem")
            {
                ExecuteDeleteRecycleBinItem();
            }
        }

        /// <summary>
        ///     Executes a given “execute” request.
        /// </summary>
        private void CallExecuteMethod()
        {
            string smoMethodName = OperationContext.Method.Name;
            // Any other execute method name does nothing at all.
            if (smoMethodName == "RestoreItem")
            {
                ExecuteRestoreItem();
            }
        }

        /// <summary>
        ///     Executes a given "read" request.
        /// </summary>
        /// <returns>
        ///     A <see cref="DataTable" /> instance representing the returns of the executed operation.
        /// </returns>
        private DataTable CallReadMethod()
        {
            var dataTable = new DataTable("ResultsTable");
            string smoMethodName = OperationContext.Method.Name;
            // Names are compared with exact, case-sensitive matching. Any other name returns an
            // empty table with no columns.
            if (smoMethodName == "GetRecycleBinItem")
            {
                dataTable = ExecuteGetRecycleBinItem();
            }

            return dataTable;
        }

        /// <summary>
        ///     Executes the "DeleteRecycleBinItem" method.
        /// </summary>
        private void ExecuteDeleteRecycleBinItem()
        {
            var executor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            executor.ExecutePlan();
        }

        /// <summary>
        ///     Executes the "GetRecycleBinItem" method.
        /// </summary>
        /// <returns>
        ///     A <see cref="DataTable" /> instance representing the returns of the executed operation.
        /// </returns>
        private DataTable ExecuteGetRecycleBinItem()
        {
            var executor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var execute = executor.ExecutePlan();
            // If the plan result is not a RecycleBinItem, result is null and building its row
            // fails.
            var result = execute.Value as RecycleBinItem;

            // A single read still goes through the table builder, producing one row.
            return BuildRecycleBinTable(new List<RecycleBinItem> {result}, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        ///     Executes the "RestoreItem" method.
        /// </summary>
        private void ExecuteRestoreItem()
        {
            var executor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            executor.ExecutePlan();
        }

        /// <summary>
        ///     Create a row for the Lists datatable data.
        /// </summary>
        private void CreateTableRowForFields(DataTable dt, RecycleBinItem rbi)
        {
            DataRow fieldRow = dt.NewRow();
            
            // The item Guid is stored as a string; each column name must exist in the table built
            // from the declared return properties.
            fieldRow[PropertyDefinitions.GuidId.Name] = rbi.Id.ToString();
            fieldRow[PropertyDefinitions.Title.Name] = rbi.Title;
            fieldRow[PropertyDefinitions.LeafName.Name] = rbi.LeafName;
            // DeletedBy must be loaded by the plan, or reading LoginName fails.
            fieldRow[PropertyDefinitions.DeletedBy.Name] = rbi.DeletedBy.LoginName;
            fieldRow[PropertyDefinitions.DeletedDate.Name] = rbi.DeletedDate;

            dt.Rows.Add(fieldRow);
        }

        /// <summary>
        ///     Build a recyle bin datatable using the supplied recyle bin item collection.
        /// </summary>
        /// <param name="itemCol">
        ///     The <see cref="RecycleBinItemCollection" /> reference.
        /// </param>
        /// <param name="returns">
        ///     The list of expected returns as defined in smartobject method created in SmartObject services.
        /// </param>
        private DataTable BuildRecycleBinTable(IEnumerable<RecycleBinItem> itemCol, IList<Property> returns)
        {
            // Columns come from the executing method's return properties, so any field written in
            // CreateTableRowForFields must be among them.
            DataTable dt = RuntimeHelper.InstantiateResultTable(returns);

            // An empty sequence yields a table with columns and no rows. A null sequence throws
            // here.
            foreach (RecycleBinItem rbi in itemCol)
            {
                CreateTableRowForFields(dt, rbi);
            }

            return dt;
        }

        /// <summary>
        ///     Executes the "GetRecycleBinItems" method.
        /// </summary>
        /// <returns>
        ///     A <see cref="DataTable" /> instance representing the returns of the executed operation.
        /// </returns>
        private DataTable ExecuteGetRecycleBinItems()
        {
            var executor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var execute = executor.ExecutePlan();
            // If the plan result is not a sequence of RecycleBinItem, results is null and building
            // the table throws.
            var results = execute.Value as IEnumerable<RecycleBinItem>;

            return BuildRecycleBinTable(results, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }
    }
}
