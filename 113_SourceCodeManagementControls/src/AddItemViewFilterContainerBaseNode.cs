using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SourceCode.Management.Controls
{
    using SourceCode.ComponentModel;

    /// <summary>
    /// Container node listing all items sharing the namespace and base type of the underlying type reference.
    /// </summary>
    public class AddItemViewFilterContainerBaseNode : AddItemViewNodeBase
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the AddItemViewFilterContainerBaseNode class.
        /// </summary>
        /// <param name="typeRef">underlying model item</param>
        /// <param name="nodeName">name shown for the node</param>
        public AddItemViewFilterContainerBaseNode(TypeRef typeRef, string nodeName)
            : base(typeRef)
        {
            // The shown name comes from the caller, not from the type reference, so several
            // containers can share one underlying type.
            Name = nodeName;
        }
        #endregion

        #region Implementation
        /// <summary>
        /// Lazy fill of child items and a ModelEvents impact-less operation.
        /// </summary>
        protected override void OnExpand()
        {
            // Children are filled once only; the flag is set before filling so a re-entrant expand
            // during creation does not fill again.
            if (!this.HasExpandedOnce)
            {
                // Do not expand again
                this.HasExpandedOnce = true;

                // Events stay off while children are added and are switched back on in finally,
                // even if a query or node creation throws.
                try
                {
                    // Turn off model events (needed to be able to avoid doubling nodes!)
                    DeactivateModelEvents();

                    // Stays empty without a model, so the container expands to no children instead
                    // of failing.
                    IEnumerable<INamedItem> items = Enumerable.Empty<INamedItem>();
                    if (this.Model != null)
                    {
                        TypeRef typeRef = (TypeRef)this.UnderlyingItem;
                        // The wildcard name matches every item that shares this namespace and base
                        // type.
                        TypeRef filter = new TypeRef("*", typeRef.Namespace, typeRef.BaseType);
                        // Base types are removed and the rest ordered by name before the nodes are
                        // created, so children appear alphabetically.
                        items = Model.CompareContext.FindItems(QueryItemOptions.Create(filter)).Result.Cast<INamedItem>()
                            .Where(x => !UIModelConstants.IsBaseType(((ITypedItem)x).Namespace))
                            .Sort((x, y) => x.Name.CompareTo(y.Name));
                    }
                    foreach (INamedItem item in items)
                    {
                        ViewModelNode createdNode = Model.CreateNode(this, item);
                        // Skips failed creations, nodes that would repeat an ancestor, and
                        // children already present.
                        if (createdNode != null && !ViewModelNode.IsRecursiveItem(this, createdNode) && !this.Nodes.Contains(createdNode))
                        {
                            this.Nodes.Add(createdNode);
                        }
                    }
                }
                finally
                {
                    // sanity
                    ActivateModelEvents();
                }
            }
        }
        #endregion

        #region SortingPriority override
        /// <summary>
        /// SortingPriority priority for nodes categorized as AddItemViewFilterContainerBaseNode.
        /// </summary>
        public override int SortingPriority
        {
            // Sorts with the other priority 50 nodes, after priority 1 categories and before the
            // priority 500 uncategorised node.
            get { return 50; }
        }
        #endregion

        #region ResolveProperties override
        /// <summary>
        /// Resolve node properties; container nodes have no checkbox and no type.
        /// </summary>
        protected internal override void ResolveProperties()
        {
            // The cast throws if the underlying item is not a TypeRef, which is the only type the
            // constructor accepts.
            TypeRef typeRef = (TypeRef)this.UnderlyingItem;
            HasCheckbox = false;
            Checked = CheckState.Unchecked;
            Type = String.Empty;
            // Containers always use the uncategorized icon and show no type text or checkbox.
            Image = UIModelConstants.Uncategorized;
        }
        #endregion

        #region IsLeafNode override
        /// <summary>
        /// Container nodes are never treated as leaf nodes.
        /// </summary>
        /// <returns>always false</returns>
        internal override bool IsLeafNode()
        {
            // Always expandable, even when the query would return nothing.
            return false;
        }
        #endregion
    }
}
