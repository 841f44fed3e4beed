/*
 * Represents one workflow process instance as reported from the log database and loads its data
 * fields and XML fields on request. It keeps only the log DAC settings.
 * Process.GetProcessInstances fills its summary values from report rows, while the two loader
 * methods query by instance ID and return new collections without storing them in
 * ProcessDataFields or ProcessXMLFields. Both loaders return an empty collection when the
 * procedure yields no rows.
 */
using System;
using SourceCode.Data.DacClient;
using System.Data;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    /// <summary>
    /// ProcessInstance Class
    /// </summary>
    public class ProcessInstance
    {
        /// <summary>
        /// ProcessInstance Class
        /// </summary>
        /// <param name="workflowLogConnectionString"></param>
        public ProcessInstance(string workflowLogConnectionString)
            : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {

        }

        /// <summary>
        /// The only database link; both loader methods query through it.
        /// </summary>
        private SourceCode.Data.DacSettings _workflowLogDacSettings;

        /// <summary>
        /// ProcessInstance Class
        /// </summary>
        /// <param name="workflowLogDacSettings">DacSettings of SourceCode.Workflow.Host.Logger.Database DAC</param>
        public ProcessInstance(SourceCode.Data.DacSettings workflowLogDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        private int _procSetID;
        private string _folio;
        /// <summary>
        /// StartDate and FinishDate arrive from Process.GetProcessInstances already shifted by its
        /// half-second rule.
        /// </summary>
        private DateTime _startDate;
        private DateTime _finishDate;
        private string _originator;
        private string _status;
        private int _duration;
        private DataFields _procDataFields;
        private int _procInstID;
        private string _procName;
        private string _folder;
        private string _priority;
        private XMLFields _procXMLFields;
        /// <summary>
        /// Only assigned through ProcDataAuditList; the loaders here never fill it.
        /// </summary>
        private ProcessDataAuditList _procDataAuditList;



        /// <summary>
        /// a link to view a process flow diagram on the live system.
        /// </summary>
        public string ViewFlow { get; set; }

        /// <summary>
        /// a collection of the audit of the process instance
        /// </summary>
        public ProcessDataAuditList ProcDataAuditList
        {
            get { return _procDataAuditList; }
            set { _procDataAuditList = value; }
        }

        /// <summary>
        /// returns the all of process instance xml properties
        /// returns an empty collection if the process instance does not have any xml properties
        /// </summary>
        public XMLFields ProcessXMLFields
        {
            get { return _procXMLFields; }
            set { _procXMLFields = value; }
        }

        /// <summary>
        /// returns the priority of the process instance
        /// </summary>
        public string Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        /// <summary>
        /// returns the folder in which the process is been hosted.
        /// </summary>
        public string Folder
        {
            get { return _folder; }
            set { _folder = value; }
        }

        /// <summary>
        /// returns the name of the process of the process instance
        /// </summary>
        public string ProcessName
        {
            get { return _procName; }
            set { _procName = value; }
        }

        /// <summary>
        /// returns the unique id of the process instance
        /// </summary>
        public int ProcessInstanceID
        {
            get { return _procInstID; }
            set { _procInstID = value; }
        }

        /// <summary>
        /// returns all the data fields of the process instance
        /// </summary>
        public DataFields ProcessDataFields
        {
            get { return this._procDataFields; }
            set { this._procDataFields = value; }
        }

        /// <summary>
        /// returns the duration of the process instance
        /// </summary>
        public int Duration
        {
            get { return this._duration; }
            set { this._duration = value; }
        }

        /// <summary>
        /// returns the status of the process instance
        /// </summary>
        public string Status
        {
            get { return this._status; }
            set { this._status = value; }
        }

        /// <summary>
        /// returns the orignator of the process instance
        /// </summary>
        public string Originator
        {
            get { return this._originator; }
            set { this._originator = value; }
        }

        /// <summary>
        /// returns the finish date of the process instance
        /// </summary>
        public DateTime FinishDate
        {
            get { return this._finishDate; }
            set { this._finishDate = value; }
        }

        /// <summary>
        /// returns the start date of the process instance
        /// </summary>
        public DateTime StartDate
        {
            get { return this._startDate; }
            set { this._startDate = value; }
        }

        /// <summary>
        /// returns the folio of the process instance
        /// </summary>
        public string Folio
        {
            get { return this._folio; }
            set { this._folio = value; }
        }

        /// <summary>
        /// returns the unique id of the process definition of the process instance
        /// </summary>
        public int ProcessSetID
        {
            get { return this._procSetID; }
            set { this._procSetID = value; }
        }

        /// <summary>
        /// GetProcessInstanceDataFields Function
        /// </summary>
        /// <param name="processInstanceID"></param>
        /// <returns></returns>
        public DataFields GetProcessInstanceDataFields(int processInstanceID)
        {
            DataFields dataFields = new DataFields();
            DataTable result = new DataTable("result");

            // Values are read per instance through the soGetProcessInstanceDataFields procedure.
            using (DacCommand cmd = _workflowLogDacSettings.CreateCommand("[ServerLog].[soGetProcessInstanceDataFields]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@ProcInstID", processInstanceID);
                result = cmd.ExecuteDataTable();
            }

            if (result.Rows.Count > 0)
            {
                dataFields = new DataFields();
                foreach (DataRow dataRow in result.Rows)
                {
                    DataField dataField = new DataField();
                    // Type is parsed as a byte, and the name follows the same rule as
                    // Process.GetProcessDataFields, so instance field names match the definition's
                    // field names for the same raw name and type.
                    dataField.Type = Byte.Parse(dataRow["Type"].ToString());
                    string strType = HelperFunctions.GetDataTypeName(dataField.Type);
                    dataField.Name = HelperFunctions.FormatObjectName(dataRow["Name"].ToString()) + "_" + strType.Substring(strType.LastIndexOf(".") + 1) + "_ProcDataField";
                    dataField.DisplayName = dataRow["Name"].ToString();
                    // Value is the string form of the column, so a DBNull value becomes an empty
                    // string.
                    dataField.Value = dataRow["Value"].ToString();
                    dataFields.Add(dataField);
                }
            }

            return dataFields;
        }

        /// <summary>
        /// GetProcessInstanceXMLFields Function
        /// </summary>
        /// <param name="processInstanceID"></param>
        /// <returns></returns>
        public XMLFields GetProcessInstanceXMLFields(int processInstanceID)
        {
            XMLFields procXMLFields = new XMLFields();
            DataTable result = new DataTable("result");
            // XML values come from soGetProcessInstanceXMLFields keyed by instance ID.
            using (DacCommand cmd = _workflowLogDacSettings.CreateCommand("[ServerLog].[soGetProcessInstanceXMLFields]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@ProcInstID", processInstanceID);
                result = cmd.ExecuteDataTable();
            }

            if (result.Rows.Count > 0)
            {
                procXMLFields = new XMLFields();
                foreach (DataRow procDataRow in result.Rows)
                {
                    // Rows are not checked for repeated names and no schema is read; each row
                    // becomes a field with name, display name and value.
                    XMLField procXMLField = new XMLField();
                    // The _ProcXMLField suffix matches the definition-level XML field name built
                    // for the same raw name.
                    procXMLField.Name = HelperFunctions.FormatObjectName(procDataRow["Name"].ToString()) + "_ProcXMLField";
                    procXMLField.DisplayName = procDataRow["Name"].ToString();
                    procXMLField.Value = procDataRow["Value"].ToString();
                    procXMLFields.Add(procXMLField);
                }
            }

            return procXMLFields;
        }
    }
}
