/*
 * Implements a composite web control that serves a task list through ASP.NET client callbacks and
 * passes requests that carry an OOOAction key to an inner OOO control, merging that control's
 * output into the search reply. RaiseCallbackEvent parses a callback string of key~value pairs
 * separated by | and stores its reply in _returnResult, which GetCallbackResult later returns from
 * the same object. The Configuration setter must run before SetConfigTaskListOOOControl, which
 * reads CurrentConfiguration without a null check; the path getters fall back to fixed /_layouts/
 * paths when no configuration is set. Dispose releases the configuration, the filter and the child
 * input controls, and OnLoad turns off response caching when AllowPageCache is false. GetTestData
 * builds a serialized work list of sample items.
 */
using System;
using System.Collections.Generic;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;

using SourceCode.Workflow.Client;
using SourceCode.Workflow.Management;
using ProcessInstance = SourceCode.Workflow.Client.ProcessInstance;

using SourceCode.Workflow.TaskList.Configuration;
using SourceCode.Workflow.TaskList.K2Factory;
using SourceCode.Workflow.TaskList.K2Factory.Serializable;

using SourceCode.SharePoint;

namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    public partial class TaskListControlPage : System.Web.UI.WebControls.CompositeControl, System.Web.UI.ICallbackEventHandler, System.Web.UI.IPostBackEventHandler, System.IDisposable
    {
        #region Variable Declarations
        /// <summary>
        /// Receives ImageFolderRelativePath from the Configuration setter; txtASPPath below
        /// receives ASPFolderRelativePath the same way.
        /// </summary>
        TextBox txtImagesPath = new TextBox();
        TextBox txtASPPath = new TextBox();
        /// <summary>
        /// This box and the two drop-down lists after it take the configuration's input CSS class
        /// when Configuration is set.
        /// </summary>
        TextBox txtQuickSearch = new TextBox();
        DropDownList ddlColumns = new DropDownList();
        DropDownList ddlBatch = new DropDownList();
        DropDownList ddlFilter = new DropDownList();
        /// <summary>
        /// Holds the callback reply between RaiseCallbackEvent and GetCallbackResult; it starts as
        /// the empty string, which the callback code treats as no search reply to merge.
        /// </summary>
        string _returnResult = "";
        char separatorValue = '\u263A';
        DropDownList ddlColumnSet = new DropDownList();
        DropDownList ddlDateFormat = new DropDownList();
        DropDownList ddlSmallGroupBy = new DropDownList();
        DropDownList ddlNormalGroupBy = new DropDownList();
        DropDownList ddlDetailGroupBy = new DropDownList();
        DropDownList ddlCustomGroupBy = new DropDownList();
        TextBox txtRealColumnSettings = new TextBox();
        Table tblColumns = new Table();
        Table tblTaskListControl = new Table();
        #endregion

        #region Properties

        private bool _isConnected;
        /// <summary>
        /// Defaults to 1 and is replaced by the connection state's PageIndex when the
        /// RowConnectionState constructor is used.
        /// </summary>
        private int _startRow = 1;
        private int _rowIndex;

        private SourceField _sourceField;

        /// <summary>
        /// Set only through the Configuration property and disposed in Dispose(true); the path
        /// getters treat null as a signal to use their default /_layouts/ paths.
        /// </summary>
        private TaskListConfigurationProperties CurrentConfiguration;
        /// <summary>
        /// Assigned through the set-only Filter property and disposed along with the control.
        /// </summary>
        private SerializableFilter filter;
        private string defaultLabel = "";
        private bool _lastRow = false;
        /// <summary>
        /// Backs AllowPageCache; while it is true, OnLoad leaves the response cache headers alone.
        /// </summary>
        private bool _canCache = true;
        string _stateWebPartID = string.Empty;
        private bool checkForMissingResources = true;
        private string productVersion = string.Empty;
        private bool inDesignMode = false;
        /// <summary>
        /// Handed to the inner OOO control as its StateObject in SetConfigTaskListOOOControl.
        /// </summary>
        private string _stateObjectID = null;
        /// <summary>
        /// Set by the public Dispose so that a second Dispose call skips the cleanup in
        /// Dispose(bool).
        /// </summary>
        private bool disposed = false;

        public event SaveSettingsEventHandler SaveSettings;

        public event RowSelectedEventHandler RowDataBound;

        public event SaveLayoutEventHandler SaveLayout;

        public event SessionAliveEventHandler SessionAlive;

        private TaskListOOOControl taskListOOOControl;

        private bool _isUserScope = false;
        private string _extraFilters = null;

        #endregion

        #region Private Methods

        /// <summary>
        /// Appends seven fixed sample items to the given list: three dated today, one dated two
        /// days back and three dated 200 days ahead, each date being local midnight converted to
        /// UTC. Only the list's WorkList collection is changed, so the caller's reference stays the
        /// same even though it is passed by ref.
        /// </summary>
        private void AddMoreItemsToList(ref SerializableWorkList CurrentList)
        {
            DateTime Today = DateTime.Today;
            // Local midnight converted to UTC; in a zone at UTC+2 this is 22:00 of the previous
            // day.
            DateTime TodayToUniversal = Today.ToUniversalTime();

            //Create a new list of actions for the item
            List<SerializableWorkListItem.SerializableAction> workListActions = new List<SerializableWorkListItem.SerializableAction>();
            workListActions.Add(new SerializableWorkListItem.SerializableAction("Approve", "", true));
            workListActions.Add(new SerializableWorkListItem.SerializableAction("Reject", "", true));
            workListActions.Add(new SerializableWorkListItem.SerializableAction("Sleep", "", true));
            workListActions.Add(new SerializableWorkListItem.SerializableAction("Redirect", "", true));

            //Create some data fields
            List<SerializableDataField> processDataFields = new List<SerializableDataField>();
            processDataFields.Add(new SerializableDataField("Name1", "Value1", "MetaData1"));

            List<SerializableDataField> processXMLFields = new List<SerializableDataField>();
            processXMLFields.Add(new SerializableDataField("Name1", "XMLValue1", "MetaData1"));

            List<SerializableDataField> activityDataFields = new List<SerializableDataField>();
            activityDataFields.Add(new SerializableDataField("ActivityName1", "ActivityValue1", "ActivityMetaData1"));

            List<SerializableDataField> activityXMLFields = new List<SerializableDataField>();
            activityXMLFields.Add(new SerializableDataField("Name1", "XMLValue1", "MetaData1"));

            // The first two items are built from the same action and field lists and differ in
            // their first argument and folio.
            CurrentList.WorkList.Add(new SerializableWorkListItem("ABC-123", "http://blah?sn=ABC-123", "localhost", WorklistStatus.Available, workListActions, new SerializableProcessInstance("", new Guid(), 0, "Fake", "New Document", "#ABC-123", "Fake\\New Document", "", 0, TodayToUniversal, ProcessInstance.Status.Active, 275, processDataFields, processXMLFields), new SerializableActivityInstance("", "", "Manager Approval", 0, 0, TodayToUniversal, activityDataFields, activityXMLFields), new SerializableEventInstance("Client Event", 0, "", "", 0, TodayToUniversal), "domain/user"));
            CurrentList.WorkList.Add(new SerializableWorkListItem("ABC-1234", "http://blah?sn=ABC-123", "localhost", WorklistStatus.Available, workListActions, new SerializableProcessInstance("", new Guid(), 0, "Fake", "New Document", "#ABC-1234", "Fake\\New Document", "", 0, TodayToUniversal, ProcessInstance.Status.Active, 275, processDataFields, processXMLFields), new SerializableActivityInstance("", "", "Manager Approval", 0, 0, TodayToUniversal, activityDataFields, activityXMLFields), new SerializableEventInstance("Client Event", 0, "", "", 0, TodayToUniversal), "domain/user"));
            // An Open item with no actions, using 1 where the items above use 0 in the process,
            // activity and event arguments.
            CurrentList.WorkList.Add(new SerializableWorkListItem("ABC-131", "http://blah?sn=ABC-131", "localhost", WorklistStatus.Open, new List<SerializableWorkListItem.SerializableAction>(), new SerializableProcessInstance("", new Guid(), 0, "Fake", "New Document", "#ABC-131", "Fake\\New Document", "", 1, TodayToUniversal, ProcessInstance.Status.Active, 25, processDataFields, processXMLFields), new SerializableActivityInstance("", "", "Manager Approval", 1, 0, TodayToUniversal, activityDataFields, activityXMLFields), new SerializableEventInstance("Client Event", 0, "", "", 1, TodayToUniversal), "domain/user"));

            // The next item is dated two days before today.
            Today = DateTime.Today.AddDays(-2);
            TodayToUniversal = Today.ToUniversalTime();

            //Create a new list of actions for the item
            List<SerializableWorkListItem.SerializableAction> validationListActions = new List<SerializableWorkListItem.SerializableAction>();
            validationListActions.Add(new SerializableWorkListItem.SerializableAction("Brush Teeth", "", true));
            validationListActions.Add(new SerializableWorkListItem.SerializableAction("Eat Cheese", "", true));
            // Uses the Validation activity with its own two actions, under the Fake\\Accounts
            // path.
            CurrentList.WorkList.Add(new SerializableWorkListItem("ABC-124", "http://blah?sn=ABC-124", "localhost", WorklistStatus.Open, validationListActions, new SerializableProcessInstance("", new Guid(), 0, "Fake", "Accounts", "#ABC-124", "Fake\\Accounts", "", 2, TodayToUniversal, ProcessInstance.Status.Active, 275, processDataFields, processXMLFields), new SerializableActivityInstance("", "", "Validation", 2, 0, TodayToUniversal, activityDataFields, activityXMLFields), new SerializableEventInstance("Validation UI", 0, "", "", 2, TodayToUniversal), "domain/user"));


            //Add a big one that contains escaped HTML codes to test
            Today = DateTime.Today.AddDays(200);
            // Every remaining item in this call is dated 200 days ahead.
            TodayToUniversal = Today.ToUniversalTime();

            //Create a new list of actions for the item
            validationListActions = new List<SerializableWorkListItem.SerializableAction>();
            validationListActions.Add(new SerializableWorkListItem.SerializableAction("Brush Teeth", "", true));
            validationListActions.Add(new SerializableWorkListItem.SerializableAction("Eat Cheese", "", true));

            // This item passes an empty process data field list but keeps the process XML fields.
            CurrentList.WorkList.Add(new SerializableWorkListItem("ABC-523", "http://blah?sn=ABC-523", "localhost", WorklistStatus.Available, validationListActions, new SerializableProcessInstance("", new Guid(), 0, "Fake", "New Document", "#ABC-523", "Fake\\New Document", "", 0, TodayToUniversal, ProcessInstance.Status.Active, 8, new List<SerializableDataField>(), processXMLFields), new SerializableActivityInstance("", "", "Manager Approval", 0, 0, TodayToUniversal, activityDataFields, activityXMLFields), new SerializableEventInstance("Client Event", 0, "", "", 0, TodayToUniversal), "domain/user"));


            //Create a new list of actions for the item
            workListActions = new List<SerializableWorkListItem.SerializableAction>();
            workListActions.Add(new SerializableWorkListItem.SerializableAction("Approve", "", true));
            workListActions.Add(new SerializableWorkListItem.SerializableAction("Reject", "", true));

            // Both process field lists are empty for this item and for the next one.
            CurrentList.WorkList.Add(new SerializableWorkListItem("ABC-531", "http://blah?sn=ABC-531", "localhost", WorklistStatus.Available, workListActions, new SerializableProcessInstance("", new Guid(), 0, "Fake", "New Document", "#ABC-531", "Fake\\New Document", "", 1, TodayToUniversal, ProcessInstance.Status.Active, 275, new List<SerializableDataField>(), new List<SerializableDataField>()), new SerializableActivityInstance("", "", "Manager Approval", 1, 0, TodayToUniversal, activityDataFields, activityXMLFields), new SerializableEventInstance("Client Event", 0, "", "", 1, TodayToUniversal), "domain/user"));

            //Create a new list of actions for the item
            validationListActions = new List<SerializableWorkListItem.SerializableAction>();
            validationListActions.Add(new SerializableWorkListItem.SerializableAction("Refer", "", true));
            validationListActions.Add(new SerializableWorkListItem.SerializableAction("Decline", "", true));
            validationListActions.Add(new SerializableWorkListItem.SerializableAction("Approve", "", true));

            // Its folder path is Fake\\Accounts while its process name stays New Document.
            CurrentList.WorkList.Add(new SerializableWorkListItem("ABC-524", "http://blah?sn=ABC-524", "localhost", WorklistStatus.Open, validationListActions, new SerializableProcessInstance("", new Guid(), 0, "Fake", "New Document", "#ABC-524", "Fake\\Accounts", "", 2, TodayToUniversal, ProcessInstance.Status.Active, 275, new List<SerializableDataField>(), new List<SerializableDataField>()), new SerializableActivityInstance("", "", "Validation", 2, 0, TodayToUniversal, activityDataFields, activityXMLFields), new SerializableEventInstance("Validation UI", 0, "", "", 2, TodayToUniversal), "domain/user"));
        }

        /// <summary>
        /// Builds a fresh list, appends the seven sample items Repeats times and returns the
        /// serialized list; with Repeats = 3 the list holds 21 items, and with zero or a negative
        /// count the loop never runs and an empty list is serialized.
        /// </summary>
        private string GetTestData(int Repeats)
        {
            int i;
            SerializableWorkList newWorkList = new SerializableWorkList();

            for (i = 0; i < Repeats; i++)
            {
                AddMoreItemsToList(ref newWorkList);
            }
            return newWorkList.Serialize();
        }

        #endregion

        #region Callback

        /// <summary>
        /// Leaves the connection state at its defaults: not connected, start row 1, row index 0 and
        /// no source field.
        /// </summary>
        public TaskListControlPage()
            : base()
        {
        }

        /// <summary>
        /// Restores paging and row selection from a connection state; PageIndex goes into _startRow
        /// and replaces its default of 1.
        /// </summary>
        public TaskListControlPage(RowConnectionState state)
            : base()
        {
            _isConnected = state.IsConnected;
            _startRow = state.PageIndex;
            _rowIndex = state.RowIndex;
            _sourceField = state.SourceField;
        }

        public ResourceManager MyResources
        {
            // Looks up the resource manager on every read; this control keeps no copy of it.
            get { return Resources.GetAvailableResources(); }
        }

        public TaskListConfigurationProperties Configuration
        {
            // Write-only: stores the configuration, fills its missing values, then copies paths
            // and input styles into the child controls and builds the search drop-down. A null
            // value throws at FillMissingValues.
            set
            {
                CurrentConfiguration = value;
                // Runs before any value is read, so the paths and styles below see the filled-in
                // values; value and CurrentConfiguration are the same reference.
                CurrentConfiguration.FillMissingValues();

                txtImagesPath.Text = value.ImageFolderRelativePath;
                txtASPPath.Text = value.ASPFolderRelativePath;

                txtQuickSearch.CssClass = CurrentConfiguration.Styles.Input;
                ddlColumns.CssClass = CurrentConfiguration.Styles.Input;
                ddlBatch.CssClass = CurrentConfiguration.Styles.Input;

                SetupSearchDropDown(CurrentConfiguration);
            }
        }

        public bool IsUserScope
        {
            get { return _isUserScope; }
            set { _isUserScope = value; }
        }

        /// <summary>
        /// Returns the configured script folder or a culture-specific default; with UI culture LCID
        /// 1033 and no configuration the result is /_layouts/1033/.
        /// </summary>
        public string GetJavascriptPath()
        {
            if (CurrentConfiguration != null)
            {
                return CurrentConfiguration.JavascriptFolderRelativePath;
            }
            else
            {
                return "/_layouts/" + System.Threading.Thread.CurrentThread.CurrentUICulture.LCID.ToString() + "/";
            }
        }
        /// <summary>
        /// Unlike the script and style paths, the fallback image folder does not depend on the UI
        /// culture.
        /// </summary>
        public string GetImagePath()
        {
            if (CurrentConfiguration != null)
            {
                return CurrentConfiguration.ImageFolderRelativePath;
            }
            else
            {
                return "/_layouts/Images/";
            }
        }
        /// <summary>
        /// With LCID 1033 and no configuration this returns /_layouts/1033/styles/.
        /// </summary>
        public string GetStyleSheetPath()
        {
            if (CurrentConfiguration != null)
            {
                return CurrentConfiguration.CSSFileRelativePath;
            }
            else
            {
                return "/_layouts/" + System.Threading.Thread.CurrentThread.CurrentUICulture.LCID.ToString() + "/styles/";
            }
        }

        /// <summary>
        /// Copies server, connection, path and label settings into the inner OOO control before it
        /// handles a callback; CurrentConfiguration must already be set, since it is dereferenced
        /// without a check.
        /// </summary>
        public void SetConfigTaskListOOOControl()
        {
            //Set the Configuration Parameters in the ChildControl-----------------------
            InnerOOOControl.K2Server = CurrentConfiguration.K2Server;
            InnerOOOControl.K2HostServer = CurrentConfiguration.K2HostServerName;
            // Convert.ToUInt16 throws if the configured port cannot be turned into a value from 0
            // to 65535.
            InnerOOOControl.K2HostServerPort = Convert.ToUInt16(CurrentConfiguration.K2HostServerPort);
            InnerOOOControl.ConnectionString = CurrentConfiguration.ConnectionString;
            InnerOOOControl.StateObject = _stateObjectID;
            InnerOOOControl.ParentUniqueId = this.UniqueID;
            // Read from the authenticationMode app setting; a missing key yields null.
            InnerOOOControl.AuthentificationMode = System.Configuration.ConfigurationManager.AppSettings["authenticationMode"];
            InnerOOOControl.ImagePath = GetImagePath();
            InnerOOOControl.JavascriptPath = GetJavascriptPath();
            InnerOOOControl.StyleSheetPath = GetStyleSheetPath();
            InnerOOOControl.RenderTabs = true;
            InnerOOOControl.SecurityLabel = CurrentConfiguration.SecurityLabel;
            // True whenever the divider style is anything but the empty string, null included.
            InnerOOOControl.RenderLayoutTab = (CurrentConfiguration.Styles.TableHeaderCellDivider != "") ? true : false;

            // Preset the ManagedUser attribute
            if (CurrentConfiguration.Criteria.ManagedUser != null)
            {
                // When ManagedUser is null, the inner control keeps whatever UserName it already
                // had.
                InnerOOOControl.UserName = CurrentConfiguration.Criteria.ManagedUser;
            }
        }

        #endregion

        #region ICallbackEventHandler Members

        /// <summary>
        /// This code is run in the callback context, while GetCallbackResult is run in the reply context, but both are the same object.
        /// Therefore server variables used in the callback event are available in the reply context, but NOT if the callback event isn't fired.
        /// In the normal asp.net lifecycle, events are fired as well as load, whereas in the callback context, you can have an empty query string
        /// which means nothing is fired - therefore the GetCallbackResult method must set variables to their default if they need to be
        /// </summary>

        #region callback event

        public void RaiseCallbackEvent(string eventArgument)
        {
            // The argument is read as key~value pairs separated by |. For
            // OOOAction~Save|Page~2|Page~3 the dictionary holds OOOAction=Save and Page=2: later
            // duplicates are dropped, a part without ~ is skipped, and for a~b~c only b is kept as
            // the value.
            Dictionary<string, string> EventArguments = new Dictionary<string, string>();
            string[] innerArguments;

            //populate the dictionary with all the querystrings
            foreach (string arg in eventArgument.Split(new string[1] { "|" }, StringSplitOptions.None))
            {
                string[] bits = arg.Split(new string[1] { "~" }, StringSplitOptions.None);

                if (bits.Length > 1)
                {
                    //Allow only unique keys
                    if (EventArguments.ContainsKey(bits[0]) == false)
                    {
                        EventArguments.Add(bits[0], bits[1]);
                    }
                }
            }

            string taskListOOOReturnResult = "";

            // Only callbacks carrying an OOOAction key reach the inner control, which receives the
            // raw, unparsed argument string.
            if (EventArguments.ContainsKey("OOOAction"))
            {
                SetConfigTaskListOOOControl();

                //Jump Back to handle in OOO Control -------------------------------
                InnerOOOControl.RaiseCallbackEvent(eventArgument);
                taskListOOOReturnResult = InnerOOOControl.GetCallbackResult();
                     
                // An exception marker from the inner control is returned as it is, and the quick
                // search is skipped.
                if (taskListOOOReturnResult.Contains("[pageexceptionthrown]"))
                {
                    _returnResult = taskListOOOReturnResult;
                    return;
                }
            }

            PerformQuickSearch(EventArguments);

            // An empty _returnResult after the quick search means the reply is only the OOO
            // result, which is itself empty when no OOOAction was sent.
            if (_returnResult != "")
            {
                // The login marker is turned into a RedirectToLogin reply instead of being parsed
                // as XML.
                if (_returnResult == "[redirecttologin]")
                {
                    _returnResult = ConstructReturnResult("RedirectToLogin", string.Empty);
                    return;
                }

                //Formatting the XML return variable-------------------------------
                System.Xml.XmlDocument newDoc = new System.Xml.XmlDocument();
                // LoadXml throws an XmlException if the reply is not well-formed XML.
                newDoc.LoadXml(_returnResult);
                System.Xml.XmlNode returnNode = newDoc.SelectSingleNode("Info/Data");

                if (returnNode != null)
                {
                    System.Xml.XmlNode CDataNode = newDoc.CreateNode(System.Xml.XmlNodeType.CDATA, "Data", "");
                    // The Data element's text followed by the OOO result is wrapped in CDATA so
                    // that markup in it stays plain text; with text abc and OOO result xyz the
                    // element becomes <Data><![CDATA[abcxyz]]></Data>.
                    CDataNode.Value = returnNode.InnerText + taskListOOOReturnResult;

                    // RemoveAll also drops any attributes on Data before the CDATA child is added.
                    returnNode.RemoveAll();
                    returnNode.AppendChild(CDataNode);
                    _returnResult = newDoc.OuterXml;
                }
                else
                {
                    // A reply without an Info/Data node is replaced by an error reply, and the OOO
                    // result is dropped.
                    _returnResult = ConstructReturnResult("ShowError", packException("Result returned is invalid", "error"));
                    return;
                }
            }
            else
            {
                _returnResult = taskListOOOReturnResult;
            }

            return;
        }
        #endregion

        #region CallbackReply

        /// <summary>
        /// Returns whatever RaiseCallbackEvent last left in _returnResult, or the empty initial
        /// value if it has not run on this object.
        /// </summary>
        public string GetCallbackResult()
        {
            return _returnResult;
        }

        #endregion

        #endregion

        #region State Keeping

        /// <summary>
        /// Passed to the inner OOO control as StateObject; it may be null.
        /// </summary>
        public string StateObjectID
        {
            get { return _stateObjectID; }
            set { _stateObjectID = value; }
        }

        #endregion

        #region Custom Properties

        public string WebPartID
        {
            set { _stateWebPartID = value; }
        }
        /// <summary>
        /// When false, OnLoad marks the response as not cacheable.
        /// </summary>
        public bool AllowPageCache
        {
            get { return _canCache; }
            set { _canCache = value; }
        }

        public SerializableFilter Filter
        {
            set { filter = value; }
        }

        public string FilterByFields
        {
            set { _extraFilters = value; }
        }

        public bool InDesignMode
        {
            set { inDesignMode = value; }
        }
        #endregion

        #region Constructor / Destructor / Cleanup

        /// <summary>
        /// The finalizer passes false, so only the disposed check runs and no managed members are
        /// touched.
        /// </summary>
        ~TaskListControlPage()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases managed members, then suppresses finalization and marks the control disposed so
        /// that later calls do nothing.
        /// </summary>
        public override void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            disposed = true;
        }

        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // The configuration and filter are set to null after disposal, so the path
                    // getters return their default paths from then on.
                    if (CurrentConfiguration != null)
                    {
                        CurrentConfiguration.Dispose();
                        CurrentConfiguration = null;
                    }

                    if (filter != null)
                    {
                        filter.Dispose();
                        filter = null;
                    }

                    // The child input controls are disposed, but their fields keep referring to
                    // them.
                    if (txtImagesPath != null) txtImagesPath.Dispose();
                    if (txtASPPath != null) txtASPPath.Dispose();
                    if (txtQuickSearch != null) txtQuickSearch.Dispose();
                    if (ddlColumns != null) ddlColumns.Dispose();
                    if (ddlBatch != null) ddlBatch.Dispose();
                    if (ddlFilter != null) ddlFilter.Dispose();
                    if (ddlColumnSet != null) ddlColumnSet.Dispose();
                    if (ddlDateFormat != null) ddlDateFormat.Dispose();
                    if (ddlSmallGroupBy != null) ddlSmallGroupBy.Dispose();
                    if (ddlNormalGroupBy != null) ddlNormalGroupBy.Dispose();
                    if (ddlDetailGroupBy != null) ddlDetailGroupBy.Dispose();
                    if (ddlCustomGroupBy != null) ddlCustomGroupBy.Dispose();
                    if (txtRealColumnSettings != null) txtRealColumnSettings.Dispose();
                }
            }
        }

        #endregion

        #region Event Handling
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (!AllowPageCache)
            {
                this.Page.Response.CacheControl = "no-cache";
                this.Page.Response.AddHeader("Pragma", "no-cache");
                this.Page.Response.Expires = -1;
                this.Page.Response.Cache.SetNoStore();
            }
        }

        #endregion
    }
}
