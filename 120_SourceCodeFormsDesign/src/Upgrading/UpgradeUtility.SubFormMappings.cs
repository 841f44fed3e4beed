/*
 * Looks up the forms and views that a definition being upgraded refers to, and repairs the event
 * mappings inside form and view definitions. GetForm and GetView first use an entry already in
 * Upgraded; otherwise they load the definition through _infoProvider and register the result in
 * _toDispose. GetSubForm and GetSubView find a sub-form's form or view through a state's open-form
 * actions and cache the result per sub-form Guid. GetFormAreaViews lists each area item's view
 * together with its instance Guid, which the control lookups use. The remaining methods change
 * mappings in place: they set TargetPathType, clear redundant instance Guids, drop empty workflow
 * results, fill in missing sub-form Guids, and sync or remap area item data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using Eventing = SourceCode.Forms.Authoring.Eventing;

namespace SourceCode.Forms.Design.Upgrading
{
    internal partial class UpgradeUtility : IDisposable
    {
        /// <summary>
        /// Returns the form opened under subFormGuid by an OpenForm or OpenFormConditionally action
        /// in the state's events, or null. The cache key is only the sub-form Guid, so the result
        /// found for the first state asked is reused for every later state.
        /// </summary>
        private Form GetSubForm(State state, Guid subFormGuid)
        {
            // TryGetValue also succeeds for a cached null, so a sub-form whose form could not be
            // loaded is not searched for again; when the key is absent, subForm starts as null.
            if (!_subForms.TryGetValue(subFormGuid, out Form subForm))
            {
                foreach (Event currentEvent in state.Events)
                {
                    foreach (Handler currentHandler in currentEvent.Handlers)
                    {
                        foreach (Eventing.Action currentAction in currentHandler.Actions)
                        {
                            if (currentAction.ActionType == ActionType.OpenForm || currentAction.ActionType == ActionType.OpenFormConditionally)
                            {
                                if (currentAction.SubFormGuid == subFormGuid)
                                {
                                    var formGuid = currentAction.FormGuid;
                                    // An action for this sub-form with an empty FormGuid is
                                    // skipped and the search goes on to the next action, so the
                                    // first match with a real form Guid wins.
                                    if (formGuid != Guid.Empty)
                                    {
                                        subForm = GetForm(formGuid);
                                        // The result is cached even when GetForm returned null.
                                        // When no action matches, nothing is cached and the next
                                        // call searches again.
                                        _subForms[subFormGuid] = subForm;

                                        return subForm;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return subForm;
        }

        /// <summary>
        /// Returns the already-upgraded view for viewGuid, or loads its definition through the info
        /// provider when it has not been upgraded. Returns null when neither source yields a View.
        /// </summary>
        private View GetView(Guid viewGuid)
        {
            // When the Guid is found in Upgraded, the provider is never asked. When it is absent
            // and there is no provider, upgradedItem stays null and the method falls through to
            // return null.
            if (!Upgraded.TryGetValue(viewGuid, out Tuple<IBaseNamedObject, bool> upgradedItem) && _infoProvider != null)
            {
                var viewData = _infoProvider.GetViewDefinition(viewGuid);
                if (!string.IsNullOrEmpty(viewData))
                {
                    // The second output of LoadView is discarded. An empty or null definition
                    // string skips loading, and the method returns null because upgradedItem is
                    // null on this path.
                    View view = LoadView(viewData, out _);
                    if (view != null)
                    {
                        // Views loaded here are owned by this utility and are added to _toDispose;
                        // upgraded entries are not added.
                        _toDispose.Add(view);
                    }

                    return view;
                }
            }

            if (upgradedItem != null)
            {
                // If the upgraded object is not a View, the 'as' cast gives null.
                return upgradedItem.Item1 as View;
            }

            return null;
        }

        /// <summary>
        /// Same lookup order as GetView: the Upgraded entry first, then the info provider's form
        /// definition. A loaded form is added to _toDispose, and null is returned when nothing
        /// resolves or the upgraded object is not a Form.
        /// </summary>
        private Form GetForm(Guid formGuid)
        {
            if (!Upgraded.TryGetValue(formGuid, out Tuple<IBaseNamedObject, bool> upgradedItem) && _infoProvider != null)
            {
                var formData = _infoProvider.GetFormDefinition(formGuid);
                if (!string.IsNullOrEmpty(formData))
                {
                    Form form = LoadForm(formData, out _);
                    if (form != null)
                    {
                        _toDispose.Add(form);
                    }

                    return form;
                }
            }

            if (upgradedItem != null)
            {
                return upgradedItem.Item1 as Form;
            }

            return null;
        }

        /// <summary>
        /// Counterpart of GetSubForm for sub-forms that open a view: it finds the first matching
        /// open action with a non-empty ViewGuid and caches the result in _subViews. The same
        /// caching rules apply: the cache is keyed by sub-form Guid alone, a null result is cached,
        /// and nothing is cached when no action matches.
        /// </summary>
        private View GetSubView(State state, Guid subFormGuid)
        {
            if (!_subViews.TryGetValue(subFormGuid, out View subView))
            {
                foreach (Event currentEvent in state.Events)
                {
                    foreach (Handler currentHandler in currentEvent.Handlers)
                    {
                        foreach (Eventing.Action currentAction in currentHandler.Actions)
                        {
                            if (currentAction.ActionType == ActionType.OpenForm || currentAction.ActionType == ActionType.OpenFormConditionally)
                            {
                                if (currentAction.SubFormGuid == subFormGuid)
                                {
                                    var viewGuid = currentAction.ViewGuid;
                                    if (viewGuid != Guid.Empty)
                                    {
                                        subView = GetView(viewGuid);
                                        _subViews[subFormGuid] = subView;

                                        return subView;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return subView;
        }

        /// <summary>
        /// Lazily yields one AreaView for each area item that hosts a view, walking panels, then
        /// areas, then items in order. The result is not stored here, so every enumeration calls
        /// GetView again for each item.
        /// </summary>
        private IEnumerable<AreaView> GetFormAreaViews(Form form)
        {
            foreach (Panel panel in form.Panels)
            {
                foreach (Area panelArea in panel.Areas)
                {
                    foreach (AreaItem areaItem in panelArea.Items)
                    {
                        var viewGuid = areaItem.ViewGuid;
                        // Items with an empty ViewGuid host no view and are left out. A non-empty
                        // Guid that does not resolve still yields an entry whose View is null, so
                        // callers check View before using it.
                        if (viewGuid != Guid.Empty)
                        {
                            // InstanceId is the area item's own Guid, which is the instance Guid
                            // that mappings use to tell apart two placements of the same view.
                            yield return new AreaView()
                            {
                                View = GetView(viewGuid),
                                InstanceId = areaItem.Guid
                            };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the instance Guid of the first area item whose view contains a control with
        /// controlGuid, or Guid.Empty when none does. If one view is placed twice, the earlier
        /// placement in panel and area order is returned.
        /// </summary>
        private Guid GetInstanceGuid(Form form, Guid controlGuid)
        {
            foreach (AreaView areaView in GetFormAreaViews(form))
            {
                if (areaView.View != null && areaView.View.Controls.Contains(controlGuid))
                {
                    return areaView.InstanceId;
                }
            }

            return Guid.Empty;
        }

        /// <summary>
        /// For forms whose name matches _sharepointDisplayFormRegEx, copies an ItemID mapping's
        /// TargetInstanceGuid onto the FormType/Display mapping in the same action's parameters.
        /// Only the first action that has both mappings is changed, because the method returns
        /// after the update.
        /// </summary>
        private static void UpdateSharePointDisplayForms(Form form)
        {
            if (_sharepointDisplayFormRegEx.IsMatch(form.Name))
            {
                foreach (Event currentEvent in form.Events)
                {
                    if (currentEvent.EventType == EventType.Custom)
                    {
                        // Only custom events named exactly "Init" are examined. Handlers is
                        // checked for null here, but Actions and Parameters are dereferenced or
                        // checked separately below.
                        if (currentEvent.Name == "Init" && currentEvent.Handlers != null)
                        {
                            foreach (Handler currentHandler in currentEvent.Handlers)
                            {
                                foreach (Eventing.Action currentAction in currentHandler.Actions)
                                {
                                    if (currentAction.Parameters != null)
                                    {
                                        Mapping formTypeMapping = null;
                                        var formTypeValue = default(Guid?);
                                        // Mappings with a null or empty TargetID are ignored. If
                                        // several mappings qualify, the last FormType mapping and
                                        // the last ItemID value in the list are used.
                                        foreach (Mapping currentMapping in currentAction.Parameters)
                                        {
                                            if (!string.IsNullOrEmpty(currentMapping.TargetID))
                                            {
                                                // A FormType mapping qualifies only when its
                                                // TargetInstanceGuid is still empty; the continue
                                                // skips the ItemID test for that mapping.
                                                if (currentMapping.TargetID == "FormType" && currentMapping.SourceValue == "Display")
                                                {
                                                    if (currentMapping.TargetInstanceGuid.Equals(Guid.Empty))
                                                    {
                                                        formTypeMapping = currentMapping;
                                                        continue;
                                                    }
                                                }

                                                // For example, if ItemID has TargetInstanceGuid G
                                                // and the FormType/Display mapping has Guid.Empty,
                                                // the FormType mapping ends with G. The value is
                                                // taken even if G itself is Guid.Empty.
                                                if (currentMapping.TargetID == "ItemID")
                                                {
                                                    formTypeValue = currentMapping.TargetInstanceGuid;
                                                }
                                            }
                                        }

                                        if (formTypeMapping != null && formTypeValue.HasValue)
                                        {
                                            formTypeMapping.TargetInstanceGuid = formTypeValue.Value;
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan that returns the Type of the first control whose Guid equals controlGuid, or
        /// null when there is none or the collection is empty.
        /// </summary>
        private string FindControlType(ControlCollection controls, Guid controlGuid)
        {
            string controlType = null;

            foreach (Control control in controls)
            {
                if (controlGuid == control.Guid)
                {
                    controlType = control.Type;
                    break;
                }
            }

            return controlType;
        }

        /// <summary>
        /// Sets TargetPathType on every ControlProperty target mapping to the type of the control
        /// it targets. definitionObject is the owning Form or View. Lookup order: the definition's
        /// own controls; then, with no target sub-form, the matching area view of a Form; with a
        /// target sub-form, the sub-form's controls, then its area views by instance, and if no
        /// sub-form form exists, the sub-view's controls.
        /// </summary>
        private void AddTargetPathTypeForSetControlProperties(object definitionObject, EventCollection events, ControlCollection controls)
        {
            foreach (Event @event in events)
            {
                foreach (Handler handler in @event.Handlers)
                {
                    foreach (Eventing.Action action in handler.Actions)
                    {
                        foreach (Mapping mapping in action.Parameters)
                        {
                            if (mapping.TargetType == MappingTargetType.ControlProperty)
                            {
                                var controlType = (string)null;

                                var targetPath = "";
                                targetPath = mapping.TargetPath;

                                // When the mapping has no TargetPath, the control id is taken from
                                // the action's "ControlID" property instead.
                                if (string.IsNullOrEmpty(targetPath))
                                {
                                    targetPath = action.Properties["ControlID"];
                                }

                                // The Guid constructor throws on a null string or on text that is
                                // not a Guid, which ends the whole pass.
                                var controlGuid = new Guid(targetPath);

                                controlType = FindControlType(controls, controlGuid);

                                if (string.IsNullOrEmpty(controlType))
                                {
                                    // With no target sub-form, only a Form has area views to
                                    // search, and only when the mapping names an instance. For a
                                    // View definition, nothing further is searched, so the type
                                    // stays unresolved.
                                    if (mapping.TargetSubFormGuid == Guid.Empty)
                                    {
                                        if (definitionObject is Form mainForm)
                                        {
                                            if (mapping.TargetInstanceGuid != Guid.Empty)
                                            {
                                                foreach (AreaView areaView in GetFormAreaViews(mainForm))
                                                {
                                                    // The instance Guid picks one placement of a view.
                                                    // The same view placed twice has the same control
                                                    // Guids, so the control Guid alone cannot choose
                                                    // between them.
                                                    if (areaView.View != null && areaView.InstanceId == mapping.TargetInstanceGuid)
                                                    {
                                                        controlType = FindControlType(areaView.View.Controls, controlGuid);
                                                        if (!string.IsNullOrEmpty(controlType))
                                                        {
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The sub-form is resolved through the state that owns
                                        // this event, so the open action that defines the sub-form
                                        // must be in that state's events.
                                        Form subForm = GetSubForm(@event.State, mapping.TargetSubFormGuid);
                                        if (subForm != null)
                                        {
                                            controlType = FindControlType(subForm.Controls, controlGuid);
                                            // A control that is not on the sub-form itself is
                                            // searched for in the sub-form's area views, and only
                                            // when the mapping carries an instance Guid.
                                            if (string.IsNullOrEmpty(controlType) && mapping.TargetInstanceGuid != Guid.Empty)
                                            {
                                                foreach (AreaView areaView in GetFormAreaViews(subForm))
                                                {
                                                    if (areaView.View != null && areaView.InstanceId == mapping.TargetInstanceGuid)
                                                    {
                                                        controlType = FindControlType(areaView.View.Controls, controlGuid);
                                                        if (!string.IsNullOrEmpty(controlType))
                                                        {
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // When no form is found for the sub-form, the sub-form
                                            // is treated as an opened view and its controls are
                                            // searched.
                                            View subView = GetSubView(@event.State, mapping.TargetSubFormGuid);
                                            if (subView != null)
                                            {
                                                controlType = FindControlType(subView.Controls, controlGuid);
                                            }
                                        }
                                    }
                                }

                                // An unresolved type leaves any existing TargetPathType untouched
                                // instead of clearing it.
                                if (!string.IsNullOrEmpty(controlType))
                                {
                                    mapping.TargetPathType = controlType;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For a view, the events are the view's own and the lookups use the view's controls.
        /// Because definitionObject is a View, area-view searches are skipped.
        /// </summary>
        private void AddTargetPathTypeForSetControlProperties(View view)
        {
            AddTargetPathTypeForSetControlProperties(view, view.Events, view.Controls);
        }

        /// <summary>
        /// For a form, each state's events are processed separately against the form's controls,
        /// with the form passed so that area views can be searched.
        /// </summary>
        private void AddTargetPathTypeForSetControlProperties(Form form)
        {
            foreach (State state in form.States)
            {
                AddTargetPathTypeForSetControlProperties(form, state.Events, form.Controls);
            }
        }

        /// <summary>
        /// Clears the instance Guid on every expression, parameter, result and source mapping whose
        /// path Guid equals that instance Guid. For example, SourcePath "A" with SourceInstanceGuid
        /// A becomes SourceInstanceGuid Guid.Empty, while a path that does not parse as a Guid is
        /// left as it is.
        /// </summary>
        private void FixSourcePathAndSourceInstanceIDsForAreaItemControlProperties(Form form)
        {
            var updateDefinition = new UpdateDefinition<Form>
            {
                ForPropertyExpression = (PropertyExpression current, Form context) =>
                {
                    if (GuidHelper.TryParse(current.SourcePath, out Guid sourcePathGuid))
                    {
                        if (sourcePathGuid.Equals(current.SourceInstanceGuid))
                        {
                            current.SourceInstanceGuid = Guid.Empty;
                        }
                    }
                },
                ForParameter = (Mapping current, Form context) =>
                {
                    if (GuidHelper.TryParse(current.SourcePath, out Guid sourcePathGuid))
                    {
                        if (sourcePathGuid.Equals(current.SourceInstanceGuid))
                        {
                            current.SourceInstanceGuid = Guid.Empty;
                        }
                    }

                    // Parameters also have a target side, so TargetInstanceGuid is cleared by the
                    // same rule as the source side.
                    if (GuidHelper.TryParse(current.TargetPath, out Guid targetPathGuid))
                    {
                        if (targetPathGuid.Equals(current.TargetInstanceGuid))
                        {
                            current.TargetInstanceGuid = Guid.Empty;
                        }
                    }
                },
                ForSourceMapping = (SourceMapping current, Form context) =>
                {
                    if (GuidHelper.TryParse(current.SourcePath, out Guid sourcePathGuid))
                    {
                        if (sourcePathGuid.Equals(current.SourceInstanceGuid))
                        {
                            current.SourceInstanceGuid = Guid.Empty;
                        }
                    }
                }
            };

            // Results are Mapping objects like parameters, so the same callback handles both
            // source and target sides of results.
            updateDefinition.ForResult = updateDefinition.ForParameter;
            DefinitionUpdater.Apply(form, updateDefinition);
        }

        /// <summary>
        /// Same rules as the Form overload, applied to a view definition through an
        /// UpdateDefinition typed for View.
        /// </summary>
        private void FixSourcePathAndSourceInstanceIDsForAreaItemControlProperties(View view)
        {
            var updateDefinition = new UpdateDefinition<View>
            {
                ForPropertyExpression = (PropertyExpression current, View context) =>
                {
                    if (GuidHelper.TryParse(current.SourcePath, out Guid sourcePathGuid))
                    {
                        if (sourcePathGuid.Equals(current.SourceInstanceGuid))
                        {
                            current.SourceInstanceGuid = Guid.Empty;
                        }
                    }
                },
                ForParameter = (Mapping current, View context) =>
                {
                    if (GuidHelper.TryParse(current.SourcePath, out Guid sourcePathGuid))
                    {
                        if (sourcePathGuid.Equals(current.SourceInstanceGuid))
                        {
                            current.SourceInstanceGuid = Guid.Empty;
                        }
                    }

                    if (GuidHelper.TryParse(current.TargetPath, out Guid targetPathGuid))
                    {
                        if (targetPathGuid.Equals(current.TargetInstanceGuid))
                        {
                            current.TargetInstanceGuid = Guid.Empty;
                        }
                    }
                },
                ForSourceMapping = (SourceMapping current, View context) =>
                {
                    if (GuidHelper.TryParse(current.SourcePath, out Guid sourcePathGuid))
                    {
                        if (sourcePathGuid.Equals(current.SourceInstanceGuid))
                        {
                            current.SourceInstanceGuid = Guid.Empty;
                        }
                    }
                }
            };

            updateDefinition.ForResult = updateDefinition.ForParameter;
            DefinitionUpdater.Apply(view, updateDefinition);
        }

        /// <summary>
        /// Removes result mappings of ExecuteWorkflow actions that map process "Sources" to a list
        /// while having no source value, target name or target id. Standard events are skipped.
        /// </summary>
        private void RemoveEmptyMappingFromExecuteWorkflowAction(EventCollection events)
        {
            var emptyMappingsActionTuple = new Dictionary<Mapping, Eventing.Action>();

            foreach (Event currentEvent in events)
            {
                // Events that are Standard or have no handlers are skipped; null handler action
                // lists and null actions are skipped below.
                if (currentEvent.EventType == EventType.Standard || currentEvent.Handlers == null)
                {
                    continue;
                }

                foreach (Handler currentHandler in currentEvent.Handlers)
                {
                    if (currentHandler.Actions == null)
                    {
                        continue;
                    }

                    foreach (Eventing.Action action in currentHandler.Actions)
                    {
                        if (action == null)
                            continue;

                        // Properties must be non-null for the action to be examined, although only
                        // its Results are read.
                        if (action.ActionType == ActionType.ExecuteWorkflow && action.Properties != null)
                        {
                            foreach (Mapping resultMapping in action.Results)
                            {
                                // Every listed field must match for a mapping to count as empty.
                                // The ContainsKey check keeps Add from throwing when the same
                                // mapping is met again.
                                if (resultMapping.SourceID == "Sources" &&
                                    resultMapping.SourceType == MappingSourceType.Process &&
                                    resultMapping.SourceValue == null &&
                                    resultMapping.TargetType == MappingTargetType.List &&
                                    resultMapping.TargetName == null &&
                                    resultMapping.TargetID == null &&
                                    !emptyMappingsActionTuple.ContainsKey(resultMapping))
                                {
                                    emptyMappingsActionTuple.Add(resultMapping, action);
                                }
                            }
                        }
                    }
                }
            }

            // Removal happens after the scan so that no Results collection is changed while it is
            // being enumerated; each mapping is removed from the action it was found on.
            foreach (KeyValuePair<Mapping, Eventing.Action> kvp in emptyMappingsActionTuple)
            {
                kvp.Value.Results.Remove(kvp.Key);
            }
        }

        /// <summary>
        /// Fills in the sub-form Guid on method-action mappings that refer to a sub-form's
        /// parameters by id alone. The first pass gathers the parameter collection of each sub-form
        /// opened by an OpenForm action, along with each method action's sub-form Guid. The second
        /// pass runs only when both are non-empty.
        /// </summary>
        private void FixMissingSubFormGuidInMappingsUsingFormParameters(StateCollection states, Form form = null)
        {
            var formParametersDictionary = new Dictionary<Guid, FormParameterCollection>();
            var actionSubFormGuidTuple = new Dictionary<Eventing.Action, Guid>();

            foreach (State state in states)
            {
                foreach (Event @event in state.Events)
                {
                    if (@event.EventType == EventType.Standard || @event.Handlers == null)
                        continue;

                    foreach (Handler handler in @event.Handlers)
                    {
                        if (handler.Actions == null)
                            continue;

                        foreach (Eventing.Action action in handler.Actions)
                        {
                            if (action.ActionType == ActionType.OpenForm)
                            {
                                // An OpenForm action counts only when it has properties including
                                // "FormID", and each sub-form is loaded once. Parameters are
                                // gathered across all states before any are applied, so an open in
                                // one state serves method actions in another.
                                if (action.Properties.Count > 0 && action.Properties.Get("FormID") != null &&
                                    !formParametersDictionary.ContainsKey(action.SubFormGuid))
                                {
                                    // A sub-form whose form cannot be resolved adds no parameters,
                                    // so mappings for that sub-form are never changed.
                                    Form subForm = GetSubForm(state, action.SubFormGuid);
                                    if (subForm != null)
                                    {
                                        formParametersDictionary[action.SubFormGuid] = subForm.Parameters;
                                    }
                                }
                            }
                            else if (action.ActionType == ActionType.Method)
                            {
                                if (!string.IsNullOrEmpty(action.Method))
                                {
                                    Guid subFormGuid = action.SubFormGuid;
                                    // A method action without its own sub-form Guid takes its
                                    // event's, but only when the action has properties and the
                                    // event's Guid is non-empty.
                                    if (subFormGuid == Guid.Empty && action.Properties.Count > 0 && @event.SubFormGuid != Guid.Empty)
                                    {
                                        subFormGuid = @event.SubFormGuid;
                                    }

                                    // Actions that still have no sub-form Guid are not recorded
                                    // and their mappings are left alone.
                                    if (subFormGuid != Guid.Empty && !actionSubFormGuidTuple.ContainsKey(action))
                                    {
                                        actionSubFormGuidTuple[action] = subFormGuid;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Apply
            if (formParametersDictionary.Count > 0 && actionSubFormGuidTuple.Count > 0)
            {
                // For each method action, a Methods source or target mapping with an empty
                // sub-form Guid gets the action's sub-form Guid when the id names a parameter of
                // that sub-form and not one of the optional owning form. For example, SourceID
                // "p1" found in the sub-form's parameters but not in form.Parameters receives that
                // sub-form Guid.
                foreach (KeyValuePair<Eventing.Action, Guid> item in actionSubFormGuidTuple)
                {
                    Guid subFormGuid = item.Value;
                    Eventing.Action action = item.Key;
                    foreach (Mapping parameterMapping in action.Parameters)
                    {
                        // Because of the else, a mapping whose source side qualifies is never
                        // checked on its target side in the same pass.
                        if (parameterMapping.SourceType == MappingSourceType.Methods && parameterMapping.SourceSubFormGuid == Guid.Empty)
                        {
                            if ((form == null || !form.Parameters.Contains(parameterMapping.SourceID)) && (formParametersDictionary.ContainsKey(subFormGuid) && formParametersDictionary[subFormGuid].Contains(parameterMapping.SourceID)))
                            {
                                parameterMapping.SourceSubFormGuid = subFormGuid;
                            }
                        }
                        else if (parameterMapping.TargetType == MappingTargetType.Methods && parameterMapping.TargetSubFormGuid == Guid.Empty)
                        {
                            // When form is null there is no owning-form parameter list to exclude,
                            // so only the sub-form's parameters decide.
                            if (form == null || !form.Parameters.Contains(parameterMapping.TargetID))
                            {
                                if (formParametersDictionary.ContainsKey(subFormGuid) && formParametersDictionary[subFormGuid].Contains(parameterMapping.TargetID))
                                {
                                    parameterMapping.TargetSubFormGuid = subFormGuid;
                                }
                            }
                        }
                    }

                    // Result mappings follow exactly the same source-first rules as the parameter
                    // mappings above.
                    foreach (Mapping resultMapping in action.Results)
                    {
                        if (resultMapping.SourceType == MappingSourceType.Methods && resultMapping.SourceSubFormGuid == Guid.Empty)
                        {
                            if ((form == null || !form.Parameters.Contains(resultMapping.SourceID)) && (formParametersDictionary.ContainsKey(subFormGuid) && formParametersDictionary[subFormGuid].Contains(resultMapping.SourceID)))
                            {
                                resultMapping.SourceSubFormGuid = subFormGuid;
                            }
                        }
                        else if (resultMapping.TargetType == MappingTargetType.Methods && resultMapping.TargetSubFormGuid == Guid.Empty)
                        {
                            if (form == null || !form.Parameters.Contains(resultMapping.TargetID))
                            {
                                if (formParametersDictionary.ContainsKey(subFormGuid) && formParametersDictionary[subFormGuid].Contains(resultMapping.TargetID))
                                {
                                    resultMapping.TargetSubFormGuid = subFormGuid;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each area item that hosts a view, copies the name and display name from the form
        /// control that shares the area item's Guid. Items with no such control keep their values.
        /// </summary>
        private void SyncAreaItemNameToControlName(Form form)
        {
            foreach (Panel panel in form.Panels)
            {
                foreach (Area area in panel.Areas)
                {
                    foreach (AreaItem areaItem in area.Items)
                    {
                        if (areaItem.ViewGuid != Guid.Empty)
                        {
                            Control control = form.Controls[areaItem.Guid];
                            if (control != null)
                            {
                                // Name comes from the control's "ControlName" property, not from
                                // the control's DisplayName.
                                areaItem.Name = control.Properties["ControlName"];
                                areaItem.DisplayName = control.DisplayName;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In every non-standard event of the view's states, sets the SourceSubFormGuid of each
        /// Methods-source parameter mapping of an OpenForm action to that action's SubFormGuid. No
        /// parameter list is consulted, and the assignment replaces any existing value, including a
        /// non-empty one.
        /// </summary>
        private void FixMissingSubFormGuidForViewOpenActionMappingsUsingFormParameters(View view)
        {
            foreach (State state in view.States)
            {
                foreach (Event @event in state.Events)
                {
                    if (@event.EventType == EventType.Standard || @event.Handlers == null)
                        continue;

                    foreach (Handler handler in @event.Handlers)
                    {
                        if (handler.Actions == null)
                            continue;

                        foreach (Eventing.Action action in handler.Actions)
                        {
                            if (action.ActionType == ActionType.OpenForm)
                            {
                                foreach (Mapping parameterMapping in action.Parameters)
                                {
                                    if (parameterMapping.SourceType == MappingSourceType.Methods)
                                    {
                                        parameterMapping.SourceSubFormGuid = action.SubFormGuid;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void FixSPReportViewGenerationRuleInstanceIDMapping(Form form)
        {
            // Filled only with already-replaced values: the key added is the new
            // SourceInstanceGuid, so each entry maps an area item Guid to itself.
            var controlGuidIDTUple = new Dictionary<Guid, Guid>();

            foreach (State state in form.States)
            {
                foreach (Event @event in state.Events)
                {
                    if (@event.EventType == EventType.Standard || @event.Handlers == null)
                        continue;

                    foreach (Handler handler in @event.Handlers)
                    {
                        if (handler.Actions == null)
                            continue;

                        foreach (Eventing.Action action in handler.Actions)
                        {
                            if (action.ActionType == ActionType.Method)
                            {
                                foreach (Mapping parameterMapping in action.Parameters)
                                {
                                    // The TargetID comparison ignores case, while the other
                                    // conditions must match exactly; a mapping with an empty
                                    // SourceInstanceGuid is never changed.
                                    if (parameterMapping.SourceType == MappingSourceType.ControlProperty
                                        && parameterMapping.SourceInstanceGuid != Guid.Empty
                                        && parameterMapping.TargetType == MappingTargetType.ProjectParameters
                                        && string.Equals(parameterMapping.TargetID, "ProcessInstanceID", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // A mapping whose SourceInstanceGuid is already a recorded
                                        // area item Guid takes this branch and keeps the same
                                        // value.
                                        if (controlGuidIDTUple.ContainsKey(parameterMapping.SourceInstanceGuid))
                                        {
                                            parameterMapping.SourceInstanceGuid = controlGuidIDTUple[parameterMapping.SourceInstanceGuid];
                                        }
                                        else
                                        {
                                            foreach (Panel panel in form.Panels)
                                            {
                                                foreach (Area area in panel.Areas)
                                                {
                                                    foreach (AreaItem areaItem in area.Items)
                                                    {
                                                        // The scan does not stop after a match, and later
                                                        // items are compared against the replaced value. A
                                                        // view Guid that matches no area item leaves the
                                                        // mapping unchanged.
                                                        if (areaItem.ViewGuid == parameterMapping.SourceInstanceGuid)
                                                        {
                                                            parameterMapping.SourceInstanceGuid = areaItem.Guid;
                                                            if (!controlGuidIDTUple.ContainsKey(parameterMapping.SourceInstanceGuid))
                                                            {
                                                                controlGuidIDTUple.Add(parameterMapping.SourceInstanceGuid, areaItem.Guid);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
