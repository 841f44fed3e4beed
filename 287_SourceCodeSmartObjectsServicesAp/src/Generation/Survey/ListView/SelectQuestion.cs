/*
 * Generates a read-only list view over the Question SmartObject for the survey owner, showing
 * Detail and QuestionType. The generated rules are cleared and replaced. On load, when a SurveyID
 * parameter is given, the list runs GetList sorted ascending by SortBy. On a list click, the
 * clicked row's QuestionID is written into the view's QuestionID parameter. Both parameters are
 * numeric and registered on the intermediate view. That view is then stored, has standards and
 * missing on-change events applied, and is filed under Views and Owner.
 */
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ListView
{
    class SelectQuestion : ListViewBase
    {

        internal SelectQuestion(AppCreator appCreator) : base(appCreator)
        {
        }

        public override void Create()
        {
            // Create: A list of Survey (only one record) to view its Questions detail.
            string viewName = "SelectQuestion";
            string viewFriendlyName = RuleHelper.ConvertToFriendlyName(viewName);
            string viewDisplayName = (_iApp.DisplayName != viewFriendlyName ? _iApp.DisplayName + " " : "") + " " + viewFriendlyName + " List";
            string resourceName = _iApp.NameSpace + "." + _iApp.SystemName + ".ListView." + viewName;
            // The capture-list generator shows all properties, with only Detail and QuestionType
            // as input properties.
            ViewGenerator viewGenerator = new ViewGenerator(SourceCode.Forms.Authoring.ViewType.CaptureList, ViewCreationOption.ShowAllProperties, null);
            viewGenerator.InputProperties.Add("Detail");
            viewGenerator.InputProperties.Add("QuestionType");
            IntermediateSmartObject IQuestion = _iApp.GetSmartObjectByObjectName("Question");
            ViewDefinition = GenerateView(viewGenerator, viewDisplayName, resourceName, IQuestion.SystemName);

            IntermediateAppComponent _appComponent = _iApp.GetAppComponent(AppComponentType.AppSurveyOwner);
            IntermediateView _view = CreateIntermediateView(ViewDefinition, _appComponent);

            // Each parameter is created on the view and its GUID is stored under the same name;
            // e.g. "SurveyID" maps to that parameter's GUID.
            _view.ParameterDefinitionIds.Add("SurveyID", ((Parameter)ViewDefinition.Parameters.Add("SurveyID", ParameterDataType.Numeric, "")).Guid);
            _view.ParameterDefinitionIds.Add("QuestionID", ((Parameter)ViewDefinition.Parameters.Add("QuestionID", ParameterDataType.Numeric, "")).Guid);

            // ListView Properties
            Base.ListViewBase.SetStandardListViewProperties(ViewDefinition);

            // This drops every event GenerateView created, so only the rules built below remain.
            ViewDefinition.Events.Clear();

            // Label Text
            RuleHelper.OverwriteProperty("Text", "Question", RuleHelper.GetControl("Detail Label", ViewDefinition.Controls).Properties);

            // Layout Columns Size
            GridLayout bodyGrid = Base.ViewBase.GetBodyGridLayout(ViewDefinition.Canvas);
            // The first grid column gets 70% of the width.
            bodyGrid.Columns[0].Size = "70%";

            // View Rules: When View Load Then Execute GetList [SortBy:SortOrder]
            Event defaultEvent = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load", ViewDefinition.Name, ViewDefinition.Guid);
            // The load rule is keyed on the intermediate view by its RuleFriendlyName property.
            _view.EventDefinitionIds.Add(defaultEvent.Properties["RuleFriendlyName"], defaultEvent.DefinitionGuid);
            ViewDefinition.Events.Add(defaultEvent);

            // Add returns the new handler's index h. Actions[0], which the sort uses later, is the
            // GetList action added to this handler, so the sort must come after that action.
            int h = defaultEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));

            // Handler condition
            defaultEvent.Handlers[h].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "SurveyID"));

            // Handler action
            defaultEvent.Handlers[h].Actions.Add(RuleHelper.ExecuteInternalMethod(RuleType.View, "GetList", ViewDefinition.Guid, new List<Mapping>(), new List<Mapping>()));

            // Sort Option
            RuleHelper.SortBy(defaultEvent.Handlers[h].Actions[0].Properties, PropertyExpressionSourceType.Local, "SortBy", SortDirection.Ascending);

            // Track the View
            StoreDetails(ViewDefinition, _view, AppComponentType.AppSurveyOwner, IQuestion, ViewType.ListReadonly, ViewSubType.ListStandard, ViewDefinition.Name);
            // This is set after StoreDetails, so the intermediate view's object name ends as
            // "SelectQuestion".
            _view.ObjectName = viewName;

            // View Rules: When List Clicked Then Transfer Data [QuestionID]
            Event clickEvent = RuleHelper.WhenMethodExecuted(RuleType.View, "ListClick", "When the View executed List item click", ViewDefinition.Guid, ViewDefinition.Name);
            // The click rule fires when the view's ListClick method runs.
            ViewDefinition.Events.Add(clickEvent);

            // Add a rule handler
            int k = clickEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));

            // Set as the first action
            ActionCollection actions = clickEvent.Handlers[k].Actions;

            // Maps the clicked row's QuestionID source field, found by name, into the QuestionID
            // view parameter.
            actions.Add(RuleHelper.TransferData(RuleType.View, ViewDefinition.Guid, RuleHelper.CreateBasicMapping(MappingTargetType.View, "QuestionID", MappingSourceType.Event, RuleHelper.GetFieldID(ViewDefinition.Sources, "QuestionID").ToString())));

            ApplyStandards(false, true, ViewDefinition, _view);

            // Runs after all controls and rules exist, so each control is checked for a missing
            // system on-change event.
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);

            _iView.Category = _iApp.FormatCategory(new CategoryType[] { CategoryType.Views, CategoryType.Owner });
        }
    }
}
