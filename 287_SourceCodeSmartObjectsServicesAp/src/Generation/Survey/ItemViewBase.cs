using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.AppWizard.Generation;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Utilities;
using Styling = SourceCode.Forms.Authoring.Styling;
using Eventing = SourceCode.Forms.Authoring.Eventing;
using Filters = SourceCode.Forms.Authoring.Filters;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey
{
    /// <summary>
    /// Survey variant of the shared item-view base; it reads questions, options and forms from the
    /// survey app model held in _iApp.
    /// </summary>
    class ItemViewBase : SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ItemViewBase
    {
        protected SurveyApp _iApp;

        internal ItemViewBase(AppCreator appCreator)
            : base(appCreator)
        {
            // The cast assumes the creator was built for a survey app; any other app type throws
            // InvalidCastException here.
            _iApp = (SurveyApp)appCreator.IApp;
        }

        /// <summary>
        /// Adds questions to a form
        /// </summary>
        /// <param name="isReadOnly">Determines if questions should be generated with additional readonly elements (such as highlighting and required indicator)</param>
        /// <param name="remainingQuestions">Number of questions to add to form</param>
        /// <param name="index">Index to start question generation at (1 for an edit form, 50 for a concatenated view)</param>
        /// <returns>Index following the last added question</returns>
        protected int SetUpSurveyQuestions(int index, int remainingQuestions, bool isReadOnly, ControlCollection controls, Eventing.EventCollection events, Canvas canvas, SourceCollection sources)
        {
            // The canvas is cleared first so the question grid is the only content the rest of
            // this method lays out.
            ResetCanvas(controls, events, canvas);

            /*
            GridLayout
                LayoutRow
                ---LayoutCell - Question Title, Control
                ---LayoutCell - Question Description
            */
            int maximumColumns = 4;
            // Each question gets a fixed block of 5 grid rows: title with hidden labels,
            // description, answer control, the optional "other" text area, and one spare. With 3
            // questions the grid starts with 15 rows and question i begins at row i * 5.
            int maximumRows = 5;//two rows per question + 3 hidden elements, an extra label in case this is an 'other' question
            // The grid is sized to the worst case up front; rows left unused are removed at the
            // end rather than added as needed.
            GridLayout questionGrid = ControlCreator.CreateGridControl("Question Grid", maximumColumns, remainingQuestions * maximumRows, controls, ((SectionLayout)canvas.Layout).Body.Items);

            // This sizes the columns of the first flow-layout item to four equal quarters,
            // matching maximumColumns.
            foreach (GridColumn column in GetFlowLayout(canvas).Items.First().Columns)
            {
                column.Size = "25%";
            }

            // Track Empty Rows (rows which do not have any controls) for removal
            List<GridRow> emptyRows = new List<GridRow>();

            // SmartObject holding the options of list based questions
            IntermediateSmartObject optionsSurveySO = _iApp.GetSmartObjectByObjectName("QuestionOption");

            // Questions are looked up by index rather than by position, so index must match
            // question.index values. A missing index gives null from FirstOrDefault and the first
            // member access throws.
            for (int i = 0; i < remainingQuestions; i++)
            {
                // Get Question from Object Model and set its control id
                var question = _iApp.Questions.FirstOrDefault(q => q.index == index);

                // Make Row
                ControlCreator.SpanFirstCellToRow(questionGrid.Rows[i * maximumRows], maximumColumns, questionGrid, controls);

                // Create Question Title Data Label
                Control questionTitleDataLabel = ControlCreator.CreateDataLabel("Q" + index + "Q Data Label", true);
                controls.Add(questionTitleDataLabel);
                RuleHelper.OverwriteProperty("Width", "100%", questionTitleDataLabel.Properties);
                questionTitleDataLabel.Styles.Clear();
                Styling.Style questionLabelStyle = new Styling.Style();
                // The red left border marks a required question only on editable forms; read-only
                // output keeps the plain bold title.
                if (!isReadOnly)
                {
                    if (question.isRequired)
                    {
                        questionLabelStyle.Border.Left = new Styling.Border()
                        {
                            Color = "#ff0000",
                            Style = Styling.BorderStyle.Solid,
                            Width = new Styling.Unit(2, Styling.UnitType.px)
                        };
                        questionLabelStyle.Padding.Left = new Styling.Unit(5, Styling.UnitType.px);
                    }
                }
                questionLabelStyle.FontSize = new Styling.Unit(9, Styling.UnitType.pt);
                questionLabelStyle.FontStyle = Styling.FontStyle.Normal;
                questionLabelStyle.FontWeight = Styling.FontWeight.Bold;
                questionTitleDataLabel.Styles.Add(questionLabelStyle);
                int newRow = 0;
                ControlCreator.AddControlToGrid(0, i * maximumRows + newRow, questionTitleDataLabel, questionGrid);

                // Add Question ID data label
                question.id = question.id == System.Guid.Empty ? Guid.NewGuid() : question.id;
                Control questionIDDataLabel = ControlCreator.CreateDataLabel("hidden Q" + index + "ID Data Label", false);
                controls.Add(questionIDDataLabel);
                RuleHelper.OverwriteProperty("Text", question.id.ToString(), questionIDDataLabel.Properties);
                // The hidden ID, required flag and "is other" labels share the title's cell in row
                // 0 of the block, so they need no rows of their own.
                ControlCreator.AddControlToGrid(0, i * maximumRows + newRow, questionIDDataLabel, questionGrid);

                // Add Required Flag Datalabel
                Control questionRequiredDataLabel = ControlCreator.CreateDataLabel("hidden RQ" + index + "ID Data Label", false);
                controls.Add(questionRequiredDataLabel);
                ControlCreator.AddControlToGrid(0, i * maximumRows + newRow, questionRequiredDataLabel, questionGrid);

                // Add Is Other Flag
                if (IsSystemOtherQuestion(question))
                {
                    Control questionIsOtherDataLabel = ControlCreator.CreateDataLabel("hidden Q" + index + " Is Other Selected Data Label", false);
                    controls.Add(questionIsOtherDataLabel);
                    ControlCreator.AddControlToGrid(0, i * maximumRows + newRow, questionIsOtherDataLabel, questionGrid);
                }

                // A no frill data label for description is the control for the next row
                newRow++;
                // LayoutRow - Only the 1 cell
                ControlCreator.SpanFirstCellToRow(questionGrid.Rows[i * maximumRows + newRow], maximumColumns, questionGrid, controls);
                Control questionDescriptionDataLabel = ControlCreator.CreateDataLabel("Q" + index + "D Data Label", false);
                controls.Add(questionDescriptionDataLabel);
                RuleHelper.GetDefaultStyle(questionDescriptionDataLabel.Styles).Color = _iApp.AppStyle.FieldDescriptionTextColor;
                RuleHelper.OverwriteProperty("Width", "100%", questionDescriptionDataLabel.Properties);
                RuleHelper.OverwriteProperty("WrapText", "true", questionDescriptionDataLabel.Properties);
                ControlCreator.AddControlToGrid(0, i * maximumRows + newRow, questionDescriptionDataLabel, questionGrid);
                newRow++;

                // LayoutRow
                if (question.subType != SurveyControlType.RatingStar)// Rating control doesn't go multicolumn because it needs space to breathe
                {
                    ControlCreator.SpanFirstCellToRow(questionGrid.Rows[i * maximumRows + newRow], maximumColumns, questionGrid, controls);
                }

                // Empty Control (should be overriden later)
                string questionControlRootName = "Q" + index + "R";
                // The text box is the fallback for any subType the switch below does not handle.
                Control control = ControlCreator.CreateTextBox(questionControlRootName + " Text Box"); //default fallback control and data type

                switch (question.subType)
                {
                    case SurveyControlType.None: control = ControlCreator.CreateControlFromType(question.k2Type, questionControlRootName); break;
                    case SurveyControlType.RatingStar: control = ControlCreator.CreateRating(questionControlRootName + " Rating", 5); break;
                    // Every list control binds to the QuestionOption SmartObject's GetList method
                    // and shows its Title property; these five cases must stay in step with the
                    // next switch and with IsSystemOtherQuestion.
                    case SurveyControlType.AllHorizontal: control = ControlCreator.CreateListControl(questionControlRootName + " Horizontal Check Box List", "MultiSelectCheckBox", "Memo", optionsSurveySO.Guid, "GetList", "Title"); control.Properties.Add("IsHorizontal", "true"); break;
                    case SurveyControlType.AllVertical: control = ControlCreator.CreateListControl(questionControlRootName + " Vertical Check Box List", "MultiSelectCheckBox", "Memo", optionsSurveySO.Guid, "GetList", "Title"); break;
                    case SurveyControlType.SingleDropDown: control = ControlCreator.CreateListControl(questionControlRootName + " Drop-Down List", "DropDown", "Memo", optionsSurveySO.Guid, "GetList", "Title"); RuleHelper.OverwriteProperty("Width", "25%", control.Properties); break;
                    case SurveyControlType.SingleHorizontal: control = ControlCreator.CreateListControl(questionControlRootName + " Horizontal Radio Button List", "RadioButtonList", "Memo", optionsSurveySO.Guid, "GetList", "Title"); control.Properties.Add("IsHorizontal", "true"); break;
                    case SurveyControlType.SingleVertical: control = ControlCreator.CreateListControl(questionControlRootName + " Vertical Radio Button List", "RadioButtonList", "Memo", optionsSurveySO.Guid, "GetList", "Title"); break;
                }

                //If Question is not a free text question
                switch (question.subType)
                {
                    case SurveyControlType.AllHorizontal:
                    case SurveyControlType.AllVertical:
                    case SurveyControlType.SingleHorizontal:
                    case SurveyControlType.SingleVertical:
                    case SurveyControlType.SingleDropDown:
                        {
                            //Borderless for all things list
                            control.Properties.Add("IsBorderless", "true");
                            control.Properties.Add("DataSourceType", "SmartObject");

                            //Clone Source
                            var source = ControlCreator.CloneSource(optionsSurveySO.SystemName, control.Guid);
                            sources.Add(source);

                            //Do a simple match on name for default binding, this should work for the survey due to the generated source
                            var sourceField = source.Fields.Cast<Field>().FirstOrDefault(f => f.FieldName == "Title");
                            control.Field = sourceField;
                        }
                        break;
                }
                controls.Add(control);

                ControlCreator.AddControlToGrid(0, i * maximumRows + newRow, control, questionGrid);
                if (!isReadOnly)
                {
                    // The border is applied to the control's first style if it has one, otherwise
                    // to a new style. It is then added to Styles in both cases.
                    Styling.Style controlStyle = control.Styles.Cast<Styling.Style>().FirstOrDefault() ?? new Styling.Style();
                    controlStyle.Border.Top = new Styling.Border()
                    {
                        Color = "#999",
                        Style = Styling.BorderStyle.Solid,
                        Width = new Styling.Unit(1, Styling.UnitType.px)
                    };
                    // The other three sides are clones of the top border, so editing one side
                    // later does not change the rest.
                    controlStyle.Border.Bottom = controlStyle.Border.Top.Clone();
                    controlStyle.Border.Left = controlStyle.Border.Top.Clone();
                    controlStyle.Border.Right = controlStyle.Border.Top.Clone();
                    control.Styles.Add(controlStyle);
                }

                newRow++;

                // Include UI for 'other' option
                if (IsSystemOtherQuestion(question))
                {
                    // The "other" text area starts hidden; it goes in the fourth row of the block,
                    // which is left empty and removed for questions without an option named
                    // "System".
                    ControlCreator.SpanFirstCellToRow(questionGrid.Rows[i * maximumRows + newRow], maximumColumns, questionGrid, controls);
                    var otherTextArea = ControlCreator.CreateTextArea(questionControlRootName + " Other Text Area", 6);
                    otherTextArea.Properties.Add("IsVisible", "false");
                    controls.Add(otherTextArea);
                    ControlCreator.AddControlToGrid(0, i * maximumRows + newRow, otherTextArea, questionGrid);
                }

                // index moves forward once per question, so the return value is the first index
                // after the last question. Starting at 1 with 3 questions returns 4.
                index++;
            }

            // Look through all rows for rows that don't have content and add them to list of things to remove
            for (int i = 0; i < questionGrid.Rows.Count; i++)
            {
                GridRow row = questionGrid.Rows[i];
                // Every fifth row (i + 1 a multiple of 5) is skipped by the empty-row scan, so the
                // last reserved row of each question block stays even when nothing was placed in
                // it.
                if ((i + 1) % maximumRows != 0)
                {
                    bool hasContent = row.Cells.Cast<GridCell>().Any(c => c.Items.Cast<FlowItem>().Count() > 0);
                    if (!hasContent)
                        emptyRows.Add(row);
                }
            }

            // Remove any empty rows.
            foreach (GridRow row in emptyRows)
            {
                // Cell and row controls are removed from the collection along with the grid row so
                // no orphaned layout controls remain.
                foreach (GridCell cell in row.Cells)
                {
                    controls.Remove(cell.Guid);
                }
                controls.Remove(row.Guid);
                questionGrid.Rows.Remove(row);
            }

            // Callers can pass this value as the start index of the next batch of questions.
            return index;
        }

        /// <summary>
        /// Creates a default Item view for Survey
        /// </summary>
        /// <param name="displayName">Name of the view</param>
        /// <param name="systemName">System name of the view</param>
        /// <returns>The generated item view</returns>
        protected View CreateSurveyHeaderItemViewCore(string displayName, string systemName, bool isReadOnly)
        {
            IntermediateSmartObject headerSO = _iApp.GetSmartObjectByObjectName("Header");
            ViewGenerator viewGenerator = new ViewGenerator(ViewType.Item, ViewCreationOption.DefaultView);
            // Only these header properties are opted in; the generated view holds just their
            // controls plus the hidden labels and link added below.
            OptInProperties(viewGenerator, headerSO, "Title", "Description", "ActiveFrom", "CloseOn", "Extended");
            View itemView = GenerateView(viewGenerator, displayName, systemName, headerSO.SystemName);

            //Store view infomation
            AppComponentType appComponentType = AppComponentType.AppSurveyOwner;
            IntermediateAppComponent appComponent = _iApp.GetAppComponent(appComponentType);
            IntermediateView intermediateView = CreateIntermediateView(itemView, appComponent);
            StoreDetails(itemView, intermediateView, appComponentType, headerSO, ViewType.Item, ViewSubType.ItemStandard, systemName);
            //Since we opted in, the regerneration doesn't have awareness of this grouping unless we assign it
            intermediateView.ValidationGroup = RuleHelper.NewValidationGroup(RuleHelper.GetValidationControls(itemView.Controls), intermediateView.RequiredControlIds);

            // GetControl is assumed to find these two controls, since "Extended" was opted in
            // above; otherwise the Properties access throws.
            RuleHelper.GetControl("Extended Label", itemView.Controls).Properties.Add("IsVisible", "false");
            RuleHelper.GetControl("Extended Check Box", itemView.Controls).Properties.Add("IsVisible", "false");

            // Create Hidden DLs
            Control hiddenId = ControlCreator.CreateDataLabel("hidden Raw ReferenceID Data Label", false);
            Control dlSurveyAbbrev = ControlCreator.CreateDataLabel("hidden AppAbbreviation Data Label", false);
            Control dlFormattedRef = ControlCreator.CreateDataLabel("hidden Formatted ReferenceID Data Label", false);
            itemView.Controls.Add(hiddenId);
            itemView.Controls.Add(dlSurveyAbbrev);
            itemView.Controls.Add(dlFormattedRef);

            // The three hidden labels go into the first cell of the first row, so they add no rows
            // of their own.
            GridLayout canvasLayout = GetBodyGridLayout(itemView.Canvas);

            canvasLayout.Rows[0].Cells[0].Items.Add(new FlowItem(hiddenId));
            canvasLayout.Rows[0].Cells[0].Items.Add(new FlowItem(dlSurveyAbbrev));
            canvasLayout.Rows[0].Cells[0].Items.Add(new FlowItem(dlFormattedRef));
            // The body grid is assumed to have at least two columns, giving a 25% label column and
            // a 75% value column.
            canvasLayout.Columns[0].Size = "25%";
            canvasLayout.Columns[1].Size = "75%";

            GridRow linkRow = ControlCreator.AddGridRow("Hyperlink", canvasLayout.Columns.Count, canvasLayout, itemView.Controls);
            Control questionHyperlink = ControlCreator.CreateHyperlink("Question Overview SharePoint Hyperlink", "Click to View Questionnaire");
            itemView.Controls.Add(questionHyperlink);

            // Add the Question Hyperlink control to the second cell in the row
            linkRow.Cells[1].Items.Add(new FlowItem(questionHyperlink));
            //Expression to format reference number
            ControlExpression referenceExpression = ExpressionReferenceNumberExpression(dlSurveyAbbrev.Guid, hiddenId.Guid);
            itemView.Expressions.Add(referenceExpression);
            // The expression is recorded under its name with its Guid on the intermediate view,
            // next to being added to the view itself.
            intermediateView.ExpressionDefinitionIds.Add(referenceExpression.Name, referenceExpression.Guid);
            //OnLoad Rule to load the header item when an InstanceID is passed
            var wnptLoadRule = AddViewruleLoad(itemView.Name, itemView.Guid, itemView.Events);
            // The load only runs when an InstanceID parameter is given; the parameter is mapped
            // onto the header SmartObject's ID column.
            wnptLoadRule.Handlers[0].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "InstanceID"));
            var loadAction = RuleHelper.ExecuteInternalMethod(RuleType.View, "Load", itemView.Guid);
            loadAction.Parameters.Add(RuleHelper.CreateBasicMapping(Eventing.MappingTargetType.Normal, headerSO.IDColumn, Eventing.MappingSourceType.FormParameter, "InstanceID"));
            wnptLoadRule.Handlers[0].Actions.Add(loadAction);

            //Review Question Item On Clicked Subform open
            var viewQuestionRule = RuleHelper.WhenControlClicked(RuleType.View, itemView.Guid, itemView.Name, questionHyperlink);
            itemView.Events.Add(viewQuestionRule);
            viewQuestionRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            // Clicking the link opens the read-only question form as a subform; that form must
            // already exist in the app model.
            viewQuestionRule.Handlers[0].Actions.Add(RuleHelper.OpenSubform(RuleType.View, "Read Only Question Detail", _iApp.GetForm(FormType.ReadOnly, "ReadonlyQuestion").Guid));

            return itemView;
        }

        protected ControlExpression ExpressionBuildQuestionReviewLinkExpression()
        {
            Filters.FunctionExpression hyperlinkFunction = new Filters.FunctionExpression("Hyperlink");
            hyperlinkFunction.Parameters.Add(RuleHelper.StringValueExpression("Click To View Questions"));

            Filters.FunctionExpression concatenateFunction = new Filters.FunctionExpression("Concatenate");
            hyperlinkFunction.Parameters.Add(concatenateFunction);
            // The link starts with the runtime environment field, and the form path and subform
            // flag are appended to it.
            concatenateFunction.Parameters.Add(new Filters.PropertyExpression((SourceCode.Forms.Authoring.Filters.PropertyExpressionSourceType)PropertySource.EnvironmentField, _appCreator.GetEnvironmentField(Constants.smartFormsRuntimeSSLTypeId).FieldId.ToString(), SourceCode.Forms.Authoring.Filters.ExpressionType.DataLabel));
            Filters.ValueExpression ve = new Filters.ValueExpression();
            ve.Items.Add(RuleHelper.StringValueExpression("/Form.aspx?_name="));
            // "&OpenedAs=SubForm" is appended after the system name with no encoding, so the name
            // is put into the query string exactly as it is.
            ve.Items.Add(RuleHelper.StringValueExpression(_iApp.GetForm(FormType.ReadOnly, "ReadonlyQuestion").SystemName + "&OpenedAs=SubForm"));
            concatenateFunction.Parameters.Add(RuleHelper.ReflectValueExpression(ve));

            return new ControlExpression("Build Question Review Link", hyperlinkFunction);
        }

        /// <summary>
        /// Formats the reference number with zero based padding.
        /// </summary>
        /// <param name="dlblAppAbbreviation">Data Label containing an apps abbreviation.</param>
        /// <param name="dlblRawRef">Data Label containing raw number to format.</param>
        /// <returns>Expression for formatting the reference number.</returns>
        protected static ControlExpression ExpressionReferenceNumberExpression(Guid dlblAppAbbreviation, Guid dlblRawRef)
        {
            /*
			<Cr:Function xsi:type="Function" Name="Concatenate">
			    <Cr:Parameters>
			        <Cr:DataLabel Type="PropertyExpression" Name="" Version="3" PropertyControlId="{dlblAppAbbreviation.Guid}" PropertyName="Text" InstanceId="" Scope="" DataSourceGuid="{00000000-0000-0000-0000-000000000000}">
			        <Cr:Quote Type="String" Value="-" />
			        <Cr:Function xsi:type="Function" Name="PadLeft">
			            <Cr:Parameters>
			                <Cr:DataLabel Type="PropertyExpression" Name="" Version="3" PropertyControlId="{dlblRawRef.Guid}" PropertyName="Text" InstanceId="" Scope="" DataSourceGuid="{00000000-0000-0000-0000-000000000000}">
			                    <Cr:Quote Type="String" Value="0" />
			                    <Cr:Quote Type="String" Value="7" />
			                </Cr:Parameters>
			            </Cr:Function>
			        </Cr:Parameters>
			    </Cr:Function>
			</Cr:Function>
			*/
            Filters.FunctionExpression concatenateFunction = new Filters.FunctionExpression("Concatenate");
            // The result is abbreviation, hyphen, then the raw number left-padded with "0" to 7
            // characters. Abbreviation "SRV" with raw 42 gives "SRV-0000042".
            concatenateFunction.Parameters.Add(new Filters.PropertyExpression((Filters.PropertyExpressionSourceType)PropertySource.DataLabel, dlblAppAbbreviation.ToString(), Filters.ExpressionType.DataLabel));
            concatenateFunction.Parameters.Add(RuleHelper.StringValueExpression("-"));
            Filters.FunctionExpression padLeftFunction = new Filters.FunctionExpression("PadLeft");
            concatenateFunction.Parameters.Add(padLeftFunction);
            padLeftFunction.Parameters.Add(new Filters.PropertyExpression((Filters.PropertyExpressionSourceType)PropertySource.DataLabel, dlblRawRef.ToString(), Filters.ExpressionType.DataLabel));
            padLeftFunction.Parameters.Add(RuleHelper.StringValueExpression("0"));
            padLeftFunction.Parameters.Add(RuleHelper.StringValueExpression("7"));

            return new ControlExpression("Build App Reference Number", concatenateFunction);
        }

        /// <summary>
        /// Returns true if the question is list based and one of its options is named "System".
        /// </summary>
        /// <param name="question">Target question to evaluate</param>
        /// <returns>True if the question is a list question that has an option named "System".</returns>
        protected static bool IsSystemOtherQuestion(IntermediateSurveyQuestion question)
        {
            switch (question.subType)
            {
                case SurveyControlType.AllHorizontal:
                case SurveyControlType.AllVertical:
                case SurveyControlType.SingleHorizontal:
                case SurveyControlType.SingleVertical:
                case SurveyControlType.SingleDropDown:
                    {
                        // The "other" text box is tied to an option literally named "System"; the
                        // match is exact and case-sensitive. Non-list questions are never treated
                        // as "other".
                        if (question.options.Any(o => o.name == "System"))
                        {
                            return true;
                        }
                    }
                    break;
            }
            return false;
        }
    }
}
