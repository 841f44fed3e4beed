/*
 * Walks the expressions, states, events and handlers of a form or view definition. In each mode it
 * builds an item tree through EnsureCurrentItemAndReference. A state collection is split so that
 * view states, and in Configure mode the form base state, have only their events visited first.
 * The remaining states are visited in full: their properties and events, then each rule event's
 * properties and handlers, then each handler's properties, conditions, actions and function. In
 * GetReferences mode, expressions and events also register ReferenceItems whose Accessor getters
 * and setters and whose Rebind and Unbind delegates read and write the authored object directly.
 * The shared _stateEvents map is keyed by state Guid; the state-collection visit creates each
 * state's entry, and the event visit writes into the entry for the event's state.
 */
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using System;
using System.Collections.Generic;
using fw = SourceCode.Framework;

namespace SourceCode.Forms.Utilities.Design
{
	using Property = SourceCode.Forms.Authoring.Property;
	using PropertyCollection = SourceCode.Forms.Authoring.PropertyCollection;

	public partial class SmartFormsAnalyzerResolver : IAnalyzer, IDisposable, IResolver
	{
		#region Visitor

		/// <summary>
		/// Visits a <see cref="PropertyExpression"/> instance.
		/// </summary>
		/// <param name="instance">The <see cref="PropertyExpression"/> instance being visited.</param>
		/// <param name="parentItem">The <see cref="Item"/> that encapulates the <paramref name="instance"/>.</param>
		/// <param name="parentReference">The <see cref="Reference"/> of the <paramref name="parentItem"/>.</param>
		/// <param name="getParentForExternalReference">A <see cref="Func{T1, T2, T3, T4, T5, TResult}"/> used to resolve the parent <see cref="Reference"/> for an external <see cref="Reference"/>.</param>
		/// <param name="onExpressionEnsured">A <see cref="Action{T1, T2, T3}"/> used to act on the ensured methods.</param>
		/// <param name="ensureReferences">A <see cref="Action{T1, T2, T3}"/> used to override the default behavior for ensuring references are populated when in <see cref="VisitorMode.GetReferences"/> mode.</param>
		private void Visit(PropertyExpression instance, Item parentItem, Reference parentReference, Func<ReferenceType, System.Guid, string, System.Guid, System.Guid, Reference> getParentForExternalReference = null, Action<Expression, Item, Reference> onExpressionEnsured = null, Action<Expression, Item, Reference> ensureReferences = null)
		{
			if (instance == null)
			{
				throw new ArgumentNullException("instance");
			}

			if (parentItem == null)
			{
				throw new ArgumentNullException("parentItem");
			}

			// parentReference is required only when collecting references; in other modes it may
			// be null and is passed on as is.
			if (Mode == VisitorMode.GetReferences && parentReference == null)
			{
				throw new ArgumentNullException("parentReference");
			}

			Reset(instance);

			// A missing SourceID is recorded as a validation error, but the item and reference are
			// still ensured below so that the error can be annotated on them before returning.
			if (String.IsNullOrEmpty(instance.SourceID))
			{
				var message = BuildValidationErrorMessage("SourceID", VALIDATION_REQUIRED_TOKEN);
				instance.Validation.AddState(fw.ValidationStatus.Error);
				instance.Validation.AddMessage(message);
			}

			Item item;
			Reference reference;

			EnsureCurrentItemAndReference(instance, ReferenceType.Expression, Guid.Empty, instance.NodeName, null, parentItem, parentReference, out item, out reference);

			// An invalid expression stops here, so none of its source, subform or instance
			// references are registered.
			if (instance.Validation.Status == fw.ValidationStatus.Error)
			{
				AnnotateParent(reference, ReferenceStatus.Error, item);
				return;
			}

			// Determines if external handler has overriden the references
			if (ensureReferences != null)
			{
				// When a caller supplies ensureReferences, it replaces all default handling: the
				// visit returns here in every mode, onExpressionEnsured is not called, and the
				// callback itself runs only in GetReferences mode.
				if (Mode == VisitorMode.GetReferences)
				{
					ensureReferences(instance, item, reference);
				}
				return;
			}

			// Unlike ensureReferences, this callback runs in every mode, before any default
			// reference handling.
			if (onExpressionEnsured != null)
			{
				onExpressionEnsured(instance, item, reference);
			}

			if (Mode == VisitorMode.GetReferences)
			{
				ReferenceItem subForm;
				ReferenceItem itemInstance;

				EnsureViewInstanceOrSubformReference(new SFReferenceAs(ReferenceType.Expression), item, instance.SourceSubFormGuid, instance.SourceInstanceGuid, out subForm, out itemInstance);

				// The subform and instance items are wired to the expression only when the
				// matching Guid is set; an Empty Guid leaves the returned item without accessors
				// or bind delegates.
				if (subForm != null && instance.SourceSubFormGuid != Guid.Empty)
				{
					subForm.GuidReference = new Accessor<System.Guid>(() => instance.SourceSubFormGuid, value =>
					{
						instance.SourceSubFormGuid = value;
					});

					subForm.Rebind = to =>
					{
						instance.SourceSubFormGuid = to.Guid;
					};

					subForm.Unbind = () =>
					{
						instance.SourceSubFormGuid = System.Guid.Empty;
					};
				}

				if (itemInstance != null && instance.SourceInstanceGuid != Guid.Empty)
				{
					itemInstance.GuidReference = new Accessor<System.Guid>(() => instance.SourceInstanceGuid, value =>
					{
						instance.SourceInstanceGuid = value;
					});

					itemInstance.Rebind = to =>
					{
						instance.SourceInstanceGuid = to.Guid;
					};

					itemInstance.Unbind = () =>
					{
						instance.SourceInstanceGuid = System.Guid.Empty;
					};
				}

				// SourceType is mapped to a reference type; Unknown skips all source reference
				// handling, so the expression then has only its own item.
				var type = GetReferenceType(instance.SourceType);

				if (type != ReferenceType.Unknown)
				{
					// The caller's resolver takes precedence; GetExpressionParentReference is used
					// when no resolver was passed or when it returns null.
					var getParentReferenceOnDemand = new Func<ReferenceType, System.Guid, string, System.Guid, System.Guid, Reference>((t, g, name, subFormGuid, instanceGuid) =>
					{
						Reference parentX = null;

						if (getParentForExternalReference != null)
						{
							parentX = getParentForExternalReference(t, g, name, subFormGuid, instanceGuid);
						}

						if (parentX == null)
							parentX = GetExpressionParentReference(t, subFormGuid, instanceGuid, item);

						return parentX;
					});

					// Fallback if attempting to resolve a Reference based on other properties, otherwise return the guid
					Reference sourceThroughFallbackReference = null;

					// Resolve the GUId
					System.Guid sourceGuid;
					// SourceID holds either a Guid or a name. If it parses, the name comes from
					// SourceName; otherwise SourceID itself is the name, so SourceID "Total" gives
					// sourceName "Total".
					var sourceName = Authoring.GuidHelper.TryParse(instance.SourceID, out sourceGuid) ? instance.SourceName : instance.SourceID;
					var sourceDisplayName = instance.SourceDisplayName;
					object sourceSubType = null;

					// Only system variables carry a subtype, which is the ExpressionType name; it
					// is later exposed through SubTypeReference.
					if (type == ReferenceType.SystemVariable)
					{
						sourceSubType = instance.ExpressionType.ToString();
					}

					// When the source path holds a control ID, the reference of that control is ensured first and used as the parent
					if (type == ReferenceType.ControlProperty &&
					    Authoring.GuidHelper.TryParse(instance.SourcePath, out Guid pathGuid))
                    {
						ReferenceItem referenceItem;
						// With a subform or instance scope the control reference is ensured from
						// those Guids; without one its parent is resolved on demand like any other
						// external source.
						if (instance.SourceInstanceGuid != Guid.Empty || instance.SourceSubFormGuid != Guid.Empty)
						{
							referenceItem = EnsureReference(out sourceThroughFallbackReference, SFReferenceAs.PropertyExpressionSource,
								item, instance.SourceSubFormGuid, instance.SourceInstanceGuid, ReferenceType.Control, pathGuid, instance.SourcePathName, instance.SourcePathDisplayName);
						}
						else
						{
							var controlParent = getParentReferenceOnDemand(ReferenceType.Control, pathGuid, instance.SourcePathName, instance.SourceSubFormGuid, instance.SourceInstanceGuid);
							referenceItem = EnsureReference(out sourceThroughFallbackReference, SFReferenceAs.PropertyExpressionSource,
								controlParent, item, ReferenceType.Control, pathGuid, instance.SourcePathName, instance.SourcePathDisplayName);
						}
						
						// The getter and setter re-parse SourcePath each time they run; the getter
						// yields Guid.Empty and the setter writes nothing once the path no longer
						// holds a Guid.
						referenceItem.GuidReference = new Accessor<System.Guid>(() =>
						{
							return Authoring.GuidHelper.TryParse(instance.SourcePath, out Guid g) ? g : Guid.Empty;
						}, value =>
						{
							if (Authoring.GuidHelper.TryParse(instance.SourcePath, out Guid g))
							{
								instance.SourcePath = value.ToString();
							}
						});
						referenceItem.NameReference = new Accessor<string>(() => instance.SourcePathName, to =>
						{
							instance.SourcePathName = to;
						});
						referenceItem.DisplayNameReference = new Accessor<string>(() => instance.SourcePathDisplayName, value =>
						{
							instance.SourcePathDisplayName = value;
						});
						
					}

					// Ensure the reference for the element that contains the reference
					Reference rootReference = sourceThroughFallbackReference ?? getParentReferenceOnDemand(type, sourceGuid, sourceName, instance.SourceSubFormGuid, instance.SourceInstanceGuid);
					// When the item's root and the resolved parent's context definition share a
					// Guid, the source lives in the same definition, so the subform and instance
					// scope is dropped. For example, both Guids equal G gives Empty; a null parent
					// or different Guids keeps the expression's own subform Guid.
					var rootSubFormGuid =
						(item?.Root?.Guid != null) && rootReference != null &&
						(rootReference.ContextDefinition?.Guid != null) &&
						item.Root.Guid == rootReference.ContextDefinition.Guid ?
							Guid.Empty :
							instance.SourceSubFormGuid;
					
					// Same test as above, applied to the instance Guid, so both scope Guids are
					// either kept together or dropped together.
					var rootInstanceGuid = (item?.Root?.Guid != null) && rootReference != null &&
					                       (rootReference.ContextDefinition?.Guid != null) &&
					                       item.Root.Guid == rootReference.ContextDefinition.Guid ?
						                             Guid.Empty :
						                             instance.SourceInstanceGuid;
					
					// For control properties rootReference is the control reference ensured above;
					// for every other type it is the on-demand parent.
					var itemReference = EnsureReference(
						SFReferenceAs.PropertyExpressionSource,
						rootReference, 
						item,
						rootSubFormGuid,
						rootInstanceGuid,
						type, sourceGuid, sourceName, sourceDisplayName, sourceSubType);
					

					// Like the path accessor, a Guid is written back only while SourceID currently
					// parses as a Guid, so name-based IDs are never turned into Guids through this
					// setter.
					itemReference.GuidReference = new Accessor<System.Guid>(() =>
					{
						return Authoring.GuidHelper.TryParse(instance.SourceID, out Guid g) ? g : Guid.Empty;
					}, value =>
					{
						if (Authoring.GuidHelper.TryParse(instance.SourceID, out Guid g))
						{
							instance.SourceID = value.ToString();
						}
					});

					// For name-based sources SourceID is the name, so renaming also rewrites
					// SourceID to keep both fields in step.
					itemReference.NameReference = new Accessor<string>(() => instance.SourceName, to =>
					{
						instance.SourceName = to;

						if (!Authoring.GuidHelper.TryParse(instance.SourceID, out Guid g))
						{
							instance.SourceID = to;
						}
					});

					itemReference.DisplayNameReference = new Accessor<string>(() => instance.SourceDisplayName, value =>
					{
						instance.SourceDisplayName = value;
					});

					if (sourceSubType != null)
					{
						itemReference.SubTypeReference = new Accessor<object>(() => instance.ExpressionType.ToString(), value =>
						{
							// A null or unparseable subtype sets the type to Unknown rather than
							// keeping the old value.
							var expressionType = ExpressionType.Unknown;
							// A null or unparseable subtype resets the expression to Unknown instead
							// of keeping the old type.
							if (value != null && EnumParser<ExpressionType>.TryParse(value.ToString(), true, out expressionType))
							{
								instance.ExpressionType = expressionType;
							}
							else
							{
								instance.ExpressionType = ExpressionType.Unknown;
							}
						});
					}

					// Rebind keeps the form of SourceID: a Guid ID takes the target's Guid and a
					// name ID takes the target's name.
					itemReference.Rebind = to =>
					{
						if (Authoring.GuidHelper.TryParse(instance.SourceID, out Guid g))
						{
							instance.SourceID = to.Guid.ToString();
						}
						else
						{
							instance.SourceID = to.Name;
						}

						// Name and display name are left unchanged when the target's name equals
						// this literal, the same one given below as the display name of non-object
						// event methods.
						if (!string.Equals(to.Name, "___(N\\A)___"))
						{
							instance.SourceName = to.Name;
						}

						if (!string.Equals(to.Name, "___(N\\A)___"))
						{
							instance.SourceDisplayName = to.DisplayName;
						}

						// Rebinding to a control property also moves the path to the target's
						// parent control, keeping the source and path consistent.
						if (to.ReferenceType == ReferenceType.ControlProperty && to.Parent != null)
						{
							instance.SourcePath = to.Parent.Guid.ToString();
							instance.SourcePathName = to.Parent.Name;
							instance.SourcePathDisplayName = to.Parent.DisplayName;
						}

						// A target with no subtype leaves ExpressionType as it was; an unparseable
						// one sets Unknown.
						if (to.SubType != null)
						{
							ExpressionType expressionType;
							if (!EnumParser<ExpressionType>.TryParse(to.SubType.ToString(), true, out expressionType))
							{
								expressionType = ExpressionType.Unknown;
							}

							instance.ExpressionType = expressionType;
						}
					};

					// Unbind clears every source and path field and resets the type, leaving the
					// expression with no source at all.
					itemReference.Unbind = () =>
					{
						instance.SourceID = null;
						instance.SourcePath = null;
						instance.SourcePathName = null;
						instance.SourcePathDisplayName = null;
						instance.SourceName = null;
						instance.SourceDisplayName = null;
						instance.ExpressionType = ExpressionType.Unknown;
					};
				}
			}
		}

