/*
 * Drives the include and exclude check boxes of a model tree hosted in a dialog. It turns six menu
 * commands on or off from the current check states and selection, and carries them out by changing
 * check states across related nodes. CheckNodeBehaviour walks a breadth-first queue of nodes and
 * collects two sets of ids: nodes to set directly and nodes whose state is worked out from their
 * children. Only after that walk are the states applied, through CheckNode and then CheckParent.
 * OnQueryCommand also gives this cascade to the view model when it has none, and
 * GetCheckStateOnAdd supplies the starting state of a newly added node.
 */
namespace SourceCode.Management.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.Linq;
    using System.Windows.Forms;
    using SourceCode.ComponentModel;
    using SourceCode.Management.Controls.Framework;

    /// <summary>
    /// Handles the include and exclude commands for the tree page served by the dialog host
    /// service. The page, view model and session are looked up from services on each call, and the
    /// only field it keeps is _nodesInModel.
    /// </summary>
    public class CheckCommandHandler : CommandHandlerBase
    {
        /// <summary>
        /// Holds the complex type nodes that CheckNode has changed and whose underlying item has a
        /// positive Id. Each node is added once, and nothing in this class removes entries.
        /// </summary>
        public List<ViewModelNode> _nodesInModel = new List<ViewModelNode>();

        public CheckCommandHandler()
        {

        }

        /// <summary>
        /// Bit flags that control how far CheckNodeBehaviour spreads a change. They are combined
        /// with | and tested with &amp;, so each value must stay a distinct power of two; for
        /// example CheckChildren | CheckParent is 6.
        /// </summary>
        [System.Flags]
        enum CheckOptions
        {
            None = 0,
            CheckDependencies = 1,
            CheckChildren = 2,
            CheckParent = 4,
            CheckFirstLevelDependencies = 8
        }

        /// <summary>
        /// Registers the six commands this handler answers. The query and execute methods then tell
        /// them apart by comparing against the UICommands ids.
        /// </summary>
        protected override IEnumerable<DefineCommand> CreateDefinedCommands()
        {
            return new[]
            {
                new DefineCommand(StandardCommandId.IncludeAll),
                new DefineCommand(StandardCommandId.Include),
                new DefineCommand(StandardCommandId.Exclude),
                new DefineCommand(StandardCommandId.ExcludeAll),
                new DefineCommand(StandardCommandId.IncludeData),
                new DefineCommand(StandardCommandId.ExcludeData),
            };
        }

        /// <summary>
        /// Sets Enabled for each command from the state of the whole tree or of the current
        /// selection. It marks the event handled only for the four commands it decides on here.
        /// </summary>
        protected override void OnQueryCommand(object sender, CommandEventArgs e)
        {
            var serviceProvider = this.ServiceProvider;
            var dialogHostService = serviceProvider.GetRequiredService<IDialogHostService>();
            var viewModelControl = dialogHostService.Page as ModelTreeControl;
            var viewModel = viewModelControl.GetRequiredService<IViewModel>();

            // Installs this handler's cascade as the view model's check behaviour only when none
            // is set. An existing behaviour is kept, and later queries do not assign it again.
            if (viewModel.CheckNodeBehaviour == null)
            {
                viewModel.CheckNodeBehaviour = CheckNodeBehaviour;
            }

            var commandSource = e.MenuCommand;
            bool handled = false;
            // The all-node commands need one tree-wide test each: IncludeAll is on while anything
            // is unchecked, and ExcludeAll is on while anything is checked.
            if (commandSource.CommandID.Equals(UICommands.IncludeAll))
            {
                commandSource.Enabled = viewModelControl.HasAnyUncheckedNodes();
                handled = true;
            }
            else if (commandSource.CommandID.Equals(UICommands.ExcludeAll))
            {
                commandSource.Enabled = viewModelControl.HasAnyCheckedNodes();
                handled = true;
            }
            else
            {
                // viewModelNodes keeps only the selected nodes backed by a reference or a complex
                // type, which are the nodes Include and Exclude are judged on. Enabled starts
                // false, so the data commands stay off unless a qualifying SMO node sets them.
                var selectedNodes = serviceProvider.GetRequiredService<ISelectionService>().GetSelectedItemsOfType<ViewModelNode>();
                var viewModelNodes = selectedNodes?.Where(x => x.UnderlyingItem is RefBase or ComplexType).ToList();
                commandSource.Enabled = false;
                // The data commands are judged only when an SMO node or SMO reference is selected.
                // Each selected node with data reference children is tested in turn and overwrites
                // Enabled, so the last such node in selection order decides the result.
                if (selectedNodes.Where(x => x is AddItemViewSmoNode or AddItemViewSmoNodeRef).Any())
                {
                    var dataNodesToPass = selectedNodes.Where(x => x.Nodes.OfType<AddItemViewSmoDataNodeRef>().Any());
                    foreach (var node in dataNodesToPass)
                    {
                        // True when at least one data reference child is unchecked, whatever the
                        // name suggests. Example: children that are Checked and Unchecked give
                        // true, so IncludeData can be on and ExcludeData cannot.
                        var noCheckedDataNodes = node.Nodes.OfType<AddItemViewSmoDataNodeRef>().
                                Where(x => x.Checked == CheckState.Unchecked).Any();
                        if (commandSource.CommandID.Equals(UICommands.IncludeData))
                        {
                            // IncludeData needs an unchecked data child and an underlying TypeRef
                            // without the ProvidesData flag. Any other case turns it off.
                            if (noCheckedDataNodes && node.UnderlyingItem is TypeRef typeRef && !typeRef.Flags.Contains(ComplexTypeFlags.ProvidesData))
                            {
                                commandSource.Enabled = true;
                            }
                            else { commandSource.Enabled = false; }
                        }
                        if (commandSource.CommandID.Equals(UICommands.ExcludeData))
                        {

                            // ExcludeData is the mirror case: no data child is Unchecked (all are
                            // Checked or Indeterminate), again on a TypeRef without ProvidesData.
                            if (!noCheckedDataNodes && node.UnderlyingItem is TypeRef dataTypeRef && !dataTypeRef.Flags.Contains(ComplexTypeFlags.ProvidesData))
                            {
                                commandSource.Enabled = true;
                            }
                            else { commandSource.Enabled = false; }
                        }
                    }
                }
                // Include and Exclude are decided after the data block and are the only
                // per-selection commands marked handled. IncludeData and ExcludeData leave handled
                // false even when they were turned on.
                if (commandSource.CommandID == UICommands.Include)
                {
                    // On when any qualifying selected node is unchecked. A null result from the
                    // selection gives false.
                    commandSource.Enabled = viewModelNodes != null ? viewModelNodes.Where(x => x.Checked == CheckState.Unchecked).Any() : false;
                    handled = true;
                }
                else if (commandSource.CommandID == UICommands.Exclude)
                {
                    // Indeterminate counts as checked here, so a partly included node can still be
                    // excluded.
                    commandSource.Enabled = viewModelNodes != null ? viewModelNodes.Where(x => x.Checked != CheckState.Unchecked).Any() : false;
                    handled = true;
                }
            }

            e.Handled = handled;
        }

        /// <summary>
        /// Runs a command in two steps: it chooses the starting nodes and the target state, then
        /// passes them to CheckNodeBehaviour, which does the whole cascade.
        /// </summary>
        protected override void OnExecuteCommand(object sender, CommandEventArgs e)
        {
            var serviceProvider = this.ServiceProvider;
            var commandSource = e.MenuCommand;
            var dialogHostService = serviceProvider.GetRequiredService<IDialogHostService>();
            var viewModelControl = dialogHostService.Page as ModelTreeControl;
            var viewModel = viewModelControl.ViewModel;
            var model = viewModelControl.GetRequiredService<IModel>();
            bool handled = false;
            var selectionService = serviceProvider.GetRequiredService<ISelectionService>();

            if (commandSource.CommandID.Equals(UICommands.Include) ||
                commandSource.CommandID.Equals(UICommands.Exclude))
            {
                var checkState = commandSource.CommandID.Equals(UICommands.Include) ? CheckState.Checked : CheckState.Unchecked;
                // Every selected component is cast to ViewModelNode, so a selection holding any
                // other type throws InvalidCastException here.
                var selectedNodes = selectionService.GetSelectedComponents().Cast<ViewModelNode>().ToArray();

                this.CheckNodeBehaviour(selectedNodes, checkState);
                handled = true;
            }
            else if (commandSource.CommandID.Equals(UICommands.IncludeAll) ||
                     commandSource.CommandID.Equals(UICommands.ExcludeAll))
            {
                var checkState = commandSource.CommandID.Equals(UICommands.IncludeAll) ? CheckState.Checked : CheckState.Unchecked;
                // Starts from every tree node's Tag rather than from the selection, so the cascade
                // covers the whole tree.
                var allNodes = viewModelControl.TreeView.AllNodes.Select(x => x.Tag).Cast<ViewModelNode>();

                this.CheckNodeBehaviour(allNodes, checkState);
                handled = true;
            }
            else if (commandSource.CommandID.Equals(UICommands.IncludeData) ||
                     commandSource.CommandID.Equals(UICommands.ExcludeData))
            {
                // The data commands act on the SMO data reference children of the selected SMO
                // nodes, not on the selected nodes alone.
                var checkState = commandSource.CommandID.Equals(UICommands.IncludeData) ? CheckState.Checked : CheckState.Unchecked;
                var selectNodes = selectionService.GetSelectedComponents().Cast<ViewModelNode>().ToArray();
                List<ViewModelNode> nodes = new List<ViewModelNode>();
                if ((selectNodes.Where(x => x is AddItemViewSmoNode or AddItemViewSmoNodeRef).Any()))
                {
                    var dataNodesToPass = selectNodes.Where(x => x.Nodes.OfType<AddItemViewSmoDataNodeRef>().Any());
                    foreach (var node in dataNodesToPass)
                    {
                        var childnodes = node.Nodes.OfType<AddItemViewSmoDataNodeRef>();
                        foreach (var c in childnodes)
                        {
                            // For IncludeData the owning SMO node is added before each of its data
                            // children. With two data children the list is parent, child, parent,
                            // child. ExcludeData passes only the children, and their parent is
                            // then recomputed by the parent pass.
                            if (commandSource.CommandID.Equals(UICommands.IncludeData)) { nodes.Add(node); }                           
                            nodes.Add(c);
                        }
                    }
                }
                // Skips the cascade when no data children were found, but still marks the command
                // handled.
                if (nodes.Any())
                {
                    this.CheckNodeBehaviour(nodes, checkState);
                }
                handled = true;
            }

            e.Handled = handled;
        }

        /// <summary>
        /// Works in two phases. Phase one is a breadth-first walk that changes no state except for
        /// DataViewNode entries. It fills nodeIdsAdded with nodes to set to state and
        /// nodeIdsToAnalyseParent with nodes whose state will come from their children. Phase two
        /// applies both sets. When the host page is not a ModelTreeControl, only the cursor is
        /// touched.
        /// </summary>
        private void CheckNodeBehaviour(IEnumerable<ViewModelNode> nodes, CheckState state)
        {
            var cursor = Cursor.Current;
            var dialogHostService = this.ServiceProvider.GetRequiredService<IDialogHostService>();
            var viewModelControl = dialogHostService.Page as ModelTreeControl;

            if (viewModelControl != null)
            {
                var model = viewModelControl.GetRequiredService<IModel>();
                var viewModel = viewModelControl.ViewModel as AddItemView;
                var serviceProvider = this.ServiceProvider;
                var taskManager = serviceProvider.GetService<IAsyncTaskManagerService>();
                var session = viewModelControl.GetRequiredService<Deployment.Management.Session>();
                var nodeIdsAdded = new HashSet<uint>();
                var nodeIdsSkipped = new HashSet<uint>();
                var nodeIdsToAnalyse = new HashSet<uint>();
                var nodeIdsToAnalyseParent = new HashSet<uint>();
                // Holding Ctrl while the command runs, or a session with NoAnalyze set, turns off
                // dependency spreading. Children and parents are still handled.
                var skipAnalysis = Control.ModifierKeys == Keys.Control || session.NoAnalyze;
                // With analysis on, checking adds CheckDependencies, giving options 7. Unchecking
                // keeps options 6.
                var options = CheckOptions.CheckChildren | CheckOptions.CheckParent;
                if (!skipAnalysis)
                {
                    if (state != CheckState.Unchecked)
                    {
                        // Check the checkboxes with default selection (Select with dependant items)
                        options |= CheckOptions.CheckDependencies;
                    }
                }

                // Only a frmDialog host offers the include-dependent-items setting. When that
                // setting is off, CheckChildren is cleared, so 7 becomes 5, and children are
                // neither queued nor set directly.
                var page = dialogHostService as frmDialog;
                if (page != null)
                {
                    // Honour user setting for including dependent items
                    if (page.GetIncludeDependentItems() == false)
                    {
                        options &= ~CheckOptions.CheckChildren;
                    }
                }

                // processed stops a node id from being queued twice through child, workflow-parent
                // or linked-node links. Each queue entry carries the node, the options it was
                // reached with, and its depth from the starting nodes.
                var processed = new HashSet<uint>();
                var queue = new Queue<Tuple<ViewModelNode, CheckOptions, int>>();

                // The wait cursor stays until the saved cursor is put back at the end of the
                // method.
                Cursor.Current = Cursors.WaitCursor;

                foreach (var node in nodes)
                {
                    // Category nodes start with CheckFirstLevelDependencies added, so their
                    // children are queued even when CheckDependencies is off, for example when
                    // unchecking or with Ctrl held. The flag passes unchanged to every node they
                    // queue.
                    if (node is AddItemViewCategoryNode ||
                        node is AddItemViewCategoryNodeRef)
                    {
                        queue.Enqueue(Tuple.Create(node as ViewModelNode, options | CheckOptions.CheckFirstLevelDependencies, 0));
                    }
                    else
                    {
                        queue.Enqueue(Tuple.Create(node, options, 0));
                    }

                    // Starting nodes are marked processed but queued without that test, so a node
                    // that appears twice in nodes is queued twice.
                    processed.Add(node.Id);
                }

                while (queue.Count > 0)
                {
                    var tuple = queue.Dequeue();
                    var node = tuple.Item1;
                    var option = tuple.Item2;
                    var level = tuple.Item3;
                    // parentOptions always contains CheckParent. It is the option set given to
                    // nodes that subscribe to a complex type.
                    var parentOptions = option | CheckOptions.CheckParent;
                    var dataNodeOptions = option;

                    // A DataViewNode is checked at once. Its linked node, plus that node's parent
                    // when checking, then runs through a nested cascade, and this loop carries on
                    // with the linked node in place of the data view node.
                    if (node is DataViewNode)
                    {
                        this.CheckNode(node, state);
                        node = ((DataViewNode)node).LinkedNode;
                        var xNodes = new List<ViewModelNode>();
                        if (node.Parent != null && state == CheckState.Checked)
                        {
                            xNodes.Add(node.Parent);
                        }
                        xNodes.Add(node);
                        this.CheckNodeBehaviour(xNodes, state);
                    }
                    if (node is AddItemViewCategoryNodeRef ||
                             node is AddItemViewCategoryNode)
                    {
                        dataNodeOptions |= CheckOptions.CheckChildren | CheckOptions.CheckParent;
                    }
                    else if (node is AddItemViewSmoDataNodeRef ||
                              node is AddItemViewSmoDataNode)
                    {
                        if ((dataNodeOptions & CheckOptions.CheckParent) == CheckOptions.CheckParent)
                        {
                            dataNodeOptions ^= CheckOptions.CheckParent;
                        }

                    }
                    // These four flags are read from the options the node was queued with. They
                    // decide whether its children, its parents and its dependencies are followed.
                    var isCheckingChildren = (option & CheckOptions.CheckChildren) == CheckOptions.CheckChildren;
                    var isCheckingParent = (option & CheckOptions.CheckParent) == CheckOptions.CheckParent;
                    var isCheckingDependencies = (option & CheckOptions.CheckDependencies) == CheckOptions.CheckDependencies;
                    var isCheckingFirstLevelDependencies = (option & CheckOptions.CheckFirstLevelDependencies) == CheckOptions.CheckFirstLevelDependencies;


                    if (isCheckingFirstLevelDependencies)
                    {
                        dataNodeOptions ^= CheckOptions.CheckFirstLevelDependencies;
                    }

                    // An uncategorised node is expanded only the first time it is seen. The Add
                    // both guards against repeats and schedules the node for a CheckParent pass.
                    // Its complex type children are queued with the same options; on a later visit
                    // it takes the general path below.
                    if (node is AddItemViewUncategorisedNode &&
                                nodeIdsToAnalyseParent.Add(node.Id))
                    {
                        // Code to parse all complex types in uncategorised node
                        // Check child complex types of uncategorised
                        foreach (var child in node.Nodes.OfType<AddItemViewComplexTypeNode>())
                        {
                            if (processed.Add(child.Id))
                            {
                                queue.Enqueue(Tuple.Create<ViewModelNode, CheckOptions, int>(child, option, level + 1));
                            }
                        }
                    }
                    else
                    {
                        // For a complex type reference, a process reference also queues its parent
                        // web workflow reference. The linked complex type node is queued only when
                        // analysis is on or the reference sits in a category reference, and only
                        // if it has not already been added or processed.
                        if (node is AddItemViewComplexTypeNodeRef)
                        {
                            if (node is AddItemViewProcessNodeRef)
                            {
                                var pcp = ((AddItemViewProcessNodeRef)node).Parent as AddItemViewWebWorkflowNodeRef;
                                if (pcp != null && processed.Add(pcp.Id))
                                {
                                    queue.Enqueue(Tuple.Create<ViewModelNode, CheckOptions, int>(pcp, option, level + 1));
                                }
                            }
                            var nodeRef = (AddItemViewComplexTypeNodeRef)node;
                            var childNode = nodeRef.LinkedNode as AddItemViewComplexTypeNode;
                            if (!session.NoAnalyze || (node.Parent != null && node.Parent is AddItemViewCategoryNodeRef))
                            {
                                if (childNode != null &&
                                    !nodeIdsAdded.Contains(childNode.Id) &&
                                    processed.Add(childNode.Id))
                                {
                                    queue.Enqueue(Tuple.Create<ViewModelNode, CheckOptions, int>(childNode, option, level + 1));
                                }
                            }

                            // The reference itself is always set to the target state. The first
                            // time it is added, it is taken out of the parent set, so its state
                            // comes from the command and not from its children.
                            if (nodeIdsAdded.Add((node as AddItemViewComplexTypeNodeRef).Id))
                            {
                                nodeIdsToAnalyseParent.Remove((node as AddItemViewComplexTypeNodeRef).Id);
                            }
                        }
                        else if (node is AddItemViewComplexTypeNode)
                        {
                            // A complex type node that is already added is skipped entirely,
                            // children and parents included. Repeated queue entries for the same
                            // node therefore do no further work.
                            if (!nodeIdsAdded.Add(node.Id))
                            {
                                continue;
                            }

                            nodeIdsToAnalyseParent.Remove((node as AddItemViewComplexTypeNode).Id);

                            // Nodes subscribed to this complex type are queued with CheckParent
                            // forced on, as long as they have a checkbox or sit in a category.
                            // Their ancestors are then recomputed as well.
                            if (viewModel != null)
                            {
                                foreach (AddItemViewNodeBase nodeBase in viewModel.GetNodesSubscribedToNodeId(node.Id))
                                {
                                    if (nodeBase.HasCheckbox ||
                                        nodeBase.IsInCategory())
                                    {
                                        queue.Enqueue(Tuple.Create<ViewModelNode, CheckOptions, int>(nodeBase, parentOptions, level + 1));
                                    }
                                }

                                // Other nodes with the same name and namespace are queued with
                                // CheckParent cleared. parentOptions always has that bit set, so
                                // the XOR removes it; for example 7 becomes 3. The Id test leaves
                                // the node itself out.
                                foreach (AddItemViewNodeBase nodeBase2 in viewModel.FindNodesByNameNamespace(
                                                                node.UnderlyingItem.Name, ((TypedItemBase)(ComplexType)node.UnderlyingItem).Namespace))
                                {
                                    if (nodeBase2.HasCheckbox ||
                                        nodeBase2.IsInCategory())
                                    {
                                        if (nodeBase2.Id != node.Id)
                                        {
                                            queue.Enqueue(Tuple.Create<ViewModelNode, CheckOptions, int>(nodeBase2, parentOptions ^ CheckOptions.CheckParent, level + 1));
                                        }
                                    }
                                }
                            }
                        }

                        if (isCheckingChildren)
                        {
                            // Check Child/sub items
                            foreach (ViewModelNode child in node.Nodes)
                            {
                                // Process all dependencies required for child node complex types & data as well as root WFs and SMOs, data nodes should not be processed as dependencies, rather be checked.
                                // Children of WFs in both RVs or the CV will not have their data processed as dependencies
                                // Chilren of processes in the CV or WFs will be processed as dependencies
                                if (processed.Add(child.Id) &&
                                        (isCheckingDependencies || isCheckingFirstLevelDependencies ||
                                         (node is AddItemViewWebWorkflowNode && child is AddItemViewProcessNodeRef) || ((node is AddItemViewWebWorkflowNodeRef && child is AddItemViewProcessNodeRef)) ||
                                         (node is AddItemViewSmoNode && child is AddItemViewSmoDataNodeRef) || ((node is AddItemViewSmoNodeRef && child is AddItemViewSmoDataNodeRef))))
                                {
                                    if (!(child is AddItemViewSmoDataNodeRef) || (child is AddItemViewSmoDataNodeRef && state == CheckState.Unchecked))
                                    {
                                        queue.Enqueue(Tuple.Create<ViewModelNode, CheckOptions, int>(child, option, level + 1));
                                    }
                                    continue;
                                }

                                // Direct add: the child gets the target state without its own
                                // children or parents being walked. When checking, data references
                                // are left alone here too.
                                if (!(child is AddItemViewSmoDataNodeRef) || (child is AddItemViewSmoDataNodeRef && state == CheckState.Unchecked))
                                {
                                    nodeIdsAdded.Add(child.Id);
                                    nodeIdsToAnalyseParent.Remove(child.Id);
                                }
                            }
                        }

                        if (isCheckingParent)
                        {
                            // Go up the tree and add all the items so we can check their parents check
                            for (ViewModelNode parent = node.Parent; parent != null && !(parent is AddItemViewUncategorisedNode); parent = parent.Parent)
                            {
                                // Each ancestor up to, but not including, an uncategorised node is
                                // scheduled for CheckParent unless it is already set directly.
                                if (!nodeIdsAdded.Contains(parent.Id))
                                {
                                    nodeIdsToAnalyseParent.Add(parent.Id);
                                }

                                // A category reference also schedules its linked category and
                                // every complex type reference sharing that category's name and
                                // namespace. Those other references may be elsewhere in the tree.
                                if (parent is AddItemViewCategoryNodeRef)
                                {
                                    var refNode = (parent as AddItemViewCategoryNodeRef).LinkedNode;
                                    if (refNode != null && !nodeIdsAdded.Contains(refNode.Id))
                                    {
                                        nodeIdsToAnalyseParent.Add(refNode.Id);
                                    }
                                    if (refNode != null)
                                    {
                                        var complexType = (ComplexType)refNode.UnderlyingItem;
                                        foreach (AddItemViewNodeBase nodeBase4 in from x in ((AddItemView)refNode.Model).FindNodesByNameNamespace(((ModelItemBase)complexType).Name, ((TypedItemBase)complexType).Namespace) where x is AddItemViewComplexTypeNodeRef select x)
                                        {
                                            if (!nodeIdsAdded.Contains(nodeBase4.Id))
                                            {
                                                nodeIdsToAnalyseParent.Add(nodeBase4.Id);
                                            }
                                        }
                                    }
                                }
                                else if (parent is AddItemViewCategoryNode)
                                {
                                    // A category node schedules the complex type references that
                                    // share its own name and namespace, the same way the reference
                                    // case does.
                                    var complexType = (ComplexType)parent.UnderlyingItem;
                                    foreach (AddItemViewNodeBase nodeBase4 in from x in ((AddItemView)parent.Model).FindNodesByNameNamespace(((ModelItemBase)complexType).Name, ((TypedItemBase)complexType).Namespace) where x is AddItemViewComplexTypeNodeRef select x)
                                    {
                                        if (!nodeIdsAdded.Contains(nodeBase4.Id))
                                        {
                                            nodeIdsToAnalyseParent.Add(nodeBase4.Id);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Without an AddItemView nothing is applied in this phase, although DataViewNode
                // entries were already checked in phase one.
                if (viewModel != null)
                {
                    // Check all nodes which need checking
                    var nodesToCheck = from x in nodeIdsAdded select (AddItemViewNodeBase)viewModel.GetNodeFromId(x);
                    var parentNodesToCheck = from x in nodeIdsToAnalyseParent select viewModel.GetNodeFromId(x);
                    // The queries are deferred, so ids are turned into nodes as each loop runs.
                    // All direct changes finish before any parent is recomputed, so CheckParent
                    // sees the new child states.
                    foreach (var node in nodesToCheck)
                    {
                        this.CheckNode(node, state);
                    }

                    // Each scheduled node is recomputed once from its children's current states.
                    foreach (var node in parentNodesToCheck)
                    {
                        this.CheckParent(node, nodeIdsToAnalyse, state);
                    }
                }
            }
            // Put back on both paths, including when no ModelTreeControl was hosted.
            Cursor.Current = cursor;
        }

        /// <summary>
        /// Works out a node's state from its children. Hidden children are ignored unless the node
        /// is itself a hidden category. Unchecked SMO data nodes never count as unchecked, but
        /// checked ones count as checked; an SMO node with a checked child and an unchecked data
        /// reference therefore comes out Checked. Ids of nodes it changes go into nodeIdsToAnalyse.
        /// </summary>
        private void CheckParent(ViewModelNode node, HashSet<uint> nodeIdsToAnalyse, CheckState state)
        {
            var viewModel = node.Model as AddItemView;
            bool hasOffCheckedChildren = false;
            bool hasCheckedChildren = false;
            bool hasIndeterminateChildren = false;

            // For a hidden category every child is counted. For any other node, hidden children
            // are left out of all three tests.
            if ((node is AddItemViewCategoryNode ||
                     node is AddItemViewCategoryNodeRef) && viewModel.IsHiddenItem(node))
            {
                hasOffCheckedChildren = node.Nodes.Cast<ViewModelNode>().Where(
                                    x => x.Checked == CheckState.Unchecked && !(x is AddItemViewSmoDataNodeRef) && !(x is AddItemViewSmoDataNode)).Any();
                hasCheckedChildren = node.Nodes.Cast<ViewModelNode>().Where(
                                    x => x.Checked != CheckState.Unchecked).Any();
                hasIndeterminateChildren = node.Nodes.Cast<ViewModelNode>().Where(
                                    x => x.Checked == CheckState.Indeterminate).Any();
            }
            else
            {
                hasOffCheckedChildren = node.Nodes.Cast<ViewModelNode>().Where(
                                        x => x.Checked == CheckState.Unchecked && !viewModel.IsHiddenItem(x) && !(x is AddItemViewSmoDataNodeRef) && !(x is AddItemViewSmoDataNode)).Any();
                hasCheckedChildren = node.Nodes.Cast<ViewModelNode>().Where(
                                    x => x.Checked != CheckState.Unchecked && !viewModel.IsHiddenItem(x)).Any();
                hasIndeterminateChildren = node.Nodes.Cast<ViewModelNode>().Where(
                                    x => x.Checked == CheckState.Indeterminate && !viewModel.IsHiddenItem(x)).Any();
            }

            bool changed = false;
            // Mixed children give Indeterminate. Only checked children give Checked, or
            // Indeterminate if any of them is indeterminate. Only unchecked children give
            // Unchecked. With no counted children at all, for example only unchecked data nodes,
            // the node keeps its state.
            if (hasOffCheckedChildren && hasCheckedChildren)
            {
                if (node.Checked != CheckState.Indeterminate)
                {
                    this.CheckNode(node, CheckState.Indeterminate);
                    changed = true;
                }
            }
            else if (!hasOffCheckedChildren && hasCheckedChildren)
            {
                // All items are on so check parent
                if (hasIndeterminateChildren)
                {
                    this.CheckNode(node, CheckState.Indeterminate);
                    changed = true;
                }
                else
                {
                    this.CheckNode(node, CheckState.Checked);
                    changed = true;
                }

            }
            else if (hasOffCheckedChildren && !hasCheckedChildren)
            {
                // All items are off, uncheck if not already unchecked
                if (node.Checked != CheckState.Unchecked)
                {
                    this.CheckNode(node, CheckState.Unchecked);
                    changed = true;
                }
            }

            // A complex type reference whose linked node is Indeterminate is forced to
            // Indeterminate, overriding the Checked or Unchecked result of the child rules.
            if (node is AddItemViewComplexTypeNodeRef &&
                ((AddItemViewComplexTypeNodeRef)node).LinkedNode != null &&
                node.Checked != CheckState.Indeterminate &&
                ((AddItemViewComplexTypeNodeRef)node).LinkedNode.Checked == CheckState.Indeterminate)
            {
                this.CheckNode(node, CheckState.Indeterminate);
                changed = true;
            }

            // When checking, a category that ends Checked and has never been expanded is expanded
            // once. Each child not already Checked is then set Checked directly, with no further
            // cascade.
            if (state == CheckState.Checked && node.Checked == CheckState.Checked)
            {
                if (node is AddItemViewCategoryNode ||
                    node is AddItemViewCategoryNodeRef)
                {
                    // First expansion
                    if (!node.HasExpandedOnce)
                    {
                        node.Expand();

                        // Select all children
                        foreach (ViewModelNode child in node.Nodes)
                        {
                            // Only select the children if it is not already checked
                            if (child.Checked != CheckState.Checked)
                            {
                                this.CheckNode(child, CheckState.Checked);
                            }
                        }
                    }
                }
            }

            // nodeIdsToAnalyse belongs to the caller, so this is how a change is reported back.
            if (changed)
            {
                nodeIdsToAnalyse.Add(node.Id);
            }
        }

        /// <summary>
        /// Passes each node to ResolveNode with one shared set. nodesToCheck is passed by ref, so a
        /// set created inside comes back to the caller.
        /// </summary>
        private void ResolveNodes(IEnumerable<ViewModelNode> nodes, CheckState state, bool adminMode, ViewModel viewModel, ref HashSet<uint> nodesToCheck)
        {
            foreach (ViewModelNode node in nodes)
            {
                this.ResolveNode(node, state, adminMode, viewModel, ref nodesToCheck);
            }
        }

        /// <summary>
        /// Collects node ids depth-first into nodesToCheck, creating the set when it is null. A
        /// node whose id is already present is not revisited. In admin mode the walk goes only
        /// below items that inherit from the Category type; a category holding a complex type adds
        /// both ids, but not the ids of the complex type's children.
        /// </summary>
        private void ResolveNode(ViewModelNode node, CheckState state, bool adminMode, ViewModel viewModel, ref HashSet<uint> nodesToCheck)
        {
            if (nodesToCheck == null)
            {
                nodesToCheck = new HashSet<uint>();
            }

            var typedItem = node.UnderlyingItem as ITypedItem;

            if (nodesToCheck.Add(node.Id))
            {
                if (!adminMode || typedItem.IsInheritedFrom("Category", "urn:SourceCode/Category"))
                {
                    //
                    // Check all children first
                    // 
                    this.ResolveNodes(node.Nodes, state, adminMode, viewModel, ref nodesToCheck);
                }
            }
        }

        /// <summary>
        /// Works out the state a node should start with when added. Only nodes with a checkbox can
        /// start in a state other than Unchecked. Without a ModelTreeControl host the answer is
        /// Unchecked.
        /// </summary>
        internal CheckState GetCheckStateOnAdd(ViewModelNode node)
        {
            var dialogHostService = this.ServiceProvider.GetRequiredService<IDialogHostService>();
            var viewModelControl = dialogHostService.Page as ModelTreeControl;

            if (viewModelControl != null)
            {
                var model = viewModelControl.GetRequiredService<IModel>();
                var viewModel = viewModelControl.ViewModel as AddItemView;
                var serviceProvider = this.ServiceProvider;
                var taskManager = serviceProvider.GetService<IAsyncTaskManagerService>();
                var session = viewModelControl.GetRequiredService<Deployment.Management.Session>();
                var nodeParent = node.Parent as AddItemViewNodeBase;
                var uncheckedCheckState = CheckState.Unchecked;

                if (node.HasCheckbox)
                {
                    // A complex type node starts Checked when any complex type reference with its
                    // name and namespace is checked; otherwise it keeps its current state. If the
                    // view model is not an AddItemView, it falls through to Unchecked.
                    if (node is AddItemViewComplexTypeNode)
                    {
                        // Check if a detailed reference is checked
                        var complex = (ComplexType)node.UnderlyingItem;
                        if (viewModel != null)
                        {
                            foreach (var nodeBase in from x in viewModel.FindNodesByNameNamespace(
                                ((ModelItemBase)complex).Name,
                                ((TypedItemBase)complex).Namespace)
                                                     where x is AddItemViewComplexTypeNodeRef
                                                     select x)
                            {
                                if (nodeBase.Checked == CheckState.Checked)
                                {
                                    return CheckState.Checked;
                                }
                            }

                            return node.Checked;
                        }
                    }
                    else if (node is AddItemViewComplexTypeNodeRef &&
                                 nodeParent != null &&
                                 !(nodeParent is AddItemViewRootNode) &&
                                 nodeParent.Checked != uncheckedCheckState)
                    {
                        //Need this condition for sto passing code, which checks SMOs based on MethodsToPassRef
                        if ((node as AddItemViewSmoDataNodeRef) is not null)
                        {
                            // An SMO data reference under an SMO node copies its linked node's
                            // state when it has a linked node, and that state can be Unchecked.
                            if (nodeParent is AddItemViewSmoNodeRef or AddItemViewSmoNode)
                            {
                                if ((node as AddItemViewSmoDataNodeRef).LinkedNode != null)
                                    return (node as AddItemViewSmoDataNodeRef).LinkedNode.Checked;
                            }
                        }
                        // Any other reference under a non-root parent that is checked or
                        // indeterminate keeps its own state if that is not Unchecked, and
                        // otherwise starts Checked. Adding under an included parent therefore
                        // includes the reference.
                        if (node.Checked != uncheckedCheckState)
                            return node.Checked;

                        return CheckState.Checked;
                    }
                }
            }

            // Root-level references, references under an unchecked parent, and nodes without a
            // checkbox all end here.
            return CheckState.Unchecked;
        }

        /// <summary>
        /// Every check-state change this handler makes goes through this method, and it is virtual
        /// so a subclass can act on each one. A null node is ignored.
        /// </summary>
        protected virtual void CheckNode(ViewModelNode node, CheckState state)
        {
            if (node == null)
            {
                return;
            }
            // Records complex type nodes whose underlying item has a positive Id before setting
            // the state. List.Contains keeps each node in the list only once.
            if (((IModelItem)node.UnderlyingItem).Id > 0 && !this._nodesInModel.Contains(node) && node is AddItemViewComplexTypeNode)
            {
                this._nodesInModel.Add(node);
            }
            node.Checked = state;
        }

    }
}
