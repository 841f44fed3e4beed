/*
 * Fills the root of a using view with children for the items that the selected nodes use, or that
 * use them, depending on the view's mode. Activation triggers an expand, and each expand throws
 * away the old children and rebuilds them from the selection service. Node ids are gathered into a
 * set through the owning model view. They are then resolved back to nodes, kept only if
 * deployable, wrapped as new using-view nodes, sorted and added.
 */
namespace SourceCode.Management.Controls.ComponentModel.Models.UsingView
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.Linq;

    using SourceCode.ComponentModel;

    internal class UsingViewRootNode : UsingViewModelNode
    {
        public UsingViewRootNode(Model model)
            : base(model)
        {
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            // Expanding right after activation makes the children reflect the current selection as
            // soon as the root becomes active.
            this.OnExpand();
        }

        protected override void OnExpand()
        {
            base.OnExpand();
            this.DeactivateModelEvents();

            // Every expand starts from an empty child list, so repeated expands don't leave stale
            // or duplicate children behind.
            if (this.Nodes.Count > 0)
            {
                this.Nodes.Clear();
            }

            var selectedItems = this.Model.GetRequiredService<ISelectionService>().GetSelectedItemsOfType<ViewModelNode>();
            if (selectedItems != null && selectedItems.Any())
            {
                // Don't want dupes
                // These are the numeric ID's that are important, which keys are owned by the parent Model, which we can get from the linked node.
                // By using a HashSet, we eliminate dupes without having to check for exact instances.
                var nodeIdsToCheck = new HashSet<uint>();

                // Holds the view of the most recently examined selected node; all gathered ids are
                // resolved through it, and if it ends up null no children are built.
                ModelView currentView = null;

                foreach (var livingNode in (from x in selectedItems where x.UnderlyingItem != null select x).ToList())
                {
                    // The cast to IModelItem throws if the underlying item doesn't implement it;
                    // nodes whose source model isn't a Model, or whose own model isn't a
                    // ModelView, are skipped.
                    var sourceModel = ((IModelItem)livingNode.UnderlyingItem).Model as Model;
                    currentView = livingNode.Model as ModelView;
                    if (sourceModel == null || currentView == null)
                    {
                        continue;
                    }

                    if (livingNode.UnderlyingItem is ITypedItem)
                    {
                        // Only typed items add ids: in Dependencies mode the ids the node uses are
                        // collected, otherwise the ids of nodes using it.
                        if (((UsingView)this.Model).Mode == UsingViewMode.Dependencies)
                        {
                            nodeIdsToCheck.UnionWith(currentView.FindNodeIdsUsedBy(livingNode, false));
                            ViewModelNode processNode = null;

                            // A complex type reference in a category reaches its process node
                            // through its linked web process node; a web process node supplies its
                            // own process node reference.
                            if (livingNode is ComplexTypeNodeRef && ((ComplexTypeNodeRef)livingNode).IsInCategory())
                            {
                                // If we have a complex type node, we must get the process node from the SO and process node separately
                                var linkedNode = ((ComplexTypeNodeRef)livingNode).LinkedNode;

                                if (linkedNode is WebProcessNode)
                                {
                                    processNode = ((WebProcessNode)linkedNode).ProcessNodeRef;
                                }
                            }
                            else if (livingNode is WebProcessNode)
                            {
                                processNode = ((WebProcessNode)livingNode).ProcessNodeRef;
                            }

                            if (processNode != null)
                            {
                                // The process node and its linked node are dropped from the set
                                // and replaced by what the process node uses; with {3, 5}, process
                                // node 5 and FindNodeIdsUsedBy giving {8}, the set becomes {3, 8}.
                                nodeIdsToCheck.Remove(processNode.Id);
                                if (processNode is MemberRefNode && ((MemberRefNode)processNode).LinkedNode != null)
                                {
                                    nodeIdsToCheck.Remove(((MemberRefNode)processNode).LinkedNode.Id);
                                }
                                nodeIdsToCheck.UnionWith(currentView.FindNodeIdsUsedBy(processNode, false));
                            }
                        }
                        else
                        {
                            nodeIdsToCheck.UnionWith(currentView.FindNodeIdsUsing(livingNode, false));

                            if (livingNode is WebProcessNode)
                            {
                                ViewModelNode processNode = null;

                                if (livingNode is ComplexTypeNodeRef && ((ComplexTypeNodeRef)livingNode).IsInCategory())
                                {
                                    // If we have a complex type node, we must get the process node from the SO and process node separately
                                    processNode = ((ComplexTypeNodeRef)livingNode).LinkedNode;
                                    if (processNode is WebProcessNode)
                                    {
                                        processNode = ((WebProcessNode)processNode).ProcessNodeRef;
                                    }
                                }
                                else if (livingNode is WebProcessNode)
                                {
                                    processNode = ((WebProcessNode)livingNode).ProcessNodeRef;
                                }

                                if (processNode != null)
                                {
                                    nodeIdsToCheck.UnionWith(currentView.FindNodeIdsUsing(processNode, false));
                                }
                            }
                        }
                    }
                }

                if (currentView != null)
                {
                    var nd = new List<UsingViewModelNode>();
                    // Ids that no longer resolve to a node, and nodes that aren't deployable, are
                    // dropped; the HashSet already removed duplicates, so two selections sharing
                    // id 7 give one child.
                    foreach (var n in from n in nodeIdsToCheck select currentView.GetNodeFromId(n) into x where x != null && x.IsDeployable select x)
                    {
                        // The cast throws if CreateNode returns anything but a UsingViewModelNode.
                        var node = (UsingViewModelNode)this.Model.CreateNode(this, n.UnderlyingItem);
                        node.Name = n.Name;
                        // Replays every tracked property from the new node's linked children onto
                        // it, so values such as Status and Visible match them.
                        node.PulseProperties();
                        nd.Add(node);
                    }

                    // Orders by Type, then by Name when types compare equal; with equal Type, "A"
                    // sorts before "B".
                    nd.Sort((a, b) =>
                    {
                        var comp = a.Type.CompareTo(b.Type);
                        if (comp == 0)
                        {
                            comp = a.Name.CompareTo(b.Name);
                        }

                        return comp;
                    });

                    foreach (var node in nd)
                    {
                        this.Nodes.Add(node);
                    }
                }
            }
        }
    }
}
