/*
 * Handles the remove commands of a model tree. It defines four commands and enables each one
 * either from the tree's top-level nodes or from the current selection. When a command runs, it
 * removes model members, expires their session cache entries and drops related validation results.
 * Execution queues the removal on the async task manager inside one model changeset, while the
 * calling thread pumps window messages until a shared flag is cleared. RemoveItem handles one
 * node, and RemoveAll handles removable categories and uncategorised complex types.
 * RemoveWithDependencies gathers selected nodes plus the nodes that use or subscribe to them into
 * one set, which RecurseAndRemoveNodes then deletes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Forms;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.Controls.Tree;
using SourceCode.Deployment.Management;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Nodes;

namespace SourceCode.Management.Controls
{
  /// <summary>
  /// Remove command handler
  /// </summary>
  public class RemoveCommandHandler : CommandHandlerBase
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RemoveCommandHandler"/> class.
    /// </summary>
    public RemoveCommandHandler() : base()
    {
    }

    /// <summary>
    /// Creates the defined commands.
    /// </summary>
    /// <returns></returns>
    protected override IEnumerable<DefineCommand> CreateDefinedCommands()
    {
      // RemoveAll is placed on the toolbar only, while RemoveItem and RemoveWithDependencies use
      // CommandGroupPlacement.Both. The priorities step down by one per command: with
      // DefaultPriority at 10 they would be 10, 9 and 8.
      return new List<DefineCommand>
            {
                new DefineCommand(StandardCommandId.Remove),
                new DefineCommand(UICommands.RemoveItem, CommandKind.Button, UICommands.Remove, Resources.ButtonRemoveItemTitle, string.Empty, UIModelConstants.RemoveImage, CommandGroupPlacement.Both, UICommands.DefaultPriority, Resources.ToolTipRemove),
                new DefineCommand(UICommands.RemoveWithDependencies, CommandKind.Button, UICommands.Remove, Resources.ButtonRemoveWithDependenciesTitle, string.Empty, UIModelConstants.RemoveWithDependenciesImage, CommandGroupPlacement.Both, UICommands.DefaultPriority - 1, Resources.TooltipRemoveWithDependencies),
                new DefineCommand(UICommands.RemoveAll, CommandKind.Button, UICommands.Remove, Resources.ButtonRemoveAllTitle, string.Empty, UIModelConstants.RemoveAllImage, CommandGroupPlacement.Toolbar, UICommands.DefaultPriority - 2, Resources.ToolTipRemoveAll)
            };
    }

    /// <summary>
    /// Overrides OnQueryCommand
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="SourceCode.Management.Controls.Framework.CommandEventArgs"/> instance containing the event data.</param>
    protected override void OnQueryCommand(object sender, CommandEventArgs e)
    {
      IServiceProvider provider = ServiceProvider;
      MenuCommand menuCommand = e.MenuCommand;

      // If no dialog host service is returned, the command is disabled and the method returns
      // before e.Handled is set.
      Framework.IDialogHostService dialogHostService = SystemExtensions.GetRequiredService<Framework.IDialogHostService>(provider);

      if (dialogHostService == null)
      {
        menuCommand.Enabled = false;
        return;
      }

      // The cast yields null when the host page is not a ModelTreeControl, and the
      // Remove/RemoveAll branch then disables the command.
      ModelTreeControl model = dialogHostService.Page as ModelTreeControl;
      bool handled = false;

      if (menuCommand.CommandID.Equals(UICommands.Remove)
          || menuCommand.CommandID.Equals(UICommands.RemoveAll))
      {
        // Enabling depends on the tree's top-level nodes, not the selection. For example, a tree
        // holding only a hidden UncategorisedNode and no node with CanRemove leaves the command
        // disabled.
        menuCommand.Enabled = model != null
            && model.ViewModel != null && model.ViewModel.Nodes.
            Cast<ModelViewNodeBase>().Where(x => x.CanRemove || (x is UncategorisedNode && x.Visible)).Any();
        handled = true;
      }
      else if (menuCommand.CommandID.Equals(UICommands.RemoveItem) || menuCommand.CommandID.Equals(UICommands.RemoveWithDependencies))
      {
        // Enabling depends on the selection instead: the command is enabled when at least one
        // selected node has CanRemove. A null selection result, or an empty one, disables it.
        var items = provider.GetRequiredService<ISelectionService>().GetSelectedItemsOfType<ModelViewNodeBase>();
        bool enabled = false;
        if (items != null)
          enabled = items.Where(x => x.CanRemove).Any();
        menuCommand.Enabled = enabled;

        handled = true;

      }
      // Command ids matching neither branch leave e.Handled false.
      e.Handled = handled;
    }

    /// <summary>
    /// Overrides OnExecuteCommand to perform Remove commands
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="SourceCode.Management.Controls.Framework.CommandEventArgs"/> instance containing the event data.</param>
    protected override void OnExecuteCommand(object sender, CommandEventArgs e)
    {
      IServiceProvider provider = ServiceProvider;
      // The tree control and its ModelView are captured by the queued action below, and the
      // finally block also uses the control.
      ModelTreeControl controlModel = provider.GetRequiredService<Framework.IDialogHostService>().Page as ModelTreeControl;
      ModelView modelView = controlModel.TreeView.Model as ModelView;
      MenuCommand menuCommand = e.MenuCommand;
      IAsyncTaskManagerService serviceAsync = ServiceProvider.GetService<IAsyncTaskManagerService>();
      Session session = provider.GetService<Session>();
      // The UI is marked busy and the spinner shown before any work is queued. The finally block
      // at the end reverses both, even if queueing throws.
      controlModel.SetUIBusy();
      controlModel.TreeView.SpinnerActive = true;
      IUIFrameworkService uiFramework = provider.GetRequiredService<IUIFrameworkService>();
      uiFramework.SetUIDirty();
      // This flag is shared between this method and the queued action. The action clears it in its
      // own finally block, and the wait loop below spins until that happens.
      bool busyRemoving = true;
      try
      {
        // Without an available async task manager, nothing is removed. The flag is cleared so the
        // wait loop exits at once.
        if (serviceAsync != null && serviceAsync.IsAvailable)
        {
          serviceAsync.Enqueue(QueuePriority.Normal, global::SourceCode.Management.Controls.Resources.AsyncRemoving, new Action(() =>
          {
            try
            {
              // All removals for one command run inside a single changeset. Commit is reached only
              // when every removal step and the tree refresh complete without throwing.
              using (IModelChangeset changeset = modelView.UnderlyingModel.CreateChangeset("Remove items async changeset"))
              {
                if (menuCommand.CommandID.Equals(UICommands.RemoveAll))
                  RemoveAll(provider, modelView);
                else if (menuCommand.CommandID.Equals(UICommands.RemoveWithDependencies))
                  RemoveWithDependencies(provider, modelView);
                else if (menuCommand.CommandID.Equals(UICommands.RemoveItem))
                {
                  // The removable selected nodes are copied to an array first, so the removals in
                  // the loop do not alter the sequence being walked.
                  ModelViewNodeBase[] items = provider.GetRequiredService<ISelectionService>().GetSelectedItemsOfType<ModelViewNodeBase>().Where(x => x.CanRemove).ToArray();
                  int count = items.Length;
                  for (int i = 0; i < count; i++)
                    RemoveItem(provider, modelView, items[i]);
                }
                e.Handled = true;
                if (e.Handled)
                {
                  // When no visible node remains after the removal, RemoveAll also clears any
                  // removable categories and uncategorised types still present. The
                  // structure-changed event with an empty path then refreshes the whole tree.
                  if (!modelView.AllVisibleNodes.Any()) RemoveAll(provider, modelView);
                  modelView.OnStructureChanged(new TreePathEventArgs(TreePath.Empty)); //raise a structure changed event to get treeview to refresh
                }
                changeset.Commit();
              }
              // Synchronize runs after the changeset is committed and disposed, so it sees the
              // finished set of removals.
              session.Synchronize();
            }
            finally
            {
              // Clearing the flag in finally ends the wait loop even when a removal throws.
              busyRemoving = false;
            }
          }));
        }
        else
          busyRemoving = false;

        // Pumping window messages keeps the UI thread processing events while the queued removal
        // runs.
        while (busyRemoving)
          Application.DoEvents();
        // Analysis is signalled only when the wait finishes normally, not when an exception leaves
        // the try block.
        controlModel.SignalAnalyseOnIdle();
      }
      finally
      {
        // Runs on every exit path, restoring the spinner and UI state and marking the UI dirty
        // again.
        controlModel.SpinnerActive = false;
        controlModel.SetUIAvailable();
        uiFramework.SetUIDirty();
      }
    }
    /// <summary>
    /// Removes all.
    /// </summary>
    /// <param name="provider">The provider.</param>
    /// <param name="modelView">The model view.</param>
    /// <exception cref="System.ArgumentNullException">provider</exception>

    public static void RemoveAll(IServiceProvider provider, ModelView modelView)
    {
      // Only provider is checked; modelView is used without a check.
      if (provider == null)
        throw new ArgumentNullException(nameof(provider));
      Session session = provider.GetService<Session>();
      // The matching categories are copied to an array because removing members may change
      // modelView.Nodes during iteration.
      foreach (CategoryNode currentItem in modelView.Nodes.Where(x => x is CategoryNode && ((CategoryNode)x).CanRemove).Cast<CategoryNode>().ToArray())
      {
        if (currentItem != null)
        {
          modelView.UnderlyingModel.Members.Remove(currentItem.UnderlyingItem as ComplexType);
          session.ExpireItemCache(currentItem.UnderlyingItem as ComplexType);
        }
      }

      // Only the first UncategorisedNode is examined. Its removable ComplexTypeNode children are
      // removed the same way as the categories above.
      ModelViewNodeBase currentUncategorisedItens = modelView.Nodes.Where(x => x is UncategorisedNode).Cast<ModelViewNodeBase>().FirstOrDefault();
      if ((currentUncategorisedItens != null) && (currentUncategorisedItens.Nodes.Count > 0))
      {
        foreach (ComplexTypeNode currentItem in currentUncategorisedItens.Nodes.Where(x => x is ComplexTypeNode && ((ComplexTypeNode)x).CanRemove).Cast<ComplexTypeNode>().ToArray())
        {
          if (currentItem != null)
          {
            modelView.UnderlyingModel.Members.Remove(currentItem.UnderlyingItem as ComplexType);
            session.ExpireItemCache(currentItem.UnderlyingItem as ComplexType);
          }
        }
      }
    }


    /// <summary>
    /// Removes the item.
    /// </summary>
    /// <param name="provider">The provider.</param>
    /// <param name="modelView">The model view.</param>
    /// <param name="currentItem">The current item.</param>
    /// <exception cref="System.ArgumentNullException">provider</exception>
    internal static void RemoveItem(IServiceProvider provider, ModelView modelView, ModelViewNodeBase currentItem)
    {
      // provider must not be null. The selection service is required here because category removal
      // changes the selection.
      if (provider == null)
        throw new ArgumentNullException(nameof(provider));
      Session session = provider.GetService<Session>();
      ISelectionService selectionService = provider.GetRequiredService<ISelectionService>();
      ModelViewNodeBase item = currentItem;

      // A category reference is swapped for the node it links to, so the category itself is
      // removed rather than only the reference.
      if (item is CategoryNodeRef)
      {
        item = ((MemberRefNode)item).LinkedNode;
      }
      if (item is MemberItemNode)
      {

        // For a category, the nodes reached through FindNodesUsedBy, plus their subscribers, are
        // removed first. The validation results and the member of the category itself are removed
        // afterwards.
        if (item is CategoryNode)
        {
          HashSet<ModelViewNodeBase> usedByItems = new HashSet<ModelViewNodeBase>();
          HashSet<ModelViewNodeBase> nodesToSelect = new HashSet<ModelViewNodeBase>();
          FindNodesUsedBy(modelView, item, ref usedByItems, ref nodesToSelect);
          RecurseAndRemoveNodes(ref nodesToSelect, ref selectionService, session, modelView);
          // ToList snapshots the matching results because RemoveItem changes the collection being
          // filtered. A result matches when its source or its source owner has the item's id.
          foreach (ValidationResult result in session.ValidationResults.Where(x => x.Source.Id == item.UnderlyingItem.Id || (x.SourceOwner != null && x.SourceOwner.Id == item.UnderlyingItem.Id)).ToList())
          {
            session.ValidationResults.RemoveItem(result);
          }
          modelView.UnderlyingModel.Members.Remove(item.UnderlyingItem as MemberItemBase);
          session.ExpireItemCache(item.UnderlyingItem as MemberItemBase);
        }
        else
        {
          foreach (ValidationResult result in session.ValidationResults.Where(x => x.Source.Id == item.UnderlyingItem.Id || (x.SourceOwner != null && x.SourceOwner.Id == item.UnderlyingItem.Id)).ToList())
          {
            session.ValidationResults.RemoveItem(result);
          }
          // Results stored on the node itself are removed as well as those found by id in the
          // session.
          foreach (ValidationResult result in item.ValidationResults)
          {
            session.ValidationResults.RemoveItem(result);
          }

          // SmartObject nodes first drop their linked association, service object and data members
          // through RemoveAssociationNodes.
          if (item is SmartObjectNode)
            RemoveAssociationNodes(session, modelView, item);


          modelView.UnderlyingModel.Members.Remove(item.UnderlyingItem as MemberItemBase);
          session.ExpireItemCache(item.UnderlyingItem as MemberItemBase);
        }
      }
      else if ((item is MemberRefNode) && (((MemberRefNode)item).LinkedNode != null))
      {
        ModelViewNodeBase linkedNode = ((MemberRefNode)item).LinkedNode;
        // For a web process link, the underlying process node's member is removed in addition to
        // the linked member.
        if (linkedNode is WebProcessNode)
        {
          ProcessNode processNode = ((WebProcessNode)linkedNode).ProcessNode;
          if (processNode != null)
          {
            modelView.UnderlyingModel.Members.Remove(processNode.UnderlyingItem as MemberItemBase);
            session.ExpireItemCache(processNode.UnderlyingItem as MemberItemBase);
          }
        }
        else if (linkedNode is SmartObjectNode)
          RemoveAssociationNodes(session, modelView, linkedNode);

        // This filter matches the source against the reference's own item id, but matches the
        // source owner against the linked node's id.
        foreach (ValidationResult result in session.ValidationResults.Where(x => x.Source.Id == item.UnderlyingItem.Id || (x.SourceOwner != null && x.SourceOwner.Id == linkedNode.UnderlyingItem.Id)).ToList())
        {
          session.ValidationResults.RemoveItem(result);
        }
        // The linked member is what leaves the model; the reference node's own item is not removed
        // here.
        modelView.UnderlyingModel.Members.Remove(linkedNode.UnderlyingItem as MemberItemBase);
        session.ExpireItemCache(linkedNode.UnderlyingItem as MemberItemBase);
      }
    }
    /// <summary>
    /// Removes all refs that have been selected in the current UI
    /// </summary>
    /// <param name="provider">The provider.</param>
    /// <param name="modelView">The model view.</param>
    public static void RemoveWithDependencies(IServiceProvider provider, ModelView modelView)
    {
      // Nodes from every selected removable item are merged into one set, so a node reached from
      // several selections is handled once.
      Session session = provider.GetService<Session>();
      ISelectionService selectionService = provider.GetRequiredService<ISelectionService>();
      ModelViewNodeBase[] items = selectionService.GetSelectedItemsOfType<ModelViewNodeBase>().Where(x => x.CanRemove).ToArray();
      HashSet<ModelViewNodeBase> nodesToSelect = new HashSet<ModelViewNodeBase>();

      foreach (ModelViewNodeBase item in items)
      {
        List<ModelViewNodeBase> nodesUsedBy = new List<ModelViewNodeBase>();
        // SmartObject data nodes and their references contribute only themselves as used-by nodes.
        if (item is SmartObjectDataNode || item is SmartObjectDataNodeRef)
        {
          nodesUsedBy.Add(item);
        }
        else if (item is CategoryNode || item is CategoryNodeRef)
        {

          // Category nodes are walked recursively, collecting the nodes they contain and the
          // non-category nodes that use them.
          RecursiveAddCategoryNodes(modelView, item, nodesToSelect, nodesUsedBy);
        }
        else
        {
          // Any other node collects the nodes that use it, leaving categories and category
          // references out.
          nodesUsedBy.AddRange(modelView.FindNodesUsing(item, true).Where(x => !(x is CategoryNode) && !(x is CategoryNodeRef)).Cast<ModelViewNodeBase>());
        }
        // Every collected node also brings in the nodes subscribed to its id.
        foreach (ModelViewNodeBase childItem in nodesUsedBy.ToList())
        {
          List<ModelViewNodeBase> subscribedToNodes = modelView.GetNodesSubscribedToNodeId(childItem.Id).Cast<ModelViewNodeBase>().ToList();

          nodesToSelect.UnionWith(subscribedToNodes);
        }
        nodesToSelect.Add(item);

        // The selected item, its subscribers and all collected nodes join the set that is removed
        // once the loop ends.
        nodesToSelect.UnionWith(modelView.GetNodesSubscribedToNodeId(item.Id).Cast<ModelViewNodeBase>().ToList());
        nodesToSelect.UnionWith(nodesUsedBy);

      }
      // The removal happens after every selected item has been processed, not once per item.
      RecurseAndRemoveNodes(ref nodesToSelect, ref selectionService, session, modelView);
    }


    /// <summary>
    /// Walks FindNodesUsedBy from node, adding each child and its subscribers to nodesToSelect and
    /// each child's non-category users to nodesUsedBy. It recurses into both CategoryNode and
    /// CategoryNodeRef children.
    /// </summary>
    private static void RecursiveAddCategoryNodes(ModelView modelView, ViewModelNode node, HashSet<ModelViewNodeBase> nodesToSelect, List<ModelViewNodeBase> nodesUsedBy)
    {
      foreach (ModelViewNodeBase item in modelView.FindNodesUsedBy(node, true).Cast<ModelViewNodeBase>())
      {
        nodesUsedBy.AddRange(modelView.FindNodesUsing(item, true).Where(x => !(x is CategoryNode) && !(x is CategoryNodeRef)).Cast<ModelViewNodeBase>());
        nodesToSelect.Add(item);
        nodesToSelect.UnionWith(modelView.GetNodesSubscribedToNodeId(item.Id).Cast<ModelViewNodeBase>().ToList());
        if (item is CategoryNode || item is CategoryNodeRef)
        {
          RecursiveAddCategoryNodes(modelView, item, nodesToSelect, nodesUsedBy);
        }
      }
    }

    /// <summary>
    /// Works like RecursiveAddCategoryNodes, but fills two sets and recurses only into CategoryNode
    /// children, not into category references.
    /// </summary>
    private static void FindNodesUsedBy(ModelView modelView, ModelViewNodeBase item, ref HashSet<ModelViewNodeBase> nodesUsedBy, ref HashSet<ModelViewNodeBase> nodesToSelect)
    {
      foreach (ModelViewNodeBase currentNode in modelView.FindNodesUsedBy(item, true).Cast<ModelViewNodeBase>())
      {
        nodesUsedBy.UnionWith(modelView.FindNodesUsing(currentNode, true).Where(x => !(x is CategoryNode) && !(x is CategoryNodeRef)).Cast<ModelViewNodeBase>());
        nodesToSelect.Add(currentNode);
        nodesToSelect.UnionWith(modelView.GetNodesSubscribedToNodeId(currentNode.Id).Cast<ModelViewNodeBase>().ToList());
        if (currentNode is CategoryNode)
        {
          FindNodesUsedBy(modelView, currentNode, ref nodesUsedBy, ref nodesToSelect);
        }
      }
    }

    /// <summary>
    /// Recurses the and remove nodes.
    /// </summary>
    /// <param name="nodesToSelect">The nodes to select.</param>
    /// <param name="selectionService">The selection service.</param>
    /// <param name="session">The session.</param>
    /// <param name="modelView">The ModelView.</param>
    private static void RecurseAndRemoveNodes(ref HashSet<ModelViewNodeBase> nodesToSelect, ref ISelectionService selectionService, Session session, ModelView modelView)
    {
      // A null or empty set does nothing, including leaving the selection unchanged.
      if (nodesToSelect != null && nodesToSelect.Count > 0)
      {
        // Every node about to be removed is selected first.
        selectionService.SetSelectedComponents(nodesToSelect.ToArray());

        foreach (ModelViewNodeBase selectedNode in nodesToSelect)
        {
          // Member nodes remove their own member after clearing validation results and any
          // SmartObject associations. For a web process node, the process node's member is removed
          // first.
          if (selectedNode is MemberItemNode)
          {
            if (selectedNode is WebProcessNode)
            {
              ProcessNode processNode = ((WebProcessNode)selectedNode).ProcessNode;
              if (processNode != null)
              {
                modelView.UnderlyingModel.Members.Remove(processNode.UnderlyingItem as MemberItemBase);
                session.ExpireItemCache(processNode.UnderlyingItem as MemberItemBase);
              }
            }
            foreach (ValidationResult result in session.ValidationResults.Where(x => x.Source.Id == selectedNode.UnderlyingItem.Id || (x.SourceOwner != null && x.SourceOwner.Id == selectedNode.UnderlyingItem.Id)).ToList())
            {
              session.ValidationResults.RemoveItem(result);
            }

            if (selectedNode is SmartObjectNode)
              RemoveAssociationNodes(session, modelView, selectedNode);

            modelView.UnderlyingModel.Members.Remove(selectedNode.UnderlyingItem as MemberItemBase);
            session.ExpireItemCache(selectedNode.UnderlyingItem as MemberItemBase);
          }
          else if (selectedNode is MemberRefNode && ((MemberRefNode)selectedNode).LinkedNode != null)
          {
            // For references, the linked member is removed, following the same rules as the
            // reference branch of RemoveItem.
            ModelViewNodeBase linkedNode = ((MemberRefNode)selectedNode).LinkedNode;
            if (linkedNode is WebProcessNode)
            {
              ProcessNode processNode = ((WebProcessNode)linkedNode).ProcessNode;
              if (processNode != null)
              {
                modelView.UnderlyingModel.Members.Remove(processNode.UnderlyingItem as MemberItemBase);
                session.ExpireItemCache(processNode.UnderlyingItem as MemberItemBase);
              }
            }
            else if (linkedNode is SmartObjectNode)
              RemoveAssociationNodes(session, modelView, linkedNode);

            foreach (ValidationResult result in session.ValidationResults.Where(x => x.Source.Id == selectedNode.UnderlyingItem.Id || (x.SourceOwner != null && x.SourceOwner.Id == linkedNode.UnderlyingItem.Id)).ToList())
            {
              session.ValidationResults.RemoveItem(result);
            }
            modelView.UnderlyingModel.Members.Remove(linkedNode.UnderlyingItem as MemberItemBase);
            session.ExpireItemCache(linkedNode.UnderlyingItem as MemberItemBase);
          }
        }
      }
    }

    /// <summary>
    /// Removes the association nodes.
    /// </summary>
    /// <param name="session">The session.</param>
    /// <param name="view">The <see cref="ModelView"/>.</param>
    /// <param name="item">The item.</param>
    private static void RemoveAssociationNodes(Session session, ModelView view, ModelViewNodeBase item)
    {
      // Removes the members linked from the item's association and service object references, and
      // expires their cache entries. It then clears Required on every association reference in the
      // whole view that has no linked node, not only those under item.
      ModelViewNodeBase linkedSO;
      //Remove any SmartObject Association nodes
      foreach (var assoc in item.Nodes.Where(x => (x is SmartObjectAssociationNodeRef && ((SmartObjectAssociationNodeRef)x).LinkedNode != null) || (x is ServiceObjectNodeRef && ((ServiceObjectNodeRef)x).LinkedNode != null)).Select(x => ((ComplexTypeNodeRef)x).LinkedNode))
      {
        view.UnderlyingModel.Members.Remove(assoc.UnderlyingItem as MemberItemBase);
        session.ExpireItemCache(assoc.UnderlyingItem as MemberItemBase);
      }
      //clear the required flag of the association nodes of subscribed association group nodes
      foreach (var assocGroupNode in view.AllNodes.Where(x => x is SmartObjectAssociationNodeRef && ((SmartObjectAssociationNodeRef)x).LinkedNode == null && ((SourceCode.ComponentModel.RefBase)x.UnderlyingItem).Required))
      {
        ((SourceCode.ComponentModel.RefBase)assocGroupNode.UnderlyingItem).Required = false;
      }

      //remove linked smartobject
      if ((linkedSO = item.Nodes.Where(x => x is SmartObjectDataNodeRef && ((SmartObjectDataNodeRef)x).LinkedNode != null).Select(x => ((SmartObjectDataNodeRef)x).LinkedNode).FirstOrDefault()) != null)
      {
        // Only the first SmartObject data reference with a linked node is removed; any further
        // ones are left in place.
        view.UnderlyingModel.Members.Remove(linkedSO.UnderlyingItem as MemberItemBase);
        session.ExpireItemCache(linkedSO.UnderlyingItem as MemberItemBase);
      }
    }

  }
}
