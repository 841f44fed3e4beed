/*
 * Collects actions from a form's states by walking each state's events, the handlers of user
 * events, and each handler's actions, and then descending into handlers nested under those
 * actions. One private overload per level passes a shared ref flag down the walk, and every loop
 * stops once the per-action callback returns true. The internal wrappers start that flag as false.
 * The FindSub* methods pair the walk with a filter that keeps Open and/or Popup actions and, by
 * default, drops reference actions whose owning event names a sub form. GetParentEvent climbs
 * through nested handlers to find that owning event.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Forms.Authoring.Eventing
{
    public static class SubFormExtensions
    {
        /// <summary>
        /// Top of the private walk. Each level returns a new list built from its children, and
        /// checks the shared flag after each child so a stop requested deep inside ends this loop
        /// as well.
        /// </summary>
        private static List<Action> FindUserActions(
            this StateCollection states,
            Func<Action, bool> runPerActionFound,
            Func<Action, bool> condition,
            ref bool shouldBreak)
        {
            var result = new List<Action>();

            foreach (State state in states)
            {
                result.AddRange(FindUserActions(state, runPerActionFound, condition, ref shouldBreak));

                if (shouldBreak)
                {
                    break;
                }
            }

            return result;
        }

        private static List<Action> FindUserActions(
            this State state,
            Func<Action, bool> runPerActionFound,
            Func<Action, bool> condition,
            ref bool shouldBreak)
        {
            var result = new List<Action>();

            result.AddRange(FindUserActions(state.Events, runPerActionFound, condition, ref shouldBreak));

            return result;
        }

        private static List<Action> FindUserActions(
            this EventCollection events,
            Func<Action, bool> runPerActionFound,
            Func<Action, bool> condition,
            ref bool shouldBreak)
        {
            var result = new List<Action>();

            foreach (Event ev in events)
            {
                // Only user events are searched. Actions under events of any other type never
                // reach the filter or the callback, even if they would match.
                if (ev.EventType == EventType.User)
                {
                    result.AddRange(FindUserActions(ev.Handlers, runPerActionFound, condition, ref shouldBreak));
                }

                if (shouldBreak)
                {
                    break;
                }
            }

            return result;
        }

        private static List<Action> FindUserActions(
            this HandlerCollection handlers,
            Func<Action, bool> runPerActionFound,
            Func<Action, bool> condition,
            ref bool shouldBreak)
        {
            var result = new List<Action>();

            foreach (Handler handler in handlers)
            {
                result.AddRange(FindUserActions(handler.Actions, runPerActionFound, condition, ref shouldBreak));

                if (shouldBreak)
                {
                    break;
                }
            }

            return result;
        }


        private static List<Action> FindUserActions(
            this ActionCollection actionCollection,
            Func<Action, bool> runPerActionFound,
            Func<Action, bool> condition,
            ref bool shouldBreak)
        {
            var result = new List<Action>();

            foreach (Action action in actionCollection)
            {
                result.AddRange(FindUserActions(action, runPerActionFound, condition, ref shouldBreak));

                if (shouldBreak)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Leaf of the walk. The action is tested against the filter, and then the handlers nested
        /// under it are searched with the same filter, callback and flag.
        /// </summary>
        private static List<Action> FindUserActions(
            this Action action,
            Func<Action, bool> runPerActionFound,
            Func<Action, bool> condition,
            ref bool shouldBreak)
        {
            var result = new List<Action>();

            // A null filter matches every action.
            if (condition?.Invoke(action) ?? true)
            {
                if (runPerActionFound != null)
                {
                    // The callback's result overwrites the flag. The matched action is still added
                    // below, so the stopping action is the last one in the result.
                    shouldBreak = runPerActionFound(action);
                }
                result.Add(action);
            }

            // Nested handlers are searched after their parent action is added, so a parent always
            // comes before its children in the list. This descent is skipped once a stop has been
            // requested.
            if (!shouldBreak && action.Handlers != null)
            {
                result.AddRange(FindUserActions(action.Handlers, runPerActionFound, condition, ref shouldBreak));
            }

            return result;
        }

        /// <summary>
        /// The caller's filter runs first. Because &amp;&amp; short-circuits, GetParentEvent is
        /// called only for reference actions, which pass only when their owning event has an empty
        /// SubFormGuid. Example: a reference Open action under an event whose SubFormGuid is set
        /// fails the filter, while the same action with IsReference false passes.
        /// </summary>
        private static Func<Action, Func<Action, bool>, bool> SubItemsCondition = (action, condition) =>
            (condition?.Invoke(action) ?? true) &&
            (!action.IsReference || action.GetParentEvent().SubFormGuid == Guid.Empty) &&
            (action.ActionType == ActionType.Open || action.ActionType == ActionType.Popup);

        private static Func<Action, Func<Action, bool>, bool> SubFormsCondition = (action, condition) =>
            (condition?.Invoke(action) ?? true) &&
            (!action.IsReference || action.GetParentEvent().SubFormGuid == Guid.Empty) &&
            action.ActionType == ActionType.Open;

        private static Func<Action, Func<Action, bool>, bool> SubViewCondition = (action, condition) =>
             (condition?.Invoke(action) ?? true) &&
             (!action.IsReference || action.GetParentEvent().SubFormGuid == Guid.Empty) &&
             action.ActionType == ActionType.Popup;

        /// <summary>
        /// Same type test as SubItemsCondition but without the reference check, so reference
        /// actions pass whatever their owning event holds.
        /// </summary>
        private static Func<Action, Func<Action, bool>, bool> AllSubItemsCondition = (action, condition) =>
            (condition?.Invoke(action) ?? true) &&
            (action.ActionType == ActionType.Open || action.ActionType == ActionType.Popup);

        private static Func<Action, Func<Action, bool>, bool> AllSubFormsCondition = (action, condition) =>
            (condition?.Invoke(action) ?? true) &&
            action.ActionType == ActionType.Open;

        private static Func<Action, Func<Action, bool>, bool> AllSubViewCondition = (action, condition) =>
             (condition?.Invoke(action) ?? true) &&
             action.ActionType == ActionType.Popup;

        /// <summary>
        /// Each call starts with a fresh flag. A stop requested during one call does not affect
        /// later calls, and the returned list holds only the actions matched before the stop.
        /// </summary>
        internal static List<Action> FindUserActions(
            this StateCollection states,
            Func<Action, bool> runPerActionFound,
            Func<Action, bool> condition)
        {
            bool shouldBreak = false;

            return FindUserActions(states, runPerActionFound, condition, ref shouldBreak);
        }

        internal static List<Action> FindUserActions(
            this State state,
            Func<Action, bool> runPerActionFound,
            Func<Action, bool> condition)
        {
            bool shouldBreak = false;

            return FindUserActions(state, runPerActionFound, condition, ref shouldBreak);
        }

        internal static List<Action> FindUserActions(
            this EventCollection events,
            Func<Action, bool> runPerActionFound,
            Func<Action, bool> condition)
        {
            bool shouldBreak = false;

            return FindUserActions(events, runPerActionFound, condition, ref shouldBreak);
        }

        internal static List<Action> FindSubActions(
            this StateCollection states,
            Func<Action, bool> runPerActionFound = null,
            Func<Action, bool> condition = null,
            bool includeReferences = false)
        {
            // With includeReferences set, reference actions are kept even when their owning event
            // belongs to a sub form.
            if(includeReferences)
            {
                return FindUserActions(states, runPerActionFound, action => AllSubItemsCondition(action, condition));
            }

            return FindUserActions(states, runPerActionFound, action => SubItemsCondition(action, condition));
        }

        internal static List<Action> FindSubActions(
            this State state,
            Func<Action, bool> runPerActionFound = null,
            Func<Action, bool> condition = null,
            bool includeReferences = false)
        {
            if(includeReferences)
            {
                return FindUserActions(state, runPerActionFound, action => AllSubItemsCondition(action, condition));
            }

            return FindUserActions(state, runPerActionFound, action => SubItemsCondition(action, condition));
        }

        /// <summary>
        /// This overload has no includeReferences option, so reference actions whose owning event
        /// names a sub form are always filtered out.
        /// </summary>
        internal static List<Action> FindSubActions(
            this EventCollection events,
            Func<Action, bool> runPerActionFound = null,
            Func<Action, bool> condition = null)
        {
            return FindUserActions(events, runPerActionFound, action => SubItemsCondition(action, condition));
        }

        /// <summary>
        /// Keeps only Open actions. Reference actions are subject to the same sub form rule as in
        /// FindSubActions.
        /// </summary>
        internal static List<Action> FindSubFormActions(
            this StateCollection states,
            Func<Action, bool> runPerActionFound = null,
            Func<Action, bool> condition = null)
        {
            return FindUserActions(states, runPerActionFound, action => SubFormsCondition(action, condition));
        }

        internal static List<Action> FindSubFormActions(
            this State state,
            Func<Action, bool> runPerActionFound = null,
            Func<Action, bool> condition = null)
        {
            return FindUserActions(state, runPerActionFound, action => SubFormsCondition(action, condition));
        }

        /// <summary>
        /// Keeps only Popup actions, applying the same reference rule.
        /// </summary>
        internal static List<Action> FindSubViewActions(
            this StateCollection states,
            Func<Action, bool> runPerActionFound = null,
            Func<Action, bool> condition = null)
        {
            return FindUserActions(states, runPerActionFound, action => SubViewCondition(action, condition));
        }

        internal static List<Action> FindSubViewActions(
            this State state,
            Func<Action, bool> runPerActionFound = null,
            Func<Action, bool> condition = null)
        {
            return FindUserActions(state, runPerActionFound, action => SubViewCondition(action, condition));
        }

        /// <summary>
        /// Climbs upward while the current handler belongs to an action rather than an event.
        /// Example: action C sits in a handler owned by action B, whose handler belongs to event E.
        /// The first check finds no event, so the loop moves to B, whose handler's Event is E, and
        /// E is returned.
        /// </summary>
        internal static Event GetParentEvent(this Action action)
        {
            while (action.Handler.Event == null)
            {
                 action = action.Handler.Action;
            }

            return action.Handler.Event;
        }
    }
}
