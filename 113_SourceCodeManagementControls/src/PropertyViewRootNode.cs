/*
 * The root of the property panel, which fills three header sections from the current selection:
 * Properties, Methods and Parameters, and References. Each selected node is resolved to a complex
 * type, taken from the comparison target, an add-item node, or the selected item itself. That
 * type's name, its display name and its members are then listed. When a comparison is active, the
 * References section lists required references missing from the target. The headers are created in
 * OnActivate and nulled in OnDeactivate, so OnExpand and Refresh depend on an active node.
 */
namespace SourceCode.Management.Controls
{
    #region Namespaces.

    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.ComponentModel.Design;
    using System.Collections.Generic;

    using SourceCode.Deployment.Management;

    using SourceCode.ComponentModel;

    using SourceCode.Management.Controls.Framework;
    using SourceCode.Drawing;
    using SourceCode.Management.Controls.Tree;

    #endregion

    internal class PropertyViewRootNode : ViewModelNode
    {
        #region Members.

        /// <summary>
        /// These three header nodes are reused across expansions. Only their child lists are
        /// rebuilt.
        /// </summary>
        private PropertyViewHeaderNode _propHeaderNode;
        private PropertyViewHeaderNode _metHeaderNode;
        private PropertyViewHeaderNode _refHeaderNode;

        #endregion

        #region Constructors.

        public PropertyViewRootNode(Model model) : base(model)
        {
            return;
        }

        #endregion

        #region Methods.

        /// <summary>
        /// The headers must exist before OnExpand runs, because OnExpand fills them and
        /// dereferences them. OnExpand clears Nodes first and re-adds only the headers that are not
        /// empty.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();
            _propHeaderNode = new PropertyViewHeaderNode("Properties");
            _metHeaderNode = new PropertyViewHeaderNode("Methods and Parameters");
            _refHeaderNode = new PropertyViewHeaderNode("References");
            Nodes.Add(_propHeaderNode);
            Nodes.Add(_metHeaderNode);
            Nodes.Add(_refHeaderNode);
            OnExpand();
        }

