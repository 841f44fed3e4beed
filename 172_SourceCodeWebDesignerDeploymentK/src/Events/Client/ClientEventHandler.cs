/*
 * Converts a client (user task) event between the web designer model and the workflow authoring
 * object, in both directions. Deploy builds a UserTaskEvent from a ClientEventModel: wizard
 * definition, names and description first, then, for a ClientEventConfiguration only, the event
 * item and one escalation per active deadline. While the event item and escalations are created,
 * the session lookup holds only this event, keyed by the configuration's internal id. Load goes
 * the other way: it builds the configuration from the EventItem, fills destinations, voting rule
 * and slot data from the containing Activity and the mapped shape, then adds deadlines from the
 * escalations.
 */
using System;
using System.Collections.Generic;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Shapes;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client;
using ClientEventModel = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client.ClientEvent;
using Escalation = SourceCode.Workflow.Authoring.Escalation;
using ConfiguredRule = SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules.ConfiguredRule;
using DestinationSet = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.DestinationSet;
using TextField = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.TextField;
using VotingOutcomeField = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.VotingOutcomeField;
using Activity = SourceCode.Workflow.Authoring.Activity;

namespace SourceCode.WebDesigner.Deployment.K2Process.Events.Client
{
	public class ClientEventHandler : EventHandlerBase
	{
		/// <summary>
		/// Session-variable key for the Dictionary&lt;int, UserTaskEvent&gt; that Deploy resets to
		/// hold the event currently being deployed.
		/// </summary>
		public static string userEventLookup = "UserEventLookup";
		public ClientEventHandler()
		 : base() { }
		public ClientEventHandler(ComponentController controller)
		 : base(controller) { }
		public ClientEventHandler(ComponentController controller, ShapesView view, ProcessView processView)
		 : base(controller, view, processView) { }

		/// <summary>
		/// A modelObject that is not a ClientEventModel becomes null through the as cast, so the
		/// inner Deploy throws ArgumentNullException. The UserTaskEvent it returns is cast to T, so
		/// T must be a type that UserTaskEvent converts to.
		/// </summary>
		public override T Deploy<T>(object modelObject)
		{
			object restult = Deploy(Controller, modelObject as ClientEventModel);

			return (T)restult;
		}

		protected object Deploy(ComponentController controller, ClientEventModel modelClientEvent)
		{
			if (controller == null) { throw new ArgumentNullException("controller"); }
			if (modelClientEvent == null) { throw new ArgumentNullException("modelClientEvent"); }

			UserTaskEvent clientEvent = new UserTaskEvent();
			clientEvent.WizardDefinition = Factory.CreateWizardDefinition("Default Client Event Wizard", WizardStatus.Current);
			clientEvent.DisplayName = modelClientEvent.title;
			clientEvent.Name = modelClientEvent.systemName;

			SetActivityEventDescription(clientEvent, modelClientEvent);

			
			// A null or different configuration type skips the event item and escalations, so the
			// returned event carries only the wizard definition, names and description.
			if (modelClientEvent.configuration is ClientEventConfiguration)
			{
				ClientEventConfiguration modelClientEventConfiguration = modelClientEvent.configuration as ClientEventConfiguration;

				// Clear must come before Add because Dictionary.Add throws on a duplicate key, for
				// example when the same internalId was registered by an earlier deploy in the
				// session; afterwards the lookup has exactly one entry.
				controller.SessionVariable<Dictionary<int, UserTaskEvent>>(userEventLookup).Clear();
				controller.SessionVariable<Dictionary<int, UserTaskEvent>>(userEventLookup).Add(modelClientEvent.configuration.internalId, clientEvent);
				// The event item is created only after the lookup entry exists, so anything that
				// reads the lookup during this creation finds the event.
				clientEvent.EventItem = CreateAuthoringModel<UserTaskEventItem>(modelClientEvent.configuration);


				// Deadlines whose action type is None produce no escalation: three deadlines with
				// one set to None give two escalations, added in list order.
				if (modelClientEventConfiguration.reminder != null && modelClientEventConfiguration.reminder.deadlines.Count > 0)
				{
					foreach (var item in modelClientEventConfiguration.reminder.deadlines)
					{
						if (item.actionType != DeadlineActionType.None)
						{
							Escalation escalation = CreateAuthoringModel<Escalation>(item);
							clientEvent.Escalations.Add(escalation);
						}
					}
				}
			}

			return clientEvent;
		}

