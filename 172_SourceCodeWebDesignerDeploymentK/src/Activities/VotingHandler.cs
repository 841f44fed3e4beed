/*
 * Builds the nested conditional rule fields that choose a voting activity's outcomes from the
 * actions users take. MapActionOutcomes groups outcome titles under the title of the action each
 * outcome links to. The two entry points turn that map into a queue and pass it to recursive
 * builders. Each builder level dequeues one action and yields an if/then/else part whose else
 * holds the next level. First-response chains use the _Any template per action, while consensus
 * chains sit under a root all-responded check, use the _Equal template and end in a
 * caller-supplied fallback outcome.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Shapes;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client;
using SourceCode.WebDesigner.Deployment.K2Process.Activities.Outcomes;

using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.WebDesigner.Deployment.K2Process.Rules;

#endregion

namespace SourceCode.WebDesigner.Deployment.K2Process.Activities
{
    /// <summary>
    /// All members are internal and static, and the class keeps no state, so calls share nothing
    /// but the queue passed between them.
    /// </summary>
    public class VotingHandler
    {
        internal static ConditionalFieldPart BuildFirstResponsePart(ComponentController controller, IEnumerable<ClientEventConfigurationAction> actions, IEnumerable<Framework.ObjectModel.Workflow.Process.K2Process.Outcome> outcomes)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }
            // An empty sequence is rejected with the same ArgumentNullException as null, because
            // an empty action list cannot produce a rule.
            if (actions == null || actions.Count() == 0)
            {
                throw new ArgumentNullException("actions");
            }
            if (outcomes == null || outcomes.Count() == 0)
            {
                throw new ArgumentNullException("outcomes");
            }

            var dictionaryMap = MapActionOutcomes(controller, actions, outcomes);

            // The queue takes the dictionary's enumeration order, which becomes the order in which
            // actions are tested in the resulting chain.
            var queue = new Queue<KeyValuePair<String, List<String>>>(dictionaryMap);

            // If no outcome links to an action, the map is empty and BuildFirstResponseRule throws
            // on the empty queue.
            return BuildFirstResponseRule(queue);
        }

        /// <summary>
        /// Consumes the queue it is given, one entry per recursion level, so the caller's queue is
        /// empty afterwards. With Approve mapped to [A1] and Decline to [D1, D2], the result is: if
        /// Approve then [A1] else (if Decline then [D1, D2] else nothing).
        /// </summary>
        internal static ConditionalFieldPart BuildFirstResponseRule(Queue<KeyValuePair<String, List<String>>> actionQueue)
        {
            if (actionQueue == null || actionQueue.Count == 0)
            {
                throw new ArgumentNullException("actionQueue");
            }

            var dequeuedAction = actionQueue.Dequeue();

            // The key becomes the comparison's target outcome, so a nameless action cannot be
            // tested.
            if (String.IsNullOrEmpty(dequeuedAction.Key))
            {
                throw new InvalidOperationException("Unable to build First Response rule, Action found with no name");
            }

            var ifExpression = CreateComparisonListExpression(Framework.ObjectModel.Workflow.Process.K2Process.Events.Client.RuleTemplateTypes.ActionStatementEvaluateOutcome_Any, dequeuedAction.Key);

            var thenField = new K2Field { IsList = true };

            // The then branch is a list field holding every outcome title mapped to this action,
            // in the order they were mapped.
            dequeuedAction.Value.ForEach(x => thenField.Parts.Add(new ValueTypePart(x)));

            K2Field elseField = null;

            // Only the last action leaves the else branch null, so no outcome is produced when
            // none of the actions match.
            if (actionQueue.Count > 0)
            {
                elseField = new K2Field(BuildFirstResponseRule(actionQueue));
            }

            return Factory.CreateConditionalFieldPart(ifExpression, thenField, elseField);

        }

        internal static ConditionalFieldPart BuildConsensusPart(ComponentController controller, IEnumerable<ClientEventConfigurationAction> actions, IEnumerable<Framework.ObjectModel.Workflow.Process.K2Process.Outcome> outcomes, String userSelectedOutcome)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }
            if (actions == null || actions.Count() == 0)
            {
                throw new ArgumentNullException("actions");
            }
            if (outcomes == null || outcomes.Count() == 0)
            {
                throw new ArgumentNullException("outcomes");
            }
            // Unlike the first-response path, consensus needs a fallback outcome title, which ends
            // the inner chain.
            if (String.IsNullOrWhiteSpace(userSelectedOutcome))
            {
                throw new ArgumentNullException("userSelectedOutcome");
            }

            var dictionaryMap = MapActionOutcomes(controller, actions, outcomes);

            var queue = new Queue<KeyValuePair<String, List<String>>>(dictionaryMap);

            return BuildConsensusRule(controller, queue, userSelectedOutcome);

        }

        internal static ConditionalFieldPart BuildConsensusRule(ComponentController controller, Queue<KeyValuePair<String, List<String>>> actionQueue, String userSelectedOutcome)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }

            if (actionQueue == null || actionQueue.Count == 0)
            {
                throw new ArgumentNullException("actionQueue");
            }
            if (String.IsNullOrWhiteSpace(userSelectedOutcome))
            {
                throw new ArgumentNullException("userSelectedOutcome");
            }

            // The root condition comes from ActionStatementHandler's dedicated consensus
            // expression rather than from a per-action comparison.
            var ifExpression = VotingHandler.CreateAllRespondedField();


            // The whole per-action chain sits under the root then branch, so it is evaluated only
            // when the root condition holds.
            var rootThen = new K2Field(BuildConsensusInnerRule(actionQueue, userSelectedOutcome)) { IsList = true };


            // When the root condition fails, the result is this empty list, giving no outcome yet.
            var rootElse = new K2Field { IsList = true };

            return Factory.CreateConditionalFieldPart(ifExpression, rootThen, rootElse);
        }

        internal static ConditionalFieldPart BuildConsensusInnerRule(Queue<KeyValuePair<String, List<String>>> actionQueue, String userSelectedOutcome)
        {


            // There is no empty-key check here; an empty key instead makes
            // CreateComparisonListExpression throw ArgumentNullException.
            if (actionQueue == null || actionQueue.Count == 0)
            {
                throw new ArgumentNullException("actionQueue");
            }
            if (String.IsNullOrWhiteSpace(userSelectedOutcome))
            {
                throw new ArgumentNullException("userSelectedOutcome");
            }


            var dequeuedAction = actionQueue.Dequeue();

            var ifExpression = CreateComparisonListExpression(RuleTemplateTypes.ActionStatementEvaluateOutcome_Equal, dequeuedAction.Key);

            var thenField = new K2Field { IsList = true };

            dequeuedAction.Value.ForEach(x => thenField.Parts.Add(new ValueTypePart(x)));


            K2Field elseField = null;

            // With actions Approve and Decline and fallback Rework, the chain is: if Approve then
            // its outcomes, else if Decline then its outcomes, else Rework.
            if (actionQueue.Count > 0)
            {
                elseField = new K2Field(BuildConsensusInnerRule(actionQueue, userSelectedOutcome));
            }
            else
            {
                // The fallback replaces the null else that the first-response chain leaves at its
                // last level.
                elseField = new K2Field(new ValueTypePart(userSelectedOutcome));
            }

            return Factory.CreateConditionalFieldPart(ifExpression, thenField, elseField);
        }

        internal static K2Field CreateComparisonListExpression(Framework.ObjectModel.Workflow.Process.K2Process.Events.Client.RuleTemplateTypes templateType, String actionTitle)
        {
            if (String.IsNullOrEmpty(actionTitle))
            {
                throw new ArgumentNullException("actionTitle");
            }

            var rgo = new Rules.ActionStatementGetOptions();

            rgo.TargetOutcome = actionTitle;
            rgo.ModelRuleTemplateTypes = templateType;

            // The handler may return several expressions, but only the first is used.
            var exp = new Rules.ActionStatementHandler().GetActionStatementExpression(rgo);

            // If the handler returns none, FirstOrDefault gives null and the wrapper throws
            // ArgumentNullException.
            return VotingHandler.CreateSimpleRuleFromComparisonListExpression(exp.FirstOrDefault());
        }


        internal static K2Field CreateAllRespondedField()
        {

            // Wraps the handler's root consensus expression the same way as the per-action
            // comparisons.
            return VotingHandler.CreateSimpleRuleFromComparisonListExpression(new Rules.ActionStatementHandler().GetActionStatementExpressionForRootConsensusIfK2Field());
        }


        internal static K2Field CreateSimpleRuleFromComparisonListExpression(ComparisonListExpression comparisonListExpression)
        {
            if (comparisonListExpression == null)
            {
                throw new ArgumentNullException("comparisonListExpression");
            }

            var simpleRule = new SimpleRule();
            // Each simple rule holds exactly one expression pair built from the given comparison.
            simpleRule.Expressions.Add(new ExpressionLevelPair(comparisonListExpression));

            return new K2Field(new SimpleRuleFieldPart(simpleRule));
        }

        internal static Dictionary<String, List<String>> MapActionOutcomes(ComponentController controller, IEnumerable<ClientEventConfigurationAction> actions, IEnumerable<Framework.ObjectModel.Workflow.Process.K2Process.Outcome> outcomes)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }
            if (actions == null || actions.Count() == 0)
            {
                throw new ArgumentNullException("actions");
            }
            if (outcomes == null || outcomes.Count() == 0)
            {
                throw new ArgumentNullException("outcomes");
            }
            var map = new Dictionary<String, List<String>>();

            foreach (var outcome in outcomes)
            {
                // Outcomes with no linked action reference are skipped, so they never appear in
                // any rule.
                if (!String.IsNullOrEmpty(outcome.linkedActionReference))
                {
                    var action = controller.ResolveReference<Framework.ObjectModel.Workflow.Process.K2Process.Events.Client.ClientEventConfigurationAction>(outcome.linkedActionReference);

                    // Several outcomes linked to the same action share one list; titles are
                    // appended in outcome order and duplicates are kept.
                    if (!map.ContainsKey(action.actionTitle))
                    {
                        map[action.actionTitle] = new List<String>();
                    }

                    // The stored value is the title from OutcomeHandler rather than a raw field of
                    // the outcome.
                    var title = OutcomeHandler.GetOutcomeTitle(controller, outcome);
                    map[action.actionTitle].Add(title);
                }

            }

            return map;
        }
    }
}
