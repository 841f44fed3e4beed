/*
 * Merges rule trees (events with their handlers, conditions, actions, mappings and expressions)
 * from a source state into a target state, and applies inherited global rules across a form or
 * view and everything it hosts. The static Merge overloads choose the source's starting state and
 * hand each target state to MergeState, which works out whether the merge is local and calls
 * MergeEvents. MergeEvents adds reference copies of missing events, refreshes matching ones and
 * prunes orphaned references. The Create*Reference and Merge* methods recurse down the tree,
 * re-pointing instance and sub-form GUIDs through ApplyInheritanceGuids, and MergeSort keeps local
 * items in position among the references. ApplyGlobalRules walks states, resolves sub-views,
 * sub-forms and view instances through the info provider, merges their base states in and removes
 * events whose context no longer exists. Per-instance sets guard that walk against revisiting and
 * record which sub-form GUIDs belong to forms or views.
 */
using System;
using System.Collections.Generic;
using SourceCode.Forms.Authoring.Filters;

namespace SourceCode.Forms.Authoring.Eventing
{
    /// <summary>
    /// Provides helper methods for authoring logic on <see cref="Authoring"/> objects.
    /// </summary>
    public class Helper : IDisposable
    {
        /// <summary>
        /// Prefix that marks a property or mapping value as serialized source-mapping XML. Such
        /// values are parsed, re-pointed and reserialized instead of being copied verbatim.
        /// CopyProperties tests this prefix case-insensitively, while CreateMappingReference and
        /// CopyConditionProperties use the default StartsWith.
        /// </summary>
        internal const string SOURCE_PROPERTY_START_TAG = @"<Source ";
        /// <summary>
        /// CopyConditionProperties rewrites the source-mapping XML of this property only. Every
        /// other condition property is copied as is.
        /// </summary>
        private const string SERIAL_NUMBER_PROPERTY_NAME = @"SerialNumber";
        /// <summary>
        /// In CopyProperties, a property with this name (compared case-insensitively) that is not
        /// source-mapping XML is parsed as a filter, so the GUIDs in its expression can be
        /// re-pointed.
        /// </summary>
        private const string FILTER_PROPERTY_NAME = @"Filter";
        /// <summary>
        /// Resolves forms and views by GUID. Only the internal constructor sets it. The
        /// global-rules paths that look up forms or views call it without a null check, so they
        /// need an instance built with a provider.
        /// </summary>
        private IGlobalRulesInfoProvider _infoProvider;
        /// <summary>
        /// Each (view GUID, parent state GUID, target state GUID) visited by the view overload of
        /// ApplyGlobalRules, with Guid.Empty standing for a null state. A key that is already
        /// present makes the call return at once. This ends cycles between views that host each
        /// other. It also means a single Helper applies each combination at most once, because the
        /// set is never cleared.
        /// </summary>
        private HashSet<Tuple<Guid, Guid, Guid>> _applyingViews;
        /// <summary>
        /// Same guard as the view set, keyed the same way, for the form overload of
        /// ApplyGlobalRules.
        /// </summary>
        private HashSet<Tuple<Guid, Guid, Guid>> _applyingForms;
        /// <summary>
        /// Form GUIDs whose outermost ApplyGlobalRules call has finished. GetSubForms merges
        /// view-instance rules into a sub-form only while that form is absent here, which happens
        /// when the form is reached again while its own apply is still running.
        /// </summary>
        private HashSet<Guid> _appliedForms;
        /// <summary>
        /// SubFormGuid values of actions that point at a form. They are filled by GetSubForms and
        /// LoadSubFormContext. SetSubFormState(Event) flags an event as a sub-form when its
        /// SubFormGuid is in this set.
        /// </summary>
        private HashSet<Guid> _subFormGuids;
        /// <summary>
        /// SubFormGuid values of actions that point at a view. They are checked only for events
        /// that are not already flagged as sub-forms.
        /// </summary>
        private HashSet<Guid> _subViewGuids;