		/// <summary>
		///  Visits a <see cref="ValueExpression"/> instance.
		/// </summary>
		/// <param name="instance">The <see cref="ValueExpression"/> instance being visited.</param>
		/// <param name="parentItem">The <see cref="Item"/> that encapulates the <paramref name="instance"/>.</param>
		/// <param name="parentReference">The <see cref="Reference"/> of the <paramref name="parentItem"/>.</param>
		/// <param name="getParentForExternalReference">Used to resolve the parent <see cref="Reference"/> for an external <see cref="Reference"/>.</param>
		/// <param name="onExpressionEnsured">Used to act on the ensured methods.</param>
		/// <param name="ensureReferences">Used to override the default behavior for ensuring references are populated when in <see cref="VisitorMode.GetReferences"/> mode.</param>
		private void Visit(ValueExpression instance, Item parentItem, Reference parentReference, Func<ReferenceType, System.Guid, string, System.Guid, System.Guid, Reference> getParentForExternalReference = null, Action<Expression, Item, Reference> onExpressionEnsured = null, Action<Expression, Item, Reference> ensureReferences = null)
		{
			// Unlike the property expression, a value expression needs no parentReference and has
			// no fields to validate; it only ensures its own item and passes all three callbacks
			// on to each child expression.
			if (instance == null)
			{
				throw new ArgumentNullException("instance");
			}

			if (parentItem == null)
			{
				throw new ArgumentNullException("parentItem");
			}

			Reset(instance);

			Item item;
			Reference reference;
			EnsureCurrentItemAndReference(instance, ReferenceType.Expression, Guid.Empty, instance.NodeName, null, parentItem, parentReference, out item, out reference);

			if (onExpressionEnsured != null)
			{
				onExpressionEnsured(instance, item, reference);
			}

			// Children go through the general Expression overload, so nested expressions get the
			// same resolver and callback overrides as their container.
			foreach (Expression expression in instance.Items)
			{
				Visit(expression, item, reference, getParentForExternalReference, onExpressionEnsured, ensureReferences);
			}
		}

