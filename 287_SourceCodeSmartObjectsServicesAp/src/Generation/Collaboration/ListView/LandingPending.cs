/*
 * Builds the definition of a read-only list view of pending items for a collaboration app's
 * primary SmartObject, and records each control, parameter and rule it adds on an intermediate
 * view object. Create does all of this in one fixed order: generate the view from the chosen
 * columns, adjust labels and list properties, add hidden data labels and toolbar buttons, then add
 * the load, state, enable/disable, refresh, open-detail and click rules, authorization, and extra
 * load parameters. Later steps look up controls, parameter keys and rule names made by earlier
 * ones, so reordering can break those lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Collaboration.ListView
{

    internal class LandingPending : Base.ListViewBase
    {
        /// <summary>
        /// Set once in the constructor by casting the creator's app, so any app that is not a
        /// CollaborationApp makes the constructor throw.
        /// </summary>
        protected CollaborationApp _iApp;

        internal LandingPending(AppCreator appCreator)
            : base(appCreator)
        {
            _iApp = (CollaborationApp)appCreator.IApp;
        }

        public override void Create()
        {
            IntermediateAppComponent iAppComponent = _iApp.GetAppComponent(AppComponentType.AppPrimary);
            IntermediateSmartObject iSmartObject = _iApp.GetSmartObjectByType(AppComponentType.AppPrimary);
            string name = "LandingPending";
            string title = "Pending Items Landing";
            string description = _iApp.DisplayName + " " + title + " List";
            string viewGuid = _iApp.NameSpace + "." + _iApp.SystemName + ".ListView." + name;
            Forms.Utilities.ViewGenerator viewGenerator = new Forms.Utilities.ViewGenerator(Forms.Authoring.ViewType._List);

            List<string> columnList = new List<string>();
            // Takes at most the first two list columns: after the first add i becomes 2 and the
            // loop goes on, and after the second i becomes 3 and it breaks. With fewer columns it
            // takes them all, so the view shows between two and four columns.
            int i = 1;
            foreach (string column in iSmartObject.ListColumns)
            {
                columnList.Add(column);
                i++;
                if (i > 2)
                    break;
            }
            columnList.Add("ApprovalStatus");
            columnList.Add("Stage");

            // Only the columns listed here are opted in, which is why the "ApprovalStatus Label"
            // and "Stage Label" lookups further down can find their controls.
            OptInProperties(viewGenerator, iSmartObject, columnList.ToArray());

            ViewDefinition = GenerateView(viewGenerator, description, viewGuid, iSmartObject.SystemName);

            RemoveDefaultGetListFromInit(ViewDefinition);
            IntermediateView iView = CreateIntermediateView(ViewDefinition, iAppComponent);
            // Adds a text parameter "Valid" with default "Yes" and stores its Guid under the same
            // key; the keys of this map are later passed to the navigation to the overview form.
            iView.ParameterDefinitionIds.Add("Valid", ViewDefinition.Parameters.Add("Valid", Forms.Authoring.ParameterDataType.Text, "Yes").Guid);

            SetStandardListViewProperties(ViewDefinition);

            Forms.Authoring.Control listControl = GetViewControl(ViewDefinition);
            // Drops the PageSize property from the list control.
            listControl.Properties.Remove(listControl.Properties.Cast<Forms.Authoring.Property>().FirstOrDefault(p => p.Name == "PageSize"));

            Helpers.RuleHelper.OverwriteProperty("Text", "Action To Approve", Helpers.RuleHelper.GetControl("ApprovalStatus Label", ViewDefinition.Controls).Properties);
            Helpers.RuleHelper.OverwriteProperty("Text", "Status", Helpers.RuleHelper.GetControl("Stage Label", ViewDefinition.Controls).Properties);

            // hidden controls
            Forms.Authoring.Control idDataHiddenControl = ControlCreator.CreateDataLabel("hidden " + iSmartObject.IDColumn + " Data Label", false);
            // Stored under the key "ID Data Label" so the open rule can map its Guid to the
            // InstanceID context value.
            iView.ControlDefinitionIds.Add("ID Data Label", idDataHiddenControl.Guid);
            // This label and the next one are passed both to the refresh rule and to the
            // authorization call.
            Forms.Authoring.Control toolbarRefreshHidden = ControlCreator.CreateDataLabel("hidden ListDefaultAuth Data Label", false);
            Forms.Authoring.Control dataRefreshHidden = ControlCreator.CreateDataLabel("hidden UserAuth Data Label", false);

            //toolbar buttons
            Forms.Authoring.Control viewToolBarButton = ControlCreator.CreateToolbarButton(iView, "Refresh", "refresh", true);
            // The button titled "View" is held in refreshToolBarButton, and it is this button that
            // the enable/disable rules and the authorization call target.
            Forms.Authoring.Control refreshToolBarButton = ControlCreator.CreateToolbarButton(iView, "View", "load", false);

            // add controls
            List<Forms.Authoring.Control> newControls = new List<Forms.Authoring.Control>()
            {
                viewToolBarButton,
                refreshToolBarButton,
                idDataHiddenControl,
                ControlCreator.CreateRowCount(Helpers.RuleHelper.GetFieldID(ViewDefinition.Sources, iSmartObject.ListColumns[0]), ViewDefinition.Expressions),
                toolbarRefreshHidden,
                dataRefreshHidden
            };
            // The row count is bound to the field of the first list column, so the SmartObject
            // needs at least one list column here.
            AddToolbarControls(ViewDefinition, newControls);

            StoreDetails(ViewDefinition, iView, iAppComponent.AppComponentType, iSmartObject, ViewType.ListReadonly, ViewSubType.ListLanding, viewGuid);

            iView.ObjectName = name;

            Forms.Authoring.Eventing.Event viewInitEvent = AddViewruleLoad(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events);
            // Rules are registered by their RuleName property, so each rule name must be unique
            // within the view.
            iView.EventDefinitionIds.Add(viewInitEvent.Properties["RuleName"], viewInitEvent.DefinitionGuid);

            ViewDefinition.Events.Add(AddListViewruleCheckState(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Canvas, viewInitEvent));

            //disable and enable the View toolbar button
            List<Guid> modifyToolbarButtons = new List<Guid>() { refreshToolBarButton.Guid };
            // Both the disable and the enable rule act on the same list holding only the "View"
            // button.
            var disableRule = AddEnableOrDisableItems(false, modifyToolbarButtons, ViewDefinition.Name, ViewDefinition.Guid);
            ViewDefinition.Events.Add(disableRule);
            iView.EventDefinitionIds.Add(disableRule.Properties["RuleName"], disableRule.DefinitionGuid);
            var enableRule = AddEnableOrDisableItems(true, modifyToolbarButtons, ViewDefinition.Name, ViewDefinition.Guid);
            ViewDefinition.Events.Add(enableRule);
            iView.EventDefinitionIds.Add(enableRule.Properties["RuleName"], enableRule.DefinitionGuid);

            var refreshUnboundRule = AddViewruleRefresh(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events, new List<Guid>() { toolbarRefreshHidden.Guid, idDataHiddenControl.Guid, dataRefreshHidden.Guid });
            // store refresh rule
            iView.EventDefinitionIds.Add(refreshUnboundRule.Properties["RuleName"], refreshUnboundRule.DefinitionGuid);

            // Click handlers below find this rule by its exact name, so renaming it means changing
            // the matching AddUnboundRuleToButtonClick call too.
            Forms.Authoring.Eventing.Event openRule = Helpers.RuleHelper.NewUnboundRule(RuleType.View, "viewrule Open Read Only Detail", ViewDefinition.Name, ViewDefinition.Guid);
            iView.EventDefinitionIds.Add(openRule.Properties["RuleName"], openRule.DefinitionGuid);
            ViewDefinition.Events.Add(openRule);

            int viewIfx = openRule.Handlers.Add(Helpers.RuleHelper.NewIfHandler(RuleType.View));
            // Navigates to the first form of type AppOverview, passing the view's parameter keys,
            // which at this point hold only "Valid".
            Forms.Authoring.Eventing.Action viewOpenAction = Helpers.RuleHelper.NavigateToForm(RuleType.View, _iApp.GetFormsByType(FormType.AppOverview).FirstOrDefault().Guid, iView.ParameterDefinitionIds.Keys.ToArray());
            viewOpenAction.Parameters.Add(Helpers.RuleHelper.CreateBasicMapping(Forms.Authoring.Eventing.MappingTargetType.Context, "InstanceID", Forms.Authoring.Eventing.MappingSourceType.Control, iView.ControlDefinitionIds["ID Data Label"].ToString()));
            openRule.Handlers[viewIfx].Actions.Add(viewOpenAction);

            ViewDefinition.Events.Add(AddWhenIDDataLabelChanges(iView));
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(iView, "Refresh ToolBar Button", "viewrule Refresh"));
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(iView, "View ToolBar Button", "viewrule Open Read Only Detail"));
            // Clicking a row uses the field of the view's ID column.
            ViewDefinition.Events.Add(AddWhenViewIsClicked(iView, Helpers.RuleHelper.GetFieldID(ViewDefinition.Sources, iView.IDColumnName)));
            ViewDefinition.Events.Add(AddStandardWhenViewIsDoubleClicked("When View ToolBar Button is Clicked", iView));

            // Add authorization
            _iApp.AddCollaborationAuthorization(ViewDefinition, viewInitEvent, toolbarRefreshHidden.Guid, dataRefreshHidden.Guid, refreshToolBarButton.Guid);

            // Takes whatever handler is last on the load event after the authorization call, and
            // adds two parameters to that handler's first action.
            viewIfx = viewInitEvent.Handlers.Count - 1;
            // Restricts what the load action returns by setting the PendingApproval parameter to
            // "Yes".
            viewInitEvent.Handlers[viewIfx].Actions[0].Parameters.Add(Helpers.RuleHelper.CreateValueMapping(Forms.Authoring.Eventing.MappingTargetType.Parameter, "PendingApproval", "Yes"));

            // Passes the current user's fully qualified name as ModifiedByUniqueName.
            viewInitEvent.Handlers[viewIfx].Actions[0].Parameters.Add(Helpers.RuleHelper.CreateBasicMapping(Forms.Authoring.Eventing.MappingTargetType.Parameter, "ModifiedByUniqueName", Forms.Authoring.Eventing.MappingSourceType.System, SystemVariable.CurrentUserFQN.ToString()));

            ApplyStandards(false, true, ViewDefinition, iView);

            // Runs after every control has been added, so on-change events are filled in for the
            // full control set.
            Helpers.RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);

            // Sets the category on the inherited _iView field, not on the local iView, by
            // appending "\Views" to the app category.
            _iView.Category = _iApp.Category + "\\Views";
        }
    }
}
