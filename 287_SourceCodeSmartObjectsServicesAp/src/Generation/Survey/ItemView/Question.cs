using System;
using System.Text.RegularExpressions;
using HandlerParent = SourceCode.Forms.Authoring.HandlerParent;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ItemView
{
	internal class Question : ItemViewBase
	{
		internal Question(AppCreator appCreator) : base(appCreator) { }

		public override void Create()
		{
			IntermediateSmartObject so = _iApp.GetSmartObjectByObjectName("Question");
			// Drops the application name prefix when it equals the object's friendly name, so the
			// display name is never doubled, e.g. app "Survey" with object "Survey" gives "Survey
			// View" rather than "Survey Survey View".
			string viewDisplayName = (_iApp.DisplayName != so.FriendlyName ? _iApp.DisplayName + " " : "") + so.FriendlyName + " View";
			// Whitespace is stripped from the friendly name so the system name has no spaces, e.g.
			// "Survey Question" becomes "...ItemView.SurveyQuestion".
			string viewName = _iApp.NameSpace + "." + _iApp.SystemName + ".ItemView." + Constants.RegexWhiteSpace.Replace(so.FriendlyName, "");

			Forms.Utilities.ViewGenerator viewGenerator = new Forms.Utilities.ViewGenerator(Forms.Authoring.ViewType.Item, Forms.Utilities.ViewCreationOption.Basic, null);
			// Only the Detail and Description properties are opted in, so the generated view holds
			// just these two fields.
			Base.ViewBase.OptInProperties(viewGenerator, so, "Detail", "Description");
			ViewDefinition = GenerateView(viewGenerator, viewDisplayName, viewName, so.SystemName);

			// Name the view part appropriately for the view type we are creating
			AppComponentType appComponentType = AppComponentType.AppAdministrator;

			// Create the intermediate view to tell AppWizard we should deploy it
			IntermediateView intermediateView = CreateIntermediateView(ViewDefinition, appComponentType);
			// The ID parameter is added with an empty default and recorded against the ID column,
			// so other views can pass a record key in and the load and save rules can test for it.
			intermediateView.ParameterDefinitionIds.Add(so.IDColumn, ViewDefinition.Parameters.Add(so.IDColumn, Forms.Authoring.ParameterDataType.String, "").Guid);
			// Take the details from below and actually define the parts into App Wizard
			StoreDetails(ViewDefinition, intermediateView, appComponentType, so, ViewType.Item, ViewSubType.ItemStandard, viewName);

			// Setup Validation Group if necessary

			intermediateView.ValidationGroup = RuleHelper.NewValidationGroup(RuleHelper.GetValidationControls(ViewDefinition.Controls), intermediateView.RequiredControlIds);


			#region [              OnLoad Event Generation            ]
			// The init event is reused if one already exists, so generated logic is appended to it
			// rather than replacing any existing handlers.
			Forms.Authoring.Eventing.Event onLoadViewRule = RuleHelper.GetOrCreateInitEvent(RuleType.View, ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events),
				loadViewRule = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load", ViewDefinition.Name, ViewDefinition.Guid);

			// The load rule is unbound and runs only when the init handler executes it.
			ViewDefinition.Events.Add(loadViewRule);

			// In Init event, add an Action to execute our business rule that handles the population of controls and security rules
			RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, onLoadViewRule).Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, loadViewRule.DefinitionGuid));

			// In Load we need to check if primary key was passed from another view.  If that's the case then the view is in Update mode otherwise it's Create mode.
			Forms.Authoring.Eventing.Handler loadConditionSatisfied = RuleHelper.NewIfHandler(RuleType.View);
			loadViewRule.Handlers.Add(loadConditionSatisfied);

			// If primary key was passed by another view, initialize view in Update mode:
			loadConditionSatisfied.Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, so.IDColumn));

			// Runs only when an ID was passed, so a view opened without one starts empty for
			// creating a record.
			Forms.Authoring.Eventing.Action loadMethodAction = RuleHelper.ExecuteInternalMethod(RuleType.View, "Load", ViewDefinition.Guid);
			loadConditionSatisfied.Actions.Add(loadMethodAction);

			loadMethodAction.Parameters.Add(RuleHelper.CreateBasicMapping(Forms.Authoring.Eventing.MappingTargetType.ParameterValue, so.IDColumn, Forms.Authoring.Eventing.MappingSourceType.Parameter, so.IDColumn, Guid.Empty));
			#endregion

			#region [              OnSave Event Generation            ]
			Forms.Authoring.Eventing.Event saveViewRule = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Save", ViewDefinition.Name, ViewDefinition.Guid);
			// Registering the save rule by its friendly name lets other parts execute it; it has
			// no event of its own.
			intermediateView.EventDefinitionIds.Add(saveViewRule.Properties["RuleFriendlyName"], saveViewRule.DefinitionGuid);
			ViewDefinition.Events.Add(saveViewRule);

			Forms.Authoring.Eventing.Handler saveConditionSatisfied = RuleHelper.NewIfHandler(RuleType.View);
			saveViewRule.Handlers.Add(saveConditionSatisfied);

			// Save runs only when an ID parameter is present; without one this handler does
			// nothing.
			saveConditionSatisfied.Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, so.IDColumn));

			Forms.Authoring.Eventing.Action saveMethodAction = RuleHelper.ExecuteInternalMethod(RuleType.View, "Save", ViewDefinition.Guid);
			saveConditionSatisfied.Actions.Add(saveMethodAction);

			saveMethodAction.Parameters.Add(RuleHelper.CreateBasicMapping(Forms.Authoring.Eventing.MappingTargetType.ParameterValue, so.IDColumn, Forms.Authoring.Eventing.MappingSourceType.Parameter, so.IDColumn, Guid.Empty));

			// These control names must match the text areas the generator produced for Detail and
			// Description, or the lookup cannot bind the save mapping.
			saveMethodAction.Parameters.Add(RuleHelper.CreateBasicMapping(Forms.Authoring.Eventing.MappingTargetType.ParameterValue, "Detail", Forms.Authoring.Eventing.MappingSourceType.Control, RuleHelper.GetControl("Detail Text Area", ViewDefinition.Controls).Guid.ToString(), Guid.Empty));
			saveMethodAction.Parameters.Add(RuleHelper.CreateBasicMapping(Forms.Authoring.Eventing.MappingTargetType.ParameterValue, "Description", Forms.Authoring.Eventing.MappingSourceType.Control, RuleHelper.GetControl("Description Text Area", ViewDefinition.Controls).Guid.ToString(), Guid.Empty));
			#endregion

			// Setup the Item View default grid layout
			Forms.Authoring.GridLayout layout = Base.ViewBase.GetBodyGridLayout(ViewDefinition.Canvas);
			// The two sizes together fill the full width.
			layout.Columns[0].Size = "25%"; // heading column
			layout.Columns[1].Size = "75%"; // control column

			// Apply standard changes we want to apply to all cloned views
			ApplyStandards(true, false, ViewDefinition, intermediateView);
			// Runs after ApplyStandards so that controls added or changed there also receive
			// system change events.
			RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);

			// Default category
			_iView.Category = _iApp.FormatCategory(CategoryType.Administration, CategoryType.Views);
		}
	}
}
