using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSiteTemplate
{
    /// <summary>
    /// SiteTemplate ExecutableObject.
    /// </summary>
    public class SiteTemplateExecutableObject : IExecutableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SiteTemplateExecutableObject" /> class.
        /// </summary>
        /// <param name="siteTemplateExecutionContextInfo">The siteTemplateExecutionContextInfo object.</param>
        public SiteTemplateExecutableObject(IOperationContext siteTemplateExecutionContextInfo)
        {
            this.OperationContext = siteTemplateExecutionContextInfo;
        }

        /// <summary>
        /// Gets or sets the OperationContext.
        /// </summary>
        /// <value>The OperationContext.</value>
        public IOperationContext OperationContext { get; set; }

        /// <summary>
        /// Returns an object consisting of a table of items.
        /// </summary>
        /// <returns>The execution data.</returns>
        public DataTable ExecuteObject()
        {
            // Fails before anything else, because every branch below and the finally block
            // dereference the context.
            if (this.OperationContext == null)
            {
                throw new ArgumentException(Properties.Resources.error_ExecutionContextNotInstantiated);
            }

            // Only Read and List produce a table. Create, Update, Delete and MetaData fall through
            // and return null, because templates are read-only here.
            try
            {
                DataTable dataTable = null;
                switch (this.OperationContext.Method.Type)
                {
                    case MethodType.Read:
                        dataTable = this.CallReadMethod();
                        break;

                    case MethodType.List:
                        dataTable = this.CallListMethod();
                        break;

                    case MethodType.Create:
                        break;

                    case MethodType.Update:
                        break;

                    case MethodType.Delete:
                        break;

                    case MethodType.MetaData:
                        break;

                    default:
                        break;
                }

                return dataTable;
            }
            catch (Exception exception)
            {
                // The broker method name is added to the exception data so the failing method can
                // be identified upstream. The original exception is then rethrown with its stack
                // intact.
                string brokerMethodName = this.OperationContext.Method.Name;
                exception.Data.Add("Broker Method", brokerMethodName);
                throw;
            }
            finally
            {
                // The client context is disposed after every call, whether it succeeds or fails,
                // so an executable object cannot be executed twice against the same context.
                OperationContext.Context.Dispose();
            }
        }

        /// <summary>
        /// Calls the list method.
        /// </summary>
        /// <returns>Datatable of list items.</returns>
        private DataTable CallListMethod()
        {
            string brokerMethodName = this.OperationContext.Method.Name;
            switch (brokerMethodName)
            {
                case "GetSiteTemplates":
                    return this.ExecuteGetSiteTemplatesMethod();
            }

            // Unknown list method names yield null rather than an empty table.
            return null;
        }

        /// <summary>
        /// Calls the read method.
        /// </summary>
        /// <returns>Datatable of retrieved item.</returns>
        private DataTable CallReadMethod()
        {
            string brokerMethodName = this.OperationContext.Method.Name;
            switch (brokerMethodName)
            {
                case "GetSiteTemplate":
                    return this.ExecuteGetSiteTemplateMethod();
            }

            // Unknown read method names yield null rather than an empty table.
            return null;
        }

        /// <summary>
        /// Executes the GetSiteTemplate method.
        /// </summary>
        /// <returns>A DataTable with the site template information.</returns>
        private DataTable ExecuteGetSiteTemplateMethod()
        {
            var executor = new TransientPlanExecutor(this.OperationContext.ExecutionPlan);
            // A plan result that is not a WebTemplate, including null, is treated as not found. It
            // produces a table with columns but no rows rather than an error.
            var webTemplate = executor.ExecutePlan().Value as Microsoft.SharePoint.Client.WebTemplate;

            if (webTemplate != null)
            {
                List<Microsoft.SharePoint.Client.WebTemplate> webTemplateList = new List<Microsoft.SharePoint.Client.WebTemplate> { webTemplate };
                return this.BuildSiteTemplatesTable(webTemplateList, this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            }

            // Return empty result
            return this.BuildSiteTemplatesTable(null, this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Executes the GetSiteTemplates method.
        /// </summary>
        /// <returns>A DataTable with the site template information.</returns>
        private DataTable ExecuteGetSiteTemplatesMethod()
        {
            var executor = new TransientPlanExecutor(this.OperationContext.ExecutionPlan);
            // If the result cannot be cast to a template sequence, an empty table with the return
            // columns is returned instead of failing.
            var webTemplateCol = executor.ExecutePlan().Value as IEnumerable<Microsoft.SharePoint.Client.WebTemplate>;

            if (webTemplateCol != null)
            {
                return this.BuildSiteTemplatesTable(webTemplateCol, this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            }

            // Return empty result
            return this.BuildSiteTemplatesTable(null, this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Builds the site templates table.
        /// </summary>
        /// <param name="webTemplateColl">The web template collection.</param>
        /// <param name="returns">The DataTable return properties object.</param>
        /// <returns>A DataTable with the site template information.</returns>
        private DataTable BuildSiteTemplatesTable(IEnumerable<Microsoft.SharePoint.Client.WebTemplate> webTemplateColl, IList<Property> returns)
        {
            // Columns come from the executing method's return properties. Every property assigned
            // in CreateTableRowForFields must be among them, or the row assignment throws.
            DataTable dtSiteTemplates = RuntimeHelper.InstantiateResultTable(returns.ToArray());
            if (webTemplateColl == null)
            {
                return dtSiteTemplates;
            }

            foreach (var webTemplate in webTemplateColl)
            {
                this.CreateTableRowForFields(dtSiteTemplates, webTemplate);
            }

            return dtSiteTemplates;
        }

        /// <summary>
        /// Creates the table row for fields.
        /// </summary>
        /// <param name="dt">The destination DataTable where the row data will be added</param>
        /// <param name="webTemplate">The source site template data.</param>
        private void CreateTableRowForFields(DataTable dt, Microsoft.SharePoint.Client.WebTemplate webTemplate)
        {
            // Creatable is worked out by a helper rather than read as a loaded property, so it has
            // no entry in the default retrievals.
            DataRow newRow = dt.NewRow();

            newRow[PropertyDefinitions.Title.Name] = webTemplate.Title;
            newRow[PropertyDefinitions.Name.Name] = webTemplate.Name;
            newRow[PropertyDefinitions.Description.Name] = webTemplate.Description;
            newRow[PropertyDefinitions.Id.Name] = webTemplate.Id;
            newRow[PropertyDefinitions.DisplayCategory.Name] = webTemplate.DisplayCategory;
            newRow[PropertyDefinitions.IsHidden.Name] = webTemplate.IsHidden;
            newRow[PropertyDefinitions.ImageUrl.Name] = webTemplate.ImageUrl;
            newRow[PropertyDefinitions.IsRootWebOnly.Name] = webTemplate.IsRootWebOnly;
            newRow[PropertyDefinitions.IsSubWebOnly.Name] = webTemplate.IsSubWebOnly;
            newRow[PropertyDefinitions.Creatable.Name] = SourceCode.SharePoint15.Client.CSOMFunctions.WebTemplateFunctions.IsWebTemplateCreatable(webTemplate);

            dt.Rows.Add(newRow);
        }
    }
}
