/*
 * Serves requests from the process delete page. It reports what deleting a process definition
 * would affect, or carries out the deletion. Page_Load reads PageType and its parameters from the
 * form or query string, impersonates the caller unless forms authentication is set, and dispatches
 * to one action. It can list dependencies as an HTML grid, export the same checks as CSV, delete
 * the process definition or delete its reporting SmartObjects. The dependency checks cover
 * integration XML fields, IPC orphans, running instances, reporting SmartObjects and event bus
 * events. Three management clients are created and connected on first use through properties that
 * share host fields, and are disposed when the request ends.
 */
using System;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.IO;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.Management;
using WorkflowProcess = SourceCode.Workflow.Management.Process;
using WorkflowDeleteOption = SourceCode.Workflow.Management.ProcessDeleteOption;
using SmartObjectDeleteOption = SourceCode.SmartObjects.Management.ProcessDeleteOption;
using System.Collections.Generic;
using SmartObjectInfo = SourceCode.SmartObjects.Management.SmartObjectInfo;
using SPIntegrationClient = SourceCode.SmartObjects.Services.SmartBox.Management.SPIntegrationClient;
using DataAccessLayer = SourceCode.SmartObjects.Services.SmartBox.Management.DataAccessLayer;
using ConnectionClass = SourceCode.SmartObjects.Services.SmartBox.Management.Connection;

public class Management_Plugins_K2Server_Pages_PageAjax_ProcessDelete : System.Web.UI.Page
{
    #region Class Fields
    /// <summary>
    /// Clients created lazily and reached only through the properties below, so each is connected
    /// before use; Page_Load's finally disposes all three.
    /// </summary>
    private WorkflowManagementServer workflowAPI;
    private SourceCode.EventBus.Management.Client eventBusAPI;
    private SmartObjectManagementServer smartObjectAPI;
    /// <summary>
    /// Set in Page_Load before any API property is read, because OpenServerConnection builds its
    /// connection string from these two values.
    /// </summary>
    private string hostServerName;
    private string hostServerPort;
    /// <summary>
    /// Running data-row index that gives each rendered row and its image and text elements a
    /// distinct id; starts at 0 for each page instance.
    /// </summary>
    private int _gridCounter = 0;
    #endregion

    #region Open Server Connections

    /// <summary>
    /// Returns the same client it was given, made ready for calls. A null client passes through
    /// unchanged. A client without a connection object is disposed and given a new one. Any
    /// connection that is not yet connected is opened against hostServerName and hostServerPort, so
    /// an empty or non-numeric port throws here.
    /// </summary>
    private SourceCode.Hosting.Client.BaseAPI.BaseAPI OpenServerConnection(SourceCode.Hosting.Client.BaseAPI.BaseAPI serverConnection)
    {
        if (serverConnection != null)
        {
            if (serverConnection.Connection == null)
            {
                ConnectionClass.DisposeOfBaseApi(serverConnection);
                serverConnection.CreateConnection();
            }

            if (!serverConnection.Connection.IsConnected)
            {
                serverConnection.Connection.Open(ConnectionClass.GetConnectionString(hostServerName, UInt32.Parse(hostServerPort)));
            }
        }

        return serverConnection;
    }

    #endregion

    #region Api Lookup Properties

    private WorkflowManagementServer WorkflowAPI
    {
        get
        {
            // The ?? creates the client on first access; later reads reuse the instance and reopen
            // it only if its connection was dropped.
            workflowAPI = (WorkflowManagementServer) OpenServerConnection(workflowAPI ?? new WorkflowManagementServer());
            return workflowAPI;
        }
    }

    private SourceCode.EventBus.Management.Client EventBusAPI
    {
        get
        {
            // Same create-and-connect pattern as WorkflowAPI, for the event bus client.
            eventBusAPI = (SourceCode.EventBus.Management.Client) OpenServerConnection(eventBusAPI ?? new SourceCode.EventBus.Management.Client());
            return eventBusAPI;
        }
    }

    private SmartObjectManagementServer SmartObjectAPI
    {
        get
        {
            smartObjectAPI = (SmartObjectManagementServer) OpenServerConnection(smartObjectAPI ?? new SmartObjectManagementServer());
            return smartObjectAPI;
        }
    }

