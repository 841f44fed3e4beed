/*
 * An abstract tree node for a model member item, whose real logic is comparison handling. It looks
 * up the item's comparison result in the client session, auto-resolves some of those results
 * toward the target, and then shows the result on the node. Removal is allowed only for members
 * that sit directly in a set or have no parent. Most of the other overrides only forward to the
 * base class.
 */
namespace SourceCode.Management.Controls
{
    using SourceCode.ComponentModel.Collections;
    using SourceCode.Deployment.Management;

    using SourceCode.ComponentModel;
    using SourceCode.Visualization.GraphViewing;
    using SourceCode.Drawing;

    public abstract class MemberItemNode : ModelViewNodeBase
    {
        public MemberItemNode(MemberItemBase memberItem) : base(memberItem)
        {
            return;
        }

        protected override void OnActivate()
        {
            base.OnActivate();
        }

        protected override void OnExpand()
        {
            base.OnExpand();
        }


        /// <summary>
        /// Runs the comparison for this member. If there is no model or parent, nothing happens. A
        /// result already marked MissingFromSource clears the node's status and returns early, with
        /// no new lookup. Otherwise the result is read from the session by the item's Id and stored
        /// before the auto-resolve checks run.
        /// </summary>
        protected override void OnCompare()
        {
            if (Model == null || Parent == null)
            {
                return;
            }
            // A node whose source item is gone keeps no status, and no fresh lookup can reattach
            // one.
            if (ComparisonResult != null && ComparisonResult.Status == ComparisonResultStatus.MissingFromSource)
            {
                SetNodeComparisonStatus(this, null);
                return;
            }
            ComparisonResult comparisonResult = Model.GetRequiredService<IClientSession>().ComparisonResults[((IModelItem)UnderlyingItem).Id];
            SetComparisonResult(comparisonResult);
            // Members missing from the target that are already set to use the target are resolved
            // automatically, with no user input.
            if (ComparisonResult != null
                && ComparisonResult.Status == ComparisonResultStatus.MissingFromTarget && ComparisonResult.Resolution == ConflictResolution.UseTarget)
            {
                AutoResolve(ComparisonResult);
            }
            // This case covers a complex type inherited from "Field" in the environment settings
            // namespace. Its result is already Resolved as NotFound with UseTarget, but it has no
            // target item, and it is passed to AutoResolve again.
            if (ComparisonResult != null && UnderlyingItem is ComplexType && ComparisonResult.Status == ComparisonResultStatus.Resolved
                && ComparisonResult.ConflictType == ConflictType.NotFound && ComparisonResult.Resolution == ConflictResolution.UseTarget && ComparisonResult.Target == null
                && ((ComplexType)UnderlyingItem).IsInheritedFrom("Field", "urn:SourceCode/EnvironmentSettings"))
            {
                AutoResolve(ComparisonResult);
            }
            // The checkbox follows deployability and is set before the status is applied, so the
            // status is drawn for the final checkbox state.
            HasCheckbox = IsDeployable;
            SetNodeComparisonStatus(this, ComparisonResult);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Removal is allowed only when no ComplexType encloses the item and its parent is either
        /// an IModelItemSet or absent.
        /// </summary>
        public override bool CanRemove
        {
            get
            {
                return UnderlyingItem.GetParentOfType<ComplexType>() == null
                    && (UnderlyingItem.ParentItem is IModelItemSet || UnderlyingItem.ParentItem == null);
            }
        }

        protected internal override void OnLinkedNodeAdded(ViewModelNode linkedNode)
        {
            base.OnLinkedNodeAdded(linkedNode);
        }

        protected internal override void OnLinkedNodeRemoving(ViewModelNode linkedNode)
        {
            base.OnLinkedNodeRemoving(linkedNode);
        }

        protected override void OnModelItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnModelItemPropertyChanged(sender, e);
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
        }

        /// <summary>
        /// Switches to the target item only when the status is AddToTarget or the result code is
        /// 202. Any other result is left unchanged.
        /// </summary>
        internal virtual void AutoResolve(ComparisonResult comparisonResult)
        {
            if (comparisonResult.ComparisonStatus == ComparisonStatus.AddToTarget || comparisonResult.Code == 202)
            {
                UseTarget(comparisonResult.Target);
            }
        }
    }
}
