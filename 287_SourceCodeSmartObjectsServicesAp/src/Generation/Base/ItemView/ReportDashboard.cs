/*
 * Builds a read-only item view that serves as a report dashboard. Each report gets a tile made of
 * a title label, a clickable picture and a description label, and clicking the picture runs a rule
 * that opens that report's form. The caller supplies rows of five strings. Create may prepend a
 * process overview row and then appends a CSV export row before it lays out the grid. Descriptions
 * are filled in by actions on the view's load rule. With fewer than three reports, fixed widths
 * and extra left and right spacer columns are added. After the view is stored, the CSV export
 * navigation action gets extra constant parameters.
 */
using ZENREBEX.SmartObjects.AppsWizard.Library.Framework;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Styling;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ItemView
{
    class ReportDashboard : ItemViewBase
    {
    #region Member Properties
        /// <summary>
        /// Each row is read by index in Create: [0] name used in control names, [1] display name,
        /// [2] image id, [3] description with &lt;br&gt; markup, [4] target form guid parsed with
        /// new Guid. Create inserts and appends rows to this same list object, so the caller's list
        /// also gains them.
        /// </summary>
        protected List<string[]> _columnData;
    #endregion

    #region Constructors
        /// <summary>
        /// Creates new ReportDashboard object.
        /// </summary>
        /// <param name="appCreator">An instance of <see cref="AppCreator"/>.</param>
        /// <param name="columnData">A <see cref="List{string[]}"/> of strings.</param>
        internal ReportDashboard(AppCreator appCreator, List<string[]> columnData) : base(appCreator)
        {
            _columnData = columnData;
        }
    #endregion

    #region Public Methods

        /// <summary>
        /// Create this view
        /// </summary>
        public override void Create()
        {
            //Add in Process Summary Report picture action
            IntermediateForm summaryReport = _appCreator.GetForm(FormType.Report, "ProcessOverview");
            // The process overview row is inserted at index 0 only when both a workflow and its
            // overview report form exist, so it becomes the leftmost tile.
            if (_appCreator.Workflow != null && summaryReport != null)
            {
                _columnData.Insert(0, new string[]{
                                    "ProcessOverview",
                                    "Process Overview Report",
                                    "K2 App Process Overview 134",
                                    "This report allows you to view:<br> - Data about a process such as Total and Active Process Instances.<br> - All instances of a process.<br> - Activity duration of a specific instance of a process.<br> - Activities of all process instances of a specific process.<br> - All related processes (IPC) of a specific process.",
                                    summaryReport.Guid.ToString() });
            }

            //Add in CSV Export report picture action
            _columnData.Add(new string[]{
                                "CSVExport",
                                "Export To CSV",
                                "K2 App Export CSV 134",
                                "This report allows you to view:<br> - Export all data for a single occurrence of this application.<br> - Export data for multiple occurrences between two date ranges.<br> - The data is exported to CSV that allows for easy data manipulation within Excel.", 
                                _appCreator.GetFrameworkObject(FrameworkType.CSVExport).Guid.ToString() });

            // This value is used three times: as the last part of the system name, as the grid
            // name and, after conversion, as the friendly base name.
            string dataLabelType = "ReportDashboard";
            string originalName = RuleHelper.ConvertToFriendlyName(dataLabelType);
            // If DisplayName equals the friendly name X, the result is "X View"; otherwise it is
            // "<DisplayName> X View", so the name is never repeated.
            string viewDisplayName = (_appCreator.DisplayName != originalName ? _appCreator.DisplayName + " " : "") + originalName + " View";
            // For example, NameSpace "N" and SystemName "S" give "N.S.ItemView.ReportDashboard".
            string viewName = _appCreator.NameSpace + "." + _appCreator.SystemName + ".ItemView." + dataLabelType;

            //Create the View Definition
            ViewDefinition = new View(viewName, originalName + " Item View");
            ViewDefinition.DisplayName = viewDisplayName;

            // The view control takes the view definition's guid, which ties the control to the
            // definition.
            Control viewControl = ControlCreator.CreateViewControl(viewName, viewDisplayName);
            viewControl.SetGuid(ViewDefinition.Guid);
            ViewDefinition.Controls.Add(viewControl);

            //Set the Layout to a Section Layout
            ViewDefinition.Canvas.Layout = new SectionLayout();

            //Add a Section
            Section topSection = ((SectionLayout)ViewDefinition.Canvas.Layout).Sections.Add(SectionType.Body);
            topSection.Layout = new FlowLayout();

            // The section control is linked to the body section through the shared guid.
            Control topSectionControl = new Control("Body Section", "Section");
            topSectionControl.Properties.Add("Type", SectionType.Body.ToString());
            topSectionControl.Properties.Add("ControlName", topSectionControl.Name);
            topSectionControl.SetGuid(topSection.Guid);
            ViewDefinition.Controls.Add(topSectionControl);

            //Adding in an inner grid to the section
            GridLayout topGrid = ControlCreator.CreateGridControl(dataLabelType, _columnData.Count * 2 - 1, 4, ViewDefinition.Controls, ((SectionLayout)ViewDefinition.Canvas.Layout).Body.Items);
            FlowLayout topSectionFlowLayout = (FlowLayout)topSection.Layout;

            //Change the column widths of the middle spacer columns on the grid to 3%
            for (int c = 1; c < topGrid.Columns.Count; c += 2)
            {
                topSectionFlowLayout.Items[0].Columns[c].Size = "3%";
            }

            // Even indices are the report columns. Row 1 is the picture row, so pictures are
            // centred and aligned to the top.
            for (int c = 0; c < topGrid.Columns.Count; c += 2)
            {
                //Set the text to be centered in the label grid cell
                topGrid.Rows[1].Cells[c].Styles.Add(new Style
                {
                    TextAlign = TextAlign.Center,
                    VerticalAlign = VerticalAlign.Top
                });

                //Only fix the size of the cells if there are less than 3 report views that are being created (there is going to be blank space)
                if (_columnData.Count < 3)
                {
                    // With 2 reports, columns 0 and 2 get 30% each and column 1 gets 3%, which
                    // leaves room for the spacer columns added later.
                    topGrid.Columns[c].Size = "30%";
                }
            }

            // One load rule serves the whole view. Each loop pass below adds an action to its
            // first handler.
            Event viewLoadEvent = AddViewruleLoad(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events);

            // Report c is placed in grid column c*2.
            for (int c = 0; c < _columnData.Count; c++)
            {
                string reportName = _columnData[c][0];
                string reportDisplayName = _columnData[c][1];
                string imgId = _columnData[c][2];
                string imgDescription = _columnData[c][3];
                string reportGuid = _columnData[c][4];
            #region Create ReportName Label Control

                //Label for report name
                Control reportNameDataLabel = ControlCreator.CreateDataLabel(reportName + " Title Data Label", true, reportDisplayName);
                reportNameDataLabel.Styles.Add(new Style
                {
                    FontSize = new Unit(11, UnitType.px),
                    TextAlign = TextAlign.Center
                });

                //Set the Width/WordWrap property of the Report Name Data Label control
                RuleHelper.OverwriteProperty("Width", "100%", reportNameDataLabel.Properties);
                RuleHelper.OverwriteProperty("WrapText", "true", reportNameDataLabel.Properties);

                ViewDefinition.Controls.Add(reportNameDataLabel);
                // The title goes to column c*2, row 0.
                ControlCreator.AddControlToGrid(c * 2, 0, reportNameDataLabel, topGrid);
            #endregion
            #region Create Report Report Image Control

                //Add in Summary Report picture
                Control imageControl = ControlCreator.CreatePicture(reportName + " Picture", _appCreator.GetImageId(imgId), imgId, 128);
                ViewDefinition.Controls.Add(imageControl);

                // The picture goes to row 1 of the report's column.
                ControlCreator.AddControlToGrid(c * 2, 1, imageControl, topGrid);
            #endregion
            #region Create Report Description Control

                //Label for report description
                Control reportDescriptionDataLabel = ControlCreator.CreateDataLabel(reportName + " Data Label", true);
                reportDescriptionDataLabel.Styles.Add(new Style
                {
                    TextAlign = TextAlign.Left
                });
                
                //Set the Width/WordWrap property of the Report Description Data Label control
                RuleHelper.OverwriteProperty("Width", "100%", reportDescriptionDataLabel.Properties);
                RuleHelper.OverwriteProperty("WrapText", "true", reportDescriptionDataLabel.Properties);
                // The description strings contain <br> markup, and these properties control how
                // that markup is treated.
                RuleHelper.OverwriteProperty("LiteralVal", "true", reportDescriptionDataLabel.Properties);
                RuleHelper.OverwriteProperty("SanitizeHtml", "true", reportDescriptionDataLabel.Properties);

                ViewDefinition.Controls.Add(reportDescriptionDataLabel);

                // Row 3 is used, so row 2 stays empty between the picture and the description.
                ControlCreator.AddControlToGrid(c * 2, 3, reportDescriptionDataLabel, topGrid);
            #endregion

                // Handlers[0] must already exist on the load event, so this relies on
                // AddViewruleLoad having created a handler.
                viewLoadEvent.Handlers[0].Actions.Add(RuleHelper.TransferData(RuleType.View, ViewDefinition.Guid, RuleHelper.CreateValueMapping(MappingTargetType.Property, reportDescriptionDataLabel.Guid.ToString(), imgDescription)));

            #region Create Report Rule
                Event reportRule = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Open " + reportDisplayName, ViewDefinition.Name, ViewDefinition.Guid);
                ViewDefinition.Events.Add(reportRule);

                // Handlers.Add returns the new handler's position, which is used to reach it. The
                // variable is reused for the click event.
                var index = reportRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
                reportRule.Handlers[index].Actions.Add(RuleHelper.NavigateToForm(RuleType.View, new Guid(reportGuid)));
            #endregion

            #region Create Report ClickEvent
                // The click runs the Open rule through its DefinitionGuid instead of navigating
                // directly, so navigation is defined once in the named rule.
                Event imgClickEvent = RuleHelper.WhenControlClicked(RuleType.View, ViewDefinition.Guid, ViewDefinition.Name, imageControl);
                ViewDefinition.Events.Add(imgClickEvent);

                index = imgClickEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
                imgClickEvent.Handlers[index].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, reportRule.DefinitionGuid));
            #endregion
            }

            //Add in spacer columns if we have less than 3 reports
            if (_columnData.Count < 3)
            {
                // The first pass creates the left spacer and the second pass the right spacer. For
                // example, 1 report gives one column that grows to three: spacer, report, spacer.
                for (int c = 0; c < 2; c++)
                {
                    GridColumn spacerColumn = topGrid.Columns.Add();
                    
                    //Move it over to the left side
                    if (c == 0)
                    {
                        // Columns.Add appends at the end, so the left spacer is removed and
                        // inserted at position 0.
                        topGrid.Columns.Remove(spacerColumn);
                        topGrid.Columns.Insert(0, spacerColumn);
                    }

                    string prefix = "Spacer " + (c == 0 ? "Left" : "Right");

                    Control spacerColumnControl = new Control(prefix + " Column", "Column");
                    spacerColumnControl.Properties.Add("ControlName", spacerColumnControl.Name);
                    spacerColumnControl.SetGuid(spacerColumn.Guid);
                    ViewDefinition.Controls.Add(spacerColumnControl);

                    //Go through each row and move a cell into it with an empty Flow Layout
                    for (int i = 0; i < topGrid.Rows.Count; i++)
                    {
                        // Every row gets one new cell so that each row's cell count keeps matching
                        // the column count. The cell holds an empty flow layout.
                        var cell = topGrid.Rows[i].Cells.Add();
                        Control spacerCell = new Control(prefix + " Cell Column" + i, "Cell");
                        spacerCell.SetGuid(cell.Guid);
                        ViewDefinition.Controls.Add(spacerCell);
                        
                        FlowLayout fl = new FlowLayout();
                        cell.Layout = fl;

                        //Move left spacer to the left
                        if (c == 0)
                        {
                            // The left spacer's cell is moved to position 0 in each row to line up
                            // with its column, which shifts the existing cells right by one.
                            topGrid.Rows[i].Cells.Remove(cell);
                            topGrid.Rows[i].Cells.Insert(0, cell);
                        }
                    }
                }
            }

            //Create Item RO View
            AppComponentType appComponentType = AppComponentType.AppPrimary;
            IntermediateView iView = this.CreateIntermediateView(ViewDefinition, appComponentType);

            // The view is stored with no SmartObject binding and an empty list as the last
            // argument.
            StoreDetailsNoSmartObject(ViewDefinition, iView, appComponentType, ViewType.ItemReadonly, ViewSubType.ItemStandardReadOnly, viewDisplayName, viewName, dataLabelType, new List<string>());
            //Hack for FormRule 'Open Export To CSV' mapping values
            Control csvPictureControl = RuleHelper.GetControl("CSVExport Picture", ViewDefinition.Controls);
            Event csvExportViewRule = RuleHelper.GetEventByRuleName("viewrule Open Export To CSV", ViewDefinition.Events);

            if (csvPictureControl != null)
            {
                // Actions[0] of the first handler is the NavigateToForm action added for the CSV
                // row, and the constants below become extra parameters of that navigation.
                SourceCode.Forms.Authoring.Eventing.Action existingEvent = csvExportViewRule.Handlers[0].Actions[0];
                existingEvent.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.Constant, "AppTypeID", _appCreator.ApplicationTypeId.ToString()));
                // ReturnToForm is the system name of the landing form that GetForm resolves from
                // LandingFormId.
                existingEvent.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.Constant, "ReturnToForm", _appCreator.GetForm(_appCreator.LandingFormId).SystemName));
                existingEvent.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.Constant, "PrimaryObjectName", _appCreator.HeaderSmartObject.SystemName));
            }

            // This runs after all controls and events exist, so it sees every control created
            // above.
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);
            // For example, category "C" puts the view under "C\Views".
            _iView.Category = _appCreator.Category + "\\Views";
        }
        #endregion
    }
}
