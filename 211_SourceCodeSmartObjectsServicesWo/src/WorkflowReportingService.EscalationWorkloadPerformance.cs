/*
 * Turns workflow reporting requests into DataTables: escalation lists for activities, events and
 * processes, user workload lists, and process performance by day, week, month and year, overall
 * and per activity, plus a day-on-day detail list. Each method takes the same path: it collects
 * the service object's non-empty property values into a name-to-value dictionary, passes them to a
 * data collection's query method with the user and the cached containers string, then builds
 * columns from the return-property definitions for its own method name and copies matching public
 * properties of each result object into rows by reflection. Only the three escalation methods read
 * the shared _useSqlExecution flag. When it is set, they store generated SQL text in the shared
 * sqlReturnString field and return null instead of a table. The workload and performance methods
 * always query and also pass a filter, which is taken from the service object's first method only
 * when no property has a value.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.Hosting.Server.Interfaces;
using System.Reflection;
using SourceCode.Workflow.Client;
using SourceCode.Utilities.ExceptionHandling.Extensions;
using SourceCode.Hosting.Collections.Queries;
#endregion

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public sealed partial class WorkflowReportingService : ServiceAssemblyBase, IHostableType
    {
        /// <summary>
        /// Returns activity escalation rows as a table named after the service object, or null when
        /// SQL execution mode is on. In that mode the result is the SQL text left in
        /// sqlReturnString, so a caller must not treat null as an empty result.
        /// </summary>
        private DataTable ListActivityEscalationData(ServiceObject so, string user, string cachedcontainers)
        {
            DataTable oDataTable = new DataTable(so.Name);
            ServiceConfiguration oConfiguration = this.Service.ServiceConfiguration;
            // Keys are property names and values are their string forms. Dictionary.Add throws if
            // two properties share a name, so property names on the service object must be unique.
            Dictionary<string, string> propdic = new Dictionary<string, string>();
            foreach (Property oProperty in so.Properties)
            {
                // A property with a null value or one whose string form is empty is left out
                // entirely. For example, Status = "" and Folio = "A1" give a dictionary with only
                // Folio = "A1", so unset inputs never reach the query as empty criteria.
                if (oProperty.Value != null && oProperty.Value.ToString() != string.Empty)
                {
                    propdic.Add(oProperty.Name, oProperty.Value.ToString());
                }
            }

            // The flag is shared instance state, so its value at call time decides whether this
            // call queries data or only produces SQL.
            if (_useSqlExecution)
            {
                // The collection is built with empty connection strings here because only its
                // SQL-producing method is called. That call also gets an empty string in the third
                // argument and the SqlQueryExecute value.
                ActivityEscalationDataCollection oActivityEscalationDataCollection = new ActivityEscalationDataCollection("", "");
                sqlReturnString = oActivityEscalationDataCollection.GetEscalationDataSQL(user, propdic, "", SqlQueryExecute, cachedcontainers);
                // Nothing else in this branch is used: no columns are built and the table created
                // above is discarded.
                return null;
            }
            else
            {
                // The escalation collections are the only ones in this partial class that take
                // both the log database and the workflow database connection strings, in that
                // order.
                ActivityEscalationDataCollection oActivityEscalationDataCollection = new ActivityEscalationDataCollection(oConfiguration["Workflow LogDB Connection String"].ToString(), oConfiguration["Workflow DB Connection String"].ToString());
                // The query is called on one instance and its result is kept in a second variable.
                // The rows come from that result, not from the instance the method was called on.
                ActivityEscalationDataCollection oActivityEscalationData = oActivityEscalationDataCollection.GetEscalationData(user, propdic, cachedcontainers);

                // The string must match the method's name in the return-property definitions,
                // because it selects which column names and type names apply.
                DataTableProperties columns = GetDataTableReturnProps("ListActivityEscalationData");

                // All columns are added before any row is created, because NewRow shapes each row
                // from the table's columns at the moment it is called.
                foreach (DataTableProperty column in columns)
                {
                    DataColumn dynCol1 = new DataColumn(column.Name);
                    // Type.GetType resolves the stored type name. Names outside the core library
                    // and this assembly need an assembly-qualified form to resolve.
                    dynCol1.DataType = Type.GetType(column.DataType);
                    oDataTable.Columns.Add(dynCol1);
                }

                if (oActivityEscalationDataCollection != null)
                {
                    // Each result object becomes exactly one row, in the order the collection
                    // yields them.
                    foreach (ActivityEscalationData oReturnObject in oActivityEscalationData)
                    {
                        DataRow oRow = oDataTable.NewRow();

                        foreach (DataTableProperty column in columns)
                        {
                            // Columns are matched to public properties by exact, case-sensitive
                            // name. A column such as "Folio" with no Folio property on the object
                            // is skipped, and its cell keeps the row's default value, usually
                            // DBNull.
                            PropertyInfo propinfo = oReturnObject.GetType().GetProperty(column.Name);
                            if (propinfo != null)
                                oRow[column.Name] = propinfo.GetValue(oReturnObject, null);
                        }

                        oDataTable.Rows.Add(oRow);
                    }
                }
                return oDataTable;
            }

        }

        /// <summary>
        /// Same flow as the activity escalation list, using the event escalation collection and the
        /// "ListEventEscalationData" column definitions. It likewise returns null in SQL execution
        /// mode.
        /// </summary>
        private DataTable ListEventEscalationData(ServiceObject so, string user, string cachedcontainers)
        {
            DataTable oDataTable = new DataTable(so.Name);
            ServiceConfiguration oConfiguration = this.Service.ServiceConfiguration;
            Dictionary<string, string> propdic = new Dictionary<string, string>();
            foreach (Property oProperty in so.Properties)
            {
                if (oProperty.Value != null && oProperty.Value.ToString() != string.Empty)
                {
                    propdic.Add(oProperty.Name, oProperty.Value.ToString());
                }
            }

            // In SQL mode the table is never filled and the generated text replaces whatever an
            // earlier call left in sqlReturnString.
            if (_useSqlExecution)
            {
                EventEscalationDataCollection oEventEscalationDataCollection = new EventEscalationDataCollection("", "");
                sqlReturnString = oEventEscalationDataCollection.GetEscalationDataSQL(user, propdic, "", SqlQueryExecute, cachedcontainers);
                return null;
            }
            else
            {
                // Both connection strings are read from the service configuration by their exact
                // key text.
                EventEscalationDataCollection oEventEscalationDataCollection = new EventEscalationDataCollection(oConfiguration["Workflow LogDB Connection String"].ToString(), oConfiguration["Workflow DB Connection String"].ToString());
                EventEscalationDataCollection oEventEscalationData = oEventEscalationDataCollection.GetEscalationData(user, propdic, cachedcontainers);

                // The column list decides which EventEscalationData properties appear. Properties
                // not named there are not copied.
                DataTableProperties columns = GetDataTableReturnProps("ListEventEscalationData");

                foreach (DataTableProperty column in columns)
                {
                    DataColumn dynCol1 = new DataColumn(column.Name);
                    dynCol1.DataType = Type.GetType(column.DataType);
                    oDataTable.Columns.Add(dynCol1);
                }

                if (oEventEscalationDataCollection != null)
                {
                    foreach (EventEscalationData oReturnObject in oEventEscalationData)
                    {
                        DataRow oRow = oDataTable.NewRow();

                        foreach (DataTableProperty column in columns)
                        {
                            // Reflection runs once per cell, so a result of 500 objects with 10
                            // columns makes 5,000 property lookups.
                            PropertyInfo propinfo = oReturnObject.GetType().GetProperty(column.Name);
                            if (propinfo != null)
                                oRow[column.Name] = propinfo.GetValue(oReturnObject, null);
                        }

                        oDataTable.Rows.Add(oRow);
                    }
                }
                return oDataTable;
            }

        }

        /// <summary>
        /// Same flow as the other two escalation lists, for process-level escalations. Like them it
        /// returns null, not a table, when SQL execution mode is on.
        /// </summary>
        private DataTable ListProcessEscalationData(ServiceObject so, string user, string cachedcontainers)
        {

            DataTable oDataTable = new DataTable(so.Name);
            ServiceConfiguration oConfiguration = this.Service.ServiceConfiguration;
            Dictionary<string, string> propdic = new Dictionary<string, string>();
            foreach (Property oProperty in so.Properties)
            {
                if (oProperty.Value != null && oProperty.Value.ToString() != string.Empty)
                {
                    propdic.Add(oProperty.Name, oProperty.Value.ToString());
                }
            }

            // This is the third and last method here that branches on _useSqlExecution. All
            // methods below always query.
            if (_useSqlExecution)
            {
                ProcessEscalationDataCollection oProcessEscalationDataCollection = new ProcessEscalationDataCollection("", "");
                sqlReturnString = oProcessEscalationDataCollection.GetEscalationDataSQL(user, propdic, "", SqlQueryExecute, cachedcontainers);
                return null;
            }
            else
            {
                // Uses the same two configuration keys as the activity and event escalation lists.
                ProcessEscalationDataCollection oProcessEscalationDataCollection = new ProcessEscalationDataCollection(oConfiguration["Workflow LogDB Connection String"].ToString(), oConfiguration["Workflow DB Connection String"].ToString());
                ProcessEscalationDataCollection oProcessEscalationData = oProcessEscalationDataCollection.GetEscalationData(user, propdic, cachedcontainers);

                // The column definitions are looked up by this method's name, so renaming the
                // method means updating that definition as well.
                DataTableProperties columns = GetDataTableReturnProps("ListProcessEscalationData");

                foreach (DataTableProperty column in columns)
                {
                    DataColumn dynCol1 = new DataColumn(column.Name);
                    dynCol1.DataType = Type.GetType(column.DataType);
                    oDataTable.Columns.Add(dynCol1);
                }

                if (oProcessEscalationDataCollection != null)
                {
                    foreach (ProcessEscalationData oReturnObject in oProcessEscalationData)
                    {
                        DataRow oRow = oDataTable.NewRow();

                        foreach (DataTableProperty column in columns)
                        {
                            // The lookup uses the object's runtime type, so properties of a
                            // derived type are found too.
                            PropertyInfo propinfo = oReturnObject.GetType().GetProperty(column.Name);
                            if (propinfo != null)
                                oRow[column.Name] = propinfo.GetValue(oReturnObject, null);
                        }

                        oDataTable.Rows.Add(oRow);
                    }
                }
                return oDataTable;
            }

        }

        /// <summary>
        /// Returns one row per user workload entry read through the log database connection string
        /// only. There is no SQL-only mode here, so the result is always a table.
        /// </summary>
        private DataTable ListUserWorkload(ServiceObject so, string user, string cachedcontainers)
        {

            DataTable oDataTable = new DataTable(so.Name);
            ServiceConfiguration oConfiguration = this.Service.ServiceConfiguration;
            Dictionary<string, string> propdic = new Dictionary<string, string>();
            foreach (Property oProperty in so.Properties)
            {
                if (oProperty.Value != null && oProperty.Value.ToString() != string.Empty)
                {
                    propdic.Add(oProperty.Name, oProperty.Value.ToString());
                }
            }

            // The filter stays empty unless no property carries a value. Property values and the
            // method filter are never sent together.
            string filter = string.Empty;
            // For example, with Folio = "A1" set, propdic holds one entry and the method filter is
            // ignored. With every property empty, propdic is empty and the filter is used instead.
            if (propdic.Count == 0)
            {
                // Only the first method of the service object is consulted. Its filter is
                // rewritten through WorkflowFilter before being passed on as a string.
                if (so.Methods[0].Filter != null)
                    filter = new WorkflowFilter(so.Methods[0].Filter.ToString()).ToString();
            }

            // Unlike the escalation lists, the workload collections take a single connection
            // string.
            UserWorkloads oUserWorkloadMeasuresCollection = new UserWorkloads(oConfiguration["Workflow LogDB Connection String"].ToString());
            // The query also gets the filter string, which is empty when any property value was
            // supplied.
            UserWorkloads oUserWorkloadMeasures = oUserWorkloadMeasuresCollection.GetUserWorkloads(user, propdic, filter, cachedcontainers);

            // These names must match the public properties of UserWorkload for the cells to be
            // filled.
            DataTableProperties columns = GetDataTableReturnProps("ListUserWorkload");

            foreach (DataTableProperty column in columns)
            {
                DataColumn dynCol1 = new DataColumn(column.Name);
                dynCol1.DataType = Type.GetType(column.DataType);
                oDataTable.Columns.Add(dynCol1);
            }

            // Here the check is on the query result. If it is null, the method still returns a
            // table that has columns but no rows.
            if (oUserWorkloadMeasures != null)
            {
                foreach (UserWorkload oReturnObject in oUserWorkloadMeasures)
                {
                    DataRow oRow = oDataTable.NewRow();

                    foreach (DataTableProperty column in columns)
                    {
                        PropertyInfo propinfo = oReturnObject.GetType().GetProperty(column.Name);
                        if (propinfo != null)
                            oRow[column.Name] = propinfo.GetValue(oReturnObject, null);
                    }

                    oDataTable.Rows.Add(oRow);
                }
            }

            return oDataTable;
        }

        /// <summary>
        /// Same flow as ListUserWorkload, for per-item workload detail, reading through the log
        /// database connection only.
        /// </summary>
        private DataTable ListUserWorkloadDetail(ServiceObject so, string user, string cachedcontainers)
        {
            DataTable oDataTable = new DataTable(so.Name);
            ServiceConfiguration oConfiguration = this.Service.ServiceConfiguration;
            Dictionary<string, string> propdic = new Dictionary<string, string>();
            foreach (Property oProperty in so.Properties)
            {
                if (oProperty.Value != null && oProperty.Value.ToString() != string.Empty)
                {
                    propdic.Add(oProperty.Name, oProperty.Value.ToString());
                }
            }

            string filter = string.Empty;
            // Same rule as the other workload queries: the first method's filter applies only when
            // every property is empty.
            if (propdic.Count == 0)
            {
                if (so.Methods[0].Filter != null)
                    filter = new WorkflowFilter(so.Methods[0].Filter.ToString()).ToString();
            }

            UserWorkloadDetails oUserWorkloadMeasuresCollection = new UserWorkloadDetails(oConfiguration["Workflow LogDB Connection String"].ToString());
            // The dictionary and the filter go to GetUserWorkloadDetails together, and one of them
            // is always empty or default.
            UserWorkloadDetails oUserWorkloadMeasures = oUserWorkloadMeasuresCollection.GetUserWorkloadDetails(user, propdic, filter, cachedcontainers);

            // Uses the "ListUserWorkloadDetail" column definitions.
            DataTableProperties columns = GetDataTableReturnProps("ListUserWorkloadDetail");

            foreach (DataTableProperty column in columns)
            {
                DataColumn dynCol1 = new DataColumn(column.Name);
                dynCol1.DataType = Type.GetType(column.DataType);
                oDataTable.Columns.Add(dynCol1);
            }

            // A null result leaves the table empty but still typed by its columns.
            if (oUserWorkloadMeasures != null)
            {
                foreach (UserWorkloadDetail oReturnObject in oUserWorkloadMeasures)
                {
                    DataRow oRow = oDataTable.NewRow();

                    foreach (DataTableProperty column in columns)
                    {
                        PropertyInfo propinfo = oReturnObject.GetType().GetProperty(column.Name);
                        if (propinfo != null)
                            oRow[column.Name] = propinfo.GetValue(oReturnObject, null);
                    }

                    oDataTable.Rows.Add(oRow);
                }
            }

            return oDataTable;
        }

        /// <summary>
        /// Same flow as ListUserWorkload, returning workload measure rows from the log database.
        /// </summary>
        private DataTable ListUserWorkloadMeasure(ServiceObject so, string user, string cachedcontainers)
        {
            DataTable oDataTable = new DataTable(so.Name);
            ServiceConfiguration oConfiguration = this.Service.ServiceConfiguration;
            Dictionary<string, string> propdic = new Dictionary<string, string>();
            foreach (Property oProperty in so.Properties)
            {
                if (oProperty.Value != null && oProperty.Value.ToString() != string.Empty)
                {
                    propdic.Add(oProperty.Name, oProperty.Value.ToString());
                }
            }

            // The filter is kept empty whenever at least one property value is present.
            string filter = string.Empty;
            if (propdic.Count == 0)
            {
                if (so.Methods[0].Filter != null)
                    filter = new WorkflowFilter(so.Methods[0].Filter.ToString()).ToString();
            }

            UserWorkloadMeasures oUserWorkloadMeasuresCollection = new UserWorkloadMeasures(oConfiguration["Workflow LogDB Connection String"].ToString());
            // The local variable names are reused from ListUserWorkload, but this call returns a
            // UserWorkloadMeasures collection.
            UserWorkloadMeasures oUserWorkloadMeasures = oUserWorkloadMeasuresCollection.GetUserWorkloadMeasures(user, propdic, filter, cachedcontainers);

            // Uses the "ListUserWorkloadMeasure" column definitions.
            DataTableProperties columns = GetDataTableReturnProps("ListUserWorkloadMeasure");

            foreach (DataTableProperty column in columns)
            {
                DataColumn dynCol1 = new DataColumn(column.Name);
                dynCol1.DataType = Type.GetType(column.DataType);
                oDataTable.Columns.Add(dynCol1);
            }

            if (oUserWorkloadMeasures != null)
            {
                foreach (UserWorkloadMeasure oReturnObject in oUserWorkloadMeasures)
                {
                    DataRow oRow = oDataTable.NewRow();

                    foreach (DataTableProperty column in columns)
                    {
                        // Any column without a matching UserWorkloadMeasure property is left at
                        // its default value.
                        PropertyInfo propinfo = oReturnObject.GetType().GetProperty(column.Name);
                        if (propinfo != null)
                            oRow[column.Name] = propinfo.GetValue(oReturnObject, null);
                    }

                    oDataTable.Rows.Add(oRow);
                }
            }

            return oDataTable;
        }

        /// <summary>
        /// Returns day-on-day process performance rows. The four period variants below share one
        /// collection type and row type and differ only in which Get method they call and which
        /// column definitions they name.
        /// </summary>
        private DataTable ListProcessPerformanceDayOnDay(ServiceObject so, string user, string cachedcontainers)
        {
            DataTable oDataTable = new DataTable(so.Name);
            ServiceConfiguration oConfiguration = this.Service.ServiceConfiguration;
            Dictionary<string, string> propdic = new Dictionary<string, string>();
            foreach (Property oProperty in so.Properties)
            {
                if (oProperty.Value != null && oProperty.Value.ToString() != string.Empty)
                {
                    propdic.Add(oProperty.Name, oProperty.Value.ToString());
                }
            }

            string filter = string.Empty;
            // With no property values, the first method's filter becomes the only query criterion.
            if (propdic.Count == 0)
            {
                if (so.Methods[0].Filter != null)
                    filter = new WorkflowFilter(so.Methods[0].Filter.ToString()).ToString();
            }

            ProcessPerformances oProcessPerformancesCollection = new ProcessPerformances(oConfiguration["Workflow LogDB Connection String"].ToString());
            // The period choice is made only by this method call, while the row type stays
            // ProcessPerformance.
            ProcessPerformances oProcessPerformances = oProcessPerformancesCollection.GetProcessPerformanceDayOnDay(user, propdic, filter, cachedcontainers);

            // Each period variant names its own column definitions, so the columns can differ per
            // period even though the row type is shared.
            DataTableProperties columns = GetDataTableReturnProps("ListProcessPerformanceDayOnDay");

            foreach (DataTableProperty column in columns)
            {
                DataColumn dynCol1 = new DataColumn(column.Name);
                dynCol1.DataType = Type.GetType(column.DataType);
                oDataTable.Columns.Add(dynCol1);
            }

            // A null collection gives a table that has columns but no rows.
            if (oProcessPerformances != null)
            {
                foreach (ProcessPerformance oReturnObject in oProcessPerformances)
                {
                    DataRow oRow = oDataTable.NewRow();

                    foreach (DataTableProperty column in columns)
                    {
                        PropertyInfo propinfo = oReturnObject.GetType().GetProperty(column.Name);
                        if (propinfo != null)
                            oRow[column.Name] = propinfo.GetValue(oReturnObject, null);
                    }

                    oDataTable.Rows.Add(oRow);
                }
            }

            return oDataTable;
        }

        /// <summary>
        /// Week-on-week form of the process performance list, identical in flow to the day-on-day
        /// form.
        /// </summary>
        private DataTable ListProcessPerformanceWeekOnWeek(ServiceObject so, string user, string cachedcontainers)
        {
            DataTable oDataTable = new DataTable(so.Name);
            ServiceConfiguration oConfiguration = this.Service.ServiceConfiguration;
            Dictionary<string, string> propdic = new Dictionary<string, string>();
            foreach (Property oProperty in so.Properties)
            {
                if (oProperty.Value != null && oProperty.Value.ToString() != string.Empty)
                {
                    propdic.Add(oProperty.Name, oProperty.Value.ToString());
                }
            }

            string filter = string.Empty;
            // Same filter rule as the day-on-day form.
            if (propdic.Count == 0)
            {
                if (so.Methods[0].Filter != null)
                    filter = new WorkflowFilter(so.Methods[0].Filter.ToString()).ToString();
            }

            ProcessPerformances oProcessPerformancesCollection = new ProcessPerformances(oConfiguration["Workflow LogDB Connection String"].ToString());
            // Only this call separates it from the day, month and year forms.
            ProcessPerformances oProcessPerformances = oProcessPerformancesCollection.GetProcessPerformanceWeekOnWeek(user, propdic, filter, cachedcontainers);

            // Uses the "ListProcessPerformanceWeekOnWeek" column definitions.
            DataTableProperties columns = GetDataTableReturnProps("ListProcessPerformanceWeekOnWeek");

            foreach (DataTableProperty column in columns)
            {
                DataColumn dynCol1 = new DataColumn(column.Name);
                dynCol1.DataType = Type.GetType(column.DataType);
                oDataTable.Columns.Add(dynCol1);
            }

            if (oProcessPerformances != null)
            {
                foreach (ProcessPerformance oReturnObject in oProcessPerformances)
                {
                    DataRow oRow = oDataTable.NewRow();

                    foreach (DataTableProperty column in columns)
                    {
                        PropertyInfo propinfo = oReturnObject.GetType().GetProperty(column.Name);
                        if (propinfo != null)
                            oRow[column.Name] = propinfo.GetValue(oReturnObject, null);
                    }

                    oDataTable.Rows.Add(oRow);
                }
            }

            return oDataTable;
        }

        /// <summary>
        /// Month-on-month form of the process performance list.
        /// </summary>
        private DataTable ListProcessPerformanceMonthOnMonth(ServiceObject so, string user, string cachedcontainers)
        {
            DataTable oDataTable = new DataTable(so.Name);
            ServiceConfiguration oConfiguration = this.Service.ServiceConfiguration;
            Dictionary<string, string> propdic = new Dictionary<string, string>();
            foreach (Property oProperty in so.Properties)
            {
                if (oProperty.Value != null && oProperty.Value.ToString() != string.Empty)
                {
                    propdic.Add(oProperty.Name, oProperty.Value.ToString());
                }
            }

            string filter = string.Empty;
            // Same filter rule: property values win over the first method's filter.
            if (propdic.Count == 0)
            {
                if (so.Methods[0].Filter != null)
                    filter = new WorkflowFilter(so.Methods[0].Filter.ToString()).ToString();
            }

            ProcessPerformances oProcessPerformancesCollection = new ProcessPerformances(oConfiguration["Workflow LogDB Connection String"].ToString());
            // Only this call separates it from the other period forms.
            ProcessPerformances oProcessPerformances = oProcessPerformancesCollection.GetProcessPerformanceMonthOnMonth(user, propdic, filter, cachedcontainers);

            // Uses the "ListProcessPerformanceMonthOnMonth" column definitions.
            DataTableProperties columns = GetDataTableReturnProps("ListProcessPerformanceMonthOnMonth");

            foreach (DataTableProperty column in columns)
            {
                DataColumn dynCol1 = new DataColumn(column.Name);
                dynCol1.DataType = Type.GetType(column.DataType);
                oDataTable.Columns.Add(dynCol1);
            }

            if (oProcessPerformances != null)
            {
                foreach (ProcessPerformance oReturnObject in oProcessPerformances)
                {
                    DataRow oRow = oDataTable.NewRow();

                    foreach (DataTableProperty column in columns)
                    {
                        PropertyInfo propinfo = oReturnObject.GetType().GetProperty(column.Name);
                        if (propinfo != null)
                            oRow[column.Name] = propinfo.GetValue(oReturnObject, null);
                    }

                    oDataTable.Rows.Add(oRow);
                }
            }

            return oDataTable;
        }

        /// <summary>
        /// Year-on-year form of the process performance list.
        /// </summary>
        private DataTable ListProcessPerformanceYearOnYear(ServiceObject so, string user, string cachedcontainers)
        {

            DataTable oDataTable = new DataTable(so.Name);
            ServiceConfiguration oConfiguration = this.Service.ServiceConfiguration;
            Dictionary<string, string> propdic = new Dictionary<string, string>();
            foreach (Property oProperty in so.Properties)
            {
                if (oProperty.Value != null && oProperty.Value.ToString() != string.Empty)
                {
                    propdic.Add(oProperty.Name, oProperty.Value.ToString());
                }
            }

            string filter = string.Empty;
            // Same filter rule as the other period forms.
            if (propdic.Count == 0)
            {
                if (so.Methods[0].Filter != null)
                    filter = new WorkflowFilter(so.Methods[0].Filter.ToString()).ToString();
            }

            ProcessPerformances oProcessPerformancesCollection = new ProcessPerformances(oConfiguration["Workflow LogDB Connection String"].ToString());
            // Only this call separates it from the other period forms.
            ProcessPerformances oProcessPerformances = oProcessPerformancesCollection.GetProcessPerformanceYearOnYear(user, propdic, filter, cachedcontainers);

            // Uses the "ListProcessPerformanceYearOnYear" column definitions.
            DataTableProperties columns = GetDataTableReturnProps("ListProcessPerformanceYearOnYear");

            foreach (DataTableProperty column in columns)
            {
                DataColumn dynCol1 = new DataColumn(column.Name);
                dynCol1.DataType = Type.GetType(column.DataType);
                oDataTable.Columns.Add(dynCol1);
            }

            if (oProcessPerformances != null)
            {
                foreach (ProcessPerformance oReturnObject in oProcessPerformances)
                {
                    DataRow oRow = oDataTable.NewRow();

                    foreach (DataTableProperty column in columns)
                    {
                        PropertyInfo propinfo = oReturnObject.GetType().GetProperty(column.Name);
                        if (propinfo != null)
                            oRow[column.Name] = propinfo.GetValue(oReturnObject, null);
                    }

                    oDataTable.Rows.Add(oRow);
                }
            }

            return oDataTable;
        }

        /// <summary>
        /// Returns day-on-day performance rows per activity, using ProcessPerformanceActivities and
        /// its ProcessPerformanceActivity rows.
        /// </summary>
        private DataTable ListProcessPerformanceDayOnDayActivity(ServiceObject so, string user, string cachedcontainers)
        {
            DataTable oDataTable = new DataTable(so.Name);
            ServiceConfiguration oConfiguration = this.Service.ServiceConfiguration;
            Dictionary<string, string> propdic = new Dictionary<string, string>();
            foreach (Property oProperty in so.Properties)
            {
                if (oProperty.Value != null && oProperty.Value.ToString() != string.Empty)
                {
                    propdic.Add(oProperty.Name, oProperty.Value.ToString());
                }
            }

            string filter = string.Empty;
            // Same filter rule as the process-level period lists.
            if (propdic.Count == 0)
            {
                if (so.Methods[0].Filter != null)
                    filter = new WorkflowFilter(so.Methods[0].Filter.ToString()).ToString();
            }

            ProcessPerformanceActivities oProcessPerformanceActivitiesCollection = new ProcessPerformanceActivities(oConfiguration["Workflow LogDB Connection String"].ToString());
            // The per-activity collection, like the process-level one, takes only the log database
            // connection string.
            ProcessPerformanceActivities oProcessPerformanceActivities = oProcessPerformanceActivitiesCollection.GetProcessPerformanceDayOnDayActivity(user, propdic, filter, cachedcontainers);

            // Unlike the process-level lists, the activity forms pass the service object as well
            // when fetching column definitions.
            DataTableProperties columns = GetDataTableReturnProps("ListProcessPerformanceDayOnDayActivity", so);

            foreach (DataTableProperty column in columns)
            {
                DataColumn dynCol1 = new DataColumn(column.Name);
                dynCol1.DataType = Type.GetType(column.DataType);
                oDataTable.Columns.Add(dynCol1);
            }

            if (oProcessPerformanceActivities != null)
            {
                foreach (ProcessPerformanceActivity oReturnObject in oProcessPerformanceActivities)
                {
                    DataRow oRow = oDataTable.NewRow();

                    foreach (DataTableProperty column in columns)
                    {
                        // Reflection on ProcessPerformanceActivity fills only the columns that the
                        // returned definitions name.
                        PropertyInfo propinfo = oReturnObject.GetType().GetProperty(column.Name);
                        if (propinfo != null)
                            oRow[column.Name] = propinfo.GetValue(oReturnObject, null);
                    }

                    oDataTable.Rows.Add(oRow);
                }
            }

            return oDataTable;
        }

        /// <summary>
        /// Week-on-week form of the per-activity performance list.
        /// </summary>
        private DataTable ListProcessPerformanceWeekOnWeekActivity(ServiceObject so, string user, string cachedcontainers)
        {
            DataTable oDataTable = new DataTable(so.Name);
            ServiceConfiguration oConfiguration = this.Service.ServiceConfiguration;
            Dictionary<string, string> propdic = new Dictionary<string, string>();
            foreach (Property oProperty in so.Properties)
            {
                if (oProperty.Value != null && oProperty.Value.ToString() != string.Empty)
                {
                    propdic.Add(oProperty.Name, oProperty.Value.ToString());
                }
            }

            string filter = string.Empty;
            // Same filter rule as the other per-activity forms.
            if (propdic.Count == 0)
            {
                if (so.Methods[0].Filter != null)
                    filter = new WorkflowFilter(so.Methods[0].Filter.ToString()).ToString();
            }

            ProcessPerformanceActivities oProcessPerformanceActivitiesCollection = new ProcessPerformanceActivities(oConfiguration["Workflow LogDB Connection String"].ToString());
            // Only this call separates it from the day, month and year activity forms.
            ProcessPerformanceActivities oProcessPerformanceActivities = oProcessPerformanceActivitiesCollection.GetProcessPerformanceWeekOnWeekActivity(user, propdic, filter, cachedcontainers);

            // The service object is passed here too, as in every activity form.
            DataTableProperties columns = GetDataTableReturnProps("ListProcessPerformanceWeekOnWeekActivity", so);

            foreach (DataTableProperty column in columns)
            {
                DataColumn dynCol1 = new DataColumn(column.Name);
                dynCol1.DataType = Type.GetType(column.DataType);
                oDataTable.Columns.Add(dynCol1);
            }

            if (oProcessPerformanceActivities != null)
            {
                foreach (ProcessPerformanceActivity oReturnObject in oProcessPerformanceActivities)
                {
                    DataRow oRow = oDataTable.NewRow();

                    foreach (DataTableProperty column in columns)
                    {
                        PropertyInfo propinfo = oReturnObject.GetType().GetProperty(column.Name);
                        if (propinfo != null)
                            oRow[column.Name] = propinfo.GetValue(oReturnObject, null);
                    }

                    oDataTable.Rows.Add(oRow);
                }
            }

            return oDataTable;
        }

        /// <summary>
        /// Month-on-month form of the per-activity performance list.
        /// </summary>
        private DataTable ListProcessPerformanceMonthOnMonthActivity(ServiceObject so, string user, string cachedcontainers)
        {
            DataTable oDataTable = new DataTable(so.Name);
            ServiceConfiguration oConfiguration = this.Service.ServiceConfiguration;
            Dictionary<string, string> propdic = new Dictionary<string, string>();
            foreach (Property oProperty in so.Properties)
            {
                if (oProperty.Value != null && oProperty.Value.ToString() != string.Empty)
                {
                    propdic.Add(oProperty.Name, oProperty.Value.ToString());
                }
            }

            string filter = string.Empty;
            // Same filter rule as the other per-activity forms.
            if (propdic.Count == 0)
            {
                if (so.Methods[0].Filter != null)
                    filter = new WorkflowFilter(so.Methods[0].Filter.ToString()).ToString();
            }

            ProcessPerformanceActivities oProcessPerformanceActivitiesCollection = new ProcessPerformanceActivities(oConfiguration["Workflow LogDB Connection String"].ToString());
            // Only this call separates it from the other activity period forms.
            ProcessPerformanceActivities oProcessPerformanceActivities = oProcessPerformanceActivitiesCollection.GetProcessPerformanceMonthOnMonthActivity(user, propdic, filter, cachedcontainers);

            // The service object is passed along with the method name, as in the other activity
            // forms.
            DataTableProperties columns = GetDataTableReturnProps("ListProcessPerformanceMonthOnMonthActivity", so);

            foreach (DataTableProperty column in columns)
            {
                DataColumn dynCol1 = new DataColumn(column.Name);
                dynCol1.DataType = Type.GetType(column.DataType);
                oDataTable.Columns.Add(dynCol1);
            }

            if (oProcessPerformanceActivities != null)
            {
                foreach (ProcessPerformanceActivity oReturnObject in oProcessPerformanceActivities)
                {
                    DataRow oRow = oDataTable.NewRow();

                    foreach (DataTableProperty column in columns)
                    {
                        PropertyInfo propinfo = oReturnObject.GetType().GetProperty(column.Name);
                        if (propinfo != null)
                            oRow[column.Name] = propinfo.GetValue(oReturnObject, null);
                    }

                    oDataTable.Rows.Add(oRow);
                }
            }

            return oDataTable;
        }

        /// <summary>
        /// Year-on-year form of the per-activity performance list.
        /// </summary>
        private DataTable ListProcessPerformanceYearOnYearActivity(ServiceObject so, string user, string cachedcontainers)
        {
            DataTable oDataTable = new DataTable(so.Name);
            ServiceConfiguration oConfiguration = this.Service.ServiceConfiguration;
            Dictionary<string, string> propdic = new Dictionary<string, string>();
            foreach (Property oProperty in so.Properties)
            {
                if (oProperty.Value != null && oProperty.Value.ToString() != string.Empty)
                {
                    propdic.Add(oProperty.Name, oProperty.Value.ToString());
                }
            }

            string filter = string.Empty;
            // Same filter rule as the other per-activity forms.
            if (propdic.Count == 0)
            {
                if (so.Methods[0].Filter != null)
                    filter = new WorkflowFilter(so.Methods[0].Filter.ToString()).ToString();
            }

            ProcessPerformanceActivities oProcessPerformanceActivitiesCollection = new ProcessPerformanceActivities(oConfiguration["Workflow LogDB Connection String"].ToString());
            // Only this call separates it from the other activity period forms.
            ProcessPerformanceActivities oProcessPerformanceActivities = oProcessPerformanceActivitiesCollection.GetProcessPerformanceYearOnYearActivity(user, propdic, filter, cachedcontainers);

            // The service object is passed along with the method name, as in the other activity
            // forms.
            DataTableProperties columns = GetDataTableReturnProps("ListProcessPerformanceYearOnYearActivity", so);

            foreach (DataTableProperty column in columns)
            {
                DataColumn dynCol1 = new DataColumn(column.Name);
                dynCol1.DataType = Type.GetType(column.DataType);
                oDataTable.Columns.Add(dynCol1);
            }

            if (oProcessPerformanceActivities != null)
            {
                foreach (ProcessPerformanceActivity oReturnObject in oProcessPerformanceActivities)
                {
                    DataRow oRow = oDataTable.NewRow();

                    foreach (DataTableProperty column in columns)
                    {
                        PropertyInfo propinfo = oReturnObject.GetType().GetProperty(column.Name);
                        if (propinfo != null)
                            oRow[column.Name] = propinfo.GetValue(oReturnObject, null);
                    }

                    oDataTable.Rows.Add(oRow);
                }
            }

            return oDataTable;
        }

        /// <summary>
        /// Returns day-on-day performance detail rows from ProcessPerformanceDetails, using the
        /// same filter rule and reflection copy as the other performance lists.
        /// </summary>
        private DataTable ListProcessPerformanceDayOnDayDetail(ServiceObject so, string user, string cachedcontainers)
        {
            DataTable oDataTable = new DataTable(so.Name);
            ServiceConfiguration oConfiguration = this.Service.ServiceConfiguration;
            Dictionary<string, string> propdic = new Dictionary<string, string>();
            foreach (Property oProperty in so.Properties)
            {
                if (oProperty.Value != null && oProperty.Value.ToString() != string.Empty)
                {
                    propdic.Add(oProperty.Name, oProperty.Value.ToString());
                }
            }

            string filter = string.Empty;
            // The first method's filter is used only when every property is empty.
            if (propdic.Count == 0)
            {
                if (so.Methods[0].Filter != null)
                    filter = new WorkflowFilter(so.Methods[0].Filter.ToString()).ToString();
            }

            ProcessPerformanceDetails oProcessPerformanceDetailsCollection = new ProcessPerformanceDetails(oConfiguration["Workflow LogDB Connection String"].ToString());
            // Only a day-on-day detail query exists in this class, with no week, month or year
            // form.
            ProcessPerformanceDetails oProcessPerformanceDetails = oProcessPerformanceDetailsCollection.GetProcessPerformanceDayOnDayDetail(user, propdic, filter, cachedcontainers);

            // Unlike the activity forms, this call passes only the method name.
            DataTableProperties columns = GetDataTableReturnProps("ListProcessPerformanceDayOnDayDetail");

            foreach (DataTableProperty column in columns)
            {
                DataColumn dynCol1 = new DataColumn(column.Name);
                dynCol1.DataType = Type.GetType(column.DataType);
                oDataTable.Columns.Add(dynCol1);
            }

            // A null result still returns a table with columns and no rows.
            if (oProcessPerformanceDetails != null)
            {
                foreach (ProcessPerformanceDetail oReturnObject in oProcessPerformanceDetails)
                {
                    DataRow oRow = oDataTable.NewRow();

                    foreach (DataTableProperty column in columns)
                    {
                        // Columns with no matching ProcessPerformanceDetail property keep their
                        // default value in each row.
                        PropertyInfo propinfo = oReturnObject.GetType().GetProperty(column.Name);
                        if (propinfo != null)
                            oRow[column.Name] = propinfo.GetValue(oReturnObject, null);
                    }

                    oDataTable.Rows.Add(oRow);
                }
            }

            return oDataTable;
        }

    }
}
