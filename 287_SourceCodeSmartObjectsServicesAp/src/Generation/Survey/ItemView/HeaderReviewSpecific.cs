/*
 * Builds a review variant of the survey Header item view. Title, Description and ActiveFrom are
 * made read-only, while CloseOn and the Extended check box stay editable. Create first builds and
 * registers the base view, then adds three rules. A Load rule shows the Extended option only when
 * CloseOn has a value. A Save rule writes the dates, the extension flag and a Stage derived from
 * the check box. A CloseOn change rule either clears the option or reveals it. The ViewDefinition
 * and _iView fields carry state between these steps, so every later lookup depends on the earlier
 * creation.
 */
using System;

using SourceCode.Categories.Client;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

#pragma warning disable 1591

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ItemView
{
	class HeaderReviewSpecific : ItemViewBase
	{
		internal HeaderReviewSpecific(AppCreator appCreator)
			: base(appCreator)
		{

		}
		public override void Create()
		{

			IntermediateSmartObject sChild = _iApp.GetSmartObjectByObjectName("Header");

			// The naming rule is the same as for the read-only view: the app DisplayName is
			// prefixed only when it differs from the Header FriendlyName.
			var viewName = (_iApp.DisplayName == sChild.FriendlyName ? "" : _iApp.DisplayName + " ") + " Header Review Specific View";
			var viewNameSpace = _iApp.NameSpace + "." + _iApp.SystemName + ".ItemView.HeaderReviewSpecific";

			ViewDefinition = CreateSurveyHeaderItemViewCore(viewName, viewNameSpace, true);

			// _iView is assigned here because the later ObjectName, EventDefinitionIds and
			// Category steps all write through it.
			_iView = _iApp.GetView(ViewDefinition.Guid);
			AppComponentType viewType = AppComponentType.AppSurveyOwner;

			StoreDetails(ViewDefinition, _iView, viewType, sChild, ViewType.ItemReadonly, ViewSubType.ItemStandardReadOnly, viewNameSpace);

			// The intermediate view is given its own ObjectName, HeaderReviewSpecific.
			_iView.ObjectName = "HeaderReviewSpecific";

			//replace regular control display with readonly ones
			Control titleControl = RuleHelper.GetControl("Title Text Box", ViewDefinition.Controls);
			// IsReadOnly is overwritten on Title, Description and ActiveFrom. CloseOn Calendar is
			// fetched without this change, so it remains editable and drives the rules below.
			RuleHelper.OverwriteProperty("IsReadOnly", "true", titleControl.Properties);
			Control descriptionControl = RuleHelper.GetControl("Description Text Area", ViewDefinition.Controls);
			RuleHelper.OverwriteProperty("IsReadOnly", "true", descriptionControl.Properties);
			Control activeFromControl = RuleHelper.GetControl("ActiveFrom Calendar", ViewDefinition.Controls);
			RuleHelper.OverwriteProperty("IsReadOnly", "true", activeFromControl.Properties);
			Control closeOnControl = RuleHelper.GetControl("CloseOn Calendar", ViewDefinition.Controls);

			//hookup closeon check checkbox to be in charge of closeon override
			Control checkboxControl = RuleHelper.GetControl("Extended Check Box", ViewDefinition.Controls);
			// The check box's Text property is replaced with the explanatory sentence shown to the
			// user.
			RuleHelper.OverwriteProperty("Text", "Selecting this option allows participants to provide survey feedback regardless of the value specified for Close On", checkboxControl.Properties);
			// The If function takes the check box value as its condition and yields "Extended"
			// when checked and "Active" otherwise. The Save rule later maps this result to Stage.
			FunctionExpression expSecTestExtension = new FunctionExpression("If");
			expSecTestExtension.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Control, checkboxControl.Guid.ToString(), ExpressionType.Source));
			expSecTestExtension.Parameters.Add(RuleHelper.StringValueExpression("Extended"));
			expSecTestExtension.Parameters.Add(RuleHelper.StringValueExpression("Active"));
			ControlExpression existsInGroupExpSecurity = new ControlExpression("Check Extension", expSecTestExtension);
			ViewDefinition.Expressions.Add(existsInGroupExpSecurity);

			//add control logic - show the extended option when close on is specified
			Event expLoad = RuleHelper.GetEventByRuleName("viewrule Load", ViewDefinition.Events);
			// A condition-free first handler on Load is obtained or added. Index 0 then receives
			// the condition that CloseOn has a value.
			RuleHelper.GetOrAddFirstConditionlessHandler(RuleType.View, expLoad);
			int postAddHandler = 0;
			expLoad.Handlers[postAddHandler].Conditions.Add(RuleHelper.IfControlSpecified(RuleType.View, closeOnControl.Guid));
			expLoad.Handlers[postAddHandler].Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, ViewDefinition.Guid, true, RuleHelper.GetControl("Extended Label", ViewDefinition.Controls).Guid));
			expLoad.Handlers[postAddHandler].Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, ViewDefinition.Guid, true, checkboxControl.Guid));
			// Each time the view loads with CloseOn set, the label and check box are shown and the
			// box is reset to unchecked.
			expLoad.Handlers[postAddHandler].Actions.Add(
				RuleHelper.SetControlProperties(
					RuleType.View,
					ViewDefinition.Guid,
					checkboxControl.Guid,
					new System.Collections.Generic.List<Mapping>
					{
						RuleHelper.CreateValuePathMapping(
							MappingTargetType.Property,
							"IsChecked",
							checkboxControl.Type,
							checkboxControl.Guid.ToString(),
							"false")
					}));

			//add control logic - Save with check box
			Event expSave = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Save", ViewDefinition.Name, ViewDefinition.Guid);
			ViewDefinition.Events.Add(expSave);
			_iView.EventDefinitionIds.Add(expSave.Properties["RuleName"], expSave.DefinitionGuid);
			Handler handlerSave = RuleHelper.NewIfHandler(RuleType.View);
			expSave.Handlers.Add(handlerSave);
			// The save only runs when both conditions hold: an InstanceID parameter is present and
			// Title has a value.
			handlerSave.Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "InstanceID"));
			handlerSave.Conditions.Add(RuleHelper.IfControlSpecified(RuleType.View, titleControl.Guid));
			SourceCode.Forms.Authoring.Eventing.Action saveMethod = RuleHelper.ExecuteInternalMethod(RuleType.View, "Save", ViewDefinition.Guid);
			// The Header ID column is mapped from InstanceID, and the dates and the Extended flag
			// come straight from their controls.
			saveMethod.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, sChild.IDColumn, MappingSourceType.ViewParameter, "InstanceID"));
			saveMethod.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "ActiveFrom", MappingSourceType.Control, activeFromControl.Guid.ToString()));
			saveMethod.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "CloseOn", MappingSourceType.Control, closeOnControl.Guid.ToString()));
			saveMethod.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "Extended", MappingSourceType.Control, checkboxControl.Guid.ToString()));
			// The audit fields take the current date and the current user's FQN and display name
			// from system variables.
			saveMethod.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "ModifiedOn", MappingSourceType.SystemVariable, SystemVariable.CurrentDate.ToString()));
			saveMethod.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "ModifiedByUniqueName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserFQN.ToString()));
			saveMethod.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "ModifiedByDisplayName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserDisplayName.ToString()));
			// Stage is taken from the Check Extension expression. For example, a checked box saves
			// Stage as "Extended", and an unchecked one saves "Active".
			saveMethod.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "Stage", MappingSourceType.Expression, existsInGroupExpSecurity.Guid.ToString()));
			handlerSave.Actions.Add(saveMethod);
			// A change rule fires whenever the CloseOn Calendar value changes.
			Event whenClosedOnIsChanged = RuleHelper.WhenXIsChanged(RuleType.View, "When " + closeOnControl.Name + " is Changed", RuleType.View, ViewDefinition.Name, SourceCode.Forms.Authoring.Eventing.EventSourceType.Control, closeOnControl.Guid);
			ViewDefinition.Events.Add(whenClosedOnIsChanged);
			postAddHandler = whenClosedOnIsChanged.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
			// If CloseOn has been cleared, the Extended check box is set to unchecked.
			whenClosedOnIsChanged.Handlers[postAddHandler].Conditions.Add(RuleHelper.IfControlNotSpecified(RuleType.View, closeOnControl.Guid));
			whenClosedOnIsChanged.Handlers[postAddHandler].Actions.Add(
				RuleHelper.SetControlProperties(
					RuleType.View,
					ViewDefinition.Guid,
					checkboxControl.Guid,
					new System.Collections.Generic.List<Mapping>
					{
						RuleHelper.CreateValuePathMapping(
							MappingTargetType.Property,
							"IsChecked",
							checkboxControl.Type,
							checkboxControl.Guid.ToString(),
							"false")
					}));
			// The Else branch covers a CloseOn that now has a value and shows the Extended label
			// and check box.
			postAddHandler = whenClosedOnIsChanged.Handlers.Add(RuleHelper.NewElseHandler(RuleType.View));
			whenClosedOnIsChanged.Handlers[postAddHandler].Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, ViewDefinition.Guid, true, RuleHelper.GetControl("Extended Label", ViewDefinition.Controls).Guid));
			whenClosedOnIsChanged.Handlers[postAddHandler].Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, ViewDefinition.Guid, true, checkboxControl.Guid));




			// Standard survey rules are applied with addMissingControlLogic set to false, unlike
			// the read-only header view.
			ApplyStandards(allowSurveyUpdate: true, addMissingControlLogic: false, pview: ViewDefinition, sview: _iView);

			// Missing on-change events are added last, so the CloseOn change rule above already
			// exists when this runs.
			RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);

			// The view is categorised as an owner view.
			_iView.Category = _iApp.FormatCategory(CategoryType.Views, CategoryType.Owner);
		}


	}
}
