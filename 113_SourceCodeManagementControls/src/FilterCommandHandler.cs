/*
 * Provides the model tree's filter toolbar commands. Each command sets ViewModel.ViewFilter to one
 * of five predicates built in the constructor, or to null for the default view. Which commands
 * exist depends on the eeActive and showAll flags. OnQueryCommand finds the checked entry by
 * comparing the current filter to these delegate instances by reference. OnExecuteCommand swaps
 * the filter only when it differs, then rebuilds the tree from the root while a spinner shows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.Controls.Tree;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    public class FilterCommandHandler : CommandHandlerBase
    {
        /// <summary>
        /// When set, the full set of six filter entries is defined.
        /// </summary>
        private bool _eeActive;
        /// <summary>
        /// When set, the four-entry basic set is left out.
        /// </summary>
        private bool _showAll;
        /// <summary>
        /// Each filter is created once. The checked state is found by reference equality, so these
        /// instances must stay the same for the handler's lifetime.
        /// </summary>
        private Func<ViewModelNode, bool> _conflictIndirectFilter;
        private Func<ViewModelNode, bool> _conflictDirectFilter;
        private Func<ViewModelNode, bool> _noFilter;
        private Func<ViewModelNode, bool> _createNewVersionFilter;
        private Func<ViewModelNode, bool> _useExistingFilter;

        public FilterCommandHandler()
        {
            // Direct conflicts. Uncategorised and category nodes always pass whatever their state.
            // Other nodes pass only if visible and they have direct errors, validation errors or
            // an unresolved comparison.
            _conflictDirectFilter = (x) =>
            {
                var n = x as ModelViewNodeBase;
                
                if (n is UncategorisedNode)
                    return true;
                if (n is CategoryNode)
                    return true;
                if (n is CategoryNodeRef)
                    return true;
                // Hidden nodes fail here, unlike in the indirect filter, which does not check
                // Visible.
                if (n != null && n.Visible)
                {
                    if (n.DirectErrorCount > 0 || (n.ValidationResults != null && n.ValidationResults.HasErrors == true) || (n.ComparisonResult != null && n.ComparisonResult.Status == ComparisonResultStatus.UnResolved))
                        return true;
                }

                return false;
            };

            // Indirect conflicts. Also counts IndirectErrorCount, does not require the node to be
            // visible and ignores comparison status.
            _conflictIndirectFilter = (x) =>
            {
                var n = x as ModelViewNodeBase;

                if (n is UncategorisedNode)
                    return true;
                if (n is CategoryNode)
                    return true;
                if (n is CategoryNodeRef)
                    return true;
                if (n != null)
                {
                    // For example, a hidden node with DirectErrorCount 0 and IndirectErrorCount 2
                    // passes here but fails the direct filter.
                    if (n.DirectErrorCount > 0 || n.IndirectErrorCount > 0 || (n.ValidationResults != null && n.ValidationResults.HasErrors == true))
                        return true;
                }

                return false;
            };

            // Passes every node. This is distinct from the null default filter, so the two entries
            // can be told apart.
            _noFilter = (x) =>
            {
                return true;
            };

            // Create new version. Only visible nodes can pass, and category-type nodes always
            // pass.
            _createNewVersionFilter = (x) =>
            {
                var n = x as ModelViewNodeBase;

                if (n != null && n.Visible)
                {
                    if (n is UncategorisedNode)
                        return true;
                    if (n is CategoryNode)
                        return true;
                    if (n is CategoryNodeRef)
                        return true;
                    // Member reference nodes are judged by their linked node. A missing linked
                    // node or a missing comparison fails.
                    if (n is MemberRefNode)
                    {
                        var linkedNode = ((MemberRefNode)n).LinkedNode;
                        return linkedNode != null && linkedNode.ComparisonResult != null && (linkedNode.ComparisonResult.Resolution == ConflictResolution.ConflictCreateNew || linkedNode.ComparisonResult.ConflictType == ConflictType.None);
                    }
                    
                    if (n.ComparisonResult == null)
                        return false;

                    // Passes when the resolution is ConflictCreateNew or there is no conflict. For
                    // example, ConflictType None passes even if the resolution is
                    // ConflictUseExisting.
                    return n.ComparisonResult.Resolution == ConflictResolution.ConflictCreateNew || n.ComparisonResult.ConflictType == ConflictType.None;
                }

                return false;
            };

            // Use existing. Only visible nodes can pass, and category-type nodes always pass.
            _useExistingFilter = (x) =>
            {
                var n = x as ModelViewNodeBase;

                if (n != null && n.Visible)
                {
                    if (n is UncategorisedNode)
                        return true;
                    if (n is CategoryNode)
                        return true;
                    if (n is CategoryNodeRef)
                        return true;
                    if (n is MemberRefNode)
                    {
                        var linkedNode = ((MemberRefNode)n).LinkedNode;
                        // Unlike the create-new filter, a missing linked node or comparison
                        // passes.
                        return  linkedNode == null || linkedNode.ComparisonResult == null || (linkedNode.ComparisonResult.Resolution == ConflictResolution.ConflictUseExisting);
                    }
                    // A node with no comparison result passes.
                    if (n.ComparisonResult == null)
                        return true;

                    return n.ComparisonResult.Resolution == ConflictResolution.ConflictUseExisting;
                }

                return false;
            };
        }

        /// <summary>
        /// Sets both flags; the parameterless constructor still builds the filter delegates first.
        /// </summary>
        public FilterCommandHandler(bool showAll, bool eeActive) : this()
        {
            _eeActive = eeActive;
            _showAll = showAll;
        }

        /// <summary>
        /// _showAll stays false, so the basic set of commands is defined.
        /// </summary>
        public FilterCommandHandler(bool eeActive) : this()
        {
            _eeActive = eeActive;
        }

        /// <summary>
        /// Filter is always defined. eeActive adds six entries and a false showAll adds four. Each
        /// entry's priority is one below the previous entry's.
        /// </summary>
        protected override IEnumerable<DefineCommand> CreateDefinedCommands()
        {
            var commands = new List<DefineCommand>();

            commands.Add(new DefineCommand(StandardCommandId.Filter));

            if (_eeActive)
            {
                commands.Add(new DefineCommand(UICommands.FilterDefault, 7, UICommands.Filter, "Default", "", UIModelConstants.RefreshImage, CommandGroupPlacement.Toolbar, UICommands.DefaultPriority));
                commands.Add(new DefineCommand(UICommands.FilterShowAll, 7, UICommands.Filter, "Show All Items (No Filter)", "", UIModelConstants.RefreshImage, CommandGroupPlacement.Toolbar, UICommands.DefaultPriority - 1));
                commands.Add(new DefineCommand(UICommands.FilterShowDeploy, 7, UICommands.Filter, "Show Create New Version", "", UIModelConstants.RefreshImage, CommandGroupPlacement.Toolbar, UICommands.DefaultPriority - 2));
                commands.Add(new DefineCommand(UICommands.FilterShowUse, 7, UICommands.Filter, "Show Use Existing", "", UIModelConstants.RefreshImage, CommandGroupPlacement.Toolbar, UICommands.DefaultPriority - 3));
                commands.Add(new DefineCommand(UICommands.FilterShowConflictErrors, 7, UICommands.Filter, "Show Direct Conflicts", "", UIModelConstants.RefreshImage, CommandGroupPlacement.Toolbar, UICommands.DefaultPriority - 4));
                commands.Add(new DefineCommand(UICommands.FilterShowConflictErrorsIndirect, 7, UICommands.Filter, "Show Indirect Conflicts", "", UIModelConstants.RefreshImage, CommandGroupPlacement.Toolbar, UICommands.DefaultPriority - 5));
            }

            // When eeActive is true and showAll is false, both blocks run and the four shared
            // command ids are defined twice.
            if (!_showAll)
            {
                commands.Add(new DefineCommand(UICommands.FilterDefault, 7, UICommands.Filter, "Default", "", UIModelConstants.RefreshImage, CommandGroupPlacement.Toolbar, UICommands.DefaultPriority));
                commands.Add(new DefineCommand(UICommands.FilterShowDeploy, 7, UICommands.Filter, "Show Create New Version", "", UIModelConstants.RefreshImage, CommandGroupPlacement.Toolbar, UICommands.DefaultPriority - 1));
                commands.Add(new DefineCommand(UICommands.FilterShowUse, 7, UICommands.Filter, "Show Use Existing", "", UIModelConstants.RefreshImage, CommandGroupPlacement.Toolbar, UICommands.DefaultPriority - 2));
                commands.Add(new DefineCommand(UICommands.FilterShowConflictErrors, 7, UICommands.Filter, "Show Direct Conflicts", "", UIModelConstants.RefreshImage, CommandGroupPlacement.Toolbar, UICommands.DefaultPriority - 3));
            }

            return commands;
        }

        protected override void OnQueryCommand(object sender, CommandEventArgs e)
        {
            // Without a view model the query is left unhandled.
            var model = ServiceProvider.GetService<ViewModel>();
            if (model == null)
                return;
            var mc = e.MenuCommand;

            // Every command this handler sees is enabled and marked handled. Only the filter ids
            // set Checked, and Default is checked when no filter is set.
            mc.Enabled = true;
            if (mc.CommandID.Equals(UICommands.FilterDefault))
                mc.Checked = model.ViewFilter == null;
            else if (mc.CommandID.Equals(UICommands.FilterShowAll))
                mc.Checked = model.ViewFilter == _noFilter;
            else if (mc.CommandID.Equals(UICommands.FilterShowDeploy))
                mc.Checked = model.ViewFilter == _createNewVersionFilter;
            else if (mc.CommandID.Equals(UICommands.FilterShowUse))
                mc.Checked = model.ViewFilter == _useExistingFilter;
            else if (mc.CommandID.Equals(UICommands.FilterShowConflictErrors))
                mc.Checked = model.ViewFilter == _conflictDirectFilter;
            else if (mc.CommandID.Equals(UICommands.FilterShowConflictErrorsIndirect))
                mc.Checked = model.ViewFilter == _conflictIndirectFilter;

            e.Handled = true;
        }

        protected override void OnExecuteCommand(object sender, CommandEventArgs e)
        {
            // The view model is taken from the tree control hosted as the dialog page, and that
            // control's tree view shows the spinner.
            var mtc = ServiceProvider.GetRequiredService<IDialogHostService>().Page as ModelTreeControl;
            var model = mtc.GetService<ViewModel>();
            var menuCommand = e.MenuCommand;

            bool handled = false;
            if (menuCommand.CommandID.Equals(UICommands.FilterDefault))
            {
                // Picking the filter that is already active changes nothing and leaves the event
                // unhandled.
                if(model.ViewFilter != null)
                {
                    // The spinner is shown while a structure change at the empty path refreshes
                    // the tree from its root under the new filter.
                    mtc.TreeView.SpinnerActive = true;
                    model.ViewFilter = null;
                    model.OnStructureChanged(new TreePathEventArgs(TreePath.Empty));
                    mtc.TreeView.SpinnerActive = false;
                    handled = true;
                }
            }
            else if (menuCommand.CommandID.Equals(UICommands.FilterShowAll))
            {
                // Same flow as the default case, using the pass-everything filter.
                if (model.ViewFilter != _noFilter)
                {
                    mtc.TreeView.SpinnerActive = true;
                    model.ViewFilter = _noFilter;
                    model.OnStructureChanged(new TreePathEventArgs(TreePath.Empty));
                    mtc.TreeView.SpinnerActive = false;
                    handled = true;
                }
            }
            else if (menuCommand.CommandID.Equals(UICommands.FilterShowDeploy))
            {
                // Same flow as the default case, using the create-new filter.
                if (model.ViewFilter != _createNewVersionFilter)
                {
                    mtc.TreeView.SpinnerActive = true;
                    model.ViewFilter = _createNewVersionFilter;
                    model.OnStructureChanged(new TreePathEventArgs(TreePath.Empty));
                    mtc.TreeView.SpinnerActive = false;
                    handled = true;
                }
            }
            else if (menuCommand.CommandID.Equals(UICommands.FilterShowUse))
            {
                // Same flow as the default case, using the use-existing filter.
                if (model.ViewFilter != _useExistingFilter)
                {
                    mtc.TreeView.SpinnerActive = true;
                    model.ViewFilter = _useExistingFilter;
                    model.OnStructureChanged(new TreePathEventArgs(TreePath.Empty));
                    mtc.TreeView.SpinnerActive = false;
                    handled = true;
                }
            }
            else if (menuCommand.CommandID.Equals(UICommands.FilterShowConflictErrors))
            {
                // Same flow as the default case, using the direct-conflict filter.
                if (model.ViewFilter != _conflictDirectFilter)
                {
                    mtc.TreeView.SpinnerActive = true;
                    model.ViewFilter = _conflictDirectFilter;
                    model.OnStructureChanged(new TreePathEventArgs(TreePath.Empty));
                    mtc.TreeView.SpinnerActive = false;
                    handled = true;
                }
            }
            else if (menuCommand.CommandID.Equals(UICommands.FilterShowConflictErrorsIndirect))
            {
                // Same flow as the default case, using the indirect-conflict filter.
                if (model.ViewFilter != _conflictIndirectFilter)
                {
                    mtc.TreeView.SpinnerActive = true;
                    model.ViewFilter = _conflictIndirectFilter;
                    model.OnStructureChanged(new TreePathEventArgs(TreePath.Empty));
                    mtc.TreeView.SpinnerActive = false;
                    handled = true;
                }
            }
            // Handled is set only when a filter actually changed; otherwise the event's value is
            // left as it was.
            if (handled)
                e.Handled = handled;
        }
    }
}
