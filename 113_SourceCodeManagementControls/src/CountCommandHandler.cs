/*
 * Keeps running totals of the items a package or deployment will hold, and shows them as status
 * text on the tree control. OnInitialize registers the handler as IPackageInfoService, subscribes
 * it to the model's change manager and computes the first counts by walking the visible deployable
 * nodes. After that, the IChangeEvents callbacks and the static Increase/Decrease methods adjust
 * the counters in place, and each adjustment rewrites the status text. The counters and the
 * provider are static, so every instance and every static caller share one set of values. Dispose
 * reverses the registration and the subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Collections;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Services;
using SourceCode.Management.Controls;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Counts items added to the Model while in Deployment mode.
    /// </summary>
    public class CountCommandHandler : CommandHandlerBase, IChangeEvents, IDisposable, IPackageInfoService
    {
        /// <summary>
        /// Every type counted, including excluded and referenced ones, and each Category type
        /// itself.
        /// </summary>
        private static int _totalItems;
        /// <summary>
        /// Types marked Exclude plus types whose comparison resolved to SameKeepNew; deploy mode
        /// subtracts these from the total.
        /// </summary>
        private static int _excludedItems;
        /// <summary>
        /// Non-excluded types flagged Referenced; package mode shows these apart from the rest of
        /// the total.
        /// </summary>
        private static int _referencedItems;

        private ModelView _modelView;
        /// <summary>
        /// This is static so that the static counting and status methods can reach it, and
        /// UpdateStatusMessage and SetStatus cast it to ModelTreeControl, so it must be the tree
        /// control itself.
        /// </summary>
        private static IServiceProvider _provider;

        public CountCommandHandler()
        { }

        protected override IEnumerable<DefineCommand> CreateDefinedCommands()
        {
            return Enumerable.Empty<DefineCommand>();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // _referencedItems is not reset here; SetItemsToBeDeployedCount below resets all three
            // counters whenever a model is present.
            _totalItems = 0;
            _excludedItems = 0;

            _provider = ServiceProvider;
            IServiceContainer container = _provider.GetService<IServiceContainer>();

            // The handler is registered only if no other IPackageInfoService is in the container
            // yet, so the first instance to initialise keeps the role.
            if (container != null && container.GetService<IPackageInfoService>() == null)
            {
                container.AddService(typeof(IPackageInfoService), this);
            }

            IModel model = _provider.GetService<IModel>();
            if (model != null)
            {
                model.GetRequiredService<IChangeManagerService>().Subscribe(this);
                ModelTreeControl mtc = _provider.GetRequiredService<IDialogHostService>().Page as ModelTreeControl;
                _modelView = mtc.ViewModel as ModelView;

                SetItemsToBeDeployedCount(_modelView);
            }
        }

        /// <summary>
        /// Recounts from scratch. Example: if the visible deployable nodes are types A, B and a
        /// reference to A, the reference resolves to A, which the name and namespace set has
        /// already seen, so the total is 2. With a null view the counters are zeroed and the status
        /// text is left as it was.
        /// </summary>
        public static void SetItemsToBeDeployedCount(ViewModel modelView)
        {
            _totalItems = 0;
            _excludedItems = 0;
            _referencedItems = 0;

            HashSet<Tuple<string, string>> alreadyProcessedSet = new HashSet<Tuple<string, string>>();

            if (modelView != null)
            {
                List<ViewModelNode> toBeDeployedNodes = modelView.AllVisibleNodes.Where(x => x.IsDeployable).Distinct().ToList();

                foreach (var node in toBeDeployedNodes)
                {
                    EvaluateNode(node, alreadyProcessedSet);
                }

                UpdateStatusMessage();
            }
        }

        /// <summary>
        /// References are followed to their linked node. A type already seen by name and namespace
        /// is skipped, and a Category type is counted itself and then recurses into its children.
        /// </summary>
        private static void EvaluateNode(ViewModelNode node, HashSet<Tuple<string, string>> alreadyProcessedSet)
        {
            if (node is ComplexTypeNodeRef)
            {
                EvaluateNode(((ComplexTypeNodeRef)node).LinkedNode, alreadyProcessedSet);
            }
            else if (node is ComplexTypeNode)
            {
                ComplexTypeNode castedNode = node as ComplexTypeNode;
                ComplexType complexType = (ComplexType)node.UnderlyingItem;

                // Types are deduplicated by name and namespace, not by node, so two nodes for the
                // same type count once.
                Tuple<string, string> checkTuple = Tuple.Create<string, string>(complexType.Name, complexType.Namespace);

                //If we already processed this type, return
                if (alreadyProcessedSet.Contains(checkTuple))
                {
                    return;
                }
                else
                {
                    alreadyProcessedSet.Add(checkTuple);
                }

                _totalItems++;

                //Excluded item will not be deployed.
                if (complexType.Exclude)
                {
                    _excludedItems++;
                    return;
                }

                //Same items are set to true because ENDPoint doesn't send customized server definitions. It always regenerates it.
                //We want to reject same items in the deployed set.

                if (castedNode.ComparisonResult != null && castedNode.ComparisonResult.Resolution == ConflictResolution.SameKeepNew)
                {
                    _excludedItems++;
                    return;
                }

                // A Category counts toward the total but never as referenced; only its children
                // can add to the referenced count.
                if (complexType.IsInheritedFrom("Category", "urn:SourceCode/Category"))
                {
                    IEnumerable<ViewModelNode> nodes = node.Nodes.Distinct();

                    foreach (var childNode in nodes)
                    {
                        EvaluateNode(childNode, alreadyProcessedSet);
                    }
                }
                else if (complexType.Flags.Contains(ComplexTypeFlags.Referenced))
                {
                    _referencedItems++;
                }
            }
        }

        /// <summary>
        /// Without a comparison context the package label shows total, total minus referenced and
        /// referenced. For example, 10 items with 4 referenced gives 10, 6 and 4. With a comparison
        /// context the deploy label shows total minus excluded, so 10 items with 3 excluded gives
        /// 7.
        /// </summary>
        private static void UpdateStatusMessage()
        {
            ModelTreeControl modelTreeControl = _provider as ModelTreeControl;

            if (modelTreeControl.ViewModel.CompareContext == null)
            {
                SetStatus(String.Format(Resources.PackageCountLabel, _totalItems, _totalItems - _referencedItems, _referencedItems));
            }
            else
            {
                SetStatus(String.Format(Resources.DeployCountLabel, _totalItems - _excludedItems));
            }
        }

        private static void SetStatus(string message)
        {
            IDialogHostService dialog = _provider.GetService<IDialogHostService>();
            if (dialog != null)
            {
                ModelTreeControl treeControl = _provider as ModelTreeControl;
                // When the caller is off the UI thread, the text is set through BeginInvoke, which
                // returns without waiting for the update.
                if (treeControl.InvokeRequired)
                    treeControl.BeginInvoke((MethodInvoker)(() => { dialog.SetStatusText(message); }));
                else
                    dialog.SetStatusText(message);
            }
        }

        protected override void OnQueryCommand(object sender, CommandEventArgs e)
        { }

        protected override void OnExecuteCommand(object sender, CommandEventArgs e)
        { }

        public static void IncreaseExcludedCount()
        {
            _excludedItems++;
            UpdateStatusMessage();
        }

        /// <summary>
        /// The count never goes below zero through this method.
        /// </summary>
        public static void DecreaseExcludedCount()
        {
            if (_excludedItems > 0)
                _excludedItems--;
            UpdateStatusMessage();
        }

        void IChangeEvents.PropertyChanged(INamedItem item, string propertyName, object oldValue, object newValue)
        {
            // Only changes to Exclude on CanExclude types where the value really changed can move
            // the excluded count.
            if (item is ComplexType complexType && complexType.Flags.Contains(ComplexTypeFlags.CanExclude))
            {
                if (propertyName.Equals("Exclude") && !SystemExtensions.IsEqual(oldValue, newValue))
                {
                    // Stays true, so the count is left alone, when no node is found or when the
                    // nodes checked resolved to SameKeepNew; those types are already counted as
                    // excluded by EvaluateNode.
                    bool comparisonExists = true;

                    // The walk stops at the first visible node. For each hidden node before it,
                    // only that node's first visible reference is checked. Any checked node or
                    // reference that is not SameKeepNew clears the flag, and nothing sets it back.
                    foreach (ComplexTypeNode node in _modelView.FindNodesFromUnderlyingItemId(complexType.Id).OfType<ComplexTypeNode>())
                    {
                        if (node.Visible)
                        {
                            if (node.ComparisonResult != null && node.ComparisonResult.Resolution == ConflictResolution.SameKeepNew)
                            {
                                break;
                            }

                            comparisonExists = false;
                            break;
                        }

                        foreach (var nodeRef in _modelView.GetNodesSubscribedToNodeId(node.Id).OfType<ComplexTypeNodeRef>())
                        {
                            if (nodeRef.Visible)
                            {
                                if (nodeRef.LinkedNode.ComparisonResult != null && nodeRef.LinkedNode.ComparisonResult.Resolution == ConflictResolution.SameKeepNew)
                                {
                                    break;
                                }

                                comparisonExists = false;
                                break;
                            }
                        }
                    }

                    if (!comparisonExists)
                    {
                        // Exclude switching to true adds one excluded item and switching to false
                        // removes one.
                        if ((bool)newValue)
                            _excludedItems++;
                        else
                            _excludedItems--;

                        UpdateStatusMessage();
                    }
                }
            }
        }

        void IChangeEvents.ItemAdded(IModelItemSet list, INamedItem itemAdded, int index)
        {
            // Only CanExclude types that are not Font types are counted, but the status text is
            // refreshed for every added item.
            if (itemAdded is ComplexType complexType && complexType.Flags.Contains(ComplexTypeFlags.CanExclude) && ItemPassesFilter(complexType))
            {
                _totalItems++;

                if (complexType.Exclude)
                {
                    _excludedItems++;
                }
                else
                if (complexType.Flags.Contains(ComplexTypeFlags.Referenced))
                {
                    _referencedItems++;
                }
            }

            UpdateStatusMessage();
        }

        void IChangeEvents.ItemRemoved(IModelItemSet list, INamedItem itemRemoved, int index)
        {
            if (itemRemoved is ComplexType complexType && complexType.Flags.Contains(ComplexTypeFlags.CanExclude) && ItemPassesFilter(complexType))
            {
                // _totalItems is kept at zero or above; the other two counters are decremented
                // without a check.
                if (_totalItems > 0)
                    _totalItems--;

                if (complexType.Exclude)
                {
                    _excludedItems--;
                }
                else
                if (complexType.Flags.Contains(ComplexTypeFlags.Referenced))
                {
                    _referencedItems--;
                }
            }

            UpdateStatusMessage();
        }

        void IChangeEvents.ItemMoved(IModelItemSet list, int oldIndex, int newIndex)
        { }

        void IChangeEvents.ItemReplaced(IModelItemSet list, INamedItem oldItem, INamedItem newItem, int index)
        { }

        /// <summary>
        /// A cleared item set zeroes all three counters, whichever set was cleared.
        /// </summary>
        void IChangeEvents.Cleared(IModelItemSet list)
        {
            _totalItems = 0;
            _referencedItems = 0;
            _excludedItems = 0;

            UpdateStatusMessage();
        }

        void IChangeEvents.FileContentUpdated(IFileItem item)
        { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unregisters this instance as IPackageInfoService and unsubscribes it from change events.
        /// Clearing the static provider affects every caller of the static methods.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                IServiceContainer container = ServiceProvider.GetService<IServiceContainer>();
                if (container != null)
                {
                    container.RemoveService(typeof(IPackageInfoService), false);
                }

                IModel model = ServiceProvider.GetService<IModel>();
                if (model != null)
                {
                    model.GetRequiredService<IChangeManagerService>().Unsubscribe(this);
                }
            }

            _provider = null;
            _modelView = null;
        }

        /// <summary>
        /// Types derived from the SmartForms Font type are left out of the incremental counts in
        /// ItemAdded and ItemRemoved.
        /// </summary>
        private bool ItemPassesFilter(ComplexType complexType)
        {
            // Filter some types out.
            if (complexType.IsInheritedFrom("Font", "urn:SourceCode/SmartForms"))
            {
                return false;
            }

            return true;
        }

        public int TotalItemCount
        {
            get
            {
                return _totalItems;
            }
        }

        public int ExcludedItemCount
        {
            get
            {
                return _excludedItems;
            }
        }

        /// <summary>
        /// Matches the number shown by the deploy label, for example 7 when the total is 10 and 3
        /// are excluded.
        /// </summary>
        public int ActiveItemCount
        {
            get
            {
                return _totalItems - _excludedItems;
            }
        }
    }
}