        /// <summary>
        /// Instantiates a new instance of the <see cref="Helper"/> class.
        /// </summary>
        public Helper()
        {
            // Both constructors end up here, so every set exists from construction onward; only
            // Dispose clears any of them.
            _applyingViews = new HashSet<Tuple<Guid, Guid, Guid>>();
            _applyingForms = new HashSet<Tuple<Guid, Guid, Guid>>();
            _appliedForms = new HashSet<Guid>();
            _subFormGuids = new HashSet<Guid>();
            _subViewGuids = new HashSet<Guid>();
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="Helper"/> class.
        /// </summary>
        /// <param name="infoProvider">The authoring info provider.</param>
        /// <exception cref="System.ArgumentNullException">The <paramref name="infoProvider"/> is <c>null</c>.</exception>
        internal Helper(IGlobalRulesInfoProvider infoProvider)
            : this()
        {
            // The internal constructor is the one that makes ApplyGlobalRules usable, so a null
            // provider is refused at construction time rather than failing later during a lookup.
            if (infoProvider == null)
                throw new ArgumentNullException(nameof(infoProvider));

            _infoProvider = infoProvider;
        }

        /// <summary>
        /// Merges one <see cref="View"/> rules to another <see cref="View"/>.
        /// This operation may be used to merge a base <see cref="View"/> and a child <see cref="View"/>.
        /// </summary>
        /// <param name="source">The parent <see cref="View"/> merge.</param>
        /// <param name="target">The child <see cref="View"/> to be merged.</param>
        /// <param name="subFormGuid">The sub-form instance GUID.</param>
        /// <param name="mergeSystemEvents">Optional. Whether to merge rules for system events. The default is <c>true</c>.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="source"/> is <c>null</c>.-OR-The <paramref name="target"/> is <c>null</c>.</exception>
        public static void Merge(View source, View target, Guid subFormGuid, bool mergeSystemEvents = true)
        {
            // Both arguments are checked before any work starts, so a null never leaves a target
            // partly merged.
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (target == null)
                throw new ArgumentNullException(nameof (target));

            // The same source state feeds every target state: whatever FindState returns for null,
            // or BaseState when that lookup gives null.
            var sourceState = source.States.FindState(null) ?? source.BaseState;

            // A fresh Helper keeps sub-form and sub-view sets from other runs out of
            // SetSubFormState. Guid.Empty as view instance plus the caller's subFormGuid puts the
            // merge in plain or sub-form context.
            var helper = new Helper();
            // Only the top-level target states are visited here, because MergeState recurses into
            // child states by default.
            foreach (State targetState in target.States)
                helper.MergeState(sourceState, targetState, Guid.Empty, subFormGuid, mergeSystemEvents: mergeSystemEvents);
        }

        /// <summary>
        /// Merges one <see cref="Form"/> rules to another <see cref="View"/>.
        /// This operation may be used to merge a base <see cref="Form"/> and a child <see cref="View"/>.
        /// </summary>
        /// <param name="source">The parent <see cref="Form"/> merge.</param>
        /// <param name="target">The child <see cref="View"/> to be merged.</param>
        /// <param name="subFormGuid">The sub-form instance GUID.</param>
        /// <param name="mergeSystemEvents">Optional. Whether to merge rules for system events. The default is <c>true</c>.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="source"/> is <c>null</c>.-OR-The <paramref name="target"/> is <c>null</c>.</exception>
        public static void Merge(Form source, View target, Guid subFormGuid, bool mergeSystemEvents = true)
        {
            // Same flow as the View-to-View overload, with a Form as the source of rules.
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (target == null)
                throw new ArgumentNullException(nameof(target));

            // The form's state from FindState(null), or its BaseState, becomes the single source
            // for every target view state.
            var sourceState = source.States.FindState(null) ?? source.BaseState;

            // One Helper serves all target states of this call, so sub-form and sub-view GUIDs
            // gathered for one state are still known for the next.
            var helper = new Helper();
            // Child states are reached through MergeState's default recursion.
            foreach (State targetState in target.States)
                helper.MergeState(sourceState, targetState, Guid.Empty, subFormGuid, mergeSystemEvents: mergeSystemEvents);
        }

        /// <summary>
        /// Merges one <see cref="Form"/> rules to another <see cref="Form"/>.
        /// This operation may be used to merge a base <see cref="Form"/> and a child <see cref="Form"/>.
        /// </summary>
        /// <param name="source">The parent <see cref="Form"/> merge.</param>
        /// <param name="target">The child <see cref="Form"/> to be merged.</param>
        /// <param name="subFormGuid">The sub-form instance GUID.</param>
        /// <param name="mergeSystemEvents">Optional. Whether to merge rules for system events. The default is <c>true</c>.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="source"/> is <c>null</c>.-OR-The <paramref name="target"/> is <c>null</c>.</exception>
        public static void Merge(Form source, Form target, Guid subFormGuid, bool mergeSystemEvents = true)
        {
            // Form-to-Form merge follows the same steps as the other Form overload.
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (target == null)
                throw new ArgumentNullException(nameof(target));

            // Source state is chosen once and reused for each top-level target state.
            var sourceState = source.States.FindState(null) ?? source.BaseState;

            // New instance per call, as in the other static overloads.
            var helper = new Helper();
            // Each top-level state of the target form gets the same source state merged in.
            foreach (State targetState in target.States)
                helper.MergeState(sourceState, targetState, Guid.Empty, subFormGuid, mergeSystemEvents: mergeSystemEvents);
        }

        /// <summary>
        /// Merges one <see cref="View"/> rules to a <see cref="Form"/> view instance.
        /// This operation may be used to merge global <see cref="View"/> rules to a <see cref="Form"/>.
        /// </summary>
        /// <param name="source">The <see cref="View"/> to merge.</param>
        /// <param name="target">The <see cref="Form"/> to be merged.</param>
        /// <param name="viewInstanceGuid">The <see cref="Form"/> view instance GUID.</param>
        /// <param name="subFormGuid">The sub-form instance GUID.</param>
        /// <param name="mergeSystemEvents">Optional. Whether to merge rules for system events. The default is <c>true</c>.</param>
        public static void Merge(View source, Form target, Guid viewInstanceGuid, Guid subFormGuid, bool mergeSystemEvents = true)
        {
            // No ArgumentException is raised here when both GUIDs are non-empty; that check
            // happens later in MergeEvents.
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (target == null)
                throw new ArgumentNullException(nameof (target));

            // Source state is chosen the same way as in the other overloads.
            var sourceState = source.States.FindState(null) ?? source.BaseState;

            // Each target state goes through the static State overload, so each gets its own
            // Helper. Passing a non-empty viewInstanceGuid together with a non-empty subFormGuid
            // makes MergeEvents throw ArgumentOutOfRangeException.
            foreach (State targetState in target.States)
                Merge(sourceState, targetState, viewInstanceGuid, subFormGuid, mergeSystemEvents: mergeSystemEvents);
        }

        /// <summary>
        /// Merges a source <see cref="State"/> rules to a target <see cref="State"/>.
        /// </summary>
        /// <param name="source">The source <see cref="State"/> to merge.</param>
        /// <param name="target">The target <see cref="State"/> to be merged.</param>
        /// <param name="viewInstanceGuid">The <see cref="View"/> instance <see cref="System.Guid"/>.</param>
        /// <param name="subFormGuid">The sub-form instance GUID.</param>
        /// <param name="mergeRecursive">Optional. Whether to merged child <see cref="State"/>s recursively. The default is <c>true</c>.</param>
        /// <param name="mergeSystemEvents">Optional. Whether to merge rules for system events. The default is <c>true</c>.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="source"/> is <c>null</c>.-OR-The <paramref name="target"/> is <c>null</c>.</exception>
        public static void Merge(State source, State target, Guid viewInstanceGuid, Guid subFormGuid, bool mergeRecursive = true, bool mergeSystemEvents = true)
        {
            // Guards match those of MergeState, which would throw the same exceptions.
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (target == null)
                throw new ArgumentNullException(nameof(target));

            // A throwaway Helper without an info provider is enough, because merging never calls
            // the provider.
            var helper = new Helper();
            helper.MergeState(source, target, viewInstanceGuid, subFormGuid, mergeRecursive, mergeSystemEvents);
        }

        /// <summary>
        /// Merges a source <see cref="State"/> rules to a target <see cref="State"/>.
        /// </summary>
        /// <param name="source">The source <see cref="State"/> to merge.</param>
        /// <param name="target">The target <see cref="State"/> to be merged.</param>
        /// <param name="viewInstanceGuid">The <see cref="View"/> instance <see cref="System.Guid"/>.</param>
        /// <param name="subFormGuid">The sub-form instance GUID.</param>
        /// <param name="mergeRecursive">Optional. Whether to merged child <see cref="State"/>s recursively. The default is <c>true</c>.</param>
        /// <param name="mergeSystemEvents">Optional. Whether to merge rules for system events. The default is <c>true</c>.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="source"/> is <c>null</c>.-OR-The <paramref name="target"/> is <c>null</c>.</exception>
        public void MergeState(State source, State target, Guid viewInstanceGuid, Guid subFormGuid, bool mergeRecursive = true, bool mergeSystemEvents = true)
        {
            // Null checks come first, before the parent chains are walked.
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (target == null)
                throw new ArgumentNullException(nameof(target));

            // Climbs to the root of the source's state tree.
            var root = source;
            while (root.ParentState != null)
                root = root.ParentState;

            // Climbs to the root of the target's state tree.
            var targetRoot = target;
            while (targetRoot.ParentState != null)
                targetRoot = targetRoot.ParentState;

            // A merge is local only within one state tree and outside a sub-form. For example,
            // merging a form's base state into one of its own child states with subFormGuid Empty
            // gives true, which enables pruneSubFormAsNormal in MergeEvents.
            var isLocal = root.Guid == targetRoot.Guid && subFormGuid.Equals(Guid.Empty);

            // Hands off to the private overload with the computed locality.
            MergeState(source, target, viewInstanceGuid, subFormGuid, isLocal, mergeRecursive, mergeSystemEvents);
        }

        #region Private Methods

        /// <summary>
        /// Merges one state's events, then optionally walks the target's child states.
        /// </summary>
        private void MergeState(State source, State target, Guid viewInstanceGuid, Guid subFormGuid, bool isLocal, bool mergeRecursive, bool mergeSystemEvents)
        {
            // Guards repeat those of the public overload because the private recursion also enters
            // here.
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (target == null)
                throw new ArgumentNullException(nameof(target));

            // Merge rules
            MergeEvents(target, source.Events, target.Events, viewInstanceGuid, subFormGuid, isLocal, mergeSystemEvents);

            // Recursively merge child states
            if (mergeRecursive)
            {
                // Each child is merged from the just-updated target, not from the original source.
                // This makes inherited rules cascade down the target tree. Children always use
                // empty GUIDs, count as local and recurse, whatever the top call passed.
                foreach (State nextTarget in target.States)
                    MergeState(target, nextTarget, Guid.Empty, Guid.Empty, true, true, mergeSystemEvents);
            }
        }

        /// <summary>
        /// Adds, refreshes and prunes target events against the source, keying each event by
        /// (definition, instance, sub-form) GUID, where empty instance or sub-form parts take the
        /// context GUIDs.
        /// </summary>
        private void MergeEvents(State parent, EventCollection source, EventCollection target, Guid viewInstanceGuid, Guid subFormGuid, bool isLocal, bool mergeSystemEvents)
        {
            // The parent state is required because new references are created for it and its form
            // supplies the view instance GUIDs.
            if (parent == null)
                throw new ArgumentNullException(nameof (parent));
            if (source == null)
                throw new ArgumentNullException(nameof (source));
            if (target == null)
                throw new ArgumentNullException(nameof (target));
            // A merge runs either for a view instance or for a sub-form, never both at once.
            if (!viewInstanceGuid.Equals(Guid.Empty) && !subFormGuid.Equals(Guid.Empty))
                throw new ArgumentOutOfRangeException(SR.GetString("ErrorViewInstanceGuidAndSubFormGuidCannotBothBeNonEmpty"));

            // Filled only in plain context (both GUIDs empty). It holds the SubFormGuid of
            // non-reference actions in the target, and Guid.Empty is included when such an action
            // has no sub-form.
            var subFormGuids = GetSubFormGuids(target, viewInstanceGuid, subFormGuid);
            // Filled only in view-instance context. It holds the sub-form GUIDs of reference
            // actions tied to this view instance.
            var viewInstanceContextSubFormGuids = GetViewInstanceSubFormGuids(target, viewInstanceGuid, subFormGuid);
            // Area item GUIDs on the parent's form that host a view. The set is empty when the
            // state has no form.
            var viewInstanceGuids = GetViewInstanceGuids(parent);

            // Target events indexed by their stored GUIDs. Dictionary.Add throws if two target
            // events share the same triple.
            var existingItems = new Dictionary<Key<Guid, Guid, Guid>, Event>(target.Count);
            // Keys here use the raw stored GUIDs. That matches source keys whose empty parts were
            // filled from the context, because a reference created earlier stored those filled
            // values.
            foreach (Event item in target)
                existingItems.Add(new Key<Guid, Guid, Guid>(item.DefinitionGuid, item.InstanceGuid, item.SubFormGuid), item);

            // Apply source rules to target
            for (var i = 0; i < source.Count; i++)
            {
                // Source events are processed in order, so new references are appended in source
                // order.
                var sourceItem = source[i];
                // System events are dropped entirely when mergeSystemEvents is false.
                if (sourceItem.EventType == EventType.System && !mergeSystemEvents)
                    continue;

                // In sub-form context, system events and events already bound to another sub-form
                // are not carried in.
                if (!subFormGuid.Equals(Guid.Empty) && (sourceItem.EventType == EventType.System || !sourceItem.SubFormGuid.Equals(Guid.Empty)))
                    continue;

                // Example of the key: with viewInstanceGuid V, a source event (D, Empty, Empty)
                // gets key (D, V, Empty), which matches a target reference stored with instance V.
                var definitionGuid = sourceItem.DefinitionGuid;
                var instanceGuid = sourceItem.InstanceGuid.Equals(Guid.Empty) ? viewInstanceGuid : sourceItem.InstanceGuid;
                var sfGuid = sourceItem.SubFormGuid.Equals(Guid.Empty) ? subFormGuid : sourceItem.SubFormGuid;
                var sourceKey = new Key<Guid, Guid, Guid>(definitionGuid, instanceGuid, sfGuid);
                // A missing key gets a new inherited reference. It is added to the index as well
                // as to the target, so a later source event with the same key merges into it
                // instead of duplicating it.
                if (!existingItems.ContainsKey(sourceKey))
                {
                    // The reference is a deep copy with re-pointed GUIDs; see
                    // CreateEventReference.
                    var inheritedItem = CreateEventReference(parent, sourceItem, viewInstanceGuid, subFormGuid);
                    existingItems.Add(sourceKey, inheritedItem);
                    target.Add(inheritedItem);
                }
                else
                {
                    // Existing entries may be local events. MergeEvent sets IsReference to true on
                    // whatever it updates.
                    var existingItem = existingItems[sourceKey];
                    MergeEvent(sourceItem, existingItem, viewInstanceGuid, subFormGuid);
                }
            }

            // Prune target rules
            var stateItems = new Dictionary<Key<Guid, Guid, Guid>, Event>(source.Count);
            // Collects every key the source still supplies; target references outside this set
            // become candidates for pruning.
            foreach (Event item in source)
            {
                // Only sub-form context filters here.
                if (!subFormGuid.Equals(Guid.Empty))
                {
                    // If we are dealing with a sub-form, then we need to exclude the parent event
                    if (item.SubFormGuid.Equals(subFormGuid))
                        continue;
                }

                // Keys are resolved exactly as in the apply loop, so the two loops agree on
                // identity.
                var definitionGuid = item.DefinitionGuid;
                var instanceGuid = item.InstanceGuid.Equals(Guid.Empty) ? viewInstanceGuid : item.InstanceGuid;
                var sfGuid = item.SubFormGuid.Equals(Guid.Empty) ? subFormGuid : item.SubFormGuid;
                var key = new Key<Guid, Guid, Guid>(definitionGuid, instanceGuid, sfGuid);
                // Add throws if two source events resolve to the same key.
                stateItems.Add(key, item);
            }

            // A manual index is needed because Remove shifts later items down; the index advances
            // only when an item stays.
            var targetIndex = 0;
            // Count is read on every pass, so removals during the loop are taken into account.
            while (targetIndex < target.Count)
            {
                // Items added by the apply loop are visited too; they always have a source key, so
                // they stay.
                var targetItem = target[targetIndex];
                // Locally authored events are never pruned, only re-flagged as sub-form or
                // sub-view.
                if (!targetItem.IsReference)
                {
                    // Refreshes IsSubForm or IsSubView from the sets gathered so far.
                    SetSubFormState(targetItem);
                    targetIndex++;
                    continue;
                }

                // Key is resolved as in the two loops above.
                var definitionGuid = targetItem.DefinitionGuid;
                var instanceGuid = targetItem.InstanceGuid.Equals(Guid.Empty) ? viewInstanceGuid : targetItem.InstanceGuid;
                var sfGuid = targetItem.SubFormGuid.Equals(Guid.Empty) ? subFormGuid : targetItem.SubFormGuid;
                var targetKey = new Key<Guid, Guid, Guid>(definitionGuid, instanceGuid, sfGuid);

                // Prune orphaned target rules
                if (!stateItems.ContainsKey(targetKey))
                {
                    // An orphaned reference is removed only if it belongs to the context being
                    // merged. Here: the view instance itself, with no sub-form.
                    var pruneViewInstance = viewInstanceGuid != Guid.Empty && targetItem.InstanceGuid == viewInstanceGuid && targetItem.SubFormGuid == Guid.Empty;
                    // The view instance, with a sub-form that reference actions in this
                    // view-instance context use.
                    var pruneViewInstanceSubForm = viewInstanceGuid != Guid.Empty && targetItem.InstanceGuid == viewInstanceGuid && targetItem.SubFormGuid != Guid.Empty && viewInstanceContextSubFormGuids.Contains(targetItem.SubFormGuid);
                    // The sub-form being merged, which is why the second loop left that sub-form's
                    // events out of the source keys.
                    var pruneSubForm = subFormGuid != Guid.Empty && targetItem.SubFormGuid == subFormGuid;
                    // Another instance that the parent's form does not host, under a sub-form used
                    // in this view-instance context.
                    var pruneOtherViewInstanceSubForm = viewInstanceGuid != Guid.Empty && targetItem.InstanceGuid != viewInstanceGuid && targetItem.SubFormGuid != Guid.Empty && viewInstanceContextSubFormGuids.Contains(targetItem.SubFormGuid) && !viewInstanceGuids.Contains(targetItem.InstanceGuid);
                    // Local merge only: the event's sub-form is not used by any local action.
                    // Example: subFormGuids {S1}; an orphan with SubFormGuid S2 is removed and one
                    // with S1 stays.
                    var pruneSubFormAsNormal = isLocal && !subFormGuids.Contains(targetItem.SubFormGuid);

                    // Orphans that match none of the five cases stay, such as references from a
                    // context this merge did not cover.
                    if (pruneOtherViewInstanceSubForm || pruneViewInstanceSubForm || pruneSubFormAsNormal || pruneViewInstance || pruneSubForm)
                    {
                        // The index stays put so the item that shifted into this slot is checked
                        // next.
                        target.Remove(targetItem);
                        continue;
                    }
                }

                // Reached for kept references, both matched and unmatched.
                targetIndex++;
            }
        }

        /// <summary>
        /// Refreshes an existing target event from its source counterpart, keeping the target
        /// object and its local content.
        /// </summary>
        internal void MergeEvent(Event source, Event target, Guid viewInstanceGuid, Guid subFormGuid)
        {
            // Both events must exist, since every field below is written onto the target.
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (target == null)
                throw new ArgumentNullException(nameof (target));

            // Identity and display fields always follow the source.
            target.EventType = source.EventType;
            target.SourceGuid = source.SourceGuid;
            target.SourceName = source.SourceName;
            target.SourceDisplayName = source.SourceDisplayName;
            target.SourceType = source.SourceType;
            target.Name = source.Name;
            // The target becomes a reference even if it was local, so the prune loop in
            // MergeEvents may later consider it.
            target.IsReference = true;
            // An inherited target takes the source's enabled flag. A non-inherited one keeps its
            // own flag and is marked extended.
            if (target.IsInherited)
                target.IsEnabled = source.IsEnabled;
            else
                SetEventExtended(target);

            // Empty source GUIDs take the context GUIDs, and non-empty ones are kept.
            ApplyInheritanceGuids(
                viewInstanceGuid,
                subFormGuid,
                source.InstanceGuid,
                source.SubFormGuid,
                i => target.InstanceGuid = i,
                s => target.SubFormGuid = s);
            // Runs after the GUIDs are set because it reads the new SubFormGuid.
            SetSubFormState(target);

            // Merge properties
            CopyProperties(source.Properties, target.Properties);

            // Merge external status
            target.IsExternal = GetIsExtended(source.IsExternal, source.IsInherited, subFormGuid, viewInstanceGuid);

            // Merge handlers
            MergeSort(target, source.Handlers, target.Handlers, viewInstanceGuid, subFormGuid);
        }

        /// <summary>
        /// Refreshes an existing handler: type, enabled state, properties, external flag, function,
        /// then conditions and actions in merged order.
        /// </summary>
        internal static void MergeHandler(Handler source, Handler target, Guid viewInstanceGuid, Guid subFormGuid)
        {
            // Both handlers are required, since MergeSort below also needs the target as parent.
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (target == null)
                throw new ArgumentNullException(nameof (target));

            // Handler type always follows the source.
            target.HandlerType = source.HandlerType;
            // A non-inherited handler keeps its enabled flag and marks its owning event extended
            // instead.
            if (target.IsInherited)
                target.IsEnabled = source.IsEnabled;
            else
                SetParentEventExtended(target);

            // Merge properties
            CopyProperties(source.Properties, target.Properties);

            // Merge external status
            target.IsExternal = GetIsExtended(source.IsExternal, source.IsInherited, subFormGuid, viewInstanceGuid);

            // Merge function
            if (source.Function != null)
            {
                // The function is rebuilt as a new reference on each merge. If the source has
                // none, the target keeps its current function.
                var function = CreateFunctionReference(target, source.Function, viewInstanceGuid, subFormGuid);
                target.Function = function;
            }

            // Merge conditions/actions
            MergeSort(target, source.Conditions, target.Conditions, viewInstanceGuid, subFormGuid);
            // Actions are merged after conditions. Each collection is sorted on its own, so local
            // items keep their positions.
            MergeSort(target, source.Actions, target.Actions, viewInstanceGuid, subFormGuid);
        }

        /// <summary>
        /// Refreshes an existing condition; its expressions are fully rebuilt from the source.
        /// </summary>
        internal static void MergeCondition(Condition source, Condition target, Guid viewInstanceGuid, Guid subFormGuid)
        {
            // Both conditions are needed, since the target's Handler is used below.
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (target == null)
                throw new ArgumentNullException(nameof (target));

            // For a non-inherited condition, the event that owns its handler is marked extended.
            if (target.IsInherited)
                target.IsEnabled = source.IsEnabled;
            else
                SetParentEventExtended(target.Handler);

            // Merge external status
            target.IsExternal = GetIsExtended(source.IsExternal, source.IsInherited, subFormGuid, viewInstanceGuid);

            // GUID rules match those for events: a non-empty source GUID wins, otherwise the
            // context GUID is used.
            ApplyInheritanceGuids(
                viewInstanceGuid,
                subFormGuid,
                source.InstanceGuid,
                source.SubFormGuid,
                i => target.InstanceGuid = i,
                s => target.SubFormGuid = s);

            // Merge serialnumber/operator/lvalue/rvalue
            CopyConditionProperties(source.Properties, target.Properties, subFormGuid, viewInstanceGuid);

            // Merge expressions
            target.Expressions.Clear();
            // Expressions are rebuilt from the source on every merge, so edits to an inherited
            // condition's expressions do not survive.
            foreach (LogicalExpression expression in source.Expressions)
            {
                // Each copy is a deep copy with re-pointed GUIDs; see CreateExpressionReference.
                var reference = CreateExpressionReference(expression, viewInstanceGuid, subFormGuid) as LogicalExpression;

                target.Expressions.Add(reference);
            }
        }

        /// <summary>
        /// Refreshes an existing action: type fields, flags, GUIDs, properties, then parameters,
        /// results and nested handlers.
        /// </summary>
        internal static void MergeAction(Action source, Action target, Guid viewInstanceGuid, Guid subFormGuid)
        {
            // Both actions are required before any field is touched.
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (target == null)
                throw new ArgumentNullException(nameof (target));

            // Type, execution and item-state fields always follow the source.
            target.ActionType = source.ActionType;
            target.ExecutionType = source.ExecutionType;
            target.ItemState = source.ItemState;
            // A non-inherited action marks the event above its handler as extended.
            if (target.IsInherited)
                target.IsEnabled = source.IsEnabled;
            else
                SetParentEventExtended(target.Handler);

            // Merge external status -- before updating sub form view instance source
            target.IsExternal = GetIsExtended(source.IsExternal, source.IsInherited, subFormGuid, viewInstanceGuid);

            // For Navigate or Focus actions with their own instance, the sub-form-instance step in
            // ApplyInheritanceGuids is skipped, so the target's SubFormInstanceGuid keeps its
            // current value.
            var mergeSourceSubForm = source.InstanceGuid != Guid.Empty && (source.ActionType == ActionType.Navigate || source.ActionType == ActionType.Focus);

            // The getter reads the target's instance after it has been set, so the sub-form step
            // can tell whether the source instance was applied.
            ApplyInheritanceGuids(
                viewInstanceGuid,
                subFormGuid,
                source.InstanceGuid,
                source.SubFormGuid,
                source.SubFormInstanceGuid,
                () => target.InstanceGuid,
                i => target.InstanceGuid = i,
                s => target.SubFormGuid = s,
                si => target.SubFormInstanceGuid = si,
                !mergeSourceSubForm);

            // Merge copy tag
            CopyProperties(source.Properties, target.Properties, viewInstanceGuid, subFormGuid);

            // Merge params
            target.Parameters.Clear();
            // Parameters are rebuilt as new references each merge, so local changes to inherited
            // mappings are replaced.
            foreach (Mapping sourceMapping in source.Parameters)
            {
                // Each mapping re-points both its source and target sides.
                var mappingReference = CreateMappingReference(target, sourceMapping, viewInstanceGuid, subFormGuid);
                target.Parameters.Add(mappingReference);
            }

            // Merge results
            target.Results.Clear();
            // Results are rebuilt the same way as parameters.
            foreach (Mapping sourceMapping in source.Results)
            {
                // Same per-mapping copy as for parameters.
                var mappingReference = CreateMappingReference(target, sourceMapping, viewInstanceGuid, subFormGuid);
                target.Results.Add(mappingReference);
            }

            // merge handlers
            MergeSort(target, source.Handlers, target.Handlers, viewInstanceGuid, subFormGuid);
        }

        #endregion

        #region Private Methods (for managing Reference types from authoring objects based on provided inheritence guid(s))

        /// <summary>
        /// Builds a new inherited, unextended event that deep-copies the source event and its
        /// handler tree for the given context.
        /// </summary>
        private Event CreateEventReference(State parent, Event item, Guid viewInstanceGuid, Guid subFormGuid)
        {
            // The parent state is only null-checked here; MergeEvents adds the result to the
            // target.
            if (parent == null)
                throw new ArgumentNullException(nameof (parent));
            if (item == null)
                throw new ArgumentNullException(nameof (item));

            // IsExtended is false because nothing local exists yet in a fresh copy.
            var reference = new Event
            {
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
            // Example: viewInstanceGuid V, source instance Empty and sub-form Empty gives a
            // reference with instance V and sub-form Empty.
            ApplyInheritanceGuids(
                viewInstanceGuid,
                subFormGuid,
                item.InstanceGuid,
                item.SubFormGuid,
                i => reference.InstanceGuid = i,
                s => reference.SubFormGuid = s);
            // Flags the reference as sub-form or sub-view from the sets known so far.
            SetSubFormState(reference);

            // Copy event properties
            CopyProperties(item.Properties, reference.Properties);

            // Copy handlers
            foreach (Handler sourceHandler in item.Handlers)
            {
                // Each handler is copied recursively with the same context GUIDs.
                var handler = CreateHandlerReference(reference, sourceHandler, viewInstanceGuid, subFormGuid);
                reference.Handlers.Add(handler);
            }

            // The caller adds the result to the collection.
            return reference;
        }

        /// <summary>
        /// Overload for handlers that belong to an event. The parent is only null-checked; the
        /// caller attaches the result.
        /// </summary>
        internal static Handler CreateHandlerReference(Event parent, Handler item, Guid viewInstanceGuid, Guid subFormGuid)
        {
            // The parent is required even though only the copy uses it indirectly.
            if (parent == null)
                throw new ArgumentNullException(nameof (parent));
            if (item == null)
                throw new ArgumentNullException(nameof (item));

            // Filled by the shared populate step.
            var reference = new Handler();
            PopulateHandlerReference(reference, item, viewInstanceGuid, subFormGuid);

            // Returned unattached.
            return reference;
        }

        /// <summary>
        /// Overload for handlers nested under a Handler-type action; otherwise the same as the
        /// event overload.
        /// </summary>
        internal static Handler CreateHandlerReference(Action parent, Handler item, Guid viewInstanceGuid, Guid subFormGuid)
        {
            // Same guard as the event overload.
            if (parent == null)
                throw new ArgumentNullException(nameof (parent));
            if (item == null)
                throw new ArgumentNullException(nameof (item));

            // New handler filled by the shared step.
            var reference = new Handler();
            PopulateHandlerReference(reference, item, viewInstanceGuid, subFormGuid);

            // Returned unattached.
            return reference;
        }

        /// <summary>
        /// Fills a new handler as an inherited reference and deep-copies its conditions, actions
        /// and function.
        /// </summary>
        private static void PopulateHandlerReference(Handler reference, Handler item, Guid viewInstanceGuid, Guid subFormGuid)
        {
            // Both handlers must exist.
            if (reference == null)
                throw new ArgumentNullException(nameof (reference));
            if (item == null)
                throw new ArgumentNullException(nameof (item));

            // Definition, enabled state and type come from the source.
            reference.DefinitionGuid = item.DefinitionGuid;
            reference.IsEnabled = item.IsEnabled;
            reference.IsReference = true;
            reference.IsInherited = true;
            reference.HandlerType = item.HandlerType;
            // See GetIsExtended for how the context turns the source's external flag into the
            // copy's.
            reference.IsExternal = GetIsExtended(item.IsExternal, item.IsInherited, subFormGuid, viewInstanceGuid);

            // Copy handler properties
            CopyProperties(item.Properties, reference.Properties);

            // Copy conditions
            foreach (Condition sourceCondition in item.Conditions)
            {
                // Conditions are copied in source order.
                var condition = CreateConditionReference(reference, sourceCondition, viewInstanceGuid, subFormGuid);
                reference.Conditions.Add(condition);
            }

            // Copy actions
            foreach (Action sourceAction in item.Actions)
            {
                // Actions are copied in source order, and nested handlers recurse through
                // CreateActionReference.
                var action = CreateActionReference(reference, sourceAction, viewInstanceGuid, subFormGuid);
                reference.Actions.Add(action);
            }

            // Copy function
            if (item.Function != null)
            {
                // A function is copied only when the source has one.
                var functionReference = CreateFunctionReference(reference, item.Function, viewInstanceGuid, subFormGuid);
                reference.Function = functionReference;
            }
        }

        /// <summary>
        /// Builds an inherited condition reference with re-pointed GUIDs, properties and
        /// deep-copied expressions.
        /// </summary>
        internal static Condition CreateConditionReference(Handler parent, Condition item, Guid viewInstanceGuid, Guid subFormGuid)
        {
            // Both the parent and the item are required.
            if (parent == null)
                throw new ArgumentNullException(nameof (parent));
            if (item == null)
                throw new ArgumentNullException(nameof (item));

            // The reference starts enabled or disabled like the source.
            var reference = new Condition
            {
                DefinitionGuid = item.DefinitionGuid,
                IsEnabled = item.IsEnabled,
                IsReference = true,
                IsInherited = true,
                IsExternal = GetIsExtended(item.IsExternal, item.IsInherited, subFormGuid, viewInstanceGuid)
            };

            // A non-empty source GUID is kept, otherwise the context GUID is used.
            ApplyInheritanceGuids(
                viewInstanceGuid,
                subFormGuid,
                item.InstanceGuid,
                item.SubFormGuid,
                i => reference.InstanceGuid = i,
                s => reference.SubFormGuid = s);

            // Copy serialnumber/operator/lvalue/rvalue
            CopyConditionProperties(item.Properties, reference.Properties, subFormGuid, viewInstanceGuid);

            // Copy expressions
            foreach (LogicalExpression expression in item.Expressions)
            {
                // Each expression is copied by XML round trip and then re-pointed.
                var expressionReference = CreateExpressionReference(expression, viewInstanceGuid, subFormGuid) as LogicalExpression;

                reference.Expressions.Add(expressionReference);
            }

            // Returned unattached.
            return reference;
        }

        /// <summary>
        /// Copies a handler function: its name, re-pointed GUIDs and deep-copied parameter
        /// expressions.
        /// </summary>
        internal static HandlerFunction CreateFunctionReference(Handler parent, HandlerFunction item, Guid viewInstanceGuid, Guid subFormGuid)
        {
            // Both arguments are required.
            if (parent == null)
                throw new ArgumentNullException(nameof(parent));
            if (item == null)
                throw new ArgumentNullException(nameof (item));

            // Only the name is copied directly; everything else is derived.
            var reference = new HandlerFunction
            {
                Name = item.Name
            };

            // Same GUID rules as the other two-GUID copies.
            ApplyInheritanceGuids(
                viewInstanceGuid,
                subFormGuid,
                item.InstanceGuid,
                item.SubFormGuid,
                i => reference.InstanceGuid = i,
                s => reference.SubFormGuid = s);

            // Copy parameters
            foreach (Expression expression in item.Parameters)
            {
                // Parameters are copied in order.
                var expressionReference = CreateExpressionReference(expression, viewInstanceGuid, subFormGuid);
                reference.Parameters.Add(expressionReference);
            }

            // The caller assigns the result to the handler.
            return reference;
        }

        /// <summary>
        /// Deep-copies an expression by XML round trip so that re-pointing GUIDs never touches the
        /// source tree.
        /// </summary>
        private static Expression CreateExpressionReference(Expression expression, Guid viewInstanceGuid, Guid subFormGuid)
        {
            // A null expression is refused before serialization.
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            // The copy shares no objects with the source.
            var reference = Expression.FromXml(expression.ToXml());
            // Changes the copy in place.
            ApplyExpressionReferencing(reference, viewInstanceGuid, subFormGuid);
            // Returns the re-pointed copy.
            return reference;
        }

        /// <summary>
        /// Walks an expression tree in place: operators, functions and value expressions recurse
        /// into their children, and property expressions are the leaves whose source GUIDs are
        /// re-pointed.
        /// </summary>
        private static void ApplyExpressionReferencing(Expression reference, Guid viewInstanceGuid, Guid subFormGuid)
        {
            // A null node is refused; each recursive call passes a child node.
            if (reference == null)
                throw new ArgumentNullException(nameof(reference));

            // Operator nodes recurse into every operand.
            var operation = reference as OperatorExpression;
            if (operation != null)
            {
                foreach (Expression operand in operation.Operands)
                    ApplyExpressionReferencing(operand, viewInstanceGuid, subFormGuid);
                return;
            }

            // Function nodes recurse into every parameter.
            var function = reference as FunctionExpression;
            if (function != null)
            {
                foreach (Expression parameter in function.Parameters)
                    ApplyExpressionReferencing(parameter, viewInstanceGuid, subFormGuid);
                return;
            }

            // Value nodes recurse into every item.
            var value = reference as ValueExpression;
            if (value != null)
            {
                foreach (Expression item in value.Items)
                    ApplyExpressionReferencing(item, viewInstanceGuid, subFormGuid);
                return;
            }

            // Any other node type is left unchanged.
            var property = reference as PropertyExpression;
            if (property != null)
            {
                var sourceApplies = true;
                // For the listed source types the source GUIDs stay as they are; every other
                // source type is re-pointed to the context.
                switch (property.SourceType)
                {
                    case PropertyExpressionSourceType.ObjectProperty:
                    case PropertyExpressionSourceType.MethodParameter:
                    case PropertyExpressionSourceType.SystemVariable:
                    case PropertyExpressionSourceType.WorkflowProcessProperty:
                    case PropertyExpressionSourceType.WorkflowProcessDataField:
                    case PropertyExpressionSourceType.WorkflowProcessXmlField:
                    case PropertyExpressionSourceType.WorkflowActivityProperty:
                    case PropertyExpressionSourceType.WorkflowActivityDataField:
                    case PropertyExpressionSourceType.WorkflowActivityXmlField:
                    case PropertyExpressionSourceType.WorkflowEventProperty:
                    case PropertyExpressionSourceType.EnvironmentField:
                    case PropertyExpressionSourceType.WorkflowActivity:
                        sourceApplies = false;
                        break;
                }

                if (sourceApplies)
                {
                    // The local copy is what the setter lambdas capture.
                    var target = property;
                    ApplyInheritanceGuids(
                        viewInstanceGuid,
                        subFormGuid,
                        target.SourceInstanceGuid,
                        target.SourceSubFormGuid,
                        i => target.SourceInstanceGuid = i,
                        s => target.SourceSubFormGuid = s);
                }
            }
        }

        /// <summary>
        /// Builds an inherited action reference with re-pointed GUIDs, copied properties, mappings
        /// and nested handlers.
        /// </summary>
        internal static Action CreateActionReference(Handler parent, Action item, Guid viewInstanceGuid, Guid subFormGuid)
        {
            // Both arguments are required.
            if (parent == null)
                throw new ArgumentNullException(nameof (parent));
            if (item == null)
                throw new ArgumentNullException(nameof (item));

            // Type fields and flags are copied from the source.
            var reference = new Action
            {
                DefinitionGuid = item.DefinitionGuid,
                ActionType = item.ActionType,
                ExecutionType = item.ExecutionType,
                ItemState = item.ItemState,
                IsEnabled = item.IsEnabled,
                IsReference = true,
                IsInherited = true,
                IsExternal = GetIsExtended(item.IsExternal, item.IsInherited, subFormGuid, viewInstanceGuid)
            };

            // View instance guid pointed at a sub-form changes to a sub-form view instance
            var mergeSourceSubForm = item.InstanceGuid != Guid.Empty && (item.ActionType == ActionType.Navigate || item.ActionType == ActionType.Focus);

            ApplyInheritanceGuids(
                viewInstanceGuid,
                subFormGuid,
                item.InstanceGuid,
                item.SubFormGuid,
                item.SubFormInstanceGuid,
                () => reference.InstanceGuid,
                i => reference.InstanceGuid = i,
                s => reference.SubFormGuid = s,
                si => reference.SubFormInstanceGuid = si,
                !mergeSourceSubForm);

            // Copy copy tag
            CopyProperties(item.Properties, reference.Properties, viewInstanceGuid, subFormGuid);

            // Copy parameters
            foreach (Mapping sourceMapping in item.Parameters)
            {
                // Parameter mappings are copied in order.
                var mapping = CreateMappingReference(reference, sourceMapping, viewInstanceGuid, subFormGuid);
                reference.Parameters.Add(mapping);
            }

            // Copy results
            foreach (Mapping sourceMapping in item.Results)
            {
                // Result mappings are copied in order.
                var mapping = CreateMappingReference(reference, sourceMapping, viewInstanceGuid, subFormGuid);
                reference.Results.Add(mapping);
            }

            // Copy handlers
            foreach (Handler sourceHandler in item.Handlers)
            {
                // Nested handlers use the Action overload of CreateHandlerReference.
                var handler = CreateHandlerReference(reference, sourceHandler, viewInstanceGuid, subFormGuid);
                reference.Handlers.Add(handler);
            }

            // Returned unattached.
            return reference;
        }

        /// <summary>
        /// Copies a mapping and re-points both its source and target sides, including
        /// source-mapping XML held in SourceValue.
        /// </summary>
        private static Mapping CreateMappingReference(Action parent, Mapping item, Guid viewInstanceGuid, Guid subFormGuid)
        {
            // Both arguments are required.
            if (parent == null)
                throw new ArgumentNullException(nameof (parent));
            if (item == null)
                throw new ArgumentNullException(nameof (item));

            // Names, paths, types and IDs of both sides are copied unchanged.
            var reference = new Mapping
            {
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
            // The source side always runs the sub-form-instance step.
            ApplyInheritanceGuids(
                viewInstanceGuid,
                subFormGuid,
                item.SourceInstanceGuid,
                item.SourceSubFormGuid,
                item.SourceSubFormInstanceGuid,
                () => reference.SourceInstanceGuid,
                i => reference.SourceInstanceGuid = i,
                s => reference.SourceSubFormGuid = s,
                si => reference.SourceSubFormInstanceGuid = si);

            // Uses the mapping's own Action, not the parent argument, to decide on the target
            // side.
            var action = item.Action;
            // For Navigate actions with a target instance, the target side skips the
            // sub-form-instance step.
            var mergeTargetSubForm = item.TargetInstanceGuid != Guid.Empty && action.ActionType == ActionType.Navigate;

            // The getter reads the target instance after it has been set.
            ApplyInheritanceGuids(
                viewInstanceGuid,
                subFormGuid,
                item.TargetInstanceGuid,
                item.TargetSubFormGuid,
                item.TargetSubFormInstanceGuid,
                () => reference.TargetInstanceGuid,
                i => reference.TargetInstanceGuid = i,
                s => reference.TargetSubFormGuid = s,
                si => reference.TargetSubFormInstanceGuid = si,
                !mergeTargetSubForm);

            // Inherit sourcevalue after the source guids have been affected
            reference.SourceValue = item.SourceValue;
            // Only values that start with the source-mapping tag are parsed; other values are kept
            // verbatim.
            if (!string.IsNullOrEmpty(item.SourceValue) && item.SourceValue.StartsWith(SOURCE_PROPERTY_START_TAG))
            {
                var sources = new SourceMappingCollection();
                sources.FromXml(item.SourceValue);
                // An XML value that yields no mappings is kept as it was.
                if (sources.Count > 0)
                {
                    foreach (SourceMapping sourceMapping in sources)
                        ApplySourceMappingReferencing(sourceMapping, viewInstanceGuid, subFormGuid, true);

                    // The value is reserialized after each mapping has been re-pointed.
                    reference.SourceValue = sources.ToXml();
                }
            }

            // Returned unattached.
            return reference;
        }

        /// <summary>
        /// Re-points one source mapping in place. handleSfiid chooses between the three-GUID form
        /// and the plain two-GUID form.
        /// </summary>
        private static void ApplySourceMappingReferencing(SourceMapping reference, Guid viewInstanceGuid, Guid subFormGuid, bool handleSfiid = false)
        {
            // A null mapping is refused.
            if (reference == null)
                throw new ArgumentNullException(nameof(reference));

            if (handleSfiid)
            {
                // The sub-form-instance step can clear the instance GUID and move it into
                // SourceSubFormInstanceGuid.
                ApplyInheritanceGuids(
                    viewInstanceGuid,
                    subFormGuid,
                    reference.SourceInstanceGuid,
                    reference.SourceSubFormGuid,
                    reference.SourceSubFormInstanceGuid,
                    () => reference.SourceInstanceGuid,
                    i => reference.SourceInstanceGuid = i,
                    s => reference.SourceSubFormGuid = s,
                    si => reference.SourceSubFormInstanceGuid = si);
            }
            else
            {
                // Leaves SourceSubFormInstanceGuid untouched; CopyConditionProperties uses this
                // path.
                ApplyInheritanceGuids(
                    viewInstanceGuid,
                    subFormGuid,
                    reference.SourceInstanceGuid,
                    reference.SourceSubFormGuid,
                    i => reference.SourceInstanceGuid = i,
                    s => reference.SourceSubFormGuid = s);
            }
        }

        /// <summary>
        /// Rebuilds target so it holds merged references in source order, with local
        /// (non-reference) target items placed after their predecessor in the old target order.
        /// </summary>
        internal static void MergeSort<TParent, TItem>(TParent parent, BaseCollection<TParent, TItem> source, BaseCollection<TParent, TItem> target, Guid viewInstanceGuid, Guid subFormGuid)
            where TParent : BaseObject
            where TItem : BaseObject, IPredecessorSortable<TItem>
        {
            if (parent == null)
                throw new ArgumentNullException(nameof (parent));
            if (source == null)
                throw new ArgumentNullException(nameof (source));
            if (target == null)
                throw new ArgumentNullException(nameof (target));
            // With both collections empty there is nothing to reorder.
            if (source.Count == 0 && target.Count == 0)
                return;

            var sourceLocal = new List<TItem>();
            var targetReferences = new List<TItem>();
            // Splits the target into inherited references and local items, keeping target order.
            foreach (TItem item in target)
            {
                if (item.IsReference)
                    targetReferences.Add(item);
                else
                    sourceLocal.Add(item);
            }

            // Any local item marks the owning event as extended.
            if (sourceLocal.Count > 0)
                SetParentEventExtended(parent);

            var temporaryLocalStorage = new List<TItem>();
            var sortedSourceCollection = new List<TItem>();
            var index = 0;
            var localExists = false;
            // Each source item is matched to the first target reference with the same
            // DefinitionGuid. With no match a new reference is made, and with a match the existing
            // one is merged. localExists is true once any match occurs.
            foreach (TItem sourceItem in source)
            {
                var targetItem = default(TItem);
                foreach (TItem item in targetReferences)
                {
                    var definitionGuid = item.DefinitionGuid;
                    if (!definitionGuid.Equals(sourceItem.DefinitionGuid))
                        continue;
                    targetItem = item;
                    break;
                }

                if (targetItem == null)
                {
                    // AsReference creates the copy for this context.
                    var reference = sourceItem.AsReference(viewInstanceGuid, subFormGuid);
                    sortedSourceCollection.Add(reference);
                }
                else
                {
                    // MergeReference updates the matched target item for this context.
                    var reference = targetItem.MergeReference(sourceItem, viewInstanceGuid, subFormGuid);
                    sortedSourceCollection.Add(reference);
                    localExists = true;
                }
            }

            // Leading local items (whose predecessor is themselves) are placed at the start of the sorted structure,
            // or appended when no merged reference exists.
            for (; index < sourceLocal.Count; index++)
            {
                // Only a target item at index 0 that has later siblings gets its own GUID from
                // FindPredecessorGuid, so normally at most the first local item passes this test.
                var localItem = sourceLocal[index];
                var localItemPredecessorGuid = FindPredecessorGuid(target, localItem);

                // The first local item that has a real predecessor ends the leading phase.
                if (localItemPredecessorGuid != localItem.DefinitionGuid)
                    break;

                // With no merged references the item is appended; otherwise it goes to the front.
                if (!localExists)
                    sortedSourceCollection.Add(localItem);
                else if (sortedSourceCollection.Count == 0)
                    sortedSourceCollection.Add(localItem);
                else
                    sortedSourceCollection.Insert(0, localItem);
            }
            // Remaining local items are inserted after their predecessor,
            // or held back until their predecessor has been placed.
            for (; index < sourceLocal.Count; index++)
            {
                // Example: target [A(ref), X(local), B(ref)], source [A, B]. X's predecessor is A,
                // which is found at index 0 of [A', B'], and X is inserted after it, giving [A',
                // X, B'].
                var localItem = sourceLocal[index];
                // This is the immediately preceding non-empty DefinitionGuid in the old target
                // order.
                var localItemPredecessorGuid = FindPredecessorGuid(target, localItem);
                var localItemPredecessorIndex = -1;
                // Searches from the end so the last matching occurrence wins.
                for (var i = sortedSourceCollection.Count - 1; i >= 0; i--)
                {
                    var sortedItemDefinitionGuid = sortedSourceCollection[i].DefinitionGuid;

                    if (sortedItemDefinitionGuid == localItemPredecessorGuid)
                    {
                        localItemPredecessorIndex = i;
                        break;
                    }
                }

                // A predecessor not placed yet means the item is held back for the final pass.
                if (localItemPredecessorIndex == -1)
                    temporaryLocalStorage.Add(localItem);
                else
                {
                    // Held-back items are inserted at the predecessor's index, which puts them
                    // ahead of it.
                    foreach (TItem item in temporaryLocalStorage)
                        sortedSourceCollection.Insert(localItemPredecessorIndex++, item);

                    temporaryLocalStorage.Clear();
                    // Goes after the last local item or the predecessor, whichever comes later, so
                    // consecutive local items keep their order.
                    for (var i = sortedSourceCollection.Count - 1; i >= 0; i--)
                    {
                        if (!sortedSourceCollection[i].IsReference || sortedSourceCollection[i].DefinitionGuid == localItemPredecessorGuid)
                        {
                            if (i == sortedSourceCollection.Count - 1)
                                sortedSourceCollection.Add(localItem);
                            else
                                sortedSourceCollection.Insert(i + 1, localItem);
                            break;
                        }
                    }
                }
            }

            // Held-back local items are inserted after their nearest existing predecessor, or at the start
            for (var i = temporaryLocalStorage.Count - 1; i >= 0; i--)
            {
                // Held-back items are placed from last to first.
                var found = false;
                var predecessorGuid = FindPredecessorGuid(target, temporaryLocalStorage[i]);
                while (!found)
                {
                    // Looks for the predecessor in the sorted list.
                    for (var index2 = sortedSourceCollection.Count - 1; index2 >= 0; index2--)
                    {
                        if (sortedSourceCollection[index2].DefinitionGuid != predecessorGuid)
                            continue;

                        sortedSourceCollection.Insert(index2 + 1, temporaryLocalStorage[i]);
                        found = true;
                        break;
                    }
                    if (found)
                        continue;

                    // When the predecessor is missing, steps back one item in the old target order
                    // and tries again.
                    var oldPredecessorGuid = predecessorGuid;
                    predecessorGuid = Guid.Empty;
                    // Stops above index 0, so a predecessor that is first in target gives
                    // Guid.Empty.
                    for (var index2 = target.Count - 1; index2 > 0; index2--)
                    {
                        if (target[index2].DefinitionGuid != oldPredecessorGuid)
                            continue;

                        predecessorGuid = target[index2 - 1].DefinitionGuid;
                        break;
                    }

                    // A found earlier GUID triggers another search of the sorted list.
                    if (predecessorGuid != Guid.Empty)
                        continue;

                    // With no placed ancestor, the item goes to the front.
                    sortedSourceCollection.Insert(0, temporaryLocalStorage[i]);
                    found = true;
                }
            }

            // This must come last, because FindPredecessorGuid and the fallback walk both read the
            // old order from target.
            target.Clear();
            foreach (TItem item in sortedSourceCollection)
                target.Add(item);
        }

        /// <summary>
        /// Returns the nearest preceding non-empty DefinitionGuid. Example: [A, B, C]: B gives A, A
        /// gives A (first with siblings), and a lone item gives Guid.Empty.
        /// </summary>
        internal static Guid FindPredecessorGuid<TParent, TItem>(BaseCollection<TParent, TItem> collection, TItem item) where TParent : BaseObject where TItem : BaseObject, IPredecessorSortable<TItem>
        {
            // Guid.Empty is also the result for a null collection or an item not found in it.
            var guid = Guid.Empty;

            if (collection != null)
            {
                // The item is found by IndexOf on the collection.
                var index = collection.IndexOf(item);
                if (index != -1)
                {
                    var predecessors = 0;
                    // guid is set only while still empty, so the first non-empty GUID going
                    // backwards wins.
                    for (var i = index - 1; i >= 0; i--)
                    {
                        if (guid.Equals(Guid.Empty))
                            guid = collection[i].DefinitionGuid;
                        predecessors++;
                    }

                    var siblings = 0;
                    // Only whether any later item exists matters.
                    for (var i = index + 1; i < collection.Count; i++)
                        siblings++;

                    // The first item with followers uses its own GUID, which MergeSort reads as
                    // leading.
                    if (predecessors == 0 && siblings > 0)
                        return item.DefinitionGuid;

                    // If every preceding GUID is empty, Guid.Empty comes back.
                    if (predecessors > 0)
                        return guid;

                    // A sole item has no predecessor.
                    return Guid.Empty;
                }
            }

            // Null collection or missing item.
            return guid;
        }

        /// <summary>
        /// Sets each source property on the target, re-pointing GUIDs inside source-mapping XML and
        /// filter expressions. Target properties absent from the source are left in place.
        /// </summary>
        private static void CopyProperties(PropertyCollection source, PropertyCollection target, Guid viewInstanceGuid = default(Guid), Guid subFormGuid = default(Guid))
        {
            // Both collections are required.
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (target == null)
                throw new ArgumentNullException(nameof(target));

            // Copying a collection onto itself does nothing.
            if (source.Equals(target))
                return;

            foreach (Property sourceProp in source)
            {
                // The raw value is used unless it is rewritten below.
                var value = sourceProp.Value;

                if (!string.IsNullOrEmpty(sourceProp.Value))
                {
                    // Source-mapping XML, matched case-insensitively.
                    if (sourceProp.Value.StartsWith(SOURCE_PROPERTY_START_TAG, StringComparison.OrdinalIgnoreCase))
                    {
                        var sources = new SourceMappingCollection();
                        sources.FromXml(sourceProp.Value);

                        // XML without mappings is kept verbatim.
                        if (sources.Count > 0)
                        {
                            foreach (SourceMapping reference in sources)
                                ApplySourceMappingReferencing(reference, viewInstanceGuid, subFormGuid, true);

                            value = sources.ToXml();
                        }
                    }
                    else if (string.Equals(sourceProp.Name, FILTER_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase))
                    {
                        // A null filter leaves the value unchanged.
                        var filter = Filters.Filter.FromXml(sourceProp.Value);
                        if (filter != null)
                        {
                            // The filter's expression is re-pointed in place before it is
                            // reserialized.
                            ApplyExpressionReferencing(filter.Expression, viewInstanceGuid, subFormGuid);
                            value = filter.ToXml();
                        }
                    }
                }

                // Name, value, name value and display value are all written.
                target.Set(sourceProp.Name, value, sourceProp.NameValue, sourceProp.DisplayValue);
            }
        }

        /// <summary>
        /// Like CopyProperties, but only a SerialNumber property holding source-mapping XML is
        /// rewritten; the rest are copied as is.
        /// </summary>
        private static void CopyConditionProperties(PropertyCollection source, PropertyCollection target, Guid subFormGuid, Guid viewInstanceGuid)
        {
            // There are no null checks or self-copy shortcut here.
            foreach (Property sourceProp in source)
            {
                var value = sourceProp.Value;

                // The tag test uses the default case-sensitive StartsWith.
                if (!string.IsNullOrEmpty(sourceProp.Value) && string.Equals(sourceProp.Name, SERIAL_NUMBER_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase) && sourceProp.Value.StartsWith(SOURCE_PROPERTY_START_TAG))
                {
                    var sources = new SourceMappingCollection();
                    sources.FromXml(sourceProp.Value);
                    // XML without mappings is kept verbatim.
                    if (sources.Count > 0)
                    {
                        foreach (SourceMapping reference in sources)
                            ApplySourceMappingReferencing(reference, viewInstanceGuid, subFormGuid);
                        // Reserialized after re-pointing without the sub-form-instance step.
                        value = sources.ToXml();
                    }
                }

                // Every property is set, rewritten or not.
                target.Set(sourceProp.Name, value, sourceProp.NameValue, sourceProp.DisplayValue);
            }
        }

        /// <summary>
        /// Examples: sub-form S gives true; view instance V with external true and inherited false
        /// gives false; with both GUIDs empty the result is isExternal.
        /// </summary>
        private static bool GetIsExtended(bool isExternal, bool isInherited, Guid subFormGuid, Guid viewInstanceGuid)
        {
            var isExtended = isExternal;

            // If this is a sub-form, it should always set itself as external
            if (!subFormGuid.Equals(Guid.Empty))
                isExtended = true;
            // If this is a view instance, it should only set itself as external if it is inherited
            else if (!viewInstanceGuid.Equals(Guid.Empty))
                isExtended = isExternal & isInherited;

            // The result feeds each copy's IsExternal.
            return isExtended;
        }

        /// <summary>
        /// Collects the SubFormGuid of non-reference actions, in plain context only.
        /// </summary>
        private static HashSet<Guid> GetSubFormGuids(EventCollection target, Guid viewInstanceGuid, Guid subFormGuid)
        {
            var results = new HashSet<Guid>();

            // In other contexts the set is empty, and it is only used when isLocal is true.
            if (viewInstanceGuid.Equals(Guid.Empty) && subFormGuid.Equals(Guid.Empty))
            {
                target.FindSubActions(action =>
                {
                    results.Add(action.SubFormGuid);
                    // The callback only records the GUID and returns false.
                    return false;
                }, action => !action.IsReference);
            }

            // May hold Guid.Empty.
            return results;
        }

        /// <summary>
        /// Collects the sub-form GUIDs of reference actions with a sub-form whose parent event has
        /// none, where the action or its event belongs to the view instance.
        /// </summary>
        private static HashSet<Guid> GetViewInstanceSubFormGuids(EventCollection target, Guid viewInstanceGuid, Guid subFormGuid)
        {
            var results = new HashSet<Guid>();

            // Filled only in view-instance context.
            if (viewInstanceGuid != Guid.Empty && subFormGuid == Guid.Empty)
            {
                target.FindSubActions(action =>
                {
                    var hasInstanceGuid = action.InstanceGuid != Guid.Empty && action.InstanceGuid == viewInstanceGuid;
                    // The parent event's instance counts as well as the action's own.
                    var parentEvent = action.GetParentEvent();
                    var parentEventInstanceGuid = parentEvent.InstanceGuid != Guid.Empty && parentEvent.InstanceGuid == viewInstanceGuid;
                    if (hasInstanceGuid || parentEventInstanceGuid)
                        results.Add(action.SubFormGuid);
                    return false;
                }, action => action.GetParentEvent().SubFormGuid.Equals(Guid.Empty) && action.IsReference && action.SubFormGuid != Guid.Empty);
            }

            // Used by two of the prune cases in MergeEvents.
            return results;
        }

        /// <summary>
        /// Returns the GUIDs of the area items (not the views) that host a view on the state's
        /// form.
        /// </summary>
        private static HashSet<Guid> GetViewInstanceGuids(State state)
        {
            var results = new HashSet<Guid>();

            // States without a form give an empty set.
            if (state.Form != null)
            {
                foreach (Panel panel in state.Form.Panels)
                    foreach (Area area in panel.Areas)
                        foreach (AreaItem item in area.Items)
                        {
                            if (item.ViewGuid != Guid.Empty)
                                results.Add(item.Guid);
                        }
            }

            return results;
        }

        /// <summary>
        /// True if the event is flagged as extended, or if any node in its tree is not an inherited
        /// reference. The tree covers handlers, their conditions and actions, and handlers nested
        /// under Handler-type actions.
        /// </summary>
        internal static bool IsExtended(Event evt)
        {
            // evt must not be null.
            ThrowHelper.CheckNull(nameof (evt), evt);

            if (evt.IsExtended)
                return true;

            // A local or non-inherited event counts as extended.
            if (!evt.IsReference || !evt.IsInherited)
                return true;

            // Handlers are checked breadth-first through a queue.
            var queue = new Queue<Handler>();
            foreach (Handler handler in evt.Handlers)
                queue.Enqueue(handler);

            while (queue.Count > 0)
            {
                var handler = queue.Dequeue();
                if (!handler.IsReference || !handler.IsInherited)
                    return true;

                foreach (Condition condition in handler.Conditions)
                {
                    if (!condition.IsReference || !condition.IsInherited)
                        return true;
                }

                foreach (Action action in handler.Actions)
                {
                    if (!action.IsReference || !action.IsInherited)
                        return true;

                    // Only Handler-type actions lead to nested handlers.
                    if (action.ActionType != ActionType.Handler || action.Handlers == null)
                        continue;

                    foreach (Handler h in action.Handlers)
                        queue.Enqueue(h);
                }
            }
            // Every node is an inherited reference.
            return false;
        }

        /// <summary>
        /// True if evt is flagged as extended. Otherwise the first event with the same definition
        /// in a different baseState is checked with the tree test. evt's own tree is not inspected.
        /// </summary>
        internal static bool IsExtended(Event evt, State baseState)
        {
            // evt must not be null.
            ThrowHelper.CheckNull(nameof (evt), evt);

            if (evt.IsExtended)
                return true;

            // When baseState is evt's own state, or null, only the flag counts.
            if (baseState != null && !ReferenceEquals(baseState, evt.State))
            {
                foreach (Event item in baseState.Events)
                {
                    if (item.DefinitionGuid == evt.DefinitionGuid)
                        return IsExtended(item);
                }
            }
            // No counterpart in the base state means not extended.
            return false;
        }

        /// <summary>
        /// Climbs handler to owning action to that action's handler until an event is reached, then
        /// flags it. The chain must end at an event.
        /// </summary>
        internal static void SetParentEventExtended(Handler handler)
        {
            var evt = handler.Event;
            while (evt == null)
            {
                handler = handler.Action.Handler;
                evt = handler.Event;
            }
            // Only the top event is flagged.
            SetEventExtended(evt);
        }

        /// <summary>
        /// Sets the event's extended flag.
        /// </summary>
        internal static void SetEventExtended(Event ev)
        {
            ev.IsExtended = true;
        }

        /// <summary>
        /// A local event is fully deployable. A reference's contents are deployable when any
        /// handler subtree contains a non-inherited-reference item or any Open or Popup action. The
        /// event itself is deployable when it is not inherited or its contents are.
        /// </summary>
        internal static void IsDeployable(Event evt, out bool isDeployable, out bool isContentsDeployable)
        {
            if (evt == null)
                throw new ArgumentNullException(nameof (evt));

            // Local events need no inspection.
            if (!evt.IsReference)
            {
                isDeployable = true;
                isContentsDeployable = true;
                return;
            }

            isContentsDeployable = false;

            // An item counts as changed when it is not a reference or not inherited.
            var isItemModified = new Func<bool, bool, bool>((isIReference, isInherited) => !isIReference || !isInherited);
            // Declared first so the lambda can call itself for nested handlers.
            Func<Handler, bool> onIsHandlerModified = null;
            onIsHandlerModified = new Func<Handler, bool>(handler =>
            {
                if (isItemModified(handler.IsReference, handler.IsInherited))
                    return true;

                foreach (Condition condition in handler.Conditions)
                {
                    if (isItemModified(condition.IsReference, condition.IsInherited))
                        return true;
                }

                foreach (Action action in handler.Actions)
                {
                    // Open or Popup actions count even when they are inherited references.
                    if (action.ActionType == ActionType.Open || action.ActionType == ActionType.Popup)
                        return true;

                    if (isItemModified(action.IsReference, action.IsInherited))
                        return true;

                    // Recurses into handlers nested under Handler-type actions.
                    if ((action.ActionType == ActionType.Handler) && (action.Handlers != null))
                    {
                        foreach (Handler actionHandler in action.Handlers)
                        {
                            if (onIsHandlerModified(actionHandler))
                                return true;
                        }
                    }
                }

                return false;
            });

            // Stops at the first handler that qualifies.
            foreach (Handler handler in evt.Handlers)
            {
                if (onIsHandlerModified(handler))
                {
                    isContentsDeployable = true;
                    break;
                }
            }

            // Non-short-circuit OR of two bools, same result as ||.
            isDeployable = !evt.IsInherited | isContentsDeployable;
        }

        /// <summary>
        /// Dispatches on the parent type: a handler climbs to its event, an action uses its own
        /// handler, an event is flagged directly, and other types do nothing.
        /// </summary>
        private static void SetParentEventExtended<TParent>(TParent parent) where TParent : BaseObject
        {
            // MergeSort passes events, handlers or actions here.
            var handler = parent as Handler;
            if (handler == null)
            {
                var action = parent as Action;
                if (action != null)
                    handler = action.Handler;
                else
                {
                    var evt = parent as Event;
                    if (evt != null)
                        SetEventExtended(evt);
                }
            }
            // Climbs from the handler to its event.
            if (handler != null)
                SetParentEventExtended(handler);
        }

        private static void ApplyInheritanceGuids(Guid instanceGuid, Guid subFormGuid, Guid sourceInstanceGuid, Guid sourceSubFormGuid, Action<Guid> setTargetInstanceGuid, Action<Guid> setTargetSubFormGuid)
        {
            // Both setters are required.
            if (setTargetInstanceGuid == null)
                throw new ArgumentNullException(nameof (setTargetInstanceGuid));
            if (setTargetSubFormGuid == null)
                throw new ArgumentNullException(nameof (setTargetSubFormGuid));

            // Instance first, then sub-form.
            if (sourceInstanceGuid == Guid.Empty)
                setTargetInstanceGuid(instanceGuid);
            else
                setTargetInstanceGuid(sourceInstanceGuid);

            if (sourceSubFormGuid == Guid.Empty)
                setTargetSubFormGuid(subFormGuid);
            else
                setTargetSubFormGuid(sourceSubFormGuid);
        }

        /// <summary>
        /// Same as the two-GUID form, plus the sub-form-instance step. In sub-form context, when
        /// the source had no sub-form of its own, a non-empty source instance moves from
        /// InstanceGuid to SubFormInstanceGuid.
        /// </summary>
        private static void ApplyInheritanceGuids(Guid instanceGuid, Guid subFormGuid, Guid sourceInstanceGuid, Guid sourceSubFormGuid, Guid sourceSubFormInstanceGuid, Func<Guid> getTargetInstanceGuid, Action<Guid> setTargetInstanceGuid, Action<Guid> setTargetSubFormGuid, Action<Guid> setTargetSubFormInstanceGuid, bool applySfiid = true)
        {
            // All four delegates are required.
            if (getTargetInstanceGuid == null)
                throw new ArgumentNullException(nameof (getTargetInstanceGuid));
            if (setTargetInstanceGuid == null)
                throw new ArgumentNullException(nameof (setTargetInstanceGuid));
            if (setTargetSubFormGuid == null)
                throw new ArgumentNullException(nameof (setTargetSubFormGuid));
            if (setTargetSubFormInstanceGuid == null)
                throw new ArgumentNullException(nameof (setTargetSubFormInstanceGuid));

            if (sourceInstanceGuid == Guid.Empty)
                setTargetInstanceGuid(instanceGuid);
            else
                setTargetInstanceGuid(sourceInstanceGuid);

            if (sourceSubFormGuid == Guid.Empty)
                setTargetSubFormGuid(subFormGuid);
            else
                setTargetSubFormGuid(sourceSubFormGuid);

            // Callers pass false to leave SubFormInstanceGuid untouched.
            if (!applySfiid)
                return;

            if (subFormGuid != Guid.Empty && sourceSubFormGuid == Guid.Empty)
            {
                // The value just set is read back; it equals a non-empty source instance only when
                // that instance was kept.
                var currentSourceInstanceGuid = getTargetInstanceGuid();
                if (currentSourceInstanceGuid != Guid.Empty && currentSourceInstanceGuid == sourceInstanceGuid)
                    setTargetInstanceGuid(Guid.Empty);
                if (sourceInstanceGuid != Guid.Empty)
                    setTargetSubFormInstanceGuid(sourceInstanceGuid);
            }

            // The source's own sub-form instance takes priority and is applied last.
            if (sourceSubFormInstanceGuid != Guid.Empty)
                setTargetSubFormInstanceGuid(sourceSubFormInstanceGuid);
        }

        /// <summary>
        /// Sends forms and views to their overloads; other IStateContainer types are ignored.
        /// ignoreExecuteRights applies to forms only.
        /// </summary>
        internal void ApplyGlobalRules(IStateContainer item, bool keepPartialExtendedRules = true, bool mergeSystemEvents = true, bool ignoreExecuteRights = true)
        {
            // A null item is refused.
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            var form = item as Form;
            if (form != null)
                ApplyGlobalRules(form, keepPartialExtendedRules, mergeSystemEvents, ignoreExecuteRights);
            else
            {
                var view = item as View;
                if (view != null)
                    ApplyGlobalRules(view, keepPartialExtendedRules, mergeSystemEvents);
            }
        }

        /// <summary>
        /// Starts the view walk with no parent and no target state.
        /// </summary>
        private void ApplyGlobalRules(View view, bool keepPartialExtendedRules, bool mergeSystemEvents)
        {
            if (view == null)
                throw new ArgumentNullException(nameof(view));

            // A null target state makes the walk begin at BaseState.
            ApplyGlobalRules(view, null, null, keepPartialExtendedRules, mergeSystemEvents);
        }

        /// <summary>
        /// Starts the form walk with no parent and no target state.
        /// </summary>
        private void ApplyGlobalRules(Form form, bool keepPartialExtendedRules, bool mergeSystemEvents, bool ignoreExecuteRights = true)
        {
            if (form == null)
                throw new ArgumentNullException(nameof(form));

            // With a null target state, view instances are merged first.
            ApplyGlobalRules(form, null, null, keepPartialExtendedRules, mergeSystemEvents, ignoreExecuteRights);
        }

        /// <summary>
        /// Applies global rules to one view state and then to its children: parent rules,
        /// sub-views, sub-forms, orphan pruning, recursion.
        /// </summary>
        private void ApplyGlobalRules(View view, State parentState, State targetState, bool keepPartialExtendedRules, bool mergeSystemEvents)
        {
            if (view == null)
                throw new ArgumentNullException(nameof(view));

            // A null state counts as Guid.Empty in the key.
            var key = new Tuple<Guid, Guid, Guid>(view.Guid, parentState?.Guid ?? Guid.Empty, targetState?.Guid ?? Guid.Empty);
            if (_applyingViews.Contains(key))
                return;

            // Marked before any work so re-entry stops at once.
            _applyingViews.Add(key);

            // Apply view rules to existing view states
            if (targetState != null)
            {
                // Apply merge base state rules to target state
                if (parentState != null)
                    MergeState(parentState, targetState, Guid.Empty, Guid.Empty, false, mergeSystemEvents);

                // Resolving sub-views and sub-forms applies their own global rules first.
                var subViews = GetSubViews(targetState, keepPartialExtendedRules);
                var subForms = GetSubForms(targetState, keepPartialExtendedRules);

                // Apply parent state sub views to base state
                foreach (KeyValuePair<Guid, View> itemView in subViews)
                {
                    // Requires FindState(null) to return a state, otherwise MergeState throws.
                    var subViewState = itemView.Value.States.FindState(null);
                    // The sub-view's rules merge in sub-form context under the action's
                    // SubFormGuid.
                    MergeState(subViewState, targetState, Guid.Empty, itemView.Key, false, mergeSystemEvents);
                }

                // Apply parent state sub forms to base state
                foreach (KeyValuePair<Guid, Form> itemForm in subForms)
                {
                    var baseState = itemForm.Value.States.FindState(null);
                    // Same for sub-forms, keyed by the action's SubFormGuid.
                    MergeState(baseState, targetState, Guid.Empty, itemForm.Key, false, mergeSystemEvents);
                }

                // Pruning runs after all merges.
                RemoveOrphanedEvents(view, targetState, keepPartialExtendedRules);

                foreach (State nextStateItem in targetState.States)
                    ApplyGlobalRules(view, targetState, nextStateItem, keepPartialExtendedRules, mergeSystemEvents);
                // Children are handled by the recursion, which merges this state into each child.
                return;
            }

            // Apply view rules to merge base states
            var mergeBaseState = view.BaseState;
            // A view without a base state gets no work.
            if (mergeBaseState != null)
                ApplyGlobalRules(view, null, mergeBaseState, keepPartialExtendedRules, mergeSystemEvents);
        }

        /// <summary>
        /// Same walk for forms. On the first call the view instances' rules are merged into the
        /// base state under their area item GUIDs.
        /// </summary>
        private void ApplyGlobalRules(Form form, State parentState, State targetState, bool keepPartialExtendedRules, bool mergeSystemEvents, bool ignoreExecuteRights = true)
        {
            if (form == null)
                throw new ArgumentNullException(nameof(form));

            // Keyed the same way as views.
            var key = new Tuple<Guid, Guid, Guid>(form.Guid, parentState?.Guid ?? Guid.Empty, targetState?.Guid ?? Guid.Empty);
            if (_applyingForms.Contains(key))
                return;

            // Marked before any work.
            _applyingForms.Add(key);

            // Apply form rules to existing form states
            if (targetState != null)
            {
                // Apply form local state rules to sub forms
                if (parentState != null)
                    MergeState(parentState, targetState, Guid.Empty, Guid.Empty, false, mergeSystemEvents);

                // ignoreExecuteRights reaches only the view lookups.
                var subViews = GetSubViews(targetState, keepPartialExtendedRules, ignoreExecuteRights);
                var subForms = GetSubForms(targetState, keepPartialExtendedRules);

                // Apply parent state sub views to base state
                foreach (KeyValuePair<Guid, View> itemView in subViews)
                {
                    var subViewState = itemView.Value.States.FindState(null);
                    // Sub-views merge under their SubFormGuid.
                    MergeState(subViewState, targetState, Guid.Empty, itemView.Key, false, mergeSystemEvents);
                }

                // Apply parent state sub forms to base state
                foreach (KeyValuePair<Guid, Form> itemForm in subForms)
                {
                    var baseState = itemForm.Value.States.FindState(null);
                    // Sub-forms merge under their SubFormGuid.
                    MergeState(baseState, targetState, Guid.Empty, itemForm.Key, false, mergeSystemEvents);
                }

                // Valid contexts include the form's view area items.
                RemoveOrphanedEvents(form, targetState, keepPartialExtendedRules, ignoreExecuteRights);

                foreach (State nextitem in targetState.States)
                    ApplyGlobalRules(form, targetState, nextitem, keepPartialExtendedRules, mergeSystemEvents, ignoreExecuteRights);
            }
            else
            {
                // Each hosted view gets its global rules applied before it is merged.
                var viewInstances = GetViewInstances(form, keepPartialExtendedRules, ignoreExecuteRights);

                // For each top-level/base state item, apply parent view rules directly
                var baseState = form.BaseState;
                if (baseState != null)
                {
                    foreach (KeyValuePair<Guid, View> viewInstance in viewInstances)
                        MergeState(viewInstance.Value.States.FindState(null), baseState, viewInstance.Key, Guid.Empty, false, mergeSystemEvents);
                    // The recursion key has the base state GUID, so it differs from this call's
                    // key.
                    ApplyGlobalRules(form, null, baseState, keepPartialExtendedRules, mergeSystemEvents, ignoreExecuteRights);
                }
            }

            // Only the outermost call, and only after its full walk, records the form as applied.
            if (targetState == null && parentState == null)
            {
                if (!_appliedForms.Contains(form.Guid))
                    _appliedForms.Add(form.Guid);
            }
        }

        /// <summary>
        /// Valid contexts for a form are (Empty, Empty), each view area item, and those reached
        /// through actions in the state.
        /// </summary>
        private void RemoveOrphanedEvents(Form form, State state, bool keepPartialExtendedRules, bool ignoreExecuteRights = true)
        {
            // Get valid event contexts
            var eventContexts = new HashSet<Key<Guid, Guid>>();
            GetGlobalRulesContexts(form, Guid.Empty, Guid.Empty, eventContexts);
            GetGlobalRulesContexts(state, eventContexts, ignoreExecuteRights);

            // Pruning compares against the form's base state.
            RemoveOrphanedEvents(state, form.BaseState, eventContexts, keepPartialExtendedRules);
        }

        /// <summary>
        /// For a view, valid contexts are (Empty, Empty) and those reached through actions.
        /// </summary>
        private void RemoveOrphanedEvents(View view, State state, bool keepPartialExtendedRules)
        {
            // Get valid event contexts
            var eventContexts = new HashSet<Key<Guid, Guid>>();
            GetGlobalRulesContexts(Guid.Empty, Guid.Empty, eventContexts);
            GetGlobalRulesContexts(state, eventContexts, true);

            // Pruning compares against the view's base state.
            RemoveOrphanedEvents(state, view.BaseState, eventContexts, keepPartialExtendedRules);
        }

        /// <summary>
        /// Removes an event whose (instance, sub-form) context is not valid, unless
        /// keepPartialExtendedRules is set and IsExtended against the base state is true.
        /// </summary>
        private void RemoveOrphanedEvents(State state, State baseState, HashSet<Key<Guid, Guid>> eventContexts, bool keepPartialExtendedRules)
        {
            // Remove orphaned events
            var i = 0;
            // The index advances only when an event stays.
            while (i < state.Events.Count)
            {
                var evt = state.Events[i];
                // Example: keep true and context (I, S) missing; the event stays only if its
                // base-state counterpart is extended.
                if (!eventContexts.Contains(new Key<Guid, Guid>(evt.InstanceGuid, evt.SubFormGuid))
                    && (!keepPartialExtendedRules || keepPartialExtendedRules && !IsExtended(state.Events[i], baseState)))
                    state.Events.RemoveAt(i);
                else
                    i++;
            }
        }

        /// <summary>
        /// Adds the given context, plus each view area item under the given sub-form.
        /// </summary>
        private void GetGlobalRulesContexts(Form form, Guid instanceGuid, Guid subFormGuid, HashSet<Key<Guid, Guid>> eventContexts)
        {
            eventContexts.Add(new Key<Guid, Guid>(instanceGuid, subFormGuid));

            foreach (Panel panel in form.Panels)
            {
                foreach (Area area in panel.Areas)
                {
                    foreach (AreaItem item in area.Items)
                    {
                        // Area items without a view add nothing.
                        var viewGuid = item.ViewGuid;
                        if (viewGuid.Equals(Guid.Empty))
                            continue;

                        // Keyed by the area item's own GUID.
                        eventContexts.Add(new Key<Guid, Guid>(item.Guid, subFormGuid));
                    }
                }
            }
        }

        /// <summary>
        /// Adds a single context.
        /// </summary>
        private void GetGlobalRulesContexts(Guid instanceGuid, Guid subFormGuid, HashSet<Key<Guid, Guid>> eventContexts)
        {
            eventContexts.Add(new Key<Guid, Guid>(instanceGuid, subFormGuid));
        }

        /// <summary>
        /// Adds contexts reached through actions: a form target adds its area items, a view target
        /// adds the action's own context.
        /// </summary>
        private void GetGlobalRulesContexts(State state, HashSet<Key<Guid, Guid>> eventContexts, bool ignoreExecuteRights = true)
        {
            var toProcess = new Queue<Action>();
            // Passes a null predicate and true as the third argument.
            state.FindSubActions(action =>
            {
                toProcess.Enqueue(action);
                return false;
            }, null, true);

            while (toProcess.Count > 0)
            {
                var action = toProcess.Dequeue();
                // Form targets that resolve add their own contexts.
                var formGuid = action.FormGuid;
                if (!formGuid.Equals(Guid.Empty))
                {
                    // Event contexts are tagged with the GUID of the form area item instance
                    // - Target instance guids need to be applied to the *action* itself
                    var form = _infoProvider.GetForm(formGuid);
                    if (form != null)
                        GetGlobalRulesContexts(form, action.InstanceGuid, action.SubFormGuid, eventContexts);
                }

                // Actions without a view end here.
                var viewGuid = action.ViewGuid;
                if (viewGuid.Equals(Guid.Empty))
                    continue;

                // A view that does not resolve adds nothing.
                var view = _infoProvider.GetView(viewGuid, ignoreExecuteRights);
                if (view != null)
                    GetGlobalRulesContexts(action.InstanceGuid, action.SubFormGuid, eventContexts);
            }
        }

        /// <summary>
        /// Resolves non-reference sub-form actions to forms, keyed by SubFormGuid, applying each
        /// form's global rules along the way.
        /// </summary>
        private Dictionary<Guid, Form> GetSubForms(State targetState, bool keepPartialExtendedRules)
        {
            var subForms = new Dictionary<Guid, Form>();
            var toProcess = new Queue<Action>();
            // Actions are queued first and processed afterwards.
            targetState.FindSubFormActions(action =>
            {
                toProcess.Enqueue(action);
                return false;
            }, action => !action.IsReference);

            while (toProcess.Count > 0)
            {
                var action = toProcess.Dequeue();
                var formGuid = action.FormGuid;
                // Actions without a form are skipped.
                if (formGuid.Equals(Guid.Empty))
                    continue;

                // Recorded before resolution, so it happens even if the form does not resolve.
                _subFormGuids.Add(action.SubFormGuid);

                // Lookups go through the provider.
                var form = _infoProvider.GetForm(formGuid);
                if (form == null)
                    continue;

                // Apply global rules to the form
                ApplyGlobalRules(form, keepPartialExtendedRules, true);

                // Merge view instance rules into the form when not yet applied
                if (!_appliedForms.Contains(form.Guid))
                {
                    // The form's state from FindState(null) receives the instance rules.
                    var formState = form.States.FindState(null);
                    var viewInstances = GetViewInstances(form, keepPartialExtendedRules);
                    foreach (KeyValuePair<Guid, View> viewInstance in viewInstances)
                        MergeState(viewInstance.Value.States.FindState(null), formState, viewInstance.Key, Guid.Empty);
                }

                // Dictionary.Add throws if two actions share a SubFormGuid.
                subForms.Add(action.SubFormGuid, form);
            }

            // Keyed by sub-form GUID.
            return subForms;
        }

        /// <summary>
        /// Maps each view-hosting area item's GUID to its resolved view, applying the view's global
        /// rules first.
        /// </summary>
        private Dictionary<Guid, View> GetViewInstances(Form form, bool keepPartialExtendedRules, bool ignoreExecuteRights = true)
        {
            var viewInstances = new Dictionary<Guid, View>();
            var toProcess = new Queue<AreaItem>();

            // Find all view instances
            foreach (Panel panel in form.Panels)
            foreach (Area area in panel.Areas)
            foreach (AreaItem item in area.Items)
            {
                // Only items that hold a view are queued.
                var viewGuid = item.ViewGuid;
                if (!viewGuid.Equals(Guid.Empty))
                    toProcess.Enqueue(item);
            }

            // Apply view global rules to each view instance
            while (toProcess.Count > 0)
            {
                var item = toProcess.Dequeue();
                // ignoreExecuteRights is passed on to the lookup.
                var view = _infoProvider.GetView(item.ViewGuid, ignoreExecuteRights);
                if (view == null)
                    continue;

                // Apply global rules to the view
                ApplyGlobalRules(view, keepPartialExtendedRules, true);

                // Dictionary.Add throws on a duplicate area item GUID.
                viewInstances.Add(item.Guid, view);
            }

            // Views that do not resolve are left out.
            return viewInstances;
        }

        /// <summary>
        /// Resolves non-reference sub-view actions to views, keyed by SubFormGuid.
        /// </summary>
        private Dictionary<Guid, View> GetSubViews(State targetState, bool keepPartialExtendedRules, bool ignoreExecuteRights = true)
        {
            var subViews = new Dictionary<Guid, View>();
            var toProcess = new Queue<Action>();
            // Actions are queued first and processed afterwards.
            targetState.FindSubViewActions(action =>
            {
                toProcess.Enqueue(action);
                return false;
            }, action => !action.IsReference);

            while (toProcess.Count > 0)
            {
                var action = toProcess.Dequeue();
                var viewGuid = action.ViewGuid;
                // Actions without a view are skipped.
                if (viewGuid.Equals(Guid.Empty))
                    continue;

                // Recorded even if the view does not resolve.
                _subViewGuids.Add(action.SubFormGuid);

                // ignoreExecuteRights is passed on to the lookup.
                var view = _infoProvider.GetView(viewGuid, ignoreExecuteRights);
                if (view == null)
                    continue;

                // Apply global rules to the view
                ApplyGlobalRules(view, keepPartialExtendedRules, true);

                // Dictionary.Add throws if two actions share a SubFormGuid.
                subViews.Add(action.SubFormGuid, view);
            }

            // Keyed by sub-form GUID.
            return subViews;
        }

        /// <summary>
        /// Returns the events that have a sub-form and records sub-form and sub-view GUIDs from
        /// every sub-action.
        /// </summary>
        private List<Event> LoadSubFormContext(State state)
        {
            var subFormEvents = new List<Event>();
            foreach (Event evt in state.Events)
            {
                // Only events with a non-empty SubFormGuid are returned.
                if (!evt.SubFormGuid.Equals(Guid.Empty))
                    subFormEvents.Add(evt);
            }

            state.FindSubActions(action =>
            {
                var subFormInstanceGuid = action.FormGuid;
                // A FormGuid marks a sub-form, otherwise a ViewGuid marks a sub-view.
                if (!subFormInstanceGuid.Equals(Guid.Empty))
                {
                    if (!_subFormGuids.Contains(action.SubFormGuid))
                        _subFormGuids.Add(action.SubFormGuid);
                }
                else
                {
                    var subViewInstanceGuid = action.ViewGuid;
                    if (!subViewInstanceGuid.Equals(Guid.Empty) && !_subViewGuids.Contains(action.SubFormGuid))
                        _subViewGuids.Add(action.SubFormGuid);
                }

                // The callback only records GUIDs and returns false.
                return false;
            }, null, true);

            // The events to flag.
            return subFormEvents;
        }

        /// <summary>
        /// LoadSubFormContext must run first so the sets are filled before the flags are set.
        /// </summary>
        internal void SetSubFormState(State state)
        {
            // The sets gathered here persist on the instance.
            var subFormEvents = LoadSubFormContext(state);

            foreach (Event item in subFormEvents)
                SetSubFormState(item);
        }

        /// <summary>
        /// Events without a sub-form are left untouched. IsSubView is set only when IsSubForm is
        /// false.
        /// </summary>
        private void SetSubFormState(Event evt)
        {
            if (!evt.SubFormGuid.Equals(Guid.Empty))
            {
                // Sub-form takes priority over sub-view.
                evt.IsSubForm = _subFormGuids.Contains(evt.SubFormGuid);
                if (!evt.IsSubForm)
                    evt.IsSubView = _subViewGuids.Contains(evt.SubFormGuid);
            }
        }

        /// <summary>
        /// ApplyGlobalRules reads the sets nulled here, so it needs an instance that has not been
        /// disposed. The sub-form and sub-view sets stay in place.
        /// </summary>
        public void Dispose()
        {
            // Drops the provider reference.
            _infoProvider = null;
            _applyingViews = null;
            _applyingForms = null;
            _appliedForms = null;
        }

        #endregion
    }
}
