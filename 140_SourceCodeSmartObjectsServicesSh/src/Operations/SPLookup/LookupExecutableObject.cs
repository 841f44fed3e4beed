/*
 * Runs a lookup operation and returns its rows as a DataTable. ExecuteObject checks the method
 * type, then CallListMethod checks the name, and only a List method named "GetLookupItems"
 * produces rows; every other combination returns null. GetLookupItems runs the context's execution
 * plan, reads the result as SharePoint list items and adds one row per item. Each row holds the
 * item's ID and a value taken from the lookup display column. The constructor's context must be
 * non-null, because every step reads OperationContext.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.SharePoint.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Base;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPLookup
{
    internal class LookupExecutableObject : ListItemExecutableObjectBase, IExecutableObject
    {
        public LookupExecutableObject(IOperationContext operationContext)
            : base(operationContext)
        {
        }

        #region IExecutableObject implementation


        public DataTable ExecuteObject()
        {
            // A missing context fails here with an ArgumentException, before any plan is executed.
            if (OperationContext == null)
            {
                throw new ArgumentException(Resources.error_ExecutionContextNotInstantiated);
            }

            // Only List methods are handled; any other method type returns null rather than an
            // empty table, so callers must allow for null.
            switch (OperationContext.Method.Type)
            {
                case MethodType.List:
                    return CallListMethod();
                default:
                    return null;
            }
        }

        private DataTable CallListMethod()
        {
            // The name comparison is exact and case-sensitive, so "getlookupitems" falls through
            // to the null default.
            switch (OperationContext.Method.Name)
            {
                case "GetLookupItems":
                    return GetLookupItems();
                default:
                    return null;
            }
        }

        private DataTable GetLookupItems()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // The cast uses as, so a plan result that is not an IList<ListItem> becomes null and
            // leads to the empty-table return below.
            var results = planExecutor.ExecutePlan().Value as IList<ListItem>;

            string displayColName = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData.LookupDisplayColumnName;
            // The table is built before the null check so that an empty result still comes back
            // with the return-property columns in place.
            var dataTable = OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties().InstantiateNewResultTableForReturnProperties();

            if (results == null)
            {
                return dataTable;
            }

            foreach (var item in results)
            {
                var row = dataTable.NewRow();
                // The row's "ID" column receives the item's "ID" field as a string, whatever type
                // SharePoint returns for it.
                row["ID"] = item["ID"].ToString();

                // Only the last return property is filled, using the display column name from the
                // plan data; the return properties are fetched again for each item.
                AddFieldValue(row, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties().LastOrDefault(), item, false, displayColName);
                dataTable.Rows.Add(row);
            }

            return dataTable;
        }
        #endregion
    }
}
