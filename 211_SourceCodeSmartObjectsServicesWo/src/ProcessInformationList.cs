/*
 * Reports per-process duration, instance count, folder and full name from the embedded
 * ProcessInformation.xml report. It either runs the query against the workflow log database or
 * returns its text for a SqlExecute caller. Full names, statuses and event types arrive as
 * comma-separated strings and become one-column tables sent as table-valued parameters, while
 * procs and valueType are bound as text. Both methods fill a token table for
 * HelperFunctions.GetReportQuery. The SQL method adds a [NOT EQUAL] row and a {0} catalog prefix;
 * the direct method strips [Where Clause] and {0}, then maps rows into a new list.
 */
namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Data.SqlClient;
	using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
	using SourceCode.SmartObjects.Services.ServiceSDK;
	using System.Data;
	using SourceCode.Data;
	using SourceCode.Data.DacClient;
	using SourceCode.Xml;
	using System.Xml;

	/// <summary>
	/// One report row as plain field-backed properties; Duration and Instances hold the rounded
	/// integers of the query's values.
	/// </summary>
	public class ProcessInformation
	{
		string _processName;
		int _duration;
		int _instances;
		string _folder;
		string _fullName;

		public string FullName
		{
			get{ return _fullName;}
			set{ _fullName = value;}
		}

		public string Folder
		{
			get{ return _folder;}
			set{ _folder = value;}
		}

		public int Duration
		{
			get{ return _duration;}
			set{ _duration = value;}
		}

		public int Instances
		{
			get{ return _instances;}
			set{ _instances = value;}
		}

		public string ProcessName
		{
			get{ return _processName;}
			set{ _processName = value;}
		}
	}

	public class ProcessInformationList : IEnumerable
	{
		private SourceCode.Data.DacSettings _workflowLogDacSettings;
		/// <summary>
		/// Stored and copied into returned lists; the query in this class runs only through the log
		/// settings.
		/// </summary>
		private SourceCode.Data.DacSettings _workflowDacSettings;

		public ProcessInformationList(string workflowLogConnectionString, string workflowConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString))
		{}
		
		public ProcessInformationList(SourceCode.Data.DacSettings workflowLogDacSettings, SourceCode.Data.DacSettings workflowDacSettings)
		{
			_workflowLogDacSettings = workflowLogDacSettings;
			_workflowDacSettings = workflowDacSettings;
		}

		private List<ProcessInformation> _list = new List<ProcessInformation>();

		public void Add(ProcessInformation item)
		{
			_list.Add(item);
		}
		public void Remove(ProcessInformation item)
		{
			_list.Remove(item);
		}

		/// <summary>
		/// Gets the process information list.
		/// </summary>
		public ProcessInformationList GetProcessInformation(string user, System.Collections.Generic.Dictionary<string, string> filter, int procs, string fullName, string eventType, DateTime fromDate, DateTime toDate, int valueType, string status, string containers)
		{
			
			// Results go into a new list, so the list this is called on is left unfilled.
			ProcessInformationList procInformationList = new ProcessInformationList(_workflowLogDacSettings, _workflowDacSettings);

			
			// Read definition file.
			System.Xml.XmlDocument doc = GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessInformation.xml").CreateXmlDocument(false);

			// Five token/replacement pairs for GetReportQuery; this table has no [NOT EQUAL] row,
			// which GetProcessInformationSQL adds as a sixth.
			string[,] customparam = new string[5,2];
			
			customparam[0,0] = "[Procs]";
			customparam[0,1] = "@InputPropProcs";

			// For List of Process names.			
			DataTable procNameTable = new DataTable("ServerLog_ProcSetType");
			procNameTable.Columns.Add("FullName", typeof(string));

			// Each comma-separated name becomes a row with its spaces kept; unlike
			// ProcessGraphList, a null fullName is bound to @FullName as is.
			if(!string.IsNullOrEmpty(fullName))
			{
				foreach(string procName in fullName.Split(','))
				{
					DataRow row = procNameTable.NewRow();
					row["FullName"] = procName;
					procNameTable.Rows.Add(row);
				}
			}
						
			customparam[1,0] = "[FullName]";
			customparam[1,1] = "@InputSplittedFullName";

			customparam[2,0] = "[EventType]";
			customparam[2,1] = "@InputEventType";

			// For list of Status.
			DataTable statusTable = new DataTable("ServerLog_ProcInstStatusType");
			statusTable.Columns.Add("Status", typeof(int));
			
			if(!string.IsNullOrEmpty(status))
			{
				// Only entries that parse as int become rows: "1, 2,x" gives 1 and 2, since
				// TryParse accepts surrounding spaces and drops "x". A null or empty status leaves
				// the table empty.
				foreach(string s in status.Split(','))
				{
					int result;
					if(int.TryParse (s, out result))
					{						
						DataRow row = statusTable.NewRow();
						// Parses the same text a second time; result already holds this value.
						row["Status"] = int.Parse(s);
						statusTable.Rows.Add(row);
					}
				}
			}
						
			// For list of Event Types.
			DataTable eventTypeTable = new DataTable("ServerLog_EventType");
			eventTypeTable.Columns.Add("Type", typeof(int));
			
			if(!string.IsNullOrEmpty(eventType))
			{
				// Event types follow the status rule: "1,abc" yields a single row with 1.
				foreach(string eType in eventType.Split(','))
				{
					int result;
					if(int.TryParse (eType, out result))
					{			
						DataRow row = eventTypeTable.NewRow();
						row["Type"] = int.Parse(eType);
						eventTypeTable.Rows.Add(row);
					}
				}		
			}


			customparam[3,0] = "[Status]";
			customparam[3,1] = "@InputSplittedStatus";

			customparam[4,0] = "[ValueType]";
			customparam[4,1] = "@InputValueType";



			// Initialize data set.
			DataTable dt = new DataTable("result");
		
			// Init command.
			SourceCode.Data.DacClient.DacCommand cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(doc, customparam, filter).Replace("[Where Clause]", ""), System.Data.CommandType.Text);

			// Add Query params.
			HelperFunctions.AddCommandParameters(ref cmd, doc, filter);

			cmd.Parameters.AddWithValue("@FromDate", fromDate);
			
			cmd.Parameters.AddWithValue("@ToDate", toDate);

			cmd.Parameters.AddWithValue("@FullName", fullName);

			cmd.Parameters.AddWithValue("@User", user);

			cmd.Parameters.AddWithValue("@Containers", containers);

			// procs and valueType are sent as text, e.g. valueType 2 as "2".
			cmd.Parameters.AddWithValue("@InputPropProcs", procs.ToString());
					
			// The three tables go as array values of [ServerLog] table types; a table with no rows
			// is still sent, just empty.
			cmd.Parameters.AddWithValue("@InputSplittedFullName", DbArrayValue.FromTable("[ServerLog].[ProcSetType]", procNameTable));
			
			cmd.Parameters.AddWithValue("@InputEventType", DbArrayValue.FromTable("[ServerLog].[EventType]", eventTypeTable));
			
			cmd.Parameters.AddWithValue("@InputSplittedStatus", DbArrayValue.FromTable("[ServerLog].[ProcInstStatusType]", statusTable));
			
			cmd.Parameters.AddWithValue("@InputValueType", valueType.ToString());
			
			// Clears the {0} prefix slot, so the query runs against the connection's default
			// catalog.
			cmd.CommandText = cmd.CommandText.Replace("{0}", "");
			
			using(cmd)
			{
				// Execute query.
				dt = cmd.ExecuteDataTable();
			}

			if(dt.Rows.Count > 0)
			{
				foreach(DataRow dr in dt.Rows)
				{
					ProcessInformation procInformation = new ProcessInformation();
					procInformation.ProcessName = dr["ProcessName"].ToString();
					// Decimal text is rounded half to even, so "3.5" gives 4 and "2.5" gives 2. A
					// DBNull value gives "" and throws FormatException; with no catch in this
					// method, the exception reaches the caller unchanged.
					procInformation.Duration = Convert.ToInt32(Convert.ToDecimal(dr["Duration"].ToString()));
					procInformation.Instances = Convert.ToInt32(Convert.ToDecimal(dr["Instances"].ToString()));			
					procInformation.FullName = dr["FullName"].ToString();
					procInformation.Folder = dr["Folder"].ToString();
					procInformationList.Add(procInformation);
				}
			}
			
			return procInformationList;
		}

		/// <summary>
		/// Gets the process information in a SQL Query.
		/// </summary>
		public string GetProcessInformationSQL(string user, System.Collections.Generic.Dictionary<string, string> filter, int procs, string fullName, string eventType, DateTime fromDate, DateTime toDate, int valueType, string status, string filterString, SqlExecute se, string containers)
		{
			ProcessInformationList procInformationList = new ProcessInformationList(string.Empty, string.Empty);

			// Read definition file.
			System.Xml.XmlDocument doc = GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessInformation.xml").CreateXmlDocument(false);

			// Six pairs: the five used by GetProcessInformation plus [NOT EQUAL] paired with <>.
			string[,] customparam = new string[6,2];
			
			customparam[0,0] = "[Procs]";
			customparam[0,1] = "@InputPropProcs";

			// For List of Process names.			
			DataTable procNameTable = new DataTable("ServerLog_ProcSetType");
			procNameTable.Columns.Add("FullName", typeof(string));

			if(!string.IsNullOrEmpty(fullName))
			{
				foreach(string procName in fullName.Split(','))
				{
					DataRow row = procNameTable.NewRow();
					row["FullName"] = procName;
					procNameTable.Rows.Add(row);
				}
			}
						
			customparam[1,0] = "[FullName]";
			customparam[1,1] = "@InputSplittedFullName";

			customparam[2,0] = "[EventType]";
			customparam[2,1] = "@InputEventType";

			// For list of Status.
			DataTable statusTable = new DataTable("ServerLog_ProcInstStatusType");
			statusTable.Columns.Add("Status", typeof(int));
			
			if(!string.IsNullOrEmpty(status))
			{
				foreach(string s in status.Split(','))
				{
					int result;
					if(int.TryParse (s, out result))
					{						
						DataRow row = statusTable.NewRow();
						row["Status"] = int.Parse(s);
						statusTable.Rows.Add(row);
					}
				}
			}
						
			// For list of Event Types.
			DataTable eventTypeTable = new DataTable("ServerLog_EventType");
			eventTypeTable.Columns.Add("Type", typeof(int));
			
			if(!string.IsNullOrEmpty(eventType))
			{
				foreach(string eType in eventType.Split(','))
				{
					int result;
					if(int.TryParse (eType, out result))
					{			
						DataRow row = eventTypeTable.NewRow();
						row["Type"] = int.Parse(eType);
						eventTypeTable.Rows.Add(row);
					}
				}		
			}


			customparam[3,0] = "[Status]";
			customparam[3,1] = "@InputSplittedStatus";

			customparam[4,0] = "[ValueType]";
			customparam[4,1] = "@InputValueType";


			customparam[5,0] = "[NOT EQUAL]";
			customparam[5,1] = "<>";

			string sqlQuery = string.Empty;
			// A non-empty filterString selects the four-argument GetReportQuery overload;
			// otherwise the three-argument one is used.
			if(!string.IsNullOrEmpty(filterString))
			{
				sqlQuery = HelperFunctions.GetReportQuery(doc, customparam, filter, filterString);
			}
			else
			{
				sqlQuery = HelperFunctions.GetReportQuery(doc, customparam, filter);
			}

			string sqlWorkflowPrefixServer = string.Empty;

			se.Parameters.Add(new SqlParameter("@FromDate", fromDate));
			se.Parameters.Add(new SqlParameter("@ToDate", toDate));
			se.Parameters.Add(new SqlParameter("@FullName", fullName));
			// A null user is sent as DBNull.Value, so the query receives SQL NULL instead of a
			// parameter with no value.
			se.Parameters.Add(new SqlParameter("@User", (object)user ?? DBNull.Value));
			se.Parameters.Add(new SqlParameter("@Containers", containers));
			se.Parameters.Add(new SqlParameter("@InputPropProcs", procs.ToString()));
			// Each table goes as a Structured parameter whose TypeName is a [SmartBroker] table
			// type, where GetProcessInformation uses the [ServerLog] types of the same names.
			se.Parameters.Add(new SqlParameter("@InputSplittedFullName", procNameTable){SqlDbType = System.Data.SqlDbType.Structured, TypeName = "[SmartBroker].[ProcSetType]"});
			se.Parameters.Add(new SqlParameter("@InputEventType", eventTypeTable){SqlDbType = System.Data.SqlDbType.Structured, TypeName = "[SmartBroker].[EventType]"});
			se.Parameters.Add(new SqlParameter("@InputSplittedStatus", statusTable){SqlDbType = System.Data.SqlDbType.Structured, TypeName = "[SmartBroker].[ProcInstStatusType]"});
			se.Parameters.Add(new SqlParameter("@InputValueType", valueType.ToString()));

			// The prefix is [server].[catalog].[dbo]. for a different server; otherwise argument 0
			// is skipped and it is [catalog].[dbo]. only.
			if(se.DifferentSQLServer)
			{
				sqlWorkflowPrefixServer = string.Format("[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
			}
			else
			{
				sqlWorkflowPrefixServer = string.Format("[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
			}
				
			// Every {0} in the report text receives the prefix, qualifying the tables it marks.
			sqlQuery = string.Format(sqlQuery, sqlWorkflowPrefixServer);

			// Filter parameters are appended to se after the fixed ones; the caller runs the
			// returned text with that se.
			HelperFunctions.AddSqlQueryParameters(ref se, doc, filter);		
			doc.RemoveAll();
			doc = null;				
			return sqlQuery;
		}
		/// <summary>
		/// Yields only items added to this instance; lists returned by the Get methods are separate
		/// objects.
		/// </summary>
		public IEnumerator GetEnumerator() 
		{
			return _list.GetEnumerator();
		}
	}	
}