		/// <summary>
		/// Visits a <see cref="StateCollection"/> instance.
		/// </summary>
		/// <param name="states">The <see cref="StateCollection"/> being visited.</param>
		/// <param name="parentItem">The <see cref="Item"/> that encapulates the <paramref name="states"/>.</param>
		/// <param name="parentReference">The <see cref="Reference"/> of the <paramref name="parentItem"/>.</param>
		private void Visit(
			StateCollection states,
			Item parentItem,
			Reference parentReference)
		{
			// States are split into two groups so that every event collection that must be
			// populated first is visited before any remaining state.
			var viewStates = new List<State>();
			var formStates = new List<State>();
			foreach (State state in states)
			{
				// initialize list to all instances of the state
				_stateEvents[state.Guid] = new Dictionary<Tuple<Guid, GlobalRule>, Event>();

				if (state.View != null)
				{
					// View states need to get evaluated first to populate the event collection
					viewStates.Add(state);
				}
				else if (state.Form != null && state.IsBase && Mode == VisitorMode.Configure)
				{
					// Form base state needs to get evaluated first to populate the event collection
					viewStates.Add(state);
				}
				else
				{
					formStates.Add(state);
				}
			}

			// First-group states have only their events visited, against the collection's parent,
			// so no State item is created and their state properties are not visited.
			foreach (State state in viewStates)
			{
				Visit(state.Events, parentItem, parentReference);
			}

			foreach (State state in formStates)
			{
				Visit(state, parentItem, parentReference);
			}
		}

