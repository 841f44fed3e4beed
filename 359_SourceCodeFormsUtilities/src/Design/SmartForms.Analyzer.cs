/*
 * Walks a form definition and its parameters, panels, areas and area items, building an item and a
 * reference for each through EnsureCurrentItemAndReference, recording missing names as validation
 * errors and marking them on the parent. Helpers resolve the form or view behind a reference, the
 * form or view a subform action opens, matching state events and scoped parent references, all
 * through Analyzer.ReferenceContext. Control analyzers are cached per control type name, and their
 * resolver and annotator roles are registered on first use. Visit(Form) stores the root reference
 * before visiting its children, because area items below attach their view instance references to
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Framework;
using SourceCode.Framework.Serialization;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Eventing.Rules;
using SourceCode.Forms.Management;
using SourceCode.HostClientAPI;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using FormParameter = SourceCode.Forms.Authoring.FormParameter;
using IBaseNamedObject = SourceCode.Forms.Authoring.IBaseNamedObject;
using IStateContainer = SourceCode.Forms.Authoring.Eventing.IStateContainer;
using View = SourceCode.Forms.Authoring.View;

namespace SourceCode.Forms.Utilities.Design
{
	using Property = SourceCode.Forms.Authoring.Property;
	using PropertyCollection = SourceCode.Forms.Authoring.PropertyCollection;

	public partial class SmartFormsAnalyzerResolver : IResolver, IAnalyzer, IDisposable
	{
		/// <summary>
		/// Gets the expression container.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <returns>The form or the view.</returns>
		/// <exception cref="System.ArgumentNullException">item</exception>
		private IExpressionContainer GetExpressionContainer(Item item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			// Stays null when the root target is neither a Form nor a View, so callers get null
			// rather than an exception in that case.
			IExpressionContainer result = null;

			// Only the root of the item tree is inspected, and the Form cast is tried before the
			// View cast.
			var form = item.Root.Target as Form;

			if (form != null)
			{
				result = form;
			}
			else
			{
				var view = item.Root.Target as View;
				if (view != null)
				{
					result = view;
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the control resolver.
		/// </summary>
		/// <param name="controlTypeName">Type name of the control.</param>
		/// <returns>The control resolver.</returns>
		private ControlAnalyzer GetControlAnalyzer(string controlTypeName)
		{
			// The cache is created lazily on the first lookup.
			if (this._controlAnalyzers == null)
			{
				this._controlAnalyzers = new Dictionary<string, ControlAnalyzer>();
			}

			// A cache hit skips the provider entirely; the cached entry may be the shared default
			// analyzer, stored under this type name by an earlier call.
			if (!this._controlAnalyzers.TryGetValue(controlTypeName, out var result))
			{
				// A provider-supplied analyzer is initialized here, before it is cached, so its
				// resolver and annotator registrations happen the first time its type name is
				// requested.
				result = this.ControlAnalyzerProvider.GetControlResolver(controlTypeName);

				if (result != null)
				{
					this.InitializeControlAnalyzer(result);
				}
			}

			// Reached when the provider returned null for a name not yet cached; cached entries
			// are never null.
			if (result == null)
			{
				// One default analyzer is shared by every type name the provider doesn't know, and
				// it is created and initialized only when first needed.
				if (this._defaultControlAnalyzer == null)
				{
					this._defaultControlAnalyzer = new ControlAnalyzer();
					this.InitializeControlAnalyzer(this._defaultControlAnalyzer);
				}

				result = this._defaultControlAnalyzer;
			}

			// Storing the result, the default included, means later lookups for the same name
			// never consult the provider again. Example: two calls with an unknown name "X" call
			// the provider once, and both return the same default instance.
			this._controlAnalyzers[controlTypeName] = result;
			return result;
		}

		/// <summary>
		/// Initializes the control analyzer.
		/// </summary>
		/// <param name="controlAnalyzer">The control analyzer.</param>
		/// <exception cref="System.ArgumentNullException">controlAnalyzer</exception>
		private void InitializeControlAnalyzer(ControlAnalyzer controlAnalyzer)
		{
			if (controlAnalyzer == null)
				throw new ArgumentNullException("controlAnalyzer");

			// The analyzer receives this resolver first; the two optional roles below are then
			// checked separately, so one analyzer may be registered as both a resolver and an
			// annotator.
			controlAnalyzer.Initialize(this);

			{
				// An analyzer that also resolves references is initialized against the shared
				// Analyzer and registered for each supported type in both ResolverTypes and
				// ResolverInstances; a later registration for the same type overwrites an earlier
				// one.
				var resolver = controlAnalyzer as IResolver;

				if (resolver != null)
				{
					resolver.Initialize(this.Analyzer);

					// A null or empty list of supported types registers nothing.
					var types = resolver.GetSupportedTypes()?.ToList();

					if (types != null && types.Count > 0)
					{
						var resolverType = resolver.GetType();

						foreach (var type in types)
						{
							this.Analyzer.ResolverTypes[type] = resolverType;
							this.Analyzer.ResolverInstances[type] = resolver;
						}
					}
				}
			}

			{
				// Annotators go into this resolver's own map keyed by type, created lazily; as
				// with resolvers, the last analyzer to claim a type wins.
				var annotator = controlAnalyzer as IAnalyzer;

				if (annotator != null)
				{
					var types = annotator.GetSupportedTypes()?.ToList();

					if (types != null && types.Count > 0)
					{
						if (this._controlAnnotators == null)
						{
							this._controlAnnotators = new Dictionary<Type, IAnalyzer>();
						}

						foreach (var type in types)
						{
							this._controlAnnotators[type] = annotator;
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the view instance.
		/// </summary>
		/// <param name="reference">The reference.</param>
		/// <param name="item">The item.</param>
		/// <returns>The view instance.</returns>
		private View GetViewInstance(Reference reference, out AreaItem item)
		{
			// Only a parent of type Form or SubForm can yield the hosting form; any other parent,
			// or no parent, ends with null and item set to null.
			Form form = null;

			if (reference.Parent != null)
			{
				if (reference.Parent.ReferenceType == ReferenceType.Form)
				{
					form = this.GetFormDefinition(reference.Parent.Guid, reference.Parent.Name);
				}
				else if (reference.Parent.ReferenceType == ReferenceType.SubForm)
				{
					// For a subform parent, GetSubItem finds the definition the subform action
					// opens; if that is a view, the cast gives null.
					form = this.GetSubItem(reference.Parent) as Form;
				}
			}

			if (form != null)
			{
				// Searches every panel and area for the area item whose Guid equals the
				// reference's Guid; a match whose view definition can't be loaded is skipped and
				// the search continues.
				foreach (Panel panel in form.Panels)
				{
					foreach (Area area in panel.Areas)
					{
						foreach (AreaItem areaItem in area.Items)
						{
							if (areaItem.Guid == reference.Guid)
							{
								var viewInstance = this.GetViewDefinition(areaItem.ViewGuid, areaItem.ViewName);

								if (viewInstance != null)
								{
									item = areaItem;
									return viewInstance;
								}
							}
						}
					}
				}
			}

			// The out parameter is always assigned, null on failure, so a caller can discard it,
			// as GetSubItem does.
			item = null;
			return null;
		}

		/// <summary>
		/// Gets the sub item.
		/// </summary>
		/// <param name="reference">The reference.</param>
		/// <returns>The sub item.</returns>
		private IBaseNamedObject GetSubItem(Reference reference)
		{
			// Resolves what a subform reference opens by finding the action that launches it in
			// the parent container's first state.
			IStateContainer container = null;

			if (reference.Parent != null)
			{
				if (reference.Parent != null && reference.Parent.ReferenceType == ReferenceType.View)
				{
					var view = this.GetViewDefinition(reference.Parent.Guid, reference.Parent.Name);
					if (view != null)
					{
						container = view;
					}
				}
				else if (reference.Parent.ReferenceType == ReferenceType.Form)
				{
					var form = this.GetFormDefinition(reference.Parent.Guid, reference.Parent.Name);
					if (form != null)
					{
						container = form;
					}
				}
				else if (reference.Parent.ReferenceType == ReferenceType.ViewInstance)
				{
					// A view instance parent resolves to the view placed in that area item; the
					// area item itself isn't needed here.
					container = this.GetViewInstance(reference.Parent, out _);
				}
			}

			// Only States[0] is searched, and a container without states yields null.
			if (container != null && container.States.Count > 0)
			{
				// The lambdas passed to FindSubActions accept any action and select actions whose
				// SubFormGuid equals the reference's Guid; only the first result is used.
				var actions = container.States[0].FindSubActions((action) => true, (action) => action.SubFormGuid == reference.Guid);

				if (actions != null && actions.Count > 0)
				{
					var action = actions[0];
					// A form ID takes precedence: the view ID property is read only when no form
					// ID is present, and if neither is set the result is null. Definitions are
					// then fetched by Guid alone, with a null name.
					var formID = action.Properties.GetGuid(FORM_ID_PROPERTY_NAME, Guid.Empty);
					var viewID = Guid.Empty;

					if (formID == Guid.Empty)
					{
						viewID = action.Properties.GetGuid(VIEW_ID_PROPERTY_NAME, Guid.Empty);
					}

					if (formID != Guid.Empty)
					{
						return this.GetFormDefinition(formID, null);
					}
					else if (viewID != Guid.Empty)
					{
						return this.GetViewDefinition(viewID, null);
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the view instance.
		/// </summary>
		/// <param name="form">The form.</param>
		/// <param name="instanceGuid">The instance GUID.</param>
		/// <returns>The view instance.</returns>
		private AreaItem GetViewInstance(Form form, Guid instanceGuid)
		{
			// Linear search that returns the first area item with this Guid, or null; unlike the
			// other overload, it loads no view definition.
			foreach (Panel panel in form.Panels)
			{
				foreach (Area area in panel.Areas)
				{
					foreach (AreaItem areaItem in area.Items)
					{
						if (areaItem.Guid == instanceGuid)
						{
							return areaItem;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the global rules parent reference.
		/// </summary>
		/// <param name="parentReference">The parent reference.</param>
		/// <param name="type">The type.</param>
		/// <param name="name">The name.</param>
		/// <param name="subFormGuid">The sub form GUID.</param>
		/// <param name="instanceGuid">The instance GUID.</param>
		/// <returns>The global rules parent reference.</returns>
		private Reference GetGlobalRulesParentReference(Reference parentReference, ReferenceTypeBase type, string name, Guid subFormGuid, Guid instanceGuid)
		{
			// A null or empty name short-circuits to null before any lookup.
			if (string.IsNullOrEmpty(name))
				return null;

			Reference globalRulesParentReference = null;

			// A direct lookup by parent, type and name wins outright; the instance and subform
			// Guids are used only when it finds nothing.
			var grandParentReference = this.Analyzer.ReferenceContext.Get(parentReference, type, name);

			if (grandParentReference != null)
				return grandParentReference;

			// Each scoped lookup below goes through the scope reference's ContextDefinition when
			// it has one, and otherwise through the scope reference itself.
			if (!instanceGuid.Equals(Guid.Empty))
			{
				// sub form or sub view in a custom view

				if (!subFormGuid.Equals(Guid.Empty))
				{
					globalRulesParentReference = this.Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, instanceGuid, subFormGuid);
					grandParentReference = this.Analyzer.ReferenceContext.Get(globalRulesParentReference?.ContextDefinition ?? globalRulesParentReference, type, name, subFormGuid, instanceGuid);
				}

				// Also reached when the subform-scoped view instance lookup found nothing, so a
				// nonempty subformGuid still falls back to the instance alone.
				if (globalRulesParentReference == null)
				{
					// custom view in form only
					globalRulesParentReference = this.Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, instanceGuid);
					grandParentReference = this.Analyzer.ReferenceContext.Get(globalRulesParentReference?.ContextDefinition ?? globalRulesParentReference, type, name, instanceGuid);
				}
			}
			else if (!subFormGuid.Equals(Guid.Empty))
			{
				// With only a subform Guid, the subform reference is the scope for the name
				// lookup.
				globalRulesParentReference = this.Analyzer.ReferenceContext.Get(ReferenceType.SubForm, subFormGuid);
				grandParentReference = this.Analyzer.ReferenceContext.Get(globalRulesParentReference?.ContextDefinition ?? globalRulesParentReference, type, name, subFormGuid);
			}

			// Null when both Guids are empty and the direct lookup failed, or when every scoped
			// lookup failed.
			return grandParentReference;
		}

		/// <summary>
		/// Gets the global rules parent reference.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="guid">The GUID.</param>
		/// <param name="subFormGuid">The sub form GUID.</param>
		/// <param name="instanceGuid">The instance GUID.</param>
		/// <returns>The global rules parent reference.</returns>
		private Reference GetGlobalRulesParentReference(ReferenceTypeBase type, Guid guid, Guid subFormGuid, Guid instanceGuid)
		{
			// An empty Guid identifies nothing, so null is returned at once.
			if (guid.Equals(Guid.Empty))
				return null;

			Reference grandParentReference = null;

			// The most specific scope is tried first: subform plus instance, then the instance
			// alone. With only a subform Guid, or with neither Guid, a single lookup is made at
			// that scope.
			if (!instanceGuid.Equals(Guid.Empty))
			{
				// sub form or sub view in a custom view
				if (!subFormGuid.Equals(Guid.Empty))
				{
					grandParentReference = this.Analyzer.ReferenceContext.Get(type, guid, subFormGuid, instanceGuid);
				}

				if (grandParentReference == null)
				{
					// custom view in form only
					grandParentReference = this.Analyzer.ReferenceContext.Get(type, guid, instanceGuid);
				}
			}
			else if (!subFormGuid.Equals(Guid.Empty))
			{
				grandParentReference = this.Analyzer.ReferenceContext.Get(type, guid, subFormGuid);
			}
			else
			{
				grandParentReference = this.Analyzer.ReferenceContext.Get(type, guid);
			}

			if (grandParentReference == null)
			{
				// Make sure the references we resolved earlier bellong to this view/form. 
				if (!instanceGuid.Equals(Guid.Empty) || !subFormGuid.Equals(Guid.Empty))
				{
					var parentReference = this.Analyzer.ReferenceContext.Get(type, guid);

					if (parentReference != null && parentReference.Root != null)
					{
						// We found another view instance with the same guid but on another view/form
						if (!subFormGuid.Equals(Guid.Empty))
						{
							// The subform check runs first; if it fails, the view instance check
							// still gets a chance.
							var subFormReference = this.Analyzer.ReferenceContext.Get(ReferenceType.SubForm, subFormGuid);
							if (subFormReference != null && subFormReference.ContextDefinition != null && subFormReference.ContextDefinition.Root != null
								&& subFormReference.ContextDefinition.Root.Guid == parentReference.Root.Guid)
							{
								return parentReference;
							}
						}

						if (!instanceGuid.Equals(Guid.Empty))
						{
							var viewInstanceReference = this.Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, instanceGuid);
							if (viewInstanceReference != null && viewInstanceReference.ContextDefinition != null && viewInstanceReference.ContextDefinition.Root != null
								&& viewInstanceReference.ContextDefinition.Root.Guid == parentReference.Root.Guid)
							{
								return parentReference;
							}
						}
					}
				}
			}

			return grandParentReference;
		}

		/// <summary>
		/// Gets the view instance or sub form reference.
		/// </summary>
		/// <param name="subFormGuid">The sub form GUID.</param>
		/// <param name="viewInstanceGuid">The view instance GUID.</param>
		/// <returns>The reference.</returns>
		private Reference GetViewInstanceOrSubFormReferenceFromReferenceContext(Guid subFormGuid, Guid viewInstanceGuid)
		{
			// Finds the reference that scopes a nested pair: a view instance inside a subform, or
			// a subform inside a view instance.
			Reference parentReferenceCandidate = null;

			if (!subFormGuid.Equals(Guid.Empty) && !viewInstanceGuid.Equals(Guid.Empty))
			{
				// Each side is looked up scoped by the other Guid first, then unscoped.
				var subFormReference = this.Analyzer.ReferenceContext.Get(ReferenceType.SubForm, subFormGuid, viewInstanceGuid) ?? this.Analyzer.ReferenceContext.Get(ReferenceType.SubForm, subFormGuid);
				var viewInstanceReference = this.Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, viewInstanceGuid, subFormGuid) ?? this.Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, viewInstanceGuid);

				if (subFormReference != null && viewInstanceReference != null)
				{
					// Whichever reference is a child of the other becomes the candidate: a view
					// instance among the subform's children returns the view instance, otherwise
					// the subform. If neither contains the other, the fallbacks below run.
					var viewInsideSubViewInstanceCase = subFormReference.Children.Contains(viewInstanceReference);
					var subFormInViewInstanceCase = viewInstanceReference.Children.Contains(subFormReference);

					if (viewInsideSubViewInstanceCase || subFormInViewInstanceCase)
						parentReferenceCandidate = viewInsideSubViewInstanceCase ? viewInstanceReference : subFormReference;
				}
			}

			// The fallbacks prefer a subform over a view instance, and each passes the other Guid,
			// which may be empty, as its scope.
			if (parentReferenceCandidate == null && !subFormGuid.Equals(Guid.Empty))
			{
				// If not resolved yet, see if it's a subform
				parentReferenceCandidate = this.Analyzer.ReferenceContext.Get(ReferenceType.SubForm, subFormGuid, viewInstanceGuid);
			}

			if (parentReferenceCandidate == null && !viewInstanceGuid.Equals(Guid.Empty))
			{
				// See if it's a view instance
				parentReferenceCandidate = this.Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, viewInstanceGuid, subFormGuid);
			}

			return parentReferenceCandidate;
		}

		/// <summary>
		/// Determines whether [is global reference type] [the specified type].
		/// </summary>
		/// <param name="type">The type.</param>
		/// <returns>
		///   <c>true</c> if [is global reference type] [the specified type]; otherwise, <c>false</c>.
		/// </returns>
		private bool IsGlobalReferenceType(ReferenceTypeBase type)
		{
			// Nine reference types count as global; every other type returns false.
			if (type == ReferenceType.ControlType ||
				type == ReferenceType.EnvironmentField ||
				type == ReferenceType.Form ||
				type == ReferenceType.Function ||
				type == ReferenceType.Object ||
				type == ReferenceType.SystemVariable ||
				type == ReferenceType.Theme ||
				type == ReferenceType.View ||
				type == ReferenceType.ValidationPattern)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Gets the sub form actions.
		/// </summary>
		/// <param name="container">The container.</param>
		/// <returns>The sub form actions.</returns>
		/// <exception cref="System.ArgumentNullException">container</exception>
		private List<SourceCode.Forms.Authoring.Eventing.Action> GetSubFormActions(IStateContainer container)
		{
			if (container == null)
				throw new ArgumentNullException("container");

			// Keeps one action for each distinct combination of SubFormGuid, InstanceGuid and
			// SubFormInstanceGuid, namely the first one seen; the duplicate check scans the list
			// linearly.
			var results = new List<SourceCode.Forms.Authoring.Eventing.Action>();

			container.States.FindSubActions(
				(action) =>
				{
					var found = false;

					foreach (var instance in results)
					{
						if (instance.SubFormGuid == action.SubFormGuid &&
							instance.InstanceGuid == action.InstanceGuid &&
							instance.SubFormInstanceGuid == action.SubFormInstanceGuid)
						{
							found = true;
							break;
						}
					}

					if (!found)
					{
						results.Add(action);
					}

					// The lambda fills results as a side effect and returns false; the return
					// value of FindSubActions is discarded.
					return false;
				});

			return results;
		}

		/// <summary>
		/// Gets the event.
		/// </summary>
		/// <param name="state">The state.</param>
		/// <param name="definitionGuid">The definition GUID.</param>
		/// <param name="instanceGuid">The instance GUID.</param>
		/// <param name="subFormGuid">The sub form GUID.</param>
		/// <returns>The event.</returns>
		/// <exception cref="System.ArgumentNullException">state</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">definitionGuid</exception>
		private Event GetEvent(SourceCode.Forms.Authoring.Eventing.State state, Guid definitionGuid, Guid instanceGuid, Guid subFormGuid)
		{
			if (state == null)
				throw new ArgumentNullException("state");

			if (definitionGuid == Guid.Empty)
				throw new ArgumentOutOfRangeException("definitionGuid");

			Event e = null;

			IDictionary<Tuple<Guid, GlobalRule>, Event> events;

			// Events are cached per state Guid under a key made of the definition Guid and a
			// GlobalRule built from the instance and subform Guids, with an empty subform instance
			// Guid.
			var instance = new GlobalRule(instanceGuid, subFormGuid, Guid.Empty);

			// When the state already has a cache entry but this key is missing, the state's events
			// are scanned for the first non-Unknown event matching the definition, instance,
			// subform and subform instance Guids, and the hit is cached.
			if (this._stateEvents.TryGetValue(state.Guid, out events))
			{
				if (!events.TryGetValue(new Tuple<Guid, GlobalRule>(definitionGuid, instance), out e))
				{
					foreach (Event evt in state.Events)
					{
						if (evt.EventType != EventType.Unknown &&
							evt.DefinitionGuid == definitionGuid &&
							evt.InstanceGuid == instance.InstanceGuid &&
							evt.SubFormGuid == instance.SubFormGuid &&
							evt.SubFormInstanceGuid == instance.SubFormInstanceGuid)
						{
							var key = new Tuple<Guid, GlobalRule>(evt.DefinitionGuid, instance);
							this._stateEvents[state.Guid][key] = evt;
							e = evt;
							break;
						}
					}
				}
			}

			// A miss is recorded as a null entry under the same key.
			if (e == null)
			{
				var key = new Tuple<Guid, GlobalRule>(definitionGuid, instance);
				this._stateEvents[state.Guid][key] = null;
			}

			return e;
		}

		/// <summary>
		/// Gets the rule name and friendly name of the specified event.
		/// </summary>
		/// <param name="evt">The event.</param>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">The friendly name.</param>
		/// <param name="regeneratefriendlyName">Regenerate friendly name.</param>
		/// <param name="onProperty">On property delegate.</param>
		/// <exception cref="ArgumentNullException">evt</exception>
		private void GetRuleName(Event evt, out string name, out string friendlyName, bool regeneratefriendlyName = false, Action<Property> onProperty = null)
		{
			if (evt == null)
				throw new ArgumentNullException("evt");

			name = null;
			friendlyName = null;

			// Every property is passed to onProperty, even after both names are found. Names match
			// ignoring case, and with duplicates the last value wins.
			foreach (Property prop in evt.Properties)
			{
				if (string.Equals(prop.Name, RULE_NAME_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase))
				{
					name = prop.Value;
				}

				if (string.Equals(prop.Name, RULE_FRIENDLY_NAME_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase))
				{
					friendlyName = prop.Value;
				}

				if (onProperty != null)
				{
					onProperty(prop);
				}
			}

			// Regeneration happens at most once per event Guid while that Guid stays in the set;
			// later requests keep the friendly name read from the properties.
			if (regeneratefriendlyName)
			{
				if (this._eventGuidsFriendlyNameRegenerated == null)
				{
					this._eventGuidsFriendlyNameRegenerated = new HashSet<Guid>();
				}

				// The Guid is recorded before the call, so an event whose regeneration throws is
				// not retried, and on failure friendlyName keeps its property value.
				if (!this._eventGuidsFriendlyNameRegenerated.Contains(evt.Guid))
				{
					this._eventGuidsFriendlyNameRegenerated.Add(evt.Guid);

					try
					{
						friendlyName = this.RuleHelper.GetEventFriendlyName(evt, false);
					}
					catch
					{
						// ignore any issues and keep going
					}
				}
			}
		}

		/// <summary>
		/// Visits the specified instance.
		/// </summary>
		/// <param name="instance">The instance.</param>
		/// <exception cref="System.ArgumentNullException">instance</exception>
		private void Visit(Form instance)
		{
			if (instance == null)
				throw new ArgumentNullException("instance");

			Reset(instance);

			// A missing name marks the form as an error, but the walk continues, so its children
			// are still visited and referenced.
			if (string.IsNullOrEmpty(instance.Name))
			{
				var message = BuildValidationErrorMessage(NAME, VALIDATION_REQUIRED_TOKEN);
				instance.Validation.AddState(ValidationStatus.Error);
				instance.Validation.AddMessage(message);
			}

			this.EnsureControlForInstance(instance);

			Item item;
			Reference reference;

			// ReferenceType.Form is passed twice and there is no parent item or reference, so the
			// form becomes the root of the tree.
			this.EnsureCurrentItemAndReference(instance, ReferenceType.Form, ReferenceType.Form, instance.Guid, instance.Name, instance.DisplayName, null, null, out item, out reference);

			// Set before any child is visited, because area items below attach their view instance
			// references to this root.
			this._rootReference = reference;

			if (instance.Validation.Status == ValidationStatus.Error)
			{
				this.AnnotateParent(reference, ReferenceStatus.Error, item);
			}

			this.Analyzer.EnsureCache(instance, instance.Guid, instance.Name);

			// The theme reference is created only in GetReferences mode; its accessors read and
			// write instance.Theme directly, so renaming or unbinding the theme edits the form.
			if (this.Mode == VisitorMode.GetReferences && !string.IsNullOrEmpty(instance.Theme))
			{
				var themeReference = this.EnsureReference(SFReferenceAs.FormTheme, item, ReferenceType.Theme, Guid.Empty, instance.Theme, null);

				themeReference.NameReference = new Accessor<string>(
					() => { return instance.Theme; },
					(value) => { instance.Theme = value; });

				themeReference.Unbind = () => { instance.Theme = null; };
			}

			// Children are visited in a fixed order: parameters, controls, panels, expressions,
			// validation groups and finally the states.
			foreach (FormParameter parameter in instance.Parameters)
			{
				this.Visit(parameter, item, reference);
			}

			foreach (Control control in instance.Controls)
			{
				this.Visit(control, item, reference);
			}

			// Panels
			foreach (Panel panel in instance.Panels)
			{
				this.Visit(panel, item, reference);
			}

			// Expressions
			foreach (ControlExpression expression in instance.Expressions)
			{
				this.Visit(expression, item, reference);
			}

			// Validation Groups
			foreach (ValidationGroup validationGroup in instance.ValidationGroups)
			{
				this.Visit(validationGroup, item, reference);
			}

			// State
			this.Visit(instance.States, item, reference);
		}

		/// <summary>
		/// Visits the specified instance.
		/// </summary>
		/// <param name="instance">The instance.</param>
		/// <param name="parentItem">The parent item.</param>
		/// <param name="parentReference">The parent reference.</param>
		/// <exception cref="System.ArgumentNullException">
		/// instance
		/// or
		/// parentItem
		/// or
		/// parentReference
		/// </exception>
		private void Visit(FormParameter instance, Item parentItem, Reference parentReference)
		{
			if (instance == null)
				throw new ArgumentNullException("instance");

			if (parentItem == null)
				throw new ArgumentNullException("parentItem");

			// parentReference may be null in modes other than GetReferences, while parentItem is
			// always required; the other child visits use the same checks.
			if (this.Mode == VisitorMode.GetReferences && parentReference == null)
				throw new ArgumentNullException("parentReference");

			Reset(instance);

			// A parameter has no children, so after validation only its own item and reference are
			// created.
			if (string.IsNullOrEmpty(instance.Name))
			{
				var message = BuildValidationErrorMessage("Name", VALIDATION_REQUIRED_TOKEN);
				instance.Validation.AddState(ValidationStatus.Error);
				instance.Validation.AddMessage(message);
			}

			Item item;
			Reference reference;

			this.EnsureCurrentItemAndReference(instance, ReferenceType.FormParameter, instance.Guid, instance.Name, instance.DisplayName, parentItem, parentReference, out item, out reference);

			if (instance.Validation.Status == ValidationStatus.Error)
			{
				this.AnnotateParent(reference, ReferenceStatus.Error, item);
			}
		}

		/// <summary>
		/// Visits the specified instance.
		/// </summary>
		/// <param name="instance">The instance.</param>
		/// <param name="parentItem">The parent item.</param>
		/// <param name="parentReference">The parent reference.</param>
		/// <exception cref="System.ArgumentNullException">
		/// instance
		/// or
		/// parentItem
		/// or
		/// parentReference
		/// </exception>
		private void Visit(Panel instance, Item parentItem, Reference parentReference)
		{
			if (instance == null)
				throw new ArgumentNullException("instance");

			if (parentItem == null)
				throw new ArgumentNullException("parentItem");

			if (this.Mode == VisitorMode.GetReferences && parentReference == null)
				throw new ArgumentNullException("parentReference");

			Reset(instance);

			// Unlike forms and parameters, a panel is in error only for a null name; an empty
			// string passes.
			if (instance.Name == null)
			{
				var message = BuildValidationErrorMessage("Name", VALIDATION_REQUIRED_TOKEN);
				instance.Validation.AddState(ValidationStatus.Error);
				instance.Validation.AddMessage(message);
			}

			this.EnsureControlForInstance(instance);

			// The form's control with the panel's Guid gets the panel's name in both its Name and
			// its name property. This runs before the error check, so a null name is copied too.
			var control = instance.Form.Controls[instance.Guid];
			control.Name = instance.Name;
			control.Properties[CONTROL_NAME_PROPERTY_NAME] = instance.Name;

			Item item;
			Reference reference;

			this.EnsureCurrentItemAndReference(instance, ReferenceType.Panel, instance.Guid, instance.Name, instance.DisplayName, parentItem, parentReference, out item, out reference);

			// An invalid panel returns early and its areas are not visited, unlike a form, whose
			// walk continues after an error.
			if (instance.Validation.Status == ValidationStatus.Error)
			{
				this.AnnotateParent(reference, ReferenceStatus.Error, item);
				return;
			}

			// Areas
			foreach (Area area in instance.Areas)
			{
				this.Visit(area, item, reference);
			}
		}

		/// <summary>
		/// Visits the specified instance.
		/// </summary>
		/// <param name="instance">The instance.</param>
		/// <param name="parentItem">The parent item.</param>
		/// <param name="parentReference">The parent reference.</param>
		/// <exception cref="System.ArgumentNullException">
		/// instance
		/// or
		/// parentItem
		/// or
		/// parentReference
		/// </exception>
		private void Visit(Area instance, Item parentItem, Reference parentReference)
		{
			if (instance == null)
				throw new ArgumentNullException("instance");

			if (parentItem == null)
				throw new ArgumentNullException("parentItem");

			if (this.Mode == VisitorMode.GetReferences && parentReference == null)
				throw new ArgumentNullException("parentReference");

			Reset(instance);
			this.EnsureControlForInstance(instance);

			Item item;
			Reference reference;

			// Areas carry no name, so null name and display name are passed, and they get no
			// validation of their own.
			EnsureCurrentItemAndReference(instance, ReferenceType.Area, instance.Guid, null, null, parentItem, parentReference, out item, out reference);

			// Items
			foreach (AreaItem areaItem in instance.Items)
			{
				this.Visit(areaItem, item, reference);
			}
		}

		/// <summary>
		/// Visits the specified instance.
		/// </summary>
		/// <param name="instance">The instance.</param>
		/// <param name="parentItem">The parent item.</param>
		/// <param name="parentReference">The parent reference.</param>
		/// <exception cref="System.ArgumentNullException">
		/// instance
		/// or
		/// parentItem
		/// or
		/// parentReference
		/// </exception>
		private void Visit(AreaItem instance, Item parentItem, Reference parentReference)
		{
			if (instance == null)
				throw new ArgumentNullException("instance");

			if (parentItem == null)
				throw new ArgumentNullException("parentItem");

			if (this.Mode == VisitorMode.GetReferences && parentReference == null)
				throw new ArgumentNullException("parentReference");

			Reset(instance);
			this.EnsureControlForInstance(instance);

			// The matching form control is renamed only when the item has a name, so an unnamed
			// item leaves the control's name unchanged.
			if (!string.IsNullOrEmpty(instance.Name))
			{
				var control = instance.Area.Panel.Form.Controls[instance.Guid];
				control.Name = instance.Name;
				control.Properties[CONTROL_NAME_PROPERTY_NAME] = instance.Name;
			}

			Item item;
			Reference reference;

			this.EnsureCurrentItemAndReference(instance, ReferenceType.AreaItem, instance.Guid, instance.Name, instance.DisplayName, parentItem, parentReference, out item, out reference);

			if (this.Mode == VisitorMode.GetReferences)
			{
				// A view reference is made when either the view Guid or the view name is set.
				if (instance.ViewGuid != Guid.Empty || !string.IsNullOrEmpty(instance.ViewName))
				{
					Reference viewParent;
					// The accessors, Rebind and Unbind all write back to the area item, so
					// retargeting the reference changes ViewGuid, ViewName and ViewDisplayName
					// together, and unbinding clears all three.
					var viewReference = this.EnsureReference(out viewParent, SFReferenceAs.AreaItemView, item, ReferenceType.View, instance.ViewGuid, instance.ViewName, instance.ViewDisplayName);

					viewReference.GuidReference = new Accessor<Guid>(
						() => { return instance.ViewGuid; },
						(value) => { instance.ViewGuid = value; });

					viewReference.NameReference = new Accessor<string>(
						() => { return instance.ViewName; },
						(value) => { instance.ViewName = value; });

					viewReference.DisplayNameReference = new Accessor<string>(
						() => { return instance.ViewDisplayName; },
						(value) => { instance.ViewDisplayName = value; });

					viewReference.Rebind = (to) =>
					{
						instance.ViewGuid = to.Guid;
						instance.ViewName = to.Name;
						instance.ViewDisplayName = to.DisplayName;
					};

					viewReference.Unbind = () =>
					{
						instance.ViewGuid = Guid.Empty;
						instance.ViewName = null;
						instance.ViewDisplayName = null;
					};

					// Ensure view instance reference
					ReferenceItem viewInstance;
					// The view instance reference hangs off the root stored by Visit(Form), with
					// an empty subform Guid and this item's Guid as the instance. It is marked
					// resolved and given the view's parent reference as its ContextDefinition,
					// which the global rules lookups read.
					var viewInstanceReference = EnsureViewInstanceReference(SFReferenceAs.AreaItemView, item, this._rootReference, Guid.Empty, instance.Guid, out viewInstance);

					viewInstanceReference.ReferenceStatus = ReferenceStatus.Resolved;
					viewInstanceReference.ContextDefinition = viewParent;
				}
			}

			// The canvas is visited in every mode, after any view reference, as a child of this
			// area item.
			if (instance.Canvas != null)
			{
				this.Visit(instance.Canvas, item, reference);
			}
		}
	}
}
