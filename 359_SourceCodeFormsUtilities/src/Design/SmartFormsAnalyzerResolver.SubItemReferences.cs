/*
 * Builds and reuses Reference nodes for subforms, view instances and global rules in the
 * analyzer's ReferenceContext. Missing nodes are created under a given parent, under the root
 * reference, or in the top-level _references list, and are indexed so that later lookups find
 * them. EnsureGlobalRuleReference calls EnsureSubItems before any lookup, so the first global rule
 * request starts a single pass over the root's subform actions. That pass calls
 * EnsureGlobalRuleReference itself, and it only stops there because _subItemsEnsured is set first.
 * EnsureMappingReferences chooses a context reference by reference type, then registers the mapped
 * target and wires its binding accessors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.IdentityModel.Claims;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Extensions;

namespace SourceCode.Forms.Utilities.Design
{
    using Property = SourceCode.Forms.Authoring.Property;
    using PropertyCollection = SourceCode.Forms.Authoring.PropertyCollection;

    public partial class SmartFormsAnalyzerResolver : IAnalyzer, IDisposable, IResolver
    {
        #region Methods

        /// <summary>
        /// Runs at most once per resolver. It walks the subform actions of the root's state
        /// container, resolves the form or view each action opens, and links a shared rule's target
        /// to its source action. Only item.Root is read, and only when the flag is still unset.
        /// </summary>
        private void EnsureSubItems(Item item)
        {
            if (Mode == VisitorMode.None)
                throw new NotSupportedException(Mode.ToString());

            if (!_subItemsEnsured)
            {
                // The flag is set before the walk because EnsureGlobalRuleReference, called inside
                // the loop, calls back into this method. Those nested calls must return at once
                // instead of recursing. A failure partway through is not retried on a later call.
                _subItemsEnsured = true;

                // Nothing is built unless the root target is a state container with at least one
                // state.
                if (item.Root != null && item.Root.Target is Authoring.Eventing.IStateContainer owner)
                {
                    if (owner.States.Count > 0)
                    {
                        // Returns the reference for the form or view an action targets, creating
                        // it when it is missing. A SubForm action points at a Form through its
                        // form id property. Any other action type points at a View through its
                        // view id property.
                        Func<Action, Reference> ensureContextReference =
                            (action) =>
                            {
                                //ensure context
                                ReferenceType targetContextType;
                                Authoring.Property targetContextProperty;
                                if (action.ActionType == Authoring.Eventing.ActionType.SubForm)
                                {
                                    targetContextType = ReferenceType.Form;
                                    targetContextProperty = action.Properties.Get(FORM_ID_PROPERTY_NAME);
                                }
                                else
                                {
                                    targetContextType = ReferenceType.View;
                                    targetContextProperty = action.Properties.Get(VIEW_ID_PROPERTY_NAME);
                                }

                                // The parse result is discarded, so the lookup uses whatever Guid
                                // the out variable holds after the parse.
                                _ = GuidHelper.TryParse(targetContextProperty.Value, out Guid targetContextGuid);
                                Reference targetContextRefrence = this.Analyzer.ReferenceContext.Get(targetContextType, targetContextGuid);
                                if (targetContextRefrence == null)
                                {
                                    string targetContextName = targetContextProperty.NameValue;
                                    string targetContextDisplayName = targetContextProperty.DisplayValue;

                                    targetContextRefrence = new Reference();
                                    targetContextRefrence.ReferenceType = targetContextType;
                                    targetContextRefrence.Guid = targetContextGuid;
                                    targetContextRefrence.Name = targetContextName;
                                    targetContextRefrence.DisplayName = targetContextDisplayName;

                                    // The new context is indexed before it is added to
                                    // _references. Later actions targeting the same form or view
                                    // then get this node back from the lookup above instead of
                                    // creating a duplicate.
                                    this.Analyzer.ReferenceContext.Set(targetContextRefrence);
                                    _references.Add(targetContextRefrence);
                                }

                                return targetContextRefrence;
                            };

                        // Marks a subform or global-rule node as resolved and copies the name and
                        // display name of its target form or view onto it. A null node is ignored,
                        // which covers the null-propagated targets passed in below.
                        Action<Reference, Action> updateReference =
                            (subItemRef, action) =>
                            {
                                if (subItemRef != null)
                                {
                                    //ensure context
                                    Reference targetContextRefrence = ensureContextReference(action);

                                    if (targetContextRefrence != null)
                                    {
                                        // SubType here receives the context's reference type (Form
                                        // or View), not a control type. The shared-rule branch
                                        // below compares it with ReferenceType.View.
                                        ReferenceType subType = (ReferenceType)targetContextRefrence.ReferenceType;
                                        string subTypeName = targetContextRefrence.Name;
                                        string subTypeDisplayName = targetContextRefrence.DisplayName;

                                        //update reference
                                        subItemRef.ReferenceStatus = ReferenceStatus.Resolved;
                                        subItemRef.Name = subTypeName;
                                        subItemRef.DisplayName = subTypeDisplayName;
                                        subItemRef.SubType = subType;

                                        // Only the first context assigned is kept. Later updates
                                        // change the name and sub type but leave ContextDefinition
                                        // alone.
                                        if (subItemRef.ContextDefinition == null)
                                        {
                                            subItemRef.ContextDefinition = targetContextRefrence;
                                        }
                                    }
                                }
                            };

                        List<Action> subFormEvents = GetSubFormActions(owner);

                        // Tracks processed actions. A shared rule's source action is added as
                        // well, so the loop skips it if it comes up later. A source that was
                        // already processed can still be updated again through the shared branch.
                        HashSet<Action> evaluatedActions = new HashSet<Action>();
                        foreach (Action action in subFormEvents)
                        {
                            if (evaluatedActions.Contains(action))
                                continue;

                            Guid instanceGuid = action.InstanceGuid;
                            Guid subFormGuid = action.SubFormGuid;

                            //ensure target contexts
                            Reference targetContextRefrence = ensureContextReference(action);

                            // The subform guid of the event that owns this action. A non-empty
                            // value on a reference action means the rule is shared from another
                            // subform's event.
                            Guid sourceSubFormGuid = SourceCode.Forms.Authoring.Eventing.SubFormExtensions.GetParentEvent(action).SubFormGuid;
                            if (action.IsReference && sourceSubFormGuid != Guid.Empty)
                            {
                                //shared global rule

                                //get source
                                Action sourceAction = subFormEvents.Where(a => a != action && a.SubFormGuid == sourceSubFormGuid).FirstOrDefault();
                                // If no other action carries the source subform guid, the shared
                                // action gets no references and is only marked as evaluated.
                                if (sourceAction != null)
                                {
                                    // The guids are copied out so the placement test below can
                                    // compare source and target directly.
                                    Guid srcInstanceGuid = sourceAction.InstanceGuid;
                                    Guid srcSubFormGuid = sourceAction.SubFormGuid;
                                    Guid targetInstanceGuid = action.InstanceGuid;
                                    Guid targetSubFormGuid = action.SubFormGuid;

                                    //ensure global rule
                                    GlobalRuleRefInfo srcGlobalRuleRef = EnsureGlobalRuleReference(new GlobalRule(srcInstanceGuid, srcSubFormGuid, Guid.Empty));
                                    // The source side is resolved first, because its resolved
                                    // SubType decides where the target node is placed.
                                    updateReference(srcGlobalRuleRef?.Target, sourceAction);
                                    // The target gets its own top-level rule node when both sides
                                    // share a non-empty instance, or when the source resolved to a
                                    // View and the target has an instance. For example, source
                                    // (instance A, subform S1) and target (instance A, subform S2)
                                    // take this branch. With source instance A and target instance
                                    // B, and a Form source, the nested branch is taken instead.
                                    if ((srcInstanceGuid != Guid.Empty && srcInstanceGuid == targetInstanceGuid) ||
                                        (srcGlobalRuleRef?.Target.SubType as ReferenceType == ReferenceType.View && targetInstanceGuid != Guid.Empty))
                                    {
                                        GlobalRuleRefInfo globalRuleRef = EnsureGlobalRuleReference(new GlobalRule(targetInstanceGuid, targetSubFormGuid, Guid.Empty));
                                        updateReference(globalRuleRef?.Target, action);
                                    }
                                    else
                                    {
                                        //ensure global rule instance
                                        GlobalRuleRefInfo globalRuleRef1 = EnsureGlobalRuleReference(null, null, srcGlobalRuleRef?.Target, new GlobalRule(srcInstanceGuid, srcSubFormGuid, targetInstanceGuid));
                                        // Indexes the new instance node under the source target,
                                        // with the target instance and source subform guids as
                                        // extra keys, so lookups made in that context find it.
                                        this.Analyzer.ReferenceContext.Set(srcGlobalRuleRef?.Target, globalRuleRef1.Target, targetInstanceGuid, srcSubFormGuid);

                                        // The target rule is then built beneath that instance
                                        // node, so the target sits inside the source's hierarchy.
                                        GlobalRuleRefInfo globalRuleRef2 = EnsureGlobalRuleReference(null, null, globalRuleRef1.Target, new GlobalRule(targetInstanceGuid, targetSubFormGuid, Guid.Empty));
                                        updateReference(globalRuleRef2?.Target, action);
                                    }

                                    // Marks the source so it is not also treated as an ordinary
                                    // subform action.
                                    evaluatedActions.Add(sourceAction);
                                }
                            }
                            else
                            {
                                // Ordinary subform action: ensures the (instance, subform) node
                                // and resolves it against the action's target context.
                                Reference subFormReference = EnsureGlobalRuleReference(new GlobalRule(instanceGuid, subFormGuid, Guid.Empty))?.Target;
                                if (subFormReference != null)
                                {
                                    updateReference(subFormReference, action);

                                    // When the action opens the same form or view that is being
                                    // analyzed as the root, each ViewInstance child of the root is
                                    // also indexed under the subform node with the action's
                                    // subform guid.
                                    if (_rootReference.Guid == targetContextRefrence.Guid)
                                    {
                                        foreach (Reference child in _rootReference.Children)
                                        {
                                            if (child.ReferenceType == ReferenceType.ViewInstance)
                                            {
                                                this.Analyzer.ReferenceContext.Set(subFormReference, child, action.SubFormGuid);
                                            }
                                        }
                                    }
                                }

                                // A subform instance guid adds a third level, so the full instance
                                // → subform → instance chain exists.
                                if (action.SubFormInstanceGuid != Guid.Empty)
                                {
                                    EnsureGlobalRuleReference(new GlobalRule(instanceGuid, subFormGuid, action.SubFormInstanceGuid));
                                }
                            }

                            evaluatedActions.Add(action);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the SubForm node for subFormGuid, creating it under parentReference, or at top
        /// level when the parent is null. An existing node is returned unchanged: the name, display
        /// name, sub type and parent passed in are not applied to it.
        /// </summary>
        private Reference EnsureSubformReference(Reference parentReference, Guid subFormGuid, Guid instanceGuid, ReferenceType subType, string name, string displayName)
        {
            if (Mode == VisitorMode.None)
                throw new NotSupportedException(Mode.ToString());

            // The instance-specific entry is tried first, then the entry keyed only by the subform
            // guid.
            Reference reference = this.Analyzer.ReferenceContext.Get(ReferenceType.SubForm, subFormGuid, instanceGuid);
            if (reference == null)
            {
                reference = this.Analyzer.ReferenceContext.Get(ReferenceType.SubForm, subFormGuid);
            }

            if (reference == null)
            {
                reference = new Reference { ReferenceType = ReferenceType.SubForm, Guid = subFormGuid, DisplayName = displayName, Name = name, SubType = subType };

                // The new node is indexed with the instance guid. When that guid is non-empty it
                // is indexed again without it, so both lookups above match later calls.
                this.Analyzer.ReferenceContext.Set(parentReference, reference, instanceGuid);

                if (instanceGuid != Guid.Empty)
                {
                    this.Analyzer.ReferenceContext.Set(parentReference, reference);
                }

                if (parentReference != null)
                {
                    parentReference.Children.Add(reference);
                }
                else
                {
                    _references.Add(reference);
                }
            }

            return reference;
        }

        /// <summary>
        /// Overload for callers that need no ReferenceItem; it passes no role and no item.
        /// </summary>
        private Reference EnsureViewInstanceReference(Reference parentReference, Guid subFormGuid, Guid instanceGuid)
        {
            return EnsureViewInstanceReference(null, null, parentReference, subFormGuid, instanceGuid, out ReferenceItem _);
        }
        /// <summary>
        /// Same find-or-create pattern as EnsureSubformReference, keyed by the view instance guid
        /// with subFormGuid as the context key. When both referenceAs and item are given, a
        /// ReferenceItem is appended on every call, including calls that reuse an existing node.
        /// </summary>
        private Reference EnsureViewInstanceReference(ReferenceAsBase referenceAs, Item item, Reference parentReference, Guid subFormGuid, Guid instanceGuid, out ReferenceItem viewInstanceRefItem)
        {
            if (Mode == VisitorMode.None)
                throw new NotSupportedException(Mode.ToString());

            viewInstanceRefItem = null;
            Reference reference = this.Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, instanceGuid, subFormGuid);
            if (reference == null)
            {
                reference = this.Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, instanceGuid);
            }

            if (reference == null)
            {
                reference = new Reference { ReferenceType = ReferenceType.ViewInstance, Guid = instanceGuid };

                this.Analyzer.ReferenceContext.Set(parentReference, reference, subFormGuid);

                if (subFormGuid != Guid.Empty)
                {
                    this.Analyzer.ReferenceContext.Set(parentReference, reference);
                }

                if (parentReference != null)
                {
                    parentReference.Children.Add(reference);
                }
                else
                {
                    _references.Add(reference);
                }
            }

            if (referenceAs != null && item != null)
            {
                // The item's role is derived from referenceAs and the node's ReferenceType through
                // ReferenceAsBase's + operator.
                ReferenceAsBase viewInstanceRefAs = new SFReferenceAs(referenceAs + reference.ReferenceType);
                viewInstanceRefItem = new ReferenceItem(viewInstanceRefAs, item, null, null, null, null, null, null);
                reference.Items.Add(viewInstanceRefItem);
            }

            return reference;
        }

        /// <summary>
        /// Overload with no role, item or parent. It passes a null item to EnsureSubItems.
        /// </summary>
        private GlobalRuleRefInfo EnsureGlobalRuleReference(GlobalRule globalRule)
        {
            return EnsureGlobalRuleReference(null, null, null, globalRule);
        }
        private GlobalRuleRefInfo EnsureGlobalRuleReference(ReferenceAsBase referenceAs, Item item, GlobalRule globalRule)
        {
            return EnsureGlobalRuleReference(referenceAs, item, null, globalRule);
        }
        /// <summary>
        /// Finds or builds the node a global rule points to and optionally records a ReferenceItem
        /// on it. A global rule has three guids: instance, subform and subform instance. The most
        /// specific non-empty guid decides the node type and which slot of the returned info holds
        /// the item.
        /// </summary>
        private GlobalRuleRefInfo EnsureGlobalRuleReference(ReferenceAsBase referenceAs, Item item, Reference parentReference, GlobalRule globalRule)
        {
            if (Mode == VisitorMode.None)
                throw new NotSupportedException(Mode.ToString());

            // An empty rule returns null rather than an empty info, which is why callers use ?. on
            // the result. In that case the subform pass is not triggered.
            if (globalRule.IsEmpty())
                return null;

            // The subform pass runs before any lookup, so nodes created from subform actions are
            // found here instead of being duplicated.
            this.EnsureSubItems(item);

            Reference targetReference = null;

            if (globalRule.SubFormInstanceGuid != Guid.Empty)
            {
                // A subform instance is a ViewInstance keyed by its own guid in the context of the
                // subform and instance guids. The fallback looks it up with empty context guids.
                targetReference = this.Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, globalRule.SubFormInstanceGuid, globalRule.SubFormGuid, globalRule.InstanceGuid);
                if (targetReference == null)
                {
                    targetReference = this.Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, globalRule.SubFormInstanceGuid, Guid.Empty, Guid.Empty);
                }
            }
            else if (globalRule.SubFormGuid != Guid.Empty)
            {
                targetReference = this.Analyzer.ReferenceContext.Get(ReferenceType.SubForm, globalRule.SubFormGuid, globalRule.InstanceGuid);
                // The fallback to a subform entry without an instance happens only when an
                // instance guid exists and the caller supplied a parent or a role.
                if (targetReference == null && globalRule.InstanceGuid != Guid.Empty && (parentReference != null || referenceAs != null))
                {
                    targetReference = this.Analyzer.ReferenceContext.Get(ReferenceType.SubForm, globalRule.SubFormGuid);
                }
            }
            else if (globalRule.InstanceGuid != Guid.Empty)
            {
                targetReference = this.Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, globalRule.InstanceGuid);
            }

            // Builds the chain outermost first, reusing any level that already exists. For
            // example, a rule (I, S, J) yields ViewInstance I, then SubForm S under I, then
            // ViewInstance J under S. These are looked up with context keys [], [I] and [I, S]
            // respectively.
            if (targetReference == null)
            {
                //ensure hierarchy
                List<Tuple<ReferenceType, Guid>> targetHierarchy = new List<Tuple<ReferenceType, Guid>>();
                if (globalRule.InstanceGuid != Guid.Empty)
                    targetHierarchy.Add(new Tuple<ReferenceType, Guid>(ReferenceType.ViewInstance, globalRule.InstanceGuid));
                if (globalRule.SubFormGuid != Guid.Empty)
                    targetHierarchy.Add(new Tuple<ReferenceType, Guid>(ReferenceType.SubForm, globalRule.SubFormGuid));
                if (globalRule.SubFormInstanceGuid != Guid.Empty)
                    targetHierarchy.Add(new Tuple<ReferenceType, Guid>(ReferenceType.ViewInstance, globalRule.SubFormInstanceGuid));

                // The chain starts at the caller's parent, or else at the root. If both are null,
                // the first new level goes into _references.
                Reference curRef = parentReference ?? _rootReference;
                List<Guid> hierarchyGuids = new List<Guid>();
                foreach (Tuple<ReferenceType, Guid> targetRef in targetHierarchy)
                {
                    Guid[] referenceContext = hierarchyGuids.ToArray();
                    targetReference = this.Analyzer.ReferenceContext.Get(targetRef.Item1, targetRef.Item2, referenceContext);
                    if (targetReference == null)
                    {
                        targetReference = new Reference();
                        targetReference.Guid = targetRef.Item2;
                        targetReference.Name = null;
                        targetReference.DisplayName = null;
                        targetReference.ReferenceType = targetRef.Item1;
                        targetReference.SubType = null;
                        if (curRef == null)
                        {
                            _references.Add(targetReference);
                        }
                        else
                        {
                            curRef.Children.Add(targetReference);
                        }

                        // Each new level is indexed with its ancestor guids. Below the first level
                        // it is indexed again without them, so the context-free lookups above also
                        // match.
                        this.Analyzer.ReferenceContext.Set(curRef, targetReference, referenceContext);
                        if (referenceContext.Length > 0)
                        {
                            this.Analyzer.ReferenceContext.Set(curRef, targetReference);
                        }
                    }

                    // An existing level becomes the parent for the next one, so new levels attach
                    // under nodes found in the context rather than under the start.
                    curRef = targetReference;
                    hierarchyGuids.Add(targetReference.Guid);
                }
            }

            GlobalRuleRefInfo result = new GlobalRuleRefInfo();
            result.Target = targetReference;

            // The item is attached to the last node of the chain. Its role combines referenceAs
            // with that node's type.
            if (targetReference != null && referenceAs != null && item != null)
            {
                ReferenceAsBase refRefAs = new SFReferenceAs(referenceAs + targetReference.ReferenceType);
                ReferenceItem globalRuleRefItem = new ReferenceItem(refRefAs, item, null, null, null, null, null, null);

                // The slot follows the same precedence as the lookup: subform instance, then
                // subform, then instance.
                if (globalRule.SubFormInstanceGuid != Guid.Empty)
                {
                    result.SubFormInstanceRefItem = globalRuleRefItem;
                }
                else if (globalRule.SubFormGuid != Guid.Empty)
                {
                    result.SubFormRefItem = globalRuleRefItem;
                }
                else if (globalRule.InstanceGuid != Guid.Empty)
                {
                    result.InstanceRefItem = globalRuleRefItem;
                }

                targetReference.Items.Add(globalRuleRefItem);
            }

            return result;
        }

        /// <summary>
        /// Resolves the context a mapped reference belongs to, then registers the target reference
        /// with its binding accessors and callbacks. Control type properties and fields are first
        /// routed through the control named by referencePath. useSfiid selects the EnsureReference
        /// overload that takes the whole global rule instead of its subform and instance guids.
        /// </summary>
        private void EnsureMappingReferences
        (bool useSfiid,
        ReferenceAsBase referenceAs,
        Reference mappingReference,
        Item item,
        ReferenceType referenceType,
        string referencePath,
        string referencePathName,
        string referencePathDisplayName,
        string referenceID,
        string referenceName,
        string referenceDisplayName,
        GlobalRule globalRule,
        Reference objectReference,
        Reference methodReference,
        Reference formReference,
        Reference viewReference,
        Reference controlReference,
        Reference processReference,
        Accessor<Guid> guidReference,
        Accessor<string> nameReference,
        Accessor<string> displayNameReference,
        Action<Reference> rebind,
        System.Action unbind,
        Action<Reference, ReferenceItem> onReferencePathEnsured
        )
        {
            // In GetReferences mode a mapping reference is required; other modes accept null.
            if (Mode == VisitorMode.GetReferences && mappingReference == null)
            {
                throw new ArgumentNullException(nameof(mappingReference));
            }

            // Chooses the context from the caller's references by category of referenceType. A
            // type in no category leaves it null for the fallbacks below.
            Reference contextReference = null;
            if (referenceType == ReferenceType.Object ||
                referenceType == ReferenceType.ObjectProperty ||
                referenceType == ReferenceType.ObjectMethod)
            {
                contextReference = objectReference;
            }
            else if (referenceType == ReferenceType.ObjectMethodInput ||
                    referenceType == ReferenceType.ObjectMethodReturn ||
                    referenceType == ReferenceType.ObjectMethodParameter ||
                    referenceType == ReferenceType.ControlTypeMethodParameter ||
                    referenceType == ReferenceType.ControlTypeMethodResult)
            {
                contextReference = methodReference;
            }
            else if (referenceType == ReferenceType.Control ||
                    referenceType == ReferenceType.ControlEvent ||
                    referenceType == ReferenceType.ControlField ||
                    referenceType == ReferenceType.ControlMethod ||
                    referenceType == ReferenceType.ControlProperty ||
                    referenceType == ReferenceType.ControlTypeProperty)
            {
                if (controlReference != null)
                {
                    // For Control itself, controlReference is used only when its guid matches
                    // referenceID without regard to case. For example, a control guid whose
                    // ToString() is lowercase still matches an uppercase referenceID. For events,
                    // fields, methods and properties it is used as is.
                    if (referenceType != ReferenceType.Control || controlReference.Guid.ToString().ToUpperInvariant() == referenceID?.ToUpperInvariant())
                    {
                        contextReference = controlReference;
                    }
                }
            }
            else if (referenceType == ReferenceType.View ||
                    referenceType == ReferenceType.ViewEvent ||
                    referenceType == ReferenceType.ViewParameter ||
                    referenceType == ReferenceType.ViewSelection ||
                    referenceType == ReferenceType.ViewMethod)
            {
                // View context is taken only without a global rule. With a rule the context stays
                // null, and the rule's guids locate the target.
                if (globalRule.IsEmpty())
                {
                    Action mappingAction = null;

                    if (item != null)
                    {
                        if (item.Parent != null && item.Parent.Target != null)
                        {
                             mappingAction = item.Parent.Target as Action;
                        }
                    }

                    // Parameter and result mapping targets of Global or GlobalExecutor actions
                    // refer to the caller's view. Any other view reference uses the root, but only
                    // when the root is a View.
                    if ((referenceAs == SFReferenceAs.ParameterMappingTarget ||
                        referenceAs == SFReferenceAs.ResultMappingTarget) &&
                        mappingAction != null &&
                        (mappingAction.ActionType == Authoring.Eventing.ActionType.Global || mappingAction.ActionType == Authoring.Eventing.ActionType.GlobalExecutor))
                    {
                        contextReference = viewReference;
                    }
                    else
                    {
                        Reference rootReference = this._rootReference;
                        if (rootReference != null && rootReference.ReferenceType == ReferenceType.View)
                        {
                            contextReference = rootReference;
                        }
                    }
                }
            }
            else if (referenceType == ReferenceType.Form ||
                    referenceType == ReferenceType.FormEvent ||
                    referenceType == ReferenceType.FormParameter ||
                    referenceType == ReferenceType.FormMethod)
            {
                // Same selection as for views, using formReference, and the root only when it is a
                // Form.
                if (globalRule.IsEmpty())
                {
                    Action mappingAction = null;

                    if (item != null)
                    {
                        if (item.Parent != null && item.Parent.Target != null)
                        {
                            mappingAction = item.Parent.Target as Action;
                        }
                    }

                    if ((referenceAs == SFReferenceAs.ParameterMappingTarget ||
                        referenceAs == SFReferenceAs.ResultMappingTarget) &&
                        mappingAction != null &&
                        (mappingAction.ActionType == Authoring.Eventing.ActionType.Global || mappingAction.ActionType == Authoring.Eventing.ActionType.GlobalExecutor))
                    {
                        contextReference = formReference;
                    }
                    else
                    {
                        Reference rootReference = this._rootReference;
                        if (rootReference != null && rootReference.ReferenceType == ReferenceType.Form)
                        {
                            contextReference = rootReference;
                        }
                    }
                }
            }
            else if (referenceType == ReferenceType.WorkflowProcessActivity ||
                referenceType == ReferenceType.WorkflowProcessProperty ||
                referenceType == ReferenceType.WorkflowProcessDataField ||
                referenceType == ReferenceType.WorkflowProcessXmlField ||
                referenceType == ReferenceType.WorkflowProcessItemReference ||
                referenceType == ReferenceType.WorkflowActivityProperty ||
                referenceType == ReferenceType.WorkflowActivityDataField ||
                referenceType == ReferenceType.WorkflowActivityXmlField ||
                referenceType == ReferenceType.WorkflowEventProperty)
            {
                // Every workflow process, activity and event reference type resolves within
                // processReference.
                contextReference = processReference;
            }

            // An object property with no object context is resolved against the object returned
            // for the view.
            if (referenceType == ReferenceType.ObjectProperty &&
                contextReference == null &&
                viewReference != null)
            {
                contextReference = GetObjectReference(viewReference);
            }

            // The root is the last fallback, and only when there is no global rule.
            if (contextReference == null && globalRule.IsEmpty())
            {
                contextReference = this._rootReference;
            }

            Guid referenceGUID = Analyzer.NotApplicableGuid;
            // A referenceID that parses as a Guid is an identifier, so the supplied name is used.
            // Otherwise the id text itself is the name; for example, "Total" is used directly as
            // the target name.
            string referenceTargetName = GuidHelper.TryParse(referenceID, out referenceGUID) ? referenceName : referenceID;
            string referenceTargetDisplayName = referenceDisplayName;

            // For control type properties and fields, referencePath holds the control's id. The
            // control is ensured first and becomes the context.
            if (referenceType == ReferenceType.ControlTypeProperty ||
                referenceType == ReferenceType.ControlField)
            {
                if (referencePath?.Length > 0)
                {
                    // During error analysis a dynamic parameter mapping target is marked Unknown,
                    // which skips the final registration below.
                    if (this.Analyzer.IsErrorAnalysis && item != null && item.ReferenceType == ReferenceType.ParameterMapping && item.Target is Authoring.Eventing.Mapping mapping && mapping.TargetType == Authoring.Eventing.MappingTargetType.Dynamic)
                    {
                        referenceType = ReferenceType.Unknown;
                    }
                    else
                    {
                        // The property or field is then named under its control, so its own guid
                        // is set to not-applicable.
                        referenceGUID = Analyzer.NotApplicableGuid;
                        if (GuidHelper.TryParse(referencePath, out Guid referencePathGuid))
                        {
                            // The view supplies the control's instance context only when no global
                            // rule locates it.
                            Reference instanceContextReference = globalRule.IsEmpty() ? viewReference : null;

                            ReferenceItem viewControlReferenceItem;
                            if (useSfiid)
                            {
                                viewControlReferenceItem = EnsureReference(out contextReference, referenceAs, instanceContextReference, item, globalRule, ReferenceType.Control, referencePathGuid, referencePathName, referencePathDisplayName);
                            }
                            else
                            {
                                viewControlReferenceItem = EnsureReference(out contextReference, referenceAs, instanceContextReference, item, globalRule.SubFormGuid, globalRule.InstanceGuid, ReferenceType.Control, referencePathGuid, referencePathName, referencePathDisplayName);
                            }

                            // A control type property is rebased onto the ControlType node named
                            // by the control's sub type, looked up with no parent.
                            if (referenceType == ReferenceType.ControlTypeProperty &&
                                contextReference != null &&
                                contextReference.SubType != null &&
                                contextReference.SubType != Analyzer.NotApplicableSubtype)
                            {
                                contextReference = this.Analyzer.ReferenceContext.Get((Reference)null, ReferenceType.ControlType, contextReference.SubType.ToString());
                            }

                            // Lets the caller act on the control context and the item recorded for
                            // the path.
                            onReferencePathEnsured?.Invoke(contextReference, viewControlReferenceItem);
                        }
                    }
                }

                // A supplied control whose sub type is set overrides the context with its
                // ControlType node, including one set from the path above, but only when that node
                // is found.
                if (controlReference != null &&
                    controlReference.SubType != null &&
                    controlReference.SubType != Analyzer.NotApplicableSubtype)
                {
                    Reference c = this.Analyzer.ReferenceContext.Get(controlReference, ReferenceType.ControlType, controlReference.SubType.ToString());
                    if (c != null)
                    {
                        contextReference = c;
                    }
                }
            }

            if (referenceType != ReferenceType.Unknown)
            {
                // Only workflow item references get a fixed reference id; every other type passes
                // null.
                string targetReferenceID = referenceType == ReferenceType.WorkflowProcessItemReference ? SMARTOBJECT_ITEM : null; // reference id (item reference)
                ReferenceItem targetReferenceItem;
                if (useSfiid)
                {
                    targetReferenceItem = EnsureReference(referenceAs, contextReference, item, globalRule, referenceType, referenceGUID, referenceTargetName, referenceTargetDisplayName, targetReferenceID);
                }
                else
                {
                    targetReferenceItem = EnsureReference(referenceAs, contextReference, item, globalRule.SubFormGuid, globalRule.InstanceGuid, referenceType, referenceGUID, referenceTargetName, referenceTargetDisplayName, targetReferenceID);
                }

                // The accessors and callbacks are stored on the item so the caller's guid, name
                // and display name can be rewritten or cleared through rebind and unbind later.
                targetReferenceItem.GuidReference = guidReference;
                targetReferenceItem.NameReference = nameReference;
                targetReferenceItem.DisplayNameReference = displayNameReference;
                targetReferenceItem.Rebind = rebind;
                targetReferenceItem.Unbind = unbind;
            }
        }
        #endregion
    }
}
