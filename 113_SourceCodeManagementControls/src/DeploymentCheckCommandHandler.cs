using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.Deployment.Management;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.Controls.Tree;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Handles the Include, Exclude, IncludeAll and ExcludeAll commands: works out every tree node
    /// a check-state change reaches, applies the new state, recalculates parent states and then
    /// analyses or marks the changed items.
    /// </summary>
    public class DeploymentCheckCommandHandler : CommandHandlerBase
    {
        /// <summary>
        /// Flags combine, so one queue entry can carry several propagation rules at once; clearing
        /// a rule with subtraction is only correct when that bit is already set.
        /// </summary>
        [Flags]
        private enum CheckOptions
        {
            None = 0,
            CheckDependencies = 1,  // Child nodes of the node's dependencies will be checked if needed
            CheckChildren = 2,      // The node's children will be checked
            CheckParent = 4, // The node's parent will be checked if needed
            CheckFirstLevelDependencies = 8 // Child nodes of the node's dependencies will be checked
        }
        List<string> runningCount = new List<string>();
        private bool _isRunning;

        public event EventHandler<bool> RunningChanged;
        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
            set
            {
                if (_isRunning != value)
                {
                    _isRunning = value;
                    RunningChanged?.Invoke(this, _isRunning);
                }
            }
        }
        protected override IEnumerable<DefineCommand> CreateDefinedCommands()
        {
            return new DefineCommand[]
                {
                    new DefineCommand(StandardCommandId.Include),
                    new DefineCommand(StandardCommandId.Exclude)
                };
        }

        protected override void OnQueryCommand(object sender, CommandEventArgs e)
        {
            var serviceProvider = ServiceProvider;
            var hostService = serviceProvider.GetService<IDialogHostService>();

            if (hostService == null)
                return;

            ModelTreeControl pm_ModelTreeControl = hostService.Page as ModelTreeControl;

            // ReSharper disable once PossibleNullReferenceException
            IViewModel model = pm_ModelTreeControl.GetService<IViewModel>();

            if (model == null)
            {
                return;
            }

            // While a comparison or an analysis runs the command is disabled and marked handled,
            // so no state change can start against data that is being read.
            if (serviceProvider?.GetService<Session>()?.ComparisonInProgress == true || AnalyseCommandHandler.BusyAnalysing)
            {
                e.MenuCommand.Enabled = false;
                e.Handled = true;
                return;
            }

            // Installs this handler's check routine on the view model only once; a routine already
            // set by someone else is kept.
            if (model.CheckNodeBehaviour == null)
                model.CheckNodeBehaviour = CheckNodeBehaviour;

            var command = e.MenuCommand;
            var isHandled = false;

            if (command.CommandID.Equals(UICommands.IncludeAll))
            {
                command.Enabled = pm_ModelTreeControl.HasAnyUncheckedNodes();
                isHandled = true;
            }
            else if (command.CommandID.Equals(UICommands.ExcludeAll))
            {
                command.Enabled = pm_ModelTreeControl.HasAnyCheckedNodes();
                isHandled = true;

            }
            else
            {
                var selectionService = serviceProvider.GetRequiredService<ISelectionService>();
                var nodes = selectionService.GetSelectedItemsOfType<ModelViewNodeBase>();
                List<ModelViewNodeBase> currentNodesBase = null;
                if (nodes.Count > 0)
                {
                    currentNodesBase = nodes.Where(x => x.UnderlyingItem is RefBase || x.UnderlyingItem is ComplexType).ToList();
                }

                if (command.CommandID == UICommands.Include)
                {
                    // Nodes with Id 0 never count toward enabling the command.
                    command.Enabled = currentNodesBase?.Any(x => x.Checked == CheckState.Unchecked && x.Id != 0) == true;
                    isHandled = true;
                }
                else if (command.CommandID == UICommands.Exclude)
                {
                    command.Enabled = currentNodesBase?.Any(x => x.Checked != CheckState.Unchecked && x.Id != 0) == true;
                    isHandled = true;
                }

                if (currentNodesBase != null)
                {
                    // Disables the command when any selected service object node refers to a
                    // complex type with a reference inherited from the SharePoint service type;
                    // the existing Enabled value is ANDed in so this can only turn the command
                    // off, never on.
                    command.Enabled = !currentNodesBase.Where(x => (x as ServiceObjectNodeRef)?.UnderlyingItem is TypeRef).Where(y => ((ModelItemBase)((ModelView)model).UnderlyingModel).Model?.GetItem(GetItemOptions.CreateInclude((TypedItemRefBase)(y.UnderlyingItem as TypeRef))).Result is ComplexType cType && cType.References.OfType<TypeRef>().Any(reference => reference.IsInheritedFrom("SourceCode.SmartObjects.Services.SharePoint.SharePointService", "urn:SourceCode/SmartObjects/Service"))).Any() && command.Enabled;
                    isHandled = true;
                }
            }

            e.Handled = isHandled;
        }

        protected override void OnExecuteCommand(object sender, CommandEventArgs e)
        {
            var command = e.MenuCommand;
            // ReSharper disable once PossibleNullReferenceException
            ModelTreeControl modelTreeControl = ServiceProvider.GetRequiredService<IDialogHostService>()?.Page as ModelTreeControl;
            // While the tree shows its spinner the command does nothing and is left unhandled.
            if (modelTreeControl?.SpinnerActive == true)
            {
                return;
            }
            var isHandled = false;

            if (command.CommandID.Equals(UICommands.Include) ||
                command.CommandID.Equals(UICommands.Exclude))
            {
                CheckState state = command.CommandID.Equals(UICommands.Include) ? CheckState.Checked : CheckState.Unchecked;

                var nodes =
                    ServiceProvider.GetRequiredService<ISelectionService>()
                        .GetSelectedComponents().Cast<ViewModelNode>().ToArray();

                CheckNodeBehaviour(nodes, state);
                isHandled = true;
            }
            else if (command.CommandID.Equals(UICommands.IncludeAll) || command.CommandID.Equals(UICommands.ExcludeAll))
            {
                var state = command.CommandID.Equals(UICommands.IncludeAll) ? CheckState.Checked : CheckState.Unchecked;
                IEnumerable<ViewModelNode> nodes = modelTreeControl.TreeView.AllNodes.Select(x => x.Tag).Cast<ViewModelNode>();
                CheckNodeBehaviour(nodes, state);

                isHandled = true;
            }

            e.Handled = isHandled;
        }
        /// <summary>
        /// Async void so the UI thread is released during the search; callers cannot await it, and
        /// IsRunning is the only signal that work is in progress or finished.
        /// </summary>
        private async void CheckNodeBehaviour(IEnumerable<ViewModelNode> nodes, CheckState state)
        {
            if (!(ServiceProvider.GetService<IDialogHostService>() is IDialogHostService hostService))
                return;

            var modelTreeControl = hostService.Page as ModelTreeControl;
            var model = modelTreeControl.GetService<IModel>();
            if (model == null)
                return;

            var viewModel = modelTreeControl.ViewModel as ModelView;
            var session = modelTreeControl.GetService<Session>();
            if (session == null)
            {
                return;
            }

            // IsRunning raises RunningChanged only on a real change, so the true/false pair gives
            // listeners one start and one end notification per run.
            IsRunning = true;

            var currentCursor = Cursor.Current;
            // The search runs on a worker thread; the cursor is captured before and restored after
            // because the worker cannot be relied on to leave it unchanged.
            await Task.Run(() => { DoCheckNodeBehaviour(nodes, state, session, viewModel, model); });
            Cursor.Current = currentCursor;

            // Synchronizes the session once after all node changes, in addition to any per-item
            // synchronizations made during exclusion updates.
            session.Synchronize();
            IsRunning = false;
        }

        /// <summary>
        /// Breadth-first search over the tree: each queue entry carries a node, the propagation
        /// rules that apply to it and its depth from the selection. nodeIdsToCheck collects nodes
        /// to set to the new state; processNodeIdsToCheck collects parents whose state must be
        /// recalculated afterwards.
        /// </summary>
        private void DoCheckNodeBehaviour(IEnumerable<ViewModelNode> nodes, CheckState state, Session session, ModelView viewModel, IModel model)
        {
            //Use HashSet to eliminate duplicates
            var nodeIdsToCheck = new HashSet<uint>();
            var processNodeIdsToCheck = new HashSet<uint>();
            var itemIdsToAnalyse = new HashSet<uint>();
            // Holding Ctrl while issuing the command, or a session with NoAnalyze, limits the
            // change to children and parents without following dependencies.
            var skipSearch = Control.ModifierKeys == Keys.Control;

            skipSearch |= session.NoAnalyze;

            // Initialise the options
            // The children and the parent of the selected node will ALWAYS be checked
            // The dependencies will only be checked if we are not skipping the search AND the state != Unchecked
            CheckOptions options = CheckOptions.CheckChildren | CheckOptions.CheckParent;

            // Simply deselect the children - don't go any further than the child nodes.
            if (!skipSearch && state != CheckState.Unchecked)
            {
                // Dependencies are only followed when including, so excluding never spreads into
                // other items.
                options |= CheckOptions.CheckDependencies;
            }

            // This allows us to detect when a dependency node has already been encountered rather than running through the search queue again
            var encounteredNodes = new HashSet<uint>();
            // Create a queue to search nodes to add to the nodesToCheck list
            var queue = new Queue<Tuple<ViewModelNode, CheckOptions, int>>();

            // Initialise the queue containing all the nodes that need to be processed.
            // We supply a set of options to allow us to determine what we want to do with
            // each node in the queue
            foreach (ViewModelNode node in nodes)
            {
                if (node is CategoryNode || node is CategoryNodeRef)
                {
                    // Category nodes also get CheckFirstLevelDependencies, so their direct
                    // children are queued even when dependency search is off; the flag is dropped
                    // after one level.
                    CheckOptions tempOptions = options | CheckOptions.CheckFirstLevelDependencies;
                    queue.Enqueue(Tuple.Create(node, tempOptions, 0));
                }
                else
                {
                    queue.Enqueue(Tuple.Create(node, options, 0));
                }

                // Selected nodes are marked as encountered up front so nothing reached later
                // queues them a second time.
                encounteredNodes.Add(node.Id);
            }

            // Process all the nodes in the queue to determine the full
            // list of nodes that require updating
            while (queue.Count > 0)
            {
                // Get the next node info
                Tuple<ViewModelNode, CheckOptions, int> nodeInfo = queue.Dequeue();
                var viewModelNode = nodeInfo.Item1;
                var localOptions = nodeInfo.Item2;
                var levelDepth = nodeInfo.Item3;

                // By default pass on all local options
                CheckOptions newOptions = localOptions;
                // Subscriber nodes are always queued with CheckParent, so their ancestors are
                // recalculated even when the current node's own options omit it.
                var newOptionsParent = localOptions | CheckOptions.CheckParent;


                // Update the newOptions parameter to use when adding child items to the queue
                if (viewModelNode is CategoryNodeRef || viewModelNode is CategoryNode)
                {
                    newOptions |= CheckOptions.CheckChildren | CheckOptions.CheckParent;
                }
                else if (viewModelNode is SmartObjectDataNodeRef || viewModelNode is SmartObjectAssociationNodeRef)
                {
                    // Never check the parent of a 'related' SmartObject
                    if ((newOptions & CheckOptions.CheckParent) == CheckOptions.CheckParent)
                    {
                        // The guard is required: subtracting a flag that is not set would corrupt
                        // the options value.
                        newOptions -= CheckOptions.CheckParent;
                    }
                }
                
                //=== These variables represent the origins of each node added to the nodesToCheck list

                // Was this child added by the CheckChildren option?
                var addedByCheckChildren = (localOptions & CheckOptions.CheckChildren) == CheckOptions.CheckChildren;
                // Was this node a parent of an already existing node (or unknown category node)
                var addedByCheckParent = (localOptions & CheckOptions.CheckParent) == CheckOptions.CheckParent;

                var addedByCheckDependencies = (localOptions & CheckOptions.CheckDependencies) == CheckOptions.CheckDependencies;
                var addedByCheckFirstLevel = (localOptions & CheckOptions.CheckFirstLevelDependencies) == CheckOptions.CheckFirstLevelDependencies;
                if (addedByCheckFirstLevel)
                {
                    newOptions -= CheckOptions.CheckFirstLevelDependencies;
                }

                // An uncategorised node is expanded only on its first visit; its visible member
                // items are queued instead of being checked directly, and the node itself stays in
                // the parent-recalculation set.
                if (viewModelNode is UncategorisedNode && processNodeIdsToCheck.Add(viewModelNode.Id))
                {
                    foreach (MemberItemNode processMember in viewModelNode.Nodes.Where(x => !viewModel.IsHiddenItem(x)).OfType<MemberItemNode>())
                        if (encounteredNodes.Add(processMember.Id))
                            queue.Enqueue(Tuple.Create((ViewModelNode)processMember, newOptions, levelDepth + 1));
                }
                else
                {
                    //Check if it is a MemberRefNode
                    if (viewModelNode is MemberRefNode nodeRef)
                    {
                        if (viewModelNode is ProcessNodeRef processNodeRef)
                        {
                            //Check if the WebProcess is on the map already
                            var WebProcessNode = processNodeRef.WebProcessNode;
                            // A process reference pulls in its web process node with the same
                            // options, once per run.
                            if (WebProcessNode != null && encounteredNodes.Add(WebProcessNode.Id))
                                queue.Enqueue(Tuple.Create((ViewModelNode)WebProcessNode, localOptions, levelDepth + 1));
                        }

                        //Check if the referenced node is already in the nodesToCheck list
                        if (nodeRef.LinkedNode is MemberItemNode lNode && !nodeIdsToCheck.Contains(lNode.Id) && encounteredNodes.Add(lNode.Id))
                            queue.Enqueue(Tuple.Create((ViewModelNode)lNode, localOptions, levelDepth + 1));

                        if (nodeIdsToCheck.Add(viewModelNode.Id))
                        {
                            // A node that is being set directly needs no separate parent
                            // recalculation.
                            processNodeIdsToCheck.Remove(viewModelNode.Id);
                        }
                    }

                    else if (viewModelNode is MemberItemNode currentNode)
                    {
                        // A member item already handled is skipped entirely, which stops cycles
                        // through subscriptions and links.
                        if (!nodeIdsToCheck.Add(viewModelNode.Id))
                                continue;

                        // Satisfy the CheckParent dependency
                        processNodeIdsToCheck.Remove(viewModelNode.Id);

                        //Add other nodes that are subscribed to the Node Subscriber model
                        foreach (var subNode in viewModel.GetNodesSubscribedToNodeId(viewModelNode.Id).Cast<ModelViewNodeBase>())
                        {
                            // Only subscribers that show a checkbox or sit in a category are
                            // queued; subscribers are not checked against encounteredNodes, so
                            // nodeIdsToCheck is what stops repeats.
                            if (subNode.HasCheckbox || subNode.IsInCategory())
                            {
                                queue.Enqueue(Tuple.Create((ViewModelNode)subNode,
                                    newOptionsParent, levelDepth + 1));
                            }
                        }
                    }

                    // Check the children of this node as well
                    if (addedByCheckChildren)
                    {
                        foreach (ViewModelNode child in viewModelNode.GetAllNodesRecursive())
                        {
                            if (encounteredNodes.Add(child.Id)) //Check if the node was already added to the queue
                            {
                                // Children matching these parent/child type pairs, or any child
                                // when dependency rules apply, are queued for full processing of
                                // their own links; every other child, including one already
                                // encountered, is just added to the set directly.
                                if (addedByCheckDependencies || addedByCheckFirstLevel || 
                                    (viewModelNode is WebProcessNode && child is ProcessNodeRef) ||
                                    (viewModelNode is SmartObjectNode && child is SmartObjectAssociationNodeRef) ||
                                    (viewModelNode is SmartObjectNode && child is SmartObjectDataNodeRef) ||
                                    (viewModelNode is ProcessNode && child is WorkflowSettingNodeRef) ||
                                    (viewModelNode is WorkflowSettingNode && child is WorkflowEventNodeRef) ||
                                    (viewModelNode is WorkflowSettingNode && child is ListSettingNodeRef) ||
                                    (viewModelNode is WorkflowSettingNode && child is ProcessNodeRef) ||
                                    (viewModelNode is WorkflowEventNode && child is EventReceiverSettingNodeRef) ||
                                    viewModelNode is ServiceObjectNode && child is ListSettingNodeRef)
                                {
                                    queue.Enqueue(Tuple.Create(child, newOptions, levelDepth + 1));
                                    continue;
                                }
                            }

                            nodeIdsToCheck.Add(child.Id);  // Process the child now
                            processNodeIdsToCheck.Remove(child.Id);  // Don't have to worry about this node now
                        }
                    }

                    // Check the parent of this node as well
                    if (addedByCheckParent)
                    {
                        // Walks every ancestor up to the root. Ancestors, linked category items
                        // and their subscribers are only recalculated, never set directly, unless
                        // they are already being set.
                        ViewModelNode parent = viewModelNode.Parent;

                        while (parent != null)
                        {
                            if (!nodeIdsToCheck.Contains(parent.Id))
                                processNodeIdsToCheck.Add(parent.Id);

                            switch (parent)
                            {
                                case CategoryNodeRef categoryNodeRef:
                                    {
                                        ModelViewNodeBase refAsModelItem = categoryNodeRef.LinkedNode;
                                        if (refAsModelItem != null && !nodeIdsToCheck.Contains(refAsModelItem.Id))
                                            processNodeIdsToCheck.Add(refAsModelItem.Id);

                                        // Subscribers are only gathered when the linked node
                                        // exists.
                                        if (refAsModelItem != null)
                                            foreach (uint subscriberId in refAsModelItem.Model.GetNodeIdsSubscribedToNodeId(refAsModelItem.Id))
                                            {
                                                if (!nodeIdsToCheck.Contains(subscriberId))
                                                    processNodeIdsToCheck.Add(subscriberId);
                                            }
                                        break;
                                    }
                                case CategoryNode categoryNode:
                                    {
                                        foreach (uint subscriberId in parent.Model.GetNodeIdsSubscribedToNodeId(parent.Id))
                                        {
                                            if (!nodeIdsToCheck.Contains(subscriberId))
                                                processNodeIdsToCheck.Add(subscriberId);
                                        }
                                        break;
                                    }
                            }

                            parent = parent.Parent;
                        }
                    }
                }
            }

            // Use the nodesToCheck list to determine state changes
            var nodesToCheck = nodeIdsToCheck.Select(x => viewModel.GetNodeFromId(x)).Cast<ModelViewNodeBase>();
            var processNodesToCheck = processNodeIdsToCheck.Select(x => viewModel.GetNodeFromId(x));
            bool gettingItemsToAnalyse = false;
            // The state changes run on the async task manager while this thread pumps messages
            // until the flag is set; parent recalculation depends on those changes and must come
            // after them.
            ServiceProvider.GetService<IAsyncTaskManagerService>().Enqueue(QueuePriority.Normal, Properties.Resources.AsyncBuildingPackage, () =>
            {
                foreach (var checkNode in nodesToCheck)
                {
                    CheckNode(checkNode, state, itemIdsToAnalyse, session);
                }
                gettingItemsToAnalyse = true;
            });

            while (!gettingItemsToAnalyse)
                Application.DoEvents();

            // Parents are recalculated only after all direct changes so they see final child
            // states. Their order follows the HashSet and not depth, so a parent may be evaluated
            // before a child parent that changes in the same pass.
            foreach (ViewModelNode parent in processNodesToCheck)
            {
                CheckParent(parent, itemIdsToAnalyse, session);
            }

            // With auto-analyse the changed items are analysed, which is expected to update the
            // deploy count; otherwise only the count is refreshed.
            if (session.AutoAnalyze)
            {
                AnalyseCommandHandler.AnalyseItems(viewModel,
                    itemIdsToAnalyse.Select(x => model.GetModelItem<ITypedItem>(x)).OfType<ITypedItem>(),
                    null);
            }
            else
            {
                CountCommandHandler.SetItemsToBeDeployedCount(viewModel);
            }
        }
        private CheckOptions GetNewOptions(CheckOptions currentOptions, ViewModelNode node, CheckState state)
        {
            return CheckOptions.CheckChildren;
        }
        /// <summary>
        /// Sets the state of the node and marks the node and the nodes it uses
        /// for analysis, or as requiring analysis.
        /// </summary>
        /// <param name="state"></param>
        /// <param name="node"></param>
        /// <param name="itemIdsToAnalyse"></param>
        /// <param name="session"></param>
        private void CheckNode(ViewModelNode node, CheckState state, HashSet<uint> itemIdsToAnalyse, Deployment.Management.Session session)
        {
            // The state, status and exclusion update runs only when the state changes, but nodes
            // used by this node are refreshed on every call.
            if (node.Checked != state)
            {
                node.Checked = state;
                if (session.AutoAnalyze)
                {
                    // itemIdsToAnalyse.Add ensures each item's status is reset only once per run
                    // even if several nodes share it.
                    if (node.UnderlyingItem is ITypedItem typedItem && itemIdsToAnalyse.Add(typedItem.Id))
                    {
                        node.Status = string.Empty;
                        node.StatusImage = UIModelConstants.NotDeployedImage;
                        node.StatusDescription = string.Empty;
                    }
                }
                else
                {
                    SetStatusToAnalyzeRequired(node);

                    // Without auto-analyse, every member node over the same underlying item keeps
                    // Exclude consistent with its check state: checked means not excluded. Each
                    // change is its own committed changeset followed by a session sync.
                    foreach (var checkedMemberItemNode in node.Model.FindNodesFromUnderlyingItemId(((IModelItem)node.UnderlyingItem).Id).OfType<MemberItemNode>())
                    {
                        // Maintain the exclusion of the node underlying item
                        var underlyingItemExcluded = ((MemberItemBase)checkedMemberItemNode.UnderlyingItem).Exclude;
                        if ((checkedMemberItemNode.Checked != CheckState.Unchecked && underlyingItemExcluded) ||
                            (checkedMemberItemNode.Checked == CheckState.Unchecked && !underlyingItemExcluded))
                        {
                            using (var changeItem = checkedMemberItemNode.UnderlyingItem.Model.CreateChangeset("Partial Analysis - Include node before analysing"))
                            {
                                ((MemberItemBase)checkedMemberItemNode.UnderlyingItem).Exclude = !underlyingItemExcluded;
                                changeItem.Commit();
                            }

                            session.Synchronize();
                        }
                    }
                }
            }

            // Check any items used by this node as well
            // Useful for things such as a SmartObject selecting one or more Service Types
            IEnumerable<ViewModelNode> nodes = node.Model.FindNodeIdsUsedBy(node, true).Select(x => node.Model.GetNodeFromId(x));
            foreach (var checkNode in nodes)
            {
                if (session.AutoAnalyze)
                {
                    if (checkNode.UnderlyingItem is ITypedItem typedNodeItem && itemIdsToAnalyse.Add(typedNodeItem.Id))
                    {
                        //Only set status to empty if not already set
                        checkNode.Status = string.Empty;
                        checkNode.StatusImage = UIModelConstants.NotDeployedImage;
                        checkNode.StatusDescription = string.Empty;
                    }
                }
                else
                {
                    SetStatusToAnalyzeRequired(checkNode);
                }
            }
        }
        public void SetStatusToAnalyzeRequired(ViewModelNode node)
        {
            node.Status = Properties.Resources.AnalysisRequiredStatus;
            node.StatusImage = UIModelConstants.InfoImage;
            node.StatusDescription = "";
            node.StatusDetails = "";
        }
        /// <summary>
        /// Updates the state of the node from the states of its children. The node is set
        /// to unchecked (if all its children are unchecked), checked (if all its children
        /// are checked) or inconsistent (if only some of its children are checked).
        /// </summary>
        private void CheckParent(ViewModelNode node, HashSet<uint> itemIdsToAnalyse, ISession session)
        {
            var model = node.Model as ModelView;
            //SmartObjects never need checking
            if (node is SmartObjectNode || node is SmartObjectNodeRef)
            {
                return;
            }

            bool hasUncheckedChildren = false;
            bool hasCheckedChildren = false;
            bool hasIndeterminateChildren = false;
            if (node is CategoryNode || node is CategoryNodeRef)
            {
                // For a hidden category every child counts; otherwise, as for all other nodes,
                // hidden children are ignored.
                if (model.IsHiddenItem(node))
                {
                    hasUncheckedChildren = node.Nodes.Cast<ViewModelNode>().Where(x => x.Checked == CheckState.Unchecked).Any();
                    hasCheckedChildren = node.Nodes.Cast<ViewModelNode>().Where(x => x.Checked != CheckState.Unchecked).Any();
                    hasIndeterminateChildren = node.Nodes.Cast<ViewModelNode>().Where(x => x.Checked == CheckState.Indeterminate).Any();
                }
                else
                {
                    hasUncheckedChildren = node.Nodes.Cast<ViewModelNode>().Where(x => x.Checked == CheckState.Unchecked
                                                                                       && !model.IsHiddenItem(x)).Any();
                    hasCheckedChildren = node.Nodes.Cast<ViewModelNode>().Where(x => x.Checked != CheckState.Unchecked
                                                                                     && !model.IsHiddenItem(x)).Any();
                    hasIndeterminateChildren = node.Nodes.Cast<ViewModelNode>().Where(x => x.Checked == CheckState.Indeterminate
                                                                                           && !model.IsHiddenItem(x)).Any();
                }
            }
            else
            {
                hasUncheckedChildren = node.Nodes.Cast<ViewModelNode>().Where(x => x.Checked == CheckState.Unchecked
                                                                                   && !model.IsHiddenItem(x)).Any();
                hasCheckedChildren = node.Nodes.Cast<ViewModelNode>().Where(x => x.Checked != CheckState.Unchecked
                                                                                 && !model.IsHiddenItem(x)).Any();
                hasIndeterminateChildren = node.Nodes.Cast<ViewModelNode>().Where(x => x.Checked == CheckState.Indeterminate
                                                                                       && !model.IsHiddenItem(x)).Any();
            }

            bool stateChanged = false;
            // Does this parent node have both unchecked and checked children?
            if (hasUncheckedChildren && hasCheckedChildren &&
                node.Checked != CheckState.Indeterminate)
            {
                node.Checked = CheckState.Indeterminate;
                stateChanged = true;
            }
            // But if this node is already unchecked and it has no checked children, leave it be.
            // Otherwise, check it.
            else if (!hasUncheckedChildren && hasCheckedChildren)
            {
                //if has any children that are indeterminate, then we are indeterminate as well
                //ie all checked and at least one indeterminate child, then mark this as indeterminate too
                if (hasIndeterminateChildren)
                {
                    node.Checked = CheckState.Indeterminate;
                    stateChanged = true;
                }
                else
                {
                    // This branch reports a change even when the state is already the same, which
                    // can queue extra analysis.
                    node.Checked = CheckState.Checked;
                    stateChanged = true;
                }
            }
            // But if there are no checked children, this node must be reset as unchecked
            else if (hasUncheckedChildren && !hasCheckedChildren && node.Checked != CheckState.Unchecked)
            {
                node.Checked = CheckState.Unchecked;
                stateChanged = true;
            }

            if (session.AutoAnalyze && stateChanged && node.UnderlyingItem is ITypedItem typedItem)
            {
                itemIdsToAnalyse.Add(typedItem.Id);
            }
            else if (!session.AutoAnalyze && stateChanged && node.UnderlyingItem is ITypedItem && node is ComplexTypeNode)
            {
                // Maintain the exclusion of the node underlying item
                var underlyingItemExcluded = ((ComplexType)node.UnderlyingItem).Exclude;
                if ((node.Checked != CheckState.Unchecked && underlyingItemExcluded) ||
                    (node.Checked == CheckState.Unchecked && !underlyingItemExcluded))
                {
                    using (var changeItem = node.UnderlyingItem.Model.CreateChangeset("Partial Analysis - Include node before analysing"))
                    {
                        ((ComplexType)node.UnderlyingItem).Exclude = !underlyingItemExcluded;
                        changeItem.Commit();
                    }
                    session.Synchronize();
                }
            }
        }
    }
}
