/*
 * Loads process definition rows from the workflow log database into ProcessDefinition objects held
 * in a CollectionBase, or builds the same report query as SQL text for a caller to run. Both paths
 * read the embedded AllProcessDefinitions.xml report and hand it, with the caller's filter
 * dictionary, to HelperFunctions to get the query text and its parameters. The direct path strips
 * the {0} placeholder and runs the query through the stored DacSettings. The SQL path fills {0}
 * with a catalog prefix and loads the parameters onto the SqlExecute object, leaving execution to
 * the caller.
 */
namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
	using System;
	using System.Collections;
	using SourceCode.Xml;
	using SourceCode.Data.DacClient;

	/// <summary>
	/// Plain data holder for one process definition row; every property is a field-backed get/set
	/// with no checks.
	/// </summary>
	public class ProcessDefinition
	{
		private string _fullName ;
		private int _procSetID ;
		private int _procID ;
		private string _priority;
		private int _expectedDuration;
		private int _logLevel;
		private string _busOwner;
		private string _techOwner;
		private int _version;
		private DateTime _changeDate;

		public DateTime ChangeDate
		{
			get{ return _changeDate;}
			set{ _changeDate = value;}
		}

		public int Version
		{
			get{ return _version;}
			set{ _version = value;}
		}

		public string TechnicalOwner
		{
			get { return _techOwner;}
			set{_techOwner = value;}
		}

		public string BusinessOwner
		{
			get { return _busOwner;}
			set{_busOwner = value;}
		}

		public int LogLevel
		{
			get { return _logLevel;}
			set{_logLevel = value;}
		}

		public int ExpectedDuration
		{
			get { return _expectedDuration;}
			set{_expectedDuration = value;}
		}

		public string Priority
		{
			get { return _priority;}
			set{_priority = value;}
		}

		public int ProcessID
		{
			get { return _procID;}
			set{_procID = value;}
		}
		
		public int ProcessSetID
		{
			get { return _procSetID;}
			set{_procSetID = value;}
		}

		public string FullName
		{
			get { return _fullName;}
			set{_fullName = value;}
		}
	}

	public class ProcessDefinitions : CollectionBase
	{
		/// <summary>
		/// Connection settings used by GetProcessDefinitions and copied into each collection it
		/// returns.
		/// </summary>
		private SourceCode.Data.DacSettings _workflowLogDacSettings;

		/// <summary>
		/// Builds the settings from a connection string through HelperFunctions.CreateDacSettings,
		/// then chains to the settings constructor.
		/// </summary>
		public ProcessDefinitions(string workflowLogConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString))
		{}
		
		public ProcessDefinitions(SourceCode.Data.DacSettings workflowLogDacSettings)
		{
			_workflowLogDacSettings = workflowLogDacSettings;
		}
		
		public void Add(ProcessDefinition item)
		{
			InnerList.Add(item);
		}
	
		public void Remove(ProcessDefinition item)
		{
			InnerList.Remove(item);
		}

		/// <summary>
		/// Casts the stored object back to ProcessDefinition; an index outside 0..Count-1 throws
		/// ArgumentOutOfRangeException from the inner list.
		/// </summary>
		public ProcessDefinition this[int i]
		{
			get {return (ProcessDefinition)InnerList[i];}
			set { InnerList[i] = value;}
		}

		/// <summary>
		/// Gets the Process definitions.
		/// </summary>
		public ProcessDefinitions GetProcessDefinitions(System.Collections.Generic.Dictionary<string, string> filter)
		{
			// Results go into a new collection that shares these settings, so the instance this is
			// called on keeps its own items.
			ProcessDefinitions procDefinitions = new ProcessDefinitions(_workflowLogDacSettings);
			try
			{
				// Read definition file.
				System.Xml.XmlDocument doc = this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.AllProcessDefinitions.xml").CreateXmlDocument(false);

				// Initialize data set.
				System.Data.DataTable dt = new System.Data.DataTable("result");

				// Init command.
				SourceCode.Data.DacClient.DacCommand cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(doc, null, filter).Replace("{0}", ""), System.Data.CommandType.Text);

				// Add Query params.
				HelperFunctions.AddCommandParameters(ref cmd, doc, filter);
				// Removes any {0} left after parameters were added; {0} is the slot the SQL
				// variant fills with a catalog prefix, so here the query runs unprefixed against
				// the connection's own database.
				cmd.CommandText = cmd.CommandText.Replace("{0}", "");

				using (cmd)
				{
					// Execute query.
					dt = cmd.ExecuteDataTable();
				}

				if(dt.Rows.Count > 0)
				{
					foreach(System.Data.DataRow dr in dt.Rows)
					{					
						ProcessDefinition procDef = new ProcessDefinition();

						// Each number is parsed from the column's text, so a DBNull value becomes
						// "" and int.Parse throws FormatException, which the catch below rewraps.
						procDef.ProcessSetID = int.Parse(dr["ProcessSetID"].ToString());
						procDef.ProcessID = int.Parse(dr["ProcessID"].ToString());
						procDef.FullName = dr["FullName"].ToString();
						procDef.Version = int.Parse(dr["Version"].ToString());
						procDef.Priority = dr["Priority"].ToString();
						procDef.ExpectedDuration = int.Parse(dr["ExpectedDuration"].ToString());
						procDef.LogLevel = int.Parse(dr["LogLevel"].ToString());
						procDef.BusinessOwner = dr["BusinessOwner"].ToString();
						procDef.TechnicalOwner = dr["TechnicalOwner"].ToString();												
						// Milliseconds of 500 or more move the value forward one second without
						// clearing them: 10:15:30.700 becomes 10:15:31.700, while 10:15:30.499 is
						// kept as is. A DBNull value here fails the cast with
						// InvalidCastException.
						DateTime d = (System.DateTime)dr["ChangeDate"];
						procDef.ChangeDate = (d.Millisecond > 499 ? d.AddSeconds(1) : d);

						procDefinitions.Add(procDef);
					}
				}
				
				return procDefinitions;
			}
			catch(Exception excep)
			{
				// Rethrows with only the original message, so the caller gets a plain Exception
				// with no inner exception and no original type.
				throw new Exception(excep.Message);
			}
		}

		/// <summary>
		/// Gets the Process definitions.
		/// </summary>
		public string GetProcessDefinitionsSQL(System.Collections.Generic.Dictionary<string, string> filter, SourceCode.SmartObjects.Services.ServiceSDK.Objects.SqlExecute se)
		{			
			try
			{
				// Read definition file.
				System.Xml.XmlDocument doc = this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.AllProcessDefinitions.xml").CreateXmlDocument(false);
				string sqlWorkflowPrefixServer = string.Empty;
				// With DifferentSQLServer set, the prefix is [server].[catalog].[dbo].; otherwise
				// the format skips argument 0 and yields only [catalog].[dbo]., e.g.
				// "[Log].[dbo].".
				if(se.DifferentSQLServer)
				{
					sqlWorkflowPrefixServer = string.Format("[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
				}
				else
				{
					sqlWorkflowPrefixServer = string.Format("[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
				}
				
				// The prefix replaces every {0} in the report query, so each table reference it
				// marks is qualified with that catalog, and with the server when one is included.
				string sqlQuery = string.Format(HelperFunctions.GetReportQuery(doc, null, filter),sqlWorkflowPrefixServer);

				// Filter parameters are only loaded onto se here; the caller must run the returned
				// text with that same se.
				HelperFunctions.AddSqlQueryParameters(ref se, doc, filter);

				return sqlQuery;
				
			}
			catch(Exception excep)
			{
				throw new Exception(excep.Message);
			}
		}

	}
	
}
