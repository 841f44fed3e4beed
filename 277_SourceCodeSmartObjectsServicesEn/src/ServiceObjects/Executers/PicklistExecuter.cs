/*
 * Runs the picklist service object. It reads the describe URL and the field name from the
 * executing service object's properties and asks the client's picklist manager for that field's
 * values. It then writes one result row per value into the helper's result table. Only the List
 * method is handled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Executers
{
    internal class PicklistExecuter : ResourceExecuter
    {
        internal PicklistExecuter(Broker salesforceBroker) : base(salesforceBroker)
        { }

        /// <summary>
        /// Both values are read again on each access from the current service object;
        /// Convert.ToString turns a null property value into an empty string.
        /// </summary>
        internal string DescribeUrl => Convert.ToString(ServiceObject.MetaData.ServiceProperties["describeurl"], CultureInfo.InvariantCulture);
        internal string SObjectFieldName => Convert.ToString(ServiceObject.MetaData.ServiceProperties["sobjectfieldName"], CultureInfo.InvariantCulture);

        internal override DataTable Execute()
        {
            // Only the first method of the executing service object is examined. If no method type
            // can be read, .Value throws InvalidOperationException.
            PicklistServiceObject.MethodType? promisedMethod = ServiceObject.Methods[0].MetaData.GetEnumServiceElement<PicklistServiceObject.MethodType>();
            switch (promisedMethod.Value)
            {
                case PicklistServiceObject.MethodType.List:
                    return List();
            }

            // Any method type without a case ends here and returns no table.
            return null;
        }

        internal DataTable List()
        {
            IEnumerable<PicklistValue> items = SalesforceBroker.SalesforceClient.PicklistManager.ListPicklist(DescribeUrl, SObjectFieldName);
            AddRows(items);
            // AddRows has already written into the helper's table, so this returns that same
            // accumulated table.
            return ExecuteHelper.ResultTable;
        }

        private void AddRow(PicklistValue item)
        {
            // Null entries in the list are skipped without adding a row.
            if (item == null)
            {
                return;
            }

            // Each row is opened, filled and then committed. The column names come from
            // PropertyType through nameof, so the enum member names must match the result column
            // names.
            ExecuteHelper.NewResultRow();
            ExecuteHelper.SetResultValue<string>(nameof(PicklistServiceObject.PropertyType.Value), item.Value);
            ExecuteHelper.SetResultValue<bool?>(nameof(PicklistServiceObject.PropertyType.Active), item.Active);
            ExecuteHelper.SetResultValue<bool?>(nameof(PicklistServiceObject.PropertyType.DefaultValue), item.DefaultValue);
            ExecuteHelper.SetResultValue<string>(nameof(PicklistServiceObject.PropertyType.Label), item.Label);
            ExecuteHelper.AddResultRow();
        }

        private void AddRows(IEnumerable<PicklistValue> items)
        {
            if (items == null)
            {
                return;
            }

            foreach (PicklistValue item in items)
            {
                AddRow(item);
            }
        }
    }
}
