/*
 * Builds the DataTables returned by the workflow reporting list methods, either from report
 * collection classes or from direct queries on the workflow log database. The report methods
 * gather the service object's non-empty property values, use the first method's filter only when
 * no property was set, and call a collection class opened on the configured log database
 * connection string. They shape the output columns from the return property list registered under
 * the method's own name, then fill each row by reflection, copying item properties whose names
 * match those columns. The lookup methods query the `_Priority` or `ServerLog.Status` tables
 * directly through `DacSettings` and copy two columns per row by position. A helper reads an
 * embedded manifest resource into a string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using SourceCode.Data.DacClient;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Data;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public sealed partial class WorkflowReportingService : 
        SourceCode.SmartObjects.Services.ServiceSDK.ServiceAssemblyBase, 
        IHostableType
    {

        #region WorkflowReporting Methods

        // this method will return the process performance week on week details report data
        private DataTable ListProcessPerformanceWeekOnWeekDetail(ServiceObject so,
            string user,
            string cachedcontainers)
        {
            // The table takes the service object's name, and every branch below returns it, even
            // when no data was found.
            DataTable output = new DataTable(so.Name);
            ServiceConfiguration serviceConfig = Service.ServiceConfiguration;

            // Only properties whose value is non-null and whose text is non-empty go into the
            // dictionary, so an empty string counts as not supplied. `Dictionary.Add` throws if
            // two properties share a name, so property names must be unique.
            Dictionary<string, string> p = new Dictionary<string, string>();
            foreach (SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property property in so.Properties)
            {
                if (property.Value != null && property.Value.ToString() != string.Empty)
                {
                    p.Add(property.Name, property.Value.ToString());
                }
            }

            // The filter text stays empty unless no property value was supplied and the first
            // method carries a filter. Property values and the method filter are therefore never
            // combined; a call with any property set ignores the filter.
            string filter = string.Empty;
            // Get the method filter
            if (p.Count == 0 && so.Methods[0].Filter != null)
            {
                // The method filter's string form is parsed by `WorkflowFilter`, and its
                // `ToString` result is the filter text handed to the query.
                WorkflowFilter worFilter = new WorkflowFilter(so.Methods[0].Filter.ToString());
                filter = worFilter.ToString();
            }


            ProcessPerformanceDetails procPerfList = new ProcessPerformanceDetails(serviceConfig["Workflow LogDB Connection String"].ToString());
            // The user, the property dictionary, the filter text and the cached containers value
            // all go to the week-on-week query. The result can be null, which the check below
            // handles.
            ProcessPerformanceDetails filteredProcPerfList = procPerfList.GetProcessPerformanceWeekOnWeekDetail(user, p, filter, cachedcontainers);

            // Columns come from the return properties registered under this method's name. Each
            // `DataType` string must be a name `Type.GetType` can resolve, such as a `System` type
            // name; otherwise the column gets no usable type.
            DataTableProperties props = GetDataTableReturnProps("ListProcessPerformanceWeekOnWeekDetail");
            foreach (DataTableProperty prop in props)
            {
                DataColumn dc = new DataColumn(prop.Name);
                dc.DataType = Type.GetType(prop.DataType);
                output.Columns.Add(dc);
            }

            // When the query returns null, the table keeps its columns but has no rows.
            if (filteredProcPerfList != null)
            {
                foreach (ProcessPerformanceDetail item in filteredProcPerfList)
                {
                    DataRow dr = output.NewRow();

                    foreach (DataTableProperty prop in props)
                    {
                        // Each return property is looked up by name on the item's runtime type. A
                        // column with no matching public property stays DBNull in that row rather
                        // than raising an error.
                        PropertyInfo propInfo = item.GetType().GetProperty(prop.Name);
                        if (propInfo != null)
                            dr[prop.Name] = propInfo.GetValue(item, null);
                    }
                    // Rows are added in the order the collection enumerates its items.
                    output.Rows.Add(dr);
                }
            }

            return output;
        }

        // this method will return the process performance month on month details report data
        private DataTable ListProcessPerformanceMonthOnMonthDetail(ServiceObject so,
            string user,
            string cachedcontainers)
        {
            DataTable output = new DataTable(so.Name);
            ServiceConfiguration serviceConfig = Service.ServiceConfiguration;

            Dictionary<string, string> p = new Dictionary<string, string>();
            foreach (SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property property in so.Properties)
            {
                if (property.Value != null && property.Value.ToString() != string.Empty)
                {
                    p.Add(property.Name, property.Value.ToString());
                }
            }

            string filter = string.Empty;
            // Get the method filter
            if (p.Count == 0 && so.Methods[0].Filter != null)
            {
                WorkflowFilter worFilter = new WorkflowFilter(so.Methods[0].Filter.ToString());
                filter = worFilter.ToString();
            }

            ProcessPerformanceDetails procPerfList = new ProcessPerformanceDetails(serviceConfig["Workflow LogDB Connection String"].ToString());
            // Follows the same steps as the week-on-week method; only this query call and the
            // return property key differ.
            ProcessPerformanceDetails filteredProcPerfList = procPerfList.GetProcessPerformanceMonthOnMonthDetail(user, p, filter, cachedcontainers);

            // The key must match the registered return properties for month-on-month, or the
            // columns will not fit the report items.
            DataTableProperties props = GetDataTableReturnProps("ListProcessPerformanceMonthOnMonthDetail");
            foreach (DataTableProperty prop in props)
            {
                DataColumn dc = new DataColumn(prop.Name);
                dc.DataType = Type.GetType(prop.DataType);
                output.Columns.Add(dc);
            }

            if (filteredProcPerfList != null)
            {
                foreach (ProcessPerformanceDetail item in filteredProcPerfList)
                {
                    DataRow dr = output.NewRow();

                    foreach (DataTableProperty prop in props)
                    {
                        PropertyInfo propInfo = item.GetType().GetProperty(prop.Name);
                        // Reflection reads the value as object, so it must be assignable to the
                        // column's declared type when the row is set.
                        if (propInfo != null)
                            dr[prop.Name] = propInfo.GetValue(item, null);
                    }
                    output.Rows.Add(dr);
                }
            }

            return output;
        }

        // this method will return the process performance year on year details report data
        private DataTable ListProcessPerformanceYearOnYearDetail(ServiceObject so,
            string user,
            string cachedcontainers)
        {
            DataTable output = new DataTable(so.Name);
            ServiceConfiguration serviceConfig = Service.ServiceConfiguration;

            Dictionary<string, string> p = new Dictionary<string, string>();
            foreach (SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property property in so.Properties)
            {
                if (property.Value != null && property.Value.ToString() != string.Empty)
                {
                    p.Add(property.Name, property.Value.ToString());
                }
            }

            string filter = string.Empty;
            // Get the method filter
            if (p.Count == 0 && so.Methods[0].Filter != null)
            {
                WorkflowFilter worFilter = new WorkflowFilter(so.Methods[0].Filter.ToString());
                filter = worFilter.ToString();
            }


            ProcessPerformanceDetails procPerfList = new ProcessPerformanceDetails(serviceConfig["Workflow LogDB Connection String"].ToString());
            // Year-on-year query with the same arguments and filter rule as the other period
            // reports.
            ProcessPerformanceDetails filteredProcPerfList = procPerfList.GetProcessPerformanceYearOnYearDetail(user, p, filter, cachedcontainers);

            // Columns for the year-on-year report, looked up under this method's own name.
            DataTableProperties props = GetDataTableReturnProps("ListProcessPerformanceYearOnYearDetail");
            foreach (DataTableProperty prop in props)
            {
                DataColumn dc = new DataColumn(prop.Name);
                dc.DataType = Type.GetType(prop.DataType);
                output.Columns.Add(dc);
            }

            if (filteredProcPerfList != null)
            {
                foreach (ProcessPerformanceDetail item in filteredProcPerfList)
                {
                    DataRow dr = output.NewRow();

                    foreach (DataTableProperty prop in props)
                    {
                        PropertyInfo propInfo = item.GetType().GetProperty(prop.Name);
                        if (propInfo != null)
                            dr[prop.Name] = propInfo.GetValue(item, null);
                    }
                    output.Rows.Add(dr);
                }
            }

            return output;
        }

        // this method will return the worklist statistics report data
        private DataTable ListWorklistStatistics(ServiceObject so,
            string user,
            string cachedcontainers)
        {
            DataTable output = new DataTable(so.Name);
            ServiceConfiguration serviceConfig = Service.ServiceConfiguration;

            Dictionary<string, string> p = new Dictionary<string, string>();
            foreach (SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property property in so.Properties)
            {
                if (property.Value != null && property.Value.ToString() != string.Empty)
                {
                    p.Add(property.Name, property.Value.ToString());
                }
            }

            string filter = string.Empty;
            // Get the method filter
            if (p.Count == 0 && so.Methods[0].Filter != null)
            {
                WorkflowFilter worFilter = new WorkflowFilter(so.Methods[0].Filter.ToString());
                filter = worFilter.ToString();
            }

            WorklistStatistics wSL = new WorklistStatistics(serviceConfig["Workflow LogDB Connection String"].ToString());
            // Worklist statistics use their own collection type, but take the same connection
            // string, user, property values and filter.
            WorklistStatistics filteredProcPerfList = wSL.GetWorklistStatistics(user, p, filter, cachedcontainers);

            // Column layout is the return property list registered for the worklist statistics
            // method.
            DataTableProperties props = GetDataTableReturnProps("ListWorklistStatistics");
            foreach (DataTableProperty prop in props)
            {
                DataColumn dc = new DataColumn(prop.Name);
                dc.DataType = Type.GetType(prop.DataType);
                output.Columns.Add(dc);
            }

            if (filteredProcPerfList != null)
            {
                // Each element is a `WorklistStatistic`, mapped onto the columns by property name
                // as in the performance reports.
                foreach (WorklistStatistic item in filteredProcPerfList)
                {
                    DataRow dr = output.NewRow();

                    foreach (DataTableProperty prop in props)
                    {
                        PropertyInfo propInfo = item.GetType().GetProperty(prop.Name);
                        if (propInfo != null)
                            dr[prop.Name] = propInfo.GetValue(item, null);
                    }
                    output.Rows.Add(dr);
                }
            }

            return output;
        }

        // this method will return the worklist statistics items report data
        private DataTable ListWorklistStatisticsItems(ServiceObject so,
            string user,
            string cachedcontainers)
        {
            DataTable output = new DataTable(so.Name);
            ServiceConfiguration serviceConfig = Service.ServiceConfiguration;

            Dictionary<string, string> p = new Dictionary<string, string>();
            foreach (SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property property in so.Properties)
            {
                if (property.Value != null && property.Value.ToString() != string.Empty)
                {
                    p.Add(property.Name, property.Value.ToString());
                }
            }

            string filter = string.Empty;
            // Get the method filter
            if (p.Count == 0 && so.Methods[0].Filter != null)
            {
                WorkflowFilter worFilter = new WorkflowFilter(so.Methods[0].Filter.ToString());
                filter = worFilter.ToString();
            }

            WorklistStatisticItems wSLI = new WorklistStatisticItems(serviceConfig["Workflow LogDB Connection String"].ToString());
            // Worklist statistic items come from a separate collection class, constructed and
            // queried like the others.
            WorklistStatisticItems filteredProcPerfList = wSLI.GetWorklistStatisticItems(user, p, filter, cachedcontainers);

            // The key "ListWorkflowStatisticsItems" is absent; the method name string here must
            // match how these return properties were registered.
            DataTableProperties props = GetDataTableReturnProps("ListWorklistStatisticsItems");
            foreach (DataTableProperty prop in props)
            {
                DataColumn dc = new DataColumn(prop.Name);
                dc.DataType = Type.GetType(prop.DataType);
                output.Columns.Add(dc);
            }

            if (filteredProcPerfList != null)
            {
                // Items are `WorklistStatisticItem` instances, copied by matching property names.
                foreach (WorklistStatisticItem item in filteredProcPerfList)
                {
                    DataRow dr = output.NewRow();

                    foreach (DataTableProperty prop in props)
                    {
                        PropertyInfo propInfo = item.GetType().GetProperty(prop.Name);
                        if (propInfo != null)
                            dr[prop.Name] = propInfo.GetValue(item, null);
                    }
                    output.Rows.Add(dr);
                }
            }

            return output;
        }

        #endregion

        #region Data Table Refresh Hack helper functions

        // this method will return the Workflow Priority Type
        // Hack to make sure SO list get refresh when a new value is added in the database
        private DataTable ListWorkflowPriority(ServiceObject so,
            string user,
            string cachedcontainers)
        {
            // Property values, user and cached containers are ignored here; the list is always
            // read straight from the database, so new priority rows show up on every call.
            DataTable output = new DataTable(so.Name);
            ServiceConfiguration serviceConfig = Service.ServiceConfiguration;

            // Return properties decide the column types; the reader values below are placed by
            // position into these columns.
            DataTableProperties props = GetDataTableReturnProps("ListWorkflowPriority");
            foreach (DataTableProperty prop in props)
            {
                DataColumn dc = new DataColumn(prop.Name);
                dc.DataType = Type.GetType(prop.DataType);
                output.Columns.Add(dc);
            }

            // `WHERE 1 = 1` is always true, so every row of `_Priority` is returned.
            string SQLStatement = @"SELECT * FROM [_Priority] WHERE 1 = 1";

            // `HelperFunctions` builds the data access settings from the same log database
            // connection string the reports use.
            DacSettings pSettings = HelperFunctions.CreateDacSettings(serviceConfig["Workflow LogDB Connection String"].ToString());

            // `CloseConnection` makes disposing the reader also close the connection the command
            // opened, so the nested using blocks release both.
            using (DacCommand cmd = pSettings.CreateCommand(SQLStatement, CommandType.Text))
            {
                using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (reader.Read())
                    {
                        DataRow dr = output.NewRow();

                        // The first two columns of `_Priority` are copied by position into the
                        // first two output columns. This relies on the table's column order
                        // matching the return property order.
                        dr[0] = reader[0];
                        dr[1] = reader[1];

                        output.Rows.Add(dr);
                    }
                }
            }

            return output;
        }

        // this method will return the Workflow Status
        // Hack to make sure SO list get refresh when a new value is added in the database
        private DataTable ListWorkflowStatus(ServiceObject so,
            string user,
            string cachedcontainers)
        {
            DataTable output = new DataTable(so.Name);
            ServiceConfiguration serviceConfig = Service.ServiceConfiguration;

            // Only non-empty property values are collected; whether any exist decides if the query
            // filters by group.
            Dictionary<string, string> p = new Dictionary<string, string>();
            foreach (SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property property in so.Properties)
            {
                if (property.Value != null && property.Value.ToString() != string.Empty)
                {
                    p.Add(property.Name, property.Value.ToString());
                }
            }

            string wherestatement = string.Empty;
            // Any supplied property value switches on the GroupName filter. The value itself is
            // then read from the `GroupName` key, so a call that sets properties must include
            // `GroupName` or the lookup below throws `KeyNotFoundException`.
            if (p.Count != 0)
            {
                wherestatement = "WHERE GroupName = @GroupName";
            }

            DataTableProperties props = GetDataTableReturnProps("ListWorkflowStatus");
            foreach (DataTableProperty prop in props)
            {
                DataColumn dc = new DataColumn(prop.Name);
                dc.DataType = Type.GetType(prop.DataType);
                output.Columns.Add(dc);
            }

            // Only fixed text is concatenated into the SQL; the group name travels as a parameter.
            // With no properties set, the statement is `SELECT * FROM [ServerLog].[Status]`
            // followed by a trailing space, which returns every status row.
            string SQLStatement = @"SELECT * FROM [ServerLog].[Status] " + wherestatement;

            DacSettings pSettings = HelperFunctions.CreateDacSettings(serviceConfig["Workflow LogDB Connection String"].ToString());

            using (DacCommand cmd = pSettings.CreateCommand(SQLStatement, CommandType.Text))
            {
                if (p.Count > 0)
                {
                    // Adds the parameter only when the WHERE clause references it, keeping the
                    // parameter list in step with the statement.
                    cmd.Parameters.AddWithValue("@GroupName", p["GroupName"]);
                }

                using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (reader.Read())
                    {
                        DataRow dr = output.NewRow();

                        // Reader columns 2 and 3 fill output columns 0 and 1, skipping the first
                        // two columns of the Status table. Values are copied as they come here,
                        // while the fixed-group lists below convert them to strings.
                        dr[0] = reader[2];
                        dr[1] = reader[3];

                        output.Rows.Add(dr);
                    }
                }
            }

            return output;
        }

        // this method will return the Workflow Process Status
        // Hack to make sure SO list get refresh when a new value is added in the database
        private DataTable ListWorkflowProcessStatus(ServiceObject so,
            string user,
            string cachedcontainers)
        {
            DataTable output = new DataTable(so.Name);
            ServiceConfiguration serviceConfig = Service.ServiceConfiguration;

            // Reuses the `ListWorkflowStatus` return properties, so every status list shares one
            // column layout.
            DataTableProperties props = GetDataTableReturnProps("ListWorkflowStatus");
            foreach (DataTableProperty prop in props)
            {
                DataColumn dc = new DataColumn(prop.Name);
                dc.DataType = Type.GetType(prop.DataType);
                output.Columns.Add(dc);
            }

            // The group name is always bound as a parameter; the statement text never changes.
            string SQLStatement = @"SELECT * FROM [ServerLog].[Status] WHERE GroupName = @GroupName";

            DacSettings pSettings = HelperFunctions.CreateDacSettings(serviceConfig["Workflow LogDB Connection String"].ToString());

            using (DacCommand cmd = pSettings.CreateCommand(SQLStatement, CommandType.Text))
            {
                // Fixed group `Process` limits the list to process statuses.
                cmd.Parameters.AddWithValue("@GroupName", "Process");

                using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (reader.Read())
                    {
                        DataRow dr = output.NewRow();

                        // `ToString` turns a DBNull value into an empty string, so these rows
                        // never carry DBNull in the two output columns.
                        dr[0] = reader[2].ToString();
                        dr[1] = reader[3].ToString();

                        output.Rows.Add(dr);
                    }
                }
            }

            return output;
        }

        // this method will return the Workflow Destination Status
        // Hack to make sure SO list get refresh when a new value is added in the database
        private DataTable ListWorkflowDestinationStatus(ServiceObject so,
            string user,
            string cachedcontainers)
        {
            DataTable output = new DataTable(so.Name);
            ServiceConfiguration serviceConfig = Service.ServiceConfiguration;

            // Same shared status column layout as the process list.
            DataTableProperties props = GetDataTableReturnProps("ListWorkflowStatus");
            foreach (DataTableProperty prop in props)
            {
                DataColumn dc = new DataColumn(prop.Name);
                dc.DataType = Type.GetType(prop.DataType);
                output.Columns.Add(dc);
            }

            string SQLStatement = @"SELECT * FROM [ServerLog].[Status] WHERE GroupName = @GroupName";

            DacSettings pSettings = HelperFunctions.CreateDacSettings(serviceConfig["Workflow LogDB Connection String"].ToString());

            using (DacCommand cmd = pSettings.CreateCommand(SQLStatement, CommandType.Text))
            {
                // Fixed group `ActDest` selects destination statuses from the same Status table.
                cmd.Parameters.AddWithValue("@GroupName", "ActDest");
                using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (reader.Read())
                    {
                        DataRow dr = output.NewRow();

                        // Positions 2 and 3 again map to the two output columns as text.
                        dr[0] = reader[2].ToString();
                        dr[1] = reader[3].ToString();

                        output.Rows.Add(dr);
                    }
                }
            }

            return output;
        }

        // this method will return the Workflow Activity Status
        // Hack to make sure SO list get refresh when a new value is added in the database
        private DataTable ListWorkflowActivityStatus(ServiceObject so,
            string user,
            string cachedcontainers)
        {
            DataTable output = new DataTable(so.Name);
            ServiceConfiguration serviceConfig = Service.ServiceConfiguration;

            // Activity statuses use the shared status columns too.
            DataTableProperties props = GetDataTableReturnProps("ListWorkflowStatus");
            foreach (DataTableProperty prop in props)
            {
                DataColumn dc = new DataColumn(prop.Name);
                dc.DataType = Type.GetType(prop.DataType);
                output.Columns.Add(dc);
            }

            string SQLStatement = @"SELECT * FROM [ServerLog].[Status] WHERE GroupName = @GroupName";

            DacSettings pSettings = HelperFunctions.CreateDacSettings(serviceConfig["Workflow LogDB Connection String"].ToString());

            using (DacCommand cmd = pSettings.CreateCommand(SQLStatement, CommandType.Text))
            {
                // Fixed group `Activity`; only the parameter value separates this method from the
                // other fixed-group lists.
                cmd.Parameters.AddWithValue("@GroupName", "Activity");
                using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (reader.Read())
                    {
                        DataRow dr = output.NewRow();

                        // Same positional, string-converted copy as the other status lists.
                        dr[0] = reader[2].ToString();
                        dr[1] = reader[3].ToString();

                        output.Rows.Add(dr);
                    }
                }
            }

            return output;
        }

        // this method will return the Workflow Event Status
        // Hack to make sure SO list get refresh when a new value is added in the database
        private DataTable ListWorkflowEventStatus(ServiceObject so,
            string user,
            string cachedcontainers)
        {
            DataTable output = new DataTable(so.Name);
            ServiceConfiguration serviceConfig = Service.ServiceConfiguration;

            // Event statuses share the `ListWorkflowStatus` column definitions.
            DataTableProperties props = GetDataTableReturnProps("ListWorkflowStatus");
            foreach (DataTableProperty prop in props)
            {
                DataColumn dc = new DataColumn(prop.Name);
                dc.DataType = Type.GetType(prop.DataType);
                output.Columns.Add(dc);
            }

            string SQLStatement = @"SELECT * FROM [ServerLog].[Status] WHERE GroupName = @GroupName";

            DacSettings pSettings = HelperFunctions.CreateDacSettings(serviceConfig["Workflow LogDB Connection String"].ToString());

            using (DacCommand cmd = pSettings.CreateCommand(SQLStatement, CommandType.Text))
            {
                // Fixed group `Event` selects the event statuses.
                cmd.Parameters.AddWithValue("@GroupName", "Event");
                using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (reader.Read())
                    {
                        DataRow dr = output.NewRow();

                        // Columns 2 and 3 of each Status row become the two output values as
                        // strings.
                        dr[0] = reader[2].ToString();
                        dr[1] = reader[3].ToString();

                        output.Rows.Add(dr);
                    }
                }
            }

            return output;
        }
        #endregion

        #region Helper Functions

        /// <summary>
        /// Method for load the embedded scripts
        /// </summary>
        private string GetEmbeddedResource(string FileName)
        {

            // `FileName` must be the full manifest resource name of a resource in the executing
            // assembly, matched exactly, including case. A name that matches nothing yields a null
            // stream, and the read then fails.
            Stream stream = null;
            string result = "";

            try
            {
                stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(FileName);
                // The whole resource is read as text using `StreamReader`'s default encoding
                // detection.
                result = new StreamReader(stream).ReadToEnd();
            }
            finally
            {
                // Closing the underlying stream in `finally` releases the resource even when
                // reading throws. The `StreamReader` itself is left for garbage collection.
                stream.Close();
                stream = null;
            }

            // Returns the resource text; the empty initial value is returned only if the read
            // produced nothing.
            return result;
        }

        #endregion
    }
}