    #endregion

    #region Render Methods

    protected void Page_Load(object sender, EventArgs e)
    {
        // Without a PageType nothing is written and no server connection is opened.
        string pageType = RetrieveStringField("PageType");

        if (string.IsNullOrEmpty(pageType) == false)
        {
            //output the content type of the page
            Response.Clear();
            WindowsImpersonationContext impersonationContext = null;
            try
            {

                // A bad port only fails on first API use, and the catch below then reports it as a
                // pageexception line.
                hostServerName = RetrieveStringField("HostServerName");
                hostServerPort = RetrieveStringField("HostServerPort");

                // Missing or unparsable numbers fall back to the defaults shown, e.g. an absent
                // ProcSetId gives 0.
                int procSetId = RetrieveIntegerField("ProcSetId", "0"); // Default 0
                WorkflowDeleteOption workflowOption
                    = (WorkflowDeleteOption)RetrieveIntegerField("Option", "2"); // Default 2

                // The same Option value is cast to both enum types, so one request number sets
                // both the workflow and the SmartObject delete scope.
                SmartObjectDeleteOption smartObjectOption = (SmartObjectDeleteOption)RetrieveIntegerField("Option", "2"); // Default 2
                int chosenVersion = RetrieveIntegerField("Version", "1"); // Default 1
                int defaultVersion = RetrieveIntegerField("DefaultVersion", "1"); // Default 1

                string procfolder = RetrieveStringField("ProcessFolder");
                string processName = RetrieveStringField("ProcessName");
                bool deleteReporting = RetrieveBooleanField("DeleteReportingSmartObjects");
                bool deleteLog = RetrieveBooleanField("DeleteLog");

                //impersonate the calling user to retrieve the processes
                if (System.Configuration.ConfigurationManager.AppSettings["authenticationMode"].Equals("Forms", StringComparison.OrdinalIgnoreCase) == false)
                    impersonationContext = ((WindowsIdentity)HttpContext.Current.User.Identity).Impersonate();

                // All four checks append to one table in a fixed order: integration fields, IPC
                // and running instances, reporting SmartObjects, then events. The rows are then
                // rendered together as a single grid.
                if (pageType.Equals("GetDeleteProcessDefinitionDependencyList", StringComparison.OrdinalIgnoreCase))
                {
                    using (DataTable dependencyDataTable = this.GenerateProcessDeleteDependenciesTable())
                    {
                        this.GetProcessDeleteDependencySharePoint(dependencyDataTable, procSetId, workflowOption, chosenVersion);
                        this.GetProcessDeleteDependencyIPCVersion(dependencyDataTable, procSetId, chosenVersion, workflowOption);
                        this.GetProcessDeleteDependencySmartObjects(dependencyDataTable, procSetId, smartObjectOption, chosenVersion, defaultVersion, procfolder, processName, deleteReporting);

                        this.GetProcessDeleteDependencyEvents(dependencyDataTable, procfolder, processName);

                        // A table with no rows renders as an empty string, so the response body is
                        // empty when nothing depends on the process.
                        Response.Write(GenerateDataSet(dependencyDataTable, "dtProcessDeleteDependencies"));
                    }
                }
                else if (pageType.Equals("DeleteProcessDefinition", StringComparison.OrdinalIgnoreCase))
                {
                    this.DeleteProcessDefinition(procSetId, chosenVersion, workflowOption, deleteLog);
                }
                else if (pageType.Equals("DeleteWorkflowSmartObjects", StringComparison.OrdinalIgnoreCase))
                    this.DeleteWorkflowSmartObjects(procSetId, smartObjectOption, chosenVersion, defaultVersion, procfolder, processName);
                else if (pageType.Equals("CSVExport", StringComparison.OrdinalIgnoreCase))
                {
                    // Runs the same four checks as the dependency list but writes each row as a
                    // CSV line with a category label.
                    this.WriteCSVContent(procSetId, smartObjectOption, workflowOption, chosenVersion, defaultVersion, procfolder, processName, deleteReporting);
                }
            }
            catch (Exception ex)
            {
                // Any failure is written as one tilde-separated line starting with
                // "pageexception:", holding source, message and stack trace.
                Response.Write("pageexception:~Error Occurred~" + ex.Source + "~" + ex.Message + "~" + ex.StackTrace);
            }
            finally
            {
                // Flushing, disposing the three clients and undoing impersonation happen whether
                // the action succeeded or failed; a client never used is still null here.
                Response.Flush();

                ConnectionClass.DisposeOfBaseApi(workflowAPI);
                ConnectionClass.DisposeOfBaseApi(eventBusAPI);
                ConnectionClass.DisposeOfBaseApi(smartObjectAPI);

                if (impersonationContext != null)
                    impersonationContext.Undo();
            }
        }
    }