		/// <summary>
		/// Throws on null input; any persistable object that is not a UserTaskEvent yields null
		/// rather than a model.
		/// </summary>
		protected override object Load(PersistableObject persistableObject)
		{
			if (persistableObject == null) { throw new ArgumentNullException("persistableObject"); }

			UserTaskEvent clientEvent = persistableObject as UserTaskEvent;

			if (clientEvent != null)
			{
				ClientEventModel modelClientEvent = Controller.CreateModel<ClientEventModel>();
				modelClientEvent.wizardId = 3000;
				modelClientEvent.configuration = CreateModelObject<ClientEventConfiguration>(clientEvent.EventItem, ShapesView, ProcessView);
				// An event whose container is not an Activity still gets its configuration and
				// deadlines, but no destinations, voting rule or slot data.
				Activity activity = clientEvent.Container as Activity;
				if (activity != null)
				{
					LoadDestinations(activity, modelClientEvent.configuration as ClientEventConfiguration);
					LoadVotingRule(activity, modelClientEvent.configuration as ClientEventConfiguration);
					LoadUserTaskSlotData(activity, modelClientEvent.configuration as ClientEventConfiguration);
				}

				// load DeadLine
				LoadDeadLine(clientEvent, modelClientEvent);
				return modelClientEvent;
			}

			return null;
		}

		/// <summary>
		/// The template type comes from the mapped shape view item rather than from the activity;
		/// only the Custom case reads the activity. Unlisted template types, or a missing shape
		/// item, leave actionStatementRuleType unchanged.
		/// </summary>
		internal void LoadVotingRule(Activity activity, ClientEventConfiguration eventConfiguration)
		{ 
			if (eventConfiguration == null) { throw new ArgumentNullException("eventConfiguration"); }

			ShapeViewItem mappedViewItem = GetMappedViewItem<ShapeViewItem>();

			if (mappedViewItem != null && mappedViewItem.ShapeEventItemData != null)
			{
				ShapeClientEventItem shapeEventItemData = mappedViewItem.ShapeEventItemData as ShapeClientEventItem;

				if (shapeEventItemData != null)
				{
					switch (shapeEventItemData.ShapeVotingRuleItem.VotingRuleTemplateType)
					{
						case VotingRuleTemplateType.DisallowSubmit:
							eventConfiguration.actionStatementRuleType = RuleTemplateTypes.disallowsubmit;
							break;
						case VotingRuleTemplateType.DisallowSubmitConsensus:
							eventConfiguration.actionStatementRuleType = RuleTemplateTypes.disallowsubmitconsensus;
							ShapeItemString quickReference = null;

							// The consensus outcome reference is optional; when the key is absent
							// the configuration's reference field keeps its current value.
							if (shapeEventItemData.ShapeVotingRuleItem.QuickReferenceCollection.TryGetValue("votingRuleConsensusSelectedOutcomeReference", out quickReference))
							{
								eventConfiguration.votingRuleConsensusSelectedOutcomeReference = quickReference.Value;
							}
							break;
						case VotingRuleTemplateType.Custom:
							eventConfiguration.actionStatementRuleType = RuleTemplateTypes.custom;
							LoadCustomVotingRule(activity, eventConfiguration);
							break;
						default:
							break;
					}
				}
			}
		}

		/// <summary>
		/// Throws when activity is null, which can reach here from LoadVotingRule, since that
		/// method does not check activity. votingRule is only set when the activity has a
		/// succeeding rule.
		/// </summary>
		internal void LoadCustomVotingRule(Activity activity, ClientEventConfiguration eventConfiguration)
		{
			if (activity == null) { throw new ArgumentNullException("activity"); }
			if (eventConfiguration == null) { throw new ArgumentNullException("eventConfiguration"); }

			if (activity.SucceedingRule != null)
			{
				eventConfiguration.votingRule = CreateModelObject<ConfiguredRule>(activity.SucceedingRule, ShapesView, ProcessView);
			}
		}

		/// <summary>
		/// Three destination rule types are tried in turn and the first match wins. A null rule or
		/// any other type leaves the resolve flag and destinations unchanged.
		/// </summary>
		internal void LoadDestinations(Activity activity, ClientEventConfiguration modelClientEventConfiguration)
		{
			if (activity == null) { throw new ArgumentNullException("activity"); }
			if (modelClientEventConfiguration == null) { throw new ArgumentNullException("modelClientEventConfiguration"); }
			SimpleDestinationRule simpleDestinationRule = activity.DestinationRule as SimpleDestinationRule;

			if (simpleDestinationRule != null)
			{
				modelClientEventConfiguration.votingResolveGroupsToIndividuals = simpleDestinationRule.ResolveQueuesToUsers;
				LoadDestinationsInternal(activity, modelClientEventConfiguration, simpleDestinationRule.DestinationSets);
			}
			else
			{
				ConditionalDestinationRule conditionalDestinationRule = activity.DestinationRule as ConditionalDestinationRule;

				if (conditionalDestinationRule != null)
				{
					modelClientEventConfiguration.votingResolveGroupsToIndividuals = conditionalDestinationRule.ResolveQueuesToUsers;
					LoadDestinationsInternal(activity, modelClientEventConfiguration, conditionalDestinationRule.DestinationSets);
				}
				else
				{
					SourceCode.Workflow.Design.SimpleRules.SimpleDestinationRule abstractSimpleDestinationRule = activity.DestinationRule as SourceCode.Workflow.Design.SimpleRules.SimpleDestinationRule;

					if (abstractSimpleDestinationRule != null)
					{
						modelClientEventConfiguration.votingResolveGroupsToIndividuals = abstractSimpleDestinationRule.ResolveQueuesToUsers;
						LoadDestinationsInternal(activity, modelClientEventConfiguration, abstractSimpleDestinationRule.DestinationSets);
					}
				}
			}
		}

