/*
 * Answers workflow reporting requests described by a SmartObject ServiceObject, either as a filled
 * DataTable or as generated SQL text. GetConfigData reads the service configuration and sets the
 * _useSqlExecution flag and SqlQueryExecute. The List methods read that flag and object, so
 * GetConfigData has to run first for native mode to take effect. In native mode most List methods
 * only ask a reporting class for query text, store it in the shared sqlReturnString field and
 * return null. Otherwise they gather non-empty property values into a criteria dictionary, fetch
 * report objects, and copy each object's public properties into the columns named by
 * GetDataTableReturnProps. ApplyFilter and the two type-mapping helpers are standalone utilities.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    #region Service Class

    public sealed partial class WorkflowReportingService : ServiceAssemblyBase, IHostableType
    {
        /// <summary>
        /// Fills the supplied SqlExecute from the log database connection string when "Use Native
        /// SQL Execution" is true, and otherwise puts the service into direct-load mode by clearing
        /// both flags.
        /// </summary>
        void GetConfigData(SqlExecute se)
        {
            ServiceConfiguration config = Service.ServiceConfiguration;
            // The key is tested with the indexer against null. bool.Parse accepts only "True" or
            // "False" (any case), so any other configured text throws FormatException here.
            if (config["Use Native SQL Execution"] != null)
            {
                _useSqlExecution = bool.Parse(config["Use Native SQL Execution"].ToString());
                if (_useSqlExecution)
                {
                    // The connection string is split with SqlConnectionStringBuilder so that its
                    // server, database and credential parts can be copied into separate SqlExecute
                    // settings.
                    SqlConnectionStringBuilder scb = new SqlConnectionStringBuilder(config["Workflow LogDB Connection String"].ToString());
                    se.ServerName = scb.DataSource;
                    se.InitialCatalog = scb.InitialCatalog;
                    // The provider is fixed to SQLOLEDB, whatever the connection string itself
                    // specifies.
                    se.Provider = "SQLOLEDB";
                    // SQL logins carry their user and password across, while integrated security
                    // is passed as the SSPI keyword and no credentials are copied.
                    if (!scb.IntegratedSecurity)
                    {
                        se.UserID = scb.UserID;
                        se.Password = scb.Password;
                    }
                    else
                    {
                        se.IntegratedSecurity = "SSPI";
                    }
                    // The configured SqlExecute becomes the shared executor that every native-mode
                    // List method passes to the reporting classes.
                    SqlQueryExecute = se;
                }
                else
                {
                    // A present but false setting is treated the same as a missing one: both flags
                    // end up false.
                    IsSqlExecute = false;
                    _useSqlExecution = false;
                }
            }
            else
            {
                IsSqlExecute = false;
                _useSqlExecution = false;
            }
            // Both fallback branches set IsSqlExecute to false before this check.
            // DifferentSQLServer is therefore read only after the native branch has assigned
            // SqlQueryExecute, which this block writes into.
            if (IsSqlExecute)
            {
                if (Service.ServiceConfiguration.Contains("DifferentSQLServer"))
                {
                    _differentSqlServer = bool.Parse(Service.ServiceConfiguration["DifferentSQLServer"].ToString());
                    SqlQueryExecute.DifferentSQLServer = _differentSqlServer;
                }
            }
        }

        /// <summary>
        /// Returns a new table holding only the rows of dt that match the filter's text used as a
        /// DataTable.Select expression. If either argument is null, dt itself is returned
        /// unchanged.
        /// </summary>
        DataTable ApplyFilter(DataTable dt, SqlFilter sqlfilter)
        {
            if (sqlfilter != null && dt != null)
            {
                string filter = sqlfilter.ToString();
                // Select evaluates the expression against dt's column names, so the filter text
                // must use the DataTable expression syntax and existing column names. A malformed
                // expression throws here.
                DataRow[] foundRows = dt.Select(filter);
                DataTable verifiedTable = new DataTable(dt.TableName);
                // Only the name and data type of each column are copied. Keys, expressions and
                // other column settings of the source table are not carried over.
                foreach (DataColumn dc in dt.Columns)
                {
                    verifiedTable.Columns.Add(new DataColumn(dc.ColumnName, dc.DataType));
                }
                // BeginLoadData suspends notifications, index maintenance and constraints while
                // rows are imported, and EndLoadData turns them back on.
                verifiedTable.BeginLoadData();
                if (foundRows != null)
                {
                    foreach (DataRow dr in foundRows)
                    {
                        // ImportRow copies each row's values into the new table without removing
                        // anything from dt.
                        verifiedTable.ImportRow(dr);
                    }
                }
                verifiedTable.EndLoadData();
                // AcceptChanges marks every imported row as Unchanged, so the result carries no
                // pending edits from the source table.
                verifiedTable.AcceptChanges();
                return verifiedTable;
            }
            return dt;
        }

        /// <summary>
        /// Maps a .NET type full name to a numeric workflow data type code from 1 to 7. For
        /// example, "System.Int64" gives 6. The match is exact and case-sensitive.
        /// </summary>
        byte GetWorkflowDataType(string type)
        {
            switch (type)
            {
                case "System.Boolean":
                    return 1;
                case "System.DateTime":
                    return 2;
                case "System.Decimal":
                    return 3;
                case "System.Double":
                    return 4;
                case "System.Int32":
                    return 5;
                case "System.Int64":
                    return 6;
                case "System.String":
                    return 7;
                // Any type not listed, such as "System.Single" or "System.Int16", falls back to 7,
                // the string code.
                default:
                    return 7;
            }
        }

        /// <summary>
        /// Reverses GetWorkflowDataType into a SmartObject type, but with less precision:
        /// "System.Double" becomes 4, and 4 comes back as SoType.Decimal, not as a double type.
        /// </summary>
        SoType GetSODataTypeName(int workflowDataType)
        {
            switch (workflowDataType)
            {
                case 1:
                    return SoType.YesNo;
                case 2:
                    return SoType.DateTime;
                case 3:
                    return SoType.Decimal;
                // Codes 3 and 4 both map to Decimal.
                case 4:
                    return SoType.Decimal;
                case 5:
                    return SoType.Number;
                // Codes 5 and 6, the 32-bit and 64-bit integers, both map to Number.
                case 6:
                    return SoType.Number;
                case 7:
                    return SoType.Text;
                // Codes outside 1 to 7, such as 0 or 8, become Text, matching the string fallback
                // of GetWorkflowDataType.
                default:
                    return SoType.Text;
            }
        }

        /// <summary>
        /// Every non-empty property value on the ServiceObject becomes a search criterion keyed by
        /// property name. The result is either SQL text in sqlReturnString with a null return, or a
        /// table whose columns come from the "ListProcessDefinitions" return properties.
        /// </summary>
        DataTable ListProcessDefinitions(ServiceObject so, string user, string cachedcontainers) //List process definitions
        {
            DataTable dt = new DataTable(so.Name);
            ServiceConfiguration config = Service.ServiceConfiguration;
            Dictionary<string, string> processConfig = new Dictionary<string, string>();
            // Dictionary.Add throws ArgumentException if two properties share a name. Properties
            // whose value is null or empty are left out, so they add no criterion.
            foreach (Property p in so.Properties)
            {
                if (p.Value != null && p.Value.ToString() != string.Empty)
                {
                    processConfig.Add(p.Name, p.Value.ToString());
                }
            }
            // In native mode no data is read here: only the query text is produced, which is why
            // the reporting object gets an empty connection string.
            if (_useSqlExecution)
            {
                ProcessDefinitions processDefinitions = new ProcessDefinitions("");
                sqlReturnString = processDefinitions.GetProcessDefinitionsSQL(processConfig, SqlQueryExecute);
                return null;
            }
            else
            {
                ProcessDefinitions processDefinitions = new ProcessDefinitions(config["Workflow LogDB Connection String"].ToString());
                processDefinitions = processDefinitions.GetProcessDefinitions(processConfig);

                // The output columns are listed by name and by a type name that Type.GetType must
                // resolve. A name it cannot resolve yields null instead of a type.
                DataTableProperties outputProperties = GetDataTableReturnProps("ListProcessDefinitions");
                foreach (DataTableProperty dtProp in outputProperties)
                {
                    DataColumn dc = new DataColumn(dtProp.Name);
                    dc.DataType = Type.GetType(dtProp.DataType);
                    dt.Columns.Add(dc);
                }
                //setup the output table, add and map rows
                if (processDefinitions != null)
                {
                    // Each returned definition becomes one row. A null collection gives an empty
                    // table that still has all its columns.
                    foreach (ProcessDefinition processDefinition in processDefinitions)
                    {
                        DataRow dr = dt.NewRow();
                        foreach (DataTableProperty dtProp in outputProperties)
                        {
                            // Cells are matched to public properties by exact, case-sensitive name
                            // through reflection. A column with no matching property stays DBNull.
                            // A property value that cannot be converted to the column type throws
                            // when it is assigned.
                            PropertyInfo pi = processDefinition.GetType().GetProperty(dtProp.Name);
                            if (pi != null)
                            {
                                dr[dtProp.Name] = pi.GetValue(processDefinition, null);
                            }
                        }
                        dt.Rows.Add(dr);
                    }
                }
                return dt;
            }
        }

        /// <summary>
        /// Builds process sets from the properties in the same way as ListProcessDefinitions. Here
        /// the user and the cached containers are also passed to the query, and two connection
        /// strings are used: the log database and the workflow database.
        /// </summary>
        DataTable ListProcessSets(ServiceObject so, string user, string cachedcontainers)  //List all process sets
        {
            DataTable dt = new DataTable(so.Name);
            ServiceConfiguration config = Service.ServiceConfiguration;
            Dictionary<string, string> processConfig = new Dictionary<string, string>();
            string workflowFilter = string.Empty;
            foreach (Property p in so.Properties)
            {
                if (p.Value != null && p.Value.ToString() != string.Empty)
                {
                    processConfig.Add(p.Name, p.Value.ToString());
                }
            }
            // The method filter is used only when no property value was supplied. For example, a
            // single set property leaves workflowFilter empty even if so.Methods[0] carries a
            // filter. The filter is always taken from the first method in so.Methods.
            if (processConfig.Count == 0)
            {
                if (so.Methods[0].Filter != null)
                {
                    workflowFilter = new WorkflowFilter(so.Methods[0].Filter.ToString()).ToString();
                }
            }
            // Native mode stores the generated SQL in sqlReturnString and returns null, so no
            // table is built.
            if (_useSqlExecution)
            {
                ProcessSets processSets = new ProcessSets("", "");
                sqlReturnString = processSets.GetProcessSetsSQL(user, processConfig, workflowFilter, SqlQueryExecute, cachedcontainers);
                return null;
            }
            else
            {
                ProcessSets processSets = new ProcessSets(config["Workflow LogDB Connection String"].ToString(), config["Workflow DB Connection String"].ToString());
                processSets = processSets.GetProcessSets(user, processConfig, workflowFilter, cachedcontainers);
                DataTableProperties outputProperties = GetDataTableReturnProps("ListProcessSets");
                foreach (DataTableProperty dtProp in outputProperties)
                {
                    DataColumn dc = new DataColumn(dtProp.Name);
                    dc.DataType = Type.GetType(dtProp.DataType);
                    dt.Columns.Add(dc);
                }
                //setup the output table, add and map rows
                if (processSets != null)
                {
                    foreach (ProcessSet processset in processSets)
                    {
                        DataRow dr = dt.NewRow();
                        foreach (DataTableProperty dtProp in outputProperties)
                        {
                            PropertyInfo pi = processset.GetType().GetProperty(dtProp.Name);
                            if (pi != null)
                            {
                                dr[dtProp.Name] = pi.GetValue(processset, null);
                            }
                        }
                        dt.Rows.Add(dr);
                    }
                }
                return dt;
            }
        }

        /// <summary>
        /// Lists the instances of one process set. On top of the fixed report columns, it adds one
        /// column per process data field and per XML field of the process named in the
        /// ServiceObject metadata, and fills those columns for each instance.
        /// </summary>
        DataTable ListProcessInstances(ServiceObject so, string user, string cachedcontainers)  //List all process instances for a particular processset
        {
            DataTable dt = new DataTable(so.Name);
            ServiceConfiguration config = Service.ServiceConfiguration;
            Dictionary<string, string> processConfig = new Dictionary<string, string>();
            // ProcessSetID comes from the ServiceObject metadata rather than from a property. The
            // loop below skips any property of that name, so Add cannot hit a duplicate key.
            processConfig.Add("ProcessSetID", so.MetaData.ServiceProperties["ProcessSetID"].ToString());
            foreach (Property p in so.Properties)
            {
                if (p.Name != "ProcessSetID" && p.Value != null && p.Value.ToString() != string.Empty)
                {
                    processConfig.Add(p.Name, p.Value.ToString());
                }
            }
            // Unless the caller set IncludeDeletedStatus, it defaults to "True".
            if (!processConfig.ContainsKey("IncludeDeletedStatus"))
            {
                processConfig.Add("IncludeDeletedStatus", "True");
            }
            // Unlike the other List methods, the Process object is built with real connection
            // strings before the branch, so native mode here also reads both connection strings
            // from the configuration.
            Process process = new Process(config["Workflow LogDB Connection String"].ToString(), config["Workflow DB Connection String"].ToString());
            if (_useSqlExecution)
            {
                sqlReturnString = process.GetProcessInstancesSql(user, processConfig, null, SqlQueryExecute, cachedcontainers);
                return null;
            }
            else
            {
                // int.Parse throws FormatException if the ProcessID metadata is not an integer
                // string. This lookup happens only in direct-load mode.
                int ProcessID = int.Parse(so.MetaData.ServiceProperties["ProcessID"].ToString());
                DataFields pFields = process.GetProcessDataFields(ProcessID);
                XMLFields xFields = process.GetProcessXMLFields(ProcessID);

                ProcessInstances processInstances = process.GetProcessInstances(user, processConfig, null, cachedcontainers);
                DataTableProperties outputProperties = GetDataTableReturnProps("ListProcessInstances");
                foreach (DataTableProperty dtProp in outputProperties)
                {
                    // Only report columns that the first method also lists among its
                    // ReturnProperties are created, and the row loop below applies the same test
                    // so that it writes only to columns that exist.
                    if (so.Methods[0].ReturnProperties.Contains(dtProp.Name))
                    {
                        DataColumn dc = new DataColumn(dtProp.Name);
                        dc.DataType = Type.GetType(dtProp.DataType);
                        dt.Columns.Add(dc);
                    }
                }
                if (pFields != null)
                {
                    foreach (DataField field in pFields)
                    {
                        // Field names are passed through HelperFunctions.FormatObjectName before
                        // use as column names. If a formatted name equals an existing report
                        // column, no column is added and the field value later overwrites that
                        // column's cell, because fields are written after the properties.
                        if (!dt.Columns.Contains(HelperFunctions.FormatObjectName(field.Name)))
                        {
                            DataColumn dc = new DataColumn(HelperFunctions.FormatObjectName(field.Name));
                            // The field's numeric type is turned into a .NET type name by
                            // HelperFunctions.GetDataTypeName, and that name must resolve through
                            // Type.GetType.
                            dc.DataType = Type.GetType(HelperFunctions.GetDataTypeName(Convert.ToInt32(field.Type)));
                            dt.Columns.Add(dc);
                        }
                    }
                }
                if (xFields != null)
                {
                    foreach (XMLField field in xFields)
                    {
                        if (!dt.Columns.Contains(HelperFunctions.FormatObjectName(field.Name)))
                        {
                            // XML field columns get no explicit type, so they keep the DataColumn
                            // default of string.
                            DataColumn dc = new DataColumn(HelperFunctions.FormatObjectName(field.Name));
                            dt.Columns.Add(dc);
                        }
                    }
                }
                //setup the output table, add and map rows
                if (processInstances != null)
                {
                    foreach (ProcessInstance instance in processInstances)
                    {
                        DataRow dr = dt.NewRow();
                        foreach (DataTableProperty dtProp in outputProperties)
                        {
                            if (so.Methods[0].ReturnProperties.Contains(dtProp.Name))
                            {
                                PropertyInfo pi = instance.GetType().GetProperty(dtProp.Name);
                                if (pi != null)
                                {
                                    // The ViewFlow column is compared without regard to case. When
                                    // the instance has such a property, its cell is filled from
                                    // GetViewFlowValue for the instance ID instead of from the
                                    // property value.
                                    if (!string.Equals(dtProp.Name, "ViewFlow", StringComparison.OrdinalIgnoreCase))
                                    {
                                        dr[dtProp.Name] = pi.GetValue(instance, null);
                                    }
                                    else
                                    {
                                        dr[dtProp.Name] = GetViewFlowValue(instance.ProcessInstanceID);
                                    }
                                }
                            }
                        }
                        if (pFields != null)
                        {
                            // Data fields are loaded separately for each instance, so every row
                            // adds its own lookup. This happens only when the process defines data
                            // fields at all.
                            instance.ProcessDataFields = instance.GetProcessInstanceDataFields(instance.ProcessInstanceID);
                            foreach (DataField field in instance.ProcessDataFields)
                            {
                                // Only fields that the process itself defines are copied. This
                                // guarantees that the formatted column was created above, so the
                                // cell assignment cannot miss.
                                if (pFields.Contains(field.Name))
                                {
                                    dr[HelperFunctions.FormatObjectName(field.Name)] = instance.ProcessDataFields[field.Name].Value;
                                }
                            }
                        }
                        if (xFields != null)
                        {
                            // XML field values follow the same pattern: they are loaded per
                            // instance and copied only for names the process defines.
                            instance.ProcessXMLFields = instance.GetProcessInstanceXMLFields(instance.ProcessInstanceID);
                            foreach (XMLField field in instance.ProcessXMLFields)
                            {
                                if (xFields.Contains(field.Name))
                                {
                                    dr[HelperFunctions.FormatObjectName(field.Name)] = instance.ProcessXMLFields[field.Name].Value;
                                }
                            }
                        }
                        dt.Rows.Add(dr);
                    }
                }
                return dt;
            }
        }

        /// <summary>
        /// Lists process instances across processes with the same property-or-filter rule as
        /// ListProcessSets. It reuses the "ListProcessInstances" column list, but without the
        /// ReturnProperties check and without data or XML field columns.
        /// </summary>
        DataTable ListProcessInstancesGeneral(ServiceObject so, string user, string cachedcontainers)  //List process instances for a particular user
        {
            DataTable dt = new DataTable(so.Name);
            ServiceConfiguration config = Service.ServiceConfiguration;
            Dictionary<string, string> processConfig = new Dictionary<string, string>();
            string workflowFilter = string.Empty;
            foreach (Property p in so.Properties)
            {
                if (p.Value != null && p.Value.ToString() != string.Empty)
                {
                    processConfig.Add(p.Name, p.Value.ToString());
                }
            }
            if (processConfig.Count == 0)
            {
                if (so.Methods[0].Filter != null)
                {
                    workflowFilter = new WorkflowFilter(so.Methods[0].Filter.ToString()).ToString();
                }
            }
            // As in ListProcessInstances, IncludeDeletedStatus defaults to "True" when the caller
            // did not set it.
            if (!processConfig.ContainsKey("IncludeDeletedStatus"))
            {
                processConfig.Add("IncludeDeletedStatus", "True");
            }
            if (_useSqlExecution)
            {
                Process process = new Process("", "");
                sqlReturnString = process.GetProcessInstancesSql(user, processConfig, workflowFilter, SqlQueryExecute, cachedcontainers);
                return null;
            }
            else
            {
                Process process = new Process(config["Workflow LogDB Connection String"].ToString(), config["Workflow DB Connection String"].ToString());
                ProcessInstances processInstances = process.GetProcessInstances(user, processConfig, workflowFilter, cachedcontainers);
                // Every report column is created here, including any that the method does not
                // return, and each one is filled by name through reflection.
                DataTableProperties outputProperties = GetDataTableReturnProps("ListProcessInstances");
                foreach (DataTableProperty dtProp in outputProperties)
                {
                    DataColumn dc = new DataColumn(dtProp.Name);
                    dc.DataType = Type.GetType(dtProp.DataType);
                    dt.Columns.Add(dc);
                }
                //setup the output table, add and map rows
                if (processInstances != null)
                {
                    foreach (ProcessInstance instance in processInstances)
                    {
                        DataRow dr = dt.NewRow();
                        foreach (DataTableProperty dtProp in outputProperties)
                        {
                            PropertyInfo pi = instance.GetType().GetProperty(dtProp.Name);
                            if (pi != null)
                            {
                                dr[dtProp.Name] = pi.GetValue(instance, null);
                            }
                        }
                        dt.Rows.Add(dr);
                    }
                }
                return dt;
            }
        }

        /// <summary>
        /// Lists processes for the user from the property criteria alone; no method filter is used,
        /// and an empty filter string is passed to the query in native mode.
        /// </summary>
        DataTable ListProcesses(ServiceObject so, string user, string cachedcontainers)  //List processes for a particular user
        {
            DataTable dt = new DataTable(so.Name);
            ServiceConfiguration config = Service.ServiceConfiguration;
            Dictionary<string, string> processConfig = new Dictionary<string, string>();
            foreach (Property p in so.Properties)
            {
                if (p.Value != null && p.Value.ToString() != string.Empty)
                {
                    processConfig.Add(p.Name, p.Value.ToString());
                }
            }
            if (!processConfig.ContainsKey("IncludeDeletedStatus"))
            {
                processConfig.Add("IncludeDeletedStatus", "True");
            }
            // The Process object built here serves both modes: it produces SQL text in native mode
            // and runs the query directly otherwise.
            Process process = new Process(config["Workflow LogDB Connection String"].ToString(), config["Workflow DB Connection String"].ToString());
            if (_useSqlExecution)
            {
                ProcessDefinitions processDefinitions = new ProcessDefinitions("");
                sqlReturnString = process.GetProcessesSQL(user, processConfig, "", SqlQueryExecute, cachedcontainers);
                return null;
            }
            else
            {
                Processes processes = process.GetProcesses(user, processConfig, cachedcontainers);
                DataTableProperties outputProperties = GetDataTableReturnProps("ListProcesses");
                foreach (DataTableProperty dtProp in outputProperties)
                {
                    DataColumn dc = new DataColumn(dtProp.Name);
                    dc.DataType = Type.GetType(dtProp.DataType);
                    dt.Columns.Add(dc);
                }
                //setup the output table, add and map rows
                if (processes != null)
                {
                    // Each item of the returned Processes collection is itself a Process, and its
                    // public properties fill the row.
                    foreach (Process processitem in processes)
                    {
                        DataRow dr = dt.NewRow();
                        foreach (DataTableProperty dtProp in outputProperties)
                        {
                            PropertyInfo pi = processitem.GetType().GetProperty(dtProp.Name);
                            if (pi != null)
                            {
                                dr[dtProp.Name] = pi.GetValue(processitem, null);
                            }
                        }
                        dt.Rows.Add(dr);
                    }
                }
                return dt;
            }
        }

        /// <summary>
        /// Lists the instances of one activity in one process set. This method has no native SQL
        /// branch: it always loads data directly and never sets sqlReturnString, whatever
        /// _useSqlExecution holds.
        /// </summary>
        DataTable ListActivityInstances(ServiceObject so, string user, string cachedcontainers)  //List all activity instances for a particular processinstance for a particular user
        {
            DataTable dt = new DataTable(so.Name);
            ServiceConfiguration config = Service.ServiceConfiguration;
            Dictionary<string, string> processConfig = new Dictionary<string, string>();
            // ProcessSetID and ActivityName both come from the metadata, and properties of the
            // same names are skipped below so that Add cannot raise a duplicate key.
            processConfig.Add("ProcessSetID", so.MetaData.ServiceProperties["ProcessSetID"].ToString());
            processConfig.Add("ActivityName", so.MetaData.ServiceProperties["ActivityName"].ToString());

            foreach (Property p in so.Properties)
            {
                if (p.Name != "ProcessSetID" && p.Name != "ActivityName" && p.Value != null && p.Value.ToString() != string.Empty)
                {
                    processConfig.Add(p.Name, p.Value.ToString());
                }
            }

            Process process = new Process(config["Workflow LogDB Connection String"].ToString(), config["Workflow DB Connection String"].ToString());
            // The process definition's data fields and XML fields decide which extra columns
            // exist, independently of which instances are returned.
            int ProcessID = int.Parse(so.MetaData.ServiceProperties["ProcessID"].ToString());
            DataFields pFields = process.GetProcessDataFields(ProcessID);
            XMLFields xFields = process.GetProcessXMLFields(ProcessID);

            Activity activity = new Activity(config["Workflow LogDB Connection String"].ToString(), config["Workflow DB Connection String"].ToString());
            // The criteria are passed with an empty filter, so any filter on the SmartObject
            // method is ignored here.
            ActivityInstances activityInstances = activity.GetActivityInstances(user, processConfig, string.Empty, cachedcontainers);
            // This overload of GetDataTableReturnProps also receives the ServiceObject.
            DataTableProperties outputProperties = GetDataTableReturnProps("ListActivityInstances", so);
            foreach (DataTableProperty dtProp in outputProperties)
            {
                DataColumn dc = new DataColumn(dtProp.Name);
                dc.DataType = Type.GetType(dtProp.DataType);
                dt.Columns.Add(dc);
            }
            foreach (DataField field in pFields)
            {
                if (!dt.Columns.Contains(HelperFunctions.FormatObjectName(field.Name)))
                {
                    DataColumn dc = new DataColumn(HelperFunctions.FormatObjectName(field.Name));
                    dc.DataType = Type.GetType(HelperFunctions.GetDataTypeName(Convert.ToInt32(field.Type)));
                    dt.Columns.Add(dc);
                }
            }
            foreach (XMLField field in xFields)
            {
                if (!dt.Columns.Contains(HelperFunctions.FormatObjectName(field.Name)))
                {
                    DataColumn dc = new DataColumn(HelperFunctions.FormatObjectName(field.Name));
                    dt.Columns.Add(dc);
                }
            }

            //setup the output table, add and map rows
            if (activityInstances != null)
            {
                foreach (ActivityInstance activityinstance in activityInstances)
                {
                    DataRow dr = dt.NewRow();
                    foreach (DataTableProperty dtProp in outputProperties)
                    {
                        PropertyInfo pi = activityinstance.GetType().GetProperty(dtProp.Name);
                        if (pi != null)
                        {
                            dr[dtProp.Name] = pi.GetValue(activityinstance, null);
                        }
                    }
                    // Field values come from the collections already carried by each activity
                    // instance, with no further lookup. Definition fields missing from an instance
                    // leave their cells DBNull.
                    if (activityinstance.ProcessDataFields != null)
                    {
                        foreach (DataField field in pFields)
                        {
                            if (activityinstance.ProcessDataFields.Contains(field.Name))
                            {
                                dr[HelperFunctions.FormatObjectName(field.Name)] = activityinstance.ProcessDataFields[field.Name].Value;
                            }
                        }
                    }
                    if (activityinstance.ProcessXMLFields != null)
                    {
                        foreach (XMLField field in xFields)
                        {
                            if (activityinstance.ProcessXMLFields.Contains(field.Name))
                            {
                                dr[HelperFunctions.FormatObjectName(field.Name)] = activityinstance.ProcessXMLFields[field.Name].Value;
                            }
                        }
                    }
                    dt.Rows.Add(dr);
                }
            }
            return dt;
        }

        /// <summary>
        /// Lists activity instances across processes for the user, with the same property-or-filter
        /// rule as ListProcessSets and the same column list as ListActivityInstances, but with no
        /// process field columns.
        /// </summary>
        DataTable ListActivityInstancesGeneral(ServiceObject so, string user, string cachedcontainers)  //List all activity instances for a user
        {
            DataTable dt = new DataTable(so.Name);
            ServiceConfiguration config = Service.ServiceConfiguration;
            Dictionary<string, string> processConfig = new Dictionary<string, string>();
            string workflowFilter = string.Empty;
            foreach (Property p in so.Properties)
            {
                if (p.Value != null && p.Value.ToString() != string.Empty)
                {
                    processConfig.Add(p.Name, p.Value.ToString());
                }
            }
            workflowFilter = string.Empty;
            if (processConfig.Count == 0)
            {
                if (so.Methods[0].Filter != null)
                {
                    workflowFilter = new WorkflowFilter(so.Methods[0].Filter.ToString()).ToString();
                }
            }
            // Native mode stores the generated SQL in sqlReturnString and returns null.
            if (_useSqlExecution)
            {
                Activity activity = new Activity("", "");
                sqlReturnString = activity.GetActivityInstancesSQL(user, processConfig, workflowFilter, SqlQueryExecute, cachedcontainers);
                return null;
            }
            else
            {
                Activity activity = new Activity(config["Workflow LogDB Connection String"].ToString(), config["Workflow DB Connection String"].ToString());
                ActivityInstances activityInstances = activity.GetActivityInstances(user, processConfig, workflowFilter, cachedcontainers);
                DataTableProperties outputProperties = GetDataTableReturnProps("ListActivityInstances", so);
                foreach (DataTableProperty dtProp in outputProperties)
                {
                    DataColumn dc = new DataColumn(dtProp.Name);
                    dc.DataType = Type.GetType(dtProp.DataType);
                    dt.Columns.Add(dc);
                }
                //setup the output table, add and map rows
                if (activityInstances != null)
                {
                    foreach (ActivityInstance activityinstance in activityInstances)
                    {
                        DataRow dr = dt.NewRow();
                        foreach (DataTableProperty dtProp in outputProperties)
                        {
                            PropertyInfo pi = activityinstance.GetType().GetProperty(dtProp.Name);
                            if (pi != null)
                            {
                                dr[dtProp.Name] = pi.GetValue(activityinstance, null);
                            }
                        }
                        dt.Rows.Add(dr);
                    }
                }
                return dt;
            }
        }

        /// <summary>
        /// Lists the instances of one event. ProcessSetID, ActivityName and EventName are taken
        /// from the metadata, and process data and XML fields are added as extra columns, just as
        /// in ListActivityInstances.
        /// </summary>
        DataTable ListEventInstances(ServiceObject so, string user, string cachedcontainers)  //List all event instances for a particular activity instance for a particular user
        {
            DataTable dt = new DataTable(so.Name);
            ServiceConfiguration config = Service.ServiceConfiguration;
            Dictionary<string, string> processConfig = new Dictionary<string, string>();
            processConfig.Add("ProcessSetID", so.MetaData.ServiceProperties["ProcessSetID"].ToString());
            processConfig.Add("ActivityName", so.MetaData.ServiceProperties["ActivityName"].ToString());
            processConfig.Add("EventName", so.MetaData.ServiceProperties["EventName"].ToString());

            foreach (Property p in so.Properties)
            {
                // Properties named like the three metadata keys are skipped, so the values already
                // added from metadata are kept and Add cannot throw.
                if (p.Name != "ProcessSetID" && p.Name != "ActivityName" && p.Name != "EventName" && p.Value != null && p.Value.ToString() != string.Empty)
                {
                    processConfig.Add(p.Name, p.Value.ToString());
                }
            }
            string workflowFilter = string.Empty;
            if (processConfig.Count == 0)
            {
                if (so.Methods[0].Filter != null)
                {
                    workflowFilter = new WorkflowFilter(so.Methods[0].Filter.ToString()).ToString();
                }
            }
            if (_useSqlExecution)
            {
                // Event takes only one connection string, and in native mode it is empty because
                // only SQL text is generated.
                Event evt = new Event("");
                sqlReturnString = evt.GetEventInstancesSQL(user, processConfig, workflowFilter, SqlQueryExecute, cachedcontainers);
                return null;
            }
            else
            {
                Process process = new Process(config["Workflow LogDB Connection String"].ToString(), config["Workflow DB Connection String"].ToString());
                // int.Parse throws FormatException if the ProcessID metadata is not an integer
                // string. This lookup happens only in direct-load mode.
                int ProcessID = int.Parse(so.MetaData.ServiceProperties["ProcessID"].ToString());
                DataFields pFields = process.GetProcessDataFields(ProcessID);
                XMLFields xFields = process.GetProcessXMLFields(ProcessID);

                Event evt = new Event(config["Workflow LogDB Connection String"].ToString());
                EventInstances eventInstances = evt.GetEventInstances(user, processConfig, workflowFilter, cachedcontainers);

                DataTableProperties outputProperties = GetDataTableReturnProps("ListEventInstances", so);
                foreach (DataTableProperty dtProp in outputProperties)
                {
                    DataColumn dc = new DataColumn(dtProp.Name);
                    dc.DataType = Type.GetType(dtProp.DataType);
                    dt.Columns.Add(dc);
                }
                foreach (DataField field in pFields)
                {
                    if (!dt.Columns.Contains(HelperFunctions.FormatObjectName(field.Name)))
                    {
                        DataColumn dc = new DataColumn(HelperFunctions.FormatObjectName(field.Name));
                        dc.DataType = Type.GetType(HelperFunctions.GetDataTypeName(Convert.ToInt32(field.Type)));
                        dt.Columns.Add(dc);
                    }
                }
                foreach (XMLField field in xFields)
                {
                    if (!dt.Columns.Contains(HelperFunctions.FormatObjectName(field.Name)))
                    {
                        DataColumn dc = new DataColumn(HelperFunctions.FormatObjectName(field.Name));
                        dt.Columns.Add(dc);
                    }
                }

                //setup the output table, add and map rows
                if (eventInstances != null)
                {
                    foreach (EventInstance eventinstance in eventInstances)
                    {
                        DataRow dr = dt.NewRow();
                        foreach (DataTableProperty dtProp in outputProperties)
                        {
                            PropertyInfo pi = eventinstance.GetType().GetProperty(dtProp.Name);
                            if (pi != null)
                            {
                                dr[dtProp.Name] = pi.GetValue(eventinstance, null);
                            }
                        }
                        // As for activity instances, field values are read from collections
                        // carried by each event instance. Only fields the process defines are
                        // written, so each target column exists.
                        if (eventinstance.ProcessDataFields != null)
                        {
                            foreach (DataField field in pFields)
                            {
                                if (eventinstance.ProcessDataFields.Contains(field.Name))
                                {
                                    dr[HelperFunctions.FormatObjectName(field.Name)] = eventinstance.ProcessDataFields[field.Name].Value;
                                }
                            }
                        }
                        if (eventinstance.ProcessXMLFields != null)
                        {
                            foreach (XMLField field in xFields)
                            {
                                if (eventinstance.ProcessXMLFields.Contains(field.Name))
                                {
                                    dr[HelperFunctions.FormatObjectName(field.Name)] = eventinstance.ProcessXMLFields[field.Name].Value;
                                }
                            }
                        }
                        dt.Rows.Add(dr);
                    }
                }
                return dt;
            }
        }

        /// <summary>
        /// Lists process XML for the user from the property criteria alone, using only the log
        /// database connection string. No method filter is used; an empty filter string is passed
        /// to the query in native mode.
        /// </summary>
        DataTable ListProcessXML(ServiceObject so, string user, string cachedcontainers)  //List process XML for a particular user
        {
            DataTable dt = new DataTable(so.Name);
            ServiceConfiguration config = Service.ServiceConfiguration;
            Dictionary<string, string> processConfig = new Dictionary<string, string>();
            foreach (Property p in so.Properties)
            {
                if (p.Value != null && p.Value.ToString() != string.Empty)
                {
                    processConfig.Add(p.Name, p.Value.ToString());
                }
            }
            if (_useSqlExecution)
            {
                ProcessXML processXML = new ProcessXML("");
                sqlReturnString = processXML.GetProcessXMLSQL(user, processConfig, "", SqlQueryExecute, cachedcontainers);
                return null;
            }
            else
            {
                ProcessXML processXML = new ProcessXML(config["Workflow LogDB Connection String"].ToString());
                ProcessXMLCollection processXMLs = processXML.GetProcessXML(user, processConfig, cachedcontainers);
                DataTableProperties outputProperties = GetDataTableReturnProps("ListProcessXML");
                foreach (DataTableProperty dtProp in outputProperties)
                {
                    DataColumn dc = new DataColumn(dtProp.Name);
                    dc.DataType = Type.GetType(dtProp.DataType);
                    dt.Columns.Add(dc);
                }
                //setup the output table, add and map rows
                if (processXMLs != null)
                {
                    // Each item of the returned collection is itself a ProcessXML, and its public
                    // properties fill the columns of the same names.
                    foreach (ProcessXML xml in processXMLs)
                    {
                        DataRow dr = dt.NewRow();
                        foreach (DataTableProperty dtProp in outputProperties)
                        {
                            PropertyInfo pi = xml.GetType().GetProperty(dtProp.Name);
                            if (pi != null)
                            {
                                dr[dtProp.Name] = pi.GetValue(xml, null);
                            }
                        }
                        dt.Rows.Add(dr);
                    }
                }
                return dt;
            }
        }
    }
    #endregion

}
