/*
 * Shows a complex type as a tree node and keeps its children, visibility, status and error counts
 * in step with the model item. Expanding builds children once from the type's required member
 * references. It skips references that are not typed items, base-namespace types, duplicates and
 * recursive items, and deactivating clears them again. Direct error count changes are passed on to
 * the nodes subscribed to this node's id, except complex-type nodes that subscribe back to it.
 * Visibility depends on IsDeployable, which ResolveProperties reads from Flags, and on the visible
 * parent and visible ComplexTypeNodeRef subscribers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.Deployment.Management;
using System.Windows.Forms;
namespace SourceCode.Management.Controls
{
    public class ComplexTypeNode : MemberItemNode
    {
        public ComplexTypeNode(ComplexType type) : base(type) { }

        public override CheckState Checked
        {
            get => base.Checked;
            set
            {
                // Returning on an unchanged value skips a needless visibility check.
                if (Checked == value)
                    return;
                base.Checked = value;
                CheckVisibility();
            }

        }
        protected override void OnModelItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnModelItemPropertyChanged(sender, e);
            // A Flags change can add or remove IsDeployable, so properties are resolved again, and
            // with them IsDeployable.
            if (e.PropertyName.Equals("Flags"))
                ResolveProperties();
        }
        protected override void OnResultPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Does not call the base handler; it only recomputes the comparison status from
            // ComparisonResult.
            SetNodeComparisonStatus(this, ComparisonResult);
        }
        protected override void OnDecrementIndirectErrorCount()
        {
            base.OnDecrementIndirectErrorCount();
        }
        protected override void OnIncrementIndirectErrorCount()
        {
            base.OnIncrementIndirectErrorCount();
            // The comparison status is refreshed after an increment only; the decrement path
            // leaves it as it was.
            SetNodeComparisonStatus(this, ComparisonResult);
        }
        protected override void OnDecrementDirectErrorCount()
        {
            base.OnDecrementDirectErrorCount();
            // Without a tree model there are no subscribers to pass the change to.
            if (TreeModel == null)
                return;
            var model = (IModelView)TreeModel;
            // The subscribers are copied to a list before the loop runs.
            var nodes = model.GetNodesSubscribedToNodeId(Id).OfType<ModelViewNodeBase>().ToList();
            foreach (var subNode in nodes)
            {
                // A complex-type subscriber that also subscribes to this node is skipped. For
                // example, if A and B subscribe to each other, A's change is not passed to B.
                if (subNode.UnderlyingItem is ComplexType && model.GetNodeIdsSubscribedToNodeId(subNode.Id).Any(id => id == Id))
                    continue;
                subNode.DecrementDirectErrorCount();
            }
        }

        protected override void OnIncrementDirectErrorCount()
        {
            base.OnIncrementDirectErrorCount();         
            if (TreeModel == null)
                return;
            var model = (IModelView)TreeModel;
            var nodes = model.GetNodesSubscribedToNodeId(Id).OfType<ModelViewNodeBase>().ToList();
            foreach (var subNode in nodes)
            {
                // Uses the same exclusion as the decrement path, so increments and decrements
                // reach the same subscribers and their counts stay balanced.
                if (subNode.UnderlyingItem is ComplexType && model.GetNodeIdsSubscribedToNodeId(subNode.Id).Any(id => id == Id))
                    continue;
                subNode.IncrementDirectErrorCount();   
            }                             
        }
        protected override void OnActivate()
        {
            base.OnActivate();
            CheckVisibility();
            // Activation expands the node right away, so children are built as soon as it is
            // activated.
            Expand();
        }
        protected override void OnExpand()
        {
            base.OnExpand();
            // Model events stay off while the children are built and are switched on again
            // afterwards.
            base.DeactivateModelEvents();
            var type = (ComplexType)UnderlyingItem;
            // Children are built only when none exist. OnDeactivate clears them, so expanding
            // again after a deactivation rebuilds them from the current references.
            if (Nodes.Count == 0)
            {
                foreach (var memberRef in type.GetReferences().OfType<MemberRefBase>().Where(x => x.Required))
                {
                    var item = memberRef as ITypedItem;
                    // Only typed items outside a base-type namespace get a node.
                    if (item != null && !UIModelConstants.IsBaseType(item.Namespace))
                    {
                        var node = Model.CreateNode(this, memberRef);
                        // CreateNode may return null. The recursion check keeps a type that refers
                        // back to one of its ancestors from nesting without end.
                        if (node != null && !Nodes.Contains(node) && !IsRecursiveItem(this, node))
                            Nodes.Add(node);
                    }
                }
            }
            base.ActivateModelEvents();
            // Visibility is checked again now that the children are in place.
            CheckVisibility();
        }
        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            if (Nodes.Count > 0)
                Nodes.Clear();
        }

        protected internal override void CheckVisibility()
        {
            // Visible only when the type is deployable, is not shown under another complex-type
            // node, and no visible ComplexTypeNodeRef subscribes to it. Without a model, the node
            // is shown only when it is in a category; otherwise Visible is left unchanged.
            if (Model != null)
                Visible = IsDeployable && !(VisibleParent is ComplexTypeNode) && !Model.GetNodesSubscribedToNodeId(Id).Where(x => x is ComplexTypeNodeRef && x.Visible).Any();
            else if (this.IsInCategory())
            {
                Visible = true;
            }
        }
        public override void ActivateModelEvents()
        {
            var complexType = (ComplexType)UnderlyingItem;
            // The EventsActived check keeps the collection handlers from being attached twice; the
            // base call runs either way.
            if (!EventsActived)
            {
                complexType.Members.CollectionChanged += OnModelItemCollectionChanged;
                complexType.References.CollectionChanged += OnModelItemCollectionChanged;
            }         
            base.ActivateModelEvents();
        }
        public override void DeactivateModelEvents()
        {
            var complexType = (ComplexType)UnderlyingItem;
            if (EventsActived)
            {
                complexType.Members.CollectionChanged -= OnModelItemCollectionChanged;
                complexType.References.CollectionChanged -= OnModelItemCollectionChanged;
            }   
            base.DeactivateModelEvents();
        }
    
        protected internal override void ResolveProperties()
        {
            base.ResolveProperties();
            var complexType = UnderlyingItem as ComplexType;
            if (complexType != null)
            {
                // IsDeployable drives both CheckVisibility and whether OnValidate runs a
                // validation.
                IsDeployable = complexType.Flags.Contains(ComplexTypeFlags.IsDeployable);
                string name = complexType.DisplayName;
                // An empty display name keeps the node linked to the underlying name.
                if (!string.IsNullOrEmpty(name))
                {
                    LinkUnderlyingName = false;
                    Name = name;
                }
                Type = this.GetItemType();
                Image = UnderlyingItem.GetImage(true);
            }
        }
       
        protected override void OnValidate()
        {
            // Nodes with no model or no parent are not validated.
            if (Model == null || Parent == null)
                return;           
            if (((ComplexType)UnderlyingItem).Flags.Contains(ComplexTypeFlags.IsDeployable))
            {
                // Deployable types are validated through the session's Validate. The results set
                // the validation status and can change visibility.
                var proxy = Model.GetRequiredService<Session>();
                var results = ExecuteScope.Execute((ITypedItem)UnderlyingItem, proxy.Validate);
                SetValidationResults(results);
                SetNodeValidationStatus(this, results);
                CheckVisibility();
            }
            else
            {
                // A type that is not deployable shows no status and takes the parent's checkbox
                // setting.
                StatusImage = (Image)null;
                StatusDescription = "";
                StatusDetails = "";
                HasCheckbox = Parent != null ? Parent.HasCheckbox : true;
            }
        }       
    }
}
