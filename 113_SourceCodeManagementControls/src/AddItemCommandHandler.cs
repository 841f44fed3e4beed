/*
 * Adds items to a package from a modal dialog. The command opens a second tree of selectable
 * items, and after OK it collects the checked nodes, turns them into package options and asks the
 * client session to package them. OnExecuteCommand builds the dialog tree and registers its
 * handlers and check-state function. It then runs a local routine, either inline or through the
 * async task queue, and pumps UI messages until that routine finishes. IncludeValidItems picks a
 * mode for each item from the dialog's dependency option, the category checkbox state and
 * complex-type flags. Afterwards the parent tree is refreshed, expanded and marked dirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Management.Controls.Framework;
using SourceCode.Deployment.Management;
using SourceCode.ComponentModel;
using SourceCode.Management.Services;
using SourceCode.Management.Controls.Tree;
using System.Windows.Forms;
using SourceCode.ComponentModel.Services;

namespace SourceCode.Management.Controls
{
    public class AddItemCommandHandler : CommandHandlerBase
    {
        public AddItemCommandHandler()
        {
            // Every construction sets this flag back to true, and because the property is static
            // it is shared by all handlers.
            DisableValidation = true;
        }

        public static bool DisableValidation { get; set; }

        protected override IEnumerable<DefineCommand> CreateDefinedCommands()
        {
            // Only the add-item-to-package command is defined by this handler.
            yield return new DefineCommand(StandardCommandId.AddItemToPackage);
        }

        protected override void OnQueryCommand(object sender, CommandEventArgs e)
        {
            // The command is always enabled, and no state is checked before offering it.
            e.MenuCommand.Enabled = true;
            e.Handled = true;
        }


        protected override void OnExecuteCommand(object sender, CommandEventArgs e)
        {
            var provider = ServiceProvider;
            var session = provider.GetRequiredService<Session>();
            // The dialog host's current page must be a ModelTreeControl whose tree model is a
            // ModelView. Otherwise the as-casts yield null and the next member access throws.
            var modelPage = provider.GetRequiredService<IDialogHostService>().Page as ModelTreeControl;
            var modelView = modelPage.TreeView.Model as ModelView;
            
            using (var dialog = UIManagerService.CreateDialog(session) as frmDialog)
            {
                var viewModel = new AddItemView(dialog, modelView, provider.GetService<IQueryContext>());

                var modelControl = new ModelTreeControl(viewModel, UIDisplayOptions.HideActionColumn | UIDisplayOptions.EnableWaitSpinner | UIDisplayOptions.HideUsedBy | UIDisplayOptions.HideDependencies,true);


                // Shows the dependency choice whose full/partial value is read back later, when
                // the package mode is chosen.
                dialog.ShowIncludeDependentItemsChoice();
                // The same check handler instance is registered on the tree and also supplies the
                // view model's check-state function, so the tree and the view model share one
                // handler.
                var checkHandler = new CheckCommandHandler();

                modelControl.RegisterCommandHandlers(new ValidationDetailsCommandHandler().BindToEvent(CommandEventBinding.NodeMouseDoubleClick));
                modelControl.RegisterCommandHandlers(checkHandler);
                modelControl.RegisterCommandHandlers(new PackageByRefCommandHandler());

                // Holding left Shift, K and 2 together while the command runs also registers the
                // filter handler.
                if (Keyboard.IsKeyDown(Keys.LShiftKey) && Keyboard.IsKeyDown(Keys.K) && Keyboard.IsKeyDown(Keys.D2))
                {
                    //test search tags
                    modelControl.RegisterCommandHandlers(new FilterCommandHandler(true));
                }           

                modelControl.Text = Resources.AddItemsTitle;
                modelControl.Description = Resources.AddItemTopDesciption;
                // The help ID comes from the invoking page when the sender is an IPage, otherwise
                // it is 0.
                modelControl.HelpID = sender is IPage ? ((IPage)sender).HelpID : 0;
                // Validation passes only when at least one node that has a checkbox is checked or
                // indeterminate, so an empty tree or an all-unchecked tree fails. Every node tag
                // must be a ViewModelNode or Cast throws.
                modelControl.ValidatetFunc = () => modelControl.TreeView.AllNodes.Select(n => n.Tag).
                    Cast<ViewModelNode>().Where(x => x.Checked != CheckState.Unchecked && x.HasCheckbox == true).Any();
                viewModel.CheckedStateFunction = checkHandler.GetCheckStateOnAdd; 



                dialog.Page = modelControl;
                // Nodes load and expand on demand and asynchronously, so children exist only after
                // expansion. This is why SmartForms nodes are expanded explicitly before the
                // visible nodes are read again below.
                modelControl.TreeView.LoadOnDemand = true;
                modelControl.TreeView.AsyncExpanding = true;
                dialog.BorderStyle = FormBorderStyle.Sizable;

                // The service provider itself is treated as the parent ModelTreeControl, which
                // owns the dialog and receives the packaged items.
                var parentPage = provider as ModelTreeControl;
                var asyncService = provider.GetService<IAsyncTaskManagerService>();

                // Nothing is packaged unless the dialog closes with OK.
                if (dialog.ShowDialog(parentPage.FindForm()) == DialogResult.OK)
                {
                    try
                    {
                        var uiService = provider.GetRequiredService<IUIFrameworkService>();
                        parentPage.SetUIBusy();

                        // Captured by the local function below, whose finally block clears it and
                        // so ends the wait loop.
                        bool busyAdding = true;

                        // The update scope stays open across the wait loop, so the parent model's
                        // update ends only after adding completes.
                        using (((ViewModel)parentPage.TreeView.Model).BeginUpdateScope())
                        {

                            // Without an available task manager the work runs inline, and
                            // busyAdding is already false when the loop is reached.
                            if (asyncService == null || !asyncService.IsAvailable)
                            {
                                AddFromSelectedItems();
                            }
                            else
                            {
                                asyncService.Enqueue(QueuePriority.Normal, Resources.AsyncBuildingPackage, () =>
                                {
                                    AddFromSelectedItems();
                                });
                            }

                            // Pumps Windows messages so the UI keeps responding while the queued
                            // task runs. The loop exits only when AddFromSelectedItems reaches its
                            // finally block, including when it throws.
                            while (busyAdding)
                            {
                                Application.DoEvents();
                            }

                            void AddFromSelectedItems()
                            {
                                parentPage.TreeView.SpinnerActive = true;

                                try
                                {
                                    // Validation results are cleared and the session is
                                    // synchronized before any items are collected for packaging.
                                    session.ClearAllValidationResults();

                                    session.Synchronize();

                                    //emulate current "hashset" behavior
                                    var itemsChecked = ((ViewModel)modelControl.TreeView.Model).AllVisibleNodes.Where(x => (x.UnderlyingItem is TypedItemRefBase || x.UnderlyingItem != null) && x.Checked != CheckState.Unchecked).Distinct().ToList();
                                    


                                    // Checked SMO data nodes under each checked SMO node ref are
                                    // appended on top of the visible nodes collected above.
                                    if (itemsChecked.OfType<AddItemViewSmoNodeRef>().Any())
                                    {
                                        var smoNodeRefs = itemsChecked.OfType<AddItemViewSmoNodeRef>().Where(x => x.Checked != CheckState.Unchecked).ToList();

                                        foreach (var viewSmoNodeRef in smoNodeRefs)
                                        {
                                            foreach(
                                                var viewSmoDataNodeRef in viewSmoNodeRef.Nodes.OfType<AddItemViewSmoDataNodeRef>().Where(x => x.Checked != CheckState.Unchecked)){
                                                itemsChecked.Add(viewSmoDataNodeRef);
                                            }
                                        }
                                    }

                                    var packageItemOptions = PackageItemOptions.Create();
                                    
                                    
                                    // Dependency mode: an unchecked option gives None, while a
                                    // checked option with choice 0 gives Full and any other choice
                                    // gives Partial.
                                    if (dialog.GetIncludeDependentItems())
                                    {
                                        if (dialog.GetIncludeDependentItemsChoice() == 0)
                                        {
                                            packageItemOptions.PackageItemMode = SourceCode.ComponentModel.PackageItemMode.Full;
                                        }
                                        else
                                        {
                                            packageItemOptions.PackageItemMode = SourceCode.ComponentModel.PackageItemMode.Partial;
                                        }
                                    }
                                    else
                                    {
                                        packageItemOptions.PackageItemMode = SourceCode.ComponentModel.PackageItemMode.None;
                                    }

                                    //have to force expansion to inlucde Smart Froms with...
                                    if (packageItemOptions.PackageItemMode == SourceCode.ComponentModel.PackageItemMode.None)
                                    {
                                        foreach (var node in itemsChecked.OfType<AddItemViewSmartFormsNodeRef>())
                                        {
                                            node.Expand();
                                        }

                                        // The visible nodes are read again after expansion so the
                                        // children of the expanded SmartForms nodes are seen. Only
                                        // checked image and validation pattern nodes are taken
                                        // from them.
                                        var itemsUpdated = ((ViewModel)modelControl.TreeView.Model).AllVisibleNodes.Where(x => (x.UnderlyingItem is TypedItemRefBase || x.UnderlyingItem != null) && x.Checked != CheckState.Unchecked).Distinct().ToList();

                                        foreach (var node in itemsUpdated.Where(x => x is AddItemViewImageNode && x.Checked != CheckState.Unchecked).Select(x => x).ToList())
                                        {
                                            itemsChecked.Add(node);
                                        }

                                        foreach (var node in itemsUpdated.Where(x => x is AddItemViewValidationPatternNode && x.Checked != CheckState.Unchecked).Select(x => x).ToList())
                                        {
                                            itemsChecked.Add(node);
                                        }
                                    }


                                    // Per-item includes are added after the global mode is chosen.
                                    // The smart object data base type is then excluded from the
                                    // same options.
                                    IncludeValidItems(dialog, itemsChecked, packageItemOptions);
                                    //dump the smartobject data
                                    packageItemOptions.ExcludeBaseType(new TypeRef("SmartObjectData", "urn:SourceCode/SmartObjects"));

                                    // Packaging happens only for a ClientSession, and any other
                                    // session type skips it.
                                    using (modelView.BeginLoadingScope())
                                    {
                                        if (session is ClientSession clientSession)
                                        {
                                            clientSession.PackageItems(packageItemOptions);
                                        }
                                    }
                                }
                                finally
                                {
                                    // Runs even on failure, so the spinner stops and the wait loop
                                    // ends.
                                    parentPage.TreeView.SpinnerActive = false;
                                    busyAdding = false;
                                }
                            }
                        }

                        if (parentPage.ViewModel != null)
                        {
                            // An empty tree path signals a structure change from the root of the
                            // parent tree.
                            parentPage.ViewModel.OnStructureChanged(new TreePathEventArgs(TreePath.Empty));
                        }

                        if (parentPage.TreeView.Root.Children.Count > 0)
                        {
                            // The first top-level node is selected when the tree has any.
                            parentPage.TreeView.Root.Children[0].IsSelected = true;
                        }

                        parentPage.TreeView.ExpandAll();

                        parentPage.SignalAnalyseOnIdle();
                        uiService.SetUIDirty();
                        e.Handled = true;
                    }
                    catch
                    {
                        // Releases the parent UI and rethrows the original exception unchanged.
                        parentPage.SetUIAvailable();
                        throw;
                    }
                    finally
                    {
                        parentPage.SetUIAvailable();
                    }
                }
            }
        }

        /// <summary>
        /// Adds each checked node to the options with its own mode, skipping filter container and
        /// uncategorised nodes.
        /// </summary>
        private static void IncludeValidItems(frmDialog dialog, List<ViewModelNode> itemsChecked, PackageItemOptions options)
        {            
            foreach (var viewModelNode in itemsChecked.Where(x=>!((x is AddItemViewFilterContainerBaseNode) || (x is AddItemViewUncategorisedNode))))
            {
                var includeDependentItems = dialog.GetIncludeDependentItems();
                
                //handle categorisation checkbox for determining dependencies
                if (viewModelNode is AddItemViewCategoryNode || viewModelNode is AddItemViewCategoryNodeRef)
                {
                    // A category node's own checkbox overrides the dialog, and only a fully
                    // Checked category includes dependencies. For example, an Indeterminate
                    // category with the dialog option on gets mode None.
                    includeDependentItems = viewModelNode.Checked == CheckState.Checked;
                }

                // Modes per item are only Full or None here, unlike the Partial mode available at
                // the global level.
                var mode = includeDependentItems ? SourceCode.ComponentModel.PackageItemMode.Full : SourceCode.ComponentModel.PackageItemMode.None;

                // Complex types or refs flagged MultipleItems always get PartialReadOnly, whatever
                // the dependency choice.
                if (viewModelNode.UnderlyingItem is ComplexType complexType && complexType.Flags.Contains(ComplexTypeFlags.MultipleItems))
                {
                    //if selected item is a complex type, set the packing mode to frozen
                    mode = SourceCode.ComponentModel.PackageItemMode.PartialReadOnly;
                }
                else if (viewModelNode.UnderlyingItem is TypeRef typeRef && typeRef.Flags.Contains(ComplexTypeFlags.MultipleItems))
                {
                    //if selected item is a complex type ref, set the packing mode to frozen
                    mode = SourceCode.ComponentModel.PackageItemMode.PartialReadOnly;
                }

                // Complex types are included by their reference. Any other underlying item must be
                // a TypedItemRefBase, or the cast throws InvalidCastException.
                if (viewModelNode.UnderlyingItem is ComplexType complex)
                {
                    options.Include(complex.GetReference(), mode);
                }
                else
                {
                    options.Include((TypedItemRefBase)viewModelNode.UnderlyingItem, mode);
                }
            }
        }
    }
}
