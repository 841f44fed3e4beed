/*
 * Generates an editable list view for the AuthorizationLevel smart object under the app
 * administrator component and wires all of its rules into ViewDefinition and the intermediate view
 * iView. Create first builds the view, toolbar, computed "List Default Authorization" column and
 * add/edit row, then layers rules on top: a load rule, enable/disable toggles, save, refresh, edit
 * and a "Set As Default Authorization" flow. Two hidden data labels carry the state these rules
 * share: the selected row's ID and the ID of the row currently flagged IsListDefault. Many steps
 * reach into handlers and actions by index, so the order in which rules are built and edited
 * matters.
 */
namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Collaboration.ListView
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using SourceCode.Framework;
	using SourceCode.Forms.Authoring;
	using SourceCode.Forms.Authoring.Eventing;
	using SourceCode.Forms.Authoring.Filters;
	using SourceCode.Forms.Utilities;
	using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
	using static SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListViewBase;

	class AuthorizationLevel : ListViewBase
	{
		internal AuthorizationLevel(AppCreator appCreator) : base(appCreator) { }

		public override void Create()
		{
			var admin = hn.GetAppComponent(AppComponentType.AppAdministrator);
			string smartObjectName = "AuthorizationLevel";
			string smartObjectDisplayName = "Authorization Level";
			var authorizationLevelSmartObject = hn.GetSmartObjectByObjectName(smartObjectName);
			// The space is joined to hn.DisplayName inside the interpolation, so an empty
			// DisplayName still leaves a leading space in the title.
			string viewTitle = $"{hn.DisplayName + " "}Edit {authorizationLevelSmartObject.FriendlyName} List";
			// The same viewName is passed to StoreDetails further down, so both places carry one
			// identifier.
			string viewName = $"{hn.NameSpace}.{hn.SystemName}.EditableListView.{smartObjectName}";

			var viewBuilder = new ViewGenerator(SourceCode.Forms.Authoring.ViewType.List, ViewCreationOption.AllControls, null);

			// Only the smart object's ListColumns are opted in, which defines the fields the list
			// view is generated with.
			OptInProperties(viewBuilder, authorizationLevelSmartObject, authorizationLevelSmartObject.ListColumns.ToArray());

			// Every later step edits this ViewDefinition in place, so it must be assigned before
			// anything else touches it.
			ViewDefinition = GenerateView(viewBuilder, viewTitle, viewName, authorizationLevelSmartObject.SystemName);

			var iView = CreateIntermediateView(this.ViewDefinition, admin);

			var idDataLabel = ControlCreator.CreateDataLabel("hidden " + authorizationLevelSmartObject.IDColumn + " Data Label", false);
			// The selected row's ID label is registered in iView under the fixed key "ID Data
			// Label".
			iView.ControlDefinitionIds.Add("ID Data Label", idDataLabel.Guid);

			var refreshButton = ControlCreator.CreateToolbarButton(iView, "Refresh", "refresh");
			var editButton = ControlCreator.CreateToolbarButton(iView, "Edit", "edit", false);
			var saveButton = ControlCreator.CreateToolbarButton(iView, "Save", "save");
			var setAsDefaultButton = ControlCreator.CreateToolbarButton(iView, "SetAuth", "load", false);
			// The button is created with the text "SetAuth", and that text is then replaced with
			// the label users see.
			RuleHelper.OverwriteProperty("Text", "Set As Default Authorization", setAsDefaultButton.Properties);

			// Holds the ID of the row currently flagged as list default; the load rule fills it
			// and the set-default rule overwrites it.
			var currentAuthIDDataLabel = ControlCreator.CreateDataLabel("hidden CurrentAuthID Data Label", false);

			var toolbarButtons = new List<Control>
			{
				refreshButton,
				editButton,
				saveButton,
				setAsDefaultButton,
				idDataLabel,
				ControlCreator.CreateRowCount(RuleHelper.GetFieldID(ViewDefinition.Sources, authorizationLevelSmartObject.ListColumns[0]), ViewDefinition.Expressions),
				currentAuthIDDataLabel
			};
			AddToolbarControls(ViewDefinition, toolbarButtons);

			var expressionSetIsDefault = ExpressionSetIsDefault(ViewDefinition.Sources);
			// The expression is added to the view's Expressions before AddColumn uses it for the
			// computed column.
			ViewDefinition.Expressions.Add(expressionSetIsDefault);
			AddColumn("List Default Authorization", expressionSetIsDefault, false, ViewDefinition);

			MoveColumn(RuleHelper.GetFieldID(ViewDefinition.Sources, "SortBy"), 0, ViewDefinition.Canvas);

			// Indexes 1 to 3 are resized below, so the returned collection must hold at least four
			// entries.
			var sortByAroundColumns = ResizeColumnsAroundSortBy(ViewDefinition);
			sortByAroundColumns[1].Size = "20.5%";
			sortByAroundColumns[2].Size = "54%";
			sortByAroundColumns[3].Size = "19.5%";

			CreateAddEditRow(ViewDefinition, iView);
			// The add/edit row control for the computed column is switched to a DataLabel type.
			GetAddEditRowControl("List Default Authorization DataLabel", ViewDefinition.Canvas).Type = "DataLabel";

			StoreDetails(ViewDefinition, iView, admin.AppComponentType, authorizationLevelSmartObject, ViewType.ListEditable, ViewSubType.None, viewName);

			// "Valid" starts as "Yes"; the open-detail rule sets it to "No" as its first action.
			iView.ParameterDefinitionIds.Add("Valid", ViewDefinition.Parameters.Add("Valid", ParameterDataType.TwoValueString, "Yes").Guid);

			// The init event runs smartObjectListLoad instead, hooked in further down.
			RemoveDefaultGetListFromInit(ViewDefinition);
			SetEditableListViewProperties(ViewDefinition);

			var smartObjectListLoad = AddStandardListViewLoadRule(iView, admin.AppComponentType);
			ViewDefinition.Events.Add(smartObjectListLoad);

			// Takes the first action of the load rule's first handler, drops its parameters and
			// sorts by the SortBy control in ascending order.
			var getListAction = smartObjectListLoad.Handlers[0].Actions[0];
			getListAction.Parameters.Clear();
			RuleHelper.SortBy(getListAction.Properties, PropertyExpressionSourceType.Control, "SortBy", SortDirection.ASC);
			var filterProperty = RuleHelper.GetProperty("Method", getListAction.Properties);
			// Removing and re-adding the Method property moves it to the end of the property
			// collection.
			getListAction.Properties.Remove(filterProperty);
			getListAction.Properties.Add(filterProperty);

			// A second GetList, filtered on IsListDefault = "Yes", copies the default row's ID
			// column into currentAuthIDDataLabel.
			smartObjectListLoad.Handlers[0].Actions.Add(
				RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "GetList", authorizationLevelSmartObject.Guid,
					new List<Mapping>
					{
						RuleHelper.CreateValueMapping(MappingTargetType.Filter, "IsListDefault", "Yes")
					},
					new List<Mapping>
					{
						RuleHelper.CreateBasicMapping(MappingTargetType.Control, currentAuthIDDataLabel.Guid.ToString(), MappingSourceType.SmartObject, authorizationLevelSmartObject.IDColumn)
					}));

			var initEvent = RuleHelper.GetOrCreateInitEvent(RuleType.View, ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events);
			// If the init event comes back null or has no handlers, the load rule is never run on
			// init.
			if (initEvent != null && initEvent.Handlers.Count > 0)
			{
				RuleHelper.ExecuteAnotherRule(RuleType.View, smartObjectListLoad.DefinitionGuid, initEvent.Handlers[0]);
			}

			var toggledControls = new List<Guid> { editButton.Guid, setAsDefaultButton.Guid };
			var disableOnDelete = AddEnableOrDisableItems(false, toggledControls, ViewDefinition.Name, ViewDefinition.Guid);
			this.ViewDefinition.Events.Add(disableOnDelete);
			// Both toggle rules are registered in iView under their RuleName property.
			iView.EventDefinitionIds.Add(disableOnDelete.Properties["RuleName"], disableOnDelete.DefinitionGuid);
			var enableOnDelete = AddEnableOrDisableItems(true, toggledControls, ViewDefinition.Name, ViewDefinition.Guid);
			this.ViewDefinition.Events.Add(enableOnDelete);
			iView.EventDefinitionIds.Add(enableOnDelete.Properties["RuleName"], enableOnDelete.DefinitionGuid);

			//Remove Toolbar edit From disable/enable
			var actionToolbar = RuleHelper.GetActionWithSpecificProperty("ControlID", setAsDefaultButton.Guid.ToString(), enableOnDelete);
			// The Set As Default action is taken out of the unconditional enable handler and moved
			// into a conditional one.
			enableOnDelete.Handlers[0].Actions.Remove(actionToolbar);
			//Wrap in Required if statement
			int ifHandlerCount = enableOnDelete.Handlers.Add(RuleHelper.NewIfHandler(Base.RuleType.View));
			// The Set As Default button is enabled only when the selected ID differs from the
			// current default ID, so a row that is already the default can't be set again.
			enableOnDelete.Handlers[ifHandlerCount].Conditions.Add(RuleHelper.IfAdvancedCondition(Base.RuleType.View, new NotEquals(
					new PropertyExpression(PropertyExpressionSourceType.Control, idDataLabel.Guid.ToString(), ExpressionType.ControlProperty),
					new PropertyExpression(PropertyExpressionSourceType.Control, currentAuthIDDataLabel.Guid.ToString(), ExpressionType.ControlProperty))));
			enableOnDelete.Handlers[ifHandlerCount].Actions.Add(actionToolbar);

			var refresh = AddViewruleRefresh(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events, new List<Guid> { idDataLabel.Guid });
			iView.EventDefinitionIds.Add(refresh.Properties["RuleName"], refresh.DefinitionGuid);

			var openDetailRule = AddEditableListViewruleOpenDetail(iView);
			ViewDefinition.Events.Add(openDetailRule);
			openDetailRule.Handlers[0].Actions.Insert(0, RuleHelper.TransferData(Base.RuleType.View, ViewDefinition.Guid, RuleHelper.CreateValueMapping(MappingTargetType.Parameter, "Valid", "No")));

			var valueChangedRule = RuleHelper.WhenXIsChanged(Base.RuleType.View, $"When {idDataLabel.Name} is Changed", Base.RuleType.View, ViewDefinition.Name, EventSourceType.Control, idDataLabel.Guid);
			ViewDefinition.Events.Add(valueChangedRule);
			int valueChangedIfHandler = valueChangedRule.Handlers.Add(RuleHelper.NewIfHandler(Base.RuleType.View));
			// The first handler has no condition, so every change disables Edit and Set As Default
			// first.
			valueChangedRule.Handlers[valueChangedIfHandler].Actions.Add(RuleHelper.ExecuteAnotherRule(Base.RuleType.View, disableOnDelete.DefinitionGuid));
			valueChangedIfHandler = valueChangedRule.Handlers.Add(RuleHelper.NewIfHandler(Base.RuleType.View));
			// They are re-enabled only when the ID label has a value; an empty selection leaves
			// both disabled.
			valueChangedRule.Handlers[valueChangedIfHandler].Conditions.Add(RuleHelper.IfControlSpecified(Base.RuleType.View, idDataLabel.Guid));
			valueChangedRule.Handlers[valueChangedIfHandler].Actions.Add(RuleHelper.ExecuteAnotherRule(Base.RuleType.View, enableOnDelete.DefinitionGuid));

			var saveRule = AddEditableListViewruleSave(
				smartObjectDisplayName,
				iView,
				this.ViewDefinition);
			this.ViewDefinition.Events.Add(saveRule);

			// The save rule's last handler holds the actions that are trimmed below.
			var saveIf = saveRule.Handlers[saveRule.Handlers.Count - 1];

			//Remove OpenEditable as that will unhide the add/edit view, we do not want that.
			saveIf.Actions.RemoveAt(3);

			//Remove SetParameterValue
			saveIf.Actions.RemoveAt(1);

			this.ViewDefinition.Events.Add(AddWhenItemIsX("ListItemChanged", "When the View executed List item changed", "viewrule Save", iView));

			this.ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(refreshButton, refresh.DefinitionGuid, ViewDefinition.Guid, ViewDefinition.Name));

			// The edit button's rule is kept in a variable because the double-click rule below
			// reuses its DefinitionGuid.
			var editButtonRule = AddUnboundRuleToButtonClick(editButton, openDetailRule.DefinitionGuid, ViewDefinition.Guid, ViewDefinition.Name);
			this.ViewDefinition.Events.Add(editButtonRule);

			this.ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(saveButton, saveRule.DefinitionGuid, ViewDefinition.Guid, ViewDefinition.Name));

			// Row clicks are keyed on the field of iView's ID column.
			var whenRow = AddWhenViewIsClicked(iView, RuleHelper.GetFieldID(ViewDefinition.Sources, iView.IDColumnName));
			this.ViewDefinition.Events.Add(whenRow);
			this.ViewDefinition.Events.Add(AddStandardWhenViewIsDoubleClicked(whenRow.DefinitionGuid, editButtonRule.DefinitionGuid, ViewDefinition.Guid, ViewDefinition.Name));

			this.ViewDefinition.Events.Add(AddListViewruleCheckState(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Canvas, smartObjectListLoad));

			// Despite the variable name, this unbound rule performs the set-default steps and runs
			// only from the Set As Default button rule.
			var disableOnSelectRow = RuleHelper.NewUnboundRule(Base.RuleType.View, "viewrule Set List Default Authorization", ViewDefinition.Name, ViewDefinition.Guid);
			ViewDefinition.Events.Add(disableOnSelectRow);

			// No condition is added to this if handler, so its three actions run on every call, in
			// order.
			int ifRowNumberHandler = disableOnSelectRow.Handlers.Add(RuleHelper.NewIfHandler(Base.RuleType.View));
			disableOnSelectRow.Handlers[ifRowNumberHandler].Actions.Add(
				RuleHelper.ExecuteSmartObjectMethod(Base.RuleType.View, "Save", authorizationLevelSmartObject.Guid,
				new List<Mapping>
				{
					RuleHelper.CreateBasicMapping(MappingTargetType.Filter, authorizationLevelSmartObject.IDColumn, MappingSourceType.Control, idDataLabel.Guid.ToString()),
					RuleHelper.CreateValueMapping(MappingTargetType.Filter, "IsListDefault", "Yes"),
				},
				new List<Mapping>() //no return mappings
				));
			// The previous default is cleared through currentAuthIDDataLabel. This has to happen
			// before the next action copies the new ID over that label, or the new row would be
			// saved with "No".
			disableOnSelectRow.Handlers[ifRowNumberHandler].Actions.Add(
				RuleHelper.ExecuteSmartObjectMethod(Base.RuleType.View, "Save", authorizationLevelSmartObject.Guid,
				new List<Mapping>
				{
					RuleHelper.CreateBasicMapping(MappingTargetType.Filter, authorizationLevelSmartObject.IDColumn, MappingSourceType.Control, currentAuthIDDataLabel.Guid.ToString()),
					RuleHelper.CreateValueMapping(MappingTargetType.Filter, "IsListDefault", "No"),
				},
				new List<Mapping>() //no return mappings
				));
			// Copies the selected ID into the current-default label, so the enable condition
			// treats the new row as the default.
			disableOnSelectRow.Handlers[ifRowNumberHandler].Actions.Add(
				RuleHelper.TransferData(Base.RuleType.View, ViewDefinition.Guid,
					RuleHelper.CreateBasicMapping(MappingTargetType.Control, currentAuthIDDataLabel.Guid.ToString(), MappingSourceType.Control, idDataLabel.Guid.ToString())));

			var setAuthButtonClickedRule = RuleHelper.WhenControlClicked(Base.RuleType.View, ViewDefinition.Guid, ViewDefinition.Name, setAsDefaultButton);
			ViewDefinition.Events.Add(setAuthButtonClickedRule);
			setAuthButtonClickedRule.Handlers.Add(RuleHelper.NewIfHandler(Base.RuleType.View));
			// The set-default rule runs first, then the refresh rule.
			setAuthButtonClickedRule.Handlers[0].Actions.Add(RuleHelper.ExecuteAnotherRule(Base.RuleType.View, disableOnSelectRow.DefinitionGuid));
			setAuthButtonClickedRule.Handlers[0].Actions.Add(RuleHelper.ExecuteAnotherRule(Base.RuleType.View, refresh.DefinitionGuid));
			
			//Standards and Control Events
			this.ApplyStandards(false, false, this.ViewDefinition, iView);
			// Runs after all controls and rules exist, so on-change events are added for every
			// control on the finished view.
			RuleHelper.AddMissingSystemOnChangeControlEvents(Base.RuleType.View, ViewDefinition.Guid,
				ViewDefinition.Controls, ViewDefinition.Events);

			this._iView.Category = hn.Category + "\\Administration\\Views";
		}

		/// <summary>
		/// Builds If(Equals(IsListDefault, "true"), "Yes", ""). A row whose IsListDefault field
		/// holds "true" shows "Yes" in the computed column, and any other value shows an empty
		/// string.
		/// </summary>
		protected static ControlExpression ExpressionSetIsDefault(SourceCollection sources)
		{
			FunctionExpression ifExpression = new FunctionExpression("If");
			FunctionExpression equalsExpression = new FunctionExpression("Equals");
			ifExpression.Parameters.Add(equalsExpression);
			equalsExpression.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.DataSource, RuleHelper.GetFieldID(sources, "IsListDefault").ToString(), ExpressionType.ControlProperty));
			equalsExpression.Parameters.Add(RuleHelper.StringValueExpression("true"));

			ifExpression.Parameters.Add(RuleHelper.StringValueExpression("Yes"));
			ifExpression.Parameters.Add(RuleHelper.StringValueExpression(""));

			return new ControlExpression("Set Is Default", ifExpression);
		}
	}
}
