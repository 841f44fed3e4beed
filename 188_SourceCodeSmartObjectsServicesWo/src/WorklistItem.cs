/*
 * Wraps one workflow server worklist item, found by its serial number, and a collection that fills
 * such items from a filtered worklist query. Every server call opens its own Connection from the
 * stored ConnectionSetup, impersonates the stored user when one is given, and disposes the
 * connection at the end of a using block, so nothing stays open between calls. Load and
 * GetWorklistItems copy item details, data fields and XML fields into the instance, giving each
 * field a suffixed Name while keeping its server name in WorkflowName. Action writes the
 * instance's fields back by those server names and then executes a named action, while Release,
 * Redirect and the Flags/Seconds overload act on the item directly. A serial number must be set,
 * by the caller or by GetWorklistItems, before any single-item call.
 */
using System;
using System.Collections.Generic;
using SourceCode.Workflow.Client;
using System.Xml;
using SourceCode.Xml;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.Data;
using System.Data.SqlClient;
using SourceCode.SmartObjects.Services.Workflow;
using System.IO;

namespace SourceCode.SmartObjects.Services.Workflow
{
    /// <summary>
    /// Holds a snapshot of one item: values read by Load or GetWorklistItems are not refreshed
    /// unless Load runs again, and edits to the field collections reach the server only through
    /// Action.
    /// </summary>
    public class WorklistItem
    {
        #region Constructor
        /// <summary>
        /// Chains to the DacSettings constructor after turning the workflow log connection string
        /// into DacSettings with HelperFunctions.CreateDacSettings.
        /// </summary>
        public WorklistItem(ConnectionSetup connectionSetup, string workflowLogConnectionString, string impersonateUser)
            : this(connectionSetup, HelperFunctions.CreateDacSettings(workflowLogConnectionString), impersonateUser)
        { }
        /// <summary>
        /// Stores the settings every server call reads; the DacSettings are used only when Load
        /// builds the Actions collection.
        /// </summary>
        public WorklistItem(ConnectionSetup connectionSetup, DacSettings workflowLogDacSettings, string impersonateUser)
        {
            _connSetup = connectionSetup;
            _workflowLogDacSettings = workflowLogDacSettings;
            _impersonateUser = impersonateUser;


            // The four field collections start empty rather than null, so Action called before
            // Load writes no field values and only executes the action. Actions is not created
            // here and stays null until Load runs.
            _processDataFields = new DataFields();
            _activityDataFields = new DataFields();

            _processXMLFields = new XMLFields();
            _activityXMLFields = new XMLFields();
        }
        #endregion

        #region public properties
        private ConnectionSetup _connSetup;
        private DacSettings _workflowLogDacSettings;
        private string _serialNumber;
        private int _activityInstanceDestinationID;
        private string _worklistItemURL;
        private int _eventInstanceID;
        private int _worklistItemID;
        private int _processInstanceID;
        private WorkListStatus _status;
        private DataFields _activityDataFields;
        private DataFields _processDataFields;
        private string _activityName;
        private string _eventName;
        private Actions _actions;
        private string _processFolio;
        private DateTime _startDate;
        private string _eventDescription;
        private int _expectedDuration;
        private int _priority;
        private int _eventID;
        private int _activityID;
        private string _procFullName;
        private XMLFields _processXMLFields;
        private XMLFields _activityXMLFields;
        private string _activityDisplayName;
        /// <summary>
        /// Replaced by the constructor argument; a null or empty value means no ImpersonateUser
        /// call is made on any connection.
        /// </summary>
        private string _impersonateUser = "";

        /// <summary>
        /// Gets or sets the viewflow URL.
        /// It is the responsibility of the calling component to build the URL.
        /// </summary>
        public string ViewFlow { get; set; }

        /// <summary>
        /// Gets or sets the activity XML fields.
        /// </summary>
        public XMLFields ActivityXMLFields
        {
            get { return _activityXMLFields; }
            set { _activityXMLFields = value; }
        }

        /// <summary>
        /// Gets or sets the process XML fields.
        /// </summary>
        public XMLFields ProcessXMLFields
        {
            get { return _processXMLFields; }
            set { _processXMLFields = value; }
        }

        /// <summary>
        /// Gets or sets the full name of the process.
        /// </summary>
        public string ProcessFullName
        {
            get { return _procFullName; }
            set { _procFullName = value; }
        }

