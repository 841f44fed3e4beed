/*
 * Generates the admin list view for the "Question" SmartObject and wires up its rules. Create
 * builds the view definition from the object's list columns. It adds a toolbar with Refresh, Edit,
 * a row count and two hidden data labels, and stores the details against the app. Selecting a row
 * copies its ID and HasOptions into the hidden labels; a change to the ID label enables or
 * disables Edit. Edit or a double-click runs the rule that opens the Update Question form as a
 * subform. Update reloads the saved definition and makes that form's close rule run the list's
 * refresh rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ListView
{
    internal class Question : ListViewBase
    {
        #region Constructors
        internal Question(AppCreator appCreator) : base(appCreator) { }
        #endregion

        #region Overrides
        /// <summary>
        /// Order matters here: ViewDefinition is assigned before any helper reads it, and each rule
        /// whose DefinitionGuid is referenced by another rule is built before that referencing
        /// rule.
        /// </summary>
        public override void Create()
        {
            // Get App Admin Component
            var appAdmin = _iApp.GetAppComponent(AppComponentType.AppAdministrator);
            var soQuestion = _iApp.GetSmartObjectByObjectName("Question");

            // For example, DisplayName "Survey" and FriendlyName "Question" give "Survey Question
            // List", while DisplayName "Question" gives just "Question List".
            var friendlyName = (_iApp.DisplayName != soQuestion.FriendlyName ? _iApp.DisplayName + " " : "") + soQuestion.FriendlyName + " List";
            // For example, NameSpace "Ns", SystemName "App" and FriendlyName "Survey Question"
            // give "Ns.App.ListView.SurveyQuestion", because RegexWhiteSpace matches are removed
            // from the friendly name.
            var viewName = _iApp.NameSpace + "." + _iApp.SystemName + ".ListView." +
                           Constants.RegexWhiteSpace.Replace(soQuestion.FriendlyName, "");

            //Create the View Definition
            var viewGen =
                new ViewGenerator(SourceCode.Forms.Authoring.ViewType.CaptureList, ViewCreationOption.DefaultOptIn, null);

            // Only the SmartObject's list columns are opted into the generated view.
            OptInProperties(viewGen, soQuestion, soQuestion.ListColumns.ToArray());

            ViewDefinition = GenerateView(viewGen, friendlyName, viewName, soQuestion.SystemName);

            var questionView = CreateIntermediateView(ViewDefinition, appAdmin);
            // The view's GetList call is added again below in the load rule, where it is given an
            // ascending SortBy order.
            RemoveDefaultGetListFromInit(ViewDefinition);
            SetStandardListViewProperties(ViewDefinition);

            var hiddenIDData = ControlCreator.CreateDataLabel("hidden QuestionID Data Label", false);
            // The hidden ID label is registered under the key "ID Data Label", but the HasOptions
            // label created next is not registered here.
            questionView.ControlDefinitionIds.Add("ID Data Label", hiddenIDData.Guid);

            var hiddenHasOptionsControl = ControlCreator.CreateDataLabel("hidden HasOptions Data Label", false);
            //Toolbar buttons
            var refreshButton = ControlCreator.CreateToolbarButton(questionView, "Refresh", "refresh", true);
            var editButton = ControlCreator.CreateToolbarButton(questionView, "Edit", "edit", false);

            var toolbarControls = new List<Control>
            {
                refreshButton,
                editButton,
                hiddenIDData,
                ControlCreator.CreateRowCount(RuleHelper.GetFieldID(ViewDefinition.Sources, soQuestion.ListColumns[0]), ViewDefinition.Expressions),
                hiddenHasOptionsControl
            };
            AddToolbarControls(ViewDefinition, toolbarControls);

            StoreDetails(ViewDefinition, questionView, appAdmin.AppComponentType, soQuestion, ViewType.ListEditable, ViewSubType.ListStandard, viewName);

            // On load, the view runs its internal GetList method sorted ascending by the SortBy
            // property, appended to the load rule's last handler without conditions.
            var viewrulenameLoad = AddViewruleLoad(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events);
            var executeGetList = RuleHelper.ExecuteInternalMethod(RuleType.View, "GetList", ViewDefinition.Guid);
            RuleHelper.SortBy(executeGetList.Properties, PropertyExpressionSourceType.View, "SortBy", SortDirection.Ascending);
            RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, viewrulenameLoad)
                .Actions.Add(executeGetList);

            // Both hidden label GUIDs are handed to the refresh rule helper alongside the view
            // identity.
            var viewrulenameRefresh = AddViewruleRefresh(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events, new List<Guid> {hiddenIDData.Guid, hiddenHasOptionsControl.Guid});
            // The refresh rule is registered under its own RuleName value; Update later finds it
            // in the events by the name "viewrule Refresh".
            questionView.EventDefinitionIds.Add(viewrulenameRefresh.Properties["RuleName"], viewrulenameRefresh.DefinitionGuid);

            //Enable or disable edit button depending on whether there are items listed

            var disableViewrule = AddEnableOrDisableItems(false, new List<Guid> {editButton.Guid}, ViewDefinition.Name, ViewDefinition.Guid);
            ViewDefinition.Events.Add(disableViewrule);
            var enableViewrule = AddEnableOrDisableItems(true, new List<Guid> {editButton.Guid}, ViewDefinition.Name,
                ViewDefinition.Guid);
            ViewDefinition.Events.Add(enableViewrule);

            // the viewrule to open edit dialog 
            var viewrulenameOpenDetail = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Open Detail", ViewDefinition.Name, ViewDefinition.Guid);
            ViewDefinition.Events.Add(viewrulenameOpenDetail);
            var formUpdateQuestion = _iApp.GetForm(FormType.Update, "Question");
            // Opens the Update Question form as a subform, passing the hidden ID label's value as
            // InstanceID, with the subform height then set to 280.
            var eventOpenQuestion = RuleHelper.OpenSubform(RuleType.View, "Question", formUpdateQuestion.Guid, "InstanceID", hiddenIDData.Guid);
            RuleHelper.OverwriteProperty("SubformHeight", "280", eventOpenQuestion.Properties);


            //temporary workaround for defect 117642
            var mapping12 = RuleHelper.CreateBasicMapping(MappingTargetType.Service, soQuestion.IDColumn,
                    MappingSourceType.Control, hiddenIDData.Guid.ToString(),
                    guid: Guid.Empty);
            // The mapping from the hidden ID label to the SmartObject's ID column is tied to the
            // same subform GUID as the open action.
            mapping12.TargetSubFormGuid = eventOpenQuestion.SubFormGuid;
            eventOpenQuestion.Parameters.Add(mapping12);

            RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, viewrulenameOpenDetail).Actions.Add(eventOpenQuestion);

            var eventWhenEditClicked =
                RuleHelper.WhenControlClicked(RuleType.View, ViewDefinition.Guid, ViewDefinition.Name, editButton);
            ViewDefinition.Events.Add(eventWhenEditClicked);
            // The Edit click rule is registered in the view's event IDs, and its DefinitionGuid is
            // passed to the double-click rule below.
            questionView.EventDefinitionIds.Add(eventWhenEditClicked.Properties["RuleName"], eventWhenEditClicked.DefinitionGuid);
            RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, eventWhenEditClicked)
                .Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, viewrulenameOpenDetail.DefinitionGuid));

            var eventWhenRefreshClicked =
                RuleHelper.WhenControlClicked(RuleType.View, ViewDefinition.Guid, ViewDefinition.Name, refreshButton);
            ViewDefinition.Events.Add(eventWhenRefreshClicked);
            RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, eventWhenRefreshClicked)
                .Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, viewrulenameRefresh.DefinitionGuid));

            //Add when view is clicked event that update edit button properties 
            var eventViewrulenameSelect = AddWhenViewIsClicked(questionView, RuleHelper.GetFieldID(ViewDefinition.Sources, soQuestion.IDColumn));

            var targetID = RuleHelper.GetFieldID(ViewDefinition.Sources, soQuestion.IDColumn);
            var getInitiator = RuleHelper.CreateBasicMapping(
                MappingTargetType.Control, hiddenIDData.Guid.ToString(),
                MappingSourceType.Property, targetID.ToString(),
                Guid.Empty);

            // This assumes the click event comes back with at least one handler holding at least
            // one action; the mapping makes selecting a row copy its ID into the hidden ID label.
            eventViewrulenameSelect.Handlers[0].Actions[0].Parameters.Add(getInitiator);


            // The view's sources must contain a "HasOptions" field for this lookup to find a field
            // ID.
            var targetHasOptionsID = RuleHelper.GetFieldID(ViewDefinition.Sources, "HasOptions");
            var getHasOptions = RuleHelper.CreateBasicMapping(
                MappingTargetType.Control, hiddenHasOptionsControl.Guid.ToString(),
                MappingSourceType.Property, targetHasOptionsID.ToString(),
                Guid.Empty);

            eventViewrulenameSelect.Handlers[0].Actions[0].Parameters.Add(getHasOptions);

            // The select event is added to the view only after both mappings have been appended to
            // it.
            ViewDefinition.Events.Add(eventViewrulenameSelect);

            //Add when view is double clicked event that opens the edit view
            ViewDefinition.Events.Add(SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListViewBase.AddStandardWhenViewIsDoubleClicked(
                eventViewrulenameSelect.DefinitionGuid, eventWhenEditClicked.DefinitionGuid, ViewDefinition.Guid,
                ViewDefinition.Name));

            //Add the When [primary control] is Xted [call additional event that show other controls]
            var eventWhenPrimaryChanged = RuleHelper.WhenXIsChanged(RuleType.View, "When " + hiddenIDData.Name + " is Changed",
                RuleType.View, ViewDefinition.Name, EventSourceType.Control, hiddenIDData.Guid);
            questionView.EventDefinitionIds.Add("WhenPrimaryChanged", eventWhenPrimaryChanged.DefinitionGuid);
            ViewDefinition.Events.Add(eventWhenPrimaryChanged);
            // Handlers.Add returns the new handler's index, which is used to attach the condition
            // and the action. If the hidden ID has a value, Edit is enabled; otherwise the Else
            // handler disables it.
            int iIfIndex = eventWhenPrimaryChanged.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            eventWhenPrimaryChanged.Handlers[iIfIndex].Conditions.Add(RuleHelper.IfControlSpecified(RuleType.View, hiddenIDData.Guid));
            eventWhenPrimaryChanged.Handlers[iIfIndex].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, enableViewrule.DefinitionGuid));
            iIfIndex = eventWhenPrimaryChanged.Handlers.Add(RuleHelper.NewElseHandler(RuleType.View));
            eventWhenPrimaryChanged.Handlers[iIfIndex].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, disableViewrule.DefinitionGuid));


            //Apply Standard Items

            ApplyStandards(false, false, ViewDefinition, questionView);

            //Ability to assign OnChange Events to Control within the current view
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);

            //Last Step
            _iView.Category = _iApp.FormatCategory(CategoryType.Administration, CategoryType.Views);
        }

        /// <summary>
        /// The stored definition is fetched using the GUID of the current ViewDefinition, and it
        /// replaces the in-memory definition before any events are read.
        /// </summary>
        public override void Update()
        {
            // Do not override the SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ViewBase.Create method here, as we still need base SurveyBase.CreateForm to run.
            // Update means the view was generated already without Questions and the questions view has to be created now.
            // BUT for the Update path, since we are not running the SurveyBase.CreateForm codes, ViewDefinition is a null,
            // that's why we need to run these statements to get a ViewDefinition!
            ViewDefinition = new View(ConnectionSettings.FormsManager.GetViewDefinition(ViewDefinition.Guid));

            var formUpdateQuestion = _iApp.GetForm(FormType.Update, "Question");
            // Finds the view event whose DefinitionGuid matches the Update Question form's
            // "formrule Close" entry, then appends a call to the list's refresh rule so that
            // closing that form reloads the list. FirstOrDefault yields null when no event
            // matches.
            var onQuestionClose = ViewDefinition.Events.Cast<Event>().FirstOrDefault(ev => ev.DefinitionGuid == formUpdateQuestion.EventDefinitionIds["formrule Close"]);
            RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, onQuestionClose).Actions.Add(
                RuleHelper.ExecuteAnotherRule(RuleType.View, (RuleHelper.GetEventByRuleName("viewrule Refresh", ViewDefinition.Events).DefinitionGuid)));
        }
        #endregion
    }
}