		/// <summary>
		/// Generic over the collection so each of the three rule types' DestinationSets can be
		/// passed. Sets are appended without clearing, so a second call for the same configuration
		/// adds them again. The whole DestinationRule is also converted, and it replaces
		/// destintationRule only when the conversion returns non-null.
		/// </summary>
		internal void LoadDestinationsInternal<TParent, TItem>(Activity activity, ClientEventConfiguration modelClientEventConfiguration, PersistableObjectCollectionBase<TParent, TItem> destinationSets) where TParent : PersistableContainerObject where TItem : PersistableObject
		{
			foreach (var item in destinationSets)
			{
				DestinationSet destinationSet = CreateModelObject<DestinationSet>(item as PersistableObject, ShapesView, ProcessView);
				modelClientEventConfiguration.destinationSets.Add(destinationSet);
			}

			ConfiguredRule destinationRule = CreateModelObject<ConfiguredRule>(activity.DestinationRule, ShapesView, ProcessView);
			if (destinationRule != null)
			{
				modelClientEventConfiguration.destintationRule = destinationRule;
			}
		}

		/// <summary>
		/// Chooses the slot representation from the shape's voting outcome setting; any value other
		/// than the three handled adds nothing to slots.
		/// </summary>
		internal void LoadUserTaskSlotData(Activity activity, ClientEventConfiguration modelClientEventConfiguration)
		{
			if (activity == null) { throw new ArgumentNullException("activity"); }
			if (modelClientEventConfiguration == null) { throw new ArgumentNullException("modelClientEventConfiguration"); }

			ShapeViewItem mappedViewItem = GetMappedViewItem<ShapeViewItem>();

			if (mappedViewItem != null)
			{
				ShapeClientEventItem shapeEventItemData = mappedViewItem.ShapeEventItemData as ShapeClientEventItem;
			
				if (shapeEventItemData != null)
				{
					// Created up front but added only in the MultipleChoice and YesNo branches.
					VotingOutcomeField configuredSmartField = new VotingOutcomeField();

					if (shapeEventItemData.VotingOutcomeValue == VotingOutcomeValues.Dynamic)
					{ 
						// Dynamic outcomes store the activity's Slots value as text; for example,
						// a Slots of 3 becomes a text field "3", and isDynamic is set to true.
						TextField textField = new TextField();
						textField.text = activity.Slots.ToString();

						modelClientEventConfiguration.slots.smartFields.Add(textField);
						modelClientEventConfiguration.slots.isDynamic = true;
					}
					else if(shapeEventItemData.VotingOutcomeValue == VotingOutcomeValues.MultipleChoice)
					{
						configuredSmartField.value = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.VotingOutcomeValues.multiplechoice;
						modelClientEventConfiguration.slots.smartFields.Add(configuredSmartField);
					}
					else if(shapeEventItemData.VotingOutcomeValue == VotingOutcomeValues.YesNo)
					{
						configuredSmartField.value = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.VotingOutcomeValues.yesno;
						modelClientEventConfiguration.slots.smartFields.Add(configuredSmartField);
					}
				}
			}
		}
		/// <summary>
		/// Adds one Deadline per escalation, in collection order, to the reminder list of the
		/// configuration that Load has already set.
		/// </summary>
		internal void LoadDeadLine(UserTaskEvent clientEvent, ClientEventModel modelClientEvent)
		{
			if (clientEvent == null) { throw new ArgumentNullException("clientEvent"); }
			if (modelClientEvent == null) { throw new ArgumentNullException("modelClientEvent"); }

			foreach (Escalation escalation in clientEvent.Escalations)
			{
				// The process view is passed as null here, unlike the other conversions in this
				// class, which pass ProcessView.
				Deadline deadline = CreateModelObject<Deadline>(escalation, ShapesView, null);
				(modelClientEvent.configuration as ClientEventConfiguration).reminder.deadlines.Add(deadline);
			}
		}
	}
}