        /// <summary>
        /// Gets or sets the activity ID.
        /// </summary>
        public int ActivityID
        {
            get { return _activityID; }
            set { _activityID = value; }
        }

        /// <summary>
        /// Gets or sets the event ID.
        /// </summary>
        public int EventID
        {
            get { return _eventID; }
            set { _eventID = value; }
        }

        /// <summary>
        /// Gets or sets the priority.
        /// </summary>
        public int Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        /// <summary>
        /// Gets or sets the expected duration.
        /// </summary>
        public int ExpectedDuration
        {
            get { return _expectedDuration; }
            set { _expectedDuration = value; }
        }

        /// <summary>
        /// Gets or sets the event description.
        /// </summary>
        public string EventDescription
        {
            get { return _eventDescription; }
            set { _eventDescription = value; }
        }

        /// <summary>
        /// Gets or sets the start date.
        /// </summary>
        public DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }
        /// <summary>
        /// Gets or sets the process folio.
        /// </summary>
        public string ProcessFolio
        {
            get { return _processFolio; }
            set { _processFolio = value; }
        }

        /// <summary>
        /// Gets or sets the actions.
        /// </summary>
        public Actions Actions
        {
            get { return _actions; }
            set { _actions = value; }
        }

        /// <summary>
        /// Gets or sets the name of the event.
        /// </summary>
        public string EventName
        {
            get { return _eventName; }
            set { _eventName = value; }
        }

        /// <summary>
        /// Gets or sets the name of the activity.
        /// </summary>
        public string ActivityName
        {
            get { return _activityName; }
            set { _activityName = value; }
        }

        public string ActivityDisplayName
        {
            get { return _activityDisplayName; }
            set { _activityDisplayName = value; }
        }

        /// <summary>
        /// Gets or sets the process data fields.
        /// </summary>
        public DataFields ProcessDataFields
        {
            get { return _processDataFields; }
            set { _processDataFields = value; }
        }

