using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Workflow.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System.Reflection;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public sealed partial class WorkflowReportingService : SourceCode.SmartObjects.Services.ServiceSDK.ServiceAssemblyBase, IHostableType
    {
        #region "Private Methods"

        /// <summary>
        /// Executes the COMPLEX SO List method and returns the results as a datatable
        /// </summary>
        /// <param name="so"></param>
        /// <param name="user"></param>
        /// <param name="cachedcontainers"></param>
        /// <returns></returns>
        private DataTable ListActivityData(ServiceObject so, string user, string cachedcontainers)
        {
            // The table is named after the service object, so every result of this method carries
            // that name.
            DataTable retTable = new DataTable(so.Name);

            // Get the instance of the service configuration
            ServiceConfiguration config = this.Service.ServiceConfiguration;

            // Create a dictionary to serve as a keypair to the SmartObject Property
            Dictionary<string, string> reportParams = new Dictionary<string, string>();

            // Loop through the Properties of the ServiceObject to build the ReportParams Dictionary
            foreach (SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property prop in so.Properties)
            {
                // Null and empty values are left out, so only properties that carry a value become
                // report parameters. Add throws if a property name repeats.
                if (prop.Value != null && prop.Value.ToString() != String.Empty)
                {
                    reportParams.Add(prop.Name, prop.Value.ToString());
                }
            }

            // Check for execution via SQL HostName
            if (this._useSqlExecution == true)
            {
                // No connection string is given because this path only builds the query text.
                ActivityData activityData = new ActivityData("");
                this.sqlReturnString = activityData.GetActivityDataSQL(user, reportParams, "", this.SqlQueryExecute, cachedcontainers);
                // In SQL-host mode the generated query text is left in sqlReturnString and null is
                // returned in place of a table, so callers must read sqlReturnString whenever
                // _useSqlExecution is set.
                return null;
            }

            // Create an instance of the Method
            ActivityData actData = new ActivityData(config["Workflow LogDB Connection String"].ToString());


            // A null collection yields a table with the columns but no rows.
            ActivityDataCollection actDataArr = actData.GetActivityData(user, reportParams, cachedcontainers);

            // Get the property collection in a strongly typed form
            DataTableProperties props = GetDataTableReturnProps("ListActivityData");

            // Create the return columns
            foreach (DataTableProperty prop in props)
            {
                DataColumn propCol = new DataColumn(prop.Name);
                // Type.GetType without an assembly-qualified name only resolves types from
                // mscorlib or this assembly, so DataType strings such as "System.String" work and
                // others must be fully qualified.
                propCol.DataType = System.Type.GetType(prop.DataType);

                // Column order follows the configured return properties for "ListActivityData".
                retTable.Columns.Add(propCol);
            }

            // Does the collection contain something useful ?
            if (actDataArr != null)
            {
                foreach (ActivityData ad in actDataArr)
                {
                    DataRow row = retTable.NewRow();

                    // Now loop through the collection to get the specific column vaules
                    foreach (DataTableProperty prop in props)
                    {
                        // GetProperty matches the name case-sensitively. A column with no matching
                        // property on the item stays DBNull in that row.
                        PropertyInfo pinfo = ad.GetType().GetProperty(prop.Name);

                        // Check if the Property could be extracted from the Object
                        if (pinfo != null)
                        {
                            // The value must convert to the column's DataType, or the row
                            // assignment throws.
                            row[prop.Name] = pinfo.GetValue(ad, null);
                        }
                    }

                    retTable.Rows.Add(row);
                }
            }

            return retTable;
        }

        /// <summary>
        /// Lists the Activity data for the specified activity id 
        /// </summary>
        /// <param name="so"></param>
        /// <param name="cachedcontainers"></param>
        /// <returns></returns>
        private DataTable ListActivitySlotData(ServiceObject so, string user, string cachedcontainers)
        {
            DataTable retTable = new DataTable(so.Name);

            // Get the instance of the service configuration
            ServiceConfiguration config = this.Service.ServiceConfiguration;

            // Create a dictionary to serve as a keypair to the SmartObject Property
            Dictionary<string, string> reportParams = new Dictionary<string, string>();

            // Loop through the Properties of the ServiceObject to build the ReportParams Dictionary
            foreach (SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property prop in so.Properties)
            {
                if (prop.Value != null && prop.Value.ToString() != String.Empty)
                {
                    reportParams.Add(prop.Name, prop.Value.ToString());
                }
            }

            // Check for execution via SQL HostName
            if (this._useSqlExecution == true)
            {
                ActivitySlotData activitySlotData = new ActivitySlotData("");
                this.sqlReturnString = activitySlotData.GetActivitySlotDataSQL(user, reportParams, "", this.SqlQueryExecute, cachedcontainers);
                return null;
            }

            // Create an instance of the Method
            ActivitySlotData actSlotData = new ActivitySlotData(config["Workflow LogDB Connection String"].ToString());

            // A null collection yields a table with the columns but no rows.
            ActivitySlotDataCollection actSlotDataArr = actSlotData.GetActivitySlotData(user, reportParams, cachedcontainers);

            // Get the property collection in a strongly typed form
            DataTableProperties props = GetDataTableReturnProps("ListActivitySlotData");

            // Create the return columns
            foreach (DataTableProperty prop in props)
            {
                DataColumn propCol = new DataColumn(prop.Name);
                propCol.DataType = System.Type.GetType(prop.DataType);

                retTable.Columns.Add(propCol);
            }

            // Does the collection contain something useful ?
            if (actSlotDataArr != null)
            {
                foreach (ActivitySlotData ad in actSlotDataArr)
                {
                    DataRow row = retTable.NewRow();

                    // Now loop through the collection to get the specific column vaules
                    foreach (DataTableProperty prop in props)
                    {
                        PropertyInfo pinfo = ad.GetType().GetProperty(prop.Name);

                        // Check if the Property could be extracted from the Object
                        if (pinfo != null)
                        {
                            row[prop.Name] = pinfo.GetValue(ad, null);
                        }
                    }

                    retTable.Rows.Add(row);
                }
            }

            return retTable;
        }

        /// <summary>
        /// Executes the COMPLEX SO List method and returns the results as a datatable
        /// </summary>
        /// <param name="so"></param>
        /// <param name="cachedcontainers"></param>
        /// <returns></returns>
        private DataTable ListActivityXML(ServiceObject so, string user, string cachedcontainers)
        {
            DataTable retTable = new DataTable(so.Name);

            // Get the instance of the service configuration
            ServiceConfiguration config = this.Service.ServiceConfiguration;

            // Create a dictionary to serve as a keypair to the SmartObject Property
            Dictionary<string, string> reportParams = new Dictionary<string, string>();

            // Loop through the Properties of the ServiceObject to build the ReportParams Dictionary
            foreach (SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property prop in so.Properties)
            {
                if (prop.Value != null && prop.Value.ToString() != String.Empty)
                {
                    reportParams.Add(prop.Name, prop.Value.ToString());
                }
            }

            // Check for execution via SQL HostName
            if (this._useSqlExecution == true)
            {
                ActivityXML activityXML = new ActivityXML("");
                this.sqlReturnString = activityXML.GetActivityXMLSQL(user, reportParams, "", this.SqlQueryExecute, cachedcontainers);
                return null;
            }

            // Create an instance of the Method
            ActivityXML actXML = new ActivityXML(config["Workflow LogDB Connection String"].ToString());


            // A null collection yields a table with the columns but no rows.
            ActivityXMLCollection actXMLArr = actXML.GetActivityXML(user, reportParams, cachedcontainers);

            // Get the property collection in a strongly typed form
            DataTableProperties props = GetDataTableReturnProps("ListActivityXML");

            // Create the return columns
            foreach (DataTableProperty prop in props)
            {
                DataColumn propCol = new DataColumn(prop.Name);
                propCol.DataType = System.Type.GetType(prop.DataType);

                retTable.Columns.Add(propCol);
            }

            // Does the collection contain something useful ?
            if (actXMLArr != null)
            {
                foreach (ActivityXML axml in actXMLArr)
                {
                    DataRow row = retTable.NewRow();

                    // Now loop through the collection to get the specific column vaules
                    foreach (DataTableProperty prop in props)
                    {
                        PropertyInfo pinfo = axml.GetType().GetProperty(prop.Name);

                        // Check if the Property could be extracted from the Object
                        if (pinfo != null)
                        {
                            row[prop.Name] = pinfo.GetValue(axml, null);
                        }
                    }

                    retTable.Rows.Add(row);
                }
            }

            return retTable;
        }

        /// <summary>
        /// Lists the Activity XML for the specified activity id 
        /// </summary>
        /// <param name="so"></param>
        /// <param name="cachedcontainers"></param>
        /// <returns></returns>
        private DataTable ListActivitySlotXML(ServiceObject so, string user, string cachedcontainers)
        {
            DataTable retTable = new DataTable(so.Name);

            // Get the instance of the service configuration
            ServiceConfiguration config = this.Service.ServiceConfiguration;

            // Create a dictionary to serve as a keypair to the SmartObject Property
            Dictionary<string, string> reportParams = new Dictionary<string, string>();

            // Loop through the Properties of the ServiceObject to build the ReportParams Dictionary
            foreach (SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property prop in so.Properties)
            {
                if (prop.Value != null && prop.Value.ToString() != String.Empty)
                {
                    reportParams.Add(prop.Name, prop.Value.ToString());
                }
            }

            // Check for execution via SQL HostName
            if (this._useSqlExecution == true)
            {
                ActivitySlotXML activitySlotXML = new ActivitySlotXML("");
                this.sqlReturnString = activitySlotXML.GetActivitySlotXMLSQL(user, reportParams, "", this.SqlQueryExecute, cachedcontainers);
                return null;
            }

            // Create an instance of the Method
            ActivitySlotXML actSlotXML = new ActivitySlotXML(config["Workflow LogDB Connection String"].ToString());

            // Slot XML uses the same column-from-configuration and property-by-name copy as the
            // other list methods.
            ActivitySlotXMLCollection actSlotXMLArr = actSlotXML.GetActivitySlotXML(user, reportParams, cachedcontainers);

            // Get the property collection in a strongly typed form
            DataTableProperties props = GetDataTableReturnProps("ListActivitySlotXML");

            // Create the return columns
            foreach (DataTableProperty prop in props)
            {
                DataColumn propCol = new DataColumn(prop.Name);
                propCol.DataType = System.Type.GetType(prop.DataType);

                retTable.Columns.Add(propCol);
            }

            // Does the collection contain something useful ?
            if (actSlotXMLArr != null)
            {
                // Each item's public properties are copied by name into the columns listed under
                // "ListActivitySlotXML".
                foreach (ActivitySlotXML ad in actSlotXMLArr)
                {
                    DataRow row = retTable.NewRow();

                    // Now loop through the collection to get the specific column vaules
                    foreach (DataTableProperty prop in props)
                    {
                        PropertyInfo pinfo = ad.GetType().GetProperty(prop.Name);

                        // Check if the Property could be extracted from the Object
                        if (pinfo != null)
                        {
                            row[prop.Name] = pinfo.GetValue(ad, null);
                        }
                    }

                    retTable.Rows.Add(row);
                }
            }

            return retTable;
        }

        /// <summary>
        /// Executes the COMPLEX SO List method and returns the results as a datatable
        /// </summary>
        /// <param name="so"></param>
        /// <param name="cachedcontainers"></param>
        /// <returns></returns>
        private DataTable ListEventInstancesGeneral(ServiceObject so, string user, string cachedcontainers)
        {
            DataTable retTable = new DataTable(so.Name);

            // Get the instance of the service configuration
            ServiceConfiguration config = this.Service.ServiceConfiguration;

            // Create a dictionary to serve as a keypair to the SmartObject Property
            Dictionary<string, string> reportParams = new Dictionary<string, string>();

            // Loop through the Properties of the ServiceObject to build the ReportParams Dictionary
            foreach (SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property prop in so.Properties)
            {
                if (prop.Value != null && prop.Value.ToString() != String.Empty)
                {
                    reportParams.Add(prop.Name, prop.Value.ToString());
                }
            }

            // Stays empty unless the filter branch below sets it, and the empty string is what
            // gets passed down.
            string filter = String.Empty;

            // Check filter

            if (reportParams.Count == 0)
            {
                // The method filter is only used when no property carries a value. Any property
                // value makes the filter be ignored entirely, and only the first method's filter
                // is read.
                if (so.Methods[0].Filter != null)
                {
                    WorkflowFilter workflowFilter = new WorkflowFilter(so.Methods[0].Filter.ToString());
                    filter = workflowFilter.ToString();
                }
            }

            // Check for execution via SQL HostName
            if (this._useSqlExecution == true)
            {
                Event _event = new Event("");
                this.sqlReturnString = _event.GetEventInstancesSQL(user, reportParams, filter, this.SqlQueryExecute, cachedcontainers);
                return null;
            }

            // Create an instance of the Method
            Event Event1 = new Event(config["Workflow LogDB Connection String"].ToString());

            // The filter string is only non-empty when no property values were supplied.
            EventInstances eis = Event1.GetEventInstances(user, reportParams, filter, cachedcontainers);

            // Get the property collection in a strongly typed form
            DataTableProperties props = GetDataTableReturnProps("ListEventInstances", so);

            // Create the return columns
            foreach (DataTableProperty prop in props)
            {
                DataColumn propCol = new DataColumn(prop.Name);
                propCol.DataType = System.Type.GetType(prop.DataType);

                retTable.Columns.Add(propCol);
            }

            // Does the collection contain something useful ?
            if (eis != null)
            {
                foreach (EventInstance ei in eis)
                {
                    DataRow row = retTable.NewRow();

                    // Now loop through the collection to get the specific column vaules
                    foreach (DataTableProperty prop in props)
                    {
                        PropertyInfo pinfo = ei.GetType().GetProperty(prop.Name);

                        // Check if the Property could be extracted from the Object
                        if (pinfo != null)
                        {
                            row[prop.Name] = pinfo.GetValue(ei, null);
                        }
                    }

                    retTable.Rows.Add(row);
                }
            }

            return retTable;
        }


        /// <summary>
        /// Lists the activity instance destinations.
        /// </summary>
        /// <param name="so">The so.</param>
        /// <param name="user">The user.</param>
        /// <param name="cachedcontainers">The cachedcontainers.</param>
        /// <returns></returns>
        private DataTable ListActivityInstanceDestinations(ServiceObject so, string user, string cachedcontainers)
        {
            DataTable retTable = new DataTable(so.Name);

            // Get the instance of the service configuration
            ServiceConfiguration config = this.Service.ServiceConfiguration;

            // Create a dictionary to serve as a keypair to the SmartObject Property
            Dictionary<string, string> reportParams = new Dictionary<string, string>();

            // Loop through the Properties of the ServiceObject to build the ReportParams Dictionary
            foreach (SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property prop in so.Properties)
            {
                if (prop.Value != null && prop.Value.ToString() != String.Empty)
                {
                    reportParams.Add(prop.Name, prop.Value.ToString());
                }
            }

            string filter = String.Empty;
            // Stays an empty dictionary, not null, when no filter applies, so the callee always
            // gets an instance.
            Dictionary<string, string> filterDic = new Dictionary<string, string>();

            // Check filter

            if (reportParams.Count == 0)
            {
                if (so.Methods[0].Filter != null)
                {
                    WorkflowFilter workflowFilter = new WorkflowFilter(so.Methods[0].Filter.ToString());


                    // The parsed filter is passed both as key/value pairs and as its string form.
                    filterDic = workflowFilter.Filter;
                    filter = workflowFilter.ToString();


                }
            }

            // Check for execution via SQL HostName
            if (this._useSqlExecution == true)
            {
                ActivityInstanceDestination aId = new ActivityInstanceDestination("");
                // A missing "Behaviour" service property is sent on as an empty string rather than
                // null.
                object behaviour = so.MetaData.ServiceProperties["Behaviour"];
                if (behaviour == null)
                {
                    behaviour = "";
                }
                this.sqlReturnString = aId.GetActivityInstanceDestinationsSQL(user, reportParams, filter, this.SqlQueryExecute, filterDic, cachedcontainers, behaviour);
                return null;
            }

            // Create an instance of the Method
            ActivityInstanceDestination ActivityInstanceDestination = new ActivityInstanceDestination(config["Workflow LogDB Connection String"].ToString());

            // The filter is passed both as a string and as a dictionary.
            ActivityInstanceDestinations aids = ActivityInstanceDestination.GetActivityInstanceDestinations(user, reportParams, filter, filterDic, cachedcontainers);

            // Get the property collection in a strongly typed form
            DataTableProperties props = GetDataTableReturnProps("ListActivityInstanceDestinations", so);

            // Create the return columns
            foreach (DataTableProperty prop in props)
            {
                DataColumn propCol = new DataColumn(prop.Name);
                propCol.DataType = System.Type.GetType(prop.DataType);

                retTable.Columns.Add(propCol);
            }

            // Does the collection contain something useful ?
            if (aids != null)
            {
                foreach (ActivityInstanceDestination aid in aids)
                {
                    DataRow row = retTable.NewRow();

                    // Now loop through the collection to get the specific column vaules
                    foreach (DataTableProperty prop in props)
                    {
                        // The property is resolved against the runtime type, so subclasses expose
                        // their own properties.
                        Type t = aid.GetType();
                        PropertyInfo pinfo = t.GetProperty(prop.Name);

                        // Check if the Property could be extracted from the Object
                        if (pinfo != null)
                        {
                            row[prop.Name] = pinfo.GetValue(aid, null);
                        }
                    }

                    retTable.Rows.Add(row);
                }
            }

            return retTable;

        }

        #region "Start Instance Methods"

        /// <summary>
        /// Gets the ProcessInstanceID List
        /// </summary>
        /// <param name="so">The Service Object</param>
        /// <param name="dataTableReturnPropsIdentifier">The Method Name to the DataTableReturnProps</param>
        /// <param name="primary">(Optional) True if Primary Process, False if Sub Process</param>
        /// <returns></returns>
        private DataTable GetProcessInstanceIDList(ServiceObject so, string dataTableReturnPropsIdentifier, bool? primary)
        {
            DataTable retTable = new DataTable(so.Name);

            // Get the instance of the service configuration
            ServiceConfiguration config = this.Service.ServiceConfiguration;

            // Get the property collection in a strongly typed form
            DataTableProperties props = GetDataTableReturnProps(dataTableReturnPropsIdentifier);

            // Create the return columns
            foreach (DataTableProperty prop in props)
            {
                DataColumn propCol = new DataColumn(prop.Name);
                propCol.DataType = System.Type.GetType(prop.DataType);

                retTable.Columns.Add(propCol);
            }

            // Create an instance of the Method
            ItemReferenceList Event1 = new ItemReferenceList(
                config["Workflow LogDB Connection String"].ToString(),
                config["Workflow DB Connection String"].ToString());

            if (Event1 != null)
            {
                string inputName = null;
                string inputValue = null;
                string systemName = null;
                string methodName = null;

                // Get system name
                if (so.Properties["SystemName"].Value == null ||
                    so.Properties["SystemName"].Value.ToString().Equals("_scnull_"))
                {
                    // A null property, or one holding the marker "_scnull_", is treated as unset
                    // and replaced by "%". The same rule applies to the three checks below.
                    systemName = "%";
                }
                else
                {
                    systemName = so.Properties["SystemName"].Value.ToString();
                }

                // Get method name
                if (so.Properties["MethodName"].Value == null ||
                    so.Properties["MethodName"].Value.ToString().Equals("_scnull_"))
                {
                    methodName = "%";
                }
                else
                {
                    methodName = so.Properties["MethodName"].Value.ToString();
                }

                // Check if input name is not set
                if (so.Properties["InputName"].Value == null ||
                    so.Properties["InputName"].Value.ToString().Equals("_scnull_"))
                {
                    inputName = "%";
                }
                else
                {
                    inputName = so.Properties["InputName"].Value.ToString();
                }

                // Check if input value is not set
                if (so.Properties["InputValue"].Value == null ||
                    so.Properties["InputValue"].Value.ToString().Equals("_scnull_"))
                {
                    inputValue = "%";
                }
                else
                {
                    inputValue = so.Properties["InputValue"].Value.ToString();
                }

                List<KeyValuePair<string, string>> kvpi = new List<KeyValuePair<string, string>>();

                // Split the input names and values.
                List<string> inputNames = new List<string>(inputName.Split(','));
                // Names and values are split on commas and paired by position. For example, "Dept,
                // Region" with "HR,EU" gives (Dept,HR) and (Region,EU), with whitespace trimmed
                // when the pairs are built. An unset input gives a single "%" entry on each side.
                List<string> inputValues = new List<string>(inputValue.Split(','));

                // Check if the two lists are the same lengths.
                if (inputNames.Count != inputValues.Count)
                {
                    // A count mismatch aborts the query. For example, "A,B" with "1" gives 2 names
                    // against 1 value.
                    throw new Exception(SourceCode.SmartObjects.Services.WorkflowReporting.Resources.exNameAndValueCountMismatch);
                }

                // Reconstruct the filter list.
                foreach (string IN in inputNames)
                {
                    // The value is looked up by the name's list position, so each name gets the
                    // value at the same index.
                    KeyValuePair<string, string> kvp = new KeyValuePair<string, string>(IN.Trim(), inputValues[inputNames.IndexOf(IN)].Trim());
                    kvpi.Add(kvp);
                }

                // A null primary applies no primary/sub-process restriction, true asks for primary
                // processes, and false asks for sub processes.
                IEnumerable<int> idCols = Event1.GetProcInstIDs(systemName, methodName, kvpi, primary);

                // Does the collection contain something useful ?
                if (idCols != null)
                {
                    foreach (int id in idCols)
                    {
                        DataRow row = retTable.NewRow();
                        // Each ID fills only the first configured column. Any other columns stay
                        // DBNull.
                        row[props[0].Name] = id;
                        retTable.Rows.Add(row);
                    }
                }

            }

            return retTable;
        }

        /// <summary>
        /// Gets a semi-colon (;) seperated list of Process Instance IDs
        /// </summary>
        /// <param name="so">The Service Object</param>
        /// <param name="dataTableReturnPropsIdentifier">The Method Name to the DataTableReturnProps</param>
        /// <param name="primary">(Optional) True if Primary Process, False if Sub Process</param>
        /// <returns></returns>
        private DataTable GetProcessInstanceIDsString(ServiceObject so, string dataTableReturnPropsIdentifier, bool? primary)
        {
            string procInsIDString = "";
            DataTable procInsIDListDT = GetProcessInstanceIDList(so, dataTableReturnPropsIdentifier, primary);
            // A list with no rows is returned as-is below, so an empty result is a zero-row table
            // rather than a row with an empty string.
            if (procInsIDListDT != null &&
                procInsIDListDT.Rows.Count > 0)
            {
                foreach (DataRow procInsIDListDR in procInsIDListDT.Rows)
                {
                    // The separator is skipped after the last row. For example, IDs 10, 20 and 30
                    // give "10;20;30".
                    if (procInsIDListDT.Rows.IndexOf(procInsIDListDR) == procInsIDListDT.Rows.Count - 1)
                    {
                        // Repeated string concatenation grows quadratically with the row count.
                        procInsIDString += procInsIDListDR[0].ToString();
                    }
                    else
                    {
                        procInsIDString += String.Format("{0};", procInsIDListDR[0].ToString());
                    }
                }

                // Build the returning DataTable
                DataTable returningDT = new DataTable(so.Name);

                // Get the property collection in a strongly typed form
                DataTableProperties props = GetDataTableReturnProps(dataTableReturnPropsIdentifier);

                // Create the return columns
                foreach (DataTableProperty prop in props)
                {
                    // The columns come from the string method's own definition, which differs from
                    // the list columns the IDs were read from.
                    DataColumn propCol = new DataColumn(prop.Name);
                    propCol.DataType = System.Type.GetType(prop.DataType);
                    returningDT.Columns.Add(propCol);
                }

                DataRow returningDR = returningDT.NewRow();
                // The joined string goes into the first column of one single row.
                returningDR[0] = procInsIDString;
                returningDT.Rows.Add(returningDR);

                return returningDT;
            }

            // With no IDs this table keeps the column layout from the same identifier but has zero
            // rows.
            return procInsIDListDT;

        }

        /// <summary>
        /// Executes the LIST method and returns the results as a datatable
        /// </summary>
        /// <param name="so"></param>
        /// <param name="cachedcontainers"></param>
        /// <returns></returns>
        private DataTable ListProcessInstanceIDs(ServiceObject so, string user, string cachedcontainers)
        {
            // Passing null applies no primary/sub-process restriction. The user and
            // cachedcontainers arguments are not used by these ID methods.
            return GetProcessInstanceIDList(so, "ListProcessInstanceIDs", null);
        }

        private DataTable ProcessInstanceIDsString(ServiceObject so, string user, string cachedcontainers)
        {
            return GetProcessInstanceIDsString(so, "ProcessInstanceIDsString", null);
        }

        private DataTable ListPrimaryProcessInstanceIDs(ServiceObject so, string user, string cachedcontainers)
        {
            // Passing true restricts the list to primary process instances.
            return GetProcessInstanceIDList(so, "ListPrimaryProcessInstanceIDs", true);
        }

        private DataTable PrimaryProcessInstanceIDsString(ServiceObject so, string user, string cachedcontainers)
        {
            // Same as PrimaryProcessInstanceIDsString's list counterpart, but the IDs are joined
            // into one ";"-separated value.
            return GetProcessInstanceIDsString(so, "PrimaryProcessInstanceIDsString", true);
        }
        #endregion

        /// <summary>
        /// Executes the COMPLEX SO List method and returns the results as a datatable
        /// </summary>
        /// <param name="so"></param>
        /// <param name="cachedcontainers"></param>
        /// <returns></returns>
        private DataTable ListActivityDataAudit(ServiceObject so, string user, string cachedcontainers)
        {
            DataTable retTable = new DataTable(so.Name);

            // Get the instance of the service configuration
            ServiceConfiguration config = this.Service.ServiceConfiguration;

            // Create a dictionary to serve as a keypair to the SmartObject Property
            Dictionary<string, string> reportParams = new Dictionary<string, string>();

            // Loop through the Properties of the ServiceObject to build the ReportParams Dictionary
            foreach (SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property prop in so.Properties)
            {
                if (prop.Value != null && prop.Value.ToString() != String.Empty)
                {
                    reportParams.Add(prop.Name, prop.Value.ToString());
                }
            }

            // Check for execution via SQL HostName
            if (this._useSqlExecution == true)
            {
                ActivityDataAuditList activityDataAuditList = new ActivityDataAuditList("");
                // The SQL text comes from the destination-data audit query, matching the non-SQL
                // path below.
                this.sqlReturnString = activityDataAuditList.GetActivityDestinationDataAuditSQL(user, reportParams, "", this.SqlQueryExecute, cachedcontainers);
                return null;
            }

            // Create an instance of the Method
            ActivityDataAuditList actDataAuditList = new ActivityDataAuditList(config["Workflow LogDB Connection String"].ToString());
            // The query returns a new ActivityDataAuditList, which is enumerated as
            // ActivityDataAudit items.
            ActivityDataAuditList actDataAudit = actDataAuditList.GetActivityDestinationDataAudit(user, reportParams, cachedcontainers);

            // Get the property collection in a strongly typed form
            DataTableProperties props = GetDataTableReturnProps("ListActivityDataAudit");

            // Create the return columns
            foreach (DataTableProperty prop in props)
            {
                DataColumn propCol = new DataColumn(prop.Name);
                propCol.DataType = System.Type.GetType(prop.DataType);

                retTable.Columns.Add(propCol);
            }

            // Does the collection contain something useful ?
            if (actDataAudit != null)
            {
                foreach (ActivityDataAudit ad in actDataAudit)
                {
                    DataRow row = retTable.NewRow();

                    // Now loop through the collection to get the specific column vaules
                    foreach (DataTableProperty prop in props)
                    {
                        PropertyInfo pinfo = ad.GetType().GetProperty(prop.Name);

                        // Check if the Property could be extracted from the Object
                        if (pinfo != null)
                        {
                            row[prop.Name] = pinfo.GetValue(ad, null);
                        }
                    }

                    retTable.Rows.Add(row);
                }
            }

            return retTable;
        }

        /// <summary>
        /// Gets the ProcessInstanceXMLAudits the list.
        /// </summary>
        /// <param name="so">The so.</param>
        /// <param name="cachedcontainers">The cachedcontainers.</param>
        /// <returns>Datatable of ProcessInstanceXMLAudits</returns>
        private DataTable ListProcessInstanceXMLAudit(ServiceObject so, string user, string cachedcontainers)
        {
            DataTable retTable = new DataTable(so.Name);

            // Get the instance of the service configuration
            ServiceConfiguration config = this.Service.ServiceConfiguration;

            // Create a dictionary to serve as a keypair to the SmartObject Property
            Dictionary<string, string> reportParams = new Dictionary<string, string>();

            // Loop through the Properties of the ServiceObject to build the ReportParams Dictionary
            foreach (SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property prop in so.Properties)
            {
                if (prop.Value != null && prop.Value.ToString() != String.Empty)
                {
                    reportParams.Add(prop.Name, prop.Value.ToString());
                }
            }

            // Check for execution via SQL HostName
            if (this._useSqlExecution == true)
            {
                // The parameterless constructor is enough here because only the query text is
                // built.
                ProcessInstanceXMLAuditCollection piXAC = new ProcessInstanceXMLAuditCollection();
                this.sqlReturnString = piXAC.GetProcessInstanceXMLAuditSQL(user, reportParams, "", this.SqlQueryExecute, cachedcontainers);
                return null;
            }

            // Create an instance of the Method
            ProcessInstanceXMLAuditCollection processInstanceXMLAuditCollection =
            new ProcessInstanceXMLAuditCollection(config["Workflow LogDB Connection String"].ToString(),
                config["Workflow DB Connection String"].ToString());

            // Both the log and workflow database connection strings are required for this query.
            ProcessInstanceXMLAuditCollection piXA = processInstanceXMLAuditCollection.GetProcessInstanceXMLAudit(user, reportParams, "", cachedcontainers);


            // Get the property collection in a strongly typed form
            DataTableProperties props = GetDataTableReturnProps("ListProcessInstanceXMLAudit");

            // Create the return columns
            foreach (DataTableProperty prop in props)
            {
                DataColumn propCol = new DataColumn(prop.Name);
                propCol.DataType = System.Type.GetType(prop.DataType);

                retTable.Columns.Add(propCol);
            }

            // Does the collection contain something useful ?
            if (piXA != null)
            {
                foreach (ProcessInstanceXMLAudit ad in piXA)
                {
                    DataRow row = retTable.NewRow();

                    // Now loop through the collection to get the specific column vaules
                    foreach (DataTableProperty prop in props)
                    {
                        PropertyInfo pinfo = ad.GetType().GetProperty(prop.Name);

                        // Check if the Property could be extracted from the Object
                        if (pinfo != null)
                        {
                            row[prop.Name] = pinfo.GetValue(ad, null);
                        }
                    }

                    retTable.Rows.Add(row);
                }
            }

            return retTable;
        }

        /// <summary>
        /// Executes the COMPLEX SO List method and returns the results as a datatable
        /// </summary>
        /// <param name="so"></param>
        /// <param name="cachedcontainers"></param>
        /// <returns></returns>
        private DataTable ListActivityInstanceXMLAudit(ServiceObject so, string user, string cachedcontainers)
        {
            DataTable retTable = new DataTable(so.Name);

            // Get the instance of the service configuration
            ServiceConfiguration config = this.Service.ServiceConfiguration;

            // Create a dictionary to serve as a keypair to the SmartObject Property
            Dictionary<string, string> reportParams = new Dictionary<string, string>();

            // Loop through the Properties of the ServiceObject to build the ReportParams Dictionary
            foreach (SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property prop in so.Properties)
            {
                if (prop.Value != null && prop.Value.ToString() != String.Empty)
                {
                    reportParams.Add(prop.Name, prop.Value.ToString());
                }
            }

            // Check for execution via SQL HostName
            if (this._useSqlExecution == true)
            {
                ActivityInstanceXMLAuditCollection aIXAL = new ActivityInstanceXMLAuditCollection();
                this.sqlReturnString = aIXAL.GetActivityInstanceXMLAuditSQL(user, reportParams, "", this.SqlQueryExecute, cachedcontainers);
                return null;
            }

            // Create an instance of the Method
            ActivityInstanceXMLAuditCollection activityInstanceXMLAuditCollection =
            new ActivityInstanceXMLAuditCollection(config["Workflow LogDB Connection String"].ToString(),
                config["Workflow DB Connection String"].ToString());

            // Both the log and workflow database connection strings are required for this query.
            ActivityInstanceXMLAuditCollection aiXA = activityInstanceXMLAuditCollection.GetActivityInstanceXMLAudit(user, reportParams, "", cachedcontainers);


            // Get the property collection in a strongly typed form
            DataTableProperties props = GetDataTableReturnProps("ListActivityInstanceXMLAudit");

            // Create the return columns
            foreach (DataTableProperty prop in props)
            {
                DataColumn propCol = new DataColumn(prop.Name);
                propCol.DataType = System.Type.GetType(prop.DataType);

                retTable.Columns.Add(propCol);
            }

            // Does the collection contain something useful ?
            if (aiXA != null)
            {
                foreach (ActivityInstanceXMLAudit ad in aiXA)
                {
                    DataRow row = retTable.NewRow();

                    // Now loop through the collection to get the specific column vaules
                    foreach (DataTableProperty prop in props)
                    {
                        PropertyInfo pinfo = ad.GetType().GetProperty(prop.Name);

                        // Check if the Property could be extracted from the Object
                        if (pinfo != null)
                        {
                            row[prop.Name] = pinfo.GetValue(ad, null);
                        }
                    }

                    retTable.Rows.Add(row);
                }
            }

            return retTable;
        }

        /// <summary>
        /// Executes the COMPLEX SO List method and returns the results as a datatable
        /// </summary>
        /// <param name="so"></param>
        /// <param name="cachedcontainers"></param>
        /// <returns></returns>
        private DataTable ListProcessStatistics(ServiceObject so, string user, string cachedcontainers)
        {
            DataTable retTable = new DataTable(so.Name);

            // Get the instance of the service configuration
            ServiceConfiguration config = this.Service.ServiceConfiguration;

            // Create a dictionary to serve as a keypair to the SmartObject Property
            Dictionary<string, string> reportParams = new Dictionary<string, string>();

            // Loop through the Properties of the ServiceObject to build the ReportParams Dictionary
            foreach (SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property prop in so.Properties)
            {
                if (prop.Value != null && prop.Value.ToString() != String.Empty)
                {
                    reportParams.Add(prop.Name, prop.Value.ToString());
                }
            }

            // By default, this will be set to true because of backwards compatibility reasons so
            // that records that are deleted will still be displayed.
            if (!reportParams.ContainsKey("IncludeDeletedStatus"))
            {
                // A caller-supplied IncludeDeletedStatus is kept. Only a missing or empty one
                // defaults to "True", so deleted records stay in the result.
                reportParams.Add("IncludeDeletedStatus", "True");
            }

            // Check for execution via SQL HostName
            if (this._useSqlExecution == true)
            {
                // Empty connection strings are enough because only the SQL text is produced.
                ProcessStatistics processStatistics = new ProcessStatistics("", "");
                this.sqlReturnString = processStatistics.GetProcessStatisticsSQL(user, reportParams, "", this.SqlQueryExecute, cachedcontainers);
                return null;
            }

            // Create an instance of the Method
            ProcessStatistics processStatistics1 = new ProcessStatistics(config["Workflow LogDB Connection String"].ToString(), config["Workflow DB Connection String"].ToString());

            // The result is enumerated as ProcessStatistic items, one row each.
            ProcessStatistics procStats = processStatistics1.GetProcessStatistics(user, reportParams, cachedcontainers);

            // Get the property collection in a strongly typed form
            DataTableProperties props = GetDataTableReturnProps("ListProcessStatistics");

            // Create the return columns
            foreach (DataTableProperty prop in props)
            {
                DataColumn propCol = new DataColumn(prop.Name);
                propCol.DataType = System.Type.GetType(prop.DataType);

                retTable.Columns.Add(propCol);
            }

            // Does the collection contain something useful ?
            if (procStats != null)
            {
                foreach (ProcessStatistic ei in procStats)
                {
                    DataRow row = retTable.NewRow();

                    // Now loop through the collection to get the specific column vaules
                    foreach (DataTableProperty prop in props)
                    {
                        PropertyInfo pinfo = ei.GetType().GetProperty(prop.Name);

                        // Check if the Property could be extracted from the Object
                        if (pinfo != null)
                        {
                            row[prop.Name] = pinfo.GetValue(ei, null);
                        }
                    }

                    retTable.Rows.Add(row);
                }
            }

            return retTable;
        }

        #endregion
    }
}