        protected override void OnExpand()
        {
            base.OnExpand();

            DeactivateModelEvents();

            // The root is rebuilt from scratch on every expansion. Sections with no entries stay
            // hidden.
            if (Nodes.Count > 0)
            {
                Nodes.Clear();
            }

            var sSvc = Model.GetRequiredService<ISelectionService>();
            var selNodeSet = sSvc.GetSelectedItemsOfType<ViewModelNode>();
            if (selNodeSet != null)
            {
                foreach (var selNode in selNodeSet)
                {
                    // Uncategorised nodes are skipped. Each remaining selection clears the headers
                    // again, so with several selections the panel ends up showing the last one
                    // processed.
                    if (selNode is UncategorisedNode ||
                        selNode is AddItemViewUncategorisedNode)
                    {
                        continue;
                    }
                    _propHeaderNode.Nodes.Clear();
                    _metHeaderNode.Nodes.Clear();
                    _refHeaderNode.Nodes.Clear();
                    var sItem = selNode.UnderlyingItem;
                    ComplexType ct = null;
                    ModelViewNodeBase viewItem = null;
                    // For member nodes and member reference nodes, the item shown comes from the
                    // node itself or from the node it links to, not from the raw selection. When
                    // the linked node is null, the raw selection item is used.
                    if (selNode is MemberItemNode)
                    {
                        viewItem = (MemberItemNode)selNode;
                    }
                    else if (selNode is MemberRefNode)
                    {
                        viewItem = ((MemberRefNode)selNode).LinkedNode == null ? null : ((MemberRefNode)selNode).LinkedNode;
                    }
                    if (viewItem != null)
                    {
                        sItem = viewItem.UnderlyingItem;
                    }

                    // This applies only in a PropertyView with comparison checks enabled and a
                    // compare context. When the selection is resolved as UseSource and has a
                    // target, the complex type is loaded from the compare context, so the target's
                    // definition is shown.
                    if (Model != null && Model is PropertyView && !((PropertyView)Model).DisableComparisonCheck && Model.CompareContext != null
                        && viewItem != null && viewItem.ComparisonResult != null && viewItem.ComparisonResult.Resolution == ConflictResolution.UseSource
                        && (viewItem.ComparisonResult.Target != null))
                    {
                        var targetItem = viewItem.ComparisonResult.Target;
                        if (targetItem is ComplexType)
                        {
                            ct = Model.CompareContext.GetItem(GetItemOptions.CreateInclude(((ComplexType)targetItem).GetReference())).Result as ComplexType;
                        }
                        else if (targetItem is TypeRef)
                        {
                            ct = Model.CompareContext.GetItem(GetItemOptions.CreateInclude(((TypeRef)targetItem))).Result as ComplexType;
                        }
                    }

                    // Add-item nodes override the comparison choice. A complex type node supplies
                    // its own item, and a reference node supplies its linked node's item.
                    if (selNode is AddItemViewNodeBase)
                    {
                        if (selNode is AddItemViewComplexTypeNode)
                        {
                            ct = ((AddItemViewComplexTypeNode)selNode).UnderlyingItem as ComplexType;
                        }
                        else if (selNode is AddItemViewComplexTypeNodeRef)
                        {
                            var linkedNode = ((AddItemViewComplexTypeNodeRef)selNode).LinkedNode;
                            if (linkedNode != null)
                            {
                                ct = linkedNode.UnderlyingItem as ComplexType;
                            }
                        }
                    }

                    // These are the fallbacks when nothing above produced a type. A ComplexType
                    // selection is used directly, and a TypeRef is resolved through the query
                    // context.
                    if (ct == null && sItem is ComplexType)
                    {
                        ct = (ComplexType)sItem;
                    }
                    else if (ct == null && sItem is TypeRef)
                    {
                        ct = Model.QueryContext.GetItem(GetItemOptions.CreateInclude(((TypeRef)sItem))).Result as ComplexType;
                    }

                    // Each entry here is a synthetic Property. Its namespace combines the type's
                    // namespace with the selected item's name, and its value is the type's name.
                    // It is linked to a node created for the type itself.
                    if (ct != null)
                    {
                        ViewModelNode vn = new ViewModelNode(new Property(Resources.SystemName, new FormalNamespace(ct.Namespace, selNode.UnderlyingItem.Name).ToString(), new TypeRef(DataType.Text), AssignableModifiers.Literal | AssignableModifiers.Default, new ValueRef(ct.Name), true));
                        var n1 = (PropertyViewPropertyNameNode)Model.CreateNode(this, vn.UnderlyingItem);
                        n1.LinkedNode = (PropertyViewNodeBase)Model.CreateNode(this, ct);
                        if (n1 != null && !_propHeaderNode.Nodes.Contains(n1))
                        {
                            _propHeaderNode.Nodes.Add(n1);
                        }

                        // A display-name row is added only when the type has a non-empty
                        // DisplayName.
                        if (!String.IsNullOrEmpty(ct.DisplayName))
                        {
                            ViewModelNode vn1 = new ViewModelNode(new Property(Resources.DisplayName, new FormalNamespace(ct.Namespace, selNode.UnderlyingItem.Name).ToString(), new TypeRef(DataType.Text), AssignableModifiers.Literal | AssignableModifiers.Default, new ValueRef(ct.DisplayName), false));
                            var n1a = (PropertyViewPropertyNameNode)Model.CreateNode(this, vn1.UnderlyingItem);
                            n1a.LinkedNode = (PropertyViewNodeBase)Model.CreateNode(this, ct);
                            if (n1a != null && !_propHeaderNode.Nodes.Contains(n1a))
                            {
                                _propHeaderNode.Nodes.Add(n1a);
                            }
                        }

                        // Members are sorted into sections by the kind of node the factory
                        // creates. Property nodes go under Properties and method nodes under
                        // Methods and Parameters. Any other node kind is not listed.
                        foreach (MemberItemBase memberItem in ct.Members)
                        {
                            var mi = Model.CreateNode(this, memberItem);
                            if (mi is PropertyViewPropertyNode)
                            {
                                if (mi != null && !_propHeaderNode.Nodes.Contains(mi))
                                {
                                    _propHeaderNode.Nodes.Add(mi);
                                }
                            }
                            else if (mi is PropertyViewMethodNode)
                            {
                                if (mi != null && !_metHeaderNode.Nodes.Contains(mi))
                                {
                                    _metHeaderNode.Nodes.Add(mi);
                                }
                            }
                        }
                    }
                    else if (selNode.UnderlyingItem is ITypedItem)
                    {
                        ITypedItem tItem = (ITypedItem)selNode.UnderlyingItem;
                        ViewModelNode vn = new ViewModelNode(new Property(Resources.SystemName, new FormalNamespace(tItem.Namespace, selNode.UnderlyingItem.Name).ToString(), new TypeRef(DataType.Text), AssignableModifiers.Literal | AssignableModifiers.Default, new ValueRef(tItem.Name), true));
                        var n1 = (PropertyViewPropertyNameNode)Model.CreateNode(this, vn.UnderlyingItem);
                        n1.LinkedNode = Model.CreateNode(this, tItem);

                        if (n1 != null && !_propHeaderNode.Nodes.Contains(n1))
                        {
                            _propHeaderNode.Nodes.Add(n1);
                        }
                    }

                    // Missing references are listed only for a comparison whose resolution is not
                    // UseSource. They also require the item's model, the node's ModelView and a
                    // resolved type.
                    if (Model.CompareContext != null
                        && viewItem != null && viewItem.ComparisonResult != null && viewItem.ComparisonResult.Resolution != ConflictResolution.UseSource)
                    {
                        var sModel = selNode.UnderlyingItem.Model as Model;
                        var cmpModel = selNode.Model as ModelView;
                        if (sModel != null && cmpModel != null && ct != null)
                        {
                            bool hasMethodMissing = false;
                            ViewModelNode node = selNode;
                            if (selNode is MemberRefNode)
                            {
                                node = ((MemberRefNode)selNode).LinkedNode;
                            }
                            if (selNode != null && node != null)
                            {
                                // This collects every descendant reference node that is missing
                                // from the target as RefMissing and marked Required. References
                                // equal to the type's own reference are excluded.
                                var refNodes = node.GetAllNodesRecursive().Where(x => (x is MemberRefNode)
                                    && ((MemberRefNode)x).ComparisonResult != null
                                    && ((MemberRefNode)x).ComparisonResult.Status == ComparisonResultStatus.MissingFromTarget
                                    && ((MemberRefNode)x).ComparisonResult.ConflictType == ConflictType.RefMissing
                                    && ((MemberRefBase)((MemberRefNode)x).UnderlyingItem).Required
                                    && !x.Equals(ct.GetReference())).Cast<MemberRefNode>()
                                    .ToList();
                                // A web process node also contributes the references of its
                                // process node. If that leaves any references in the list,
                                // including earlier ones, hasMethodMissing bypasses the same-type
                                // check below.
                                if (node is WebProcessNode)
                                {
                                    var fnode1 = ((WebProcessNode)node).ProcessNode;
                                    if (fnode1 != null)
                                    {
                                        refNodes.AddRange(fnode1.GetAllNodesRecursive().Where(x => (x is MemberRefNode)
                                        && ((MemberRefNode)x).ComparisonResult != null
                                        && ((MemberRefNode)x).ComparisonResult.Status == ComparisonResultStatus.MissingFromTarget
                                        && ((MemberRefNode)x).ComparisonResult.ConflictType == ConflictType.RefMissing
                                        && ((MemberRefBase)((MemberRefNode)x).UnderlyingItem).Required
                                        && !x.Equals(ct.GetReference())).Cast<MemberRefNode>()
                                            .ToList());
                                        if (refNodes.Count > 0)
                                        {
                                            hasMethodMissing = true;
                                        }
                                    }
                                }
                                // Only the first non-empty category is shown, in this order:
                                // non-Friendly TypeRefs, Friendly TypeRefs, PropertyRefs, then
                                // MethodRefs. For example, two non-Friendly TypeRefs and one
                                // PropertyRef show only the two TypeRefs. Each category is
                                // deduplicated before use.
                                var missingRefs = refNodes.Where(x => x.UnderlyingItem is TypeRef && (!(((TypeRef)x.UnderlyingItem).Association == AssociationType.Friendly)))
                                    .Cast<MemberRefNode>().ToList().Distinct(PropertyViewMissingRefComaparer.Default);
                                if (!missingRefs.Any())
                                {
                                    missingRefs = refNodes.Where(x => x.UnderlyingItem is TypeRef && ((TypeRef)x.UnderlyingItem).Association == AssociationType.Friendly)
                                    .Cast<MemberRefNode>().ToList().Distinct(PropertyViewMissingRefComaparer.Default);
                                }
                                if (!missingRefs.Any())
                                {
                                    missingRefs = refNodes.Where(x => (x.UnderlyingItem as PropertyRef) != null).Cast<MemberRefNode>().ToList().Distinct(PropertyViewMissingRefComaparer.Default);
                                }
                                if (!missingRefs.Any())
                                {
                                    missingRefs = refNodes.Where(x => (x.UnderlyingItem as MethodRef) != null).Cast<MemberRefNode>().ToList().Distinct(PropertyViewMissingRefComaparer.Default);
                                }
                                // The chosen references are sorted with MissingRefComparer before
                                // they become rows.
                                missingRefs = missingRefs.Sort(MissingRefComparer.Default);
                                foreach (var mRef in missingRefs)
                                {
                                    // A reference is listed only when its outermost ComplexType is
                                    // the selected type, unless hasMethodMissing is set.
                                    if (mRef.UnderlyingItem.GetRootParentOfType<ComplexType>().Equals(ct) || hasMethodMissing)
                                    {
                                        var n1a = (PropertyViewMissingRefNode)Model.CreateNode(this, mRef.UnderlyingItem);
                                        // A row is linked to its source reference node only when
                                        // it is actually added. Duplicates are neither linked nor
                                        // added.
                                        if (n1a != null && !_refHeaderNode.Nodes.Contains(n1a))
                                        {
                                            n1a.LinkedNode = mRef;
                                            _refHeaderNode.Nodes.Add(n1a);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Headers are added to the root only when they have children, and only once.
                    if (_propHeaderNode != null && _propHeaderNode.Nodes.Count > 0 && !Nodes.Contains(_propHeaderNode))
                    {
                        Nodes.Add(_propHeaderNode);
                    }
                    if (_metHeaderNode != null && _metHeaderNode.Nodes.Count > 0 && !Nodes.Contains(_metHeaderNode))
                    {
                        Nodes.Add(_metHeaderNode);
                    }
                    if (_refHeaderNode != null && _refHeaderNode.Nodes.Count > 0 && !Nodes.Contains(_refHeaderNode))
                    {
                        Nodes.Add(_refHeaderNode);
                    }
                }
            }
            ActivateModelEvents();
        }

        /// <summary>
        /// After the headers are nulled, OnExpand and Refresh cannot run until OnActivate creates
        /// them again.
        /// </summary>
        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            if (Nodes.Count > 0)
            {
                Nodes.Clear();
            }
            _propHeaderNode = null;
            _metHeaderNode = null;
            _refHeaderNode = null;
        }

        /// <summary>
        /// Refresh empties the sections and resets HasExpandedOnce, so the next expansion rebuilds
        /// the content. It then raises a structure change on this node's visible path so the tree
        /// redraws.
        /// </summary>
        public override void Refresh()
        {
            _propHeaderNode.Nodes.Clear();
            _metHeaderNode.Nodes.Clear();
            _refHeaderNode.Nodes.Clear();
            HasExpandedOnce = false;
            var tModel = TreeModel;
            if (tModel != null)
            {
                tModel.OnStructureChanged(new TreePathEventArgs(GetVisiblePath()));
            }
        }

        #endregion
    }
}