        /// <summary>
        /// Gets or sets the activity data fields.
        /// </summary>
        public DataFields ActivityDataFields
        {
            get { return _activityDataFields; }
            set { _activityDataFields = value; }
        }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        public WorkListStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }

        /// <summary>
        /// Gets or sets the process instance ID.
        /// </summary>
        public int ProcessInstanceID
        {
            get { return _processInstanceID; }
            set { _processInstanceID = value; }
        }

        /// <summary>
        /// Gets or sets the worklist item ID.
        /// </summary>
        public int WorklistItemID
        {
            get { return _worklistItemID; }
            set { _worklistItemID = value; }
        }

        /// <summary>
        /// Gets or sets the event instance ID.
        /// </summary>
        public int EventInstanceID
        {
            get { return _eventInstanceID; }
            set { _eventInstanceID = value; }
        }

        /// <summary>
        /// Gets or sets the worklist item URL.
        /// </summary>
        public string WorklistItemURL
        {
            get { return _worklistItemURL; }
            set { _worklistItemURL = value; }
        }

        /// <summary>
        /// Gets or sets the activity instance destination ID.
        /// </summary>
        public int ActivityInstanceDestinationID
        {
            get { return _activityInstanceDestinationID; }
            set { _activityInstanceDestinationID = value; }
        }

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }
        #endregion

        /// <summary>
        /// Loads this instance of the worklistitem
        /// </summary>
        public WorklistItem Load()
        {
            // Both checks throw before a connection is opened, so a missing connection string is
            // reported first even when the serial number is also missing.
            if (string.IsNullOrEmpty(_connSetup.ConnectionString))
                throw new Exception("workflowServer connectionstring not set.");
            if (string.IsNullOrEmpty(_serialNumber))
                throw new Exception("SerialNumber not set.");

            // The using block disposes the connection when Load finishes or throws; every value
            // the instance keeps is copied out before then, so it holds no server objects
            // afterwards.
            using (Connection conn = new Connection())
            {
                conn.Open(_connSetup);
                // Impersonation follows Open and comes before OpenWorklistItem, so the item is
                // opened after the identity switch.
                if (!string.IsNullOrEmpty(_impersonateUser))
                    conn.ImpersonateUser(_impersonateUser);

                SourceCode.Workflow.Client.WorklistItem wli = null;

                // Load passes false as the third argument, while Action, Release and both Redirect
                // overloads use the two-argument overload of OpenWorklistItem.
                wli = conn.OpenWorklistItem(_serialNumber, "ASP", false);

                _activityInstanceDestinationID = wli.ActivityInstanceDestination.ID;
                _worklistItemURL = wli.Data;
                _eventInstanceID = wli.EventInstance.ID;
                _worklistItemID = wli.ID;
                _processInstanceID = wli.ProcessInstance.ID;
                // The serial number is overwritten with the value the server returns for the item.
                _serialNumber = wli.SerialNumber;
                // The status is cast by its number, so it relies on WorkListStatus keeping its
                // member order.
                _status = (WorkListStatus)wli.Status;

                _activityName = wli.ActivityInstanceDestination.Name;
                _eventName = wli.EventInstance.Name;
                _processFolio = wli.ProcessInstance.Folio;
                _startDate = wli.EventInstance.StartDate;
                _eventDescription = wli.EventInstance.Description;
                _expectedDuration = wli.EventInstance.ExpectedDuration;
                _priority = wli.EventInstance.Priority;
                _activityDisplayName = wli.ActivityInstanceDestination.DisplayName;


                #region process data fields
                // Each process data field keeps its server name in WorkflowName, which Action
                // later uses as the lookup key, while Name is the formatted name plus
                // _ProcDataField. A process field and an activity field that share the server name
                // Total therefore get distinct Names ending _ProcDataField and _ActDataField.
                DataFields df = new DataFields();
                if (wli.ProcessInstance.DataFields.Count > 0)
                    foreach (SourceCode.Workflow.Client.DataField dfp in wli.ProcessInstance.DataFields)
                    {
                        DataField tempdf = new DataField();
                        tempdf.WorkflowName = dfp.Name;
                        tempdf.Name = HelperFunctions.FormatObjectName(dfp.Name) + "_ProcDataField";
                        // The value is kept only as text; Action converts it back to the runtime
                        // type of the server's current value before writing.
                        tempdf.Value = dfp.Value.ToString();

                        df.Add(tempdf);
                    }

                // The new list replaces the earlier collection, so a second Load discards edits
                // made to the old one.
                this._processDataFields = df;

                #endregion

                #region activity data fields
                df = new DataFields();
                if (wli.ActivityInstanceDestination.DataFields.Count > 0)
                    foreach (SourceCode.Workflow.Client.DataField dfp in wli.ActivityInstanceDestination.DataFields)
                    {
                        DataField tempdf = new DataField();
                        tempdf.Name = HelperFunctions.FormatObjectName(dfp.Name) + "_ActDataField";
                        tempdf.WorkflowName = dfp.Name;
                        tempdf.Value = dfp.Value.ToString();

                        df.Add(tempdf);
                    }

                this._activityDataFields = df;
                #endregion

                #region process xml fields
                // XML fields get the same split between WorkflowName and a suffixed Name; the
                // stored Value is not read back by Action, which reparses the server's own XML
                // instead.
                XMLFields xf = new XMLFields();
                if (wli.ProcessInstance.XmlFields.Count > 0)
                    foreach (SourceCode.Workflow.Client.XmlField xfp in wli.ProcessInstance.XmlFields)
                    {
                        XMLField tempxf = new XMLField();

                        tempxf.WorkflowName = xfp.Name;
                        tempxf.Name = HelperFunctions.FormatObjectName(xfp.Name) + "_ProcXMLField";
                        tempxf.Value = xfp.Value.ToString();

                        xf.Add(tempxf);
                    }

                _processXMLFields = xf;
                #endregion

                #region activity xml fields
                xf = new XMLFields();
                if (wli.ActivityInstanceDestination.XmlFields.Count > 0)
                    foreach (SourceCode.Workflow.Client.XmlField xfp in wli.ActivityInstanceDestination.XmlFields)
                    {

                        XMLField tempxf = new XMLField();

                        tempxf.WorkflowName = xfp.Name;
                        tempxf.Name = HelperFunctions.FormatObjectName(xfp.Name) + "_ActXMLField";
                        tempxf.Value = xfp.Value.ToString();

                        xf.Add(tempxf);
                    }

                _activityXMLFields = xf;
                #endregion

                #region actions
                // The Actions collection receives the log DacSettings from the constructor; each
                // DisplayName is simply the action's Name, since only the name is copied from the
                // server.
                Actions a = new Actions(this._workflowLogDacSettings);
                if (wli.Actions.Count > 0)
                    foreach (SourceCode.Workflow.Client.Action ap in wli.Actions)
                    {
                        Action tempa = new Action();
                        tempa.Name = ap.Name;
                        tempa.DisplayName = ap.Name;

                        a.Add(tempa);
                    }

                _actions = a;
                #endregion
            }


            // Returns the same instance after filling it, so creating and loading an item can be
            // chained in one expression.
            return this;
        }


        /// <summary>
        /// Action the specified method name.
        /// 
        /// </summary>
        /// <param name="methodName">Name of the method.</param>
        public void Action(string methodName)
        {
            // Same preconditions as Load; nothing on the server is touched when either throws.
            if (string.IsNullOrEmpty(_connSetup.ConnectionString))
                throw new Exception("workflowServer connectionstring not set.");
            if (string.IsNullOrEmpty(_serialNumber))
                throw new Exception("SerialNumber not set.");

            using (Connection conn = new Connection())
            {
                conn.Open(_connSetup);
                if (!string.IsNullOrEmpty(_impersonateUser))
                    conn.ImpersonateUser(_impersonateUser);

                SourceCode.Workflow.Client.WorklistItem wli = null;

                // The item is reopened fresh, and the instance's field values are written onto
                // this copy by WorkflowName; nothing from Load's connection is reused.
                wli = conn.OpenWorklistItem(_serialNumber, "ASP");

                #region set process data fields
                // Each process data field is converted to the runtime type of the server's current
                // value: with a server Int32 of 5 and a Value of "7", Convert.ChangeType yields 7,
                // while "abc" for that field makes ChangeType throw, ending the method before the
                // action executes.
                foreach (DataField dfp in _processDataFields)
                {
                    // An empty Value is first replaced with HelperFunctions.GetEmptyValue for the
                    // field's Type, and the replacement stays on the instance after the call.
                    if (dfp.Value == string.Empty)
                        dfp.Value = HelperFunctions.GetEmptyValue(dfp.Type);

                    Type t = wli.ProcessInstance.DataFields[dfp.WorkflowName].Value.GetType();
                    wli.ProcessInstance.DataFields[dfp.WorkflowName].Value = Convert.ChangeType(dfp.Value, t);
                }
                #endregion

                #region set activity data fields
                foreach (DataField dfp in _activityDataFields)
                {
                    // An activity field whose server name is outcome in any casing, such as
                    // Outcome or OUTCOME, is skipped and never written; every other field follows
                    // the process-field rules above.
                    if (dfp.WorkflowName.ToLower() != "outcome")
                    {
                        if (dfp.Value == string.Empty)
                            dfp.Value = HelperFunctions.GetEmptyValue(dfp.Type);

                        // As for process fields, the server value's runtime type decides the
                        // conversion; the field's Type only picks the empty replacement.
                        Type t = wli.ActivityInstanceDestination.DataFields[dfp.WorkflowName].Value.GetType();
                        wli.ActivityInstanceDestination.DataFields[dfp.WorkflowName].Value = Convert.ChangeType(dfp.Value, t);
                    }
                }
                #endregion

                #region process xml fields
                foreach (XMLField xfp in _processXMLFields)
                {
                    // Any exception for one XML field, for example from malformed XML or an XPath
                    // that does not parse, ends the method before the action executes.
                    // Fields that are empty on the server are skipped entirely, since there is
                    // no document to select from. XPath data given for such a field is never
                    // applied.
                    if (wli.ProcessInstance.XmlFields[xfp.WorkflowName].Value != string.Empty)
                    {
                        // The document is parsed from the server's current value, so the
                        // XMLField's own Value plays no part here; only its XPaths are applied.
                        XmlDocument xd = wli.ProcessInstance.XmlFields[xfp.WorkflowName].Value.CreateXmlDocument(false);
                        foreach (XPath xpath in xfp.XPaths)
                        {
                            // An XPath with empty Data is skipped, so this path cannot set a node
                            // to empty text.
                            if (xpath.Data != string.Empty)
                            {
                                // SelectSingleNode changes only the first node the path matches; a
                                // path that matches nothing leaves the document as it was.
                                XmlNode temp = xd.SelectSingleNode(xpath.Path);
                                if (temp != null)
                                    switch (temp.NodeType)
                                    {
                                        // Attributes, text nodes and every other non-element type
                                        // take the data as literal text, so "a & b" is stored
                                        // escaped rather than parsed as markup.
                                        case XmlNodeType.Attribute:
                                            temp.Value = xpath.Data;
                                            break;
                                        case XmlNodeType.Element:
                                            // For an element, the data is parsed as markup and
                                            // replaces the node's children. "<b>x</b>" becomes a
                                            // child element, while text with a bare "&" or "<"
                                            // throws, which ends the method as above.
                                            temp.InnerXml = xpath.Data;
                                            break;
                                        case XmlNodeType.Text:
                                            temp.InnerText = xpath.Data;
                                            break;
                                        default:
                                            temp.InnerText = xpath.Data;
                                            break;
                                    }
                            }
                        }
                        // The edited document is written back to the server field and mirrored
                        // into the instance's Value, so after Action the caller sees the XML that
                        // was sent.
                        wli.ProcessInstance.XmlFields[xfp.WorkflowName].Value = xd.OuterXml;
                        xfp.Value = xd.OuterXml;
                    }
                }
                #endregion

                #region activity xml fields
                foreach (XMLField xfp in _activityXMLFields)
                {
                    // The activity XML fields follow the same rules as the process XML fields
                    // above: empty server values are skipped, empty data is ignored, unmatched
                    // paths are ignored, and any exception ends the method.
                    if (wli.ActivityInstanceDestination.XmlFields[xfp.WorkflowName].Value != string.Empty)
                    {
                        // Parsed from the server's activity field value, so as for process fields
                        // the XMLField's stored Value is not the input.
                        XmlDocument xd = wli.ActivityInstanceDestination.XmlFields[xfp.WorkflowName].Value.CreateXmlDocument(false);
                        foreach (XPath xpath in xfp.XPaths)
                        {
                            if (xpath.Data != string.Empty)
                            {
                                XmlNode temp = xd.SelectSingleNode(xpath.Path);
                                if (temp != null)
                                    switch (temp.NodeType)
                                    {
                                        case XmlNodeType.Attribute:
                                            temp.Value = xpath.Data;
                                            break;
                                        case XmlNodeType.Element:
                                            temp.InnerXml = xpath.Data;
                                            break;
                                        case XmlNodeType.Text:
                                            temp.InnerText = xpath.Data;
                                            break;
                                        default:
                                            temp.InnerText = xpath.Data;
                                            break;
                                    }
                            }
                        }
                        wli.ActivityInstanceDestination.XmlFields[xfp.WorkflowName].Value = xd.OuterXml;
                        xfp.Value = xd.OuterXml;
                    }
                }
                #endregion

                // The action runs only after every field has been written, and it is looked up by
                // the methodName argument among the reopened item's actions; the instance's own
                // Actions collection is not consulted.
                wli.Actions[methodName].Execute();
            }

        }

        /// <summary>
        /// Reopens the item and releases it; the instance's Status and other values are not
        /// refreshed afterwards.
        /// </summary>
        public void Release()
        {
            if (string.IsNullOrEmpty(_connSetup.ConnectionString))
                throw new Exception("workflowServer connectionstring not set.");
            if (string.IsNullOrEmpty(_serialNumber))
                throw new Exception("SerialNumber not set.");

            using (Connection conn = new Connection())
            {
                conn.Open(_connSetup);
                if (!string.IsNullOrEmpty(_impersonateUser))
                    conn.ImpersonateUser(_impersonateUser);

                SourceCode.Workflow.Client.WorklistItem wli = null;

                wli = conn.OpenWorklistItem(_serialNumber, "ASP");
                wli.Release();
            }
        }

        /// <summary>
        /// Members take their positions, Available as 0 up to Sleep as 3, and the server's numeric
        /// status is cast onto them in Load and GetWorklistItems, so reordering them changes what
        /// each status reads as.
        /// </summary>
        public enum WorkListStatus
        {
            Available,
            Open,
            Allocated,
            Sleep
        }

        /// <summary>
        /// Hands the given user name to the reopened item's Redirect; the instance keeps the values
        /// it already had.
        /// </summary>
        public void Redirect(string User)
        {
            if (string.IsNullOrEmpty(_connSetup.ConnectionString))
                throw new Exception("workflowServer connectionstring not set.");
            if (string.IsNullOrEmpty(_serialNumber))
                throw new Exception("SerialNumber not set.");

            using (Connection conn = new Connection())
            {
                conn.Open(_connSetup);
                if (!string.IsNullOrEmpty(_impersonateUser))
                    conn.ImpersonateUser(_impersonateUser);

                SourceCode.Workflow.Client.WorklistItem wli = null;

                wli = conn.OpenWorklistItem(_serialNumber, "ASP");
                wli.Redirect(User);
            }
        }

        /// <summary>
        /// This overload calls Sleep on the reopened item with Flags and Seconds passed through
        /// unchanged, and does not refresh Status.
        /// </summary>
        public void Redirect(bool Flags, int Seconds)
        {
            if (string.IsNullOrEmpty(_connSetup.ConnectionString))
                throw new Exception("workflowServer connectionstring not set.");
            if (string.IsNullOrEmpty(_serialNumber))
                throw new Exception("SerialNumber not set.");

            using (Connection conn = new Connection())
            {
                conn.Open(_connSetup);
                if (!string.IsNullOrEmpty(_impersonateUser))
                    conn.ImpersonateUser(_impersonateUser);

                SourceCode.Workflow.Client.WorklistItem wli = null;

                wli = conn.OpenWorklistItem(_serialNumber, "ASP");
                wli.Sleep(Flags, Seconds);
            }
        }
    }

    /// <summary>
    /// A list of WorklistItem objects that passes one set of connection, log and impersonation
    /// settings to every item it creates in GetWorklistItems.
    /// </summary>
    public class WorklistItems : System.Collections.CollectionBase
    {
        #region Constructor
        public WorklistItems(ConnectionSetup connectionSetup, string workflowLogConnectionString, string impersonateUser)
            : this(connectionSetup, HelperFunctions.CreateDacSettings(workflowLogConnectionString), impersonateUser)
        { }
        public WorklistItems(ConnectionSetup connectionSetup, DacSettings workflowLogDacSettings, string impersonateUser)
        {
            _connSetup = connectionSetup;
            _workflowLogDacSettings = workflowLogDacSettings;
            _impersonateUser = impersonateUser;
        }
        #endregion

        private ConnectionSetup _connSetup;
        private DacSettings _workflowLogDacSettings;
        private string _impersonateUser = "";

        /// <summary>
        /// Adds the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Add(SourceCode.SmartObjects.Services.Workflow.WorklistItem item)
        {
            InnerList.Add(item);
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Remove(SourceCode.SmartObjects.Services.Workflow.WorklistItem item)
        {
            // InnerList.Remove drops the first entry equal to item and does nothing when the item
            // is absent.
            InnerList.Remove(item);
        }

        /// <summary>
        /// Items stored through Add and this setter are always WorklistItem, so the cast in the
        /// getter holds for them.
        /// </summary>
        public SourceCode.SmartObjects.Services.Workflow.WorklistItem this[int i]
        {
            get { return (WorklistItem)InnerList[i]; }
            set { InnerList[i] = value; }
        }


        /// <summary>
        /// Gets the worklist items.
        /// 
        /// </summary>
        /// <param name="processFullName">Full name of the process</param>
        /// <param name="activityName">Name of the activity</param>
        /// <param name="eventName">Name of the event</param>
        public WorklistItems GetWorklistItems(string processFullName, string activityName, string eventName)
        {
            // Only the connection string is checked; no serial number is needed because items are
            // found by query.
            if (string.IsNullOrEmpty(_connSetup.ConnectionString))
                throw new Exception("workflowServer not set.");

            using (Connection conn = new Connection())
            {
                conn.Open(_connSetup);
                if (!string.IsNullOrEmpty(_impersonateUser))
                    conn.ImpersonateUser(_impersonateUser);

                // The query asks for ASP platform items whose process, activity and event names
                // all equal the arguments, joined with And, so an item must match all three to
                // appear.
                WorklistCriteria wlc = new WorklistCriteria();
                wlc.Platform = "ASP";
                wlc.AddFilterField(WCLogical.And, WCField.ProcessFullName, WCCompare.Equal, processFullName);
                wlc.AddFilterField(WCLogical.And, WCField.ActivityName, WCCompare.Equal, activityName);
                wlc.AddFilterField(WCLogical.And, WCField.EventName, WCCompare.Equal, eventName);

                // Each returned item becomes a new WorklistItem built with this collection's
                // settings, so it can later call Load, Action, Release or Redirect on its own.
                foreach (SourceCode.Workflow.Client.WorklistItem wli in conn.OpenWorklist(wlc))
                {
                    WorklistItem temp = new WorklistItem(_connSetup, _workflowLogDacSettings, _impersonateUser);

                    temp.ActivityInstanceDestinationID = wli.ActivityInstanceDestination.ID;
                    temp.WorklistItemURL = wli.Data;
                    temp.EventInstanceID = wli.EventInstance.ID;
                    temp.WorklistItemID = wli.ID;
                    temp.ProcessInstanceID = wli.ProcessInstance.ID;
                    temp.SerialNumber = wli.SerialNumber;
                    temp.Status = (WorklistItem.WorkListStatus)wli.Status;

                    temp.ProcessFolio = wli.ProcessInstance.Folio;
                    temp.StartDate = wli.EventInstance.StartDate;
                    temp.EventDescription = wli.EventInstance.Description;
                    temp.ExpectedDuration = wli.EventInstance.ExpectedDuration;
                    temp.Priority = wli.EventInstance.Priority;
                    // ActivityName and EventName come from the arguments rather than the server
                    // item, which the Equal filters keep in step; ProcessFullName, ActivityID and
                    // EventID are not set here, so they stay null and 0.
                    temp.ActivityName = activityName;
                    temp.EventName = eventName;
                    temp.ActivityDisplayName = wli.ActivityInstanceDestination.DisplayName;

                    #region process data fields
                    // The four field collections are built exactly as in Load, but no Actions
                    // collection is created, so Actions stays null on these items until Load is
                    // called.
                    DataFields df = new DataFields();
                    if (wli.ProcessInstance.DataFields.Count > 0)
                        foreach (SourceCode.Workflow.Client.DataField dfp in wli.ProcessInstance.DataFields)
                        {
                            DataField tempdf = new DataField();

                            tempdf.WorkflowName = dfp.Name;
                            tempdf.Name = HelperFunctions.FormatObjectName(dfp.Name) + "_ProcDataField";
                            tempdf.Value = dfp.Value.ToString();

                            df.Add(tempdf);
                        }

                    temp.ProcessDataFields = df;
                    #endregion

                    #region activity data fields
                    df = new DataFields();
                    if (wli.ActivityInstanceDestination.DataFields.Count > 0)
                        foreach (SourceCode.Workflow.Client.DataField dfp in wli.ActivityInstanceDestination.DataFields)
                        {
                            DataField tempdf = new DataField();
                            tempdf.Name = HelperFunctions.FormatObjectName(dfp.Name) + "_ActDataField";
                            tempdf.WorkflowName = dfp.Name;
                            tempdf.Value = dfp.Value.ToString();

                            df.Add(tempdf);
                        }

                    temp.ActivityDataFields = df;
                    #endregion

                    #region process xml fields
                    XMLFields xf = new XMLFields();
                    if (wli.ProcessInstance.XmlFields.Count > 0)
                        foreach (SourceCode.Workflow.Client.XmlField xfp in wli.ProcessInstance.XmlFields)
                        {
                            XMLField tempxf = new XMLField();

                            tempxf.WorkflowName = xfp.Name;
                            tempxf.Name = HelperFunctions.FormatObjectName(xfp.Name) + "_ProcXMLField";
                            tempxf.Value = xfp.Value.ToString();

                            xf.Add(tempxf);
                        }

                    temp.ProcessXMLFields = xf;
                    #endregion

                    #region activity xml fields
                    xf = new XMLFields();
                    if (wli.ActivityInstanceDestination.XmlFields.Count > 0)
                        foreach (SourceCode.Workflow.Client.XmlField xfp in wli.ActivityInstanceDestination.XmlFields)
                        {

                            XMLField tempxf = new XMLField();

                            tempxf.WorkflowName = xfp.Name;
                            tempxf.Name = HelperFunctions.FormatObjectName(xfp.Name) + "_ActXMLField";
                            tempxf.Value = xfp.Value.ToString();

                            xf.Add(tempxf);
                        }

                    temp.ActivityXMLFields = xf;
                    #endregion

                    // Items are appended to this collection, which is never cleared here, so a
                    // second call adds its results after those of the first.
                    Add(temp);
                }


            }

            // Returns this same collection, now holding the appended items.
            return this;
        }
    }
}
