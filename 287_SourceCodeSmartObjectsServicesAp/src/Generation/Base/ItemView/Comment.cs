/*
 * Builds the Comment capture view for the generated app from the Comment SmartObject, showing only
 * its Description field, and records it as an intermediate view. The generated view definition is
 * changed in place: ID and Status parameters are added, the description label is renamed and
 * retitled, and then the view rules are wired up. On init the view runs a Load rule that reads the
 * comment when the ID parameter is specified. A Save rule updates the comment when the ID is
 * present and creates one when it is not, and both paths need InstanceID and the description to be
 * set. Finally the body grid is sized and the standard change events are filled in.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Authoring;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ItemView
{
	/// <summary>
	/// Generator for creating a Comment view.
	/// </summary>
	internal class Comment : ItemViewBase
	{
		internal Comment(AppCreator appCreator)
			: base(appCreator)
		{
		}

		public override void Create()
		{
			// Create dereferences this result straight away, so a null result fails at the
			// FriendlyName test on the next line.
			IntermediateSmartObject commentSmo = _appCreator.GetSmartObjectByObjectName("Comment");

			string viewFriendlyName = (_appCreator.DisplayName != commentSmo.FriendlyName ? _appCreator.DisplayName + " " : "") + " Comment View";

			string viewName = "Comment";
			// With NameSpace "App" and SystemName "Proj" this gives "App.Proj.ItemView.Comment".
			// The same tag goes to both GenerateView and StoreDetails.
			string viewTag = _appCreator.NameSpace + "." + _appCreator.SystemName + ".ItemView." + viewName;

			ViewGenerator viewGenerator = new ViewGenerator(SourceCode.Forms.Authoring.ViewType.Capture, ViewCreationOption.EmptyFieldsUsed);

			// Only Description is opted in, so the generated view holds the Description label and
			// text area that GetControl finds further down by their generated names.
			OptInProperties(viewGenerator, commentSmo, "Description");

			ViewDefinition = GenerateView(viewGenerator, viewFriendlyName, viewTag, commentSmo.SystemName);

			AppComponentType viewType = AppComponentType.AppComment;

			var intermediateView = CreateIntermediateView(ViewDefinition, viewType);

			intermediateView.AreaItemControlTitle = "Add a Comment";

			// Each Parameters.Add returns the new view parameter, and its Guid is recorded under
			// the same name. AddSaveMethodMappings and AddCreateMethodMappings read this
			// dictionary later, so these entries must exist before those calls.
			intermediateView.ParameterDefinitionIds.Add(commentSmo.IDColumn, ViewDefinition.Parameters.Add(commentSmo.IDColumn, ParameterDataType.String, string.Empty).Guid);
			intermediateView.ParameterDefinitionIds.Add("Status", ViewDefinition.Parameters.Add("Status", ParameterDataType.String, string.Empty).Guid);

			Control descriptionLabel = RuleHelper.GetControl("Description Label", ViewDefinition.Controls);

			// The label is renamed before StoreDetails runs, while the text area is still looked
			// up by its generated name.
			descriptionLabel.Name = descriptionLabel.DisplayName = "Comment Description Label";
			RuleHelper.OverwriteProperty("Text", "Comment", descriptionLabel.Properties);

			Control descriptionControl = RuleHelper.GetControl("Description Text Area", ViewDefinition.Controls);

			StoreDetails(ViewDefinition, intermediateView, viewType, commentSmo, ViewType.Item, ViewSubType.Comment, viewTag);

			// Set fields buddy name back to the Generic SmartObject Name
			intermediateView.ObjectName = viewName;

			intermediateView.ClassType = GetType();

			// Required Controls
			intermediateView.ValidationGroup = RuleHelper.NewValidationGroup(RuleHelper.GetValidationControls(ViewDefinition.Controls), intermediateView.RequiredControlIds);

			// The Load rule is unbound and is added to Events before the init handler refers to it
			// by DefinitionGuid.
			Event loadMethodRule = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load", ViewDefinition.Name, ViewDefinition.Guid);
			ViewDefinition.Events.Add(loadMethodRule);

			int ifIndex = loadMethodRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
			// When no ID parameter is given the If fails and nothing is read, so the fields stay
			// empty for a new comment.
			loadMethodRule.Handlers[ifIndex].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, commentSmo.IDColumn));

			loadMethodRule.Handlers[ifIndex].Actions.Add(RuleHelper.ExecuteInternalMethod(RuleType.View, commentSmo.Methods[CRUDL.Read], ViewDefinition.Guid,
																						  new List<Mapping>() { 
																							RuleHelper.CreateBasicMapping(MappingTargetType.SpecificFieldValue, commentSmo.IDColumn, MappingSourceType.ViewParameter, commentSmo.IDColumn)
																						  },
																						  new List<Mapping>()));

			// If Events already holds an init event, that event is reused. The call to Load is
			// appended to its last handler that has no conditions.
			Event onInitEvent = RuleHelper.GetOrCreateInitEvent(RuleType.View, ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events);
			RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, onInitEvent).Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, loadMethodRule.DefinitionGuid));

			Event saveRule = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Save", ViewDefinition.Name, ViewDefinition.Guid);

			// Only the Save rule is registered in EventDefinitionIds, keyed by its
			// RuleFriendlyName property. The Load rule is reached only through the init event.
			intermediateView.EventDefinitionIds.Add(saveRule.Properties["RuleFriendlyName"], saveRule.DefinitionGuid);

			ViewDefinition.Events.Add(saveRule);

			// The two Save handlers differ only in the ID test, so at most one of update and
			// create runs: ID specified means update, ID not specified means create.
			ifIndex = saveRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
			saveRule.Handlers[ifIndex].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "InstanceID"));
			saveRule.Handlers[ifIndex].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, commentSmo.IDColumn));
			saveRule.Handlers[ifIndex].Conditions.Add(RuleHelper.IfControlSpecified(RuleType.View, descriptionControl.Guid));

			var updateAction = RuleHelper.ExecuteInternalMethod(RuleType.View, commentSmo.Methods[CRUDL.Update], ViewDefinition.Guid);
			AddSaveMethodMappings(ViewDefinition.Source.Fields, intermediateView.ParameterDefinitionIds, updateAction.Parameters);

			// Any IsDeleted mapping built from the view fields is dropped and replaced by one
			// created with false, so the update sends IsDeleted as false.
			updateAction.Parameters.Remove(updateAction.Parameters.Cast<Mapping>().FirstOrDefault(p => p.TargetID == "IsDeleted"));
			updateAction.Parameters.Add(RuleHelper.CreateIsDeletedMapping(false));

			saveRule.Handlers[ifIndex].Actions.Add(updateAction);

			ifIndex = saveRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
			saveRule.Handlers[ifIndex].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "InstanceID"));
			saveRule.Handlers[ifIndex].Conditions.Add(RuleHelper.IfParameterNotSpecified(RuleType.View, commentSmo.IDColumn));
			saveRule.Handlers[ifIndex].Conditions.Add(RuleHelper.IfControlSpecified(RuleType.View, descriptionControl.Guid));

			var createAction = RuleHelper.ExecuteInternalMethod(RuleType.View, commentSmo.Methods[CRUDL.Create], ViewDefinition.Guid);
			// IDColumn and the create results collection are passed here, which the update
			// mappings above did not receive.
			AddCreateMethodMappings(ViewDefinition.Source.Fields, intermediateView.ParameterDefinitionIds, createAction.Parameters, createAction.Results, commentSmo.IDColumn);
			saveRule.Handlers[ifIndex].Actions.Add(createAction);

			GridLayout body = GetBodyGridLayout(ViewDefinition.Canvas);

			// The two column sizes add up to 100%, with the first column narrower than the second.
			body.Columns[0].Size = "25%";
			body.Columns[1].Size = "75%";

			ApplyStandards(true, false, ViewDefinition, intermediateView);

			// Fill missing events of the standard controls (TextBox, ComboBox, CheckBox & DatePicker).
			RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);

			_iView.Category = _appCreator.FormatCategory(CategoryType.Views);
		}
	}
}
