/*
 * Reads running or finished workflow process instances and their field values from a database
 * through stored procedures. A ProcessInstance holds one instance's header data; Load fills it by
 * ProcessInstanceID, and GetProcessInstanceDataFields and GetProcessInstanceXMLFields each build a
 * fresh field collection for a given instance ID. ProcessInstances.GetProcessInstances lists every
 * instance of one process full name, and for each row it runs the two field queries. All queries
 * use the single DacSettings passed to the constructor. Load sets DataFields only, while
 * GetProcessInstances sets both DataFields and XMLFields.
 */
using System;
using System.Collections;
using System.Data;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using HSObjects = SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SDK = SourceCode.SmartObjects.Services.ServiceSDK;

namespace SourceCode.SmartObjects.Services.Workflow
{
    /// <summary>
    /// Holds one instance's folio, dates, status, priority and fields. Instances come either from
    /// Load or from ProcessInstances, or are filled in by Process.StartProcess.
    /// </summary>
    public class ProcessInstance
    {
        #region ProcessInstance.ENUMS
        /// <summary>
        /// Values are cast straight from a byte column, so byte 3 becomes Complete. A byte outside
        /// 0 to 5 still casts, but to an unnamed value.
        /// </summary>
        public enum ProcStatus
        {
            Error = 0,
            Running = 1,
            Active = 2,
            Complete = 3,
            Stopped = 4,
            Deleted = 5
        }
        #endregion

        #region Members

		/// <summary>
		/// Whatever database was passed in; Process.StartProcess passes its log database settings
		/// here.
		/// </summary>
		private DacSettings _workflowDacSettings;
        private string _folio = "";
        private string _fullName = "";
        private string _originator = "";

        private int _expectedDuration = 0;
        private int _version = 0;
        private int _processInstanceId = 0;
        private int _priority = 0;
        /// <summary>
        /// Running until Load or a caller sets another status.
        /// </summary>
        private ProcStatus _status = ProcStatus.Running;
        /// <summary>
        /// Both dates stay DateTime.MinValue until set; FinishDate is also MinValue when the
        /// database value is null.
        /// </summary>
        private DateTime _startDate;
        private DateTime _finishDate;
        private string _name;
        
        private DataFields _dataFields;

        private XMLFields _xmlFields;
        #endregion

		/// <summary>
		/// Converts the connection string with HelperFunctions.CreateDacSettings and delegates to
		/// the main constructor.
		/// </summary>
		public ProcessInstance(string workflowConnectionString)
			: this(HelperFunctions.CreateDacSettings(workflowConnectionString)){}

		/// <summary>
		/// Creates a new ProcessInstance object
		/// </summary>
		/// <param name="workflowDacSettings">Defines what database contains the ProcessInstance information.</param>
		public ProcessInstance(DacSettings workflowDacSettings)
        {
			_workflowDacSettings = workflowDacSettings;
        }
        
        #region Properties
        public XMLFields XMLFields
        {
            get { return _xmlFields; }
            set { _xmlFields = value; }
        }

        public DataFields DataFields
        {
            get { return _dataFields; }
            set { _dataFields = value; }
        }

        public int Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public int ExpectedDuration
        {
            get { return _expectedDuration; }
            set { _expectedDuration = value; }
        }

        public String Folio
        {
            get { return _folio; }
            set { _folio = value; }
        }

        public String FullName
        {
            get { return _fullName; }
            set { _fullName = value; }
        }

        public int ProcessInstanceID
        {
            get { return _processInstanceId; }
            set { _processInstanceId = value; }
        }

        public int Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        public ProcStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public String Originator
        {
            get { return _originator; }
            set { _originator = value; }
        }
        
        public DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        public DateTime FinishDate
        {
            get { return _finishDate; }
            set { _finishDate = value; }
        }

        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public String ViewFlow { get; set; }
        #endregion;

