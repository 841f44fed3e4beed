/*
 * Merges inherited rule definitions (events, handlers, conditions, actions, mappings and
 * expressions) from a source state tree into a target state tree. Each source item becomes a
 * reference copy whose instance and sub-form GUIDs are rebased onto the context being merged into.
 * The static Merge overloads pick the source root state and fan out to MergeState. MergeEvents
 * then pairs events by a (definition, instance, sub-form) key, updates matches through MergeEvent
 * and the per-level Merge methods, creates missing ones through the Create reference family, and
 * prunes references the source no longer has. MergeSort rebuilds ordered child lists so locally
 * added items stay next to their original predecessors. ApplyGlobalRules walks a form or view,
 * pulls in embedded views, sub-forms and sub-views through the info provider, merges their rules
 * into each state and drops events whose context is gone; an instance keeps its visited contexts
 * and sub-form/sub-view GUIDs across these calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using SourceCode.Forms.Management;
using SourceCode.HostClientAPI;

namespace SourceCode.Forms.Runtime.Eventing
{
    /// <summary>
    /// The GUID sets held by an instance are filled during ApplyGlobalRules and are never cleared,
    /// so they persist for the instance's lifetime. If the same instance is used for a second
    /// container, any form or view context it already visited returns immediately. The static Merge
    /// overloads avoid this by each creating their own instance.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class Helper : IDisposable
    {
        #region Fields

        /// <summary>
        /// A value starting with this prefix is treated as serialized source-mapping XML: it is
        /// parsed, its GUIDs are rebased and it is written back. Any other value is copied
        /// unchanged. CopyProperties matches the prefix ignoring case, while CreateMappingReference
        /// and CopyConditionProperties use the default StartsWith comparison.
        /// </summary>
        internal const string SOURCE_PROPERTY_START_TAG = "<Source ";

        /// <summary>
        /// In condition properties, only the property with this name is parsed and rebased when its
        /// value carries the source prefix; every other condition property is copied as it stands.
        /// </summary>
        private const string SERIAL_NUMBER_PROPERTY_NAME = "SerialNumber";
        /// <summary>
        /// In CopyProperties, a property with this name (compared ignoring case) whose value lacks
        /// the source prefix is parsed as a Filter, and the expressions inside it are rebased.
        /// </summary>
        private const string FILTER_PROPERTY_NAME = "Filter";

        /// <summary>
        /// Loads forms and views by GUID for the global-rules paths: GetGlobalRulesContexts,
        /// GetSubForms, GetViewInstances and GetSubViews. It stays null when the parameterless
        /// constructor is used, so those paths need an instance built with a provider.
        /// </summary>
        private IGlobalRulesInfoProvider _infoProvider;
        /// <summary>
        /// Re-entry guard for views, keyed by (view guid, parent state guid or Empty, target state
        /// guid or Empty). An entry is added before any work is done and is never removed, so a
        /// repeated or cyclic visit to the same combination stops at once.
        /// </summary>
        private HashSet<Tuple<Guid, Guid, Guid>> _applyingViews;
        /// <summary>
        /// The same kind of re-entry guard as for views, applied to forms through the form overload
        /// of ApplyGlobalRules, with the same key shape.
        /// </summary>
        private HashSet<Tuple<Guid, Guid, Guid>> _applyingForms;
        /// <summary>
        /// Holds form GUIDs whose top-level ApplyGlobalRules pass (both states null) ran to the
        /// end. GetSubForms checks it to decide whether view instances still need merging into a
        /// sub-form's root state.
        /// </summary>
        private HashSet<Guid> _appliedForms;
        /// <summary>
        /// Holds the SubFormGuid of each action found to open a form. SetSubFormState reads it to
        /// set Event.IsSubForm.
        /// </summary>
        private HashSet<Guid> _subFormGuids;
        /// <summary>
        /// Holds the SubFormGuid of each action found to load a view. SetSubFormState consults it
        /// only for events not already flagged as sub-forms, to set IsSubView.
        /// </summary>
        private HashSet<Guid> _subViewGuids;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Creates all five tracking sets empty and leaves the provider null. This is enough for
        /// the Merge methods, none of which call the provider.
        /// </summary>
        public Helper()
        {
            _applyingViews = new HashSet<Tuple<Guid, Guid, Guid>>();
            _applyingForms = new HashSet<Tuple<Guid, Guid, Guid>>();
            _appliedForms = new HashSet<Guid>();
            _subFormGuids = new HashSet<Guid>();
            _subViewGuids = new HashSet<Guid>();
        }

        /// <summary>
        /// Chains to the parameterless constructor first so the sets exist, then rejects a null
        /// provider, because the global-rules lookups dereference it without checking.
        /// </summary>
        internal Helper(IGlobalRulesInfoProvider infoProvider)
            : this()
        {
            if (infoProvider == null)
            {
                throw new ArgumentNullException("infoProvider");
            }
            _infoProvider = infoProvider;
        }
        #endregion Constructors

        #region Methods

        #region Merge

        #region Public

        /// <summary>
        /// The source's root state is the state FindState(null) returns, falling back to BaseState
        /// when there is none. That single state is merged into every state of the target view. One
        /// Helper instance serves the whole loop, viewInstanceGuid is Empty, and recursion into the
        /// target's sub-states is on.
        /// </summary>
        internal static void Merge(View source, View target, Guid subFormGuid, bool mergeSystemEvents = true)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            State sourceState = source.States.FindState(null);
            if (sourceState == null)
            {
                sourceState = source.BaseState;
            }
            Helper helper = new Helper();
            foreach (State targetState in target.States)
            {
                // The View-to-View overload passes mergeSystemEvents in the mergeSystemEvents
                // slot. The Form overloads below do the same.
                helper.MergeState(sourceState, targetState, Guid.Empty, subFormGuid, true, mergeSystemEvents);
            }
        }

        /// <summary>
        /// Same flow as the view-to-view overload: the form's root state, or its BaseState, is
        /// merged into every state of the target view with one shared Helper, no view instance and
        /// the given sub-form context.
        /// </summary>
        internal static void Merge(Form source, View target, Guid subFormGuid, bool mergeSystemEvents = true)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            State sourceState = source.States.FindState(null);
            if (sourceState == null)
            {
                sourceState = source.BaseState;
            }
            Helper helper = new Helper();
            foreach (State targetState in target.States)
            {
                helper.MergeState(sourceState, targetState, Guid.Empty, subFormGuid, true, mergeSystemEvents);
            }
        }

        /// <summary>
        /// Same flow again for form into form: the source form's root state feeds every target
        /// state under the given sub-form context.
        /// </summary>
        internal static void Merge(Form source, Form target, Guid subFormGuid, bool mergeSystemEvents = true)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            State sourceState = source.States.FindState(null);
            if (sourceState == null)
            {
                sourceState = source.BaseState;
            }
            Helper helper = new Helper();
            foreach (State targetState in target.States)
            {
                helper.MergeState(sourceState, targetState, Guid.Empty, subFormGuid, true, mergeSystemEvents);
            }
        }

        /// <summary>
        /// Unlike the other container overloads, this goes through the static State overload once
        /// per target state, so each state gets a fresh Helper. It passes both viewInstanceGuid and
        /// subFormGuid, and MergeEvents throws ArgumentOutOfRangeException when both are non-empty.
        /// </summary>
        internal static void Merge(View source, Form target, Guid viewInstanceGuid, Guid subFormGuid, bool mergeSystemEvents = true)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            State sourceState = source.States.FindState(null);
            if (sourceState == null)
            {
                sourceState = source.BaseState;
            }
            foreach (State targetState in target.States)
            {
                Merge(sourceState, targetState, viewInstanceGuid, subFormGuid, true, mergeSystemEvents);
            }
        }

        /// <summary>
        /// State-level entry point for callers without a Helper. Each call creates a throw-away
        /// instance, so sub-form and sub-view GUIDs gathered in one call do not carry into the
        /// next.
        /// </summary>
        internal static void Merge(State source, State target, Guid viewInstanceGuid, Guid subFormGuid, bool mergeRecursive = true, bool mergeSystemEvents = true)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            Helper helper = new Helper();
            helper.MergeState(source, target, viewInstanceGuid, subFormGuid, mergeRecursive, mergeSystemEvents);
        }

        /// <summary>
        /// Decides isLocal by following Parent links from both states up to their roots. It is true
        /// only when both roots share a Guid and there is no sub-form context. For example, merging
        /// parent state P into its child C of the same view with subFormGuid Empty gives isLocal
        /// true, which enables the inherited-local removal rule in MergeEvents.
        /// </summary>
        internal void MergeState(State source, State target, Guid viewInstanceGuid, Guid subFormGuid, bool mergeRecursive = true, bool mergeSystemEvents = true)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            State sourceRootState = source;
            while (sourceRootState.Parent != null)
            {
                sourceRootState = sourceRootState.Parent;
            }
            State targetRootState = target;
            while (targetRootState.Parent != null)
            {
                targetRootState = targetRootState.Parent;
            }
            bool isLocal = sourceRootState.Guid == targetRootState.Guid && subFormGuid.Equals(Guid.Empty);
            MergeState(source, target, viewInstanceGuid, subFormGuid, isLocal, mergeRecursive, mergeSystemEvents);
        }

        /// <summary>
        /// Events are merged first. Then, when mergeRecursive is set, the freshly merged target
        /// acts as the source for each of its own child states, with both context GUIDs Empty and
        /// recursion on. This cascades the result down the target's state tree.
        /// </summary>
        private void MergeState(State source, State target, Guid viewInstanceGuid, Guid subFormGuid, bool isLocal, bool mergeRecursive, bool mergeSystemEvents)
        {
            #region parameter validation

            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            #endregion parameter validation

            #region merge events

            // The target state is handed over as the parent for any new event references, so
            // created events belong to target; isLocal only affects the removal phase.
            MergeEvents(target, source.Events, target.Events, viewInstanceGuid, subFormGuid, isLocal, mergeSystemEvents);

            #endregion merge events

            #region merge sub-states

            if (mergeRecursive)
            {
                foreach (State sourceState in target.States)
                {
                    MergeState(target, sourceState, Guid.Empty, Guid.Empty, true, true, mergeSystemEvents);
                }
            }

            #endregion merge sub-states
        }

        /// <summary>
        /// Runs in three phases. First, each source event is matched or created in target. Second,
        /// a key set of source events is built. Third, reference events in target that no longer
        /// match a source key are pruned. Every key is (DefinitionGuid, InstanceGuid, SubFormGuid),
        /// with empty instance and sub-form GUIDs replaced by the merge context.
        /// </summary>
        private void MergeEvents(State parent, EventCollection source, EventCollection target, Guid viewInstanceGuid, Guid subFormGuid, bool isLocal, bool mergeSystemEvents)
        {
            #region parameter validation

            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            // Only one context may be applied at a time: a view instance or a sub-form, not both.
            if (!viewInstanceGuid.Equals(Guid.Empty) && !subFormGuid.Equals(Guid.Empty))
            {
                throw new ArgumentOutOfRangeException(SR.GetString("ErrorViewInstanceGuidAndSubFormGuidCannotBothBeNonEmpty"));
            }

            #endregion parameter validation

            // These three sets are consulted only by the removal rules in the clean-up phase, and
            // each is empty unless its context condition holds.
            HashSet<Guid> subFormGuids = GetSubFormGuids(target, viewInstanceGuid, subFormGuid);
            HashSet<Guid> viewInstanceSubFormGuids = GetViewInstanceSubFormGuids(target, viewInstanceGuid, subFormGuid);
            HashSet<Guid> viewInstanceGuids = GetViewInstanceGuids(parent);

            // Existing target events are keyed by their stored GUIDs with no rebasing.
            // Dictionary.Add throws ArgumentException if two target events share a key.
            var targetDict = new Dictionary<Key<Guid, Guid, Guid>, Event>(target.Count);
            foreach (var x in target)
            {
                targetDict.Add(new Key<Guid, Guid, Guid>(x.DefinitionGuid, x.InstanceGuid, x.SubFormGuid), x);
            }

            #region Apply global rules on targetdict
            for (int i = 0; i < source.Count; i++)
            {
                var se = source[i];
                // System events are skipped entirely when system events are excluded.
                if (se.EventType == EventType.System && !mergeSystemEvents)
                    continue;

                #region Skip irrelevant events

                // When merging into a sub-form context, source System events and events already
                // bound to another sub-form are not carried over. Only the sub-form's own
                // top-level rules are referenced.
                if (!subFormGuid.Equals(Guid.Empty))
                {
                    if (se.EventType == EventType.System)
                    {
                        continue;
                    }
                    if (!se.SubFormGuid.Equals(Guid.Empty))
                    {
                        continue;
                    }
                }
                #endregion Skip irrelevant events

                Guid definitionGuid = se.DefinitionGuid;
                // Rebasing example: a source event with DefinitionGuid D and empty instance and
                // sub-form GUIDs, merged with viewInstanceGuid V, gets the key (D, V, Empty). A
                // reference made from it earlier stored V through ApplyInheritanceGuids, so the
                // keys line up.
                Guid instanceGuid = se.InstanceGuid.Equals(Guid.Empty) ? viewInstanceGuid : se.InstanceGuid;
                Guid subFrmGuid = se.SubFormGuid.Equals(Guid.Empty) ? subFormGuid : se.SubFormGuid;
                Key<Guid, Guid, Guid> key = new Key<Guid, Guid, Guid>(definitionGuid, instanceGuid, subFrmGuid);
                if (!targetDict.ContainsKey(key))
                {
                    // Missing: Add reference
                    var evref = CreateEventReference(parent, se, viewInstanceGuid, subFormGuid);
                    // The new reference goes into targetDict as well as target, so a later source
                    // event with the same rebased key merges into it instead of adding a
                    // duplicate.
                    targetDict.Add(key, evref);
                    target.Add(evref);
                }
                else
                {
                    // Found: Merge
                    MergeEvent(se, targetDict[key], viewInstanceGuid, subFormGuid);
                }
            }
            #endregion

            #region Insert any local events that  were not present on the entry form
            // Source events are rebased the same way as in the first loop. In a sub-form context,
            // source events already bound to that same sub-form are left out, which lets
            // allowRemovalOnLocal drop target references derived from them. Add throws on
            // duplicate keys here too.
            var localOnlyDict = new Dictionary<Key<Guid, Guid, Guid>, Event>(source.Count);
            foreach (var x in source)
            {
                if (!subFormGuid.Equals(Guid.Empty))
                {
                    if (x.SubFormGuid.Equals(subFormGuid))
                    {
                        continue;
                    }
                }
                Guid definitionGuid = x.DefinitionGuid;
                Guid instanceGuid = x.InstanceGuid.Equals(Guid.Empty) ? viewInstanceGuid : x.InstanceGuid;
                Guid subFrmGuid = x.SubFormGuid.Equals(Guid.Empty) ? subFormGuid : x.SubFormGuid;
                Key<Guid, Guid, Guid> key = new Key<Guid, Guid, Guid>(definitionGuid, instanceGuid, subFrmGuid);
                localOnlyDict.Add(key, x);
            }
            #endregion

            #region Clean up targetdict

            // Walks target by index because items are removed in place. After Remove the next
            // event shifts into the current slot, so the index is not advanced. Non-reference
            // events are always kept, and only their sub-form flags are refreshed.
            int index = 0;
            while (index < target.Count)
            {
                var te = (Event)target[index];
                if (!te.IsReference)
                {
                    SetSubFormState(te);
                    index++;
                    continue; // Keep
                }

                Guid definitionGuid = te.DefinitionGuid;
                Guid instanceGuid = te.InstanceGuid.Equals(Guid.Empty) ? viewInstanceGuid : te.InstanceGuid;
                Guid subFrmGuid = te.SubFormGuid.Equals(Guid.Empty) ? subFormGuid : te.SubFormGuid;
                Key<Guid, Guid, Guid> key = new Key<Guid, Guid, Guid>(definitionGuid, instanceGuid, subFrmGuid);
                if (!localOnlyDict.ContainsKey(key))
                {
                    // Missing
                    bool allowRemovalOnMainForm = viewInstanceGuid != Guid.Empty && te.InstanceGuid == viewInstanceGuid && te.SubFormGuid == Guid.Empty;

                    // not in original source, not transferred over 
                    bool allowRemovalOnViewInstance = viewInstanceGuid != Guid.Empty && te.InstanceGuid == viewInstanceGuid && te.SubFormGuid != Guid.Empty && viewInstanceSubFormGuids.Contains(te.SubFormGuid);
                    // In a sub-form context, a stale reference bound to that same sub-form is
                    // removable.
                    bool allowRemovalOnLocal = subFormGuid != Guid.Empty && te.SubFormGuid == subFormGuid;
                    // external rules on new items - not in source, not kept after merge
                    bool allowRemovalOnViewInstanceSubSubView = viewInstanceGuid != Guid.Empty && te.InstanceGuid != viewInstanceGuid && te.SubFormGuid != Guid.Empty && viewInstanceSubFormGuids.Contains(te.SubFormGuid) && !viewInstanceGuids.Contains(te.InstanceGuid);
                    // Set only for merges within one root state tree with no sub-form context. It
                    // removes stale references whose SubFormGuid is not among the sub-form GUIDs
                    // used by the target's non-reference actions.
                    bool allowRemovalOnInheritedLocalVariable = isLocal && !subFormGuids.Contains(te.SubFormGuid);

                    // One rule is enough to remove an event. A stale reference that matches none
                    // of the rules is kept.
                    if (allowRemovalOnMainForm || allowRemovalOnLocal || allowRemovalOnViewInstance || allowRemovalOnViewInstanceSubSubView || allowRemovalOnInheritedLocalVariable)
                    {
                        target.Remove(te);
                        continue; // Removed
                    }
                }
                index++;
            }

            #endregion
        }

        /// <summary>
        /// Overwrites the event's identity attributes from source and marks it a reference. An
        /// inherited target also takes the source's IsEnabled. A non-inherited target keeps its own
        /// IsEnabled and is flagged IsExtended instead. Then GUIDs are rebased, sub-form flags are
        /// refreshed from this instance's sets, properties are copied, and handlers are reordered
        /// by MergeSort.
        /// </summary>
        internal void MergeEvent(Event source, Event target, Guid viewInstanceGuid, Guid subFormGuid)
        {
            #region parameter validation

            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            #endregion parameter validation

            #region update event attributes

            target.EventType = source.EventType;
            target.SourceGuid = source.SourceGuid;
            target.SourceName = source.SourceName;
            target.SourceDisplayName = source.SourceDisplayName;
            target.SourceType = source.SourceType;
            target.Name = source.Name;
            target.IsReference = true;
            if (target.IsInherited)
            {
                target.IsEnabled = source.IsEnabled;
            }
            else
            {
                target.IsExtended = true;
            }

            ApplyInheritanceGuids(viewInstanceGuid, subFormGuid, source.InstanceGuid, source.SubFormGuid, i => target.InstanceGuid = i, s => target.SubFormGuid = s);
            SetSubFormState(target);

            #endregion update event attributes

            #region update event properties

            CopyProperties(source.Properties, target.Properties);
            // IsExternal comes from GetIsExtended. For example, any non-empty subFormGuid forces
            // it to true, whatever the source flags are.
            target.IsExternal = GetIsExtended(source.IsExternal, source.IsInherited, subFormGuid, viewInstanceGuid);
            #endregion update event properties

            #region update event handlers

            Helper.MergeSort(target, source.Handlers, target.Handlers, viewInstanceGuid, subFormGuid);

            #endregion update event handlers

            // Note: do not touch state attribute [encapsulated by parent]
        }

        /// <summary>
        /// Updates a matched handler in place. HandlerType, properties and external flag come from
        /// source. Enabled state follows source only for inherited handlers, while a non-inherited
        /// handler marks its owning event extended. Conditions and actions are merged by MergeSort
        /// with the handler as parent, so local conditions or actions also mark that event
        /// extended.
        /// </summary>
        internal static void MergeHandler(Handler source, Handler target, Guid viewInstanceGuid, Guid subFormGuid)
        {
            #region parameter validation

            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            #endregion parameter validation

            #region update handler attributes

            target.HandlerType = source.HandlerType;
            if (target.IsInherited)
            {
                target.IsEnabled = source.IsEnabled;
            }
            else
            {
                SetParentEventExtended(target);
            }

            #endregion update handler attributes

            #region update handler properties

            CopyProperties(source.Properties, target.Properties);
            target.IsExternal = GetIsExtended(source.IsExternal, source.IsInherited, subFormGuid, viewInstanceGuid);
            #endregion update handler properties

            #region update handler function

            // The function is replaced only when source has one. If source.Function is null, the
            // target's existing function is left as it is.
            if ((source.Function != null))
            {
                HandlerFunction hf = CreateFunctionReference(target, source.Function, viewInstanceGuid, subFormGuid);
                target.Function = hf;
            }

            #endregion update handler function

            #region update conditions

            Helper.MergeSort(target, source.Conditions, target.Conditions, viewInstanceGuid, subFormGuid);

            #endregion update conditions

            #region update actions

            Helper.MergeSort(target, source.Actions, target.Actions, viewInstanceGuid, subFormGuid);

            #endregion update actions
        }

        /// <summary>
        /// Inherited conditions follow the source's enabled flag, and local ones mark the owning
        /// event extended. Condition GUIDs are then rebased. Properties go through the
        /// SerialNumber-aware copy. Expressions are replaced entirely by rebased rebuilt copies of
        /// the source's.
        /// </summary>
        internal static void MergeCondition(Condition source, Condition target, Guid viewInstanceGuid, Guid subFormGuid)
        {
            #region parameter validation

            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            #endregion parameter validation

            #region update condition attributes

            if (target.IsInherited)
            {
                target.IsEnabled = source.IsEnabled;
            }
            else
            {
                SetParentEventExtended(target.Handler);
            }
            target.IsExternal = GetIsExtended(source.IsExternal, source.IsInherited, subFormGuid, viewInstanceGuid);
            ApplyInheritanceGuids(viewInstanceGuid, subFormGuid, source.InstanceGuid, source.SubFormGuid, i => target.InstanceGuid = i, s => target.SubFormGuid = s);

            #endregion update condition attributes

            #region update condition properties

            CopyConditionProperties(source.Properties, target.Properties, subFormGuid, viewInstanceGuid);

            #endregion update condition properties

            #region update condition expressions

            // Clearing first means any expression present only on the target is lost, and target
            // ends up with exactly the source's expressions in source order.
            target.Expressions.Clear();
            foreach (SourceCode.Forms.Runtime.Filters.LogicalExpression item in source.Expressions)
            {
                SourceCode.Forms.Runtime.Filters.LogicalExpression le = CreateExpressionReference(item, viewInstanceGuid, subFormGuid) as SourceCode.Forms.Runtime.Filters.LogicalExpression;
                target.Expressions.Add(le);
            }

            #endregion update condition expressions
        }

        /// <summary>
        /// Copies type, execution type and item state, sets the enabled or extended rules like the
        /// other levels, and rebases GUIDs. It copies properties with GUID rebasing, rebuilds
        /// parameters and results from source, and merges nested handlers through MergeSort with
        /// the action as parent.
        /// </summary>
        internal static void MergeAction(Action source, Action target, Guid viewInstanceGuid, Guid subFormGuid)
        {
            #region parameter validation

            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            #endregion parameter validation

            #region update action attributes

            target.ActionType = source.ActionType;
            target.ExecutionType = source.ExecutionType;
            target.ItemState = source.ItemState;
            if (target.IsInherited)
            {
                target.IsEnabled = source.IsEnabled;
            }
            else
            {
                SetParentEventExtended(target.Handler);
            }
            target.IsExternal = GetIsExtended(source.IsExternal, source.IsInherited, subFormGuid, viewInstanceGuid);

            bool applySfiid = !(source.InstanceGuid != Guid.Empty && (source.ActionType == ActionType.Navigate || source.ActionType == ActionType.Focus));
            ApplyInheritanceGuids(viewInstanceGuid, subFormGuid, source.InstanceGuid, source.SubFormGuid, source.SubFormInstanceGuid, () => target.InstanceGuid, i => target.InstanceGuid = i, s => target.SubFormGuid = s, si => target.SubFormInstanceGuid = si, applySfiid);

            #endregion update action attributes

            #region update action properties

            CopyProperties(source.Properties, target.Properties, viewInstanceGuid, subFormGuid);

            #endregion update action properties

            #region update action parameters

            // Parameters and results are rebuilt from source as new mapping references, so
            // mappings present only on the target do not survive.
            target.Parameters.Clear();
            foreach (Mapping item in source.Parameters)
            {
                Mapping refParam = CreateMappingReference(target, item, viewInstanceGuid, subFormGuid);
                target.Parameters.Add(refParam);
            }

            #endregion update action parameters

            #region update action results

            target.Results.Clear();
            foreach (Mapping item in source.Results)
            {
                Mapping refParam = CreateMappingReference(target, item, viewInstanceGuid, subFormGuid);
                target.Results.Add(refParam);
            }

            #endregion update action results

            #region update handler on action

            Helper.MergeSort(target, source.Handlers, target.Handlers, viewInstanceGuid, subFormGuid);

            #endregion update handler on action
        }
        #endregion Public

        #region Private
        /// <summary>
        /// Builds a fresh event under parent with a new Guid, marked as an inherited, unextended
        /// reference. Its GUIDs are rebased onto the context and its sub-form flags are set from
        /// this instance's sets. Properties are copied, and each handler is recreated recursively,
        /// so the whole subtree is new objects tied to the new event.
        /// </summary>
        private Event CreateEventReference(State parent, Event item, Guid viewInstanceGuid, Guid subFormGuid)
        {
            #region parameter validation

            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            #endregion parameter validation

            Event eref = new Event(parent)
            {
                Guid = Guid.NewGuid(),
                DefinitionGuid = item.DefinitionGuid,
                SourceGuid = item.SourceGuid,
                SourceName = item.SourceName,
                SourceDisplayName = item.SourceDisplayName,
                SourceType = item.SourceType,
                EventType = item.EventType,
                Name = item.Name,
                IsEnabled = item.IsEnabled,
                IsReference = true,
                IsInherited = true,
                IsExtended = false,
                IsExternal = GetIsExtended(item.IsExternal, item.IsInherited, subFormGuid, viewInstanceGuid)
            };

            ApplyInheritanceGuids(viewInstanceGuid, subFormGuid, item.InstanceGuid, item.SubFormGuid, i => eref.InstanceGuid = i, s => eref.SubFormGuid = s);
            SetSubFormState(eref);
            CopyProperties(item.Properties, eref.Properties);
            foreach (Handler handler in item.Handlers)
            {
                Handler href = CreateHandlerReference(eref, handler, viewInstanceGuid, subFormGuid);
                eref.Handlers.Add(href);
            }
            return eref;
        }
        #endregion Private

        #endregion Merge

        #region Create reference

        #region v4 handler references

        /// <summary>
        /// Handler reference owned by an event. It gets a new Guid, and PopulateHandlerReference
        /// fills the rest.
        /// </summary>
        internal static Handler CreateHandlerReference(Event parent, Handler item, Guid viewInstanceGuid, Guid subFormGuid)
        {
            #region parameter validation

            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            #endregion parameter validation

            Handler href = new Handler(parent)
            {
                Guid = Guid.NewGuid()
            };
            PopulateHandlerReference(href, item, viewInstanceGuid, subFormGuid);
            return href;
        }

        /// <summary>
        /// Same as the event overload, but the new handler is owned by an action, which is how
        /// nested handlers under handler-type actions are rebuilt.
        /// </summary>
        internal static Handler CreateHandlerReference(Action parent, Handler item, Guid viewInstanceGuid, Guid subFormGuid)
        {
            #region parameter validation

            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            #endregion parameter validation

            Handler href = new Handler(parent)
            {
                Guid = Guid.NewGuid()
            };
            PopulateHandlerReference(href, item, viewInstanceGuid, subFormGuid);
            return href;
        }

        /// <summary>
        /// Copies identity and type, marks the handler an inherited reference, and sets IsExternal
        /// from context. Conditions, actions and the optional function are each recreated as
        /// references under this handler, so changes to the result do not reach the source's
        /// children through these collections.
        /// </summary>
        private static void PopulateHandlerReference(Handler reference, Handler item, Guid viewInstanceGuid, Guid subFormGuid)
        {
            #region parameter validation

            if (reference == null)
            {
                throw new ArgumentNullException("reference");
            }
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            #endregion parameter validation

            reference.DefinitionGuid = item.DefinitionGuid;
            reference.IsEnabled = item.IsEnabled;
            reference.IsReference = true;
            reference.IsInherited = true;
            reference.HandlerType = item.HandlerType;
            reference.IsExternal = GetIsExtended(item.IsExternal, item.IsInherited, subFormGuid, viewInstanceGuid);
            CopyProperties(item.Properties, reference.Properties);

            foreach (Condition condition in item.Conditions)
            {
                Condition cref = CreateConditionReference(reference, condition, viewInstanceGuid, subFormGuid);
                reference.Conditions.Add(cref);
            }

            foreach (Action action in item.Actions)
            {
                Action aref = CreateActionReference(reference, action, viewInstanceGuid, subFormGuid);
                reference.Actions.Add(aref);
            }

            if (item.Function != null)
            {
                HandlerFunction hf = CreateFunctionReference(reference, item.Function, viewInstanceGuid, subFormGuid);
                reference.Function = hf;
            }
        }

        /// <summary>
        /// New condition with a new Guid, inherited and marked as a reference. GUIDs are rebased,
        /// SerialNumber properties are rebased, and each logical expression is rebuilt and rebased
        /// before being added.
        /// </summary>
        internal static Condition CreateConditionReference(Handler parent, Condition item, Guid viewInstanceGuid, Guid subFormGuid)
        {
            #region parameter validation

            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            #endregion parameter validation

            Condition cref = new Condition(parent)
            {
                Guid = Guid.NewGuid(),
                DefinitionGuid = item.DefinitionGuid,
                IsEnabled = item.IsEnabled,
                IsReference = true,
                IsInherited = true,
                IsExternal = GetIsExtended(item.IsExternal, item.IsInherited, subFormGuid, viewInstanceGuid)
            };


            ApplyInheritanceGuids(viewInstanceGuid, subFormGuid, item.InstanceGuid, item.SubFormGuid, i => cref.InstanceGuid = i, s => cref.SubFormGuid = s);
            CopyConditionProperties(item.Properties, cref.Properties, subFormGuid, viewInstanceGuid);

            foreach (SourceCode.Forms.Runtime.Filters.LogicalExpression item1 in item.Expressions)
            {
                SourceCode.Forms.Runtime.Filters.LogicalExpression le = CreateExpressionReference(item1, viewInstanceGuid, subFormGuid) as SourceCode.Forms.Runtime.Filters.LogicalExpression;
                cref.Expressions.Add(le);
            }
            return cref;
        }

        /// <summary>
        /// Builds a function with a new Guid and the source name, rebases its instance and sub-form
        /// GUIDs, and rebuilds each parameter expression. The caller assigns the result to the
        /// handler's Function.
        /// </summary>
        internal static HandlerFunction CreateFunctionReference(Handler parent, HandlerFunction item, Guid viewInstanceGuid, Guid subFormGuid)
        {
            #region parameter validation

            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            #endregion parameter validation

            HandlerFunction hfref = new HandlerFunction()
            {
                Guid = Guid.NewGuid(),
                Name = item.Name
            };
            ApplyInheritanceGuids(viewInstanceGuid, subFormGuid, item.InstanceGuid, item.SubFormGuid, i => hfref.InstanceGuid = i, s => hfref.SubFormGuid = s);
            foreach (SourceCode.Forms.Runtime.Filters.Expression expression in item.Parameters)
            {
                SourceCode.Forms.Runtime.Filters.Expression expr = CreateExpressionReference(expression, viewInstanceGuid, subFormGuid);
                hfref.Parameters.Add(expr);
            }
            return hfref;
        }

        /// <summary>
        /// The expression is rebuilt from its own XML, and the rebuilt object is the one that gets
        /// rebased and returned, so the source expression's GUIDs are not rewritten by this path.
        /// </summary>
        static private SourceCode.Forms.Runtime.Filters.Expression CreateExpressionReference(SourceCode.Forms.Runtime.Filters.Expression expression, Guid viewInstanceGuid, Guid subFormGuid)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            SourceCode.Forms.Runtime.Filters.Expression reference = SourceCode.Forms.Runtime.Filters.Expression.FromXml(expression.ToXml());
            ApplyExpressionReferencing(reference, viewInstanceGuid, subFormGuid);

            return reference;
        }

        /// <summary>
        /// Walks the expression tree recursively: operator operands, function parameters and value
        /// items are visited in turn. Only property expressions are changed. Other node types with
        /// none of these shapes are left alone.
        /// </summary>
        static private void ApplyExpressionReferencing(SourceCode.Forms.Runtime.Filters.Expression reference, Guid viewInstanceGuid, Guid subFormGuid)
        {
            if (reference == null)
            {
                throw new ArgumentNullException("reference");
            }

            SourceCode.Forms.Runtime.Filters.OperatorExpression oe = reference as SourceCode.Forms.Runtime.Filters.OperatorExpression;
            if (oe != null)
            {
                foreach (SourceCode.Forms.Runtime.Filters.Expression operand in oe.Operands)
                {
                    ApplyExpressionReferencing(operand, viewInstanceGuid, subFormGuid);
                }
                return;
            }

            SourceCode.Forms.Runtime.Filters.FunctionExpression fe = reference as SourceCode.Forms.Runtime.Filters.FunctionExpression;
            if (fe != null)
            {
                foreach (SourceCode.Forms.Runtime.Filters.Expression parameter in fe.Parameters)
                {
                    ApplyExpressionReferencing(parameter, viewInstanceGuid, subFormGuid);
                }
                return;
            }

            SourceCode.Forms.Runtime.Filters.ValueExpression ve = reference as SourceCode.Forms.Runtime.Filters.ValueExpression;
            if (ve != null)
            {
                foreach (SourceCode.Forms.Runtime.Filters.Expression value in ve.Items)
                {
                    ApplyExpressionReferencing(value, viewInstanceGuid, subFormGuid);
                }
                return;
            }

            SourceCode.Forms.Runtime.Filters.PropertyExpression pe = reference as SourceCode.Forms.Runtime.Filters.PropertyExpression;
            if (pe != null)
            {
                bool allowed = true;
                PropertyExpressionSourceType t;
                // A SourceType that does not parse to the enum leaves the expression untouched.
                // The listed source types also keep their stored GUIDs. Any other parsed type has
                // its SourceInstanceGuid and SourceSubFormGuid rebased onto the context.
                if (!Enum.TryParse(pe.SourceType, out t))
                {
                    allowed = false;
                }
                if (allowed)
                {
                    switch (t)
                    {
                        case PropertyExpressionSourceType.ObjectProperty:
                        case PropertyExpressionSourceType.MethodParameter:
                        case PropertyExpressionSourceType.SystemVariable:
                        case PropertyExpressionSourceType.WorkflowProcessProperty:
                        case PropertyExpressionSourceType.WorkflowProcessDataField:
                        case PropertyExpressionSourceType.WorkflowProcessXmlField:
                        case PropertyExpressionSourceType.WorkflowActivity:
                        case PropertyExpressionSourceType.WorkflowActivityProperty:
                        case PropertyExpressionSourceType.WorkflowActivityDataField:
                        case PropertyExpressionSourceType.WorkflowActivityXmlField:
                        case PropertyExpressionSourceType.WorkflowEventProperty:
                        case PropertyExpressionSourceType.EnvironmentField:
                            allowed = false;
                            break;
                    }
                }
                if (allowed)
                {
                    SourceCode.Forms.Runtime.Filters.PropertyExpression target = pe;
                    ApplyInheritanceGuids(viewInstanceGuid, subFormGuid, target.SourceInstanceGuid, target.SourceSubFormGuid, i => target.SourceInstanceGuid = i, s => target.SourceSubFormGuid = s);
                }
            }
        }

        /// <summary>
        /// New action with a new Guid, carrying type, execution type, item state and enabled flag,
        /// marked as an inherited reference. GUIDs are rebased with the same Navigate/Focus
        /// exception used by MergeAction. Then properties, parameters, results and nested handlers
        /// are each recreated under the new action.
        /// </summary>
        internal static Action CreateActionReference(Handler parent, Action item, Guid viewInstanceGuid, Guid subFormGuid)
        {
            #region parameter validation

            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            #endregion parameter validation

            Action aref = new Action(parent)
            {
                Guid = Guid.NewGuid(),
                DefinitionGuid = item.DefinitionGuid,
                ActionType = item.ActionType,
                ExecutionType = item.ExecutionType,
                ItemState = item.ItemState,
                IsEnabled = item.IsEnabled,
                IsReference = true,
                IsInherited = true,
                IsExternal = GetIsExtended(item.IsExternal, item.IsInherited, subFormGuid, viewInstanceGuid)
            };

            bool applySfiid = !(item.InstanceGuid != Guid.Empty && (item.ActionType == ActionType.Navigate || item.ActionType == ActionType.Focus));
            ApplyInheritanceGuids(viewInstanceGuid, subFormGuid, item.InstanceGuid, item.SubFormGuid, item.SubFormInstanceGuid, () => aref.InstanceGuid, i => aref.InstanceGuid = i, s => aref.SubFormGuid = s, si => aref.SubFormInstanceGuid = si, applySfiid);
            CopyProperties(item.Properties, aref.Properties, viewInstanceGuid, subFormGuid);
            foreach (Mapping parameter in item.Parameters)
            {
                Mapping pref = CreateMappingReference(aref, parameter, viewInstanceGuid, subFormGuid);
                aref.Parameters.Add(pref);
            }

            foreach (Mapping result in item.Results)
            {
                Mapping pref = CreateMappingReference(aref, result, viewInstanceGuid, subFormGuid);
                aref.Results.Add(pref);
            }

            foreach (Handler nestedHandler in item.Handlers)
            {
                Handler href = CreateHandlerReference(aref, nestedHandler, viewInstanceGuid, subFormGuid);
                aref.Handlers.Add(href);
            }

            return aref;
        }

        /// <summary>
        /// Copies the source and target identifiers, names, paths and types, then rebases both ends
        /// separately. The source end always gets sub-form instance handling. The target end skips
        /// it for Navigate actions that already name a target instance, and reads the owning action
        /// through item.Action.
        /// </summary>
        private static Mapping CreateMappingReference(Action parent, Mapping item, Guid viewInstanceGuid, Guid subFormGuid)
        {
            #region parameter validation

            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            #endregion parameter validation

            Mapping mref = new Mapping(parent)
            {
                Guid = Guid.NewGuid(),
                SourceID = item.SourceID,
                SourceName = item.SourceName,
                SourceDisplayName = item.SourceDisplayName,
                SourcePath = item.SourcePath,
                SourceType = item.SourceType,
                TargetID = item.TargetID,
                TargetName = item.TargetName,
                TargetDisplayName = item.TargetDisplayName,
                TargetPath = item.TargetPath,
                TargetType = item.TargetType,
                IsRequired = item.IsRequired
            };

            ApplyInheritanceGuids(viewInstanceGuid, subFormGuid, item.SourceInstanceGuid, item.SourceSubFormGuid, item.SourceSubFormInstanceGuid, () => mref.SourceInstanceGuid, i => mref.SourceInstanceGuid = i, s => mref.SourceSubFormGuid = s, si => mref.SourceSubFormInstanceGuid = si);

            bool applySfiid = !(item.TargetInstanceGuid != Guid.Empty && item.Action.ActionType == ActionType.Navigate);
            ApplyInheritanceGuids(viewInstanceGuid, subFormGuid, item.TargetInstanceGuid, item.TargetSubFormGuid, item.TargetSubFormInstanceGuid, () => mref.TargetInstanceGuid, i => mref.TargetInstanceGuid = i, s => mref.TargetSubFormGuid = s, si => mref.TargetSubFormInstanceGuid = si, applySfiid);

            // SourceValue is copied as is. It is replaced only when it starts with the source
            // prefix and parses to at least one mapping, in which case the rebased collection is
            // written back as XML.
            mref.SourceValue = item.SourceValue;
            if (!string.IsNullOrEmpty(item.SourceValue))
            {
                if (item.SourceValue.StartsWith(SOURCE_PROPERTY_START_TAG))
                {
                    SourceMappingCollection sc = new SourceMappingCollection();
                    sc.FromXml(item.SourceValue);
                    if (sc.Count > 0)
                    {
                        foreach (SourceMapping source in sc)
                        {
                            ApplySourceMappingReferencing(source, viewInstanceGuid, subFormGuid, true);
                        }
                        mref.SourceValue = sc.ToXml();
                    }
                }
            }

            return mref;
        }

        /// <summary>
        /// With handleSfiid on, the extended rebasing also fills SourceSubFormInstanceGuid.
        /// Otherwise only instance and sub-form GUIDs are rebased. Condition properties use the
        /// second form, while mapping values and general properties use the first.
        /// </summary>
        static private void ApplySourceMappingReferencing(SourceMapping reference, Guid viewInstanceGuid, Guid subFormGuid, bool handleSfiid = false)
        {
            if (reference == null)
            {
                throw new ArgumentNullException("reference");
            }

            if (handleSfiid)
            {
                ApplyInheritanceGuids(viewInstanceGuid, subFormGuid, reference.SourceInstanceGuid, reference.SourceSubFormGuid, reference.SourceSubFormInstanceGuid, () => reference.SourceInstanceGuid, i => reference.SourceInstanceGuid = i, s => reference.SourceSubFormGuid = s, si => reference.SourceSubFormInstanceGuid = si);
            }
            else
            {
                ApplyInheritanceGuids(viewInstanceGuid, subFormGuid, reference.SourceInstanceGuid, reference.SourceSubFormGuid, i => reference.SourceInstanceGuid = i, s => reference.SourceSubFormGuid = s);
            }
        }
        #endregion v4 handler references

        #endregion Create reference

        #region MergeSort

        /// <summary>
        /// Rebuilds target so it follows source order, while keeping target's local (non-reference)
        /// items beside the item that preceded them. Example: target [A (reference), B (local)] and
        /// source [A', C] give [A merged, B, C]. A' matches A by DefinitionGuid, C becomes a new
        /// reference, and B's predecessor is A, so B goes straight after A.
        /// </summary>
        internal static void MergeSort<TParent, TItem>(TParent parent, IList<TItem> source, IList<TItem> target, Guid viewInstanceGuid, Guid subFormGuid)
            where TParent : class
            where TItem : class, IPredecessorSortable<TItem>
        {
            #region parameter validation

            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            #endregion parameter validation

            #region remove unused local items

            // Nothing to do only when both lists are empty. If source is empty but target has
            // local items, the method still runs, and target ends up holding just those locals.
            if (source.Count == 0 && target.Count == 0)
            {
                return;
            }

            #endregion remove unused local items

            #region build parent map

            // Splits target into references, which can match source items, and locals, which must
            // be repositioned. Their relative order is kept.
            List<TItem> targetLocals = new List<TItem>();
            List<TItem> targetReferences = new List<TItem>();
            foreach (TItem targetItem in target)
            {
                if (targetItem.IsReference)
                {
                    targetReferences.Add(targetItem);
                }
                else
                {
                    targetLocals.Add(targetItem);
                }
            }
            // Any local item at this level means the owning event has been customized, so it is
            // marked extended whatever happens next.
            if (targetLocals.Count > 0)
            {
                SetParentEventExtended(parent);
            }

            #endregion build parent map

            #region merge items - feed source items into predecessor positions in the target item collection

            List<TItem> leftovers = new List<TItem>();
            List<TItem> targetItems = new List<TItem>();
            int lc = 0;
            bool sync = false;

            #region foreach (TItem sourceItem in source)

            foreach (TItem sourceItem in source)
            {
                TItem targetItem = null;

                #region find target item matching by GUID

                // Matching is by DefinitionGuid, and the first matching reference wins. Unmatched
                // source items are turned into new references by AsReference.
                foreach (TItem item in targetReferences)
                {
                    Guid defguid = item.DefinitionGuid;
                    if (defguid.Equals(sourceItem.DefinitionGuid))
                    {
                        targetItem = item;
                        break;
                    }
                }

                #endregion find target item matching by GUID

                #region feed source item into target items

                if (targetItem == null)
                {

                    targetItems.Add(sourceItem.AsReference(viewInstanceGuid, subFormGuid));
                }
                else
                {
                    targetItems.Add(targetItem.MergeReference(sourceItem, viewInstanceGuid, subFormGuid));
                    // Records that at least one existing reference was matched. This decides below
                    // whether leading local items are prepended or appended.
                    sync = true;
                }

                #endregion feed source item into target items
            }
            #endregion foreach (TItem sourceItem in source)

            #region resolve local items in the target collection

            #region reinsert local base items

            // Handles locals that sat first in the original target with items after them, the only
            // case where FindPredecessorGuid returns an item's own DefinitionGuid. The loop stops
            // at the first local that was not in that position. With no matched reference they are
            // appended; otherwise they are inserted at the front.
            for (; lc < targetLocals.Count; lc++)
            {
                TItem localItem = targetLocals[lc];
                Guid pg = FindPredecessorGuid(target, localItem);
                if (!pg.Equals(localItem.DefinitionGuid))
                {
                    break;
                }
                if (!sync)
                {
                    targetItems.Add(localItem);
                    continue;
                }
                if (targetItems.Count == 0)
                {
                    targetItems.Add(localItem);
                    continue;
                }
                targetItems.Insert(0, localItem);
            }

            #endregion reinsert local base items

            #region reinsert local items

            // For each remaining local, the last item in targetItems whose DefinitionGuid equals
            // the local's original predecessor is found. If there is none, the local is parked in
            // leftovers. Otherwise the parked leftovers are inserted from that index onward, and
            // the local is placed after it.
            while (lc < targetLocals.Count)
            {
                TItem item = targetLocals[lc];

                Guid predecessor = FindPredecessorGuid(target, item);
                int index = -1;
                for (int i = targetItems.Count - 1; i >= 0; i--)
                {
                    TItem candidate = targetItems[i];
                    if (candidate.DefinitionGuid == predecessor)
                    {
                        index = i;
                        break;
                    }
                }
                if (index == -1)
                {
                    leftovers.Add(item);
                    lc++;
                    continue;
                }
                foreach (TItem leftover in leftovers)
                {
                    targetItems.Insert(index++, leftover);
                }
                leftovers.Clear();
                // Scanning from the end, the local goes after the first item that is either a
                // non-reference or its predecessor. A local placed earlier and sitting later in
                // the list can therefore pull this one past the predecessor.
                for (int i = targetItems.Count - 1; i >= 0; i--)
                {
                    if (!targetItems[i].IsReference || targetItems[i].DefinitionGuid == predecessor)
                    {
                        if (i == targetItems.Count - 1)
                        {
                            targetItems.Add(item);
                        }
                        else
                        {
                            targetItems.Insert(i + 1, item);
                        }
                        break;
                    }
                }
                lc++;
            }

            #endregion reinsert local items

            #region reinsert leftovers

            // Leftovers are handled from last to first. If a leftover's predecessor is not in
            // targetItems, the predecessor chain is walked back through the original target (the
            // predecessor's own predecessor, and so on). Once the chain reaches the first item or
            // a GUID not in target, pg becomes Empty and the leftover goes to the front.
            for (int i = leftovers.Count - 1; i >= 0; i--)
            {
                bool ordered = false;
                TItem item = leftovers[i];
                Guid pg = FindPredecessorGuid(target, item);
                while (!ordered)
                {
                    for (int j = targetItems.Count - 1; j >= 0; j--)
                    {
                        if (targetItems[j].DefinitionGuid == pg)
                        {
                            targetItems.Insert(j + 1, item);
                            ordered = true;
                            break;
                        }
                    }
                    if (ordered)
                    {
                        break;
                    }
                    Guid previousGuid = pg;
                    pg = Guid.Empty;
                    for (int j = target.Count - 1; j > 0; j--)
                    {
                        if (target[j].DefinitionGuid == previousGuid)
                        {
                            pg = target[j - 1].DefinitionGuid;
                            break;
                        }
                    }
                    if (pg == Guid.Empty)
                    {
                        // predecessor cannot be found
                        targetItems.Insert(0, item);
                        ordered = true;
                    }
                }
            }

            #endregion reinsert leftovers

            #endregion resolve local items in the target collection

            #region update target collection
            // target is rewritten only at the end, because every FindPredecessorGuid call above
            // reads target's original order.
            target.Clear();
            foreach (TItem item in targetItems)
            {
                target.Add(item);
            }

            #endregion update target collection

            #endregion merge items - feed source items into predecessor positions in the target item collection
        }

        /// <summary>
        /// Returns the DefinitionGuid of the nearest item to the left whose GUID is non-empty,
        /// scanning leftward. Examples with [A, B, C]: B gives A. A, being first with items after
        /// it, gives its own GUID A. A single-item list, an item not in the list, or a null
        /// collection gives Guid.Empty.
        /// </summary>
        internal static Guid FindPredecessorGuid<TItem>(IList<TItem> collection, TItem item)
            where TItem : IPredecessorSortable<TItem>
        {
            Guid guid = Guid.Empty;
            if (collection != null)
            {
                int indexOf = collection.IndexOf(item);
                if (indexOf != -1)
                {
                    int leftHits = 0;
                    for (int i = indexOf - 1; i >= 0; i--)
                    {
                        if (guid.Equals(Guid.Empty))
                        {
                            guid = collection[i].DefinitionGuid;
                        }
                        leftHits++;
                    }
                    int rightHits = 0;
                    for (int i = indexOf + 1; i < collection.Count; i++)
                    {
                        rightHits++;
                    }

                    if (leftHits == 0 && rightHits > 0)
                    {
                        return item.DefinitionGuid;
                    }
                    else if (leftHits > 0)
                    {
                        return guid;
                    }

                    return Guid.Empty;
                }
            }
            return guid;
        }
        #endregion MergeSort

        #region Helper methods

        /// <summary>
        /// Copies every source property into target through Set. Source-prefixed values are parsed
        /// as mapping collections and rebased with sub-form instance handling. Filter properties
        /// are parsed and their expressions rebased. Properties that exist only on target are not
        /// visited. The optional GUIDs default to Empty, so callers that omit them rebase only
        /// empty GUIDs to Empty.
        /// </summary>
        private static void CopyProperties(PropertyCollection source, PropertyCollection target, Guid viewInstanceGuid = default(Guid), Guid subFormGuid = default(Guid))
        {
            #region parameter validation

            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            #endregion parameter validation

            #region skip copying to self

            // Copying a collection onto itself is skipped, since the loop would read and write the
            // same properties.
            if (source.Equals(target))
            {
                return;
            }

            #endregion skip copying to self

            #region copy properties

            foreach (Property property in source)
            {
                string value = property.Value;
                if (!string.IsNullOrEmpty(property.Value))
                {
                    if (property.Value.StartsWith(SOURCE_PROPERTY_START_TAG, StringComparison.OrdinalIgnoreCase))
                    {
                        SourceMappingCollection mappings = new SourceMappingCollection();
                        mappings.FromXml(property.Value);
                        // A prefixed value that parses to no mappings keeps its original text.
                        if (mappings.Count > 0)
                        {
                            foreach (SourceMapping mapping in mappings)
                            {
                                ApplySourceMappingReferencing(mapping, viewInstanceGuid, subFormGuid, true);
                            }

                            value = mappings.ToXml();
                        }
                    }
                    else if (string.Equals(property.Name, FILTER_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase))
                    {
                        var f = SourceCode.Forms.Runtime.Filters.Filter.FromXml(property.Value);
                        // If Filter.FromXml returns null, the original value is written unchanged.
                        if (f != null)
                        {
                            ApplyExpressionReferencing(f.Expression, viewInstanceGuid, subFormGuid);
                            value = f.ToXml();
                        }
                    }
                }
                target.Set(property.Name, value, property.NameValue, property.DisplayValue);
            }

            #endregion copy properties
        }

        /// <summary>
        /// The parameter order here is (subFormGuid, viewInstanceGuid), the reverse of most methods
        /// in this class. Callers pass them in that order, and they are swapped back when handed to
        /// ApplySourceMappingReferencing. Only the SerialNumber property with a source prefix is
        /// rebased, without sub-form instance handling.
        /// </summary>
        private static void CopyConditionProperties(PropertyCollection source, PropertyCollection target, Guid subFormGuid, Guid viewInstanceGuid)
        {
            foreach (Property property in source)
            {
                string value = property.Value;
                if (!string.IsNullOrEmpty(property.Value) && string.Equals(property.Name, SERIAL_NUMBER_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase))
                {
                    if (property.Value.StartsWith(SOURCE_PROPERTY_START_TAG))
                    {
                        SourceMappingCollection mappings = new SourceMappingCollection();
                        mappings.FromXml(property.Value);
                        if (mappings.Count > 0)
                        {
                            foreach (SourceMapping mapping in mappings)
                            {
                                ApplySourceMappingReferencing(mapping, viewInstanceGuid, subFormGuid);
                            }

                            value = mappings.ToXml();
                        }
                    }
                }
                target.Set(property.Name, value, property.NameValue, property.DisplayValue);
            }
        }

        /// <summary>
        /// Computes the IsExternal value for new or merged items. A sub-form context always yields
        /// true. A view-instance context yields true only if the item is both external and
        /// inherited. With no context, the item's own IsExternal is kept. Example: isExternal true,
        /// isInherited false, viewInstanceGuid non-empty gives false.
        /// </summary>
        private static bool GetIsExtended(bool isExternal, bool isInherited, Guid subFormGuid, Guid viewInstanceGuid)
        {
            #region GetIsExtended

            bool result = isExternal;
            if (!subFormGuid.Equals(Guid.Empty))
            {
                result = true;
            }
            else if (!viewInstanceGuid.Equals(Guid.Empty))
            {
                result = isExternal && isInherited;
            }
            #endregion
            return result;
        }

        /// <summary>
        /// Filled only when there is no view-instance or sub-form context. It collects the
        /// SubFormGuid of every action the search accepts, with the predicate restricted to
        /// non-reference actions. The callback returns false after each one.
        /// </summary>
        private static HashSet<Guid> GetSubFormGuids(EventCollection target, Guid viewInstanceGuid, Guid subFormGuid)
        {
            #region GetSubFormGuids

            var results = new HashSet<Guid>();

            // load subform collections
            if (viewInstanceGuid.Equals(Guid.Empty) && subFormGuid.Equals(Guid.Empty))
            {
                SubFormExtensions.FindSubActions(target,
                    action =>
                    {
                        results.Add(action.SubFormGuid);
                        return false;
                    },
                    action => !action.IsReference
                );
            }

            #endregion
            return results;
        }

        /// <summary>
        /// Filled only in a view-instance context without a sub-form. It covers reference actions
        /// with a non-empty SubFormGuid under top-level events, where the action or its parent
        /// event carries the view instance's GUID. These feed the two view-instance removal rules.
        /// </summary>
        private static HashSet<Guid> GetViewInstanceSubFormGuids(EventCollection target, Guid viewInstanceGuid, Guid subFormGuid)
        {
            #region GetViewInstanceSubFormGuids
            HashSet<Guid> results = new HashSet<Guid>();

            // load view instance collections
            if (viewInstanceGuid != Guid.Empty && subFormGuid == Guid.Empty)
            {
                SubFormExtensions.FindSubActions(target,
                    action =>
                    {
                        bool hit = action.InstanceGuid != Guid.Empty && action.InstanceGuid == viewInstanceGuid;
                        Event e = action.GetParentEvent();
                        bool hit2 = e.InstanceGuid != Guid.Empty && e.InstanceGuid == viewInstanceGuid;
                        if (hit || hit2)
                        {
                            results.Add(action.SubFormGuid);
                        }
                        return false;
                    },
                    action => action.GetParentEvent().SubFormGuid.Equals(Guid.Empty) && action.IsReference && action.SubFormGuid != Guid.Empty
                );
            }

            #endregion
            return results;
        }

        /// <summary>
        /// Collects the Guid of each area item that hosts a view on the state's form. The result is
        /// empty when the state has no Form.
        /// </summary>
        private static HashSet<Guid> GetViewInstanceGuids(State state)
        {
            HashSet<Guid> result = new HashSet<Guid>();
            #region get viewInstanceGuids

            if (state.Form != null)
            {
                foreach (Panel item in state.Form.Panels)
                {
                    foreach (Area area in item.Areas)
                    {
                        foreach (AreaItem areaItem in area.Items)
                        {
                            if (!areaItem.ViewGuid.Equals(Guid.Empty))
                            {
                                result.Add(areaItem.Guid);
                            }
                        }
                    }
                }
            }

            #endregion
            return result;
        }

        /// <summary>
        /// An event counts as extended if it is flagged so, or if any node in its rule tree is not
        /// both a reference and inherited. Handlers are checked breadth-first through a queue, and
        /// handlers nested under Handler-type actions are queued as well. False means the whole
        /// tree is untouched inherited content.
        /// </summary>
        internal static bool IsExtended(Event evt)
        {
            ThrowHelper.CheckNull("evt", evt);

            if (evt.IsExtended)
            {
                return true;
            }
            if (!(evt.IsReference && evt.IsInherited))
            {
                return true;
            }

            Queue<Handler> handlers = new Queue<Handler>();
            foreach (Handler item in evt.Handlers)
            {
                handlers.Enqueue(item);
            }
            while (handlers.Count > 0)
            {
                Handler handler = handlers.Dequeue();
                if (!(handler.IsReference && handler.IsInherited))
                {
                    return true;
                }
                foreach (Condition condition in handler.Conditions)
                {
                    if (!(condition.IsReference && condition.IsInherited))
                    {
                        return true;
                    }
                }
                foreach (Action action in handler.Actions)
                {
                    if (!(action.IsReference && action.IsInherited))
                    {
                        return true;
                    }
                    if (action.ActionType == ActionType.Handler && action.Handlers != null)
                    {
                        foreach (Handler item in action.Handlers)
                        {
                            handlers.Enqueue(item);
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true if the event itself is flagged extended. Otherwise, when a different base
        /// state is given, it returns the full tree check of the first base event with the same
        /// DefinitionGuid. In every other case, including no match, it returns false without
        /// inspecting evt's own tree.
        /// </summary>
        internal static bool IsExtended(Event evt, State baseState)
        {
            ThrowHelper.CheckNull("evt", evt);

            if (evt.IsExtended) return true;

            if (baseState != null && !object.ReferenceEquals(baseState, evt.State))
            {
                foreach (var baseEvt in baseState.Events)
                {
                    if (baseEvt.DefinitionGuid == evt.DefinitionGuid)
                    {
                        return IsExtended(baseEvt);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Climbs from a handler to its event. When a handler has no event, it must sit under an
        /// action, and that action's handler is tried next. The first event reached is flagged
        /// extended.
        /// </summary>
        internal static void SetParentEventExtended(Handler handler)
        {
            Event parent = handler.Event;
            while (parent == null)
            {
                handler = handler.Action.Handler;
                parent = handler.Event;
            }
            SetEventExtended(parent);
        }

        internal static void SetEventExtended(Event ev)
        {
            ev.IsExtended = true;
        }

        /// <summary>
        /// Non-reference events are fully deployable. For references, the contents are deployable
        /// when any handler subtree holds a modified node (not both reference and inherited) or any
        /// Open or Popup action. The event is deployable if it is not inherited or its contents
        /// are.
        /// </summary>
        internal static void IsDeployable(Event evt, out bool isDeployable, out bool isContentsDeployable)
        {
            #region Check empty evt

            if (evt == null)
            {
                throw new ArgumentNullException("evt");
            }
            #endregion

            #region Custom event is always deployable
            if (!evt.IsReference)
            {
                isDeployable = true;
                isContentsDeployable = true;
                return;
            }
            #endregion

            isContentsDeployable = false;

            #region Inline func
            Func<bool, bool, bool> isItemModified = (isIReference, isInherited) => !isIReference || !isInherited;

            // Declared as null first so the lambda assigned below can call itself for nested
            // handlers.
            Func<Handler, bool> isHandlerModified = null;
            #endregion

            #region Check child handlers
            isHandlerModified = (handler) =>
            {
                if (isItemModified(handler.IsReference, handler.IsInherited))
                {
                    return true;
                }
                foreach (Condition condition in handler.Conditions)
                {
                    if (isItemModified(condition.IsReference, condition.IsInherited))
                    {
                        return true;
                    }
                }
                foreach (Action action in handler.Actions)
                {
                    // Open and Popup actions make the contents deployable even when they are
                    // untouched inherited references, and this check runs before the modification
                    // test.
                    if (action.ActionType == ActionType.Open || action.ActionType == ActionType.Popup)
                    {
                        return true;
                    }
                    if (isItemModified(action.IsReference, action.IsInherited))
                    {
                        return true;
                    }
                    if (action.ActionType == ActionType.Handler && action.Handlers != null)
                    {
                        foreach (Handler nestedHandler in action.Handlers)
                        {
                            if (isHandlerModified(nestedHandler))
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            };
            #endregion

            #region Do checking
            foreach (Handler nestedHandler in evt.Handlers)
            {
                if (isHandlerModified(nestedHandler))
                {
                    isContentsDeployable = true;
                    break;
                }
            }
            #endregion

            // Event is marked as deployable if it is a custom event.
            isDeployable = !evt.IsInherited || isContentsDeployable;
        }

        /// <summary>
        /// Used by MergeSort with whatever parent it was given. A Handler climbs to its event. An
        /// Action climbs from its owning handler. An Event is flagged directly. Any other type is
        /// ignored.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private static void SetParentEventExtended<TParent>(TParent parent) where TParent : class
        {
            Handler nestedHandler = parent as Handler;
            if (nestedHandler == null)
            {
                Action action = parent as Action;
                if (action != null)
                {
                    nestedHandler = action.Handler;
                }
                else
                {
                    Event evt = parent as Event;
                    if (evt != null)
                    {
                        SetEventExtended(evt);
                    }
                }
            }
            if (nestedHandler != null)
            {
                SetParentEventExtended(nestedHandler);
            }
        }

        /// <summary>
        /// Each empty source GUID is replaced by the merge context value, and each non-empty one is
        /// kept. Example: source instance Empty and sub-form S1, with context instance V and
        /// sub-form Empty, sets InstanceGuid V and SubFormGuid S1.
        /// </summary>
        private static void ApplyInheritanceGuids(Guid instanceGuid, Guid subFormGuid, Guid sourceInstanceGuid, Guid sourceSubFormGuid, Action<Guid> setTargetInstanceGuid, Action<Guid> setTargetSubFormGuid)
        {
            if (setTargetInstanceGuid == null)
            {
                throw new ArgumentNullException("setTargetInstanceGuid");
            }
            if (setTargetSubFormGuid == null)
            {
                throw new ArgumentNullException("setTargetSubFormGuid");
            }

            if (sourceInstanceGuid.Equals(Guid.Empty))
            {
                setTargetInstanceGuid(instanceGuid);
            }
            else
            {
                setTargetInstanceGuid(sourceInstanceGuid);
            }

            if (sourceSubFormGuid.Equals(Guid.Empty))
            {
                setTargetSubFormGuid(subFormGuid);
            }
            else
            {
                setTargetSubFormGuid(sourceSubFormGuid);
            }
        }

        private static void ApplyInheritanceGuids(Guid instanceGuid, Guid subFormGuid, Guid sourceInstanceGuid, Guid sourceSubFormGuid, Guid sourceSubFormInstanceGuid, Func<Guid> getTargetInstanceGuid, Action<Guid> setTargetInstanceGuid, Action<Guid> setTargetSubFormGuid, Action<Guid> setTargetSubFormInstanceGuid, bool applySfiid = true)
        {
            if (getTargetInstanceGuid == null)
            {
                throw new ArgumentNullException("getTargetInstanceGuid");
            }
            if (setTargetInstanceGuid == null)
            {
                throw new ArgumentNullException("setTargetInstanceGuid");
            }
            if (setTargetSubFormGuid == null)
            {
                throw new ArgumentNullException("setTargetSubFormGuid");
            }
            if (setTargetSubFormInstanceGuid == null)
            {
                throw new ArgumentNullException("setTargetSubFormInstanceGuid");
            }

            if (sourceInstanceGuid.Equals(Guid.Empty))
            {
                setTargetInstanceGuid(instanceGuid);
            }
            else
            {
                setTargetInstanceGuid(sourceInstanceGuid);
            }

            if (sourceSubFormGuid.Equals(Guid.Empty))
            {
                setTargetSubFormGuid(subFormGuid);
            }
            else
            {
                setTargetSubFormGuid(sourceSubFormGuid);
            }

            if (applySfiid)
            {
                if (subFormGuid != Guid.Empty)
                {
                    if (sourceSubFormGuid == Guid.Empty)
                    {
                        Guid parentInstanceGuid = getTargetInstanceGuid();
                        if (parentInstanceGuid != Guid.Empty && parentInstanceGuid == sourceInstanceGuid)
                        {
                            setTargetInstanceGuid(Guid.Empty);
                        }

                        if (sourceInstanceGuid != Guid.Empty)
                        {
                            setTargetSubFormInstanceGuid(sourceInstanceGuid);
                        }
                    }
                }
                if (!sourceSubFormInstanceGuid.Equals(Guid.Empty))
                {
                    setTargetSubFormInstanceGuid(sourceSubFormInstanceGuid);
                }
            }
        }
        #endregion Helper methods

        /// <summary>
        /// Only Form and View containers are handled. Any other IStateContainer returns without
        /// doing anything. ignoreExecuteRights is passed only to the form path, and the view path
        /// fetches sub-views with its default.
        /// </summary>
        internal void ApplyGlobalRules(IStateContainer item, bool keepPartialExtendedRules = true, bool mergeSystemEvents = true, bool ignoreExecuteRights = true)
        {
            #region Parameter validation

            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            #endregion

            Form form = item as Form;
            if (form != null)
            {
                ApplyGlobalRules(form, keepPartialExtendedRules, mergeSystemEvents, ignoreExecuteRights);
                return;
            }

            View view = item as View;
            if (view != null)
            {
                ApplyGlobalRules(view, keepPartialExtendedRules, mergeSystemEvents);
            }
        }

        /// <summary>
        /// Starts the view recursion with both states null, which routes to the view's BaseState.
        /// </summary>
        private void ApplyGlobalRules(View view, bool keepPartialExtendedRules, bool mergeSystemEvents)
        {
            #region GlobalRules_MergeView

            if (view == null)
            {
                throw new ArgumentNullException("view");
            }
            ApplyGlobalRules(view, null, null, keepPartialExtendedRules, mergeSystemEvents);

            #endregion
        }

        /// <summary>
        /// Starts the form recursion with both states null. That entry merges view instances first,
        /// and is the only one that records the form in _appliedForms.
        /// </summary>
        private void ApplyGlobalRules(Form form, bool keepPartialExtendedRules, bool mergeSystemEvents, bool ignoreExecuteRights = true)
        {
            #region GlobalRules_MergeForm

            if (form == null)
            {
                throw new ArgumentNullException("form");
            }
            ApplyGlobalRules(form, null, null, keepPartialExtendedRules, mergeSystemEvents, ignoreExecuteRights);

            #endregion
        }

        /// <summary>
        /// For each state of the view, in this order: the parent state's events are merged in
        /// (without recursion, since children are visited here), each sub-view's and sub-form's
        /// root state is merged under its action's SubFormGuid, orphaned events are removed, and
        /// then each child state is processed with this state as its parent.
        /// </summary>
        private void ApplyGlobalRules(View view, State parentState, State targetState, bool keepPartialExtendedRules, bool mergeSystemEvents)
        {
            #region GlobalRules_MergeView2

            #region parameter validation

            if (view == null)
            {
                throw new ArgumentNullException("view");
            }
            #endregion parameter validation

            // Missing states count as Empty in the key, so the initial null/null call and the
            // BaseState call are guarded separately.
            var context = new Tuple<Guid, Guid, Guid>(view.Guid, parentState?.Guid ?? Guid.Empty, targetState?.Guid ?? Guid.Empty);
            if (_applyingViews.Contains(context))
            {
                return;
            }
            else
            {
                _applyingViews.Add(context);
            }

            if (targetState != null)
            {
                if (parentState != null)
                {
                    MergeState(parentState, targetState, Guid.Empty, Guid.Empty, false, mergeSystemEvents);
                }

                // Both lookups apply global rules to each referenced view or form before returning
                // it, so their root states are already complete when merged below.
                Dictionary<Guid, View> subViews = GetSubViews(targetState, keepPartialExtendedRules);
                Dictionary<Guid, Form> subForms = GetSubForms(targetState, keepPartialExtendedRules);

                // Apply rules on all subviews in view
                foreach (var subView in subViews)
                {
                    State subState = subView.Value.States.FindState(null);
                    // The sub-view's key is the opening action's SubFormGuid, so this is a
                    // sub-form context merge. MergeEvents therefore skips source System events and
                    // events already bound to another sub-form.
                    MergeState(subState, targetState, Guid.Empty, subView.Key, false, mergeSystemEvents);
                }

                // Apply rules on all subforms in view
                foreach (var subForm in subForms)
                {
                    State subState = subForm.Value.States.FindState(null);
                    MergeState(subState, targetState, Guid.Empty, subForm.Key, false, mergeSystemEvents);
                }

                // Remove orphaned global rules
                RemoveOrphanedEvents(view, targetState, keepPartialExtendedRules);

                foreach (var subState in targetState.States)
                {
                    ApplyGlobalRules(view, targetState, subState, keepPartialExtendedRules, mergeSystemEvents);
                }
            }
            else
            {
                State baseState = view.BaseState;
                if (baseState != null)
                {
                    ApplyGlobalRules(view, null, baseState, keepPartialExtendedRules, mergeSystemEvents);
                }
            }
            #endregion
        }

        /// <summary>
        /// Same per-state flow as the view version, with the form's own context rules used for
        /// orphan removal and execute rights passed to the view lookups. On the null-state entry,
        /// embedded view instances are first merged into BaseState, each keyed by its area item
        /// Guid.
        /// </summary>
        private void ApplyGlobalRules(Form form, State parentState, State targetState, bool keepPartialExtendedRules, bool mergeSystemEvents, bool ignoreExecuteRights = true)
        {
            #region GlobalRules_MergeForm2

            #region parameters validation
            if (form == null)
            {
                throw new ArgumentNullException("form");
            }
            #endregion parameter validation

            var context = new Tuple<Guid, Guid, Guid>(form.Guid, parentState?.Guid ?? Guid.Empty, targetState?.Guid ?? Guid.Empty);
            if (_applyingForms.Contains(context))
            {
                return;
            }
            else
            {
                _applyingForms.Add(context);
            }

            if (targetState != null)
            {
                if (parentState != null)
                {
                    MergeState(parentState, targetState, Guid.Empty, Guid.Empty, false, mergeSystemEvents);
                }

                Dictionary<Guid, View> subViews = GetSubViews(targetState, keepPartialExtendedRules, ignoreExecuteRights);
                Dictionary<Guid, Form> subForms = GetSubForms(targetState, keepPartialExtendedRules);

                // Apply rules on all subviews in form
                foreach (var subView in subViews)
                {
                    State subState = subView.Value.States.FindState(null);
                    MergeState(subState, targetState, Guid.Empty, subView.Key, false, mergeSystemEvents);
                }

                // Apply rules on all subforms in form
                foreach (var subForm in subForms)
                {
                    State subState = subForm.Value.States.FindState(null);
                    MergeState(subState, targetState, Guid.Empty, subForm.Key, false, mergeSystemEvents);
                }

                // Remove orphaned global rules
                RemoveOrphanedEvents(form, targetState, keepPartialExtendedRules, ignoreExecuteRights);

                // apply global rules on contexts
                foreach (var subState in targetState.States)
                {
                    ApplyGlobalRules(form, targetState, subState, keepPartialExtendedRules, mergeSystemEvents, ignoreExecuteRights);
                }
            }
            else
            {
                // load and apply rules on views embedded on form
                Dictionary<Guid, View> views = GetViewInstances(form, keepPartialExtendedRules, ignoreExecuteRights);

                State baseState = form.BaseState;
                if (baseState != null)
                {
                    foreach (var view in views)
                    {
                        // An embedded view is added to form.Views if the form lacks a view with
                        // that Guid, then its root state is merged non-recursively into the base
                        // state as a view instance.
                        if (!form.Views.Contains(view.Value.Guid))
                        {
                            form.Views.Add(view.Value);
                        }
                        MergeState(view.Value.States.FindState(null), baseState, view.Key, Guid.Empty, false, mergeSystemEvents);
                    }

                    ApplyGlobalRules(form, null, baseState, keepPartialExtendedRules, mergeSystemEvents, ignoreExecuteRights);
                }
            }

            // Only the outermost call, with both states null, marks the form as applied, and only
            // after its whole state tree has been processed.
            if (targetState == null && parentState == null)
            {
                if (!_appliedForms.Contains(form.Guid))
                {
                    _appliedForms.Add(form.Guid);
                }
            }
            #endregion
        }

        #region GetContexts, GetForms, GetViewInstances, GetSubForms, GetSubViews
        /// <summary>
        /// The live contexts are the form itself (Empty, Empty), each of its view-hosting area
        /// items, and the contexts reached from actions in the state. Events outside these contexts
        /// are dropped, subject to keepPartialExtendedRules.
        /// </summary>
        private void RemoveOrphanedEvents(Form form, State state, bool keepPartialExtendedRules, bool ignoreExecuteRights = true)
        {
            HashSet<Key<Guid, Guid>> eventContexts = new HashSet<Key<Guid, Guid>>();
            GetGlobalRulesContexts(form, Guid.Empty, Guid.Empty, eventContexts);
            GetGlobalRulesContexts(state, eventContexts, ignoreExecuteRights);
            RemoveOrphanedEvents(state, form.BaseState, eventContexts, keepPartialExtendedRules);
        }

        /// <summary>
        /// A view has only its own (Empty, Empty) context plus those reached from actions in the
        /// state. Sub-views are always fetched with ignoreExecuteRights true here.
        /// </summary>
        private void RemoveOrphanedEvents(View view, State state, bool keepPartialExtendedRules)
        {
            HashSet<Key<Guid, Guid>> eventContexts = new HashSet<Key<Guid, Guid>>();
            GetGlobalRulesContexts(Guid.Empty, Guid.Empty, eventContexts);
            GetGlobalRulesContexts(state, eventContexts, true);
            RemoveOrphanedEvents(state, view.BaseState, eventContexts, keepPartialExtendedRules);
        }

        /// <summary>
        /// Removes each event whose (InstanceGuid, SubFormGuid) is not a live context. With
        /// keepPartialExtendedRules set, an orphan survives only if IsExtended against the base
        /// state says it was customized. Like the MergeEvents clean-up, the index advances only
        /// when nothing is removed.
        /// </summary>
        private void RemoveOrphanedEvents(State state, State baseState, HashSet<Key<Guid, Guid>> eventContexts, bool keepPartialExtendedRules)
        {
            int i = 0;
            while (i < state.Events.Count)
            {
                Event evt = state.Events[i];

                // check if event context has rules
                if (!eventContexts.Contains(new Key<Guid, Guid>(evt.InstanceGuid, evt.SubFormGuid)))
                {
                    // check if we should remove event
                    if (!keepPartialExtendedRules || (keepPartialExtendedRules && !IsExtended(state.Events[i], baseState)))
                    {
                        state.Events.RemoveAt(i);
                        continue;
                    }
                }
                i++;
            }
        }

        /// <summary>
        /// Adds the given context, then one context per view-hosting area item of the form. Each
        /// area item context pairs the item's Guid with the same subFormGuid, so views inside a
        /// sub-form are scoped to that sub-form.
        /// </summary>
        private void GetGlobalRulesContexts(Form form, Guid instanceGuid, Guid subFormGuid, HashSet<Key<Guid, Guid>> eventContexts)
        {
            eventContexts.Add(new Key<Guid, Guid>(instanceGuid, subFormGuid));
            foreach (var panel in form.Panels)
            {
                foreach (var area in panel.Areas)
                {
                    foreach (var item in area.Items)
                    {
                        if (!item.ViewGuid.Equals(Guid.Empty))
                        {
                            eventContexts.Add(new Key<Guid, Guid>(item.Guid, subFormGuid));
                        }
                    }
                }
            }
        }

        private void GetGlobalRulesContexts(Guid instanceGuid, Guid subFormGuid, HashSet<Key<Guid, Guid>> eventContexts)
        {
            eventContexts.Add(new Key<Guid, Guid>(instanceGuid, subFormGuid));
        }

        /// <summary>
        /// Gathers every sub-action of the state first, then resolves each one. An action naming a
        /// form adds that form's contexts under the action's instance and sub-form GUIDs. An action
        /// naming a view adds its context only when the provider returns the view. An action naming
        /// both does both.
        /// </summary>
        private void GetGlobalRulesContexts(State state, HashSet<Key<Guid, Guid>> eventContexts, bool ignoreExecuteRights = true)
        {
            Queue<Action> toProcess = new Queue<Action>();
            SubFormExtensions.FindSubActions(state,
                action =>
                {
                    toProcess.Enqueue(action);
                    return false;
                }
            );
            while (toProcess.Count > 0)
            {
                var action = toProcess.Dequeue();
                Guid formGuid = action.FormGuid;
                if (!formGuid.Equals(Guid.Empty))
                {
                    var form = _infoProvider.GetForm(formGuid);
                    if (form != null)
                    {
                        GetGlobalRulesContexts(form, action.InstanceGuid, action.SubFormGuid, eventContexts);
                    }
                }
                var viewGuid = action.ViewGuid;
                if (!viewGuid.Equals(Guid.Empty))
                {
                    var view = _infoProvider.GetView(viewGuid, ignoreExecuteRights);
                    if (view != null)
                    {
                        GetGlobalRulesContexts(action.InstanceGuid, action.SubFormGuid, eventContexts);
                    }
                }
            }
        }

        /// <summary>
        /// For each non-reference sub-form action with a FormGuid, its SubFormGuid is recorded
        /// before the form is looked up, so it is flagged even if the lookup returns null. Global
        /// rules are then applied to the loaded form, and the form is returned keyed by
        /// SubFormGuid.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1054:UriParametersShouldNotBeStrings")]
        private Dictionary<Guid, Form> GetSubForms(State targetState, bool keepPartialExtendedRules)
        {
            Dictionary<Guid, Form> results = new Dictionary<Guid, Form>();
            Queue<Action> toProcess = new Queue<Action>();
            SubFormExtensions.FindSubFormActions(targetState,
                action =>
                {
                    toProcess.Enqueue(action);
                    return false;
                },
                action => !action.IsReference
            );
            while (toProcess.Count > 0)
            {
                var action = toProcess.Dequeue();
                var formGuid = action.FormGuid;
                if (!formGuid.Equals(Guid.Empty))
                {
                    _subFormGuids.Add(action.SubFormGuid);
                    var form = _infoProvider.GetForm(formGuid);
                    if (form != null)
                    {
                        // This nested run normally ends by adding the form to _appliedForms, so
                        // the block below is skipped. It runs only when the nested call returned
                        // early because that form was already being applied further up the stack.
                        // In that case the form's view instances are merged here, with recursion
                        // on.
                        ApplyGlobalRules(form, keepPartialExtendedRules, true);

                        if (!_appliedForms.Contains(form.Guid))
                        {
                            State baseState = form.States.FindState(null);
                            foreach (var view in GetViewInstances(form, keepPartialExtendedRules))
                            {
                                if (!form.Views.Contains(view.Value.Guid))
                                {
                                    form.Views.Add(view.Value);
                                }
                                MergeState(view.Value.States.FindState(null), baseState, view.Key, Guid.Empty, true, true);
                            }
                        }
                        // Dictionary.Add throws if two sub-form actions share a SubFormGuid.
                        results.Add(action.SubFormGuid, form);

                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Queues every area item whose ViewGuid is non-empty, loads each view through the
        /// provider, applies global rules to it, and keys it by the area item Guid. Items whose
        /// view lookup returns null are skipped, and a repeated area item Guid makes Add throw.
        /// </summary>
        private Dictionary<Guid, View> GetViewInstances(Form form, bool keepPartialExtendedRules, bool ignoreExecuteRights = true)
        {
            Dictionary<Guid, View> views = new Dictionary<Guid, View>();
            Queue<AreaItem> toProcess = new Queue<AreaItem>();
            foreach (Panel panel in form.Panels)
            {
                foreach (Area area in panel.Areas)
                {
                    foreach (AreaItem item in area.Items)
                    {
                        Guid viewGuid = Guid.Empty;
                        if (!viewGuid.Equals(item.ViewGuid))  //Guid.Empty
                        {
                            toProcess.Enqueue(item);
                        }
                    }
                }
            }
            while (toProcess.Count > 0)
            {
                var item = toProcess.Dequeue();
                var view = _infoProvider.GetView(item.ViewGuid, ignoreExecuteRights);
                if (view != null)
                {
                    ApplyGlobalRules(view, keepPartialExtendedRules, true);
                    views.Add(item.Guid, view);
                }
            }
            return views;
        }

        /// <summary>
        /// Mirrors GetSubForms for actions that load views. It records each SubFormGuid, applies
        /// global rules to each view the provider returns, and keys the result by SubFormGuid,
        /// where a duplicate key makes Add throw.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1054:UriParametersShouldNotBeStrings")]
        private Dictionary<Guid, View> GetSubViews(State targetState, bool keepPartialExtendedRules, bool ignoreExecuteRights = true)
        {
            Dictionary<Guid, View> results = new Dictionary<Guid, View>();
            Queue<Action> toProcess = new Queue<Action>();
            SubFormExtensions.FindSubViewActions(targetState,
                action =>
                {
                    toProcess.Enqueue(action);
                    return false;
                },
                action => !action.IsReference
            );
            while (toProcess.Count > 0)
            {
                var action = toProcess.Dequeue();
                var viewGuid = action.ViewGuid;
                if (!viewGuid.Equals(Guid.Empty))
                {
                    _subViewGuids.Add(action.SubFormGuid);
                    var view = _infoProvider.GetView(viewGuid, ignoreExecuteRights);
                    if (view != null)
                    {
                        ApplyGlobalRules(view, keepPartialExtendedRules, true);
                        results.Add(action.SubFormGuid, view);
                    }
                }
            }
            return results;
        }
        #endregion GetContexts, GetForms, GetViewInstances, GetSubForms, GetSubViews

        #region SubForm
        /// <summary>
        /// As a side effect, records the SubFormGuid of every sub-action found in the state. An
        /// action with a FormGuid goes into the sub-form set, and an action with only a ViewGuid
        /// goes into the sub-view set. Returns the state's events that carry a non-empty
        /// SubFormGuid.
        /// </summary>
        private List<Event> LoadSubFormContext(State state)
        {
            var results = new List<Event>();

            // load event subform context
            Func<Action, bool> load = action =>
            {
                Guid formGuid = action.FormGuid;
                if (!formGuid.Equals(Guid.Empty))
                {
                    if (!_subFormGuids.Contains(action.SubFormGuid))
                    {
                        _subFormGuids.Add(action.SubFormGuid);
                    }
                }
                else if (!action.ViewGuid.Equals(Guid.Empty))
                {
                    if (!_subViewGuids.Contains(action.SubFormGuid))
                    {
                        _subViewGuids.Add(action.SubFormGuid);
                    }
                }
                return false;
            };

            foreach (Event evt in state.Events)
            {
                if (!evt.SubFormGuid.Equals(Guid.Empty))
                {
                    results.Add(evt);
                }
            }

            SubFormExtensions.FindSubActions(state, load);
            return results;
        }

        /// <summary>
        /// Loading the context must come first, because the flags set below are read from the sets
        /// that LoadSubFormContext fills.
        /// </summary>
        internal void SetSubFormState(State state)
        {
            #region SubForm

            var events = LoadSubFormContext(state);
            foreach (Event evt in events)
            {
                SetSubFormState(evt);
            }
            #endregion
        }

        /// <summary>
        /// Events with an empty SubFormGuid are left untouched. IsSubView is assigned only when the
        /// event is not a sub-form, so an event that is a sub-form keeps its previous IsSubView
        /// value.
        /// </summary>
        private void SetSubFormState(Event evt)
        {
            if (!evt.SubFormGuid.Equals(Guid.Empty))
            {
                evt.IsSubForm = _subFormGuids.Contains(evt.SubFormGuid);
                if (!evt.IsSubForm)
                {
                    evt.IsSubView = _subViewGuids.Contains(evt.SubFormGuid);
                }
            }
        }

        /// <summary>
        /// Clears the provider and three of the tracking sets. ApplyGlobalRules dereferences those
        /// sets, so it can only be used on this instance before Dispose.
        /// </summary>
        public void Dispose()
        {
            _infoProvider = null;
            _applyingViews = null;
            _applyingForms = null;
            _appliedForms = null;
        }

        #endregion SubForm
        #endregion Methods
    }
}