    /// <summary>
    /// Attempts to retrieve a string value from the Http form request or query string.
    /// If cannot be found, an empty string is returned.
    /// </summary>
    /// <param name="fieldName">Http form request/Query string field name.</param>
    /// <returns></returns>
    private string RetrieveStringField(string fieldName)
    {
        // Any posted form field switches the lookup to the form alone, so in a POST with a form
        // body a value sent only in the query string comes back empty.
        if (Request.Form.Count > 0)
            return Request.Form[fieldName] ?? string.Empty;

        return Request.QueryString[fieldName] ?? string.Empty;
    }

    /// <summary>
    /// Attempts to retrieve an integer value from the Http form request or query string.
    /// If cannot find, uses the default.
    /// </summary>
    /// <param name="fieldName"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    private int RetrieveIntegerField(string fieldName, string defaultValue)
    {
        try
        {
            // A missing field uses defaultValue. Text like "abc" (FormatException) or a number too
            // large for an int (OverflowException) also falls back to it, e.g. ("Version", "1")
            // then yields 1.
            if (Request.Form.Count > 0)
                return Convert.ToInt32(Request.Form[fieldName] ?? defaultValue);

            return Convert.ToInt32(Request.QueryString[fieldName] ?? defaultValue);
        }
        catch (FormatException)
        {
            return Convert.ToInt32(defaultValue);
        }
        catch (OverflowException)
        {
            return Convert.ToInt32(defaultValue);
        }
    }

    /// <summary>
    /// Attempts to retrieve a boolean value off the Http form request or query string.
    /// If cannot be found, false is returned.
    /// </summary>
    /// <param name="fieldName"></param>
    /// <returns></returns>
    private bool RetrieveBooleanField(string fieldName)
    {
        try
        {
            // Convert.ToBoolean accepts "true" or "false" in any letter case; other text such as
            // "1" or "yes" throws FormatException and yields false.
            if (Request.Form.Count > 0)
                return Convert.ToBoolean(Request.Form[fieldName] ?? "false");

            return Convert.ToBoolean(Request.QueryString[fieldName] ?? "false");
        }
        catch (FormatException)
        {
            return false;
        }
    }

    /// <summary>
    /// Generates the Dependency data table with a standard set of columns for delete page.
    /// </summary>
    /// <returns></returns>
    private DataTable GenerateProcessDeleteDependenciesTable()
    {
        // Column 0 holds an icon path and column 1 the message; AddDependencyRow and the row-bound
        // handler both address them by these indexes.
        var dataTable = new DataTable();

        dataTable.Columns.Add("Icon"); // index 0
        dataTable.Columns.Add("Dependency"); // index 1

        return dataTable;
    }

