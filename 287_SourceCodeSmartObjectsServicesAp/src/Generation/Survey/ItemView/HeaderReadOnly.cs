/*
 * Builds the read-only item view for the survey Header smart object. It creates the base view
 * definition and records it against its intermediate view, then adds a review-link expression and
 * a Load rule that reveals the Extended label and check box. The steps must run in this order,
 * because the control, event and field lookups all read the ViewDefinition that
 * CreateSurveyHeaderItemViewCore produced.
 */
using System;

using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;

using SFilters = SourceCode.Forms.Authoring.Filters;

#pragma warning disable 1591

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ItemView
{
	class HeaderReadOnly : ItemViewBase
	{
		internal HeaderReadOnly(AppCreator appCreator)
			: base(appCreator)
		{

		}
		public override void Create()
		{
			IntermediateSmartObject sChild = _iApp.GetSmartObjectByObjectName("Header");

			// The app's DisplayName prefixes the view name only when it differs from the Header
			// smart object's FriendlyName. If both are equal, the prefix is the empty string.
			var viewName = (_iApp.DisplayName == sChild.FriendlyName ? "" : _iApp.DisplayName + " ") + " Read Only Header View";
			var viewNameSpace = _iApp.NameSpace + "." + _iApp.SystemName + ".ItemView.HeaderReadonly";

			ViewDefinition = CreateSurveyHeaderItemViewCore(viewName, viewNameSpace, true);

			IntermediateView myIntermediateView = _iApp.GetView(ViewDefinition.Guid);
			AppComponentType viewType = AppComponentType.AppSurveyOwner;

			StoreDetails(ViewDefinition, myIntermediateView, viewType, sChild, ViewType.ItemReadonly, ViewSubType.ItemStandardReadOnly, viewNameSpace);

			//add read only review link expression
			Control checkboxControl = RuleHelper.GetControl("Extended Check Box", ViewDefinition.Controls);
			ControlExpression readOnlyControlExpression = ExpressionBuildQuestionReviewLinkExpression();
			ViewDefinition.Expressions.Add(readOnlyControlExpression);
			// The expression is added to the view and its Name and Guid are recorded on the
			// intermediate view, so both models hold the same expression.
			myIntermediateView.ExpressionDefinitionIds.Add(readOnlyControlExpression.Name, readOnlyControlExpression.Guid);

			//add control logic - Extended
			Event expLoad = RuleHelper.GetEventByRuleName("viewrule Load", ViewDefinition.Events);
			int postAddHandler = expLoad.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
			// The new If handler on the Load rule compares the view's Extended source field with
			// the literal "Yes". Only when they are equal are the Extended Label and Extended
			// Check Box shown.
			expLoad.Handlers[postAddHandler].Conditions.Add(RuleHelper.IfAdvancedCondition(RuleType.View, new SFilters.Equals(new SFilters.PropertyExpression(SFilters.PropertyExpressionSourceType.ViewField, RuleHelper.GetFieldID(ViewDefinition.Sources, "Extended").ToString(), SFilters.ExpressionType.Source), RuleHelper.StringValueExpression("Yes"))));
			expLoad.Handlers[postAddHandler].Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, ViewDefinition.Guid, true, RuleHelper.GetControl("Extended Label", ViewDefinition.Controls).Guid));
			expLoad.Handlers[postAddHandler].Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, ViewDefinition.Guid, true, checkboxControl.Guid));

			// Standard survey rules are applied with missing control logic enabled.
			ApplyStandards(allowSurveyUpdate: true, addMissingControlLogic: true, pview: ViewDefinition, sview: myIntermediateView);

			// Controls that have no system on-change event get one here, after all the hand-built
			// rules exist.
			RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);

			_iView.Category = _iApp.FormatCategory(CategoryType.Views, CategoryType.Owner);
		}
	}
}
