/*
 * Runs a list-template operation and turns the templates it fetches into a result table.
 * ExecuteObject routes on the method type to a list or read dispatcher. Each dispatcher accepts a
 * single method name and runs the operation context's execution plan through a
 * TransientPlanExecutor. The returned templates become rows, one column per return property,
 * filled from each template's values plus two derived flags. The operation context's Context is
 * disposed when ExecuteObject ends, whether it returned or threw.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListTemplate
{
    using Properties = SourceCode.SmartObjects.Services.SharePoint.Properties;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    using Microsoft.SharePoint.Client;

    using SourceCode.SharePoint15.Client;
    using SourceCode.SharePoint15.Client.CSOMFunctions;
    using SourceCode.SmartObjects.Services.ServiceSDK;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

    public class ListTemplateExecutableObject : IExecutableObject
    {
        public IOperationContext OperationContext { get; set; }

        public ListTemplateExecutableObject(IOperationContext listTemplateExecutionContextInfo)
        {
            this.OperationContext = listTemplateExecutionContextInfo;
        }

        /// <summary>
        /// Returns null for method types other than Read and List, and for method names the
        /// dispatchers do not handle.
        /// </summary>
        public DataTable ExecuteObject()
        {
            if (this.OperationContext == null)
            {
                throw new ArgumentException(Properties.Resources.error_ExecutionContextNotInstantiated);
            }

            DataTable outputTable = null;
            try
            {
                switch (this.OperationContext.Method.Type)
                {
                    case MethodType.Read:
                        outputTable = this.CallReadMethod();
                        break;
                    case MethodType.List:
                        outputTable = this.CallListMethod();
                        break;
                }
            }
            catch (Exception e)
            {
                // Tags the exception with the broker method name before rethrowing; the bare throw
                // keeps the original stack trace.
                var brokerMethod = this.OperationContext.Method.Name;
                e.Data.Add("Broker Method", brokerMethod);
                throw;
            }
            finally
            {
                // Runs on success and failure alike, so any later use of this operation context
                // meets a disposed Context.
                this.OperationContext.Context.Dispose();
            }

            return outputTable;
        }

        private DataTable CallListMethod()
        {
            if (this.OperationContext == null)
            {
                throw new ArgumentException(Properties.Resources.error_ExecutionContextNotInstantiated);
            }

            var methodName = this.OperationContext.Method.Name;
            // Only GetListTemplates is handled here; any other list method falls through to null.
            switch (methodName)
            {
                case "GetListTemplates":
                    return this.ExecuteGetListTemplatesMethod();
            }

            return null;
        }

        private DataTable CallReadMethod()
        {
            if (this.OperationContext == null)
            {
                throw new ArgumentException(Properties.Resources.error_ExecutionContextNotInstantiated);
            }

            var methodName = this.OperationContext.Method.Name;
            // Only GetListTemplate is handled; from here the read and list paths share the same
            // plan execution and table building.
            switch (methodName)
            {
                case "GetListTemplate":
                    return this.ExecuteGetListTemplateMethod();
            }

            return null;
        }

        private DataTable ExecuteGetListTemplatesMethod()
        {
            // The as cast gives null if the plan's value is not a sequence of ListTemplate, and
            // BuildListTemplatesTable would then throw when it enumerates it.
            var tp = new TransientPlanExecutor(this.OperationContext.ExecutionPlan);
            var listTemplates = tp.ExecutePlan().Value as IEnumerable<ListTemplate>;
            return this.BuildListTemplatesTable(listTemplates, this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Identical to ExecuteGetListTemplatesMethod, so any one-template versus all-templates
        /// difference comes from the execution plan in the context.
        /// </summary>
        private DataTable ExecuteGetListTemplateMethod()
        {
            var tp = new TransientPlanExecutor(this.OperationContext.ExecutionPlan);
            var listTemplates = tp.ExecutePlan().Value as IEnumerable<ListTemplate>;
            return this.BuildListTemplatesTable(listTemplates, this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        private DataTable BuildListTemplatesTable(IEnumerable<ListTemplate> listTemplateColl, IEnumerable<Property> returns)
        {
            // Columns come from the executing method's return properties, and every column the row
            // writer sets must be among them.
            using (var dt = RuntimeHelper.InstantiateResultTable(returns.ToArray()))
            {
                // An empty sequence leaves the table with its columns and no rows.
                foreach (ListTemplate listTemplate in listTemplateColl)
                {
                    this.CreateTableRowForListTemplates(dt, listTemplate);
                }

                return dt;
            }
        }

        private void CreateTableRowForListTemplates(DataTable dt, ListTemplate listTemplate)
        {
            var dr = dt.NewRow();
            dr[PropertyDefinitions.Name.Name] = listTemplate.Name;
            dr[PropertyDefinitions.InternalName.Name] = listTemplate.InternalName;
            dr[PropertyDefinitions.Description.Name] = listTemplate.Description;
            dr[PropertyDefinitions.AllowsFolderCreation.Name] = listTemplate.AllowsFolderCreation;
            dr[PropertyDefinitions.BaseType.Name] = listTemplate.BaseType;
            dr[PropertyDefinitions.FeatureId.Name] = listTemplate.FeatureId;
            dr[PropertyDefinitions.Hidden.Name] = listTemplate.Hidden;
            dr[PropertyDefinitions.ImageUrl.Name] = listTemplate.ImageUrl;
            dr[PropertyDefinitions.IsCustomTemplate.Name] = listTemplate.IsCustomTemplate;
            dr[PropertyDefinitions.ListTemplateTypeKind.Name] = listTemplate.ListTemplateTypeKind;
            dr[PropertyDefinitions.OnQuickLaunch.Name] = listTemplate.OnQuickLaunch;
            dr[PropertyDefinitions.Unique.Name] = listTemplate.Unique;
            // The included-template ID list is read from configuration again for every row.
            var includedListTemplateIds = SharePointConfig.GetIncludedListTemplateIds();
            // Creatable is worked out by ListTemplateFunctions against those configured IDs, not
            // read from SharePoint.
            dr[PropertyDefinitions.Creatable.Name] = ListTemplateFunctions.IsListTemplateCreatable(listTemplate, includedListTemplateIds);
            // True only when the base type is DocumentLibrary; for example, a GenericList base
            // type gives false.
            dr[PropertyDefinitions.IsLibraryTemplate.Name] = listTemplate.BaseType == BaseType.DocumentLibrary;
            dt.Rows.Add(dr);
        }
    }
}
