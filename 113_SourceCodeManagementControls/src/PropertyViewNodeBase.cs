/*
 * A property-panel node that can mirror another node. When expanded, it expands its linked node
 * and creates one child of its own for each of the linked node's children, then links each new
 * child back to its counterpart. Two nodes are equal when their Name and Type match, which lets
 * Nodes.Contains skip duplicates. The display name is resolved when the node is constructed.
 */
namespace SourceCode.Management.Controls
{
    #region Namespaces.

    using System;

    using SourceCode.ComponentModel;

    #endregion

    public class PropertyViewNodeBase : ViewModelNode
    {
        #region Properties.

        public ViewModelNode LinkedNode
        {
            get
            {
                return _linkedNode;
            }
            set
            {
                _linkedNode = value;
            }
        }

        #endregion

        #region Methods.

        /// <summary>
        /// Handlers are detached while the mirrored children are added. A new child is linked to
        /// its counterpart even when an equal node is already present and the new one is not added.
        /// </summary>
        protected override void OnExpand()
        {
            base.OnExpand();

            DeactivateModelEvents();
            
            if (_linkedNode != null)
            {
                _linkedNode.Expand();
                foreach (var cNode in _linkedNode.Nodes)
                {
                    var lNode = (PropertyViewNodeBase)Model.CreateNode(this, cNode.UnderlyingItem);
                    if (lNode != null)
                    {
                        lNode.LinkedNode = cNode;
                        if (!Nodes.Contains(lNode))
                        {
                            Nodes.Add(lNode);
                        }
                    }
                }
            }

            ActivateModelEvents();
        }

        public PropertyViewNodeBase(INamedItem item) : base(item)
        {
            ResolveProperties();
        }

        private ViewModelNode _linkedNode;

        /// <summary>
        /// The hash uses the same Name and Type fields as Equals, so equal nodes hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return AdvancedMath.CalculateHashCode(Name, Type);
        }

        /// <summary>
        /// Name may already be a display name set by ResolveProperties. Two items with the same
        /// shown name and type therefore count as duplicates.
        /// </summary>
        public override bool Equals(object obj)
        {
            var node = obj as PropertyViewNodeBase;
            return node != null &&
                   node.Name.IsEqual(Name) &&
                   node.Type.IsEqual(Type);
        }

        /// <summary>
        /// For a complex type, deployability comes from the Display flag, and a non-empty
        /// DisplayName replaces the name. For a member reference whose display name differs from
        /// its name, both are shown. For example, DisplayName "Order Id" with Name "OrderId"
        /// becomes "Order Id (OrderId)". When the display name is empty, the name is left
        /// unchanged.
        /// </summary>
        protected internal override void ResolveProperties()
        {
            base.ResolveProperties();
            StatusImage = null;
            var ct = UnderlyingItem as ComplexType;
            if (ct != null)
            {
                IsDeployable = ct.Flags.Contains(ComplexTypeFlags.Display);
                var displayName = ct.DisplayName;
                if (!String.IsNullOrEmpty(displayName))
                {
                    // The link to the underlying name is turned off before Name is assigned. Once
                    // the display text is set, the underlying item's name no longer drives Name.
                    LinkUnderlyingName = false;
                    Name = displayName;
                }
            }
            else if (UnderlyingItem is MemberRefBase)
            {
                var memberRef = (MemberRefBase)UnderlyingItem;
                var dName = memberRef.DisplayName;
                if (!String.IsNullOrEmpty(dName) && !dName.Equals(memberRef.Name))
                {
                    dName = memberRef.DisplayName + " (" + memberRef.Name + ")";
                }

                if (!String.IsNullOrEmpty(dName))
                {
                    LinkUnderlyingName = false;
                    Name = dName;
                }
            }
        }
        #endregion
    }
}
