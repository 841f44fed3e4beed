/*
 * Adds a SmartObject's data item to the client model, or removes it, in response to the
 * IncludeData and ExcludeData commands or to a data node's checkbox. OnQueryCommand enables a
 * command according to whether the selected SmartObject nodes' data references already link to a
 * node. OnExecuteCommand and DataCheckBehaviour both send each data reference to
 * TransferDataToModel or to RemoveDataFromModel. A transfer resolves the type through the
 * session's comparison query context, adds it to the client model and copies its definition
 * stream. After any change, the touched nodes re-resolve their properties, the view raises a
 * structure change and the earlier selection is put back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Collections;
using SourceCode.ComponentModel.Services;
using SourceCode.Deployment.Management;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.Controls.Tree;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Keeps no state of its own and reaches every service through ServiceProvider on each call.
    /// </summary>
    public class ContentSmartObjectDataCommandHandler : CommandHandlerBase
    {
        public ContentSmartObjectDataCommandHandler()
        { }

        /// <summary>
        /// Registering these two IDs is what routes IncludeData and ExcludeData queries and
        /// executions to the overrides below.
        /// </summary>
        protected override IEnumerable<DefineCommand> CreateDefinedCommands()
        {
            return new DefineCommand[]
                    {
                        new DefineCommand(StandardCommandId.IncludeData),
                        new DefineCommand(StandardCommandId.ExcludeData),
                    };
        }

        protected override void OnQueryCommand(object sender, CommandEventArgs e)
        {
            IServiceProvider provider = ServiceProvider;
            Component container = (Component)provider.GetRequiredService<IDialogHostService>().Page;
            MenuCommand menuCommand = e.MenuCommand;
            // Only SmartObject nodes and SmartObject references are considered. Cast throws if any
            // selected component is not a ViewModelNode.
            IEnumerable<ViewModelNode> selectNodes = provider.GetRequiredService<ISelectionService>().GetSelectedComponents().Cast<ViewModelNode>().Where(x => x is SmartObjectNode || x is SmartObjectNodeRef);

            // While the async task manager is processing, Enabled is left exactly as it was.
            if (!provider.GetService<IAsyncTaskManagerService>().IsProcessing)
            {
                // The command starts disabled, and each qualifying node below overwrites Enabled,
                // so with several selected nodes the last node evaluated decides the state.
                menuCommand.Enabled = false;

                if (selectNodes.Any())
                {
                    foreach (ViewModelNode viewModelNode in selectNodes.Where(x => x.Nodes.OfType<SmartObjectDataNodeRef>().Any()))
                    {
                        // This is true when none of the node's data references has a LinkedNode.
                        // IncludeData is then enabled and ExcludeData disabled, and the reverse
                        // holds once any reference is linked.
                        bool dataAlreadyExists = !viewModelNode.Nodes.OfType<SmartObjectDataNodeRef>().Where(x => x.LinkedNode != null).Any();
                        ComplexType underlyingItem = null;

                        // A TypeRef that belongs to an IModel is resolved through that model's
                        // query context with CreateInclude. Any other underlying item is used
                        // directly if it is a ComplexType.
                        if ((viewModelNode.UnderlyingItem as TypeRef) is TypeRef serverItem && ((IModelItem)viewModelNode.UnderlyingItem).Model is IModel serverModel)
                            underlyingItem = (((IQueryContext)serverModel).GetItem(GetItemOptions.CreateInclude(serverItem)).Result as ComplexType);
                        else
                            underlyingItem = viewModelNode.UnderlyingItem as ComplexType;

                        // A node whose type does not resolve to a ComplexType leaves Enabled
                        // unchanged.
                        if (underlyingItem != null)
                        {
                            if (menuCommand.CommandID.Equals(UICommands.IncludeData))
                            {
                                if (dataAlreadyExists)
                                    menuCommand.Enabled = true;
                                else
                                    menuCommand.Enabled = false;
                            }

                            if (menuCommand.CommandID.Equals(UICommands.ExcludeData))
                            {
                                if (!dataAlreadyExists)
                                    menuCommand.Enabled = true;
                                else
                                    menuCommand.Enabled = false;
                            }
                        }
                    }
                    e.Handled = false;
                }
            }
        }

        protected override void OnExecuteCommand(object sender, CommandEventArgs e)
        {
            IServiceProvider provider = ServiceProvider;
            // The session's query context is the comparison source that TransferDataToModel reads
            // the type and its definition from.
            IQueryContext compareContext = provider.GetService<Session>().GetService<IQueryContext>();
            ModelView viewModel = (provider.GetRequiredService<IDialogHostService>().Page as ModelTreeControl).TreeView.Model as ModelView;
            MenuCommand menuCommand = e.MenuCommand;
            ISelectionService selectionService = provider.GetRequiredService<ISelectionService>();
            IEnumerable<ViewModelNode> selectNodes = selectionService.GetSelectedComponents().Cast<ViewModelNode>().Where(x => x is SmartObjectNode || x is SmartObjectNodeRef);

            if (selectNodes.Any())
            {
                bool handled = false;

                foreach (ViewModelNode viewModelNode in selectNodes)
                {
                    // Only the first data reference under each selected node is acted on.
                    SmartObjectDataNodeRef smoDataNode = viewModelNode.Nodes.OfType<SmartObjectDataNodeRef>().FirstOrDefault();

                    if (smoDataNode != null)
                    {
                        if (menuCommand.CommandID.Equals(UICommands.IncludeData))
                        {
                            TransferDataToModel(smoDataNode, compareContext);
                        }
                        else if (menuCommand.CommandID.Equals(UICommands.ExcludeData))
                        {
                            RemoveDataFromModel(smoDataNode);
                        }

                        // This is set once a data reference exists, whichever command ran, so the
                        // refresh below follows even if neither ID matched.
                        handled = true;

                        //Force update of nodes
                        viewModelNode.ResolveProperties();
                    }
                }

                if (handled)
                {
                    if (viewModel != null)
                    {
                        // The lazy selection query is materialised here, before the structure
                        // change, so the nodes that were selected can be reselected afterwards.
                        List<ViewModelNode> previouNodes = selectNodes.ToList<ViewModelNode>();
                        //Refresh property grid
                        viewModel.OnStructureChanged(new TreePathEventArgs(TreePath.Empty));
                        selectionService.SetSelectedComponents(previouNodes);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless the reference links to a node backed by a ComplexType. Otherwise it
        /// drops that type from the client model that owns the reference.
        /// </summary>
        private void RemoveDataFromModel(SmartObjectDataNodeRef smoDataNode)
        {
            if (smoDataNode.LinkedNode != null)
            {
                if (smoDataNode.LinkedNode.UnderlyingItem is ComplexType complexType)
                {
                    // The reference's query context is cast directly to Model, so a context of any
                    // other type throws here.
                    Model model = (Model)smoDataNode.Model.QueryContext;

                    if (model.Members.Contains(complexType))
                        model.Members.Remove(complexType);
                }
            }
        }

        /// <summary>
        /// Reads the server copy of the type through compareContext, adds it to the client model
        /// and then overwrites its definition with the comparison definition.
        /// </summary>
        private void TransferDataToModel(ViewModelNode smoDataNode, IQueryContext compareContext)
        {
            if (smoDataNode.UnderlyingItem as TypeRef is TypeRef underlyingItem)
            {
                ComplexType serverComplexType = compareContext.GetItem(GetItemOptions.Create(underlyingItem)).Result as ComplexType;
                Model clientModel = (Model)smoDataNode.Model.QueryContext;

                // Only types flagged CanExclude are transferred; any other type, or a missing
                // client model, leaves the model untouched.
                if (serverComplexType != null && clientModel != null && serverComplexType.Flags.Contains(ComplexTypeFlags.CanExclude))
                {
                    // The add happens inside the model's loading scope, which is disposed right
                    // after the add and before the definition is copied.
                    using (IDisposable _ = smoDataNode.Model.BeginLoadingScope())
                    {
                        //Add item if not already in client member set - this is to stop duplicate data being added
                        if (!clientModel.Members.Contains(serverComplexType))
                            clientModel.Members.Add(serverComplexType);
                    }

                    //Copy over definition
                    if (serverComplexType.Definition != null && serverComplexType.Definition.Model is IModel && compareContext is ISupportDefinition definitionContext)
                    {
                        // The definition's write stream is opened before the comparison stream is
                        // fetched. When the comparison has no definition, the stream is opened and
                        // closed with nothing copied.
                        using (Stream definitionStream = serverComplexType.Definition.OpenWrite())
                        {
                            Stream compareDefinition = definitionContext.GetItemDefinition(serverComplexType.GetReference());
                            if (compareDefinition != null)
                                compareDefinition.CopyTo(definitionStream);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies data checkbox functionality
        /// </summary>
        internal void DataCheckBehaviour(IEnumerable<ViewModelNode> nodes, System.Windows.Forms.CheckState state)
        {
            // Each DataViewNode linked to a SmartObject data reference gets the same include or
            // remove step as the menu commands: Checked transfers, Unchecked removes, and
            // Indeterminate only triggers the refresh.
            IQueryContext compareContext = ServiceProvider.GetService<Session>().GetService<IQueryContext>();
            ISelectionService selectionService = ServiceProvider.GetRequiredService<ISelectionService>();
            bool handled = false;
            IModelView viewModel = null;

            foreach (DataViewNode dataViewNode in nodes.OfType<DataViewNode>())
            {
                if (dataViewNode.LinkedNode != null)
                {
                    SmartObjectDataNodeRef smoDataNode = dataViewNode.LinkedNode as SmartObjectDataNodeRef;

                    if (smoDataNode != null)
                    {
                        // With several nodes, the model of the last matching reference is the one
                        // whose structure change is raised below.
                        viewModel = smoDataNode.Model;

                        if (state == CheckState.Checked)
                        {
                            TransferDataToModel(smoDataNode, compareContext);
                        }
                        else if (state == CheckState.Unchecked)
                        {
                            RemoveDataFromModel(smoDataNode);
                        }

                        handled = true;

                        //Force update of nodes
                        if (smoDataNode.Parent != null)
                            smoDataNode.Parent.ResolveProperties();

                        smoDataNode.ResolveProperties();
                    }
                }
            }

            if (handled)
            {
                if (viewModel != null)
                {
                    // The selection is re-read from the service here rather than taken from the
                    // nodes argument, so whatever was selected before the refresh is restored.
                    List<ViewModelNode> previouNodes = selectionService.GetSelectedComponents().Cast<ViewModelNode>().ToList<ViewModelNode>();
                    //Refresh property grid
                    viewModel.OnStructureChanged(new TreePathEventArgs(TreePath.Empty));
                    selectionService.SetSelectedComponents(previouNodes);
                }
            }
        }
    }
}
