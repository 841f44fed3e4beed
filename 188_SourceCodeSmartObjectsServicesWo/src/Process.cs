/*
 * Describes workflow process definitions and starts new instances of them on a workflow server. A
 * Process holds one definition's identity plus the client connection setup, two database settings
 * and an optional user to impersonate; GetProcess fills it by full name, and
 * Processes.GetProcessDefinitions builds one Process per row of the log database. StartProcess
 * opens a client connection, impersonates if needed, creates an instance, copies the data fields
 * and XPath-edited XML fields into it, starts it and returns a summary ProcessInstance. FullName,
 * ProcessDataFields and ProcessXMLFields must be set before StartProcess, since it enumerates both
 * field collections, and GetClientEvents needs a positive ProcessID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.Workflow.Client;
using SourceCode.Xml;
using SDK = SourceCode.SmartObjects.Services.ServiceSDK;

namespace SourceCode.SmartObjects.Services.Workflow
{
	/// <summary>
	/// Carries one process definition's identity and field lists together with the settings every
	/// query and client call in this class uses.
	/// </summary>
	public class Process
	{
		#region Members

		/// <summary>
		/// Used for field lookups, client events and the ProcessInstance that StartProcess returns.
		/// </summary>
		private DacSettings _workflowLogDacSettings;
		/// <summary>
		/// Used by GetProcess and for reading worklist item actions.
		/// </summary>
		private DacSettings _workflowDacSettings;
		private ConnectionSetup _connSetup;
		/// <summary>
		/// Null or empty means StartProcess runs as the connection's own user.
		/// </summary>
		private string _impersonateUser = "";
		private int _procSetID = 0;
		private string _fullName = "";
		private int _procID = 0;
		private string _name = "";
		private int _version = 0;
		private string _folio;
		private DataFields _dataFields;
		private int _priority = 0;
		private XMLFields _xmlFields;
		private bool _active = false;

		#endregion

		/// <summary>
		/// Turns both connection strings into DacSettings through
		/// HelperFunctions.CreateDacSettings, then delegates to the main constructor.
		/// </summary>
		public Process(ConnectionSetup connectionSetup, string workflowLogConnectionString, string workflowConnectionString, string impersonateUser)
			: this(connectionSetup, HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString), impersonateUser) { }

		/// <summary>
		/// Creates a new Process object
		/// </summary>
		/// <param name="connectionSetup">The Connection Setup object.</param>
		/// <param name="workflowDacSettings">The Workflow database settings.</param>
		/// <param name="workflowLogDacSettings">The WorkflowLog database settings.</param>
		/// <param name="impersonateUser">The user to impersonate when performing actions.  No user would mean that the current user defined in the connectionSetup is to be used.</param>
		public Process(ConnectionSetup connectionSetup, DacSettings workflowLogDacSettings, DacSettings workflowDacSettings, string impersonateUser)
		{
			// Only stores its arguments; no connection or query happens until a method is called.
			_connSetup = connectionSetup;
			_workflowLogDacSettings = workflowLogDacSettings;
			_workflowDacSettings = workflowDacSettings;
			_impersonateUser = impersonateUser;
		}

		#region Properties

		public bool Active
		{
			get { return _active; }
			set { _active = value; }
		}

		public XMLFields ProcessXMLFields
		{
			get { return _xmlFields; }
			set { _xmlFields = value; }
		}

		public int Priority
		{
			get { return _priority; }
			set { _priority = value; }
		}

		public DataFields ProcessDataFields
		{
			get { return _dataFields; }
			set { _dataFields = value; }
		}

		public String Folio
		{
			get { return _folio;}
			set { _folio = value;}
		}

		public int Version
		{
			get { return _version;}
			set { _version = value;}
		}

		public int ProcessID
		{
			get { return _procID;}
			set { _procID = value;}
		}

		public int ProcSetID
		{
			get { return _procSetID; }
			set { _procSetID = value; }
		}

		public String FullName
		{
			get { return _fullName; }
			set { _fullName = value; }
		}

		public String Name
		{
			get { return _name; }
			set { _name = value; }
		}
		#endregion

		/// <summary>
		/// Begins the process.  The ProcessFullName must be set in order to begin the process.
		/// </summary>
		/// <returns></returns>
		public ProcessInstance StartProcess()
		{
			// The summary is built with the log database settings, so a later Load on it queries
			// that database.
			ProcessInstance procInst = new ProcessInstance(_workflowLogDacSettings);
			Connection conn = new Connection();
			// Records whether impersonation actually took effect, so the finally block reverts
			// only in that case.
			bool imp = false;
			try
			{
				#region Validation
				// Both checks throw before the connection is opened; the finally block still runs.
				if (String.IsNullOrEmpty(_connSetup.ConnectionString))
				{
                    throw new Exception("workflowServer connectionstring not set.");
                }
				if(String.IsNullOrEmpty(_fullName))
				{
                    throw new Exception("ProcessFullName not set.");
				}
				#endregion
				conn.Open(_connSetup);

				#region Setup User
				// Impersonates only when a user is given and differs from the connected user's
				// FQN, ignoring case. For example, "Dom\Ann" against a connected "dom\ann" skips
				// impersonation.
				if (!(String.IsNullOrEmpty(_impersonateUser)) && !(_impersonateUser.Equals(conn.User.FQN,StringComparison.OrdinalIgnoreCase)))
				{
					imp = conn.ImpersonateUser(_impersonateUser);
				}
				#endregion;
				SourceCode.Workflow.Client.ProcessInstance wfProcInstance;
				#region Create Procress Instance
				// A positive Version starts that exact version; zero or a negative value uses the
				// overload without a version.
				if(!String.IsNullOrEmpty(_fullName))
				{
					// A positive Version starts that version of the definition; otherwise the
					// default version is started.
					if (_version > 0)
					{
						wfProcInstance = conn.CreateProcessInstance(_fullName, _version);
					}
					else
					{
						wfProcInstance = conn.CreateProcessInstance(_fullName);
					}
				}
				else
				{
					throw new Exception("Process fullname not set.");
				}
				#endregion

				#region Setup Process Params

				// Each data field is written into the new instance. Any exception from the lookup
				// or conversion is swallowed, so that field is skipped and the rest are still set.
				foreach (DataField dfield in _dataFields)
				{
					try
					{
						//This ensures that each data value is set
						if (String.IsNullOrEmpty(dfield.Value))
						{
							// The default is written back into the caller's DataField, so the
							// returned summary shows it too.
							dfield.Value = HelperFunctions.GetEmptyValue(dfield.Type);
						}
						// The target type is taken from the instance's current value. For example,
						// if that value is an Int32, the string "42" becomes the integer 42. A
						// null current value makes GetType throw, and the field is skipped.
						Type t = wfProcInstance.DataFields[dfield.WorkflowName].Value.GetType();
						wfProcInstance.DataFields[dfield.WorkflowName].Value = Convert.ChangeType(dfield.Value, t);
					}
					catch
					{
					}
				}
				// XML fields are edited only when the instance already holds non-empty XML for
				// them. Each XPath with data is applied, and the result is stored back. A parse or
				// XPath error skips the whole field.
				foreach (XMLField xfield in _xmlFields)
				{
					try
					{
						if (wfProcInstance.XmlFields[xfield.WorkflowName].Value != String.Empty)
						{
							XmlDocument xmlDoc = XmlExtensions.CreateXmlDocument(wfProcInstance.XmlFields[xfield.WorkflowName].Value, false);
							foreach (XPath xpath in xfield.XPaths)
							{
								// XPaths whose Data is the empty string leave their node
								// untouched.
								if (xpath.Data != "")
								{
									// A path that matches nothing is ignored without error.
									XmlNode node = xmlDoc.SelectSingleNode(xpath.Path);
									if (node != null)
									{
										switch (node.NodeType)
										{
											case XmlNodeType.Attribute:
												node.Value = xpath.Data;
												break;
											// For elements Data is parsed as markup, so "<b>1</b>"
											// becomes a child element rather than escaped text.
											case XmlNodeType.Element:
												node.InnerXml = xpath.Data;
												break;
											case XmlNodeType.Text:
												node.InnerText = xpath.Data;
												break;
											default:
												node.InnerText = xpath.Data;
												break;
										}

									}
								}
							}
							// The edited document goes both to the instance and to the caller's
							// XMLField, keeping the two in step.
							wfProcInstance.XmlFields[xfield.WorkflowName].Value = xmlDoc.OuterXml;
							xfield.Value = xmlDoc.OuterXml;
						}
					}
					catch
					{
					}
				}
				#endregion
				wfProcInstance.Folio = _folio;
				wfProcInstance.Priority = _priority;
				// Folio and priority must be assigned before this call so they are part of the
				// started instance.
				conn.StartProcessInstance(wfProcInstance);
				
				//Fill up return ProcessInstance
				procInst.DataFields = _dataFields;
				procInst.XMLFields = _xmlFields;
				procInst.ExpectedDuration = wfProcInstance.ExpectedDuration;
				procInst.Folio = wfProcInstance.Folio;
				procInst.FullName = _fullName;
				procInst.Name = wfProcInstance.Name;
				procInst.Priority = wfProcInstance.Priority;
				procInst.ProcessInstanceID = wfProcInstance.ID;
				procInst.StartDate = wfProcInstance.StartDate;
                
			}
			finally
			{
				// Runs on success and on any exception: first reverts impersonation if it took
				// effect, then closes the connection.
				if (imp) { conn.RevertUser(); }
				conn.Close();
			}
			return procInst;
		}

        /// <summary>
        /// This method retrieves all Client Event worklistitems for this process id.
        /// </summary>
        /// <returns></returns>
        public WorklistItems GetClientEvents()
        {
            // Each item gets the same connection setup, log settings and impersonation user as
            // this Process.
            WorklistItems wis = new WorklistItems(_connSetup, _workflowLogDacSettings, _impersonateUser);
            // Zero or negative IDs throw.
            if (_procID <= 0)
            {
                throw new Exception("ProcessID not set.");
            }

            using (DacCommand command = _workflowLogDacSettings.CreateCommand("[ServerLog].[soGetClientEvents]", CommandType.StoredProcedure))
            {
                //Get Client Event WorklistItems
                command.Parameters.AddWithValue("@ProcID", _procID);
                using (IDataReader reader = command.ExecuteReader())
                {
                    // Column ordinals are resolved once, before the row loop.
                    int nEventName = reader.GetOrdinal("EventName");
                    int nActivityName = reader.GetOrdinal("ActivityName");
                    int nActivityDisplayName = reader.GetOrdinal("ActivityDisplayName");
                    int nProcFullName = reader.GetOrdinal("ProcFullName");
                    int nActID = reader.GetOrdinal("ActID");
                    int nEventID = reader.GetOrdinal("EventID");
                    while (reader.Read())
                    {
                        WorklistItem wi = new WorklistItem(_connSetup, _workflowLogDacSettings, _impersonateUser);
                        wi.EventName = reader.GetString(nEventName);
                        wi.ActivityName = reader.GetString(nActivityName);
                        wi.ActivityDisplayName = reader.GetString(nActivityDisplayName);
                        wi.ProcessFullName = reader.GetString(nProcFullName);
                        // Process fields are looked up with this Process's Version, not a version
                        // from the row.
                        wi.ProcessDataFields = HelperFunctions.GetProcessDataFields(wi.ProcessFullName, _version, _workflowLogDacSettings);
                        wi.ProcessXMLFields = HelperFunctions.GetProcessXMLFields(wi.ProcessFullName, _version, _workflowLogDacSettings);
                        wi.ActivityDataFields = HelperFunctions.GetActivityDataFields(reader.GetInt32(nActID), _workflowLogDacSettings);
                        wi.ActivityXMLFields = HelperFunctions.GetActivityXMLFields(reader.GetInt32(nActID), _workflowLogDacSettings);
                        wi.EventID = reader.GetInt32(nEventID);
                        wi.ActivityID = reader.GetInt32(nActID);
                        // Actions come from the workflow database, keyed by this ProcessID and the
                        // row's EventID; the returned object replaces the empty one.
                        Actions actions = new Actions(_workflowDacSettings);
                        actions = actions.GetWorklistItemActions(_procID, wi.EventID);
                        wi.Actions = actions;

                        wis.Add(wi);
                    }
                }
            }

            return wis;
        }

		/// <summary>
		/// Stores the name even when it is null. If no row matches, every other property keeps its
		/// earlier value. The method returns this, so the call can be chained.
		/// </summary>
		public Process GetProcess(String processFullName)
		{
			_fullName = processFullName;
			// Only null skips the query; an empty string is still sent to the stored procedure.
			if (_fullName != null)
			{
				using(DacCommand command = _workflowDacSettings.CreateCommand("[Server].[soGetProcess]", CommandType.StoredProcedure))
				{
					command.Parameters.AddWithValue("@FullName", _fullName);

					using (IDataReader reader = command.ExecuteReader())
					{
						int nFullName = reader.GetOrdinal("FullName");
						int nName = reader.GetOrdinal("Name");
						int nProcSetId = reader.GetOrdinal("ProcSetID");
						int nProcId = reader.GetOrdinal("ProcID");
						int nVersion = reader.GetOrdinal("Ver");
						int nActive = reader.GetOrdinal("Active");
						if (reader.Read())
						{
							// FullName is overwritten with the value stored in the database.
							this.FullName = reader.GetString(nFullName); 
							this.Name = reader.GetString(nName);
							this.ProcSetID = reader.GetInt32(nProcSetId);
							this.ProcessID = reader.GetInt32(nProcId);
							this.Version = reader.GetInt32(nVersion);
							// Active is stored as text, and Boolean.Parse accepts only "True" or
							// "False", ignoring case. Any other text throws FormatException.
							this.Active = Boolean.Parse(reader.GetString(nActive));                 
							this.ProcessDataFields = HelperFunctions.GetProcessDataFields(this.FullName, this.Version, _workflowLogDacSettings);
							this.ProcessXMLFields = HelperFunctions.GetProcessXMLFields(this.FullName, this.Version, _workflowLogDacSettings);
						}
					}
				}
			}
			return this;
		}

	}
    
    /// <summary>
    /// A typed list of Process objects that keeps the settings it hands to every Process it
    /// creates.
    /// </summary>
    public class Processes : CollectionBase
    {
        #region Members
		private DacSettings _workflowLogDacSettings;
		private DacSettings _workflowDacSettings;
		private ConnectionSetup _connSetup;
		private string _impersonateUser = "";
        #endregion

		/// <summary>
		/// The log connection string comes first here, before the ConnectionSetup, unlike the
		/// Process constructor.
		/// </summary>
		public Processes(string workflowLogConnectionString, ConnectionSetup connectionSetup, string workflowConnectionString, string impersonateUser)
			: this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), connectionSetup, HelperFunctions.CreateDacSettings(workflowConnectionString), impersonateUser){ }

		/// <summary>
		/// Creates a new Process Collection object
		/// </summary>
		/// <param name="connectionSetup">The Connection Setup object.</param>
		/// <param name="workflowLogDacSettings">The WorkflowLog database settings.</param>
		/// <param name="workflowDacSettings">The Workflow database settings.</param>
		/// <param name="impersonateUser">The user to impersonate when performing actions.  No user would mean that the current user defined in the connectionSetup is to be used.</param>
		public Processes(DacSettings workflowLogDacSettings, ConnectionSetup connectionSetup, DacSettings workflowDacSettings, string impersonateUser)
		{
			_workflowLogDacSettings = workflowLogDacSettings;
			_connSetup = connectionSetup;
			_workflowDacSettings = workflowDacSettings;
			_impersonateUser = impersonateUser;
		}

        #region Collection Methods
        public void Add(Process item)
        {
            this.InnerList.Add(item);
        }

        public void Remove(Process item)
        {
            this.InnerList.Remove(item);
        }

        /// <summary>
        /// An out-of-range index throws from the underlying list.
        /// </summary>
        public Process this[int i]
        {
            get { return (Process)this.InnerList[i]; }
            set { this.InnerList[i] = value; }
        }
        #endregion

        /// <summary>
        /// This retrieves all of the processes that are accessible.  It pulls from the ServerLog database when looking
        /// up the processes.
        /// </summary>
        /// <returns></returns>
        public Processes GetProcessDefinitions()
        {
			// Runs without parameters. Rows are appended without clearing, so a second call adds
			// every definition again.
			using (DacCommand command = _workflowLogDacSettings.CreateCommand("[ServerLog].[soGetProcesses]", CommandType.StoredProcedure))
            {
                using (IDataReader reader = command.ExecuteReader())
                {
                    int nFullName = reader.GetOrdinal("FullName");
                    int nName = reader.GetOrdinal("Name");
                    int nProcSetId = reader.GetOrdinal("ProcSetID");
                    int nProcId = reader.GetOrdinal("ProcID");
                    int nVersion = reader.GetOrdinal("Ver");
                    int nActive = reader.GetOrdinal("Active");
                    while (reader.Read())
                    {
                        Process proc = new Process(_connSetup, _workflowLogDacSettings, _workflowDacSettings, _impersonateUser);
                        proc.FullName = reader.GetString(nFullName);
                        proc.Name = reader.GetString(nName);
                        proc.ProcSetID = reader.GetInt32(nProcSetId);
                        proc.ProcessID = reader.GetInt32(nProcId);
                        proc.Version = reader.GetInt32(nVersion);
                        // Same Boolean.Parse rule as GetProcess: only "True" or "False" text is
                        // accepted.
                        proc.Active = Boolean.Parse(reader.GetString(nActive));
                        proc.ProcessDataFields = HelperFunctions.GetProcessDataFields(proc.FullName, proc.Version, _workflowLogDacSettings);
                        proc.ProcessXMLFields = HelperFunctions.GetProcessXMLFields(proc.FullName, proc.Version, _workflowLogDacSettings);
                        this.Add(proc);
                    }
                }
            }
            // Returns this same collection, now including the appended rows.
            return this;
        }
    }
}
