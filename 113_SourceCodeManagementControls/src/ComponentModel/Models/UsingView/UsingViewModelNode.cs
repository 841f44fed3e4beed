namespace SourceCode.Management.Controls.ComponentModel.Models.UsingView
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Linq;

    using SourceCode.ComponentModel;

    /// <summary>
    /// Node with no underlying item of its own that mirrors the display state of the nodes added to
    /// it, so several linked nodes show as one row.
    /// </summary>
    internal abstract class UsingViewModelNode : ViewModelNode
    {
        private readonly List<ViewModelNode> _nodes = new List<ViewModelNode>();
        private bool _hasMemberItemNode;

        public UsingViewModelNode(INamedItem item)
            : base(item)
        {
            // If we are a using view node, we shouldn't link the underlying name (which is rootname + node name)
            this.LinkUnderlyingName = false;
        }

        /// <inheritdoc />
        protected internal override void ResolveProperties()
        {
            base.ResolveProperties();

            // If we are a using view node, we shouldn't link the underlying name (which is rootname + node name)
            this.LinkUnderlyingName = false;
        }

        /// <summary>
        /// Subscribes to the node's property changes; the node is held until Dispose, which is the
        /// only place the handler is removed.
        /// </summary>
        public void Add(ViewModelNode node)
        {
            this._nodes.Add(node);
            node.PropertyChanged += this.OnLinkedNodesPropertyChanged;

            // Use this so we can remove any duplication of member item nodes. The WebSvcMethod (ByDefault) is used
            // in 99% of causes so we will remove that member one, and just show the service ref one. That way we can
            // tell which WSDL reference is invoked rather than listing them all.
            this._hasMemberItemNode = this._hasMemberItemNode || (node is MemberItemNode);

            // A member reference also brings in its linked node, so changes on the linked node are
            // mirrored too; this recurses along the whole chain of references.
            if (node is MemberRefNode linkedNode && linkedNode.LinkedNode != null)
            {
                this.Add(linkedNode.LinkedNode);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this view node should be visible.
        /// We check if any of our children are visible.
        /// </summary>
        protected internal override void CheckVisibility() =>
            this.Visible = this._nodes.Where(x => x.Visible).Any();

        /// <summary>
        /// Replays every mirrored property from every child, so a freshly built node takes its
        /// state without waiting for a real change event.
        /// </summary>
        internal void PulseProperties()
        {
            foreach (var node in this._nodes)
            {
                this.PulseProperties(node);
            }
        }

        internal void PulseProperties(ViewModelNode node)
        {
            foreach (var s in Properties)
            {
                this.OnLinkedNodesPropertyChanged(node, new PropertyChangedEventArgs(s));
            }
        }

        /// <summary>
        /// If a child node has it's visible property changed then we must update our visible state,
        /// Additionally, we must propagate the event to the model since we have no underlying item.
        /// </summary>
        /// <param name="sender">Node that the property changed on.</param>
        /// <param name="e">Arguments for the event.</param>
        private void OnLinkedNodesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null sender falls back to this node, so a pulse with no sender reads our own
            // values back.
            var node = (ViewModelNode)sender ?? this;

            // Once any member item node has been added, member reference nodes are ignored so the
            // two do not fight over the same properties.
            if (node is MemberRefNode && this._hasMemberItemNode)
            {
                return;
            }

            // With several children, the last child to raise a change wins for every property
            // except Visible.
            switch (e.PropertyName)
            {
                case "Checked":
                    this.Checked = node.Checked;
                    break;
                case "HasCheckbox":
                    this.HasCheckbox = node.HasCheckbox;
                    break;
                case "Image":
                    this.Image = node.Image;
                    break;
                case "IsDeployable":
                    this.IsDeployable = node.IsDeployable;
                    break;
                case "Name":
                    this.Name = node.Name;
                    break;
                case "Status":
                    this.Status = node.Status;
                    break;
                case "StatusDescription":
                    this.StatusDescription = node.StatusDescription;
                    break;
                case "StatusDetails":
                    this.StatusDetails = node.StatusDetails;
                    break;
                case "StatusImage":
                    this.StatusImage = node.StatusImage;
                    break;
                // The event name "StatusColor" maps to StatusTextColor; keep it in step with the
                // Properties list below.
                case "StatusColor":
                    this.StatusTextColor = node.StatusTextColor;
                    break;
                case "Type":
                    this.Type = node.Type;
                    break;
                case "Visible":
                    this.CheckVisibility();
                    break;
            }
        }

        /// <summary>
        /// Unhooks from every child so the children no longer keep this node alive through their
        /// events.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var node in this._nodes)
                {
                    node.PropertyChanged -= this.OnLinkedNodesPropertyChanged;
                }

                this._nodes.Clear();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Names replayed by PulseProperties; each must match a case in
        /// OnLinkedNodesPropertyChanged or it is silently skipped.
        /// </summary>
        private static readonly string[] Properties =
        {
            "Checked","HasCheckbox","Image","IsDeployable","Name","Status","StatusDescription",
            "StatusDetails","StatusImage","StatusColor","Type","Visible"
        };
    }
}
