/*
 * Tree view model that decides which model items become nodes, whether each node is hidden,
 * expanded or a leaf, and in what order children appear. OnCreateNode keeps category types, plus
 * only those complex types whose namespace matches the filter given to the constructor.
 * GetChildren expands a node under a lock and an update scope, sorts its children and yields the
 * visible ones. OnRegister and OnUnRegister keep an index of node IDs by name and namespace in
 * step with the base registrations, and FindNodesByNameNamespace reads that index.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SourceCode.Management.Controls.Framework;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Management.Controls.Tree;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// An implementation of <see cref="ViewModel"/> for use with browsing models such as SmartObject/WCF metadata.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1204:StaticElementsMustAppearBeforeInstanceElements", Justification = "This is already valid code. The bug is in the rule.")]
    [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "This is already valid code. The bug is in the rule.")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "The spelling is correct.")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1651:DoNotUsePlaceholderElements", Justification = "Reviewed.")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650", Justification = "This is already valid code. The bug is in the rule.")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1651", Justification = "This is already valid code. The bug is in the rule.")]
    public class SelectTargetView : ViewModel
    {
        private readonly IServiceProvider _provider;
        private readonly IUIFrameworkService _uiService;
        private readonly string _namespaceFilter;
        /// <summary>
        /// Maps each (name, namespace) pair to the IDs of all registered nodes for that item, using
        /// StringTupleComparer.CurrentCultureIgnoreCase instead of Tuple's default equality. A key
        /// exists only while its list is non-empty.
        /// </summary>
        private Dictionary<Tuple<string, string>, List<UInt32>> _nameNamespaceNodeIDs = new Dictionary<Tuple<string, string>, List<UInt32>>(StringTupleComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Initializes a new instance of the SelectTargetView class.
        /// </summary>
        /// <param name="provider">Service provider.</param>
        /// <param name="context">Model query context, or <see langword="null"/> if the default should be used.</param>
        /// <param name="compareContext">Comare model query context, or <see langword="null"/> if the default should be used.</param>
        /// <param name="namespaceFilter">or <see langword="null"/> if no filter is required.</param>
        public SelectTargetView(IServiceProvider provider, IQueryContext context, IQueryContext compareContext, string namespaceFilter) : base(provider, context, compareContext, false)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            // An empty filter is rejected as well, with ArgumentNullException, so NamespaceFilter
            // is never null or empty after construction.
            if (string.IsNullOrEmpty(namespaceFilter))
            {
                throw new ArgumentNullException("namespaceFilter");
            }

            _provider = provider;
            _namespaceFilter = namespaceFilter;
            // Resolved once here; GetChildren uses it to report errors raised during expansion.
            _uiService = _provider.GetRequiredService<IUIFrameworkService>();
        }

        public string NamespaceFilter
        {
            get
            {
                return _namespaceFilter;
            }
        }

        /// <summary>
        /// Creates a tree node for the specified model item.
        /// </summary>
        /// <param name="parentNode">The parent tree-node for the new node. Used by derived classes to create specialised tree node instances.</param>
        /// <param name="underlyingItem">The ComponentModel/ServiceManageMent model item that will represent the <see cref="ViewModelNode.UnderlyingItem"/> in the tree node.</param>
        /// <returns>A ViewModelNode instance that will represent the specified model item in the tree.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Reviewed")]
        protected override ViewModelNode OnCreateNode(ViewModelNode parentNode, INamedItem underlyingItem)
        {
            // A node with no parent is always the root, whatever the item's type.
            if (parentNode == null)
            {
                return new SelectTargetRootNode(underlyingItem);
            }

            ViewModelNode node = null;
            switch (underlyingItem.ItemType)
            {
                case ItemTypes.TypeRef:
                    switch (underlyingItem.ItemType)
                    {
                        case ItemTypes.TypeRef:
                            TypeRef typeRef = (TypeRef)underlyingItem;
                            // Category types are kept whatever their namespace. Other TypeRefs
                            // pass only when their namespace equals NamespaceFilter, compared
                            // ordinally and ignoring case: with the filter "urn:a", a type in
                            // "URN:A" is kept, while one in "urn:b" leaves node null.
                            if (typeRef.IsInheritedFrom("Category", "urn:SourceCode/Category"))
                            {
                                node = new SelectTargetCategoryNodeRef(typeRef);
                            }
                            else
                            {
                                if (!((TypedItemRefBase)typeRef).Namespace.Equals(this.NamespaceFilter, System.StringComparison.OrdinalIgnoreCase))
                                    break;

                                node = new SelectTargetComplexTypeNodeRef(underlyingItem as TypeRef);
                            }

                            break;
                        default:
                            break;
                    }

                    break;
                case ItemTypes.ComplexType:
                    switch (underlyingItem.ItemType)
                    {
                        case ItemTypes.ComplexType:
                            ComplexType complexType = (ComplexType)underlyingItem;
                            // Applies the same rule to ComplexType items, creating the
                            // non-reference node classes.
                            if (complexType.IsInheritedFrom("Category", "urn:SourceCode/Category"))
                            {
                                node = new SelectTargetCategoryNode(complexType);
                            }
                            else
                            {
                                if (!((TypedItemBase)complexType).Namespace.Equals(this.NamespaceFilter, System.StringComparison.OrdinalIgnoreCase))
                                    break;

                                node = new SelectTargetComplexTypeNode(underlyingItem as ComplexType);
                            }

                            break;
                        default:
                            break;
                    }

                    break;
                default:
                    break;
            }

            // Null for any other item type and for any complex type the namespace filter rejects.
            return node;
        }

        /// <summary>
        /// Handles the evaluation of whether or not a node is hidden or not.
        /// </summary>
        /// <param name="node">Tree node to evaluate.</param>
        /// <returns>True if the item is hidden, otherwise false.</returns>
        public override bool IsHiddenItem(ViewModelNode node)
        {
            // A set ViewFilter replaces the Visible flag completely: a node is hidden exactly when
            // the filter returns false for it, even if Visible is true.
            if (ViewFilter != null)
            {
                return !ViewFilter(node);
            }

            return !node.Visible;
        }

        internal bool IsCategory(ViewModelNode node)
        {
            // True when the item, either as a member reference or as a member item, has a
            // namespace whose parsed root equals "urn:SourceCode/Categories". Items of neither
            // kind are never categories.
            if (node.UnderlyingItem is MemberRefBase && FormalNamespace.Parse(((MemberRefBase)node.UnderlyingItem).Namespace).RootNamespace.Equals("urn:SourceCode/Categories"))
                return true;

            if (node.UnderlyingItem is MemberItemBase && FormalNamespace.Parse(((MemberItemBase)node.UnderlyingItem).Namespace).RootNamespace.Equals("urn:SourceCode/Categories"))
                return true;

            return false;
        }

        /// <summary>
        /// Check whether or not the specified node is expanded.
        /// </summary>
        /// <param name="treePath">The path of the node.</param>
        /// <returns>True if expanded, otherwise false.</returns>
        public override bool IsExpanded(TreePath treePath)
        {
            // Paths that do not resolve report false. Only uncategorised nodes and nodes whose
            // item is named exactly "root" report true; the comparison is case-sensitive, and
            // every other node reports false.
            var node = FindNode(treePath);
            if (node != null)
            {
                if (node is SelectTargetUncategorisedNode || node.UnderlyingItem.Name == "root")
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Check whether or not the node specified by treePath is a leaf node of not.
        /// </summary>
        /// <param name="treePath">The tree path of the node to check the leaf status of.</param>
        /// <returns>True if the node is a leaf-node, otherwise false.</returns>
        protected override bool IsLeafNode(TreePath treePath)
        {
            // While a ViewFilter is active, no node is a leaf. Otherwise a path that does not
            // resolve to a SelectTargetNodeBase is also not a leaf, and each found node decides
            // through its own IsLeafNode.
            if (ViewFilter != null)
            {
                return false;
            }

            var node = FindNode(treePath) as SelectTargetNodeBase;
            return node != null && node.IsLeafNode();
        }

        /// <summary>
        /// Gets the child nodes of the specified TreePath.
        /// </summary>
        /// <param name="treePath">The TreePath for which to retrieve the child nodes.</param>
        /// <returns>An enumerator with each successive call returning a child node of the specified tree-path.</returns>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1122:UseStringEmptyForEmptyStrings", Justification = "Current culture differs from invariant culture.")]
        public override IEnumerable<ViewModelNode> GetChildren(TreePath treePath)
        {
            // Because this is an iterator, the lock is taken on the first MoveNext and held until
            // the caller finishes or disposes the enumeration. Other GetChildren calls on this
            // view block until then, and the enumeration must end on the thread that started it.
            lock (this)
            {
                ViewModelNode parentNode = FindNode(treePath);

                // Only yield break can appear in this try, because C# forbids yield return inside
                // a try that has a catch, so the sorting and yielding come after the block.
                try
                {
                    if (parentNode == null)
                    {
                        yield break;
                    }

                    // The update scope is disposed even when Expand throws.
                    using (BeginUpdateScope())
                    {
                        parentNode.Expand();
                    }
                }
                catch (Exception ex)
                {
                    // Shows the error with the dialog host service as owner window, then rethrows
                    // so the caller still sees the failure; without a UI service the exception is
                    // only rethrown.
                    if (_uiService != null)
                    {
                        _uiService.ShowError(ex, ex.Message, (System.Windows.Forms.IWin32Window)_provider.GetService<IDialogHostService>());
                    }

                    throw;
                }

                // Two SelectTargetNodeBase nodes are ordered by SortingPriority ascending, so 50
                // comes before 100, and by their own CompareTo when the priorities are equal. Any
                // pair that includes another node type is compared by Name.
                IOrderedEnumerable<ViewModelNode> sorted = parentNode.Nodes.Sort((x, y) =>
                    {
                        if (x is SelectTargetNodeBase && y is SelectTargetNodeBase)
                        {
                            int result = ((SelectTargetNodeBase)x).SortingPriority.CompareTo(((SelectTargetNodeBase)y).SortingPriority);
                            if (result == 0)
                            {
                                return x.CompareTo(y);
                            }

                            return result;
                        }

                        return x.Name.CompareTo(y.Name);
                    });

                foreach (ViewModelNode node in sorted)
                {
                    // Hidden nodes are skipped after sorting, so the relative order of the visible
                    // nodes is unchanged.
                    if (IsHiddenItem(node))
                    {
                        continue;
                    }

                    yield return node;
                }
            }
        }

        /// <summary>
        /// Indexes the node under its item's (name, namespace) pair after the base registration.
        /// Items that are neither MemberRefBase nor MemberItemBase are not indexed, and an ID
        /// already in the list is not added again.
        /// </summary>
        internal override void OnRegister(ViewModelNode node)
        {
            base.OnRegister(node);
            Tuple<string, string> itemKey = null;
            if (node.UnderlyingItem is MemberRefBase)
            {
                var item = (MemberRefBase)node.UnderlyingItem;
                itemKey = new Tuple<string, string>(item.Name, item.Namespace);
            }

            // Checked after MemberRefBase, so an item of both kinds is keyed from this cast.
            if (node.UnderlyingItem is MemberItemBase)
            {
                var item = (MemberItemBase)node.UnderlyingItem;
                itemKey = new Tuple<string, string>(item.Name, item.Namespace);
            }

            if (itemKey != null)
            {
                if (_nameNamespaceNodeIDs.ContainsKey(itemKey))
                {
                    List<uint> nodesIds = _nameNamespaceNodeIDs[itemKey];
                    if (!nodesIds.Contains(node.Id))
                    {
                        nodesIds.Add(node.Id);
                    }
                }
                else
                {
                    _nameNamespaceNodeIDs.Add(itemKey, new List<uint>() { node.Id });
                }
            }
        }

        /// <summary>
        /// Builds the same key as OnRegister and removes the node's ID if present. When the list
        /// becomes empty the key itself is dropped, so a later lookup finds no entry.
        /// </summary>
        internal override void OnUnRegister(ViewModelNode node)
        {
            base.OnUnRegister(node);
            Tuple<string, string> itemKey = null;
            if (node.UnderlyingItem is MemberRefBase)
            {
                var item = (MemberRefBase)node.UnderlyingItem;
                itemKey = new Tuple<string, string>(item.Name, item.Namespace);
            }

            if (node.UnderlyingItem is MemberItemBase)
            {
                var item = (MemberItemBase)node.UnderlyingItem;
                itemKey = new Tuple<string, string>(item.Name, item.Namespace);
            }

            if (itemKey != null && _nameNamespaceNodeIDs.ContainsKey(itemKey))
            {
                List<uint> nodesIds = _nameNamespaceNodeIDs[itemKey];
                if (nodesIds.Contains(node.Id))
                {
                    nodesIds.Remove(node.Id);
                }

                if (nodesIds.Count == 0)
                {
                    _nameNamespaceNodeIDs.Remove(itemKey);
                }
            }
        }

        /// <summary>
        /// Lazy: the list is read while the caller enumerates, so registering or unregistering a
        /// node under the same key during that enumeration changes the list under the foreach,
        /// which List&lt;T&gt; rejects with InvalidOperationException. An ID whose node is not a
        /// SelectTargetNodeBase yields null, and an unknown key yields nothing.
        /// </summary>
        internal IEnumerable<SelectTargetNodeBase> FindNodesByNameNamespace(string name, string ns)
        {
            var itemKey = new Tuple<string, string>(name, ns);
            if (_nameNamespaceNodeIDs.ContainsKey(itemKey))
            {
                var nodesIds = _nameNamespaceNodeIDs[itemKey];
                foreach (uint id in nodesIds)
                {
                    yield return (GetNodeFromId(id) as SelectTargetNodeBase);
                }
            }
        }

        /// <summary>
        /// Empties only this index; base registrations stay in place, so lookups return nothing for
        /// existing nodes until they are registered again.
        /// </summary>
        internal void ClearNameNamespaceCollection()
        {
            _nameNamespaceNodeIDs.Clear();
        }
    }
}
