/*
 * Builds a read-only list view of the app's primary records that the current user has created but
 * not yet submitted, along with its toolbar, rules and registration. Create gets the primary
 * component and SmartObject from the collaboration app and generates the view definition, which
 * every later step changes. It then fills the intermediate view's ControlDefinitionIds and
 * EventDefinitionIds dictionaries. Later steps read the ID data label and the "viewrule Refresh"
 * rule back from these by name, so those entries must be added first. Delete confirms, opens the
 * delete form as a subform and refreshes the list. Edit and double-click navigate to the submit
 * form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Collaboration.ListView
{
    internal class LandingDraft : ListViewBase
    {
        /// <summary>
        /// Set in the constructor by casting appCreator.IApp, so building this view for an app of
        /// any other type throws an InvalidCastException at construction.
        /// </summary>
        protected CollaborationApp _iApp;

        internal LandingDraft(AppCreator appCreator) : base(appCreator)
        {
            _iApp = (CollaborationApp)appCreator.IApp;
        }

        public override void Create()
        {
            // The component and the SmartObject both come from AppPrimary. The SmartObject's
            // ListColumns decide the opted-in columns, and its first entry drives the row count,
            // so at least one list column is assumed.
            IntermediateAppComponent ac = _iApp.GetAppComponent(AppComponentType.AppPrimary);
            IntermediateSmartObject iso = _iApp.GetSmartObjectByType(AppComponentType.AppPrimary);

            //default view name
            const string vName = "LandingDraft";
            // With DisplayName "Exp", the caption becomes "Exp Draft Landing List". With NameSpace
            // "Ns" and SystemName "Exp", the full name becomes "Ns.Exp.ListView.LandingDraft".
            string label = "Draft Landing";

            //default view display name
            string caption = $"{_iApp.DisplayName} {label} List";

            //default full name
            string name = $"{_iApp.NameSpace}.{_iApp.SystemName}.ListView.{vName}";

            // OptIn creation means only the properties passed to OptInProperties on the next line
            // appear in the generated list.
            var vGenerator = new ViewGenerator(SourceCode.Forms.Authoring.ViewType.ListReadonly, ViewCreationOption.OptIn);

            ViewBase.OptInProperties(vGenerator, iso, iso.ListColumns.ToArray());

            // Assigns ViewDefinition, the shared object that all following steps modify in place.
            ViewDefinition = GenerateView(vGenerator, caption, name, iso.SystemName);

            //update Init since the list was generated with a default property setting
            ViewBase.RemoveDefaultGetListFromInit(ViewDefinition);

            //Create default intermediate view
            IntermediateView iView = ViewBase.CreateIntermediateView(ViewDefinition, ac);

            //Set standard view properties
            SetStandardListViewProperties(ViewDefinition);

            //Remove page size property
            var vc = GetViewControl(ViewDefinition);
            // Properties is read through Cast, so the PageSize entry is found by name and not by
            // type.
            vc.Properties.Remove(
                vc.Properties.Cast<SourceCode.Forms.Authoring.Property>().FirstOrDefault(p => p.Name == "PageSize"));

            // hidden ID Data Label
            var iDataLabel = ControlCreator.CreateDataLabel($"hidden {iso.IDColumn} Data Label", false);

            //# Add data label to intermediate view.
            iView.ControlDefinitionIds.Add("ID Data Label", iDataLabel.Guid);

            //toolbar buttons
            var btnRefresh = ControlCreator.CreateToolbarButton(iView, "Refresh", "refresh", true);
            // Edit and Delete are created disabled, while Refresh starts enabled. The two
            // enable/disable rules built further down switch Edit and Delete on and off.
            var btnEdit = ControlCreator.CreateToolbarButton(iView, "Edit", "edit", false);
            var btnDelete = ControlCreator.CreateToolbarButton(iView, "Delete", "delete", false);

            // The row count is bound to the field ID of the first list column, found through the
            // view's sources.
            var toolbarControls = new List<SourceCode.Forms.Authoring.Control>
            {
                //Add toolbar controls
                btnRefresh,
                btnEdit,
                btnDelete,
                iDataLabel,
                //Add Row Count
                ControlCreator.CreateRowCount(RuleHelper.GetFieldID(ViewDefinition.Sources, iso.ListColumns[0]), ViewDefinition.Expressions)
            };

            ViewBase.AddToolbarControls(ViewDefinition, toolbarControls);

            // Records the view under the ListLandingDraft subtype and the full name built above.
            StoreDetails(ViewDefinition, iView, ac.AppComponentType, iso, ViewType.ListReadonly, ViewSubType.ListLandingDraft, name);

            iView.ObjectName = vName;

            //OnLoad 
            var evtViewOnLoad = ViewBase.AddViewruleLoad(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events);

            // Rules are keyed by their RuleName property, so later code can find them by name in
            // EventDefinitionIds.
            iView.EventDefinitionIds.Add(evtViewOnLoad.Properties["RuleName"], evtViewOnLoad.DefinitionGuid);

            //Add GetList rule
            ViewDefinition.Events.Add(AddListViewruleCheckState(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Canvas, evtViewOnLoad));

            //Execute rule
            ActionCollection actionsOnLoad = evtViewOnLoad.Handlers[0].Actions;
            // GetList was taken out of Init earlier, so this filtered call is the list's load on
            // open. It matches CreatedByUniqueName to the current user's FQN and IsSubmitted to
            // the literal "No".
            actionsOnLoad.Add(RuleHelper.ExecuteInternalMethod(RuleType.View, "GetList", ViewDefinition.Guid, new List<Mapping>{
                RuleHelper.CreateBasicMapping(MappingTargetType.WhereClause,"CreatedByUniqueName",MappingSourceType.SystemVariable,SystemVariable.CurrentUserFQN.ToString()),
                RuleHelper.CreateValueMapping(MappingTargetType.WhereClause, "IsSubmitted", "No")},
                new List<Mapping>()));

            //View On Change Rule Refresh
            // Note the following event will be tied to the refresh, updateview and togglecontrols rule.
            var evtRefreshRule = ViewBase.AddViewruleRefresh(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events, new List<Guid> { iDataLabel.Guid });

            // The Delete rule later reads the key "viewrule Refresh" from this dictionary. If this
            // rule's RuleName differs, that lookup throws KeyNotFoundException.
            iView.EventDefinitionIds.Add(evtRefreshRule.Properties["RuleName"], evtRefreshRule.DefinitionGuid);

            //View On Delete Rule 
            var evtViewrule_Delete = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Delete", iView.SystemName, iView.Guid);
            ViewDefinition.Events.Add(evtViewrule_Delete);

            // Registering by RuleName is what lets the Delete toolbar button bind to "viewrule
            // Delete" by name.
            iView.EventDefinitionIds.Add(evtViewrule_Delete.Properties["RuleName"], evtViewrule_Delete.DefinitionGuid);

            //delete confirmation
            int ifHandlerIndex = evtViewrule_Delete.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));

            // The confirmation is added first in the If handler, so opening the subform and
            // refreshing come after it.
            evtViewrule_Delete.Handlers[ifHandlerIndex].Actions.Add(RuleHelper.GetConfirmation(RuleType.View, "Delete Item", "This will permanently delete the record. Are you sure you want to delete this item?"));

            // The app must already hold a Delete form. If there is none, FirstOrDefault returns
            // null and reading Guid throws.
            Guid delformGuid = _iApp.GetFormsByType(FormType.Delete).FirstOrDefault().Guid;

            // Opens the delete form as an 800 by 150 subform, passing the hidden ID label's value
            // and the ApplicationID application variable.
            evtViewrule_Delete.Handlers[ifHandlerIndex].Actions.Add(RuleHelper.OpenSubform(RuleType.View, "Delete Related Records", "800", "150", delformGuid, new List<Mapping>{

                //Map InstanceID before the ApplicationID.     
                RuleHelper.CreateBasicMapping(MappingTargetType.Parameter,"InstanceID",MappingSourceType.ControlProperty,iDataLabel.Guid.ToString()),
                RuleHelper.CreateBasicMapping(MappingTargetType.Parameter,"ApplicationID",MappingSourceType.ApplicationVariable, "ApplicationID")
            }));

            //refresh the list
            evtViewrule_Delete.Handlers[ifHandlerIndex].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, iView.EventDefinitionIds["viewrule Refresh"]));

            //Any time the Refresh rule is triggered i.e. any time the data grid's data changes, we want to toggle edit / delete button
            List<Guid> lstDataGridondata_Ids = new List<Guid> {
                                btnEdit.Guid,
                                btnDelete.Guid};

            // This rule and the next target the same Edit and Delete buttons and differ only in
            // the boolean flag.
            var dataGridDataEnableRuleChanges = AddEnableOrDisableItems(false, lstDataGridondata_Ids, ViewDefinition.Name, ViewDefinition.Guid);
            ViewDefinition.Events.Add(dataGridDataEnableRuleChanges);
            iView.EventDefinitionIds.Add(dataGridDataEnableRuleChanges.Properties["RuleName"], dataGridDataEnableRuleChanges.DefinitionGuid);


            var dataGridDataDisableRuleChanges = AddEnableOrDisableItems(true, lstDataGridondata_Ids, ViewDefinition.Name, ViewDefinition.Guid);
            ViewDefinition.Events.Add(dataGridDataDisableRuleChanges);
            iView.EventDefinitionIds.Add(dataGridDataDisableRuleChanges.Properties["RuleName"], dataGridDataDisableRuleChanges.DefinitionGuid);

            //View On Open Detail Rule 
            var evtViewrule_OpenDetail = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Open Detail", ViewDefinition.Name, ViewDefinition.Guid);
            // Registration can come before adding to Events, since the dictionary only stores the
            // name-to-GUID pair.
            iView.EventDefinitionIds.Add(evtViewrule_OpenDetail.Properties["RuleName"], evtViewrule_OpenDetail.DefinitionGuid);
            ViewDefinition.Events.Add(evtViewrule_OpenDetail);

            //OpenDetail If for SubType
            ifHandlerIndex = evtViewrule_OpenDetail.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));

            // Open Detail Action.
            var evtActionOpenDetail = RuleHelper.NavigateToForm(RuleType.View, _iApp.GetFormsByType(FormType.Submit).FirstOrDefault().Guid, iView.ParameterDefinitionIds.Keys.ToArray());
            //Map GUID
            evtActionOpenDetail.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "InstanceID", MappingSourceType.ControlProperty, iView.ControlDefinitionIds["ID Data Label"].ToString()));

            // Navigation to the first Submit form carries InstanceID, read from the ID data label
            // that was registered earlier under "ID Data Label".
            evtViewrule_OpenDetail.Handlers[ifHandlerIndex].Actions.Add(evtActionOpenDetail);

            //ID Data Label On Change event
            ViewDefinition.Events.Add(AddWhenIDDataLabelChanges(iView));

            //Toolbar button(s) onclick
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(iView, "Refresh ToolBar Button", "viewrule Refresh"));
            // Binds each toolbar button's click to a rule looked up by its registered name, here
            // Open Detail for Edit.
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(iView, "Edit ToolBar Button", "viewrule Open Detail"));

            // The click rule is keyed to the field of the intermediate view's ID column.
            ViewDefinition.Events.Add(AddWhenViewIsClicked(iView, RuleHelper.GetFieldID(ViewDefinition.Sources, iView.IDColumnName)));
            ViewDefinition.Events.Add(AddStandardWhenViewIsDoubleClicked("When Edit ToolBar Button is Clicked", iView));

            //Toolbar Delete button
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(iView, "Delete ToolBar Button", "viewrule Delete"));

            ApplyStandards(false, true, ViewDefinition, iView);

            // Runs after all controls and events exist, so every control added above gets a system
            // on-change event if it lacks one.
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);

            // With app category "Sales", _iView's category becomes "Sales\Views".
            _iView.Category = $"{_iApp.Category}\\Views";
        }
    }
}
