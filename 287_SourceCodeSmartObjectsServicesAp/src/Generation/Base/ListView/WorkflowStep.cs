/*
 * Builds an editable capture-list view for the smart object behind one workflow step, in the same
 * sequence as the lookup list. It generates the view, registers hidden data labels and toolbar
 * controls, then adds rules that find those controls and other rules by name. The smart object is
 * found by matching its ObjectName to the step's SystemName. There are two differences from the
 * lookup list. The add/edit row's DisplayName control becomes a renamed data label, and the
 * GetList call in "viewrule Load" is sorted by DisplayName. No SortBy column is moved or sorted
 * on.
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
    /// Both fields are set only by the constructor; the step picks which smart object of the app
    /// component the view is built for.
    /// </summary>
    class WorkflowStep : ListViewBase
    {
        protected IntermediateAppComponent _iAppComponent;
        protected IntermediateWorkflowStep _step;

        internal WorkflowStep(AppCreator appCreator, IntermediateAppComponent iAppComponent,
            IntermediateWorkflowStep step)
            : base(appCreator)
        {
            _iAppComponent = iAppComponent;
            _step = step;
        }

        public override void Create()
        {

            // When no smart object's ObjectName equals the step's SystemName, smo is null and the
            // next line throws a NullReferenceException.
            IntermediateSmartObject smo = _iAppComponent.IntermediateSmartObjects.FirstOrDefault(
                (smo1 => smo1.ObjectName == _step.SystemName));
            
            // With DisplayName "HR" and FriendlyName "Approval" this gives "HR Edit Approval
            // List".
            string dcTitle = hn.DisplayName + " " + "Edit " + smo.FriendlyName + " List";
            // With NameSpace "Ns", SystemName "App" and ObjectName "Approval" this gives
            // "Ns.App.EditableListView.Approval".
            string dcFullName = hn.NameSpace + "." + hn.SystemName + ".EditableListView." + smo.ObjectName;

            ViewGenerator viewGenerator = new ViewGenerator(SourceCode.Forms.Authoring.ViewType.CaptureList);
            OptInProperties(viewGenerator, smo, smo.ListColumns.ToArray());
            ViewDefinition = GenerateView(viewGenerator, dcTitle, dcFullName, smo.SystemName);
            IntermediateView view = CreateIntermediateView(ViewDefinition, _iAppComponent);

            // The add/edit row has to exist before GetAddEditRowControl reads its DisplayName
            // control from the canvas further down.
            CreateAddEditRow(ViewDefinition, view);
            StoreDetails(ViewDefinition, view, _iAppComponent.AppComponentType, smo, ViewType.ListEditable,
                ViewSubType.WorkflowStep, dcFullName);

            // The parameter is created with text type and default "Yes", and its Guid is stored
            // under "Valid".
            view.ParameterDefinitionIds.Add("Valid", ViewDefinition.Parameters.Add("Valid", ParameterDataType.Text, "Yes").Guid);

            //Defect 11017 fixes (3/3)
            RemoveDefaultGetListFromInit(ViewDefinition);
            SetEditableListViewProperties(ViewDefinition);

            //Defect 11017 fixes (1/3) - Add "ID Data Label"
            Control IDDataLabel = ControlCreator.CreateDataLabel("hidden " + smo.IDColumn + "Data Label", false);
            // This key must be registered before AddViewruleRefresh reads
            // view.ControlDefinitionIds["ID Data Label"].
            view.ControlDefinitionIds.Add("ID Data Label", IDDataLabel.Guid);

            //Create the Row Count data label
            Control rowCount = ControlCreator.CreateRowCount(RuleHelper.GetFieldID(ViewDefinition.Sources, smo.ListColumns[0]), ViewDefinition.Expressions);
            // The row count is bound to the first list column, so smo.ListColumns must hold at
            // least one entry; its Guid is later passed to the delete validation.
            view.ControlDefinitionIds.Add("hidden RowCount Data Label", rowCount.Guid);

            // The click rules below address buttons by names such as "Save ToolBar Button", so
            // these labels and those names have to stay consistent.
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

            // Toolbar controls are added before the add/edit row control is modified and the
            // picker step runs.
            AddToolbarControls(ViewDefinition, viewToolbarButtons);

            //(#4306) - Ensure worfklow steps load 
            //Refresh lost defect fix - Start
            Control displayNameAddEditDataLabel = GetAddEditRowControl("DisplayName", ViewDefinition.Canvas);
            // The add/edit row's DisplayName control has its type changed to a data label in
            // place.
            displayNameAddEditDataLabel.Type = "DataLabel";
            //This change is needed to make it visible in the view designer
            displayNameAddEditDataLabel.Properties.Add("LiteralVal", "false");
            // The control is stretched to the full width of its cell.
            displayNameAddEditDataLabel.Properties.Add("Width", "100%");

            // The new name is given after the type change, and the rule events and the control-ID
            // map are passed in with the control.
            RenameControl(displayNameAddEditDataLabel,
                "DisplayName AddEdit Data Label", ViewDefinition.Events, view.ControlDefinitionIds);
            //Refresh lost defect fix - End

            UniqueNameToPickerEditableListView(ViewDefinition, view);

            //Defect 11017 fixes (2/3)
            Event viewLoadEvent = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load", view.SystemName,
                view.Guid);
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
            // The list is sorted ascending on the DisplayName field instead of a primary column.
            RuleHelper.SortBy(getListAction.Properties, PropertyExpressionSourceType.Field, "DisplayName",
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
            // The refresh rule is registered under its own "RuleName" property value.
            view.EventDefinitionIds.Add(viewRuleRefresh.Properties["RuleName"], viewRuleRefresh.DefinitionGuid);

            ViewDefinition.Events.Add(AddEditableListViewruleOpenDetail(view));
            ViewDefinition.Events.Add(AddEditableListViewruleAdd(view));

            // The smart object's friendly name is the text passed to the Delete and Save rule
            // builders.
            ViewDefinition.Events.Add(AddEditableListViewruleDelete(smo.FriendlyName, view));
            ViewDefinition.Events.Add(AddEditableListViewruleSave(smo.FriendlyName, view, ViewDefinition));
            // Added and changed list items both trigger "viewrule Save".
            ViewDefinition.Events.Add(AddWhenItemIsX("ListItemAdded", "When the View executed List item added",
                "viewrule Save", view));
            ViewDefinition.Events.Add(AddWhenItemIsX("ListItemChanged", "When the View executed List item changed",
                "viewrule Save", view));

            ViewDefinition.Events.Add(AddWhenItemIsRemoved(view));

            ViewDefinition.Events.Add(AddWhenIDDataLabelChanges(view));

            // Each click rule names a target rule, so these names must match the names the rule
            // builders above assign.
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(view, "Refresh ToolBar Button", "viewrule Refresh"));
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(view, "Add ToolBar Button", "viewrule Add"));
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(view, "Edit ToolBar Button",
                "viewrule Open Detail"));
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(view, "Delete ToolBar Button", "viewrule Delete"));
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(view, "Save ToolBar Button", "viewrule Save"));

            // The click rule receives the field ID of the view's ID column.
            ViewDefinition.Events.Add(AddWhenViewIsClicked(view, RuleHelper.GetFieldID(ViewDefinition.Sources, view.IDColumnName)));
            ViewDefinition.Events.Add(AddStandardWhenViewIsDoubleClicked("When Edit ToolBar Button is Clicked", view));
            
            // The check-state rule receives viewLoadEvent, so it must come after the load rule is
            // created.
            ViewDefinition.Events.Add(AddListViewruleCheckState(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Canvas, viewLoadEvent));

            // "viewrule Delete" is found by name in Events, so it must already have been added;
            // rowCount's Guid supplies the count being checked.
            AddMininumCountDeleteValidation(RuleHelper.GetEventByRuleName("viewrule Delete", ViewDefinition.Events), rowCount.Guid, smo.FriendlyName);

            // Standards are applied once all controls and rules exist.
            ApplyStandards(false, false, ViewDefinition, view);

            //(#4198) - Missing onchange events
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);

            //(#4355) - Auto generated views need category assignment
            _iView.Category = hn.Category + "\\Administration\\Views";
        }
    }
}
