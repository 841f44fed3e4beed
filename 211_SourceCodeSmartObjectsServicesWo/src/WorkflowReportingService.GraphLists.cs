/*
 * Builds the data behind workflow reporting graphs, activity lists and audit lists for SmartObject
 * list methods, in two modes chosen by the `_useSqlExecution` flag. In SQL mode a method asks a
 * list class for a query string, stores it in `sqlReturnString` and returns null. In direct mode
 * it loads entities through connection strings from the service configuration and copies them into
 * a `DataTable`. That table's columns come from `GetDataTableReturnProps`, and each cell is filled
 * by reflection from the entity property of the same name. Every method reads its inputs the same
 * way: first the `ServiceObject` properties, then the parameters of the first method, then every
 * non-empty property as a name/value filter.
 */
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public sealed partial class WorkflowReportingService : ServiceAssemblyBase
    {
        /// <summary>
        /// Always takes the SQL path and returns null, whatever `_useSqlExecution` holds, so the
        /// query text in `sqlReturnString` is the only result. Inputs resolve in a fixed order:
        /// selection properties first, then method parameters. A parameter therefore overrides a
        /// property of the same meaning; for example, property EventType "5" with parameter
        /// EventType "2" ends as "2".
        /// </summary>
        private DataTable ListActivityInstancesAllGraph(ServiceObject so, String user, String cachedcontainers)
        {
            int Procs = 0;
            String FullName = "";
            String EventType = "";
            DateTime FromDate = new DateTime();
            DateTime ToDate = new DateTime();
            int ProcStatus = 0;
            int ProcessInstanceID = -1;
            bool StartedOnly = false;
            bool ParticipateAll = false;
            // `Users` and `Statuses` stay null when their property is cleared, because neither
            // branch below runs in that case.
            String Users = null;
            String Statuses = null;
            Property SelectedUser = so.Properties["SelectedUser"];
            Property SelectedStatus = so.Properties["Statuses"];
            Property SelectAsynchronous = so.Properties["ParticipateAll"];
            Property SelectEventType = so.Properties["EventType"];
            Property SelectProcessInstanceID = so.Properties["ProcessInstanceID"];

            // A property with no value that is not cleared falls back to the calling user. A
            // property with a value passes that value through as text.
            if (SelectedUser.Value == null && !SelectedUser.IsClear)
                Users = user;
            else if (!SelectedUser.IsClear)
                Users = SelectedUser.Value.ToString();

            // "(All)" is the default status text used when the property holds no value and has not
            // been cleared.
            if (SelectedStatus.Value == null && !SelectedStatus.IsClear) Statuses = "(All)";
            else if (!SelectedStatus.IsClear) Statuses = SelectedStatus.Value.ToString();

            // Only the exact, case-sensitive text "All" turns `ParticipateAll` on. Any other
            // value, such as "all" or "Mine", leaves it false.
            if (SelectAsynchronous.Value == null && !SelectAsynchronous.IsClear) ParticipateAll = false;
            else if (!SelectAsynchronous.IsClear) ParticipateAll = SelectAsynchronous.Value.ToString() == "All";

            // Without a value the event type defaults to the text "3". It stays text here and is
            // passed to the SQL builder as a string.
            if (SelectEventType.Value == null && !SelectEventType.IsClear) EventType = "3";
            else if (!SelectEventType.IsClear) EventType = SelectEventType.Value.ToString();

            // -1 is the default instance id when no value is given. A non-numeric value makes
            // `int.Parse` throw a `FormatException` before any query is built.
            if (SelectProcessInstanceID.Value == null && !SelectProcessInstanceID.IsClear) ProcessInstanceID = -1;
            else if (!SelectProcessInstanceID.IsClear) ProcessInstanceID = int.Parse(SelectProcessInstanceID.Value.ToString());

            // Only the parameters of the first method on the `ServiceObject` are read. Parameters
            // with names outside these cases are ignored.
            foreach (MethodParameter parameter in so.Methods[0].MethodParameters)
            {
                switch (parameter.Name)
                {
                    case "Procs":
                        // A null value leaves `Procs` at 0 and an empty string also gives 0. Any
                        // other text must parse as an int, so "12" gives 12 and "abc" throws.
                        if (parameter.Value != null) Procs = !string.IsNullOrEmpty(parameter.Value.ToString()) ? int.Parse(parameter.Value.ToString()) : 0;
                        break;
                    case "FullName":
                        if (parameter.Value != null) FullName = parameter.Value.ToString();
                        break;
                    case "EventType":
                        if (parameter.Value != null) EventType = parameter.Value.ToString();
                        break;
                    case "ProcessInstanceID":
                        // This runs after the property read above, so a non-null parameter
                        // replaces the instance id taken from the `ProcessInstanceID` property.
                        if (parameter.Value != null) ProcessInstanceID = int.Parse(parameter.Value.ToString());
                        break;
                    case "FromDate":
                        // Dates the caller does not supply keep the value of `new DateTime()`,
                        // which is `DateTime.MinValue`, and that value is passed on to the query
                        // builder.
                        if (parameter.Value != null) FromDate = Convert.ToDateTime(parameter.Value.ToString());
                        break;
                    case "ToDate":
                        if (parameter.Value != null) ToDate = Convert.ToDateTime(parameter.Value.ToString());
                        break;
                    case "ProcStatus":
                        if (parameter.Value != null) ProcStatus = !string.IsNullOrEmpty(parameter.Value.ToString()) ? int.Parse(parameter.Value.ToString()) : 0;
                        break;
                    case "StartedOnly":
                        // An empty string counts as false. Other text must be "true" or "false" in
                        // any letter case, or `bool.Parse` throws.
                        if (parameter.Value != null) StartedOnly = !string.IsNullOrEmpty(parameter.Value.ToString()) ? bool.Parse(parameter.Value.ToString()) : false;
                        break;
                }
            }

            DataTable dtView = new DataTable(so.Name);

            ServiceConfiguration config = this.Service.ServiceConfiguration;

            // Every property with a non-empty value becomes a filter keyed by the property name.
            // `Dictionary.Add` throws `ArgumentException` if the same name is added twice.
            Dictionary<string, string> filters = new Dictionary<string, string>();
            foreach (Property prop in so.Properties)
                if (prop.Value != null && prop.Value.ToString() != String.Empty)
                    filters.Add(prop.Name, prop.Value.ToString());

            // Empty connection strings suffice here because only the query-building method is
            // called and no data is loaded.
            ProcessActivityInstancesAllList dataList = new ProcessActivityInstancesAllList("", "");

            // The builder gets `SqlQueryExecute` and the cached containers along with all resolved
            // inputs, and its returned string is kept in `sqlReturnString`.
            sqlReturnString =
            dataList.GetActivityInstancesGraphSQL(user, filters, Procs, FullName, FromDate, ToDate, ProcStatus,
                StartedOnly, "", this.SqlQueryExecute, cachedcontainers,
                Users, Statuses,
                ParticipateAll, EventType, ProcessInstanceID);
            // Null signals that no table was produced in this call. The result is the string left
            // in `sqlReturnString`.
            return null;
        }
        /// <summary>
        /// Same input handling as `ListActivityInstancesAllGraph`, but with no event type or
        /// instance id, and it always returns null after setting `sqlReturnString`.
        /// </summary>
        private DataTable ListProcessActivityInstancesAllGraph(ServiceObject so, String user, String cachedcontainers)
        {
            int Procs = 0;
            String FullName = "";
            DateTime FromDate = new DateTime();
            DateTime ToDate = new DateTime();
            int ProcStatus = 0;
            bool StartedOnly = false;
            bool ParticipateAll = false;
            String Users = null;
            String Statuses = null;
            Property SelectedUser = so.Properties["SelectedUser"];
            Property SelectedStatus = so.Properties["Statuses"];
            Property SelectAsynchronous = so.Properties["ParticipateAll"];

            // The user and status defaults follow the same rules as in
            // `ListActivityInstancesAllGraph`: the calling user and "(All)" when no value is
            // given, null when cleared.
            if (SelectedUser.Value == null && !SelectedUser.IsClear)
                Users = user;
            else if (!SelectedUser.IsClear)
                Users = SelectedUser.Value.ToString();

            if (SelectedStatus.Value == null && !SelectedStatus.IsClear) Statuses = "(All)";
            else if (!SelectedStatus.IsClear) Statuses = SelectedStatus.Value.ToString();

            if (SelectAsynchronous.Value == null && !SelectAsynchronous.IsClear) ParticipateAll = false;
            else if (!SelectAsynchronous.IsClear) ParticipateAll = SelectAsynchronous.Value.ToString() == "All";

            foreach (MethodParameter parameter in so.Methods[0].MethodParameters)
            {
                switch (parameter.Name)
                {
                    case "Procs":
                        if (parameter.Value != null) Procs = !string.IsNullOrEmpty(parameter.Value.ToString()) ? int.Parse(parameter.Value.ToString()) : 0;
                        break;
                    case "FullName":
                        if (parameter.Value != null) FullName = parameter.Value.ToString();
                        break;
                    case "EventType":
                        if (parameter.Value != null) parameter.Value.ToString();
                        break;
                    case "FromDate":
                        if (parameter.Value != null) FromDate = Convert.ToDateTime(parameter.Value.ToString());
                        break;
                    case "ToDate":
                        if (parameter.Value != null) ToDate = Convert.ToDateTime(parameter.Value.ToString());
                        break;
                    case "ProcStatus":
                        if (parameter.Value != null) ProcStatus = !string.IsNullOrEmpty(parameter.Value.ToString()) ? int.Parse(parameter.Value.ToString()) : 0;
                        break;
                    case "StartedOnly":
                        if (parameter.Value != null) StartedOnly = !string.IsNullOrEmpty(parameter.Value.ToString()) ? bool.Parse(parameter.Value.ToString()) : false;
                        break;
                }
            }

            DataTable dtView = new DataTable(so.Name);

            ServiceConfiguration config = this.Service.ServiceConfiguration;

            Dictionary<string, string> filters = new Dictionary<string, string>();
            foreach (Property prop in so.Properties)
                if (prop.Value != null && prop.Value.ToString() != String.Empty)
                    filters.Add(prop.Name, prop.Value.ToString());

            ProcessActivityInstancesAllList dataList = new ProcessActivityInstancesAllList("", "");

            // The same input set as the activity-instance graph minus event type and instance id
            // goes to `GetProcessActivityInstancesGraphSQL`.
            sqlReturnString =
                dataList.GetProcessActivityInstancesGraphSQL(user, filters, Procs, FullName, FromDate, ToDate, ProcStatus,
                    StartedOnly, "", this.SqlQueryExecute, cachedcontainers,
                    Users, Statuses,
                    ParticipateAll);
            return null;
        }
        /// <summary>
        /// Builds the SQL for a duration graph that is bucketed by the `GroupBy` property. It
        /// always returns null and leaves the query in `sqlReturnString`.
        /// </summary>
        private DataTable ListProcessActivityInstancesAllGraphDuration(ServiceObject so, String user, String cachedcontainers)
        {
            int Procs = 0;
            String FullName = "";
            DateTime FromDate = new DateTime();
            DateTime ToDate = new DateTime();
            int ProcStatus = 0;
            bool StartedOnly = false;

            String Users = null;
            String Statuses = null;
            // "week" is the starting value, so the grouping is still "week" when the `GroupBy`
            // property is cleared and neither branch below assigns it.
            String GroupBy = "week";

            Property SelectedUser = so.Properties["SelectedUser"];
            Property SelectedStatus = so.Properties["Statuses"];
            Property SelectGroupBy = so.Properties["GroupBy"];

            if (SelectedUser.Value == null && !SelectedUser.IsClear)
                Users = user;
            else if (!SelectedUser.IsClear)
                Users = SelectedUser.Value.ToString();

            if (SelectedStatus.Value == null && !SelectedStatus.IsClear) Statuses = "(All)";
            else if (!SelectedStatus.IsClear) Statuses = SelectedStatus.Value.ToString();

            // Any non-null `GroupBy` text, for example "month", is passed through unchecked to the
            // SQL builder.
            if (SelectGroupBy.Value == null && !SelectGroupBy.IsClear) GroupBy = "week";
            else if (!SelectGroupBy.IsClear) GroupBy = SelectGroupBy.Value.ToString();

            foreach (MethodParameter parameter in so.Methods[0].MethodParameters)
            {
                switch (parameter.Name)
                {
                    case "Procs":
                        if (parameter.Value != null) Procs = !string.IsNullOrEmpty(parameter.Value.ToString()) ? int.Parse(parameter.Value.ToString()) : 0;
                        break;
                    case "FullName":
                        if (parameter.Value != null) FullName = parameter.Value.ToString();
                        break;
                    case "EventType":
                        if (parameter.Value != null) parameter.Value.ToString();
                        break;
                    case "FromDate":
                        if (parameter.Value != null) FromDate = Convert.ToDateTime(parameter.Value.ToString());
                        break;
                    case "ToDate":
                        if (parameter.Value != null) ToDate = Convert.ToDateTime(parameter.Value.ToString());
                        break;
                    case "ProcStatus":
                        if (parameter.Value != null) ProcStatus = !string.IsNullOrEmpty(parameter.Value.ToString()) ? int.Parse(parameter.Value.ToString()) : 0;
                        break;
                    case "StartedOnly":
                        if (parameter.Value != null) StartedOnly = !string.IsNullOrEmpty(parameter.Value.ToString()) ? bool.Parse(parameter.Value.ToString()) : false;
                        break;
                }
            }

            DataTable dtView = new DataTable(so.Name);

            ServiceConfiguration config = this.Service.ServiceConfiguration;

            Dictionary<string, string> filters = new Dictionary<string, string>();
            foreach (Property prop in so.Properties)
                if (prop.Value != null && prop.Value.ToString() != String.Empty)
                    filters.Add(prop.Name, prop.Value.ToString());

            ProcessActivityInstancesAllList dataList = new ProcessActivityInstancesAllList("", "");

            // `GroupBy` takes the place that the participate-all flag fills in the other graph
            // builders.
            sqlReturnString =
                dataList.GetProcessActivityInstancesGraphDurationSQL(user, filters, Procs, FullName,
            FromDate, ToDate, ProcStatus, StartedOnly, "",
            this.SqlQueryExecute, cachedcontainers, Users, Statuses, GroupBy);

            return null;
        }
        /// <summary>
        /// Either returns null after storing SQL in `sqlReturnString`, or loads `ProcessGraph`
        /// entities and returns them as a table, depending on `_useSqlExecution`.
        /// </summary>
        private DataTable ListProcessGraph(ServiceObject so, String user, String cachedcontainers)
        {
            int Procs = 0;
            String FullName = "";
            // Event type is an int here, unlike the string used by the activity-instance graph. An
            // empty value gives 0.
            int EventType = 0;
            DateTime FromDate = new DateTime();
            DateTime ToDate = new DateTime();
            int ProcStatus = 0;

            foreach (MethodParameter parameter in so.Methods[0].MethodParameters)
            {
                switch (parameter.Name)
                {
                    case "Procs":
                        if (parameter.Value != null) Procs = !string.IsNullOrEmpty(parameter.Value.ToString()) ? int.Parse(parameter.Value.ToString()) : 0;
                        break;
                    case "FullName":
                        if (parameter.Value != null) FullName = parameter.Value.ToString();
                        break;
                    case "EventType":
                        if (parameter.Value != null) EventType = !string.IsNullOrEmpty(parameter.Value.ToString()) ? int.Parse(parameter.Value.ToString()) : 0;
                        break;
                    case "FromDate":
                        if (parameter.Value != null) FromDate = Convert.ToDateTime(parameter.Value.ToString());
                        break;
                    case "ToDate":
                        if (parameter.Value != null) ToDate = Convert.ToDateTime(parameter.Value.ToString());
                        break;
                    case "ProcStatus":
                        if (parameter.Value != null) ProcStatus = !string.IsNullOrEmpty(parameter.Value.ToString()) ? int.Parse(parameter.Value.ToString()) : 0;
                        break;
                }
            }

            DataTable dtView = new DataTable(so.Name);


            ServiceConfiguration config = this.Service.ServiceConfiguration;

            Dictionary<string, string> filters = new Dictionary<string, string>();
            foreach (Property prop in so.Properties)
                if (prop.Value != null && prop.Value.ToString() != String.Empty)
                    filters.Add(prop.Name, prop.Value.ToString());

            // When set, only the query text is produced and no database is opened.
            if (_useSqlExecution)
            {
                ProcessGraphList dataList = new ProcessGraphList("", "");

                sqlReturnString =
                    dataList.GetProcessGraphSQL(user, filters, Procs, FullName, FromDate, ToDate, ProcStatus, EventType, "",
                    this.SqlQueryExecute, cachedcontainers);
                return null;
            }
            else
            {
                // Direct mode reads both connection strings from the service configuration by key.
                // A missing key would fail on `ToString` before any data is loaded.
                ProcessGraphList dataList = new ProcessGraphList(config["Workflow LogDB Connection String"].ToString(), config["Workflow DB Connection String"].ToString());
                ProcessGraphList entityProperties = dataList.GetProcessGraph(user, filters, Procs, FullName, FromDate, ToDate, ProcStatus, EventType, cachedcontainers);

                // The column layout comes from the return properties registered under
                // "ListProcessGraph", so column names and types follow that definition and not the
                // entity class.
                DataTableProperties dtProps = this.GetDataTableReturnProps("ListProcessGraph");
                foreach (DataTableProperty prop in dtProps)
                {
                    DataColumn col = new DataColumn(prop.Name);
                    // `DataType` is resolved from the type name string. For example,
                    // "System.Int32" yields an int column.
                    col.DataType = Type.GetType(prop.DataType);
                    dtView.Columns.Add(col);
                }

                // A null collection produces a table with columns but no rows.
                if (entityProperties != null)
                {
                    foreach (ProcessGraph eProp in entityProperties)
                    {
                        DataRow row = dtView.NewRow();
                        foreach (DataTableProperty prop in dtProps)
                        {
                            // Only column names that match a public property of the entity get a
                            // value. Columns without a matching property stay DBNull in the row.
                            PropertyInfo fi = eProp.GetType().GetProperty(prop.Name);
                            if (fi != null)
                                row[prop.Name] = fi.GetValue(eProp, null);
                        }
                        dtView.Rows.Add(row);
                    }
                }
                return dtView;
            }

        }
        /// <summary>
        /// Interval graph with a numeric `Period`. It uses the same SQL-or-direct split and
        /// reflection copy as `ListProcessGraph`.
        /// </summary>
        private DataTable ListIntervalGraph(ServiceObject so, String user, String cachedcontainers)
        {
            String FullName = "";
            DateTime FromDate = new DateTime();
            DateTime ToDate = new DateTime();
            int Period = 0;
            int ProcStatus = 0;

            foreach (MethodParameter parameter in so.Methods[0].MethodParameters)
            {
                switch (parameter.Name)
                {
                    case "FullName":
                        if (parameter.Value != null) FullName = parameter.Value.ToString();
                        break;
                    case "FromDate":
                        if (parameter.Value != null) FromDate = Convert.ToDateTime(parameter.Value.ToString());
                        break;
                    case "ToDate":
                        if (parameter.Value != null) ToDate = Convert.ToDateTime(parameter.Value.ToString());
                        break;
                    case "Period":
                        // `Convert.ToInt16` limits `Period` to -32768..32767 and throws
                        // `OverflowException` outside that range. For example, 40000 throws, while
                        // "7" gives 7.
                        if (parameter.Value != null) Period = Convert.ToInt16(parameter.Value);
                        break;
                    case "ProcStatus":
                        if (parameter.Value != null) ProcStatus = !string.IsNullOrEmpty(parameter.Value.ToString()) ? int.Parse(parameter.Value.ToString()) : 0;
                        break;
                }
            }

            DataTable dtView = new DataTable(so.Name);

            ServiceConfiguration config = this.Service.ServiceConfiguration;

            Dictionary<string, string> filters = new Dictionary<string, string>();
            foreach (Property prop in so.Properties)
                if (prop.Value != null && prop.Value.ToString() != String.Empty)
                    filters.Add(prop.Name, prop.Value.ToString());

            // In SQL mode `ProcStatus` is part of the generated query, along with `Period` and the
            // filters.
            if (_useSqlExecution)
            {
                IntervalGraphList dataList = new IntervalGraphList("", "");

                sqlReturnString =
                    dataList.GetIntervalGraphSQL(user, filters, FullName, FromDate, ToDate, Period, ProcStatus, "",
                    this.SqlQueryExecute, cachedcontainers);
                return null;
            }
            else
            {
                IntervalGraphList dataList = new IntervalGraphList(config["Workflow LogDB Connection String"].ToString(), config["Workflow DB Connection String"].ToString());
                // The direct-mode call takes `Period` and the filters but no `ProcStatus`
                // argument.
                IntervalGraphList entityProperties = dataList.GetIntervalGraph(user, filters, FullName, FromDate, ToDate, Period, cachedcontainers);

                DataTableProperties dtProps = this.GetDataTableReturnProps("ListIntervalGraph");
                foreach (DataTableProperty prop in dtProps)
                {
                    DataColumn col = new DataColumn(prop.Name);
                    col.DataType = Type.GetType(prop.DataType);
                    dtView.Columns.Add(col);
                }

                if (entityProperties != null)
                {
                    foreach (IntervalGraph eProp in entityProperties)
                    {
                        DataRow row = dtView.NewRow();
                        foreach (DataTableProperty prop in dtProps)
                        {
                            // Values are copied by matching column name to entity property name,
                            // as in the other graph builders.
                            PropertyInfo fi = eProp.GetType().GetProperty(prop.Name);
                            if (fi != null)
                                row[prop.Name] = fi.GetValue(eProp, null);
                        }
                        dtView.Rows.Add(row);
                    }
                }
                return dtView;
            }

        }
        /// <summary>
        /// Activity graph built from full name, date range, status and an int event type, with the
        /// same SQL-or-direct split.
        /// </summary>
        private DataTable ListActivityGraph(ServiceObject so, String user, String cachedcontainers)
        {
            String FullName = "";
            int EventType = 0;
            DateTime FromDate = new DateTime();
            DateTime ToDate = new DateTime();
            int ProcStatus = 0;

            foreach (MethodParameter parameter in so.Methods[0].MethodParameters)
            {
                switch (parameter.Name)
                {
                    case "FullName":
                        if (parameter.Value != null) FullName = parameter.Value.ToString();
                        break;
                    case "EventType":
                        if (parameter.Value != null) EventType = !string.IsNullOrEmpty(parameter.Value.ToString()) ? int.Parse(parameter.Value.ToString()) : 0;
                        break;
                    case "FromDate":
                        if (parameter.Value != null) FromDate = Convert.ToDateTime(parameter.Value.ToString());
                        break;
                    case "ToDate":
                        if (parameter.Value != null) ToDate = Convert.ToDateTime(parameter.Value.ToString());
                        break;
                    case "ProcStatus":
                        if (parameter.Value != null) ProcStatus = !string.IsNullOrEmpty(parameter.Value.ToString()) ? int.Parse(parameter.Value.ToString()) : 0;
                        break;
                }
            }

            DataTable dtView = new DataTable(so.Name);

            ServiceConfiguration config = this.Service.ServiceConfiguration;

            Dictionary<string, string> filters = new Dictionary<string, string>();
            foreach (Property prop in so.Properties)
                if (prop.Value != null && prop.Value.ToString() != String.Empty)
                    filters.Add(prop.Name, prop.Value.ToString());

            // SQL mode returns null after storing the query built by `GetActivityGraphSQL`.
            if (_useSqlExecution)
            {
                ActivityGraphList dataList = new ActivityGraphList("", "");

                sqlReturnString =
                    dataList.GetActivityGraphSQL(user, filters, FullName, FromDate, ToDate, ProcStatus, EventType, "",
                    this.SqlQueryExecute, cachedcontainers);
                return null;
            }
            else
            {
                ActivityGraphList dataList = new ActivityGraphList(config["Workflow LogDB Connection String"].ToString(), config["Workflow DB Connection String"].ToString());
                // Loads `ActivityGraph` entities directly with the configured connection strings.
                ActivityGraphList entityProperties = dataList.GetActivityGraph(user, filters, FullName, FromDate, ToDate, ProcStatus, EventType, cachedcontainers);

                DataTableProperties dtProps = this.GetDataTableReturnProps("ListActivityGraph");
                foreach (DataTableProperty prop in dtProps)
                {
                    DataColumn col = new DataColumn(prop.Name);
                    col.DataType = Type.GetType(prop.DataType);
                    dtView.Columns.Add(col);
                }

                if (entityProperties != null)
                {
                    foreach (ActivityGraph eProp in entityProperties)
                    {
                        DataRow row = dtView.NewRow();
                        foreach (DataTableProperty prop in dtProps)
                        {
                            // Unmatched column names leave DBNull in the row.
                            PropertyInfo fi = eProp.GetType().GetProperty(prop.Name);
                            if (fi != null)
                                row[prop.Name] = fi.GetValue(eProp, null);
                        }
                        dtView.Rows.Add(row);
                    }
                }
                return dtView;
            }
        }
        /// <summary>
        /// Lists the activities of one process straight from the database, with no SQL-only mode.
        /// Activities named "Start" are left out of the result.
        /// </summary>
        private DataTable ListProcessActivities(ServiceObject so, String user, String cachedcontainers)
        {
            DataTable dtView = new DataTable(so.Name);

            ServiceConfiguration config = this.Service.ServiceConfiguration;
            // Both connection strings are required from the configuration because this method
            // always loads data directly.
            Process process = new Process(config["Workflow LogDB Connection String"].ToString(), config["Workflow DB Connection String"].ToString());

            // `ProcID` must hold an integer value. A null value fails on `ToString` and
            // non-numeric text fails in `int.Parse`.
            Activities entityProperties = process.GetActivites(int.Parse(so.Properties["ProcID"].Value.ToString()));

            // This overload also receives the `ServiceObject`, unlike the calls in the other
            // methods, which pass only the method name.
            DataTableProperties dtProps = this.GetDataTableReturnProps("ListProcessActivities", so);
            foreach (DataTableProperty prop in dtProps)
            {
                DataColumn col = new DataColumn(prop.Name);
                col.DataType = Type.GetType(prop.DataType);
                dtView.Columns.Add(col);
            }

            if (process != null)
            {
                DataRow row = null;
                foreach (Activity eProp in entityProperties)
                {
                    row = dtView.NewRow();
                    foreach (DataTableProperty prop in dtProps)
                    {
                        PropertyInfo fi = null;
                        // The `ActivityName` column has no property of that name on `Activity`; it
                        // is filled from `WorkflowName`.
                        if (prop.Name == "ActivityName")
                        {
                            fi = eProp.GetType().GetProperty("WorkflowName");
                        }
                        else
                        {
                            // For other columns the entity must expose a property of the same
                            // name, because `fi` is used below without a null check.
                            fi = eProp.GetType().GetProperty(prop.Name);
                        }
                        if (prop.Name == "ActivityName")
                        {
                            // Cells are filled only for activities not named "Start" (compared
                            // case-insensitively), so "start" and "START" are skipped too.
                            if (!string.Equals(eProp.WorkflowName, "Start", StringComparison.InvariantCultureIgnoreCase))
                                row["ActivityName"] = fi.GetValue(eProp, null);
                        }
                        else
                        {
                            if (!string.Equals(eProp.WorkflowName, "Start", StringComparison.InvariantCultureIgnoreCase))
                                row[prop.Name] = fi.GetValue(eProp, null);
                        }
                    }
                    // The row is added only when the name is not "Start". A row created for a
                    // "Start" activity is discarded unfilled, so it never reaches the table.
                    if (!string.Equals(eProp.WorkflowName, "Start", StringComparison.InvariantCultureIgnoreCase))
                        dtView.Rows.Add(row);
                }
            }
            return dtView;
        }
        /// <summary>
        /// Returns one row per version-count entry of a process set, and only the `ProcCount`
        /// column is filled.
        /// </summary>
        private DataTable ListProcessVersionCount(ServiceObject so, String user, String cachedcontainers)
        {
            DataTable dtView = new DataTable(so.Name);

            ServiceConfiguration config = this.Service.ServiceConfiguration;
            Dictionary<string, string> filters = new Dictionary<string, string>();
            foreach (Property prop in so.Properties)
            {
                if (prop.Value != null && prop.Value.ToString() != String.Empty)
                    filters.Add(prop.Name, prop.Value.ToString());
            }

            // Always loads directly; `_useSqlExecution` plays no part in this method.
            ProcVerCountList procverlist = new ProcVerCountList(config["Workflow LogDB Connection String"].ToString(), config["Workflow DB Connection String"].ToString());
            // `ProcSetID` must be an integer value. The filters built above are passed along with
            // it.
            ProcVerCountList entityProperties = procverlist.GetProcessVersionCount(user, filters, int.Parse(so.Properties["ProcSetID"].Value.ToString()));

            DataTableProperties dtProps = this.GetDataTableReturnProps("ListProcessVersionCount");
            foreach (DataTableProperty prop in dtProps)
            {
                DataColumn col = new DataColumn(prop.Name);
                col.DataType = Type.GetType(prop.DataType);
                dtView.Columns.Add(col);
            }

            if (procverlist != null)
            {
                DataRow row = null;
                foreach (ProcVerCount eProp in entityProperties)
                {
                    row = dtView.NewRow();
                    foreach (DataTableProperty prop in dtProps)
                    {
                        // Of all return columns only `ProcCount` is set. Any other column defined
                        // for "ListProcessVersionCount" stays DBNull.
                        if (prop.Name == "ProcCount")
                            row[prop.Name] = eProp.ProcCount;
                    }
                    // Every entry yields a row, even one whose only value is its `ProcCount`.
                    dtView.Rows.Add(row);
                }
            }
            return dtView;
        }
        /// <summary>
        /// Process instance audit list: SQL mode stores the query and returns null, and direct mode
        /// copies audit entities into a table.
        /// </summary>
        private DataTable ListProcessInstanceAudit(ServiceObject so, String user, String cachedcontainers)
        {
            DataTable dtView = new DataTable(so.Name);

            ServiceConfiguration config = this.Service.ServiceConfiguration;
            // Filters for Audit
            Dictionary<string, string> filters = new Dictionary<string, string>();
            foreach (Property prop in so.Properties)
                if (prop.Value != null && prop.Value.ToString() != String.Empty)
                    filters.Add(prop.Name, prop.Value.ToString());

            // No method parameters are read here. All selection comes from the property filters.
            if (_useSqlExecution)
            {
                ProcessInstanceAuditCollection entityProperties = new ProcessInstanceAuditCollection("", "");
                // The collection instance here only builds the query, so empty connection strings
                // are enough.
                sqlReturnString = entityProperties.GetProcessInstanceAuditDataSQL(user, filters, "", this.SqlQueryExecute, cachedcontainers);
                return null;
            }
            else
            {
                ProcessInstanceAuditCollection dataList = new ProcessInstanceAuditCollection(config["Workflow LogDB Connection String"].ToString(), config["Workflow DB Connection String"].ToString());

                // Get the Master Data (Workflow Data)
                ProcessInstanceAuditCollection entityProperties = dataList.GetProcessInstanceAuditData(user, filters, cachedcontainers);

                // The columns follow the "ListProcessInstanceAudit" return properties.
                DataTableProperties dtProps = this.GetDataTableReturnProps("ListProcessInstanceAudit");
                foreach (DataTableProperty prop in dtProps)
                {
                    DataColumn col = new DataColumn(prop.Name);
                    col.DataType = Type.GetType(prop.DataType);
                    dtView.Columns.Add(col);
                }

                if (dataList != null)
                {
                    // Each audit entity becomes one row.
                    foreach (ProcessInstanceAudit eProp in entityProperties)
                    {
                        DataRow row = dtView.NewRow();
                        foreach (DataTableProperty prop in dtProps)
                        {
                            // Property names must match column names for a value to be copied.
                            // Unmatched columns remain DBNull.
                            PropertyInfo fi = eProp.GetType().GetProperty(prop.Name);
                            if (fi != null)
                                row[prop.Name] = fi.GetValue(eProp, null);
                        }
                        dtView.Rows.Add(row);
                    }
                }
                return dtView;
            }
        }
        /// <summary>
        /// Activity instance audit list, built the same way as the process instance audit but with
        /// `ActivityInstanceAudit` entities.
        /// </summary>
        private DataTable ListActivityInstanceAudit(ServiceObject so, String user, String cachedcontainers)
        {
            DataTable dtView = new DataTable(so.Name);

            ServiceConfiguration config = this.Service.ServiceConfiguration;
            // Filters for Audit
            Dictionary<string, string> filters = new Dictionary<string, string>();
            foreach (Property prop in so.Properties)
                if (prop.Value != null && prop.Value.ToString() != String.Empty)
                    filters.Add(prop.Name, prop.Value.ToString());

            // SQL mode returns null with the query in `sqlReturnString`.
            if (_useSqlExecution)
            {
                ActivityInstanceAuditCollection entityProperties = new ActivityInstanceAuditCollection("", "");
                sqlReturnString = entityProperties.GetActivityInstanceAuditDataSQL(user, filters, "", this.SqlQueryExecute, cachedcontainers);
                return null;
            }
            else
            {
                // Direct mode needs both configured connection strings.
                ActivityInstanceAuditCollection dataList = new ActivityInstanceAuditCollection(config["Workflow LogDB Connection String"].ToString(), config["Workflow DB Connection String"].ToString());

                // Get the Master Data (Workflow Data)
                ActivityInstanceAuditCollection entityProperties = dataList.GetActivityInstanceAuditData(user, filters, cachedcontainers);

                // The column layout is taken from the "ListActivityInstanceAudit" return
                // properties.
                DataTableProperties dtProps = this.GetDataTableReturnProps("ListActivityInstanceAudit");
                foreach (DataTableProperty prop in dtProps)
                {
                    DataColumn col = new DataColumn(prop.Name);
                    col.DataType = Type.GetType(prop.DataType);
                    dtView.Columns.Add(col);
                }

                if (dataList != null)
                {
                    // One row is added per returned audit entity.
                    foreach (ActivityInstanceAudit eProp in entityProperties)
                    {
                        DataRow row = dtView.NewRow();
                        foreach (DataTableProperty prop in dtProps)
                        {
                            // Values are copied by reflection, matching each column name to an
                            // entity property. Columns without a matching property stay DBNull.
                            PropertyInfo fi = eProp.GetType().GetProperty(prop.Name);
                            if (fi != null)
                                row[prop.Name] = fi.GetValue(eProp, null);
                        }
                        dtView.Rows.Add(row);
                    }
                }
                return dtView;
            }
        }
    }
}
