/*
 * Adds the Analyse, Analyse-and-reset, Analyse-all and (in deployment mode) auto-analyse on/off
 * commands to a model tree, and decides when each is enabled or visible. Enabling depends on the
 * current selection, the session and whether a selected form or view is checked out. Running a
 * command queues background work on the view model's analyse queue: either the whole model graph,
 * or only the dependencies of the selected items, is compared or validated node by node. A static
 * busy flag and its change event stop overlapping runs and tell listeners when a run starts and
 * ends. A static set of built-in types, filled on the first enablement query, keeps session base
 * types out of every analysis.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Forms;
using System.Xml.XPath;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.Deployment.Management;
using SourceCode.HostClientAPI;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls
{
    public class AnalyseCommandHandler : CommandHandlerBase
    {
        /// <summary>
        /// Name/namespace pairs of the session's base types, compared without case under the
        /// current culture. The set is created only in OnQueryCommand, so that method must run
        /// before AnalyseAll, AnalyseItems or ExpireItemsCache read it. If no session exists on
        /// that first query, the set stays empty and is never filled later.
        /// </summary>
        static HashSet<Tuple<string, string>> _builtInTypes;

        /// <summary>
        /// Chosen at construction; it adds the auto-analyse toggle commands and makes the
        /// checked-out test read comparison results instead of validation results.
        /// </summary>
        bool _isDeployment;

        public AnalyseCommandHandler() : base() { }

        public AnalyseCommandHandler(bool isDeployment) : this()
        {
            _isDeployment = isDeployment;
        }

        /// <summary>
        /// Builds the command list the base class registers. The three analyse commands are always
        /// present; the auto-analyse pair exists only in deployment mode.
        /// </summary>
        protected override IEnumerable<DefineCommand> CreateDefinedCommands()
        {
            var list = new List<DefineCommand>();

            list.Add(new DefineCommand(StandardCommandId.Analyze));
            list.Add(new DefineCommand(StandardCommandId.AnalyzeAndReset));
            list.Add(new DefineCommand(StandardCommandId.AnalyzeAll));

            if (_isDeployment)
            {
                // Both toggles share the Analyse-all group and toolbar placement. The Off entry
                // has a priority one below the default, which orders it after the On entry.
                list.Add( new DefineCommand(UICommands.AutoAnalyzeOn, DefinedGroups.AnalyzeAll, UICommands.AnalyzeAll, Resources.EnableAutoAnalyze, "", UIModelConstants.AnalyseImage, CommandGroupPlacement.Toolbar, UICommands.DefaultPriority, Resources.EnableAutoAnalyzeTooltip));
                list.Add( new DefineCommand(UICommands.AutoAnalyzeOff, DefinedGroups.AnalyzeAll, UICommands.AnalyzeAll, Resources.DisableAutoAnalyze, "", UIModelConstants.AnalyseImage, CommandGroupPlacement.Toolbar, UICommands.DefaultPriority-1, Resources.DisableAutoAnalyzeTooltip));
            }

            return list;
        }

        /// <summary>
        /// Sets Enabled and Visible for each command this handler owns and marks the event handled.
        /// Everything is disabled while analysis is busy, while a comparison runs, or when there is
        /// no tree page or session.
        /// </summary>
        protected override void OnQueryCommand(object sender, CommandEventArgs e)
        {
            // The view model exists only when the dialog host's current page is a
            // ModelTreeControl; any other page leaves it null, which disables all commands below.
            IViewModel viewModel = ServiceProvider?.GetRequiredService<IDialogHostService>()?.Page is ModelTreeControl mtc ? mtc.GetService<IViewModel>() : null;
            SourceCode.Deployment.Management.Session session = ServiceProvider?.GetService<Session>();

            // The first query fills the shared built-in type set, so analysis started later can
            // skip those types.
            if (_builtInTypes == null)
            {
                _builtInTypes = new HashSet<Tuple<string, string>>(StringTupleComparer.CurrentCultureIgnoreCase);
                if (session != null)
                {
                    foreach (SourceCode.ComponentModel.ComplexType item in session.GetBaseTypes())
                    {
                        _builtInTypes.Add(Tuple.Create<string, string>(item.Name, item.Namespace));
                    }
                }
            }

            var menuCommand = e.MenuCommand;
            if (viewModel == null || session == null || session.ComparisonInProgress || BusyAnalysing)
            {
                menuCommand.Enabled = false;
                e.Handled = true;
            }
            else
            {
                // Analyse-all needs at least one top-level node with child nodes. A model whose
                // root nodes are all empty leaves it disabled.
                if (menuCommand.CommandID.Equals(UICommands.AnalyzeAll))
                {
                    var vm = (ViewModel)viewModel;
                    menuCommand.Enabled =
                        vm != null
                            && (vm.Nodes?.Count > 0
                                && vm.Nodes.Where(x => x.Nodes.Count > 0).Any());
                    e.Handled = true;
                }
                else if (menuCommand.CommandID.Equals(UICommands.AnalyzeAndReset))
                {
                    var selectionService = ServiceProvider?.GetRequiredService<ISelectionService>();

                    bool show;

                    // Shown only when the selection holds at least one reference or member item
                    // node. The `== true` turns a null result from the null-conditional chain into
                    // false.
                    menuCommand.Enabled = show = selectionService != null
                                                 && selectionService.GetSelectedItemsOfType<ViewModelNode>()?.Where(x => x.UnderlyingItem is RefBase || x.UnderlyingItem is MemberItemBase)?.Any() == true;

                    menuCommand.Visible = show;

                    if (menuCommand.Visible)
                    {
                        // Analyse-and-reset is the checked-out counterpart of Analyse. It stays
                        // visible only when a selected form or view is checked out, while plain
                        // Analyse (below) is hidden in that case. A selection with no form or view
                        // therefore shows Analyse only.
                        menuCommand.Enabled = show = IsCheckedOutFormOrView(viewModel, session, selectionService, _isDeployment);
                        menuCommand.Visible = show;
                    }

                    e.Handled = true;
                }
                else if (menuCommand.CommandID.Equals(UICommands.Analyze))
                {
                    var selectionService = ServiceProvider?.GetRequiredService<ISelectionService>();

                    bool show;

                    menuCommand.Enabled = show = selectionService != null
                                                 && selectionService.GetSelectedItemsOfType<ViewModelNode>()?.Where(x => x.UnderlyingItem is RefBase || x.UnderlyingItem is MemberItemBase)?.Any() == true;

                    menuCommand.Visible = show;

                    if (menuCommand.Visible)
                    {
                        menuCommand.Enabled = show = !IsCheckedOutFormOrView(viewModel, session, selectionService, _isDeployment);
                        menuCommand.Visible = show;
                    }

                    e.Handled = true;
                }
                else if (menuCommand.CommandID.Equals(UICommands.AutoAnalyzeOn))
                {
                    // The On and Off toggles mirror each other, so exactly one is enabled for a
                    // given session; a null session counts as auto-analyse off.
                    menuCommand.Enabled = !(session?.AutoAnalyze ?? false);
                    e.Handled = true;
                }
                else if (menuCommand.CommandID.Equals(UICommands.AutoAnalyzeOff))
                {
                    menuCommand.Enabled = session?.AutoAnalyze ?? false;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Tests only the first selected item that inherits from the Form or View type URN. Other
        /// selected items are ignored, and a selection with no form or view returns false.
        /// </summary>
        internal static bool IsCheckedOutFormOrView(IViewModel viewModel, ISession session, ISelectionService selectionService, bool isDeployment)
        {
            var formView = selectionService
                                .GetSelectedItemsOfType<ViewModelNode>()
                                .Select(x => x.UnderlyingItem)
                                .OfType<ITypedItem>()
                                .Where(itm => itm.IsInheritedFrom("urn:SourceCode/SmartForms/Form") || itm.IsInheritedFrom("urn:SourceCode/SmartForms/View"))
                                .FirstOrDefault();

            if (formView != null)
            {
                // The root item is read here but takes no part in the result.
                var rootItm = (viewModel as ModelView).RootNode.UnderlyingItem;

                if (isDeployment)
                {
                    // In deployment mode, a comparison result applies when its source matches the
                    // item's name and namespace, or failing that its target does. The item counts
                    // as checked out if any such result carries the checked-out code. Example: a
                    // form that only exists as a target still matches through the second test.
                    return session.ComparisonResults
                               .Where(cr =>
                                          {
                                              if (!cr.Source.Name.Equals(formView.Name) || !cr.Source.Namespace.Equals(formView.Namespace))
                                                  return cr.Target?.Name?.Equals(formView.Name) == true && cr.Target?.Namespace?.Equals(formView.Namespace) == true;
                                              return true;
                                          })
                               .Where(cr =>
                                          cr.Code == FormsValidationCodes.ItemCheckedOut)
                               .Any();
                }
                else
                {
                    // Outside deployment, only the first validation result whose source ID equals
                    // the item's ID is checked. No result means not checked out.
                    var validationResult = session.ValidationResults
                                                  .FirstOrDefault(valRes => valRes.SourceID == formView.Id);

                    return validationResult?.Code == FormsValidationCodes.ItemCheckedOut;
                }
            }

            return false;
        }

        /// <summary>
        /// Integer codes that comparison and validation results carry. The private constructor
        /// keeps the class as a holder of constants; only ItemCheckedOut is read in this handler.
        /// </summary>
        public sealed class FormsValidationCodes
        {
            private FormsValidationCodes() { }

            public static readonly int ItemCheckedOut = 1000;
            public static readonly int LicenseTypeInsufficient = 1001;
            public static readonly int ReferenceInformation = 1002;
            public static readonly int IncompatibleCustomization = 1003;
        }

        /// <summary>
        /// Runs the chosen command. For the analyse commands nothing happens while the tree's
        /// spinner is active, and the event stays unhandled.
        /// </summary>
        protected override void OnExecuteCommand(object sender, CommandEventArgs e)
        {
            var menuCommand = e.MenuCommand;

            if (menuCommand.CommandID.Equals(UICommands.AnalyzeAndReset))
            {
                var service = ServiceProvider.GetRequiredService<ISelectionService>();
                var modelTreeControl = ServiceProvider.GetService<IDialogHostService>()?.Page as ModelTreeControl;

                if (modelTreeControl?.SpinnerActive == false)
                {
                    var viewModel = modelTreeControl.ViewModel as ModelView;

                    var rootItem = viewModel.RootNode.UnderlyingItem;

                    var itemsToAnalyse = service.GetSelectedItemsOfType<ViewModelNode>()
                                                .Select(x => x.UnderlyingItem)
                                                .OfType<ITypedItem>();
                    // Reset first clears cached comparison state for the deployable complex types
                    // the selection depends on. The deploy count and the analysis that follow then
                    // start from fresh results.
                    ExpireItemsCache(viewModel, itemsToAnalyse);

                    CountCommandHandler.SetItemsToBeDeployedCount(viewModel);

                    // The decimal cast keeps the ratio from truncating to zero as integer division
                    // would. Example: 4 of 10 items selected gives 0.4 > 0.34, so the whole model
                    // is analysed; 3 of 10 gives 0.3, so only the selection is.
                    if ((decimal)service.SelectionCount / modelTreeControl.TreeView.ItemCount > 0.34m) // switch from selective analysis to all analysis above 34% items
                        AnalyseAll(viewModel, true, ServiceProvider);
                    else
                        AnalyseItems(viewModel, itemsToAnalyse);

                    // Clearing the selection after queuing makes the Analyse commands hide again
                    // on the next query, because they require selected reference or member nodes.
                    modelTreeControl.TreeView.ClearSelection();

                    e.Handled = true;
                }
            }
            else if (menuCommand.CommandID.Equals(UICommands.Analyze))
            {
                var service = ServiceProvider.GetRequiredService<ISelectionService>();
                var modelTreeControl = ServiceProvider.GetService<IDialogHostService>()?.Page as ModelTreeControl;

                if (modelTreeControl?.SpinnerActive == false)
                {
                    var viewModel = modelTreeControl.ViewModel as ModelView;

                    var rootItem = viewModel.RootNode.UnderlyingItem;

                    var itemsToAnalyse = service.GetSelectedItemsOfType<ViewModelNode>()
                                                .Select(x => x.UnderlyingItem)
                                                .OfType<ITypedItem>();

                    if ((decimal)service.SelectionCount / modelTreeControl.TreeView.ItemCount > 0.34m) // switch from selective analysis to all analysis above 34% items
                        AnalyseAll(viewModel, true, ServiceProvider);
                    else
                        AnalyseItems(viewModel, itemsToAnalyse);

                    modelTreeControl.TreeView.ClearSelection();

                    e.Handled = true;
                }
            }
            else if (menuCommand.CommandID.Equals(UICommands.AnalyzeAll))
            {
                var session = ServiceProvider.GetService<Session>();
                var modelTreeControl = ServiceProvider.GetService<IDialogHostService>()?.Page as ModelTreeControl;

                if (modelTreeControl != null && !modelTreeControl.SpinnerActive && session != null)
                {
                    var viewModel = modelTreeControl.ViewModel;

                    // The session cache is cleared only when no comparison context is set on the
                    // view model.
                    if (viewModel.CompareContext == null)
                        session.ClearCache();

                    // When the session was opened with analysis turned off, the user must confirm
                    // before a full analysis. Declining returns without marking the event handled.
                    // Accepting turns the option off and synchronizes the session before analysis
                    // is queued.
                    if (session.NoAnalyze && !modelTreeControl.AnalyseAllSignalOnIdle)
                    {
                        var uiService = ServiceProvider.GetService<IUIFrameworkService>();
                        if (DialogResult.Yes == uiService.ShowMessage(Resources.AnalyzeAllFromPartialMessage, Resources.AnalyzeAllFromPartialCaption,
                                                                      ExtendedMessageBoxButtons.YesNo, null))
                        {
                            session.SetOption("NoAnalyze", (object) false);
                            session.Synchronize();

                            AnalyseAll(viewModel, true, ServiceProvider);
                            modelTreeControl.TreeView.ClearSelection();

                            e.Handled = true;
                        }

                        return;
                    }

                    AnalyseAll(viewModel, true, ServiceProvider);
                    modelTreeControl.TreeView.ClearSelection();

                    e.Handled = true;
                }
            }
            else if (menuCommand.CommandID.Equals(UICommands.AutoAnalyzeOn))
            {
                var session = ServiceProvider.GetService<Session>();
                // Only sets the session option. The query handler then flips which toggle is
                // enabled, since each one reads AutoAnalyze.
                session.SetOption("AutoAnalyze", true);
                e.Handled = true;
            }
            else if (menuCommand.CommandID.Equals(UICommands.AutoAnalyzeOff))
            {
                var session = ServiceProvider.GetService<Session>();
                session.SetOption("AutoAnalyze", false);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Raised with a null sender and the new busy value each time SetBusyAnalysing runs,
        /// including when a queued run finishes.
        /// </summary>
        public static event EventHandler<bool> BusyAnalysingChanged;

        /// <summary>
        /// Shared by all handlers. The query handler disables every command while it is true, and
        /// AnalyseAll returns at once when it is set.
        /// </summary>
        public static bool BusyAnalysing;

        /// <summary>
        /// Updates the flag first so that event handlers reading BusyAnalysing see the new value.
        /// </summary>
        static void SetBusyAnalysing(bool busyAnalysing)
        {
            BusyAnalysing = busyAnalysing;
            BusyAnalysingChanged?.Invoke(null, BusyAnalysing);
        }

        /// <summary>
        /// Queues a full-model analysis. The busy flag is set before queuing and cleared in the
        /// queued work's finally block, so a second call made before the work runs returns without
        /// queuing again. Progress is reset at the end only when async is false; every call in this
        /// handler passes true.
        /// </summary>
        public static void AnalyseAll(ViewModel viewModel, bool async, IServiceProvider provider)
        {
            if (provider == null)
                throw new ArgumentNullException(nameof(provider));

            if (BusyAnalysing)
                return;

            SetBusyAnalysing(true);

            var uiService = provider.GetRequiredService<IUIFrameworkService>();
            uiService.SetUIDirty();

            var dialogService = viewModel.GetService<IDialogHostService>();
            var session = viewModel.GetService<Session>();
            var analyseAsyncService = viewModel.GetService<IAnalyseAsyncQueueService>();

            // All work below runs when the queue runs it, not during this call. The finally block
            // restores the busy flag and button state even if analysis throws.
            analyseAsyncService.Enqueue(QueuePriority.Normal, Resources.DiscoverNodeDependencies, () =>
                {
                    try
                    {
                        Model model = viewModel.RootNode.UnderlyingItem as Model;
                        if (model != null)
                        {
                            // Every graph item except built-in types is mapped to all tree nodes
                            // that show it; one item can have several nodes.
                            var nodes = model.GetGraphItems()
                                             .Where(x => !_builtInTypes.Contains(Tuple.Create<string, string>(x.Name, x.Namespace)))
                                             .SelectMany(y => viewModel.FindNodesFromUnderlyingItemId(y.Id)).ToList();

                            // Analyse all the items in the background
                            var analysedNodeIds = new HashSet<uint>();

                            // Analyse all complex types and their nodes
                            var ctNodes = nodes.OfType<ComplexTypeNode>().Where(x => x.IsDeployable && !((ComplexType)x.UnderlyingItem).Exclude).Reverse();
                            // Deployable, non-excluded complex type nodes are taken in reverse
                            // graph order. A single node is counted as two, so the progress total
                            // is never 1: one type reports step 1 of 2.
                            int ctnCount = 0;
                            int warmedNodes = 0;
                            int ctNodeCount = ctNodes.Count();
                            if (ctNodeCount == 1)
                                ctNodeCount = 2;
                            // The node progress total starts at 1 and grows by each complex type's
                            // subtree size as it is reached. Example: subtrees of 3 and 5 nodes
                            // give totals of 4, then 9, while warmedNodes counts up to 8.
                            int nodeCount = 1;

                            var progress = string.Empty;
                            // progress is always empty at this point, so the compare or validate
                            // text is chosen from the comparison context alone. Its two format
                            // slots take a type and a name.
                            if (string.IsNullOrEmpty(progress))
                            {
                                if (viewModel != null && viewModel.CompareContext != null)
                                    progress = Resources.AsyncComparingItem;
                                else
                                    progress = Resources.AsyncValidatingItem;
                            }

                            // First pass: push each node's check state into the session's conflict
                            // set, then force its analysis. The pass stops as soon as the queue
                            // reports it is unavailable, which is its cancelled state.
                            foreach (ModelViewNodeBase node in nodes.OfType<ModelViewNodeBase>())
                            {
                                // Sync session comparison results with the model view
                                SyncSessionComparisonResults(session, node);

                                if (analyseAsyncService != null && !analyseAsyncService.IsAvailable)
                                    break;
                                node.Analyse(true);
                            }

                            foreach (ComplexTypeNode ctn in ctNodes)
                            {
                                analyseAsyncService.UpdateProgress(ctNodeCount, ++ctnCount, string.Format(progress, ctn.Type, ctn.Name));

                                // With a comparison context, each complex type is compared before
                                // its nodes are analysed.
                                if (viewModel.CompareContext != null)
                                    session.Compare(ctn.UnderlyingItem as ITypedItem);
                                // analysedNodeIds keeps each node from being analysed twice. That
                                // matters when complex type subtrees overlap, or when a complex
                                // type node lies inside an earlier one's subtree.
                                if (!analysedNodeIds.Contains(ctn.Id))
                                {
                                    var allNodes = ctn.GetAllNodesRecursive();
                                    nodeCount += allNodes.Count();
                                    foreach (ViewModelNode node in allNodes)
                                    {
                                        analyseAsyncService.UpdateProgress(nodeCount, ++warmedNodes, string.Format(progress, ctn.Type, string.Format("{0} ({1})", ctn.Name, node.Name)));

                                        if (!analysedNodeIds.Contains(node.Id))
                                        {
                                            node.Analyse(false);
                                            analysedNodeIds.Add(node.Id);
                                        }
                                    }
                                    // Analyse and then force analyse of the parent to sync checkbox
                                    ctn.Analyse(false);
                                    analysedNodeIds.Add(ctn.Id);

                                }
                            }
                        }
                    }
                    finally
                    {
                        // Only the synchronous case clears progress here. The asynchronous case
                        // leaves the progress display to the queue.
                        if (analyseAsyncService != null && !async)
                            analyseAsyncService.UpdateProgress(0, 0, null);

                        if (dialogService != null) dialogService.RefreshButtonState();
                        SetBusyAnalysing(false);
                        uiService.SetUIDirty();
                    }
                });
        }

        /// <summary>
        /// Single-item shortcut that wraps the item in an array and forwards the optional success
        /// callback.
        /// </summary>
        public static void AnalyseItem(IModelView viewModel, ITypedItem item, Action success = null)
        {
            AnalyseItems(viewModel, new ITypedItem[] { item }, success);
        }

        /// <summary>
        /// Queues analysis of the given items and everything they depend on. The busy flag is set
        /// when the queued work starts, not when it is queued. success runs from the finally block,
        /// so it also runs when analysis throws.
        /// </summary>
        public static void AnalyseItems(IModelView viewModel, IEnumerable<ITypedItem> items, Action success = null)
        {
            var session = viewModel.GetService<Session>();
            Model model = viewModel.RootNode.UnderlyingItem as Model;

            var analyseAsyncService = viewModel.GetService<IAnalyseAsyncQueueService>();
            var dialogService = viewModel.GetService<IDialogHostService>();

            analyseAsyncService.Enqueue(QueuePriority.Normal, Resources.DiscoverNodeDependencies, () =>
            {
                SetBusyAnalysing(true);
                try
                {
                    // Each item is swapped for the source of the first Deploy-resolved comparison
                    // result whose target has its name and namespace. Items with no such result
                    // stay as they are. Dependencies are then worked out from the source side of a
                    // mapped comparison.
                    var relativeItems = items.Select(itm => session.ComparisonResults
                                                                   .Where(cpr => cpr.Resolution == ConflictResolution.Deploy)
                                                                   .Where(cpr =>
                                                                              {
                                                                                  if (cpr.Target?.Name?.Equals(itm.Name) == true && cpr.Target?.Namespace?.Equals(itm.Namespace) == true)
                                                                                      return true;
                                                                                  return false;
                                                                              })
                                                                   .Select(cpr => cpr.Source)
                                                                   .FirstOrDefault() ?? itm);

                    // The second argument is passed as true to the model's dependency lookup.
                    // Built-in types are then dropped by name and namespace.
                    var dependencyIds = model.GetDependentIds(relativeItems, true);
                    var dependencies = dependencyIds.Select(x => model.GetModelItem<ITypedItem>(x)).Where(x => !_builtInTypes.Contains(Tuple.Create<string, string>(x.Name, x.Namespace))).ToList();

                    // Analyse all the items in the background
                    var analysedNodeIds = new HashSet<uint>();

                    // For member items, make sure whether the underlying item is excluded first, if so remove exlude element
                    foreach (MemberItemBase itm in dependencies.OfType<MemberItemBase>())
                    {
                        foreach (MemberItemNode node in viewModel.FindNodesFromUnderlyingItemId(itm.Id).OfType<MemberItemNode>())
                        {
                            bool excluded = ((MemberItemBase)node.UnderlyingItem).Exclude;
                            if ((node.Checked != CheckState.Unchecked && excluded) || (node.Checked == CheckState.Unchecked && !excluded))
                            {
                                using (IModelChangeset tran = node.UnderlyingItem.Model.CreateChangeset("Partial Analysis - Include node before analysing"))
                                {
                                    ((MemberItemBase)node.UnderlyingItem).Exclude = !excluded;
                                    tran.Commit();
                                }
                                session.Synchronize();
                            }
                        }
                    }

                    // Analyse all complex types and their nodes
                    var progress = string.Empty;
                    if (viewModel != null && viewModel.CompareContext != null)
                        progress = Resources.AsyncComparingItem;
                    else
                        progress = Resources.AsyncValidatingItem;
                    // Only non-excluded complex types flagged deployable in the graph are
                    // analysed. A lone type is counted as two so the progress total is never 1.
                    var ctNodes = dependencies.OfType<ComplexType>().Where(x => x.Flags.Contains(ComplexTypeFlags.DeployableInGraph) && !x.Exclude);
                    int ctNodeCount = ctNodes.Count();
                    if (ctNodeCount == 1)
                        ctNodeCount = 2;
                    int ctnCount = 0;
                    int warmedNodes = 0;
                    int nodeCount = 1;
                    // Syncs the conflict state of every dependency node, in reverse dependency
                    // order, before any comparison or analysis runs.
                    foreach (ModelViewNodeBase node in dependencies.Reverse<ITypedItem>().Select(x => x).Select(x => viewModel.FindNodesFromUnderlyingItemId(x.Id)).SelectMany(y => y).OfType<ModelViewNodeBase>())
                    {
                        // Sync session comparison results with the model view
                        SyncSessionComparisonResults(session, node);
                    }
                    foreach (ComplexType ctn in ctNodes)
                    {
                        analyseAsyncService.UpdateProgress(ctNodeCount, ++ctnCount, string.Format(progress, UIModelConstants.GetItemType(ctn), string.IsNullOrEmpty(ctn.DisplayName) ? ctn.Name : ctn.DisplayName));
                        if (viewModel.CompareContext != null)
                            session.Compare(ctn);

                        // One complex type can appear as several nodes. Each unvisited node has
                        // its whole subtree analysed without forcing, then the node itself.
                        foreach (ModelViewNodeBase node in viewModel.FindNodesFromUnderlyingItemId(ctn.Id).OfType<ModelViewNodeBase>())
                        {
                            if (!analysedNodeIds.Contains(node.Id))
                            {
                                var allNodes = node.GetAllNodesRecursive();
                                nodeCount += allNodes.Count();
                                foreach (ViewModelNode viewModelNode in allNodes)
                                {
                                    analyseAsyncService.UpdateProgress(nodeCount, ++warmedNodes, string.Format(progress, node.Type, string.Format("{0} ({1})", node.Name, viewModelNode.Name)));

                                    if (!analysedNodeIds.Contains(viewModelNode.Id))
                                    {
                                        viewModelNode.Analyse(false);
                                        analysedNodeIds.Add(viewModelNode.Id);
                                    }
                                }

                                // Analyse and then force analyse of the parent to sync checkbox
                                node.Analyse(false);
                                analysedNodeIds.Add(node.Id);

                                // make sure to analyze web processes (which are deployed in a later stage)
                                if (node is WebProcessNode wpNode)
                                {
                                    (node as WebProcessNode).ProcessNode.Analyse(true);
                                    node.Analyse(true);
                                }
                            }
                        }

                    }

                    // Final pass over every dependency: member item nodes with children have their
                    // unvisited descendants force-analysed, then the member node itself.
                    foreach (ITypedItem itm in dependencies)
                    {
                        foreach (ModelViewNodeBase node in viewModel.FindNodesFromUnderlyingItemId(itm.Id).OfType<ModelViewNodeBase>())
                        {
                            if (node is MemberItemNode memberNode && memberNode.Nodes.Count > 0)
                            {
                                foreach (ModelViewNodeBase childNode in memberNode.GetAllNodesRecursive().OfType<ModelViewNodeBase>())
                                {
                                    if (!analysedNodeIds.Contains(childNode.Id))
                                    {
                                        childNode.Analyse(true);
                                        analysedNodeIds.Add(childNode.Id);
                                    }
                                }
                                memberNode.Analyse(true); // we have analysed all child items, so status can be calculated next time its accessed - forced
                            }

                            // A queue that is no longer available ends the node loop for the
                            // current dependency.
                            if (analyseAsyncService != null && !analyseAsyncService.IsAvailable)
                                break; // that'll be our cancelled state, so stop analysing.
                        }
                    }
                }
                finally
                {
                    // Unlike AnalyseAll, progress is always reset here, whatever queued the work.
                    if (analyseAsyncService != null)
                        analyseAsyncService.UpdateProgress(0, 0, null);
                    if (dialogService != null) dialogService.RefreshButtonState();
                    SetBusyAnalysing(false);

                    if (success != null) success.Invoke();
                }
            });
        }

        /// <summary>
        /// Makes the session's conflict list follow a node's checkbox. An unchecked node whose
        /// result is not CreatedResolved is excluded. A checked or indeterminate node whose result
        /// is CreatedResolved is resolved again. Nodes without a comparison result, or with no
        /// session, are left alone.
        /// </summary>
        static void SyncSessionComparisonResults(Session session, ModelViewNodeBase node)
        {
            if (session != null &&
                node.ComparisonResult != null)
            {
                if (node.Checked == CheckState.Unchecked && node.ComparisonResult.Status != ComparisonResultStatus.CreatedResolved)
                {
                    // A service object reference is excluded only when its visible parent is an
                    // unchecked SmartObject reference. Any other unchecked service object
                    // reference keeps its conflict.
                    if (node is ServiceObjectNodeRef)
                    {
                        // SOrefs share ServiceObjectMethod objects, only exclude when the parent is unchecked
                        if (node.VisibleParent is SmartObjectNodeRef so && so.Checked == CheckState.Unchecked)
                            session.ExcludeConflict(node.ComparisonResult);
                    }
                    else // Send the ones that should be excluded for comparison
                        session.ExcludeConflict(node.ComparisonResult);
                }
                else if (node.Checked != CheckState.Unchecked && node.ComparisonResult.Status == ComparisonResultStatus.CreatedResolved)
                {
                    // Send ones that were auto excluded from comparison
                    session.ResolveConflict(node.ComparisonResult);
                }
            }
        }

        /// <summary>
        /// For deployable complex types the given items depend on, built-ins excepted, each tree
        /// node that has children gets its comparison result reset, when one exists, and its cached
        /// item expired. Nodes without children are skipped entirely.
        /// </summary>
        static void ExpireItemsCache(ViewModel viewModel, IEnumerable<ITypedItem> items)
        {
            var session = viewModel.GetService<Session>();
            var model = viewModel.RootNode.UnderlyingItem as Model;
            var complexTypesOfInterest = model.GetDependentIds(items, true).Select(x => model.GetModelItem<ITypedItem>(x))
                                              .Where(x => !_builtInTypes.Contains(Tuple.Create<string, string>(x.Name, x.Namespace))).ToList().OfType<ComplexType>()
                                              .Where(x => x.Flags.Contains(ComplexTypeFlags.DeployableInGraph));

            foreach (var complexType in complexTypesOfInterest)
            {
                foreach (var node in viewModel.FindNodesFromUnderlyingItemId(complexType.Id).OfType<ComplexTypeNode>())
                {
                    // The comparison results are looked up by the underlying item's ID; a null
                    // result skips only the reset, and the cache is still expired.
                    var cpr = session.ComparisonResults[node.UnderlyingItem.Id];
                    if (node.Nodes.Count > 0)
                    {
                        if (cpr != null)
                            session.ResetConflict(cpr);
                        session.ExpireItemCache(node.UnderlyingItem as ITypedItem);
                    }
                }
            }
        }

        /// <summary>
        /// Works out a parent's checkbox from its children and records the parent for analysis when
        /// auto-analyse is on and the state was set. Hidden category nodes judge all their
        /// children; every other node ignores its hidden children.
        /// </summary>
        static void AnalyseParent(ViewModelNode node, HashSet<uint> itemIdsToAnalyse, Session session)
        {
            var modelView = node.Model as ModelView;

            if (node is SmartObjectNode || node is SmartObjectNodeRef)
                return; // these never have to be analysed

            bool allItemIsUnChecked;
            bool atLeastOneItemChecked;
            bool atLeastOneItemIsIndeterminate;

            if ((node is CategoryNode || node is CategoryNodeRef) && modelView.IsHiddenItem(node))
            {
                // Despite its name, this flag is true when any child is unchecked, not when all
                // are. The three flags read as: some unchecked, some not unchecked, some
                // indeterminate.
                allItemIsUnChecked = node.Nodes.Cast<ViewModelNode>().Where(x => x.Checked == CheckState.Unchecked).Any();
                atLeastOneItemChecked = node.Nodes.Cast<ViewModelNode>().Where(x => x.Checked != CheckState.Unchecked).Any();
                atLeastOneItemIsIndeterminate = node.Nodes.Cast<ViewModelNode>().Where(x => x.Checked == CheckState.Indeterminate).Any();
            }
            else
            {
                allItemIsUnChecked = node.Nodes.Cast<ViewModelNode>().Where(x => (x.Checked == CheckState.Unchecked) && (!modelView.IsHiddenItem(x))).Any();
                atLeastOneItemChecked = node.Nodes.Cast<ViewModelNode>().Where(x => (x.Checked != CheckState.Unchecked) && (!modelView.IsHiddenItem(x))).Any();
                atLeastOneItemIsIndeterminate = node.Nodes.Cast<ViewModelNode>().Where(x => (x.Checked == CheckState.Indeterminate) && (!modelView.IsHiddenItem(x))).Any();
            }

            bool analyse = false;

            // Mixed children make the parent indeterminate. Example: children Checked and
            // Unchecked give true/true, so the parent becomes Indeterminate, and analysis is
            // requested only if it was not already indeterminate.
            if (allItemIsUnChecked && atLeastOneItemChecked)
            {
                if (node.Checked != CheckState.Indeterminate)
                {
                    node.Checked = CheckState.Indeterminate;
                    analyse = true;
                }
            }
            else if (!allItemIsUnChecked && atLeastOneItemChecked)
            {
                if (atLeastOneItemIsIndeterminate)
                {
                    node.Checked = CheckState.Indeterminate; // child item has children which are indeterminate; or unchecked
                    analyse = true;
                }
                else
                {
                    node.Checked = CheckState.Checked; // Were not getting any unchecked items, its all checked
                    analyse = true;
                    if (node is ComplexTypeNode)
                        ((ComplexType)((ComplexTypeNode)node).UnderlyingItem).Exclude = false;
                }
            }
            else if (allItemIsUnChecked && !atLeastOneItemChecked)
            {
                if (node.Checked != CheckState.Unchecked)
                {
                    node.Checked = CheckState.Unchecked; // all is unchecked, parent must be unchecked
                    analyse = true;
                    if (node is ComplexTypeNode)
                        ((ComplexType)((ComplexTypeNode)node).UnderlyingItem).Exclude = true;
                }
            }

            // Only typed items can be queued, by ID, and only while the session's auto-analyse
            // option is on.
            if (session.AutoAnalyze && analyse && node.UnderlyingItem is ITypedItem)
                itemIdsToAnalyse.Add(((ITypedItem)node.UnderlyingItem).Id);
        }
    }
}
