/*
 * Generates the survey report form: a first panel with an instance picker, a question list and six
 * read-only result views, and a second "Survey Participants" panel with its own picker, three
 * participant lists and two hidden count labels. Create builds all view areas first and then wires
 * form rules that refer to them. Choosing an instance fills every result view and enables the
 * question list. A change of the question's QuestionID runs a shared rule that, by question type,
 * loads and shows one result view and hides the rest. On the participant panel, a SmartObject call
 * fills the two counts, and those counts decide which participant lists are enabled and loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Collections;
using SourceCode.Forms.Authoring.Eventing.Collections;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Framework;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.AppForm
{
    /// <summary>
    /// Builds its form through inherited members (_iApp, FormDefinition and the helper methods) and
    /// keeps only one field of its own. All of the work happens in Create, which fills
    /// FormDefinition in place.
    /// </summary>
    class Report : FormBase
    {
        /// <summary>
        /// SmartObject whose GetUsageStats method supplies the accessed and completed participant
        /// counts; only its Guid is read, when the participant picker rule is built.
        /// </summary>
        protected IntermediateSmartObject _smoSurveyReport;

        /// <summary>
        /// Only stores the SmartObject. There is no null check, so a null argument fails with a
        /// NullReferenceException only when Create reads _smoSurveyReport.Guid for the
        /// GetUsageStats action.
        /// </summary>
        internal Report(AppCreator appCreator, IntermediateSmartObject smoSurveyReport)
            : base(appCreator)
        {
            _smoSurveyReport = smoSurveyReport;
        }

        /// <summary>
        /// The order of steps matters: every AddViewToFormTab result is later used as the source or
        /// target of mappings, conditions and actions, and loadQuestionResponse must exist before
        /// the QuestionID change rule refers to its DefinitionGuid.
        /// </summary>
        public override void Create()
        {
            string formRoot = "Report";
            // For example, an app DisplayName of "Staff Poll" gives "Staff Poll Report Form".
            // formRoot is reused for the form name suffix, the title detail and StoreDetails, so
            // changing it changes all three.
            string displayName = _iApp.DisplayName + " " + formRoot + " Form";

            // The name suffix ".Form.Report" comes from formRoot. The empty Guid array and false
            // are passed through to Generate unchanged.
            FormDefinition = Generate(".Form." + formRoot, displayName, new Guid[] { }, false);
            FormDefinition.Layout = FormLayout.Full;
            // ApplicationTypeID gets an empty default value. AppNamespace defaults to NameSpace
            // and SystemName joined by a dot: "Corp" and "Poll" give "Corp.Poll". That value is
            // later passed to GetUsageStats as its AppNamespace property.
            AddParameter(FormDefinition, "ApplicationTypeID", ParameterDataType.System, String.Empty);
            AddParameter(FormDefinition, "AppNamespace", ParameterDataType.System, String.Format("{0}.{1}", _iApp.NameSpace, _iApp.SystemName));

            // The first panel produced by Generate becomes the "Survey Data" tab. Indexing [0]
            // throws if Generate produced no panels.
            var panel = FormDefinition.Panels[0];
            RuleHelper.OverwriteProperty("Title", "Survey Data", panel.Properties);

            // Gives each view area its position inside its panel. Post-increment makes the first
            // area 1, then 2, and so on; the counter is reset to 1 for the participants panel.
            int order = 1;

            #region Instance Selector Tab

            // The same picker view is placed twice, here and on the participants panel, and each
            // copy gets its own change rule.
            var viewInstancePicker = _iApp.GetView(ViewType.Item, "SelectInstance");

            // The returned value identifies this area item and is what later rules use to address
            // the picker control on this panel.
            var instancePickerTab = AddViewToFormTab("Select Instance", false, true, order++, viewInstancePicker.Guid, panel, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);

            #endregion

            #region Report Tabs

            // The list of questions for the chosen survey; its QuestionID parameter and
            // QuestionType field drive every result view below.
            var viewSelectQuestion = _iApp.GetView(ViewType.ListReadonly, "SelectQuestion");

            var questionSelectTab = AddViewToFormTab("Questions For Survey", true, true, order++, viewSelectQuestion.Guid, panel, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);

            // The question list starts disabled. Only the instance picker rule enables it, once an
            // instance is chosen, and its else branch disables it again.
            RuleHelper.OverwriteProperty("IsEnabled", "false", RuleHelper.GetControl(questionSelectTab, FormDefinition.Controls).Properties);

            // The graph view is the only result view taken as ItemReadonly; the others are
            // ListReadonly. It is shown beside most typed views rather than alone.
            var viewReportGraph = _iApp.GetView(ViewType.ItemReadonly, "GraphReport");

            var graphReportTab = AddViewToFormTab("Graph Report", false, false, order++, viewReportGraph.Guid, panel, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);

            // The next five views each present one family of question types and start out hidden.
            // Only the handler matching the selected QuestionType shows one of them.
            var viewAllThatApply = _iApp.GetView(ViewType.ListReadonly, "AllThatApply");

            var allThatApplyTab = AddViewToFormTab("All That Apply", false, false, order++, viewAllThatApply.Guid, panel, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);

            var viewSelectOne = _iApp.GetView(ViewType.ListReadonly, "SelectOne");

            var selectOneTab = AddViewToFormTab("Select One", false, false, order++, viewSelectOne.Guid, panel, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);

            var viewRating = _iApp.GetView(ViewType.ListReadonly, "Rating");

            var ratingTab = AddViewToFormTab("Rating", false, false, order++, viewRating.Guid, panel, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);

            var viewFeedback = _iApp.GetView(ViewType.ListReadonly, "Feedback");

            var feedbackTab = AddViewToFormTab("Feedback", false, false, order++, viewFeedback.Guid, panel, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);

            var viewFileReport = _iApp.GetView(ViewType.ListReadonly, "FileReport");

            var fileReportTab = AddViewToFormTab("FileReport", false, false, order++, viewFileReport.Guid, panel, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);

            #endregion

            #region Participant Tabs

            // Second panel for participant data. It is appended after the first panel, so it
            // follows "Survey Data" in the form.
            var tabParticipants = CreateNewTab("Survey Participants", 1, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
            FormDefinition.Panels.Add(tabParticipants);

            // Restart area ordering for the new panel, so the second picker is area 1 here.
            order = 1;

            //Add an update of the instance picker so it can be used for the participant gridview
            var instancePickerTab2 = AddViewToFormTab("Select Instance 2", false, true, order++, viewInstancePicker.Guid, tabParticipants, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);

            // One participant list view is placed three times. Each copy is told apart only by the
            // Status value that the picker rule maps into it: All, Active or Completed.
            var viewParticipant = _iApp.GetView(ViewSubType.ListStandard, "Participant");

            var participantTabAll = AddViewToFormTab("All Responses", true, true, order++, viewParticipant.Guid, tabParticipants, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
            // All three participant lists start disabled. Each is enabled by its own count
            // condition in the second picker rule.
            RuleHelper.OverwriteProperty("IsEnabled", "false", RuleHelper.GetControl(participantTabAll, FormDefinition.Controls).Properties);

            var participantTabPending = AddViewToFormTab("Pending Responses", true, true, order++, viewParticipant.Guid, tabParticipants, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
            RuleHelper.OverwriteProperty("IsEnabled", "false", RuleHelper.GetControl(participantTabPending, FormDefinition.Controls).Properties);

            var participantTabComplete = AddViewToFormTab("Completed Responses", true, true, order++, viewParticipant.Guid, tabParticipants, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
            RuleHelper.OverwriteProperty("IsEnabled", "false", RuleHelper.GetControl(participantTabComplete, FormDefinition.Controls).Properties);

            // A 1-by-1 grid added to the participants panel areas to hold the hidden count labels.
            GridLayout participantsGrid = ControlCreator.CreateGridControl("Participants Grid", 1, 1, FormDefinition.Controls, tabParticipants.Areas);

            // Hidden label that receives AccessedCount from GetUsageStats. Its Guid is both the
            // mapping target and the value compared in the enable conditions below.
            var participantAccessedCount = ControlCreator.CreateDataLabel("hidden Total Accessed Data Label", false);
            FormDefinition.Controls.Add(participantAccessedCount);
            ControlCreator.AddControlToGrid(0, 0, participantAccessedCount, participantsGrid);

            // Hidden label that receives CompletedCount; it is compared against zero and against
            // the accessed count.
            var participantCompleteCount = ControlCreator.CreateDataLabel("hidden Completed Data Label", false);
            FormDefinition.Controls.Add(participantCompleteCount);
            ControlCreator.AddControlToGrid(0, 0, participantCompleteCount, participantsGrid);

            #endregion
                       
            #region Buttons

            // The close rule navigates back to the app's landing form.
            AddFormruleClose(RuleHelper.NavigateToForm(RuleType.Form, _iApp.LandingFormId), FormDefinition);   

            #endregion

            #region Form Events

            // Standard load rule for a Report form. The returned event is passed on so the title
            // detail can be attached to it.
            Event loadForm = FormruleLoadWithFramework(FormType.Report, true, FormDefinition);

            StoreFormTitleDetail(_iApp.DisplayName, "View Survey Response Reports", formRoot, FormDefinition.Name, loadForm);

            // Unbound rule with no trigger of its own. It runs only when the QuestionID change
            // rule calls it by DefinitionGuid. Handler 0 passes the question to the result views,
            // and each later handler picks a view by QuestionType.
            var loadQuestionResponse = RuleHelper.NewUnboundRule(RuleType.Form, "formrule Load Question Responses", FormDefinition.Name, FormDefinition.Guid);
            FormDefinition.Events.Add(loadQuestionResponse);
            // Handler 0 has no condition; its only action copies data into the result views before
            // the type-specific handlers run.
            int ifIndex = loadQuestionResponse.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            ActionCollection ifActions = loadQuestionResponse.Handlers[ifIndex].Actions;

            // Copies the question list's QuestionID parameter into all six result views. The graph
            // view also receives the QuestionType field, so it can render the type it is given.
            ifActions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, new List<Mapping>() { RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "QuestionID", graphReportTab, MappingSourceType.Parameter, "QuestionID", questionSelectTab), RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "QuestionType", graphReportTab, MappingSourceType.ViewField, viewSelectQuestion.FieldDefinitionIds["QuestionType"].ToString(), questionSelectTab), RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "QuestionID", allThatApplyTab, MappingSourceType.Parameter, "QuestionID", questionSelectTab), RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "QuestionID", selectOneTab, MappingSourceType.Parameter, "QuestionID", questionSelectTab), RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "QuestionID", ratingTab, MappingSourceType.Parameter, "QuestionID", questionSelectTab), RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "QuestionID", feedbackTab, MappingSourceType.Parameter, "QuestionID", questionSelectTab), RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "QuestionID", fileReportTab, MappingSourceType.Parameter, "QuestionID", questionSelectTab) }));
            
            // Each further If handler has its own QuestionType test. When it matches, it runs the
            // matching view's load rule, shows that view and hides the others.
            ifIndex = loadQuestionResponse.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            var ifCondition = loadQuestionResponse.Handlers[ifIndex].Conditions;
            ifActions = loadQuestionResponse.Handlers[ifIndex].Actions;

            #region SelectQuestion is All That Apply

            // Uses Contains rather than Equals, so any QuestionType text that includes "All That
            // Apply" takes this branch.
            ifCondition.Add(RuleHelper.IfAdvancedCondition(RuleType.Form, new Contains(RuleHelper.FormViewPropertyExpression(new PropertyExpression(PropertyExpressionSourceType.ViewField, viewSelectQuestion.FieldDefinitionIds["QuestionType"].ToString(), ExpressionType.String), questionSelectTab), RuleHelper.StringValueExpression("All That Apply"))));

            // The view's load rule is queued before the show action, so the view is filled by the
            // time it becomes visible.
            ifActions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, viewAllThatApply.EventDefinitionIds["viewrule Load"], allThatApplyTab));

            ifActions.Add(RuleHelper.ShowOrHideView(true, viewAllThatApply.Guid, allThatApplyTab));
            ifActions.Add(RuleHelper.ShowOrHideView(false, viewFileReport.Guid, fileReportTab));
            ifActions.Add(RuleHelper.ShowOrHideView(false, viewSelectOne.Guid, selectOneTab));
            ifActions.Add(RuleHelper.ShowOrHideView(false, viewRating.Guid, ratingTab));
            ifActions.Add(RuleHelper.ShowOrHideView(false, viewFeedback.Guid, feedbackTab));
            // Both the list view and the graph are shown for this type, and the graph's load rule
            // is run after its QuestionID and QuestionType arrive from handler 0.
            ifActions.Add(RuleHelper.ShowOrHideView(true, viewReportGraph.Guid, graphReportTab));
            ifActions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, viewReportGraph.EventDefinitionIds["viewrule Load"], graphReportTab));

            #endregion

            #region SelectQuestion is SelectOne

            ifIndex = loadQuestionResponse.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            ifCondition = loadQuestionResponse.Handlers[ifIndex].Conditions;
            ifActions = loadQuestionResponse.Handlers[ifIndex].Actions;

            // Matches when the type contains "Single Value", or equals the description of
            // RatingHighLow or RatingSatisfaction. The two-level Or simply chains the three tests.
            ifCondition.Add(RuleHelper.IfAdvancedCondition(RuleType.Form, new Or(new Or(new Contains(RuleHelper.FormViewPropertyExpression(new PropertyExpression(PropertyExpressionSourceType.ViewField, viewSelectQuestion.FieldDefinitionIds["QuestionType"].ToString(), ExpressionType.String), questionSelectTab), RuleHelper.StringValueExpression("Single Value")), new Equals(RuleHelper.FormViewPropertyExpression(new PropertyExpression(PropertyExpressionSourceType.ViewField, viewSelectQuestion.FieldDefinitionIds["QuestionType"].ToString(), ExpressionType.String), questionSelectTab), RuleHelper.StringValueExpression(RuleHelper.GetDescription(SurveyControlType.RatingHighLow)))), new Equals(RuleHelper.FormViewPropertyExpression(new PropertyExpression(PropertyExpressionSourceType.ViewField, viewSelectQuestion.FieldDefinitionIds["QuestionType"].ToString(), ExpressionType.String), questionSelectTab), RuleHelper.StringValueExpression(RuleHelper.GetDescription(SurveyControlType.RatingSatisfaction))))));
              
            ifActions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, viewSelectOne.EventDefinitionIds["viewrule Load"], selectOneTab));

            ifActions.Add(RuleHelper.ShowOrHideView(true, viewSelectOne.Guid, selectOneTab));
            ifActions.Add(RuleHelper.ShowOrHideView(false, viewFileReport.Guid, fileReportTab));
            ifActions.Add(RuleHelper.ShowOrHideView(false, viewAllThatApply.Guid, allThatApplyTab));
            ifActions.Add(RuleHelper.ShowOrHideView(false, viewRating.Guid, ratingTab));
            ifActions.Add(RuleHelper.ShowOrHideView(false, viewFeedback.Guid, feedbackTab));
            // As with All That Apply, the graph is shown and reloaded alongside the select-one
            // list.
            ifActions.Add(RuleHelper.ShowOrHideView(true, viewReportGraph.Guid, graphReportTab));
            ifActions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, viewReportGraph.EventDefinitionIds["viewrule Load"], graphReportTab));

            #endregion

            #region SelectQuestion is Rating

            ifIndex = loadQuestionResponse.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            ifCondition = loadQuestionResponse.Handlers[ifIndex].Conditions;
            ifActions = loadQuestionResponse.Handlers[ifIndex].Actions;

            // Only the star rating description routes to the Rating view. The other rating kinds
            // go to the Select One branch above.
            ifCondition.Add(RuleHelper.IfAdvancedCondition(RuleType.Form, new Equals(RuleHelper.FormViewPropertyExpression(new PropertyExpression(PropertyExpressionSourceType.ViewField, viewSelectQuestion.FieldDefinitionIds["QuestionType"].ToString(), ExpressionType.String), questionSelectTab), RuleHelper.StringValueExpression(RuleHelper.GetDescription(SurveyControlType.RatingStar)))));

            ifActions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, viewRating.EventDefinitionIds["viewrule Load"], ratingTab));

            ifActions.Add(RuleHelper.ShowOrHideView(true, viewRating.Guid, ratingTab));
            ifActions.Add(RuleHelper.ShowOrHideView(false, viewFileReport.Guid, fileReportTab));
            ifActions.Add(RuleHelper.ShowOrHideView(false, viewSelectOne.Guid, selectOneTab));
            ifActions.Add(RuleHelper.ShowOrHideView(false, viewAllThatApply.Guid, allThatApplyTab));
            ifActions.Add(RuleHelper.ShowOrHideView(false, viewFeedback.Guid, feedbackTab));
            ifActions.Add(RuleHelper.ShowOrHideView(true, viewReportGraph.Guid, graphReportTab));
            ifActions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, viewReportGraph.EventDefinitionIds["viewrule Load"], graphReportTab));

            #endregion

            #region SelectQuestion is File

            ifIndex = loadQuestionResponse.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            ifCondition = loadQuestionResponse.Handlers[ifIndex].Conditions;
            ifActions = loadQuestionResponse.Handlers[ifIndex].Actions;

            // Both the File and Image data type descriptions route to the file report view.
            ifCondition.Add(RuleHelper.IfAdvancedCondition(RuleType.Form, new Or(new Equals(RuleHelper.FormViewPropertyExpression(new PropertyExpression(PropertyExpressionSourceType.ViewField, viewSelectQuestion.FieldDefinitionIds["QuestionType"].ToString(), ExpressionType.String), questionSelectTab), RuleHelper.StringValueExpression(RuleHelper.GetDescription(SmartObjectDataType.File))), new Equals(RuleHelper.FormViewPropertyExpression(new PropertyExpression(PropertyExpressionSourceType.ViewField, viewSelectQuestion.FieldDefinitionIds["QuestionType"].ToString(), ExpressionType.String), questionSelectTab), RuleHelper.StringValueExpression(RuleHelper.GetDescription(SmartObjectDataType.Image))))));
            
            ifActions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, viewFileReport.EventDefinitionIds["viewrule Load"], fileReportTab));

            // Only the file report view is shown for these types.
            ifActions.Add(RuleHelper.ShowOrHideView(true, viewFileReport.Guid, fileReportTab));
            ifActions.Add(RuleHelper.ShowOrHideView(false, viewRating.Guid, ratingTab));
            ifActions.Add(RuleHelper.ShowOrHideView(false, viewSelectOne.Guid, selectOneTab));
            ifActions.Add(RuleHelper.ShowOrHideView(false, viewAllThatApply.Guid, allThatApplyTab));
            ifActions.Add(RuleHelper.ShowOrHideView(false, viewFeedback.Guid, feedbackTab));
            ifActions.Add(RuleHelper.ShowOrHideView(false, viewReportGraph.Guid, graphReportTab));
            ifActions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, viewReportGraph.EventDefinitionIds["viewrule Load"], graphReportTab));

            #endregion

            #region SelectQuestion is Text

            ifIndex = loadQuestionResponse.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            ifCondition = loadQuestionResponse.Handlers[ifIndex].Conditions;
            ifActions = loadQuestionResponse.Handlers[ifIndex].Actions;

            // Eight data types whose answers are listed in the Feedback view. Each one's
            // description is compared with QuestionType.
            SmartObjectDataType[] feedbackTypes = { SmartObjectDataType.Text, SmartObjectDataType.Memo, SmartObjectDataType.Number, SmartObjectDataType.Decimal, SmartObjectDataType.YesNo, SmartObjectDataType.DateTime, SmartObjectDataType.Date, SmartObjectDataType.Time };

            // Builds one Or expression holding an Equals test per entry in feedbackTypes. Every
            // test compares the QuestionType field against that type's description.
            Or feedbackConditions = new Or();
            for (int i = 0; i < feedbackTypes.Length; i++)
            {
                feedbackConditions.Operands.Add(new Equals(RuleHelper.FormViewPropertyExpression(new PropertyExpression(PropertyExpressionSourceType.ViewField, viewSelectQuestion.FieldDefinitionIds["QuestionType"].ToString(), ExpressionType.String), questionSelectTab), RuleHelper.StringValueExpression(RuleHelper.GetDescription(feedbackTypes[i]))));

                if (i > 0 || i < feedbackTypes.Length - 1)
                {
                    Or tempOr = new Or();
                    tempOr.Operands.Add(feedbackConditions);
                    feedbackConditions = tempOr;
                }
            }

            // The whole nested Or becomes the single advanced condition of this handler.
            ifCondition.Add(RuleHelper.IfAdvancedCondition(RuleType.Form, feedbackConditions));

            ifActions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, viewFeedback.EventDefinitionIds["viewrule Load"], feedbackTab));

            // The Feedback branch is the only typed branch that hides the graph without running
            // its load rule.
            ifActions.Add(RuleHelper.ShowOrHideView(true, viewFeedback.Guid, feedbackTab));
            ifActions.Add(RuleHelper.ShowOrHideView(false, viewFileReport.Guid, fileReportTab));
            ifActions.Add(RuleHelper.ShowOrHideView(false, viewAllThatApply.Guid, allThatApplyTab));
            ifActions.Add(RuleHelper.ShowOrHideView(false, viewSelectOne.Guid, selectOneTab));
            ifActions.Add(RuleHelper.ShowOrHideView(false, viewRating.Guid, ratingTab));
            ifActions.Add(RuleHelper.ShowOrHideView(false, viewReportGraph.Guid, graphReportTab));

            #endregion

            // Starts at handler 1, so every type-specific handler's actions run synchronously,
            // while handler 0's data transfer keeps its default execution type. This relies on the
            // transfer handler being added first.
            for (ifIndex = 1; ifIndex < loadQuestionResponse.Handlers.Count; ifIndex++)
            {
                foreach (SourceCode.Forms.Authoring.Eventing.Action action in loadQuestionResponse.Handlers[ifIndex].Actions)
                {
                    action.ExecutionType = ActionExecutionType.Synchronous;
                }
            }

            #endregion

            #region Survey Instance Picker Event

            // Fires when the Picker control on the first panel changes. The rule name combines the
            // view's SystemName and its area item name, for example "On X - (Y), when Instance
            // Picker is Changed".
            Event whenInstancePickerChanged = RuleHelper.WhenXIsChanged(RuleType.Form, String.Format("On {0} - ({1}), when Instance Picker is Changed", viewInstancePicker.SystemName, GetAreaItem(panel.Areas, viewInstancePicker.Guid).Name), RuleType.View, viewInstancePicker.SystemName, EventSourceType.Control, viewInstancePicker.ControlDefinitionIds["Picker"], instancePickerTab);

            FormDefinition.Events.Add(whenInstancePickerChanged);

            ifIndex = whenInstancePickerChanged.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));

            // The If branch runs only when the picker has a value; otherwise the else handler
            // below applies.
            whenInstancePickerChanged.Handlers[ifIndex].Conditions.Add(RuleHelper.IfControlSpecified(RuleType.Form, RuleType.View, viewInstancePicker.ControlDefinitionIds["Picker"], instancePickerTab));

            ifActions = whenInstancePickerChanged.Handlers[ifIndex].Actions;
            
            // The chosen instance goes to SurveyID on the question list and to InstanceID on all
            // six result views. It is also copied into the picker on the participants panel, so
            // both panels show the same instance.
            ifActions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, new List<Mapping>() { RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "SurveyID", questionSelectTab, MappingSourceType.View, viewInstancePicker.ControlDefinitionIds["Picker"].ToString(), instancePickerTab), RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "InstanceID", graphReportTab, MappingSourceType.View, viewInstancePicker.ControlDefinitionIds["Picker"].ToString(), instancePickerTab), RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "InstanceID", allThatApplyTab, MappingSourceType.View, viewInstancePicker.ControlDefinitionIds["Picker"].ToString(), instancePickerTab), RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "InstanceID", selectOneTab, MappingSourceType.View, viewInstancePicker.ControlDefinitionIds["Picker"].ToString(), instancePickerTab), RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "InstanceID", ratingTab, MappingSourceType.View, viewInstancePicker.ControlDefinitionIds["Picker"].ToString(), instancePickerTab), RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "InstanceID", feedbackTab, MappingSourceType.View, viewInstancePicker.ControlDefinitionIds["Picker"].ToString(), instancePickerTab), RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "InstanceID", fileReportTab, MappingSourceType.View, viewInstancePicker.ControlDefinitionIds["Picker"].ToString(), instancePickerTab), RuleHelper.CreateBasicMapping(MappingTargetType.Control, viewInstancePicker.ControlDefinitionIds["Picker"].ToString(), instancePickerTab2, MappingSourceType.View, viewInstancePicker.ControlDefinitionIds["Picker"].ToString(), instancePickerTab) }));

            // The question list is loaded with the new SurveyID and then enabled.
            ifActions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, viewSelectQuestion.EventDefinitionIds["viewrule Load"], questionSelectTab));

            ifActions.Add(RuleHelper.EnableDisableArtifact(RuleType.Form, RuleType.View, viewSelectQuestion.Guid, true, questionSelectTab));

            // When the picker is cleared, the else branch empties the question list, hides every
            // result view and disables the list again.
            int elseIndex = whenInstancePickerChanged.Handlers.Add(RuleHelper.NewElseHandler(RuleType.Form));

            ActionCollection elseActions = whenInstancePickerChanged.Handlers[elseIndex].Actions;

            elseActions.Add(RuleHelper.ExecuteInternalMethod(RuleType.Form, "Clear", viewSelectQuestion.Guid, questionSelectTab));

            elseActions.Add(RuleHelper.ShowOrHideView(false, viewRating.Guid, ratingTab));
            elseActions.Add(RuleHelper.ShowOrHideView(false, viewFileReport.Guid, fileReportTab));
            elseActions.Add(RuleHelper.ShowOrHideView(false, viewSelectOne.Guid, selectOneTab));
            elseActions.Add(RuleHelper.ShowOrHideView(false, viewAllThatApply.Guid, allThatApplyTab));
            elseActions.Add(RuleHelper.ShowOrHideView(false, viewFeedback.Guid, feedbackTab));
            elseActions.Add(RuleHelper.ShowOrHideView(false, viewReportGraph.Guid, graphReportTab));

            elseActions.Add(RuleHelper.EnableDisableArtifact(RuleType.Form, RuleType.View, viewSelectQuestion.Guid, false, questionSelectTab));

            // Every action in the else handler is set to run synchronously.
            foreach (SourceCode.Forms.Authoring.Eventing.Action action in whenInstancePickerChanged.Handlers[elseIndex].Actions)
            {
                action.ExecutionType = ActionExecutionType.Synchronous;
            }

            // The participants panel picker gets its own change rule, triggered from
            // instancePickerTab2. Its name uses that panel's area item name.
            Event whenInstancePickerChanged2 = RuleHelper.WhenXIsChanged(RuleType.Form, String.Format("On {0} - ({1}), when Instance Picker is Changed", viewInstancePicker.SystemName, GetAreaItem(tabParticipants.Areas, viewInstancePicker.Guid).Name), RuleType.View, viewInstancePicker.SystemName, EventSourceType.Control, viewInstancePicker.ControlDefinitionIds["Picker"], instancePickerTab2);

            FormDefinition.Events.Add(whenInstancePickerChanged2);

            ifIndex = whenInstancePickerChanged2.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));

            // As on the first panel, the actions only run when this picker has a value.
            whenInstancePickerChanged2.Handlers[ifIndex].Conditions.Add(RuleHelper.IfControlSpecified(RuleType.Form, RuleType.View, viewInstancePicker.ControlDefinitionIds["Picker"], instancePickerTab2));

            // These If actions call GetUsageStats with the picker value as HeaderID and the
            // AppNamespace form parameter, write AccessedCount and CompletedCount into the hidden
            // labels, then pass the instance and a fixed Status to each participant list.
            ifActions = whenInstancePickerChanged2.Handlers[ifIndex].Actions;

            //Grab usage statistics and display
            ifActions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.Form, "GetUsageStats", _smoSurveyReport.Guid, new List<Mapping>() { RuleHelper.CreateBasicMapping(MappingTargetType.Property, "HeaderID", MappingSourceType.View, viewInstancePicker.ControlDefinitionIds["Picker"].ToString(), instancePickerTab2), RuleHelper.CreateBasicMapping(MappingTargetType.Property, "AppNamespace", MappingSourceType.FormParameter, "AppNamespace") }, new List<Mapping>() { RuleHelper.CreateBasicMapping(MappingTargetType.Control, participantAccessedCount.Guid.ToString(), MappingSourceType.SmartObjectMethod, "AccessedCount"), RuleHelper.CreateBasicMapping(MappingTargetType.Control, participantCompleteCount.Guid.ToString(), MappingSourceType.SmartObjectMethod, "CompletedCount")}));
            
            // The Status constants are what separate the three copies of the participant view:
            // "All", "Active" for pending and "Completed".
            ifActions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, new List<Mapping>() { RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "InstanceID", participantTabAll, MappingSourceType.View, viewInstancePicker.ControlDefinitionIds["Picker"].ToString(), instancePickerTab2), RuleHelper.CreateValueMapping(MappingTargetType.Parameter, "Status", participantTabAll, "All"), RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "InstanceID", participantTabPending, MappingSourceType.View, viewInstancePicker.ControlDefinitionIds["Picker"].ToString(), instancePickerTab2), RuleHelper.CreateValueMapping(MappingTargetType.Parameter, "Status", participantTabPending, "Active"), RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "InstanceID", participantTabComplete, MappingSourceType.View, viewInstancePicker.ControlDefinitionIds["Picker"].ToString(), instancePickerTab2), RuleHelper.CreateValueMapping(MappingTargetType.Parameter, "Status", participantTabComplete, "Completed") }));

            // The handlers below read the labels that these actions fill, so these actions are set
            // to wait for completion.
            foreach (SourceCode.Forms.Authoring.Eventing.Action action in whenInstancePickerChanged2.Handlers[ifIndex].Actions)
            {
                action.ExecutionType = ActionExecutionType.WaitForCompletion;
            }

            // When the accessed count is above "0", the All Responses tab is enabled and its view
            // load rule is run.
            ifIndex = whenInstancePickerChanged2.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            ifCondition = whenInstancePickerChanged2.Handlers[ifIndex].Conditions;
            ifCondition.Add(RuleHelper.IfAdvancedCondition(RuleType.Form, new GreaterThan(new PropertyExpression(PropertyExpressionSourceType.View, participantAccessedCount.Guid.ToString(), ExpressionType.String), RuleHelper.StringValueExpression("0"))));
            ifActions = whenInstancePickerChanged2.Handlers[ifIndex].Actions;
            ifActions.Add(RuleHelper.SetFormViewProperties(participantTabAll, new List<Mapping>() { RuleHelper.CreateValuePathMapping(MappingTargetType.ControlProperty, "IsEnabled", "AreaItem", participantTabAll.ToString(), "true") }));
            ifActions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, viewParticipant.EventDefinitionIds["viewrule Load"], participantTabAll));
         
            // When the completed count is above "0", the Completed Responses tab is enabled and
            // loaded.
            ifIndex = whenInstancePickerChanged2.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            ifCondition = whenInstancePickerChanged2.Handlers[ifIndex].Conditions;
            ifCondition.Add(RuleHelper.IfAdvancedCondition(RuleType.Form, new GreaterThan(new PropertyExpression(PropertyExpressionSourceType.View, participantCompleteCount.Guid.ToString(), ExpressionType.String), RuleHelper.StringValueExpression("0"))));
            ifActions = whenInstancePickerChanged2.Handlers[ifIndex].Actions;
            ifActions.Add(RuleHelper.SetFormViewProperties(participantTabComplete, new List<Mapping>() { RuleHelper.CreateValuePathMapping(MappingTargetType.ControlProperty, "IsEnabled", "AreaItem", participantTabComplete.ToString(), "true") }));
            ifActions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, viewParticipant.EventDefinitionIds["viewrule Load"], participantTabComplete));
                        
            // Pending responses exist when more participants accessed the survey than completed
            // it, compared as numbers. Accessed 7 and completed 4 enable and load the Pending tab;
            // 4 and 4 leave it disabled.
            ifIndex = whenInstancePickerChanged2.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            ifCondition = whenInstancePickerChanged2.Handlers[ifIndex].Conditions;
            ifCondition.Add(RuleHelper.IfAdvancedCondition(RuleType.Form, new GreaterThan(new PropertyExpression(PropertyExpressionSourceType.View, participantAccessedCount.Guid.ToString(), ExpressionType.Number), new PropertyExpression(PropertyExpressionSourceType.View, participantCompleteCount.Guid.ToString(), ExpressionType.Number))));
            ifActions = whenInstancePickerChanged2.Handlers[ifIndex].Actions;
            ifActions.Add(RuleHelper.SetFormViewProperties(participantTabPending, new List<Mapping>() { RuleHelper.CreateValuePathMapping(MappingTargetType.ControlProperty, "IsEnabled", "AreaItem", participantTabPending.ToString(), "true") }));
            ifActions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, viewParticipant.EventDefinitionIds["viewrule Load"], participantTabPending));
                                   
            #endregion

            #region Question ID changed event

            // Fires when the question list's QuestionID parameter changes, for example when a
            // question is picked in the list.
            Event whenViewQuestionIDChanged = RuleHelper.WhenXIsChanged(RuleType.Form, String.Format("On {0} View, when QuestionID parameter is Changed", viewSelectQuestion.SystemName), RuleType.View, viewSelectQuestion.SystemName, EventSourceType.Parameter, viewSelectQuestion.ParameterDefinitionIds["QuestionID"], questionSelectTab);

            FormDefinition.Events.Add(whenViewQuestionIDChanged);

            ifIndex = whenViewQuestionIDChanged.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            ifCondition = whenViewQuestionIDChanged.Handlers[ifIndex].Conditions;
            // With a QuestionID present, the unbound loadQuestionResponse rule runs, which
            // transfers the id and shows the view for the question's type.
            ifCondition.Add(RuleHelper.IfParameterSpecified(RuleType.Form, RuleType.View, "QuestionID", questionSelectTab));
            ifActions = whenViewQuestionIDChanged.Handlers[ifIndex].Actions;
            ifActions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, loadQuestionResponse.DefinitionGuid));

            // Without a QuestionID, the else branch hides all six result views.
            elseIndex = whenViewQuestionIDChanged.Handlers.Add(RuleHelper.NewElseHandler(RuleType.Form));

            elseActions = whenViewQuestionIDChanged.Handlers[elseIndex].Actions;

            elseActions.Add(RuleHelper.ShowOrHideView(false, viewRating.Guid, ratingTab));
            elseActions.Add(RuleHelper.ShowOrHideView(false, viewSelectOne.Guid, selectOneTab));
            elseActions.Add(RuleHelper.ShowOrHideView(false, viewAllThatApply.Guid, allThatApplyTab));
            elseActions.Add(RuleHelper.ShowOrHideView(false, viewFeedback.Guid, feedbackTab));
            elseActions.Add(RuleHelper.ShowOrHideView(false, viewFileReport.Guid, fileReportTab));
            elseActions.Add(RuleHelper.ShowOrHideView(false, viewReportGraph.Guid, graphReportTab));

            // Every action in the else branch is set to wait for completion.
            foreach (SourceCode.Forms.Authoring.Eventing.Action action in whenViewQuestionIDChanged.Handlers[elseIndex].Actions)
            {
                action.ExecutionType = ActionExecutionType.WaitForCompletion;
            }

            #endregion

            // The first app component of type AppSurveyOwner, or null when there is none. Either
            // way it is passed on to StoreDetails as is.
            var ownerData = _iApp.AppComponents.FirstOrDefault(ac => ac.AppComponentType == AppComponentType.AppSurveyOwner);
            // Display category built from the Forms and Owner category types, under which the form
            // details are stored.
            var ownerDisplay = _iApp.FormatCategory(new CategoryType[] { CategoryType.Forms, CategoryType.Owner });

            // Records this form as the app's Report form, using the same formRoot as the form
            // name.
            StoreDetails(FormType.Report, formRoot, ownerDisplay, ownerData);  
        }
    }
}
