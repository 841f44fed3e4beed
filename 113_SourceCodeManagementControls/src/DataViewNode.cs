/*
 * DataViewNode is a checkable tree node that mirrors the check state, and optionally the name, of
 * another node it is linked to. While active, it listens to the linked node's PropertyChanged and
 * copies Checked whenever it changes. ResolveProperties takes a snapshot of the state, chosen by
 * the kind of view that owns the linked node. The link must be set before activation for the live
 * subscription to be made.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SourceCode.ComponentModel;
using SourceCode.Management.Controls.Configuration;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.Controls.Framework.MessageManager;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Description;
using SourceCode.SmartObjects.Management;

namespace SourceCode.Management.Controls
{
    public class DataViewNode : ViewModelNode
    {
        #region Private Members

        /// <summary>
        /// The node whose state is mirrored. It is set by the parent after creation and stays null
        /// for nodes without a link.
        /// </summary>
        private ViewModelNode _linkedNode;
        /// <summary>
        /// Records whether the handler is attached, so it is added at most once and removed only
        /// when it was added.
        /// </summary>
        private bool _linkedNodeSubscribed = false;

        #endregion

        #region	Construction
        public DataViewNode(INamedItem item)
            : base(item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            // Every data view node starts with a checkbox; ResolveProperties may later remove it.
            HasCheckbox = true;
        }
        #endregion

        #region Methods - Overriding

        protected override void OnActivate()
        {
            base.OnActivate();

            // The subscription happens only if a link already exists at activation. A link
            // assigned later takes effect at the next activation.
            if (_linkedNode != null && !_linkedNodeSubscribed)
            {
                this.LinkedNode.PropertyChanged += new PropertyChangedEventHandler(OnLinkedNodePropertyChanged);
                _linkedNodeSubscribed = true;
            }
        }

        protected override void OnDeactivate()
        {
            // The handler is detached before the base deactivation so a deactivated node stops
            // tracking the linked node.
            if (_linkedNodeSubscribed)
            {
                this.LinkedNode.PropertyChanged -= new PropertyChangedEventHandler(OnLinkedNodePropertyChanged);
                _linkedNodeSubscribed = false;
            }
            base.OnDeactivate();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the linked node.
        /// This is the asscioated node with the checkbox state of 
        /// its clone
        /// </summary>
        /// <value>The linked node.</value>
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

        #region Methods - Events

        /// <summary>
        /// Called when [linked node property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnLinkedNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only check state is mirrored live; other property changes are ignored.
            if (e.PropertyName == "Checked")
            {
                this.Checked = this.LinkedNode.Checked;
            }
        }
        #endregion

        #region Methods - ResolveProperties
        protected internal override void ResolveProperties()
        {
            base.ResolveProperties();

            if (this.LinkedNode != null)
            {
                // Under an AddItemView the linked node's check state is copied directly.
                if (this.LinkedNode.Model is AddItemView)
                {
                    this.Checked = this.LinkedNode.Checked;

                    // A TypeRef child whose linked node's parent is flagged Entity loses its
                    // checkbox. This assumes the linked parent's item is a TypeRef, or the cast
                    // throws.
                    if (this.UnderlyingItem is TypeRef && ((TypeRef)(this.LinkedNode.Parent.UnderlyingItem)).Flags.Contains(ComplexTypeFlags.Entity))
                    {
                        this.HasCheckbox = false;
                    }

                }
                else if (this.LinkedNode != null && this.LinkedNode.Model is ModelView)
                {
                    // Under a ModelView the linked node must be a SmartObjectDataNodeRef. This
                    // node is checked exactly when that reference has its own link, and unchecked
                    // otherwise.
                    if (((SmartObjectDataNodeRef) this.LinkedNode).LinkedNode != null)
                    {
                        this.Checked = CheckState.Checked;
                    }
                    else
                    {
                        this.Checked = CheckState.Unchecked;
                    }
                }

                // When the linked node shows a custom name instead of its item's name, this node
                // does the same and copies that name.
                if (this.LinkedNode.LinkUnderlyingName == false)
                {
                    this.LinkUnderlyingName = false;
                    this.Name = this.LinkedNode.Name;
                }
            }
        }
        #endregion
    }
}
