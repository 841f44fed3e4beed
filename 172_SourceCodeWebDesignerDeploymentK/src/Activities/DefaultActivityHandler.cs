/*
 * Converts an activity from the web designer model into an authoring DefaultActivity for
 * deployment, and converts an authoring activity back into a model when loading. Deploy first sets
 * the activity's base properties, then walks the activity's events. Each client event adds
 * destination rules, a voting-based succeeding rule, a slot count and escalations, and the first
 * client event also adds the outcomes; sub-workflow events go to their own handler. After the
 * events, merge steps copy outcomes from their chosen split step, decision steps get a conditional
 * finish rule, and activity-level deadlines and reminders become escalations. The shapes view gets
 * matching records for events, data fields and decision settings, which Load reads back to restore
 * the decision options, priority and data fields. The controller passed to Deploy is kept in a
 * field that the outcome-rule helpers read, so those helpers assume Deploy has run first.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SourceCode.Framework;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.Workflow.Authoring;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.MergeActivity;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client;
using SourceCode.Workflow.Design;
using sfw = SourceCode.Workflow.Authoring;
using ed = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Deployment.K2Process.Events;
using SourceCode.WebDesigner.Deployment.K2Process.Activities.Outcomes;
using SourceCode.Workflow.Design.Shapes.View.DataItems;
using SourceCode.WebDesigner.Deployment.K2Process.Processes;
using SourceCode.WebDesigner.Deployment.K2Process.Activities.SplitActivity;
using SourceCode.WebDesigner.Deployment.K2Process.Activities.TimerActivity;
using SourceCode.WebDesigner.Deployment.K2Process.Activities.MergeActivity;
using SourceCode.WebDesigner.Deployment.K2Process.Activities.EndActivity;

namespace SourceCode.WebDesigner.Deployment.K2Process.Activities
{
    /// <summary>
    /// Controller, ShapesView and ProcessView, used throughout, come from ActivityHandlerBase and
    /// are passed to it by the constructor overloads below.
    /// </summary>
    public class DefaultActivityHandler : ActivityHandlerBase
    {
        public DefaultActivityHandler()
        {

        }

        public DefaultActivityHandler(ComponentController controller)
        : base(controller)
        {

        }

        /// <summary>
        /// LoadActivityShapes builds the split, timer, merge and end handlers with this overload,
        /// passing the current ShapesView and a null process view.
        /// </summary>
        public DefaultActivityHandler(ComponentController controller, ShapesView view, ProcessView processView)
            : base(controller, view, processView)
        {
        }

        /// <summary>
        /// Set at the start of Deploy and read by BuildOutcomeRule, GetOutcomeTitle and the
        /// call-subworkflow handler. It is kept apart from the base Controller, so those helpers
        /// see whichever controller the latest Deploy call received.
        /// </summary>
        private ComponentController _controller;

        /// <summary>
        /// Builds only the activity-level parts shared by every activity: names, exception logging,
        /// description, data fields and priority. Events, outcomes and escalations are added
        /// afterwards by Deploy.
        /// </summary>
        public DefaultActivity CreateDefaultActivity(ed.Activity modelActivity)
        {
            DefaultActivity defaultActivity = new DefaultActivity();

            // A blank or whitespace system name or title leaves the DefaultActivity's own default
            // Name or DisplayName unchanged, so the shape view key used later at the placeholder
            // step comes from that default.
            if (!string.IsNullOrWhiteSpace(modelActivity.systemName))
            {
                defaultActivity.Name = modelActivity.systemName;
            }
            if (!string.IsNullOrWhiteSpace(modelActivity.title))
            {
                defaultActivity.DisplayName = modelActivity.title;
            }

            // This reads modelActivity.configuration.exceptionSettings directly, so this method
            // expects the configuration and its exception settings to exist. When logException is
            // set, the error log and the server log are both switched on together.
            if (modelActivity.configuration.exceptionSettings.logException)
            {
                defaultActivity.Exception = new SourceCode.Workflow.Design.Shapes.Rules.BasicExceptionRule()
                {
                    IsErrorLog = true,
                    IsServerLog = true
                };
            }
            defaultActivity.Description = modelActivity.description;

            SetActivityDataFields(defaultActivity , modelActivity);
            
            // Priority has to be set here because Deploy copies defaultActivity.Priority onto
            // every deployed event in its loop.
            SetActivityPriority(defaultActivity, modelActivity);
            return defaultActivity;
        }

        public override T Deploy<T>(object modelObject)
        {
            return (T)Deploy(Controller, modelObject as ed.Activity);
        }

        internal object Deploy(ComponentController controller, ed.Activity modelActivity)
        {
            // The field has to be assigned before any event is processed, because BuildOutcomeRule
            // and the call-subworkflow handler read _controller, not the Controller property.
            _controller = controller;
            DefaultActivity defaultActivity = CreateDefaultActivity(modelActivity);

            defaultActivity.Type = ActivityTypes.NotSet;
            bool outcomesGenerated = false;

            // An activity with no events takes the else branch and is registered in the shapes
            // view as a placeholder shape.
            if (modelActivity.children != null && modelActivity.children.Count() > 0)
            {
                foreach (var modelEvent in modelActivity.children)
                {
                    sfw.Event deployedEvent = CreateAuthoringModel<sfw.Event>(modelEvent);
                    // Each event inherits the activity priority, which CreateDefaultActivity has
                    // already set.
                    deployedEvent.Priority = defaultActivity.Priority;
                    defaultActivity.Events.Add(deployedEvent);

                    ClientEventConfiguration clientEventConfiguration = modelEvent.configuration as ClientEventConfiguration;
                    if (clientEventConfiguration != null)
                    {
                        // These three calls run once for each client event, and each one assigns
                        // activity-level properties. When an activity has two client events, the
                        // second overwrites the destination rule (if it has destination sets), the
                        // succeeding rule and the slot count set by the first.
                        SetActivityDestinations(defaultActivity, clientEventConfiguration);
                        // The activity-level outcome list is passed in so the voting rule can
                        // refer to it. A non-null but empty list raises ArgumentNullException
                        // inside the callee.
                        SetClientEventConditionalOutcomeSucceedingRules(defaultActivity, clientEventConfiguration, deployedEvent, modelActivity.configuration.outcomes);
                        SetUserTaskSlotData(defaultActivity, clientEventConfiguration, deployedEvent);
                        // GenerateOutcomes runs only for the first client event, so the outcome
                        // list is added once.
                        if (!outcomesGenerated)
                        {
                            GenerateOutcomes(defaultActivity, modelActivity);
                            outcomesGenerated = true;
                        }

                        // Deadline
                        if (clientEventConfiguration.reminder != null && clientEventConfiguration.reminder.deadlines.Count > 0)
                        {
                            // Only deadlines whose action is InvokeSmartActivity become
                            // escalations, and null entries are skipped. For example, three
                            // deadlines of which one is InvokeSmartActivity add exactly one
                            // escalation. These event-level escalations are added before the
                            // activity-level deadline and reminders below.
                            foreach (var deadline in clientEventConfiguration.reminder.deadlines)
                            {
                                if ((deadline != null) && (deadline.actionType == DeadlineActionType.InvokeSmartActivity))
                                {
                                    var deployedEscalation = this.CreateAuthoringModel<Escalation>(deadline);
                                    defaultActivity.Escalations.Add(deployedEscalation);
                                }
                            }
                        }
                    }

                    // Sub-workflow events get a new handler for each event. It is built with the
                    // saved _controller and the current views, and it receives the activity, its
                    // model and the event model so it can extend the activity further.
                    if (modelEvent.configuration is SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow.CallSubWorkflowEventConfiguration)
                    {
                        SourceCode.WebDesigner.Deployment.K2Process.Events.CallSubWorkflow.CallSubWorkflowDefaultActivityHandler handler =
                            new SourceCode.WebDesigner.Deployment.K2Process.Events.CallSubWorkflow.CallSubWorkflowDefaultActivityHandler(_controller, ShapesView, ProcessView);

                        handler.DeployInternal(defaultActivity, modelActivity, modelEvent);
                    }

                    if (ShapesView != null)
                    {
                        // Each deployed event is recorded under the key "Event" together with its
                        // internalId and ui data, so the designer layout can be matched again on
                        // load.
                        ShapesView.AddUpdateShapeViewItem("Event", deployedEvent, modelEvent.internalId, modelEvent.ui);
                    }
                }
            }
            else
            {
                // Without events the activity is shown as a placeholder, and HasEmptyTitle records
                // whether the model had no usable title.
                ShapesView.AddShapeViewItem(defaultActivity.Name, defaultActivity, modelActivity.internalId).ShapeActivityItem = new SourceCode.Workflow.Design.ShapePlaceholderActivityItem() { HasEmptyTitle = string.IsNullOrWhiteSpace(modelActivity.title) };
            }

            bool mergeActivity = CheckIfMergeActivity(modelActivity);

            if (mergeActivity)
            {
                // For merge steps the outcomes come from the referenced split step, not from the
                // client-event path, and the outcome-rule branch below is skipped.
                CopyOutcomesToMerge(defaultActivity, modelActivity);
            }

            // Any outcome-rule statements make this a decision step. If a client event already
            // generated outcomes, only the finish rule is added. Otherwise ConfigureOutcomeRules
            // adds both the finish rule and the outcomes, so the outcomes are never added twice.
            if ((modelActivity.configuration.outcomeRule.statements.Count > 0) && (!mergeActivity))
            {
                if (outcomesGenerated)
                {
                    SetDecisionStepConditionalOutcomeActivityFinishRule(defaultActivity, modelActivity);
                }
                else
                {
                    ConfigureOutcomeRules(defaultActivity, modelActivity);
                }
            }


            // An activity-level deadline becomes one escalation unless noDeadline is set. It is
            // added after any event-level escalations.
            if (modelActivity.configuration != null && modelActivity.configuration.deadline != null && !modelActivity.configuration.deadline.noDeadline)
            {
                var deadlineEscalation = this.CreateAuthoringModel<Escalation>(modelActivity.configuration.deadline);
                defaultActivity.Escalations.Add(deadlineEscalation);
            }

            // Unlike event-level deadlines, every activity-level reminder deadline becomes an
            // escalation whatever its action type, and nulls are not filtered. They are appended
            // last.
            if (modelActivity.configuration != null && modelActivity.configuration.reminder != null && modelActivity.configuration.reminder.deadlines.Count > 0)
            {
                foreach (var reminderEscalation in modelActivity.configuration.reminder.deadlines)
                {
                    var deadlineEscalation = this.CreateAuthoringModel<Escalation>(reminderEscalation);
                    defaultActivity.Escalations.Add(deadlineEscalation);
                }
            }

            return defaultActivity;
        }

        /// <summary>
        /// Precondition: the activity must already carry a ConditionalOutcomeActivitySucceedingRule
        /// with outcomes, as SetClientEventConditionalOutcomeSucceedingRules assigns. When
        /// waitForDeadline is set and the escalation expires the activity, a missing or empty rule
        /// raises InvalidOperationException.
        /// </summary>
        internal void SetWaitForDeadLineTaskResultRule(ed.Activity modelActivity, DefaultActivity defaultActivity, Escalation escalation)
        {
            if (modelActivity == null) throw new ArgumentNullException(nameof(modelActivity));
            if (defaultActivity == null) throw new ArgumentNullException(nameof(defaultActivity));
            if (escalation == null) throw new ArgumentNullException(nameof(escalation));

            // This reads configuration.deadline without a null check, so callers need a model with
            // a deadline object present.
            if (modelActivity.configuration.deadline.waitForDeadline)
            {
                var expireEscalationAction = escalation.Action as SourceCode.Workflow.Design.Shapes.ExpireActivityEscalationAction;
                if (expireEscalationAction != null)
                {
                    var conditionalOutcomeActivitySucceedingRule = defaultActivity.SucceedingRule as SourceCode.Workflow.Design.ConditionalOutcomeActivitySucceedingRule;
                    if ((conditionalOutcomeActivitySucceedingRule != null) && (!K2Field.IsNullOrEmpty(conditionalOutcomeActivitySucceedingRule.Outcomes)))
                    {
                        DeadLineHandler.SetWaitForDeadLineTaskResultRule(expireEscalationAction, conditionalOutcomeActivitySucceedingRule.Outcomes);
                    }
                    else
                    {
                        throw new InvalidOperationException(SourceCode.WebDesigner.Deployment.K2Process.Properties.Resource.ex_WaitForDead_Deploy_Requires_Rule);
                    }
                }
            }
        }

        /// <summary>
        /// True only when the model object is the merge-activity model type; other activity types,
        /// including ones with merge-like configuration, return false.
        /// </summary>
        internal bool CheckIfMergeActivity(ed.Activity modelActivity)
        {
            if (modelActivity == null)
            {
                throw new ArgumentNullException(nameof(modelActivity));
            }

            if (!(modelActivity is SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.MergeActivity.MergeActivity))
            {
                return false;
            }
            return true;
        }

        internal void CopyOutcomesToMerge(DefaultActivity defaultActivity , ed.Activity modelMergeActivity)
        {
            if (defaultActivity == null)
            {
                throw new ArgumentNullException(nameof(defaultActivity));
            }

            if (modelMergeActivity == null)
            {
                throw new ArgumentNullException(nameof(modelMergeActivity));
            }

            var mergeActivityconfig = modelMergeActivity.configuration as MergeActivityConfiguration;

            if ((mergeActivityconfig != null) && (!string.IsNullOrWhiteSpace(mergeActivityconfig.selectedSplitStepReference)))
            {
                // A blank or missing split reference, or a non-merge configuration, leaves the
                // activity without outcomes from this path.
                var modelSplitActivity = Controller.ResolveReference<ed.Activity>(mergeActivityconfig.selectedSplitStepReference);
                if (modelSplitActivity != null)
                {
                    // This looks up the deployed split step by its model internalId in the session
                    // dictionary kept by the process handler. The split step must already have
                    // been deployed and recorded, or the dictionary indexer throws
                    // KeyNotFoundException.
                    var authoringSplitActivity = (Controller.SessionVariable<System.Collections.Generic.Dictionary<int, SourceCode.Workflow.Authoring.Activity>>(DefaultProcessHandler.ActivityIdLookupSessionVarName)[modelSplitActivity.internalId]);
                    if (authoringSplitActivity != null)
                    {
                        // LoadOutcomes runs first with the split's authoring activity and the
                        // merge model. GenerateOutcomes then converts whatever the merge model's
                        // configuration.outcomes holds at that point into authoring outcomes.
                        LoadOutcomes(authoringSplitActivity, modelMergeActivity);
                        GenerateOutcomes(defaultActivity, modelMergeActivity);
                    }
                }
            }
        }

        private void SetActivityPriority(DefaultActivity defaultActivity , ed.Activity modelActivity)
        {
            // The model priority enum is stored as its underlying integer; LoadActivityPriority
            // performs the reverse cast.
            defaultActivity.Priority = (int)modelActivity.configuration.priority;
        }

        internal void SetActivityDataFields(DefaultActivity defaultActivity, ed.Activity modelActivity)
        {
            if (modelActivity.configuration.datafields != null)
            {
                foreach (var modelDataField in modelActivity.configuration.datafields)
                {
                    var authoringDataField = this.CreateAuthoringModel<sfw.DataField>(modelDataField);
                    defaultActivity.DataFields.Add(authoringDataField);
                    // Each data field is also registered under "DataField" with its model
                    // internalId so it can be mapped back on load. A null datafields list adds
                    // nothing.
                    ShapesView.AddShapeViewItem("DataField", authoringDataField, modelDataField.internalId);
                }
            }
        }

        private void LoadActivityPriority( sfw.Activity activity , ed.Activity modelActivity)
        {
            // This is the inverse of SetActivityPriority: the authoring integer is cast straight
            // back to the model enum with no range check.
            modelActivity.configuration.priority = (ed.ActivityPriorityTypes)activity.Priority;
        }

        #region Client event stuff
        internal void SetActivityDestinations(DefaultActivity defaultActivity, ClientEventConfiguration modelClientEventConfiguration)
        {
            if (defaultActivity == null)
            {
                throw new ArgumentNullException(nameof(defaultActivity));
            }

            if (modelClientEventConfiguration == null)
            {
                throw new ArgumentNullException(nameof(modelClientEventConfiguration));
            }

            // With no destination sets nothing is assigned, and any earlier destination rule on
            // the activity stays in place.
            if (modelClientEventConfiguration.destinationSets.Count > 0)
            {
                bool resolveGroupsToIndividuals = modelClientEventConfiguration.votingResolveGroupsToIndividuals;

                // When certainRecipients is set, the conditional rule is used, combining the
                // configured destination expression with all destination sets; otherwise a simple
                // rule holding the sets is used.
                if (modelClientEventConfiguration.certainRecipients)
                {
                    SetConditionalDestinationRule(defaultActivity, modelClientEventConfiguration.destintationRule, resolveGroupsToIndividuals, modelClientEventConfiguration);
                }
                else
                {
                    SetSimpleDestinationRule(defaultActivity, modelClientEventConfiguration.destinationSets, resolveGroupsToIndividuals);                    
                }
            }
        }

        internal void SetConditionalDestinationRule(sfw.Activity act , ConfiguredRule destinationRule, bool resolveGroupsToIndividuals, ClientEventConfiguration modelClientEventConfiguration)
        {

            var conditionalDestinationRule = new SourceCode.Workflow.Design.Shapes.ConditionalDestinationRule();
            // The configured destination rule becomes a single conditional field part, wrapped as
            // the only part of the Destinations field.
            var modelText = CreateAuthoringModel<ConditionalFieldPart>(destinationRule);
            conditionalDestinationRule.Destinations = new K2Field(new K2FieldPart[] { modelText });
            // Whether group or queue destinations are expanded to individual users comes from the
            // voting setting on the client event.
            conditionalDestinationRule.ResolveQueuesToUsers = resolveGroupsToIndividuals;

            foreach (var modelDestination in modelClientEventConfiguration.destinationSets)
            {
                var destinationSet = this.CreateAuthoringModel<SourceCode.Workflow.Design.Shapes.UserTaskDestinationSet>(modelDestination);
                conditionalDestinationRule.DestinationSets.Add(destinationSet);
            }

            act.DestinationRule = conditionalDestinationRule;
        }

        internal void SetSimpleDestinationRule(sfw.Activity act, IList<ed.DestinationSet> destinationSets, bool resolveGroupsToIndividuals)
        {
            // Builds a fresh rule each call, so destination sets from an earlier client event are
            // not merged in; the assignment below replaces the activity's rule outright.
            var simpleDestinationRule = new SourceCode.Workflow.Design.Shapes.SimpleDestinationRule();
         
            foreach (var modelDestination in destinationSets)
            {
                var destinationSet = this.CreateAuthoringModel<SourceCode.Workflow.Design.Shapes.UserTaskDestinationSet>(modelDestination);
                simpleDestinationRule.DestinationSets.Add(destinationSet);
            }

            simpleDestinationRule.ResolveQueuesToUsers = resolveGroupsToIndividuals;

            act.DestinationRule = simpleDestinationRule;
        }

        private void SetClientEventConditionalOutcomeSucceedingRules(DefaultActivity defaultActivity, ClientEventConfiguration modelClientEventConfiguration, sfw.Event authoringEvent, IEnumerable<ed.Outcome> modelOutcomes)
        {
            if (defaultActivity == null)
            {
                throw new ArgumentNullException(nameof(defaultActivity));
            }

            if (modelClientEventConfiguration == null)
            {
                throw new ArgumentNullException(nameof(modelClientEventConfiguration));
            }

            if (authoringEvent == null)
            {
                throw new ArgumentNullException(nameof(authoringEvent));
            }

            // A null outcome list is allowed through, but a list with zero items raises
            // ArgumentNullException.
            if ((modelOutcomes != null) &&(modelOutcomes.Count() == 0))
            {
                throw new ArgumentNullException(nameof(modelOutcomes));
            }

            // The voting shape data is written even when the early return below skips building the
            // rule.
            SetShapeViewForVotingRule(modelClientEventConfiguration,authoringEvent);

            int activeOutcomes = 0;
            // The rule is built only when HasUserTaskEvent reports true; the outcome count it
            // returns is not used here.
            if (!defaultActivity.HasUserTaskEvent(out activeOutcomes))
            {
                return;
            }

            ConditionalFieldPart modelText = BuildOutcomeRule(modelClientEventConfiguration, modelOutcomes);                             

            // The same conditional part is set as both the activity succeeding rule and the event
            // succeeding rule. Each is wrapped in its own K2Field, and both are typed as string.
            defaultActivity.SucceedingRule = Factory.CreateConditionalOutcomeActivitySucceedingRule(new K2Field(new K2FieldPart[] {modelText}), typeof(string), true);
            authoringEvent.SucceedingRule = Factory.CreateConditionalOutcomeEventSucceedingRule(new K2Field(new K2FieldPart[] { modelText }), typeof(string), true);
        }

        private ConditionalFieldPart BuildOutcomeRule(ClientEventConfiguration modelClientEventConfiguration, IEnumerable<ed.Outcome> modelOutcomes )
        {
            if (modelClientEventConfiguration == null)
            {
                throw new ArgumentNullException(nameof(modelClientEventConfiguration));
            }

            // An empty actions list throws, but a null actions list passes this check because the
            // null-conditional comparison evaluates to false.
            if ((modelClientEventConfiguration.actions?.Count == 0))
            {
                throw new System.Exception(Resources.NoActions);
            }

            if ((modelOutcomes != null) &&(modelOutcomes.Count() == 0))
            {
                throw new ArgumentNullException(nameof(modelOutcomes));
            }

            ConditionalFieldPart modelText = null;
            
            // The rule type chooses how the condition is built. First response and consensus are
            // generated by VotingHandler from the actions and outcomes, while parallel share
            // converts the stored voting rule directly. Any other type leaves the result null.
            switch (modelClientEventConfiguration.actionStatementRuleType)
            {
                case RuleTemplateTypes.firstResponse:
                    modelText = VotingHandler.BuildFirstResponsePart(_controller, modelClientEventConfiguration.actions, modelOutcomes);
                    break;

                case RuleTemplateTypes.ConsensusDecision:
                    // Consensus needs a selected outcome reference; GetOutcomeTitle throws
                    // ArgumentNullException when that reference is blank.
                    modelText = VotingHandler.BuildConsensusPart(_controller, modelClientEventConfiguration.actions, modelOutcomes, GetOutcomeTitle(modelClientEventConfiguration.votingRuleConsensusSelectedOutcomeReference));
                    break;

                case RuleTemplateTypes.ParallelShare:
                    modelText = this.CreateAuthoringModel<ConditionalFieldPart>(modelClientEventConfiguration.votingRule);
                    break;
            }

            return modelText;
        }
                        
        internal void SetUserTaskSlotData(DefaultActivity defaultActivity, ClientEventConfiguration modelClientEventConfiguration, sfw.Event authoringEvent)
        {
            if (defaultActivity == null)
            {
                throw new ArgumentNullException(nameof(defaultActivity));
            }

            if(modelClientEventConfiguration == null)
            {
                throw new ArgumentNullException(nameof(modelClientEventConfiguration));
            }

            if (authoringEvent == null)
            {
                throw new ArgumentNullException(nameof(authoringEvent));
            }

            ShapeViewItem shapeViewItem = null;

            // The shape item is tied to the event model that owns this configuration. With no
            // ShapesView, or a parent that is not an event, only the slot count is set.
            if (ShapesView != null)
            {
                var modelEvent = modelClientEventConfiguration.parent as ed.Event;
                if (modelEvent != null)
                {
                    shapeViewItem = ShapesView.AddShapeViewItem("EventData", authoringEvent as SourceCode.Workflow.Design.Shapes.UserTaskEvent, modelEvent.internalId);
                    // Event data is created only when missing. If the returned item is the one
                    // SetShapeViewForVotingRule has already filled, its voting-rule data is kept.
                    if (shapeViewItem.ShapeEventItemData == null)
                    {                        
                        shapeViewItem.ShapeEventItemData = new ShapeClientEventItem();
                    }
                }
            }


            // First initialise some of the slot data.
            defaultActivity.Slots = 0;
            // Only update the ShapeView if it's not null.
            if (shapeViewItem != null)
            {
                (shapeViewItem.ShapeEventItemData as ShapeClientEventItem).VotingOutcomeValue = VotingOutcomeValues.None;
            }

            // Only the first smart field is read; any later fields are ignored.
            if (modelClientEventConfiguration.slots.smartFields.Count == 0)
            {
                return;
            }

            // Nr of Slots saved as a VotingOutcomeField
            var tempVotingOutcomeField = modelClientEventConfiguration.slots.smartFields[0] as SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.VotingOutcomeField;
            // An "all outcomes" voting field maps to one slot and records AllOutcomes in the shape
            // view.
            if ((tempVotingOutcomeField != null) && (tempVotingOutcomeField.value == SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.VotingOutcomeValues.allOutcomes))
            {
                defaultActivity.Slots = 1;
                if (shapeViewItem != null)
                {
                    (shapeViewItem.ShapeEventItemData as ShapeClientEventItem).VotingOutcomeValue = VotingOutcomeValues.AllOutcomes;
                }
            }

            // Nr of Slots saved as fixed value.
            var tempTextField = modelClientEventConfiguration.slots.smartFields[0] as SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.TextField;
            // A text field overrides the voting value. For example, the text "3" gives Slots = 3
            // and Custom. Text that does not parse, such as "three", leaves Slots at 0 and the
            // shape value at None, because TryParse overwrites nrSlots and the assignment is
            // skipped.
            if (tempTextField != null)
            {
                int nrSlots = 1;
                if (Int32.TryParse(tempTextField.text, out nrSlots))
                {
                    defaultActivity.Slots = nrSlots;
                    if (shapeViewItem != null)
                    {
                        (shapeViewItem.ShapeEventItemData as ShapeClientEventItem).VotingOutcomeValue = VotingOutcomeValues.Custom;
                    }
                    return;
                }
            }
        }

        internal void SetShapeViewForVotingRule(ClientEventConfiguration modelClientEventConfiguration, sfw.Event authoringEvent)
        {
            if (modelClientEventConfiguration == null)
            {
                throw new ArgumentNullException(nameof(modelClientEventConfiguration));
            }

            if (authoringEvent == null)
            {
                throw new ArgumentNullException(nameof(authoringEvent));
            }

            var modelEvent = modelClientEventConfiguration.parent as ed.Event;
            if (modelEvent != null)
            {
                // A new ShapeClientEventItem replaces any event data already on the item, so this
                // runs before SetUserTaskSlotData adds the slot value.
                ShapeViewItem shapeViewItem = ShapesView.AddShapeViewItem("EventData", authoringEvent as SourceCode.Workflow.Design.Shapes.UserTaskEvent, modelEvent.internalId);
                ShapeClientEventItem shapeClientEventItem = new ShapeClientEventItem();

                // Update the shape view for this event data.
                switch (modelClientEventConfiguration.actionStatementRuleType)
                {
                    case RuleTemplateTypes.firstResponse:
                        shapeClientEventItem.ShapeVotingRuleItem.VotingRuleTemplateType = VotingRuleTemplateType.FirstResponse;
                        break;

                    case RuleTemplateTypes.ConsensusDecision:
                        shapeClientEventItem.ShapeVotingRuleItem.VotingRuleTemplateType = VotingRuleTemplateType.ConsensusDecision;
                        // For consensus, the selected outcome reference is stored under
                        // "votingRuleConsensusSelectedOutcomeReference" so the choice is kept with
                        // the shape data.
                        SourceCode.Workflow.Design.ShapeItemString shapeString = new SourceCode.Workflow.Design.ShapeItemString();
                        shapeString.UniqueIdentifier = "votingRuleConsensusSelectedOutcomeReference";
                        shapeString.Value = modelClientEventConfiguration.votingRuleConsensusSelectedOutcomeReference;
                        shapeClientEventItem.ShapeVotingRuleItem.QuickReferenceCollection.Add(shapeString);
                        break;

                    case RuleTemplateTypes.ParallelShare:
                        shapeClientEventItem.ShapeVotingRuleItem.VotingRuleTemplateType = VotingRuleTemplateType.ParallelShare;
                        break;
                }

                shapeViewItem.ShapeEventItemData = shapeClientEventItem;
            }
        }

        private string GetOutcomeTitle(string modelOutcome)
        {
            if (string.IsNullOrWhiteSpace(modelOutcome))
            {
                throw new ArgumentNullException(nameof(modelOutcome));
            }

            // The reference is resolved through the _controller field set by Deploy, while the
            // title lookup uses the base Controller.
            ed.Outcome outcome = _controller.ResolveReference<ed.Outcome>(modelOutcome);
            return OutcomeHandler.GetOutcomeTitle(Controller, outcome);
        }
        #endregion

        #region Outcomes

        internal void SetDecisionStepConditionalOutcomeActivityFinishRule(DefaultActivity defaultActivity, ed.Activity modelActivity)
        {
            if (defaultActivity == null)
            {
                throw new ArgumentNullException(nameof(defaultActivity));
            }
            

            if (modelActivity == null)
            {
                throw new ArgumentNullException(nameof(modelActivity));
            }

            int outcomeCount = 0;
            // Activities with a user task event are not decision steps, so they get no finish rule
            // here; their outcomes come from the succeeding rule built per client event.
            if (defaultActivity.HasUserTaskEvent(out outcomeCount))
            {                
                return;
            }

            if (modelActivity.configuration.outcomeRule != null)
            {
                var expressionRule = modelActivity.configuration.outcomeRule;
                var modelText = this.CreateAuthoringModel<ConditionalFieldPart>(expressionRule);
                // When the outcome rule cannot be converted, any finish rule is cleared and no
                // decision view data is written.
                if (modelText == null)
                {
                    defaultActivity.FinishRule = null;
                    return;
                }

                // The finish rule is a string-typed conditional outcome, and the decision view
                // data is recorded only once the rule exists.
                defaultActivity.FinishRule = Factory.CreateConditionalOutcomeActivityFinishRule(new K2Field(new K2FieldPart[] { modelText }), typeof(string), true);
                SetViewInformationForDecision(defaultActivity, modelActivity);
            }
        }

        internal void SetViewInformationForDecision(DefaultActivity defaultActivity, ed.Activity modelActivity)
        {
            if (defaultActivity == null)
            {
                throw new ArgumentNullException(nameof(defaultActivity));
            }

            if (modelActivity == null)
            {
                throw new ArgumentNullException(nameof(modelActivity));
            }

            if (ShapesView != null)
            {
                // The activity is registered under "Activity", and the two calls attach the
                // outcome reference and the rule option that LoadDecisionViewOutcomeReferenceData
                // and LoadDecisionViewRuleOption read back.
                ShapeViewItem shapesViewItem = ShapesView.AddShapeViewItem("Activity", defaultActivity, modelActivity.internalId);
                SetDecisionViewOutcomeReferenceData(shapesViewItem, modelActivity);
                SetDecisionViewRuleOption(shapesViewItem, modelActivity);
            }
        }

        internal void SetDecisionViewOutcomeReferenceData(ShapeViewItem shapesViewItem, ed.Activity modelActivity)
        {
            if (modelActivity == null)
            {
                throw new ArgumentNullException(nameof(modelActivity));
            }

            if (shapesViewItem == null)
            {
                throw new ArgumentNullException(nameof(shapesViewItem));
            }

            var outcomeReferenceItem = new SourceCode.Workflow.Design.ShapeItemString();
            // The key "outcomesEventReference" must match the one
            // LoadDecisionViewOutcomeReferenceData looks up, or the reference is lost on load.
            outcomeReferenceItem.UniqueIdentifier = "outcomesEventReference";
            outcomeReferenceItem.Value = modelActivity.configuration.outcomesEventReference;
            shapesViewItem.ShapeOutcomeReferenceData.QuickReferenceCollection.Add(outcomeReferenceItem);
        }

        internal void SetDecisionViewRuleOption(ShapeViewItem shapeViewItem, ed.Activity modelActivity)
        {
            if (modelActivity == null)
            {
                throw new ArgumentNullException(nameof(modelActivity));
            }

            if (shapeViewItem == null)
            {
                throw new ArgumentNullException(nameof(shapeViewItem));
            }

            var decisionViewItem = new ShapeDecisionActivityItem();
            // Decision option types other than Expression and Outcome leave the view item's
            // default option.
            switch (modelActivity.configuration.decisionOptionType)
            {
                case DecisionOptionType.Expression:
                    decisionViewItem.DecisionRuleOption = SourceCode.Workflow.Design.Shapes.View.DataItems.DecisionRuleOption.Expression;
                    break;
                case DecisionOptionType.Outcome:
                    decisionViewItem.DecisionRuleOption = SourceCode.Workflow.Design.Shapes.View.DataItems.DecisionRuleOption.Outcome;
                    break;
            }
            if (modelActivity.configuration.isDecisionOutcomeCheckBoxChecked)
            {
                decisionViewItem.IsDecisionOutcomeCheckBoxChecked = true;
            }
            else
            {
                decisionViewItem.IsDecisionOutcomeCheckBoxChecked = false;
            }
            // A new decision item replaces any activity item already on the shape view item.
            shapeViewItem.ShapeActivityItem = decisionViewItem;
        }

        /// <summary>
        /// Method to configure outcomes
        /// </summary>
        /// <param name="defaultActivity"></param>
        /// <param name="modelActivity"></param>
        internal void ConfigureOutcomeRules(DefaultActivity defaultActivity, ed.Activity modelActivity)
        {
            // The finish rule is set before the outcomes are added.
            // SetDecisionStepConditionalOutcomeActivityFinishRule returns early for user-task
            // activities, but GenerateOutcomes still runs.
            SetDecisionStepConditionalOutcomeActivityFinishRule(defaultActivity, modelActivity);
            GenerateOutcomes(defaultActivity, modelActivity);
        }

        /// <summary>
        /// Generate outcomes
        /// </summary>
        /// <param name="defaultActivity"></param>
        /// <param name="modelActivity"></param>
        internal void GenerateOutcomes(DefaultActivity defaultActivity, ed.Activity modelActivity)
        {

            // This appends to defaultActivity.Outcomes without clearing it, so each call adds
            // another copy of the model outcomes; Deploy's outcomesGenerated flag and branch
            // choice keep it to one call per activity.
            if ((modelActivity.configuration.outcomes != null) && (modelActivity.configuration.outcomes.Count() > 0))
            {
                foreach (var modelOutcome in modelActivity.configuration.outcomes)
                {
                    var authoringModel = this.CreateAuthoringModel<SourceCode.Workflow.Authoring.Outcome>(modelOutcome);
                    defaultActivity.Outcomes.Add(authoringModel);
                }
            }
        }

        #endregion

        /// <summary>
        /// Shape kinds that LoadActivityShapes can hand to a dedicated handler; None means the
        /// generic load path applies.
        /// </summary>
        public enum ActivityShapes
        {
            Split,
            Timer,
            Merge,
            End,
            None
        }

        /// <summary>
        /// Function to Get Shapes from ViewItem
        /// </summary>
        private ActivityShapes GetActivityShape(ShapeViewItem mappedViewItem, PersistableObject persistableObject)
        {
            // Handlers are tested in a fixed order, Split, Timer, Merge, End, and the first one
            // that claims the view item and object decides the shape.
            if (SplitActivityHandler.HandlesType(mappedViewItem, persistableObject))
            {
                return ActivityShapes.Split;
            }
            else if (TimerActivityHandler.HandlesType(mappedViewItem, persistableObject))
            {
                return ActivityShapes.Timer;
            }
            else if (MergeActivityHandler.HandlesType(mappedViewItem, persistableObject))
            {
                return ActivityShapes.Merge;
            }
            else if (EndActivityHandler.HandlesType(mappedViewItem, persistableObject))
            {
                return ActivityShapes.End;
            }
            else
            {
                return ActivityShapes.None;
            }
        }

        /// <summary>
        /// Function to check for Shapes and Load them accordingly
        /// </summary>
        private ed.Activity LoadActivityShapes(PersistableObject persistableObject, ShapeViewItem mappedViewItem)
        {
            var shapeType = GetActivityShape(mappedViewItem, persistableObject);
            switch (shapeType)
            {
                // A split result is returned as it stands, even if null, in which case Load keeps
                // the generic model.
                case ActivityShapes.Split:
                    {
                        SplitActivityHandler activityHandler = new SplitActivityHandler(Controller, ShapesView, null);
                        return activityHandler.Load<ed.Activity>(persistableObject);
                    }
                case ActivityShapes.Timer:
                    {
                        TimerActivityHandler activityHandler = new TimerActivityHandler(Controller, ShapesView, null);
                        ed.Activity modelActivity = activityHandler.Load<ed.Activity>(persistableObject);
                        // A timer result is used only when it carries a deadline configuration.
                        // Merge and end results need only a configuration, and anything else falls
                        // through to null.
                        if (modelActivity != null && modelActivity.configuration != null && modelActivity.configuration.deadline != null)
                        {
                            return modelActivity;
                        }
                    }
                    break;
                case ActivityShapes.Merge:
                    {
                        MergeActivityHandler activityHandler = new MergeActivityHandler(Controller, ShapesView, null);
                        ed.Activity modelActivity = activityHandler.Load<ed.Activity>(persistableObject);
                        if (modelActivity != null && modelActivity.configuration != null)
                        {
                            return modelActivity;
                        }
                    }
                    break;
                case ActivityShapes.End:
                    {
                        EndActivityHandler activityHandler = new EndActivityHandler(Controller, ShapesView, null);
                        ed.Activity modelActivity = activityHandler.Load<ed.Activity>(persistableObject);
                        if (modelActivity != null && modelActivity.configuration != null)
                        {
                            return modelActivity;
                        }
                    }
                    break;
            }
            return null;
        }

        protected override object Load(PersistableObject persistableObject)
        {
            if (persistableObject is Workflow.Authoring.Activity)
            {
                var modelActivity = Controller.CreateModel<ed.Activity>();
                // isStartActivity is set only on the generic model; a model returned by a shape
                // handler replaces it as it stands.
                if (persistableObject is Workflow.Authoring.StartActivity)
                {
                    modelActivity.isStartActivity = true;
                }

                var authoringModel = persistableObject as sfw.Activity;
                if (authoringModel != null)
                {
                    var viewItem = GetMappedViewItem<ShapeViewItem>();
                    // The mapped view item, together with the authoring object, decides whether a
                    // shape-specific handler builds the model.
                    var newModelActivity = LoadActivityShapes(persistableObject, viewItem);

                    if (newModelActivity != null)
                    {
                        modelActivity = newModelActivity;
                    }

                    // Decision settings, priority and data fields are applied to whichever model
                    // was chosen, so shape-specific models also receive them.
                    LoadDecisionActivity(authoringModel, modelActivity);
                    LoadActivityPriority(authoringModel, modelActivity);                    
                    LoadDataFields(authoringModel.DataFields, modelActivity);
                }
                

                if (modelActivity != null) 
                {
                    return modelActivity;
                }
            }
            return null;
        }

        internal void LoadDataFields(sfw.DataFieldCollection dataFieldCollection, ed.Activity modelActivity)
        {
            if (dataFieldCollection == null)
            {
                throw new ArgumentNullException(nameof(dataFieldCollection));
            }

            if (modelActivity == null)
            {
                throw new ArgumentNullException(nameof(modelActivity));
            }

            foreach (sfw.DataField item in dataFieldCollection)
            {
                var modelDataField = CreateModelObject<ed.DataField>(item, ShapesView, ProcessView);
                // Data fields that cannot be converted come back null and are skipped; the rest
                // are appended to the model's existing list.
                if (modelDataField != null)
                {
                    modelActivity.configuration.datafields.Add(modelDataField);
                }
            }
        }

        #region Decision Activity.
        /// <summary>
        /// An activity counts as a decision only when it has no user task event and does carry a
        /// finish rule, which mirrors the conditions under which Deploy writes one.
        /// </summary>
        internal bool IsDecisionCandidate(sfw.Activity activity)
        {            
            int outcomeCount = 0;
            if (activity.HasUserTaskEvent(out outcomeCount))
            {
                return false;
            }
            
            // Checks if the activity has a finish rule.
            if (activity.FinishRule == null)
            {
                return false;
            }

            return true;
        }

        internal void LoadDecisionActivity(sfw.Activity activity, ed.Activity modelActivity)
        {
            if (activity == null)
            {
                throw new ArgumentNullException(nameof(activity));
            }

            if (modelActivity == null)
            {
                throw new ArgumentNullException(nameof(modelActivity));
            }

            // Non-decision activities keep their model configuration untouched by this step.
            if (IsDecisionCandidate(activity))
            {
                LoadDecisionActivityOutcomeFinishRule(activity, modelActivity);
                LoadDecisionViewOutcomeReferenceData(modelActivity);
                LoadDecisionViewRuleOption(modelActivity);
            }
        }

        internal void LoadDecisionViewOutcomeReferenceData(SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity modelActivity)
        {
            if (modelActivity == null)
            {
                throw new ArgumentNullException(nameof(modelActivity));
            }

            var viewItem = this.GetMappedViewItem<SourceCode.Workflow.Design.ShapeViewItem>();
            if (viewItem != null)
            {
                SourceCode.Workflow.Design.ShapeItemString outcomeReference;
                // A missing "outcomesEventReference" entry leaves the model's existing reference
                // unchanged.
                if (viewItem.ShapeOutcomeReferenceData.QuickReferenceCollection.TryGetValue("outcomesEventReference", out outcomeReference))
                {
                    modelActivity.configuration.outcomesEventReference = outcomeReference.Value;
                }
            }
        }

        internal void LoadDecisionViewRuleOption(ed.Activity modelActivity)
        {
            if (modelActivity == null)
            {
                throw new ArgumentNullException(nameof(modelActivity));
            }

            var viewItem = this.GetMappedViewItem<SourceCode.Workflow.Design.ShapeViewItem>();
            if (viewItem != null)
            {
                var decisionShape = viewItem.ShapeActivityItem as SourceCode.Workflow.Design.Shapes.View.DataItems.ShapeDecisionActivityItem;
                if (decisionShape != null)
                {
                    // Both branches store the checkbox value, so the model always mirrors the
                    // shape item's flag.
                    if (decisionShape.IsDecisionOutcomeCheckBoxChecked)
                    {
                        modelActivity.configuration.isDecisionOutcomeCheckBoxChecked = decisionShape.IsDecisionOutcomeCheckBoxChecked;
                    }
                    else
                    {
                        modelActivity.configuration.isDecisionOutcomeCheckBoxChecked = false;
                    }

                    // Options other than Expression and Outcome leave decisionOptionType as it
                    // was.
                    switch (decisionShape.DecisionRuleOption)
                    {
                        case SourceCode.Workflow.Design.Shapes.View.DataItems.DecisionRuleOption.Expression:
                            modelActivity.configuration.decisionOptionType = DecisionOptionType.Expression;
                            break;
                        case SourceCode.Workflow.Design.Shapes.View.DataItems.DecisionRuleOption.Outcome:
                            modelActivity.configuration.decisionOptionType = DecisionOptionType.Outcome;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        internal void LoadDecisionActivityOutcomeFinishRule(sfw.Activity activity, ed.Activity modelActivity)
        {
            if (activity.FinishRule != null)
            {
                // The finish rule is converted back into the model's outcome rule, the reverse of
                // the conversion in SetDecisionStepConditionalOutcomeActivityFinishRule.
                modelActivity.configuration.outcomeRule = this.CreateModelObject<ConfiguredRule>(activity.FinishRule, ShapesView, ProcessView);
            }
        }
        #endregion
    }
}
