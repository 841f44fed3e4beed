/*
 * Walks a form definition and its parts: it checks names, makes sure each part has a form control,
 * and registers an item and reference for each one in the analyzer's reference context. Control
 * analyzers are cached by control type name, and unknown types fall back to one shared default.
 * Helpers follow references to view instances, subforms and the states that open them. They also
 * find the parent reference for a rule scoped to a subform or view instance. Each Visit calls
 * Reset, then EnsureCurrentItemAndReference, and passes that item and reference to its children.
 * The form visit sets _rootReference, which area item visits read, so the form must be visited
 * before its area items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Rules;
using SourceCode.Framework;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.Forms.Utilities.Design
{
	public partial class SmartFormsAnalyzerResolver : IAnalyzer, IDisposable, IResolver
	{
		#region Utilities

		/// <summary>
		/// Picks the expression container from the item's root target: the form if the root is a
		/// form, otherwise the view, or null if it is neither.
		/// </summary>
		private IExpressionContainer GetExpressionContainer(Item item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			IExpressionContainer container = null;
			var form = item.Root.Target as Form;
			if (form != null)
			{
				container = form;
			}
			else
			{
				View view = item.Root.Target as View;
				if (view != null)
				{
					container = view;
				}
			}
			return container;
		}

		private ControlAnalyzer GetControlAnalyzer(string controlTypeName)
		{
			// The cache is created on the first lookup rather than in the constructor.
			if (_controlAnalyzers == null)
			{
				_controlAnalyzers = new Dictionary<string, ControlAnalyzer>();
			}

			ControlAnalyzer controlAnalyzer;
			// On a cache hit the analyzer is returned as it is, so InitializeControlAnalyzer runs
			// only once per control type name.
			if (!_controlAnalyzers.TryGetValue(controlTypeName, out controlAnalyzer))
			{
				controlAnalyzer = ControlAnalyzerProvider.GetControlResolver(controlTypeName);
				if (controlAnalyzer != null)
				{
					InitializeControlAnalyzer(controlAnalyzer);
				}
			}
			// A type name the provider doesn't know gets the single default analyzer, which is
			// created and initialized only once and then shared by all such names.
			if (controlAnalyzer == null)
			{
				if (_defaultControlAnalyzer == null)
				{
					_defaultControlAnalyzer = new ControlAnalyzer();
					InitializeControlAnalyzer(_defaultControlAnalyzer);
				}
				controlAnalyzer = _defaultControlAnalyzer;
			}
			// The result is cached even when it is the default, so later lookups for the same name
			// skip the provider.
			_controlAnalyzers[controlTypeName] = controlAnalyzer;
			return controlAnalyzer;
		}

		/// <summary>
		/// Binds the analyzer to this resolver. If it also resolves references, it is registered
		/// with Analyzer for each type it supports. If it also annotates, it is mapped by type in
		/// _controlAnnotators. A later analyzer that supports the same type replaces the earlier
		/// one in either map.
		/// </summary>
		private void InitializeControlAnalyzer(ControlAnalyzer controlAnalyzer)
		{
			if (controlAnalyzer == null)
			{
				throw new ArgumentNullException("controlAnalyzer");
			}

			controlAnalyzer.Initialize(this);

			IResolver resolver = controlAnalyzer as IResolver;
			if (resolver != null)
			{
				resolver.Initialize(Analyzer);
				var types = resolver.GetSupportedTypes();
				// A null list of supported types is treated as an empty one, so nothing is
				// registered.
				var typeList = types == null ? null : types.ToList();
				if (typeList != null && typeList.Count > 0)
				{
					var controlAnalyzerType = resolver.GetType();
					foreach (ReferenceTypeBase type in typeList)
					{
						Analyzer.ResolverTypes[type] = controlAnalyzerType;
						Analyzer.ResolverInstances[type] = resolver;
					}
				}
			}

			IAnalyzer analyzer = controlAnalyzer as IAnalyzer;
			if (analyzer != null)
			{
				var types = analyzer.GetSupportedTypes();
				var typeList = types == null ? null : types.ToList();
				if (typeList != null && typeList.Count > 0)
				{
					if (_controlAnnotators == null)
					{
						_controlAnnotators = new Dictionary<Type, IAnalyzer>();
					}
					foreach (var type in typeList)
					{
						_controlAnnotators[type] = analyzer;
					}
				}
			}
		}

		/// <summary>
		/// Finds the form that holds the view instance: the parent's form definition, or the form a
		/// subform opens. It then scans every panel, area and item for an area item whose Guid
		/// equals the reference's Guid. The first such item whose view definition loads is returned
		/// with that view. Otherwise both results are null.
		/// </summary>
		private View GetViewInstance(Reference reference, out AreaItem item)
		{
			Form form = null;
			if (reference.Parent != null)
			{
				if (reference.Parent.ReferenceType == ReferenceType.Form)
				{
					form = GetFormDefinition(reference.Parent.Guid, reference.Parent.Name);
				}
				else if (reference.Parent.ReferenceType == ReferenceType.SubForm)
				{
					// GetSubItem can return a view, in which case the cast gives null and no form
					// is searched.
					form = GetSubItem(reference.Parent) as Form;
				}
			}

			if (form != null)
			{
				foreach (Panel panel in form.Panels)
				{
					foreach (Area area in panel.Areas)
					{
						foreach (AreaItem subItem in area.Items)
						{
							if (subItem.Guid == reference.Guid)
							{
								View view = GetViewDefinition(subItem.ViewGuid, subItem.ViewName);
								// If the matching item's view does not load, the scan goes on
								// rather than stopping.
								if (view != null)
								{
									item = subItem;
									return view;
								}
							}
						}
					}
				}
			}
			item = null;
			return null;
		}

		/// <summary>
		/// Resolves what a subform reference opens. It takes the state container from the parent
		/// (view, form or view instance) and looks in its first state for a sub-action whose
		/// SubFormGuid equals the reference's Guid. It then loads the form named in that action, or
		/// the view if no form id is set. It returns null when there is no container, no state or
		/// no match.
		/// </summary>
		private IBaseNamedObject GetSubItem(Reference reference)
		{
			IStateContainer stateContainer = null;
			if (reference.Parent != null)
			{
				if (reference.Parent != null && reference.Parent.ReferenceType == ReferenceType.View)
				{
					View view = GetViewDefinition(reference.Parent.Guid, reference.Parent.Name);
					if (view != null)
					{
						stateContainer = view;
					}
				}
				else if (reference.Parent.ReferenceType == ReferenceType.Form)
				{
					Form form = GetFormDefinition(reference.Parent.Guid, reference.Parent.Name);
					if (form != null)
					{
						stateContainer = form;
					}
				}
				else if (reference.Parent.ReferenceType == ReferenceType.ViewInstance)
				{
					AreaItem item;
					// A view instance parent may itself sit on a subform, so GetViewInstance and
					// GetSubItem can call each other, each step moving up one parent.
					stateContainer = GetViewInstance(reference.Parent, out item);
				}
			}

			if (stateContainer != null && stateContainer.States.Count > 0)
			{
				// Only the first state is searched, and only the first matching sub-action is
				// used.
				var subActions = stateContainer.States[0].FindSubActions(action => true, action => action.SubFormGuid == reference.Guid);
				if (subActions != null && subActions.Count > 0)
				{
					var action = subActions[0];
					var formGuid = action.Properties.GetGuid(FORM_ID_PROPERTY_NAME, Guid.Empty);
					var viewGuid = Guid.Empty;
					// The form id takes precedence; the view id is read only when the form id is
					// empty.
					if (formGuid == Guid.Empty)
					{
						viewGuid = action.Properties.GetGuid(VIEW_ID_PROPERTY_NAME, Guid.Empty);
					}
					if (formGuid != Guid.Empty)
					{
						return GetFormDefinition(formGuid);
					}
					if (viewGuid != Guid.Empty)
					{
						return GetViewDefinition(viewGuid);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Plain lookup of an area item by Guid across all panels and areas of one form. It loads
		/// no view definition and returns null when nothing matches.
		/// </summary>
		private AreaItem GetViewInstance(Form form, Guid instanceGuid)
		{
			foreach (Panel panel in form.Panels)
			{
				foreach (Area area in panel.Areas)
				{
					foreach (AreaItem item in area.Items)
					{
						if (item.Guid == instanceGuid)
						{
							return item;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Name-based search for a rule's parent. It first tries the given parent reference. Then
		/// it narrows by scope: a view instance (inside the subform if one is given), otherwise the
		/// subform. It searches beneath the found reference's context definition. An empty name, or
		/// no match with both guids empty, gives null.
		/// </summary>
		private Reference GetGlobalRulesParentReference(Reference parentReference, ReferenceTypeBase type, string name, Guid subFormGuid, Guid instanceGuid)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}

			Reference refrence = null;
			Reference oParent = Analyzer.ReferenceContext.Get(parentReference, type, name);
			if (oParent != null)
			{
				return oParent;
			}

			if (instanceGuid != Guid.Empty)
			{
				if (subFormGuid != Guid.Empty)
				{
					refrence = Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, instanceGuid, subFormGuid);
					// When the scope reference has no context definition, the reference itself is
					// the search root. When it was not found, null is passed.
					oParent = Analyzer.ReferenceContext.Get(refrence?.ContextDefinition ?? refrence, type, name, subFormGuid, instanceGuid);
				}

				// This fallback also runs when no subform Guid was given, so a view instance
				// without a subform is always looked up at root level.
				if (refrence == null)
				{
					// If this does not find it then the ViewInstance on the subform does not exist - execute the rule using the root context.
					refrence = Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, instanceGuid);
					oParent = Analyzer.ReferenceContext.Get(refrence?.ContextDefinition ?? refrence, type, name, instanceGuid);
				}
			}
			else if (subFormGuid != Guid.Empty)
			{
				refrence = Analyzer.ReferenceContext.Get(ReferenceType.SubForm, subFormGuid);
				oParent = Analyzer.ReferenceContext.Get(refrence?.ContextDefinition ?? refrence, type, name, subFormGuid);
			}

			return oParent;
		}

		/// <summary>
		/// Guid-based search for a rule's parent, tried from the most specific scope down. It uses
		/// instance plus subform, then instance alone, then subform alone. When both scope guids
		/// are empty it searches globally. An empty control Guid returns null.
		/// </summary>
		private Reference GetGlobalRulesParentReference(ReferenceTypeBase type, Guid guid, Guid subFormGuid, Guid instanceGuid)
		{
			Reference refrence;

			if (Guid.Empty.Equals(guid))
			{
				return null;
			}

			refrence = null;
			if (instanceGuid != Guid.Empty)
			{
				if (subFormGuid != Guid.Empty)
				{
					refrence = Analyzer.ReferenceContext.Get(type, guid, subFormGuid, instanceGuid);
				}

				if (refrence == null)
				{
					// If this does not find it then the ViewInstance on the subform does not exist - execute the rule using the root context.
					refrence = Analyzer.ReferenceContext.Get(type, guid, instanceGuid);
				}
			}
			else if (subFormGuid != Guid.Empty)
			{
				refrence = Analyzer.ReferenceContext.Get(type, guid, subFormGuid);
			}
			else
			{
				refrence = Analyzer.ReferenceContext.Get(type, guid);
			}

			if (refrence == null)
			{
				// The above search should return ANY control with the GUID of viewinstance or ANY subform - It could be the wrong one.
				// In the case we are trying to execute a context rule on the an instance or a subform, but found one one the root the return nulls.
				if (!instanceGuid.Equals(Guid.Empty) || !subFormGuid.Equals(Guid.Empty))
				{
					// Example: control G is asked for within subform S, and the scoped lookup
					// failed. G is found at root level under root R. It is returned only if S's
					// context definition has root R, or the same holds for the view instance;
					// otherwise null.
					Reference rootControl = Analyzer.ReferenceContext.Get(type, guid);
					if (rootControl != null && rootControl.Root != null)
					{
						if (!subFormGuid.Equals(Guid.Empty))
						{
							Reference subForm = Analyzer.ReferenceContext.Get(ReferenceType.SubForm, subFormGuid);
							if (subForm != null && subForm.ContextDefinition != null && subForm.ContextDefinition.Root != null && subForm.ContextDefinition.Root.Guid == rootControl.Root.Guid)
							{
								return rootControl;
							}
						}
						if (!instanceGuid.Equals(Guid.Empty))
						{
							Reference viewInstance = Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, instanceGuid);
							if (viewInstance != null && viewInstance.ContextDefinition != null && viewInstance.ContextDefinition.Root != null && viewInstance.ContextDefinition.Root.Guid == rootControl.Root.Guid)
							{
								return rootControl;
							}
						}
					}
				}
			}

			return refrence;
		}

		/// <summary>
		/// Chooses the reference that a rule scoped by both a subform and a view instance should
		/// use. Each is looked up scoped by the other first, then on its own. If subform S lists
		/// view instance V as a child, V is returned. If V lists S as a child, S is returned, so
		/// the inner one wins.
		/// </summary>
		private Reference GetViewInstanceOrSubFormReferenceFromReferenceContext(Guid subFormGuid, Guid viewInstanceGuid)
		{
			Reference viewInstanceOrSubFormReference = null;

			if (subFormGuid != Guid.Empty && viewInstanceGuid != Guid.Empty)
			{
				Reference subFormReference = Analyzer.ReferenceContext.Get(ReferenceType.SubForm, subFormGuid, viewInstanceGuid)
					?? Analyzer.ReferenceContext.Get(ReferenceType.SubForm, subFormGuid);
				Reference viewInstanceReference = Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, viewInstanceGuid, subFormGuid)
					?? Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, viewInstanceGuid);

				if (subFormReference != null && viewInstanceReference != null)
				{
					bool result = subFormReference.Children.Contains(viewInstanceReference);
					bool resultInverse = viewInstanceReference.Children.Contains(subFormReference);
					if (result || resultInverse)
					{
						viewInstanceOrSubFormReference = result ? viewInstanceReference : subFormReference;
					}
				}
			}
			// With no containment found, it falls back to the subform lookup scoped by the
			// instance Guid, even if that Guid is empty, then to the view instance lookup.
			if (viewInstanceOrSubFormReference == null && subFormGuid != Guid.Empty)
			{
				viewInstanceOrSubFormReference = Analyzer.ReferenceContext.Get(ReferenceType.SubForm, subFormGuid, viewInstanceGuid);
			}
			if (viewInstanceOrSubFormReference == null && viewInstanceGuid != Guid.Empty)
			{
				viewInstanceOrSubFormReference = Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, viewInstanceGuid, subFormGuid);
			}

			return viewInstanceOrSubFormReference;
		}

		/// <summary>
		/// True for the nine reference types checked below, false for all others, including panels,
		/// areas and controls.
		/// </summary>
		private bool IsGlobalReferenceType(ReferenceTypeBase type)
		{
			if (type == ReferenceType.ControlType
				|| type == ReferenceType.EnvironmentField
				|| type == ReferenceType.Form
				|| type == ReferenceType.Function
				|| type == ReferenceType.Object
				|| type == ReferenceType.SystemVariable
				|| type == ReferenceType.Theme
				|| type == ReferenceType.View
				|| type == ReferenceType.ValidationPattern
				)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Collects one sub-action for each distinct combination of SubFormGuid, InstanceGuid and
		/// SubFormInstanceGuid, keeping the first it sees. The predicate always returns false, so
		/// FindSubActions' own result is ignored. The list is filled only as a side effect of the
		/// predicate.
		/// </summary>
		private List<Action> GetSubFormActions(IStateContainer container)
		{
			if (container == null)
			{
				throw new ArgumentNullException("container");
			}

			var results = new List<Action>();

			container.States.FindSubActions(action =>
			{
				var found = false;
				foreach (var result in results)
				{
					// Each candidate is compared with every kept action, so the cost grows with
					// the product of the candidate and distinct counts.
					if (result.SubFormGuid == action.SubFormGuid
						&& result.InstanceGuid == action.InstanceGuid
						&& result.SubFormInstanceGuid == action.SubFormInstanceGuid)
					{
						found = true;
						break;
					}
				}
				if (!found)
				{
					results.Add(action);
				}

				return false;
			});

			return results;
		}

		/// <summary>
		/// Finds the rule event in a state for a control definition and scope, caching the result
		/// in _stateEvents under the state's Guid. The key is the definition Guid with a GlobalRule
		/// built from the instance and subform guids and an empty third Guid.
		/// </summary>
		private Event GetEvent(State state, Guid definitionGuid, Guid instanceGuid, Guid subFormGuid)
		{
			if (state == null)
			{
				throw new ArgumentNullException("state");
			}
			if (definitionGuid == Guid.Empty)
			{
				throw new ArgumentOutOfRangeException("definitionGuid");
			}

			Event evt = null;
			IDictionary<Tuple<Guid, GlobalRule>, Event> events;
			var rule = new GlobalRule(instanceGuid, subFormGuid, Guid.Empty);

			// No scan happens unless the state already has an entry in _stateEvents.
			if (_stateEvents.TryGetValue(state.Guid, out events))
			{
				// A key cached as null still counts as found, so a miss recorded earlier is not
				// scanned for again.
				if (!events.TryGetValue(new Tuple<Guid, GlobalRule>(definitionGuid, rule), out evt))
				{
					foreach (Event e in state.Events)
					{
						// Entries of type Event are skipped. The first event that matches the
						// definition Guid and all three scope fields of the rule is cached and
						// returned.
						if (e.EventType != EventType.Event
							&& e.DefinitionGuid == definitionGuid
							&& e.InstanceGuid == rule.InstanceGuid
							&& e.SubFormGuid == rule.SubFormGuid
							&& e.SubFormInstanceGuid == rule.SubFormInstanceGuid)
						{
							var key = new Tuple<Guid, GlobalRule>(e.DefinitionGuid, rule);
							_stateEvents[state.Guid][key] = e;
							evt = e;
							break;
						}
					}
				}
			}

			// We have never touched this value before so set an empty value for it.
			if (evt == null)
			{
				var key = new Tuple<Guid, GlobalRule>(definitionGuid, rule);
				_stateEvents[state.Guid][key] = null;
			}

			return evt;
		}
		/// <summary>
		/// Reads the rule name and friendly name properties, matching names case-insensitively; if
		/// a name appears more than once, the last value wins. onProperty is called for every
		/// property, matching or not.
		/// </summary>
		private void GetRuleName(Event evt, out string name, out string friendlyName, bool regeneratefriendlyName = false, Action<Property> onProperty = null)
		{
			if (evt == null)
			{
				throw new ArgumentNullException("evt");
			}

			name = null;
			friendlyName = null;
			foreach (Property property in evt.Properties)
			{
				if (String.Equals(property.Name, RULE_NAME_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase))
				{
					name = property.Value;
				}
				if (String.Equals(property.Name, RULE_FRIENDLY_NAME_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase))
				{
					friendlyName = property.Value;
				}

				if (onProperty != null)
				{
					onProperty(property);
				}
			}

			if (regeneratefriendlyName)
			{
				if (_eventGuidsFriendlyNameRegenerated == null)
				{
					_eventGuidsFriendlyNameRegenerated = new HashSet<Guid>();
				}

				// Regeneration happens only once per event Guid for as long as the set is kept.
				// Later calls return the stored property value instead.
				if (!_eventGuidsFriendlyNameRegenerated.Contains(evt.Guid))
				{
					// The Guid is recorded before trying, so a failed regeneration is not retried.
					// The exception is swallowed and the stored friendly name is kept.
					_eventGuidsFriendlyNameRegenerated.Add(evt.Guid);
					try
					{
						friendlyName = RuleHelper.GetEventFriendlyName(evt, false);
					}
					catch
					{
					}
				}
			}
		}

		#endregion


		#region Visitor methods

		#region Form

		/// <summary>
		/// Root of the walk. It validates the form name, ensures its control, and registers the
		/// form as the top item and reference. In reference mode it records the theme. It then
		/// visits parameters, controls, panels, expressions, validation groups and states, all
		/// under this form's item and reference.
		/// </summary>
		private void Visit(Form instance)
		{
			if (instance == null)
			{
				throw new ArgumentNullException("instance");
			}

			Reset(instance);

			// Process properties
			if (string.IsNullOrEmpty(instance.Name))
			{
				string validationMessage = BuildValidationErrorMessage(NAME, VALIDATION_REQUIRED_TOKEN);
				instance.Validation.AddState(ValidationStatus.Error);
				instance.Validation.AddMessage(validationMessage);
			}

			EnsureControlForInstance(instance);

			Item item;
			Reference reference;
			// The form has no parent, so both parent arguments are null.
			EnsureCurrentItemAndReference(instance, ReferenceType.Form, ReferenceType.Form, instance.Guid, instance.Name, instance.DisplayName, null, null, out item, out reference);

			// Kept so that view instance references created for area items hang off this form's
			// reference.
			_rootReference = reference;
			if (instance.Validation.Status == ValidationStatus.Error)
			{
				AnnotateParent(reference, ReferenceStatus.Error, item);
			}

			Analyzer.EnsureCache(instance, instance.Guid, instance.Name);

			if (Mode == VisitorMode.GetReferences)
			{
				if (!string.IsNullOrEmpty(instance.Theme))
				{
					ReferenceItem rTheme = EnsureReference(SFReferenceAs.FormTheme, item, ReferenceType.Theme, Guid.Empty, instance.Theme, null);
					// The accessor lets a rename of the theme write back into the form, and Unbind
					// clears it.
					rTheme.NameReference = new Accessor<string>(() => instance.Theme, value => instance.Theme = value);
					rTheme.Unbind = () => instance.Theme = null;
				}
			}

			// Process children
			foreach (FormParameter param in instance.Parameters)
			{
				Visit(param, item, reference);
			}
			foreach (Control control in instance.Controls)
			{
				Visit(control, item, reference);
			}
			foreach (Panel panel in instance.Panels)
			{
				Visit(panel, item, reference);
			}
			foreach (ControlExpression expression in instance.Expressions)
			{
				Visit(expression, item, reference);
			}
			foreach (ValidationGroup group in instance.ValidationGroups)
			{
				Visit(group, item, reference);
			}
			Visit(instance.States, item, reference);
		}

		private void Visit(FormParameter instance, Item parentItem, Reference parentReference)
		{
			if (instance == null)
			{
				throw new ArgumentNullException("instance");
			}
			if (parentItem == null)
			{
				throw new ArgumentNullException("parentItem");
			}
			// The parent reference is required only when collecting references; in other modes it
			// may be null.
			if (Mode == VisitorMode.GetReferences && parentReference == null)
			{
				throw new ArgumentNullException("parentReference");
			}

			Reset(instance);

			// Process properties
			if (string.IsNullOrEmpty(instance.Name))
			{
				string validationMessage = BuildValidationErrorMessage(NAME, VALIDATION_REQUIRED_TOKEN);
				instance.Validation.AddState(ValidationStatus.Error);
				instance.Validation.AddMessage(validationMessage);
			}

			Item item;
			Reference reference;
			EnsureCurrentItemAndReference(instance, ReferenceType.FormParameter, instance.Guid, instance.Name, instance.DisplayName, parentItem, parentReference, out item, out reference);
			if (instance.Validation.Status == ValidationStatus.Error)
			{
				AnnotateParent(reference, ReferenceStatus.Error, item);
			}
		}

		#endregion

		#region Panel

		/// <summary>
		/// Validates the panel and syncs its name onto the matching form control, then visits its
		/// areas. A null name is an error here, but an empty one is not.
		/// </summary>
		private void Visit(Panel instance, Item parentItem, Reference parentReference)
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

			// Process properties
			if (instance.Name == null)
			{
				string validationMessage = BuildValidationErrorMessage(NAME, VALIDATION_REQUIRED_TOKEN);
				instance.Validation.AddState(ValidationStatus.Error);
				instance.Validation.AddMessage(validationMessage);
			}

			EnsureControlForInstance(instance);
			// Relies on EnsureControlForInstance above having created a control under the panel's
			// Guid.
			var control = instance.Form.Controls[instance.Guid];
			control.Name = instance.Name;
			control.Properties[CONTROL_NAME_PROPERTY_NAME] = instance.Name;

			Item item;
			Reference reference;
			EnsureCurrentItemAndReference(instance, ReferenceType.Panel, instance.Guid, instance.Name, instance.DisplayName, parentItem, parentReference, out item, out reference);

			if (instance.Validation.Status == ValidationStatus.Error)
			{
				AnnotateParent(reference, ReferenceStatus.Error, item);
				// A panel with errors is not descended into, so its areas and area items are not
				// visited.
				return;
			}

			// Process children
			foreach (Area area in instance.Areas)
			{
				Visit(area, item, reference);
			}
		}

		#endregion

		#region Area

		/// <summary>
		/// Areas carry no name, so none is checked and null is passed for name and display name.
		/// </summary>
		private void Visit(Area instance, Item parentItem, Reference parentReference)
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

			EnsureControlForInstance(instance);

			Item item;
			Reference reference;
			EnsureCurrentItemAndReference(instance, ReferenceType.Area, instance.Guid, null, null, parentItem, parentReference, out item, out reference);

			// Process children
			foreach (AreaItem subItem in instance.Items)
			{
				Visit(subItem, item, reference);
			}
		}

		#endregion

		#region AreaItem

		/// <summary>
		/// Syncs the area item's name onto its control and registers the item. In reference mode it
		/// records the view it hosts and a view instance reference, then visits its canvas.
		/// </summary>
		private void Visit(AreaItem instance, Item parentItem, Reference parentReference)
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

			EnsureControlForInstance(instance);
			// The control's name is updated only when the item has a name, so an empty name leaves
			// the old one in place.
			if (!string.IsNullOrEmpty(instance.Name))
			{
				var control = instance.Area.Panel.Form.Controls[instance.Guid];
				control.Name = instance.Name;
				control.Properties[CONTROL_NAME_PROPERTY_NAME] = instance.Name;
			}

			Item item;
			Reference reference;
			EnsureCurrentItemAndReference(instance, ReferenceType.AreaItem, instance.Guid, instance.Name, instance.DisplayName, parentItem, parentReference, out item, out reference);

			if (Mode == VisitorMode.GetReferences)
			{
				// A view reference is recorded if either the view Guid or the view name is set.
				if (instance.ViewGuid != Guid.Empty || !string.IsNullOrEmpty(instance.ViewName))
				{
					Reference viewReference;
					ReferenceItem rView = EnsureReference(out viewReference, SFReferenceAs.AreaItemView, item, ReferenceType.View, instance.ViewGuid, instance.ViewName, instance.ViewDisplayName);
					rView.GuidReference = new Accessor<Guid>(() => instance.ViewGuid, value => instance.ViewGuid = value);
					rView.NameReference = new Accessor<string>(() => instance.ViewName, value => instance.ViewName = value);
					rView.DisplayNameReference = new Accessor<string>(() => instance.ViewDisplayName, value => instance.ViewDisplayName = value);
					// Rebinding copies Guid, name and display name together so the three stay
					// consistent.
					rView.Rebind = to =>
					{
						instance.ViewGuid = to.Guid;
						instance.ViewName = to.Name;
						instance.ViewDisplayName = to.DisplayName;
					};
					rView.Unbind = () =>
					{
						instance.ViewGuid = Guid.Empty;
						instance.ViewName = null;
						instance.ViewDisplayName = null;
					};

					ReferenceItem _;
					// The view instance is registered under the form's root reference, with an
					// empty subform Guid and the area item's Guid. It is marked resolved, and its
					// context definition is the view. The rule-parent lookups above search beneath
					// that context definition.
					Reference viewInstance = EnsureViewInstanceReference(SFReferenceAs.AreaItemView, item, _rootReference, Guid.Empty, instance.Guid, out _);
					viewInstance.ReferenceStatus = ReferenceStatus.Resolved;
					viewInstance.ContextDefinition = viewReference;
				}
			}

			// The canvas is visited last, with this area item as its parent.
			if (instance.Canvas != null)
			{
				// Process children
				Visit(instance.Canvas, item, reference);
			}
		}
		#endregion


		#endregion
	}
}
