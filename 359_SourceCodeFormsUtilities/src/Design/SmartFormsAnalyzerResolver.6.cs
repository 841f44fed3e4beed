/*
 * Finds or creates Reference nodes in the analyzer's reference context for subforms, view
 * instances and mapping targets. New nodes go under a parent reference, or into the top-level list
 * when there is no parent. EnsureSubItems runs on the first global-rule lookup. It walks the
 * subform actions of the root state container and pre-registers their Form or View context
 * references and instance chains. EnsureGlobalRuleReference looks a reference up by the rule's
 * most specific GUID and otherwise builds a ViewInstance, SubForm, ViewInstance chain.
 * EnsureMappingReferences picks a parent by reference type and records the mapping item through
 * EnsureReference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.Forms.Utilities.Design
{
	public partial class SmartFormsAnalyzerResolver : IAnalyzer, IDisposable, IResolver
	{
		/// <summary>
		/// Runs its body at most once per resolver and is invoked by every
		/// EnsureGlobalRuleReference call, including the ones it makes itself.
		/// </summary>
		private void EnsureSubItems(Item item)
		{
			if (this.Mode == VisitorMode.None)
			{
				throw new NotSupportedException(this.Mode.ToString());
			}

			if (_subItemsEnsured)
			{
				return;
			}
			// The flag is set before any work, so the nested EnsureGlobalRuleReference calls below
			// re-enter this method and return at once. A root that is not a state container, or
			// has no states, also leaves the flag set.
			_subItemsEnsured = true;

			IStateContainer stateContainer = item.Root?.Target as IStateContainer;
			if (stateContainer == null)
			{
				return;
			}
			if (stateContainer.States.Count <= 0)
			{
				return;
			}

			// localized delegate
			Func<Action, Reference> ensureContextReference = action =>
			{
				// Maps an action to its context target: SubmitForm uses the form-id property and a
				// Form reference, any other action type uses the view-id property and a View
				// reference. An existing reference is reused by type and GUID; otherwise a new one
				// is registered in the context and added to the top-level list, so all actions
				// aimed at one target share a node.
				ReferenceType type;
				Property property;
				if (action.ActionType == ActionType.SubmitForm)
				{
					type = ReferenceType.Form;
					property = action.Properties.Get(FORM_ID_PROPERTY_NAME);
				}
				else
				{
					type = ReferenceType.View;
					property = action.Properties.Get(VIEW_ID_PROPERTY_NAME);
				}

				GuidHelper.TryParse(property.Value, out Guid guid);
				Reference contextReference = Analyzer.ReferenceContext.Get(type, guid);
				if (contextReference == null)
				{
					string name = property.NameValue;
					string displayName = property.DisplayValue;
					contextReference = new Reference();
					contextReference.ReferenceType = type;
					contextReference.Guid = guid;
					contextReference.Name = name;
					contextReference.DisplayName = displayName;
					Analyzer.ReferenceContext.Set(contextReference);
					_references.Add(contextReference);
				}

				return contextReference;
			};

			// localized delegate
			Action<Reference, Action> initializeSubItemReference = (subItemRef, action) =>
			{
				// Marks a sub-item reference as resolved and copies the name, display name and
				// type (Form or View) of the action's context target. ContextDefinition is filled
				// only when still null, so the first action to initialize a node keeps it.
				if (subItemRef != null)
				{
					Reference contextReference = ensureContextReference(action);
					if (contextReference != null)
					{
						ReferenceType type = (ReferenceType)contextReference.ReferenceType;
						string name = contextReference.Name;
						string displayName = contextReference.DisplayName;

						subItemRef.ReferenceStatus = ReferenceStatus.Resolved;
						subItemRef.Name = name;
						subItemRef.DisplayName = displayName;
						subItemRef.SubType = type;
						if (subItemRef.ContextDefinition == null)
						{
							subItemRef.ContextDefinition = contextReference;
						}
					}
				}
			};

			List<Action> subFormEvents = this.GetSubFormActions(stateContainer);
			// Holds actions already handled, including subform root actions consumed as partners
			// of a referencing action, so each action is processed once.
			HashSet<Action> registeredActions = new HashSet<Action>();

			foreach (Action action in subFormEvents)
			{
				if (registeredActions.Contains(action))
				{
					continue;
				}

				// Ensures the action's Form or View target exists before its chain is built; the
				// result is compared with the resolver root further down.
				Reference rootReference = ensureContextReference(action);

				Guid parentSubFormGuid = action.GetParentEvent().SubFormGuid;
				// A referencing action whose parent event belongs to a subform is resolved
				// relative to another action in the list with that subform GUID, the subform root
				// action.
				if (action.IsReference && parentSubFormGuid != Guid.Empty)
				{
					Action subFormRootAction = subFormEvents
												.Where(a => a != action && a.SubFormGuid == parentSubFormGuid)
												.FirstOrDefault();

					if (subFormRootAction != null)
					{
						Guid subFormInstanceGuid = subFormRootAction.InstanceGuid;
						Guid subFormSubFormGuid = subFormRootAction.SubFormGuid;

						Guid actionInstanceGuid = action.InstanceGuid;
						Guid actionSubFormGuid = action.SubFormGuid;

						GlobalRuleRefInfo subFormInstanceReferenceInfo = this.EnsureGlobalRuleReference(new SmartFormsAnalyzerResolver.GlobalRule(subFormInstanceGuid, subFormSubFormGuid, Guid.Empty));
						initializeSubItemReference(subFormInstanceReferenceInfo?.Target, subFormRootAction);

						// && binds tighter than ||. The direct path is taken when the root
						// action's instance GUID is non-empty and equals the action's, or when the
						// root's target resolved to a View and the action has an instance GUID.
						if (subFormInstanceGuid != Guid.Empty && subFormInstanceGuid == actionInstanceGuid || subFormInstanceReferenceInfo?.Target.SubType is ReferenceType t && t == ReferenceType.View && actionInstanceGuid != Guid.Empty)
						{
							GlobalRuleRefInfo subFormReferenceInfo = this.EnsureGlobalRuleReference(new SmartFormsAnalyzerResolver.GlobalRule(actionInstanceGuid, actionSubFormGuid, Guid.Empty));
							initializeSubItemReference(subFormReferenceInfo?.Target, action);
						}
						else
						{
							// Otherwise nests the action under the root: a rule using the action
							// instance as SubFormInstanceGuid hangs under the root's target, is
							// linked in the context by the action instance and subform GUIDs, and
							// the action's own rule is then built beneath it.
							GlobalRuleRefInfo subFormReferenceInfo = this.EnsureGlobalRuleReference(null, null, subFormInstanceReferenceInfo?.Target, new SmartFormsAnalyzerResolver.GlobalRule(subFormInstanceGuid, subFormSubFormGuid, actionInstanceGuid));
							Analyzer.ReferenceContext.Set(subFormInstanceReferenceInfo?.Target, subFormReferenceInfo.Target, actionInstanceGuid, subFormSubFormGuid);

							GlobalRuleRefInfo actionSubFormReferenceInfo = this.EnsureGlobalRuleReference(null, null, subFormReferenceInfo.Target, new SmartFormsAnalyzerResolver.GlobalRule(actionInstanceGuid, actionSubFormGuid, Guid.Empty));
							initializeSubItemReference(actionSubFormReferenceInfo?.Target, action);
						}

						// The root action is marked handled so it is not processed again as a
						// standalone action later in the loop.
						registeredActions.Add(subFormRootAction);
					}
				}
				else
				{
					// Standalone action, resolved by its instance and subform GUIDs alone.
					GlobalRuleRefInfo actionReferenceInfo = this.EnsureGlobalRuleReference(new SmartFormsAnalyzerResolver.GlobalRule(action.InstanceGuid, action.SubFormGuid, Guid.Empty));
					if (actionReferenceInfo?.Target != null)
					{
						initializeSubItemReference(actionReferenceInfo.Target, action);

						// When the action's target is the resolver root itself, every ViewInstance
						// child of the root is registered in the context under the action's
						// reference, keyed by the action's subform GUID.
						if (_rootReference.Guid == rootReference.Guid)
						{
							foreach (Reference child in this._rootReference.Children)
							{
								if ((ReferenceType)child.ReferenceType == ReferenceType.ViewInstance)
								{
									Analyzer.ReferenceContext.Set(actionReferenceInfo.Target, child, action.SubFormGuid);
								}
							}
						}
					}

					// A non-empty subform instance GUID also ensures the full three-GUID rule,
					// creating its deeper chain.
					if (action.SubFormInstanceGuid != Guid.Empty)
					{
						this.EnsureGlobalRuleReference(new SmartFormsAnalyzerResolver.GlobalRule(action.InstanceGuid, action.SubFormGuid, action.SubFormInstanceGuid));
					}
				}

				registeredActions.Add(action);
			}
		}

		/// <summary>
		/// Looks the subform up keyed by instance GUID first, then unkeyed, and creates it only
		/// when both miss. A new node is registered under the instance key and, when that key is
		/// non-empty, also unkeyed, so later lookups without an instance still find it.
		/// </summary>
		private Reference EnsureSubformReference(Reference parentReference, Guid subFormGuid, Guid instanceGuid, ReferenceType subType, string name, string displayName)
		{
			if (this.Mode == VisitorMode.None)
			{
				throw new NotSupportedException(this.Mode.ToString());
			}

			Reference subFormReference = Analyzer.ReferenceContext.Get(ReferenceType.SubForm, subFormGuid, instanceGuid);
			if (subFormReference == null)
			{
				subFormReference = Analyzer.ReferenceContext.Get(ReferenceType.SubForm, subFormGuid);
			}
			if (subFormReference == null)
			{
				subFormReference = new Reference
				{
					ReferenceType = ReferenceType.SubForm,
					Guid = subFormGuid,
					DisplayName = displayName,
					Name = name,
					SubType = subType
				};
				Analyzer.ReferenceContext.Set(parentReference, subFormReference, instanceGuid);
				if (instanceGuid != Guid.Empty)
				{
					Analyzer.ReferenceContext.Set(parentReference, subFormReference);
				}

				if (parentReference != null)
				{
					parentReference.Children.Add(subFormReference);
				}
				else
				{
					_references.Add(subFormReference);
				}
			}

			return subFormReference;
		}

		/// <summary>
		/// Convenience overload that records no ReferenceItem and discards the out value.
		/// </summary>
		private Reference EnsureViewInstanceReference(Reference parentReference, Guid subFormGuid, Guid instanceGuid)
		{
			return this.EnsureViewInstanceReference(null, null, parentReference, subFormGuid, instanceGuid, out ReferenceItem _);
		}

		/// <summary>
		/// Same lookup-then-create pattern as EnsureSubformReference, but keyed by subform GUID.
		/// The out item is set only when both referenceAs and item are given; otherwise it stays
		/// null.
		/// </summary>
		private Reference EnsureViewInstanceReference(ReferenceAsBase referenceAs, Item item, Reference parentReference, Guid subFormGuid, Guid instanceGuid, out ReferenceItem viewInstanceRefItem)
		{
			if (this.Mode == VisitorMode.None)
			{
				throw new NotSupportedException(this.Mode.ToString());
			}

			viewInstanceRefItem = null;
			Reference viewInstanceRef = Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, instanceGuid, subFormGuid);
			if (viewInstanceRef == null)
			{
				viewInstanceRef = Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, instanceGuid);
			}
			if (viewInstanceRef == null)
			{
				viewInstanceRef = new Reference { ReferenceType = ReferenceType.ViewInstance, Guid = instanceGuid };
				Analyzer.ReferenceContext.Set(parentReference, viewInstanceRef, subFormGuid);
				if (subFormGuid != Guid.Empty)
				{
					Analyzer.ReferenceContext.Set(parentReference, viewInstanceRef);
				}

				if (parentReference != null)
				{
					parentReference.Children.Add(viewInstanceRef);
				}
				else
				{
					_references.Add(viewInstanceRef);
				}
			}

			if (referenceAs != null && item != null)
			{
				// The item's role combines the caller's referenceAs value with this reference's
				// type.
				SFReferenceAs actualReferenceAs = new SFReferenceAs(referenceAs.__Value + viewInstanceRef.ReferenceType);
				viewInstanceRefItem = new ReferenceItem(actualReferenceAs, item);
				viewInstanceRef.Items.Add(viewInstanceRefItem);
			}

			return viewInstanceRef;
		}

		/// <summary>
		/// Overloads default referenceAs, item and parent to null; without a parent or referenceAs,
		/// the unkeyed SubForm fallback lookup below is skipped.
		/// </summary>
		private GlobalRuleRefInfo EnsureGlobalRuleReference(SmartFormsAnalyzerResolver.GlobalRule globalRule)
		{
			return this.EnsureGlobalRuleReference(null, null, null, globalRule);
		}

		private GlobalRuleRefInfo EnsureGlobalRuleReference(ReferenceAsBase referenceAs, Item item, SmartFormsAnalyzerResolver.GlobalRule globalRule)
		{
			return this.EnsureGlobalRuleReference(referenceAs, item, null, globalRule);
		}

		private GlobalRuleRefInfo EnsureGlobalRuleReference(ReferenceAsBase referenceAs, Item item, Reference parentReference, SmartFormsAnalyzerResolver.GlobalRule globalRule)
		{
			if (this.Mode == VisitorMode.None)
			{
				throw new NotSupportedException(this.Mode.ToString());
			}

			// An empty rule yields null rather than an info object, so callers read Target through
			// ?.
			if (globalRule.IsEmpty())
			{
				return null;
			}
			// Pre-registration must happen before the lookup so references created from subform
			// actions are found instead of duplicated.
			EnsureSubItems(item);

			Reference reference = null;
			// Lookup uses the most specific GUID. For a rule (A, S, B), ViewInstance B is tried
			// keyed by S and A, then with empty keys. For (A, S, empty), SubForm S keyed by A,
			// then unkeyed. For (A, empty, empty), ViewInstance A.
			if (globalRule.SubFormInstanceGuid != Guid.Empty)
			{
				reference = Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, globalRule.SubFormInstanceGuid, globalRule.SubFormGuid, globalRule.InstanceGuid);
				if (reference == null)
				{
					reference = Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, globalRule.SubFormInstanceGuid, Guid.Empty, Guid.Empty);
				}
			}
			else if (globalRule.SubFormGuid != Guid.Empty)
			{
				reference = Analyzer.ReferenceContext.Get(ReferenceType.SubForm, globalRule.SubFormGuid, globalRule.InstanceGuid);
				if (reference == null && globalRule.InstanceGuid != Guid.Empty)
				{
					if (parentReference != null || referenceAs != null)
					{
						reference = Analyzer.ReferenceContext.Get(ReferenceType.SubForm, globalRule.SubFormGuid);
					}
				}
			}
			else if (globalRule.InstanceGuid != Guid.Empty)
			{
				reference = Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, globalRule.InstanceGuid);
			}

			// Builds the chain in order instance, subform, subform instance, each looked up with
			// the GUIDs before it as keys. For (A, S, B): ViewInstance A with no keys, SubForm S
			// with [A], then ViewInstance B with [A, S]. Target ends as the deepest node.
			if (reference == null)
			{
				List<Tuple<ReferenceType, Guid>> identities = new List<Tuple<ReferenceType, Guid>>();
				if (globalRule.InstanceGuid != Guid.Empty)
				{
					identities.Add(new Tuple<ReferenceType, Guid>(ReferenceType.ViewInstance, globalRule.InstanceGuid));
				}
				if (globalRule.SubFormGuid != Guid.Empty)
				{
					identities.Add(new Tuple<ReferenceType, Guid>(ReferenceType.SubForm, globalRule.SubFormGuid));
				}
				if (globalRule.SubFormInstanceGuid != Guid.Empty)
				{
					identities.Add(new Tuple<ReferenceType, Guid>(ReferenceType.ViewInstance, globalRule.SubFormInstanceGuid));
				}

				// Parent is null only when both parentReference and the root are null; new nodes
				// then go into the top-level list.
				Reference parent = parentReference ?? this._rootReference;
				List<Guid> guidChain = new List<Guid>();
				foreach (Tuple<ReferenceType, Guid> identity in identities)
				{
					Guid[] parentGuids = guidChain.ToArray();
					reference = Analyzer.ReferenceContext.Get(identity.Item1, identity.Item2, parentGuids);
					if (reference == null)
					{
						reference = new Reference();
						reference.Guid = identity.Item2;
						reference.Name = null;
						reference.DisplayName = null;
						reference.ReferenceType = identity.Item1;
						reference.SubType = null;

						if (parent == null)
						{
							this._references.Add(reference);
						}
						else
						{
							parent.Children.Add(reference);
						}

						// Each new node is registered with its chain keys and, when it has any,
						// also unkeyed, matching the fallback lookups above.
						Analyzer.ReferenceContext.Set(parent, reference, parentGuids);
						if (parentGuids.Length != 0)
						{
							Analyzer.ReferenceContext.Set(parent, reference);
						}
					}
					parent = reference;
					guidChain.Add(reference.Guid);
				}
			}

			GlobalRuleRefInfo result = new GlobalRuleRefInfo();
			result.Target = reference;

			// The item is stored in the slot matching the most specific non-empty GUID of the
			// rule, with the same precedence as the lookup.
			if (reference != null && referenceAs != null && item != null)
			{
				SFReferenceAs actualReferenceAs = new SFReferenceAs(referenceAs.__Value + reference.ReferenceType);
				ReferenceItem refItem = new ReferenceItem(actualReferenceAs, item);

				if (globalRule.SubFormInstanceGuid != Guid.Empty)
				{
					result.SubFormInstanceRefItem = refItem;
				}
				else if (globalRule.SubFormGuid != Guid.Empty)
				{
					result.SubFormRefItem = refItem;
				}
				else if (globalRule.InstanceGuid != Guid.Empty)
				{
					result.InstanceRefItem = refItem;
				}

				reference.Items.Add(refItem);
			}

			return result;
		}

		private void EnsureMappingReferences(bool useSfiid, ReferenceAsBase referenceAs, Reference mappingReference, Item item, ReferenceType referenceType, string referencePath, string referencePathName, string referencePathDisplayName, string referenceID, string referenceName, string referenceDisplayName, GlobalRule globalRule, Reference objectReference, Reference methodReference, Reference formReference, Reference viewReference, Reference controlReference, Reference processReference, Accessor<Guid> guidReference, Accessor<string> nameReference, Accessor<string> displayNameReference, Action<Reference> rebind, System.Action unbind, Action<Reference, ReferenceItem> onReferencePathEnsured)
		{
			// Only the GetReferences mode requires a mapping reference.
			if (this.Mode == VisitorMode.GetReferences)
			{
				if (mappingReference == null)
				{
					throw new ArgumentNullException("mappingReference");
				}
			}

			// Chooses the parent node by reference type; a null choice may be replaced by a
			// fallback below.
			Reference targetParentReference = null;
			if (referenceType == ReferenceType.Object || referenceType == ReferenceType.ObjectProperty || referenceType == ReferenceType.ObjectMethod)
			{
				targetParentReference = objectReference;
			}
			else if (referenceType == ReferenceType.ObjectMethodInput || referenceType == ReferenceType.ObjectMethodReturn || referenceType == ReferenceType.ObjectMethodParameter || referenceType == ReferenceType.ControlTypeMethodParameter || referenceType == ReferenceType.ControlTypeMethodResult)
			{
				targetParentReference = methodReference;
			}
			else if (referenceType == ReferenceType.Control || referenceType == ReferenceType.ControlEvent || referenceType == ReferenceType.ControlField || referenceType == ReferenceType.ControlMethod || referenceType == ReferenceType.ControlProperty || referenceType == ReferenceType.ControlTypeProperty)
			{
				if (controlReference != null)
				{
					// A Control reference attaches under controlReference only when its GUID
					// matches referenceID case-insensitively; control members always attach there.
					if (referenceType != ReferenceType.Control || controlReference.Guid.ToString().ToUpperInvariant() == referenceID?.ToUpperInvariant())
					{
						targetParentReference = controlReference;
					}
				}
			}
			else if (referenceType == ReferenceType.View || referenceType == ReferenceType.ViewEvent || referenceType == ReferenceType.ViewParameter || referenceType == ReferenceType.ViewSelection || referenceType == ReferenceType.ViewMethod)
			{
				// View-level targets get a parent only without a global rule. Parameter or result
				// mapping targets under HostEvent or SubmitView actions use viewReference;
				// otherwise the root is used when it is a View.
				if (globalRule.IsEmpty())
				{
					Action parentEvent = null;
					if (item != null)
					{
						if (item.Parent?.Target != null)
						{
							parentEvent = item.Parent.Target as Action;
						}
					}

					if ((referenceAs == SFReferenceAs.ParameterMappingTarget || referenceAs == SFReferenceAs.ResultMappingTarget)
						&& parentEvent != null
						&& (parentEvent.ActionType == ActionType.HostEvent || parentEvent.ActionType == ActionType.SubmitView))
					{
						targetParentReference = viewReference;
					}
					else
					{
						Reference root = this._rootReference;
						if (root != null && (ReferenceType)root.ReferenceType == ReferenceType.View)
						{
							targetParentReference = root;
						}
					}
				}
			}
			else if (referenceType == ReferenceType.Form || referenceType == ReferenceType.FormEvent || referenceType == ReferenceType.FormParameter || referenceType == ReferenceType.FormMethod)
			{
				// Mirrors the view case for forms, with SubmitForm in place of SubmitView.
				if (globalRule.IsEmpty())
				{
					Action parentEvent = null;
					if (item != null)
					{
						if (item.Parent?.Target != null)
						{
							parentEvent = item.Parent.Target as Action;
						}
					}

					if ((referenceAs == SFReferenceAs.ParameterMappingTarget || referenceAs == SFReferenceAs.ResultMappingTarget)
						&& parentEvent != null
						&& (parentEvent.ActionType == ActionType.HostEvent || parentEvent.ActionType == ActionType.SubmitForm))
					{
						targetParentReference = formReference;
					}
					else
					{
						Reference root = this._rootReference;
						if (root != null && (ReferenceType)root.ReferenceType == ReferenceType.Form)
						{
							targetParentReference = root;
						}
					}
				}
			}
			else if (referenceType == ReferenceType.WorkflowProcessActivity || referenceType == ReferenceType.WorkflowProcessProperty || referenceType == ReferenceType.WorkflowProcessDataField || referenceType == ReferenceType.WorkflowProcessXmlField || referenceType == ReferenceType.WorkflowProcessItemReference || referenceType == ReferenceType.WorkflowActivityProperty || referenceType == ReferenceType.WorkflowActivityDataField || referenceType == ReferenceType.WorkflowActivityXmlField || referenceType == ReferenceType.WorkflowEventProperty)
			{
				targetParentReference = processReference;
			}

			if (referenceType == ReferenceType.ObjectProperty && targetParentReference == null)
			{
				// An object property with no object parent falls back to the object behind the
				// view.
				targetParentReference = viewReference != null ? GetObjectReference(viewReference) : null;
			}

			// The root is the last fallback only without a global rule; with a rule the parent can
			// stay null here.
			if (targetParentReference == null && globalRule.IsEmpty())
			{
				targetParentReference = this._rootReference;
			}

			// A GUID id takes referenceName as its name; a non-GUID id is itself the name, so an
			// id of "Total" gives the name "Total".
			string _name = GuidHelper.TryParse(referenceID, out Guid parsedGuid) ? referenceName : referenceID;
			string _displayName = referenceDisplayName;

			if (referenceType == ReferenceType.ControlField || referenceType == ReferenceType.ControlTypeProperty)
			{
				if (!string.IsNullOrEmpty(referencePath))
				{
					// In error analysis, a multiple-value parameter mapping turns the type into
					// Unknown, so nothing is recorded at the end.
					if (this.Analyzer.IsErrorAnalysis && item != null && item.ReferenceType == ReferenceType.ParameterMapping && item.Target is Mapping m && m.TargetType == MappingTargetType.MultipleValue)
					{
						referenceType = ReferenceType.Unknown;
					}
					else
					{
						// The field itself takes the not-applicable GUID; the path GUID identifies
						// the owning control. That control is ensured first, and its reference
						// becomes the parent through the out argument.
						parsedGuid = Analyzer.NotApplicableGuid;
						if (GuidHelper.TryParse(referencePath, out Guid pathGuid))
						{
							Reference viewRef = globalRule.IsEmpty() ? viewReference : null;
							ReferenceItem refItem = null;
							if (useSfiid)
							{
								refItem = this.EnsureReference(out targetParentReference, referenceAs, viewRef, item, globalRule, ReferenceType.Control, pathGuid, referencePathName, referencePathDisplayName);
							}
							else
							{
								refItem = this.EnsureReference(out targetParentReference, referenceAs, viewRef, item, globalRule.SubFormGuid, globalRule.InstanceGuid, ReferenceType.Control, pathGuid, referencePathName, referencePathDisplayName);
							}

							// For a control type property, the parent becomes the ControlType
							// reference named by the control's subtype.
							if (referenceType == ReferenceType.ControlTypeProperty && targetParentReference != null && targetParentReference.SubType != null && targetParentReference.SubType != Analyzer.NotApplicableSubtype)
							{
								targetParentReference = this.Analyzer.ReferenceContext.Get(null, ReferenceType.ControlType, targetParentReference.SubType.ToString());
							}

							if (onReferencePathEnsured != null)
							{
								onReferencePathEnsured(targetParentReference, refItem);
							}
						}
					}
				}

				// A known subtype on controlReference overrides the parent with its ControlType
				// child, when that child exists.
				if (controlReference != null && controlReference.SubType != null && controlReference.SubType != Analyzer.NotApplicableSubtype)
				{
					Reference controlTypeRef = this.Analyzer.ReferenceContext.Get(controlReference, ReferenceType.ControlType, controlReference.SubType.ToString());
					if (controlTypeRef != null)
					{
						targetParentReference = controlTypeRef;
					}
				}
			}

			if (referenceType != ReferenceType.Unknown)
			{
				// Only workflow process item references carry the SmartObject sub-item marker.
				object subItem = referenceType == ReferenceType.WorkflowProcessItemReference ? SMARTOBJECT_ITEM : null;

				ReferenceItem refItem = null;
				// useSfiid passes the whole rule, including the subform instance GUID; otherwise
				// only the subform and instance GUIDs are passed.
				if (useSfiid)
				{
					refItem = this.EnsureReference(referenceAs, targetParentReference, item, globalRule, referenceType, parsedGuid, _name, _displayName, subItem);
				}
				else
				{
					refItem = this.EnsureReference(referenceAs, targetParentReference, item, globalRule.SubFormGuid, globalRule.InstanceGuid, referenceType, parsedGuid, _name, _displayName, subItem);
				}
				// The caller's accessors and rebind/unbind callbacks are attached to the returned
				// item.
				refItem.GuidReference = guidReference;
				refItem.NameReference = nameReference;
				refItem.DisplayNameReference = displayNameReference;
				refItem.Rebind = rebind;
				refItem.Unbind = unbind;
			}
		}
	}
}
