/*
 * Shows a reference to a member as a tree node that mirrors another node. It links to the
 * MemberItemNode that shows the referenced item, listens to that node's PropertyChanged, and
 * copies its name, type, image, checked state, checkbox and status. The link is made on
 * activation, by resolving the reference through the model and scanning the view, or when
 * OnLinkedNodeAdded reports a removable MemberItemNode. It is dropped on deactivation, when the
 * linked node is being removed, and on disposal. OnCompare picks the comparison result and status
 * text from the checked state of both nodes and from how the linked node's deployable ancestor
 * resolves conflicts.
 */
using System.ComponentModel;
using SourceCode.ComponentModel;
using S = SourceCode.Deployment.Management;
using M = SourceCode.ComponentModel;
using System;
using System.Linq;
using System.Windows.Forms;
using SourceCode.Management.Controls.ModelViewNodes;

namespace SourceCode.Management.Controls
{
    internal abstract class MemberRefNode : ModelViewNodeBase
    {
        #region Fields

        /// <summary>
        /// The MemberItemNode this reference mirrors; null while unlinked, and then CanRemove is
        /// false and the property mirroring is skipped.
        /// </summary>
        private ModelViewNodeBase _linkedNode;
        /// <summary>
        /// True only while OnLinkedNodePropertyChanged is attached to _linkedNode, so the handler
        /// is neither added twice nor removed when it was never added.
        /// </summary>
        private bool _linkedNodeSubscribed;

        #endregion

        public MemberRefNode(MemberRefBase typeRef)
            : base(typeRef)
        {
        }

        protected override ViewModelNode OnClone()
        {
            MemberRefNode node = (MemberRefNode)base.OnClone();
            // The link is carried over explicitly so the clone mirrors the same MemberItemNode.
            node._linkedNode = _linkedNode;
            return node;
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            // Model events are switched off around the link lookup and property copying, and
            // switched back on after them.
            base.DeactivateModelEvents();
            Model model = (Model)((IModelItem)UnderlyingItem).Model;
            if (model != null)
            {
                // The reference's own Id is resolved to the referenced item, whose Id is then used
                // to find that item's nodes in the view.
                TypedItemBase linkedItem = model.GetItemFromReference(((IModelItem)UnderlyingItem).Id);
                if (linkedItem != null)
                {
                    // The first MemberItemNode found becomes the link, and the old link is
                    // unsubscribed first. ToArray takes a snapshot of the results before they are
                    // walked. If none is found, _linkedNode keeps whatever value it already had.
                    foreach (ViewModelNode node in Model.FindNodesFromUnderlyingItemId(linkedItem.Id).ToArray())
                    {
                        if (node is MemberItemNode)
                        {
                            UnsubscribeLinkedNode();
                            _linkedNode = (ModelViewNodeBase)node;
                            break;
                        }
                    }
                }
                if (_linkedNode != null)
                {
                    // The flag stops a second handler from being attached when a node is activated
                    // again with the same link.
                    if (!_linkedNodeSubscribed)
                    {
                        LinkedNode.PropertyChanged += OnLinkedNodePropertyChanged;
                        _linkedNodeSubscribed = true;
                    }
                    ResolveProperties();
                }
                else
                {
                    // With no link, the base GetHasCheckbox returns false, so the checkbox is
                    // hidden.
                    this.HasCheckbox = GetHasCheckbox();
                }
            }
            base.ActivateModelEvents();

            // The override below sets Visible to false, so this node stays hidden unless a
            // subclass changes that.
            CheckVisibility();
        }

        protected override void OnDeactivate()
        {
            // The handler is detached and the link cleared here, so the next activation
            // subscribes again.
            UnsubscribeLinkedNode();
            _linkedNode = null;
            base.OnDeactivate();
        }

        private void UnsubscribeLinkedNode()
        {
            // The handler is detached only if it was attached, and the flag is cleared in both
            // cases.
            if (_linkedNode != null && _linkedNodeSubscribed)
            {
                _linkedNode.PropertyChanged -= OnLinkedNodePropertyChanged;
            }
            _linkedNodeSubscribed = false;
        }

        protected internal override void OnLinkedNodeAdded(ViewModelNode linkedNode)
        {
            // Only a removable MemberItemNode that differs from the current link replaces it, so
            // reporting the same node again changes nothing here.
            if (linkedNode is MemberItemNode && ((MemberItemNode)linkedNode).CanRemove && _linkedNode != linkedNode)
            {
                UnsubscribeLinkedNode();
                _linkedNode = (ModelViewNodeBase)linkedNode;

                if (_linkedNode != null)
                {
                    LinkedNode.PropertyChanged += OnLinkedNodePropertyChanged;
                    _linkedNodeSubscribed = true;
                    ResolveProperties();
                }
                else
                {
                    HasCheckbox = GetHasCheckbox();
                }
            }
            base.OnLinkedNodeAdded(linkedNode);
        }

