using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;
using SourceCode.Data.DacClient;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.ServiceBroker
{
    /// <summary>
    /// What one execution block got back from its service: the result table, the service object and
    /// the return properties of the executed method, and for lists the SQL (with its parameters)
    /// that reads the rows as a common table expression named TempTableName.
    /// </summary>
    public class SmartObjectServiceResult : IDisposable
    {
        internal SmartObjectServiceResult(string executionBlockNo, ServiceObject serviceObject, Method method, DataTable resultTable)
        {
            ExecutionBlockNo = executionBlockNo;
            ServiceObject = serviceObject;
            ResultName = serviceObject.Name;
            ReturnProperties = new List<string>(method.ReturnProperties);
            ResultTable = resultTable;
            TempTableName = string.Format("[__ServiceResult_{0:N}__]", Guid.NewGuid());
        }

        public string ExecutionBlockNo { get; }

        public ServiceObject ServiceObject { get; }

        /// <summary>
        /// The service object's name; joins find their tables by it.
        /// </summary>
        public string ResultName { get; }

        public List<string> ReturnProperties { get; }

        public DataTable ResultTable { get; private set; }

        public bool HasDataTable => ResultTable != null;

        public bool HasReturnRows => HasTempTable || (ResultTable != null && ResultTable.Rows.Count > 0);

        /// <summary>
        /// Set once SelectQuery is built, for list executions.
        /// </summary>
        public bool HasTempTable => !string.IsNullOrEmpty(SelectQuery);

        /// <summary>
        /// The rows keep the service's order through the OrderSpecifier column of the query.
        /// </summary>
        public bool HasOrderPreservation { get; private set; }

        public string TempTableName { get; }

        public string SelectQuery { get; private set; }

        public DacParameterCollection Parameters { get; private set; }

        /// <summary>
        /// The service paged the rows itself, and counted all of them in ServiceTotalRecords.
        /// </summary>
        public bool ServiceHandledPaging { get; internal set; }

        public int ServiceTotalRecords { get; internal set; }

        /// <summary>
        /// Reads the result table as XML passed in one parameter, one row element a row, with the
        /// row number in the OrderSpecifier column. Xml-typed service properties come back as xml.
        /// </summary>
        internal void BuildSelectQuery()
        {
            if (ResultTable == null || ResultTable.Rows.Count == 0)
                return;

            string parameterName = string.Format("@__ServiceResult_{0:N}", Guid.NewGuid());
            var rows = new StringBuilder("<rows>");
            var columns = new StringBuilder();
            foreach (DataColumn column in ResultTable.Columns)
            {
                string element = XmlConvert.EncodeLocalName(column.ColumnName);
                string value = string.Format("T.c.value('({0})[1]','nvarchar(max)')", element);
                if (IsXmlProperty(column.ColumnName))
                    value = string.Format("CAST({0} AS xml)", value);
                columns.AppendFormat("{0} AS {1},", value, ServiceListsHelper.InsertBrackets(column.ColumnName));
            }
            columns.AppendFormat("T.c.value('({0})[1]','int') AS [{0}]", SmartObjectResult.OrderSpecifier);

            for (int i = 0; i < ResultTable.Rows.Count; i++)
            {
                rows.Append("<row>");
                foreach (DataColumn column in ResultTable.Columns)
                {
                    object value = ResultTable.Rows[i][column];
                    if (value == null || value is DBNull)
                        continue;
                    string element = XmlConvert.EncodeLocalName(column.ColumnName);
                    string text = value is DateTime date ? XmlConvert.ToString(date, XmlDateTimeSerializationMode.RoundtripKind) : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                    rows.AppendFormat("<{0}>{1}</{0}>", element, System.Security.SecurityElement.Escape(text));
                }
                rows.AppendFormat("<{0}>{1}</{0}></row>", SmartObjectResult.OrderSpecifier, i);
            }
            rows.Append("</rows>");

            Parameters = new DacParameterCollection();
            Parameters.AddWithValue(parameterName, rows.ToString());
            SelectQuery = string.Format("SELECT {0} FROM (SELECT CAST({1} AS xml) AS X) AS R CROSS APPLY R.X.nodes('/rows/row') AS T(c)", columns, parameterName);
            HasOrderPreservation = true;
        }

        /// <summary>
        /// A service that runs its method as SQL hands the query and its parameters over instead of rows.
        /// </summary>
        internal void SetSqlExecute(SqlExecute sqlExecute)
        {
            SelectQuery = sqlExecute.SqlQuery;
            Parameters = new DacParameterCollection();
            foreach (var parameter in sqlExecute.Parameters)
                Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
        }

        private bool IsXmlProperty(string name)
        {
            foreach (Property property in ServiceObject.Properties)
            {
                if (property.Name == name)
                    return property.SoType == SoType.Xml;
            }
            return false;
        }

        public void Dispose()
        {
            ResultTable?.Dispose();
            ResultTable = null;
            Parameters = null;
        }
    }
}
