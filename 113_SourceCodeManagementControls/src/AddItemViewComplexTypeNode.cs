/*
 * Represents a complex type in the add-item tree. On its first expansion it loads the type's
 * members through its reference, drops base-type items, sorts the rest by name and adds one child
 * node per member. Members come from the query context, or from the compare context when that
 * returns none; category nodes always use the compare context. Activation reads the display
 * properties from the type. Refresh first reloads the type from the compare context and then
 * recomputes properties and visibility. Visibility depends on deployability, on whether a visible
 * reference already shows this node, and on whether the type can be categorised.
 */
using System;
using System.Linq;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    public class AddItemViewComplexTypeNode : AddItemViewNodeBase
    {
        #region Constructors.
        public AddItemViewComplexTypeNode(ComplexType complexType)
            : base(complexType)
        { }
        #endregion

        #region Overridden Members.
        protected override void OnActivate()
        {
            // Resolve display values.
            base.OnActivate();
            this.ResolveProperties();
        }
        protected override void OnExpand()
        {
            base.OnExpand();

            // The flag is set before loading, so members are fetched only once per node. Refresh
            // clears it so that the next expansion loads them again.
            if (HasExpandedOnce == false)
            {
                HasExpandedOnce = true;

                try
                {
                    // Model events stay off while children are added. The finally block turns them
                    // back on even if a query throws.
                    DeactivateModelEvents();

                    // Starting empty means a node without a Model, or without a reference, adds no
                    // children.
                    var members = Enumerable.Empty<INamedItem>();
                    if (Model != null)
                    {
                        MemberRefBase memberRef = null;

                        if (UnderlyingItem is ComplexType)
                        {
                            memberRef = ((ComplexType)UnderlyingItem).GetReference();
                        }

                        if (memberRef != null)
                        {
                            // Category nodes skip the query context, so their members always come
                            // from the compare context below.
                            if (!(this is AddItemViewCategoryNode))
                            {
                                members = Model.QueryContext
                                    .FindItems(QueryItemOptions.Create(memberRef, QueryItemSelectionMode.Include))
                                    .Result
                                    .Cast<INamedItem>()
                                    .Where(x => !UIModelConstants.IsBaseType(((ITypedItem)x).Namespace))
                                    .Sort((x, y) => x.Name.CompareTo(y.Name));
                            }

                            // This is the fallback: the same reference and options are run against
                            // the compare context when the first query produced nothing.
                            if (!members.Any())
                            {
                                members = Model.CompareContext
                                    .FindItems(QueryItemOptions.Create(memberRef, QueryItemSelectionMode.Include))
                                    .Result
                                    .Cast<INamedItem>()
                                    .Where(x => !UIModelConstants.IsBaseType(((ITypedItem)x).Namespace))
                                    .Sort((x, y) => x.Name.CompareTo(y.Name));
                            }
                        }

                    }

                    foreach (var item in members)
                    {
                        var child = Model.CreateNode(this, item);
                        if (child != null && !ViewModelNode.IsRecursiveItem(this, child) && !Nodes.Contains(child))
                        {
                            Nodes.Add(child);
                        }
                    }
                }
                finally
                {
                    ActivateModelEvents();
                }
            }
        }
        protected internal override void CheckVisibility()
        {
            if (Model != null)
            {
                var underlyingItem = (ComplexType)UnderlyingItem;
                // These are reference nodes with the same name and namespace that are linked to
                // this very node and are currently visible.
                var references = ((AddItemView)Model).FindNodesByNameNamespace(underlyingItem.Name, underlyingItem.Namespace).Where(x => (x is AddItemViewComplexTypeNodeRef) && ((AddItemViewComplexTypeNodeRef)x).LinkedNode != null && ((AddItemViewComplexTypeNodeRef)x).LinkedNode.Equals(this) && x.Visible);
                // For example, a deployable type that already has one visible reference linked to
                // it stays hidden, so it is not shown twice.
                Visible = IsDeployable && references.Any() == false && this.CanBeCategorised() == false;

                // A node that ends up visible makes the root's uncategorised node refresh.
                if (Visible == true)
                {
                    ((AddItemViewRootNode)((AddItemView)Model).RootNode).UncategorisedNode.Refresh();
                }
            }
            else if (this.IsInCategory() == true)
            {
                // Without a Model, the node is shown only when it is in a category; otherwise
                // Visible keeps its previous value.
                Visible = true;
            }
        }
        protected internal override void ResolveProperties()
        {
            var item = UnderlyingItem as ComplexType;

            if (item != null)
            {
                IsDeployable = item.Flags.Contains(ComplexTypeFlags.Deployable);
                var displayName = item.DisplayName;
                if (!String.IsNullOrEmpty(displayName))
                {
                    // A non-empty display name replaces the name and stops it following the
                    // underlying item's name; otherwise the name stays linked.
                    LinkUnderlyingName = false;
                    Name = displayName;
                }

                Type = UIModelConstants.GetItemType(item);
                Image = UIModelConstants.GetImage(UnderlyingItem, true);
            }

            // Validate runs even when the underlying item is not a complex type.
            Validate();
        }
        public override void Refresh()
        {
            // Clearing the flag lets the next expansion reload the members.
            HasExpandedOnce = false;
            if (Model != null)
            {
                var underlyingItem = (ComplexType)UnderlyingItem;
                // The type is fetched again by its own reference, with dependencies, and replaces
                // the stored item before properties and visibility are recomputed from it.
                var complexType = (ComplexType)Model.CompareContext.GetItem(GetItemOptions.CreateInclude(underlyingItem.GetReference(), GetOptionFlags.Dependencies)).Result;
                UnderlyingItem = complexType;
                ResolveProperties();
                CheckVisibility();
            }
        }
        #endregion
    }
}