		/// <summary>
		/// Visits a <see cref="State"/> instance.
		/// </summary>
		/// <param name="instance">The <see cref="State"/> being visited.</param>
		/// <param name="parentItem">The <see cref="Item"/> that encapulates the <paramref name="instance"/>.</param>
		/// <param name="parentReference">The <see cref="Reference"/> of the <paramref name="parentItem"/>.</param>
		private void Visit(
			State instance,
			Item parentItem,
			Reference parentReference)
		{
			if (instance == null)
			{
				throw new ArgumentNullException("instance");
			}

			if (parentItem == null)
			{
				throw new ArgumentNullException("parentItem");
			}

			if (Mode == VisitorMode.GetReferences && parentReference == null)
			{
				throw new ArgumentNullException("parentReference");
			}

			Reset(instance);

			Item item;
			Reference reference;
			EnsureCurrentItemAndReference(instance, ReferenceType.State, instance.Guid, null, instance.Name, parentItem, parentReference, out item, out reference);

			// State properties are visited before the events so that they sit under the state's
			// own item and reference.
			foreach (Authoring.Property property in instance.Properties)
			{
				Visit(false, property, ReferenceType.StateProperty, item, reference);
			}

			Visit(instance.Events, item, reference);
		}

		/// <summary>
		/// Visits a <see cref="EventCollection"/> instance.
		/// </summary>
		/// <param name="events">The <see cref="EventCollection"/> being visited.</param>
		/// <param name="parentItem">The <see cref="Item"/> that encapulates the <paramref name="events"/>.</param>
		/// <param name="parentReference">The <see cref="Reference"/> of the <paramref name="parentItem"/>.</param>
		private void Visit(
			EventCollection events,
			Item parentItem,
			Reference parentReference)
		{
			foreach (Event item in events)
			{
				// Only rule events are visited; in Configure mode, events marked as references are
				// also skipped, while GetReferences mode visits them too.
				if (item.EventType != EventType.Rule)
				{
					continue;
				}

				if (Mode == VisitorMode.GetReferences || (Mode == VisitorMode.Configure && item.IsReference == false))
				{
					Visit(item, parentItem, parentReference);
				}
			}
		}

