/*
 * Builds the read-only landing list view of a collaboration app over its primary SmartObject, then
 * wires the view rules that drive it: load, refresh, add, open read-only detail, edit, delete, row
 * click and double click. Hidden data labels hold the selected row's ID and the authorization
 * values, and toolbar buttons call the rules through click events. Rules find each other either by
 * definition Guid or by the rule name registered in iView.EventDefinitionIds, so a rule must exist
 * before another rule refers to it. Workflow settings change three things: pending-record display,
 * whether Edit and Delete are enabled, and how a delete is carried out. Authorization is added to
 * the load rule near the end, and that rule's last handler is then given extra input mappings.
 */
using System.Collections.Generic;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring.Styling;
using SourceCode.Forms.Utilities;
using SourceCode.Framework;
using System;
using System.Linq;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Collaboration.ListView
{
    /// <summary>
    /// Generates the landing list view; Create fills the inherited ViewDefinition and records its
    /// rules, controls and parameters in an intermediate view.
    /// </summary>
    class Landing : SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListViewBase
    {
        /// <summary>
        /// The app being generated, typed as CollaborationApp so that its workflow and
        /// pending-record settings can be read.
        /// </summary>
        protected CollaborationApp _iApp;

        /// <summary>
        /// The cast throws InvalidCastException if appCreator.IApp is not a CollaborationApp.
        /// </summary>
        internal Landing(AppCreator appCreator)
            : base(appCreator)
        {
            _iApp = (CollaborationApp)appCreator.IApp;
        }

        /// <summary>
        /// Builds the whole view in one pass; later steps look up fields, controls and rules that
        /// earlier steps added, so the order of steps matters.
        /// </summary>
        public override void Create()
        {
            var primaryComponent = _iApp.GetAppComponent(AppComponentType.AppPrimary);
            var primary = _iApp.GetSmartObjectByType(AppComponentType.AppPrimary);

            string view = "Landing";
            string friendlyName = "Landing";

            // For example, DisplayName "Tasks" gives "Tasks Landing List", and NameSpace "Ns" with
            // SystemName "Tasks" gives "Ns.Tasks.ListView.Landing".
            string name = _iApp.DisplayName + " " + friendlyName + " List";
            string fullSystemName = _iApp.NameSpace + "." + _iApp.SystemName + ".ListView." + view;

            var viewGenerator = new ViewGenerator(SourceCode.Forms.Authoring.ViewType.List, ViewCreationOption.None);
            // Opts in only the primary SmartObject's list columns, so the list shows only those
            // columns.
            ViewBase.OptInProperties(viewGenerator, primary, primary.ListColumns.ToArray());

            ViewDefinition = GenerateView(viewGenerator, name, fullSystemName, primary.SystemName);
            // Removes the generator's default GetList call from the initialize rule, so the list
            // is filled by the rules added below.
            ViewBase.RemoveDefaultGetListFromInit(ViewDefinition);

            IntermediateView iView = CreateIntermediateView(ViewDefinition, primaryComponent);
            // The "Valid" key is later passed through ParameterDefinitionIds.Keys to every
            // NavigateToForm call, so the forms opened from this view receive it.
            iView.ParameterDefinitionIds.Add("Valid", ViewDefinition.Parameters.Add("Valid", ParameterDataType.Boolean, "Yes").Guid);

            SetStandardListViewProperties(ViewDefinition);

            var viewControl = GetViewControl(ViewDefinition);
            // The paging size property is dropped from the view control.
            viewControl.Properties.Remove(viewControl.Properties.Cast<Property>().FirstOrDefault(p => p.Name == "PageSize"));

            // The status column and the grey styling are added only when a workflow exists and
            // pending records are shown.
            if (_iApp.Workflow != null && _iApp.ShowPendingRecords == PendingRecords.Show)
            {
                // Action status expression
                FunctionExpression expression = new FunctionExpression("If");

                // The expression works as If(PendingApproval == true, "Pending - " +
                // ApprovalStatus, ""). A pending row with ApprovalStatus "Delete" shows "Pending -
                // Delete", and any other row shows an empty cell.
                expression.Parameters.Add(new Equals(new PropertyExpression(PropertyExpressionSourceType.Self, RuleHelper.GetFieldID(ViewDefinition.Sources, "PendingApproval").ToString(), ExpressionType.Runtime), RuleHelper.BooleanValueExpression(true)));

                FunctionExpression expression2 = new FunctionExpression("Concatenate");
                expression2.Parameters.Add(RuleHelper.StringValueExpression("Pending - "));
                expression2.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Self, RuleHelper.GetFieldID(ViewDefinition.Sources, "ApprovalStatus").ToString(), ExpressionType.Runtime));

                expression.Parameters.Add(expression2);
                expression.Parameters.Add(RuleHelper.StringValueExpression(""));

                // The expression is added to ViewDefinition.Expressions so that the column added
                // next can bind to it.
                ControlExpression statusFilterExpression = new ControlExpression("Set Action Status", expression);

                ViewDefinition.Expressions.Add(statusFilterExpression);

                // Status Column

                AddColumn("Action Status", statusFilterExpression, false, ViewDefinition);

                // patch for column size
                GridLayout ListBodyLayout = GetBodyGridLayout(ViewDefinition.Canvas);
                // AddColumn appends the new column, so the last grid column is the Action Status
                // column, which is set here to a width of "15%".
                float pWidth = 15;
                ListBodyLayout.Columns[ListBodyLayout.Columns.Count - 1].Size = pWidth.ToString() + "%";

                // add pending approval styling
                foreach (GridCell cell in GetBodyGridRow("Display", ViewDefinition.Canvas).Cells)
                {
                    // Each display cell's first item is taken to be its data label.
                    Control dataLabel = cell.Items[0].Control;

                    ConditionalStyle style = new ConditionalStyle();
                    style.Name = "Pending Approval";
                    dataLabel.ConditionalStyles.Add(style);

                    // The style compares PendingApproval with the string "Yes", which greys out
                    // the labels of pending rows.
                    style.Condition = new Equals(
                        new PropertyExpression(PropertyExpressionSourceType.Self, ExpressionType.Static, RuleHelper.GetFieldID(ViewDefinition.Sources, "PendingApproval").ToString(), "PendingApproval", "PendingApproval"),
                        RuleHelper.StringValueExpression("Yes")
                        );

                    style.Styles.Add(new Style { Color = "#b2b2b2" });
                }
            }
            
            // Create Controls
            Control lblPrimaryID = ControlCreator.CreateDataLabel("hidden " + primary.IDColumn + " Data Label", false);
            // The label is registered as "ID Data Label"; the edit, detail and delete mappings
            // later look it up by that key.
            iView.ControlDefinitionIds.Add("ID Data Label", lblPrimaryID.Guid);

            // These hidden labels receive values from the refresh rule and from the authorization
            // logic added at the end.
            Control lblListDefaultAuth = ControlCreator.CreateDataLabel("hidden ListDefaultAuth Data Label", false);
            Control lblUserAuth = ControlCreator.CreateDataLabel("hidden UserAuth Data Label", false);
            Control lblIsEditable = ControlCreator.CreateDataLabel("hidden IsEditable Data Label", false);

            Control btnRefresh = ControlCreator.CreateToolbarButton(iView, "Refresh", "refresh", true);

            // Add, Edit, Delete and View start hidden. Their Guids are passed to
            // AddCollaborationAuthorization at the end of this method.
            Control btnAdd = ControlCreator.CreateToolbarButton(iView, "Add", "add", true);
            RuleHelper.OverwriteProperty("IsVisible", "false", btnAdd.Properties);
            Control btnEdit = ControlCreator.CreateToolbarButton(iView, "Edit", "edit", false);
            RuleHelper.OverwriteProperty("IsVisible", "false", btnEdit.Properties);
            Control btnDelete = ControlCreator.CreateToolbarButton(iView, "Delete", "delete", false);
            RuleHelper.OverwriteProperty("IsVisible", "false", btnDelete.Properties);
            Control btnLoad = ControlCreator.CreateToolbarButton(iView, "View", "load", false);
            RuleHelper.OverwriteProperty("IsVisible", "false", btnLoad.Properties);

            // The row count control counts on ListColumns[0], so the primary SmartObject needs at
            // least one list column.
            List<Control> controlList = new List<Control>
            {
                btnRefresh,
                btnAdd, btnEdit, btnDelete, btnLoad,
                lblPrimaryID,
                ControlCreator.CreateRowCount(RuleHelper.GetFieldID(ViewDefinition.Sources, primary.ListColumns[0]), ViewDefinition.Expressions),
                lblListDefaultAuth,
                lblUserAuth,
                lblIsEditable
            };

            ViewBase.AddToolbarControls(ViewDefinition, controlList);
            // The view is stored as ListReadonly with subtype ListLanding.
            StoreDetails(ViewDefinition, iView, primaryComponent.AppComponentType, primary, ViewType.ListReadonly, ViewSubType.ListLanding, fullSystemName);

            iView.ObjectName = view;

            #region List Rules
            // The load rule returned here ("validate") is reused by the check-state rule and by
            // the authorization step.
            Event validate = ViewBase.AddViewruleLoad(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events);

            iView.EventDefinitionIds.Add(validate.Properties["RuleName"], validate.DefinitionGuid);
            ViewDefinition.Events.Add(AddListViewruleCheckState(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Canvas, validate));

            //Event to enable or disable the nav buttons (View, Edit and Delete)
            List<Guid> navButtonIDs = new List<Guid>() { btnLoad.Guid, btnEdit.Guid, btnDelete.Guid };

            // The disable and enable rules switch the View, Edit and Delete buttons together. The
            // ID-changed rules below call them by Guid.
            Event disable = ViewBase.AddEnableOrDisableItems(false, navButtonIDs, ViewDefinition.Name, ViewDefinition.Guid);
            ViewDefinition.Events.Add(disable);

            iView.EventDefinitionIds.Add(disable.Properties["RuleName"], disable.DefinitionGuid);

            Event enable = ViewBase.AddEnableOrDisableItems(true, navButtonIDs, ViewDefinition.Name, ViewDefinition.Guid);
            ViewDefinition.Events.Add(enable);

            iView.EventDefinitionIds.Add(enable.Properties["RuleName"], enable.DefinitionGuid);

            // With pending records shown, pending rows must keep View enabled while Edit and
            // Delete stay disabled.
            if (_iApp.Workflow != null && _iApp.ShowPendingRecords == PendingRecords.Show)
            {
                //Move the enabling of the View button to its own handler so that the condition applies to the other buttons only
                Action disableButtons = RuleHelper.GetActionWithSpecificProperty("ControlID", btnLoad.Guid.ToString(), enable);
                enable.Handlers[0].Actions.Remove(disableButtons);

                enable.Handlers[0].Conditions.Add(RuleHelper.IfAdvancedCondition(RuleType.View,
                    new NotEquals(
                        new PropertyExpression(PropertyExpressionSourceType.Self, RuleHelper.GetFieldID(ViewDefinition.Sources, "PendingApproval").ToString(), ExpressionType.Runtime),
                        RuleHelper.StringValueExpression("true"))));

                // A new unconditional handler is inserted at index 0 to hold the View action, so
                // selecting any row still enables View.
                enable.Handlers.Insert(0, RuleHelper.NewIfHandler(RuleType.View));
                enable.Handlers[0].Actions.Add(disableButtons);

                //When the ID data label is changed
                Event whenIDIsChanged = RuleHelper.WhenXIsChanged(RuleType.View, "When " + lblPrimaryID.Name + " is Changed", RuleType.View, ViewDefinition.Name, EventSourceType.Control, lblPrimaryID.Guid);
                ViewDefinition.Events.Add(whenIDIsChanged);

                //Disable the buttons, then enable them again if an ID is set
                int idChangedIfHandler = whenIDIsChanged.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
                whenIDIsChanged.Handlers[idChangedIfHandler].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, disable.DefinitionGuid));

                int enableActionsHandlerIndex = whenIDIsChanged.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
                whenIDIsChanged.Handlers[enableActionsHandlerIndex].Conditions.Add(RuleHelper.IfControlSpecified(RuleType.View, lblPrimaryID.Guid));
                whenIDIsChanged.Handlers[enableActionsHandlerIndex].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, enable.DefinitionGuid));
            }
            else
            {
                // Without the pending-record logic, the base helper supplies the ID-changed rule.
                ViewDefinition.Events.Add(AddWhenIDDataLabelChanges(iView));
            }

            // The refresh rule also receives the four hidden labels, which it handles on each
            // refresh.
            Event refresh = ViewBase.AddViewruleRefresh(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events, new List<Guid> { lblListDefaultAuth.Guid, lblPrimaryID.Guid, lblUserAuth.Guid, lblIsEditable.Guid });
            iView.EventDefinitionIds.Add(refresh.Properties["RuleName"], refresh.DefinitionGuid);

            Event add = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Add", ViewDefinition.Name, ViewDefinition.Guid);
            iView.EventDefinitionIds.Add(add.Properties["RuleName"], add.DefinitionGuid);

            ViewDefinition.Events.Add(add);
            int addIfHandler = add.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));

            // "Add" navigates to the first Submit form of the app.
            var submitForm = _iApp.GetFormsByType(FormType.Submit).FirstOrDefault();
            Action openNewView = RuleHelper.NavigateToForm(RuleType.View, submitForm.Guid, iView.ParameterDefinitionIds.Keys.ToArray());
                        
            add.Handlers[addIfHandler].Actions.Add(openNewView);

            Event details = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Open Read Only Detail", ViewDefinition.Name, ViewDefinition.Guid);
            iView.EventDefinitionIds.Add(details.Properties["RuleName"], details.DefinitionGuid);

            ViewDefinition.Events.Add(details);
            int detailsIfHandler = details.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));

            var appOverviewForm = _iApp.GetFormsByType(FormType.AppOverview).FirstOrDefault();

            // The read-only detail opens the app overview form in a new browser window ("_blank")
            // and passes the ID label's value as InstanceID.
            Action openDetailView = RuleHelper.NavigateToForm(RuleType.View, appOverviewForm.Guid, iView.ParameterDefinitionIds.Keys.ToArray());
            RuleHelper.OverwriteProperty("Target", "_blank", openDetailView.Properties);
            openDetailView.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Hyperlink, "InstanceID", MappingSourceType.Control, iView.ControlDefinitionIds["ID Data Label"].ToString(), Guid.Empty));

            details.Handlers[detailsIfHandler].Actions.Add(openDetailView);

            Event edit = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Open Detail", ViewDefinition.Name, ViewDefinition.Guid);
            iView.EventDefinitionIds.Add(edit.Properties["RuleName"], edit.DefinitionGuid);

            ViewDefinition.Events.Add(edit);
            int editIfHandler = edit.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));

            // "Edit" navigates to the Update form named "AppUpdate" in the same window, with the
            // same InstanceID mapping.
            var editForm = _iApp.GetForm(FormType.Update, "AppUpdate");
            Action openEditView = RuleHelper.NavigateToForm(RuleType.View, editForm.Guid, iView.ParameterDefinitionIds.Keys.ToArray());
            openEditView.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Hyperlink, "InstanceID", MappingSourceType.Control, iView.ControlDefinitionIds["ID Data Label"].ToString(), Guid.Empty));

            edit.Handlers[editIfHandler].Actions.Add(openEditView);

            Event delete = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Delete", iView.SystemName, iView.Guid);
            ViewDefinition.Events.Add(delete);
            iView.EventDefinitionIds.Add(delete.Properties["RuleName"], delete.DefinitionGuid);

            int deleteIfHandler = delete.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            // The confirmation is the first action, so the delete steps added after it follow the
            // user's answer.
            delete.Handlers[deleteIfHandler].Actions.Add(RuleHelper.GetConfirmation(RuleType.View, "Delete Item", "This will permanently delete the record. Are you sure you want to delete this item?"));

            // When the workflow starts on delete, the record is not removed here. It is saved with
            // ApprovalStatus "Delete" and PendingApproval "Yes", the process is started with
            // InstanceID set from the ID label, and the list is refreshed.
            if (_iApp.Workflow != null && (_iApp.StartWorkflowOn == StartWorkflowOn.Deleted || _iApp.StartWorkflowOn == StartWorkflowOn.Both))
            {
                delete.Handlers[deleteIfHandler].Actions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "Save", primary.Guid, new List<Mapping> { RuleHelper.CreateBasicMapping(MappingTargetType.Property, primary.IDColumn, MappingSourceType.Control, iView.ControlDefinitionIds["ID Data Label"].ToString(), Guid.Empty), RuleHelper.CreateValueMapping(MappingTargetType.Property, "ApprovalStatus", "Delete"), RuleHelper.CreateValueMapping(MappingTargetType.Property, "PendingApproval", "Yes") }, new List<Mapping>()));

                Action sendPendingApprovalAction = RuleHelper.StartWorkflow(RuleType.View, _iApp.Workflow.ProcessName);
                delete.Handlers[deleteIfHandler].Actions.Add(sendPendingApprovalAction);

                sendPendingApprovalAction.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.ProcessParameter, "InstanceID", MappingSourceType.Control, iView.ControlDefinitionIds["ID Data Label"].ToString(), Guid.Empty));

                delete.Handlers[deleteIfHandler].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, refresh.DefinitionGuid));
            }
            else
            {
                // Otherwise the first Delete form opens as an 800 by 150 subform with InstanceID
                // and ApplicationID. The refresh rule is then found by its registered name
                // "viewrule Refresh".
                var deleteForm = _iApp.GetFormsByType(FormType.Delete).FirstOrDefault();
                delete.Handlers[deleteIfHandler].Actions.Add(RuleHelper.OpenSubform(RuleType.View, "Delete Related Records", "800", "150", deleteForm.Guid, new List<Mapping> { RuleHelper.CreateBasicMapping(MappingTargetType.Hyperlink, "InstanceID", MappingSourceType.Control, lblPrimaryID.Guid.ToString(), Guid.Empty), RuleHelper.CreateBasicMapping(MappingTargetType.Hyperlink, "ApplicationID", MappingSourceType.ApplicationProperty, "ApplicationID", Guid.Empty) }));

                delete.Handlers[deleteIfHandler].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, iView.EventDefinitionIds["viewrule Refresh"]));
            }
            
            //Add on click rule to toolbar buttons
            ViewDefinition.Events.Add(ViewBase.AddUnboundRuleToButtonClick(btnRefresh, refresh.DefinitionGuid, ViewDefinition.Guid, ViewDefinition.Name));
            ViewDefinition.Events.Add(ViewBase.AddUnboundRuleToButtonClick(iView, "Add ToolBar Button", "viewrule Add"));
            
            Event editClick = ViewBase.AddUnboundRuleToButtonClick(iView, "Edit ToolBar Button", "viewrule Open Detail");
            ViewDefinition.Events.Add(editClick);
          
            ViewDefinition.Events.Add(ViewBase.AddUnboundRuleToButtonClick(iView, "Delete ToolBar Button", "viewrule Delete"));
            Event loadClick = ViewBase.AddUnboundRuleToButtonClick(btnLoad, details.DefinitionGuid, ViewDefinition.Guid, ViewDefinition.Name);
            ViewDefinition.Events.Add(loadClick);
            // The row-click rule works on the view's ID field; double click reuses it.
            Event viewClicked = AddWhenViewIsClicked(iView, RuleHelper.GetFieldID(ViewDefinition.Sources, iView.IDColumnName));
            ViewDefinition.Events.Add(viewClicked);

            //When the list is double-clicked, open the edit or the read only detail
            Event doubleClickRead = RuleHelper.WhenMethodExecuted(RuleType.View, "ListDoubleClick", "When the View executed List item double click", ViewDefinition.Guid, ViewDefinition.Name);
            ViewDefinition.Events.Add(doubleClickRead);

            int openViewifHandler = doubleClickRead.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            doubleClickRead.Handlers[openViewifHandler].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, viewClicked.DefinitionGuid));

            // The second handler opens edit only when IsEditable is "true". With a workflow, the
            // row must also not be pending; for example, a pending row with IsEditable "true"
            // falls to the else handler and opens the read-only detail.
            int openViewifHandler2 = doubleClickRead.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));

            if (_iApp.Workflow != null)
            {
                doubleClickRead.Handlers[openViewifHandler2].Conditions.Add(RuleHelper.IfAdvancedCondition(RuleType.View, new And(new Equals(new PropertyExpression(PropertyExpressionSourceType.Control, lblIsEditable.Guid.ToString(), ExpressionType.Runtime), RuleHelper.StringValueExpression("true")),
                                                                                                                                new NotEquals(new PropertyExpression(PropertyExpressionSourceType.Self, RuleHelper.GetFieldID(ViewDefinition.Sources, "PendingApproval").ToString(), ExpressionType.Runtime), RuleHelper.StringValueExpression("true")))));
            }
            else
            {
                doubleClickRead.Handlers[openViewifHandler2].Conditions.Add(RuleHelper.IfAdvancedCondition(RuleType.View, new Equals(new PropertyExpression(PropertyExpressionSourceType.Control, lblIsEditable.Guid.ToString(), ExpressionType.Runtime), RuleHelper.StringValueExpression("true"))));
            }

            doubleClickRead.Handlers[openViewifHandler2].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, editClick.DefinitionGuid));

            // The else handler, added last, runs the View button's click rule whenever the edit
            // condition fails.
            doubleClickRead.Handlers.Add(RuleHelper.NewElseHandler(RuleType.View));
            doubleClickRead.Handlers[doubleClickRead.Handlers.Count - 1].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, loadClick.DefinitionGuid));

            #endregion

            // Authorization is added to the load rule and controls the four action buttons using
            // the two authorization labels.
            _iApp.AddCollaborationAuthorization(ViewDefinition, validate, lblListDefaultAuth.Guid, lblUserAuth.Guid, btnLoad.Guid, btnEdit.Guid, btnAdd.Guid, btnDelete.Guid);
            //Mapping for value when submitted is complete
            validate.Handlers[validate.Handlers.Count - 1].Actions[0].Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.Property, "IsSubmitted", "Yes"));

            //Sets pending approval to No when pending records are hidden
            if (_iApp.Workflow != null && _iApp.ShowPendingRecords == PendingRecords.Hide)
            {
                // With pending records hidden, the same action also gets PendingApproval = "No".
                validate.Handlers[validate.Handlers.Count - 1].Actions[0].Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.Property, "PendingApproval", "No"));
            }

            //Apply Standards to List view
            ApplyStandards(false, true, ViewDefinition, iView);
            // This runs after every control has been added, so each control gets its missing
            // OnChange event.
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);

            // This sets the category on the inherited _iView, not on the local iView; for example,
            // category "Apps" becomes "Apps\Views".
            _iView.Category = _iApp.Category + @"\Views";
        }
    }
}
