/*
 * Builds an editable list view definition for the AppSetting smart object, where each row can be
 * grouped and filtered by an app setting group. The constructor fills in the shared intermediate
 * view `_iView`: its names, category, bound smart object and key columns. It also registers
 * `_iView` with the AppSetting app component. `Create` then generates `ViewDefinition` and adjusts
 * its grid columns. It turns the add/edit group text box into a group drop-down and adds toolbar
 * controls, including a separate group filter drop-down. Finally it wires the rules that load,
 * filter, refresh, edit and save rows. `Create` reads `_smoAppSetting` and `_iView`, so it depends
 * on the constructor having set them first.
 */
namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListView 
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SourceCode.Forms.Authoring;
    using SourceCode.Forms.Authoring.Configuration;
    using SourceCode.Forms.Authoring.Eventing;
    using SourceCode.Forms.Authoring.Filters;
    using SourceCode.Forms.Utilities;
    using SourceCode.SmartObjects.Authoring;
    using Action = SourceCode.Forms.Authoring.Eventing.Action;
    #endregion

    class AppSetting : ListViewBase
    {
        #region Variables
        /// <summary>
        /// Smart object looked up by the object name "AppSetting" in the constructor. It supplies
        /// the names, ID and primary columns, list columns and GUID that `Create` binds the view
        /// to.
        /// </summary>
        protected IntermediateSmartObject _smoAppSetting;
        #endregion

        #region Constructors
        /// <summary>
        /// Sets the view's identity and data binding before any view definition exists. It then
        /// adds `_iView` to the AppSetting component's intermediate views, so the view is
        /// registered as soon as the object is built, not when `Create` runs.
        /// </summary>
        internal AppSetting(AppCreator appCreator)
            : base(appCreator)
        {
            _smoAppSetting = hn.GetSmartObjectByObjectName("AppSetting");

            _iView.ObjectName = _smoAppSetting.ObjectName;
            _iView.FriendlyObjectName = _smoAppSetting.FriendlyObjectName;
            _iView.ViewType = ViewType.ListEditable;
            _iView.Category = hn.FormatCategory(CategoryType.Administration, CategoryType.Views);
            //something like: HR.HumanResource.ListView.AbsenceType, InFlightInventory.Inventory.ListView.InflightArrayOrder
            _iView.SystemName = hn.NameSpace + "." + hn.SystemName + ".EditableListView." + _iView.ObjectName;
            // The friendly name is the display name, " Edit ", the object's friendly name and "
            // List". For example, a display name of "Payroll" and a friendly name of "App Setting"
            // give "Payroll Edit App Setting List".
            _iView.FriendlyName = hn.DisplayName + " Edit " + _smoAppSetting.FriendlyName + " List";
            // `GetType()` records the runtime type, so a subclass registers its own type rather
            // than `AppSetting`.
            _iView.ClassType = GetType();

            _iView.ISmartObject = _smoAppSetting;
            _iView.IDColumnName = _smoAppSetting.IDColumn;
            _iView.PrimaryColumnName = _smoAppSetting.PrimaryColumn;
            hn.GetAppComponent(AppComponentType.AppSetting).IntermediateViews.Add(_iView);
        }
        #endregion

        #region Overrides
        /// <summary>
        /// This is the entry point for creating the view.
        /// </summary>
        public override void Create()
        {
            hn.GetAppComponent(AppComponentType.AppSetting);

            ViewType viewType = ViewType.ListEditable;
            ViewCreationOption viewOptions = ViewCreationOption.None;
            ViewGenerator viewGenerator = new ViewGenerator(viewType, viewOptions, null);

            // Only the smart object's list columns are opted in, so those are the fields the
            // generated grid starts with.
            OptInProperties(viewGenerator, _smoAppSetting, _smoAppSetting.ListColumns.ToArray());
            
            ViewDefinition = GenerateView(viewGenerator, _iView, _smoAppSetting.SystemName);
            // The SortBy field's column is moved to position 0 before the widths below are set, so
            // index 0 there refers to SortBy.
            MoveColumn(RuleHelper.GetFieldID(ViewDefinition.Sources, "SortBy"), 0, ViewDefinition.Canvas);
            GridColumnCollection columns = ResizeColumnsAroundSortBy(ViewDefinition);
            // The widths total 100%: 6 for SortBy, 34 for index 2 and 20 each for indexes 1, 3 and
            // 4. The collection needs at least five columns for this indexing.
            columns[0].Size = "6%";
            columns[1].Size = columns[3].Size = columns[4].Size = "20%";
            columns[2].Size = "34%";

            // The controls looked up by name below are searched for in `ViewDefinition.Controls`,
            // so they must be present once this add/edit row has been built.
            CreateAddEditRow(ViewDefinition, _iView);

            #region Set the Methods for the Datasources   -----------------

            IntermediateSmartObject appSettingGroup = (IntermediateSmartObject)hn.GetFrameworkObject(FrameworkType.AppSettingGroup);

            //Cascading drop down that is on the AddEdit Section. Unlike the filter drop-downs where when you select a dropdown choice it causes the current row's data to populate, 
            //this dropdown changes the definition of what are available options are in the datasource drop down.
            Control dropDown = RuleHelper.GetControl("AppSettingGroupID AddEdit Text Box", ViewDefinition.Controls);
            // The text box's own GUID becomes the ID of a cloned group data source. It is set back
            // onto the control further down, so the control and its data source share one GUID.
            Guid appSettingGroupSourceGUID = dropDown.Guid;
            ViewDefinition.Sources.Add(ControlCreator.CloneSource(appSettingGroup.SystemName, appSettingGroupSourceGUID));
            // This definition is only a template. Its name, type and properties are copied onto
            // the existing control object, which is changed in place rather than replaced.
            Control newListControlDefinition = ControlCreator.CreateListControl("App Setting Group Drop-Down List", "DropDown", "guid", appSettingGroup.Guid, "GetList", appSettingGroup.IDColumn);
            Control c = dropDown;
            c.DisplayName = c.Name = newListControlDefinition.Name;
            c.Type = newListControlDefinition.Type;
            // Clearing first means none of the text box's old properties survive alongside the
            // drop-down's properties.
            c.Properties.Clear();
            foreach (Property newProperty in newListControlDefinition.Properties)
            {
                c.Properties.Add(newProperty.Name, newProperty.Value);
            }
            RuleHelper.OverwriteProperty("DataSourceType", "SmartObject", c.Properties);
            RuleHelper.OverwriteProperty("OriginalProperty", appSettingGroup.IDColumn, c.Properties);
            RuleHelper.OverwriteProperty("DisplayTemplate", "Title", c.Properties);
            c.SetGuid(appSettingGroupSourceGUID);
            // The field is looked up under the AppSetting object's GUID, so the drop-down writes
            // the group ID of the row being edited. Its GUID is also stored as a "Field" property.
            c.Field = RuleHelper.GetField(appSettingGroup.IDColumn, _smoAppSetting.Guid, ViewDefinition.Sources);
            c.Properties.Add("Field", c.Field.Guid);
            // Adds a text view parameter named "Valid" with the default value "Yes".
            AddParameter("Valid", ParameterDataType.Text, "Yes", ViewDefinition.Parameters, _iView);
            
            #endregion

            RemoveDefaultGetListFromInit(ViewDefinition); //They changed the default InitView rule; need to remove the ExecuteMethod
            SetEditableListViewProperties(ViewDefinition);

            #region Creating Hidden Controls

            #region Data Labels

            // Registered under the key "ID Data Label". The refresh rule below reads that same key
            // back, so the two strings must match.
            Control dlIDDataLabel = ControlCreator.CreateDataLabel("hidden " + _smoAppSetting.IDColumn + "Data Label", false);
            _iView.ControlDefinitionIds.Add("ID Data Label", dlIDDataLabel.Guid);

            // The row count is bound to the field of the first list column, so `ListColumns` must
            // not be empty.
            Control label = ControlCreator.CreateRowCount(RuleHelper.GetFieldID(ViewDefinition.Sources, _smoAppSetting.ListColumns[0]), ViewDefinition.Expressions);
            _iView.ControlDefinitionIds.Add("hidden RowCount Data Label", label.Guid);

            // The leading spaces are part of the label text itself. Its Width property is removed
            // at the end of `Create`.
            Control labelControl = ControlCreator.CreateDataLabel("Group Text Data Label", true, "                    Show Items In Group: ");
            #endregion

            #region Dropdowns

            // As with the add/edit drop-down, one new GUID identifies both the cloned group source
            // and the filter drop-down control.
            Guid sGuid = Guid.NewGuid();
                Source newSource = ControlCreator.CloneSource(appSettingGroup.SystemName, sGuid);
                ViewDefinition.Sources.Add(newSource);
                Control dropDown2 = ControlCreator.CreateListControl("AppSetting Group Filter Drop-Down List", "DropDown", "AutoGuid", appSettingGroup.Guid, "GetList", appSettingGroup.IDColumn);
                RuleHelper.OverwriteProperty("Width", "250", dropDown2.Properties);
                RuleHelper.OverwriteProperty("DataSourceType", "SmartObject", dropDown2.Properties);
                RuleHelper.OverwriteProperty("OriginalProperty", appSettingGroup.IDColumn, dropDown2.Properties);
                RuleHelper.OverwriteProperty("DisplayTemplate", "Title", dropDown2.Properties);
                (dropDown2).SetGuid(sGuid);

                // Unlike the add/edit drop-down, this field is looked up under the cloned source's
                // GUID. The filter therefore binds to its own group source, not to the AppSetting
                // row.
                dropDown2.Field = RuleHelper.GetField(appSettingGroup.IDColumn, sGuid, ViewDefinition.Sources);

            #endregion

            // The five buttons, the hidden ID label, the row count label, the group caption label
            // and the filter drop-down are passed to `AddToolbarControls` in this order.
            List<Control> a = new List<Control>()
            {
                ControlCreator.CreateToolbarButton(_iView, "Refresh", "refresh", true),
                ControlCreator.CreateToolbarButton(_iView, "Add", "add", true),
                ControlCreator.CreateToolbarButton(_iView, "Edit", "edit", false),
                ControlCreator.CreateToolbarButton(_iView, "Delete", "delete", false),
                ControlCreator.CreateToolbarButton(_iView, "Save", "save", true),
                dlIDDataLabel,
                label,
                labelControl,
                dropDown2,
            };
            AddToolbarControls(ViewDefinition, a);

            #endregion

            // Runs only after every control above has been added to the view definition.
            StoreControlsFieldsParameters();

            #region EventHandling - START -----------------

            #region Load Event

            // The plain load rule calls the view's `GetList` with a not-deleted mapping, sorted by
            // SortBy in ascending order. The filter rule further down falls back to this rule.
            Event loadEvent = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load", _iView.SystemName, _iView.Guid);
            ViewDefinition.Events.Add(loadEvent);
            _iView.EventDefinitionIds.Add("viewrule Load", loadEvent.DefinitionGuid);
            Int32 loadHandlerIndex = loadEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));

            Action getListAction = RuleHelper.ExecuteInternalMethod(RuleType.View, "GetList", ViewDefinition.Guid, new List<Mapping>() { RuleHelper.CreateIsDeletedMapping(false) }, new List<Mapping>());
            RuleHelper.SortBy(getListAction.Properties, PropertyExpressionSourceType.Field, "SortBy", SortDirection.Ascending);
            loadEvent.Handlers[loadHandlerIndex].Actions.Add(getListAction);

            // The load rule is chained from the init event only when that event exists and has at
            // least one handler. In that case it is attached to the first handler.
            Event initViewEvent = RuleHelper.GetOrCreateInitEvent(RuleType.View, ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events);
            if (null != initViewEvent && initViewEvent.Handlers.Count > 0)
            {
                RuleHelper.ExecuteAnotherRule(RuleType.View, loadEvent.DefinitionGuid, initViewEvent.Handlers[0]);
            }

            #endregion

            #region Standard Rules - General
            ViewDefinition.Events.Add(AddEnableItems(_iView, ListViewType.Editable));
            ViewDefinition.Events.Add(AddDisableItems(_iView, ListViewType.Editable));
            // The refresh rule is registered under its own "RuleName" property and tied to the
            // hidden ID label's GUID.
            Event listViewruleRefreshEvent = AddViewruleRefresh(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events, new List<Guid>() { _iView.ControlDefinitionIds["ID Data Label"] });
            _iView.EventDefinitionIds.Add(listViewruleRefreshEvent.Properties["RuleName"], listViewruleRefreshEvent.DefinitionGuid);
            #endregion

            #region Standard Rules - EditableListView
            ViewDefinition.Events.Add(AddEditableListViewruleOpenDetail(_iView));
            ViewDefinition.Events.Add(AddEditableListViewruleAdd(_iView));
            ViewDefinition.Events.Add(AddEditableListViewruleDelete(_iView.FriendlyObjectName, _iView));
            ViewDefinition.Events.Add(AddEditableListViewruleSave(_iView.FriendlyObjectName, _iView, ViewDefinition));
            #endregion

            #region Standard Rules - Toolbar Button Clicks, ListView Clicks
            // Adding a list item and changing one both run the same "viewrule Save" rule.
            ViewDefinition.Events.Add(AddWhenItemIsX("ListItemAdded", "When the View executed List item added", "viewrule Save", _iView));
            ViewDefinition.Events.Add(AddWhenItemIsX("ListItemChanged", "When the View executed List item changed", "viewrule Save", _iView));
            ViewDefinition.Events.Add(AddWhenItemIsRemoved(_iView));
            ViewDefinition.Events.Add(AddWhenIDDataLabelChanges(_iView));
            // Each toolbar button is tied to an unbound rule by name. The Edit button opens the
            // detail rule rather than an edit rule.
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(_iView, "Refresh ToolBar Button", "viewrule Refresh"));
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(_iView, "Add ToolBar Button", "viewrule Add"));
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(_iView, "Edit ToolBar Button", "viewrule Open Detail"));
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(_iView, "Delete ToolBar Button", "viewrule Delete"));
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(_iView, "Save ToolBar Button", "viewrule Save"));
            // The click rule is keyed on the field of the view's ID column.
            ViewDefinition.Events.Add(AddWhenViewIsClicked(_iView, RuleHelper.GetFieldID(ViewDefinition.Sources, _iView.IDColumnName)));
            ViewDefinition.Events.Add(AddStandardWhenViewIsDoubleClicked("When Edit ToolBar Button is Clicked", _iView));
            #endregion

            #region Rule Definitions
            // The check-state rule takes the load event as an argument.
            ViewDefinition.Events.Add(AddListViewruleCheckState(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Canvas, loadEvent));

            #region get list rule
            // The last conditionless handler of the load rule gets two populate actions. Each load
            // fills both the filter drop-down and the add/edit drop-down from the group's
            // `GetList`, with IsDeleted set to "No".
            Handler getListHandler = RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, loadEvent);
            ActionCollection getListActions = getListHandler.Actions;
            getListActions.Add(RuleHelper.PopulateListControl(RuleType.View, dropDown2.Guid, "GetList", appSettingGroup.Guid, ViewDefinition.Guid, new List<Mapping>() { RuleHelper.CreateValueMapping(MappingTargetType.Parameter, "IsDeleted", "No") }, new List<Mapping>() { RuleHelper.CreateBasicMapping(MappingTargetType.Control, dropDown2.Guid.ToString(), MappingSourceType.Field, appSettingGroup.Guid.ToString()) }));
            getListActions = getListHandler.Actions;
            getListActions.Add(RuleHelper.PopulateListControl(RuleType.View, dropDown.Guid, "GetList", appSettingGroup.Guid, ViewDefinition.Guid, new List<Mapping>() { RuleHelper.CreateValueMapping(MappingTargetType.Parameter, "IsDeleted", "No") }, new List<Mapping>() { RuleHelper.CreateBasicMapping(MappingTargetType.Control, "" + dropDown.Guid, MappingSourceType.Field, "" + appSettingGroup.Guid) }));
            #endregion

            #region AppSetting Group Filter Dropdown Events
            // The filtered load rule has two branches. If the filter drop-down has a value,
            // `GetList` runs with that value mapped to the group ID column, sorted by SortBy.
            // Otherwise the else handler runs the plain load rule.
            Event acToolBarLoad = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load With Filter", ViewDefinition.Name, ViewDefinition.Guid);
            ViewDefinition.Events.Add(acToolBarLoad);

            int acToolBarLoadHandlerIndex = acToolBarLoad.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            acToolBarLoad.Handlers[acToolBarLoadHandlerIndex].Conditions.Add(RuleHelper.IfControlSpecified(RuleType.View, dropDown2.Guid));
            Action tempaction = RuleHelper.ExecuteInternalMethod(RuleType.View, "GetList", ViewDefinition.Guid, new List<Mapping>()
            {
                RuleHelper.CreateValueMapping(MappingTargetType.Parameter, "IsDeleted", "No"),
                RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, appSettingGroup.IDColumn, MappingSourceType.Control, "" + dropDown2.Guid)
            }, new List<Mapping>());
            RuleHelper.SortBy(tempaction.Properties, PropertyExpressionSourceType.Field, "SortBy", SortDirection.Ascending);
            acToolBarLoad.Handlers[acToolBarLoadHandlerIndex].Actions.Add(tempaction);

            acToolBarLoadHandlerIndex = acToolBarLoad.Handlers.Add(RuleHelper.NewElseHandler(RuleType.View));
            acToolBarLoad.Handlers[acToolBarLoadHandlerIndex].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, loadEvent.DefinitionGuid));
            #endregion

            #region When AppSetting Group Changes
            // Changing the filter drop-down runs the filtered load rule. This is how picking a
            // group reloads the grid.
            Event dropDown2WhenXChanges = RuleHelper.WhenXIsChanged(RuleType.View, "When " + dropDown2.Name + " is Changed", RuleType.View, ViewDefinition.Name, EventSourceType.Control, dropDown2.Guid);
            ViewDefinition.Events.Add(dropDown2WhenXChanges);
            dropDown2WhenXChanges.Handlers[dropDown2WhenXChanges.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View))].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, acToolBarLoad.DefinitionGuid));
            #endregion

            #region Datagrid Datasource Resorting
            // Sorts the view's data source by the SortBy field.
            ListViewBase.SortBySortBy(ViewDefinition);
            #endregion

            #endregion
            #endregion

            #region Final Touches
            // The property removals below come after `ApplyStandards`, so they act on whatever it
            // leaves in place.
            ApplyStandards(false, false, ViewDefinition, _iView);
            #endregion
            #region Properties
            if (labelControl.Properties.Contains("Width"))
            {
                labelControl.Properties.Remove("Width");
            }
            // Finds the first "List Display" control whose name contains "AppSettingGroupID". When
            // there is no match the result is null and the Text removal is skipped.
            Control keyValueDataGrid = ViewDefinition.Controls.Cast<Control>().Where(control => control.Type == "List Display")
                                .FirstOrDefault(control => control.Name.Contains("AppSettingGroupID"));
            if (null != keyValueDataGrid)
            {
                if (keyValueDataGrid.Properties.Contains("Text"))
                {
                    keyValueDataGrid.Properties.Remove("Text");
                }
            }
            #endregion
            // Called last, after every control and event has been added to the view definition.
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);
        }
        #endregion
    }
}