		/// <summary>
		/// Visits a <see cref="Event"/> instance.
		/// </summary>
		/// <param name="instance">The <see cref="Event"/> being visited.</param>
		/// <param name="parentItem">The <see cref="Item"/> that encapulates the <paramref name="instance"/>.</param>
		/// <param name="parentReference">The <see cref="Reference"/> of the <paramref name="parentItem"/>.</param>
		private void Visit(
			Event instance,
			Item parentItem,
			Reference parentReference)
		{
			if (instance == null)
			{
				throw new ArgumentNullException("instance");
			}

			if (parentItem == null)
			{
				throw new ArgumentNullException("parentItem");
			}

			if (Mode == VisitorMode.GetReferences && parentReference == null)
			{
				throw new ArgumentNullException("parentReference");
			}

			Reset(instance);

			// Name and SourceGuid are both checked before returning, so an event missing both
			// carries two messages.
			if (String.IsNullOrEmpty(instance.Name))
			{
				var message = BuildValidationErrorMessage(NAME, VALIDATION_REQUIRED_TOKEN);
				instance.Validation.AddState(fw.ValidationStatus.Error);
				instance.Validation.AddMessage(message);
			}

			var sourceGuid = instance.SourceGuid;
			if (sourceGuid.Equals(System.Guid.Empty))
			{
				var message = BuildValidationErrorMessage("SourceGuid", VALIDATION_REQUIRED_TOKEN);
				instance.Validation.AddState(fw.ValidationStatus.Error);
				instance.Validation.AddMessage(message);
			}

			// Events are keyed by definition Guid plus their instance and subform scope; a later
			// event with the same key replaces the earlier one in the state's map.
			var globalRules = new GlobalRule(instance.InstanceGuid, instance.SubFormGuid, instance.SubFormInstanceGuid);
			var tplKey = new Tuple<Guid, GlobalRule>(instance.DefinitionGuid, globalRules);
			_stateEvents[instance.State.Guid][tplKey] = instance;
			PropertyCollection properties = new PropertyCollection(instance);

			// Only the runtime and its dependents require a rule name
			// Do not attempt to process to GetReferences mode for this property unless defined
			GetRuleName(instance, out var fallback, out var definitionGuid, false, authProp =>
			{
				if (string.Equals(authProp.Name, RULE_NAME_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase))
				{
					properties.Add(authProp.Name, authProp.Value, authProp.NameValue, authProp.DisplayValue);
				}

				if (string.Equals(authProp.Name, RULE_FRIENDLY_NAME_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase))
				{
					properties.Add(authProp.Name, authProp.Value, authProp.NameValue, authProp.DisplayValue);
				}
			});

			Item item;
			Reference reference;
			EnsureCurrentItemAndReference(instance, properties, ReferenceType.Event, instance.DefinitionGuid, fallback, definitionGuid, parentItem, parentReference, out item, out reference);

			// A validation error from the checks above stops the visit, so the event's properties
			// and handlers are not visited either.
			if (instance.Validation.Status == fw.ValidationStatus.Error)
			{
				AnnotateParent(reference, ReferenceStatus.Error, item);
				return;
			}

			if (Mode == VisitorMode.GetReferences)
			{
				ReferenceItem subForm;
				ReferenceItem itemInstance;
				EnsureViewInstanceOrSubformReference(new SFReferenceAs(ReferenceType.Event), item, instance.SubFormGuid, instance.InstanceGuid, out subForm, out itemInstance);

				// As with expressions, subform and instance items are wired only when the matching
				// Guid on the event is set.
				if (subForm != null && instance.SubFormGuid != Guid.Empty)
				{
					subForm.GuidReference = new Accessor<System.Guid>(() => instance.SubFormGuid, value =>
					{
						instance.SubFormGuid = value;
					});

					subForm.Rebind = to =>
					{
						instance.SubFormGuid = to.Guid;
					};

					subForm.Unbind = () =>
					{
						instance.SubFormGuid = System.Guid.Empty;
					};
				}

				if (itemInstance != null && instance.InstanceGuid != Guid.Empty)
				{
					itemInstance.GuidReference = new Accessor<System.Guid>(() => instance.InstanceGuid, value =>
					{
						instance.InstanceGuid = value;
					});

					itemInstance.Rebind = to =>
					{
						instance.InstanceGuid = to.Guid;
					};

					itemInstance.Unbind = () =>
					{
						instance.InstanceGuid = System.Guid.Empty;
					};
				}

				sourceGuid = instance.SourceGuid;

				if (!sourceGuid.Equals(System.Guid.Empty))
				{
					ReferenceType type = ReferenceType.Unknown;
					// Every unmapped source type adds a validation error, which makes the check
					// below annotate the parent and return.
					switch (instance.SourceType)
					{
						case EventSourceType.Form:
							type = ReferenceType.Form;
							break;
						case EventSourceType.View:
							type = ReferenceType.View;
							break;
						case EventSourceType.Control:
							type = ReferenceType.Control;
							break;
						case EventSourceType.ViewParameter:
							type = ReferenceType.ViewParameter;
							break;
						case EventSourceType.FormParameter:
							type = ReferenceType.FormParameter;
							break;
						case EventSourceType.Event:
							type = ReferenceType.Event;
							break;
						default:
							{
								var message = BuildValidationErrorMessage("SourceType", VALIDATION_REQUIRED_TOKEN);
								instance.Validation.AddState(fw.ValidationStatus.Error);
								instance.Validation.AddMessage(message);
							}
							break;
					}

					if (instance.Validation.Status == fw.ValidationStatus.Error)
					{
						AnnotateParent(reference, ReferenceStatus.Error, item);
						return;
					}

					// A source reference is registered only when the source is not the root
					// element itself and is not another event.
					if (reference != null && reference.Root.Guid != instance.SourceGuid)
					{
						if (type != ReferenceType.Event)
						{
							// The root is used as the parent only for an unscoped event; with a
							// subform or instance Guid the parent is null and the scope Guids are
							// passed instead.
							var eventSource = instance.InstanceGuid == Guid.Empty && instance.SubFormGuid == Guid.Empty ? reference.Root : null;
							var sourceElement = EnsureReference(SFReferenceAs.EventSource, eventSource, item, instance.SubFormGuid, instance.InstanceGuid, type, instance.SourceGuid, instance.SourceName, instance.SourceDisplayName);

							sourceElement.GuidReference = new Accessor<System.Guid>(() => instance.SourceGuid, value =>
							{
								instance.SourceGuid = value;
							});

							sourceElement.NameReference = new Accessor<string>(() => instance.SourceName, value =>
							{
								instance.SourceName = value;
							});

							sourceElement.DisplayNameReference = new Accessor<string>(() => instance.SourceDisplayName, value =>
							{
								instance.SourceDisplayName = value;
							});

							sourceElement.Rebind = to =>
							{
								instance.SourceGuid = to.Guid;
								instance.SourceName = to.Name;
								instance.SourceDisplayName = to.DisplayName;
							};

							sourceElement.Unbind = () =>
							{
								instance.SourceGuid = Guid.Empty;
								instance.SourceName = null;
								instance.SourceDisplayName = null;
							};
						}
					}

					// Ensure the source Form or View to ensure any custom methods it might include
					if (!instance.Name.Equals(WORKFLOW_SUBMIT, StringComparison.OrdinalIgnoreCase) &&
						(!(type == ReferenceType.Form || type == ReferenceType.View) || !instance.Name.Equals(CLOSED, StringComparison.OrdinalIgnoreCase)) &&
						(!(type == ReferenceType.Form || type == ReferenceType.View) || !instance.Name.Equals(SERVER_PRE_RENDER, StringComparison.OrdinalIgnoreCase)) &&
						type != ReferenceType.FormParameter && type != ReferenceType.ViewParameter && instance.SourceType != EventSourceType.Event)
					{
						Reference form = null;
						Reference view = null;
						Reference control = null;

						// Forms and views are looked up directly in the reference context;
						// controls go through GetGlobalRulesParentReference so that the subform
						// and instance scope is applied.
						if (type == ReferenceType.Form)
						{
							form = Analyzer.ReferenceContext.Get(type, instance.SourceGuid);
						}

						if (type == ReferenceType.View)
						{
							view = Analyzer.ReferenceContext.Get(type, instance.SourceGuid);
						}

						if (type == ReferenceType.Control)
						{
							control = GetGlobalRulesParentReference(type, instance.SourceGuid, instance.SubFormGuid, instance.InstanceGuid);
						}

						Reference target;
						ReferenceType methodType;
						// SelectMethodReference picks the target and method type. An Object target
						// gets the real display name and a display-name accessor; any other target
						// gets the literal and no display accessor.
						SelectMethodReference(form, view, null, control, out target, out methodType, true);
						var isObject = target != null && target.ReferenceType == ReferenceType.Object;
						var methodElement = EnsureReference(SFReferenceAs.EventMethod, target, item, instance.SubFormGuid, instance.InstanceGuid, methodType, Analyzer.NotApplicableGuid, instance.Name, isObject ? instance.DisplayName : "___(N\\A)___");
						methodElement.NameReference = new Accessor<string>(() => instance.Name, value =>
						{
							instance.Name = value;
						});

						if (isObject)
						{
							methodElement.DisplayNameReference = new Accessor<string>(() => instance.DisplayName, value =>
							{
								instance.DisplayName = value;
							});
						}

						// Rebind always copies both name and display name, even when no
						// display-name accessor was registered.
						methodElement.Rebind = to =>
						{
							instance.Name = to.Name;
							instance.DisplayName = to.DisplayName;
						};

						methodElement.Unbind = () =>
						{
							instance.Name = null;
							instance.DisplayName = null;
						};
					}
				}
			}

			// Properties and handlers are visited in every mode, after any reference registration
			// for the event itself.
			foreach (Authoring.Property property in instance.Properties)
			{
				Visit(false, property, ReferenceType.EventProperty, item, reference);
			}

			foreach (Handler handler in instance.Handlers)
			{
				Visit(handler, item, reference);
			}
		}

