/*
 * Rewrites the GUIDs inside a target form or view so they line up with a source definition, and
 * records every old-to-new change in a shared MergeContext. Parts are paired with the source by
 * GUID, by name, by type or by a structural hash. Merge runs a fixed sequence. It first renames
 * the root object, parameters, sources and fields, control expressions and controls, then layouts
 * and panels, validation groups, and states with their events, handlers, actions and conditions.
 * Property bags, mappings, expressions and sub-form references found along the way are queued and
 * rewritten only at the end, once every change is in the context. GetChangedGuid resolves old
 * GUIDs through the context, and EnsureMerge/EnsureMerged have the info provider merge referenced
 * views and forms first so their changes are visible too.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring.Styling;
using SourceCode.Forms.Design.Merging.Hashing;

using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.Forms.Design.Merging
{
	internal class MergeUtility : IDisposable
	{
		#region Constants

		/// <summary>
		/// Property names read from control and action property bags, plus the control type names
		/// that mark the form or view context control; the type names are always compared ignoring
		/// case.
		/// </summary>
		internal const string CONTROL_EXPRESSION_PROPERTY_NAME = "ControlExpression";
		internal const string VIEWID_PROPERTY_NAME = "ViewID";
		internal const string FORMID_PROPERTY_NAME = "FormID";
		internal const string FIELD_PROPERTY_NAME = "Field";
		internal const string FILTER_PROPERTY_NAME = "Filter";
		internal const string SOURCE_PROPERTY_VALUE = "Source";
		internal const string ITEM_PROPERTY_VALUE = "Item";
		internal const string VIEW_CONTROL_TYPE = "View";
		internal const string FORM_CONTROL_TYPE = "Form";
		internal const string LESS_THAN_ENCODED_TAG = "<";
		internal const string SPACE = " ";

		#endregion

		#region Fields

		/// <summary>
		/// May be null; GetView, GetForm and EnsureMerged then resolve or merge nothing through it.
		/// </summary>
		private readonly IMergeInfoProvider _infoProvider;
		/// <summary>
		/// The target of the running Merge. EnsureMerge searches it for view instances and
		/// sub-forms, and EnsureMerged skips a GUID equal to its GUID.
		/// </summary>
		private IBaseNamedObject _current;
		/// <summary>
		/// True when source and target share a GUID; MergeControls then never assigns source or
		/// fresh GUIDs to controls.
		/// </summary>
		private bool _mergeWithSelf;
		/// <summary>
		/// The reuse flags are cleared at the start of each Merge and turn on the first time a
		/// target item's GUID is found in the source collection. From then on, every later item of
		/// that kind in the same Merge keeps its own GUID.
		/// </summary>
		private bool _reuseEventGuids;
		private bool _reuseHandlerGuids;
		private bool _reuseActionGuids;
		private bool _reuseConditionGuids;
		private bool _reuseValidationGroupGuids;
		private bool _reuseValidationGroupControlGuids;
		/// <summary>
		/// When false, EnsureMerged returns without merging referenced forms or views.
		/// </summary>
		private bool _mergeReferences;
		/// <summary>
		/// Built over source and target at the start of Merge, before any GUID changes;
		/// GetSourceGuid pairs a target item with a source item through their hashes.
		/// </summary>
		private DefinitionMap _sourceMap;
		private DefinitionMap _targetMap;
		/// <summary>
		/// Holds the old-to-new GUID map read by GetChangedGuid, plus the Merged record that
		/// EnsureMerged consults; Merge replaces this default with the caller's context.
		/// </summary>
		private MergeContext _mergeContext = new MergeContext();
		/// <summary>
		/// Property bags, mapping collections and expressions collected during the structural
		/// passes, rewritten by the deferred passes at the end of Merge.
		/// </summary>
		private List<PropertyCollection> _properties = new List<PropertyCollection>();
		private List<MappingCollection> _mappings = new List<MappingCollection>();
		private List<Expression> _expressions = new List<Expression>();
		/// <summary>
		/// Deferred sub-form GUID updates for events, conditions and non-opening actions, run last
		/// by UpdateSubFormGuids.
		/// </summary>
		private List<System.Action> _updateSubFormGuids = new List<System.Action>();
		/// <summary>
		/// Per-GUID caches of provider lookups; null results are cached too, so each GUID is
		/// requested at most once.
		/// </summary>
		private IDictionary<Guid, Form> _forms = new Dictionary<Guid, Form>();
		private IDictionary<Guid, View> _views = new Dictionary<Guid, View>();
		/// <summary>
		/// Reference triples already handled by EnsureMerge; the two-argument overload stores
		/// Guid.Empty in the third slot.
		/// </summary>
		private HashSet<Tuple<Guid, Guid, Guid>> _mergedGlobalItems = new HashSet<Tuple<Guid, Guid, Guid>>();
		/// <summary>
		/// Per container GUID: area item GUID to hosted view GUID, filled on first use by
		/// GetViewGuidFromInstance.
		/// </summary>
		private IDictionary<Guid, IDictionary<Guid, Guid>> _instanceTargets = new Dictionary<Guid, IDictionary<Guid, Guid>>();
		/// <summary>
		/// Per container GUID: sub-form GUID to the opened form or view GUID and whether it is a
		/// form, filled on first use by GetSubItemGuidFromSubForm.
		/// </summary>
		private IDictionary<Guid, IDictionary<Guid, Tuple<Guid, bool>>> _subFormTargets = new Dictionary<Guid, IDictionary<Guid, Tuple<Guid, bool>>>();

		#endregion

		#region Constructors

		internal MergeUtility(IMergeInfoProvider infoProvider)
		{
			_infoProvider = infoProvider;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Raised by LogChange for each recorded change, with the old GUID, the new GUID and the
		/// object changed.
		/// </summary>
		internal Action<Guid, Guid, BaseObject> OnMergeContextUpdated
		{
			get;
			set;
		}

		/// <summary>
		/// Raised before Merge changes any state, after the argument checks.
		/// </summary>
		internal System.Action OnMergeStarted
		{
			get;
			set;
		}

		/// <summary>
		/// Raised at the end of Merge with the source and target definition maps.
		/// </summary>
		internal Action<MergeCompletedResult> OnMergeCompleted
		{
			get;
			set;
		}

		#endregion

		#region Methods

		#region Internal

		/// <summary>
		/// Precondition: source and target are both forms or both views. A mixed pair falls into
		/// the view branch, and the casts there require View. mergeReferences is kept for
		/// EnsureMerged.
		/// </summary>
		internal void Merge(IBaseNamedObject source, IBaseNamedObject target, MergeContext mergeContext, bool mergeReferences = true)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			if (target == null)
				throw new ArgumentNullException(nameof(target));

			if (mergeContext == null)
				throw new ArgumentNullException(nameof(mergeContext));

			OnMergeStarted?.Invoke();

			// Marks the target as merged before any work, so EnsureMerged calls that reach this
			// GUID through the shared context return early.
			mergeContext.Merged.Add(target.Guid);

			_mergeContext = mergeContext;
			_current = target;
			// Identity is decided by GUID alone, before MergeForm or MergeView renames the target.
			_mergeWithSelf = source.Guid == target.Guid;
			// Reuse flags are per-merge state; clearing them stops a match in an earlier merge
			// from switching reuse on here.
			_reuseEventGuids = false;
			_reuseHandlerGuids = false;
			_reuseActionGuids = false;
			_reuseConditionGuids = false;
			_reuseValidationGroupGuids = false;
			_reuseValidationGroupControlGuids = false;
			_mergeReferences = mergeReferences;
			// Both maps are built before any SetGuid call, which is why later hash lookups pass
			// the target's original GUIDs.
			_sourceMap = new DefinitionMap(source, false);
			_targetMap = new DefinitionMap(target, false);

			var sourceForm = source as Form;
			var targetForm = target as Form;
			View targetView = null;
			var isForm = sourceForm != null && targetForm != null;

			if (isForm)
			{
				MergeForm(sourceForm, targetForm);
				MergeParameters(sourceForm.Parameters, targetForm.Parameters);
			}
			else
			{
				var sourceView = (View)source;
				targetView = (View)target;

				MergeView(sourceView, targetView);
				MergeSources(sourceView.Sources, targetView.Sources);
				MergeParameters(sourceView.Parameters, targetView.Parameters);
			}

			// Control expressions run before controls because MergeControls reads each control's
			// ExpressionGuid back through the context.
			MergeControlExpressions(((IExpressionContainer)source).Expressions, ((IExpressionContainer)target).Expressions);

			MergeControls(((IControlContainer)source).Controls, ((IControlContainer)target).Controls);

			// Layouts and panels refer to controls by GUID, so they are updated only after
			// MergeControls has logged the control changes.
			if (isForm)
			{
				UpdatePanels(sourceForm.Panels, targetForm.Panels);
			}
			else
			{
				UpdateCanvas(targetView.Canvas);
			}

			// Expressions are rewritten now that control, field, source and parameter changes are
			// in the context.
			UpdateControlExpressions(((IExpressionContainer)target).Expressions);

			MergeValidationGroups(((IValidationGroupContainer)source).ValidationGroups, ((IValidationGroupContainer)target).ValidationGroups);

			MergeStates(((IStateContainer)source).States, ((IStateContainer)target).States);

			// Only views have sources whose ContextID may name an object renamed earlier in this
			// merge.
			if (!isForm)
			{
				UpdateSourceContext(targetView.Sources);
			}

			// Deferred passes rewrite everything queued above once all structural changes are
			// logged. Sub-form GUIDs go last so each opening action's new sub-form GUID is known
			// by then.
			UpdateMappings();
			UpdateProperties();
			UpdateExpressions();
			UpdateSubFormGuids();

			mergeContext.Merged.Add(target.Guid);

			OnMergeCompleted?.Invoke(new MergeCompletedResult
			{
				SourceMap = _sourceMap,
				TargetMap = _targetMap
			});
		}

		#endregion

		#region Private

		/// <summary>
		/// The target view takes the source view's GUID. The change is logged first so references
		/// to the old view GUID resolve to the new one, and ControlGuid is kept equal to the object
		/// GUID.
		/// </summary>
		private void MergeView(View source, View target)
		{
			LogChange(target.Guid, source.Guid, target);

			target.SetGuid(source.Guid);
			target.ControlGuid = source.Guid;

			MergeContextControl(source, target);
		}

		/// <summary>
		/// Same as MergeView, for forms: the target form takes the source GUID, and the change is
		/// logged before it is applied.
		/// </summary>
		private void MergeForm(Form source, Form target)
		{
			LogChange(target.Guid, source.Guid, target);

			target.SetGuid(source.Guid);
			target.ControlGuid = source.Guid;

			MergeContextControl(source, target);
		}

		/// <summary>
		/// Finds the first control typed Form or View on each side; that control stands for the
		/// container itself. The target's one takes the source's GUID. If the source has none, it
		/// takes the context's mapping for its GUID or a fresh GUID. The GUID is set without
		/// LogChange, so this change does not enter the merge context.
		/// </summary>
		private void MergeContextControl(IControlContainer source, IControlContainer target)
		{
			Control sourceContextControl = null;
			Control targetContextControl = null;

			foreach (Control control in source.Controls)
			{
				if (control.Type.Equals(FORM_CONTROL_TYPE, StringComparison.InvariantCultureIgnoreCase)
					|| control.Type.Equals(VIEW_CONTROL_TYPE, StringComparison.InvariantCultureIgnoreCase))
				{
					sourceContextControl = control;
					break;
				}
			}

			foreach (Control control in target.Controls)
			{
				if (control.Type.Equals(FORM_CONTROL_TYPE, StringComparison.InvariantCultureIgnoreCase)
					|| control.Type.Equals(VIEW_CONTROL_TYPE, StringComparison.InvariantCultureIgnoreCase))
				{
					targetContextControl = control;
					break;
				}
			}

			if (targetContextControl != null)
			{
				Guid newGuid = sourceContextControl != null ? sourceContextControl.Guid : GetChangedGuid(targetContextControl.Guid, Guid.NewGuid());
				targetContextControl.SetGuid(newGuid);
			}
		}

		/// <summary>
		/// Each target source takes the GUID of the first source that agrees on name or GUID,
		/// source type, context type and context ID and is not yet used. usedSources stops two
		/// target sources from claiming the same source. An unmatched source gets a fresh GUID and
		/// its fields are matched against an empty collection, so each field gets a fresh GUID as
		/// well.
		/// </summary>
		private void MergeSources(SourceCollection sourceSources, SourceCollection targetSources)
		{
			var usedSources = new List<Source>();

			foreach (Source target in targetSources)
			{
				Guid newGuid;
				Source match = GetSource(sourceSources, target, usedSources);

				if (match == null)
				{
					newGuid = Guid.NewGuid();
				}
				else
				{
					usedSources.Add(match);
					newGuid = match.Guid;
				}

				LogChange(target.Guid, newGuid, target);

				target.SetGuid(newGuid);

				MergeFields(match == null ? new FieldCollection(null) : match.Fields, target.Fields);
			}
		}

		/// <summary>
		/// Fields are paired by GetField. A matched field takes the source field's GUID; an
		/// unmatched one always gets a fresh GUID rather than keeping its own. Every field's change
		/// is logged.
		/// </summary>
		private void MergeFields(FieldCollection sourceFields, FieldCollection targetFields)
		{
			foreach (Field target in targetFields)
			{
				Guid newGuid;
				Field match = GetField(sourceFields, target);

				if (match == null)
				{
					newGuid = Guid.NewGuid();
				}
				else
				{
					newGuid = match.Guid;
				}

				LogChange(target.Guid, newGuid, target);

				target.SetGuid(newGuid);
			}
		}

		/// <summary>
		/// Parameters are matched by name only. An unmatched parameter takes the context's existing
		/// mapping for its GUID, else a fresh GUID.
		/// </summary>
		private void MergeParameters(ViewParameterCollection sourceParameters, ViewParameterCollection targetParameters)
		{
			foreach (ViewParameter target in targetParameters)
			{
				Guid newGuid;

				if (sourceParameters.Contains(target.Name))
				{
					newGuid = sourceParameters[target.Name].Guid;
				}
				else
				{
					newGuid = GetChangedGuid(target.Guid, Guid.NewGuid());
				}

				LogChange(target.Guid, newGuid, target);

				target.SetGuid(newGuid);
			}
		}

		/// <summary>
		/// Same rules as the view-parameter overload, applied to form parameters.
		/// </summary>
		private void MergeParameters(FormParameterCollection sourceParameters, FormParameterCollection targetParameters)
		{
			foreach (FormParameter target in targetParameters)
			{
				Guid newGuid;

				if (sourceParameters.Contains(target.Name))
				{
					newGuid = sourceParameters[target.Name].Guid;
				}
				else
				{
					newGuid = GetChangedGuid(target.Guid, Guid.NewGuid());
				}

				LogChange(target.Guid, newGuid, target);

				target.SetGuid(newGuid);
			}
		}

		/// <summary>
		/// A target expression takes the GUID of the first source expression with the same GUID or
		/// name that is not already used. An unmatched expression keeps its own GUID unless the
		/// source already holds that GUID. In that case it takes the context mapping or a fresh
		/// GUID, so two expressions never end up sharing a GUID.
		/// </summary>
		private void MergeControlExpressions(ControlExpressionCollection sourceExpressions, ControlExpressionCollection targetExpressions)
		{
			var usedExpressions = new List<ControlExpression>();

			foreach (ControlExpression target in targetExpressions)
			{
				Guid newGuid;
				ControlExpression match = GetControlExpression(sourceExpressions, target, usedExpressions);

				if (match == null)
				{
					if (!sourceExpressions.Contains(target.Guid))
					{
						newGuid = target.Guid;
					}
					else
					{
						newGuid = GetChangedGuid(target.Guid, Guid.NewGuid());
					}
				}
				else
				{
					usedExpressions.Add(match);
					newGuid = match.Guid;
				}

				LogChange(target.Guid, newGuid, target);

				target.SetGuid(newGuid);
			}
		}

		/// <summary>
		/// Context controls are skipped because MergeContextControl already handled them. Each
		/// other control is matched by name or GUID through GetControl, and the rules below pick
		/// its new GUID. Bound field and expression GUIDs are then remapped, and conditional styles
		/// are merged against the matched control's styles only.
		/// </summary>
		private void MergeControls(ControlCollection sourceControls, ControlCollection targetControls)
		{
			foreach (Control target in targetControls)
			{
				if (target.Type.Equals(VIEW_CONTROL_TYPE, StringComparison.InvariantCultureIgnoreCase)
					|| target.Type.Equals(FORM_CONTROL_TYPE, StringComparison.InvariantCultureIgnoreCase))
				{
					continue;
				}

				// Queued so GUIDs stored in the control's property values are rewritten after
				// every change is known.
				_properties.Add(target.Properties);

				var newGuid = Guid.Empty;
				var match = Guid.Empty;

				Control sourceControl = GetControl(sourceControls, target.Name, target.Guid);

				if (sourceControl != null)
				{
					match = sourceControl.Guid;

					// The control sits at the same index in both collections, so it takes whatever
					// the context already maps its GUID to. An empty result falls through to the
					// rules below.
					if (sourceControls.IndexOf(sourceControl) == targetControls.IndexOf(target))
					{
						newGuid = GetChangedGuid(target.Guid);
					}
				}

				if (newGuid == Guid.Empty)
				{
					// Merging with itself creates no GUID. The control takes only an existing
					// mapping; otherwise newGuid stays empty and the rename below is skipped.
					if (_mergeWithSelf)
					{
						newGuid = GetChangedGuid(target.Guid);
					}
					else if (!match.Equals(Guid.Empty))
					{
						// Example: target control A matches source control S at another index, and
						// A has no mapping yet. GetChangedGuid returns S, so A is renamed to S.
						newGuid = GetChangedGuid(target.Guid, match);
					}
					else
					{
						newGuid = GetChangedGuid(target.Guid, Guid.NewGuid());
					}
				}

				// Field GUIDs were logged by MergeSources, so the bound field is resolved through
				// the context; a field GUID with no entry resolves to Guid.Empty. The Field
				// property is rewritten only when the control carries one.
				if (target.FieldGuid != null)
				{
					var changedFieldGuid = GetChangedGuid(target.FieldGuid.Value);
					target.FieldGuid = changedFieldGuid;

					if (target.Properties.Contains(FIELD_PROPERTY_NAME))
					{
						target.Properties.Set(FIELD_PROPERTY_NAME, changedFieldGuid);
					}
				}

				if (target.ExpressionGuid != null)
				{
					// Expression GUIDs were logged by MergeControlExpressions, which Merge runs
					// before this method for that reason.
					var changedExpressionGuid = GetChangedGuid(target.ExpressionGuid.Value);
					target.ExpressionGuid = changedExpressionGuid;
					target.Properties.Set(CONTROL_EXPRESSION_PROPERTY_NAME, changedExpressionGuid);
				}

				// Only real changes are logged, so a control keeping its GUID adds no
				// self-mapping.
				if (newGuid != Guid.Empty && target.Guid != newGuid)
				{
					LogChange(target.Guid, newGuid, target);
					target.SetGuid(newGuid);
				}

				MergeConditionalStyles(sourceControl == null ? new ConditionalStyleCollection(null) : sourceControl.ConditionalStyles, target.ConditionalStyles);
			}
		}

		/// <summary>
		/// Styles are matched by name, ignoring case. A matched style takes the source GUID, and
		/// any other takes a fresh one. Conditions are queued for UpdateExpressions because the
		/// GUIDs they reference may not be mapped yet.
		/// </summary>
		private void MergeConditionalStyles(ConditionalStyleCollection sourceStyles, ConditionalStyleCollection targetStyles)
		{
			foreach (ConditionalStyle target in targetStyles)
			{
				ConditionalStyle match = GetConditionalStyle(sourceStyles, target.Name);

				Guid newGuid;
				if (match == null)
				{
					newGuid = Guid.NewGuid();
				}
				else
				{
					newGuid = match.Guid;
				}

				LogChange(target.Guid, newGuid, target);

				target.SetGuid(newGuid);

				if (target.Condition != null)
				{
					_expressions.Add(target.Condition);
				}
			}
		}

		/// <summary>
		/// Every target state at any depth is matched by GetState against the whole source tree, so
		/// nesting may differ between the two. Parents are processed before their children because
		/// the recursion comes last in the loop.
		/// </summary>
		private void MergeStates(StateCollection sources, StateCollection targets)
		{
			foreach (State target in targets)
			{
				State match = GetState(sources, target.IsBase, target.IsDefault, target.Name);
				Guid newGuid;
				if (match == null)
				{
					newGuid = Guid.NewGuid();
				}
				else
				{
					newGuid = match.Guid;
				}

				// Only states that belong to a form enter the context; other states are renamed by
				// SetGuid without a record.
				if (target.Form != null)
				{
					LogChange(target.Guid, newGuid, target);
				}

				// The pre-merge GUID is handed to MergeEvents as the parent, since the target
				// DefinitionMap knows only original GUIDs.
				var originalParentGuid = target.Guid;

				target.SetGuid(newGuid);

				target.ParentGuid = GetChangedGuid(target.ParentGuid);

				MergeEvents(match == null ? new EventCollection(null) : match.Events, target.Events, originalParentGuid);

				MergeStates(sources, target.States);
			}
		}

		/// <summary>
		/// For each event, referenced views and forms are merged first, then the source and
		/// instance GUIDs are remapped. The event is matched by GUID or by GetEvent, and its own
		/// GUID and definition GUID are chosen. Handlers are merged last against the matched
		/// event's handlers. Sub-form GUIDs are left to a deferred closure.
		/// </summary>
		private void MergeEvents(EventCollection sources, EventCollection targets, Guid targetOriginalParentGuid)
		{
			foreach (Event target in targets)
			{
				_properties.Add(target.Properties);

				// Merging referenced forms and views here puts their GUID changes in the context
				// before the instance GUID below is resolved.
				EnsureMerge(target.InstanceGuid, target.SubFormGuid);

				Guid sourceGuid = GetChangedGuid(target.SourceGuid);
				Guid instanceGuid = GetChangedGuid(target.InstanceGuid);

				// An empty result means no mapping, and the reference is left as it is.
				if (!sourceGuid.Equals(Guid.Empty))
				{
					LogChange(target.SourceGuid, sourceGuid, target);
					target.SourceGuid = sourceGuid;
				}

				if (!instanceGuid.Equals(Guid.Empty))
				{
					LogChange(target.InstanceGuid, instanceGuid, target);
					target.InstanceGuid = instanceGuid;
				}

				// Deferred because an OpenForm or OpenDialog action handled later in this merge
				// may log the change for this sub-form GUID.
				_updateSubFormGuids.Add(() =>
				{
					Guid subFormGuid = GetChangedGuid(target.SubFormGuid);

					if (subFormGuid != Guid.Empty)
					{
						LogChange(target.SubFormGuid, subFormGuid, target);
						target.SubFormGuid = subFormGuid;
					}
				});

				Event match;
				Guid newGuid;
				Guid newDefinition;

				// A GUID found in the source switches reuse on for this event and for every later
				// event in this Merge call.
				if (sources.Contains(target.Guid))
				{
					_reuseEventGuids = true;
					match = sources[target.Guid];
				}
				else
				{
					match = GetEvent(sources, target, targetOriginalParentGuid);
				}

				// In reuse mode the event keeps its GUID and takes only an existing definition
				// mapping. Otherwise it gets a fresh GUID, and its definition comes from the
				// context, then the match, then a fresh GUID. References with no mapping keep
				// their definition GUID, because the fallback is empty.
				if (_reuseEventGuids)
				{
					newGuid = target.Guid;
					newDefinition = GetChangedGuid(target.DefinitionGuid, Guid.Empty);
				}
				else
				{
					newGuid = Guid.NewGuid();

					if (match == null)
					{
						newDefinition = GetChangedGuid(target.DefinitionGuid, target.IsReference ? Guid.Empty : Guid.NewGuid());
					}
					else
					{
						newDefinition = GetChangedGuid(target.DefinitionGuid, match.DefinitionGuid);
					}
				}

				Guid originalGuid = target.Guid;

				// In reuse mode this records the GUID mapped to itself, which GetChangedGuid later
				// returns unchanged.
				LogChange(target.Guid, newGuid, target);

				target.SetGuid(newGuid);

				if (!newDefinition.Equals(Guid.Empty))
				{
					LogChange(target.DefinitionGuid, newDefinition, target);
					target.DefinitionGuid = newDefinition;
				}

				MergeHandlers(match == null ? new HandlerCollection(null) : match.Handlers, target.Handlers, originalGuid);
			}
		}

		/// <summary>
		/// Mirrors MergeEvents for handlers: match by GUID (switching on reuse) or by structural
		/// hash, then pick the handler GUID and definition GUID. Actions, conditions and any
		/// function are merged against the matched handler's parts, with the handler's old GUID as
		/// their parent.
		/// </summary>
		private void MergeHandlers(HandlerCollection sources, HandlerCollection targets, Guid targetOriginalParentGuid)
		{
			foreach (Handler target in targets)
			{
				Handler match;
				if (sources.Contains(target.Guid))
				{
					_reuseHandlerGuids = true;
					match = sources[target.Guid];
				}
				else
				{
					match = GetSourceGuid(sources.Cast<Handler>(), target, targetOriginalParentGuid);
				}

				Guid newGuid;
				Guid newDefinition;

				if (_reuseHandlerGuids)
				{
					newGuid = target.Guid;
					newDefinition = GetChangedGuid(target.DefinitionGuid, Guid.Empty);
				}
				else
				{
					newGuid = Guid.NewGuid();
					if (match == null)
					{
						newDefinition = GetChangedGuid(target.DefinitionGuid, target.IsReference ? Guid.Empty : Guid.NewGuid());
					}
					else
					{
						newDefinition = GetChangedGuid(target.DefinitionGuid, match.DefinitionGuid);
					}
				}

				Guid originalGuid = target.Guid;

				LogChange(target.Guid, newGuid, target);

				target.SetGuid(newGuid);

				if (!newDefinition.Equals(Guid.Empty))
				{
					LogChange(target.DefinitionGuid, newDefinition, target);
					target.DefinitionGuid = newDefinition;
				}

				MergeActions(match == null ? new ActionCollection(null) : match.Actions, target.Actions, originalGuid);
				MergeConditions(match == null ? new ConditionCollection(null) : match.Conditions, target.Conditions, originalGuid);

				if (target.Function != null)
				{
					MergeHandlerFunction(match == null ? null : match.Function, target.Function);
				}
			}
		}

		/// <summary>
		/// The function keeps the source function's GUID only when the names match ignoring case,
		/// and gets a fresh GUID otherwise. Its instance and sub-form GUIDs are remapped at once,
		/// not deferred. The function is queued as an expression so the references inside it are
		/// rewritten at the end.
		/// </summary>
		private void MergeHandlerFunction(HandlerFunction source, HandlerFunction target)
		{
			if (target != null)
			{
				EnsureMerge(target.InstanceGuid, target.SubFormGuid);

				Guid newGuid;

				if (source != null && source.Name.Equals(target.Name, StringComparison.OrdinalIgnoreCase))
				{
					newGuid = source.Guid;
				}
				else
				{
					newGuid = Guid.NewGuid();
				}

				var newInstanceGuid = GetChangedGuid(target.InstanceGuid);
				var newSubFormGuid = GetChangedGuid(target.SubFormGuid);

				if (!newInstanceGuid.Equals(Guid.Empty))
				{
					LogChange(target.InstanceGuid, newInstanceGuid, target);
					target.InstanceGuid = newInstanceGuid;
				}

				if (!newSubFormGuid.Equals(Guid.Empty))
				{
					LogChange(target.SubFormGuid, newSubFormGuid, target);
					target.SubFormGuid = newSubFormGuid;
				}

				LogChange(target.Guid, newGuid, target);

				target.SetGuid(newGuid);

				_expressions.Add(target);
			}
		}

		private void MergeActions(ActionCollection sources, ActionCollection targets, Guid targetOriginalParentGuid)
		{
			foreach (Action target in targets)
			{
				// True for an action owned here, neither a reference nor inherited, that opens a
				// dialog or form. Such an action defines the sub-form GUID that other items point
				// at, so its new sub-form GUID is settled immediately.
				var sffidSubForm = !target.IsReference
									&& !target.IsInherited
									&& (target.ActionType == ActionType.OpenDialog || target.ActionType == ActionType.OpenForm);


				_properties.Add(target.Properties);

				// Forms and views named by the FormID or ViewID properties are merged first, so
				// UpdateProperties can later map those property GUIDs.
				var target2 = target.Properties.GetGuid(FORMID_PROPERTY_NAME, Guid.Empty);

				if (target2 != Guid.Empty)
				{
					EnsureMerged(target2, true);
				}

				target2 = target.Properties.GetGuid(VIEWID_PROPERTY_NAME, Guid.Empty);

				if (target2 != Guid.Empty)
				{
					EnsureMerged(target2, false);
				}

				// Resolves and merges whatever the instance, sub-form and sub-form instance GUIDs
				// refer to, per the rules of the three-argument EnsureMerge.
				EnsureMerge(target.InstanceGuid, target.SubFormGuid, target.SubFormInstanceGuid);

				Guid subformGuid = Guid.Empty;

				Action match;
				if (sources.Contains(target.Guid))
				{
					_reuseActionGuids = true;
					match = sources[target.Guid];
				}
				else
				{
					match = GetSourceGuid(sources.Cast<Action>(), target, targetOriginalParentGuid);
				}

				Guid newGuid;
				Guid newDefinition;
				if (_reuseActionGuids)
				{
					newGuid = target.Guid;
					newDefinition = GetChangedGuid(target.DefinitionGuid, Guid.Empty);
				}
				else
				{
					newGuid = Guid.NewGuid();

					if (match == null)
					{
						newDefinition = GetChangedGuid(target.DefinitionGuid, target.IsReference ? Guid.Empty : Guid.NewGuid());

					}
					else
					{
						newDefinition = GetChangedGuid(target.DefinitionGuid, match.DefinitionGuid);
					}

					// Only outside reuse mode does an opening action get a sub-form GUID up front:
					// the context's mapping, or a fresh one.
					if (sffidSubForm)
					{
						subformGuid = GetChangedGuid(target.SubFormGuid, Guid.NewGuid());
					}
				}

				// Example: with X mapped to Y in the context, an InstanceGuid of X resolves to Y;
				// with no mapping the result is empty and InstanceGuid stays X.
				var newInstanceGuid = GetChangedGuid(target.InstanceGuid);
				var newSubFormInstanceGuid = GetChangedGuid(target.SubFormInstanceGuid);

				var originalGuid = target.Guid;

				LogChange(target.Guid, newGuid, target);

				target.SetGuid(newGuid);

				if (newDefinition != Guid.Empty)
				{
					LogChange(target.DefinitionGuid, newDefinition, target);
					target.DefinitionGuid = newDefinition;
				}

				if (newInstanceGuid != Guid.Empty)
				{
					LogChange(target.InstanceGuid, newInstanceGuid, target);
					target.InstanceGuid = newInstanceGuid;
				}

				// The closure captures subformGuid. For opening actions it already holds the new
				// value; for any other action it is resolved from the context when the closure
				// runs.
				System.Action updateSubFormGuid = () =>
				{
					if (subformGuid == Guid.Empty)
					{
						subformGuid = GetChangedGuid(target.SubFormGuid);
					}

					if (subformGuid != Guid.Empty)
					{
						LogChange(target.SubFormGuid, subformGuid, target);
						target.SubFormGuid = subformGuid;
					}
				};

				// Opening actions log their change now, so the deferred closures of other items
				// can resolve references to this sub-form.
				if (sffidSubForm)
				{
					updateSubFormGuid();
				}
				else
				{
					_updateSubFormGuids.Add(updateSubFormGuid);
				}

				if (newSubFormInstanceGuid != Guid.Empty)
				{
					LogChange(target.SubFormInstanceGuid, newSubFormInstanceGuid, target);
					target.SubFormInstanceGuid = newSubFormInstanceGuid;
				}

				// Parameter and result mappings are rewritten by UpdateMappings once every change
				// is in the context.
				_mappings.Add(target.Parameters);
				_mappings.Add(target.Results);

				// Nested handlers are matched under the matched source action, with this action's
				// pre-merge GUID as their parent.
				MergeHandlers(match == null ? new HandlerCollection(null) : match.Handlers, target.Handlers, originalGuid);
			}
		}

		/// <summary>
		/// Both property bags and every logical expression are queued for the end-of-merge passes.
		/// Matching and GUID choice follow the same rules as handlers, with their own reuse flag.
		/// Conditions call no EnsureMerge, so only changes already logged or logged later through
		/// other items apply to their instance and sub-form GUIDs.
		/// </summary>
		private void MergeConditions(ConditionCollection sources, ConditionCollection targets, Guid targetOriginalParentGuid)
		{
			foreach (Condition target in targets)
			{
				_properties.Add(target.DesignProperties);
				_properties.Add(target.Properties);

				foreach (LogicalExpression expression in target.Expressions)
				{
					_expressions.Add(expression);
				}

				Condition match;
				if (sources.Contains(target.Guid))
				{
					_reuseConditionGuids = true;
					match = sources[target.Guid];
				}
				else
				{
					match = GetSourceGuid(sources.Cast<Condition>(), target, targetOriginalParentGuid);
				}

				Guid newGuid, newDefinition;

				if (_reuseConditionGuids)
				{
					newGuid = target.Guid;
					newDefinition = GetChangedGuid(target.DefinitionGuid, Guid.Empty);
				}
				else
				{
					newGuid = Guid.NewGuid();

					if (match == null)
					{
						newDefinition = GetChangedGuid(target.DefinitionGuid, target.IsReference ? Guid.Empty : Guid.NewGuid());
					}
					else
					{
						newDefinition = GetChangedGuid(target.DefinitionGuid, match.DefinitionGuid);
					}
				}

				var newInstanceGuid = GetChangedGuid(target.InstanceGuid);

				LogChange(target.Guid, newGuid, target);

				target.SetGuid(newGuid);

				if (!newDefinition.Equals(Guid.Empty))
				{
					LogChange(target.DefinitionGuid, newDefinition, target);
					target.DefinitionGuid = newDefinition;
				}

				if (!newInstanceGuid.Equals(Guid.Empty))
				{
					LogChange(target.InstanceGuid, newInstanceGuid, target);
					target.InstanceGuid = newInstanceGuid;
				}

				_updateSubFormGuids.Add(() =>
				{
					Guid subFormGuid = GetChangedGuid(target.SubFormGuid);

					if (subFormGuid != Guid.Empty)
					{
						LogChange(target.SubFormGuid, subFormGuid, target);
						target.SubFormGuid = subFormGuid;
					}
				});
			}
		}

		/// <summary>
		/// Groups are matched only by GUID. In reuse mode a group takes only an existing mapping,
		/// so with none its GUID is left unchanged. Otherwise it takes the mapping or a fresh GUID.
		/// Conditions are updated at once rather than queued, so they see the changes logged so
		/// far, which include controls and control expressions.
		/// </summary>
		private void MergeValidationGroups(ValidationGroupCollection sourceValidationGroups, ValidationGroupCollection targetValidationGroups)
		{
			foreach (ValidationGroup targetValidationGroup in targetValidationGroups)
			{
				ValidationGroup match;
				if (sourceValidationGroups.Contains(targetValidationGroup.Guid))
				{
					_reuseValidationGroupGuids = true;
					match = sourceValidationGroups[targetValidationGroup.Guid];
				}
				else
				{
					match = null;
				}

				Guid newGuid;
				if (_reuseValidationGroupGuids)
				{
					newGuid = GetChangedGuid(targetValidationGroup.Guid);
				}
				else
				{
					newGuid = GetChangedGuid(targetValidationGroup.Guid, Guid.NewGuid());
				}

				if (newGuid != Guid.Empty)
				{
					LogChange(targetValidationGroup.Guid, newGuid, targetValidationGroup);
					targetValidationGroup.SetGuid(newGuid);
				}

				foreach (LogicalExpression condition in targetValidationGroup.Conditions)
				{
					UpdateExpression(condition);
				}

				MergeValidationGroupControls(match == null
											? new ValidationGroupControlCollection(null)
											: match.Controls, targetValidationGroup.Controls);
			}
		}

		/// <summary>
		/// Each control's instance reference is merged first. Reuse turns on once any target
		/// control's GUID appears among the source group's controls, and then every later control
		/// keeps its GUID. Otherwise the control always gets a fresh GUID, ignoring the context.
		/// ControlGuid is changed only when both its old and new values are non-empty.
		/// </summary>
		private void MergeValidationGroupControls(ValidationGroupControlCollection sourceValidationGroupControls, ValidationGroupControlCollection targetValidationGroupControls)
		{
			foreach (ValidationGroupControl target in targetValidationGroupControls)
			{
				EnsureMerge(target.InstanceGuid, Guid.Empty);

				foreach (LogicalExpression condition in target.Conditions)
				{
					UpdateExpression(condition);
				}

				if (sourceValidationGroupControls
					.OfType<ValidationGroupControl>()
					.Any(x => x.Guid.Equals(target.Guid)))
				{
					_reuseValidationGroupControlGuids = true;
				}

				Guid newGuid;
				if (_reuseValidationGroupControlGuids)
				{
					newGuid = target.Guid;
				}
				else
				{
					newGuid = Guid.NewGuid();
				}

				var newInstanceGuid = GetChangedGuid(target.InstanceGuid);
				var originalTargetGuid = target.ControlGuid ?? Guid.Empty;
				var newTargetGuid = GetChangedGuid(originalTargetGuid);

				LogChange(target.Guid, newGuid, target);

				target.SetGuid(newGuid);

				if (!newInstanceGuid.Equals(Guid.Empty))
				{
					LogChange(target.InstanceGuid, newInstanceGuid, target);
					target.InstanceGuid = newInstanceGuid;
				}

				if (!originalTargetGuid.Equals(Guid.Empty) && !newTargetGuid.Equals(Guid.Empty))
				{
					LogChange(originalTargetGuid, newTargetGuid, target);
					target.ControlGuid = newTargetGuid;
				}
			}
		}

		private void UpdateCanvas(Canvas targetCanvas)
		{
			UpdateLayout(targetCanvas.Layout);
		}

		/// <summary>
		/// Dispatches on the layout kind; any other kind, or null, is left untouched.
		/// </summary>
		private void UpdateLayout(ILayout layout)
		{
			if (layout is FlowLayout flowLayout)
			{
				UpdateFlowLayout(flowLayout);
			}
			else if (layout is SectionLayout sectionLayout)
			{
				UpdateSectionLayout(sectionLayout);
			}
			else if (layout is GridLayout gridLayout)
			{
				UpdateGridLayout(gridLayout);
			}
		}

		/// <summary>
		/// Only control items are changed: both the item GUID and ControlGuid take the control's
		/// new GUID, and the item's nested layout is walked recursively.
		/// </summary>
		private void UpdateFlowLayout(FlowLayout targetFlowLayout)
		{
			if (targetFlowLayout.Items != null)
			{
				foreach (FlowItem item in targetFlowLayout.Items)
				{
					if (item.ItemType.Equals(FlowItemType.Control))
					{
						var newControlGuid = GetChangedGuid(item.ControlGuid);

						if (!newControlGuid.Equals(Guid.Empty))
						{
							item.SetGuid(newControlGuid);
							item.ControlGuid = newControlGuid;
						}

						UpdateLayout(item.Layout);
					}
				}
			}
		}

		/// <summary>
		/// Sections take their own mapped GUID. Their items change only ControlGuid and keep the
		/// item GUID, and every item's nested layout is visited whatever the item's type.
		/// </summary>
		private void UpdateSectionLayout(SectionLayout targetSectionLayout)
		{
			foreach (Section section in targetSectionLayout.Sections)
			{
				Guid newGuid = GetChangedGuid(section.Guid);

				if (!newGuid.Equals(Guid.Empty))
				{
					section.SetGuid(newGuid);
					section.ControlGuid = newGuid;
				}

				foreach (FlowItem item in section.Items)
				{
					Guid newControlGuid = GetChangedGuid(item.ControlGuid);

					if (!newControlGuid.Equals(Guid.Empty))
					{
						item.ControlGuid = newControlGuid;
					}

					UpdateLayout(item.Layout);
				}
			}
		}

		/// <summary>
		/// Columns, rows and cells take their mapped GUIDs when they have one. Cell items are
		/// handled like section items, but only control items are visited.
		/// </summary>
		private void UpdateGridLayout(GridLayout targetGridLayout)
		{
			foreach (GridColumn targetGridColumn in targetGridLayout.Columns)
			{
				Guid newGuid = GetChangedGuid(targetGridColumn.Guid);

				if (!newGuid.Equals(Guid.Empty))
				{
					targetGridColumn.SetGuid(newGuid);
					targetGridColumn.ControlGuid = newGuid;
				}
			}

			foreach (GridRow targetGridRow in targetGridLayout.Rows)
			{
				Guid newGuid = GetChangedGuid(targetGridRow.Guid);
				if (!newGuid.Equals(Guid.Empty))
				{
					targetGridRow.SetGuid(newGuid);
					targetGridRow.ControlGuid = newGuid;
				}

				foreach (GridCell cell in targetGridRow.Cells)
				{
					Guid newCellGuid = GetChangedGuid(cell.Guid);

					if (!newCellGuid.Equals(Guid.Empty))
					{
						cell.SetGuid(newCellGuid);
						cell.ControlGuid = newCellGuid;
					}

					if (cell.Items != null)
					{
						foreach (FlowItem item in cell.Items)
						{
							if (item.ItemType.Equals(FlowItemType.Control))
							{
								Guid newControlGuid = GetChangedGuid(item.ControlGuid);

								if (!newControlGuid.Equals(Guid.Empty))
								{
									item.ControlGuid = newControlGuid;
								}

								UpdateLayout(item.Layout);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks panels, areas and area items, giving each its mapped GUID when one exists. For an
		/// item that hosts a view, the view is merged first. The item's ViewGuid is changed only
		/// when the same panel, area and item are found in the source. Canvases inside items are
		/// updated like a view's canvas.
		/// </summary>
		private void UpdatePanels(PanelCollection sourcePanels, PanelCollection targetPanels)
		{
			foreach (Panel targetPanel in targetPanels)
			{
				var newPanelGuid = GetChangedGuid(targetPanel.Guid);

				if (!newPanelGuid.Equals(Guid.Empty))
				{
					targetPanel.SetGuid(newPanelGuid);
					targetPanel.ControlGuid = newPanelGuid;
				}

				foreach (Area targetArea in targetPanel.Areas)
				{
					var newAreaGuid = GetChangedGuid(targetArea.Guid);

					if (!newAreaGuid.Equals(Guid.Empty))
					{
						targetArea.SetGuid(newAreaGuid);
						targetArea.ControlGuid = newAreaGuid;
					}

					foreach (AreaItem targetAreaItem in targetArea.Items)
					{
						var newAreaItemGuid = GetChangedGuid(targetAreaItem.Guid);

						if (!newAreaItemGuid.Equals(Guid.Empty))
						{
							targetAreaItem.SetGuid(newAreaItemGuid);
							targetAreaItem.ControlGuid = newAreaItemGuid;
						}

						var originalViewGuid = targetAreaItem.ViewGuid;

						if (!originalViewGuid.Equals(Guid.Empty))
						{
							EnsureMerged(targetAreaItem.ViewGuid, false);

							// Lookups use the target's GUIDs after renaming, which equal the
							// source GUIDs when a mapping to the source exists.
							var sourcePanel = sourcePanels[targetPanel.Guid];

							if (sourcePanel != null)
							{
								var sourceArea = sourcePanel.Areas[targetArea.Guid];

								if (sourceArea != null)
								{
									var sourceAreaItem = sourceArea.Items[targetAreaItem.Guid];

									if (sourceAreaItem != null)
									{
										var newTargetViewGuid = GetChangedGuid(targetAreaItem.ViewGuid);

										// The hosted view has no mapping, so the source item's
										// view GUID is used, itself passed through the context.
										// Example: with S mapped to T the result is T; with no
										// mapping it stays S.
										if (newTargetViewGuid.Equals(Guid.Empty))
										{
											newTargetViewGuid = GetChangedGuid(sourceAreaItem.ViewGuid, sourceAreaItem.ViewGuid);
										}

										LogChange(targetAreaItem.ViewGuid, newTargetViewGuid, targetAreaItem);

										targetAreaItem.ViewGuid = newTargetViewGuid;
									}
								}
							}
						}

						if (targetAreaItem.Canvas != null)
						{
							UpdateCanvas(targetAreaItem.Canvas);
						}

						_properties.Add(targetAreaItem.Properties);
					}
				}
			}
		}

		private void UpdateProperties()
		{
			foreach (var properties in _properties)
			{
				UpdateProperties(properties);
			}
		}

		/// <summary>
		/// Each non-empty value is handled by its shape. A property named Filter is parsed as
		/// filter XML, and a value starting with a Source element as source mappings. A value
		/// starting with an Item element is parsed as an expression, and anything else is tried as
		/// a GUID. Values that do not parse, or have no mapping, are left unchanged.
		/// </summary>
		private void UpdateProperties(PropertyCollection targetProperties)
		{
			foreach (Property property in targetProperties)
			{
				if (string.IsNullOrEmpty(property.Value))
				{
					continue;
				}

				string result = null;

				if (property.Name.Equals(FILTER_PROPERTY_NAME, StringComparison.InvariantCultureIgnoreCase))
				{
					var filter = Filter.FromXml(property.Value);

					if (filter == null)
					{
						continue;
					}

					UpdateExpression(filter.Expression);

					result = filter.ToXml();
				}
				else if (property.Value.StartsWith("<Source "))
				{
					var smc = new SourceMappingCollection(new Mapping());

					smc.FromXml(property.Value);

					if (IsSourceMappingsValid(smc))
					{
						// Sub-form instance GUIDs inside source mappings are handled only when the
						// property belongs to an action.
						bool handleSffid = property.Parent is Action;
						UpdateSourceMappings(smc, handleSffid);

						result = smc.ToXml();
					}
				}
				else if (property.Value.StartsWith("<Item "))
				{
					var target = Expression.FromXml(property.Value);

					if (target != null)
					{
						UpdateExpression(target);

						property.Value = target.ToXml();
					}
				}
				else
				{
					// Example: a value holding GUID A, with A mapped to B, becomes B's string
					// form; a GUID with no mapping keeps its text.
					if (GuidHelper.TryParse(property.Value, out var originalGuid) && originalGuid != Guid.Empty)
					{
						Guid newGuid = GetChangedGuid(originalGuid);

						if (newGuid != Guid.Empty)
						{
							result = newGuid.ToString();
						}
					}
				}

				if (result != null)
				{
					property.Value = result;
				}
			}
		}

		private void UpdateMappings()
		{
			foreach (MappingCollection mappings in _mappings)
			{
				UpdateMappings(mappings);
			}
		}

		/// <summary>
		/// For every queued mapping, the views and forms referenced on each side are merged first.
		/// Each GUID is then remapped with itself as the fallback, so values with no mapping keep
		/// their GUID. String fields change only when they parse as a GUID, and are written back in
		/// Guid.ToString form. Any exception while rewriting a nested source-mapping collection
		/// leaves SourceValue as it was.
		/// </summary>
		private void UpdateMappings(MappingCollection targetMappings)
		{
			foreach (Mapping m in targetMappings)
			{
				EnsureMerge(m.SourceInstanceGuid, m.SourceSubFormGuid, m.SourceSubFormInstanceGuid);

				if (GuidHelper.TryParse(m.SourceID, out Guid originalGuid))
				{
					m.SourceID = GetChangedGuid(originalGuid, originalGuid).ToString();
				}

				if (m.SourceInstanceGuid != Guid.Empty)
				{
					m.SourceInstanceGuid = GetChangedGuid(m.SourceInstanceGuid, m.SourceInstanceGuid);
				}

				if (m.SourceSubFormGuid != Guid.Empty)
				{
					m.SourceSubFormGuid = GetChangedGuid(m.SourceSubFormGuid, m.SourceSubFormGuid);
				}

				if (m.SourceSubFormInstanceGuid != Guid.Empty)
				{
					m.SourceSubFormInstanceGuid = GetChangedGuid(m.SourceSubFormInstanceGuid, m.SourceSubFormInstanceGuid);
				}

				if (GuidHelper.TryParse(m.SourcePath, out originalGuid))
				{
					m.SourcePath = GetChangedGuid(originalGuid, originalGuid).ToString();
				}

				EnsureMerge(m.TargetInstanceGuid, m.TargetSubFormGuid, m.TargetSubFormInstanceGuid);

				if (GuidHelper.TryParse(m.TargetID, out originalGuid))
				{
					m.TargetID = GetChangedGuid(originalGuid, originalGuid).ToString();
				}

				if (m.TargetInstanceGuid != Guid.Empty)
				{
					m.TargetInstanceGuid = GetChangedGuid(m.TargetInstanceGuid, m.TargetInstanceGuid);
				}

				if (m.TargetSubFormGuid != Guid.Empty)
				{
					m.TargetSubFormGuid = GetChangedGuid(m.TargetSubFormGuid, m.TargetSubFormGuid);
				}

				if (m.TargetSubFormInstanceGuid != Guid.Empty)
				{
					m.TargetSubFormInstanceGuid = GetChangedGuid(m.TargetSubFormInstanceGuid, m.TargetSubFormInstanceGuid);
				}

				if (GuidHelper.TryParse(m.TargetPath, out originalGuid))
				{
					m.TargetPath = GetChangedGuid(originalGuid, originalGuid).ToString();
				}

				// SourceValue holds XML for a nested source-mapping collection; it is written back
				// only when the collection passes IsSourceMappingsValid.
				if (m.SourceType == MappingSourceType.SourceMappingCollection)
				{
					if (!string.IsNullOrEmpty(m.SourceValue))
					{
						try
						{
							var smc = new SourceMappingCollection(m);
							smc.FromXml(m.SourceValue);

							if (IsSourceMappingsValid(smc))
							{
								UpdateSourceMappings(smc, true);

								m.SourceValue = smc.ToXml();
							}
						}
						catch
						{ }
					}
				}
			}
		}

		/// <summary>
		/// Remaps the GUIDs of each source mapping with itself as the fallback. handleSffid decides
		/// whether the sub-form instance GUID takes part in both the EnsureMerge call and the
		/// remapping.
		/// </summary>
		private void UpdateSourceMappings(SourceMappingCollection targetSourceMappings, bool handleSffid)
		{
			foreach (SourceMapping sm in targetSourceMappings)
			{
				if (handleSffid)
				{
					EnsureMerge(sm.SourceInstanceGuid, sm.SourceSubFormGuid, sm.SourceSubFormInstanceGuid);
				}
				else
				{
					EnsureMerge(sm.SourceInstanceGuid, sm.SourceSubFormGuid);
				}

				if (GuidHelper.TryParse(sm.SourceID, out var originalGuid))
				{
					sm.SourceID = GetChangedGuid(originalGuid, originalGuid).ToString();
				}

				if (GuidHelper.TryParse(sm.SourceValue, out originalGuid))
				{
					sm.SourceValue = GetChangedGuid(originalGuid, originalGuid).ToString();
				}

				if (GuidHelper.TryParse(sm.SourcePath, out originalGuid))
				{
					sm.SourcePath = GetChangedGuid(originalGuid, originalGuid).ToString();
				}

				if (sm.SourceInstanceGuid != Guid.Empty)
				{
					sm.SourceInstanceGuid = GetChangedGuid(sm.SourceInstanceGuid, sm.SourceInstanceGuid);
				}

				if (sm.SourceSubFormGuid != Guid.Empty)
				{
					sm.SourceSubFormGuid = GetChangedGuid(sm.SourceSubFormGuid, sm.SourceSubFormGuid);
				}

				if (handleSffid)
				{
					if (sm.SourceSubFormInstanceGuid != Guid.Empty)
					{
						sm.SourceSubFormInstanceGuid = GetChangedGuid(sm.SourceSubFormInstanceGuid, sm.SourceSubFormInstanceGuid);
					}
				}
			}
		}

		/// <summary>
		/// Runs after MergeControls and MergeControlExpressions, so references to renamed controls
		/// and expressions resolve.
		/// </summary>
		private void UpdateControlExpressions(ControlExpressionCollection targetExpressions)
		{
			foreach (ControlExpression informationExpression in targetExpressions)
			{
				if (informationExpression.Expression != null)
				{
					UpdateExpression(informationExpression.Expression);
				}
			}
		}

		/// <summary>
		/// Recurses through operator operands, function parameters and value items. A property
		/// expression first has its referenced view or form merged, then its source ID, path,
		/// instance and sub-form GUIDs remapped. A Guid-typed value is replaced by its mapping. An
		/// empty result always leaves the old value, and other expression kinds are untouched.
		/// </summary>
		private void UpdateExpression(Expression targetExpression)
		{
			if (targetExpression is OperatorExpression operatorExpression)
			{
				foreach (Expression operand in operatorExpression.Operands)
				{
					UpdateExpression(operand);
				}
			}
			else if (targetExpression is FunctionExpression functionExpression)
			{
				foreach (Expression parameter in functionExpression.Parameters)
				{
					UpdateExpression(parameter);
				}
			}
			else if (targetExpression is PropertyExpression propertyExpression)
			{
				EnsureMerge(propertyExpression.SourceInstanceGuid, propertyExpression.SourceSubFormGuid);

				if (GuidHelper.TryParse(propertyExpression.SourceID, out var originalGuid))
				{
					var newGuid = GetChangedGuid(originalGuid);

					if (!newGuid.Equals(Guid.Empty))
					{
						propertyExpression.SourceID = newGuid.ToString();
					}
				}

				if (GuidHelper.TryParse(propertyExpression.SourcePath, out originalGuid))
				{
					var newGuid = GetChangedGuid(originalGuid);

					if (!newGuid.Equals(Guid.Empty))
					{
						propertyExpression.SourcePath = newGuid.ToString();
					}
				}

				var newInstanceGuid = GetChangedGuid(propertyExpression.SourceInstanceGuid);

				if (!newInstanceGuid.Equals(Guid.Empty))
				{
					propertyExpression.SourceInstanceGuid = newInstanceGuid;
				}

				var newSubFormGuid = GetChangedGuid(propertyExpression.SourceSubFormGuid);

				if (!newSubFormGuid.Equals(Guid.Empty))
				{
					propertyExpression.SourceSubFormGuid = newSubFormGuid;
				}
			}
			else if (targetExpression is ValueExpression valueExpression)
			{
				if (valueExpression.Value != null)
				{
					var type = valueExpression.ExpressionType;

					if (type.Equals(ExpressionType.Guid) && GuidHelper.TryParse(valueExpression.Value.ToString(), out var originalGuid))
					{
						var changedGuid = GetChangedGuid(originalGuid);

						if (!changedGuid.Equals(Guid.Empty))
						{
							valueExpression.Value = changedGuid;
						}
					}
				}

				foreach (Expression item in valueExpression.Items)
				{
					UpdateExpression(item);
				}
			}
		}

		/// <summary>
		/// ContextID is stored as text; one that parses as a GUID takes its mapping, with itself as
		/// fallback, so an unmapped ID is only reformatted.
		/// </summary>
		private void UpdateSourceContext(SourceCollection targetSources)
		{
			foreach (Source target in targetSources)
			{
				var newGuid = Guid.Empty;

				if (GuidHelper.TryParse(target.ContextID, out var originalGuid))
				{
					newGuid = GetChangedGuid(originalGuid, originalGuid);
				}

				if (!newGuid.Equals(Guid.Empty))
				{
					target.ContextID = newGuid.ToString();
				}
			}
		}

		private void UpdateExpressions()
		{
			foreach (Expression expression in _expressions)
			{
				UpdateExpression(expression);
			}
		}

		/// <summary>
		/// Runs last in Merge, so every change logged by opening actions and by referenced merges
		/// is visible to the queued closures.
		/// </summary>
		private void UpdateSubFormGuids()
		{
			foreach (var action in _updateSubFormGuids)
			{
				action();
			}
		}

		/// <summary>
		/// Guid.Empty means "no value" throughout this class, so it can never be a key and throws.
		/// Otherwise the pair is stored in the shared context and OnMergeContextUpdated is raised.
		/// </summary>
		private void LogChange(Guid originalGuid, Guid newGuid, BaseObject context)
		{
			if (originalGuid.Equals(Guid.Empty))
				throw new ArgumentOutOfRangeException(nameof(originalGuid));

			_mergeContext[originalGuid] = newGuid;
			OnMergeContextUpdated?.Invoke(originalGuid, newGuid, context);
		}

		/// <summary>
		/// Returns Guid.Empty when nothing is found, which callers treat as "leave unchanged".
		/// </summary>
		private Guid GetChangedGuid(Guid originalGuid)
		{
			return GetChangedGuid(originalGuid, Guid.Empty);
		}

		/// <summary>
		/// Resolves a GUID through the context. Empty stays empty, and a GUID that is already the
		/// result of some change is returned as is. Otherwise chains are followed: with A→B and
		/// B→C, looking up A returns C. A self-mapping A→A stops the walk and returns A. With no
		/// entry, the fallback is returned.
		/// </summary>
		private Guid GetChangedGuid(Guid originalGuid, Guid newGuidIfNotFound)
		{
			if (originalGuid.Equals(Guid.Empty))
			{
				return originalGuid;
			}

			if (_mergeContext.Values.Contains(originalGuid))
			{
				return originalGuid;
			}

			var newGuid = Guid.Empty;
			var previousGuid = originalGuid;

			while (_mergeContext.ContainsKey(previousGuid))
			{
				newGuid = _mergeContext[previousGuid];

				if (_mergeContext[previousGuid].Equals(previousGuid))
				{
					break;
				}

				previousGuid = newGuid;
			}

			if (newGuid.Equals(Guid.Empty))
			{
				newGuid = newGuidIfNotFound;
			}

			return newGuid;
		}

		/// <summary>
		/// Returns the first control whose name matches ignoring case or whose GUID matches, so a
		/// name match on an earlier control wins over a GUID match on a later one.
		/// </summary>
		private Control GetControl(ControlCollection controls, string name, Guid guid)
		{
			foreach (Control control in controls)
			{
				if (string.Equals(control.Name, name, StringComparison.InvariantCultureIgnoreCase)
					|| control.Guid == guid)
				{
					return control;
				}
			}

			return null;
		}

		/// <summary>
		/// Depth-first search of the source tree. A base state matches the first base state, and a
		/// default state the first default state; otherwise states match by name ignoring case. A
		/// state's children are searched before its later siblings.
		/// </summary>
		private State GetState(StateCollection states, bool isBase, bool isDefault, string name)
		{
			State result = null;

			foreach (State state in states)
			{
				if (state.IsBase && isBase)
				{
					result = state;
					break;
				}

				if (state.IsDefault && isDefault)
				{
					result = state;
					break;
				}

				if (state.Name != null && state.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
				{
					result = state;
					break;
				}

				result = GetState(state.States, isBase, isDefault, name);

				if (result != null)
				{
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// A candidate must agree on name (ignoring case) or GUID, and on source type, context type
		/// and context ID, and must not be in sourcesToIgnore. The first such candidate wins.
		/// </summary>
		private Source GetSource(SourceCollection sources, Source target, List<Source> sourcesToIgnore)
		{
			Source result = null;

			foreach (Source match in sources)
			{
				if (match.Name.Equals(target.Name, StringComparison.InvariantCultureIgnoreCase)
					|| match.Guid.Equals(target.Guid))
				{
					if (match.SourceType.Equals(target.SourceType))
					{
						if (match.ContextType.Equals(target.ContextType)
							&& match.ContextID.Equals(target.ContextID, StringComparison.InvariantCultureIgnoreCase))
						{
							if (sourcesToIgnore == null || !sourcesToIgnore.Contains(match))
							{
								result = match;
							}
						}
					}
				}

				if (result != null)
				{
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// FieldName is compared for every source, and Name only when the target's source has
		/// context type None. Both comparisons are case-sensitive, and the target field's Source
		/// must be set.
		/// </summary>
		private Field GetField(FieldCollection sourceFields, Field targetField)
		{
			Field result = null;
			ViewSourceContextType context = targetField.Source.ContextType;

			foreach (Field source in sourceFields)
			{
				if (context.Equals(ViewSourceContextType.None) && source.Name.Equals(targetField.Name))
				{
					result = source;
				}
				else if (source.FieldName.Equals(targetField.FieldName))
				{
					result = source;
				}

				if (result != null)
				{
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the first expression matching by GUID or by name ignoring case that is not in
		/// expressionsToIgnore.
		/// </summary>
		private ControlExpression GetControlExpression(ControlExpressionCollection expressions, ControlExpression targetExpression, List<ControlExpression> expressionsToIgnore)
		{
			ControlExpression result = null;

			foreach (ControlExpression expression in expressions)
			{
				if (expression.Guid.Equals(targetExpression.Guid) || expression.Name.Equals(targetExpression.Name, StringComparison.InvariantCultureIgnoreCase))
				{
					if (expressionsToIgnore == null || !expressionsToIgnore.Contains(expression))
					{
						result = expression;
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// An empty collection is invalid. A mapping is invalid when it has no source ID, instance
		/// GUID, path, sub-form GUID or value, and one such mapping makes the whole collection
		/// invalid.
		/// </summary>
		private bool IsSourceMappingsValid(SourceMappingCollection sourceMappings)
		{
			if (sourceMappings.Count == 0)
			{
				return false;
			}

			foreach (SourceMapping sourceMapping in sourceMappings)
			{
				if (string.IsNullOrEmpty(sourceMapping.SourceID))
				{
					if (sourceMapping.SourceInstanceGuid.Equals(Guid.Empty))
					{
						if (string.IsNullOrEmpty(sourceMapping.SourcePath))
						{
							if (sourceMapping.SourceSubFormGuid.Equals(Guid.Empty))
							{
								if (string.IsNullOrEmpty(sourceMapping.SourceValue))
								{
									return false;
								}
							}
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Candidates are checked in order against two tests. The first test is the GUID that the
		/// structural hash pairs with the target, and the second is the same event type, source
		/// type, source GUID and name, with a null name read as empty. An earlier candidate passing
		/// the second test wins over a later one passing the first.
		/// </summary>
		private Event GetEvent(EventCollection sources, Event target, Guid targetOriginalParentGuid)
		{
			Event result = null;
			Guid setPropertyGuid = GetSourceGuid(targetOriginalParentGuid, target.Guid);

			foreach (Event match in sources)
			{
				if (match.Guid == setPropertyGuid)
				{
					result = match;
					break;
				}

				var name = match.Name ?? string.Empty;

				if (match.EventType.Equals(target.EventType)
					&& match.SourceType.Equals(target.SourceType)
					&& match.SourceGuid.Equals(target.SourceGuid)
					&& name.Equals(target.Name, StringComparison.InvariantCultureIgnoreCase))
				{
					result = match;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Returns null when the hash lookup yields nothing or when no source item carries the GUID
		/// it yields.
		/// </summary>
		private T GetSourceGuid<T>(IEnumerable<T> sources, T target, Guid targetParentGuid) where T : PersistableObject
		{
			var sourceGuid = GetSourceGuid(targetParentGuid, target.Guid);

			if (sourceGuid == Guid.Empty)
			{
				return default;
			}

			return sources
				.FirstOrDefault(x => x.Guid == sourceGuid);
		}

		/// <summary>
		/// Hashes come from the target map, built before any renaming, so callers must pass the
		/// original parent and item GUIDs.
		/// </summary>
		private Guid GetSourceGuid(Guid targetParentGuid, Guid targetGuid)
		{
			var targetParentHash = _targetMap.FindHash(targetParentGuid);
			var targetHash = _targetMap.FindHash(targetGuid);
			var sourceGuid = _sourceMap.FindGuid(targetParentHash, targetHash, true);

			return sourceGuid;
		}

		private ConditionalStyle GetConditionalStyle(ConditionalStyleCollection sourceStyles, string name)
		{
			ConditionalStyle result = null;

			// Styles are compared by name, ignoring case; the first match wins.
			foreach (ConditionalStyle sourceStyle in sourceStyles)
			{
				if (sourceStyle.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
				{
					result = sourceStyle;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// The provider's answer is cached even when null, and when no provider exists the cache
		/// holds null for that GUID.
		/// </summary>
		private View GetView(Guid guid)
		{
			if (_views.TryGetValue(guid, out var result))
			{
				return result;
			}

			if (_infoProvider != null)
			{
				result = _infoProvider.GetView(guid);
			}

			_views[guid] = result;

			return result;
		}

		private Form GetForm(Guid guid)
		{
			if (_forms.TryGetValue(guid, out var result))
			{
				return result;
			}

			if (_infoProvider != null)
			{
				result = _infoProvider.GetForm(guid);
			}

			_forms[guid] = result;

			return result;
		}

		/// <summary>
		/// Generic method to ensure merge when there isn't a sub-form involved (used for logic properties etc.).
		/// Ensures merge for the relevant view.
		/// If the target action, condition, or expression references an Item via instanceGuid, then instanceGuid is the view GUID.
		/// If the target action, condition, or expression references a subForm via subFormGuid, then the view that makes visible the sub-form indicated by the subFormInstanceGuid must be determined and merged.
		/// </summary>
		private void EnsureMerge(Guid instanceGuid, Guid subFormGuid)
		{
			if (instanceGuid == Guid.Empty && subFormGuid == Guid.Empty)
			{
				return;
			}

			// Each reference pair is resolved at most once per utility, whether or not anything
			// was found.
			if (_mergedGlobalItems.Contains(new Tuple<Guid, Guid, Guid>(instanceGuid, subFormGuid, Guid.Empty)))
			{
				return;
			}

			var instanceViewGuid = Guid.Empty;
			var referenceViewGuid = Guid.Empty;

			if (instanceGuid != Guid.Empty && subFormGuid == Guid.Empty)
			{
				// This is an item, and so instanceGuid is a view instance GUID.
				if (_current is IPanelContainer panelContainerWithInstanceGuid)
				{
					instanceViewGuid = GetViewGuidFromInstance(panelContainerWithInstanceGuid, instanceGuid);
				}
			}
			else if (instanceGuid == Guid.Empty && subFormGuid != Guid.Empty)
			{
				// This is a sub-form, and so subFormGuid is a sub-form GUID, not an instance GUID.
				var target = GetSubItemGuidFromSubForm(_current, subFormGuid, out var isForm);

				if (isForm == false)
				{
					instanceViewGuid = target;
				}
				else if (isForm == true)
				{
					referenceViewGuid = target;
				}
			}
			else
			{
				// Both GUIDs are set. If the instance is an area item here, the hosted view is
				// merged and searched for the sub-form. Otherwise the sub-form is looked up in the
				// current object, and only a form target is followed to resolve the instance
				// inside it.
				var sffidViewGuid = Guid.Empty;

				if (_current is IPanelContainer panelContainerWithBoth && instanceGuid != Guid.Empty)
				{
					sffidViewGuid = GetViewGuidFromInstance(panelContainerWithBoth, instanceGuid);
				}

				if (sffidViewGuid != Guid.Empty)
				{
					var sffidView = GetView(sffidViewGuid);

					if (sffidView != null)
					{
						EnsureMerged(sffidView.Guid, false);

						var targetGuid = GetSubItemGuidFromSubForm(sffidView, subFormGuid, out var isForm);

						if (targetGuid != Guid.Empty)
						{
							if (isForm == true)
							{
								referenceViewGuid = targetGuid;
							}
							else if (isForm == false)
							{
								instanceViewGuid = targetGuid;
							}
						}
					}
				}
				else
				{
					var sffidTarget = GetSubItemGuidFromSubForm(_current, subFormGuid, out var isForm);

					if (sffidTarget != Guid.Empty)
					{
						if (isForm == true)
						{
							var sffidForm = GetForm(sffidTarget);

							if (sffidForm != null && instanceGuid != Guid.Empty)
							{
								EnsureMerged(sffidForm.Guid, true);

								instanceViewGuid = GetViewGuidFromInstance(sffidForm, instanceGuid);
							}
						}
					}
				}
			}

			if (instanceViewGuid != Guid.Empty)
			{
				EnsureMerged(instanceViewGuid, false);
			}

			if (referenceViewGuid != Guid.Empty)
			{
				EnsureMerged(referenceViewGuid, true);
			}

			// Recorded even when nothing resolved, so the same pair is never searched again.
			_mergedGlobalItems.Add(new Tuple<Guid, Guid, Guid>(instanceGuid, subFormGuid, Guid.Empty));
		}

		/// <summary>
		/// Generic method to ensure merge when there is a sub-form involved (used for actions).
		/// Ensures merge for the relevant view and form.
		/// Actions can reference forms or views through sub-form instances. 
		/// If the action references a SubForm via subFormGuid (and there is no subFormInstanceGuid), then the view that makes visible the form or view indicated by the subFormGuid must be determined and merged.
		/// If the action references a SubForm via subFormGuid AND a subFormInstanceGuid, and there is no instanceGuid, then the form indicated by the subFormInstanceGuid must be determined and merged.
		/// If the action references an Item via instanceGuid (and there is no subFormGuid or subFormInstanceGuid), then instanceGuid is the view GUID. 
		/// If the action references an Item via instanceGuid AND subFormGuid (and there is no subFormInstanceGuid) then the form or view that makes visible the form or view indicated by subFormGuid must be determined and merged.
		/// If the action references an Item via instanceGuid AND subFormGuid AND subFormInstanceGuid, then the form indicated by the subFormInstanceGuid must be determined and merged.
		/// </summary>
		private void EnsureMerge(Guid instanceGuid, Guid subFormGuid, Guid subFormInstanceGuid)
		{
			if (instanceGuid == Guid.Empty && subFormGuid == Guid.Empty && subFormInstanceGuid == Guid.Empty)
			{
				return;
			}

			if (_mergedGlobalItems.Contains(new Tuple<Guid, Guid, Guid>(instanceGuid, subFormGuid, subFormInstanceGuid)))
			{
				return;
			}

			var instanceViewGuid = Guid.Empty;
			var referenceViewGuid = Guid.Empty;

			if (instanceGuid != Guid.Empty && subFormGuid == Guid.Empty && subFormInstanceGuid == Guid.Empty)
			{
				// This is an Item with no subform, and so its instanceGuid is a view instance GUID.
				if (_current is IPanelContainer panelContainer)
				{
					instanceViewGuid = GetViewGuidFromInstance(panelContainer, instanceGuid);
				}
			}
			else if (subFormGuid != Guid.Empty && subFormInstanceGuid == Guid.Empty)
			{
				// This is a SubForm, and so the subFormGuid is a sub-form GUID, not a sub-form instance GUID.
				var target = GetSubItemGuidFromSubForm(_current, subFormGuid, out var isForm);

				if (isForm == false)
				{
					instanceViewGuid = target;
				}
				else if (isForm == true)
				{
					referenceViewGuid = target;
				}
			}
			else
			{
				// Reached when a sub-form instance GUID is set. The sub-form is searched in the
				// view hosting the instance when there is one, otherwise in the current object. A
				// form target is merged, and the sub-form instance is then resolved to a view
				// inside it.
				IBaseNamedObject subFormContainer = null;

				if (instanceGuid != Guid.Empty)
				{
					// This is an Item with a SubForm
					if (_current is IPanelContainer panelContainer)
					{
						instanceViewGuid = GetViewGuidFromInstance(panelContainer, instanceGuid);
						// GetView may return null, in which case the line below falls back to the
						// current object.
						subFormContainer = GetView(instanceViewGuid);
					}
				}

				subFormContainer ??= _current;

				var targetGuid = GetSubItemGuidFromSubForm(subFormContainer, subFormGuid, out var isForm);

				if (targetGuid != Guid.Empty)
				{
					if (isForm == true)
					{
						var subForm = GetForm(targetGuid);

						if (subForm != null && subFormInstanceGuid != Guid.Empty)
						{
							EnsureMerged(subForm.Guid, true);

							instanceViewGuid = GetViewGuidFromInstance(subForm, subFormInstanceGuid);
						}
					}
				}
			}

			if (instanceViewGuid != Guid.Empty)
			{
				EnsureMerged(instanceViewGuid, false);
			}

			if (referenceViewGuid != Guid.Empty)
			{
				EnsureMerged(referenceViewGuid, true);
			}

			_mergedGlobalItems.Add(new Tuple<Guid, Guid, Guid>(instanceGuid, subFormGuid, subFormInstanceGuid));
		}

		/// <summary>
		/// Returns early when the GUID is the current target, when references are not merged, when
		/// it is already recorded as merged, or when the context maps it to some other GUID.
		/// Example: with X→Y recorded, GetChangedGuid(X) is Y, which is neither empty nor X, so X
		/// is skipped.
		/// </summary>
		private void EnsureMerged(Guid guid, bool isForm)
		{
			if (guid == Guid.Empty)
			{
				throw new ArgumentOutOfRangeException(nameof(guid));
			}

			if (_current.Guid == guid)
			{
				return;
			}

			if (!_mergeReferences)
			{
				return;
			}

			if (_mergeContext.Merged.Contains(guid))
			{
				return;
			}

			if (!new[] { Guid.Empty, guid }.Contains(GetChangedGuid(guid)))
			{
				return;
			}

			// Just mark it as pending
			_mergeContext.Merged.Add(guid);

			// Now merge
			if (_infoProvider != null)
			{
				// The GUID is recorded before the provider runs, so any nested merge reaching it
				// again returns at the Contains check, which stops cycles between forms and views
				// that reference each other.
				if (isForm)
				{
					_infoProvider.MergeForm(guid);
				}
				else
				{
					_infoProvider.MergeView(guid);
				}
			}

			// Mark it as merged
			_mergeContext.Merged.Add(guid);
		}

		/// <summary>
		/// Gets the view GUID for a view instance of the container, caching the lookup per container to prevent potentially repeated lookup.
		/// </summary>
		internal Guid GetViewGuidFromInstance(IPanelContainer container, Guid instanceGuid)
		{
			if (container == null)
				throw new ArgumentNullException(nameof(container));

			if (instanceGuid == Guid.Empty)
				throw new ArgumentOutOfRangeException(nameof(instanceGuid));

			var containerGuid = ((IBaseNamedObject)container).Guid;

			// The map is built once per container GUID and reused for the rest of this utility's
			// life.
			if (!_instanceTargets.ContainsKey(containerGuid))
			{
				var result = GetViewGuidsFromInstance(container);

				_instanceTargets[containerGuid] = result;
			}

			// An instance GUID that is no area item in the container yields Guid.Empty, which
			// callers treat as not found.
			if (_instanceTargets.TryGetValue(containerGuid, out var values) && values.TryGetValue(instanceGuid, out var viewGuid))
			{
				return viewGuid;
			}

			return Guid.Empty;
		}

		/// <summary>
		/// Gets all the view instances from an information object in a view instance to view guid dictionary. 
		/// </summary>
		/// <exception cref="ArgumentNullException">container object cannot be null.</exception>
		private static IDictionary<Guid, Guid> GetViewGuidsFromInstance(IPanelContainer container)
		{
			if (container == null)
			{
				throw new ArgumentNullException(nameof(container));
			}

			var result = new Dictionary<Guid, Guid>();

			foreach (Panel panel in container.Panels)
			{
				foreach (Area area in panel.Areas)
				{
					foreach (AreaItem areaItem in area.Items)
					{
						// Keys are area item GUIDs, so an instance GUID names the area item
						// hosting a view; a repeated key keeps the later value.
						if (areaItem.Guid != Guid.Empty)
						{
							result[areaItem.Guid] = areaItem.ViewGuid;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the form or view GUID opened by a sub-form of the container, caching the lookup per container to prevent potentially repeated lookup.
		/// </summary>
		internal Guid GetSubItemGuidFromSubForm(IBaseNamedObject container, Guid subFormGuid, out bool? isForm)
		{
			if (container == null)
			{
				throw new ArgumentNullException(nameof(container));
			}

			if (subFormGuid == Guid.Empty)
			{
				throw new ArgumentOutOfRangeException(nameof(subFormGuid));
			}

			if (!_subFormTargets.ContainsKey(container.Guid))
			{
				var result = GetSubItemGuidsFromSubForm(container);

				_subFormTargets[container.Guid] = result;
			}

			if (_subFormTargets.TryGetValue(container.Guid, out var values) && values.TryGetValue(subFormGuid, out var subItem))
			{
				isForm = subItem.Item2;
				return subItem.Item1;
			}

			// Null signals "not found"; callers test for true and false explicitly, so null takes
			// neither branch.
			isForm = null;

			return Guid.Empty;
		}

		/// <summary>
		/// Gets all the subform instances from an information object in a view instance to view guid dictionary. 
		/// </summary>
		/// <exception cref="ArgumentNullException">container object cannot be null.</exception>
		private static IDictionary<Guid, Tuple<Guid, bool>> GetSubItemGuidsFromSubForm(IBaseNamedObject container)
		{
			if (container == null)
			{
				throw new ArgumentNullException(nameof(container));
			}

			var targets = new Dictionary<Guid, Tuple<Guid, bool>>();

			((IStateContainer)container).States.FindSubActions((action) =>
			{
				// OpenForm actions map to their FormID with isForm true, and OpenDialog actions to
				// their ViewID with isForm false. Other action types and empty IDs are skipped,
				// and entries are keyed by the action's SubFormGuid.
				var isForm = false;
				var guid = Guid.Empty;

				if (action.ActionType == ActionType.OpenForm)
				{
					isForm = true;
					guid = action.Properties.GetGuid(FORMID_PROPERTY_NAME, Guid.Empty);
				}
				else if (action.ActionType == ActionType.OpenDialog)
				{
					guid = action.Properties.GetGuid(VIEWID_PROPERTY_NAME, Guid.Empty);
				}

				if (guid != Guid.Empty)
				{
					targets[action.SubFormGuid] = new Tuple<Guid, bool>(guid, isForm);
				}

				return false;
			}, null, false);

			return targets;
		}

		#endregion

		#region IDisposable

		/// <summary>
		/// Releases the context and all caches and queues. Merge must not be called afterwards,
		/// since the queue lists are left null.
		/// </summary>
		public void Dispose()
		{
			_current = null;
			_mergeContext = null;
			_properties = null;
			_mappings = null;
			_expressions = null;
			_updateSubFormGuids = null;
			_mergedGlobalItems = null;
			_instanceTargets = null;
			_subFormTargets = null;
			_forms = null;
			_views = null;
		}

		#endregion

		#endregion

		#region Internal classes

		/// <summary>
		/// Handed to OnMergeCompleted, carrying the two definition maps that Merge built from
		/// source and target before any GUID changed.
		/// </summary>
		internal class MergeCompletedResult
		{
			internal DefinitionMap SourceMap
			{
				get;
				set;
			}

			internal DefinitionMap TargetMap
			{
				get;
				set;
			}
		}

		#endregion
	}
}