        /// <summary>
        /// Loads the process instance from the appended ProcessInstanceID.
        /// </summary>
        /// <returns></returns>
        public ProcessInstance Load()
        {
            // Zero or negative IDs throw before any query.
            if (_processInstanceId <= 0)
            {
                throw new Exception("ProcessInstanceID not set.");
            }

            using (DacCommand dacCommand = _workflowDacSettings.CreateCommand("[Server].[soGetProcessInstance]", CommandType.StoredProcedure))
            {
                dacCommand.Parameters.AddWithValue("@ProcInstID", _processInstanceId);
                using (IDataReader dataReader = dacCommand.ExecuteReader())
                {
                    int nExpectedDuration = dataReader.GetOrdinal("ExpectedDuration");
                    int nFinishDate = dataReader.GetOrdinal("FinishDate");
                    int nFolio = dataReader.GetOrdinal("Folio");
                    int nFullName = dataReader.GetOrdinal("FullName");
                    int nName = dataReader.GetOrdinal("Name");
                    int nOriginator = dataReader.GetOrdinal("Originator");
                    int nPriority = dataReader.GetOrdinal("Priority");
                    int nStartDate = dataReader.GetOrdinal("StartDate");
                    int nStatus = dataReader.GetOrdinal("Status");
                    int nVersion = dataReader.GetOrdinal("Version");
                    // Only the first row is read. If there is none, every field keeps its earlier
                    // value and the unchanged object is returned.
                    if (dataReader.Read())
                    {
                        this._expectedDuration = dataReader.GetInt32(nExpectedDuration);
                        // An instance with no FinishDate gets DateTime.MinValue.
                        this._finishDate = dataReader.IsDBNull(nFinishDate) ? DateTime.MinValue : dataReader.GetDateTime(nFinishDate);
                        this._folio = dataReader.GetString(nFolio);
                        this._fullName = dataReader.GetString(nFullName);
                        this._name = dataReader.GetString(nName);
                        this._originator = dataReader.GetString(nOriginator);
                        this._priority = dataReader.GetInt32(nPriority);
                        this._startDate = dataReader.GetDateTime(nStartDate);
                        // Status is read as a byte, widened to int and cast to ProcStatus.
                        this._status = (ProcStatus)Convert.ToInt32(dataReader.GetByte(nStatus));
                        this._version = dataReader.GetInt32(nVersion);
                        // Replaces DataFields with a fresh query on the same instance ID;
                        // XMLFields is not touched here.
                        this._dataFields = GetProcessInstanceDataFields(this._processInstanceId);
                    }
                }
            }
            return this;
        }

        #region Data Type
        /// <summary>
        /// Returns a new collection on each call, one DataField per row. WorkflowName keeps the raw
        /// name, while Name is FormatObjectName of that raw name plus "_ProcDataField". An ID with
        /// no rows gives an empty collection.
        /// </summary>
        public DataFields GetProcessInstanceDataFields(int processInstanceID)
        {
            DataFields dataFields = new DataFields();
            using (DacCommand dacCommand = _workflowDacSettings.CreateCommand("[Server].[soGetProcessInstanceDataFields]", CommandType.StoredProcedure))
            {
                dacCommand.Parameters.AddWithValue("@ProcInstID", processInstanceID);
                using (IDataReader dataReader = dacCommand.ExecuteReader())
                {
                    int nName = dataReader.GetOrdinal("Name");
                    int nType = dataReader.GetOrdinal("Type");
                    int nValue = dataReader.GetOrdinal("Value");
                    while (dataReader.Read())
                    {
                        DataField dataField = new DataField();
                        dataField.Name = HelperFunctions.FormatObjectName(dataReader.GetString(nName)) + "_ProcDataField";
                        // The field type is stored as a byte code, read as a byte.
                        dataField.Type = dataReader.GetByte(nType);
                        dataField.WorkflowName = dataReader.GetString(nName);
                        dataField.Value = dataReader.GetString(nValue);
                        dataFields.Add(dataField);
                    }
                }
            }
            return dataFields;
        }
        #endregion


        /// <summary>
        /// Same pattern as the data field query, but the names get the "_ProcXMLField" suffix and
        /// no type is read.
        /// </summary>
        public XMLFields GetProcessInstanceXMLFields(int processInstanceID)
        {
            XMLFields xmlFields = new XMLFields();
            using (DacCommand dacCommand = _workflowDacSettings.CreateCommand("[Server].[soGetProcessInstanceXMLFields]", CommandType.StoredProcedure))
            {
                dacCommand.Parameters.AddWithValue("@ProcInstID", processInstanceID);
                using (IDataReader dataReader = dacCommand.ExecuteReader())
                {
                    int nName = dataReader.GetOrdinal("Name");
                    int nValue = dataReader.GetOrdinal("Value");
                    while (dataReader.Read())
                    {
                        XMLField field = new XMLField();
                        field.Name = HelperFunctions.FormatObjectName(dataReader.GetString(nName)) + "_ProcXMLField";
                        field.WorkflowName = dataReader.GetString(nName);
                        field.Value = dataReader.GetString(nValue);
                        xmlFields.Add(field);
                    }
                }
            }
            return xmlFields;
        }

	}

