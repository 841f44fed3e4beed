/*
 * Rewrites the GUIDs of a target Form or View so that parts matching a source object take the
 * source's GUIDs, and unmatched parts get new or already-mapped GUIDs. Merge first renumbers
 * identities in a fixed order: the form or view, its sources and fields, parameters, control
 * expressions, controls, layout, validation groups and the state, event, handler, action and
 * condition tree. Every old-to-new pair goes through LogChange into the shared MergeContext and
 * out to OnMergeContextUpdated. Property collections, mappings, expressions and sub-form updates
 * are queued along the way and rewritten only at the end, once all identities are known.
 * Referenced forms and views found through instance or sub-form GUIDs are merged first through the
 * info provider, and the Merged set stops them being merged twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Design.Merging.Hashing;

namespace SourceCode.Forms.Design.Merging
{
  using Authoring;
  using Authoring.Eventing;
  using Authoring.Filters;
  using Authoring.Styling;

  /// <summary>
  /// Per-merge state lives in instance fields, so one Merge call must finish before the next
  /// starts. Merge resets the reuse flags, maps and context, but the queues, caches and the
  /// merged-tuple set carry over to later calls on the same instance until Dispose clears them.
  /// </summary>
  internal class MergeUtility :
    IDisposable
  {
    #region Constructors

    /// <summary>
    /// The provider loads referenced forms and views and merges them on request. It may be null:
    /// GetView and GetForm then cache null, and EnsureMerged only records the GUID as merged.
    /// </summary>
    internal MergeUtility(IMergeInfoProvider infoProvider)
    {
      _infoProvider = infoProvider;
    }

    #endregion

    #region Nested Types

    /// <summary>
    /// Handed to OnMergeCompleted. It exposes the two definition maps built at the start of Merge,
    /// before any target GUID changed.
    /// </summary>
    internal class MergeCompletedResult
    {
      internal DefinitionMap SourceMap { get; set; }
      internal DefinitionMap TargetMap { get; set; }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Raised by LogChange for every recorded change, with the old GUID, the new GUID and the
    /// object whose GUID or reference changed.
    /// </summary>
    internal Action<Guid, Guid, BaseObject> OnMergeContextUpdated { get; set; }
    internal System.Action OnMergeStarted { get; set; }
    internal Action<MergeCompletedResult> OnMergeCompleted { get; set; }

    #endregion

    #region Methods

    #region Public Methods

    /// <summary>
    /// Both objects must be Forms, or both must be Views, since any other pair reaches the View
    /// casts below and throws. The target is changed in place. With mergeReferences false,
    /// EnsureMerged never asks the provider to merge referenced forms or views.
    /// </summary>
    internal void Merge(IBaseNamedObject source, IBaseNamedObject target, MergeContext mergeContext, bool mergeReferences = true)
    {
      if (source == null)
        throw new ArgumentNullException("source");
      if (target == null)
        throw new ArgumentNullException("target");
      if (mergeContext == null)
        throw new ArgumentNullException("mergeContext");

      // Raised before any GUID in the target changes.
      if (OnMergeStarted != null)
        OnMergeStarted();

      // Marks the target as merged up front, so a reference back to it found while merging its
      // children does not start a nested merge of the same object.
      mergeContext.Merged.Add(target.Guid);

      // From here on, every helper reads this shared state, so these assignments must come before
      // any Merge* call.
      _mergeContext = mergeContext;
      _current = target;
      // True when a form or view is merged with itself. MergeControls then keeps control GUIDs
      // unless the context already maps them.
      _mergeWithSelf = source.Guid == target.Guid;
      // Each reuse flag starts false and turns true at the first target item whose GUID is already
      // in the matching source collection. After that, every later item of that kind keeps its own
      // GUID for the rest of this merge.
      _reuseEventGuids = false;
      _reuseHandlerGuids = false;
      _reuseActionGuids = false;
      _reuseConditionGuids = false;
      _reuseValidationGroupGuids = false;
      _reuseValidationGroupControlGuids = false;
      _mergeReferences = mergeReferences;
      // Both maps are built now, from the untouched objects. Later hash lookups in GetSourceGuid
      // therefore need the pre-merge target GUIDs, which is why callers capture them before
      // SetGuid.
      _sourceMap = new DefinitionMap(source, false);
      _targetMap = new DefinitionMap(target, false);

      var sourceForm = source as Form;
      var targetForm = target as Form;
      View targetView = null;
      var merged = false;

      // Forms carry parameters and panels, views carry sources, parameters and a canvas. The flag
      // records which branch ran, for the layout step below.
      if (sourceForm != null && targetForm != null)
      {
        MergeForm(sourceForm, targetForm);
        MergeParameters(sourceForm.Parameters, targetForm.Parameters);
        merged = true;
      }
      else
      {
        var sourceView = (View)source;
        targetView = (View)target;
        MergeView(sourceView, targetView);
        // Sources, and with them fields, are renumbered before controls, so MergeControls can map
        // each control's FieldGuid through the context.
        MergeSources(sourceView.Sources, targetView.Sources);
        MergeParameters(sourceView.Parameters, targetView.Parameters);
      }

      // Control expressions are renumbered before controls, because MergeControls rewrites each
      // control's ExpressionGuid from the context.
      MergeControlExpressions(((IExpressionContainer)source).Expressions, ((IExpressionContainer)target).Expressions);
      MergeControls(((IControlContainer)source).Controls, ((IControlContainer)target).Controls);

      // Layout items refer to controls, panels and sections by GUID, so this step needs the
      // control GUIDs that MergeControls has just logged.
      if (merged)
        UpdatePanels(sourceForm.Panels, targetForm.Panels);
      else
        UpdateCanvas(targetView.Canvas);

      // Expressions inside control expressions point at controls and fields, which all have their
      // final GUIDs by now.
      UpdateControlExpressions(((IExpressionContainer)target).Expressions);
      MergeValidationGroups(((IValidationGroupContainer)source).ValidationGroups, ((IValidationGroupContainer)target).ValidationGroups);
      MergeStates(((IStateContainer)source).States, ((IStateContainer)target).States);

      // Only views have sources, so a form merge skips this step.
      if (targetView != null)
        UpdateSourceContext(targetView.Sources);

      // These passes rewrite the references queued during the steps above. They run after every
      // identity has been renumbered, so GetChangedGuid can find the final value for each
      // reference.
      UpdateMappings();
      UpdateProperties();
      UpdateExpressions();
      // Deferred sub-form GUID updates run last of all, after the ShowForm and ShowView actions
      // have set their new sub-form GUIDs.
      UpdateSubFormGuids();

      // The target's GUID has changed to the source's by now, so this marks the post-merge GUID as
      // merged as well.
      mergeContext.Merged.Add(target.Guid);

      if (OnMergeCompleted != null)
        OnMergeCompleted(new MergeCompletedResult
        {
          SourceMap = _sourceMap,
          TargetMap = _targetMap
        });
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// The view takes the source's GUID as both its identity and its ControlGuid. The old GUID is
    /// logged, so references to the old view GUID resolve to the source's.
    /// </summary>
    private void MergeView(View source, View target)
    {
      LogChange(target.Guid, source.Guid, target);
      target.SetGuid(source.Guid);
      target.ControlGuid = source.Guid;

      MergeContextControl(source, target);
    }

    /// <summary>
    /// Same as MergeView, but for forms: identity and ControlGuid both become the source form's
    /// GUID.
    /// </summary>
    private void MergeForm(Form source, Form target)
    {
      LogChange(target.Guid, source.Guid, target);
      target.SetGuid(source.Guid);
      target.ControlGuid = source.Guid;

      MergeContextControl(source, target);
    }

    /// <summary>
    /// Finds the first control of type Form or View, compared case-insensitively, on each side. It
    /// gives the target one the source one's GUID, or else a mapped or new GUID. If the target has
    /// no such control, nothing changes.
    /// </summary>
    private void MergeContextControl(IControlContainer source, IControlContainer target)
    {
      Control sourceControl = null;
      Control targetControl = null;

      foreach (Control sControl in source.Controls)
      {
        if (sControl.Type.Equals(FORM_CONTROL_TYPE, StringComparison.InvariantCultureIgnoreCase) ||
          sControl.Type.Equals(VIEW_CONTROL_TYPE, StringComparison.InvariantCultureIgnoreCase))
        {
          sourceControl = sControl;
          break;
        }
      }

      foreach (Control tControl in target.Controls)
      {
        if (tControl.Type.Equals(FORM_CONTROL_TYPE, StringComparison.InvariantCultureIgnoreCase) ||
          tControl.Type.Equals(VIEW_CONTROL_TYPE, StringComparison.InvariantCultureIgnoreCase))
        {
          targetControl = tControl;
          break;
        }
      }

      if (targetControl != null)
      {
        Guid guid;

        if (sourceControl != null)
          guid = sourceControl.Guid;
        else
          guid = GetChangedGuid(targetControl.Guid, Guid.NewGuid());

        targetControl.SetGuid(guid);
      }
    }

    /// <summary>
    /// Matched sources take the source's GUID and unmatched ones get a new GUID. Fields are merged
    /// against the matched source, or against a newly built collection, so GetField finds nothing
    /// and every field is renumbered.
    /// </summary>
    private void MergeSources(SourceCollection sourceSources, SourceCollection targetSources)
    {
      var sourcesToIgnore = new List<Source>();

      foreach (Source tSource in targetSources)
      {
        Guid guid;
        Source matchedSource = GetSource(sourceSources, tSource, sourcesToIgnore);

        if (matchedSource == null)
          guid = Guid.NewGuid();
        else
        {
          // A source once matched is excluded from later searches, so two target sources never
          // take the same GUID. For example, two target sources both named Customer will match two
          // different source sources, or the second gets a new GUID.
          sourcesToIgnore.Add(matchedSource);
          guid = matchedSource.Guid;
        }

        LogChange(tSource.Guid, guid, tSource);
        tSource.SetGuid(guid);

        MergeFields(matchedSource == null ? new FieldCollection(null) : matchedSource.Fields, tSource.Fields);
      }
    }

    /// <summary>
    /// Each field takes the GUID of the field GetField matches, or a new GUID. The change is logged
    /// either way, even when the GUID is unchanged.
    /// </summary>
    private void MergeFields(FieldCollection sourceFields, FieldCollection targetFields)
    {
      foreach (Field tField in targetFields)
      {
        Guid guid;
        Field sField = GetField(sourceFields, tField);

        if (sField == null)
          guid = Guid.NewGuid();
        else
          guid = sField.Guid;

        LogChange(tField.Guid, guid, tField);
        tField.SetGuid(guid);
      }
    }

    /// <summary>
    /// Parameters are matched by name through the source collection. An unmatched parameter keeps a
    /// GUID it was already mapped to, and gets a new one only if no mapping exists.
    /// </summary>
    private void MergeParameters(ViewParameterCollection sourceParameters, ViewParameterCollection targetParameters)
    {
      foreach (ViewParameter tParameter in targetParameters)
      {
        Guid guid;
        if (sourceParameters.Contains(tParameter.Name))
          guid = sourceParameters[tParameter.Name].Guid;
        else
          guid = GetChangedGuid(tParameter.Guid, Guid.NewGuid());

        LogChange(tParameter.Guid, guid, tParameter);
        tParameter.SetGuid(guid);
      }
    }

    /// <summary>
    /// Same rule as the view overload, applied to form parameters.
    /// </summary>
    private void MergeParameters(FormParameterCollection sourceParameters, FormParameterCollection targetParameters)
    {
      foreach (FormParameter tParameter in targetParameters)
      {
        Guid guid;

        if (sourceParameters.Contains(tParameter.Name))
          guid = sourceParameters[tParameter.Name].Guid;
        else
          guid = GetChangedGuid(tParameter.Guid, Guid.NewGuid());

        LogChange(tParameter.Guid, guid, tParameter);
        tParameter.SetGuid(guid);
      }
    }

    /// <summary>
    /// Expressions are matched by GUID or by case-insensitive name, and each source expression is
    /// taken at most once.
    /// </summary>
    private void MergeControlExpressions(ControlExpressionCollection sourceExpressions, ControlExpressionCollection targetExpressions)
    {
      var sourcesToIgnore = new List<ControlExpression>();

      foreach (ControlExpression tExpression in targetExpressions)
      {
        Guid guid;
        ControlExpression matchedSource = GetControlExpression(sourceExpressions, tExpression, sourcesToIgnore);

        // An unmatched expression keeps its own GUID unless a source expression already has it.
        // That happens when the source expression with that GUID was taken by an earlier match,
        // and reusing the GUID would give two expressions the same identity.
        if (matchedSource == null)
        {
          if (!sourceExpressions.Contains(tExpression.Guid))
            guid = tExpression.Guid;
          else
            guid = GetChangedGuid(tExpression.Guid, Guid.NewGuid());
        }
        else
        {
          sourcesToIgnore.Add(matchedSource);
          guid = matchedSource.Guid;
        }

        LogChange(tExpression.Guid, guid, tExpression);
        tExpression.SetGuid(guid);
      }
    }

    /// <summary>
    /// Renumbers ordinary controls. The Form or View control is skipped here because
    /// MergeContextControl handles it.
    /// </summary>
    private void MergeControls(ControlCollection sourceControls, ControlCollection targetControls)
    {
      foreach (Control tControl in targetControls)
      {
        if (tControl.Type.Equals(VIEW_CONTROL_TYPE, StringComparison.InvariantCultureIgnoreCase) ||
          tControl.Type.Equals(FORM_CONTROL_TYPE, StringComparison.InvariantCultureIgnoreCase))
          continue;

        // Queued so that GUID-valued properties are rewritten by UpdateProperties once all
        // identities are known.
        _properties.Add(tControl.Properties);

        var guid = Guid.Empty;
        var match = Guid.Empty;
        // Matches a source control by case-insensitive name or by identical GUID, taking the first
        // hit.
        Control sourceControl = GetControl(sourceControls, tControl.Name, tControl.Guid);

        if (sourceControl != null)
        {
          match = sourceControl.Guid;

          // When the matched control sits at the same index on both sides, only an existing
          // mapping is taken. If none exists, guid stays Empty and the fallback below decides.
          if (sourceControls.IndexOf(sourceControl) == targetControls.IndexOf(tControl))
            guid = GetChangedGuid(tControl.Guid);
        }

        // Fallback order: a self-merge keeps any existing mapping only; otherwise an existing
        // mapping wins, then the matched source GUID, then a new GUID. For example, a control with
        // no mapping whose source match has GUID S gets S.
        if (guid == Guid.Empty)
        {
          if (_mergeWithSelf)
            guid = GetChangedGuid(tControl.Guid);
          else if (!match.Equals(Guid.Empty))
            guid = GetChangedGuid(tControl.Guid, match);
          else
            guid = GetChangedGuid(tControl.Guid, Guid.NewGuid());
        }

        // The field GUID is taken from the context, filled by MergeFields. The Field property is
        // kept in step, but only where the control already has that property.
        if (tControl.FieldGuid != null)
        {
          var fieldGuid = GetChangedGuid(tControl.FieldGuid.Value);
          tControl.FieldGuid = fieldGuid;

          if (tControl.Properties.Contains(FIELD_PROPERTY_NAME))
            tControl.Properties.Set(FIELD_PROPERTY_NAME, fieldGuid);
        }

        // Unlike Field, the ControlExpression property is set whether or not the control already
        // has it.
        if (tControl.ExpressionGuid != null)
        {
          var controlExpressionGuid = GetChangedGuid(tControl.ExpressionGuid.Value);
          tControl.ExpressionGuid = controlExpressionGuid;
          tControl.Properties.Set(CONTROL_EXPRESSION_PROPERTY_NAME, controlExpressionGuid);
        }

        // A change is logged only when the GUID actually moves, so a self-merge that keeps its
        // GUIDs adds nothing to the context.
        if (guid != Guid.Empty && tControl.Guid != guid)
        {
          LogChange(tControl.Guid, guid, tControl);
          tControl.SetGuid(guid);
        }

        // Styles are merged against the matched control's styles, or against a newly built
        // collection, which gives every style a new GUID.
        MergeConditionalStyles(sourceControl == null ? new ConditionalStyleCollection(null) : sourceControl.ConditionalStyles, tControl.ConditionalStyles);
      }
    }

    /// <summary>
    /// Styles match by case-insensitive name and take the source style's GUID, or a new one.
    /// </summary>
    private void MergeConditionalStyles(ConditionalStyleCollection sourceStyles, ConditionalStyleCollection targetStyles)
    {
      foreach (ConditionalStyle tStyle in targetStyles)
      {
        Guid guid;
        ConditionalStyle sStyle = GetConditionalStyle(sourceStyles, tStyle.Name);

        if (sStyle == null)
          guid = Guid.NewGuid();
        else
          guid = sStyle.Guid;

        LogChange(tStyle.Guid, guid, tStyle);
        tStyle.SetGuid(guid);

        // Style conditions are queued for UpdateExpressions, because they may refer to controls
        // not yet renumbered.
        if (tStyle.Condition != null)
          _expressions.Add(tStyle.Condition);
      }
    }

    /// <summary>
    /// Walks the target state tree parent-first. Each state is matched anywhere in the full source
    /// tree through GetState, by base flag, default flag or name, so a nested state can match a
    /// source state at another depth.
    /// </summary>
    private void MergeStates(StateCollection sources, StateCollection targets)
    {
      foreach (State t in targets)
      {
        Guid guid;
        State s = GetState(sources, t.IsBase, t.IsDefault, t.Name);

        if (s == null)
          guid = Guid.NewGuid();
        else
          guid = s.Guid;

        // The change is logged only for states whose Form is set. Other states change GUID without
        // a context entry.
        if (t.Form != null)
          LogChange(t.Guid, guid, t);

        // Captured before SetGuid, because event lookups in _targetMap use the GUIDs the target
        // had when the map was built.
        var targetOriginalParentGuid = t.Guid;

        t.SetGuid(guid);
        // The parent was processed earlier in this walk, so its old GUID is already mapped to its
        // new one.
        t.ParentGuid = GetChangedGuid(t.ParentGuid);

        MergeEvents(s == null ? new EventCollection(null) : s.Events, t.Events, targetOriginalParentGuid);
        MergeStates(sources, t.States);
      }
    }

    /// <summary>
    /// Renumbers a state's events. targetOriginalParentGuid is the state's pre-merge GUID, used by
    /// GetEvent to find the counterpart through the definition maps.
    /// </summary>
    private void MergeEvents(EventCollection sources, EventCollection targets,
      Guid targetOriginalParentGuid)
    {
      foreach (Event target in targets)
      {
        _properties.Add(target.Properties);

        // Merges any form or view this event reaches through its instance or sub-form before
        // reading mappings, so their GUIDs are in the context.
        EnsureMerge(target.InstanceGuid, target.SubFormGuid);

        // Empty from GetChangedGuid means there is no mapping, and the field is then left alone.
        Guid sourceGuid = GetChangedGuid(target.SourceGuid);
        Guid instanceGuid = GetChangedGuid(target.InstanceGuid);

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

        // Sub-form GUIDs are set by ShowForm and ShowView actions handled later in the walk, so
        // this update is deferred to UpdateSubFormGuids.
        _updateSubFormGuids.Add(() =>
        {
          // the subform guids are updated last
          var subFormGuid = GetChangedGuid(target.SubFormGuid);
          if (subFormGuid != Guid.Empty)
          {
            LogChange(target.SubFormGuid, subFormGuid, target);
            target.SubFormGuid = subFormGuid;
          }
        });

        Event sourceEvent;
        var guid = Guid.Empty;
        var definitionGuid = Guid.Empty;

        var targetOriginalGuid = target.Guid;

        // An exact GUID match turns on the sticky reuse flag. From then on every event, matched or
        // not, keeps its current GUID.
        if (sources.Contains(target.Guid))
        {
          _reuseEventGuids = true;
          sourceEvent = sources[target.Guid];
        }
        else
          sourceEvent = GetEvent(sources, target, targetOriginalParentGuid);

        // In reuse mode only an existing mapping of the definition GUID is applied. Otherwise the
        // event gets a new GUID, and its definition takes the source event's definition, a new
        // GUID, or nothing for reference events.
        if (_reuseEventGuids)
        {
          guid = target.Guid;
          definitionGuid = GetChangedGuid(target.DefinitionGuid, Guid.Empty);
        }
        else
        {
          guid = Guid.NewGuid();

          if (sourceEvent == null)
            definitionGuid = GetChangedGuid(target.DefinitionGuid, target.IsReference ? Guid.Empty : Guid.NewGuid());
          else
            definitionGuid = GetChangedGuid(target.DefinitionGuid, sourceEvent.DefinitionGuid);
        }

        LogChange(target.Guid, guid, target);
        target.SetGuid(guid);

        // Empty means leave the definition GUID as it is. This is the case for reference events
        // with no mapping, and in reuse mode when no mapping exists.
        if (!definitionGuid.Equals(Guid.Empty))
        {
          LogChange(target.DefinitionGuid, definitionGuid, target);
          target.DefinitionGuid = definitionGuid;
        }

        // Handlers get the event's pre-merge GUID as their parent key for definition-map lookups.
        MergeHandlers(sourceEvent == null ? new HandlerCollection(null) : sourceEvent.Handlers, target.Handlers, targetOriginalGuid);
      }
    }

    /// <summary>
    /// Follows the same reuse, match and definition rules as MergeEvents, then descends into
    /// actions, conditions and the handler function.
    /// </summary>
    private void MergeHandlers(HandlerCollection sources, HandlerCollection targets,
      Guid targetOriginalParentGuid)
    {
      foreach (Handler target in targets)
      {
        Handler sourceHandler;

        if (sources.Contains(target.Guid))
        {
          _reuseHandlerGuids = true;
          sourceHandler = sources[target.Guid];
        }
        else
          sourceHandler = GetSourceGuid(sources.Cast<Handler>(), target, targetOriginalParentGuid);

        Guid guid, definitionGuid;

        if (_reuseHandlerGuids)
        {
          guid = target.Guid;
          definitionGuid = GetChangedGuid(target.DefinitionGuid, Guid.Empty);
        }
        else
        {
          guid = Guid.NewGuid();

          if (sourceHandler == null)
            definitionGuid = GetChangedGuid(target.DefinitionGuid, target.IsReference ? Guid.Empty : Guid.NewGuid());
          else
            definitionGuid = GetChangedGuid(target.DefinitionGuid, sourceHandler.DefinitionGuid);
        }

        // Captured before SetGuid so that child actions and conditions can look themselves up
        // under their pre-merge parent.
        var targetOriginalGuid = target.Guid;

        LogChange(target.Guid, guid, target);
        target.SetGuid(guid);

        if (!definitionGuid.Equals(Guid.Empty))
        {
          LogChange(target.DefinitionGuid, definitionGuid, target);
          target.DefinitionGuid = definitionGuid;
        }

        MergeActions(sourceHandler == null ? new ActionCollection(null) : sourceHandler.Actions, target.Actions, targetOriginalGuid);
        MergeConditions(sourceHandler == null ? new ConditionCollection(null) : sourceHandler.Conditions, target.Conditions, targetOriginalGuid);
        
        if (target.Function != null)
          MergeHandlerFunction(sourceHandler == null ? null : sourceHandler.Function, target.Function);
      }
    }

    /// <summary>
    /// The function keeps the source function's GUID when the names match case-insensitively, and
    /// gets a new GUID otherwise. Its instance and sub-form references are mapped now, and the
    /// function is queued for expression rewriting.
    /// </summary>
    private void MergeHandlerFunction(HandlerFunction source, HandlerFunction target)
    {
      if (target != null)
      {
        EnsureMerge(target.InstanceGuid, target.SubFormGuid);

        Guid guid;
        if (source != null && source.Name.Equals(target.Name, StringComparison.OrdinalIgnoreCase))
          guid = source.Guid;
        else
          guid = Guid.NewGuid();

        Guid instanceGuid = GetChangedGuid(target.InstanceGuid);
        Guid subFormGuid = GetChangedGuid(target.SubFormGuid);

        if (!instanceGuid.Equals(Guid.Empty))
        {
          LogChange(target.InstanceGuid, instanceGuid, target);
          target.InstanceGuid = instanceGuid;
        }

        if (!subFormGuid.Equals(Guid.Empty))
        {
          LogChange(target.SubFormGuid, subFormGuid, target);
          target.SubFormGuid = subFormGuid;
        }

        LogChange(target.Guid, guid, target);
        target.SetGuid(guid);

        _expressions.Add(target);
      }
    }

    /// <summary>
    /// Renumbers actions. Before any GUID is read, it merges the forms and views the action names
    /// through FormID, ViewID, instance, sub-form and sub-form-instance GUIDs.
    /// </summary>
    private void MergeActions(ActionCollection sources, ActionCollection targets,
      Guid targetOriginalParentGuid)
    {
      foreach (Action target in targets)
      {
        // Only the action's own, non-reference, non-inherited ShowForm or ShowView actions get a
        // new sub-form GUID. Others only follow the mapping later.
        var updateSubFormGuid = !(target.IsReference || target.IsInherited) &&
          (target.ActionType == ActionType.ShowForm || target.ActionType == ActionType.ShowView);

       _properties.Add(target.Properties);

        Guid formGuid = target.Properties.GetGuid(FORMID_PROPERTY_NAME, Guid.Empty);

        // A FormID property names a form to merge and a ViewID property names a view, hence the
        // differing isForm flags.
        if (formGuid != Guid.Empty)
          EnsureMerged(formGuid, true);

        formGuid = target.Properties.GetGuid(VIEWID_PROPERTY_NAME, Guid.Empty);

        if (formGuid != Guid.Empty)
          EnsureMerged(formGuid, false);

        EnsureMerge(target.InstanceGuid, target.SubFormGuid, target.SubFormInstanceGuid);

        Guid subFormGuid = Guid.Empty;

        Action sourceAction;

        if (sources.Contains(target.Guid))
        {
          _reuseActionGuids = true;
          sourceAction = sources[target.Guid];
        }
        else
          sourceAction = GetSourceGuid(sources.Cast<Action>(), target, targetOriginalParentGuid);

        Guid guid, definitionGuid;

        if (_reuseActionGuids)
        {
          guid = target.Guid;
          definitionGuid = GetChangedGuid(target.DefinitionGuid, Guid.Empty);
        }
        else
        {
          guid = Guid.NewGuid();

          if (sourceAction == null)
            definitionGuid = GetChangedGuid(target.DefinitionGuid, target.IsReference ? Guid.Empty : Guid.NewGuid());
          else
            definitionGuid = GetChangedGuid(target.DefinitionGuid, sourceAction.DefinitionGuid);

          // The new sub-form GUID is chosen here, but it is applied by switchSubFormGuid below,
          // after the action's own GUID is logged.
          if (updateSubFormGuid)
            subFormGuid = GetChangedGuid(target.SubFormGuid, Guid.NewGuid());
        }

        var instanceGuid = GetChangedGuid(target.InstanceGuid);
        var subFormInstanceGuid = GetChangedGuid(target.SubFormInstanceGuid);
        var targetOriginalGuid = target.Guid;

        LogChange(target.Guid, guid, target);
        target.SetGuid(guid);

        if (!definitionGuid.Equals(Guid.Empty))
        {
          LogChange(target.DefinitionGuid, definitionGuid, target);
          target.DefinitionGuid = definitionGuid;
        }

        if (!instanceGuid.Equals(Guid.Empty))
        {
          LogChange(target.InstanceGuid, instanceGuid, target);
          target.InstanceGuid = instanceGuid;
        }

        // If no sub-form GUID was picked above, it uses whatever mapping exists when it runs. Run
        // immediately, it uses the current context; run deferred, it sees mappings added by later
        // actions.
        var switchSubFormGuid = new System.Action(() =>
          {
            if (subFormGuid == Guid.Empty)
              subFormGuid = GetChangedGuid(target.SubFormGuid);

            if (subFormGuid != Guid.Empty)
            {
              LogChange(target.SubFormGuid, subFormGuid, target);
              target.SubFormGuid = subFormGuid;
            }
          });

        // Owning actions switch at once, so their new sub-form GUID is in the context before any
        // deferred update reads it.
        if (updateSubFormGuid)
          switchSubFormGuid();
        else
          _updateSubFormGuids.Add(switchSubFormGuid);

        if (!subFormInstanceGuid.Equals(Guid.Empty))
        {
          LogChange(target.SubFormInstanceGuid, subFormInstanceGuid, target);
          target.SubFormInstanceGuid = subFormInstanceGuid;
        }

        // Parameter and result mappings are queued for UpdateMappings, since their sources and
        // targets may be renumbered later in the walk.
        _mappings.Add(target.Parameters);
        _mappings.Add(target.Results);

        // Nested handlers use this action's pre-merge GUID as their parent key.
        MergeHandlers(sourceAction == null ? new HandlerCollection(null) : sourceAction.Handlers, target.Handlers, targetOriginalGuid);
      }
    }

    /// <summary>
    /// Follows the same reuse, match and definition rules as actions. Its design properties,
    /// properties and logical expressions are queued for the final passes.
    /// </summary>
    private void MergeConditions(ConditionCollection sources, ConditionCollection targets,
      Guid targetOriginalParentGuid)
    {
      foreach (Condition target in targets)
      {
        _properties.Add(target.DesignProperties);
        _properties.Add(target.Properties);

        foreach (LogicalExpression expression in target.Expressions)
        {
          _expressions.Add(expression);
        }

        Condition source;
        if (sources.Contains(target.Guid))
        {
          _reuseConditionGuids = true;
          source = sources[target.Guid];
        }
        else
          source = GetSourceGuid(sources.Cast<Condition>(), target, targetOriginalParentGuid);

        Guid guid, definitionGuid;

        if (_reuseConditionGuids)
        {
          guid = target.Guid;
          definitionGuid = GetChangedGuid(target.DefinitionGuid, Guid.Empty);
        }
        else
        {
          guid = Guid.NewGuid();

          if (source == null)
            definitionGuid = GetChangedGuid(target.DefinitionGuid, target.IsReference ? Guid.Empty : Guid.NewGuid());
          else
            definitionGuid = GetChangedGuid(target.DefinitionGuid, source.DefinitionGuid);
        }

        Guid instanceGuid = GetChangedGuid(target.InstanceGuid);

        LogChange(target.Guid, guid, target);
        target.SetGuid(guid);

        if (!definitionGuid.Equals(Guid.Empty))
        {
          LogChange(target.DefinitionGuid, definitionGuid, target);
          target.DefinitionGuid = definitionGuid;
        }

        if (!instanceGuid.Equals(Guid.Empty))
        {
          LogChange(target.InstanceGuid, instanceGuid, target);
          target.InstanceGuid = instanceGuid;
        }

        // The sub-form GUID is deferred, as in MergeEvents, until all sub-form actions have been
        // switched.
        _updateSubFormGuids.Add(() =>
        {
          // the subform guids are updated last
          var subFormGuid = GetChangedGuid(target.SubFormGuid);
          if (subFormGuid != Guid.Empty)
          {
            LogChange(target.SubFormGuid, subFormGuid, target);
            target.SubFormGuid = subFormGuid;
          }
        });
      }
    }

    /// <summary>
    /// A validation group keeps its mapped GUID in reuse mode. Otherwise it takes a mapped GUID or
    /// a new one. The flag turns on at the first group whose GUID is in the source.
    /// </summary>
    private void MergeValidationGroups(ValidationGroupCollection sourceValidationGroups, ValidationGroupCollection targetValidationGroups)
    {
      foreach (ValidationGroup target in targetValidationGroups)
      {
        ValidationGroup source;
        if (sourceValidationGroups.Contains(target.Guid))
        {
          _reuseValidationGroupGuids = true;
          source = sourceValidationGroups[target.Guid];
        }
        else
          source = null;

        Guid guid;
        if (_reuseValidationGroupGuids)
          guid = GetChangedGuid(target.Guid);
        else
          guid = GetChangedGuid(target.Guid, Guid.NewGuid());

        // Empty only in reuse mode with no mapping, in which case the group keeps its GUID.
        if (guid != Guid.Empty)
        {
          LogChange(target.Guid, guid, target);
          target.SetGuid(guid);
        }

        // These conditions are rewritten now rather than queued. Controls were renumbered before
        // this method runs, so their mappings are already in the context.
        foreach (LogicalExpression expression in target.Conditions)
        {
          UpdateExpression(expression);
        }

        MergeValidationGroupControls(source == null ? new ValidationGroupControlCollection(null) : source.Controls, target.Controls);
      }
    }

    /// <summary>
    /// Each entry merges any view reached through its instance, rewrites its conditions, and then
    /// renumbers itself. It keeps its GUID once the reuse flag is on, and gets a new GUID
    /// otherwise.
    /// </summary>
    private void MergeValidationGroupControls(ValidationGroupControlCollection sourceValidationGroupControls, ValidationGroupControlCollection targetValidationGroupControls)
    {
      foreach (ValidationGroupControl target in targetValidationGroupControls)
      {
        EnsureMerge(target.InstanceGuid, Guid.Empty);

        foreach (LogicalExpression expression in target.Conditions)
        {
          UpdateExpression(expression);
        }

        if (sourceValidationGroupControls.OfType<ValidationGroupControl>().Any(x => x.Guid.Equals(target.Guid)))
          _reuseValidationGroupControlGuids = true;

        Guid guid;

        if (_reuseValidationGroupControlGuids)
          guid = target.Guid;
        else
          guid = Guid.NewGuid();

        var instanceGuid = GetChangedGuid(target.InstanceGuid);
        // A missing control GUID becomes Empty, which makes the check below skip the rewrite.
        var controlGuid = (Guid)(target.ControlGuid ?? Guid.Empty);
        var controlGuidChanged = GetChangedGuid(controlGuid);

        LogChange(target.Guid, guid, target);
        target.SetGuid(guid);

        if (!instanceGuid.Equals(Guid.Empty))
        {
          LogChange(target.InstanceGuid, instanceGuid, target);
          target.InstanceGuid = instanceGuid;
        }

        if (!controlGuid.Equals(Guid.Empty) && !controlGuidChanged.Equals(Guid.Empty))
        {
          LogChange(controlGuid, controlGuidChanged, target);
          target.ControlGuid = controlGuidChanged;
        }
      }
    }

    /// <summary>
    /// Only the canvas layout needs updating. Its nested layouts are reached through UpdateLayout's
    /// recursion.
    /// </summary>
    private void UpdateCanvas(Canvas targetCanvas)
    {
      UpdateLayout(targetCanvas.Layout);
    }

    /// <summary>
    /// Dispatches on the concrete layout type. A null layout or any other type matches no branch
    /// and is left as is.
    /// </summary>
    private void UpdateLayout(ILayout layout)
    {
      var flowLayout = layout as FlowLayout;
      if (flowLayout != null)
      {
        UpdateFlowLayout(flowLayout);
        return;
      }

      var sectionLayout = layout as SectionLayout;
      if (sectionLayout != null)
      {
        UpdateSectionLayout(sectionLayout);
        return;
      }

      var gridLayout = layout as GridLayout;
      if (gridLayout != null)
      {
        UpdateGridLayout(gridLayout);
        return;
      }
    }

    /// <summary>
    /// Only control items are updated. Each takes the control's mapped GUID as both identity and
    /// ControlGuid, and its nested layout is handled recursively.
    /// </summary>
    private void UpdateFlowLayout(FlowLayout targetFlowLayout)
    {
      if (targetFlowLayout.Items != null)
      {
        foreach (FlowItem item in targetFlowLayout.Items)
        {
          if (item.ItemType.Equals(FlowItemType.Control))
          {
            var controlGuid = GetChangedGuid(item.ControlGuid);

            if (!controlGuid.Equals(Guid.Empty))
            {
              item.SetGuid(controlGuid);
              item.ControlGuid = controlGuid;
            }

            UpdateLayout(item.Layout);
          }
        }
      }
    }

    /// <summary>
    /// Sections take their mapped GUID as both identity and ControlGuid. Their items get only a new
    /// ControlGuid, keeping their own identity.
    /// </summary>
    private void UpdateSectionLayout(SectionLayout targetSectionLayout)
    {
      foreach (Section targetSection in targetSectionLayout.Sections)
      {
        var guid = GetChangedGuid(targetSection.Guid);

        if (!guid.Equals(Guid.Empty))
        {
          targetSection.SetGuid(guid);
          targetSection.ControlGuid = guid;
        }

        foreach (FlowItem item in targetSection.Items)
        {
          var controlGuid = GetChangedGuid(item.ControlGuid);

          if (!controlGuid.Equals(Guid.Empty))
            item.ControlGuid = controlGuid;

          UpdateLayout(item.Layout);
        }
      }
    }

    /// <summary>
    /// Columns, rows and cells follow their mapped GUIDs. Control items in cells update ControlGuid
    /// and recurse into nested layouts.
    /// </summary>
    private void UpdateGridLayout(GridLayout targetGridLayout)
    {
      foreach (GridColumn column in targetGridLayout.Columns)
      {
        var guid = GetChangedGuid(column.Guid);

        if (!guid.Equals(Guid.Empty))
        {
          column.SetGuid(guid);
          column.ControlGuid = guid;
        }
      }

      foreach (GridRow row in targetGridLayout.Rows)
      {
        var guid = GetChangedGuid(row.Guid);

        if (!guid.Equals(Guid.Empty))
        {
          row.SetGuid(guid);
          row.ControlGuid = guid;
        }

        foreach (GridCell cell in row.Cells)
        {
          guid = GetChangedGuid(cell.Guid);

          if (!guid.Equals(Guid.Empty))
          {
            cell.SetGuid(guid);
            cell.ControlGuid = guid;
          }

          if (cell.Items != null)
          {
            foreach (FlowItem item in cell.Items)
            {
              if (item.ItemType.Equals(FlowItemType.Control))
              {
                var controlGuid = GetChangedGuid(item.ControlGuid);

                if (!controlGuid.Equals(Guid.Empty))
                  item.ControlGuid = controlGuid;

                UpdateLayout(item.Layout);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Walks a form's panels, areas and area items, applying each mapped GUID to identity and
    /// ControlGuid. It then updates the view each area item shows and descends into its canvas.
    /// </summary>
    private void UpdatePanels(PanelCollection sourcePanels, PanelCollection targetPanels)
    {
      foreach (Panel targetPanel in targetPanels)
      {
        var guid = GetChangedGuid(targetPanel.Guid);

        if (!guid.Equals(Guid.Empty))
        {
          targetPanel.SetGuid(guid);
          targetPanel.ControlGuid = guid;
        }

        foreach (Area targetArea in targetPanel.Areas)
        {
          guid = GetChangedGuid(targetArea.Guid);

          if (!guid.Equals(Guid.Empty))
          {
            targetArea.SetGuid(guid);
            targetArea.ControlGuid = guid;
          }

          foreach (AreaItem targetAreaItem in targetArea.Items)
          {
            guid = GetChangedGuid(targetAreaItem.Guid);

            if (!guid.Equals(Guid.Empty))
            {
              targetAreaItem.SetGuid(guid);
              targetAreaItem.ControlGuid = guid;
            }

            var viewGuid = targetAreaItem.ViewGuid;

            if (!viewGuid.Equals(Guid.Empty))
            {
              // The shown view is merged first, so its new GUID is in the context before it is
              // read below.
              EnsureMerged(targetAreaItem.ViewGuid, false);
              // These lookups use the target's GUIDs as already updated above. A panel, area or
              // item matched to the source now carries the source's GUID, so the indexers find its
              // counterpart.
              var sourcePanel = sourcePanels[targetPanel.Guid];

              if (sourcePanel != null)
              {
                var sourceArea = sourcePanel.Areas[targetArea.Guid];

                if (sourceArea != null)
                {
                  var sourceAreaItem = sourceArea.Items[targetAreaItem.Guid];

                  if (sourceAreaItem != null)
                  {
                    var viewGuidChanged = GetChangedGuid(targetAreaItem.ViewGuid);

                    // With no mapping for the target's view, it falls back to the mapping of the
                    // source item's view, and then to that view GUID itself.
                    if (viewGuidChanged.Equals(Guid.Empty))
                      viewGuidChanged = GetChangedGuid(sourceAreaItem.ViewGuid, sourceAreaItem.ViewGuid);

                    LogChange(targetAreaItem.ViewGuid, viewGuidChanged, targetAreaItem);
                    targetAreaItem.ViewGuid = viewGuidChanged;
                  }
                }
              }
            }

            if (targetAreaItem.Canvas != null)
              UpdateCanvas(targetAreaItem.Canvas);

            // Queued for UpdateProperties, which runs after all identities are final.
            _properties.Add(targetAreaItem.Properties);
          }
        }
      }
    }

    /// <summary>
    /// Runs over every property collection queued during the merge.
    /// </summary>
    private void UpdateProperties()
    {
      foreach (var properties in _properties)
        UpdateProperties(properties);
    }

    /// <summary>
    /// Property values are rewritten by shape. Filter properties are handled as filter XML, values
    /// starting with "&lt;Source " as source mappings, and values starting with "&lt;Item " as an
    /// expression. Any other value that parses as a non-empty GUID is replaced by its mapping.
    /// Empty values are skipped.
    /// </summary>
    private void UpdateProperties(PropertyCollection targetProperties)
    {
      foreach (Property targetProperty in targetProperties)
      {
        if (!string.IsNullOrEmpty(targetProperty.Value))
        {
          var updatedValue = (string)null;

          if (targetProperty.Name.Equals(FILTER_PROPERTY_NAME, StringComparison.InvariantCultureIgnoreCase))
          {
            var filter = Filter.FromXml(targetProperty.Value);

            // An unparsable filter is skipped entirely, leaving the value unchanged.
            if (filter == null)
              continue;

            UpdateExpression(filter.Expression);

            updatedValue = filter.ToXml();
          }
          else if (targetProperty.Value.StartsWith(string.Concat("<", SOURCE_PROPERTY_VALUE, " ")))
          {
            var sourceMappingCollection = new SourceMappingCollection(new Mapping());
            sourceMappingCollection.FromXml(targetProperty.Value);

            // A mapping set that is empty, or has an entry with every source field empty, keeps
            // its original XML.
            if (IsSourceMappingsValid(sourceMappingCollection))
            {
              // Sub-form instance GUIDs are handled only when the property belongs to an action.
              var handleSffid = targetProperty.Parent is Action;
              UpdateSourceMappings(sourceMappingCollection, handleSffid);
              updatedValue = sourceMappingCollection.ToXml();
            }
          }
          else if (targetProperty.Value.StartsWith(string.Concat("<", ITEM_PROPERTY_VALUE, " ")))
          {
            var expression = Expression.FromXml(targetProperty.Value);

            if (expression != null)
            {
              UpdateExpression(expression);
              targetProperty.Value = expression.ToXml();
            }
          }
          else
          {
            Guid sourceGuid;
            if (GuidHelper.TryParse(targetProperty.Value, out sourceGuid) &&
                sourceGuid != Guid.Empty)
            {
              var targetGuid = GetChangedGuid(sourceGuid);

              // A GUID with no mapping keeps its value, because updatedValue stays null.
              if (targetGuid != Guid.Empty)
                updatedValue = targetGuid.ToString();
            }
          }

          if (updatedValue != null)
            targetProperty.Value = updatedValue;
        }
      }
    }

    /// <summary>
    /// Runs over every action parameter and result collection queued during the merge.
    /// </summary>
    private void UpdateMappings()
    {
      foreach (var mappings in _mappings)
        UpdateMappings(mappings);
    }

    /// <summary>
    /// Merges the forms and views reached from each side of a mapping, then maps every GUID-valued
    /// field. Each call passes the value itself as the fallback, so a GUID with no mapping is left
    /// unchanged, apart from being written back by Guid.ToString.
    /// </summary>
    private void UpdateMappings(MappingCollection targetMappings)
    {
      foreach (Mapping targetMapping in targetMappings)
      {
        EnsureMerge(targetMapping.SourceInstanceGuid, targetMapping.SourceSubFormGuid,
          targetMapping.SourceSubFormInstanceGuid);

        Guid guid;

        if (GuidHelper.TryParse(targetMapping.SourceID, out guid))
          targetMapping.SourceID = GetChangedGuid(guid, guid).ToString();

        if (targetMapping.SourceInstanceGuid != Guid.Empty)
          targetMapping.SourceInstanceGuid = GetChangedGuid(targetMapping.SourceInstanceGuid, targetMapping.SourceInstanceGuid);

        if (targetMapping.SourceSubFormGuid != Guid.Empty)
          targetMapping.SourceSubFormGuid = GetChangedGuid(targetMapping.SourceSubFormGuid, targetMapping.SourceSubFormGuid);

        if (targetMapping.SourceSubFormInstanceGuid != Guid.Empty)
          targetMapping.SourceSubFormInstanceGuid = GetChangedGuid(targetMapping.SourceSubFormInstanceGuid, targetMapping.SourceSubFormInstanceGuid);

        if (GuidHelper.TryParse(targetMapping.SourcePath, out guid))
          targetMapping.SourcePath = GetChangedGuid(guid, guid).ToString();

        EnsureMerge(targetMapping.TargetInstanceGuid, targetMapping.TargetSubFormGuid,
          targetMapping.TargetSubFormInstanceGuid);

        if (GuidHelper.TryParse(targetMapping.TargetID, out guid))
          targetMapping.TargetID = GetChangedGuid(guid, guid).ToString();

        if (targetMapping.TargetInstanceGuid != Guid.Empty)
          targetMapping.TargetInstanceGuid = GetChangedGuid(targetMapping.TargetInstanceGuid, targetMapping.TargetInstanceGuid);

        if (targetMapping.TargetSubFormGuid != Guid.Empty)
          targetMapping.TargetSubFormGuid = GetChangedGuid(targetMapping.TargetSubFormGuid, targetMapping.TargetSubFormGuid);

        if (targetMapping.TargetSubFormInstanceGuid != Guid.Empty)
          targetMapping.TargetSubFormInstanceGuid = GetChangedGuid(targetMapping.TargetSubFormInstanceGuid, targetMapping.TargetSubFormInstanceGuid);

        if (GuidHelper.TryParse(targetMapping.TargetPath, out guid))
          targetMapping.TargetPath = GetChangedGuid(guid, guid).ToString();

        // A mapping-collection source holds nested source-mapping XML, which is rewritten the same
        // way. Any exception while parsing or rewriting is swallowed, leaving the value as it was.
        if (targetMapping.SourceType == MappingSourceType.MappingCollection && !string.IsNullOrEmpty(targetMapping.SourceValue))
        {
          try
          {
            var sourceMappingCollection = new SourceMappingCollection(targetMapping);
            sourceMappingCollection.FromXml(targetMapping.SourceValue);

            if (IsSourceMappingsValid(sourceMappingCollection))
            {
              UpdateSourceMappings(sourceMappingCollection, true);
              targetMapping.SourceValue = sourceMappingCollection.ToXml();
            }
          }
// ReSharper disable once EmptyGeneralCatchClause
          catch { }
        }
      }
    }

    /// <summary>
    /// handleSffid decides whether the sub-form instance GUID takes part, both in the merge check
    /// and in the rewrite. Each GUID with no mapping keeps its value through its fallback.
    /// </summary>
    private void UpdateSourceMappings(SourceMappingCollection targetSourceMappings, bool handleSffid)
    {
      foreach (SourceMapping targetSourceMapping in targetSourceMappings)
      {
        if (handleSffid)
          EnsureMerge(targetSourceMapping.SourceInstanceGuid, targetSourceMapping.SourceSubFormGuid, targetSourceMapping.SourceSubFormInstanceGuid);
        else
          EnsureMerge(targetSourceMapping.SourceInstanceGuid, targetSourceMapping.SourceSubFormGuid);

        Guid guid;

        if (GuidHelper.TryParse(targetSourceMapping.SourceID, out guid))
          targetSourceMapping.SourceID = GetChangedGuid(guid, guid).ToString();

        if (GuidHelper.TryParse(targetSourceMapping.SourceValue, out guid))
          targetSourceMapping.SourceValue = GetChangedGuid(guid, guid).ToString();

        if (GuidHelper.TryParse(targetSourceMapping.SourcePath, out guid))
          targetSourceMapping.SourcePath = GetChangedGuid(guid, guid).ToString();

        if (targetSourceMapping.SourceInstanceGuid != Guid.Empty)
          targetSourceMapping.SourceInstanceGuid = GetChangedGuid(targetSourceMapping.SourceInstanceGuid, targetSourceMapping.SourceInstanceGuid);

        if (targetSourceMapping.SourceSubFormGuid != Guid.Empty)
          targetSourceMapping.SourceSubFormGuid = GetChangedGuid(targetSourceMapping.SourceSubFormGuid, targetSourceMapping.SourceSubFormGuid);

        if (handleSffid && targetSourceMapping.SourceSubFormInstanceGuid != Guid.Empty)
          targetSourceMapping.SourceSubFormInstanceGuid = GetChangedGuid(targetSourceMapping.SourceSubFormInstanceGuid, targetSourceMapping.SourceSubFormInstanceGuid);
      }
    }

    /// <summary>
    /// Rewrites the expression tree held by each control expression. Expressions that are null are
    /// skipped.
    /// </summary>
    private void UpdateControlExpressions(ControlExpressionCollection targetExpressions)
    {
      foreach (ControlExpression targetControl in targetExpressions)
      {
        if (targetControl.Expression != null)
          UpdateExpression(targetControl.Expression);
      }
    }

    /// <summary>
    /// Walks the tree recursively into operands, function parameters and value items. At property
    /// leaves, the referenced form or view is merged before the source ID, path, instance and
    /// sub-form references are mapped. Guid-typed values are mapped too. References with no mapping
    /// stay as they are.
    /// </summary>
    private void UpdateExpression(Expression targetExpression)
    {
      var operatorExpression = targetExpression as OperatorExpression;

      if (operatorExpression != null)
      {
        foreach (Expression operand in operatorExpression.Operands)
          UpdateExpression(operand);
      }
      else
      {
        var functionExpression = targetExpression as FunctionExpression;

        if (functionExpression != null)
        {
          foreach (Expression parameter in functionExpression.Parameters)
            UpdateExpression(parameter);
        }
        else
        {
          var property = targetExpression as PropertyExpression;

          if (property != null)
          {
            EnsureMerge(property.SourceInstanceGuid, property.SourceSubFormGuid);

            Guid sourceIdGuid;

            if (GuidHelper.TryParse(property.SourceID, out sourceIdGuid))
            {
              var targetIdGuid = GetChangedGuid(sourceIdGuid);

              if (!targetIdGuid.Equals(Guid.Empty))
                property.SourceID = targetIdGuid.ToString();
            }

            Guid sourcePathGuid;

            if (GuidHelper.TryParse(property.SourcePath, out sourcePathGuid))
            {
              var targetPathGuid = GetChangedGuid(sourcePathGuid);

              if (!targetPathGuid.Equals(Guid.Empty))
                property.SourcePath = targetPathGuid.ToString();
            }

            var targetSourceInstanceGuid = GetChangedGuid(property.SourceInstanceGuid);

            if (!targetSourceInstanceGuid.Equals(Guid.Empty))
              property.SourceInstanceGuid = targetSourceInstanceGuid;

            var targetSourceSubFormGuid = GetChangedGuid(property.SourceSubFormGuid);

            if (!targetSourceSubFormGuid.Equals(Guid.Empty))
              property.SourceSubFormGuid = targetSourceSubFormGuid;

            return;
          }

          var valueExpression = targetExpression as ValueExpression;
          
          if (valueExpression != null)
          {
            if (valueExpression.Value != null)
            {
              var expressionType = valueExpression.ExpressionType;
              Guid sourceIdGuid;

              if (expressionType.Equals(ExpressionType.Guid) &&
                  GuidHelper.TryParse(valueExpression.Value.ToString(), out sourceIdGuid))
              {
                var targetIdGuid = GetChangedGuid(sourceIdGuid);

                if (!targetIdGuid.Equals(Guid.Empty))
                  valueExpression.Value = targetIdGuid;
              }
            }

            foreach (Expression item in valueExpression.Items)
            {
              UpdateExpression(item);
            }
          }
        }
      }
    }

    /// <summary>
    /// Context IDs that parse as a GUID are replaced by their mapping or written back unchanged.
    /// Others, such as non-GUID text, are left alone.
    /// </summary>
    private void UpdateSourceContext(SourceCollection targetSources)
    {
      foreach (Source targetSource in targetSources)
      {
        var guid = Guid.Empty;
        Guid sourceGuid;

        if (GuidHelper.TryParse(targetSource.ContextID, out sourceGuid))
          guid = GetChangedGuid(sourceGuid, sourceGuid);

        if (!guid.Equals(Guid.Empty))
          targetSource.ContextID = guid.ToString();
      }
    }

    /// <summary>
    /// Runs over every queued style condition, handler function and condition expression.
    /// </summary>
    private void UpdateExpressions()
    {
      foreach (Expression expression in _expressions)
        UpdateExpression(expression);
    }

    /// <summary>
    /// Runs the deferred sub-form updates in the order they were queued.
    /// </summary>
    private void UpdateSubFormGuids()
    {
      foreach (System.Action updateAction in _updateSubFormGuids)
        updateAction();
    }

    /// <summary>
    /// An empty original GUID throws. An existing entry for the same original is overwritten, so
    /// the last change wins.
    /// </summary>
    private void LogChange(Guid originalGuid, Guid newGuid, BaseObject context)
    {
      if (originalGuid.Equals(Guid.Empty))
        throw new ArgumentOutOfRangeException("originalGuid");

      _mergeContext[originalGuid] = newGuid;

      if (OnMergeContextUpdated != null)
        OnMergeContextUpdated(originalGuid, newGuid, context);
    }

    /// <summary>
    /// Returns Empty when the GUID has no mapping, which callers read as "leave unchanged".
    /// </summary>
    private Guid GetChangedGuid(Guid originalGuid)
    {
      return GetChangedGuid(originalGuid, Guid.Empty);
    }

    /// <summary>
    /// Any GUID that is already a new value in the context is returned as is. Otherwise the mapping
    /// chain is followed to its end, stopping at a self-mapping. For example, with A→B and B→C, A
    /// resolves to C. An unmapped GUID yields newGuidIfNotFound, and Empty input yields Empty.
    /// </summary>
    private Guid GetChangedGuid(Guid originalGuid, Guid newGuidIfNotFound)
    {
      if (originalGuid.Equals(Guid.Empty))
        return originalGuid;

      if (_mergeContext.Values.Contains(originalGuid))
        return originalGuid;

      var newGuid = Guid.Empty;
      var currentGuid = originalGuid;

      while (_mergeContext.ContainsKey(currentGuid))
      {
        newGuid = _mergeContext[currentGuid];

        if (_mergeContext[currentGuid].Equals(currentGuid))
          break;

        currentGuid = newGuid;
      }

      if (newGuid.Equals(Guid.Empty))
        newGuid = newGuidIfNotFound;

      return newGuid;
    }

    /// <summary>
    /// Returns the first control matching by case-insensitive name or by equal GUID, or null when
    /// none matches.
    /// </summary>
    private Control GetControl(ControlCollection controls, string name, Guid guid)
    {
      foreach (Control control in controls)
      {
        if (string.Equals(control.Name, name, StringComparison.InvariantCultureIgnoreCase) || control.Guid == guid)
          return control;
      }

      return null;
    }

    /// <summary>
    /// Depth-first search. The first match found, at any depth, ends the search and is returned.
    /// </summary>
    private State GetState(StateCollection states, bool isBase, bool isDefault, string name)
    {
      State sState = null;

      foreach (State state in states)
      {
        if (state.IsBase && isBase)
        {
          sState = state;
          break;
        }

        if (state.IsDefault && isDefault)
        {
          sState = state;
          break;
        }

        if (state.Name != null && state.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
        {
          sState = state;
          break;
        }

        sState = GetState(state.States, isBase, isDefault, name);

        if (sState != null)
          break;
      }

      return sState;
    }

    /// <summary>
    /// A source matches on name (case-insensitive) or GUID, and must also have the same source
    /// type, context type and context ID. Context IDs are compared raw, because UpdateSourceContext
    /// has not run yet. Sources already taken are skipped.
    /// </summary>
    private Source GetSource(SourceCollection sources, Source target, List<Source> sourcesToIgnore)
    {
      Source sSource = null;

      foreach (Source source in sources)
      {
        if (source.Name.Equals(target.Name, StringComparison.InvariantCultureIgnoreCase) ||
            source.Guid.Equals(target.Guid))
        {
          if (source.SourceType.Equals(target.SourceType))
          {
            if (source.ContextType.Equals(target.ContextType) && source.ContextID.Equals(target.ContextID, StringComparison.InvariantCultureIgnoreCase))
            {
              if (!(sourcesToIgnore != null && sourcesToIgnore.Contains(source)))
                sSource = source;
            }
          }
        }

        if (sSource != null)
          break;
      }

      return sSource;
    }

    /// <summary>
    /// When the target's source has context type None, a field matches on Name first and falls back
    /// to FieldName. Otherwise only FieldName counts. Both comparisons are case-sensitive, and the
    /// first field to match is returned.
    /// </summary>
    private Field GetField(FieldCollection sourceFields, Field targetField)
    {
      Field sField = null;
      ViewSourceContextType targetContextType = targetField.Source.ContextType;

      foreach (Field field in sourceFields)
      {
        if (targetContextType.Equals(ViewSourceContextType.None) && field.Name.Equals(targetField.Name))
          sField = field;
        else if (field.FieldName.Equals(targetField.FieldName))
          sField = field;

        if (sField != null)
          break;
      }

      return sField;
    }

    /// <summary>
    /// Returns the first expression matching on GUID or case-insensitive name that is not in the
    /// ignore list, or null.
    /// </summary>
    private ControlExpression GetControlExpression(ControlExpressionCollection expressions, ControlExpression targetExpression, List<ControlExpression> expressionsToIgnore)
    {
      ControlExpression sourceExpression = null;

      foreach (ControlExpression expression in expressions)
      {
        if (expression.Guid.Equals(targetExpression.Guid) || expression.Name.Equals(targetExpression.Name, StringComparison.InvariantCultureIgnoreCase))
        {
          if (!(expressionsToIgnore != null && expressionsToIgnore.Contains(expression)))
          {
            sourceExpression = expression;
            break;
          }
        }
      }

      return sourceExpression;
    }

    /// <summary>
    /// Returns false for an empty collection, or as soon as any entry has an empty ID, path and
    /// value and Empty instance and sub-form GUIDs.
    /// </summary>
    private bool IsSourceMappingsValid(SourceMappingCollection sourceMappings)
    {
      if (sourceMappings.Count.Equals(0))
        return false;

      foreach (SourceMapping sourceMapping in sourceMappings)
      {
        if (string.IsNullOrEmpty(sourceMapping.SourceID) &&
            sourceMapping.SourceInstanceGuid.Equals(Guid.Empty) &&
            string.IsNullOrEmpty(sourceMapping.SourcePath) &&
            sourceMapping.SourceSubFormGuid.Equals(Guid.Empty) &&
            string.IsNullOrEmpty(sourceMapping.SourceValue))
          return false;
      }

      return true;
    }

    /// <summary>
    /// Tries the definition-map hash match first and takes the first source event with that GUID.
    /// Failing that, it matches on event type, source type, source GUID and case-insensitive name,
    /// where a null source name counts as empty.
    /// </summary>
    private Event GetEvent(EventCollection sources, Event target, Guid targetOriginalParentGuid)
    {
      Event sEvent = null;

      var sGuid = GetSourceGuid(targetOriginalParentGuid, target.Guid);

      foreach (Event sEv in sources)
      {
        if (sEv.Guid == sGuid)
        { 
          sEvent = sEv;
          break;
        }

        var name = sEv.Name ?? string.Empty;

        if (sEv.EventType.Equals(target.EventType))
        {
          if (sEv.SourceType.Equals(target.SourceType))
          {
            if (sEv.SourceGuid.Equals(target.SourceGuid) && name.Equals(target.Name, StringComparison.InvariantCultureIgnoreCase))
            {
              sEvent = sEv;
              break;
            }
          }
        }
      }

      return sEvent;
    }

    /// <summary>
    /// Resolves the target through the two definition maps. It returns null when the maps give
    /// Empty, and otherwise the first source with that GUID, or null if none has it.
    /// </summary>
    private T GetSourceGuid<T>(IEnumerable<T> sources, T target, Guid targetParentGuid) where T : PersistableObject
    {
      Guid sGuid = GetSourceGuid(targetParentGuid, target.Guid);

      if (sGuid == Guid.Empty)
        return null;

      return sources.FirstOrDefault(x => x.Guid == sGuid);
    }

    /// <summary>
    /// Uses the pre-merge target GUIDs to find hashes in _targetMap, then asks _sourceMap for the
    /// source GUID with matching parent and item hashes.
    /// </summary>
    private Guid GetSourceGuid(Guid targetParentGuid, Guid targetGuid)
    {
      var targetParentHash = _targetMap.FindHash(targetParentGuid);
      var targetHash = _targetMap.FindHash(targetGuid);

      return _sourceMap.FindGuid(targetParentHash, targetHash, true);
    }

    /// <summary>
    /// Returns the first style with a case-insensitively equal name, or null.
    /// </summary>
    private ConditionalStyle GetConditionalStyle(ConditionalStyleCollection sourceStyles, string name)
    {
      ConditionalStyle conditionalStyle = null;

      foreach (ConditionalStyle style in sourceStyles)
      {
        if (style.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
        {
          conditionalStyle = style;
          break;
        }
      }

      return conditionalStyle;
    }

    /// <summary>
    /// Caches each lookup, null included, so the provider is asked at most once per GUID for the
    /// life of this instance.
    /// </summary>
    private View GetView(Guid guid)
    {
      View view;
      if (_views.TryGetValue(guid, out view))
        return view;

      if (_infoProvider != null)
        view = _infoProvider.GetView(guid);

      _views[guid] = view;

      return view;
    }

    /// <summary>
    /// Caches forms the same way GetView caches views, null results included.
    /// </summary>
    private Form GetForm(Guid guid)
    {
      Form form;
      if (_forms.TryGetValue(guid, out form))
        return form;

      if (_infoProvider != null)
        form = _infoProvider.GetForm(guid);

      _forms[guid] = form;

      return form;
    }

    /// <summary>
    /// Merges whatever form or view an instance or sub-form reference points at. Each pair is
    /// handled once, recorded with Empty as the third tuple item so it shares the set with the
    /// three-GUID overload. Both Empty means nothing is referenced.
    /// </summary>
    private void EnsureMerge(Guid instanceGuid, Guid subFormGuid)
    {
      if (instanceGuid == Guid.Empty && subFormGuid == Guid.Empty)
        return;

      if (_mergedGlobalItems.Contains(new Tuple<Guid, Guid, Guid>(instanceGuid, subFormGuid, Guid.Empty)))
        return;

      var formGuid = Guid.Empty;
      var viewGuid = Guid.Empty;

      // With only an instance, the area item in the current form gives the view it shows, which is
      // merged as a view.
      if (instanceGuid != Guid.Empty && subFormGuid == Guid.Empty)
      {
        var targetContainer = _current as IPanelContainer;

        if (targetContainer != null)
          formGuid = GetViewGuidFromInstance(targetContainer, instanceGuid);
      }
      else if (instanceGuid == Guid.Empty && subFormGuid != Guid.Empty)
      {
        bool? isForm;
        var foundGuid = GetSubItemGuidFromSubForm(_current, subFormGuid, out isForm);

        // A ShowView target lands in formGuid, which is merged with isForm false below, and a
        // ShowForm target lands in viewGuid, merged with isForm true. So each is merged as the
        // kind the action shows.
        if (isForm == false)
          formGuid = foundGuid;
        else if (isForm == true)
          viewGuid = foundGuid;
      }
      else
      {
        // With both GUIDs set, the instance is resolved first. If it names a view, that view is
        // merged and its own actions are searched for the sub-form.
        var parentGuid = Guid.Empty;
        var targetContainer = _current as IPanelContainer;

        if (targetContainer != null && instanceGuid != Guid.Empty)
          parentGuid = GetViewGuidFromInstance(targetContainer, instanceGuid);

        if (parentGuid != Guid.Empty)
        {
          var view = GetView(parentGuid);

          if (view != null)
          {
            EnsureMerged(view.Guid, false); // ensure parent view is merged

            bool? isForm;
            var foundGuid = GetSubItemGuidFromSubForm(view, subFormGuid, out isForm);

            if (foundGuid != Guid.Empty)
            {
              if (isForm == true)
                viewGuid = foundGuid;
              else if (isForm == false)
                formGuid = foundGuid;
            }
          }
        }
        else
        {
          // If the instance did not resolve in the current container, the sub-form is looked up in
          // the current object. For a ShowForm target, that form is merged, and the instance is
          // then resolved against its area items.
          bool? isForm;
          var foundGuid = GetSubItemGuidFromSubForm(_current, subFormGuid, out isForm);

          if (foundGuid != Guid.Empty)
          {
            if (isForm == true)
            {
              var form = GetForm(foundGuid);

              if (form != null && instanceGuid != Guid.Empty)
              {
                EnsureMerged(form.Guid, true); // ensure form for SFF is merged
                formGuid = GetViewGuidFromInstance(form, instanceGuid);
              }
            }
          }
        }
      }

      if (formGuid != Guid.Empty)
        EnsureMerged(formGuid, false);

      if (viewGuid != Guid.Empty)
        EnsureMerged(viewGuid, true);

      _mergedGlobalItems.Add(new Tuple<Guid, Guid, Guid>(instanceGuid, subFormGuid, Guid.Empty));
    }

    /// <summary>
    /// Handles the same cases as the two-GUID overload, plus a sub-form instance. Each distinct
    /// triple is processed once.
    /// </summary>
    private void EnsureMerge(Guid instanceGuid, Guid subFormGuid, Guid subFormInstanceGuid)
    {
      if (instanceGuid == Guid.Empty && subFormGuid == Guid.Empty && subFormInstanceGuid == Guid.Empty)
        return;

      if (_mergedGlobalItems.Contains(new Tuple<Guid, Guid, Guid>(instanceGuid, subFormGuid, subFormInstanceGuid)))
        return;

      var formGuid = Guid.Empty;
      var viewGuid = Guid.Empty;

      if (instanceGuid != Guid.Empty && subFormGuid == Guid.Empty && subFormInstanceGuid == Guid.Empty)
      {
        var targetContainer = _current as IPanelContainer;

        if (targetContainer != null)
          formGuid = GetViewGuidFromInstance(targetContainer, instanceGuid);
      }
      else if (subFormGuid != Guid.Empty && subFormInstanceGuid == Guid.Empty)
      {
        bool? isForm;
        var foundGuid = GetSubItemGuidFromSubForm(_current, subFormGuid, out isForm);

        if (isForm == false)
          formGuid = foundGuid;
        else if (isForm == true)
          viewGuid = foundGuid;
      }
      else
      {
        // A sub-form instance is being resolved. The container searched for the sub-form is the
        // view the instance names, or else the current object.
        IBaseNamedObject container = null;

        if (instanceGuid != Guid.Empty)
        {
          var targetContainer = _current as IPanelContainer;

          if (targetContainer != null)
          {
            formGuid = GetViewGuidFromInstance(targetContainer, instanceGuid);
            container = GetView(formGuid);
          }
        }

        if (container == null)
          container = _current;

        bool? isForm;
        var subGuid = GetSubItemGuidFromSubForm(container, subFormGuid, out isForm);

        if (subGuid != Guid.Empty && isForm == true)
        {
          var form = GetForm(subGuid);

          if (form != null && subFormInstanceGuid != Guid.Empty)
          {
            EnsureMerged(form.Guid, true); // ensure form for SFF is merged
            // The sub-form instance is looked up among the shown form's area items. The view found
            // replaces any view found earlier from the instance.
            formGuid = GetViewGuidFromInstance(form, subFormInstanceGuid);
          }
        }
      }

      if (formGuid != Guid.Empty)
        EnsureMerged(formGuid, false);

      if (viewGuid != Guid.Empty)
        EnsureMerged(viewGuid, true);

      _mergedGlobalItems.Add(new Tuple<Guid, Guid, Guid>(instanceGuid, subFormGuid, subFormInstanceGuid));
    }

    /// <summary>
    /// Skips Empty with an exception, and otherwise skips the object being merged, every call when
    /// reference merging is off, and anything already merged. It also skips any GUID already mapped
    /// to a different GUID.
    /// </summary>
    private void EnsureMerged(Guid guid, bool isForm)
    {
      if (guid == Guid.Empty)
        throw new ArgumentOutOfRangeException("guid");

      if (_current.Guid == guid)
        return;

      if (!_mergeReferences)
        return;

      if (_mergeContext.Merged.Contains(guid))
        return;

      var guidCheckList = new[] { Guid.Empty, guid };

      if (!guidCheckList.Contains(GetChangedGuid(guid)))
        return;

      // Recorded before the provider call, so a nested merge that reaches this GUID again stops at
      // the Merged check above.
      _mergeContext.Merged.Add(guid);

      if (_infoProvider != null)
      {
        if (isForm)
          _infoProvider.MergeForm(guid);
        else
          _infoProvider.MergeView(guid);
      }

      _mergeContext.Merged.Add(guid);
    }

    /// <summary>
    /// Resolves an area-item instance GUID to the view it shows. The container's item-to-view map
    /// is built on first use and cached by container GUID, and an unknown instance yields Empty.
    /// </summary>
    internal Guid GetViewGuidFromInstance(IPanelContainer container, Guid instanceGuid)
    {
      if (container == null)
        throw new ArgumentNullException("container");

      if (instanceGuid == Guid.Empty)
        throw new ArgumentOutOfRangeException("instanceGuid");

      var containerGuid = ((IBaseNamedObject)container).Guid;

      if (!_instanceTargets.ContainsKey(containerGuid))
      {
        var targets = GetViewGuidsFromInstance(container);
        _instanceTargets[containerGuid] = targets;
      }

      IDictionary<Guid, Guid> insTargets;
      Guid viewGuid;

      if (_instanceTargets.TryGetValue(containerGuid, out insTargets) && insTargets.TryGetValue(instanceGuid, out viewGuid))
        return viewGuid;

      return Guid.Empty;
    }

    /// <summary>
    /// Collects every area item with a non-empty GUID across all panels and areas. If two items
    /// share a GUID, the later one wins.
    /// </summary>
    private static IDictionary<Guid, Guid> GetViewGuidsFromInstance(IPanelContainer container)
    {
      if (container == null)
        throw new ArgumentNullException("container");

      var targets = new Dictionary<Guid, Guid>();

      foreach (Panel panel in container.Panels)
      {
        foreach (Area area in panel.Areas)
        {
          foreach (AreaItem item in area.Items)
          {
            if (item.Guid != Guid.Empty)
              targets[item.Guid] = item.ViewGuid;
          }
        }
      }

      return targets;
    }

    /// <summary>
    /// Resolves a sub-form GUID to the form or view its action shows. isForm is true for ShowForm,
    /// false for ShowView, and null when the GUID is not found. The map is cached per container
    /// GUID.
    /// </summary>
    internal Guid GetSubItemGuidFromSubForm(IBaseNamedObject container, Guid subFormGuid, out bool? isForm)
    {
      if (container == null)
        throw new ArgumentNullException("container");

      if (subFormGuid == Guid.Empty)
        throw new ArgumentOutOfRangeException("subFormGuid");

      if (!_subFormTargets.ContainsKey(container.Guid))
      {
        var targets = GetSubItemGuidsFromSubForm(container);
        _subFormTargets[container.Guid] = targets;
      }

      IDictionary<Guid, Tuple<Guid, bool>> subTargets;
      Tuple<Guid, bool> target;

      if (_subFormTargets.TryGetValue(container.Guid, out subTargets) &&
        subTargets.TryGetValue(subFormGuid, out target))
      {
        isForm = target.Item2;
        return target.Item1;
      }

      isForm = null;
      return Guid.Empty;
    }

    /// <summary>
    /// Scans the container's states for ShowForm and ShowView actions that name a FormID or ViewID.
    /// It keys the target by the action's sub-form GUID, and a later action with the same sub-form
    /// GUID replaces an earlier one.
    /// </summary>
    private static Dictionary<Guid, Tuple<Guid, bool>> GetSubItemGuidsFromSubForm(IBaseNamedObject container)
    {
      if (container == null)
        throw new ArgumentNullException("container");

      var targets = new Dictionary<Guid, Tuple<Guid, bool>>();

      SubFormExtensions.FindSubActions(((IStateContainer)container).States,
        action =>
        {
          var isForm = false;
          var viewFormGuid = Guid.Empty;

          if (action.ActionType == ActionType.ShowForm)
          {
            isForm = true;
            viewFormGuid = action.Properties.GetGuid(FORMID_PROPERTY_NAME, Guid.Empty);
          }
          else if (action.ActionType == ActionType.ShowView)
            viewFormGuid = action.Properties.GetGuid(VIEWID_PROPERTY_NAME, Guid.Empty);

          if (viewFormGuid != Guid.Empty)
            targets[action.SubFormGuid] = new Tuple<Guid, bool>(viewFormGuid, isForm);

          return false; // we don't actually need the action back, just finding all SFF actions
        }, null, false);

      return targets;
    }

    #endregion

    #region IDisposable Members
    
    /// <summary>
    /// Drops every reference held by the instance. After this the fields are null, so Merge and the
    /// lookup helpers cannot be used again.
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

    #region Fields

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
    /// <summary>
    /// May be null. Every use of it is guarded by a null check.
    /// </summary>
    private readonly IMergeInfoProvider _infoProvider;
    /// <summary>
    /// The target of the running merge. It is the root for instance and sub-form lookups and is
    /// excluded from EnsureMerged.
    /// </summary>
    private IBaseNamedObject _current;
    private bool _mergeWithSelf;
    private bool _reuseEventGuids;
    private bool _reuseHandlerGuids;
    private bool _reuseActionGuids;
    private bool _reuseConditionGuids;
    private bool _reuseValidationGroupGuids;
    private bool _reuseValidationGroupControlGuids;
    private bool _mergeReferences;
    private DefinitionMap _sourceMap;
    private DefinitionMap _targetMap;
    
    /// <summary>
    /// Replaced by the caller's context at the start of each Merge.
    /// </summary>
    private MergeContext _mergeContext = new MergeContext();
    /// <summary>
    /// Queues filled during the identity pass and drained by the final Update* passes in Merge.
    /// </summary>
    private List<PropertyCollection> _properties = new List<PropertyCollection>();
    private List<MappingCollection> _mappings = new List<MappingCollection>();
    private List<Expression> _expressions = new List<Expression>();
    private List<System.Action> _updateSubFormGuids = new List<System.Action>();

    private IDictionary<Guid, Form> _forms = new Dictionary<Guid, Form>();
    private IDictionary<Guid, View> _views = new Dictionary<Guid, View>();
    /// <summary>
    /// Instance, sub-form and sub-form-instance triples already handled by EnsureMerge. The
    /// two-GUID overload stores Empty as the third item.
    /// </summary>
    private HashSet<Tuple<Guid, Guid, Guid>> _mergedGlobalItems = new HashSet<Tuple<Guid, Guid, Guid>>();
    /// <summary>
    /// Caches keyed by container GUID: area-item instance to view GUID, and sub-form GUID to shown
    /// GUID plus an is-form flag.
    /// </summary>
    private IDictionary<Guid, IDictionary<Guid, Guid>> _instanceTargets = new Dictionary<Guid, IDictionary<Guid, Guid>>();
    private IDictionary<Guid, IDictionary<Guid, Tuple<Guid, bool>>> _subFormTargets = new Dictionary<Guid, IDictionary<Guid, Tuple<Guid, bool>>>();

    #endregion
  }
}
