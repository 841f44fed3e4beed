/*
 * Represents a reference to a complex type. It links to the complex-type node with the same name
 * and namespace and copies that node's display state. On activation it looks up such a node in the
 * view. If there is none, it loads the type, from the query context and then the compare context.
 * It adds a node for the loaded type under the root's uncategorised node and links to that.
 * Setting the link makes the linked node recheck its own visibility, which may hide it now that a
 * reference points to it. Under a category parent, expansion copies the linked node's children.
 * Refresh refreshes the linked node and copies its properties again.
 */
using System;
using System.Linq;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    public class AddItemViewComplexTypeNodeRef : AddItemViewNodeBase
    {
        #region Constructors.
        public AddItemViewComplexTypeNodeRef(MemberRefBase memberRef)
            : base(memberRef)
        { }
        #endregion

        #region Private Members.
        private AddItemViewNodeBase _linkedNode;
        public AddItemViewNodeBase LinkedNode
        {
            get
            {
                return _linkedNode;
            }
            set
            {
                _linkedNode = value;
                // The setter requires a non-null value, since it calls CheckVisibility on the node
                // just assigned.
                _linkedNode.CheckVisibility();
            }
        }
        #endregion

        #region Overridden Members.
        protected override void OnActivate()
        {
            // Linking is attempted on each activation until a link exists; after that this whole
            // block is skipped.
            if (LinkedNode == null)
            {
                DeactivateModelEvents();

                try
                {
                    var nodes = ((AddItemView)Model);
                    var underlyingItem = (MemberRefBase)UnderlyingItem;
                    // Only complex-type nodes match, by name and namespace; when several match,
                    // the first one found is linked.
                    var checkNodes = nodes.FindNodesByNameNamespace(underlyingItem.Name, underlyingItem.Namespace)
                        .Where(x => (x is AddItemViewComplexTypeNode));

                    if (checkNodes.Any())
                    {
                        LinkedNode = checkNodes.First();
                        // The linked node takes the check state that the view computes for it.
                        nodes.SetNodeCheckState(LinkedNode, nodes.CheckedStateFunction(LinkedNode));
                    }
                    else
                    {
                        // When no node exists for the type yet, one is created under the
                        // uncategorised node so that the reference has something to link to.
                        var unresolvedRoot = ((AddItemViewRootNode)Model.RootNode).UncategorisedNode;
                        var complexType = (ComplexType)Model.QueryContext.GetItem(GetItemOptions.CreateInclude(UnderlyingItem as MemberRefBase, GetOptionFlags.DependenciesWithRefsToWorkflow | GetOptionFlags.IgnoreWarnings)).Result;
                        if (complexType == null)
                        {
                            // The type is fetched from the compare context only when the query
                            // context returned null.
                            complexType = (ComplexType)Model.CompareContext.GetItem(GetItemOptions.CreateInclude(UnderlyingItem as MemberRefBase, GetOptionFlags.DependenciesWithRefsToWorkflow | GetOptionFlags.IgnoreWarnings)).Result;
                        }

                        if (complexType != null)
                        {
                            var child = (AddItemViewNodeBase)Model.CreateNode(unresolvedRoot, complexType);
                            // If the new node would be recursive or is already contained, it is
                            // not added, and LinkedNode stays null.
                            if (!ViewModelNode.IsRecursiveItem(unresolvedRoot, child) && !unresolvedRoot.Nodes.Contains(child))
                            {
                                unresolvedRoot.Nodes.Add(child);
                                LinkedNode = child;
                                if (child.UnderlyingItem != null)
                                {
                                    nodes.SetNodeCheckState(LinkedNode, nodes.CheckedStateFunction(LinkedNode));
                                }
                            }
                        }
                    }
                }
                finally
                {
                    ActivateModelEvents();
                }
            }

            // Base activation and the visibility check run after linking, so both see the linked
            // node when one was found.
            base.OnActivate();

            this.CheckVisibility();
        }
        protected override void OnExpand()
        {
            base.OnExpand();

            // Children are copied only when the parent is a category; anywhere else, only the base
            // expansion runs.
            if (LinkedNode != null && ((AddItemView)Model).IsCategory(Parent) == true)
            {
                DeactivateModelEvents();
                try
                {
                    if (!LinkedNode.HasExpandedOnce)
                    {
                        LinkedNode.Expand();
                    }

                    foreach (var linkedChild in LinkedNode.Nodes)
                    {
                        // New nodes are built for this reference from the linked children's items.
                        // Nulls, recursive items and ones already contained are skipped.
                        var child = Model.CreateNode(this, linkedChild.UnderlyingItem);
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
        #endregion

        #region Protected Members.
        protected internal override void ResolveProperties()
        {
            // Without a link, only Validate runs and the node keeps its own values.
            if (_linkedNode != null)
            {
                this.IsDeployable = _linkedNode.IsDeployable;
                this.Checked = _linkedNode.Checked;
                HasCheckbox = _linkedNode.HasCheckbox;
                this.Type = _linkedNode.Type;
                this.LinkUnderlyingName = _linkedNode.LinkUnderlyingName;
                this.Name = _linkedNode.Name;
                this.Image = _linkedNode.Image;
            }
            Validate();
        }
        protected internal override void CheckVisibility()
        {
            var view = ((AddItemView)Model);
            // An unlinked reference is shown only when it is itself flagged deployable.
            if (LinkedNode == null && this.IsDeployable)
            {
                Visible = true;
            }
            else if (LinkedNode != null)
            {
                // A linked reference is shown when the linked type is deployable and either its
                // parent or the node itself is a category, or its parent is a filter container.
                Visible = LinkedNode.IsDeployable && (view.IsCategory(Parent) || view.IsCategory(this) || Parent is AddItemViewFilterContainerBaseNode);
            }
            else
            {
                Visible = false;
            }
        }
        public override void Refresh()
        {
            // Without a link, only the expansion flag is cleared.
            HasExpandedOnce = false;
            if (LinkedNode != null)
            {
                LinkedNode.Refresh();
                ResolveProperties();
                CheckVisibility();
            }
        }
        #endregion
    }
}
