/*
 * Builds an editable list view for the "UserAuthorization" SmartObject and adds it to the
 * AppAdministrator app component. The constructor fills in the intermediate view's metadata.
 * Create then generates the view definition, turns add/edit row controls into a caption label, a
 * unique-name picker and an authorization-level drop-down, and wires the toolbar and list rules.
 * The save rule first runs the field-validation and uniqueness rules by their definition GUIDs. It
 * persists new, changed and removed rows only when the shared validation label is still empty;
 * otherwise it shows the label's text as a warning. The two validation rules and the refresh rule
 * must exist before the save rule is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Collaboration.ListView
{
	/// <summary>
	/// Generator for the editable list view of user authorization records; the base class supplies
	/// the view-building, rule and toolbar helpers used here.
	/// </summary>
	class UserAuthorization : ListViewBase
	{
		/// <summary>
		/// SmartObject the view is bound to, resolved once in the constructor;
		/// ViewruleValidateUniqueness reads it again to call its List method.
		/// </summary>
		protected IntermediateSmartObject _smoUserAuth;

		/// <summary>
		/// Only sets up the intermediate view's metadata and registration; no view definition
		/// exists until Create runs.
		/// </summary>
		internal UserAuthorization(AppCreator appCreator)
			: base(appCreator)
		{
			// SmartObject
			_smoUserAuth = hn.GetSmartObjectByObjectName("UserAuthorization");

			// View
			_iView.ObjectName = _smoUserAuth.ObjectName;
			// ListEditable must match the ViewGenerator type created in Create, or the generated
			// layout and the editable-list rules disagree.
			_iView.ViewType = ViewType.ListEditable;
			_iView.Category = hn.FormatCategory(CategoryType.Administration, CategoryType.Views);
			// With NameSpace "N", SystemName "S" and object name "UserAuthorization", this yields
			// "N.S.EditableListView.UserAuthorization".
			_iView.SystemName = hn.NameSpace + "." + hn.SystemName + ".EditableListView." + _iView.ObjectName;
			_iView.FriendlyName = hn.DisplayName + " Edit " + _smoUserAuth.FriendlyName + " List";
			_iView.ClassType = GetType();

			// ID and primary column names come from the SmartObject; later mappings use
			// IDColumnName to find the ID field in the view sources.
			_iView.ISmartObject = _smoUserAuth;
			_iView.IDColumnName = _smoUserAuth.IDColumn;
			_iView.PrimaryColumnName = _smoUserAuth.PrimaryColumn;

			// Add views to AppAdministrator AppComponent
			hn.GetAppComponent(AppComponentType.AppAdministrator).IntermediateViews.Add(_iView);
		}

		/// <summary>
		/// Order matters throughout: the view is generated first, controls are reshaped, then rules
		/// are added. Later rules look up earlier ones by name or by GUID, and system on-change
		/// events are filled in last.
		/// </summary>
		public override void Create()
		{
			IntermediateSmartObject smoAuth = _iView.ISmartObject;
			ViewGenerator viewGenerator = new ViewGenerator(ViewType.ListEditable);

			// Only the SmartObject's list columns are opted in, so the view's fields and sources
			// are limited to them.
			OptInProperties(viewGenerator, smoAuth, smoAuth.ListColumns.ToArray());

			ViewDefinition = GenerateView(viewGenerator, _iView, smoAuth.SystemName);
			CreateAddEditRow(ViewDefinition, _iView);
			// The default list load is taken out of the init rule; the list is loaded instead by
			// the standard load rule, which is chained onto the init event further down.
			RemoveDefaultGetListFromInit(ViewDefinition);
			SetEditableListViewProperties(ViewDefinition);

			// Controls
			Control dlblIDData = ControlCreator.CreateDataLabel("hidden " + smoAuth.IDColumn + " Data Label");
			_iView.ControlDefinitionIds.Add("ID Data Label", dlblIDData.Guid);

			// The row count is bound to the field of the first list column, so an empty
			// ListColumns makes this index fail.
			Control dlblRowCount = ControlCreator.CreateRowCount(RuleHelper.GetFieldID(ViewDefinition.Sources, smoAuth.ListColumns[0]), ViewDefinition.Expressions);
			_iView.ControlDefinitionIds.Add("hidden RowCount Data Label", dlblRowCount.Guid);

			// The validation and user-exists labels are not registered in ControlDefinitionIds;
			// they are only handed to the rule builders, which write to and test them.
			Control dlblValidate = ControlCreator.CreateDataLabel("hidden ValidationMessage Data Label");
			Control dlblUserExists = ControlCreator.CreateDataLabel("hidden UserExists Data Label");

			// Toolbar
			Control cbtnEdit = ControlCreator.CreateToolbarButton(_iView, "Edit", "edit", false);
			Control cbtnDelete = ControlCreator.CreateToolbarButton(_iView, "Delete", "delete", false);

			List<Control> toolbar = new List<Control>
			{
				ControlCreator.CreateToolbarButton(_iView, "Refresh", "refresh", true),
				ControlCreator.CreateToolbarButton(_iView, "Add",     "add",     true),
				cbtnEdit,
				cbtnDelete,
				ControlCreator.CreateToolbarButton(_iView, "Save",    "save",    true),
				dlblIDData,
				dlblRowCount,
				dlblValidate,
				dlblUserExists
			};
			// The hidden data labels go in with the buttons, which is how they become part of the
			// view's controls.
			AddToolbarControls(ViewDefinition, toolbar);

			// AddEdit
			Control cdlblCaption = GetAddEditRowControl("DisplayName", ViewDefinition.Canvas);
			// The DisplayName cell in the add/edit row becomes a read-only data label that fills
			// its column, and it is renamed to match.
			cdlblCaption.Type = "DataLabel";
			cdlblCaption.Properties.Add("LiteralVal", "false");
			cdlblCaption.Properties.Add("Width", "100%");
			RenameControl(cdlblCaption, "DisplayName AddEdit Data Label", ViewDefinition.Events, _iView.ControlDefinitionIds);

			// UniqueName
			_iView.RequiredControlIds.Clear();
			Control cpickUniqueName = GetAddEditRowControl("UniqueName", ViewDefinition.Canvas);
			_iView.ControlDefinitionIds.Add("UniqueName", cpickUniqueName.Guid);
			_iView.RequiredControlIds.Add("UniqueName", cpickUniqueName.Guid);
			// Registering UniqueName before the conversion lets the picker helper find the control
			// by that key.
			UniqueNameToPickerEditableListView(ViewDefinition, _iView);

			// Required fields
			StoreControlsFieldsParameters(smoAuth.RequiredProperties);

			// AuthorizationLevelID
			IntermediateSmartObject smoAuthLvl = hn.GetSmartObjectByObjectName("AuthorizationLevel");
			Control cdrpdwnAuthLvlID = GetAddEditRowControl("AuthorizationLevelID", ViewDefinition.Canvas);
			// Name and DisplayName are set to the same text, and that name is also the key in
			// RequiredControlIds and the ControlName property.
			cdrpdwnAuthLvlID.Name = cdrpdwnAuthLvlID.DisplayName = "AuthorizationLevelID AddEdit Drop-Down List";
			_iView.RequiredControlIds.Add(cdrpdwnAuthLvlID.Name, cdrpdwnAuthLvlID.Guid);
			cdrpdwnAuthLvlID.Type = "DropDown";
			RuleHelper.OverwriteProperty("ControlName", cdrpdwnAuthLvlID.Name, cdrpdwnAuthLvlID.Properties);
			RuleHelper.OverwriteProperty("WaterMarkText", "Select an item", cdrpdwnAuthLvlID.Properties);
			RuleHelper.OverwriteProperty("DataType", "guid", cdrpdwnAuthLvlID.Properties);
			RuleHelper.OverwriteProperty("DataSourceType", "SmartObject", cdrpdwnAuthLvlID.Properties);
			// The drop-down loads its items from the AuthorizationLevel SmartObject's GetList,
			// stores that object's ID column as a GUID value and shows its Title.
			RuleHelper.OverwriteProperty("AssociationSO", smoAuthLvl.Guid.ToString(), cdrpdwnAuthLvlID.Properties);
			RuleHelper.OverwriteProperty("AssociationMethod", "GetList", cdrpdwnAuthLvlID.Properties);
			RuleHelper.OverwriteProperty("ValueProperty", smoAuthLvl.IDColumn, cdrpdwnAuthLvlID.Properties);
			RuleHelper.OverwriteProperty("DisplayTemplate", "Title", "Title", cdrpdwnAuthLvlID.Properties);
			RuleHelper.OverwriteProperty("AllowEmptySelection", "true", cdrpdwnAuthLvlID.Properties);

			// The init event is created if missing; its first handler receives both the drop-down
			// population and, later, the list load.
			Event ruleLoadDropDowns = RuleHelper.GetOrCreateInitEvent(RuleType.View, ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events);
			// GetList is filtered with the input ValidForUser = "Yes", so only levels flagged that
			// way appear in the drop-down.
			SourceCode.Forms.Authoring.Eventing.Action populateAuthLvl =
				RuleHelper.PopulateListControl(
					RuleType.View, cdrpdwnAuthLvlID.Guid, "GetList", smoAuthLvl.Guid, ViewDefinition.Guid,
					new List<Mapping> { RuleHelper.CreateValueMapping(MappingTargetType.Input, "ValidForUser", "Yes") },
					new List<Mapping>
					{
						RuleHelper.CreateBasicMapping(MappingTargetType.ViewDataLabel, cdrpdwnAuthLvlID.Guid.ToString(),
						                              MappingSourceType.SmartObject, smoAuthLvl.Guid.ToString())
					});
			RuleHelper.SortBy(populateAuthLvl.Properties, PropertyExpressionSourceType.ObjectProperty, "SortBy", SortDirection.Ascending);
			ruleLoadDropDowns.Handlers[0].Actions.Add(populateAuthLvl);

			// Copies the source tied to the list's AuthorizationLevelID display control and
			// rebinds the copy to the drop-down. First throws if no source has that display
			// control's GUID as its context.
			Source sourceLevel = ViewDefinition.Sources.Cast<Source>().First(s => s.ContextID ==
			                                                                      GetDisplayRowControl("AuthorizationLevelID List Display",
			                                                                                           ViewDefinition.Canvas).Guid.ToString()).
				Clone();
			sourceLevel.ContextID = cdrpdwnAuthLvlID.Guid.ToString();
			ViewDefinition.Sources.Add(sourceLevel);

			// Events
			Event loadvrule = AddStandardListViewLoadRule(_iView, AppComponentType.AppAdministrator);
			ViewDefinition.Events.Add(loadvrule);

			ruleLoadDropDowns.Handlers[0].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, loadvrule.DefinitionGuid));

			// The load action's default parameters are removed so the list is fetched unfiltered,
			// sorted by DisplayName ascending.
			loadvrule.Handlers[0].Actions[0].Parameters.Clear();
			RuleHelper.SortBy(loadvrule.Handlers[0].Actions[0].Properties, PropertyExpressionSourceType.ObjectProperty, "DisplayName", SortDirection.Ascending);

			ViewDefinition.Events.Add(AddEnableItems(_iView, ListViewType.Editable));
			ViewDefinition.Events.Add(AddDisableItems(_iView, ListViewType.Editable));

			// The refresh rule is registered under its RuleName; ViewruleSave later reads
			// EventDefinitionIds["viewrule Refresh"], so this must come first.
			Event ruleRefresh = AddViewruleRefresh(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events,
			                                       new List<Guid> { dlblIDData.Guid });
			_iView.EventDefinitionIds.Add(ruleRefresh.Properties["RuleName"], ruleRefresh.DefinitionGuid);

			Event ruleEdit = AddEditableListViewruleOpenDetail(_iView);
			ViewDefinition.Events.Add(ruleEdit);

			ViewDefinition.Events.Add(AddEditableListViewruleAdd(_iView));

			string parentName = smoAuth.FriendlyName;
			ViewDefinition.Events.Add(AddEditableListViewruleDelete(parentName, _iView));

			// The GUIDs are collected in run order: field validation first, then uniqueness. The
			// save rule executes them in that order before checking the validation label.
			List<Guid> methodIDs = new List<Guid>();

			Event ruleValidateFields = ViewruleValidateFields(dlblValidate);
			ViewDefinition.Events.Add(ruleValidateFields);
			methodIDs.Add(ruleValidateFields.DefinitionGuid);

			Event ruleValidateUniqueness = ViewruleValidateUniqueness(dlblUserExists, dlblValidate);
			ViewDefinition.Events.Add(ruleValidateUniqueness);
			methodIDs.Add(ruleValidateUniqueness.DefinitionGuid);

			Event ruleSave = ViewruleSave(dlblValidate, methodIDs);
			ViewDefinition.Events.Add(ruleSave);

			// List item added and changed both run "viewrule Save" by name, so edits in the grid
			// are saved straight away.
			ViewDefinition.Events.Add(AddWhenItemIsX("ListItemAdded", "When the View executed List item added", "viewrule Save", _iView));
			ViewDefinition.Events.Add(AddWhenItemIsX("ListItemChanged", "When the View executed List item changed", "viewrule Save", _iView));
			ViewDefinition.Events.Add(AddWhenItemIsRemoved(_iView));
			ViewDefinition.Events.Add(AddWhenIDDataLabelChanges(_iView));

			// Each button is bound by control name to a rule name; a renamed button or rule breaks
			// the link.
			ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(_iView, "Refresh ToolBar Button", "viewrule Refresh"));
			ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(_iView, "Add ToolBar Button", "viewrule Add"));
			ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(_iView, "Edit ToolBar Button", "viewrule Open Detail"));
			ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(_iView, "Delete ToolBar Button", "viewrule Delete"));
			ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(_iView, "Save ToolBar Button", "viewrule Save"));

			ViewDefinition.Events.Add(AddWhenViewIsClicked(_iView, RuleHelper.GetFieldID(ViewDefinition.Sources, _iView.IDColumnName)));
			ViewDefinition.Events.Add(AddStandardWhenViewIsDoubleClicked("When Edit ToolBar Button is Clicked", _iView));

			// The check-state rule receives the load rule, tying its checks to the same data load.
			ViewDefinition.Events.Add(AddListViewruleCheckState(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Canvas, loadvrule));

			ApplyStandards(false, false, ViewDefinition, _iView);

			// Runs last so every control added above gets its system on-change event.
			RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);
		}

		/// <summary>
		/// Builds the rule from three handlers. The first runs unconditionally: it clears the
		/// validation label and runs each validation rule. The second runs only if the label is
		/// still empty: it accepts the row, creates, updates and deletes by item state, then
		/// refreshes. The else handler shows the label's text as a warning.
		/// </summary>
		protected Event ViewruleSave(Control dlblValidate, List<Guid> validationMethodIds)
		{
			Event rule = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Save", ViewDefinition.Name, ViewDefinition.Guid);

			// No conditions are added to this handler, so its actions always run.
			int ifID = rule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
			ActionCollection otherwise = rule.Handlers[ifID].Actions;
			RuleType ruleType = RuleType.View;
			// Clearing the label first stops a message from an earlier failed save from blocking
			// this one.
			otherwise.Add(RuleHelper.TransferData(ruleType, ViewDefinition.Guid, RuleHelper.CreateValueMapping(MappingTargetType.ViewDataLabel, dlblValidate.Guid.ToString(), string.Empty)));

			foreach (Guid id in validationMethodIds)
			{
				rule.Handlers[ifID].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, id));
			}

			// Despite its name this is an If handler; its condition is that the validation label
			// has no value, which means both validation rules passed.
			int elseID = rule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));

			rule.Handlers[elseID].
				Conditions.Add(RuleHelper.IfControlNotSpecified(RuleType.View, dlblValidate.Guid));

			RuleHelper.RowAction("AcceptItem", _iView, rule.Handlers[elseID]);

			// Create runs for every item in the New state; the actions below fill its inputs with
			// the current user's display name and FQN and the current date for the created and
			// modified audit fields.
			Event createAction = ExecuteMethodForAllItems(ActionExecutionType.DynamicParameters,
			                                              ActionItemState.New,
			                                              "Create", true,
			                                              ViewDefinition,
			                                              ViewDefinition.Guid);
			
			rule.Handlers[elseID].Actions.Add(createAction);

			// Add IsDeleted mapping only if the ISO supports soft-deletes
			if (_iView.ISmartObject != null)
			{
				if (_iView.ISmartObject.Properties.Cast<IntermediateProperty>().Any(p => p.Name == "IsDeleted"))
				{
					createAction.Parameters.Add(RuleHelper.CreateIsDeletedMapping(false));
				}
			}
			
			createAction.Parameters.Add(RuleHelper.CreateBasicMapping(
				MappingTargetType.Input,
				"CreatedByDisplayName",
				MappingSourceType.Constant,
				SystemVariable.CurrentUserDisplayName.ToString()
				));

			createAction.Parameters.Add(RuleHelper.CreateBasicMapping(
				MappingTargetType.Input,
				"CreatedByUniqueName",
				MappingSourceType.Constant,
				SystemVariable.CurrentUserFQN.ToString()
				));

			createAction.Parameters.Add(RuleHelper.CreateBasicMapping(
				MappingTargetType.Input,
				"CreatedOn",
				MappingSourceType.Constant,
				SystemVariable.CurrentDate.ToString()
				));

			createAction.Parameters.Add(RuleHelper.CreateBasicMapping(
				MappingTargetType.Input,
				"ModifiedByDisplayName",
				MappingSourceType.Constant,
				SystemVariable.CurrentUserDisplayName.ToString()
				));

			createAction.Parameters.Add(RuleHelper.CreateBasicMapping(
				MappingTargetType.Input,
				"ModifiedByUniqueName",
				MappingSourceType.Constant,
				SystemVariable.CurrentUserFQN.ToString()
				));

			createAction.Parameters.Add(RuleHelper.CreateBasicMapping(
				MappingTargetType.Input,
				"ModifiedOn",
				MappingSourceType.Constant,
				SystemVariable.CurrentDate.ToString()
				));

			// Save runs for each Dirty item, keyed by the value in the ID field, and only the
			// modified audit fields are refreshed.
			Event updateAction = ExecuteMethodForAllItems(ActionExecutionType.DynamicParameters,
			                                              ActionItemState.Dirty,
			                                              "Save", true,
			                                              ViewDefinition,
			                                              ViewDefinition.Guid);

			rule.Handlers[elseID].Actions.Add(updateAction);

			updateAction.Parameters.Add(RuleHelper.CreateBasicMapping(
				MappingTargetType.Input,
				_iView.IDColumnName,
				MappingSourceType.DataLabelValue,
				RuleHelper.GetFieldID(ViewDefinition.Sources, _iView.IDColumnName).ToString()));

			updateAction.Parameters.Add(RuleHelper.CreateBasicMapping(
				MappingTargetType.Input,
				"ModifiedByDisplayName",
				MappingSourceType.Constant,
				SystemVariable.CurrentUserDisplayName.ToString()
				));

			updateAction.Parameters.Add(RuleHelper.CreateBasicMapping(
				MappingTargetType.Input,
				"ModifiedByUniqueName",
				MappingSourceType.Constant,
				SystemVariable.CurrentUserFQN.ToString()
				));

			updateAction.Parameters.Add(RuleHelper.CreateBasicMapping(
				MappingTargetType.Input,
				"ModifiedOn",
				MappingSourceType.Constant,
				SystemVariable.CurrentDate.ToString()
				));

			// Only execute if the SO contains a soft delete property
			if (_iView.ISmartObject != null)
			{
				if (_iView.ISmartObject.Properties.Cast<IntermediateProperty>().Any(p => p.Name == "IsDeleted"))
				{
					Event deleteAction = ExecuteMethodForAllItems(ActionExecutionType.DynamicParameters,
					                                              ActionItemState.Deleted,
					                                              "Save", false,
					                                              ViewDefinition,
					                                              ViewDefinition.Guid);

					deleteAction.Parameters.Add(RuleHelper.CreateIsDeletedMapping(true));

					deleteAction.Parameters.Add(RuleHelper.CreateBasicMapping(
						MappingTargetType.Input,
						_iView.IDColumnName,
						MappingSourceType.DataLabelValue,
						RuleHelper.GetFieldID(ViewDefinition.Sources, _iView.IDColumnName).ToString()));

					rule.Handlers[elseID].Actions.Add(deleteAction);
				}
				else
				{
					Event deleteAction = ExecuteMethodForAllItems(ActionExecutionType.DynamicParameters,
					                                              ActionItemState.Deleted,
					                                              "Delete", false,
					                                              ViewDefinition,
					                                              ViewDefinition.Guid);

					deleteAction.Parameters.Add(RuleHelper.CreateBasicMapping(
						MappingTargetType.Input,
						_iView.IDColumnName,
						MappingSourceType.DataLabelValue,
						RuleHelper.GetFieldID(ViewDefinition.Sources, _iView.IDColumnName).ToString()));

					rule.Handlers[elseID].Actions.Add(deleteAction);
				}
			}
			else
			{
				Event deleteAction = ExecuteMethodForAllItems(ActionExecutionType.DynamicParameters,
				                                              ActionItemState.Deleted,
				                                              "Delete", false,
				                                              ViewDefinition,
				                                              ViewDefinition.Guid);
				deleteAction.Parameters.Add(RuleHelper.CreateBasicMapping(
					MappingTargetType.Input,
					_iView.IDColumnName,
					MappingSourceType.DataLabelValue,
					RuleHelper.GetFieldID(ViewDefinition.Sources, _iView.IDColumnName).ToString()));

				rule.Handlers[elseID].Actions.Add(deleteAction);
			}

			// The refresh rule runs after all persistence actions so the list reloads what was
			// stored.
			rule.Handlers[elseID].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, _iView.EventDefinitionIds["viewrule Refresh"]));

			int elseID4 = rule.Handlers.Add(RuleHelper.NewElseHandler(RuleType.View));
			string formName = "Save";
			// The message body is a source mapping to the validation label, so whatever text the
			// validation rules wrote there is displayed.
			string strMessage = RuleHelper.SourceMappingToXml(MappingSourceType.ViewDataLabel, dlblValidate.Guid.ToString());
			rule.Handlers[elseID4]
			    .Actions.Add(RuleHelper.ShowMessageRaw(RuleType.Form, RuleHelper.MessageBoxSize.Medium, RuleHelper.MessageBoxType.Warning, "View Validation",
			                                 "Validation Failed For " + formName, strMessage));

			// Registered as "viewrule Save", the name used by the list-item and toolbar rules.
			_iView.EventDefinitionIds.Add(rule.Properties["RuleName"], rule.DefinitionGuid);
			return rule;
		}

		/// <summary>
		/// Puts every control in RequiredControlIds into one validation group as required. The
		/// generated handlers report failures through dlblValidate, which ViewruleSave then checks.
		/// The rule is not registered by name; ViewruleSave runs it by DefinitionGuid.
		/// </summary>
		protected Event ViewruleValidateFields(Control dlblValidate)
		{
			Event rule = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Validate Fields", ViewDefinition.Name, ViewDefinition.Guid);


			ValidationGroup group = new ValidationGroup() { Name = "ValidationGroupForEvent" };

			foreach (Guid id in _iView.RequiredControlIds.Values)
			{
				ValidationGroupControl control = new ValidationGroupControl()
				{
					ControlGuid = id,
					IsRequired = true
				};
				group.Controls.Add(control);
			}

			// Handle SortBy prop
			if (GetAddEditRowControl("SortBy", ViewDefinition.Canvas) != null)
			{
				ValidationGroupControl sortBy = new ValidationGroupControl()
				{
					ControlGuid = GetAddEditRowControl("SortBy", ViewDefinition.Canvas).Guid,
					IsRequired = false
				};
				group.Controls.Add(sortBy);
			}

			CreateValidationGroupActionHandlers(dlblValidate.Guid, rule.Handlers, ViewDefinition.Guid, _iView.FriendlyName + " Detail", group, ViewDefinition.ValidationGroups);

			return rule;
		}

		/// <summary>
		/// Checks whether a record already exists for the chosen unique name. It clears
		/// dlblUserExists, then runs the List method filtered by UniqueName and writes any match's
		/// UniqueName into that label. If the label then holds a value, it writes an HTML message
		/// into dlblValidate, which makes ViewruleSave skip persistence and show the warning.
		/// </summary>
		protected Event ViewruleValidateUniqueness(Control dlblUserExists, Control dlblValidate)
		{
			Event rule = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Validate Uniqueness", ViewDefinition.Name, ViewDefinition.Guid);

			int ifID = rule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
			ActionCollection otherwise = rule.Handlers[ifID].Actions;
			RuleType ruleType = RuleType.View;
			otherwise.Add(RuleHelper.TransferData(ruleType, ViewDefinition.Guid, RuleHelper.CreateValueMapping(MappingTargetType.ViewDataLabel, dlblUserExists.Guid.ToString(), string.Empty)));

			List<Mapping> parameters = new List<Mapping>();
			// The filter value comes from the UniqueName field, so FieldDefinitionIds must already
			// contain "UniqueName".
			parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Input, "UniqueName",
			                                             MappingSourceType.DataLabelValue, _iView.FieldDefinitionIds["UniqueName"].ToString()));
			List<Mapping> output = new List<Mapping>();
			output.Add(RuleHelper.CreateBasicMapping(MappingTargetType.ViewDataLabel, dlblUserExists.Guid.ToString(), MappingSourceType.ObjectProperty,
			                                         "UniqueName"));
			// The List method's name is taken from the SmartObject's method map rather than fixed,
			// so it follows whatever name the SmartObject defines.
			string methodName = _smoUserAuth.Methods[CRUDL.List];
			Guid guidSmartObject = _smoUserAuth.Guid;
			rule.Handlers[ifID].Actions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View, methodName,
			                                                                    guidSmartObject, parameters,
			                                                                    output));

			int ifHandler = rule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
			// This second handler runs after the lookup, so a non-empty dlblUserExists means at
			// least one matching record was returned.
			rule.Handlers[ifHandler].Conditions.Add(RuleHelper.IfControlSpecified(RuleType.View, dlblUserExists.Guid));

			SourceMapping smDetails = RuleHelper.CreateValueSourceMapping("<b>Existing Entry Found</b><br><i>Unique Name - </i>Authorization setting already exists for specified user.<br><br>");

			rule.Handlers[ifHandler].Actions.Add(RuleHelper.TransferData(RuleType.View, ViewDefinition.Guid, CreateValidationMapping(dlblValidate.Guid, smDetails)));

			return rule;
		}
	}
}