		/// <summary>
		/// Visits a <see cref="Handler"/> instance.
		/// </summary>
		/// <param name="instance">The <see cref="Handler"/> being visited.</param>
		/// <param name="parentItem">The <see cref="Item"/> that encapulates the <paramref name="instance"/>.</param>
		/// <param name="parentReference">The <see cref="Reference"/> of the <paramref name="parentItem"/>.</param>
		private void Visit(
			Handler instance,
			Item parentItem,
			Reference parentReference)
		{
			if (instance == null)
			{
				throw new ArgumentNullException("instance");
			}

			if (parentItem == null)
			{
				throw new ArgumentNullException("parentItem");
			}

			if (Mode == VisitorMode.GetReferences && parentReference == null)
			{
				throw new ArgumentNullException("parentReference");
			}

			Reset(instance);

			Item item;
			Reference reference;
			// A handler's item is keyed by its own Guid, and its children are visited in a fixed
			// order: properties, conditions, actions, then the optional function.
			EnsureCurrentItemAndReference(instance, ReferenceType.Handler, instance.Guid, null, null, parentItem, parentReference, out item, out reference);

			foreach (Authoring.Property property in instance.Properties)
			{
				Visit(false, property, ReferenceType.HandlerProperty, item, reference);
			}

			foreach (Condition condition in instance.Conditions)
			{
				Visit(condition, item, reference);
			}

			foreach (Authoring.Eventing.Action action in instance.Actions)
			{
				Visit(action, item, reference);
			}

			// A null function is allowed and is simply not visited, unlike the null arguments
			// rejected above.
			if (instance.Function != null)
			{
				Visit(instance.Function, item, reference);
			}
		}

		#endregion
	}
}
