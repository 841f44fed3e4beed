/*
 * Tree nodes for the target-selection view: a base node that carries a sort priority and a leaf
 * flag, and a root node that builds its own children when it is expanded. On expansion the root
 * adds an uncategorised node if it is missing, and when it is the model's root it also looks up
 * the category base type in the compare context and adds and expands a node for it. Model events
 * are off during this work and are switched back on in a finally block, so they resume even if the
 * lookup throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// A base class for tree nodes in the <see cref="SelectTargetView"/> view-model.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed.")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1651:DoNotUsePlaceholderElements", Justification = "Reviewed")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Reviewed.")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650", Justification = "This is already valid code. The bug is in the rule.")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1651", Justification = "This is already valid code. The bug is in the rule.")]
    public class SelectTargetNodeBase : ViewModelNode
    {
        /// <summary>
        /// Initializes a new instance of the SelectTargetNodeBase class.
        /// </summary>
        /// <param name="item">Component model item to represent as a tree node.</param>
        public SelectTargetNodeBase(INamedItem item)
            : base(item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
        }

        /// <summary>
        /// Gets the default sorting priority of the node. Derived classes can override to control the order of child nodes.
        /// </summary>
        public virtual int SortingPriority
        {
            // SelectTargetView.GetChildren sorts siblings by this value in ascending order, so an
            // override returning less than 100 comes before base nodes; when the values are equal,
            // the nodes' own CompareTo decides.
            get
            {
                return 100;
            }
        }

        /// <summary>
        /// SelectTargetView.IsLeafNode consults this only when no view filter is set; while a
        /// filter is set, every node is reported as non-leaf.
        /// </summary>
        internal virtual bool IsLeafNode()
        {
            return true;
        }
    }

    /// <summary>
    /// A target view-model node that serves as the root of the 'Filter by category' - view.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Internal elements do not need to be documented.")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed.")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1651:DoNotUsePlaceholderElements", Justification = "Reviewed")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650", Justification = "This is already valid code. The bug is in the rule.")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1651", Justification = "This is already valid code. The bug is in the rule.")]
    public class SelectTargetRootNode : SelectTargetNodeBase
    {
        /// <summary>
        /// Query built once and run against the compare context in OnExpand to find the category
        /// base type.
        /// </summary>
        private readonly TypeRef _filterCatBaseTypeSearch;
        /// <summary>
        /// Null until the first expansion. The reference is kept so that a node already in Nodes is
        /// not added a second time.
        /// </summary>
        private SelectTargetUncategorisedNode _uncatNode;

        public SelectTargetRootNode(INamedItem item)
            : base(item)
        {
            _filterCatBaseTypeSearch = new TypeRef("root", "urn:SourceCode/Categories*", new TypeRef("Category", "urn:SourceCode/Category"));
        }

        protected override void OnExpand()
        {
            base.OnExpand();
            try
            {
                DeactivateModelEvents();

                // Created on the first expansion, and again on one after Refresh or OnDeactivate
                // have cleared Nodes.
                if (_uncatNode == null || !base.Nodes.Contains(_uncatNode))
                {
                    _uncatNode = new SelectTargetUncategorisedNode(UnderlyingItem as Model);
                    if (_uncatNode != null && !base.Nodes.Contains(_uncatNode))
                    {
                        base.Nodes.Add(_uncatNode);
                    }
                }

                TypeRef catBaseType = null;
                IEnumerable<TypeRef> builtinCats = Enumerable.Empty<TypeRef>();
                // Only the model's own root node runs the category lookup; any other
                // SelectTargetRootNode gets just the uncategorised child.
                if (Model != null && this == Model.RootNode)
                {
                    // Takes the first match; when the query finds nothing or the match is not a
                    // TypeRef, the result is null and the category branch is skipped.
                    catBaseType = Model.CompareContext.FindItems(QueryItemOptions.Create(_filterCatBaseTypeSearch)).Result.FirstOrDefault() as TypeRef;
                }

                if (catBaseType != null)
                {
                    ViewModelNode node = Model.CreateNode(this, catBaseType);
                    if (node != null)
                    {
                        this.Nodes.Add(node);
                        // Expanding the new node at once fills the category subtree as part of the
                        // root's own expansion.
                        node.Expand();
                    }
                }
            }
            finally
            {
                ActivateModelEvents();
            }
        }

        public SelectTargetUncategorisedNode UncategorisedNode
        {
            get
            {
                return _uncatNode;
            }
        }

        public override void Refresh()
        {
            // Clearing before the base refresh makes the next expansion rebuild both the
            // uncategorised node and the category node.
            Nodes.Clear();
            base.Refresh();
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            // A reactivated root starts empty and repopulates its children on its next expansion.
            if (this.Nodes.Count > 0)
            {
                this.Nodes.Clear();
            }
        }
    }
}