	/// <summary>
	/// A typed list of ProcessInstance objects that share one database setting.
	/// </summary>
	public class ProcessInstances : CollectionBase
	{
		#region Members
		private DacSettings _workflowDacSettings;
		#endregion
		
		public ProcessInstances(string workflowConnectionString)
			: this(HelperFunctions.CreateDacSettings(workflowConnectionString)){}

		/// <summary>
		/// Creates a new Process instance collection
		/// </summary>
		/// <param name="workflowDacSettings">The Workflow database settings.</param>
		public ProcessInstances(DacSettings workflowDacSettings)
		{
			_workflowDacSettings = workflowDacSettings;
		}

        #region Collection Methods
        public void Add(ProcessInstance item)
        {
            this.InnerList.Add(item);
        }

        public void Remove(ProcessInstance item)
        {
            this.InnerList.Remove(item);
        }

        /// <summary>
        /// An out-of-range index throws from the underlying list.
        /// </summary>
        public ProcessInstance this[int i]
        {
            get { return (ProcessInstance)this.InnerList[i]; }
            set { this.InnerList[i] = value; }
        }
        #endregion

		/// <summary>
		/// This retrieves the process instances based on the fullname.
		/// </summary>
		/// <param name="procFullName">The process full name to retrieve instances from.</param>
		/// <returns>ProcessInstances.</returns>
        public ProcessInstances GetProcessInstances(String procFullName)
        {
            // Rows are appended without clearing, so calling this twice, or for two names,
            // accumulates entries.
            using (DacCommand dacCommand = _workflowDacSettings.CreateCommand("[Server].[soGetProcessInstances]", CommandType.StoredProcedure))
            {
                dacCommand.Parameters.AddWithValue("@ProcFullName", procFullName);
                using (IDataReader dataReader = dacCommand.ExecuteReader())
                {
                    int nName = dataReader.GetOrdinal("Name");
                    int nExpectedDuration = dataReader.GetOrdinal("ExpectedDuration");
                    int nFinishDate = dataReader.GetOrdinal("FinishDate");
                    int nFolio = dataReader.GetOrdinal("Folio");
                    int nOriginator = dataReader.GetOrdinal("Originator");
                    int nPriority = dataReader.GetOrdinal("Priority");
                    int nID = dataReader.GetOrdinal("ID");
                    int nStartDate = dataReader.GetOrdinal("StartDate");
                    int nStatus = dataReader.GetOrdinal("Status");
                    int nVersion = dataReader.GetOrdinal("Version");
                    while (dataReader.Read())
                    {
                        ProcessInstance pi = new ProcessInstance(_workflowDacSettings);
                        pi.Name = dataReader.GetString(nName);
                        pi.ExpectedDuration = dataReader.GetInt32(nExpectedDuration);
                        pi.FinishDate = dataReader.IsDBNull(nFinishDate) ? DateTime.MinValue : dataReader.GetDateTime(nFinishDate);
                        pi.Folio = dataReader.GetString(nFolio);
                        // FullName comes from the argument, not from a column.
                        pi.FullName = procFullName;
                        pi.Originator = dataReader.GetString(nOriginator);
                        pi.Priority = dataReader.GetInt32(nPriority);
                        pi.ProcessInstanceID = dataReader.GetInt32(nID);
                        pi.StartDate = dataReader.GetDateTime(nStartDate);
                        // Status uses the same byte-to-enum cast as Load.
                        pi.Status = (ProcessInstance.ProcStatus)Convert.ToInt32(dataReader.GetByte(nStatus));
                        pi.Version = dataReader.GetInt32(nVersion);
                        // Every row triggers two more queries, so N instances cost 2N additional
                        // database calls.
                        pi.DataFields = pi.GetProcessInstanceDataFields(dataReader.GetInt32(nID));
                        pi.XMLFields = pi.GetProcessInstanceXMLFields(dataReader.GetInt32(nID));
                        this.Add(pi);
                    }
                }
            }
            // Returns this collection, so the call can be chained.
            return this;
        }
    }
}
