/*
 * Reports duration and instance counts per process over a date range from the embedded
 * ProcessGraph.xml report. It either runs the query against the workflow log database or returns
 * the query text for a SqlExecute caller. Both paths build a token table for
 * HelperFunctions.GetReportQuery and turn comma-separated full names into a one-column table sent
 * as a table-valued parameter. They also bind the same scalar parameters. The direct path strips
 * [Where Clause] and {0} and maps each result row to a ProcessGraph; the SQL path fills {0} with a
 * catalog prefix.
 */
namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Data.SqlClient;
	using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
	using SourceCode.SmartObjects.Services.ServiceSDK;
	using System.Xml;
	using System.Data;
	using SourceCode.Data;
	using SourceCode.Data.DacClient;
	using SourceCode.Xml;

	/// <summary>
	/// One result row holding process name, full name, duration and instance count as plain
	/// field-backed properties.
	/// </summary>
	public class ProcessGraph
	{
		string _procName;
		string _procfullName;
		int _duration;
		int _instanceCount;

		public string ProcName
		{
			get{ return _procName;}
			set{ _procName = value;}
		}

		public string ProcFullName
		{
			get{ return _procfullName;}
			set{ _procfullName = value;}
		}

		public int InstanceCount
		{
			get{ return _instanceCount;}
			set{ _instanceCount = value;}
		}
		
		public int Duration
		{
			get{ return _duration;}
			set{ _duration = value;}
		}
	}

	public class ProcessGraphList : IEnumerable
	{
		private SourceCode.Data.DacSettings _workflowLogDacSettings;
		/// <summary>
		/// Stored and copied into returned lists; the query in this class runs only through the log
		/// settings.
		/// </summary>
		private SourceCode.Data.DacSettings _workflowDacSettings;

		public ProcessGraphList(string workflowLogConnectionString, string workflowConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString))
		{}
		
		public ProcessGraphList(SourceCode.Data.DacSettings workflowLogDacSettings, SourceCode.Data.DacSettings workflowDacSettings)
		{
			_workflowLogDacSettings = workflowLogDacSettings;
			_workflowDacSettings = workflowDacSettings;
		}

		/// <summary>
		/// Backing store read by GetEnumerator; items arrive only through Add.
		/// </summary>
		private List<ProcessGraph> _list = new List<ProcessGraph>();

		public void Add(ProcessGraph item)
		{
			_list.Add(item);
		}
		public void Remove(ProcessGraph item)
		{
			_list.Remove(item);
		}

		/// <summary>
		/// Gets the process graph list.
		/// </summary>
		public ProcessGraphList GetProcessGraph(string user, System.Collections.Generic.Dictionary<string, string> filter, int procs, string fullName, DateTime fromDate, DateTime toDate, int status, int EventType, string containers)
		{
			// Results are built into a new list that shares both settings, so the instance this is
			// called on keeps its own items.
			ProcessGraphList procGraphList= new ProcessGraphList(_workflowLogDacSettings, _workflowDacSettings);
			try
			{
				// Read definition file.
				System.Xml.XmlDocument doc = GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessGraph.xml").CreateXmlDocument(false);

				// Five token/replacement pairs for GetReportQuery: column 0 holds a bracketed
				// token from the report text, and column 1 holds the parameter name or SQL
				// fragment paired with it, such as [NOT EQUAL] with <>.
				string[,] customparam = new string[5,2];
			
				customparam[0,0] = "[Procs]";
				customparam[0,1] = "@InputProcs";

				// For the list of workflows.
				System.Data.DataTable procNameTable = new System.Data.DataTable("ProcNameList");
				procNameTable.Columns.Add("FullName", typeof(string));
				
				if(!string.IsNullOrEmpty(fullName))
				{
					// Split keeps spaces and blanks: "Proc A, Proc B" gives rows "Proc A" and "
					// Proc B", and "A,,B" also adds an empty row.
					foreach(string procName in fullName.Split(','))
					{
						System.Data.DataRow row = procNameTable.NewRow();
						row["FullName"] = procName;
						procNameTable.Rows.Add(row);
					}	
				}
				else
				{
					// Turns a null name into "" so that @FullName is bound to a string.
					fullName = string.Empty;
				}

				customparam[1,0] = "[FullName]";
				// [FullName] is paired with a subquery over the table-valued parameter bound
				// below, so any name in that table can match.
				customparam[1,1] = "SELECT FullName FROM @InputFullNameTable";

				customparam[2,0] = "[Status]";
				customparam[2,1] = "@InputStatus";

				customparam[3,0] = "[EventType]";
				customparam[3,1] = "@InputEventType";

				customparam[4,0] = "[NOT EQUAL]";
				customparam[4,1] = "<>";


				// Initialize data set.
				System.Data.DataTable dt = new System.Data.DataTable("result");
				// Init command.
				SourceCode.Data.DacClient.DacCommand cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(doc, customparam, filter).Replace("[Where Clause]", ""), System.Data.CommandType.Text);

				// Add Query params.
				HelperFunctions.AddCommandParameters(ref cmd, doc, filter);

				cmd.Parameters.AddWithValue("@FromDate", fromDate);
			
				cmd.Parameters.AddWithValue("@ToDate", toDate);

				cmd.Parameters.AddWithValue("@FullName", fullName);

				cmd.Parameters.AddWithValue("@User", user);

				cmd.Parameters.AddWithValue("@Containers", containers);

				// Numeric inputs are bound as text, e.g. procs 10 is sent as "10".
				cmd.Parameters.AddWithValue("@InputProcs", procs.ToString());
			
				cmd.Parameters.AddWithValue("@InputStatus", status.ToString());

				cmd.Parameters.AddWithValue("@InputEventType", EventType.ToString());

				// The name table is sent as an array value of the [ServerLog].[ProcSetType] table
				// type; with no names it is an empty table.
				cmd.Parameters.AddWithValue("@InputFullNameTable", DbArrayValue.FromTable("[ServerLog].[ProcSetType]", procNameTable));
				
				// Clears the {0} prefix slot that GetProcessGraphSQL fills, so the query runs
				// against the connection's default catalog.
				cmd.CommandText = cmd.CommandText.Replace("{0}", "");

				using(cmd)
				{
					// Execute query.
					dt = cmd.ExecuteDataTable();
				}

				if(dt.Rows.Count > 0)
				{
					foreach(System.Data.DataRow dr in dt.Rows)
					{
						ProcessGraph procGraph = new ProcessGraph();
						procGraph.ProcName = dr["ProcName"].ToString();
						procGraph.ProcFullName = dr["ProcFullName"].ToString();
						// Values arrive as text and pass through decimal so that fractional
						// results convert: "12.5" rounds to even as 12 and "12.7" becomes 13,
						// while a DBNull value gives "" and throws FormatException.
						procGraph.Duration = Convert.ToInt32(Convert.ToDecimal(dr["Duration"].ToString()));
						procGraph.InstanceCount = Convert.ToInt32(Convert.ToDecimal(dr["InstanceCount"].ToString()));
						procGraphList.Add(procGraph);
					}
				}
				
				return procGraphList;
			}
			catch(Exception excep)
			{
				throw excep;
			}
		}

		/// <summary>
		/// Gets the process graph in a SQL Query.
		/// </summary>
		public string GetProcessGraphSQL(string user, System.Collections.Generic.Dictionary<string, string> filter, int procs, string fullName, DateTime fromDate, DateTime toDate, int status, int EventType, string filterString, SqlExecute se, string containers)
		{
			ProcessGraphList procGraphList= new ProcessGraphList(string.Empty, string.Empty);
			try
			{
				// Read definition file.
				System.Xml.XmlDocument doc = GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessGraph.xml").CreateXmlDocument(false);

				string[,] customparam = new string[5,2];
			
				customparam[0,0] = "[Procs]";
				customparam[0,1] = "@InputProcs";

				// For the list of workflows.
				System.Data.DataTable procNameTable = new System.Data.DataTable("ProcNameList");
				procNameTable.Columns.Add("FullName", typeof(string));
				
				if(!string.IsNullOrEmpty(fullName))
				{
					foreach(string procName in fullName.Split(','))
					{
						System.Data.DataRow row = procNameTable.NewRow();
						row["FullName"] = procName;
						procNameTable.Rows.Add(row);
					}	
				}
				else
				{
					fullName = string.Empty;
				}

				customparam[1,0] = "[FullName]";
				customparam[1,1] = "SELECT FullName FROM @InputFullNameTable";

				customparam[2,0] = "[Status]";
				customparam[2,1] = "@InputStatus";

				customparam[3,0] = "[NOT EQUAL]";
				customparam[3,1] = "<>";

				customparam[4,0] = "[EventType]";
				customparam[4,1] = "@InputEventType";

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
				se.Parameters.Add(new SqlParameter("@InputProcs", procs.ToString()));
				se.Parameters.Add(new SqlParameter("@InputStatus", status.ToString()));
				se.Parameters.Add(new SqlParameter("@InputEventType", EventType.ToString()));
				// Here the names go as a Structured SqlParameter typed
				// [SmartBroker].[ProcSetType], whereas GetProcessGraph uses
				// [ServerLog].[ProcSetType].
				se.Parameters.Add(new SqlParameter("@InputFullNameTable", procNameTable){SqlDbType = System.Data.SqlDbType.Structured, TypeName = "[SmartBroker].[ProcSetType]"});

				// The same prefix rule as elsewhere applies: [server].[catalog].[dbo]. for a
				// different server, and [catalog].[dbo]. otherwise.
				if(se.DifferentSQLServer)
				{
					sqlWorkflowPrefixServer = string.Format("[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
				}
				else
				{
					sqlWorkflowPrefixServer = string.Format("[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
				}
				
				sqlQuery = string.Format(sqlQuery, sqlWorkflowPrefixServer);

				// Filter parameters are appended to se after the fixed ones; the caller runs the
				// returned text with that se.
				HelperFunctions.AddSqlQueryParameters(ref se, doc, filter);		
				// Clears the loaded report document's nodes before the query text is returned.
				doc.RemoveAll();
				doc = null;				
				return sqlQuery;
			}
			catch(Exception excep)
			{
				throw excep;
			}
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
