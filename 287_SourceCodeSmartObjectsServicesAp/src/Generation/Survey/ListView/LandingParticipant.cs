/*
 * Generates a read-only list view over the Participant smart object that shows the survey entries
 * still waiting to be completed, filtered by the current user's email. Create reads the app
 * component and the Participant and Header smart objects from the intermediate app, then generates
 * the view definition. It records the definition as an intermediate view, trims grid and view
 * properties, and adds toolbar buttons and hidden data labels. Finally it wires the rules.
 * Clicking a row fills the hidden labels with the header and participant IDs; those values toggle
 * the Complete Survey button and become the form parameters when a row is double clicked or the
 * button is pressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Framework;
using SourceCode.HostClientAPI;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using SourceCode.SmartObjects.Services.AppWizard.Intermediate;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ListView
{
    #region LandingParticipant

    /// <summary>
    /// Landing list for survey participants; all of its work happens in Create, which relies on the
    /// base class's app state and helper methods.
    /// </summary>
    internal class LandingParticipant : ListViewBase
    {
        internal LandingParticipant(AppCreator appCreator) : base(appCreator)
        {
        }

        /// <summary>
        /// Steps depend on each other in order: ViewDefinition must exist before anything is stored
        /// or wired, every control must be added before the final on-change pass, and the rules
        /// refer to each other by DefinitionGuid.
        /// </summary>
        public override void Create()
        {
            IntermediateAppComponent iaComponent = _iApp.GetAppComponent(AppComponentType.AppSurveyParticipant);
            IntermediateSmartObject iSmo = _iApp.GetSmartObjectByObjectName("Participant");
            IntermediateSmartObject isoHeader = _iApp.GetSmartObjectByObjectName("Header");

            // the standard function to create a viewname
            string displayName = ((_iApp.DisplayName != iSmo.FriendlyName) ? _iApp.DisplayName + " " : "") + iSmo.FriendlyName + " Landing List";
            // The app prefix is dropped only when it equals the friendly name. For example,
            // "Feedback" and "Participant" give "Feedback Participant Landing List", while
            // "Participant" and "Participant" give "Participant Landing List".
            string viewname = _iApp.NameSpace + "." + _iApp.SystemName + ".ListView.LandingParticipant";

            ViewGenerator vg = new ViewGenerator(SourceCode.Forms.Authoring.ViewType.ListView, ViewCreationOption.RenderGridAndSetDoubleClick);
            // The Header ID column and FirstAccessedOn are opted in as view properties, so later
            // steps can look up their field IDs in ViewDefinition.Sources.
            OptInProperties(vg, iSmo, isoHeader.IDColumn, "FirstAccessedOn");

            ViewDefinition = GenerateView(vg, displayName, viewname, iSmo.SystemName);

            // create the viewBasic which keeps some track of this page for later
            IntermediateView iViewBasic = CreateIntermediateView(ViewDefinition, iaComponent);
            // Records the view as a read-only landing list, so later steps can find it by type and
            // subtype.
            StoreDetails(ViewDefinition, iViewBasic, iaComponent.AppComponentType, iSmo, ViewType.ListReadonly, ViewSubType.ListLanding, viewname);
            iViewBasic.ObjectName = "LandingParticipant";

            GridLayout body = GetBodyGridLayout(ViewDefinition.Canvas);
            // The first body grid column is sized to 75% of the width.
            body.Columns[0].Size = "75%";

            // Each parameter is added to the definition, and its Guid is stored under the same
            // name in the intermediate view.
            iViewBasic.ParameterDefinitionIds.Add("AppHost", ViewDefinition.Parameters.Add("AppHost", ParameterDataType.String, "").Guid);
            iViewBasic.ParameterDefinitionIds.Add("ApplicationTypeID", ViewDefinition.Parameters.Add("ApplicationTypeID", ParameterDataType.String, "").Guid);

            // Overwrite some of the grid list props
            Control gridControl = RuleHelper.GetControl("HeaderID List Display", ViewDefinition.Controls);
            RuleHelper.OverwriteProperty("DataType", "Guid", gridControl.Properties);
            gridControl.Properties.Remove(gridControl.Properties.Cast<Property>().FirstOrDefault(p => p.Name == "DataSourceType"));
            gridControl.Properties.Remove(gridControl.Properties.Cast<Property>().FirstOrDefault(p => p.Name == "Text"));

            SetStandardListViewProperties(ViewDefinition);

            Control viewControl = GetViewControl(ViewDefinition);
            viewControl.Properties.Remove(viewControl.Properties.Cast<Property>().FirstOrDefault(p => p.Name == "PageSize"));

            // Add a hidden data label for the ID of this View so that we can specify its workstates
            Control hiddenDataLabel = ControlCreator.CreateDataLabel("hidden HeaderID Data Label", false);
            // Stored under "ID Data Label" so other generated parts can look up this label when
            // setting workstates.
            iViewBasic.ControlDefinitionIds.Add("ID Data Label", hiddenDataLabel.Guid);

            Control hiddenParticipantDataLabel = ControlCreator.CreateDataLabel("hidden ParticipantID Data Label", false);

            // Toolbar Buttons
            Control buttonReload = ControlCreator.CreateToolbarButton(iViewBasic, "Refresh", "refresh", true);
            Control buttonOpenForm = ControlCreator.CreateToolbarButton(iViewBasic, "Complete Survey", "edit", false);

            // Create toolbar/HiddenData Controls
            List<Control> controls = new List<Control>() {buttonReload, buttonOpenForm, hiddenDataLabel, ControlCreator.CreateRowCount(RuleHelper.GetFieldID(ViewDefinition.Sources, "FirstAccessedOn"), ViewDefinition.Expressions), hiddenParticipantDataLabel};
            AddToolbarControls(ViewDefinition, controls);

            // The unfiltered GetList run at init is removed here because the load rule below runs
            // a filtered one instead; leaving both would run GetList twice, the first time without
            // the filter.
            RemoveDefaultGetListFromInit(ViewDefinition);

            // replace the getlist we just removed with a filtered one
            Event viewruleLoad = AddViewruleLoad(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events);
            iViewBasic.EventDefinitionIds.Add(viewruleLoad.Properties["RuleName"], viewruleLoad.DefinitionGuid);
            Action filterGetListAction = RuleHelper.ExecuteInternalMethod(RuleType.View, "GetList", ViewDefinition.Guid);
            // The GetList Email parameter is filled from the signed-in user's email system
            // variable, so each user sees only their own rows.
            filterGetListAction.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "Email", MappingSourceType.SystemVariable, SystemVariable.CurrentUserEmail.ToString(), Guid.Empty));
            // Rows are kept only where CompletedOn and SurveyInstanceCompletedOn are both blank
            // and HeaderID is not blank. The first data source must contain all three fields.
            And nd = new And(new Expression[]
            {
                new IsBlank(new PropertyExpression(PropertyExpressionSourceType.Field, ViewDefinition.Sources[0].Fields.Cast<Field>().FirstOrDefault(f => f.FieldName == "CompletedOn").Guid.ToString(), ExpressionType.IsNotExpression)),
                new IsBlank(new PropertyExpression(PropertyExpressionSourceType.Field, ViewDefinition.Sources[0].Fields.Cast<Field>().FirstOrDefault(f => f.FieldName == "SurveyInstanceCompletedOn").Guid.ToString(), ExpressionType.IsNotExpression)),
                new IsNotBlank(new PropertyExpression(PropertyExpressionSourceType.Field, ViewDefinition.Sources[0].Fields.Cast<Field>().FirstOrDefault(f => f.FieldName == "HeaderID").Guid.ToString(), ExpressionType.IsNotBlank))
            });
            RuleHelper.SetListMethodFilterProperty(filterGetListAction.Properties, true, nd);
            // Sorted by FirstAccessedOn in ascending order, so the earliest-accessed entries come
            // first.
            RuleHelper.SortBy(filterGetListAction.Properties, PropertyExpressionSourceType.Property, "FirstAccessedOn", SortDirection.ASC);
            RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, viewruleLoad).Actions.Add(filterGetListAction);

            // The refresh rule is given the hidden ID label, and the Refresh button below reuses
            // it by DefinitionGuid.
            Event viewreload = AddViewruleRefresh(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events, new List<Guid>
            {
                hiddenDataLabel.Guid
            });
            iViewBasic.EventDefinitionIds.Add(viewreload.Properties["RuleName"], viewreload.DefinitionGuid);

            // Two separate rules disable and enable Complete Survey; the hidden-label change rule
            // runs them.
            Event disableToolbarButtons = AddEnableOrDisableItems(false, new List<Guid> {buttonOpenForm.Guid}, ViewDefinition.Name, ViewDefinition.Guid);
            ViewDefinition.Events.Add(disableToolbarButtons);

            Event enableToolbarButtons = AddEnableOrDisableItems(true, new List<Guid> {buttonOpenForm.Guid}, ViewDefinition.Name, ViewDefinition.Guid);
            ViewDefinition.Events.Add(enableToolbarButtons);

            // add a custom view item double click
            Event viewruleDblClk = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Open Detail", ViewDefinition.Name, ViewDefinition.Guid);
            ViewDefinition.Events.Add(viewruleDblClk);

            // The ParticipantResponse redirect form must already exist in the intermediate app,
            // because its Guid is needed here.
            Guid frmId = _iApp.GetForm(FormType.Redirect, "ParticipantResponse").Guid;        // ID of the Form to open on double click
            Action actionNavigateToView = RuleHelper.NavigateToForm(RuleType.View, frmId);
            // The form receives InstanceID from the hidden header label and ParticipantID from the
            // hidden participant label, so both labels must be filled by the click rule first.
            actionNavigateToView.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.FormParameter, "InstanceID", MappingSourceType.Control, hiddenDataLabel.Guid.ToString(), Guid.Empty));
            actionNavigateToView.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.FormParameter, "ParticipantID", MappingSourceType.Control, hiddenParticipantDataLabel.Guid.ToString(), Guid.Empty));
            RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, viewruleDblClk).Actions.Add(actionNavigateToView);

            Event whenBtnClicked = RuleHelper.WhenControlClicked(RuleType.View, ViewDefinition.Guid, ViewDefinition.Name, buttonOpenForm);
            ViewDefinition.Events.Add(whenBtnClicked);
            iViewBasic.EventDefinitionIds.Add(whenBtnClicked.Properties["RuleName"], whenBtnClicked.DefinitionGuid);
            // The button does not navigate on its own; it runs the double-click rule so that both
            // paths share one navigation action.
            RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, whenBtnClicked).Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, viewruleDblClk.DefinitionGuid));

            Event whenBtnClicked2 = RuleHelper.WhenControlClicked(RuleType.View, ViewDefinition.Guid, ViewDefinition.Name, buttonReload);
            ViewDefinition.Events.Add(whenBtnClicked2);
            RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, whenBtnClicked2).Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, viewreload.DefinitionGuid));

            // setup standard onview is clicked event
            Event viewIsClicked = AddWhenViewIsClicked(iViewBasic, RuleHelper.GetFieldID(ViewDefinition.Sources, isoHeader.IDColumn));
            // The row-click rule's first handler's first action is extended to copy the
            // Participant ID column into the hidden participant label, alongside the Header ID it
            // already maps.
            viewIsClicked.Handlers[0].Actions[0].Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.DataLabel, hiddenParticipantDataLabel.Guid.ToString(), MappingSourceType.ViewField, RuleHelper.GetFieldID(ViewDefinition.Sources, iSmo.IDColumn).ToString(), Guid.Empty));
            ViewDefinition.Events.Add(viewIsClicked);
            // Double click is built from the click rule and the Complete Survey button rule, so it
            // is added after both exist.
            ViewDefinition.Events.Add(AddStandardWhenViewIsDoubleClicked(viewIsClicked.DefinitionGuid, whenBtnClicked.DefinitionGuid, ViewDefinition.Guid, ViewDefinition.Name));

            Event whenChanged = RuleHelper.WhenXIsChanged(RuleType.View, "When " + hiddenDataLabel.Name + " is Changed", RuleType.View, ViewDefinition.Name, EventSourceType.DataLabel, hiddenDataLabel.Guid);
            ViewDefinition.Events.Add(whenChanged);

            // Handlers.Add returns the new handler's index; the If handler enables the button when
            // the hidden ID label has a value.
            int ifHandlerIndex = whenChanged.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            whenChanged.Handlers[ifHandlerIndex].Conditions.Add(RuleHelper.IfControlSpecified(RuleType.View, hiddenDataLabel.Guid));
            whenChanged.Handlers[ifHandlerIndex].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, enableToolbarButtons.DefinitionGuid));

            // The Else handler covers an empty label, for example before any row is selected, and
            // disables the button.
            ifHandlerIndex = whenChanged.Handlers.Add(RuleHelper.NewElseHandler(RuleType.View));
            whenChanged.Handlers[ifHandlerIndex].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, disableToolbarButtons.DefinitionGuid));

            #region StandardView

            ApplyStandards(false, true, ViewDefinition, iViewBasic);
            // Runs after every control and event has been added, so that any control without an
            // on-change event still gets one.
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);

            #endregion

            #region DeployDetails

            // The category is built from the Views and Participant category types and set on the
            // base class's _iView.
            _iView.Category = _iApp.FormatCategory(CategoryType.Views, CategoryType.Participant);

            #endregion
        }
    }

    #endregion
}
