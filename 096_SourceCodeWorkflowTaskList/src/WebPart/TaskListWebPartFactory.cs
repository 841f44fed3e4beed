/*
 * Hosts a task-list control as a SharePoint web part, and also acts as a row provider for web part
 * connections. CreateChildControls loads this part's saved filter through SmartObjectClient and
 * falls back to a built-in default filter. It then applies site settings and builds the
 * TaskListControlPage, handing it the shared Configuration and the filter. Configuration is built
 * lazily from SerializedConfiguration or from default settings, and every step reads the same
 * cached instance. A one-row DataTable holds two URL values. When the part is connected, the
 * control's RowDataBound event overwrites that row, and GetRowData passes it to the consumer. The
 * connected flag and the row position live in ViewState, and OnLoad clears the flag on every
 * request that is not a callback.
 */
namespace SourceCode.Workflow.TaskList.WebPart
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing.Design;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using Client;
    using General;
    using PageCodeBehind;
    using K2Factory.Serializable;

    public class TaskListWebPartFactory : WebPart, IWebEditable, IWebPartRow
    {
        #region members

        /// <summary>
        /// Cached settings. The Configuration getter creates them on first read, from
        /// mSerializedSettings or from defaults, and reuses them after that.
        /// </summary>
        private Configuration.TaskListConfigurationProperties mConfiguration;
        /// <summary>
        /// Child control, created once by CreateTheControl; later calls remove it and add the same
        /// instance again.
        /// </summary>
        private TaskListControlPage _control;
        private WebPartVerbCollection _verbs;
        /// <summary>
        /// Backing string for SerializedConfiguration. It is read only while mConfiguration is
        /// still null.
        /// </summary>
        private string mSerializedSettings;
        /// <summary>
        /// Row source for connected consumers. GetRowData and Schema both read its first
        /// default-view row.
        /// </summary>
        private System.Data.DataTable _table;
        private bool _isDirty;
        private bool _isConnected;
        /// <summary>
        /// Hidden text box. Its client ID is given to the control as StateObjectID, and OnPreRender
        /// copies FilterCriteria into it; view state is off, so the value is written fresh on each
        /// request.
        /// </summary>
        private TextBox oText;
        /// <summary>
        /// Serialized filter XML, taken either from the saved user data or from the built-in
        /// default.
        /// </summary>
        private string _filterCriteria;
        private RowConnectionState state;

        #endregion

        /// <summary>
        /// Seeds the table with two columns and one row of empty strings, so DefaultView[0] already
        /// exists for GetRowData and Schema before any row is bound.
        /// </summary>
        public TaskListWebPartFactory()
        {
            Title = "K2 Worklist";
            oText = new TextBox();
            oText.EnableViewState = false;
            _table = new System.Data.DataTable();
            _table.TableName = "Navigation URL Values";
            _table.Columns.Add("Worklist Item URL");
            _table.Columns.Add("View Flow URL");
            System.Data.DataRow _datarow = _table.NewRow();
            _datarow["Worklist Item URL"] = "";
            _datarow["View Flow URL"] = "";
            _table.Rows.Add(_datarow);
            
        }
        #region Methods

        /// <summary>
        /// Pushes the current Configuration to the control if it exists. When refresh is true, it
        /// redirects to the same app-relative path, passing false so the Redirect call does not end
        /// the response itself.
        /// </summary>
        public void Reconfigure(bool refresh)
        {
            if (_control != null)
            {
                _control.Configuration = this.Configuration;
            }
            if (refresh == true)
            {
                String _path = Page.Request.AppRelativeCurrentExecutionFilePath;
                Page.Response.Redirect(_path, false);
            }

        }

        public void OnRefresh(object sender, WebPartEventArgs e)
        {
        }

        private void AddError(string errorMsg)
        {
            Label l = new Label();
            l.Font.Bold = true;
            l.CssClass = "ms-error";
            // The two-character sequence backslash-n, not a real newline, is turned into a <br>
            // tag. The label is appended after the existing child controls.
            l.Text = errorMsg.Replace("\\n", "<br>") + "<br>";
            this.Controls.Add(l);
        }

        private void SetConfiguration()
        {
            // Overwrites these values on every call. The theme CSS comes from the current
            // SharePoint web, and the page folder is the current web URL plus a layouts path, so a
            // live SharePoint context is required.
            this.Configuration.IsInSharePoint = true;
            this.Configuration.CanSaveFilters = true;
            this.Configuration.CSSFileRelativePath = Microsoft.SharePoint.SPContext.Current.Web.ThemeCssUrl;
            this.Configuration.ASPFolderRelativePath = SourceCode.SharePoint.K2SPContext.GetCurrentWebUrl() + "_layouts/K2/Tasklist/";
        }

        private void CreateTheControl()
        {
            try
            {
                // On a repeat call the existing control is detached and re-added rather than
                // rebuilt, so the connected or unconnected choice made the first time stays in
                // force.
                if (_control != null)
                {
                    Controls.Remove(_control);
                }
                else
                {
                    if (IsConnected)
                    {
                        // A connected control receives the stored RowConnectionState and the
                        // RowDataBound handler, so each bound row flows into _table.
                        _control = new TaskListControlPage(RowConnectionState);
                        _control.RowDataBound += _control_RowDataBound;
                    }
                    else
                    {
                        _control = new TaskListControlPage();
                    }
                }

                // Columns are derived from ColumnLayout only when they are not already set.
                if (this.Configuration.Columns == null)
                {
                    this.Configuration.Columns = SourceCode.Workflow.TaskList.Configuration.TaskListConfigurationProperties.RetrieveColumnSet(this.Configuration.ColumnLayout);
                }

                _control.Configuration = this.Configuration;
                _control.IsUserScope = IsUserScope;
                // An empty FilterCriteria leaves the control's Filter untouched.
                if(!string.IsNullOrEmpty(this.FilterCriteria))
                {
                    _control.Filter = SerializableFilter.Deserialize(this.FilterCriteria);
                }
                _control.StateObjectID = oText.ClientID;
                _control.WebPartID = WebPartID;
                _control.AllowPageCache = false;
                Controls.Add(_control);
            }
            catch (Exception ex)
            {
                // The failure is logged and an error message is rendered in place of the control,
                // so the rest of the page still renders.
                EventLogFactory.WriteError("Problem initializing TaskListWebPartFactory.", ex);
                Controls.Add(new LiteralControl(string.Format("<b>Error:</b> unable to load {0}<br /><b>Details:</b> {1}", "/_layouts/tasklist/tasklist.ascx", ex.Message)));
            }
        }

        public override WebPartVerbCollection Verbs
        {
            get
            {
                try
                {
                    // Builds the verb list once and caches it; an empty cached collection also
                    // triggers a rebuild. The single Refresh verb is wired to OnRefresh.
                    if (_verbs == null || _verbs.Count < 1)
                    {
                        ArrayList verbs = new ArrayList();
                        WebPartVerb refresh = new WebPartVerb("RefreshHandler", new WebPartEventHandler(this.OnRefresh));
                        refresh.Description = "Refresh the list of Tasks by requesting the most recent list from K2.net";
                        refresh.Text = "Refresh";
                        refresh.ImageUrl = "/_layouts/images/refresh.gif";
                        verbs.Add(refresh);
                        _verbs = new WebPartVerbCollection(verbs);
                    }
                    return _verbs;
                }
                catch (Exception ex)
                {
                    EventLogFactory.WriteError("Problem setting up TaskListWebPartFactory Verbs (the set of menu options).", ex);
                    throw;
                }
            }

        }

        private string GetUserData()
        {
            string output = string.Empty;
            
            try
            {
                // The filter is keyed by WebPartID and the current user. The last argument is
                // false under user personalization scope and true otherwise.
                using (SmartObjectClient s = new SmartObjectClient(this.Configuration.K2HostServerName, this.Configuration.K2HostServerPort))
                {
                    if (IsUserScope)
                    {
                        output = s.LoadFilter(WebPartID, Utils.GetCurrentUser(this.Configuration), false);
                    }
                    else
                    {
                        output = s.LoadFilter(WebPartID, Utils.GetCurrentUser(this.Configuration), true);
                    }
                }


            }
            catch (Exception ex)
            {
                //bad things happen but do not pitch an exception to caller
                EventLogFactory.WriteError("Problem getting user data for the TaskListWebPartFactory.", ex);
            }
            // Returns an empty string on any failure, which CreateChildControls treats as no saved
            // filter.
            return output;
        }

        /// <summary>
        /// Create child controls
        /// </summary>
        protected override void CreateChildControls()
        {
            try
            {

                // Each call replaces the criteria object with a fresh one that has NoData set and
                // platform "ASP".
                this.Configuration.Criteria = new WorklistCriteria();
                this.Configuration.Criteria.Platform = "ASP";
                this.Configuration.Criteria.NoData = true;
                String getFilter = GetUserData();
                // A loaded filter replaces FilterCriteria only when it is non-empty, so a value
                // already set on the property survives an empty or failed load.
                if (!string.IsNullOrEmpty(getFilter))
                {
                    FilterCriteria = getFilter;
                }
                // An empty string and a filter element with no items both count as missing. The
                // fallback has four items (status Available or Open, owner Me or Other), is named
                // Default, and is flagged as the default filter.
                if (string.IsNullOrEmpty(FilterCriteria) || FilterCriteria == "<SerializableFilter xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"></SerializableFilter>")
                {
                    FilterCriteria = "<SerializableFilter xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><SerializableFilterItem><FilterCriteria><SerializableFilterCriteriaItem><Field>Worklist Item Status</Field><Compare>Equals</Compare><Logical>Or</Logical><FieldValue xsi:type=\"xsd:string\">Available</FieldValue><Counter>1</Counter><Type>2</Type></SerializableFilterCriteriaItem><SerializableFilterCriteriaItem><Field>Worklist Item Status</Field><Compare>Equals</Compare><Logical>Or</Logical><FieldValue xsi:type=\"xsd:string\">Open</FieldValue><Counter>2</Counter><Type>2</Type></SerializableFilterCriteriaItem><SerializableFilterCriteriaItem><Field>Worklist Item Owner</Field><Compare>Equals</Compare><Logical>And</Logical><FieldValue xsi:type=\"xsd:string\">Me</FieldValue><Counter>3</Counter><Type>2</Type></SerializableFilterCriteriaItem><SerializableFilterCriteriaItem><Field>Worklist Item Owner</Field><Compare>Equals</Compare><Logical>Or</Logical><FieldValue xsi:type=\"xsd:string\">Other</FieldValue><Counter>4</Counter><Type>2</Type></SerializableFilterCriteriaItem></FilterCriteria><FilterName>Default</FilterName><DefaultFilter>true</DefaultFilter></SerializableFilterItem></SerializableFilter>";
                }
                // Order matters here. The hidden box is added before the control, and
                // SetConfiguration runs before CreateTheControl, so the control receives the site
                // paths.
                oText.Style.Add("display", "none");
                Controls.Add(oText);
                SetConfiguration();
                CreateTheControl();
                base.CreateChildControls();
            }
            catch (Exception ex)
            {
                EventLogFactory.WriteError("Problem creating TaskListWebPartFactory Child Controls.", ex);
                throw;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Callbacks keep the connected flag; every other request resets it to false.
            // GetConnectionInterface sets it back to true.
            if(!Page.IsCallback)
            {
                IsConnected = false;
            }
        }

        /// <summary>
        /// Overrides the PreRender event for the TaskListWebPartFactory.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            
            // Written on every render, because the text box keeps no view state.
            oText.Text = FilterCriteria;
            base.OnPreRender(e);
            if (WebPartManager != null)
            {
                // The control is told it is in design mode when the page is in Edit or Design
                // display mode.
                _control.InDesignMode = WebPartManager.DisplayMode.Name == "Edit" || WebPartManager.DisplayMode.Name == "Design";
            }
        }

        /// <summary>
        /// Overrides the standard Render method for the TaskListWebPartFactory.
        /// </summary>
        /// <param name="writer">The HTML text writer object</param>
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
        }

        /// <summary>
        /// Overrides the Dispose() method for the TaskListWebPartFactory.
        /// </summary>
        public override void Dispose()
        {
            // Releases the child control, the text box and the configuration, then drops the
            // cached string and verbs before the base class disposes.
            Dispose(true);
            base.Dispose();
        }

        /// <summary>
        /// Custom dispose/GC method, used to release resources held within events etc.
        /// </summary>
        /// <param name="disposing">True if called from Dispose()</param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_control != null)
                {
                    _control.Dispose();
                }
                if (oText != null)
                {
                    oText.Dispose();
                }
                if (mConfiguration != null)
                {
                    mConfiguration.Dispose();
                }
                if (mSerializedSettings != null)
                {
                    mSerializedSettings = null;
                }
                if (_verbs != null)
                {
                    _verbs = null;
                }
                GC.SuppressFinalize(this);
            }
        }

        #endregion

        #region Methods needed for sharepoint only

        
        public bool IsUserScope
        {
            get
            {
                // True only under user personalization scope. It is false when there is no
                // WebPartManager, and that also selects the shared-filter flag in GetUserData.
                return (WebPartManager != null && WebPartManager.Personalization.Scope == System.Web.UI.WebControls.WebParts.PersonalizationScope.User);
            }
        }
        

        private string WebPartID
        {
            get
            {
                // Combining the client ID with the SharePoint web's ID keys saved filters per part
                // and per site. For example, "ctl00_g1" plus "_" plus the web's GUID.
                return this.ClientID + "_" + Microsoft.SharePoint.SPContext.Current.Web.ID;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Obtains a TaskListConfigurationProperties instance that represents the current web part settings.
        /// </summary>
        internal Configuration.TaskListConfigurationProperties Configuration
        {
            get
            {
                try
                {
                    // Serialized settings take priority over defaults. Once mConfiguration is
                    // built, later changes to SerializedConfiguration have no effect on it.
                    if (this.mConfiguration == null)
                    {
                        if (this.mSerializedSettings != null)
                        {
                            this.mConfiguration = SourceCode.Workflow.TaskList.Configuration.TaskListConfigurationProperties.Deserialize(this.mSerializedSettings);
                        }
                        else
                        {
                            this.mConfiguration = new Configuration.TaskListConfigurationProperties();
                            // The default path fills a new instance by reference through
                            // SharepointManager.
                            PageCodeBehind.SharepointManager.GetDefaultSettings(ref this.mConfiguration);
                        }
                    }
                    return mConfiguration;
                }
                catch (Exception ex)
                {
                    // Any failure is logged and rethrown, so callers such as CreateChildControls
                    // see the exception.
                    EventLogFactory.WriteError("Problem getting Configuration property in TaskListWebPartFactory.", ex);
                    throw;
                }
            }

            set
            {
                try
                {
                    this.mConfiguration = value;
                }
                catch (Exception ex)
                {
                    EventLogFactory.WriteError("Problem setting Configuration property in TaskListWebPartFactory.", ex);
                    throw;
                }
            }
        }

        #endregion

        #region IWebEditable Members

        EditorPartCollection IWebEditable.CreateEditorParts()
        {
            try
            {
                List<EditorPart> editors = new List<EditorPart>();

                // Chooses editors by the initial personalization scope: Shared gets the main,
                // worklist and column editors, and any other scope gets only EmptyEditor.
                if (WebPartManager.Personalization.InitialScope == PersonalizationScope.Shared)
                {
                    editors.Add(new Editors.MainPropertiesEditor());
                    editors.Add(new Editors.WorklistEditor());
                    editors.Add(new Editors.ColumnEditor());
                }
                else
                {
                    editors.Add(new Editors.EmptyEditor());
                }

                return new EditorPartCollection(editors);
            }
            catch (Exception ex)
            {
                EventLogFactory.WriteError("Problem Creating Editor Parts in TaskListWebPartFactory.", ex);
                throw;
            }
        }

        object IWebEditable.WebBrowsableObject
        {
            get
            {
                try
                {
                    // The part itself is the object whose properties the editors browse and set.
                    return this;
                }
                catch (Exception ex)
                {
                    EventLogFactory.WriteError("Problem getting WebBrowsableObject property in TaskListWebPartFactory.", ex);
                    throw;
                }
            }
        }

        #endregion

        #region Properties
        /// <summary>
        /// Holds the filter XML. CreateChildControls fills it, CreateTheControl deserializes it,
        /// and OnPreRender copies it into the hidden box.
        /// </summary>
        public string FilterCriteria
        {
            get
            {
                return _filterCriteria;
            }
            set
            {
                _filterCriteria = value;
            }
        }
        public string SerializedConfiguration
        {
            get
            {
                // The setter only stores the string. It takes effect only while Configuration has
                // not yet been built.
                return mSerializedSettings;
            }
            set
            {
                mSerializedSettings = value;
            }

        }

        internal RowConnectionState RowConnectionState
        {
            get
            {
                // On first read it creates a state with values 1 and 0, the current IsConnected
                // and WorklistItemUrl, and stores it in ViewState. Later reads in this request and
                // on postbacks return the stored object.
                if (ViewState["RowConnectionState"] != null)
                {
                    return (RowConnectionState)ViewState["RowConnectionState"];
                }
                state = new RowConnectionState(1, 0, IsConnected, SourceCode.Workflow.TaskList.SourceField.WorklistItemUrl);
                ViewState["RowConnectionState"] = state;
                return state;
            }
            set { ViewState["RowConnectionState"] = value; }
        }

        internal bool IsConnected
        {
            get
            {
                // A missing ViewState entry reads as false.
                return ViewState["IsConsumerConnected"] != null && (bool)ViewState["IsConsumerConnected"];
            }
            set
            {
                ViewState["IsConsumerConnected"] = value;
            }
        }
        #endregion

        #region IWebPartRow Members
        // IWebParSource consumer implementation (called by ASP.NET package at design time)
        [ConnectionProvider("Row")]
        public IWebPartRow GetConnectionInterface()
        {
            // called at design time: do whatever you can to proceed with design time
            // connections (do not throw an exception!).  You can only provide default data.
            IsConnected = true;
            // Marks the part as connected and returns itself as the row provider.
            return this;
        }

        // GetRowData method: This is called to get a callback method.
        public void GetRowData(RowCallback callback)
        {
            if (_table != null)
            {
                // Always sends the first default-view row. The constructor and
                // _control_RowDataBound both leave exactly one row in the table.
                System.Data.DataRowView row = _table.DefaultView[0];
                // the callback is sent the row for rendering and will also verify schemas.
                callback(row);
            }
        }

        // IWebPartRow Schema property: called just prior to GetRowData
        public System.ComponentModel.PropertyDescriptorCollection Schema
        {
            get
            {
                if (_table != null)
                {
                    // Built from the same row view, so the consumer sees the table's column names
                    // as its schema.
                    return System.ComponentModel.TypeDescriptor.GetProperties(_table.DefaultView[0]);
                }
                return null;
            }
        }

        private void _control_RowDataBound(object sender, RowSelectionArgs e)
        {
            //store the rowdata (the datarowview that was originally passed to the datasource that the tasklist is bound to, e.g. data provider web part in source bucket)
            
            RowConnectionState.PageIndex = e.PageIndex;
            // Records the selected page and row positions in the stored connection state.
            RowConnectionState.RowIndex = e.RowIndex;
            // Replaces the single row. Values fill columns by position, so e.RowData must hold at
            // most two entries; a third would index past the last column and throw.
            _table.Rows.Clear();
            int i = 0;
            System.Data.DataRow row = _table.NewRow();
            foreach (string col in e.RowData)
            {
                row[i] = col;
                i++;
            }
            _table.Rows.Add(row);

        }
        #endregion
    }
}
