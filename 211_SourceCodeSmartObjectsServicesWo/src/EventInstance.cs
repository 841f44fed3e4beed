/*
 * Defines a single event instance record as plain properties, along with the DataField and
 * DataFields types that hold named values read from the workflow log. EventInstance keeps
 * DacSettings so it can run the soGetActivityInstanceDestinationDataFields stored procedure. It
 * turns each returned row into a DataField whose Name carries both the field name and its data
 * type. DataFields is a CollectionBase list with typed indexers and a Contains check, and it
 * matches names without regard to case.
 */
using System;
using System.Collections;
using System.Data;
using SourceCode.SmartObjects.Services;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.Xml;
using SourceCode.Data;
using SourceCode.Data.DacClient;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    /// <summary>
    /// Event.GetEventInstances fills this object property by property, and only the data field
    /// lookup uses the DacSettings field.
    /// </summary>
    public class EventInstance
    {
        #region Declarations

        private SourceCode.Data.DacSettings _workflowLogDacSettings;
        private string _actName;
        private string _activityDisplayName;
        private int _actInstID;
        private int _procInstID;
        private string _eventName;
        /// <summary>
        /// FinishDate stays DateTime.MinValue when the log row has no finish date.
        /// </summary>
        private DateTime _startDate;
        private DateTime _finishDate;
        private string _dest;
        private string _priority;
        private string _status;
        private int _duration;
        private int _ipcID;
        private DataFields _procDataFields;
        /// <summary>
        /// Stays null unless a caller assigns it, because the lookup method returns its result
        /// rather than storing it here.
        /// </summary>
        private DataFields _actDataFields;
        private XMLFields _procXMLFields;

        #endregion Declarations

        public EventInstance(string workflowLogConnectionString)
            : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {
        }

        public EventInstance(SourceCode.Data.DacSettings workflowLogDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        #region Properties

        public XMLFields ProcessXMLFields
        {
            get { return _procXMLFields; }
            set { _procXMLFields = value; }
        }

        public DataFields ActivityDataFields
        {
            get { return _actDataFields; }
            set { _actDataFields = value; }
        }

        public DataFields ProcessDataFields
        {
            get { return _procDataFields; }
            set { _procDataFields = value; }
        }

        public int IPCID
        {
            get { return _ipcID; }
            set { _ipcID = value; }
        }

        public int Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public string Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        public string Destination
        {
            get { return _dest; }
            set { _dest = value; }
        }

        public DateTime FinishDate
        {
            get { return _finishDate; }
            set { _finishDate = value; }
        }

        public DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        public string EventName
        {
            get { return _eventName; }
            set { _eventName = value; }
        }

        public int ProcessInstanceID
        {
            get { return _procInstID; }
            set { _procInstID = value; }
        }

        public int ActivityInstanceID
        {
            get { return _actInstID; }
            set { _actInstID = value; }
        }

        public string ActivityName
        {
            get { return _actName; }
            set { _actName = value; }
        }

        public string ActivityDisplayName
        {
            get { return _activityDisplayName; }
            set { _activityDisplayName = value; }
        }

        #endregion Properties

        /// <summary>
        /// Runs the stored procedure with both IDs and returns one DataField per row, or an empty
        /// collection when no rows come back.
        /// </summary>
        public DataFields GetActivityInstanceDestinationDataFields(int processInstanceID, int activityInstanceDestID)
        {
            DataFields df = new DataFields();

            try
            {
                // Get Activity DataFields for this ActInst
                DataTable actInstDestDataFields = new DataTable("result");
                using (Data.DacClient.DacCommand cmdActDataFields = _workflowLogDacSettings.CreateCommand("[ServerLog].[soGetActivityInstanceDestinationDataFields]", CommandType.StoredProcedure))
                {
                    cmdActDataFields.Parameters.AddWithValue("@ProcInstID", processInstanceID);
                    cmdActDataFields.Parameters.AddWithValue("@actInstDestID", activityInstanceDestID);
                    actInstDestDataFields = cmdActDataFields.ExecuteDataTable();
                }

                if (actInstDestDataFields.Rows.Count > 0)
                {
                    df = new DataFields();
                    foreach (DataRow row in actInstDestDataFields.Rows)
                    {
                        DataField dataField = new DataField();
                        // Type is parsed from text into a byte, so a value outside 0-255 or a
                        // DBNull (which gives an empty string) throws.
                        dataField.Type = byte.Parse(row["Type"].ToString());
                        string dateTypeName = HelperFunctions.GetDataTypeName(dataField.Type);
                        // Joins the formatted field name, the last dot segment of the type name
                        // and a suffix. If FormatObjectName yields Amount and the type name is
                        // System.Int32, the result is Amount_Int32_ActDataField. A type name
                        // without a dot is used whole, because LastIndexOf returns -1.
                        dataField.Name = HelperFunctions.FormatObjectName(row["Name"].ToString()) + "_" + dateTypeName.Substring(dateTypeName.LastIndexOf(".") + 1) + "_ActDataField";
                        // DisplayName keeps the raw column value, so the unformatted name is still
                        // available.
                        dataField.DisplayName = row["Name"].ToString();
                        dataField.Value = row["Value"].ToString();
                        df.Add(dataField);
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps any error, including parse failures, in a new Exception that keeps only
                // the message.
                throw new Exception(ex.Message);
            }

            return df;
        }
    }

    #region DataField Class

    public class DataField
    {
        private string _displayName;
        private string _name;
        private string _value;
        private byte _type;

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public byte Type
        {
            get { return _type; }
            set { _type = value; }
        }
    }

    #endregion DataField Class

    #region DataFields Class

    /// <summary>
    /// Typed list over the InnerList of CollectionBase, with no uniqueness check, so two fields may
    /// share a name.
    /// </summary>
    public class DataFields : System.Collections.CollectionBase
    {
        public DataFields()
            : base()
        {
        }

        public void Add(DataField item)
        {
            this.InnerList.Add(item);
        }

        public void Remove(DataField item)
        {
            // DataField does not override Equals, so this removes the first entry that is the same
            // object and does nothing when there is no such entry.
            this.InnerList.Remove(item);
        }

        public DataField this[int i]
        {
            get { return ((DataField)(this.InnerList[i])); }
            set { this.InnerList[i] = value; }
        }

        /// <summary>
        /// Compares names after ToLower on both sides and returns the first match. A missing name
        /// throws instead of returning null, and an entry with a null Name throws during the scan.
        /// </summary>
        public DataField this[string name]
        {
            get
            {
                foreach (DataField df in this)
                {
                    if (df.Name.ToLower() == name.ToLower())
                    {
                        return df;
                    }
                }

                throw (new Exception("Datafield '" + name + "' not found."));
            }

            // Replaces the first entry whose name matches; it never appends, so setting an unknown
            // name throws.
            set
            {
                for (int i = 0; i < this.Count; i++)
                {
                    DataField df = ((DataField)(this.InnerList[i]));
                    if (df.Name.ToLower() == name.ToLower())
                    {
                        this.InnerList[i] = value;
                        return;
                    }
                }

                throw (new Exception("Datafield '" + name + "' not found."));
            }
        }

        /// <summary>
        /// Uses the same case-insensitive comparison as the name indexer, so calling Contains first
        /// avoids the not-found exception.
        /// </summary>
        public bool Contains(string dataFieldName)
        {
            foreach (DataField df in this)
            {
                if (dataFieldName.ToLower() == df.Name.ToLower())
                {
                    return true;
                }
            }

            return false;
        }
    }

    #endregion DataFields Class
}
