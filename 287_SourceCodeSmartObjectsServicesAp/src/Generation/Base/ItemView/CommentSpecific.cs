/*
 * Builds the Comment Detail capture view, which adds new comments through a toolbar Add button. It
 * reuses the Description-only layout of the Comment view but registers no ID parameter, so Save
 * has only a create path. The Add button starts disabled. It is enabled by the Load rule, and by a
 * change of the InstanceID parameter, whenever InstanceID is specified, and disabled again when it
 * is not. Clicking Add runs Save, which validates the description, creates the comment and then
 * clears the text area.
 */
using System;
using System.Collections.Generic;

using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Authoring;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ItemView
{
	/// <summary>
	/// Generator for creating a Comment Specific view.
	/// </summary>
	internal class CommentSpecific : ItemViewBase
	{
		internal CommentSpecific(AppCreator appCreator)
			: base(appCreator)
		{
		}

		public override void Create()
		{
			IntermediateSmartObject commentSmo = _appCreator.GetSmartObjectByObjectName("Comment");

			// The friendly name ends in "Comment Detail View", while the tag ends in
			// "CommentSpecific", for example "App.Proj.ItemView.CommentSpecific".
			string viewFriendlyName = (_appCreator.DisplayName != commentSmo.FriendlyName ? _appCreator.DisplayName + " " : "") + " Comment Detail View";

			string viewName = "CommentSpecific";
			string viewTag = _appCreator.NameSpace + "." + _appCreator.SystemName + ".ItemView." + viewName;

			ViewGenerator viewGenerator = new ViewGenerator(SourceCode.Forms.Authoring.ViewType.Capture, ViewCreationOption.EmptyFieldsUsed);

			OptInProperties(viewGenerator, commentSmo, "Description");

			ViewDefinition = GenerateView(viewGenerator, viewFriendlyName, viewTag, commentSmo.SystemName);

			AppComponentType viewType = AppComponentType.AppComment;

			var intermediateView = CreateIntermediateView(ViewDefinition, viewType);

			intermediateView.AreaItemControlTitle = "Add a Comment";

			// Unlike the Comment view, no ID parameter is added here, and none of the rules in
			// this view test for one.
			intermediateView.ParameterDefinitionIds.Add("Status", ViewDefinition.Parameters.Add("Status", ParameterDataType.String, string.Empty).Guid);

			Control descriptionLabel = RuleHelper.GetControl("Description Label", ViewDefinition.Controls);

			descriptionLabel.Name = descriptionLabel.DisplayName = "Comment Description Label";
			RuleHelper.OverwriteProperty("Text", "Comment", descriptionLabel.Properties);

			Control descriptionControl = RuleHelper.GetControl("Description Text Area", ViewDefinition.Controls);

			var toolbarAddNew = ControlCreator.CreateToolbarButton(intermediateView, "Add", "add", true);
			// The button starts disabled, so nothing can be added until a rule finds InstanceID
			// specified.
			RuleHelper.OverwriteProperty("IsEnabled", "false", toolbarAddNew.Properties);

			AddToolbarControls(ViewDefinition, new List<Control>() { toolbarAddNew });

			StoreDetails(ViewDefinition, intermediateView, viewType, commentSmo, ViewType.Item, ViewSubType.Comment, viewTag);

			// Set fields buddy name back to the Generic SmartObject Name
			intermediateView.ObjectName = viewName;

			intermediateView.ClassType = GetType();

			// Copying into a new Dictionary leaves intermediateView.RequiredControlIds unchanged.
			// Add throws ArgumentException if the text area's name is already a key.
			Dictionary<string, Guid> requiredControlIds = new Dictionary<string, Guid>(intermediateView.RequiredControlIds);
			requiredControlIds.Add(descriptionControl.Name, descriptionControl.Guid);

			var requiredControlsValidationGroup = RuleHelper.NewValidationGroup(RuleHelper.GetValidationControls(ViewDefinition.Controls), requiredControlIds);
			intermediateView.ValidationGroup = requiredControlsValidationGroup;

			// The same group object is kept on the intermediate view, added to the view's
			// ValidationGroups, and later passed to the Save rule's validation action.
			ViewDefinition.ValidationGroups.Add(requiredControlsValidationGroup);

			Event loadMethodRule = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load", ViewDefinition.Name, ViewDefinition.Guid);
			ViewDefinition.Events.Add(loadMethodRule);

			// The Load rule only enables Add. It needs no else branch because the button already
			// starts disabled.
			int ifIndex = loadMethodRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
			loadMethodRule.Handlers[ifIndex].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "InstanceID"));
			loadMethodRule.Handlers[ifIndex].Actions.Add(RuleHelper.EnableDisableControl(RuleType.View, toolbarAddNew.Guid, true, ViewDefinition.Guid));

			Event onInitEvent = RuleHelper.GetOrCreateInitEvent(RuleType.View, ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events);
			RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, onInitEvent).Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, loadMethodRule.DefinitionGuid));

			Event saveRule = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Save", ViewDefinition.Name, ViewDefinition.Guid);

			intermediateView.EventDefinitionIds.Add(saveRule.Properties["RuleFriendlyName"], saveRule.DefinitionGuid);

			ViewDefinition.Events.Add(saveRule);

			// Save has a single handler. When InstanceID is specified it runs validation, create
			// and clear in that order; when InstanceID is not specified none of them run.
			ifIndex = saveRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
			saveRule.Handlers[ifIndex].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "InstanceID"));

			// Save validation required controls
			saveRule.Handlers[ifIndex].Actions.Add(RuleHelper.ValidationGroupAction(RuleType.View, requiredControlsValidationGroup));

			var createAction = RuleHelper.ExecuteInternalMethod(RuleType.View, commentSmo.Methods[CRUDL.Create], ViewDefinition.Guid);
			AddCreateMethodMappings(ViewDefinition.Source.Fields, intermediateView.ParameterDefinitionIds, createAction.Parameters, createAction.Results, commentSmo.IDColumn);
			saveRule.Handlers[ifIndex].Actions.Add(createAction);

			// Mapping an empty string to the description text control after the create empties the
			// box for the next comment.
			saveRule.Handlers[ifIndex].Actions.Add(RuleHelper.TransferData(RuleType.View, ViewDefinition.Guid, RuleHelper.CreateValueMapping(MappingTargetType.TextControl, descriptionControl.Guid.ToString(), string.Empty)));

			Event toolbarAddNewEvent = RuleHelper.WhenControlClicked(RuleType.View, ViewDefinition.Guid, ViewDefinition.Name, toolbarAddNew);
			ViewDefinition.Events.Add(toolbarAddNewEvent);

			// The click handler has no conditions. The InstanceID check is made by the Save rule
			// that it runs.
			ifIndex = toolbarAddNewEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
			toolbarAddNewEvent.Handlers[ifIndex].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, saveRule.DefinitionGuid));

			// ParameterDefinitionIds must already hold an InstanceID entry at this point. The
			// event watches that parameter's Guid as a form parameter.
			Event instanceIdSetEvent = RuleHelper.WhenXIsChanged(
				RuleType.View, "When InstanceID parameter is Changed", 
				RuleType.View, ViewDefinition.Name, 
				EventSourceType.FormParameter, intermediateView.ParameterDefinitionIds["InstanceID"]);
			
			ViewDefinition.Events.Add(instanceIdSetEvent);

			ifIndex = instanceIdSetEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
			instanceIdSetEvent.Handlers[ifIndex].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "InstanceID"));
			instanceIdSetEvent.Handlers[ifIndex].Actions.Add(RuleHelper.EnableDisableControl(RuleType.View, toolbarAddNew.Guid, true, ViewDefinition.Guid));

			// The else handler covers InstanceID being cleared, so the button follows the
			// parameter in both directions.
			var elseIndex = instanceIdSetEvent.Handlers.Add(RuleHelper.NewElseHandler(RuleType.View));
			instanceIdSetEvent.Handlers[elseIndex].Actions.Add(RuleHelper.EnableDisableControl(RuleType.View, toolbarAddNew.Guid, false, ViewDefinition.Guid));

			GridLayout body = GetBodyGridLayout(ViewDefinition.Canvas);

			// These are the same 25/75 split as the Comment view.
			body.Columns[0].Size = "25%";
			body.Columns[1].Size = "75%";

			ApplyStandards(true, false, ViewDefinition, intermediateView);

			// Fill missing events of the standard controls (TextBox, ComboBox, CheckBox & DatePicker).
			RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);

			_iView.Category = _appCreator.FormatCategory(CategoryType.Views);
		}
	}
}
