/*
 * Builds a read-only list view of the other values recorded for one survey question, bound to the
 * survey-reports SmartObject and its GetOtherValues method. Create generates the base view
 * definition and registers it as an intermediate view under the survey-owner app component. It
 * then adds toolbar buttons and hidden data labels, and wires view rules in order. The load rule
 * fetches rows only when the AppNamespace, InstanceID and QuestionID parameters are all specified.
 * A list click copies the row's ParticipantID into a hidden label, whose change handler enables or
 * disables the View Survey Response button.
 */
using System;
using System.Collections.Generic;

using SourceCode.Framework;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;

using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ListView
{
	class OtherValues: ListViewBase
	{
		/// <summary>
		/// SmartObject the view is generated from; its SystemName is passed to GenerateView.
		/// </summary>
		protected IntermediateSmartObject _smoSurveyReports;

		internal OtherValues(AppCreator appCreator,IntermediateSmartObject smoSurveyReports)
			: base(appCreator)
		{
			_smoSurveyReports = smoSurveyReports;
		}

		public override void Create()
		{
			string friendlyName = "OtherValues";
			string viewDisplayName = RuleHelper.ConvertToFriendlyName(friendlyName);
			// When the app display name equals the converted view name it is left out, so the name
			// is not repeated before " List".
			string displayName = (_iApp.DisplayName != viewDisplayName? _iApp.DisplayName + " " : "") + " " + viewDisplayName + " List";
			// For an app with NameSpace "Ns" and SystemName "App" this gives
			// "Ns.App.ListView.OtherValues".
			string qualifiedName = _iApp.NameSpace + "." + _iApp.SystemName + ".ListView." + friendlyName;

			var viewGenerator =
				new ViewGenerator(ViewType.ListReadonly, ViewCreationOption.AllInputProperties, null);
			// These two properties are the generator's input properties under the
			// AllInputProperties option.
			viewGenerator.InputProperties.Add("AnswerChoice");
			viewGenerator.InputProperties.Add("ParticipantDisplayName");

			ViewDefinition =
				GenerateView(viewGenerator, displayName, qualifiedName, _smoSurveyReports.SystemName);


			#region Metadata

			IntermediateAppComponent iAppComponent = _iApp.GetAppComponent(AppComponentType.AppSurveyOwner);

			IntermediateView iSurveyView = CreateIntermediateView(ViewDefinition, iAppComponent);
			// Each parameter is added to the view definition, and its returned Guid is stored in
			// the intermediate view under the same name.
			iSurveyView.ParameterDefinitionIds.Add("QuestionID", ViewDefinition.Parameters.Add("QuestionID", ParameterDataType.Text).Guid);
			iSurveyView.ParameterDefinitionIds.Add("AppNamespace", ViewDefinition.Parameters.Add("AppNamespace", ParameterDataType.Text).Guid);

			#endregion

			
			Mapping iMapping;
			Event viewrule;
			Event viewruleRefresh;
			Event viewruleOpenDetail;
			Event viewruleEnable;
			Event viewruleEnableReset;
			Event rWhenControlClicked;
			Event rShowSurveyResults;
			Event rListClick;
			Event rWhenChanged;


			#region View Rules

			SetStandardListViewProperties(ViewDefinition);

			// change stored proc property
			RuleHelper.OverwriteProperty(
				"DefaultMethod",
				"GetOtherValues",
				GetViewControl(ViewDefinition).Properties);

			// Discards any events produced by GenerateView, leaving only the rules added below and
			// those later added by ApplyStandards and AddMissingSystemOnChangeControlEvents.
			ViewDefinition.Events.Clear();


			//Participant Display Name Label
			RuleHelper.OverwriteProperty(
					"Text",
					"Participant",
					RuleHelper.GetControl("Participant Display Name Label", ViewDefinition.Controls).Properties);


			// Widens the first body grid column to three quarters of the layout.
			GetBodyGridLayout(ViewDefinition.Canvas).Columns[0].Size = "75%";

			//********* Hidden data labels *********

			//Participant ID Data Label
			SourceCode.Forms.Authoring.Control hidIDDataLabel = ControlCreator.CreateDataLabel("hidden Selected Item Data Label",false);
			// Keyed as "ID Data Label" in the intermediate view, while the control itself is named
			// "hidden Selected Item Data Label".
			iSurveyView.ControlDefinitionIds.Add("ID Data Label", hidIDDataLabel.Guid);


			//Refresh button
			Control tbRefresh =
				ControlCreator.CreateToolbarButton(iSurveyView, "Refresh", "refresh", true);

			//View Survey Response
			Control tbViewSurveyResponse =
				ControlCreator.CreateToolbarButton(iSurveyView, "ViewSurveyResponse", "load", false);
			// The View Survey Response button starts hidden; the rules below only enable or
			// disable it.
			RuleHelper.OverwriteProperty("IsVisible", "false", tbViewSurveyResponse.Properties);
			iSurveyView.ControlDefinitionIds.Add("View ToolBar Button", tbViewSurveyResponse.Guid);
			RuleHelper.OverwriteProperty("Text", "View Survey Response", tbViewSurveyResponse.Properties);


			//hidden RowCount data label
			Control hidRowCount =
				ControlCreator.CreateRowCount(
					RuleHelper.GetFieldID(ViewDefinition.Sources, "AnswerChoice"), 
					ViewDefinition.Expressions);
			// The row-count label is built over the AnswerChoice field.
			iSurveyView.ControlDefinitionIds.Add("hidden RowCount Data Label", hidRowCount.Guid);


			List<Control> toolbarControls = new List<Control>
												{
													tbRefresh,
													tbViewSurveyResponse,

													hidIDDataLabel,

													hidRowCount
												};

			// The hidden labels go into the toolbar with the buttons so the rules below can target
			// them by Guid.
			AddToolbarControls(ViewDefinition, toolbarControls);
			#endregion


			#region VIEW LEVEL RULES


			#region View Rule: Load

			// viewrules
			viewrule = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load", ViewDefinition.Name, ViewDefinition.Guid);
			iSurveyView.EventDefinitionIds.Add(viewrule.Properties["RuleFriendlyName"], viewrule.DefinitionGuid);
			ViewDefinition.Events.Add(viewrule);

			// The three parameter conditions share this one If handler, and the GetOtherValues
			// call is added to that handler's actions.
			int conditionHandelerIndex = viewrule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
			viewrule.Handlers[conditionHandelerIndex].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "AppNamespace"));
			viewrule.Handlers[conditionHandelerIndex].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "InstanceID"));
			viewrule.Handlers[conditionHandelerIndex].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "QuestionID"));

			// exec sys method
			ActionCollection viewRuleActions = viewrule.Handlers[conditionHandelerIndex].Actions;
			int sequence = 1;
			string methodName = "GetOtherValues";
			Guid viewID = ViewDefinition.Guid;
			List<Mapping> mappings = new List<Mapping>();

			// mappings
			mappings.Add(RuleHelper.CreateBasicMapping(
				 MappingTargetType.MethodParameter, "HeaderID",
				 MappingSourceType.InternalParameter, "InstanceID",
				 new Guid()));

			// The view's InstanceID parameter feeds the method's HeaderID parameter, while
			// QuestionID and AppNamespace map across under the same names.
			mappings.Add(RuleHelper.CreateBasicMapping(
					MappingTargetType.MethodParameter, "QuestionID",
					MappingSourceType.InternalParameter, "QuestionID"));

			mappings.Add(RuleHelper.CreateBasicMapping(
				 MappingTargetType.MethodParameter, "AppNamespace",
				 MappingSourceType.InternalParameter, "AppNamespace"));
			//Get other values
			viewRuleActions.Add(RuleHelper.ExecuteInternalMethod(
				(RuleType)sequence, methodName, viewID,
				mappings, new List<Mapping>()));

			#endregion


			#region viewrule Refresh

			// The refresh rule receives the hidden ID label's Guid.
			viewruleRefresh = AddViewruleRefresh(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events, new List<Guid> { hidIDDataLabel.Guid });
			// Registered by its "RuleName" property, while the load rule is keyed by
			// "RuleFriendlyName".
			iSurveyView.EventDefinitionIds.Add(viewruleRefresh.Properties["RuleName"], viewruleRefresh.DefinitionGuid);

			#endregion


			#region viewrule Open Detail

			//Open Detail
			viewruleOpenDetail = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Open Detail", ViewDefinition.Name, ViewDefinition.Guid);
			// Added with no handlers here; the View Survey Response click runs it.
			ViewDefinition.Events.Add(viewruleOpenDetail);

			//Disable
			viewruleEnable = AddEnableOrDisableItems(false,
				new List<Guid>
						{
							tbViewSurveyResponse.Guid
						},
						ViewDefinition.Name, ViewDefinition.Guid);
			// Built with false, this rule is the one the Else branch of the ID-label change rule
			// runs.
			ViewDefinition.Events.Add(viewruleEnable);

			//Enable
			viewruleEnableReset = AddEnableOrDisableItems(true,
				new List<Guid>
						{
							tbViewSurveyResponse.Guid
						},
						ViewDefinition.Name, ViewDefinition.Guid);
			// Built with true, this rule is the one run when the ID label holds a value.
			ViewDefinition.Events.Add(viewruleEnableReset);

			//Refresh button clicked
			rWhenControlClicked = RuleHelper.WhenControlClicked(RuleType.View, ViewDefinition.Guid, ViewDefinition.Name, tbRefresh);
			ViewDefinition.Events.Add(rWhenControlClicked);

			// Clicking Refresh only runs the refresh rule.
			Handler rWhenControlClickedHandler = RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, rWhenControlClicked);
			rWhenControlClickedHandler.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, viewruleRefresh.DefinitionGuid));

			//View Survey Response button clicked
			rShowSurveyResults = RuleHelper.WhenControlClicked(RuleType.View, ViewDefinition.Guid, ViewDefinition.Name, tbViewSurveyResponse);
			ViewDefinition.Events.Add(rShowSurveyResults);
			// Keyed by the button's display name, for example "When View Survey Response is
			// Clicked".
			iSurveyView.EventDefinitionIds.Add("When " + tbViewSurveyResponse.DisplayName + " is Clicked", rShowSurveyResults.DefinitionGuid);

			Handler rShowSurveyResultsHandler = RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, rShowSurveyResults);

			//Open the selected data
			rShowSurveyResultsHandler.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, viewruleOpenDetail.DefinitionGuid));


			//List Click
			rListClick = RuleHelper.WhenMethodExecuted(RuleType.View, "ListClick", "When the View executed List item click",
				ViewDefinition.Guid, ViewDefinition.Name);
			ViewDefinition.Events.Add(rListClick);

			// This If handler gets no conditions, so its transfer runs on every list click.
			conditionHandelerIndex = rListClick.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));

			viewRuleActions = rListClick.Handlers[conditionHandelerIndex].Actions;
			sequence = 1;
			viewID = ViewDefinition.Guid;

			// Targets the hidden label's property and takes the clicked row's ParticipantID field,
			// looked up by field ID, from the event parameters.
			iMapping = RuleHelper.CreateBasicMapping(MappingTargetType.Property, hidIDDataLabel.Guid.ToString(),
				   MappingSourceType.EventParameter, RuleHelper.GetFieldID(ViewDefinition.Sources, "ParticipantID").ToString());

			viewRuleActions.Add(RuleHelper.TransferData((RuleType)sequence, viewID, iMapping));


			//Double Click event
			ViewDefinition.Events.Add(
				AddStandardWhenViewIsDoubleClicked(rListClick.DefinitionGuid, rShowSurveyResults.DefinitionGuid, ViewDefinition.Guid, ViewDefinition.Name));

			//hidden IDDataLabel changed
			rWhenChanged = RuleHelper.WhenXIsChanged(RuleType.View, "When " + hidIDDataLabel.Name + " is Changed", RuleType.View,
				ViewDefinition.Name, EventSourceType.Control, hidIDDataLabel.Guid);
			// Reacts to the hidden ID label changing, which a list click causes.
			ViewDefinition.Events.Add(rWhenChanged);

			conditionHandelerIndex = rWhenChanged.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
			// Example: a clicked row with a ParticipantID fills the label, so the If branch runs
			// the enabling rule; if the label is not specified, the Else handler runs the
			// disabling rule.
			rWhenChanged.Handlers[conditionHandelerIndex].Conditions.Add(RuleHelper.IfControlSpecified(RuleType.View, hidIDDataLabel.Guid));
			rWhenChanged.Handlers[conditionHandelerIndex].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, viewruleEnableReset.DefinitionGuid));

			conditionHandelerIndex = rWhenChanged.Handlers.Add(RuleHelper.NewElseHandler(RuleType.View));
			rWhenChanged.Handlers[conditionHandelerIndex].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, viewruleEnable.DefinitionGuid));

			#endregion

			#endregion

			//store details
			StoreDetailsNoSmartObject(ViewDefinition, iSurveyView, iAppComponent.AppComponentType, ViewType.ListReadonly,
					ViewSubType.ListStandard, displayName, qualifiedName, friendlyName, new List<string>());

			// Set after StoreDetailsNoSmartObject so the friendly name is the stored object name.
			iSurveyView.ObjectName = friendlyName;

			// Standards are applied after all rules exist, so they see the final event list.
			ApplyStandards(false, true, ViewDefinition, iSurveyView);

			// Runs last so it can compare the full control list against every event added above.
			RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);
			// Files the generated view under the owner views category of the app.
			_iView.Category = _iApp.FormatCategory(CategoryType.Views, CategoryType.Owner);
		}

	}
}
