/*
 * Walks the authoring model of forms and views (property expressions, value expressions, states,
 * events and handlers) and builds an item and reference tree for each node through
 * EnsureCurrentItemAndReference. Each node is reset and checked for required fields; a failed
 * check marks the node's reference as errored through AnnotateParent and stops the descent below
 * it. In GetReferences mode the visitors also create references to the things a node points at,
 * such as source controls, owner subforms or view instances, and event sources. Each such
 * reference gets accessors and Rebind/Unbind delegates that read, rewrite or clear the node's own
 * fields, so a later rebind edits the model in place. The _stateEvents map is shared:
 * Visit(StateCollection) creates an entry for every state before any event is visited, and
 * Visit(Event) then files each event under its state's entry.
 */
#pragma warning disable 1591

using SourceCode.Data.SmartObjectsClient;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Actions;
using SourceCode.Forms.Authoring.Conditions;
using SourceCode.Forms.Authoring.Connections;
using SourceCode.Forms.Authoring.Diagnostics;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Expressions;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring.Layouts;
using SourceCode.Forms.Management;
using SourceCode.Forms.Management.Logging;
using SourceCode.Forms.Management.ServerControls;
using SourceCode.Forms.Sdk.Backgrounds;
using SourceCode.Forms.Sdk.Borders;
using SourceCode.Forms.Sdk.Controls.Types;
using SourceCode.Forms.Sdk.Expressions;
using SourceCode.Forms.Utilities.Design.Rules;
using SourceCode.Forms.Utilities.Design.Settings;
using SourceCode.Forms.Utilities.Resources.Management;
using SourceCode.Framework;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Authoring.Core;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Authoring.Rules;
using SourceCode.Workflow.Management.Criteria;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Forms.Utilities.Design
{
	public partial class SmartFormsAnalyzerResolver : IAnalyzer, IDisposable, IResolver
	{
		#region Visit Methods

		/// <summary>
		/// Three optional delegates steer this visit. getParentForExternalReference is asked first
		/// for a parent of each external reference, and GetExpressionParentReference is the
		/// fallback. If ensureReferences is set and the mode is GetReferences, it replaces all
		/// built-in reference work and the method returns. If it is set in another mode, nothing
		/// runs after the item is ensured. If it is not set, onExpressionEnsured (when given) runs
		/// first and the built-in references follow in GetReferences mode.
		/// </summary>
		private void Visit(PropertyExpression instance, Item parentItem, Reference parentReference, Func<ReferenceType, Guid, string, Guid, Guid, Reference> getParentForExternalReference = null, Action<Expression, Item, Reference> onExpressionEnsured = null, Action<Expression, Item, Reference> ensureReferences = null)
		{
			if (instance == null)
				throw new ArgumentNullException("instance");
			if (parentItem == null)
				throw new ArgumentNullException("parentItem");
			// parentReference is required only when references are being collected; in other modes
			// a null parent reference is accepted.
			if (this.Mode == VisitorMode.GetReferences && parentReference == null)
				throw new ArgumentNullException("parentReference");

			this.Reset(instance);

			// A missing SourceID is recorded as an error, but the item is still ensured below so
			// that the error can be reported against its reference.
			if (string.IsNullOrEmpty(instance.SourceID))
			{
				string message = this.BuildValidationErrorMessage("SourceID", VALIDATION_REQUIRED_TOKEN);
				instance.Validation.AddState(ValidationStatus.Error);
				instance.Validation.AddMessage(message);
			}

			Item item;
			Reference reference;
			// Expressions have no Guid of their own, so the item is identified by the node name
			// and Guid.Empty.
			this.EnsureCurrentItemAndReference(instance, ReferenceType.Expression, System.Guid.Empty, instance.NodeName, null, parentItem, parentReference, out item, out reference);

			// Bail the recursion
			if (instance.Validation.Status == ValidationStatus.Error)
			{
				this.AnnotateParent(reference, ReferenceStatus.Error, item);
				return;
			}

			if (ensureReferences != null)
			{
				if (this.Mode == VisitorMode.GetReferences)
				{
					ensureReferences(instance, item, reference);
					return;
				}
			}
			else
			{
				if (onExpressionEnsured != null)
				{
					onExpressionEnsured(instance, item, reference);
				}

				if (this.Mode == VisitorMode.GetReferences)
				{
					ReferenceItem ownerForm, ownerView;
					// The owner form and view items come back only when the expression names a
					// subform or a view instance; each one is bound below only if its Guid is set.
					this.EnsureViewInstanceOrSubformReference(new SFReferenceAs(ReferenceType.Expression), item, instance.SourceSubFormGuid, instance.SourceInstanceGuid, out ownerForm, out ownerView);
					if (ownerForm != null)
					{
						if (instance.SourceSubFormGuid != Guid.Empty)
						{
							// The accessor, Rebind and Unbind all act directly on the expression,
							// so retargeting or removing the owner subform rewrites
							// SourceSubFormGuid on the model.
							ownerForm.GuidReference = new Accessor<Guid>(() => { return instance.SourceSubFormGuid; }, (value) => { instance.SourceSubFormGuid = value; });
							ownerForm.Rebind = (to) => { instance.SourceSubFormGuid = to.Guid; };
							ownerForm.Unbind = () => { instance.SourceSubFormGuid = System.Guid.Empty; };
						}
					}
					if (ownerView != null)
					{
						if (instance.SourceInstanceGuid != Guid.Empty)
						{
							ownerView.GuidReference = new Accessor<Guid>(() => { return instance.SourceInstanceGuid; }, (value) => { instance.SourceInstanceGuid = value; });
							ownerView.Rebind = (to) => { instance.SourceInstanceGuid = to.Guid; };
							ownerView.Unbind = () => { instance.SourceInstanceGuid = System.Guid.Empty; };
						}
					}

					// Source types that map to Unknown get no source reference at all.
					var sourceType = this.GetReferenceType(instance.SourceType);
					if (sourceType != ReferenceType.Unknown)
					{
						// The caller-supplied lookup takes priority. A null result from it, or no
						// lookup at all, falls back to the expression parent lookup relative to
						// this item.
						Func<ReferenceType, Guid, string, Guid, Guid, Reference> getParent = (type, guid, name, subFormGuid, instanceGuid) =>
						{
							Reference parent = null;
							if (getParentForExternalReference != null)
							{
								parent = getParentForExternalReference(type, guid, name, subFormGuid, instanceGuid);
							}
							if (parent == null)
							{
								parent = this.GetExpressionParentReference(type, subFormGuid, instanceGuid, item);
							}

							return parent;
						};

						Reference controlPropertyParent = null;
						// For a control property, SourcePath holds the owning control's Guid. A
						// Control reference is created first, and the parent it yields becomes the
						// parent of the property reference built further down.
						if (sourceType == ReferenceType.ControlProperty)
						{
							Guid controlGuid;
							if (GuidHelper.TryParse(instance.SourcePath, out controlGuid))
							{
								ReferenceItem controlReference = null;
								// When a view instance or subform is named, the control is
								// resolved in that scope; otherwise its parent is looked up
								// through getParent.
								if (instance.SourceInstanceGuid != Guid.Empty || instance.SourceSubFormGuid != Guid.Empty)
								{
									controlReference = EnsureReference(out controlPropertyParent, SFReferenceAs.PropertyExpressionSource, item, instance.SourceSubFormGuid, instance.SourceInstanceGuid, ReferenceType.Control, controlGuid, instance.SourcePathName, instance.SourcePathDisplayName);
								}
								else
								{
									var controlParent = getParent.Invoke(ReferenceType.Control, controlGuid, instance.SourcePathName, instance.SourceSubFormGuid, instance.SourceInstanceGuid);
									controlReference = EnsureReference(out controlPropertyParent, SFReferenceAs.PropertyExpressionSource, controlParent, item, ReferenceType.Control, controlGuid, instance.SourcePathName, instance.SourcePathDisplayName);
								}

								// uses the reference item, NOT the parent reference.
								controlReference.GuidReference = new Accessor<Guid>(
									() =>
									{
										// The getter returns Guid.Empty when SourcePath is not a
										// Guid. The setter only writes when SourcePath already
										// parses as a Guid, so a non-Guid path is never
										// overwritten.
										Guid value;
										return GuidHelper.TryParse(instance.SourcePath, out value) ? value : Guid.Empty;
									},
									value =>
									{
										Guid _value;
										if (GuidHelper.TryParse(instance.SourcePath, out _value))
											instance.SourcePath = value.ToString();
									});
								controlReference.NameReference = new Accessor<string>(() => { return instance.SourcePathName; }, (string to) => { instance.SourcePathName = to; });
								controlReference.DisplayNameReference = new Accessor<string>(() => { return instance.SourcePathDisplayName; }, value => { instance.SourcePathDisplayName = value; });
							}
						}

						Guid sourceGuid;
						// A source is identified either by Guid or by name. If SourceID parses as
						// a Guid, sourceGuid holds it and SourceName is the name. Otherwise
						// sourceGuid stays Empty and SourceID itself is the name; for example, a
						// SourceID of "Total" gives sourceName "Total".
						var sourceName = GuidHelper.TryParse(instance.SourceID, out sourceGuid) ? instance.SourceName : instance.SourceID;
						var sourceDisplayName = instance.SourceDisplayName;
						object sourceSubType = null;
						// Only system variables carry a subtype, and it is the expression type's
						// name.
						if (sourceType == ReferenceType.SystemVariable)
							sourceSubType = instance.ExpressionType.ToString();

						// The control's parent, when one was found above, overrides the general
						// parent lookup.
						var parentReferenceOverride = controlPropertyParent ?? getParent(sourceType, sourceGuid, sourceName, instance.SourceSubFormGuid, instance.SourceInstanceGuid);

						// sameOwner is true when the chosen parent belongs to the same root
						// definition as this item. In that case the subform and instance Guids are
						// passed as Empty, so the reference is not scoped to another subform or
						// view instance.
						var sameOwner = parentReferenceOverride != null && item?.Root?.Guid != null && parentReferenceOverride.ContextDefinition?.Guid != null && item.Root.Guid == parentReferenceOverride.ContextDefinition.Guid;
						var from = this.EnsureReference(SFReferenceAs.PropertyExpressionSource, parentReferenceOverride, item, sameOwner ? Guid.Empty : instance.SourceSubFormGuid, sameOwner ? Guid.Empty : instance.SourceInstanceGuid, sourceType, sourceGuid, sourceName, sourceDisplayName, sourceSubType);
						// uses the reference item, NOT the parent reference.
						from.GuidReference = new Accessor<Guid>(
							() =>
							{
								Guid value;
								return GuidHelper.TryParse(instance.SourceID, out value) ? value : Guid.Empty;
							},
							value =>
							{
								Guid _value;
								if (GuidHelper.TryParse(instance.SourceID, out _value))
									instance.SourceID = value.ToString();
							});
						// Name-identified sources keep their name in SourceID, so renaming also
						// rewrites SourceID whenever it does not parse as a Guid.
						from.NameReference = new Accessor<string>(() => { return instance.SourceName; }, (string to) =>
						{
							instance.SourceName = to;
							Guid unusedValue;
							if (!GuidHelper.TryParse(instance.SourceID, out unusedValue))
								instance.SourceID = to;
						});
						from.DisplayNameReference = new Accessor<string>(() => { return instance.SourceDisplayName; }, value => { instance.SourceDisplayName = value; });
						if (sourceSubType != null)
						{
							// The setter parses case-insensitively; a null or unparsable value
							// falls back to ExpressionType.Text.
							from.SubTypeReference = new Accessor<object>(() => { return instance.ExpressionType.ToString(); }, value => {
								ExpressionType _newValue;
								if ((value != null) && EnumParser<ExpressionType>.TryParse(value.ToString(), true, out _newValue))
									instance.ExpressionType = _newValue;
								else
									instance.ExpressionType = ExpressionType.Text;
							});
						}
						// SourceID keeps its current form on rebind: a Guid SourceID takes the
						// target's Guid, and a name SourceID takes the target's name. Name and
						// display name are not copied when the target's name is the ___(N\A)___
						// marker.
						from.Rebind = to =>
						{
							Guid unusedValue;
							if (GuidHelper.TryParse(instance.SourceID, out unusedValue))
								instance.SourceID = to.Guid.ToString();
							else
								instance.SourceID = to.Name;
							if (!string.Equals(to.Name, "___(N\\A)___"))
								instance.SourceName = to.Name;
							if (!string.Equals(to.Name, "___(N\\A)___"))
								instance.SourceDisplayName = to.DisplayName;
							// A control-property target also moves SourcePath and its names to the
							// target's parent control.
							if ((to.ReferenceType == ReferenceType.ControlProperty) && (to.Parent != null))
							{
								instance.SourcePath = to.Parent.Guid.ToString();
								instance.SourcePathName = to.Parent.Name;
								instance.SourcePathDisplayName = to.Parent.DisplayName;
							}
							if (to.SubType != null)
							{
								ExpressionType expType;
								if (!EnumParser<ExpressionType>.TryParse(to.SubType.ToString(), true, out expType))
									expType = ExpressionType.Text;
								instance.ExpressionType = expType;
							}
						};
						// Unbind clears every source field and resets the type to Text, leaving
						// the expression with no source.
						from.Unbind = () =>
						{
							instance.SourceID = null;
							instance.SourcePath = null;
							instance.SourcePathName = null;
							instance.SourcePathDisplayName = null;
							instance.SourceName = null;
							instance.SourceDisplayName = null;
							instance.ExpressionType = ExpressionType.Text;
						};
					}
				}
			}
		}

		/// <summary>
		/// Does no validation and has no early exit, and parentReference is not checked for null.
		/// All three delegates are passed on unchanged to every child expression.
		/// </summary>
		private void Visit(ValueExpression instance, Item parentItem, Reference parentReference, Func<ReferenceType, Guid, string, Guid, Guid, Reference> getParentForExternalReference = null, Action<Expression, Item, Reference> onExpressionEnsured = null, Action<Expression, Item, Reference> ensureReferences = null)
		{
			if (instance == null)
				throw new ArgumentNullException("instance");
			if (parentItem == null)
				throw new ArgumentNullException("parentItem");

			this.Reset(instance);

			Item item;
			Reference reference;
			this.EnsureCurrentItemAndReference(instance, ReferenceType.Expression, System.Guid.Empty, instance.NodeName, null, parentItem, parentReference, out item, out reference);
			if (onExpressionEnsured != null)
			{
				onExpressionEnsured(instance, item, reference);
			}
			// Children are attached under this value expression's item and reference, not under
			// the original parent.
			foreach (Expression item2 in instance.Items)
			{
				this.Visit(item2, item, reference, getParentForExternalReference, onExpressionEnsured, ensureReferences);
			}
		}

		/// <summary>
		/// Works in two passes so that every state's event map exists before any event is visited,
		/// because Visit(Event) writes into the map of its own state.
		/// </summary>
		private void Visit(StateCollection states, Item parentItem, Reference parentReference)
		{
			List<State> withEventsGlobal = new List<State>();
			List<State> withoutEventsGlobal = new List<State>();

			foreach (State state in states)
			{
				// The entry is replaced on each visit, so events filed during an earlier walk of
				// these states are discarded.
				_stateEvents[state.Guid] = new Dictionary<Tuple<Guid, GlobalRule>, Event>();

				// View states, and base form states in the default mode, get no State item of
				// their own. Their events are visited directly under the given parent. All other
				// states go through Visit(State), which creates a state item.
				if (state.View != null)
				{
					// Include state events for view
					withoutEventsGlobal.Add(state);
				}
				else if (state.Form != null && state.IsBase && this.Mode == default(VisitorMode))
				{
					// Include state events for form
					withoutEventsGlobal.Add(state);
				}
				else
				{
					withEventsGlobal.Add(state);
				}
			}

			// The first group of states is always visited before the second.
			foreach (State state in withoutEventsGlobal)
			{
				this.Visit(state.Events, parentItem, parentReference);
			}

			foreach (State state in withEventsGlobal)
			{
				this.Visit(state, parentItem, parentReference);
			}
		}

		private void Visit(State instance, Item parentItem, Reference parentReference)
		{
			if (instance == null)
				throw new ArgumentNullException("instance");
			if (parentItem == null)
				throw new ArgumentNullException("parentItem");
			if (this.Mode == VisitorMode.GetReferences && parentReference == null)
				throw new ArgumentNullException("parentReference");

			this.Reset(instance);

			Item item;
			Reference reference;
			// States are identified by Guid and shown by Name, with no node name.
			this.EnsureCurrentItemAndReference(instance, ReferenceType.State, instance.Guid, null, instance.Name, parentItem, parentReference, out item, out reference);

			foreach (Property item2 in instance.Properties)
			{
				this.Visit(false, item2, ReferenceType.StateProperty, item, reference);
			}

			// Events here hang under the state's item, unlike the states handled directly by the
			// state collection visitor.
			this.Visit(instance.Events, item, reference);
		}

		/// <summary>
		/// Only user events are visited. In GetReferences mode every user event is visited; in the
		/// default mode only those that are not references are; in any other mode none are.
		/// </summary>
		private void Visit(EventCollection events, Item parentItem, Reference parentReference)
		{
			foreach (Event item in events)
			{
				if (item.EventType == EventType.User)
				{
					if (this.Mode == VisitorMode.GetReferences || (this.Mode == default(VisitorMode) && !item.IsReference))
					{
						this.Visit(item, parentItem, parentReference);
					}
				}
			}
		}

		private void Visit(Event instance, Item parentItem, Reference parentReference)
		{
			if (instance == null)
				throw new ArgumentNullException("instance");
			if (parentItem == null)
				throw new ArgumentNullException("parentItem");
			if (this.Mode == VisitorMode.GetReferences && parentReference == null)
				throw new ArgumentNullException("parentReference");

			this.Reset(instance);

			// Validate that the name and more importantly Guid properties are populated
			if (string.IsNullOrEmpty(instance.Name))
			{
				string message = this.BuildValidationErrorMessage(SmartFormsAnalyzerResolver.NAME, VALIDATION_REQUIRED_TOKEN);
				instance.Validation.AddState(ValidationStatus.Error);
				instance.Validation.AddMessage(message);
			}

			var sourceGuid = instance.SourceGuid;
			if (sourceGuid.Equals(Guid.Empty))
			{
				string message = this.BuildValidationErrorMessage("SourceGuid", VALIDATION_REQUIRED_TOKEN);
				instance.Validation.AddState(ValidationStatus.Error);
				instance.Validation.AddMessage(message);
			}

			// The map key combines the definition Guid with the instance, subform and
			// subform-instance Guids. A second event with the same key under the same state
			// replaces the first.
			var globalRule = new GlobalRule(instance.InstanceGuid, instance.SubFormGuid, instance.SubFormInstanceGuid);

			// The indexer below expects the state's entry created by the state collection visitor.
			var key = new Tuple<Guid, GlobalRule>(instance.DefinitionGuid, globalRule);
			_stateEvents[instance.State.Guid][key] = instance;

			string ruleName, ruleFriendlyName;
			var cachedProperties = new PropertyCollection();

			// The callback copies only the rule name and friendly name properties, matched
			// case-insensitively, into cachedProperties, which are handed to the item creation
			// below.
			GetRuleName(instance, out ruleName, out ruleFriendlyName, false, (_propRuleName) =>
			{
				if (string.Equals(_propRuleName.Name, RULE_NAME_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase))
				{
					cachedProperties.Add(_propRuleName.Name, _propRuleName.DisplayValue, _propRuleName.Value);
				}
				if (string.Equals(_propRuleName.Name, RULE_FRIENDLY_NAME_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase))
				{
					cachedProperties.Add(_propRuleName.Name, _propRuleName.DisplayValue, _propRuleName.Value);
				}
			});

			Item item;
			Reference reference;
			// Events are identified by their definition Guid, not by the event's own Guid.
			this.EnsureCurrentItemAndReference(instance, cachedProperties, ReferenceType.Event, instance.DefinitionGuid, ruleName, ruleFriendlyName, parentItem, parentReference, out item, out reference);

			// Bail the recursion
			if (instance.Validation.Status == ValidationStatus.Error)
			{
				this.AnnotateParent(reference, ReferenceStatus.Error, item);
				return;
			}

			if (this.Mode == VisitorMode.GetReferences)
			{
				ReferenceItem ownerForm, ownerView;
				this.EnsureViewInstanceOrSubformReference(new SFReferenceAs(ReferenceType.Event), item, instance.SubFormGuid, instance.InstanceGuid, out ownerForm, out ownerView);
				if (ownerForm != null)
				{
					if (instance.SubFormGuid != Guid.Empty)
					{
						ownerForm.GuidReference = new Accessor<Guid>(() => { return instance.SubFormGuid; }, (value) => { instance.SubFormGuid = value; });
						ownerForm.Rebind = (to) => { instance.SubFormGuid = to.Guid; };
						ownerForm.Unbind = () => { instance.SubFormGuid = System.Guid.Empty; };
					}
				}
				if (ownerView != null)
				{
					if (instance.InstanceGuid != Guid.Empty)
					{
						ownerView.GuidReference = new Accessor<Guid>(() => { return instance.InstanceGuid; }, (value) => { instance.InstanceGuid = value; });
						ownerView.Rebind = (to) => { instance.InstanceGuid = to.Guid; };
						ownerView.Unbind = () => { instance.InstanceGuid = System.Guid.Empty; };
					}
				}

				sourceGuid = instance.SourceGuid;
				if (!sourceGuid.Equals(Guid.Empty))
				{
					var sourceType = Management.ReferenceType.Unknown;
					// Any source type not listed here is recorded as an error, which the check
					// below turns into an early return.
					switch (instance.SourceType)
					{
						case EventSourceType.Form:
							sourceType = Management.ReferenceType.Form;
							break;

						case EventSourceType.View:
							sourceType = Management.ReferenceType.View;
							break;

						case EventSourceType.Control:
							sourceType = Management.ReferenceType.Control;
							break;

						case EventSourceType.ViewParameter:
							sourceType = Management.ReferenceType.ViewParameter;
							break;

						case EventSourceType.FormParameter:
							sourceType = Management.ReferenceType.FormParameter;
							break;

						case EventSourceType.Event:
							sourceType = Management.ReferenceType.Event;
							break;

						default:
							string message = this.BuildValidationErrorMessage("SourceType", VALIDATION_REQUIRED_TOKEN);
							instance.Validation.AddState(ValidationStatus.Error);
							instance.Validation.AddMessage(message);
							break;
					}

					if (instance.Validation.Status == ValidationStatus.Error)
					{
						this.AnnotateParent(reference, ReferenceStatus.Error, item);
						return;
					}

					// A source reference is made only when the event comes from something other
					// than the root definition and not from another event. With no view instance
					// and no subform, the root reference is forced as its parent; otherwise the
					// parent is left null and scoping comes from the Guids.
					if (reference != null && reference.Root.Guid != instance.SourceGuid && instance.SourceType != EventSourceType.Event)
					{
						Reference overrideParent = null;
						var overrideOwnerFormGuid = instance.SubFormGuid;
						var overrideOwnerViewInstanceGuid = instance.InstanceGuid;

						if (instance.InstanceGuid == Guid.Empty && instance.SubFormGuid == Guid.Empty)
							overrideParent = reference.Root;

						var from = this.EnsureReference(SFReferenceAs.EventSource, overrideParent, item, overrideOwnerFormGuid, overrideOwnerViewInstanceGuid, sourceType, instance.SourceGuid, instance.SourceName, instance.SourceDisplayName);
						from.GuidReference = new Accessor<Guid>(() => { return instance.SourceGuid; }, (value) => { instance.SourceGuid = value; });
						from.NameReference = new Accessor<string>(() => { return instance.SourceName; }, (value) => { instance.SourceName = value; });
						from.DisplayNameReference = new Accessor<string>(() => { return instance.SourceDisplayName; }, (value) => { instance.SourceDisplayName = value; });
						from.Rebind = (to) =>
						{
							instance.SourceGuid = to.Guid;
							instance.SourceName = to.Name;
							instance.SourceDisplayName = to.DisplayName;
						};
						from.Unbind = () =>
						{
							instance.SourceGuid = System.Guid.Empty;
							instance.SourceName = null;
							instance.SourceDisplayName = null;
						};
					}

					// Skip system events "WorkflowSubmit" and "Closed" and "Server PreRender"
					if (!string.Equals(instance.Name, WORKFLOW_SUBMIT, StringComparison.OrdinalIgnoreCase) &&
						!(((sourceType == Management.ReferenceType.Form) || (sourceType == ReferenceType.View)) && (string.Equals(instance.Name, CLOSED, StringComparison.OrdinalIgnoreCase))) &&
							!(((sourceType == Management.ReferenceType.Form) || (sourceType == ReferenceType.View)) && (string.Equals(instance.Name, SERVER_PRE_RENDER, StringComparison.OrdinalIgnoreCase))) &&
							(sourceType != Management.ReferenceType.FormParameter && sourceType != Management.ReferenceType.ViewParameter && instance.SourceType != EventSourceType.Event))
					{
						Management.Reference formEventsParent = null;
						Management.Reference viewEventsParent = null;
						Management.Reference customEventsParent = null;

						// Form and view events are looked up directly in the reference context by
						// source Guid. Control events go through the global rules parent lookup,
						// scoped by subform and view instance.
						if (sourceType == Management.ReferenceType.Form)
						{
							formEventsParent = this.Analyzer.ReferenceContext.Get(sourceType, instance.SourceGuid);
						}
						if (sourceType == Management.ReferenceType.View)
						{
							viewEventsParent = this.Analyzer.ReferenceContext.Get(sourceType, instance.SourceGuid);
						}
						if (sourceType == Management.ReferenceType.Control)
						{
							customEventsParent = GetGlobalRulesParentReference(sourceType, instance.SourceGuid, instance.SubFormGuid, instance.InstanceGuid);
						}

						Management.Reference eventParent;
						ReferenceType eventSourceType;
						// Chooses the event's parent and reference type from the candidates; only
						// one of them is set for a given source type.
						SelectMethodReference(formEventsParent, viewEventsParent, null, customEventsParent, out eventParent, out eventSourceType, true);

						// Events whose parent is an Object reference keep their real display name
						// and get a display name accessor; all others use the ___(N\A)___ marker
						// and are matched by name under Analyzer.NotApplicableGuid.
						var unknownEvent = eventParent?.ReferenceType == ReferenceType.Object;
						var eventRef = this.EnsureReference(SFReferenceAs.EventMethod, eventParent, item, instance.SubFormGuid, instance.InstanceGuid, eventSourceType, Analyzer.NotApplicableGuid, instance.Name, unknownEvent ? instance.DisplayName : "___(N\\A)___");
						eventRef.NameReference = new Accessor<string>(() => { return instance.Name; }, value => { instance.Name = value; });
						if (unknownEvent)
							eventRef.DisplayNameReference = new Accessor<string>(() => { return instance.DisplayName; }, value => { instance.DisplayName = value; });
						// Rebind always copies both names, even when no display name accessor was
						// bound.
						eventRef.Rebind = (to) =>
						{
							instance.Name = to.Name;
							instance.DisplayName = to.DisplayName;
						};
						eventRef.Unbind = () =>
						{
							instance.Name = null;
							instance.DisplayName = null;
						};
					}
				}
			}

			// Properties and handlers are visited in every mode, after any reference work above.
			foreach (Property item2 in instance.Properties)
			{
				this.Visit(false, item2, ReferenceType.EventProperty, item, reference);
			}

			foreach (Handler item3 in instance.Handlers)
			{
				this.Visit(item3, item, reference);
			}
		}

		/// <summary>
		/// Handlers are identified by Guid with no names. Their properties, conditions, actions and
		/// optional function are visited in that order under the handler's own item.
		/// </summary>
		private void Visit(Handler instance, Item parentItem, Reference parentReference)
		{
			if (instance == null)
				throw new ArgumentNullException("instance");
			if (parentItem == null)
				throw new ArgumentNullException("parentItem");
			if (this.Mode == VisitorMode.GetReferences && parentReference == null)
				throw new ArgumentNullException("parentReference");

			this.Reset(instance);

			Item item;
			Reference reference;
			this.EnsureCurrentItemAndReference(instance, ReferenceType.Handler, instance.Guid, null, null, parentItem, parentReference, out item, out reference);

			foreach (Property item2 in instance.Properties)
			{
				this.Visit(false, item2, ReferenceType.HandlerProperty, item, reference);
			}

			foreach (Condition item3 in instance.Conditions)
			{
				this.Visit(item3, item, reference);
			}

			foreach (SourceCode.Forms.Authoring.Eventing.Action item4 in instance.Actions)
			{
				this.Visit(item4, item, reference);
			}

			if (instance.Function != null)
			{
				this.Visit(instance.Function, item, reference);
			}
		}
		#endregion
	}
}
#pragma warning restore 1591
