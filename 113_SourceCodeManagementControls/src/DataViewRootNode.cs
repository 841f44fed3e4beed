/*
 * DataViewRootNode is the data tree's root, and it rebuilds its children from the current
 * selection on every activation and expansion. For each selected SmartObject-type node, it looks
 * for the first data reference child, either a SmartObjectDataNodeRef or an
 * AddItemViewSmoDataNodeRef. It then asks the DataView model to create a DataViewNode for that
 * reference's item and links the new node to the reference. Model events are suspended while the
 * children are cleared and rebuilt. Refresh empties the node and reports a structure change to the
 * tree.
 */
using System;
using SourceCode.ComponentModel;
using SourceCode.Management.Controls.Configuration;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.Controls.Framework.MessageManager;
using SourceCode.Management.Controls.Tree;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using SourceCode.ComponentModel.Collections;
using System.ComponentModel.Design;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Root Tree Node of the DataView
    /// </summary>
    public class DataViewRootNode : DataViewNode
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="DataViewRootNode"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        public DataViewRootNode(Model model)
            : base(model)
        {
        }
        #endregion

        #region Methods - Overriden

        protected override void OnActivate()
        {
            base.OnActivate();
            // Activating also expands, so the children reflect the selection as soon as the root
            // becomes active.
            this.OnExpand();
        }

        protected override void OnExpand()
        {
            base.OnExpand();
                        
            //First of all  deactivate model event to preserv
            //from firering event then clear node and again
            //activate model events
            this.DeactivateModelEvents();

            // Old children are always discarded; the list is fully rebuilt from the selection each
            // time.
            if (this.Nodes.Count > 0)
            {
                this.Nodes.Clear();
            }

            // Only selected items of type ViewModelNode take part; a null result leaves the root
            // empty.
            IList<ViewModelNode> selectedNodes = Model.GetRequiredService<ISelectionService>().GetSelectedItemsOfType<ViewModelNode>();

            if (selectedNodes != null)
            {                
                foreach (ViewModelNode selectedNode in selectedNodes)
                {
                    // Other node types in the selection are skipped.
                    if (selectedNode is SmartObjectNode || selectedNode is SmartObjectNodeRef
                        || selectedNode is AddItemViewSmoNode || selectedNode is AddItemViewSmoNodeRef)
                    {
                        ViewModelNode sourceNode = null;
                        ViewModelNode dataSourceNode = null;

                        // The first lookup applies only to SmartObjectNode and SmartObjectNodeRef
                        // selections.
                        if (selectedNode is SmartObjectNode)
                        {
                            sourceNode = selectedNode as SmartObjectNode;
                        }
                        else if (selectedNode is SmartObjectNodeRef)
                        {
                            sourceNode = selectedNode as SmartObjectNodeRef;
                        }

                        if (this.Model != null
                            && this.Model is DataView
                            && sourceNode != null)
                        {
                            // Takes the first SmartObjectDataNodeRef child, or leaves null when
                            // there is none or Nodes is null.
                            dataSourceNode = sourceNode.Nodes?.OfType<SmartObjectDataNodeRef>()?.FirstOrDefault() ?? dataSourceNode;
                        }

                        // The fallback covers AddItemView selections. It also covers a SmartObject
                        // selection without a SmartObjectDataNodeRef child, whose children are
                        // then searched for an AddItemViewSmoDataNodeRef.
                        if (dataSourceNode == null)
                        {
                            if (selectedNode is AddItemViewSmoNode)
                            {
                                sourceNode = selectedNode as AddItemViewSmoNode;
                            }
                            else if (selectedNode is AddItemViewSmoNodeRef)
                            {
                                sourceNode = selectedNode as AddItemViewSmoNodeRef;
                            }

                            if (this.Model != null
                                && this.Model is DataView
                                && sourceNode != null)
                            {
                                dataSourceNode = sourceNode.Nodes?.OfType<AddItemViewSmoDataNodeRef>()?.FirstOrDefault() ?? dataSourceNode;
                            }
                        }

                        if (dataSourceNode != null)
                        {
                            // With this root as parent, DataView.OnCreateNode returns a
                            // DataViewNode, so the cast holds for that model.
                            DataViewNode node = (DataViewNode)this.Model.CreateNode(this, dataSourceNode.UnderlyingItem);
                            if (node != null)
                            {
                                if (!this.Nodes.Contains(node))
                                {
                                    // Linking lets the child mirror the reference's check state
                                    // through ResolveProperties and its PropertyChanged
                                    // subscription.
                                    node.LinkedNode = dataSourceNode;
                                    this.Nodes.Add(node);
                                }
                            }
                        }
                    }
                }
            }

            //Now activate it again
            this.ActivateModelEvents();
        }

        public override void Refresh()
        {
            // Clearing the children and resetting HasExpandedOnce marks the root as not yet
            // expanded. The structure change event then tells the tree model, if one is attached,
            // to redraw from this node's visible path.
            this.Nodes.Clear();
            HasExpandedOnce = false;
            this.TreeModel?.OnStructureChanged(new TreePathEventArgs(base.GetVisiblePath()));
        }
        #endregion
    }
}
