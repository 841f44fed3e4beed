/*
 * Builds the survey app's participant list view over the "Participant" SmartObject and registers
 * it as an intermediate view under the survey-owner component. After generating the view, it adds
 * a "Status" parameter, a hyperlink column to each participant's read-only response form, and a
 * load rule. The load rule's three if-handlers each call GetList for the parent form's InstanceID,
 * sorted by DisplayName; they differ only in how they filter on CompletedOn. ViewDefinition must
 * be assigned first, because every later step reads its sources, controls, events or Guid.
 */
namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ListView
{
	using System;
	using System.Collections.Generic;
	using SourceCode.Forms.Authoring;
	using SourceCode.Forms.Authoring.Eventing;
	using SourceCode.Forms.Authoring.Filters;
	using SourceCode.Forms.Utilities;
	using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;

	internal class Participant : ListViewBase
	{
		internal Participant(AppCreator appCreator) : base(appCreator) { }

		public override void Create()
		{
			string objectName = "Participant";

			var displayName = RuleHelper.ConvertToFriendlyName(objectName);
			// The app's display name is prefixed only when it differs from the friendly object
			// name; otherwise the text begins with the space before the object name.
			var viewDisplayName = $"{((_iApp.DisplayName != displayName) ? $"{_iApp.DisplayName} " : "")} {displayName} List";
			// System name takes the form "<NameSpace>.<SystemName>.ListView.Participant".
			var viewFormName = $"{_iApp.NameSpace}.{_iApp.SystemName}.ListView.{objectName}";
			var viewGenerator = new ViewGenerator(ViewType.List);

			viewGenerator.InputProperties.Add("DisplayName");

			var intermediateSmartObject = _iApp.GetSmartObjectByObjectName("Participant");

			// From here on, the method edits and reads this generated definition.
			ViewDefinition = GenerateView(viewGenerator, viewDisplayName, viewFormName, intermediateSmartObject.SystemName);

			var appComponent = _iApp.GetAppComponent(AppComponentType.AppSurveyOwner);
			var intermediateView = ViewBase.CreateIntermediateView(ViewDefinition, appComponent);

			// Adds a text "Status" parameter with an empty default and records its Guid on the
			// intermediate view by name; the load-rule handlers below test this parameter.
			intermediateView.ParameterDefinitionIds.Add("Status", ViewDefinition.Parameters.Add("Status", ParameterDataType.Text, "").Guid);

			//set default values
			ListViewBase.SetStandardListViewProperties(ViewDefinition);

			//remove unwanted events
			ViewDefinition.Events.Clear();

			//Display Name
			RuleHelper.OverwriteProperty("Text",
										 "Participant Name",
									     RuleHelper.GetControl("DisplayName Label", ViewDefinition.Controls).Properties);

			//Responses link

			var function = new FunctionExpression("Hyperlink");
			// Hyperlink takes the display text "(View)" first and the URL built by the Concatenate
			// expression second.
			function.Parameters.Add(RuleHelper.StringValueExpression("(View)"));

			var concat = new FunctionExpression("Concatenate");
			// concat is attached before it is filled; the parameters added below still reach the
			// hyperlink because the same object is referenced.
			function.Parameters.Add(concat);
			// The URL begins with the runtime base address from a web-config environment field,
			// giving e.g. "<base>/Form.aspx?_name=<form>&InstanceID=<parent id>&ParticipantID=<row
			// id>".
			concat.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.WebConfig, _appCreator.GetEnvironmentField(Constants.smartFormsRuntimeSSLTypeId).FieldId.ToString(), ExpressionType.Property));
			concat.Parameters.Add(RuleHelper.StringValueExpression("/Form.aspx?_name="));
			concat.Parameters.Add(RuleHelper.StringValueExpression(_iApp.GetForm(FormType.ReadOnly, "ParticipantResponse1Readonly").SystemName));
			concat.Parameters.Add(RuleHelper.StringValueExpression("&InstanceID="));
			concat.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.ParentForm, "InstanceID", ExpressionType.Property));
			concat.Parameters.Add(RuleHelper.StringValueExpression("&ParticipantID="));
			// ParticipantID comes from the view field bound to the SmartObject's ID column, so
			// each row links to its own participant.
			concat.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.View, RuleHelper.GetFieldID(ViewDefinition.Sources, intermediateSmartObject.IDColumn).ToString(), ExpressionType.Property));

			ControlExpression controlExpression = new ControlExpression("Read Only Survey Response Form", function);

			// The expression is registered on the view before a column is bound to it.
			ViewDefinition.Expressions.Add(controlExpression);

			ListViewBase.AddColumn("Participant Responses", controlExpression, true, ViewDefinition);

			// Widens the first body grid column to 70% of the layout.
			ViewBase.GetBodyGridLayout(ViewDefinition.Canvas).Columns[0].Size = "70%";

			// Built after the events were cleared, so this load rule is the only event until
			// standards are applied; its friendly name and Guid are recorded on the intermediate
			// view.
			Event viewEvent = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load", ViewDefinition.Name, ViewDefinition.Guid);
			intermediateView.EventDefinitionIds.Add(viewEvent.Properties["RuleFriendlyName"], viewEvent.DefinitionGuid);
			ViewDefinition.Events.Add(viewEvent);
			var handlerIndex = viewEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));

			// Handler for "All": GetList is scoped only by HeaderID, with no CompletedOn filter.
			viewEvent.Handlers[handlerIndex].Conditions.Add(RuleHelper.IfParameterHasSpecificValue(RuleType.View, "Status", "All"));

			ActionCollection actions = viewEvent.Handlers[handlerIndex].Actions;

			actions.Add(RuleHelper.ExecuteInternalMethod(RuleType.View,
								   "GetList",
								   ViewDefinition.Guid,
								   new List<Mapping>
								    {
											RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "HeaderID", MappingSourceType.ParentForm, "InstanceID")
								    },
								   new List<Mapping>()));

			// Actions[0] is the GetList just added, because the handler is new.
			RuleHelper.SortBy(viewEvent.Handlers[handlerIndex].Actions[0].Properties, PropertyExpressionSourceType.Parameter, "DisplayName");

			handlerIndex = viewEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));

			viewEvent.Handlers[handlerIndex].Conditions.Add(RuleHelper.IfParameterHasSpecificValue(RuleType.View, "Status", "Active"));

			actions = viewEvent.Handlers[handlerIndex].Actions;

			actions.Add(RuleHelper.ExecuteInternalMethod(RuleType.View,
								   "GetList",
								   ViewDefinition.Guid,
								   new List<Mapping>
								    {
											RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "HeaderID", MappingSourceType.ParentForm, "InstanceID")
								    },
								   new List<Mapping>()));

			RuleHelper.SortBy(viewEvent.Handlers[handlerIndex].Actions[0].Properties, PropertyExpressionSourceType.Parameter, "DisplayName");

			// "Active" keeps only participants whose CompletedOn is blank.
			RuleHelper.SetListMethodFilterProperty(viewEvent.Handlers[handlerIndex].Actions[0].Properties, true, new IsBlank(new PropertyExpression(PropertyExpressionSourceType.View, RuleHelper.GetFieldID(ViewDefinition.Sources, "CompletedOn").ToString(), ExpressionType.ViewField)));
			
			handlerIndex = viewEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));

			viewEvent.Handlers[handlerIndex].Conditions.Add(RuleHelper.IfParameterHasSpecificValue(RuleType.View, "Status", "Completed"));

			actions = viewEvent.Handlers[handlerIndex].Actions;

			actions.Add(RuleHelper.ExecuteInternalMethod(RuleType.View,
								   "GetList",
								   ViewDefinition.Guid,
								   new List<Mapping>
								    {
											RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "HeaderID", MappingSourceType.ParentForm, "InstanceID")
								    },
								   new List<Mapping>()));

			RuleHelper.SortBy(viewEvent.Handlers[handlerIndex].Actions[0].Properties, PropertyExpressionSourceType.Parameter, "DisplayName");

			// "Completed" keeps only participants whose CompletedOn is filled.
			RuleHelper.SetListMethodFilterProperty(viewEvent.Handlers[handlerIndex].Actions[0].Properties, true, new IsNotBlank(new PropertyExpression(PropertyExpressionSourceType.View, RuleHelper.GetFieldID(ViewDefinition.Sources, "CompletedOn").ToString(), ExpressionType.ViewField)));

			//finalize
			StoreDetails(ViewDefinition, intermediateView, AppComponentType.AppSurveyOwner, intermediateSmartObject, ViewType.ListEditable, ViewSubType.ListStandard, ViewDefinition.Name);

			intermediateView.ObjectName = objectName;

			// Runs after the view is stored, so the standards apply to the finished definition and
			// its intermediate record.
			ApplyStandards(false, true, ViewDefinition, intermediateView);

			// Comes after all controls, including the added column, exist, so system on-change
			// events are added for each of them.
			RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);
			_iView.Category = _iApp.FormatCategory(new[] { CategoryType.Views, CategoryType.Owner });
		}
	}
}
