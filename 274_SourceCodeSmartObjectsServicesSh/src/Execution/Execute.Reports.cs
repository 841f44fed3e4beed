/*
 * Builds and deploys a report view and form for one list, and returns the runtime URL of the new
 * form. ManageReports first checks the caller's rights on the target view and form names and
 * deletes any existing view or form with those names. It then builds a view with a grid layout
 * that holds a chart, three grids and a hidden textbox, and adds click rules so that each
 * selection refreshes the next control and clears the ones below it. That view and two views
 * loaded by name are passed to an auto-generator, which produces a form; the code then adds a
 * header of links and extra load and click rules to it. Contexts for the view and the form are
 * added to the shared FormViewCollection, and both definitions are deployed together under the
 * category's path. The site URL and list id are fixed into the view's init rule when the view is
 * generated, while the form reads its own site URL and list id from form parameters when it loads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SourceCode.Authorization;
using SourceCode.Authorization.Interfaces;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring.Styling;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        /// <summary>
        /// Returns the runtime URL of the deployed form. Exceptions from the rights check, the
        /// runtime URL check, the forms manager or the deployment propagate to the caller after the
        /// finally block runs. Calling it again for the same target SmartObject replaces the
        /// earlier view and form, because both names are derived only from targetSmartObjectName
        /// and any existing objects with those names are deleted first.
        /// </summary>
        private string ManageReports(
            FormsManager formsManager,
            BaseAPIConnection connection,
            string siteUrl,
            string listId,
            string listName,
            string targetSmartObjectName,
            int categoryId)
        {
            #region CALRELIO Objects

            // The auto-generator is used only once, at the form generation step, where it turns
            // the three views into a form; formGen supplies the generation options and is also
            // asked to set initial control values just before deployment.
            var autoGen = new AutoGenerator(connection);
            // The last argument is the same string that is later assigned as the form theme in the
            // fallback branch of the theme selection.
            var formGen = new FormGenerator(
                FormGenerationOption.All,
                FormBehaviorOption.Off,
                "SharePoint 2013");

            #region Views

            //Views Guid
            var viewGuid = Guid.Empty;
            // viewName and formName are system names that must be unique among views and forms;
            // viewControl is the display name and is shared by the view and the form.
            var viewName = string.Empty;
            var viewControl = string.Empty;
            var formName = string.Empty;

            //Styles
            Style reportTableLinkStyle = null;
            // Each style is created once. The first control that uses a style gets the instance
            // itself; later controls get Clone<Style>() results instead.
            Style defaultControlMarginSpaceStyle = null;

            #endregion Views

            #region Forms

            //Form
            Control headerTable = null;
            // All of these form-side references are declared before the try block so that the
            // finally block can reset them on every exit path.
            Control headerTableRow = null;
            Control headerTableCell = null;
            Control headerTableColumn = null;
            Control areaName = null;
            Control areaItemName = null;
            Control workflowDefinitionLink = null;
            Control pictureControl = null;
            Control listLinkControl = null;
            Control pictureControl2 = null;
            Control reportsLabel = null;
            // This value is filled from the FormsImage list lookup and used as the Source of both
            // arrow pictures.
            var imageSourceUrl = string.Empty;
            Control siteNameTextBox = null;
            Control listNameTextBox = null;
            ControlExpression siteNameExpression = null;
            ControlExpression listNameExpression = null;
            GridLayout headerLayoutGrid = null;
            Area headerSection = null;
            FlowLayout itemLayout = null;
            AreaItem formArea = null;
            View workflowCommentsView = null;
            View workflowAttachmentsView = null;
            Form htmlForm = null;

            #endregion Forms

            #endregion CALRELIO Objects

            // The fully qualified name of the session owner is the identity whose rights on the
            // view and form names are checked below.
            var userName = _serverMarshalling.GetSessionManagerContext().CurrentSessionOwner.FQN;
            try
            {
                // A fresh collection is assigned for each call. It receives exactly two entries:
                // the view context once the view is complete, and the form context once the form
                // is complete.
                FormViewCollection = new ContextCollection();

                #region Create Views

                //Set Control names
                viewName = GenerateSFObjectSystemName(ViewFormType.Report, targetSmartObjectName, string.Empty, SmartFormObjectType.View);
                // The view name and the form name come from the same inputs and differ only in the
                // object type argument, so each report view has exactly one matching form name.
                formName = GenerateSFObjectSystemName(ViewFormType.Report, targetSmartObjectName, string.Empty, SmartFormObjectType.Form);
                // The display name is derived from the list name, not the SmartObject name. It is
                // applied to both the view and the form.
                viewControl = GenerateSFObjectName(ViewFormType.Report, listName, string.Empty, false);
                // The category path is resolved before anything is built. It is used only as the
                // deployment target in the final Deploy call.
                string categoryPath = GetCategoryPath(categoryId);

                // The base URL is checked for emptiness only after the rights check. It is
                // extended with the form segment just before it is returned.
                var runtimeUrl = GetSmartFormsRuntimeUrl(siteUrl); //https://host:port/Runtime
                // Both names are looked up in one request, each with its own authorization class
                // guid, so that view rights and form rights are read separately.
                var authorizationObjectInfoList = new List<IAuthorizationObjectInfo>
                {
                    new AuthorizationObjectInfo(viewName, _authorizationViewClassGuid),
                    new AuthorizationObjectInfo(formName, _authorizationFormClassGuid)
                };
                // The result can be missing either entry. A missing entry yields null in the
                // lookups below, and a null entry skips that object's rights check entirely.
                var authorizationObjectInfoResult = GetAuthorizationObjectInfos(userName, authorizationObjectInfoList);

                // Entries are matched by name without regard to case, so the comparison does not
                // depend on how the authorization store capitalises the names.
                var viewAuthorizationObjectInfo = authorizationObjectInfoResult.FirstOrDefault(o => o.Name.Equals(viewName, StringComparison.OrdinalIgnoreCase));
                var formAuthorizationObjectInfo = authorizationObjectInfoResult.FirstOrDefault(o => o.Name.Equals(formName, StringComparison.OrdinalIgnoreCase));

                // Because && binds tighter than ||, this reads as (view entry found and missing
                // the bit) or (form entry found and missing the bit). The cast applies before the
                // shift, so the mask is the 64-bit value 268435456. For example, Rights 0x10000000
                // passes, while Rights 0x0FFFFFFF fails because the masked result is 0.
                if (viewAuthorizationObjectInfo != null && (viewAuthorizationObjectInfo.Rights & (long)1 << 28) != (long)1 << 28
                || formAuthorizationObjectInfo != null && (formAuthorizationObjectInfo.Rights & (long)1 << 28) != (long)1 << 28)
                {
                    // The exception is thrown before anything is deleted, so a caller without the
                    // required bit leaves the existing view and form untouched.
                    throw new Exception(Resources.error_GenerateReportsModifyRights);
                }
                // This check also comes before the deletes. An empty runtime URL therefore aborts
                // the method without removing the current report objects.
                if (string.IsNullOrEmpty(runtimeUrl))
                {
                    throw new Exception(Resources.error_SmartFormsRuntimeUrl);
                }

                // The existing form is removed before the view with the same base name. The form
                // is rebuilt from the new view below, so the old objects are replaced rather than
                // updated.
                if (formsManager.CheckFormExists(formName))
                {
                    formsManager.DeleteForm(formsManager.GetForm(formName).Guid);
                }

                // The view is deleted by the Guid of the stored definition. The new view below
                // gets its own Guid.
                if (formsManager.CheckViewExists(viewName))
                {
                    formsManager.DeleteView(formsManager.GetView(viewName).Guid);
                }

                // The description comes from resources and the display name from the list name.
                // Only the system name ties this view to the authorization check above.
                var htmlView = new View(viewName, Resources.label_WorkflowReportsViewDesc);
                htmlView.DisplayName = viewControl;

                // viewGuid is copied here so that the hidden view node can take the same Guid.
                viewGuid = htmlView.Guid;
                htmlView.Type = ViewType.Default;

                //create html view
                Control htmlViewNode = new Control(viewName, "View");
                // Each layout element is a Control whose Guid is later referenced by the layout
                // objects. The names only need to be unique within this view.
                Control areaNode = new Control("sectionMain", "Section");
                Control tableNode = new Control("tblMain", "Table");

                // There are three columns with widths 25%, 45% and 30%. Because of the column
                // spans set below, row one splits 25% and 75%, and row two splits 70% and 30%.
                Control col1 = new Control("col1", "Column");
                Control col2 = new Control("col2", "Column");
                Control col3 = new Control("col3", "Column");

                // There are two rows and four cells: row one holds cell1 and cell2, and row two
                // holds cell3 and cell4.
                Control row1 = new Control("row1", "Row");
                Control row2 = new Control("row2", "Row");
                Control cell1 = new Control("cell1", "Cell");
                Control cell2 = new Control("cell2", "Cell");
                Control cell3 = new Control("cell3", "Cell");
                Control cell4 = new Control("cell4", "Cell");

                //Create Area Sections
                var areaSection1 = ((SectionLayout)htmlView.Canvas.Layout).Sections.Add(SectionType.Main);

                //Create Table Layout
                var tableLayout = new GridLayout();

                //Create Row cells
                GridCell r1c1 = null;
                GridCell r1c2 = null;
                GridCell r2c1 = null;
                GridCell r2c2 = null;

                //Add controls to the view
                htmlViewNode.SetGuid(viewGuid);

                // Controls are registered in the view's Controls collection first. The layout
                // objects built afterwards refer to them only by Guid.
                htmlView.Controls.Add(cell1);
                cell1.Properties.Add("ControlName", cell1.Name);
                htmlView.Controls.Add(cell2);
                cell2.Properties.Add("ControlName", cell2.Name);
                htmlView.Controls.Add(cell3);
                cell3.Properties.Add("ControlName", cell3.Name);
                htmlView.Controls.Add(cell4);
                cell4.Properties.Add("ControlName", cell4.Name);
                htmlView.Controls.Add(tableNode);
                tableNode.Properties.Add("ControlName", tableNode.Name);
                htmlView.Controls.Add(htmlViewNode);
                htmlView.Controls.Add(areaNode);
                htmlView.Controls.Add(col1);
                // Column sizes are percentage strings. They add up to 100%, so the spanned cells
                // below fill the full width of the table.
                col1.Properties.Add("Size", "25%");
                htmlView.Controls.Add(col2);
                col2.Properties.Add("Size", "45%");
                htmlView.Controls.Add(col3);
                col3.Properties.Add("Size", "30%");
                htmlView.Controls.Add(row1);
                htmlView.Controls.Add(row2);

                // The main section takes the Guid of the Section control, which links the layout
                // section to its control entry.
                areaSection1.SetGuid(areaNode.Guid);

                // Column order here sets the column indexes used by the row cells and spans: col1
                // is 25%, col2 is 45% and col3 is 30%.
                tableLayout.Columns.Add(col1.Guid);
                tableLayout.Columns.Add(col2.Guid);
                tableLayout.Columns.Add(col3.Guid);

                tableLayout.Rows.Add(row1.Guid);
                // Rows are addressed by index right after they are added, so rows[0] is row1 and
                // rows[1] is row2. The order of the Add calls must stay as it is.
                r1c1 = tableLayout.Rows[0].Cells.Add(cell1.Guid);
                r1c2 = tableLayout.Rows[0].Cells.Add(cell2.Guid);
                // cell2 starts at col2 and spans col2 and col3, so it is 45% + 30% = 75% wide,
                // next to cell1's 25%.
                r1c2.ColumnSpan = 2;

                tableLayout.Rows.Add(row2.Guid);
                r2c1 = tableLayout.Rows[1].Cells.Add(cell3.Guid);
                // cell3 spans col1 and col2, which makes it 25% + 45% = 70% wide. cell4 then takes
                // col3, which is 30%.
                r2c1.ColumnSpan = 2;
                r2c2 = tableLayout.Rows[1].Cells.Add(cell4.Guid);

                // The table is placed only when the main section has a flow layout. In any other
                // case the table and all its cells stay registered but are not placed on the
                // canvas.
                var flowLayout = areaSection1.Layout as FlowLayout;
                if (flowLayout != null)
                {
                    flowLayout.Items.AddControl(tableNode).Layout = tableLayout;
                }

                // The five report controls are created here: a chart, a hidden textbox and three
                // grids. Except for the textbox, their names come from resources, and the rules
                // below refer to all of them by Guid.
                Control workflowInstancesControlName = new Control(Resources.label_WorkflowInstancesControlName, "WorkflowInstances");
                Control workflowInstancesHiddenFullProcNamesControlName = new Control("txtFullProcNames", "TextBox");
                Control workflowInstancesGridControlName = new Control(Resources.label_WorkflowInstancesGridControlName, "WorkflowInstancesGrid");
                Control activityInstancesGridControlName = new Control(Resources.label_ActivityInstancesGridControlName, "ActivityInstancesGrid");
                Control userPerformanceGridControlName = new Control(Resources.label_userPerformanceGridControlName, "UserPerformanceGrid");
                // All property values are strings. "(All)" is used as the initial filter value for
                // process name, status and users.
                workflowInstancesControlName.Properties.Add("ControlName", Resources.label_WorkflowInstancesControlName);
                workflowInstancesControlName.Properties.Add("Text", Resources.label_WorkflowTimeText);
                workflowInstancesControlName.Properties.Add("ShowTitle", "true");
                workflowInstancesControlName.Properties.Add("FullProcNameDisp", "(All)");
                workflowInstancesControlName.Properties.Add("Status", "(All)");
                workflowInstancesControlName.Properties.Add("Users", "(All)");
                // The same date range text is set on the chart and on all three grids, so they
                // start on the same window.
                workflowInstancesControlName.Properties.Add("RangeTokenDisplay", "Last 90 Days");
                workflowInstancesControlName.Properties.Add("YValue", "instancecount");
                workflowInstancesControlName.Properties.Add("StartedOnly", "all");
                workflowInstancesControlName.Properties.Add("ChartType", "column");
                workflowInstancesControlName.Properties.Add("GridLines", "true");
                workflowInstancesControlName.Properties.Add("AltLines", "false");
                workflowInstancesControlName.Properties.Add("LabelsOrientation", "0");
                workflowInstancesControlName.Properties.Add("SelectEffect", "expodeandfade");
                workflowInstancesControlName.Properties.Add("Transitions", "true");
                workflowInstancesControlName.Properties.Add("Height", "300px");
                workflowInstancesControlName.Properties.Add("Width", "100%");
                workflowInstancesControlName.Properties.Add("ShowDateRange", "true");

                // This textbox is hidden. The view's init rule writes the delimited workflow full
                // names into it, and the chart then reads its filter from it.
                workflowInstancesHiddenFullProcNamesControlName.Properties.Add("ControlName", "txtFullProcNames");
                workflowInstancesHiddenFullProcNamesControlName.Properties.Add("DataType", "Text");
                workflowInstancesHiddenFullProcNamesControlName.Properties.Add("IsVisible", "false");

                workflowInstancesGridControlName.Properties.Add("ControlName", Resources.label_WorkflowInstancesGridControlName);
                workflowInstancesGridControlName.Properties.Add("Text", Resources.label_WorkflowInstancesGridText);
                workflowInstancesGridControlName.Properties.Add("ShowTitle", "true");
                workflowInstancesGridControlName.Properties.Add("FullProcNameDisp", "(All)");
                workflowInstancesGridControlName.Properties.Add("Status", "(All)");
                workflowInstancesGridControlName.Properties.Add("Users", "(All)");
                workflowInstancesGridControlName.Properties.Add("RangeTokenDisplay", "Last 90 Days");
                workflowInstancesGridControlName.Properties.Add("ShowRange", "true");
                // Visible columns are given as one semicolon-separated list. The per-column
                // properties that follow set the visibility of each column separately.
                workflowInstancesGridControlName.Properties.Add("VisibleColumns", "Folio;Workflow Originator;Start Date;Status;Duration;Priority;View Flow");
                workflowInstancesGridControlName.Properties.Add("SelectedProc", "(All)");
                workflowInstancesGridControlName.Properties.Add("StartedOnly", "all");
                workflowInstancesGridControlName.Properties.Add("FolioColumn", "Visible");
                workflowInstancesGridControlName.Properties.Add("WorkflowOriginatorColumn", "Visible");
                workflowInstancesGridControlName.Properties.Add("StartDateColumn", "Visible");
                // The three grids start with InitialValue "none" and are filled only by the click
                // rules below.
                workflowInstancesGridControlName.Properties.Add("InitialValue", "none");
                workflowInstancesGridControlName.Properties.Add("StatusColumn", "Visible");
                workflowInstancesGridControlName.Properties.Add("CurrentActivityColumn", "Visible");
                workflowInstancesGridControlName.Properties.Add("PriorityColumn", "Visible");
                workflowInstancesGridControlName.Properties.Add("DurationColumn", "Visible");
                workflowInstancesGridControlName.Properties.Add("ViewFlowColumn", "Visible");
                workflowInstancesGridControlName.Properties.Add("sortDefault", "true");
                workflowInstancesGridControlName.Properties.Add("usePaging", "true");
                // Paging is on for each grid, with 10 rows per page.
                workflowInstancesGridControlName.Properties.Add("pagingNumber", "10");
                workflowInstancesGridControlName.Properties.Add("Width", "100%");

                activityInstancesGridControlName.Properties.Add("ControlName", Resources.label_ActivityInstancesGridControlName);
                activityInstancesGridControlName.Properties.Add("Text", Resources.label_ActivityInstancesGridText);
                activityInstancesGridControlName.Properties.Add("ShowTitle", "true");
                activityInstancesGridControlName.Properties.Add("FullProcNameDisp", "(All)");
                activityInstancesGridControlName.Properties.Add("Status", "(All)");
                activityInstancesGridControlName.Properties.Add("Users", "(All)");
                activityInstancesGridControlName.Properties.Add("ActivityNames", "(All)");
                activityInstancesGridControlName.Properties.Add("SelectedProc", "(All)");
                activityInstancesGridControlName.Properties.Add("RangeTokenDisplay", "Last 90 Days");
                activityInstancesGridControlName.Properties.Add("ShowRange", "true");
                activityInstancesGridControlName.Properties.Add("VisibleColumns", "Activity Name;Duration;Date Assigned;Date Completed;Priority;Status");
                activityInstancesGridControlName.Properties.Add("InitialValue", "none");
                activityInstancesGridControlName.Properties.Add("ActivityNameColumn", "Visible");
                activityInstancesGridControlName.Properties.Add("DurationColumn", "Visible");
                activityInstancesGridControlName.Properties.Add("DateAssignedColumn", "Visible");
                activityInstancesGridControlName.Properties.Add("StatusColumn", "Visible");
                activityInstancesGridControlName.Properties.Add("DateCompletedColumn", "Visible");
                activityInstancesGridControlName.Properties.Add("PriorityColumn", "Visible");
                activityInstancesGridControlName.Properties.Add("sortDefault", "true");
                activityInstancesGridControlName.Properties.Add("usePaging", "true");
                activityInstancesGridControlName.Properties.Add("pagingNumber", "10");
                activityInstancesGridControlName.Properties.Add("Width", "100%");

                // Unlike the other controls, this one takes its ControlName from its own Name,
                // which is the same resource string used in its constructor.
                userPerformanceGridControlName.Properties.Add("ControlName", userPerformanceGridControlName.Name);
                userPerformanceGridControlName.Properties.Add("Text", Resources.label_userPerformanceGridText);
                userPerformanceGridControlName.Properties.Add("ShowTitle", "true");
                userPerformanceGridControlName.Properties.Add("Users", "(All)");
                userPerformanceGridControlName.Properties.Add("RangeTokenDisplay", "Last 90 Days");
                userPerformanceGridControlName.Properties.Add("ShowRange", "true");
                userPerformanceGridControlName.Properties.Add("VisibleColumns", "User;Action;Date Completed");
                userPerformanceGridControlName.Properties.Add("InitialValue", "none");
                userPerformanceGridControlName.Properties.Add("UserColumn", "Visible");
                userPerformanceGridControlName.Properties.Add("ActionColumn", "Visible");
                // Date assigned and duration are explicitly marked as hidden for this grid, which
                // matches its three-item VisibleColumns list.
                userPerformanceGridControlName.Properties.Add("DateAssignedColumn", "Not Visible");
                userPerformanceGridControlName.Properties.Add("DateCompletedColumn", "Visible");
                userPerformanceGridControlName.Properties.Add("DurationColumn", "Not Visible");
                userPerformanceGridControlName.Properties.Add("sortDefault", "true");
                userPerformanceGridControlName.Properties.Add("usePaging", "true");
                userPerformanceGridControlName.Properties.Add("pagingNumber", "10");
                userPerformanceGridControlName.Properties.Add("Width", "100%");

                // These controls must be in the Controls collection before the cell layouts place
                // them, because the layouts refer to them by Guid.
                htmlView.Controls.Add(workflowInstancesControlName);
                htmlView.Controls.Add(workflowInstancesHiddenFullProcNamesControlName);
                htmlView.Controls.Add(workflowInstancesGridControlName);
                htmlView.Controls.Add(activityInstancesGridControlName);
                htmlView.Controls.Add(userPerformanceGridControlName);

                // Each cell is filled only if its layout is a flow layout. Otherwise the control
                // stays registered but does not appear in that cell.
                FlowLayout flowLayoutCell1 = r1c1.Layout as FlowLayout;
                if (flowLayoutCell1 != null)
                {
                    flowLayoutCell1.Items.AddControl(workflowInstancesControlName);
                    // The hidden textbox sits in the same cell as the chart, after it.
                    flowLayoutCell1.Items.AddControl(workflowInstancesHiddenFullProcNamesControlName);
                }

                // cell2 is the 75% cell in row one and holds the workflow instances grid.
                FlowLayout flowLayoutCell2 = r1c2.Layout as FlowLayout;
                if (flowLayoutCell2 != null)
                {
                    flowLayoutCell2.Items.AddControl(workflowInstancesGridControlName);
                }

                FlowLayout flowLayoutCell3 = r2c1.Layout as FlowLayout;
                if (flowLayoutCell3 != null)
                {
                    flowLayoutCell3.Items.AddControl(activityInstancesGridControlName);
                }

                // cell4 is the 30% cell in row two and holds the user performance grid. The
                // activity grid sits in the 70% cell to its left.
                FlowLayout flowLayoutCell4 = r2c2.Layout as FlowLayout;
                if (flowLayoutCell4 != null)
                {
                    flowLayoutCell4.Items.AddControl(userPerformanceGridControlName);
                }

                #region View Events

                // The view's Init event gets two handlers, and their order matters. The first
                // fills the hidden textbox from a SmartObject call. The second runs the chart only
                // when that textbox is not blank.
                var eventViewInit = CreateEvent(EventType.System, htmlView.Guid, EventSourceType.View, Guid.Empty, "Init", new List<Property>
                {
                    new Property("ViewID", htmlView.Guid.ToString(), htmlView.Name, htmlView.DisplayName),
                    new Property("RuleFriendlyName", Resources.label_ViewInitRuleNamePropValue),
                    new Property("Location", htmlView.DisplayName)
                }, string.Empty);

                //if
                var eventViewInitHandlerIfThenFalse = CreateHandler(HandlerType.If,
                    new Property("Location", "view"));
                // This calls a method on a SmartObject identified by a fixed object ID. The
                // handler has no condition attached, so this action is added without one.
                var eventViewInitActionGetWorkflowsFullNamePerProcID = CreateAction(ActionType.Method,
                    ActionExecutionType.Always, Guid.Empty,
                    new List<Property>
                    {
                        new Property("Location", "View"),
                        new Property("ObjectID", "30db085b-ed82-44da-812c-8ebefcd0141c", "SharePoint_Integration_Workflow", "SharePoint Integration Workflow"),
                        new Property("Method", "GetDelimitedWorkflowsFullnamePerSiteAndList")
                    }, string.Empty);

                // The site URL and the list id are mapped as literal values that are captured now.
                // The generated view therefore always queries the list it was generated for,
                // whatever the runtime parameters are.
                eventViewInitActionGetWorkflowsFullNamePerProcID.Parameters.Add(
                    CreateMapping(Guid.Empty, "Sources", MappingSourceType.Property, Guid.Empty, string.Empty, Guid.Empty,
                        "SiteURL",
                        MappingTargetType.InputField, Guid.Empty, string.Empty, true, siteUrl, string.Empty));
                eventViewInitActionGetWorkflowsFullNamePerProcID.Parameters.Add(
                    CreateMapping(Guid.Empty, "Sources", MappingSourceType.Property, Guid.Empty, string.Empty, Guid.Empty,
                        "ListId",
                        MappingTargetType.InputField, Guid.Empty, string.Empty, true, listId, string.Empty));
                //map return to textbox in view
                eventViewInitActionGetWorkflowsFullNamePerProcID.Results.Add(
                    CreateMapping(Guid.Empty,
                        "K2_Int_DelimitedWorkflowsFullname",
                        MappingSourceType.OutputField,
                        Guid.Empty,
                        string.Empty,
                        Guid.Empty,
                        workflowInstancesHiddenFullProcNamesControlName.Guid.ToString(),
                        MappingTargetType.ControlSourceType,
                        Guid.Empty,
                        string.Empty, false, string.Empty, string.Empty));

                // The first handler holds only this method call, so the textbox is filled before
                // the second handler tests it.
                eventViewInitHandlerIfThenFalse.Actions.Add(
                    eventViewInitActionGetWorkflowsFullNamePerProcID);
                // The handler is added to the event before the variable is reused for a new
                // handler below. The event keeps its own reference to the first handler.
                eventViewInit.Handlers.Add(
                    eventViewInitHandlerIfThenFalse);

                //if
                eventViewInitHandlerIfThenFalse = CreateHandler(HandlerType.If,
                    new Property("Location", "view"));
                // The condition is an XML logical expression that points at the hidden textbox by
                // Guid. If the lookup returned nothing, the chart is never run on load.
                var ViewInitLogicalExpressionIfNotBlank = CreateLogicalExpression(
                    "<IsNotBlank><Item SourceType='Control' SourceID='" + workflowInstancesHiddenFullProcNamesControlName.Guid + "' DataType='text' /></IsNotBlank>");
                // The condition is named SimpleNotBlankControlCondition and wraps the IsNotBlank
                // expression above.
                eventViewInitHandlerIfThenFalse.Conditions.Add(
                    CreateCondition(
                        new List<Property> { new Property("Location", "View"), new Property("Name", "SimpleNotBlankControlCondition") },
                        ViewInitLogicalExpressionIfNotBlank));

                // This executes the chart control's RunWorkflowInstances method inside this view.
                var eventViewInitActionRunWorkflowInstances = CreateAction(ActionType.ExecuteControl,
                    ActionExecutionType.Always, Guid.Empty,
                    new List<Property>
                    {
                        new Property("Location", "View"),
                        new Property("ControlID", workflowInstancesControlName.Guid.ToString(), workflowInstancesControlName.Name, workflowInstancesControlName.DisplayName),
                        new Property("Method", "RunWorkflowInstances"),
                        new Property("ViewID", htmlView.Guid.ToString(), htmlView.Name, htmlView.DisplayName)
                    }, string.Empty);
                // FullProcNameDisp is mapped from the hidden textbox, so the chart's process
                // filter is the delimited list returned by the init call instead of the default
                // "(All)".
                eventViewInitActionRunWorkflowInstances.Parameters.Add(
                    CreateMapping(Guid.Empty, "Sources", MappingSourceType.Property, Guid.Empty, string.Empty, Guid.Empty, "FullProcNameDisp",
                        MappingTargetType.Control, Guid.Empty, string.Empty, true, "<Source SourceID=\"" + workflowInstancesHiddenFullProcNamesControlName.Guid.ToString() + "\" SourceType=\"Control\" />", string.Empty));
                eventViewInitHandlerIfThenFalse.Actions.Add(
                    eventViewInitActionRunWorkflowInstances);
                // The second handler is added after the first, which keeps the fill-then-test
                // order on Init.
                eventViewInit.Handlers.Add(
                    eventViewInitHandlerIfThenFalse);

                // The Init event is attached to the view. The click events below form a chain:
                // chart, then instances grid, then activity grid, then user performance grid.
                htmlView.Events.Add(eventViewInit);

                // A click on the chart clears the two lower grids and then refreshes the instances
                // grid, so that no activity or user rows from an earlier selection are left
                // behind.
                var workflowInstancesControlNameClickEvent = CreateEvent(EventType.System, workflowInstancesControlName.Guid, EventSourceType.ControlProperty, Guid.Empty, "OnClick", new List<Property>
                {
                    new Property("ViewID", htmlView.Guid.ToString(), htmlView.Name, htmlView.DisplayName),
                    new Property("RuleFriendlyName", Resources.label_WorkflowInstancesChartOnClickRuleNamePropValue),
                    new Property("Location", htmlView.DisplayName)
                }, string.Empty);

                // This If handler has no conditions added, so its actions are its whole content.
                var workflowInstancesControlActionBeforRunWorkflowInstances = CreateHandler(HandlerType.If,
                    new Property("Location", "control"));

                // The grids below the instances grid are cleared first, in the order activity
                // grid, then user performance grid.
                var ClearActivityInstancesGrid = CreateAction(ActionType.ExecuteControl,
                    ActionExecutionType.Always, Guid.Empty,
                    new List<Property>
                    {
                        new Property("Location", "View"),
                        new Property("ControlID", activityInstancesGridControlName.Guid.ToString(), activityInstancesGridControlName.Name, activityInstancesGridControlName.DisplayName),
                        new Property("Method", "ClearActivityInstancesGrid"),
                        new Property("ViewID", htmlView.Guid.ToString(), htmlView.Name, htmlView.DisplayName)
                    }, string.Empty);
                workflowInstancesControlActionBeforRunWorkflowInstances.Actions.Add(ClearActivityInstancesGrid);

                var ClearUserPerformanceGrid = CreateAction(ActionType.ExecuteControl,
                    ActionExecutionType.Always, Guid.Empty,
                    new List<Property>
                    {
                        new Property("Location", "View"),
                        new Property("ControlID", userPerformanceGridControlName.Guid.ToString(), userPerformanceGridControlName.Name, userPerformanceGridControlName.DisplayName),
                        new Property("Method", "ClearUserPerformanceGrid"),
                        new Property("ViewID", htmlView.Guid.ToString(), htmlView.Name, htmlView.DisplayName)
                    }, string.Empty);
                workflowInstancesControlActionBeforRunWorkflowInstances.Actions.Add(ClearUserPerformanceGrid);

                // The refresh runs last and takes its process filter from the chart's
                // FullProcNameDisp, which holds the chart's current selection.
                var RefreshWorkflowInstancesGridAction = CreateAction(ActionType.ExecuteControl,
                    ActionExecutionType.Always, Guid.Empty,
                    new List<Property>
                    {
                        new Property("Location", "Control"),
                        new Property("ControlID", workflowInstancesGridControlName.Guid.ToString(), workflowInstancesGridControlName.Name, workflowInstancesGridControlName.DisplayName),
                        new Property("Method", "RefreshWorkflowInstancesGrid"),
                        new Property("ViewID", htmlView.Guid.ToString(), htmlView.Name, htmlView.DisplayName)
                    }, string.Empty);

                // The source is the chart control itself, not the hidden textbox used on Init.
                RefreshWorkflowInstancesGridAction.Parameters.Add(
                    CreateMapping(Guid.Empty, "Sources", MappingSourceType.Property, Guid.Empty, string.Empty, Guid.Empty, "FullProcNameDisp",
                        MappingTargetType.Control, Guid.Empty, string.Empty, false, "<Source SourceID=\"" + workflowInstancesControlName.Guid.ToString() + "\" SourceType=\"Control\" />", string.Empty));

                workflowInstancesControlActionBeforRunWorkflowInstances.Actions.Add(
                    RefreshWorkflowInstancesGridAction);
                workflowInstancesControlNameClickEvent.Handlers.Add(
                    workflowInstancesControlActionBeforRunWorkflowInstances);
                htmlView.Events.Add(workflowInstancesControlNameClickEvent);

                // A click on the instances grid clears only the user performance grid and
                // refreshes the activity grid. The instances grid keeps its own rows.
                var workflowInstancesGridControlNameClickEvent = CreateEvent(EventType.System, workflowInstancesGridControlName.Guid, EventSourceType.ControlProperty, Guid.Empty, "OnClick", new List<Property>
                {
                    new Property("ViewID", htmlView.Guid.ToString(), htmlView.Name, htmlView.DisplayName),
                    new Property("RuleFriendlyName", Resources.label_WorkflowInstancesGridOnClickRuleNamePropValue),
                    new Property("Location", htmlView.DisplayName)
                }, string.Empty);

                var workflowInstancesGridControlActionBeforeClearClearGrids = CreateHandler(HandlerType.If,
                    new Property("Location", "control"));

                // This is a second clear action for the same grid. It is built separately because
                // each handler gets its own action instance.
                var ClearUserPerformanceGrid1 = CreateAction(ActionType.ExecuteControl,
                    ActionExecutionType.Always, Guid.Empty,
                    new List<Property>
                    {
                        new Property("Location", "View"),
                        new Property("ControlID", userPerformanceGridControlName.Guid.ToString(), userPerformanceGridControlName.Name, userPerformanceGridControlName.DisplayName),
                        new Property("Method", "ClearUserPerformanceGrid"),
                        new Property("ViewID", htmlView.Guid.ToString(), htmlView.Name, htmlView.DisplayName)
                    }, string.Empty);
                workflowInstancesGridControlActionBeforeClearClearGrids.Actions.Add(ClearUserPerformanceGrid1);

                // The activity grid refresh is the last action in this handler.
                var WorkflowInstancesActivityGridProcessInstanceIDAction = CreateAction(ActionType.ExecuteControl,
                    ActionExecutionType.Always, Guid.Empty,
                    new List<Property>
                    {
                        new Property("Location", "Control"),
                        new Property("ControlID", activityInstancesGridControlName.Guid.ToString(), activityInstancesGridControlName.Name, activityInstancesGridControlName.DisplayName),
                        new Property("Method", "RefreshActivityInstancesGrid"),
                        new Property("ViewID", htmlView.Guid.ToString(), htmlView.Name, htmlView.DisplayName)
                    }, string.Empty);

                // SelectedProc comes from the instances grid control, which passes the clicked
                // instance on to the activity grid.
                WorkflowInstancesActivityGridProcessInstanceIDAction.Parameters.Add(
                    CreateMapping(Guid.Empty, "Sources", MappingSourceType.Property, Guid.Empty, string.Empty, Guid.Empty, "SelectedProc",
                        MappingTargetType.Control, Guid.Empty, string.Empty, false, "<Source SourceID=\"" + workflowInstancesGridControlName.Guid.ToString() + "\" SourceType=\"Control\" />", string.Empty));

                workflowInstancesGridControlActionBeforeClearClearGrids.Actions.Add(
                    WorkflowInstancesActivityGridProcessInstanceIDAction);
                workflowInstancesGridControlNameClickEvent.Handlers.Add(
                    workflowInstancesGridControlActionBeforeClearClearGrids);
                htmlView.Events.Add(workflowInstancesGridControlNameClickEvent);

                // A click on the activity grid refreshes the user performance grid, the last link
                // in the chain. Nothing is cleared here.
                var activityInstancesGridControlNameClickEvent = CreateEvent(EventType.System, activityInstancesGridControlName.Guid, EventSourceType.ControlProperty, Guid.Empty, "OnClick", new List<Property>
                {
                    new Property("ViewID", htmlView.Guid.ToString(), htmlView.Name, htmlView.DisplayName),
                    new Property("RuleFriendlyName", Resources.label_ActivityInstancesGridOnClickRuleNamePropValue),
                    new Property("Location", htmlView.DisplayName)
                }, string.Empty);

                var ActivityInstancesGridControlActionRefreshUserPerformanceGrid = CreateHandler(HandlerType.If,
                    new Property("Location", "control"));

                // Two parameters are mapped for this refresh: an activity name built from two
                // column values, and the process instance taken from the instances grid.
                var RefreshUserPerformanceGridAction = CreateAction(ActionType.ExecuteControl,
                    ActionExecutionType.Always, Guid.Empty,
                    new List<Property>
                    {
                        new Property("Location", "Control"),
                        new Property("ControlID", userPerformanceGridControlName.Guid.ToString(), userPerformanceGridControlName.Name, userPerformanceGridControlName.DisplayName),
                        new Property("Method", "RefreshUserPerformanceGrid"),
                        new Property("ViewID", htmlView.Guid.ToString(), htmlView.Name, htmlView.DisplayName)
                    }, string.Empty);

                // ActivityName joins the workflow name column and the activity name column of the
                // clicked activity-grid row with a single backslash. For example, a workflow "W"
                // and an activity "A" give "W\A".
                RefreshUserPerformanceGridAction.Parameters.Add(
                    CreateMapping(Guid.Empty, "Sources", MappingSourceType.Property, Guid.Empty, string.Empty, Guid.Empty, "ActivityName",
                        MappingTargetType.Control, Guid.Empty, userPerformanceGridControlName.Guid.ToString(), false, "<Source SourceID=\"WorkflowNameColumn\" SourceType=\"ControlProperty\" SourceInstanceID=\"00000000-0000-0000-0000-000000000000\" SourceSubFormID=\"00000000-0000-0000-0000-000000000000\" SourcePath=\"" + activityInstancesGridControlName.Guid.ToString() + "\" /><Source SourceType=\"Value\">\\</Source><Source SourceID=\"ActivityNameColumn\" SourceType=\"ControlProperty\" SourceInstanceID=\"00000000-0000-0000-0000-000000000000\" SourceSubFormID=\"00000000-0000-0000-0000-000000000000\" SourcePath=\"" + activityInstancesGridControlName.Guid.ToString() + "\" />", string.Empty));
                // ProcInstID is read from the instances grid, not the activity grid. The user grid
                // is therefore filtered by both the selected instance and the selected activity.
                RefreshUserPerformanceGridAction.Parameters.Add(
                    CreateMapping(Guid.Empty, "Sources", MappingSourceType.Property, Guid.Empty, string.Empty, Guid.Empty, "ProcInstID",
                        MappingTargetType.Control, Guid.Empty, userPerformanceGridControlName.Guid.ToString(), false, "<Source SourceID=\"" + workflowInstancesGridControlName.Guid.ToString() + "\" SourceType=\"Control\" />", string.Empty));

                ActivityInstancesGridControlActionRefreshUserPerformanceGrid.Actions.Add(
                    RefreshUserPerformanceGridAction);

                activityInstancesGridControlNameClickEvent.Handlers.Add(
                    ActivityInstancesGridControlActionRefreshUserPerformanceGrid);

                // This is the last of the four view events. The view parameter and properties
                // follow.
                htmlView.Events.Add(activityInstancesGridControlNameClickEvent);

                #endregion View Events

                // View parameters
                htmlView.Parameters.Add("source", ParameterDataType.String, string.Empty);

                // Both branches leave SPViewType set to "Report". The Contains check picks an
                // indexer assignment when the property already exists and an Add otherwise.
                if (!((BaseControlObject)htmlView).Properties.Contains("SPViewType"))
                {
                    var p = ((BaseControlObject)htmlView).Properties;
                    p.Add("SPViewType", ViewFormType.Report.ToString());
                }
                else
                {
                    // Here the property already exists, so the indexer overwrites its value.
                    var p = ((BaseControlObject)htmlView).Properties;
                    p["SPViewType"] = ViewFormType.Report.ToString();
                }

                ((BaseControlObject)htmlView).Properties.Add(
                    "AutogeneratedDisplayName",
                    htmlView.DisplayName);
                ((BaseControlObject)htmlView).Properties.Add(
                    "SiteURL",
                    siteUrl);
                ((BaseControlObject)htmlView).Properties.Add(
                    "ListId",
                    listId);

                // The view context is recorded only after all of its controls, events and
                // properties are in place.
                FormViewCollection.Add(new Context(ContextType.View, htmlView.Guid, htmlView.Name));

                #endregion Create Views

                #region Create Form

                // The style profile may be missing, and the theme selection below handles a null
                // result.
                var style = GetStyleProfileInfo("SPFxStyle");
                // Both the feature flag and the Office 365 site check must be true. The check uses
                // GenerationProperties.Site.Url rather than the siteUrl argument.
                var isOffice365 = _serverMarshalling.GetConfigurationManagerContext().GetFeatureStatus("SPOnlineModernForms") && IsOffice365(GenerationProperties.Site.Url);

                // These two view definitions are loaded by fixed name, so they must already exist.
                // They are put on the form and are hidden by default.
                workflowCommentsView = new View(formsManager.GetViewDefinition(@"CALRELIO Workflow Comments View"));
                workflowAttachmentsView = new View(formsManager.GetViewDefinition(@"CALRELIO Workflow Attachments View"));

                // The form is generated from three views in this order. The code below assumes
                // that panel 0 has at least three areas, each with a first item.
                htmlForm = autoGen.Generate(formGen, new List<View> { htmlView, workflowCommentsView, workflowAttachmentsView }, formName);
                htmlForm.DisplayName = viewControl;
                // The form is set to full width. The moved areas below are then given 60% and 40%
                // of that width.
                SetFormStyles(htmlForm, new Unit(100, UnitType.Percentage));

                // Resize form sections
                formArea = htmlForm.Panels[0].Areas[0].Items[0];
                // The first item of area 0 is moved to the front of area 1, which is then set to
                // 60% wide.
                htmlForm.Panels[0].Areas[0].Items.RemoveAt(0);
                htmlForm.Panels[0].Areas[1].Items.Insert(0, formArea);
                htmlForm.Panels[0].Areas[1].Properties.Add("Width", "60%");

                // The first item of area 2 is moved to the front of area 0, which is then set to
                // 40% wide. After this, area 2 has lost its first item.
                formArea = htmlForm.Panels[0].Areas[2].Items[0];
                htmlForm.Panels[0].Areas[2].Items.RemoveAt(0);
                htmlForm.Panels[0].Areas[0].Items.Insert(0, formArea);
                htmlForm.Panels[0].Areas[0].Properties.Add("Width", "40%");

                // Area 2 is dropped, so two content areas are left. The header area inserted later
                // at index 0 shifts them to indexes 1 and 2.
                htmlForm.Panels[0].Areas.RemoveAt(2);

                // Hide workflow comments and attachments views
                htmlForm.Controls[workflowCommentsView.Name].Properties.Add("IsVisible", bool.FalseString.ToLowerInvariant());
                // Both helper views are hidden here. Only the row-count rules further down can
                // show them again.
                htmlForm.Controls[workflowAttachmentsView.Name].Properties.Add("IsVisible", bool.FalseString.ToLowerInvariant());
                // Areas are not collapsible
                foreach (Control control in htmlForm.Controls)
                {
                    // This loop runs before the header's AreaItem control is added, so
                    // IsCollapsible is not set on the header item.
                    if (control.Type.Equals("AreaItem", StringComparison.InvariantCultureIgnoreCase))
                    {
                        control.Properties.Add("IsCollapsible", bool.FalseString.ToLowerInvariant());
                    }
                }

                // Set spform type
                if (!((BaseControlObject)htmlForm).Properties.Contains("SPFormType"))
                {
                    // The same add-or-overwrite logic as for SPViewType is used, applied to the
                    // form's SPFormType.
                    var p = ((BaseControlObject)htmlForm).Properties;
                    p.Add("SPFormType", ViewFormType.Report.ToString());
                }
                else
                {
                    var p = ((BaseControlObject)htmlForm).Properties;
                    p["SPFormType"] = ViewFormType.Report.ToString();
                }

                // Set site theme
                if (style != null && isOffice365)
                {
                    ((BaseControlObject)htmlForm).Properties.Add("StyleProfile", style.Guid, "SPFxStyle", "SPFxStyle");
                    ((BaseControlObject)htmlForm).Properties.Add("UseLegacyTheme", bool.FalseString.ToLower(CultureInfo.CurrentCulture), bool.FalseString.ToLower(CultureInfo.CurrentCulture), bool.FalseString.ToLower(CultureInfo.CurrentCulture));
                }
                else if (style == null && isOffice365)
                {
                    // With Office 365 and no style profile, the form gets a fixed theme name in
                    // place of the style profile.
                    htmlForm.Theme = "Blue Void";
                }
                else
                {
                    // Any case that is not Office 365 falls back to the same theme string given to
                    // the form generator above.
                    htmlForm.Theme = "SharePoint 2013";
                }

                #region Form parameters

                // The three form parameters start empty. The load rule and the two hyperlink
                // expressions read SPSiteUrl, SPListId and Source.
                htmlForm.Parameters.Add(
                        "SPSiteUrl",
                        ParameterDataType.String,
                        string.Empty);

                htmlForm.Parameters.Add(
                        "SPListId",
                        ParameterDataType.String,
                        string.Empty);

                htmlForm.Parameters.Add(
                        "Source",
                        ParameterDataType.String,
                        string.Empty);
                #endregion

                #region New Form Controls/Styles

                // Both styles are given as XML. The first one sets the large header font, and the
                // second one sets the horizontal margins of the arrow pictures.
                reportTableLinkStyle = new Style(@"<Style IsDefault=""True""><Font><Family>Segoe UI Light, Gulim, Lucida Sans Unicode, Arial</Family><Size>26pt</Size><Color>#000000</Color></Font><Text><Decoration>None</Decoration></Text></Style>");
                defaultControlMarginSpaceStyle = new Style(@"<Style IsDefault=""True""><Margin><Left>10px</Left><Right>10px</Right></Margin></Style>");

                // The header table starts hidden. A value rule added to the load event later makes
                // it visible.
                headerTable = new Control("Header Table", "Table");
                headerTable.Properties.Add("ControlName", headerTable.Name);
                headerTable.Properties.Add("IsVisible", bool.FalseString.ToLowerInvariant());
                // Like the view controls, header controls are registered on the form first and
                // placed by Guid in the layout section below.
                htmlForm.Controls.Add(headerTable);
                headerTableRow = new Control("Header Table Row", "Row");
                headerTableRow.Properties.Add("ControlName", headerTableRow.Name);

                htmlForm.Controls.Add(headerTableRow);
                headerTableCell = new Control("Header Table Cell", "Cell");
                headerTableCell.Properties.Add("ControlName", headerTableCell.Name);

                // The style is created inline and used only by the header cell.
                var headerTableCellStyle = new Style(@"<Style IsDefault=""True""><VerticalAlign>Middle</VerticalAlign></Style>");

                headerTableCell.Styles.Add(headerTableCellStyle);
                htmlForm.Controls.Add(headerTableCell);
                // The area and area item names are built from the form name, so they differ for
                // each generated form.
                areaName = new Control(htmlForm.Name + " Area1", "Area");
                areaName.Properties.Add("ControlName", areaName.Name);
                htmlForm.Controls.Add(areaName);
                areaItemName = new Control(htmlForm.Name + " Area Item", "AreaItem");
                areaItemName.Properties.Add("ControlName", areaItemName.Name);
                htmlForm.Controls.Add(areaItemName);
                headerTableColumn = new Control("Header Table Column", "Column");
                headerTableColumn.Properties.Add("ControlName", headerTableColumn.Name);
                htmlForm.Controls.Add(headerTableColumn);

                // The arrow image is looked up by name through a SmartObject list call, and the ID
                // from the first row is used. There is no branch for an empty result, so at least
                // one row must come back.
                imageSourceUrl = ExecuteSmartObjectListMethod("FormsImage", "GetList", new Dictionary<string, string> { { "Name", "GreyArrowRight" } }, false, null).Rows[0]["ID"].ToString();

                //workflowDefinitionLink control - hyperlink to site
                workflowDefinitionLink = new Control(Resources.label_ReportFormSiteHyperlinkName, "Hyperlink");
                // The first link takes the shared style instance. The list link and the reports
                // label take clones of it.
                workflowDefinitionLink.Styles.Add(reportTableLinkStyle);
                workflowDefinitionLink.Properties.Add("DataType", "Hyperlink");
                workflowDefinitionLink.Properties.Add("Target", "_top");
                workflowDefinitionLink.Properties.Add("ControlName", workflowDefinitionLink.Name);
                workflowDefinitionLink.Properties.Add("Text", Resources.label_ReportFormSiteHyperlinkText);
                htmlForm.Controls.Add(workflowDefinitionLink);

                //pictureControl control - arrow image
                pictureControl = new Control("Picture", "Picture");
                pictureControl.Styles.Add(defaultControlMarginSpaceStyle);
                pictureControl.Properties.Add("ControlName", pictureControl.Name);
                pictureControl.Properties.Add("Source", imageSourceUrl);
                htmlForm.Controls.Add(pictureControl);

                //listLinkControl control - hyperlink to list
                listLinkControl = new Control(Resources.label_ReportFormListHyperlinkName, "Hyperlink");
                // The list link uses the same style as the site link, but through its own cloned
                // instance.
                listLinkControl.Styles.Add(reportTableLinkStyle.Clone<Style>());
                listLinkControl.Properties.Add("DataType", "Hyperlink");
                listLinkControl.Properties.Add("Target", "_top");
                listLinkControl.Properties.Add("ControlName", listLinkControl.Name);
                listLinkControl.Properties.Add("Text", Resources.label_ReportFormListHyperlinkText);
                htmlForm.Controls.Add(listLinkControl);

                //pictureControl2 control - arrow image
                pictureControl2 = new Control("Picture1", "Picture");
                pictureControl2.Styles.Add(defaultControlMarginSpaceStyle.Clone<Style>());
                pictureControl2.Properties.Add("ControlName", pictureControl2.Name);
                pictureControl2.Properties.Add("Source", imageSourceUrl);
                htmlForm.Controls.Add(pictureControl2);

                //reportsLabel control - 'Reports' label
                reportsLabel = new Control(Resources.label_ReportFormReportsLabelName, "Label");
                reportsLabel.Styles.Add(reportTableLinkStyle.Clone<Style>());
                reportsLabel.Properties.Add("ControlName", reportsLabel.Name);
                reportsLabel.Properties.Add("Text", Resources.label_ReportFormReportsLabelText);
                htmlForm.Controls.Add(reportsLabel);

                //siteNameTextBox control - textbox to store site name
                siteNameTextBox = new Control(Resources.label_ReportFormSiteNameTextBoxName, "TextBox");
                siteNameTextBox.Properties.Add("DataType", "Text");
                siteNameTextBox.Properties.Add("ControlName", siteNameTextBox.Name);
                siteNameTextBox.Properties.Add("Width", "50px");
                siteNameTextBox.Properties.Add("IsVisible", bool.FalseString.ToLowerInvariant());
                siteNameTextBox.Properties.Add("IsReadOnly", bool.TrueString.ToLowerInvariant());
                htmlForm.Controls.Add(siteNameTextBox);

                //siteNameExpression - expression that is a hyperlink to the site
                var siteLink = "<Hyperlink>" +
                    "<Item SourceType=\"Control\" SourceID=\"" + siteNameTextBox.Guid.ToString() + "\" DataType=\"text\" />" +
                    "<Item SourceType=\"FormParameter\" SourceID=\"SPSiteUrl\" DataType=\"text\" />" +
                    "</Hyperlink>";
                // The site link expression combines the hidden site-name textbox with the
                // SPSiteUrl form parameter. It is then assigned to the site hyperlink by a load
                // rule.
                siteNameExpression = CreateControlExpression("SiteLink", siteLink);
                htmlForm.Expressions.Add(siteNameExpression);

                //listNameTextBox control - textbox to store list name
                listNameTextBox = new Control(Resources.label_ReportFormListNameTextBoxName, "TextBox");
                listNameTextBox.Properties.Add("DataType", "Text");
                listNameTextBox.Properties.Add("ControlName", listNameTextBox.Name);
                listNameTextBox.Properties.Add("Width", "50px");
                listNameTextBox.Properties.Add("IsVisible", bool.FalseString.ToLowerInvariant());
                listNameTextBox.Properties.Add("IsReadOnly", bool.TrueString.ToLowerInvariant());
                htmlForm.Controls.Add(listNameTextBox);

                //listNameExpression - expression that is a hyperlink to the list
                var listLink = "<Hyperlink>" +
                    "<Item SourceType=\"Control\" SourceID=\"" + listNameTextBox.Guid.ToString() + "\" DataType=\"text\" />" +
                    "<Item SourceType=\"FormParameter\" SourceID=\"Source\" DataType=\"text\" />" +
                    "</Hyperlink>";
                // The list link expression uses the Source form parameter, not SPListId, together
                // with the hidden list-name textbox.
                listNameExpression = CreateControlExpression("ListLink", listLink);
                htmlForm.Expressions.Add(listNameExpression);

                #endregion

                #region New Form Layout

                // The header area and its item take the Guids of the Area and AreaItem controls,
                // which links them to those control entries.
                headerSection = new Area();
                headerSection.SetGuid(areaName.Guid);
                var item = headerSection.Items.Add();
                item.SetGuid(areaItemName.Guid);

                // The grid layout takes the header table's Guid, so the table control and the
                // layout match.
                headerLayoutGrid = new GridLayout();
                headerLayoutGrid.SetGuid(headerTable.Guid);

                // The header is inserted at index 0, above the two resized content areas.
                htmlForm.Panels[0].Areas.Insert(0, headerSection);

                // The header item gets a new canvas with a flow layout. The header table is placed
                // in that flow layout with the grid layout attached.
                itemLayout = new FlowLayout();
                item.Canvas = new Canvas(itemLayout);
                itemLayout.Items.AddControl(headerTable).Layout = headerLayoutGrid;

                // The header grid has one column at 100%, one row and one cell.
                headerLayoutGrid.Columns.Add(headerTableColumn.Guid);
                headerLayoutGrid.Columns[0].Size = "100%";
                headerLayoutGrid.Rows.Add(headerTableRow.Guid);
                headerLayoutGrid.Rows[0].Cells.Add(headerTableCell.Guid);
                // The cast assumes that a newly added cell has a flow layout. The seven controls
                // are added in order: link, arrow, link, arrow, label and the two hidden
                // textboxes.
                var cellLayout = ((FlowLayout)headerLayoutGrid.Rows[0].Cells[0].Layout).Items;
                cellLayout.AddControl(workflowDefinitionLink);
                cellLayout.AddControl(pictureControl);
                cellLayout.AddControl(listLinkControl);
                cellLayout.AddControl(pictureControl2);
                cellLayout.AddControl(reportsLabel);
                cellLayout.AddControl(siteNameTextBox);
                cellLayout.AddControl(listNameTextBox);

                #endregion

                #region Form Events
                // The form's existing Init event is fetched. The header rules are added to it, not
                // to a new event.
                var loadEvent = GetSmartFormsEvent(htmlForm.Events, EventType.System, EventSourceType.Form, "Init", htmlForm.Guid, false);
                var ifHandler = CreateHandler(HandlerType.If,
                    new Property("Location", "control"));
                // Two not-blank conditions are added, one for SPSiteUrl and one for SPListId,
                // before the details lookup runs.
                var formLogicalExpressionIfNotBlankSiteUrl = CreateLogicalExpression(
                    @"<IsNotBlank><Item SourceType=""FormParameter"" SourceID=""SPSiteUrl"" DataType=""text"" /></IsNotBlank>");

                ifHandler.Conditions.Add(
                    CreateCondition(
                        new List<Property>
                            {
                                new Property("Location", "Form"),
                                new Property("Name", "SimpleNotBlankFormParameterCondition")
                            },
                        formLogicalExpressionIfNotBlankSiteUrl));

                // The SPListId check uses the same condition name as the site URL check.
                var formLogicalExpressionIfNotBlankListId = CreateLogicalExpression(
                    @"<IsNotBlank><Item SourceType=""FormParameter"" SourceID=""SPListId"" DataType=""text"" /></IsNotBlank>");

                ifHandler.Conditions.Add(
                    CreateCondition(
                        new List<Property>
                            {
                                new Property("Location", "Form"),
                                new Property("Name", "SimpleNotBlankFormParameterCondition")
                            },
                        formLogicalExpressionIfNotBlankListId));

                // get the site and list names
                var actionCallBuildGetSharePointListDetails = CreateAction(ActionType.Method, ActionExecutionType.Always, Guid.Empty, new List<Property>
                    {
                        new Property("Location", "Form"),
                        new Property("ObjectID", SharePointIntegrationHelpersSmoGuid, SharePointIntegrationWorkflowHelpersName, SharePointIntegrationWorkflowHelpersDisplayName),
                        new Property("Method", "GetSharePointListDetails")
                    }, string.Empty);
                // The two form parameters map to the method's SiteURL and ListId inputs. This is
                // how the form reads its context at run time.
                actionCallBuildGetSharePointListDetails.Parameters.Add(CreateMapping(Guid.Empty, "SPSiteUrl", // mappingname
                    MappingSourceType.FormParameter, Guid.Empty, string.Empty,
                    Guid.Empty, "SiteURL", MappingTargetType.InputField, Guid.Empty, string.Empty,
                    false, string.Empty, string.Empty));
                actionCallBuildGetSharePointListDetails.Parameters.Add(CreateMapping(Guid.Empty, "SPListId", // mappingname
                    MappingSourceType.FormParameter, Guid.Empty, string.Empty,
                    Guid.Empty, "ListId", MappingTargetType.InputField, Guid.Empty, string.Empty,
                    false, string.Empty, string.Empty));
                // The SiteName and ListName outputs go into the hidden textboxes that the two
                // hyperlink expressions read.
                actionCallBuildGetSharePointListDetails.Results.Add(CreateMapping(
                    Guid.Empty,
                    "SiteName", // mapping name
                    MappingSourceType.OutputField, Guid.Empty, string.Empty,
                    Guid.Empty, siteNameTextBox.Guid.ToString(), MappingTargetType.ControlSourceType, Guid.Empty, string.Empty,
                    false, string.Empty, string.Empty));
                actionCallBuildGetSharePointListDetails.Results.Add(CreateMapping(
                    Guid.Empty,
                    "ListName", // mapping name
                    MappingSourceType.OutputField, Guid.Empty, string.Empty,
                    Guid.Empty, listNameTextBox.Guid.ToString(), MappingTargetType.ControlSourceType, Guid.Empty, string.Empty,
                    false, string.Empty, string.Empty));

                ifHandler.Actions.Add(actionCallBuildGetSharePointListDetails);

                // This value rule sets ControlExpression on the site link, so the link shows the
                // result of the site expression.
                var actionSetControlPropertiesSiteLink = CreateAction(
                    ActionType.ValueRule,
                    ActionExecutionType.Always,
                    Guid.Empty,
                    new List<Property>
                        {
                            new Property("Location", "Form"),
                            new Property("DesignTemplate", "SetControlProperties"),
                            new Property("ControlID", workflowDefinitionLink.Guid.ToString(), workflowDefinitionLink.Name, workflowDefinitionLink.DisplayName),
                            new Property("FormID", htmlForm.Guid.ToString(), htmlForm.Name, htmlForm.DisplayName)
                        },
                    string.Empty);
                // The source is the expression's Guid. TargetPathType is set to the control's type
                // right after the mapping is created.
                var setSiteUrlMapping = CreateMapping(
                    Guid.Empty,
                    "Sources",
                    MappingSourceType.Property,
                    Guid.Empty,
                    string.Empty,
                    Guid.Empty,
                    "ControlExpression",
                    MappingTargetType.Control,
                    Guid.Empty,
                    workflowDefinitionLink.Guid.ToString(),
                    false,
                    "<Source SourceID=\"" + siteNameExpression.Guid.ToString() + "\" SourceType=\"Expression\" />",
                    string.Empty);
                // Without this, the mapping would only carry the control's Guid as its target
                // path.
                setSiteUrlMapping.TargetPathType = workflowDefinitionLink.Type;
                actionSetControlPropertiesSiteLink.Parameters.Add(setSiteUrlMapping);
                ifHandler.Actions.Add(actionSetControlPropertiesSiteLink);
                var actionSetControlPropertiesListLink = CreateAction(
                    ActionType.ValueRule,
                    ActionExecutionType.Always,
                    Guid.Empty,
                    new List<Property>
                        {
                            new Property("Location", "Form"),
                            new Property("DesignTemplate", "SetControlProperties"),
                            new Property("ControlID", listLinkControl.Guid.ToString(), listLinkControl.Name, listLinkControl.DisplayName),
                            new Property("FormID", htmlForm.Guid.ToString(), htmlForm.Name, htmlForm.DisplayName)
                        },
                    string.Empty);
                var setListLinkMapping = CreateMapping(
                    Guid.Empty,
                    "Sources",
                    MappingSourceType.Property,
                    Guid.Empty,
                    string.Empty,
                    Guid.Empty,
                    "ControlExpression",
                    MappingTargetType.Control,
                    Guid.Empty,
                    listLinkControl.Guid.ToString(),
                    false,
                    "<Source SourceID=\"" + listNameExpression.Guid.ToString() + "\" SourceType=\"Expression\" />",
                    string.Empty);
                setListLinkMapping.TargetPathType = listLinkControl.Type;
                actionSetControlPropertiesListLink.Parameters.Add(setListLinkMapping);
                ifHandler.Actions.Add(actionSetControlPropertiesListLink);
                // Inserting at index 0 makes this handler run before the handlers the generator
                // created for Init.
                loadEvent.Handlers.Insert(0, ifHandler);

                //Show header table
                var hideShowAreaNameActionRuleValue = CreateAction(
                    ActionType.ValueRule,
                    ActionExecutionType.Always,
                    Guid.Empty,
                    new List<Property>
                        {
                            new Property("Location", "Form"),
                            new Property("ControlID", headerTable.Guid.ToString(), headerTable.Name, headerTable.DisplayName)
                        },
                    string.Empty);
                // The value rule sets isvisible to "true" on the header table, which was added
                // hidden.
                hideShowAreaNameActionRuleValue.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, // mappingname
                    MappingSourceType.Property, Guid.Empty, string.Empty,
                    Guid.Empty, "isvisible", MappingTargetType.Control, Guid.Empty, string.Empty,
                    false, bool.TrueString.ToLowerInvariant(), string.Empty));
                // After the insert above, index 1 is the first handler the generator created. The
                // show action goes to the front of that handler, so Init must have had at least
                // one handler already.
                loadEvent.Handlers[1].Actions.Insert(0, hideShowAreaNameActionRuleValue);

                // These Guids are for the view instances on the form, which differ from the view
                // definitions' own Guids. The rules below need both.
                var workflowCommentsGuid = htmlForm.Controls[workflowCommentsView.Name].Guid;
                var workflowAttachmentsGuid = htmlForm.Controls[workflowAttachmentsView.Name].Guid;
                // Each helper view must contain a control named "Row Count". Its Guid is the
                // source of the OnChange events below.
                var workflowRowCountGuid = workflowCommentsView.Controls["Row Count"].Guid;
                var workflowAttachmentsRowCountGuid = workflowAttachmentsView.Controls["Row Count"].Guid;
                // This is the Guid of the report view instance on the form. The grid mappings use
                // it to find the instances grid inside that view.
                var reportsViewInstanceGuid = htmlForm.Controls[htmlView.Name].Guid;
                //--workflow instances grid workflowcommentsview load from
                var workflowInstancesGridClickEvent = GetSmartFormsEvent(htmlForm.Events, EventType.System, EventSourceType.ControlProperty, "OnClick", workflowInstancesGridControlName.Guid, false);
                // A click on the instances grid loads the comments view with GetList, filtered by
                // ProcessInstanceID.
                var loadWorkflowCommentsViewFromRecord = CreateAction(ActionType.Method, ActionExecutionType.Always, Guid.Empty,
                    new List<Property>
                        {
                            new Property("Location", "Form"),
                            new Property("Method", "GetList"),
                            new Property("ViewID", workflowCommentsView.Guid.ToString(), workflowCommentsView.Name, workflowCommentsView.DisplayName)
                        }, workflowCommentsGuid.ToString());
                // The process instance ID comes from the instances grid control inside the report
                // view instance and goes to the comments view instance.
                loadWorkflowCommentsViewFromRecord.Parameters.Add(CreateMapping(Guid.Empty, workflowInstancesGridControlName.Guid.ToString(),
                    MappingSourceType.Control, reportsViewInstanceGuid, string.Empty,
                    Guid.Empty, "ProcessInstanceID", MappingTargetType.InputField, workflowCommentsGuid, string.Empty,
                    false, string.Empty, string.Empty));
                workflowInstancesGridClickEvent.Handlers[0].Actions.Add(loadWorkflowCommentsViewFromRecord);

                //--workflow instances grid workflowattachmentsview load from
                var loadWorkflowAttachmentsViewFromRecord = CreateAction(ActionType.Method, ActionExecutionType.Always, Guid.Empty,
                    new List<Property>
                        {
                            new Property("Location", "Form"),
                            new Property("Method", "GetList"),
                            new Property("ViewID", workflowAttachmentsView.Guid.ToString(), workflowAttachmentsView.Name, workflowAttachmentsView.DisplayName)
                        }, workflowAttachmentsGuid.ToString());
                // The attachments call also passes IncludeFile as "True" to the attachments view,
                // as well as the ProcessInstanceID.
                loadWorkflowAttachmentsViewFromRecord.Parameters.Add(CreateMapping(Guid.Empty, "Value",
                    MappingSourceType.Property, Guid.Empty, string.Empty,
                    Guid.Empty, "IncludeFile", MappingTargetType.ViewSourceType, workflowAttachmentsGuid, string.Empty,
                    false, bool.TrueString, string.Empty));
                // This uses the same source as the comments load, so both helper views follow the
                // same selected instance.
                loadWorkflowAttachmentsViewFromRecord.Parameters.Add(CreateMapping(Guid.Empty, workflowInstancesGridControlName.Guid.ToString(),
                    MappingSourceType.Control, reportsViewInstanceGuid, string.Empty,
                    Guid.Empty, "ProcessInstanceID", MappingTargetType.InputField, workflowAttachmentsGuid, string.Empty,
                    false, string.Empty, string.Empty));
                workflowInstancesGridClickEvent.Handlers[0].Actions.Add(loadWorkflowAttachmentsViewFromRecord);

                //--workflow instances chart clears workflow comments and attachments views
                var workflowInstancesChartClickEvent = GetSmartFormsEvent(htmlForm.Events, EventType.System, EventSourceType.ControlProperty, "OnClick", workflowInstancesControlName.Guid, false);
                // A click on the chart also clears both helper views, so that they do not keep
                // records from an earlier instance.
                workflowInstancesChartClickEvent.Handlers[0].Actions.Add(CreateAction(ActionType.Method, ActionExecutionType.Always, Guid.Empty,
                    new List<Property>
                        {
                            new Property("Location", "Form"),
                            new Property("Method", "Clear"),
                            new Property("ViewID", workflowCommentsView.Guid.ToString(), workflowCommentsView.Name, workflowCommentsView.DisplayName)
                        }, workflowCommentsGuid.ToString()));
                // The attachments view is cleared after the comments view. Both actions go to the
                // chart's first handler.
                workflowInstancesChartClickEvent.Handlers[0].Actions.Add(CreateAction(ActionType.Method, ActionExecutionType.Always, Guid.Empty,
                    new List<Property>
                        {
                            new Property("Location", "Form"),
                            new Property("Method", "Clear"),
                            new Property("ViewID", workflowAttachmentsView.Guid.ToString(), workflowAttachmentsView.Name, workflowAttachmentsView.DisplayName)
                        }, workflowAttachmentsGuid.ToString()));

                //--workflow comments view rowcount change
                var workflowCommentsRowCountChangedEvent = CreateEvent(EventType.System, workflowRowCountGuid, EventSourceType.ControlProperty, Guid.Empty, "OnChange",
                    new List<Property>
                        {
                            new Property("ViewID", workflowCommentsView.Guid.ToString(), workflowCommentsView.Name, workflowCommentsView.DisplayName),
                            new Property("RuleFriendlyName", Resources.WFCommentsRowCountChangedRuleFriendlyName),
                            new Property("Location", workflowCommentsView.DisplayName)
                        }, workflowCommentsGuid.ToString());

                // if
                var workflowCommentsRowCountChangedEventHandlerIfAction = CreateHandler(HandlerType.If,
                    new List<Property>
                        {
                            new Property("HandlerName", "IfLogicalHandler"),
                            new Property("Location", "form")
                        });
                // The view is hidden when its row count is blank or equals the text "0"; any other
                // value falls to the Else handler, which shows it. For example, 0 hides the view,
                // and 3 shows it.
                var workflowCommentsRowCountChangedEventIfCondLogEx = CreateLogicalExpression(
                    "<Or>" +
                    "<IsBlank>" +
                    "<Item SourceType=\"Control\" SourceInstanceID=\"" + workflowCommentsGuid + "\" SourceID=\"" + workflowRowCountGuid + "\" DataType=\"text\" />" +
                    "</IsBlank>" +
                    "<Equals>" +
                    "<Item SourceType=\"Control\" SourceInstanceID=\"" + workflowCommentsGuid + "\" SourceID=\"" + workflowRowCountGuid + "\" DataType=\"text\" />" +
                    "<Item SourceType=\"Value\" DataType=\"Text\">" +
                    "<SourceValue xml:space=\"preserve\">0</SourceValue>" +
                    "</Item>" +
                    "</Equals>" +
                    "</Or>");
                // The condition is named AdvancedCondition because it is an Or of two tests.
                workflowCommentsRowCountChangedEventHandlerIfAction.Conditions.Add(
                    CreateCondition(
                        new List<Property>
                            {
                                new Property("Location", "Form"),
                                new Property("Name", "AdvancedCondition")
                            },
                        workflowCommentsRowCountChangedEventIfCondLogEx));

                // hide workflow comments view
                var workflowCommentsRowCountChangedEventHideViewAction = CreateAction(ActionType.ValueRule, ActionExecutionType.Always, Guid.Empty,
                    new List<Property>
                        {
                            new Property("Location", "Form"),
                            new Property("ViewID", workflowCommentsView.Guid.ToString(), workflowCommentsView.Name, workflowCommentsView.DisplayName)
                        }, workflowCommentsGuid.ToString());
                // Display is set through a view-identifier mapping. "Hide" and "Show" are the only
                // two values used.
                workflowCommentsRowCountChangedEventHideViewAction.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, MappingSourceType.Property,
                    Guid.Empty, string.Empty, Guid.Empty, "Display", MappingTargetType.ViewIdentifier, Guid.Empty, string.Empty,
                    false, "Hide", string.Empty));
                workflowCommentsRowCountChangedEventHandlerIfAction.Actions.Add(workflowCommentsRowCountChangedEventHideViewAction);
                workflowCommentsRowCountChangedEvent.Handlers.Add(workflowCommentsRowCountChangedEventHandlerIfAction);

                // else
                var workflowCommentsRowCountChangedEventHandlerElseAction = CreateHandler(HandlerType.Else,
                    new List<Property>
                        {
                            new Property("HandlerName", "IfLogicalHandler"),
                            new Property("Location", "form")
                        });
                // The Else handler shows the comments view whenever the If condition is false.
                var workflowCommentsRowCountChangedEventElseAction = CreateAction(ActionType.ValueRule, ActionExecutionType.Always, Guid.Empty,
                    new List<Property>
                        {
                            new Property("Location", "Form"),
                            new Property("ViewID", workflowCommentsView.Guid.ToString(), workflowCommentsView.Name, workflowCommentsView.DisplayName)
                        }, workflowCommentsGuid.ToString());
                workflowCommentsRowCountChangedEventElseAction.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, MappingSourceType.Property,
                    Guid.Empty, string.Empty, Guid.Empty, "Display", MappingTargetType.ViewIdentifier, Guid.Empty, string.Empty,
                    false, "Show", string.Empty));
                workflowCommentsRowCountChangedEventHandlerElseAction.Actions.Add(workflowCommentsRowCountChangedEventElseAction);
                workflowCommentsRowCountChangedEvent.Handlers.Add(workflowCommentsRowCountChangedEventHandlerElseAction);
                // The comments rule is complete. The attachments rule below mirrors it exactly,
                // using the attachments instance and its row count.
                htmlForm.Events.Add(workflowCommentsRowCountChangedEvent);

                //--workflow attachments view rowcount change
                var workflowAttachmentsRowCountChangedEvent = CreateEvent(EventType.System, workflowAttachmentsRowCountGuid, EventSourceType.ControlProperty, Guid.Empty, "OnChange",
                    new List<Property>
                        {
                            new Property("ViewID", workflowAttachmentsView.Guid.ToString(), workflowAttachmentsView.Name, workflowAttachmentsView.DisplayName),
                            new Property("RuleFriendlyName", Resources.WFAttachmentsRowCountChangedRuleFriendlyName),
                            new Property("Location", workflowAttachmentsView.DisplayName)
                        }, workflowAttachmentsGuid.ToString());

                // if
                var workflowAttachmentsRowCountChangedEventHandlerIfAction = CreateHandler(HandlerType.If,
                    new List<Property>
                        {
                            new Property("HandlerName", "IfLogicalHandler"),
                            new Property("Location", "form")
                        });
                // This is the same Or of blank or "0" as for comments, here applied to the
                // attachments row count.
                var workflowAttachmentsRowCountChangedEventIfCondLogEx = CreateLogicalExpression(
                    "<Or>" +
                    "<IsBlank>" +
                    "<Item SourceType=\"Control\" SourceInstanceID=\"" + workflowAttachmentsGuid + "\" SourceID=\"" + workflowAttachmentsRowCountGuid + "\" DataType=\"text\" />" +
                    "</IsBlank>" +
                    "<Equals>" +
                    "<Item SourceType=\"Control\" SourceInstanceID=\"" + workflowAttachmentsGuid + "\" SourceID=\"" + workflowAttachmentsRowCountGuid + "\" DataType=\"text\" />" +
                    "<Item SourceType=\"Value\" DataType=\"Text\">" +
                    "<SourceValue xml:space=\"preserve\">0</SourceValue>" +
                    "</Item>" +
                    "</Equals>" +
                    "</Or>");
                workflowAttachmentsRowCountChangedEventHandlerIfAction.Conditions.Add(
                    CreateCondition(
                        new List<Property>
                            {
                                new Property("Location", "Form"),
                                new Property("Name", "AdvancedCondition")
                            },
                        workflowAttachmentsRowCountChangedEventIfCondLogEx));
                // This action hides the attachments view when the condition is true. The Else
                // branch below shows it.
                var workflowAttachmentsRowCountChangedEventHideViewAction = CreateAction(ActionType.ValueRule, ActionExecutionType.Always, Guid.Empty,
                    new List<Property>
                        {
                            new Property("Location", "Form"),
                            new Property("ViewID", workflowAttachmentsView.Guid.ToString(), workflowAttachmentsView.Name, workflowAttachmentsView.DisplayName)
                        }, workflowAttachmentsGuid.ToString());
                workflowAttachmentsRowCountChangedEventHideViewAction.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, MappingSourceType.Property,
                    Guid.Empty, string.Empty, Guid.Empty, "Display", MappingTargetType.ViewIdentifier, Guid.Empty, string.Empty,
                    false, "Hide", string.Empty));
                workflowAttachmentsRowCountChangedEventHandlerIfAction.Actions.Add(workflowAttachmentsRowCountChangedEventHideViewAction);
                workflowAttachmentsRowCountChangedEvent.Handlers.Add(workflowAttachmentsRowCountChangedEventHandlerIfAction);

                // else
                var workflowAttachmentsRowCountChangedEventHandlerElseAction = CreateHandler(HandlerType.Else,
                    new List<Property>
                        {
                            new Property("HandlerName", "IfLogicalHandler"),
                            new Property("Location", "form")
                        });
                var workflowAttachmentsRowCountChangedEventElseAction = CreateAction(ActionType.ValueRule, ActionExecutionType.Always, Guid.Empty,
                    new List<Property>
                        {
                            new Property("Location", "Form"),
                            new Property("ViewID", workflowAttachmentsView.Guid.ToString(), workflowAttachmentsView.Name, workflowAttachmentsView.DisplayName)
                        }, workflowAttachmentsGuid.ToString());
                workflowAttachmentsRowCountChangedEventElseAction.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, MappingSourceType.Property,
                    Guid.Empty, string.Empty, Guid.Empty, "Display", MappingTargetType.ViewIdentifier, Guid.Empty, string.Empty,
                    false, "Show", string.Empty));
                workflowAttachmentsRowCountChangedEventHandlerElseAction.Actions.Add(workflowAttachmentsRowCountChangedEventElseAction);
                workflowAttachmentsRowCountChangedEvent.Handlers.Add(workflowAttachmentsRowCountChangedEventHandlerElseAction);

                // This is the last form event. The form's display-name property and its context
                // follow.
                htmlForm.Events.Add(workflowAttachmentsRowCountChangedEvent);
                #endregion

                ((BaseControlObject)htmlForm).Properties.Add(
                    "AutogeneratedDisplayName",
                    htmlForm.DisplayName);

                // The form context is recorded after the view context, so FormViewCollection ends
                // with two entries in the order view, then form.
                FormViewCollection.Add(new Context(ContextType.Form, htmlForm.Guid, htmlForm.Name));

                // Build runtime URL
                runtimeUrl += "/Form/" + UrlHelper.VanityEncode(htmlForm.Name);
                #endregion

                // Initial control values are set on the generator before packaging, after all
                // controls have been added to the form.
                formGen.EnsureInitialControlValues();

                // The view and the form are deployed in one package under the category path
                // resolved earlier.
                using (var deploymentPackage = new Definitions())
                {
                    deploymentPackage.Add(htmlView);
                    deploymentPackage.Add(htmlForm);
                    // The package is passed as XML, and the final argument is true.
                    formsManager.Deploy(deploymentPackage.ToXml(), categoryPath, true);
                }
                return runtimeUrl;
            }
            finally
            {
                // This block runs whether the method returns or throws. It only resets local
                // references and does not delete anything that was already deployed.
                autoGen = null;
                formGen = null;
                headerTable = null;
                headerTableRow = null;
                headerTableCell = null;
                areaName = null;
                areaItemName = null;
                headerTableColumn = null;
                workflowDefinitionLink = null;
                pictureControl = null;
                listLinkControl = null;
                pictureControl2 = null;
                reportsLabel = null;
                reportTableLinkStyle = null;
                defaultControlMarginSpaceStyle = null;
                siteNameTextBox = null;
                listNameTextBox = null;
                siteNameExpression = null;
                listNameExpression = null;
                headerLayoutGrid = null;
                headerSection = null;
                itemLayout = null;
                formArea = null;
                workflowCommentsView = null;
                workflowAttachmentsView = null;
                htmlForm = null;
            }
        }
    }

}
