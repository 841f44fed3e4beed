/*
 * Base tree node for a deployment comparison view. It ties a model item to its comparison and
 * validation results and turns them into status text, status images and checkbox state. User
 * choices pass through UseSource, UseTarget and Reset into SetUnderlyingComparisonResult, which
 * adjusts the shared excluded count and the result's resolution before server work is queued on
 * the async task manager. SetComparisonResult detects required targets that are missing and raises
 * error counts on deployable ancestors, and SetNodeComparisonStatus reads those counts. Model
 * collection and property events keep child nodes and property reference values in step, and the
 * static ChangeScope marks when a change is in progress.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SolutionPublish.Extensions;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.Deployment.Management;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.CustomControls;

#endregion Using Directives

namespace SourceCode.Management.Controls
{
    public abstract class ModelViewNodeBase : ViewModelNode
    {
        #region Fields

        /// <summary>
        /// Kept only so OnClone can copy it onto the clone; the base class receives the same item
        /// through the constructor.
        /// </summary>
        private INamedItem _modelItem;
        private IValidationResults _validationResults;
        private ComparisonResult _comparisonResult;
        private int _directErrorCount;
        private int _indirectErrorCount;

        /// <summary>
        /// True while this node's current result is a required target that is missing, meaning it
        /// has already added one to its deployable ancestor's direct error count.
        /// SetComparisonResult checks this flag so repeated calls with the same kind of result
        /// neither add nor remove that error twice.
        /// </summary>
        private bool _isMissingRef;

        #endregion Fields

        /// <summary>
        /// Each subclass decides whether the user may remove the node.
        /// </summary>
        public abstract bool CanRemove { get; }

        #region Constructors

        public ModelViewNodeBase(INamedItem modelItem)
            : base(modelItem)
        {
            _modelItem = modelItem;
        }

        #endregion Constructors

        #region Properties

        public SourceCode.ComponentModel.ComparisonResult ComparisonResult
        {
            get { return _comparisonResult; }
            // Every assignment, including null, re-runs CheckVisibility, so a node can appear or
            // disappear as its result changes.
            set { _comparisonResult = value; CheckVisibility(); }
        }

        public IValidationResults ValidationResults
        {
            get { return _validationResults; }
        }

        /// <summary>
        /// Swaps in a new comparison result and keeps the ancestor error counts and the
        /// PropertyChanged subscription in step. The handler is detached from the old result first
        /// and attached to the new one last, so a node is never subscribed to two results. When the
        /// same instance is passed again, it is unhooked and hooked again, and a duplicate
        /// subscription does not build up.
        /// </summary>
        internal void SetComparisonResult(ComparisonResult result)
        {
            if (ComparisonResult != null)
                ComparisonResult.PropertyChanged -= OnResultPropertyChanged;

            // Leaving the missing-reference state: a null result or any status other than
            // MissingTarget gives back the error this node added earlier.
            if (_isMissingRef
            && (result == null || result.Status != ComparisonResultStatus.MissingTarget))
            {
                DecrementParentDirectErrorCount();

                _isMissingRef = false;
            }
            else if (!_isMissingRef
            && result != null
            && result.Type == ValidationResultType.Error
            && result.ConflictType == ConflictType.RequiredTarget
            && result.Status == ComparisonResultStatus.MissingTarget)
            {
                IncrementParentDirectErrorCount();

                _isMissingRef = true;
            }

            // The property setter is used instead of the field so that CheckVisibility runs, but
            // only when the result really changed.
            if (ComparisonResult != result)
                ComparisonResult = result;

            if (ComparisonResult != null)
                ComparisonResult.PropertyChanged += OnResultPropertyChanged;
        }

        /// <summary>
        /// Empty hook that subclasses override to react when a field of the attached result
        /// changes, for example its resolution.
        /// </summary>
        protected virtual void OnResultPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _validationResults = null;
                // Passing null detaches the result handler and, if this node was counted as a
                // missing reference, removes that error from its ancestor before the base class
                // disposes.
                SetComparisonResult(null);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stores the validation results shown for this node. When the node has no Model, the call
        /// returns without storing anything. When existing results are being cleared, they are also
        /// excluded from the session; replacing them with other non-null results leaves the session
        /// unchanged.
        /// </summary>
        internal void SetValidationResults(IValidationResults results)
        {
            if (Model == null)
                return;
            Session session = Model.GetService<Session>();
            if (session != null && _validationResults != null && results == null)
                session.ExcludeValidationResults(_validationResults);
            _validationResults = results;
        }

        /// <summary>
        /// Only typed items can answer this; any other underlying item reports false. The answer
        /// depends on the item's namespace alone.
        /// </summary>
        public bool SupportVersioning
        {
            get
            {
                ITypedItem item = UnderlyingItem as ITypedItem;

                if (item != null)
                    return UIModelConstants.NamespaceSupportVersioning(item.Namespace);

                return false;
            }
        }

        /// <summary>
        /// The comparison result is updated at once so the UI reflects the choice. The server-side
        /// ResolveConflict runs later on the low-priority queue. If the task manager is missing or
        /// unavailable, only the local result changes.
        /// </summary>
        /// <summary>
        /// The text of the item type that the node's action status names.
        /// </summary>
        public string ActionType
        {
            // Used as the {0} argument in several status strings in SetNodeComparisonStatus.
            get { return UIModelConstants.GetItemType(UnderlyingItem); }
        }

        /// <summary>
        /// What the task queue shows while the node's conflict resolution is sent to the server.
        /// </summary>
        protected string GetResolveDescription()
        {
            // Resources.AsyncResolvingItem is a format string whose {0} is filled with the node's
            // Name.
            return string.Format(Resources.AsyncResolvingItem, Name);
        }

        /// <summary>
        /// Applies the source choice to the local result first, so the UI shows it at once. The
        /// IClientSession ResolveConflict call then runs later as a low-priority task. If there is
        /// no manager, or the manager is not available, only the local change is made.
        /// </summary>
        public virtual void UseSource(ITypedItem refItem)
        {
            ComparisonResult result = SetUnderlyingComparisonResult(ConflictResolution.Source, refItem);
            if (result != null && Model != null)
            {
                IAsyncTaskManagerService manager = Model.GetService<IAsyncTaskManagerService>();
                if (manager != null && manager.IsAvailable)
                {
                    // The lambda captures the result object itself, so the task sends the state
                    // that object holds when the task runs.
                    manager.Enqueue(QueuePriority.Low, GetResolveDescription(), () => {
                                                                                      Model.GetService<IClientSession>()
                                                                                           .ResolveConflict(result);
                                                                                  });
                }
            }
        }

        /// <summary>
        /// Runs OnUseTarget inside a ChangeScope so that OnModelItemPropertyChanged handlers react
        /// to the property edits it makes. When a model changeset is already open, the edits join
        /// it. Otherwise a new changeset named after the reference item is created and committed
        /// here. If the underlying item has no model, the call does nothing.
        /// </summary>
        public virtual void UseTarget(ITypedItem refItem)
        {
            using (ChangeScope ctx = new ChangeScope(this))
            {
                if (UnderlyingItem.Model != null)
                {
                    if (ModelChangeset.Current == null)
                    {
                        using (IModelChangeset cs = UnderlyingItem.Model.CreateChangeset(String.Format("UseTarget({0})", refItem.Name)))
                        {
                            OnUseTarget(refItem);
                            cs.Commit();
                        }
                    }
                    else
                        OnUseTarget(refItem);
                }
            }
        }

        /// <summary>
        /// Applies the target choice locally, queues the server-side resolution, synchronizes the
        /// session, and then refreshes the values of property references that point to refItem.
        /// </summary>
        private void OnUseTarget(ITypedItem refItem)
        {
            ComparisonResult result = SetUnderlyingComparisonResult(ConflictResolution.Target, refItem);

            if (result != null && Model != null)
            {
                Session session = Model.GetService<Session>();
                if (session != null)
                {
                    IAsyncTaskManagerService manager = Model.GetService<IAsyncTaskManagerService>();
                    if (manager != null && manager.IsAvailable)
                    {
                        // The queued task resolves the conflict when a target exists. Without a
                        // target it excludes the conflict. Either way it then removes the
                        // conflicts related to this item while holding the session's
                        // ComparisonSync lock.
                        manager.Enqueue(QueuePriority.Low, GetResolveDescription(), () => {
                                                                                          if (session != null)
                                                                                          {
                                                                                              if (result.Target != null)
                                                                                                  session.ResolveConflict(result);
                                                                                              else
                                                                                                  session.ExcludeConflict(result);

                                                                                              lock (session.ComparisonSync)
                                                                                              {
                                                                                                  session.RemoveRelatedConflicts(UnderlyingItem.Id);
                                                                                              }
                                                                                          }
                                                                                      });
                    }

                    // Synchronize is called straight away on this thread, so it can run before the
                    // queued task.
                    session.Synchronize();
                }
                // Visits each model reference to refItem's name and namespace. A reference counts
                // only when it is the Target of its parent PropertyRef.
                var refs = Model.UnderlyingModel.GetItemReferences(refItem.Name, refItem.Namespace);
                foreach (var item in refs)
                {
                    if (item.ParentItem is PropertyRef)
                    {
                        if (((PropertyRef)item.ParentItem).Target.Equals(item))
                        {
                            var candidate = (PropertyRef)item.ParentItem;

                            // A fresh PropertyRef with the same target, name, namespace and return
                            // type serves as the cache key. Its cached entry is expired so that
                            // the GetItem call below reads the property again.
                            PropertyRef key = new PropertyRef(candidate.Target, candidate.Name, candidate.Namespace, candidate.ReturnType);
                            session.ExpireItemCache(key);

                            Property property = Model.CompareContext.GetItem(GetItemOptions.CreateInclude(key)).Result
                            as Property;

                            // Only a ValueRef value is copied back into the candidate reference; a
                            // plain or null value leaves the candidate unchanged.
                            if (property != null && property.Value != null && property.Value is ValueRef)
                                candidate.Value = property.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the user's choice locally. The queued Session.ResetConflict reads
        /// ComparisonResult when the task runs, not when it is queued. Unlike UseSource and
        /// UseTarget, this path never changes the excluded count.
        /// </summary>
        public virtual void Reset()
        {
            SetUnderlyingComparisonResult(ConflictResolution.None, null);

            if (Model != null)
            {
                IAsyncTaskManagerService manager = Model.GetService<IAsyncTaskManagerService>();
                if (manager != null && manager.IsAvailable)
                {
                    manager.Enqueue(QueuePriority.Low, GetResolveDescription(), () => {
                                                                                      Model.GetService<Session>().
                                                                                            ResetConflict(ComparisonResult);
                                                                                  });
                }
            }
        }

        /// <summary>
        /// Updates the shared excluded count to match the move between resolutions, then applies
        /// the resolution to ComparisonResult and returns it. Only a move into Target or out of
        /// Target changes the count. For example, None to Target adds one, Target to Source takes
        /// one away, and Target to Target or None to Source leaves the count unchanged. A null
        /// current result counts as both "not Target" and "Target": moving to Target adds one, and
        /// moving to Source takes one away.
        /// </summary>
        protected ComparisonResult SetUnderlyingComparisonResult(ConflictResolution resolution, ITypedItem refItem)
        {
            // we need to increment the count for the selected node as
            // the underlying count is only incremented for the node itself
            // and not for each ancestor
            if (IsDeployable)
            {
                // A hidden complex type node is counted only when at least one visible, deployable
                // node subscribes to its Id, so a type reached only through references still takes
                // part in the count.
                if (this is ComplexTypeNode && !Visible)
                {
                    // this complextype node is not used directly but by reference only
                    // in this case only the complextyperef parent node would have a selection count
                    if ((from x in Model.GetNodesSubscribedToNodeId(Id) where x.IsDeployable && x.Visible select x).Any())
                    {
                        //complextyperef count increment
                        if (ComparisonResult == null || (ComparisonResult != null && ComparisonResult.Resolution != ConflictResolution.Target))
                        {
                            if (resolution == ConflictResolution.Target)
                                CountCommandHandler.IncreaseExcludedCount();
                        }
                        //complextyperef count decrement
                        if ((ComparisonResult == null || (ComparisonResult != null && ComparisonResult.Resolution == ConflictResolution.Target))
                                 && resolution == ConflictResolution.Source)
                            CountCommandHandler.DecreaseExcludedCount();
                    }
                }
                else
                {
                    // increment count strictly of underlying comparison result
                    if (ComparisonResult == null || (ComparisonResult != null && ComparisonResult.Resolution != ConflictResolution.Target))
                    {
                        if (resolution == ConflictResolution.Target)
                        {
                            CountCommandHandler.IncreaseExcludedCount();
                        }
                    }
                    // decrement count strictly of underlying comparison result
                    if (ComparisonResult == null || (ComparisonResult != null && ComparisonResult.Resolution == ConflictResolution.Target))
                    {
                        if (resolution == ConflictResolution.Source)
                        {
                            CountCommandHandler.DecreaseExcludedCount();
                        }
                    }
                }
            }

            // Resolution is applied after the counts are adjusted, because the checks above
            // compare against the resolution the result held before this call.
            switch (resolution)
            {
                case ConflictResolution.Source:
                    // With a reference item, the source choice is scoped to that item. Without
                    // one, the result's parameterless UseSource is used.
                    if (refItem != null)
                        ComparisonResult.UseSource(refItem);
                    else
                        ComparisonResult.UseSource();
                    break;

                case ConflictResolution.Target:
                    ComparisonResult.UseTarget(refItem);
                    break;

                case ConflictResolution.None:
                    ComparisonResult.Reset();
                    break;
            }

            return ComparisonResult;
        }

        protected override ViewModelNode OnClone()
        {
            // The base clone is cast back to this type, so every subclass clone must derive from
            // ModelViewNodeBase.
            ModelViewNodeBase node = (ModelViewNodeBase)base.OnClone();

            node._modelItem = _modelItem;

            return node;
        }

        /// <summary>
        /// Removes the subtree, deepest nodes first. Each child is removed with direct set to
        /// false. Nodes[0] is taken again on each pass because every removal takes that child out
        /// of Nodes. The loop also stops if this node gets disposed along the way. A node with no
        /// parent is left as it is.
        /// </summary>
        public virtual void Remove(bool direct)
        {
            if (Parent != null)
            {
                while (!Disposed && Nodes.Count > 0)
                {
                    ((ModelViewNodeBase)Nodes[0]).Remove(false);
                }

                // Parent is read again here, after the children have been removed and before this
                // node is detached.
                if (Parent != null)
                    Parent.Nodes.Remove(this);
            }
        }

        #endregion Properties

        #region Properties

        /// <summary>
        /// Hides the base Model with a cast to ModelView; a model of any other type would throw
        /// InvalidCastException here.
        /// </summary>
        public new ModelView Model
        {
            get { return (ModelView)base.Model; }
        }

        public virtual int SortingPriority
        {
            // Default sort weight; subclasses can override it to place themselves differently.
            get { return 100; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// In exclude-all mode, nodes show a checkbox so that items can be picked one by one.
        /// Otherwise the checkbox is hidden and the node is forced to Checked, so everything is
        /// included. The session service must be present, since it is dereferenced without a check.
        /// </summary>
        protected internal override void ResolveProperties()
        {
            IClientSession session = Model.GetService<IClientSession>();
            base.ResolveProperties();
            if (session.ExcludeAll)
            {
                HasCheckbox = true;
                return;
            }
            HasCheckbox = false;
            Checked = CheckState.Checked;
        }
        #region Overrides

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
        }

        #endregion Overrides

        #region Static Methods

        /// <summary>
        /// Builds the status column for a comparison result in stages: a base image from the result
        /// type and resolution, a text from the node kind and message, and a description of the
        /// action. Reference-error counts then override these, and finally a warning can replace
        /// the image depending on the deployment intent. An unchecked node or a null result clears
        /// the status, and a Create status shows only "Deploy".
        /// </summary>
        protected static void SetNodeComparisonStatus(ModelViewNodeBase node, ComparisonResult result)
        {
            //If result is null or result is to exclude item.
            if (result == null || node.Checked == CheckState.Unchecked)
            {
                node.Status = String.Empty;
                node.StatusDescription = String.Empty;
                node.StatusImage = null;
            }
            else if (result.Status == ComparisonResultStatus.Create)
            {
                node.Status = String.Empty;
                node.StatusDescription = "Deploy";
                node.StatusImage = null;
            }
            else
            {
                Image image = null;
                string text = null;
                string description = null;

                string type = node.ActionType;
                bool referenceExists = false;

                // When the source is a reference type with a base type, the messages name the base
                // type's kind instead of the node's own ActionType, and referenceExists switches
                // the missing-object text to the missing-reference text.
                if ((result.Source != null) && (result.Source is ComplexType)
                    && (((ComplexType)result.Source).Flags.Contains(ComplexTypeFlags.IsReferenceType)) &&
                    ((ComplexType)result.Source).BaseType != null)
                {
                    referenceExists = true;
                    type = UIModelConstants.GetItemType(((ComplexType)result.Source).BaseType);
                }
                else if ((result.Source != null) && (result.Source is TypeRef)
                    && (((TypeRef)result.Source).Flags.Contains(ComplexTypeFlags.IsReferenceType)) &&
                    ((TypeRef)result.Source).BaseType != null)
                {
                    referenceExists = true;
                    type = UIModelConstants.GetItemType(((TypeRef)result.Source).BaseType);
                }

                // Image order: an unresolved error shows the error icon. Keeping the source on a
                // node without versioning, other than a category, shows a warning. An unresolved,
                // non-generated Reference or MissingTarget warning also shows a warning. Every
                // other case is shown as ready.
                if (result.Type == ValidationResultType.Error
                    && result.Resolution == ConflictResolution.None)
                    image = UIModelConstants.ConflictErrorImage;
                else if ((result.Type == ValidationResultType.Warning
                        || result.Type == ValidationResultType.Error)
                        && result.Resolution == ConflictResolution.Source
                        && node.SupportVersioning == false && !(node is CategoryNode))
                    image = UIModelConstants.ConflictWarningImage;
                else if (result.Type == ValidationResultType.Warning
                        && result.Resolution != ConflictResolution.Target
                        && (result.Status == ComparisonResultStatus.Reference
                            || result.Status == ComparisonResultStatus.MissingTarget)
                        && !result.AutoGeneratedMessage)
                    image = UIModelConstants.ConflictWarningImage;
                else
                    image = UIModelConstants.ConflictReadyImage;

                if (node is CategoryNode && result.Status != ComparisonResultStatus.Reference)
                    text = String.Format(Resources.ActionStatusUsing, node.Type);
                else if (result.AutoGeneratedMessage)
                {
                    if (result.Source is ComplexType && result.Status == ComparisonResultStatus.MissingTarget
                        && result.ConflictType == ConflictType.RequiredTarget
                        && ((ComplexType)result.Source).Flags.Contains(ComplexTypeFlags.IsReferenceType))
                    {
                        text = String.Format(Resources.MissingReferenceStatus, type);
                    }
                    else
                        text = String.Format(result.Message, type);
                }
                else
                    text = result.Message;

                // A result with no message still shows the ready text, so the status column is
                // never blank at this point.
                if (String.IsNullOrEmpty(text))
                    text = Resources.StatusReady;

                // Description order: a source that is a reference type names the existing
                // reference. Choosing an existing target, or the source on a category, reads as
                // "use existing". Choosing the source when a target exists, or an unresolved
                // non-generated Reference or MissingTarget warning, reads as an overwrite.
                // Everything else reads as "create new".
                if ((result.Source is ComplexType) && (((ComplexType)result.Source).Flags.Contains(ComplexTypeFlags.IsReferenceType)))
                    description = String.Format(Resources.ActionReferenceExsiting, type);
                else if ((result.Target != null && result.Resolution == ConflictResolution.Target)
                         || (node is CategoryNode && result.Resolution == ConflictResolution.Source))
                    description = String.Format(Resources.ActionUseExisting, type);
                else if (result.Resolution == ConflictResolution.Source && result.Target != null)
                    description = String.Format(UIModelConstants.GetOverwriteNewVersionActionStringByType(node.UnderlyingItem), node.Type);
                else if (result.Type == ValidationResultType.Warning
                         && result.Resolution == ConflictResolution.None
                         && (result.Status == ComparisonResultStatus.Reference
                             || result.Status == ComparisonResultStatus.MissingTarget)
                         && !result.AutoGeneratedMessage)
                    description = String.Format(UIModelConstants.GetOverwriteNewVersionActionStringByType(node.UnderlyingItem), node.Type);
                else
                    description = String.Format(Resources.ActionCreateNew, node.Type);

                bool directReferenceError = false;
                bool indirectReferenceError = false;
                // Error counts matter only when the existing target is not in use. A MemberRefNode
                // also takes on the counts of its linked node, so a reference shows the errors of
                // what it points to.
                if (result.Resolution != ConflictResolution.Target)
                {
                    directReferenceError = (node is MemberRefNode && ((MemberRefNode)node).LinkedNode != null
                        && ((MemberRefNode)node).LinkedNode.DirectErrorCount > 0) || node.DirectErrorCount > 0;
                    indirectReferenceError = (node is MemberRefNode && ((MemberRefNode)node).LinkedNode != null
                        && ((MemberRefNode)node).LinkedNode.IndirectErrorCount > 0) || node.IndirectErrorCount > 0;

                    // A direct error outranks an indirect one: a node with both gets the error
                    // icon, not the cannot-be-resolved icon.
                    if (directReferenceError)
                    {
                        image = UIModelConstants.ConflictErrorImage;
                        text = referenceExists ? String.Format(Resources.MissingReferenceStatus, type) : Resources.MissingObjectStatus;
                    }
                    else if (indirectReferenceError)
                    {
                        image = UIModelConstants.CannotBeResolvedImage;
                        text = referenceExists ? String.Format(Resources.MissingReferenceStatus, type) : Resources.MissingObjectStatus;
                    }

                    // An unresolved warning on an image node is raised to an error with an
                    // image-conflict description.
                    if (node is ImageNode && result.Type == ValidationResultType.Warning
                        && result.Resolution == ConflictResolution.None)
                    {
                        image = UIModelConstants.ConflictErrorImage;
                        description = String.Format(Resources.MessageConflict, "Image");
                    }
                }

                // The deployment-intent warning is considered only when no reference error was
                // found. It applies to a complex type node, or to a complex type reference through
                // its linked node.
                if (!directReferenceError && !indirectReferenceError)
                {
                    IClientSession clientSession = node.Model.GetRequiredService<IClientSession>();
                    ComplexType ct = null;
                    if (node is ComplexTypeNodeRef && ((ComplexTypeNodeRef)node).LinkedNode != null)
                        ct = ((ComplexTypeNodeRef)node).LinkedNode.UnderlyingItem as ComplexType;
                    if (node is ComplexTypeNode)
                        ct = node.UnderlyingItem as ComplexType;

                    if (clientSession != null
                        && ct != null
                        && IsDeployableNonAbstractArtifact(ct))
                    {
                        if (result.Status == ComparisonResultStatus.Reference || result.Status == ComparisonResultStatus.None)
                        {
                            // The option defaults to Update when the session has no value for it,
                            // and neither warning case applies to Update.
                            var deploymentIntent = clientSession.GetOption(
                                "DeploymentIntent",
                                DeploymentIntent.Update);

                            // The && parts bind tighter than ||. The icon becomes a warning in two
                            // cases. With intent Create, the user chose the target, or a target
                            // exists and the resolution is None or Source. With intent
                            // SynchronizeWithExisting, no target exists and the resolution is None
                            // or Source. For example, Create with resolution None and a non-null
                            // target gives a warning. An error icon already chosen is never
                            // lowered.
                            if (image != UIModelConstants.ConflictErrorImage
                                && (deploymentIntent == DeploymentIntent.Create
                                    && (((result.Resolution == ConflictResolution.None
                                    || result.Resolution == ConflictResolution.Source)
                                    && result.Target != null)
                                    || result.Resolution == ConflictResolution.Target)
                                    || deploymentIntent == DeploymentIntent.SynchronizeWithExisting
                                    && (result.Resolution == ConflictResolution.Source
                                        || result.Resolution == ConflictResolution.None)
                                    && result.Target == null)
                                )
                            {
                                image = UIModelConstants.ConflictWarningImage;
                            }
                        }
                    }
                }

                node.StatusImage = image;
                node.Status = text;
                node.StatusDescription = description;
            }
        }

        /// <summary>
        /// True only for complex types flagged as deployable artifacts, not flagged as reference
        /// types, and inheriting from one of the listed base types, each given as a name and
        /// namespace pair.
        /// </summary>
        private static bool IsDeployableNonAbstractArtifact(ComplexType ct)
        {
            return ct.Flags.Contains(ComplexTypeFlags.DeployableArtifact)
                && !ct.Flags.Contains(ComplexTypeFlags.IsReferenceType)
                && (ct.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects")
                    || ct.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects")
                    || ct.IsInheritedFrom("SmartObjectData", "urn:SourceCode/SmartObjects")
                    || ct.IsInheritedFrom("Form", "urn:SourceCode/SmartForms")
                    || ct.IsInheritedFrom("View", "urn:SourceCode/SmartForms")
                    || ct.IsInheritedFrom("Style Profile", "urn:SourceCode/SmartForms")
                    || ct.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow")
                    || ct.IsInheritedFrom("Process", "urn:SourceCode/Workflow"));
        }

        /// <summary>
        /// Three cases. An empty result set clears the status. A non-empty set shows a clickable
        /// status with an error or warning icon. A null set clears the status and also hides the
        /// checkbox. In the first two cases, the checkbox follows the parent, and a node without a
        /// parent shows one.
        /// </summary>
        protected static void SetNodeValidationStatus(ModelViewNodeBase node, IValidationResults results)
        {
            node.StatusIsHyperlink = false;

            if (results != null && results.Count == 0)
            {
                node.Status = String.Empty;
                node.StatusImage = null;
                node.StatusDescription = String.Empty;
                node.StatusDetails = String.Empty;
                node.HasCheckbox = node.Parent != null ? node.Parent.HasCheckbox : true;
            }
            else if (results != null && results.Count > 0)
            {
                node.StatusIsHyperlink = true;

                if (results.HasErrors)
                    node.StatusImage = UIModelConstants.ConflictErrorImage;
                else if (results.HasWarnings)
                    node.StatusImage = UIModelConstants.ConflictWarningImage;
                else
                    node.StatusImage = null;

                // With several results, a summary status is shown: errors take precedence over
                // warnings. If the count is above one but there are neither errors nor warnings,
                // the status becomes empty. A single result shows its own message.
                if (results.Count > 1)
                {
                    System.Text.StringBuilder errors = new System.Text.StringBuilder();
                    if (results.ErrorCount > 0)
                        errors.Append(Resources.ErrorStatus);
                    else if (results.WarningCount > 0)
                        errors.Append(Resources.WarningStatus);
                    node.Status = errors.ToString();
                }
                else
                    node.Status = results.First().Message;
                node.StatusDescription = String.Empty;
                node.StatusDetails = String.Empty;
                node.HasCheckbox = node.Parent != null ? node.Parent.HasCheckbox : true;
            }
            else
            {
                node.Status = String.Empty;
                node.StatusImage = null;
                node.StatusDescription = String.Empty;
                node.StatusDetails = String.Empty;
                node.HasCheckbox = false;
            }
        }

        #endregion Static Methods

        #region Events

        /// <summary>
        /// Runs before members are removed from the model. Every view node bound to a removed
        /// item's Id is removed, in every place it appears, not only under this node.
        /// </summary>
        protected virtual void OnMembers_CollectionChanging(object sender, NotifyCollectionChangedEventArgs e)
        {
            var action = e.Action;
            if (action == NotifyCollectionChangedAction.Remove)
            {
                foreach (INamedItem item in e.OldItems.Cast<INamedItem>())
                {
                    foreach (ModelViewNodeBase node in Model.FindNodesFromUnderlyingItemId(item.Id).Cast<ModelViewNodeBase>())
                    {
                        node.Remove(false);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors model collection changes into Nodes. Add and Replace use only the first new
        /// item. Move and Replace assume that model indexes and node indexes line up. When the
        /// model yields no node for a replaced item, the old node is dropped. A Remove notification
        /// makes no change to Nodes here.
        /// </summary>
        protected virtual void OnModelItemCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyCollectionChangedAction action = e.Action;

            switch (action)
            {
                case NotifyCollectionChangedAction.Reset:
                    {
                        Nodes.Clear();
                        return;
                    }
                case NotifyCollectionChangedAction.Add:
                    {
                        INamedItem item = (INamedItem)e.NewItems[0];
                        ViewModelNode node = Model.CreateNode(this, item);

                        if (node != null)
                        {
                            Nodes.Add(node);
                        }

                        return;
                    }
                case NotifyCollectionChangedAction.Move:
                    {
                        ViewModelNode node = Nodes[e.OldStartingIndex];
                        Nodes.RemoveAt(e.OldStartingIndex);
                        Nodes.Insert(e.NewStartingIndex, node);

                        return;
                    }
                case NotifyCollectionChangedAction.Replace:
                    {
                        ViewModelNode node = Model.CreateNode(this, (INamedItem)e.NewItems[0]);

                        if (node != null)
                        {
                            Nodes[e.OldStartingIndex] = node;
                        }
                        else
                        {
                            Nodes.RemoveAt(e.OldStartingIndex);
                        }

                        return;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        return;
                    }
            }
        }

        /// <summary>
        /// Acts only while a ChangeScope is open and only when the parent is a PropertyNodeRef
        /// whose target is this node's item. The value is then taken from the compare context: from
        /// the target type's member of the same name when that type is found, and from the property
        /// itself otherwise. It is copied only when it is non-null and different, so an identical
        /// value raises no further change.
        /// </summary>
        protected override void OnModelItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnModelItemPropertyChanged(sender, e);

            if (ChangeScope.Current != null)
            {
                if (Parent is PropertyNodeRef)
                {
                    PropertyRef prop = (PropertyRef)((PropertyNodeRef)Parent).UnderlyingItem;
                    if (prop.Target.Equals(UnderlyingItem))
                    {
                        if (prop.Value != null && Model.CompareContext != null)
                        {
                            var propTargetRef = (TypeRef)prop.Target;
                            var propTargetCt = Model.CompareContext.GetItem(GetItemOptions.CreateInclude(propTargetRef)).Result
                                        as ComplexType;
                            var property = propTargetCt == null ? Model.CompareContext.GetItem(GetItemOptions.CreateInclude(prop)).Result
                                            as Property : propTargetCt.GetMember<Property>(prop.Name, null);
                            
                            if (property != null)
                            {
                                if (property.Value != null &&!( property.Value.Equals(prop.Value)))
                                    prop.Value = property.Value;
                            }
                        }
                    }
                }
            }
        }

        #endregion Events

        /// <summary>
        /// Category nodes, plain or reference, always sort before other nodes. Two category nodes,
        /// or two non-category nodes, use the base comparison.
        /// </summary>
        protected internal override int CompareTo(ViewModelNode node)
        {
            if (this is CategoryNode || this is CategoryNodeRef)
            {
                if (node is CategoryNode || node is CategoryNodeRef)
                    return base.CompareTo(node);
                return -1;
            }

            if (node is CategoryNode || node is CategoryNodeRef)
                return 1;

            return base.CompareTo(node);
        }

        #endregion Methods

        #region CountOfNodesWithErrors
        /// <summary>
        /// Number of missing required targets among this node's descendants whose nearest
        /// deployable ancestor is this node.
        /// </summary>
        public int DirectErrorCount { get { return this._directErrorCount; } }
        /// <summary>
        /// Errors that reach this node from further down, through the chain that each direct or
        /// indirect change starts.
        /// </summary>
        public int IndirectErrorCount { get { return this._indirectErrorCount; } }
        #region Utilities
        /// <summary>
        /// Interlocked keeps the counter consistent when results are updated from queued tasks. The
        /// hook that follows passes the change on to ancestors.
        /// </summary>
        internal void IncrementDirectErrorCount() { Interlocked.Increment(ref this._directErrorCount); OnIncrementDirectErrorCount(); }

        internal void IncrementIndirectErrorCount() { Interlocked.Increment(ref this._indirectErrorCount); OnIncrementIndirectErrorCount(); }

        /// <summary>
        /// The four helpers below each look for the nearest deployable ancestor with FindParentNode
        /// and change one counter on it. When there is no such ancestor, they do nothing.
        /// </summary>
        private void DecrementParentDirectErrorCount()
        {
            ModelViewNodeBase parentMVNode = this.FindParentNode(true, x => x.IsDeployable) as ModelViewNodeBase;
            if (parentMVNode != null)
            {
                parentMVNode.DecrementDirectErrorCount();
            }
        }

        private void IncrementParentDirectErrorCount()
        {
            ModelViewNodeBase parentMVNode = this.FindParentNode(true, x => x.IsDeployable) as ModelViewNodeBase;
            if (parentMVNode != null)
            {
                parentMVNode.IncrementDirectErrorCount();
            }
        }

        private void DecrementParentIndirectErrorCount()
        {
            ModelViewNodeBase parentMVNode = this.FindParentNode(true, x => x.IsDeployable) as ModelViewNodeBase;
            if (parentMVNode != null)
            {
                parentMVNode.DecrementIndirectErrorCount();
            }
        }

        private void IncrementParentIndirectErrorCount()
        {
            ModelViewNodeBase parentMVNode = this.FindParentNode(true, x => x.IsDeployable) as ModelViewNodeBase;
            if (parentMVNode != null)
            {
                parentMVNode.IncrementIndirectErrorCount();
            }
        }

        internal void DecrementDirectErrorCount() { Interlocked.Decrement(ref this._directErrorCount); OnDecrementDirectErrorCount(); }

        internal void DecrementIndirectErrorCount() { Interlocked.Decrement(ref this._indirectErrorCount); OnDecrementIndirectErrorCount(); }
        #endregion

        #region Overrides
        /// <summary>
        /// Direct and indirect changes both become indirect changes on the next deployable
        /// ancestor, so a single missing target travels up the whole chain. For example, under
        /// deployable B inside deployable C, a missing target below B sets B's direct count to 1
        /// and the indirect counts of C and of every deployable ancestor above C to 1.
        /// </summary>
        protected virtual void OnDecrementIndirectErrorCount()
        {
            DecrementParentIndirectErrorCount();
        }

        protected virtual void OnIncrementIndirectErrorCount()
        {
            IncrementParentIndirectErrorCount();
        }

        protected virtual void OnDecrementDirectErrorCount()
        {
            DecrementParentIndirectErrorCount();
        }

        protected virtual void OnIncrementDirectErrorCount()
        {
            IncrementParentIndirectErrorCount();
        }
        #endregion
        #endregion

        #region Helper Classes

        /// <summary>
        /// Marks an ongoing user-driven change through the static Current field, which is shared by
        /// all nodes. CompareExchange lets only the first scope take the slot, so a nested scope
        /// leaves the outer one in place. Dispose clears the slot only when its own scope holds it.
        /// </summary>
        internal class ChangeScope : IDisposable
        {
            public static ModelViewNodeBase.ChangeScope Current;
            protected ModelViewNodeBase _node;

            public ChangeScope(ModelViewNodeBase node)
            {
                _node = node;

                Interlocked.CompareExchange(ref Current, this, null);
            }

            public virtual void Dispose()
            {
                Interlocked.CompareExchange(ref Current, null, this);
            }
        }

        #endregion Helper Classes
    }
}
