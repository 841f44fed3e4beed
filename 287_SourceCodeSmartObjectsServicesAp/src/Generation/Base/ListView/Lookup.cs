/*
 * Builds an editable capture-list view for one smart object as a lookup list, then attaches the
 * toolbar, hidden data labels and rules that drive it. Create works strictly in order. It
 * generates the view definition and wraps it in an intermediate view, then registers controls in
 * that view's ID maps, and only after that builds rules that find those controls, buttons and
 * other rules by name or key. A "viewrule Load" rule carries the GetList call, filtered on
 * IsDeleted false and sorted ascending by the primary column, and is chained into the init event.
 * The SortBy field is moved to the first column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring.Layouts;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Logging;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListView
{
    /// <summary>
    /// Both fields are set only by the constructor; Create reads them to name, bind and label the
    /// generated view.
    /// </summary>
    class Lookup : ListViewBase
    {
        protected IntermediateAppComponent _iAppComponent;
        protected IntermediateSmartObject _iSmartObject;

        internal Lookup(AppCreator appCreator, IntermediateAppComponent iAppComponent,
            IntermediateSmartObject iSmartObject)
            : base(appCreator)
        {
            _iAppComponent = iAppComponent;
            _iSmartObject = iSmartObject;
        }

        public override void Create()
        {
            // Passed to the Delete and Save rule builders as the text shown for this object.
            string headerLabelValue = _iSmartObject.FriendlyName;
            // With DisplayName "HR" and FriendlyName "Country" this gives "HR Edit Country List".
            string dcTitle = hn.DisplayName + " " + "Edit " + _iSmartObject.FriendlyName + " List";
            // With NameSpace "Ns", SystemName "App" and ObjectName "Country" this gives
            // "Ns.App.EditableListView.Country".
            string dcFullName = hn.NameSpace + "." + hn.SystemName + ".EditableListView." + _iSmartObject.ObjectName;

            ViewGenerator viewGenerator = new ViewGenerator(SourceCode.Forms.Authoring.ViewType.CaptureList);
            // Only the smart object's list columns are opted in, so later field lookups such as
            // SortBy and ListColumns[0] depend on those columns.
            OptInProperties(viewGenerator, _iSmartObject, _iSmartObject.ListColumns.ToArray());
            ViewDefinition = GenerateView(viewGenerator, dcTitle, dcFullName, _iSmartObject.SystemName);
            // The returned view collects control, event and parameter IDs by name; the steps below
            // write into those maps and later read them back.
            IntermediateView view = CreateIntermediateView(ViewDefinition, _iAppComponent);

            //(#8) After moving the sortby - make sure the widths make sense
            MoveColumn(RuleHelper.GetFieldID(ViewDefinition.Sources, "SortBy"), 0, ViewDefinition.Canvas);
            ResizeColumnsAroundSortBy(ViewDefinition);
            CreateAddEditRow(ViewDefinition, view);
            StoreDetails(ViewDefinition, view, _iAppComponent.AppComponentType, _iSmartObject, ViewType.ListEditable,
                ViewSubType.Lookup, dcFullName);

            // The parameter is created with text type and default "Yes", and its Guid is stored
            // under "Valid".
            view.ParameterDefinitionIds.Add("Valid", ViewDefinition.Parameters.Add("Valid", ParameterDataType.Text, "Yes").Guid);
            
            //Defect 11017 fixes (3/3)
            RemoveDefaultGetListFromInit(ViewDefinition);
            SetEditableListViewProperties(ViewDefinition);

            //Defect 11017 fixes (1/3) - Add "ID Data Label"
            Control IDDataLabel = ControlCreator.CreateDataLabel("hidden " + _iSmartObject.IDColumn + "Data Label", false);
            // This key must be registered before AddViewruleRefresh reads
            // view.ControlDefinitionIds["ID Data Label"] further down.
            view.ControlDefinitionIds.Add("ID Data Label", IDDataLabel.Guid);

            //Create the Row Count data label
            Control rowCount = ControlCreator.CreateRowCount(RuleHelper.GetFieldID(ViewDefinition.Sources, _iSmartObject.ListColumns[0]), ViewDefinition.Expressions);
            // The row count is bound to the first list column, so ListColumns must hold at least
            // one entry; its Guid is later passed to the minimum-count delete validation.
            view.ControlDefinitionIds.Add("hidden RowCount Data Label", rowCount.Guid);

            // The two hidden data labels go onto the toolbar with the five buttons; the click
            // rules below address the buttons by names such as "Add ToolBar Button", so those
            // names and these labels have to stay consistent.
            List<Control> viewToolbarButtons = new List<Control>
                                             {
                                                 ControlCreator.CreateToolbarButton(view, "Refresh", "refresh", true),
                                                 ControlCreator.CreateToolbarButton(view, "Add", "add", true),
                                                 ControlCreator.CreateToolbarButton(view, "Edit", "edit", false),
                                                 ControlCreator.CreateToolbarButton(view, "Delete", "delete", false),
                                                 ControlCreator.CreateToolbarButton(view, "Save", "save", true),
                                                 IDDataLabel,
                                                 rowCount

                                             };

            AddToolbarControls(ViewDefinition, viewToolbarButtons);

            //Defect 11017 fixes (2/3)
            Event viewLoadEvent = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load", view.SystemName, view.Guid);
            ViewDefinition.Events.Add(viewLoadEvent);
            view.EventDefinitionIds.Add("viewrule Load", viewLoadEvent.DefinitionGuid);
            // Add returns the handler's index, which is used to put the GetList action into this
            // same if-handler.
            int ifhandlerIndex = viewLoadEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            // The single input mapping passes IsDeleted as false; the output mapping list is
            // empty.
            Action getListAction = RuleHelper.ExecuteInternalMethod(RuleType.View, "GetList", ViewDefinition.Guid,
                new List<Mapping>
                {
                    RuleHelper.CreateIsDeletedMapping(false)
                }, new List<Mapping>
                {
                });

            // The fetched list is ordered ascending on the primary column name of _iView.
            RuleHelper.SortBy(getListAction.Properties, PropertyExpressionSourceType.Field, _iView.PrimaryColumnName,
                SortDirection.Asc);
            viewLoadEvent.Handlers[ifhandlerIndex].Actions.Add(getListAction);

            //Start - Defect 10948
            Event initEvent = RuleHelper.GetOrCreateInitEvent(RuleType.View, ViewDefinition.Name, ViewDefinition.Guid,
                ViewDefinition.Events);
            // When the init event is null or has no handlers, the load rule is not chained, and
            // GetList then runs only when another rule triggers it.
            if (initEvent != null && initEvent.Handlers.Count > 0)
            {
                RuleHelper.ExecuteAnotherRule(RuleType.View, viewLoadEvent.DefinitionGuid, initEvent.Handlers[0]);
            }
            //End - Defect 10948

            ViewDefinition.Events.Add(AddEnableItems(view, ListViewType.Editable));
            ViewDefinition.Events.Add(AddDisableItems(view, ListViewType.Editable));
            // The ID data label's Guid is the only control passed to the refresh rule.
            Event viewRuleRefresh = AddViewruleRefresh(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events,
                new List<Guid>
                {
                    view.ControlDefinitionIds["ID Data Label"], 

                } //Defect 11017 fixes
                );
            // The refresh rule is registered under its own "RuleName" property value, because that
            // name is set inside AddViewruleRefresh.
            view.EventDefinitionIds.Add(viewRuleRefresh.Properties["RuleName"], viewRuleRefresh.DefinitionGuid);

            ViewDefinition.Events.Add(AddEditableListViewruleOpenDetail(view));
            ViewDefinition.Events.Add(AddEditableListViewruleAdd(view));

            ViewDefinition.Events.Add(AddEditableListViewruleDelete(headerLabelValue, view));
            ViewDefinition.Events.Add(AddEditableListViewruleSave(headerLabelValue, view, ViewDefinition));
            // List item added and list item changed both trigger "viewrule Save", so an edit is
            // saved from the list without pressing the Save button.
            ViewDefinition.Events.Add(AddWhenItemIsX("ListItemAdded", "When the View executed List item added",
                "viewrule Save", view));
            ViewDefinition.Events.Add(AddWhenItemIsX("ListItemChanged", "When the View executed List item changed",
                "viewrule Save", view));

            ViewDefinition.Events.Add(AddWhenItemIsRemoved(view)); //Defect 11190

            ViewDefinition.Events.Add(AddWhenIDDataLabelChanges(view));

            // Each click rule refers to a rule by name, so "viewrule Refresh", "viewrule Add",
            // "viewrule Open Detail", "viewrule Delete" and "viewrule Save" must match the names
            // the builders above assign.
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(view, "Refresh ToolBar Button", "viewrule Refresh"));
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(view, "Add ToolBar Button", "viewrule Add"));
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(view, "Edit ToolBar Button",
                "viewrule Open Detail"));
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(view, "Delete ToolBar Button", "viewrule Delete"));
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(view, "Save ToolBar Button", "viewrule Save"));

            // The click rule receives the field ID of the view's ID column, taken from the view
            // sources.
            ViewDefinition.Events.Add(AddWhenViewIsClicked(view, RuleHelper.GetFieldID(ViewDefinition.Sources, view.IDColumnName)));
            ViewDefinition.Events.Add(AddStandardWhenViewIsDoubleClicked("When Edit ToolBar Button is Clicked", view));

            // The check-state rule receives viewLoadEvent itself, so it has to be created after
            // the load rule exists.
            ViewDefinition.Events.Add(AddListViewruleCheckState(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Canvas, viewLoadEvent));

            // "viewrule Delete" is found by name in Events, so it must have been added earlier in
            // this method; rowCount's Guid supplies the count that the validation checks.
            AddMininumCountDeleteValidation(RuleHelper.GetEventByRuleName("viewrule Delete", ViewDefinition.Events), rowCount.Guid, _iSmartObject.FriendlyName);

            //(#8) Auto sort the view by the said column - allow the user to see a sorted list by default
            SortBySortBy(ViewDefinition);

            // Standards are applied after every control and rule is in place.
            ApplyStandards(false, false,  ViewDefinition, view);

            //(#4198) - Missing onchange events
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);
            
            //(#4355) - Auto generated views need category assignment
            _iView.Category = hn.Category + "\\Administration\\Views";

        }
    }
}
