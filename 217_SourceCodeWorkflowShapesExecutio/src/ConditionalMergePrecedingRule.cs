/*
 * Sets the preceding rule of a merge activity that follows a split. Run resolves the split
 * activity's name, and GetPreviousInstance walks back from the current instance to that split's
 * instance and the line leaving it. SetOutcomes then copies onto the current instance the outcomes
 * of completed branches that reached the same activity, plus that line's outcome. The rule passes
 * only when MergeRule resolves true. In that case, if ExpireActivePaths is set, branches from the
 * split that are still open are expired.
 */
using System;
using System.Collections.Generic;
using SourceCode.KO;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Core
{
    public class ConditionalMergePrecedingRule : IExtenderExecution<PrecedingRuleContext>
    {
        public void Run(PrecedingRuleContext context, IResolverContext resolver)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (resolver == null)
            {
                throw new ArgumentNullException("resolver");
            }

            var splitActName = resolver.ResolveValue<string>("SplitActivityName");
            var prevInstance = GetPreviousInstance(splitActName, context.ActivityInstance);
            if (prevInstance != null)
            {
                // Outcomes are copied whenever the split instance is found, whether or not
                // MergeRule is on.
                SetOutcomes(prevInstance.Item1, prevInstance.Item2, context.ActivityInstance, context.ProcessInstance);
            }

            if (!resolver.ResolveValue<bool>("MergeRule"))
            {
                context.PrecedingRule = false;
            }
            else
            {
                context.PrecedingRule = true;
                var expireActPaths = resolver.ResolveValue<bool>("ExpireActivePaths");
                // Expiring needs the split instance; if the walk back found none, nothing is
                // expired.
                if (prevInstance != null & expireActPaths)
                {
                    ExpireActivePaths(prevInstance.Item1, context.ActivityInstance);
                }
            }
        }

        /// <summary>
        /// Walks forward from a start instance along lines whose result is Pass. Completed or
        /// errored instances are walked through recursively. Any other instance reached is yielded
        /// to be expired, unless it is the current one.
        /// </summary>
        private IEnumerable<ActivityInstance> GetActInstsToExpire(ActivityInstance startActInst, ActivityInstance currentActInst)
        {
            foreach (LineInstance li in startActInst.ProcessInstance.LineInstances)
            {
                if (li.StartActivityInstance == startActInst && li.Result == LineRuleResult.Pass)
                {
                    var nextActInst = li.FinishActivityInstance;
                    if (nextActInst.Status == ActInstStatus.Completed || nextActInst.Status == ActInstStatus.Error)
                    {
                        foreach (var actInst in GetActInstsToExpire(nextActInst, currentActInst))
                        {
                            yield return actInst;
                        }
                    }
                    else if (nextActInst != currentActInst)
                    {
                        yield return nextActInst;
                    }
                }
            }
        }

        /// <summary>
        /// Walks back one predecessor at a time: the FinishLineInstance of each popped instance
        /// gives the line whose StartActivityInstance is pushed next, so the stack never holds more
        /// than one entry. Returns the first instance whose activity name matches actName (ignoring
        /// case), paired with the line that led out of it toward fromActInst. If fromActInst itself
        /// matches, that line is null. Returns null if the chain ends before a match.
        /// </summary>
        private Tuple<ActivityInstance, LineInstance> GetPreviousInstance(string actName, ActivityInstance fromActInst)
        {
            var visitedActivity = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var vistit = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var stackOfInstantces = new Stack<ActivityInstance>();
            LineInstance fromLineInstance = null;
            stackOfInstantces.Push(fromActInst);
            while (stackOfInstantces.Count > 0)
            {
                var act = stackOfInstantces.Pop();
                if (act == null) continue;
                if (act.Activity.Name.Equals(actName, StringComparison.OrdinalIgnoreCase))
                {
                    return new Tuple<ActivityInstance, LineInstance>(act, fromLineInstance);
                }

                fromLineInstance = act.FinishLineInstance;
                if (fromLineInstance != null 
                    && fromLineInstance.StartActivityInstance != null && fromLineInstance.Line != null && fromLineInstance.StartActivityInstance.Activity != null)
                {
                    // A predecessor is pushed only when its activity name plus instance ID and its
                    // line name plus line instance ID are both new, so a loop in the path ends the
                    // walk instead of repeating.
                    if (visitedActivity.Add(fromLineInstance.StartActivityInstance.Activity.Name + fromLineInstance.StartActivityInstance.ID)
                        && vistit.Add(fromLineInstance.Line.Name + fromLineInstance.ID))
                    {
                        stackOfInstantces.Push(fromLineInstance.StartActivityInstance);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Each outcome of each branch instance that reached the current activity is set to true on
        /// the current instance.
        /// </summary>
        private void SetOutcomes(ActivityInstance splitActInst, LineInstance startLineInst, ActivityInstance current, ProcessInstance pi)
        {
            var actInstsToMerge = GetActInstsToMerge(splitActInst, current);
            foreach (var actInst in actInstsToMerge)
            {
                foreach (var outcome in actInst.Outcomes)
                {
                    current.SetOutcomeResult(outcome.Name, true);
                }
            }

            // The line leaving the split has its own outcome set too. It is null only when the
            // current instance is itself the split.
            if (startLineInst != null)
            {
                current.SetOutcomeResult(startLineInst.Line.Outcome.Name, true);
            }
        }

        private void ExpireActivePaths(ActivityInstance splitActInst, ActivityInstance currentActInst)
        {
            var actInstsToExpire = GetActInstsToExpire(splitActInst, currentActInst);
            foreach (var actInst in actInstsToExpire)
            {
                actInst.Expire(false);
            }
        }

        /// <summary>
        /// From the split, follows lines whose result is Pass through completed or errored
        /// instances. Yields each such instance whose activity is the current activity. Branches
        /// still open are not followed.
        /// </summary>
        private IEnumerable<ActivityInstance> GetActInstsToMerge(ActivityInstance splitActInst, ActivityInstance currentActInst)
        {
            foreach (LineInstance li in splitActInst.ProcessInstance.LineInstances)
            {
                if (li.StartActivityInstance == splitActInst && li.Result == LineRuleResult.Pass)
                {
                    var nextActInst = li.FinishActivityInstance;
                    if (nextActInst.Status == ActInstStatus.Completed || nextActInst.Status == ActInstStatus.Error)
                    {
                        if (nextActInst.Activity == currentActInst.Activity)
                        {
                            yield return nextActInst;
                        }
                        else
                        {
                            foreach (var actInst in GetActInstsToMerge(nextActInst, currentActInst))
                            {
                                yield return actInst;
                            }
                        }
                    }
                }
            }
        }
    }
}
