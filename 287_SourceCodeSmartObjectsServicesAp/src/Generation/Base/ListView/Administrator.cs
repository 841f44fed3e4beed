/*
 * Builds an editable list view over the "Administrator" SmartObject for the app's administrator
 * component, then wires the rules that drive it. A load rule runs GetList filtered on IsDeleted
 * false and sorted by display name, and the init rule calls it. Toolbar buttons fire the refresh,
 * add, edit, delete and save rules, and further rules react to list items being added, changed or
 * removed and to clicks on the view. Create reads the administrator component and SmartObject from
 * _iApp first, so both must already exist in the app model. Order matters throughout: controls are
 * registered under string keys before the rules that read them back, and the save rule exists
 * before its actions are fetched by position and given audit-field mappings.
 */
#region using...
using System;
using System.Collections.Generic;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.Authoring;
using SourceCode.SmartObjects.Services.AppWizard.IntermediateClasses;
using SourceCode.SmartObjects.Authoring;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
#endregion

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListView
{
    /// <summary>
    /// Creates the editable list view for admins
    /// </summary>
    class Administrator : ListViewBase
    {
        internal Administrator(AppCreator appCreator) : base(appCreator)
        { }

        /// <summary>
        /// Create the form
        /// </summary>
        public override void Create()
        {
            string objectName = "Administrator";
            // The component is used twice: to create the intermediate view, and to pass its
            // AppComponentType to StoreDetails.
            IntermediateAppComponent adminAppComponent = _iApp.GetAppComponent(AppComponentType.AppAdministrator);
            // objectName is also passed to the minimum-count delete validation near the end.
            IntermediateSmartObject iAdministratorSO = _iApp.GetSmartObjectByObjectName(objectName);
            string objectFriendlyName = iAdministratorSO.FriendlyName;
            // If DisplayName is "Sales" and the friendly name is "Administrator", this gives
            // "Sales Edit Administrator List".
            string viewFriendlyName = _iApp.DisplayName + " " + "Edit " + iAdministratorSO.FriendlyName + " List";
            // If NameSpace is "Co" and SystemName is "Sales", this gives
            // "Co.Sales.EditableListView.Administrator"; the same string is passed to GenerateView
            // and StoreDetails.
            string viewSystemName = _iApp.NameSpace + "." + _iApp.SystemName + ".EditableListView." + objectName;
            ViewGenerator viewGenerator = new ViewGenerator(ViewType.List, ViewCreationOption.None);

            // Only these three properties become list columns, whereas the comment list opts in
            // every ListColumns entry.
            OptInProperties(viewGenerator, iAdministratorSO, Constants.UniqueName,
                Constants.DisplayName, Constants.Description);

            ViewDefinition = GenerateView(viewGenerator, viewFriendlyName, viewSystemName, iAdministratorSO.SystemName);
            IntermediateView iView = CreateIntermediateView(ViewDefinition, adminAppComponent);
            // The add/edit row must exist before GetAddEditRowControl looks up its display-name
            // control further down.
            CreateAddEditRow(ViewDefinition, iView);
            StoreDetails(ViewDefinition, iView, adminAppComponent.AppComponentType, iAdministratorSO, ViewType.ListEditable, ViewSubType.None, viewSystemName);
            // Adds a YesNo view parameter named "Valid" that defaults to Constants.Yes, and
            // records its Guid under the same key.
            iView.ParameterDefinitionIds.Add("Valid", ViewDefinition.Parameters.Add("Valid", ParameterDataType.YesNo, Constants.Yes).Guid);
            // With the default GetList removed from init, data is fetched only by the load rule
            // chained into init below, which applies the IsDeleted filter and the sort.
            ViewBase.RemoveDefaultGetListFromInit(this.ViewDefinition);
            SetEditableListViewProperties(this.ViewDefinition);

            // Create control to track the ID per item
            Control iDDataLabel = ControlCreator.CreateDataLabel("hidden " + iAdministratorSO.IDColumn + "Data Label", false);
            // The refresh rule set-up below reads this Guid back through the "ID Data Label" key,
            // so both strings must match.
            iView.ControlDefinitionIds.Add("ID Data Label", iDDataLabel.Guid);

            // Create control to track the row count
            Control rowCountDataLabel = ControlCreator.CreateRowCount(RuleHelper.GetFieldID(ViewDefinition.Sources, iAdministratorSO.ListColumns[0]), ViewDefinition.Expressions);
            // This label is registered under the key "hidden RowCount Data Label", but the delete
            // validation uses rowCountDataLabel.Guid directly.
            iView.ControlDefinitionIds.Add("hidden RowCount Data Label", rowCountDataLabel.Guid);

            // Edit and delete are the only toolbar buttons created with false as the last
            // argument; the other three pass true.
            Control refreshImageControl = ControlCreator.CreateToolbarButton(iView, Constants.Refresh, Constants.refresh, true);
            Control addImageControl = ControlCreator.CreateToolbarButton(iView, Constants.Add, Constants.add, true);
            Control editImageControl = ControlCreator.CreateToolbarButton(iView, Constants.Edit, Constants.edit, false);
            Control deleteImageControl = ControlCreator.CreateToolbarButton(iView, Constants.Delete, Constants.delete, false);
            Control saveImageControl = ControlCreator.CreateToolbarButton(iView, Constants.Save, Constants.save, true);

            // The two hidden data labels are placed on the toolbar together with the five buttons.
            List<Control> toolbarControls = new List<Control> { refreshImageControl, addImageControl, editImageControl, deleteImageControl, saveImageControl, iDDataLabel, rowCountDataLabel };
            AddToolbarControls(ViewDefinition, toolbarControls);

            // Turns the display-name cell of the add/edit row into a full-width data label with
            // LiteralVal "false". It is then renamed through RenameControl, which is given the
            // view's events and the control-id map as well.
            Control addEditDisplayNameDataLabel = GetAddEditRowControl(Constants.DisplayName, ViewDefinition.Canvas);
            addEditDisplayNameDataLabel.Type = Constants.DataLabel;
            addEditDisplayNameDataLabel.Properties.Add(Constants.LiteralVal, "false");
            addEditDisplayNameDataLabel.Properties.Add(Constants.Width, Constants.WidthPercent100);
            RenameControl(addEditDisplayNameDataLabel, Constants.DisplayNameAddEditDataLabel, ViewDefinition.Events, iView.ControlDefinitionIds);
            UniqueNameToPickerEditableListView(ViewDefinition, iView);

            // ViewRule Load
            Event loadViewEvent = RuleHelper.NewUnboundRule(RuleType.View, Constants.viewruleLoad, iView.SystemName, iView.Guid);
            ViewDefinition.Events.Add(loadViewEvent);
            iView.EventDefinitionIds.Add(Constants.viewruleLoad, loadViewEvent.DefinitionGuid);
            // Add returns the new handler's index, and that index is used to attach the GetList
            // action after its sort has been set.
            int loadViewHandlerIndex = loadViewEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));

            // The false argument means the load fetches only items that are not flagged as
            // deleted.
            Mapping isDeletedMapping = RuleHelper.CreateIsDeletedMapping(false);
            Action internalMethodAction = RuleHelper.ExecuteInternalMethod(RuleType.View, Constants.GetList, ViewDefinition.Guid,
                new List<Mapping> { isDeletedMapping },
                new List<Mapping>());

            // sort by display name
            RuleHelper.SortBy(internalMethodAction.Properties, PropertyExpressionSourceType.System, Constants.DisplayName, SortDirection.Ascending);

            loadViewEvent.Handlers[loadViewHandlerIndex].Actions.Add(internalMethodAction);

            // Create init if it does not exist
            Event initEvent = RuleHelper.GetOrCreateInitEvent(RuleType.View, ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events);
            // If there is no init event, or it has no handlers, the load rule is not chained and
            // nothing on init calls it.
            if (initEvent != null && initEvent.Handlers.Count > 0)
            {
                RuleHelper.ExecuteAnotherRule(RuleType.View, loadViewEvent.DefinitionGuid, initEvent.Handlers[0]);
            }

            ViewDefinition.Events.Add(AddEnableItems(iView, ListViewType.Editable));
            ViewDefinition.Events.Add(AddDisableItems(iView, ListViewType.Editable));
            // The refresh rule is given the ID data label Guid, and it is registered in
            // EventDefinitionIds under its own RuleName property.
            Event sameViewRuleEvent = AddViewruleRefresh(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events, new List<Guid> { iView.ControlDefinitionIds["ID Data Label"] });
            iView.EventDefinitionIds.Add(sameViewRuleEvent.Properties[Constants.RuleName], sameViewRuleEvent.DefinitionGuid);
            ViewDefinition.Events.Add(AddEditableListViewruleOpenDetail(iView));
            ViewDefinition.Events.Add(ListViewBase.AddEditableListViewruleAdd(iView));
            ViewDefinition.Events.Add(ListViewBase.AddEditableListViewruleDelete(objectFriendlyName, iView));
            ViewDefinition.Events.Add(ListViewBase.AddEditableListViewruleSave(objectFriendlyName, iView, ViewDefinition));
            ViewDefinition.Events.Add(AddWhenItemIsX(Constants.ListItemAdded, "When the View executed List item added", Constants.viewruleSave, iView));
            ViewDefinition.Events.Add(AddWhenItemIsX(Constants.ListItemChanged, "When the View executed List item changed", Constants.viewruleSave, iView));
            ViewDefinition.Events.Add(AddWhenItemIsRemoved(iView));
            ViewDefinition.Events.Add(AddWhenIDDataLabelChanges(iView));
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(iView, Constants.RefreshtoolBarButton, Constants.viewruleRefresh));
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(iView, Constants.AddToolbarButton, Constants.viewruleAdd));
            // This event is kept in a variable because the double-click rule below needs its
            // DefinitionGuid.
            Event onToolbarEditClickRuleRule = AddUnboundRuleToButtonClick(iView, Constants.EditToolbarButton, Constants.viewruleOpenDetail);
            ViewDefinition.Events.Add(onToolbarEditClickRuleRule);
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(iView, Constants.DeleteToolbarButton, Constants.viewruleDelete));
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(iView, Constants.SavetoolBarButton, Constants.viewruleSave));

            // The click rule is built from the field id of the view's ID column, and its
            // DefinitionGuid is passed to the double-click rule on the next line.
            Event onViewClickEvent = AddWhenViewIsClicked(iView, RuleHelper.GetFieldID(ViewDefinition.Sources, iView.IDColumnName));
            ViewDefinition.Events.Add(onViewClickEvent);
            ViewDefinition.Events.Add(AddStandardWhenViewIsDoubleClicked(onViewClickEvent.DefinitionGuid, onToolbarEditClickRuleRule.DefinitionGuid, this.ViewDefinition.Guid, this.ViewDefinition.Name));
            // The check-state rule receives the load event object built above, together with the
            // canvas.
            ViewDefinition.Events.Add(AddListViewruleCheckState(this.ViewDefinition.Name, this.ViewDefinition.Guid, this.ViewDefinition.Canvas, loadViewEvent));
            // Looks up the delete rule by name, so it must run after the delete rule has been
            // added to Events.
            AddMininumCountDeleteValidation(RuleHelper.GetEventByRuleName(Constants.viewruleDelete, this.ViewDefinition.Events), rowCountDataLabel.Guid, objectName);

            // Set the properties
            Event saveRuleEvent = RuleHelper.GetEventByRuleName(Constants.viewruleSave, this.ViewDefinition.Events);
            // The audit mappings below rely on the layout AddEditableListViewruleSave produces: in
            // its last handler, actions 1, 2 and 3 take the create, update and parent-change
            // mappings. Index 0 is left untouched, and a layout with fewer than four actions makes
            // these indexers throw.
            Handler lastSaveRuleHandler = saveRuleEvent.Handlers[saveRuleEvent.Handlers.Count - 1];
            Action createListItemAction = lastSaveRuleHandler.Actions[1];
            // A new item gets both Created* and Modified* fields from the current user's display
            // name, FQN and the current date.
            createListItemAction.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, Constants.CreatedByDisplayName, MappingSourceType.System, SystemVariable.CurrentUserDisplayName.ToString(), Guid.Empty));
            createListItemAction.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, Constants.CreatedByUniqueName, MappingSourceType.System, SystemVariable.CurrentUserFQN.ToString(), Guid.Empty));
            createListItemAction.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, Constants.CreatedOn, MappingSourceType.System, SystemVariable.CurrentDate.ToString(), Guid.Empty));
            createListItemAction.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, Constants.ModifiedByDisplayName, MappingSourceType.System, SystemVariable.CurrentUserDisplayName.ToString(), Guid.Empty));
            createListItemAction.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, Constants.ModifiedByUniqueName, MappingSourceType.System, SystemVariable.CurrentUserFQN.ToString(), Guid.Empty));
            createListItemAction.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, Constants.ModifiedOn, MappingSourceType.System, SystemVariable.CurrentDate.ToString(), Guid.Empty));

            // An update changes only the three Modified* fields, so the Created* values written at
            // creation are kept.
            Action updateListItemAction = lastSaveRuleHandler.Actions[2];
            updateListItemAction.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, Constants.ModifiedByDisplayName, MappingSourceType.System, SystemVariable.CurrentUserDisplayName.ToString(), Guid.Empty));
            updateListItemAction.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, Constants.ModifiedByUniqueName, MappingSourceType.System, SystemVariable.CurrentUserFQN.ToString(), Guid.Empty));
            updateListItemAction.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, Constants.ModifiedOn, MappingSourceType.System, SystemVariable.CurrentDate.ToString(), Guid.Empty));

            // The third action is stamped with the same three Modified* mappings as the update.
            Action changeParentListItemAction = lastSaveRuleHandler.Actions[3];
            changeParentListItemAction.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, Constants.ModifiedByDisplayName, MappingSourceType.System, SystemVariable.CurrentUserDisplayName.ToString(), Guid.Empty));
            changeParentListItemAction.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, Constants.ModifiedByUniqueName, MappingSourceType.System, SystemVariable.CurrentUserFQN.ToString(), Guid.Empty));
            changeParentListItemAction.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, Constants.ModifiedOn, MappingSourceType.System, SystemVariable.CurrentDate.ToString(), Guid.Empty));

            // This call passes false for both flags, while the comment list passes false then
            // true.
            ApplyStandards(false, false, this.ViewDefinition, iView);
            // This runs last so that it sees every control added above, including the toolbar
            // buttons and data labels.
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, this.ViewDefinition.Guid, this.ViewDefinition.Controls, this.ViewDefinition.Events);
            // If Category is "Sales", the category becomes "Sales\Administration\Views". It is set
            // on the _iView field, not on the local iView.
            this._iView.Category = _iApp.Category + @"\Administration\Views";
        }
    }
}
