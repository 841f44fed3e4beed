/*
 * Offers a single Configure command for the model tree. OnQueryCommand decides whether the menu
 * item is enabled for the current selection, and OnExecuteCommand opens a DeployConfigure dialog
 * for one selected node inside a changeset. Both do nothing useful while a session comparison or
 * an analysis is running. After a commit, the session is synchronized and the change is either
 * re-analysed or the selected nodes are marked as needing analysis. The set of unsupported
 * remapping types is built on the first query for a missing-reference node and kept for the
 * handler's lifetime.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using Microsoft.VisualStudio.GraphModel.CodeSchema;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Services;
using SourceCode.Deployment.Management;
using SourceCode.IntegrationServices.DeployConfigure;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.Controls.Tree;

namespace SourceCode.Management.Controls
{
    public class ConfigureCommandHandler : CommandHandlerBase
    {
        /// <summary>
        /// Item type names whose missing-reference nodes cannot be reconfigured; stays null until
        /// OnQueryCommand first meets a PropertyViewMissingRefNode.
        /// </summary>
        HashSet<string> _unsupportedRemappingTypes;

        public ConfigureCommandHandler(){}

        protected override IEnumerable<DefineCommand> CreateDefinedCommands()
        {
            yield return new DefineCommand( StandardCommandId.Configure );
        }

        protected override void OnQueryCommand( object sender, CommandEventArgs e )
        {
            var context = ServiceProvider;
            var dlgService = context.GetRequiredService<IDialogHostService>();
            var modelControl = dlgService.Page as ModelTreeControl;
            var selectionService = context.GetRequiredService<ISelectionService>();
            var selectedItems = selectionService.GetSelectedItemsOfType<ViewModelNode>();
            var session = ServiceProvider?.GetService<Session>();

            // While a comparison or an analysis runs, the command is disabled and the query is
            // marked handled, so none of the node rules below are consulted.
            if( session.ComparisonInProgress || AnalyseCommandHandler.BusyAnalysing )
            {
                e.MenuCommand.Enabled = false;
                e.Handled = true;
                return;
            }

            // Make sure there is nothing stopping this being remapped from within this form
            if( selectedItems.Count == 1 )
            {
                var node = selectedItems[0];

                // complex type references
                var ctNode = node as ComplexTypeNode;
                // A complex type node qualifies only if it is checked, is not a Category and is
                // not a ServiceObjectNode. With no comparison result, it falls through to the
                // later checks and normally ends disabled at the bottom.
                if( ctNode != null && ctNode.Checked == System.Windows.Forms.CheckState.Checked
                    && UIModelConstants.GetItemType( (IModelItem)ctNode.UnderlyingItem ) != "Category" && !(ctNode is ServiceObjectNode) )
                {
                    var ar = ctNode.ComparisonResult;
                    //it should be possible to remapp this even if there is no CF module it may not currently be mapped, and could be mapped to something else with work.
                    if( ar != null )
                    {
                        // Only an Error that is Missing and has no Target blocks configuring. A
                        // Missing error that still has a Target, or any warning, leaves the
                        // command enabled.
                        if( ar.Type == ValidationResultType.Error && ar.Status == ComparisonResultStatus.Missing && ar.Target == null )
                        {
                            e.MenuCommand.Enabled = false;
                            return;
                        }
                        else
                        {
                            e.MenuCommand.Enabled = true;
                            e.Handled = true;
                            return;
                        }
                    }
                }
                else if( node is MemberRefNode && ((MemberRefNode)node).Checked == System.Windows.Forms.CheckState.Checked
                      && UIModelConstants.GetItemType( (IModelItem)node.UnderlyingItem ) != "Category" && !(node is ServiceObjectNodeRef) )
                {
                    MemberRefNode memberRef = (MemberRefNode)node;

                    //If it is a member reference then need to get the validation from the linked node (or may not have a linked node anymore).
                    ModelViewNodeBase linkedNode = memberRef.LinkedNode;
                    // The linked node's result is used when that node exists, is checked or partly
                    // checked, and has a comparison result. Otherwise the reference's own result
                    // decides.
                    if( linkedNode != null && linkedNode.Checked != System.Windows.Forms.CheckState.Unchecked && linkedNode.ComparisonResult != null )
                    {
                        if( linkedNode.ComparisonResult.Type == ValidationResultType.Error
                         && linkedNode.ComparisonResult.Status == ComparisonResultStatus.Missing
                         && linkedNode.ComparisonResult.Target == null )
                        {
                            e.MenuCommand.Enabled = false;
                            return;
                        }
                        else
                        {
                            e.MenuCommand.Enabled = true;
                            e.Handled = true;
                            return;
                        }
                    }
                    else if( memberRef.ComparisonResult != null )
                    {
                        // Unlike the linked-node case, a Missing error on the reference itself
                        // disables the command whether or not a Target is set.
                        if( memberRef.ComparisonResult.Type == ValidationResultType.Error
                         && memberRef.ComparisonResult.Status == ComparisonResultStatus.Missing )
                        {
                            e.MenuCommand.Enabled = false;
                            return;
                        }
                        else
                        {
                            e.MenuCommand.Enabled = true;
                            e.Handled = true;
                            return;
                        }
                    }
                }
                // Missing property or method references are enabled unless their item type is in
                // the unsupported set.
                if( node is PropertyViewMissingRefNode )
                {
                    if( _unsupportedRemappingTypes == null )
                    {
                        LoadUnsupportedRemappingTypes();
                    }
                    // This is the LINQ Contains overload with a comparer, a linear scan that
                    // ignores case, so a type of "rule" matches "Rule". The HashSet's own Contains
                    // would compare case-sensitively.
                    if( _unsupportedRemappingTypes.Contains( UIModelConstants.GetItemType( (IModelItem)node.UnderlyingItem ), StringComparer.OrdinalIgnoreCase ) )
                    {
                        e.MenuCommand.Enabled = false;
                        e.Handled = true;
                    }
                    else
                    {
                        e.MenuCommand.Enabled = true;
                        e.Handled = true;
                    }
                    return;
                }
            }
            else if( selectedItems.Count > 1 )
            {
                e.MenuCommand.Enabled = false;
            }
            // Any selection count other than one, and any single node that no rule above enabled,
            // ends disabled here.
            e.MenuCommand.Enabled = false;
        }

        protected override void OnExecuteCommand( object sender, CommandEventArgs e )
        {
            var context = ServiceProvider;
            var dlgService = context.GetRequiredService<IDialogHostService>();
            var modelControl = dlgService.Page as ModelTreeControl;
            var view = ((ModelView)modelControl.ViewModel);
            var session = context.GetService<Session>();

            var selectionService = context.GetRequiredService<ISelectionService>();

            var selectedItems = selectionService.GetSelectedItemsOfType<ViewModelNode>().ToList();

            // Only a single selection opens the dialog. Zero or several selected nodes leave the
            // command unhandled.
            if( selectedItems.Count == 1 )
            {
                using( var dlg = UIManagerService.CreateDialog( context ) )
                {
                    ViewModelNode clickedNode = selectedItems.FirstOrDefault();

                    // when a missing referenced property or method is flagged,
                    // it's not the node that really needs to be analyzed, it's the 
                    // parent node on the property or method in the analyze tree
                    if( clickedNode is PropertyViewMissingRefNode )
                    {
                        // If the missing reference has no linked node, clickedNode becomes null
                        // and the null check below skips the dialog.
                        clickedNode = ((PropertyViewMissingRefNode)clickedNode).LinkedNode;
                    }

                    // The busy flags are checked again at execution time, so a comparison or
                    // analysis that started after the query still blocks the dialog.
                    if( !session.ComparisonInProgress && !AnalyseCommandHandler.BusyAnalysing
                        && clickedNode != null && clickedNode is ModelViewNodeBase && !(clickedNode is UncategorisedNode) )
                    {
                        // The configure control works on the resolved node. It is disposed when
                        // this block ends, after the changeset and any follow-up analysis.
                        using( var control = new DeployConfigure( (ModelViewNodeBase)clickedNode, context.GetRequiredService<IQueryContext>() ) )
                        {

                            dlg.Page = control;
                            // A HelpID of 0 means the page has none, so the tree control's help
                            // topic is used instead.
                            if( dlg.Page.HelpID == 0 )
                            {
                                dlg.Page.HelpID = modelControl.HelpID;
                            }
                            // The changeset manager comes from the model of the originally
                            // selected item, not from the linked node it may have been swapped
                            // for.
                            var cms = ((IModelItem)selectedItems[0].UnderlyingItem).Model.GetRequiredService<IChangesetManagerService>();
                            bool commited = false;
                            using( var changeset = cms.Create( "ApplyConfigure" ) )
                            {
                                // Edits made while the dialog is open are recorded in this
                                // changeset. Commit happens only on OK, and only if something
                                // changed or the control reports a resolution change; otherwise
                                // the block exits without committing.
                                if( dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK )
                                {
                                    if( !changeset.IsEmpty || control.ResolutionChanged )
                                    {
                                        changeset.Commit();
                                        commited = true;
                                    }
                                }
                            }
                            if( commited )
                            {
                                // Callback handed to the analysis. It pushes the tree's current
                                // selection back into the selection service and refreshes the
                                // properties view root.
                                Action reselect = () =>
                                {
                                    var tn = modelControl.TreeView.SelectedNode;
                                    if( tn != null )
                                    {
                                        selectionService.SetSelectedComponents( new[] { tn.Tag } );
                                    }

                                    var pv = modelControl.PropertiesTreeView.Model as PropertyView;
                                    if( pv != null && pv.RootNode != null )
                                    {
                                        pv.RootNode.Refresh();
                                    }
                                };
                                // Synchronizes the committed change into the session before
                                // deciding between analysis and marking.
                                session.Synchronize();

                                if( session.GetOption<bool>( "AutoAnalyze", false ) )
                                {
                                    // For a member reference with a linked node, the linked node's
                                    // item is analysed rather than the reference itself.
                                    if( clickedNode is MemberRefNode && ((MemberRefNode)clickedNode).LinkedNode != null )
                                    {
                                        AnalyseCommandHandler.AnalyseItem( view, (global::SourceCode.ComponentModel.ITypedItem)((MemberRefNode)clickedNode).LinkedNode.UnderlyingItem, reselect );
                                    }
                                    else
                                    {
                                        AnalyseCommandHandler.AnalyseItem( view, (global::SourceCode.ComponentModel.ITypedItem)clickedNode.UnderlyingItem, reselect );
                                    }
                                }
                                else
                                {
                                    // Without AutoAnalyze, every node selected in the tree is
                                    // marked as requiring analysis, and member references pass
                                    // their linked node instead. This walks the tree's selection
                                    // rather than the single selectedItems entry.
                                    foreach( TreeNodeAdv treeNode in modelControl.TreeView.SelectedNodes )
                                    {
                                        ViewModelNode node = (ViewModelNode)treeNode.Tag;
                                        if( node is MemberRefNode )
                                        {
                                            ViewModelNode.SetStatusToAnalyzeRequired( ((MemberRefNode)node).LinkedNode );
                                        }
                                        else
                                        {
                                            ViewModelNode.SetStatusToAnalyzeRequired( node );
                                        }
                                    }
                                }
                                // Synchronizes again so the started analysis or the changed
                                // statuses reach the session.
                                session.Synchronize();
                            }
                        }
                        // Handled is set once the dialog has been shown, whether the user pressed
                        // OK or cancelled.
                        e.Handled = true;
                    }
                }
            }
        }


        /// <summary>
        /// Mixes literal type names with resource display strings, so which localized names are
        /// blocked depends on the Resources values. Each call replaces the set, but OnQueryCommand
        /// calls it only while the field is null.
        /// </summary>
        private void LoadUnsupportedRemappingTypes()
        {
            _unsupportedRemappingTypes = new HashSet<string>();
            _unsupportedRemappingTypes.Add( "Activity" );
            _unsupportedRemappingTypes.Add( "EventItem" );
            _unsupportedRemappingTypes.Add( "Properties" );
            _unsupportedRemappingTypes.Add( "Methods" );
            _unsupportedRemappingTypes.Add( Resources.PropertyDisplay );
            _unsupportedRemappingTypes.Add( Resources.MethodDisplay );
            _unsupportedRemappingTypes.Add( Resources.ParameterDisplay );
            _unsupportedRemappingTypes.Add( "Rule" );
            _unsupportedRemappingTypes.Add( "State" );
            _unsupportedRemappingTypes.Add( "Handler" );
            _unsupportedRemappingTypes.Add( "Action" );
        }
    }
}
