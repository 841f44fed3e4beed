/*
 * Enables, labels and runs the Use Source and Use Target commands that resolve compare conflicts
 * on selected model view nodes. OnQueryCommand narrows the selection to member item nodes,
 * following member reference nodes to their linked nodes. It asks GetActionNames which conflict
 * actions each node offers, then sets the command's caption and enabled state from that set.
 * OnExecuteCommand applies the chosen side to each resolvable node in its own changeset, then
 * resynchronizes the session and either reanalyses the changed items or marks them for analysis.
 * SupportCreateNewVersion, SupportCreateNew and isSPSmoType compare source and target complex
 * types, mostly by their Guid property, and share a per-handler cache of fetched targets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;

using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Services;
using SourceCode.Deployment.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// The query and execute overrides below drive both commands; the target cache lives as long as
    /// this handler instance.
    /// </summary>
    public class ConflictCommandHandler : CommandHandlerBase
    {
        /// <summary>
        /// Maps a target type reference to the complex type fetched for it, so repeated queries of
        /// the same selection fetch each target once. Lookups use TypeRef's own equality, and this
        /// class only adds entries. A fetch that returns null is not stored, so it is retried on
        /// the next query.
        /// </summary>
        private Dictionary<TypeRef, SourceCode.ComponentModel.ComplexType> _targetCache = new Dictionary<TypeRef, ComplexType>();

        public ConflictCommandHandler() { }

        protected override IEnumerable<DefineCommand> CreateDefinedCommands()
        {
            // Registers the two commands this handler answers; the overrides compare the incoming
            // id against UICommands.UseSource and UICommands.UseTarget.
            return new DefineCommand[] { 
                new DefineCommand(StandardCommandId.UseSource),
                new DefineCommand(StandardCommandId.UseTarget)
            };
        }

        /// <summary>
        /// Resolves a comparison target to at most one complex type. An uncached TypeRef is fetched
        /// through IQueryContext with section body defaults and cached when non-null. A cached
        /// TypeRef returns the cached type, and a ComplexType is returned as is. Anything else, or
        /// a missing query context, yields nothing, so callers' FirstOrDefault gives null. Being an
        /// iterator, none of this runs until the result is enumerated.
        /// </summary>
        private IEnumerable<INamedItem> GetComplexTypeFromTypeRef(ITypedItem item)
        {
            var serviceProvider = this.ServiceProvider;
            if (item is TypeRef && !_targetCache.ContainsKey(item as TypeRef))
            {
                var queryContext = serviceProvider.GetService<IQueryContext>();
                if (queryContext == null)
                {
                    // Without a query context the sequence is empty rather than throwing, which
                    // leaves the caller with a null target.
                    yield break;
                }

                // The explicit cast throws if the fetched item is of some other type.
                var complexType = (ComplexType)queryContext.GetItem(GetItemOptions.CreateInclude(item as TypeRef, GetOptionFlags.SectionBodyDefaults)).Result;
                if (complexType != null)
                {
                    _targetCache.Add(item as TypeRef, complexType);
                }
                // Null is still yielded here, so the caller sees one null element rather than an
                // empty sequence.
                yield return complexType;
            }
            else if (item is TypeRef && _targetCache.ContainsKey(item as TypeRef))
            {
                yield return _targetCache[item as TypeRef];
            }
            else if (item is ComplexType)
            {
                yield return item as ComplexType;
            }
        }

        /// <summary>
        /// Decides the caption, visibility and enabled state of the two commands for the current
        /// selection. It disables both early while a comparison or analysis runs. Otherwise it
        /// gathers matching nodes and collects the actions GetActionNames offers for them. It
        /// removes actions that cannot apply, then takes the caption from the first tuple carrying
        /// the chosen action. Commands with other ids are left unhandled.
        /// </summary>
        protected override void OnQueryCommand(object sender, CommandEventArgs e)
        {
            var selectionService = this.ServiceProvider.GetRequiredService<ISelectionService>();
            // A node counts as content only when its check box is checked or indeterminate. With
            // nothing checked the command ends disabled even when conflicts are selected.
            var hasContentSelected = selectionService.GetSelectedItemsOfType<ModelViewNodeBase>().Where(x => x != null && x.Checked != System.Windows.Forms.CheckState.Unchecked).Any();

            if (e.MenuCommand.CommandID == UICommands.UseSource || e.MenuCommand.CommandID == UICommands.UseTarget)
            {

                // Both commands are disabled and handled without further work while a comparison
                // is in progress or the static analysis flag is set.
                if (this.ServiceProvider.GetService<Session>().ComparisonInProgress || AnalyseCommandHandler.BusyAnalysing)
                {
                    e.MenuCommand.Enabled = false;
                    e.Handled = true;
                    return;
                }

                var selectedNodes = selectionService.GetSelectedItemsOfType<ModelViewNodeBase>();
                // Category nodes and category references are left out of matching, but they are
                // counted again below for the single-item caption decision.
                var selectedNodesNoCategriesAndReferences = selectedNodes.Where(x => !(x is CategoryNode) && !(x is CategoryNodeRef)).ToList();

                // A member reference node stands in for its linked member item node, so a conflict
                // selected through a reference is handled on the item it links to. The Cast throws
                // if a linked node is not a MemberItemNode.
                var selectedMemberRefNodeLinked = selectedNodesNoCategriesAndReferences
                    .Where(x => x is MemberRefNode && ((MemberRefNode)x).LinkedNode != null)
                    .Select(m => ((MemberRefNode)m).LinkedNode).Cast<MemberItemNode>();

                // A node matches if it is a resolvable conflict, or if its underlying complex type
                // carries the ProcessDataGroup flag even without a conflict. The query is lazy, so
                // each Any, Count and OfType below re-runs the filters.
                IEnumerable<ViewModelNode> nodesThatMatch = selectedNodesNoCategriesAndReferences.Where(x => x is MemberItemNode).Cast<MemberItemNode>()
                    .Concat(selectedMemberRefNodeLinked)
                    .Where(x => IsResolvableConflict(x)
                    || x.UnderlyingItem is ComplexType && ((ComplexType)x.UnderlyingItem).Flags.Contains(ComplexTypeFlags.ProcessDataGroup))
                    .OfType<ViewModelNode>();

                var nodesThatContainsConflicts = nodesThatMatch.Any();

                // Addition binds before equality, so this is true only when matching nodes plus
                // selected category nodes total exactly one. Example: one matching node and no
                // categories gives 1 == 1, true, and the singular caption is used. Two matching
                // nodes give false, and the plural format is filled with Resources.Items.
                var conflictNodes = nodesThatMatch.Count() + selectedNodes.Where(x => x is CategoryNode || x is CategoryNodeRef).ToList().Count == 1;

                // These fallback captions are shown when no action-specific text applies or the
                // command ends disabled.
                var defaultText = (e.MenuCommand.CommandID == UICommands.UseSource) ? Resources.ActionCreateNewVersions : Resources.ActionUseExistingVersions;

                // This stays true unless the Use Target branch recomputes it; when false, the
                // common tail disables the command.
                var validateTargetSPList = true;
                if (nodesThatContainsConflicts && hasContentSelected)
                {
                    // Lists (caption, action, format) tuples for every matching node with a
                    // comparison result, with the target resolved through the cache-backed lookup;
                    // that target may be null. names2 is lazy and is enumerated again at each
                    // later Where, which repeats the lookups.
                    var names2 = nodesThatMatch.OfType<ModelViewNodeBase>().Where(x => x.ComparisonResult != null).SelectMany(x => ConflictCommandHandler.GetActionNames(this.ServiceProvider, x.UnderlyingItem, x.ComparisonResult, (SourceCode.ComponentModel.ComplexType)this.GetComplexTypeFromTypeRef(x.ComparisonResult.Target).FirstOrDefault<INamedItem>()));
                    // Holds each action offered by at least one node; the same action from several
                    // nodes collapses to one entry.
                    var availableActions = new HashSet<ConflictAction>(names2.Select(x => x.Item2));

                    // These two commands never offer CreateNew, so it is dropped from the set.
                    if(availableActions.Contains(ConflictAction.CreateNew))
                    {
                        availableActions.Remove(ConflictAction.CreateNew);
                    }

                    // If any selected node has a comparison result with no target, directly or
                    // through a member reference's linked node, UseExisting is removed, which
                    // later disables Use Target.
                    if (selectedNodesNoCategriesAndReferences.Where(x => x is MemberRefNode && ((MemberRefNode)x).LinkedNode != null && ((MemberRefNode)x).LinkedNode.ComparisonResult != null && ((MemberRefNode)x).LinkedNode.ComparisonResult.Target == null || x.ComparisonResult != null && x.ComparisonResult.Target == null).Any())
                    {
                        availableActions.Remove(ConflictAction.UseExisting);

                    }

                    // Removing an element a HashSet no longer holds does nothing, so repeating
                    // this test has no further effect.
                    if (selectedNodesNoCategriesAndReferences.Where(x => x is MemberRefNode && ((MemberRefNode)x).LinkedNode != null && ((MemberRefNode)x).LinkedNode.ComparisonResult != null && ((MemberRefNode)x).LinkedNode.ComparisonResult.Target == null || x.ComparisonResult != null && x.ComparisonResult.Target == null).Any())
                    {
                        availableActions.Remove(ConflictAction.UseExisting);
                    }

                    // Use Source stays enabled only when OverwriteOrNewVersion is offered and
                    // every matching node with a comparison result passes SupportCreateNewVersion
                    // against its target.
                    if (e.MenuCommand.CommandID == UICommands.UseSource)
                    {
                        var supportsNewVersion = false;
                        if (availableActions.Contains(ConflictAction.OverwriteOrNewVersion))
                        {
                            // The double negation reads as "no node fails the check". A node whose
                            // target resolves to null fails, because SupportCreateNewVersion
                            // returns false for null. The cast of UnderlyingItem throws if it is
                            // not a ComplexType.
                            supportsNewVersion = !nodesThatMatch.OfType<ModelViewNodeBase>().Where(x => x.ComparisonResult != null).Select(x => SupportCreateNewVersion(((ComplexType)x.UnderlyingItem), (ComplexType)GetComplexTypeFromTypeRef(x.ComparisonResult.Target).FirstOrDefault<INamedItem>()))
                            .Where(x => !x).Any();

                            if (supportsNewVersion)
                            {
                                // The caption comes from the first tuple with this action. Item1
                                // is already filled with the item type word.
                                var name = names2.Where(x => x.Item2 == ConflictAction.OverwriteOrNewVersion).FirstOrDefault();
                                if (conflictNodes)
                                {
                                    defaultText = name.Item1;
                                }
                                else
                                {
                                    // Item3 is the unfilled resource format, filled here with the
                                    // generic items word for a multi-node selection.
                                    defaultText = string.Format(name.Item3, Resources.Items);
                                }
                            }
                        }

                        // Without new-version support, the default caption is kept and the command
                        // is disabled, skipping the common tail.
                        if (!supportsNewVersion)
                        {
                            e.MenuCommand.Properties["Text"] = defaultText;
                            e.MenuCommand.Enabled = false;
                            e.Handled = true;
                            return;
                        }

                    }
                    else if (e.MenuCommand.CommandID == UICommands.UseTarget)
                    {
                        // Use Target is hidden whenever any selected node is a category node,
                        // though category references do not hide it. Its caption and enabled state
                        // are still computed.
                        e.MenuCommand.Visible = true;
                        if (selectedNodes.Where(x => x is CategoryNode).Count() > 0)
                        {
                            e.MenuCommand.Visible = false;
                        }

                        // Without UseExisting in the set, the command shows the default caption
                        // and is disabled.
                        if (!availableActions.Contains(ConflictAction.UseExisting))
                        {
                            e.MenuCommand.Properties["Text"] = defaultText;
                            e.MenuCommand.Enabled = false;
                            e.Handled = true;
                            return;
                        }
                        else
                        {
                            var name = names2.Where(x => x.Item2 == ConflictAction.UseExisting).FirstOrDefault();
                            if (conflictNodes)
                            {
                                defaultText = name.Item1;
                            }
                            else
                            {
                                defaultText = string.Format(name.Item3, Resources.Items);
                            }

                            // At least one selected non-category node must expose flags without
                            // ProcessDataGroup. A selection of only process data groups, or of
                            // items without flags, disables Use Target.
                            validateTargetSPList = selectedNodesNoCategriesAndReferences.Where(x => x.UnderlyingItem is IItemFlags && !((IItemFlags)x.UnderlyingItem).Flags.Contains(ComplexTypeFlags.ProcessDataGroup))
                                 .Any();
                        }
                    }
                }

                // In this common tail the command is enabled only with at least one matching node,
                // some checked content and a passing target check. With no matching node or no
                // checked content the action set is never built, so the default caption shows.
                e.MenuCommand.Properties["Text"] = defaultText;
                e.MenuCommand.Enabled = nodesThatContainsConflicts && (hasContentSelected && validateTargetSPList);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Applies the chosen side to every resolvable conflict in the selection. Each node changes
        /// inside its own changeset named after it, committed right after the change. Nodes whose
        /// resolution state qualifies are queued. The selection is then reset to the processed
        /// nodes, and the queued items are analysed or flagged between two session
        /// synchronizations.
        /// </summary>
        protected override void OnExecuteCommand(object sender, CommandEventArgs e)
        {
            var serviceProvider = this.ServiceProvider;
            var dialogPage = serviceProvider.GetRequiredService<IDialogHostService>().Page;
            var modelView = serviceProvider.GetRequiredService<IModelView>();
            var selectionService = serviceProvider.GetRequiredService<ISelectionService>();
            var selectedNodes = selectionService.GetSelectedItemsOfType<ModelViewNodeBase>().ToList();

            // Linked member items reached through selected references are listed first, followed
            // by directly selected nodes.
            var selectedMemberRefNodeLinked = selectedNodes
                .Where(x => x is MemberRefNode && ((MemberRefNode)x).LinkedNode != null)
                .Select(m => ((MemberRefNode)m).LinkedNode).Cast<MemberItemNode>();


            var nodesThatMatch = selectedMemberRefNodeLinked
                .Where(IsResolvableConflict)
                .ToList();

            // Unlike the query path, nodes without a conflict are not included even if they are
            // process data groups. The Cast throws if a resolvable node is not a MemberItemNode.
            nodesThatMatch.AddRange(selectedNodes.Where(IsResolvableConflict).Cast<MemberItemNode>());

            if (nodesThatMatch.Count > 0)
            {
                var allItems = new List<MemberItemNode>();
                foreach (var memberItemNode in nodesThatMatch)
                {
                    if (memberItemNode.ComparisonResult != null)
                    {
                        if (e.MenuCommand.CommandID == UICommands.UseSource)
                        {
                            // If UseSource throws, Commit is skipped and the changeset is disposed
                            // without being committed.
                            using (var changeset = memberItemNode.UnderlyingItem.Model.CreateChangeset($"Resolve conflict on {memberItemNode.Name}. Using source item"))
                            {
                                // Only nodes still unresolved before taking the source are queued
                                // for analysis.
                                if (memberItemNode.ComparisonResult.Resolution == ConflictResolution.None)
                                {
                                    allItems.Add(memberItemNode);
                                }
                                memberItemNode.UseSource(memberItemNode.ComparisonResult.Source);
                                changeset.Commit();
                            }
                            e.Handled = true;
                        }
                        else if (e.MenuCommand.CommandID == UICommands.UseTarget && memberItemNode.ComparisonResult.ConflictType != ConflictType.AddNew)
                        {
                            // Use Target skips nodes marked AddNew. The changeset name reads the
                            // target's Name, which the query path guards by disabling the command
                            // when a target is missing.
                            using (var changeset = memberItemNode.UnderlyingItem.Model.CreateChangeset($"Resolve conflict on {memberItemNode.Name}. Using target item {memberItemNode.ComparisonResult.Target.Name}"))
                            {
                                // This test is the opposite of the source branch: only nodes that
                                // already had a resolution before switching to the target are
                                // queued.
                                if (memberItemNode.ComparisonResult.Resolution != ConflictResolution.None)
                                {
                                    allItems.Add(memberItemNode);
                                }
                                memberItemNode.UseTarget(memberItemNode.ComparisonResult.Target);
                                changeset.Commit();
                            }
                            e.Handled = true;
                        }
                    }
                }

                // When no node was queued, nothing is resynchronized or analysed, even though
                // changesets were committed.
                if (allItems.Count > 0)
                {
                    // Every processed node is reselected, including those not queued for analysis.
                    selectionService.SetSelectedComponents(nodesThatMatch.ToArray());
                    var session = serviceProvider.GetRequiredService<Session>();

                    session.Synchronize();
                    // With AutoAnalyze the queued items are analysed at once, with null as the
                    // last argument; otherwise each is only flagged for later analysis.
                    if (session.AutoAnalyze)
                    {
                        AnalyseCommandHandler.AnalyseItems(modelView, allItems.Select(x => x.UnderlyingItem).Cast<ITypedItem>(), null);
                    }
                    else
                    {
                        foreach (var memberItemNode in allItems)
                        {
                            SetStatusToAnalyzeRequired(memberItemNode);
                        }
                    }
                    session.Synchronize();
                }
            }
        }

        /// <summary>
        /// Marks a node as needing analysis by setting its status text and info image; nothing else
        /// on the node changes.
        /// </summary>
        public void SetStatusToAnalyzeRequired(ViewModelNode node)
        {
            node.Status = Resources.AnalysisRequiredStatus;
            node.StatusImage = UIModelConstants.InfoImage;
        }

        /// <summary>
        /// Builds the (caption, action, format) tuples a conflict offers. Item1 is the format
        /// filled with the item type word, and Item3 is the unfilled format for callers that
        /// substitute their own word. Checks run in order: a property parent added new, no
        /// comparison, process data group, added new, then complex-type checks for create-new and
        /// overwrite or new version, then use-existing. One call may yield several tuples,
        /// including the same action twice.
        /// </summary>
        public static IEnumerable<Tuple<string, ConflictAction, string>> GetActionNames(IServiceProvider provider, INamedItem item, ComparisonResult comparisonResult, ComplexType target, ModelViewNodeBase itemToConfigure = null)
        {
            // itemType is still empty during the parent check below; it is set only after that
            // check.
            string itemType = string.Empty;

            var parentViewNode = itemToConfigure?.Parent?.UnderlyingItem;

            // Callers in this class omit itemToConfigure, so for them parentViewNode is null.
            if (UIModelConstants.GetItemType(parentViewNode).Equals("Property"))
            {
                if (itemToConfigure.Parent is ModelViewNodeBase)
                {
                    if (((ModelViewNodeBase)itemToConfigure.Parent).ComparisonResult.ConflictType == ConflictType.AddNew)
                    {
                        yield return Tuple.Create(string.Format(Resources.ActionUseExisting, itemType), ConflictAction.UseExisting, Resources.ActionUseExisting);
                    }
                }
            }

            var itemAsComplexType = item as ComplexType;
            if (itemAsComplexType != null &&
                itemAsComplexType.Flags.Contains(ComplexTypeFlags.ProcessDataGroup))
            {
                // For a process data group, the caption names the item type of its base type.
                itemType = UIModelConstants.GetItemType(itemAsComplexType.BaseType);
            }
            else
            {
                itemType = UIModelConstants.GetItemType(item);
            }

            // Without a comparison result, UseExisting is the only other action offered.
            if (comparisonResult == null)
            {
                yield return Tuple.Create(string.Format(Resources.ActionUseExisting, itemType), ConflictAction.UseExisting, Resources.ActionUseExisting);

            }
            else if (itemAsComplexType != null && itemAsComplexType.Flags.Contains(ComplexTypeFlags.ProcessDataGroup))
            {
                // A process data group gets a reference-existing caption that still maps to
                // UseExisting.
                yield return Tuple.Create(string.Format(Resources.ActionReferenceExsiting, itemType), ConflictAction.UseExisting, Resources.ActionReferenceExsiting);
            }
            else if (comparisonResult.ConflictType == ConflictType.AddNew)
            {
                // An item added new offers only UseExisting here.
                yield return Tuple.Create(string.Format(Resources.ActionUseExisting, itemType), ConflictAction.UseExisting, Resources.ActionUseExisting);
            }
            else
            {
                if (itemAsComplexType != null)
                {
                    // CreateNew requires the item to exist in the target, SupportCreateNew to
                    // agree, and the result code not to equal 0xca.
                    if (comparisonResult.ComparisonStatus != ComparisonStatus.NotInTarget &&
                        SupportCreateNew(itemAsComplexType, target) && comparisonResult.Code != 0xca)
                    {
                        yield return Tuple.Create(string.Format(Resources.ActionCreateNew, itemType), ConflictAction.CreateNew, Resources.ActionCreateNew);
                    }
                    // && binds tighter than ||, so NotInTarget or SourceModified qualify on their
                    // own, while the version check must pass together with a code other than 0xca.
                    // Example: SourceModified with a null target qualifies, but any other status
                    // with a null target does not, because SupportCreateNewVersion returns false.
                    if (comparisonResult.ComparisonStatus == ComparisonStatus.NotInTarget || comparisonResult.ComparisonStatus == ComparisonStatus.SourceModified || SupportCreateNewVersion(itemAsComplexType, target) && comparisonResult.Code != 0xca)
                    {
                        // Overwrite or new version is offered only when the result already holds a
                        // resolution other than the enum's default value.
                        if (comparisonResult.Resolution != default(ConflictResolution))
                        {
                            // The caption depends on the item's root namespace, and each case
                            // yields at most one tuple.
                            var nsPrefix = FormalNamespace.Parse(itemAsComplexType.Namespace).RootNamespace;

                            switch (nsPrefix)
                            {
                                // Items under these root namespaces are offered a new version.
                                case "urn:SourceCode/Workflows":
                                case "urn:SourceCode/WebWorkflows":
                                case "urn:SourceCode/SmartForms/Form":
                                case "urn:SourceCode/SmartForms/View":
                                case "urn:SourceCode/SmartObjects/SmartObject":
                                    {
                                        yield return Tuple.Create(string.Format(Resources.ActionCreateNewVersion, itemType), ConflictAction.OverwriteOrNewVersion, Resources.ActionCreateNewVersion);
                                        break;
                                    }
                                // Categories get a caption for using the source categories.
                                case "urn:SourceCode/Categories":
                                    {
                                        yield return Tuple.Create(string.Format(Resources.ActionUseSourceCategories, itemType), ConflictAction.OverwriteOrNewVersion, Resources.ActionUseSourceCategories);
                                        break;
                                    }
                                // A service instance not in the target may always be overwritten.
                                // Otherwise every unique property must exist in the target with an
                                // equal value, and a null target offers nothing.
                                case "urn:SourceCode/SmartObjects/ServiceInstance":
                                    {
                                        if (comparisonResult.ComparisonStatus == ComparisonStatus.NotInTarget)
                                        {
                                            yield return Tuple.Create(string.Format(Resources.ActionOverwrite, itemType), ConflictAction.OverwriteOrNewVersion, Resources.ActionOverwrite);
                                        }
                                        else if (target != null)
                                        {
                                            bool validateSBAConectionString = true;
                                            // A single missing or different unique property blocks
                                            // overwrite; with no unique properties the check
                                            // passes.
                                            foreach (Property property in ((ComplexType)(itemAsComplexType)).Members.OfType<Property>().Where(x => x.Unique))
                                            {
                                                Property targetProperty = target.GetMember<Property>(property.Name, property.Namespace);
                                                if (targetProperty == null || (targetProperty != null && !property.Value.IsEqual(targetProperty.Value)))
                                                {
                                                    validateSBAConectionString = false;
                                                }
                                            }

                                            if (validateSBAConectionString)
                                            {
                                                yield return Tuple.Create(string.Format(Resources.ActionOverwrite, itemType), ConflictAction.OverwriteOrNewVersion, Resources.ActionOverwrite);
                                            }
                                        }
                                        break;
                                    }
                                default:
                                    {
                                        // Every other namespace offers overwrite, except items
                                        // whose type word is Role.
                                        if (itemType != "Role")
                                        {
                                            yield return Tuple.Create(string.Format(Resources.ActionOverwrite, itemType), ConflictAction.OverwriteOrNewVersion, Resources.ActionOverwrite);
                                        }
                                        break;
                                    }
                            }
                        }
                    }

                }
                // UseExisting is added for any resolved result or for code 0xca, on top of any
                // tuples above. For non-complex items it is the only tuple this branch can give.
                if (comparisonResult.Resolution != ConflictResolution.None || comparisonResult.Code == 0xca)
                {
                    yield return Tuple.Create(string.Format(Resources.ActionUseExisting, itemType), ConflictAction.UseExisting, Resources.ActionUseExisting);
                }
            }
        }

        /// <summary>
        /// True when the node has a Conflict result and, if it supports conditional resolving, has
        /// conflict resolving enabled.
        /// </summary>
        private static bool IsResolvableConflict(ModelViewNodeBase x)
        {
            // A node that does not implement ISupportConditionalResolving counts as enabled. Only
            // the Conflict type qualifies, so AddNew and other types are excluded.
            return x.ComparisonResult != null
                && x.ComparisonResult.ConflictType == ConflictType.Conflict
                && !(x is ISupportConditionalResolving && !((ISupportConditionalResolving)x).IsConflictResolvingEnabled);
        }

        /// <summary>
        /// Decides whether a source may be applied as a new version of its target. Null on either
        /// side gives false. When neither has a Guid property the result is true, and when only one
        /// has it the result is false. With both present, Process, Workflow and ValidationPattern
        /// need equal Guids. SmartObject needs case-insensitively equal names plus equal Guids or
        /// isSPSmoType, and other types give true.
        /// </summary>
        public static bool SupportCreateNewVersion(ComplexType source, ComplexType target)
        {
            bool result;

            if (source == null || target == null)
            {
                result = false;
            }
            else
            {
                // Only the first member that is a Property named exactly Guid, compared
                // case-sensitively, is used on each side.
                var sourceGuidProperty = source.Members.Where(x => x is Property && ((Property)x).Name.Equals("Guid")).FirstOrDefault();
                var targetGuidProperty = target.Members.Where(x => x is Property && ((Property)x).Name.Equals("Guid")).FirstOrDefault();

                if (sourceGuidProperty == null && targetGuidProperty == null)
                {
                    result = true;
                }
                else if (sourceGuidProperty == null || targetGuidProperty == null)
                {
                    result = false;
                }
                else
                {
                    switch (UIModelConstants.GetItemType(source))
                    {
                        case "Process":
                        case "Workflow":
                        case "ValidationPattern":
                            {
                                if (!((Property)sourceGuidProperty).Value.Equals(((Property)targetGuidProperty).Value))
                                {
                                    result = false;
                                }
                                else
                                {
                                    result = true;
                                }

                                break;
                            }
                        case "SmartObject":
                            {
                                // Example: source Orders and target ORDERS with different Guids
                                // pass only if isSPSmoType holds for the source.
                                if (source.Name.Equals(target.Name, StringComparison.OrdinalIgnoreCase))
                                {
                                    if (isSPSmoType(source) || ((Property)sourceGuidProperty).Value.Equals(((Property)(targetGuidProperty)).Value))
                                    {
                                        result = true;
                                    }
                                    else
                                    {
                                        result = false;
                                    }
                                }
                                else
                                {
                                    result = false;
                                }

                                break;
                            }
                        default:
                            {
                                result = true;
                                break;
                            }
                    }
                }

            }

            return result;
        }
        /// <summary>
        /// Validate if the smartObject instance has references to a SP List.
        /// </summary>
        public static bool isSPSmoType(ComplexType smartObject)
        {
            // Null input throws instead of returning false.
            if (smartObject == null)
                throw new ArgumentNullException("smartObject");
            // Walks each reference inheriting from ServiceObject in the
            // urn:SourceCode/SmartObjects namespace and looks that service object up by name and
            // namespace in the smart object's own model. It returns true at the first one that
            // references a type inheriting from List. Service objects not found in the model are
            // skipped.
            foreach (TypeRef typeRef in smartObject.References.OfType<TypeRef>().Where(r => SourceCode.ComponentModel.Extensions.ITypedItemExtensions.IsInheritedFrom(r, "ServiceObject", "urn:SourceCode/SmartObjects")))
            {
                ComplexType complexType = ((IModelItem)smartObject).Model.GetModelItemsByName<ComplexType>(typeRef.Name, typeRef.Namespace).FirstOrDefault<ComplexType>();
                if (complexType != null && ((IEnumerable<TypeRef>)complexType.References).OfType<TypeRef>().FirstOrDefault<TypeRef>((x => SourceCode.ComponentModel.Extensions.ITypedItemExtensions.IsInheritedFrom(x, "List", "urn:SourceCode/SharePoint"))) != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Decides whether a source may be added as a separate new item beside its target. Only
        /// Form and View compare Guids: a missing Guid on either side allows it, equal Guids forbid
        /// it, different Guids allow it. SmartObjectData is always refused, while any other type,
        /// or a null on either side, is allowed. Example: a View whose Guid equals the target's
        /// returns false, so CreateNew is not offered.
        /// </summary>
        private static bool SupportCreateNew(ComplexType source, ComplexType target)
        {
            if (source != null && target != null)
            {
                var type = UIModelConstants.GetItemType(source);
                if (type == "Form" || type == "View")
                {
                    var sourceGuidProperty = source.Members.Where(x => x is Property && ((Property)x).Name.Equals("Guid")).FirstOrDefault();
                    var targetGuidProperty = target.Members.Where(x => x is Property && ((Property)x).Name.Equals("Guid")).FirstOrDefault();
                    if (sourceGuidProperty == null || targetGuidProperty == null)
                    {
                        return true;
                    }

                    if (((Property)sourceGuidProperty).Value.Equals(((Property)targetGuidProperty).Value))
                    {
                        return false;
                    }
                }
                else if (type == "SmartObjectData")
                {
                    return false;
                }
            }
            return true;
        }
    }
}
