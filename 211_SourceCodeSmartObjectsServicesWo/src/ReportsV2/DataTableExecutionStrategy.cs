/*
 * Runs a report query through a data access object created from the broker's workflow server log
 * settings and returns the results in memory. Read flattens the first row of every result set into
 * one row whose columns come from the service object's properties. ExecuteReader buffers every
 * result set into a DataSet and returns a reader over it. Both pass the shared parameter list
 * filled by the base class, so all parameter setup must happen before either call.
 */
#region USING

using System;
using System.Data;
using System.Linq;
using SourceCode.Data;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2.Templates;
using SourceCode.SmartObjects.Services.WorkflowReporting.Extensions;
using System.Data.SqlClient;

#endregion

namespace SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2
{
    internal class DataTableExecutionStrategy : BrokerSqlExecutionStrategy
    {
        private DacSettings dacSettings;

        public DataTableExecutionStrategy(WorkflowReportingService broker, bool includeDate, bool includeUsers) : 
            base(broker, includeDate, includeUsers)
        {
            // Marks the broker with IsSqlExecute false, the opposite of
            // SimpleSqlExecutionStrategy.
            broker.IsSqlExecute = false;
            dacSettings = broker.WorkflowServerLogDacSettings;
        }

        public DataTableExecutionStrategy(WorkflowReportingService broker)
            : this(broker, false, false)
        { }

        /// <summary>
        /// Executes the query and reads the result into a single row table.
        /// </summary>
        /// <param name="sqlQuery"></param>
        internal DataTable Read(string sqlQuery)
        {
            // Empty or whitespace text also throws ArgumentNullException, not only null.
            if (string.IsNullOrWhiteSpace(sqlQuery)) throw new ArgumentNullException("sqlQuery");
            using (var dac = dacSettings.Create())
            {
                using (var dataReader = dac.ExecuteReader(CommandType.Text, sqlQuery, Parameters))
                    return GetMultipleResultTable(dataReader);
            }
        }

        /// <summary>
        /// Every result set is read into memory, so the returned reader outlives its dac.
        /// </summary>
        internal IDataReader ExecuteReader(String sqlQuery)
        {
            if (String.IsNullOrWhiteSpace(sqlQuery)) throw new ArgumentNullException("sqlQuery");
            using (var dac = dacSettings.Create())
            using (var dataReader = dac.ExecuteReader(CommandType.Text, sqlQuery, Parameters))
            {
                var dataSet = new DataSet();
                // DataTable.Load consumes the current result set, moves the reader to the next one
                // and closes it after the last, so this loop yields one table per result set.
                while (!dataReader.IsClosed)
                {
                    var table = new DataTable();
                    dataSet.Tables.Add(table);
                    table.Load(dataReader);
                }
                // The DataSet reader needs no open connection, which is why it can be returned
                // after the dac and the source reader are disposed.
                return dataSet.CreateDataReader();
            }
        }

        /// <summary>
        /// Internal method to read a data table response where more that 1 result set can be returned.
        /// </summary>
        /// <param name="dataReader"></param>
        private DataTable GetMultipleResultTable(IDataReader dataReader)
        {
            DataTable resultTable = null;
            try
            {
                resultTable = ServiceObject.Properties.ToTable();
                DataRow objectInstance = resultTable.NewRow();
                for (bool havedata = true; havedata; havedata = dataReader.NextResult())
                {
                    bool first = true;
                    while (dataReader.Read())
                    {
                        if (!first)
                        {
                            Log(Resources.ReadQueryReturnMultipleRows);
                        }
                        else
                        {
                            for (int i = 0; i < dataReader.FieldCount; i++)
                            {
                                string field = dataReader.GetName(i);
                                if (resultTable.Columns.Contains(field))
                                {
                                    object value = dataReader.GetValue(i);
                                    objectInstance[field] = value;
                                }
                            }
                            first = false;
                        }
                    }
                }
                resultTable.Rows.Add(objectInstance);
                return resultTable;
            }
            catch
            {
                // The partly built table is disposed before the exception is rethrown, so the
                // caller gets no table on failure.
                if (resultTable != null) 
                    resultTable.Dispose();
                throw;
            }
        }

        private void Log(string message)
        {
            Console.WriteLine(message);
        }

        [System.Diagnostics.Conditional("DEBUG")]
        private static void DebugThrow(string message)
        {
            throw new System.Exception(message);
        }
        
        /// <summary>
        /// Unlike the base version, always adds an @-prefixed parameter when the property exists,
        /// using DBNull for a null value or for a clear property whose value text is empty; it
        /// returns false only for an absent property.
        /// </summary>
        public override bool SetSqlParameter(string propertyName)
        {
            if (!ServiceObject.Properties.Contains(propertyName))
                return false;

            var property = ServiceObject.Properties[propertyName];
            var parameter = new SqlParameter("@" + propertyName, property.SoType.ToSqlDbType());
            if (property.Value == null || (property.IsClear && property.Value.ToString().Equals(string.Empty)))
                parameter.Value = DBNull.Value;
            else
                parameter.Value = property.Value;

            this.Parameters.Add(parameter);
            return true;
        }
    }
}
