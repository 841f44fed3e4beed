/*
 * Generates a read-only list view that reports survey answers for one question type, selected by
 * the object name ("AllThatApply", "SelectOne", "Rating" or another). Create builds the view from
 * the survey-reports SmartObject. It then adds a toolbar grid with answered and skipped counts, a
 * percentage column, a footer total and, for ratings, an average row. Last, it wires a load rule
 * that calls the load method with the view parameters. Each expression and control is added to the
 * view definition before anything references it. The finished intermediate view is registered on
 * the survey-owner app component.
 */
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Interfaces;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using System;
using System.Collections.Generic;
using System.Linq;
using Rules = SourceCode.Forms.Authoring.Eventing;
using Styling = SourceCode.Forms.Authoring.Styling;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ListView
{
    /// <summary>
    /// One report list view per question type; the object name decides which hyperlink column,
    /// totals and extra rows are generated.
    /// </summary>
    class ReportCore : ListViewBase
    {
        /// <summary>
        /// Question type such as "AllThatApply", "SelectOne" or "Rating"; compared literally in
        /// Create, so any other value gets only the shared layout.
        /// </summary>
        protected string _objectName;
        /// <summary>
        /// Name of the list method used both as the view's DefaultMethod and as the method the load
        /// rule executes.
        /// </summary>
        protected string _loadMethod;
        /// <summary>
        /// SmartObject whose SystemName is the view's data source; the field IDs looked up later
        /// must exist on it.
        /// </summary>
        protected IntermediateSmartObject _smoSurveyReports;

        /// <summary>
        /// Only stores the arguments; nothing is generated until Create is called.
        /// </summary>
        internal ReportCore(AppCreator appCreator, string objectName, IntermediateSmartObject smoSurveyReports, string loadMethod)
            : base(appCreator)
        {
            _objectName = objectName;
            _loadMethod = loadMethod;
            _smoSurveyReports = smoSurveyReports;
        }

        /// <summary>
        /// Builds the whole view in one pass, and the order matters: controls and expressions are
        /// created before the rules that map into them, and the standards and system events are
        /// applied last.
        /// </summary>
        public override void Create()
        {
            string friendlyName = RuleHelper.ConvertToFriendlyName(_objectName);
            // When DisplayName differs from the friendly name, the title is DisplayName, two
            // spaces, the friendly name and " List"; when they match it is a leading space, the
            // friendly name and " List".
            string title = (_iApp.DisplayName != friendlyName ? _iApp.DisplayName + " " : "") + " " + friendlyName + " List";
            // For example, namespace "N", system name "S" and object "Rating" give
            // "N.S.ListView.Rating".
            string viewFullName = _iApp.NameSpace + "." + _iApp.SystemName + ".ListView." + _objectName;
            ViewGenerator generator = new ViewGenerator(ViewType.ListView, ViewCreationOption.NoRIAPageCreation, null);
            // Only these two properties become generated columns; the later label renames look up
            // "Answer Choice Label" and "Answer Response Count Label", which come from these
            // inputs.
            generator.InputProperties.Add("AnswerChoice");
            generator.InputProperties.Add("AnswerResponseCount");
            ViewDefinition = GenerateView(generator, title, viewFullName, _smoSurveyReports.SystemName);

            IntermediateAppComponent appComp = _iApp.GetAppComponent(AppComponentType.AppSurveyOwner);
            IntermediateView intView = ViewBase.CreateIntermediateView(ViewDefinition, appComp);
            // Each parameter's Guid is recorded on the intermediate view under the same name the
            // load rule reads with IfParameterSpecified and the hyperlink reads as a parameter.
            intView.ParameterDefinitionIds.Add("QuestionID", ViewDefinition.Parameters.Add("QuestionID", ParameterDataType.Text, "").Guid);
            intView.ParameterDefinitionIds.Add("AppNamespace", ViewDefinition.Parameters.Add("AppNamespace", ParameterDataType.Text, "").Guid);


            //MAKE CHANGES TO VIEW AND LAYOUTS
            SetListViewProperties(ViewDefinition, false, 0);
            // The view loads through the supplied method instead of the generator's default.
            RuleHelper.OverwriteProperty("DefaultMethod", _loadMethod, ViewDefinition.GetViewControl().Properties);
            // Generated events are discarded so the view holds only the load rule built below plus
            // the system on-change events added at the end.
            ViewDefinition.Events.Clear();
            FlowLayout flow1 = ViewDefinition.Canvas.CreateToolbar(ViewDefinition.Controls);
            // Toolbar grid of three columns and one row: column 0 holds the answered count, column
            // 1 the hidden form-name label and column 2 the skipped count.
            GridLayout grid1 = ControlCreator.CreateGridControl(_objectName, 3, 1, ViewDefinition.Controls, flow1.Items);


            float rightColumnWidth = 12.5f;
            float centerColumnWidth = 3.0f;
            // Outer columns share what the center leaves: (100 - 3) / 2 = 48.5, so columns 0 and 2
            // get "48.5%" and column 1 gets "3%".
            grid1.Columns[2].Size = grid1.Columns[0].Size = (((100.0f - centerColumnWidth) / 2.0f)).ToString() + "%";
            grid1.Columns[1].Size = centerColumnWidth.ToString() + "%";

            grid1.Rows[0].Cells[0].Styles.Add(new Styling.Style { TextAlign = Styling.TextAlign.Left });

            // Receives the form name from the app setting in the load rule; the hyperlink below
            // reads it to build the form URL.
            Control hiddenLabel = ControlCreator.CreateDataLabel("hidden View Values Form Name Data Label", false);
            ViewDefinition.Controls.Add(hiddenLabel);
            ControlCreator.AddControlToGrid(1, 0, hiddenLabel, grid1);

            // Builds If(And(IsOther = true, AnswerResponsePrecentage > 0), Hyperlink("(View
            // Values)", url), ""), so only "other" answers with some responses show a link.
            if (_objectName == "AllThatApply" || _objectName == "SelectOne")
            {
                FunctionExpression ifexpr = new FunctionExpression("If");
                FunctionExpression andexpr = new FunctionExpression("And");
                ifexpr.Parameters.Add(andexpr);
                FunctionExpression isother = new FunctionExpression("Equals");
                andexpr.Parameters.Add(isother);
                // Field names such as "AnswerResponsePrecentage" must match the SmartObject field
                // exactly as spelled here.
                isother.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Values, RuleHelper.GetFieldID(ViewDefinition.Sources, "IsOther").ToString(), ExpressionType.DataField));
                isother.Parameters.Add(RuleHelper.BooleanValueExpression(true));
                FunctionExpression greaterthan = new FunctionExpression("GreaterThan");
                andexpr.Parameters.Add(greaterthan);
                greaterthan.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Values, RuleHelper.GetFieldID(ViewDefinition.Sources, "AnswerResponsePrecentage").ToString(), ExpressionType.DataField));
                greaterthan.Parameters.Add(RuleHelper.StringValueExpression("0"));
                FunctionExpression linkfunction = new FunctionExpression("Hyperlink");
                ifexpr.Parameters.Add(linkfunction);
                linkfunction.Parameters.Add(RuleHelper.StringValueExpression("(View Values)"));
                FunctionExpression paramFunction = new FunctionExpression("Concatenate");
                linkfunction.Parameters.Add(paramFunction);
                // The URL is the runtime base address plus "/Form.aspx?_name=", the hidden label's
                // form name, then InstanceID, QuestionID and AppNamespace query values in that
                // order.
                paramFunction.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.EnvironmentField, _appCreator.GetEnvironmentField(Constants.smartFormsRuntimeSSLTypeId).FieldId.ToString(), ExpressionType.DataField));
                paramFunction.Parameters.Add(RuleHelper.StringValueExpression("/Form.aspx?_name="));
                paramFunction.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Controls, hiddenLabel.Guid.ToString(), ExpressionType.DataField));
                paramFunction.Parameters.Add(RuleHelper.StringValueExpression("&InstanceID="));
                paramFunction.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Parameters, "InstanceID", ExpressionType.DataField));
                paramFunction.Parameters.Add(RuleHelper.StringValueExpression("&QuestionID="));
                paramFunction.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Parameters, "QuestionID", ExpressionType.DataField));
                paramFunction.Parameters.Add(RuleHelper.StringValueExpression("&AppNamespace="));
                paramFunction.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Parameters, "AppNamespace", ExpressionType.DataField));
                // Third If argument: rows that fail the condition show an empty string.
                ifexpr.Parameters.Add(RuleHelper.StringValueExpression(String.Empty));

                ControlExpression otherHyperLinkExpression = new ControlExpression("Show Other Hyperlink", ifexpr);
                ViewDefinition.Expressions.Add(otherHyperLinkExpression);
                // The link column has no header text.
                AddColumn("", otherHyperLinkExpression, true, ViewDefinition);
            }

            // Percent column text is FormatNumber(AnswerResponsePrecentage, "F") followed by a
            // literal "%".
            FunctionExpression calcexpr = new FunctionExpression("Concatenate");
            FunctionExpression formatexpr = new FunctionExpression("FormatNumber");
            calcexpr.Parameters.Add(formatexpr);
            formatexpr.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Values, RuleHelper.GetFieldID(ViewDefinition.Sources, "AnswerResponsePrecentage").ToString(), ExpressionType.DataField));
            formatexpr.Parameters.Add(RuleHelper.StringValueExpression("F"));
            calcexpr.Parameters.Add(RuleHelper.StringValueExpression("%"));
            ControlExpression prcExpression = new ControlExpression("Percent", calcexpr);
            ViewDefinition.Expressions.Add(prcExpression);
            AddColumn("Responses", prcExpression, false, ViewDefinition);
            // Rating reports label the answer column "Rating"; every other type uses "Question
            // Options".
            RuleHelper.OverwriteProperty("Text", _objectName == "Rating" ? "Rating" : "Question Options", RuleHelper.GetControl("Answer Choice Label", ViewDefinition.Controls).Properties);
            RuleHelper.OverwriteProperty("Text", "Responses (%)", RuleHelper.GetControl("Responses Label", ViewDefinition.Controls).Properties);
            RuleHelper.OverwriteProperty("Text", "Responses (Count)", RuleHelper.GetControl("Answer Response Count Label", ViewDefinition.Controls).Properties);

            GridLayout bodyGrid = ViewDefinition.Canvas.GetBodyGridLayout();
            // Column 1 is moved to the last index before widths are set, so the loop below sizes
            // the columns in their final order.
            MoveColumn(1, bodyGrid.Columns.Count - 1, ViewDefinition.Canvas);
            //Set Width
            for (int iCnt = 1; iCnt < bodyGrid.Columns.Count; iCnt++)
            {
                // Every column from index 1 onward gets 12.5%; column 0 keeps its generated size
                // and takes the rest.
                bodyGrid.Columns[iCnt].Size = rightColumnWidth.ToString() + "%";
            }

            


            //FOOTER
            GridRow footerRow = ControlCreator.AddFooterRow("Aggregate", bodyGrid, ViewDefinition.Controls);
            // The footer places its caption in the second-to-last column and the value in the
            // last, so the body grid needs at least two columns.
            Control totalText = ControlCreator.CreateDataLabel("Total Text Data Label", true);
            RuleHelper.OverwriteProperty("Text", "Total Respondents", totalText.Properties);
            totalText.Styles.Add(new Styling.Style { FontWeight = Styling.FontWeight.Bold });
            ViewDefinition.Controls.Add(totalText);
            footerRow.Cells[bodyGrid.Columns.Count - 2].Items.AddControl(totalText);
            Control totalData = ControlCreator.CreateDataLabel("Total Data Label", true);
            // "0" is only the initial text; the expression assigned below supplies the real total.
            RuleHelper.OverwriteProperty("Text", "0", totalData.Properties);
            totalData.Styles.Add(new Styling.Style { FontWeight = Styling.FontWeight.Bold });
            ViewDefinition.Controls.Add(totalData);
            footerRow.Cells[bodyGrid.Columns.Count - 1].Items.AddControl(totalData);
            // For "AllThatApply" the total is the largest TotalRespondents value across rows, not
            // a sum of per-answer counts.
            if (_objectName == "AllThatApply")
            {
                //Get global question count
                FunctionExpression maxfunction = new FunctionExpression("ListMaximum");
                maxfunction.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Values, RuleHelper.GetFieldID(ViewDefinition.Sources, "TotalRespondents").ToString(), ExpressionType.DataField));
                ControlExpression completedExpression = new ControlExpression("Total Respondents", maxfunction);
                ViewDefinition.Expressions.Add(completedExpression);
                totalData.Expression = completedExpression;
            }
            else
            {
                //Get total of applicable question count
                FunctionExpression sumfunction = new FunctionExpression("ListSum");
                // Other types sum the per-answer counts; counts 3, 5 and 2 give a total of 10.
                sumfunction.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Values, RuleHelper.GetFieldID(ViewDefinition.Sources, "AnswerResponseCount").ToString(), ExpressionType.DataField));
                ControlExpression completedExpression = new ControlExpression("Sum", sumfunction);
                ViewDefinition.Expressions.Add(completedExpression);
                totalData.Expression = completedExpression;
            }


            if (_objectName == "Rating")
            {
                // The average row is marked as a footer template so it renders with the aggregate
                // row.
                GridRow averageRow = ControlCreator.AddGridRow("Average", bodyGrid.Columns.Count, bodyGrid, ViewDefinition.Controls);
                averageRow.Properties.Add("Template", "Footer");
                // After Remove the count drops by one, so inserting at Count - 1 puts the average
                // row just before the current last row.
                bodyGrid.Rows.Remove(averageRow);
                bodyGrid.Rows.Insert(bodyGrid.Rows.Count - 1, averageRow);
                Control averageText = ControlCreator.CreateDataLabel("Average Text Data Label", true);
                RuleHelper.OverwriteProperty("Text", "Average Rating", averageText.Properties);
                averageText.Styles.Add(new Styling.Style { FontWeight = Styling.FontWeight.Bold });
                ViewDefinition.Controls.Add(averageText);
                averageRow.Cells[bodyGrid.Columns.Count - 2].Items.AddControl(averageText);

                //Get highest star rating average (should always be the average, but be safe)
                FunctionExpression maxavgfunction = new FunctionExpression("ListMaximum");
                // ListMaximum reduces the per-row StarRatingAverage values to the single value
                // shown in the last column.
                maxavgfunction.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Values, RuleHelper.GetFieldID(ViewDefinition.Sources, "StarRatingAverage").ToString(), ExpressionType.DataField));
                ControlExpression maxAvgExpression = new ControlExpression("Average Rating", maxavgfunction);
                ViewDefinition.Expressions.Add(maxAvgExpression);
                Control averageCell = ControlCreator.CreateDataLabel("Average Data Label", true);
                averageCell.Expression = maxAvgExpression;
                RuleHelper.OverwriteProperty("Text", "0", averageCell.Properties);
                averageCell.Styles.Add(new Styling.Style { FontWeight = Styling.FontWeight.Bold });
                ViewDefinition.Controls.Add(averageCell);
                averageRow.Cells[bodyGrid.Columns.Count - 1].Items.AddControl(averageCell);
            }

            FunctionExpression answeredFunction = new FunctionExpression("ListMaximum");
            // Each counter reduces its field to one value across all rows with ListMaximum.
            answeredFunction.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Values, RuleHelper.GetFieldID(ViewDefinition.Sources, "QuestionAnsweredCount").ToString(), ExpressionType.DataField));
            ControlExpression answeredExpression = new ControlExpression("Completed Count", answeredFunction);
            ViewDefinition.Expressions.Add(answeredExpression);

            FunctionExpression skippedFunction = new FunctionExpression("ListMaximum");
            skippedFunction.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Values, RuleHelper.GetFieldID(ViewDefinition.Sources, "QuestionSkippedCount").ToString(), ExpressionType.DataField)); ;
            ControlExpression skippedExpression = new ControlExpression("Skipped Count", skippedFunction);
            ViewDefinition.Expressions.Add(skippedExpression);

            Control answeredLabel = ControlCreator.CreateLabel("Answered Label", "Answered: ");
            ViewDefinition.Controls.Add(answeredLabel);
            // The caption and its data label share cell (0,0); skipped uses cell (2,0), leaving
            // the middle cell to the hidden label.
            ControlCreator.AddControlToGrid(0, 0, answeredLabel, grid1);
            Control answeredCount = ControlCreator.CreateDataLabel("Answered Count Data Label", true);
            answeredCount.Expression = answeredExpression;
            ViewDefinition.Controls.Add(answeredCount);
            ControlCreator.AddControlToGrid(0, 0, answeredCount, grid1);
            Control skippedLabel = ControlCreator.CreateLabel("Skipped Label", "Skipped: ");
            ViewDefinition.Controls.Add(skippedLabel);
            ControlCreator.AddControlToGrid(2, 0, skippedLabel, grid1);
            Control skippedCount = ControlCreator.CreateDataLabel("Skipped Count Data Label", true);
            skippedCount.Expression = skippedExpression;
            ViewDefinition.Controls.Add(skippedCount);
            ControlCreator.AddControlToGrid(2, 0, skippedCount, grid1);

            // The settings SmartObject is used only by the form-name handler for "AllThatApply"
            // and "SelectOne".
            IntermediateSmartObject settingSMO = _iApp.GetSmartObjectByType(AppComponentType.AppSetting);

            //Create View Load Event
            Event viewLoadEvent = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load", ViewDefinition.Name, ViewDefinition.Guid);
            // The rule is recorded on the intermediate view under its friendly name so it can be
            // found by that name later.
            intView.EventDefinitionIds.Add(viewLoadEvent.Properties["RuleFriendlyName"], viewLoadEvent.DefinitionGuid);
            ViewDefinition.Events.Add(viewLoadEvent);
            if (_objectName == "AllThatApply" || _objectName == "SelectOne")
            {
                // First handler: when the hidden label is empty, load the app setting and copy its
                // Value into the label that feeds the hyperlink URL.
                int ifRuleIndex = viewLoadEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
                viewLoadEvent.Handlers[ifRuleIndex].Conditions.Add(RuleHelper.IfControlNotSpecified(RuleType.View, hiddenLabel.Guid));
                // The app must contain a setting titled exactly "View Response Values Form Name";
                // its Guid is the ID passed to the Load method.
                viewLoadEvent.Handlers[ifRuleIndex].Actions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "Load", settingSMO.Guid, new List<Rules.Mapping> {
                        RuleHelper.CreateValueMapping(Rules.MappingTargetType.Preevent, settingSMO.IDColumn, _iApp.AppSettings.FirstOrDefault(ias => ias.Title == "View Response Values Form Name").Guid.ToString()),
                }, new List<Rules.Mapping> {
                            RuleHelper.CreateBasicMapping(Rules.MappingTargetType.Generic, hiddenLabel.Guid.ToString(),Rules.MappingSourceType.Event, "Value")
                }));
            }
            // Second handler runs the load method only when AppNamespace, InstanceID and
            // QuestionID are all present; if any is missing the list stays empty.
            int stdRuleIndex = viewLoadEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            viewLoadEvent.Handlers[stdRuleIndex].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "AppNamespace"));
            viewLoadEvent.Handlers[stdRuleIndex].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "InstanceID"));
            viewLoadEvent.Handlers[stdRuleIndex].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "QuestionID"));
            // InstanceID is passed to the method's HeaderID input; the other two parameters map to
            // inputs of the same name, and no outputs are mapped.
            viewLoadEvent.Handlers[stdRuleIndex].Actions.Add(RuleHelper.ExecuteInternalMethod(RuleType.View, _loadMethod, ViewDefinition.Guid, new List<Rules.Mapping> {
                            RuleHelper.CreateBasicMapping(Rules.MappingTargetType.Preevent,"HeaderID",Rules.MappingSourceType.Parameter, "InstanceID"),
                            RuleHelper.CreateBasicMapping(Rules.MappingTargetType.Preevent,"QuestionID",Rules.MappingSourceType.Parameter, "QuestionID"),
                            RuleHelper.CreateBasicMapping(Rules.MappingTargetType.Preevent,"AppNamespace",Rules.MappingSourceType.Parameter, "AppNamespace")
                }, new List<Rules.Mapping> { }));
            if (_objectName == "AllThatApply")
            {
                // "AllThatApply" also copies TotalRespondents into the total label after loading,
                // in addition to its ListMaximum expression.
                viewLoadEvent.Handlers[stdRuleIndex].Actions.Add(RuleHelper.TransferData(RuleType.View, ViewDefinition.Guid, RuleHelper.CreateBasicMapping(Rules.MappingTargetType.Generic, totalData.Guid.ToString(),Rules.MappingSourceType.Values, RuleHelper.GetFieldID(ViewDefinition.Sources, "TotalRespondents").ToString())));
            }

            // Stored as a read-only standard list with no SmartObject association and an empty
            // extra-name list.
            StoreDetailsNoSmartObject(ViewDefinition, intView, appComp.AppComponentType, ViewType.ListReadonly, ViewSubType.ListStandard, title, viewFullName, _objectName, new List<string>());
            intView.ObjectName = _objectName;
            appComp.IntermediateViews.Add(intView);

            // Width removal follows ApplyStandards so that it is the final change to these
            // controls' widths.
            ApplyStandards(false, true, ViewDefinition, intView);

            //a bit odd, but do it anyway since the width can cause ui issues if inconsistent
            answeredCount.Properties.Remove("Width");
            skippedCount.Properties.Remove("Width");
            hiddenLabel.Properties.Remove("Width");

            // Runs last so every control added above, including the footer and average labels,
            // receives its missing system on-change event.
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);
            // The view is filed under the owner views category of the app.
            _iView.Category = _iApp.FormatCategory(CategoryType.Views, CategoryType.Owner);
        }
    }
}
