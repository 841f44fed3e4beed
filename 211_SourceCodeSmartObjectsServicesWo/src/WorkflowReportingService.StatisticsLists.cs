/*
 * Turns SmartObject list calls for workflow statistics and instance reports into ADO.NET
 * DataTables. Each method first reads the method parameters of the first method on the
 * ServiceObject into typed locals, then collects every property with a non-empty value into a
 * name-to-value dictionary. The _useSqlExecution field chooses the path. When it is set, a helper
 * object is built with empty connection strings, the string its ...SQL method returns is stored in
 * the sqlReturnString field, and the method returns null. Otherwise the helper is given the two
 * workflow connection strings from the service configuration and its result list is copied into a
 * table by reflection over the configured return properties.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
	public sealed partial class WorkflowReportingService : ServiceSDK.ServiceAssemblyBase, IHostableType
	{
    /// <summary>
    /// Builds the process statistics graph table from ProcName, ProcFolder, the date range, Period,
    /// ValueType and a month window given by FromMonth, FromYear and TotalMonths. Unlike the
    /// activity and user methods below, it adds no IncludeDeletedStatus default to the property
    /// dictionary.
    /// </summary>
    private DataTable ListProcessStatisticsGraph(ServiceObject so, string user, string cachedcontainers)
		{
      // These defaults are what the helper receives for any parameter that is absent or null. The
      // dates stay at DateTime.MinValue, which is what new DateTime() yields.
      string ProcName = "";
      string ProcFolder = "";
      DateTime FromDate = new DateTime();
      DateTime ToDate = new DateTime();
      string Period = "";
      string ValueType = "";
      int FromMonth = 0;
      int FromYear = 0;
      int TotalMonths = 0;

			// Each parameter is checked against every known name, so unknown names are ignored. If
			// a name appears twice, the later value wins. Only the first method's parameters are
			// read, so so.Methods must have at least one entry.
			foreach (MethodParameter param in so.Methods[0].MethodParameters)
			{
        if (param.Name == "ProcName" && param.Value != null)
          ProcName = param.Value.ToString();
        if (param.Name == "ProcFolder" && param.Value != null)
          ProcFolder = param.Value.ToString();
        // DateTime.Parse throws FormatException on an empty or unparsable string, so a date
        // parameter that is present must hold a valid date.
        if (param.Name == "FromDate" && param.Value != null)
          FromDate = DateTime.Parse(param.Value.ToString());
        if (param.Name == "ToDate" && param.Value != null)
          ToDate = DateTime.Parse(param.Value.ToString());
        if (param.Name == "Period" && param.Value != null)
          Period = param.Value.ToString();
        if (param.Name == "ValueType" && param.Value != null)
          ValueType = param.Value.ToString();
        // The empty-string guard turns "" into 0, while "3" becomes 3. Text that is not an integer
        // still makes int.Parse throw.
        if (param.Name == "FromMonth" && param.Value != null)
          FromMonth = (param.Value.ToString() != string.Empty) ? int.Parse(param.Value.ToString()) : 0;
        if (param.Name == "FromYear" && param.Value != null)
          FromYear = (param.Value.ToString() != string.Empty) ? int.Parse(param.Value.ToString()) : 0;
        if (param.Name == "TotalMonths" && param.Value != null)
          TotalMonths = (param.Value.ToString() != string.Empty) ? int.Parse(param.Value.ToString()) : 0;

			}
			// The table takes the ServiceObject's name. It is only filled and returned on the
			// non-SQL path.
			DataTable ret = new DataTable(so.Name);
			ServiceSDK.Objects.ServiceConfiguration config = Service.ServiceConfiguration;
      // The dictionary holds only properties with a non-empty string form, so a blank property is
      // the same as a missing one to the helper. Add throws if two properties share a name.
      Dictionary<string, string> dicProps = new Dictionary<string, string>();

      foreach (ServiceSDK.Objects.Property aprop in so.Properties)
      {
        if (aprop.Value != null && aprop.Value.ToString() != string.Empty)
          dicProps.Add(aprop.Name, aprop.Value.ToString());
      }

      // In SQL mode the query work goes through this.SqlQueryExecute, which is passed to the
      // helper. The result reaches the caller only through sqlReturnString, because the method
      // then falls through to return null.
      if (_useSqlExecution)
      {
        ProcessStatisticsGraph procstat = new ProcessStatisticsGraph("", "");
        sqlReturnString = procstat.GetProcessStatsGraphsSQL(user, dicProps, ProcName, ProcFolder, Period, ValueType, FromDate, ToDate, FromMonth, FromYear, TotalMonths, "", this.SqlQueryExecute, cachedcontainers);
      }
      else
      {
        // get the instances from the server
        ProcessStatisticsGraph procstat = new ProcessStatisticsGraph(config["Workflow LogDB Connection String"].ToString(),
                                                                     config["Workflow DB Connection String"].ToString()); 
  			// The two connection strings come from configuration keys. The helper receives the
  			// calling user, the property filters and the cached containers string together with
  			// the parsed parameters.
  			List<ProcessStatisticGraph> procslist = procstat.GetProcessStatsGraphs(user, dicProps, ProcName, ProcFolder, Period, ValueType, FromDate, ToDate, FromMonth, FromYear, TotalMonths, cachedcontainers);
        // Create a datatable from the instance list
			  DataTableProperties dtps = GetDataTableReturnProps("ListProcessStatisticGraph");
			  // One column is added per configured return property. DataType must be a type name
			  // that Type.GetType can resolve, such as "System.String".
			  foreach (DataTableProperty tableProp in dtps)
			  {
  			  	DataColumn dColumn = new DataColumn(tableProp.Name);
		  		  dColumn.DataType = System.Type.GetType(tableProp.DataType);
			  	  ret.Columns.Add(dColumn);
			  }
      
        // A null list still yields a table with all columns and no rows.
        if (procslist != null)
        {
          foreach (ProcessStatisticGraph proc in procslist)
          {
            DataRow aRow = ret.NewRow();
            foreach (DataTableProperty tableProp in dtps)
            {
              // Columns are matched to list items by exact public property name. A column with no
              // matching property is left at its default value in that row.
              System.Reflection.PropertyInfo pInfo = proc.GetType().GetProperty(tableProp.Name);
              if (pInfo != null)
                aRow[tableProp.Name] = pInfo.GetValue(proc, null);
            }
            ret.Rows.Add(aRow);
          }
        }

        return ret;
      }
      // Reached only on the SQL path.
      return null;
		}
    
		/// <summary>
		/// Builds the activity statistics table. It takes no method parameters, so all filtering
		/// comes from the property dictionary, which is passed to the helper as a whole.
		/// </summary>
		private DataTable ListActivityStatistics(ServiceObject so, string user, string cachedcontainers)
		{
			DataTable ret = new DataTable(so.Name);
			ServiceSDK.Objects.ServiceConfiguration config = Service.ServiceConfiguration;
      Dictionary<string, string> dicProps = new Dictionary<string, string>();

      foreach (ServiceSDK.Objects.Property aprop in so.Properties)
      {
        if (aprop.Value != null && aprop.Value.ToString() != string.Empty)
          dicProps.Add(aprop.Name, aprop.Value.ToString());
      }
      // IncludeDeletedStatus defaults to "True" unless the caller set a non-empty value. The
      // ContainsKey check is needed because Add would throw on a key that is already present.
      if (!dicProps.ContainsKey("IncludeDeletedStatus"))
        dicProps.Add("IncludeDeletedStatus", "True");

      // SQL mode works as in ListProcessStatisticsGraph: the helper's query string is stored in
      // sqlReturnString and null is returned.
      if (_useSqlExecution)
      {
        ActivityStatistics procstat = new ActivityStatistics("", "");
        sqlReturnString = procstat.GetActivityStatisticsSQL(user, dicProps, "", this.SqlQueryExecute, cachedcontainers);
      }
      else
      {
        // get the instances from the server
        ActivityStatistics procstat = new ActivityStatistics(config["Workflow LogDB Connection String"].ToString(),
                                                             config["Workflow DB Connection String"].ToString());
        List<ActivityStatistic> procslist = procstat.GetActivityStatistics(user, dicProps, cachedcontainers);
        // Create a datatable from the instance list
			  DataTableProperties dtps = GetDataTableReturnProps("ListActivityStatistics");
			  // The columns come from the "ListActivityStatistics" return properties. Each row is
			  // filled by copying the item property whose name matches the column.
			  foreach (DataTableProperty tableProp in dtps)
			  {
  			  	DataColumn dColumn = new DataColumn(tableProp.Name);
		  		  dColumn.DataType = System.Type.GetType(tableProp.DataType);
			  	  ret.Columns.Add(dColumn);
			  }
      
        // A null result gives an empty table that still has its columns.
        if (procslist != null)
        {
          foreach (ActivityStatistic proc in procslist)
          {
            DataRow aRow = ret.NewRow();
            foreach (DataTableProperty tableProp in dtps)
            {
              System.Reflection.PropertyInfo pInfo = proc.GetType().GetProperty(tableProp.Name);
              if (pInfo != null)
                aRow[tableProp.Name] = pInfo.GetValue(proc, null);
            }
            ret.Rows.Add(aRow);
          }
        }

        // The populated table is returned only when SQL execution is off.
        return ret;
      }
      return null;
		}

    //ListActivityStatisticsGraph
    private DataTable ListActivityStatisticsGraph(ServiceObject so, string user, string cachedcontainers)
    {
      // Builds the activity statistics graph table for one process, identified by the full name in
      // ProcessFullName. Any Version value is carried as a string.
      string ProcessFullName = "";
      string ValueType = "";
      DateTime FromDate = new DateTime();
      DateTime ToDate = new DateTime();
      string ActivityStatus = "";
      string EventType = "";
      // version starts as an empty string rather than null, so the helper always receives a
      // string.
      string version = string.Empty;

      foreach (MethodParameter param in so.Methods[0].MethodParameters)
      {
        if (param.Name == "ProcessFullName" && param.Value != null)
          ProcessFullName = param.Value.ToString();
        if (param.Name == "ValueType" && param.Value != null)
          ValueType = param.Value.ToString();
        // Convert.ToDateTime on a non-null string also throws FormatException when the text is not
        // a date, so an empty FromDate or ToDate fails here.
        if (param.Name == "FromDate" && param.Value != null)
          FromDate = Convert.ToDateTime(param.Value.ToString());
        if (param.Name == "ToDate" && param.Value != null)
          ToDate = Convert.ToDateTime(param.Value.ToString());
        if (param.Name == "ActivityStatus" && param.Value != null)
          ActivityStatus = param.Value.ToString();
        if (param.Name == "EventType" && param.Value != null)
          EventType = param.Value.ToString();
        // The parameter is named "Version" but is held in the lowercase local version, which is
        // passed between ValueType and FromDate.
        if (param.Name == "Version" && param.Value != null)
          version = param.Value.ToString();
      }
      DataTable ret = new DataTable(so.Name);
      ServiceSDK.Objects.ServiceConfiguration config = Service.ServiceConfiguration;
      Dictionary<string, string> dicProps = new Dictionary<string, string>();

      foreach (ServiceSDK.Objects.Property aprop in so.Properties)
      {
        if (aprop.Value != null && aprop.Value.ToString() != string.Empty)
          dicProps.Add(aprop.Name, aprop.Value.ToString());
      }
      // Same IncludeDeletedStatus default as the other activity and user methods.
      if (!dicProps.ContainsKey("IncludeDeletedStatus"))
        dicProps.Add("IncludeDeletedStatus", "True");

      // In SQL mode, sqlReturnString is set and null is returned.
      if (_useSqlExecution)
      {
        ActivityStatisticsGraph procstat = new ActivityStatisticsGraph("", "");
        sqlReturnString = procstat.GetActivityStatisticsGraphSQL(user, dicProps, ProcessFullName, ValueType, version, FromDate, ToDate, ActivityStatus, EventType, "", this.SqlQueryExecute, cachedcontainers);
      }
      else
      {
        // get the instances from the server
        ActivityStatisticsGraph procstat = new ActivityStatisticsGraph(config["Workflow LogDB Connection String"].ToString(),
                                                                       config["Workflow DB Connection String"].ToString());
        List<ActivityStatisticGraph> procslist = procstat.GetActivityStatisticsGraph(user, dicProps, ProcessFullName, ValueType, version,  FromDate, ToDate, ActivityStatus, EventType, cachedcontainers);
        // Create a datatable from the instance list
        DataTableProperties dtps = GetDataTableReturnProps("ListActivityStatisticsGraph", so);
        // The return properties come from the overload of GetDataTableReturnProps that also
        // receives so. The copy into rows by property name is the same as in the other methods.
        foreach (DataTableProperty tableProp in dtps)
        {
          DataColumn dColumn = new DataColumn(tableProp.Name);
          dColumn.DataType = System.Type.GetType(tableProp.DataType);
          ret.Columns.Add(dColumn);
        }

        // A null list leaves the table with its columns and no rows.
        if (procslist != null)
        {
          foreach (ActivityStatisticGraph proc in procslist)
          {
            DataRow aRow = ret.NewRow();
            foreach (DataTableProperty tableProp in dtps)
            {
              System.Reflection.PropertyInfo pInfo = proc.GetType().GetProperty(tableProp.Name);
              if (pInfo != null)
                aRow[tableProp.Name] = pInfo.GetValue(proc, null);
            }
            ret.Rows.Add(aRow);
          }
        }

        return ret;
      }
      return null;
    }
    
		/// <summary>
		/// Builds the user performance table. As with ListActivityStatistics, only properties drive
		/// the filter and IncludeDeletedStatus defaults to "True".
		/// </summary>
		private DataTable ListUserPerformance(ServiceObject so, string user, string cachedcontainers)
		{
			DataTable ret = new DataTable(so.Name);
			ServiceSDK.Objects.ServiceConfiguration config = Service.ServiceConfiguration;
      Dictionary<string, string> dicProps = new Dictionary<string, string>();

      foreach (ServiceSDK.Objects.Property aprop in so.Properties)
      {
        if (aprop.Value != null && aprop.Value.ToString() != string.Empty)
          dicProps.Add(aprop.Name, aprop.Value.ToString());
      }
      // Adding the default after the loop keeps a caller-supplied value. With no
      // IncludeDeletedStatus property, the dictionary gains the entry "IncludeDeletedStatus" with
      // the value "True".
      if (!dicProps.ContainsKey("IncludeDeletedStatus"))
        dicProps.Add("IncludeDeletedStatus", "True");

      // In SQL mode the query string goes to sqlReturnString, and the method returns null after
      // this block.
      if (_useSqlExecution)
      {
        UsersPerformance procstat = new UsersPerformance("", "");
        sqlReturnString = procstat.GetUsersPerformanceSQL(user, dicProps, "", this.SqlQueryExecute, cachedcontainers);
      }
      else
      {
        // get the instances from the server
        UsersPerformance procstat = new UsersPerformance(config["Workflow LogDB Connection String"].ToString(),
                                                         config["Workflow DB Connection String"].ToString());
        List<UserPerformance> procslist = procstat.GetUsersPerformance(user, dicProps, cachedcontainers);
        // Create a datatable from the instance list
			  DataTableProperties dtps = GetDataTableReturnProps("ListUserPerformance");
			  // Columns follow the "ListUserPerformance" return properties in their configured
			  // order.
			  foreach (DataTableProperty tableProp in dtps)
			  {
  			  	DataColumn dColumn = new DataColumn(tableProp.Name);
		  		  dColumn.DataType = System.Type.GetType(tableProp.DataType);
			  	  ret.Columns.Add(dColumn);
			  }
      
        // Each UserPerformance item becomes one row. Its values are read by reflection per column
        // name.
        if (procslist != null)
        {
          foreach (UserPerformance proc in procslist)
          {
            DataRow aRow = ret.NewRow();
            foreach (DataTableProperty tableProp in dtps)
            {
              System.Reflection.PropertyInfo pInfo = proc.GetType().GetProperty(tableProp.Name);
              if (pInfo != null)
                aRow[tableProp.Name] = pInfo.GetValue(proc, null);
            }
            ret.Rows.Add(aRow);
          }
        }

        return ret;
      }
      return null;
		}

    //ListUserPerformanceGraph
    private DataTable ListUserPerformanceGraph(ServiceObject so, string user, string cachedcontainers)
    {
      // Builds the user performance graph table for a process, folder and activity over a date
      // range. Unlike the other graph methods, ValueType is parsed as an integer here.
      string ProcName = "";
      string ProcFolder = "";
      DateTime FromDate = new DateTime();
      DateTime ToDate = new DateTime();
      // ValueType is an int here, where the statistics graph methods keep it as a string.
      int ValueType = 0;
      string ActName = "";

      foreach (MethodParameter param in so.Methods[0].MethodParameters)
      {
        if (param.Name == "ProcName" && param.Value != null)
          ProcName = param.Value.ToString();
        if (param.Name == "ProcFolder" && param.Value != null)
          ProcFolder = param.Value.ToString();
        if (param.Name == "ActName" && param.Value != null)
          ActName = param.Value.ToString();
        // TryParse does not throw. On bad text it sets FromDate to DateTime.MinValue, the same
        // value as when the parameter is absent. For example, "abc" gives MinValue.
        if (param.Name == "FromDate" && param.Value != null)
          DateTime.TryParse(param.Value.ToString(), out FromDate);
        // ToDate uses Convert.ToDateTime instead, so a bad ToDate throws where a bad FromDate does
        // not.
        if (param.Name == "ToDate" && param.Value != null)
          ToDate = Convert.ToDateTime(param.Value.ToString());
        // int.Parse throws on an empty or non-numeric ValueType, so an empty string is not mapped
        // to 0 as Procs is elsewhere.
        if (param.Name == "ValueType" && param.Value != null)
          ValueType = int.Parse(param.Value.ToString());
      }
      DataTable ret = new DataTable(so.Name);
      ServiceSDK.Objects.ServiceConfiguration config = Service.ServiceConfiguration;
      Dictionary<string, string> dicProps = new Dictionary<string, string>();

      foreach (ServiceSDK.Objects.Property aprop in so.Properties)
      {
        if (aprop.Value != null && aprop.Value.ToString() != string.Empty)
          dicProps.Add(aprop.Name, aprop.Value.ToString());
      }
      // Same IncludeDeletedStatus default as above.
      if (!dicProps.ContainsKey("IncludeDeletedStatus"))
        dicProps.Add("IncludeDeletedStatus", "True");

      // In SQL mode the result is stored in sqlReturnString and null is returned.
      if (_useSqlExecution)
      {
        UserPerformanceGraphs procstat = new UserPerformanceGraphs("", "");
        sqlReturnString = procstat.GetUserPerformanceGraphSQL(user, dicProps, ProcName, ProcFolder, ActName, FromDate, ToDate, ValueType, "", this.SqlQueryExecute, cachedcontainers);
      }
      else
      {
        // get the instances from the server
        UserPerformanceGraphs procstat = new UserPerformanceGraphs(config["Workflow LogDB Connection String"].ToString(),
                                                                   config["Workflow DB Connection String"].ToString());
        List<UserPerformanceGraph> procslist = procstat.GetUserPerformanceGraph(user, dicProps, ProcName, ProcFolder, ActName, FromDate, ToDate, ValueType, cachedcontainers);
        // Create a datatable from the instance list
        DataTableProperties dtps = GetDataTableReturnProps("ListUserPerformanceGraph", so);
        // The columns come from the overload that also receives so.
        foreach (DataTableProperty tableProp in dtps)
        {
          DataColumn dColumn = new DataColumn(tableProp.Name);
          dColumn.DataType = System.Type.GetType(tableProp.DataType);
          ret.Columns.Add(dColumn);
        }

        if (procslist != null)
        {
          foreach (UserPerformanceGraph proc in procslist)
          {
            DataRow aRow = ret.NewRow();
            foreach (DataTableProperty tableProp in dtps)
            {
              System.Reflection.PropertyInfo pInfo = proc.GetType().GetProperty(tableProp.Name);
              if (pInfo != null)
                aRow[tableProp.Name] = pInfo.GetValue(proc, null);
            }
            ret.Rows.Add(aRow);
          }
        }

        // The populated table is returned only on the non-SQL path.
        return ret;
      }
      return null;
    }

		/// <summary>
		/// Builds the process information table from Procs, FullName, EventType, the date range, an
		/// integer ValueType and Status. No IncludeDeletedStatus default is added here.
		/// </summary>
		private DataTable ListProcessInformation(ServiceObject so, string user, string cachedcontainers)
		{
      int Procs = 0;
			string FullName = "";
			string EventType = "";
			DateTime FromDate = new DateTime();
      DateTime ToDate = new DateTime();
			int ValueType = 0;
      string Status = string.Empty;

			foreach (MethodParameter param in so.Methods[0].MethodParameters)
			{
				// IsNullOrEmpty maps "" to 0, so an empty Procs is the same as an absent one. "12"
				// becomes 12.
				if (param.Name == "Procs" && param.Value != null)
					Procs = !string.IsNullOrEmpty(param.Value.ToString()) ? int.Parse(param.Value.ToString()) : 0;
        if (param.Name == "FullName" && param.Value != null)
          FullName = param.Value.ToString();
        if (param.Name == "EventType" && param.Value != null)
          EventType = param.Value.ToString();
        if (param.Name == "FromDate" && param.Value != null)
          FromDate = Convert.ToDateTime(param.Value.ToString());
				if (param.Name == "ToDate" && param.Value != null)
					ToDate = Convert.ToDateTime(param.Value.ToString());
        // ValueType has no empty-string guard, so "" makes int.Parse throw.
        if (param.Name == "ValueType" && param.Value != null)
          ValueType = int.Parse(param.Value.ToString());
        // Status stays string.Empty when not supplied.
        if (param.Name == "Status" && param.Value != null)
          Status = param.Value.ToString();
			}
			DataTable ret = new DataTable(so.Name);
			ServiceSDK.Objects.ServiceConfiguration config = Service.ServiceConfiguration;
      Dictionary<string, string> dicProps = new Dictionary<string, string>();
			foreach (ServiceSDK.Objects.Property aprop in so.Properties)
      {
        if (aprop.Value != null && aprop.Value.ToString() != string.Empty)
          dicProps.Add(aprop.Name, aprop.Value.ToString());
      }

      // In SQL mode the helper's query string lands in sqlReturnString and the method returns
      // null.
      if (_useSqlExecution)
      {
        ProcessInformationList procinfo = new ProcessInformationList("", "");
        sqlReturnString = procinfo.GetProcessInformationSQL(user, dicProps, Procs, FullName, EventType, FromDate, ToDate, ValueType, Status, "", this.SqlQueryExecute, cachedcontainers);
      }
      else
      {
        // get the instances from the server
        ProcessInformationList procinfo = new ProcessInformationList(config["Workflow LogDB Connection String"].ToString(),
                                                                     config["Workflow DB Connection String"].ToString());
        List<ProcessInformation> procslist = procinfo.GetProcessInformation(user, dicProps, Procs, FullName, EventType, FromDate, ToDate, ValueType, Status, cachedcontainers);
        // Create a datatable from the instance list
        DataTableProperties dtps = GetDataTableReturnProps("ListProcessInformation");
        // The columns are taken from the "ListProcessInformation" return properties.
        foreach (DataTableProperty tableProp in dtps)
        {
          DataColumn dColumn = new DataColumn(tableProp.Name);
          dColumn.DataType = System.Type.GetType(tableProp.DataType);
          ret.Columns.Add(dColumn);
        }

        // Each ProcessInformation item fills one row by matching column names to its public
        // properties.
        if (procslist != null)
        {
          foreach (ProcessInformation presentproc in procslist)
          {
            DataRow aRow = ret.NewRow();
            foreach (DataTableProperty tableProp in dtps)
            {
              System.Reflection.PropertyInfo pInfo = presentproc.GetType().GetProperty(tableProp.Name);
              if (pInfo != null)
                aRow[tableProp.Name] = pInfo.GetValue(presentproc, null);
            }
            ret.Rows.Add(aRow);
          }
        }
        return ret;
      }
      return null;
		}

		/// <summary>
		/// Builds the process and activity instance table. It is filtered by Procs, FullName, the
		/// date range, ProcStatus and the StartedOnly flag.
		/// </summary>
		private DataTable ListProcessActivityInstances(ServiceObject so, string user, string cachedcontainers)
		{
      int Procs = 0;
      string FullName = "";
      DateTime FromDate = new DateTime();
      DateTime ToDate = new DateTime();
      int ProcStatus = 0;
      bool StartedOnly = false;

			foreach (MethodParameter param in so.Methods[0].MethodParameters)
			{
        if (param.Name == "Procs" && param.Value != null)
          Procs = !string.IsNullOrEmpty(param.Value.ToString()) ? int.Parse(param.Value.ToString()) : 0;
        if (param.Name == "FullName" && param.Value != null)
          FullName = param.Value.ToString();
        if (param.Name == "FromDate" && param.Value != null)
          FromDate = Convert.ToDateTime(param.Value.ToString());
        if (param.Name == "ToDate" && param.Value != null)
          ToDate = Convert.ToDateTime(param.Value.ToString());
        // ProcStatus maps an empty string to 0 in the same way as Procs.
        if (param.Name == "ProcStatus" && param.Value != null)
          ProcStatus = !string.IsNullOrEmpty(param.Value.ToString()) ? int.Parse(param.Value.ToString()) : 0;
        // bool.Parse accepts "True" or "False" in any letter case. Other text such as "1" throws,
        // while an empty string falls back to false.
        if (param.Name == "StartedOnly" && param.Value != null)
          StartedOnly = !string.IsNullOrEmpty(param.Value.ToString()) ? bool.Parse(param.Value.ToString()) : false;
                
      }
			DataTable ret = new DataTable(so.Name);
			ServiceSDK.Objects.ServiceConfiguration config = Service.ServiceConfiguration;
      Dictionary<string, string> dicProps = new Dictionary<string, string>();
			foreach (ServiceSDK.Objects.Property aprop in so.Properties)
      {
        if (aprop.Value != null && aprop.Value.ToString() != string.Empty)
          dicProps.Add(aprop.Name, aprop.Value.ToString());
      }

      // In SQL mode the query string goes to sqlReturnString, and null is returned.
      if (_useSqlExecution)
      {
        ProcessActivityInstancesList procinstlist = new ProcessActivityInstancesList("", "");
        sqlReturnString = procinstlist.GetProcessActivityInstancesSQL(user, dicProps, Procs, FullName, FromDate, ToDate, ProcStatus, StartedOnly, "", this.SqlQueryExecute, cachedcontainers);
      }
      else
      {
        // get the instances from the server
        ProcessActivityInstancesList procinstlist = new ProcessActivityInstancesList(config["Workflow LogDB Connection String"].ToString(),
                                                                                     config["Workflow DB Connection String"].ToString());
        List<ProcessActivityInstances> procslist = procinstlist.GetProcessActivityInstances(user, dicProps, Procs, FullName, FromDate, ToDate, ProcStatus, StartedOnly, cachedcontainers);
        // Create a datatable from the instance list
        DataTableProperties dtps = GetDataTableReturnProps("ListProcessActivityInstances", so);
        // The columns come from the "ListProcessActivityInstances" properties, read through the
        // overload that also receives so.
        foreach (DataTableProperty tableProp in dtps)
        {
          DataColumn dColumn = new DataColumn(tableProp.Name);
          dColumn.DataType = System.Type.GetType(tableProp.DataType);
          ret.Columns.Add(dColumn);
        }

        // A null list yields a table with columns but no rows.
        if (procslist != null)
        {
          foreach (ProcessActivityInstances presentproc in procslist)
          {
            DataRow aRow = ret.NewRow();
            foreach (DataTableProperty tableProp in dtps)
            {
              System.Reflection.PropertyInfo pInfo = presentproc.GetType().GetProperty(tableProp.Name);
              if (pInfo != null)
                aRow[tableProp.Name] = pInfo.GetValue(presentproc, null);
            }
            ret.Rows.Add(aRow);
          }
        }
        return ret;
      }
      return null;
		}

		/// <summary>
		/// Same filters as ListProcessActivityInstances, plus a selected user taken from the
		/// SelectedUser property. On the non-SQL path the helper builds and returns the DataTable
		/// itself.
		/// </summary>
		private DataTable ListProcessActivityInstancesAll(ServiceObject so, string user, string cachedcontainers)
		{
      int Procs = 0;
      string FullName = "";
      DateTime FromDate = new DateTime();
      DateTime ToDate = new DateTime();
      int ProcStatus = 0;
      bool StartedOnly = false;
      // null here means no selected user is passed to the helper.
      string selectedUser = null;

      Property p = so.Properties["SelectedUser"];

      // Resolution of the selected user: a null value that is not cleared falls back to the
      // calling user, a set value that is not cleared is used as given, and a cleared property
      // leaves null. For example, with Value null and IsClear false, selectedUser becomes user.
      if (p.Value == null && !p.IsClear)
      {
        selectedUser = user;
      }
      else
      {
        if (!p.IsClear)
        {
          selectedUser = p.Value.ToString();
        }
      }
      
      // The parameters are looked up by name through the collection indexer instead of a loop, so
      // each of the six names is read exactly once.
      MethodParameters ps = so.Methods[0].MethodParameters;
      if (ps["Procs"].Value != null)
        Procs = !string.IsNullOrEmpty(ps["Procs"].Value.ToString()) ? int.Parse(ps["Procs"].Value.ToString()) : 0;
      if (ps["FullName"].Value != null)
        FullName = ps["FullName"].Value.ToString();
      if (ps["FromDate"].Value != null)
        FromDate = Convert.ToDateTime(ps["FromDate"].Value.ToString());
      if (ps["ToDate"].Value != null)
        ToDate = Convert.ToDateTime(ps["ToDate"].Value.ToString());
      if (ps["ProcStatus"].Value != null)
        ProcStatus = !string.IsNullOrEmpty(ps["ProcStatus"].Value.ToString()) ? int.Parse(ps["ProcStatus"].Value.ToString()) : 0;
      // StartedOnly is parsed with bool.Parse under the same rules as in
      // ListProcessActivityInstances.
      if (ps["StartedOnly"].Value != null)
        StartedOnly = !string.IsNullOrEmpty(ps["StartedOnly"].Value.ToString()) ? bool.Parse(ps["StartedOnly"].Value.ToString()) : false;

			ServiceSDK.Objects.ServiceConfiguration config = Service.ServiceConfiguration;
			Dictionary<string, string> dicProps = new Dictionary<string, string>();
			// SelectedUser, when it has a value, also lands in this dictionary like any other
			// non-empty property.
			foreach (ServiceSDK.Objects.Property aprop in so.Properties)
			{
				if (aprop.Value != null && aprop.Value.ToString() != string.Empty)
					dicProps.Add(aprop.Name, aprop.Value.ToString());
			}

			// In SQL mode the selected user is passed along with the other filters. The query
			// string goes to sqlReturnString and the method returns null.
			if (_useSqlExecution)
			{
				ProcessActivityInstancesAllList procinstlist = new ProcessActivityInstancesAllList("", "");
        sqlReturnString = procinstlist.GetProcessActivityInstancesSQL(user, dicProps, Procs, FullName, FromDate, ToDate, ProcStatus, StartedOnly, "", this.SqlQueryExecute, cachedcontainers, selectedUser);
			}
			else
			{
				// get the instances from the server
				ProcessActivityInstancesAllList procinstlist = new ProcessActivityInstancesAllList(config["Workflow LogDB Connection String"].ToString(),
                                                                                           config["Workflow DB Connection String"].ToString());
        // The helper returns the finished table, which also depends on the value of
        // GetViewFlowValue(). No columns are built locally here.
        return procinstlist.GetProcessActivityInstances(user, dicProps, Procs, FullName, FromDate, ToDate, ProcStatus, StartedOnly, cachedcontainers, selectedUser, GetViewFlowValue());
			}
			return null;
		}

		//ListActivityInstancesAll
		private DataTable ListActivityInstancesAll(ServiceObject so, string user, string cachedcontainers)
    {
      // Lists activity instances. It resolves the selected user the same way as
      // ListProcessActivityInstancesAll, but reads the parameters with a name-matching loop.
      int Procs = 0;
      string FullName = "";
      DateTime FromDate = new DateTime();
      DateTime ToDate = new DateTime();
      int ProcStatus = 0;
      bool StartedOnly = false;
      string selectedUser = null;

      Property p = so.Properties["SelectedUser"];

      // Same SelectedUser rule: null and not cleared means the calling user, cleared means null,
      // and otherwise the property value is used.
      if (p.Value == null && !p.IsClear)
      {
        selectedUser = user;
      }
      else
      {
        if (!p.IsClear)
        {
          selectedUser = p.Value.ToString();
        }
      }

      foreach (MethodParameter param in so.Methods[0].MethodParameters)
      {
        if (param.Name == "Procs" && param.Value != null)
          Procs = !string.IsNullOrEmpty(param.Value.ToString()) ? int.Parse(param.Value.ToString()) : 0;
        if (param.Name == "FullName" && param.Value != null)
          FullName = param.Value.ToString();
        if (param.Name == "FromDate" && param.Value != null)
          FromDate = Convert.ToDateTime(param.Value.ToString());
        if (param.Name == "ToDate" && param.Value != null)
          ToDate = Convert.ToDateTime(param.Value.ToString());
        if (param.Name == "ProcStatus" && param.Value != null)
          ProcStatus = !string.IsNullOrEmpty(param.Value.ToString()) ? int.Parse(param.Value.ToString()) : 0;
        // An empty StartedOnly stays false. Any other text must be "true" or "false" in some
        // letter case, or bool.Parse throws.
        if (param.Name == "StartedOnly" && param.Value != null)
          StartedOnly = !string.IsNullOrEmpty(param.Value.ToString()) ? bool.Parse(param.Value.ToString()) : false;
      }

      DataTable ret = new DataTable(so.Name);
      ServiceSDK.Objects.ServiceConfiguration config = Service.ServiceConfiguration;
      Dictionary<string, string> dicProps = new Dictionary<string, string>();
      foreach (ServiceSDK.Objects.Property aprop in so.Properties)
      {
        if (aprop.Value != null && aprop.Value.ToString() != string.Empty)
          dicProps.Add(aprop.Name, aprop.Value.ToString());
      }

      // In SQL mode the activity-instance query of the All helper is called with selectedUser, and
      // its string is stored in sqlReturnString.
      if (_useSqlExecution)
      {
        ProcessActivityInstancesAllList procinstlist = new ProcessActivityInstancesAllList("", "");
        sqlReturnString = procinstlist.GetActivityInstancesSQL(user, dicProps, Procs, FullName, FromDate, ToDate, ProcStatus, StartedOnly, "", this.SqlQueryExecute, cachedcontainers, selectedUser);
      }
      else
      {
        // get the instances from the server
        ProcessActivityInstancesList procinstlist = new ProcessActivityInstancesList(config["Workflow LogDB Connection String"].ToString(),
                                                                                     config["Workflow DB Connection String"].ToString());
        // The non-SQL path calls ProcessActivityInstancesList with the same filters as
        // ListProcessActivityInstances. Its rows are then built from the
        // "ListProcessActivityInstances" return properties.
        List<ProcessActivityInstances> procslist = procinstlist.GetProcessActivityInstances(user, dicProps, Procs, FullName, FromDate, ToDate, ProcStatus, StartedOnly, cachedcontainers);
        // Create a datatable from the instance list
        DataTableProperties dtps = GetDataTableReturnProps("ListProcessActivityInstances");
        foreach (DataTableProperty tableProp in dtps)
        {
          DataColumn dColumn = new DataColumn(tableProp.Name);
          dColumn.DataType = System.Type.GetType(tableProp.DataType);
          ret.Columns.Add(dColumn);
        }

        // Rows are copied by property name. A null list leaves an empty table with its columns.
        if (procslist != null)
        {
          foreach (ProcessActivityInstances presentproc in procslist)
          {
            DataRow aRow = ret.NewRow();
            foreach (DataTableProperty tableProp in dtps)
            {
              System.Reflection.PropertyInfo pInfo = presentproc.GetType().GetProperty(tableProp.Name);
              if (pInfo != null)
                aRow[tableProp.Name] = pInfo.GetValue(presentproc, null);
            }
            ret.Rows.Add(aRow);
          }
        }
        return ret;
      }
      // Reached only when SQL execution is on.
      return null;
    }
	}
}
