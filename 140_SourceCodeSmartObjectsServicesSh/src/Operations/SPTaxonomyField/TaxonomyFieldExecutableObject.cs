using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using ServiceAssemblyBaseExtensions = SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK.ServiceAssemblyBaseExtensions;
using PropertyDefinitions = SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties.PropertyDefinitions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomyField
{
    /// <summary>
    /// Implements the TaxonomyFieldExecutableObject.
    /// </summary>
    internal class TaxonomyFieldExecutableObject : IExecutableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TaxonomyFieldExecutableObject" /> class.
        /// </summary>
        /// <param name="operationContext">The operation context.</param>
        public TaxonomyFieldExecutableObject(IOperationContext operationContext)
        {
            OperationContext = operationContext;
        }

        /// <summary>
        /// Executes the object.
        /// </summary>
        /// <returns>
        /// A datatable.
        /// </returns>
        /// <exception cref="System.ArgumentException">error_ExecutionContextNotInstantiated</exception>
        public DataTable ExecuteObject()
        {
            // A null context would fail below on Method, so it is turned into an ArgumentException
            // with a resource message.
            if (OperationContext == null)
            {
                throw new ArgumentException(Resources.error_ExecutionContextNotInstantiated);
            }

            // Only List methods produce a table here; any other method type returns null, not an
            // empty table.
            var methodType = OperationContext.Method.Type;
            switch (methodType)
            {
                case MethodType.List:
                    return CallListMethod();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets or sets the operation context.
        /// </summary>
        /// <value>
        /// The operation context.
        /// </value>
        public IOperationContext OperationContext { get; set; }


        #region Private functions

        /// <summary>
        /// Calls the generic list method.
        /// </summary>
        private DataTable CallListMethod()
        {
            // Method names are compared exactly and with case, so a name that differs only in case
            // falls to the null branch.
            var methodName = OperationContext.Method.Name;
            switch (methodName)
            {
                case "GetAllChildTermsInTermSet":
                    return GetAllChildTermsInTermSet();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets all child terms in the term set.
        /// </summary>
        /// <returns>
        /// A datatable.
        /// </returns>
        private DataTable GetAllChildTermsInTermSet()
        {
            // The plan is the one the context builder attached, so it must be set before this
            // object runs.
            var execPlan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
         
            // The cast assumes the plan's value is a sequence of Term; any other type throws
            // InvalidCastException here.
            var terms = (IEnumerable<Term>)execPlan.ExecutePlan().Value;
            return BuildTaxonomyFieldTable(terms, ServiceAssemblyBaseExtensions.GetExecutingMethodReturnProperties(OperationContext.ServiceAssemblyBase));
        }

        /// <summary>
        /// Builds the SharePoint Taxonomy Field table.
        /// </summary>
        /// <param name="itemCol">The item col.</param>
        /// <param name="returns">The returns.</param>
        /// <returns>
        /// A datatable.
        /// </returns>
        private DataTable BuildTaxonomyFieldTable(IEnumerable<Term> itemCol, IList<Property> returns)
        {
            // Columns come from the method's return properties, so every column set below must be
            // among them or the indexer throws.
            var dt = RuntimeHelper.InstantiateResultTable(returns);
            // An empty sequence yields a table with columns and no rows.
            foreach (Term item in itemCol)
            {
                CreateTableRowForFields(dt, item);
            }

            return dt;
        }

        /// <summary>
        /// Creates the table row for fields.
        /// </summary>
        /// <param name="dt">The dt.</param>
        /// <param name="term">The term.</param>
        private void CreateTableRowForFields(DataTable dt, Term term)
        {
            DataRow row = dt.NewRow();

            // The id is written as its string form, while the store, set and parent ids are
            // assigned as they are.
            row[PropertyDefinitions.K2InternalTermId.Name] = term.Id.ToString();
            row[PropertyDefinitions.K2InternalLabel.Name] = term.Label;
            row[PropertyDefinitions.K2InternalPath.Name] = term.Path;
            row[PropertyDefinitions.K2InternalHasChildTerms.Name] = term.HasChildTerms;
            row[PropertyDefinitions.K2InternalDefaultTerm.Name] = term.DefaultTerm;
            row[PropertyDefinitions.K2InternalTermStoreId.Name] = term.TermStoreId;
            row[PropertyDefinitions.K2InternalTermStoreName.Name] = term.TermStoreName;
            row[PropertyDefinitions.K2InternalTermSetId.Name] = term.TermSetId;
            row[PropertyDefinitions.K2InternalTermSetName.Name] = term.TermSetName;
            row[PropertyDefinitions.K2InternalParentTermId.Name] = term.ParentTermId;
            row[PropertyDefinitions.K2InternalParentTermLabel.Name] = term.ParentTermLabel;

            // The row is only part of the table once added; a failure on any earlier column leaves
            // no partial row.
            dt.Rows.Add(row);
        }

        #endregion
    }
}