        /// <summary>
        /// Mirrors single property changes of the linked node into this node, and only while both a
        /// model and a link exist.
        /// </summary>
        protected virtual void OnLinkedNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Model != null && _linkedNode != null)
            {
                switch (e.PropertyName)
                {
                    case "Checked":
                    case "HasCheckbox":
                        HasCheckbox = GetHasCheckbox();
                        break;
                    // Status, description and image are copied only while the linked node is
                    // checked or indeterminate, so an unchecked linked node does not overwrite
                    // this node's own status.
                    case "Status":
                        if (_linkedNode.Checked != CheckState.Unchecked)
                        {
                            Status = _linkedNode.Status;
                        }
                        break;
                    case "StatusDescription":
                        if (_linkedNode.Checked != CheckState.Unchecked)
                        {
                            StatusDescription = _linkedNode.StatusDescription;
                        }
                        break;
                    case "StatusImage":
                        if (_linkedNode.Checked != CheckState.Unchecked)
                        {
                            StatusImage = _linkedNode.StatusImage;
                        }
                        break;
                    case "Type":
                        this.Type = _linkedNode.Type;
                        break;
                    case "LinkUnderlyingName":
                        LinkUnderlyingName = _linkedNode.LinkUnderlyingName;
                        break;
                    // A rename updates LinkUnderlyingName before Name, in the same order that
                    // ResolveProperties uses.
                    case "Name":
                        LinkUnderlyingName = _linkedNode.LinkUnderlyingName;
                        Name = _linkedNode.Name;
                        break;
                    case "StatusIsHyperlink":
                        StatusIsHyperlink = _linkedNode.StatusIsHyperlink;
                        break;
                    case "Image":
                        Image = _linkedNode.Image;
                        break;
                }
            }
        }

        /// <summary>
        /// When the linked node is about to go, this node drops the link, its children and its
        /// checkbox, and resets HasExpandedOnce.
        /// </summary>
        protected internal override void OnLinkedNodeRemoving(ViewModelNode linkedNode)
        {
            if (_linkedNode != null && _linkedNodeSubscribed)
            {
                UnsubscribeLinkedNode();
                HasExpandedOnce = false;
            }
            _linkedNode = null;
            Nodes.Clear();
            HasExpandedOnce = false;
            HasCheckbox = false;
            base.OnLinkedNodeRemoving(linkedNode);
        }

        protected internal override void CheckVisibility()
        {
            Visible = false;
        }

        protected override void OnModelItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnModelItemPropertyChanged(sender, e);
        }

        protected override void Dispose(bool disposing)
        {
            UnsubscribeLinkedNode();
            _linkedNode = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// A reference can be removed only while it is linked and the linked node itself can be
        /// removed.
        /// </summary>
        public override bool CanRemove
        {
            get
            {
                return _linkedNode != null && _linkedNode.CanRemove;
            }
        }

        /// <summary>
        /// The linked node's HasCheckbox is mirrored only if there is no visible parent, the parent
        /// is a category or category reference, this node is a SmartObjectDataNodeRef, or it is a
        /// ProcessNodeRef with a WebProcessNode. For example, a linked node with a checkbox under a
        /// CategoryNode gives true, but the same link under any other parent gives false.
        /// </summary>
        protected virtual bool GetHasCheckbox()
        {
            ViewModelNode parent = VisibleParent;
            if (parent == null
                ||
                parent is CategoryNode
                ||
                parent is CategoryNodeRef
                ||
                this is SmartObjectDataNodeRef
                ||
                (this is ProcessNodeRef
                &&
                ((ProcessNodeRef)this).WebProcessNode != null))
            {
                if (_linkedNode != null)
                {
                    return _linkedNode.HasCheckbox;
                }
            }
            return false;
        }


        protected override void OnCompare()
        {
             // Nothing is compared while the model is loading or while the node has no model or
             // parent.
             if (Model == null || Parent == null || Model.IsLoading)
                return;


            HasCheckbox = GetHasCheckbox();
            if (LinkedNode != null && LinkedNode.Checked != CheckState.Unchecked && Checked != CheckState.Unchecked)
            {
                // Finds the nearest deployable ancestor of the linked node, whose conflict
                // resolution decides the first branch.
                ModelViewNodeBase parentDep = LinkedNode.FindParentNode(true, x => x.IsDeployable) as ModelViewNodeBase;
                // Linked node resolution is use existing
                if (parentDep != null && parentDep.ComparisonResult != null && parentDep.ComparisonResult.Resolution == ConflictResolution.UseExisting)
                {
                    // The node takes the session's comparison result for its own item Id and
                    // returns before the status text block below.
                    var cr = Model.GetRequiredService<S.Session>().ComparisonResults[((IModelItem)this.UnderlyingItem).Id];
                    SetComparisonResult(cr);

                    ModelViewNodeBase.SetNodeComparisonStatus(this, cr);
                    return;
                }
                else if (ComparisonResult == null)
                {
                    // If no result is set yet, the session result for this item is applied when
                    // there is one and cleared otherwise. Both paths return early and skip the
                    // status text.
                    var cr = Model.GetRequiredService<S.Session>().ComparisonResults[((IModelItem)this.UnderlyingItem).Id];


                    if (cr != null)
                    {
                        SetComparisonResult(cr);
                        return;
                    }

                    SetComparisonResult(null);
                    return;
                }

                else
                {
                    // A result was already set, so it is cleared and the node shows the linked
                    // node's comparison status.
                    SetComparisonResult(null);
                    ModelViewNodeBase.SetNodeComparisonStatus(this, LinkedNode.ComparisonResult);
                    return;
                }
            }
            else if (Checked != CheckState.Unchecked)
            {
                // The node is checked but the link is missing or unchecked, so it uses its own
                // session result.
                if ((LinkedNode == null) || ((LinkedNode != null) && (LinkedNode.Checked == CheckState.Unchecked)))
                {
                    var cr = Model.GetRequiredService<S.Session>().ComparisonResults[((IModelItem)this.UnderlyingItem).Id];

                    SetComparisonResult(cr);
                    ModelViewNodeBase.SetNodeComparisonStatus(this, cr);
                }
            }
            else if (Checked == CheckState.Unchecked)
            {
                // When unchecked, the node keeps its current result but clears the status display.
                SetComparisonResult(ComparisonResult);
                ModelViewNodeBase.SetNodeComparisonStatus(this, null);
            }


            // Only the last two branches reach this point, and status text is written only when
            // the node is fully Checked, not Indeterminate.
            if (ComparisonResult != null && Checked == CheckState.Checked)
            {
                if (ComparisonResult.AutoGeneratedMessage)
                {
                    Status = string.Format(ComparisonResult.Message, UIModelConstants.GetItemType((IModelItem)UnderlyingItem));
                }
                else
                {
                    Status = ComparisonResult.Message;
                }
                // Update uses the ready image and describes the OverWriteNew or UseExisting
                // action; any other resolution leaves StatusDescription unchanged. Conflict clears
                // the description and picks the image by severity. NoAction sets its own
                // description and also picks the image by severity.
                switch (ComparisonResult.Status)
                {
                    case ComparisonResultStatus.Update:
                        {
                            StatusImage = UIModelConstants.ConflictReadyImage;
                            if (ComparisonResult.Resolution == ConflictResolution.OverWriteNew)
                            {
                                StatusDescription = string.Format(UIModelConstants.GetOverwriteNewVersionActionStringByType(this.UnderlyingItem), UIModelConstants.GetItemType((IModelItem)UnderlyingItem));
                            }
                            else if (ComparisonResult.Resolution == ConflictResolution.UseExisting)
                            {
                                StatusDescription = string.Format(global::SourceCode.Management.Controls.Resources.ActionUseExisting, UIModelConstants.GetItemType((IModelItem)UnderlyingItem));
                            }
                            break;
                        }
                    case ComparisonResultStatus.Conflict:
                    {
                        StatusDescription = string.Empty;

                            switch(ComparisonResult.Type)
                            {
                                case ValidationResultType.Success:
                                    StatusImage = UIModelConstants.ConflictReadyImage;
                                    break;
                                case ValidationResultType.Warning:
                                    StatusImage = UIModelConstants.ConflictWarningImage;
                                    break;
                                case ValidationResultType.Error:
                                    StatusImage = UIModelConstants.ConflictErrorImage;
                                    break;
                            }
                        break;
                    }
                    case ComparisonResultStatus.NoAction:
                        {
                            StatusDescription = global::SourceCode.Management.Controls.Resources.NoAction;
                            if (ComparisonResult.Type == ValidationResultType.Error)
                            {
                                StatusImage = UIModelConstants.ConflictErrorImage;
                            }
                            else if (ComparisonResult.Type == ValidationResultType.Warning)
                            {
                                StatusImage = UIModelConstants.ConflictWarningImage;
                            }
                            else if (ComparisonResult.Type == ValidationResultType.Success)
                            {
                                StatusImage = UIModelConstants.ConflictReadyImage;
                            }
                            break;
                        }
                }
            }

        }

        /// <summary>
        /// The setter assigns only the field and does not change the subscription or
        /// _linkedNodeSubscribed.
        /// </summary>
        public ModelViewNodeBase LinkedNode
        {
            get
            {
                return _linkedNode;
            }
            internal set
            {
                _linkedNode = value;
            }
        }

        /// <summary>
        /// Copies the linked node's state into this node, with Checked set before GetHasCheckbox is
        /// re-evaluated. Without a link, a non-empty DisplayName from the reference becomes the
        /// name, and LinkUnderlyingName is turned off.
        /// </summary>
        protected internal override void ResolveProperties()
        {
            base.ResolveProperties();

            if (_linkedNode != null)
            {
                this.IsDeployable = _linkedNode.IsDeployable;
                this.Checked = _linkedNode.Checked;

                HasCheckbox = GetHasCheckbox();
                this.Type = _linkedNode.Type;
                LinkUnderlyingName = _linkedNode.LinkUnderlyingName;
                Name = _linkedNode.Name;
                Image = _linkedNode.Image;
            }
            else if (UnderlyingItem is MemberRefBase)
            {
                string name = ((MemberRefBase)UnderlyingItem).DisplayName;
                if (!string.IsNullOrEmpty(name))
                {
                    LinkUnderlyingName = false;
                    Name = name;
                }
            }
        }
    }
}