    private string GenerateDataSet(DataTable dependencyDataTable, string itemId)
    {
        // Proceed render if has grid data
        if (dependencyDataTable.Rows.Count > 0)
        {
            DataSet dataSet = new DataSet();
            DataGrid grid = new DataGrid();

            dataSet.Tables.Add(dependencyDataTable);

            // update content row rendering event
            grid.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dataRowProcessDependencies_ItemDataBound);
            grid.AutoGenerateColumns = true;
            grid.ShowFooter = false;
            grid.ShowHeader = false;

            //added to be width spesific
            grid.HeaderStyle.CssClass = "ms-vh2";
            grid.HeaderStyle.BorderWidth = Unit.Pixel(1);
            grid.HeaderStyle.BorderColor = Color.Black;
            grid.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
            grid.PagerStyle.Visible = false;

            grid.ItemStyle.CssClass = "normalItem";

            // extended attribute here, element margin -> gridview
            grid.CellPadding = 0;
            grid.CellSpacing = 0;
            grid.BorderWidth = Unit.Pixel(0);
            grid.ID = itemId;
            grid.GridLines = GridLines.None;
            grid.Width = Unit.Percentage(90);

            grid.DataSource = dataSet;
            grid.DataBind();

            grid.ItemStyle.Wrap = true;

            // render dynamic template column here
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter htmlTextWriter = new HtmlTextWriter(stringWriter);
            // The grid is rendered straight to a string rather than added to the page. Its row
            // handler has already run during DataBind, so the returned markup already holds the
            // img and div elements.
            grid.RenderControl(htmlTextWriter);

            return stringWriter.ToString();
        }
        else
        {
            return string.Empty;
        }
    }

    /* Modified demo code for default Sharepoint theme to fit information text.
 *   - The last column would take remaining space
 *   
 *  */
    private void dataRowProcessDependencies_ItemDataBound(object sender,
                                    System.Web.UI.WebControls.DataGridItemEventArgs e)
    {
        // Called once per bound item; header, footer and other item types only lose their default
        // attributes, while data rows get the image and text controls below.
        int columnCount = e.Item.Cells.Count;
        DataGridItem item = e.Item;

        // Remove default style attributes set by the DataGrid
        // Because it would overwrite the SharePoint css attributes
        e.Item.Attributes.Clear();

        // grid content rows, so render dynamic controls
        if ((e.Item.ItemType == ListItemType.Item) ||
            (e.Item.ItemType == ListItemType.AlternatingItem) ||
            (e.Item.ItemType == ListItemType.SelectedItem))
        {
            // The counter keeps ids unique, e.g. the third data row gets row_2,
            // dependencyItemImage_2 and dependencyItemText_2.
            item.ID = "row_" + _gridCounter;

            // first cell setup with dynamic image control
            // thumbnail/do not move up to the border
            HtmlGenericControl thumbnailImage = new HtmlGenericControl();
            thumbnailImage.TagName = "img";
            thumbnailImage.Attributes.Add("id", "dependencyItemImage_" + _gridCounter);
            // Cell 0 text is the icon path stored by AddDependencyRow. Once a child control is
            // added, the cell renders that control instead of its Text, so the path appears only
            // as the img src.
            thumbnailImage.Attributes.Add("src", item.Cells[0].Text);
            thumbnailImage.Attributes.Add("style",
                "border-width:0px 5px 0px 5px;" +
                "border-style:solid;" +
                "border-color:transparent"
            );
            item.Cells[0].Controls.Add(thumbnailImage);
            item.Cells[0].HorizontalAlign = HorizontalAlign.Center;

            // subitem text, but with 100% width
            // we dont want the caption
            HtmlGenericControl textInfo = new HtmlGenericControl();
            textInfo.TagName = "div";
            textInfo.Attributes.Add("id", "dependencyItemText_" + _gridCounter);
            // Cell 1's message is replaced in the same way by a non-wrapping div, and the cell is
            // stretched to the full row width.
            textInfo.InnerText = Server.HtmlEncode(item.Cells[1].Text);

            textInfo.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
            item.Cells[1].Controls.Add(textInfo);
            item.Cells[1].HorizontalAlign = HorizontalAlign.Left;

            item.Cells[1].Attributes.Add("Class", "black_bdtxt");
            item.Cells[1].Width = Unit.Percentage(100);

            _gridCounter++;
        }
    }

    #endregion

    #region Support Methods

    #region GetProcessDeleteDependencyIPCVersion

    private void AddDependencyRow(DataTable dependencyData, bool critical, string value)
    {
        DataRow dr = dependencyData.NewRow();
        // Critical rows get the red icon and others the yellow one. Callers pass true for
        // integration fields, IPC orphans and running instances, and false for SmartObject and
        // event rows.
        if (critical)
            dr[0] = "../Images/RedWarning16.gif";
        else
        {
            dr[0] = "../Images/YellowWarning16.gif";
        }
        dr[1] = value;

        dependencyData.Rows.Add(dr);
    }


    /// <summary>
    /// Builds an empty DataGrid styled like the one in GenerateDataSet, with the given id and width
    /// but without a data source or row handler.
    /// </summary>
    private DataGrid GenerateProcessDeleteDependenciesDataGrid(string id, Unit width)
    {
        var dataTable = new DataGrid();

        dataTable.AutoGenerateColumns = true;
        dataTable.ShowFooter = false;
        dataTable.ShowHeader = false;

        //added to be width spesific
        dataTable.HeaderStyle.CssClass = "ms-vh2";
        dataTable.HeaderStyle.BorderWidth = Unit.Pixel(1);
        dataTable.HeaderStyle.BorderColor = Color.Black;
        dataTable.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
        dataTable.PagerStyle.Visible = false;

        dataTable.ItemStyle.CssClass = "normalItem";

        // extended attribute here, element margin -> gridview
        dataTable.CellPadding = 0;
        dataTable.CellSpacing = 0;
        dataTable.BorderWidth = Unit.Pixel(0);
        dataTable.ID = id;
        dataTable.GridLines = GridLines.None;
        dataTable.Width = width;
        dataTable.ItemStyle.Wrap = true;

        return dataTable;

    }

    private void GetProcessDeleteDependencyIPCVersion(DataTable dependencies, int procSetId, int chosenVersion, WorkflowDeleteOption chosenOption)
    {
        // Read once so that every running-instance message can use the process set's full name.
        ProcessSet procSet = WorkflowAPI.GetProcSet(procSetId);

        // Each process set the server returns as an IPC orphan for the chosen option and version
        // becomes a critical row.
        foreach (ProcessSet set in WorkflowAPI.GetProcessIPCOrphans(chosenOption, chosenVersion, procSetId))
        {
            AddDependencyRow(dependencies, true, string.Format(Resources.Management.msg_ProcessDeleteIPCOrphan, set.FullName));
        }

        // Each affected version that still has running instances adds a critical row with its
        // version number and instance count.
        foreach (WorkflowProcess version in WorkflowAPI.GetProcessDeleteVersionsWithRunningInstances(chosenOption, chosenVersion, procSetId))
        {
            AddDependencyRow(dependencies, true, string.Format(Resources.Management.msg_ProcessDeleteProcessInstances, procSet.FullName, version.VersionNumber.ToString(), version.Instances.Count.ToString()));
        }
    }

    #endregion

    #region GetProcessDeleteDependencySmartObjects

    private void GetProcessDeleteDependencySmartObjects(DataTable dependencies, int procSetId, SmartObjectDeleteOption chosenOption, int chosenVersion, int defaultVersion,
                                                        string processFolder, string processName, bool deleteReporting)
    {
        // Keys are the reporting SmartObjects for the chosen scope, and each value is the text
        // used as the first message argument; the final false is passed to the server lookup as
        // is.
        Dictionary<SmartObjectInfo, string> smartObjects = SmartObjectAPI.GetProcessReportingSmartObjects(procSetId, chosenOption, chosenVersion, defaultVersion, processFolder, processName, false);

        foreach (SmartObjectInfo smartObject in smartObjects.Keys)
        {
            // The last message argument is "deleted" when DeleteReportingSmartObjects is true,
            // otherwise "orphaned".
            AddDependencyRow(dependencies, false, string.Format(Resources.Management.msg_ProcessDeleteReportingSmartObject, smartObjects[smartObject], smartObject.Name, deleteReporting ? "deleted" : "orphaned"));

            if (deleteReporting)
            {
                // Associations are listed only when the SmartObjects will be deleted. Objects from
                // the Parent lookup are labelled "child" and those from the Reference lookup
                // "parent". This costs two more server calls per SmartObject.
                foreach (SmartObjectInfo child in SmartObjectAPI.GetAssociationDependancies(smartObject.Guid, AssociationDependencyType.Parent).SmartObjects)
                    AddDependencyRow(dependencies, false, string.Format(Resources.Management.msg_ProcessDeleteAssociation, child.Name, "child", child.Association.Name));

                foreach (SmartObjectInfo parent in SmartObjectAPI.GetAssociationDependancies(smartObject.Guid, AssociationDependencyType.Reference).SmartObjects)
                    AddDependencyRow(dependencies, false, string.Format(Resources.Management.msg_ProcessDeleteAssociation, parent.Name, "parent", parent.Association.Name));
            }
        }

    }

    #endregion

    #region GetProcessDeleteDependencyEvents

    private void GetProcessDeleteDependencyEvents(DataTable dependencies, string processFolder, string processName)
    {
        SourceCode.EventBus.Management.CustomEventCriteria criteria = null;

        try
        {
            criteria = new SourceCode.EventBus.Management.CustomEventCriteria();
            criteria.AddFilterField(SourceCode.EventBus.Management.CustomEventCriteria.FilterField.EventCategoryGUID, "bc76ec99-6acd-4e9a-8dd8-db05b6be30ee"); // workflow event category
            // Event data is matched on the process path, e.g. folder Sales and name Order give the
            // pattern Sales\Order%.
            criteria.AddFilterField(SourceCode.EventBus.Management.CustomEventCriteria.FilterField.EventDataStartsWith, processFolder + @"\" + processName + "%");
            criteria.AddSortField(SourceCode.EventBus.Management.CustomEventCriteria.SortField.EventDataSort, SourceCode.EventBus.Management.Criteria.SortOrder.Ascending);

            // A null result adds no rows.
            var events = EventBusAPI.GetCustomEvents(criteria);

            if (events != null)
            {
                foreach (SourceCode.EventBus.Management.CustomEvent ev in events)
                {
                    // The "|.|.|" token in each event name is shown as a backslash.
                    AddDependencyRow(dependencies, false, string.Format(Resources.Management.msg_ProcessDeleteEventBus, ev.Name, ev.EventData, ev.EventName.Replace(@"|.|.|", @"\")));
                }
            }
        }
        finally
        {
            criteria = null;
        }
    }

    #endregion

    #region GetProcessDeleteDependencySharePoint

    private void GetProcessDeleteDependencySharePoint(DataTable dependencies, int procSetId, WorkflowDeleteOption chosenOption, int chosenVersion)
    {
        // Set by the first matching XML field. Once it is true, later fields and versions are not
        // examined, so at most one critical row is added however many versions match.
        bool sharepoint = false;

        foreach (
            WorkflowProcess process in WorkflowAPI.GetProcessVersions(procSetId))
        {
            if (!sharepoint)
            {
                bool matches = false;

                // SpecificProcessVersion matches one version number, AllVersionsButDefault every
                // non-default version and AllVersions all of them; any other option matches
                // nothing.
                switch (chosenOption)
                {
                    case WorkflowDeleteOption.SpecificProcessVersion:
                        matches = process.VersionNumber == chosenVersion;
                        break;
                    case WorkflowDeleteOption.AllVersionsButDefault:
                        matches = !process.DefaultVersion;
                        break;
                    case WorkflowDeleteOption.AllVersions:
                        matches = true;
                        break;
                }

                if (matches)
                {
                    // XML fields are loaded through the workflow client before XMLFields is read,
                    // and only for versions inside the chosen scope.
                    process.LoadXmlFields(WorkflowAPI);

                    foreach (ProcessXMLField field in process.XMLFields)
                    {
                        if (!sharepoint)
                        {
                            string name = field.Name;
                            // Any of these four field names, compared without regard to case,
                            // marks the version as carrying integration data.
                            if (name.Equals("WFIProcessField", StringComparison.OrdinalIgnoreCase)
                                || name.Equals("SharePoint_Item", StringComparison.OrdinalIgnoreCase)
                                || name.Equals("SPIntegrationData", StringComparison.OrdinalIgnoreCase)
                                || name.Equals("SPEventsField", StringComparison.OrdinalIgnoreCase)
                                )
                            {
                                sharepoint = true;
                            }
                        }
                    }
                }
            }
        }

        if (sharepoint)
        {
            AddDependencyRow(dependencies, true, Resources.Management.msg_ProcessDeleteSharePoint);
        }
    }

    #endregion

    #region WriteCSVContent

    private void WriteCSVContent(int procSetId, SmartObjectDeleteOption smartObjectOption, WorkflowDeleteOption workflowOption, int chosenVersion, int defaultVersion,
                                                        string processFolder, string processName, bool deleteReporting)
    {
        //set up as CSV
        Response.ContentType = "application/text/csv";
        // Each following line is a category label, a comma and the HTML-encoded message text from
        // column 1.
        Response.AppendHeader("Content-Disposition", "attachment; filename=Download.csv");

        //set up column titles
        Response.Write("Type,Details" + Environment.NewLine);

        using (var dependencies = this.GenerateProcessDeleteDependenciesTable())
        {
            //generate sharepoint dependencies
            this.GetProcessDeleteDependencySharePoint(dependencies, procSetId, workflowOption, chosenVersion);
            // The SharePoint check runs first on an empty table, so every row here belongs to it.
            foreach (DataRow regularDependency in dependencies.Rows)
                Response.Write("SharePoint," + Server.HtmlEncode(regularDependency[1].ToString() + Environment.NewLine));

            //generate process dependencies
            dependencies.Clear();
            // The table is cleared between checks so each category writes only its own rows; Clear
            // removes rows but keeps the two columns.
            this.GetProcessDeleteDependencyIPCVersion(dependencies, procSetId, chosenVersion, workflowOption);
            foreach (DataRow regularDependency in dependencies.Rows)
                Response.Write("Process," + Server.HtmlEncode(regularDependency[1].ToString() + Environment.NewLine));

            //generate smart objects dependencies
            dependencies.Clear();
            this.GetProcessDeleteDependencySmartObjects(dependencies, procSetId, smartObjectOption, chosenVersion, defaultVersion, processFolder, processName, deleteReporting);
            foreach (DataRow regularDependency in dependencies.Rows)
                Response.Write("SmartObject," + Server.HtmlEncode(regularDependency[1].ToString()) + Environment.NewLine);

            //generate events
            dependencies.Clear();
            this.GetProcessDeleteDependencyEvents(dependencies, processFolder, processName);
            foreach (DataRow regularDependency in dependencies.Rows)
                Response.Write("Events," + Server.HtmlEncode(regularDependency[1].ToString()) + Environment.NewLine);

            dependencies.Clear();
        }
    }

    #endregion

    private void DeleteProcessDefinition(int procSetId, int chosenVersion, WorkflowDeleteOption chosenOption, bool deleteLog)
    {
        // The process set's full name identifies the definition. The version argument is
        // chosenVersion for one version, -1 for all but the default and 0 for all versions; any
        // other option deletes nothing.
        string procFullName = WorkflowAPI.GetProcSet(procSetId).FullName;

        switch (chosenOption)
        {
            case WorkflowDeleteOption.SpecificProcessVersion:
                WorkflowAPI.DeleteProcessDefinition(procFullName, chosenVersion, deleteLog);
                break;
            case WorkflowDeleteOption.AllVersionsButDefault:
                WorkflowAPI.DeleteProcessDefinition(procFullName, -1, deleteLog);
                break;
            case WorkflowDeleteOption.AllVersions:
                WorkflowAPI.DeleteProcessDefinition(procFullName, 0, deleteLog);
                break;
        }
    }

    private void DeleteWorkflowSmartObjects(int procSetId, SmartObjectDeleteOption chosenOption, int chosenVersion, int defaultVersion,
                                                        string processFolder, string processName)
    {
        // Uses the same reporting SmartObject lookup as the dependency list, so for the same
        // inputs it deletes the objects that list shows, each by its Guid with true as the second
        // argument.
        Dictionary<SmartObjectInfo, string> smartObjects = SmartObjectAPI.GetProcessReportingSmartObjects(procSetId, chosenOption, chosenVersion, defaultVersion,
                                                                                                                     processFolder, processName, false);

        foreach (SmartObjectInfo smartObject in smartObjects.Keys)
        {
            SmartObjectAPI.DeleteSmartObject(smartObject.Guid, true);
        }
    }

    #endregion
}
