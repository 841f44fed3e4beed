/*
 * Upgrade passes that rewrite form and view definitions in place. They clear instance GUIDs that
 * only repeat a GUID path, drop empty workflow result mappings, and fill in missing subform and
 * instance GUIDs on mappings. They also copy names from controls onto panels and area items, prune
 * unreferenced validation groups and empty handlers, and blank GUID-looking property texts. Most
 * passes walk states, then events, handlers, actions and mappings, and change the objects they
 * reach directly. Where a pass must remove items, it first collects them in a local list or
 * dictionary and removes them after the walk, so no collection is changed while it is being
 * enumerated. Each method keeps its working data in locals.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.ConditionHelpers;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Management;
using Eventing = SourceCode.Forms.Authoring.Eventing;

namespace SourceCode.Forms.Design.Upgrading
{
    #pragma warning disable CS0612 // obsolete references are ok for upgrading, so disable the warnings
    partial class UpgradeUtility
    {
        /// <summary>
        /// Clears instance GUIDs on a form that merely repeat the GUID held in the matching path.
        /// For example, if SourcePath parses to GUID A and SourceInstanceGuid is also A,
        /// SourceInstanceGuid becomes Guid.Empty. If SourcePath is not a GUID, or parses to some
        /// other GUID B, the item is left unchanged.
        /// </summary>
        private void FixSourcePathAndSourceInstanceIDsForAreaItemControlProperties(Form form)
        {
            // The update carries one callback per kind of definition item; each callback receives
            // the current item and a context that these callbacks do not use, and
            // DefinitionUpdater.Apply is given the whole set.
            var update = new UpdateDefinition<Form>()
            {
                ForPropertyExpression = (current, context) =>
                {
                    var guid = Guid.Empty;
                    // The && short-circuits, so the comparison only runs when the path really
                    // parsed as a GUID.
                    if (GuidHelper.TryParse(current.SourcePath, out guid) && guid.Equals(current.SourceInstanceGuid))
                    {
                        current.SourceInstanceGuid = Guid.Empty;
                    }
                },

                ForParameter = (current, context) =>
                {
                    var guid = Guid.Empty;
                    if (GuidHelper.TryParse(current.SourcePath, out guid) && guid.Equals(current.SourceInstanceGuid))
                    {
                        current.SourceInstanceGuid = Guid.Empty;
                    }
                    // The same local is reused for the target check; TryParse assigns it again, so
                    // the source result cannot leak into the target comparison.
                    if (GuidHelper.TryParse(current.TargetPath, out guid) && guid.Equals(current.TargetInstanceGuid))
                    {
                        current.TargetInstanceGuid = Guid.Empty;
                    }
                },

                ForSourceMapping = (current, context) =>
                {
                    var guid = Guid.Empty;
                    if (GuidHelper.TryParse(current.SourcePath, out guid) && guid.Equals(current.SourceInstanceGuid))
                    {
                        current.SourceInstanceGuid = Guid.Empty;
                    }
                }
            };

            // Results are handled by the very same delegate as parameters, so both the source and
            // the target pair are cleared on them as well.
            update.ForResult = update.ForParameter;

            // Apply runs only after ForResult has been set outside the initializer, so results are
            // included in this pass.
            DefinitionUpdater.Apply(form, update);
        }

        /// <summary>
        /// Same rule as the form overload, applied to a view; the two differ only in the generic
        /// type given to UpdateDefinition and Apply.
        /// </summary>
        private void FixSourcePathAndSourceInstanceIDsForAreaItemControlProperties(View view)
        {
            var update = new UpdateDefinition<View>()
            {
                ForPropertyExpression = (current, context) =>
                {
                    var guid = Guid.Empty;
                    if (GuidHelper.TryParse(current.SourcePath, out guid) && guid.Equals(current.SourceInstanceGuid))
                    {
                        current.SourceInstanceGuid = Guid.Empty;
                    }
                },

                ForParameter = (current, context) =>
                {
                    var guid = Guid.Empty;
                    if (GuidHelper.TryParse(current.SourcePath, out guid) && guid.Equals(current.SourceInstanceGuid))
                    {
                        current.SourceInstanceGuid = Guid.Empty;
                    }
                    if (GuidHelper.TryParse(current.TargetPath, out guid) && guid.Equals(current.TargetInstanceGuid))
                    {
                        current.TargetInstanceGuid = Guid.Empty;
                    }
                },

                ForSourceMapping = (current, context) =>
                {
                    var guid = Guid.Empty;
                    if (GuidHelper.TryParse(current.SourcePath, out guid) && guid.Equals(current.SourceInstanceGuid))
                    {
                        current.SourceInstanceGuid = Guid.Empty;
                    }
                }
            };

            update.ForResult = update.ForParameter;

            DefinitionUpdater.Apply(view, update);

        }

        /// <summary>
        /// Removes ExecuteWorkflow result mappings that carry nothing: source ID "Sources" of
        /// Expression type with a null value, and no target type, name or ID.
        /// </summary>
        private void RemoveEmptyMappingFromExecuteWorkflowAction(EventCollection events)
        {
            // Matching mappings are first stored with the action that owns them and removed
            // afterwards, because removing from Results inside the foreach over it would break the
            // enumeration; keying by mapping also keeps one mapping from being queued twice.
            var mappingActionPairs = new Dictionary<Mapping, Eventing.Action>();
            foreach (Eventing.Event ev in events)
            {
                // Events of type None, events without handlers, handlers without actions and null
                // actions are all skipped.
                if (ev.EventType != EventType.None && ev.Handlers != null)
                {
                    foreach (Eventing.Handler handler in ev.Handlers)
                    {
                        if (handler.Actions != null)
                        {
                            foreach (Eventing.Action action in handler.Actions)
                            {
                                // Only ExecuteWorkflow actions whose Properties collection exists
                                // are scanned for results.
                                if (action != null && action.ActionType == ActionType.ExecuteWorkflow && action.Properties != null)
                                {
                                    foreach (Mapping param in action.Results)
                                    {
                                        if (param.SourceID == "Sources"
                                            && param.SourceType == MappingSourceType.Expression
                                            && param.SourceValue == null
                                            && param.TargetType == MappingTargetType.None
                                            && param.TargetName == null
                                            && param.TargetID == null
                                            && !mappingActionPairs.ContainsKey(param))
                                        {
                                            mappingActionPairs.Add(param, action);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Each mapping is removed from the Results of the very action it was found in.
            foreach (var pair in mappingActionPairs)
            {
                pair.Value.Results.Remove(pair.Key);
            }
        }

        /// <summary>
        /// Sets the missing subform GUID on form-parameter mappings of Method actions. It matches
        /// each parameter ID against the parameters of subforms opened by OpenForm actions in the
        /// same states. The first phase gathers two lookups: subform GUID to parameter collection,
        /// and Method action to the subform GUID it targets. The second phase stamps the mappings.
        /// The optional form holds the main form's parameters, which take precedence.
        /// </summary>
        private void FixMissingSubFormGuidInMappingsUsingFormParameters(StateCollection states, Form form = null)
        {
            // Only the first parameter collection found for a subform GUID is kept, because of the
            // ContainsKey check before GetSubForm.
            var formParamsPerSubForm = new Dictionary<Guid, FormParameterCollection>();
            var actionsSubFormPairs = new Dictionary<Eventing.Action, Guid>();
            foreach (State state in states)
            {
                foreach (Eventing.Event ev in state.Events)
                {
                    if (ev.EventType != EventType.None && ev.Handlers != null)
                    {
                        foreach (Eventing.Handler handler in ev.Handlers)
                        {
                            if (handler.Actions != null)
                            {
                                foreach (Eventing.Action action in handler.Actions)
                                {
                                    if (action.ActionType == ActionType.OpenForm)
                                    {
                                        // Needs at least one property and a FormID property. A
                                        // subform for which GetSubForm returns null is not
                                        // recorded, so mappings that point at it stay unchanged.
                                        if (action.Properties.Count > 0 && action.Properties.Get("FormID") != null && !formParamsPerSubForm.ContainsKey(action.SubFormGuid))
                                        {
                                            var subForm = GetSubForm(state, action.SubFormGuid);
                                            if (subForm != null)
                                            {
                                                formParamsPerSubForm[action.SubFormGuid] = subForm.Parameters;
                                            }
                                        }
                                    }
                                    else if (action.ActionType == ActionType.Method && !string.IsNullOrEmpty(action.Method))
                                    {
                                        var subFormGuid = action.SubFormGuid;
                                        // An action without its own subform GUID inherits the
                                        // event's, but only when it has properties; e.g. action
                                        // GUID empty, event GUID S and one property gives S.
                                        if (subFormGuid == Guid.Empty && action.Properties.Count > 0 && ev.SubFormGuid != Guid.Empty)
                                        {
                                            subFormGuid = ev.SubFormGuid;
                                        }
                                        // Actions that end up with no subform GUID are not
                                        // recorded, and each action is recorded once.
                                        if (subFormGuid != Guid.Empty && !actionsSubFormPairs.ContainsKey(action))
                                        {
                                            actionsSubFormPairs[action] = subFormGuid;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Nothing is stamped unless both lookups found something.
            if (formParamsPerSubForm.Count > 0 && actionsSubFormPairs.Count > 0)
            {
                foreach (var pair in actionsSubFormPairs)
                {
                    var subFormGuid = pair.Value;
                    var action = pair.Key;
                    foreach (Mapping map in action.Parameters)
                    {
                        // The source side is checked first, and the else means a mapping with a
                        // form-parameter source is never checked on its target side, even when the
                        // source was not stamped.
                        if (map.SourceType == MappingSourceType.FormParameter && map.SourceSubFormGuid == Guid.Empty)
                        {
                            // An ID present in the main form's parameters is left to the main
                            // form. Only IDs found in the subform's parameters alone get the
                            // subform GUID. For example, if the main form has P1 and subform S has
                            // P1 and P2, a P2 mapping gets S and a P1 mapping stays empty. With a
                            // null form, every ID the subform has qualifies.
                            if ((form == null || !form.Parameters.Contains(map.SourceID))
                                && formParamsPerSubForm.ContainsKey(subFormGuid) && formParamsPerSubForm[subFormGuid].Contains(map.SourceID))
                            {
                                map.SourceSubFormGuid = subFormGuid;
                            }
                        }
                        else if (map.TargetType == MappingTargetType.FormParameter && map.TargetSubFormGuid == Guid.Empty)
                        {
                            if (form == null || !form.Parameters.Contains(map.TargetID))
                            {
                                if (formParamsPerSubForm.ContainsKey(subFormGuid) && formParamsPerSubForm[subFormGuid].Contains(map.TargetID))
                                {
                                    map.TargetSubFormGuid = subFormGuid;
                                }
                            }
                        }
                    }
                    // Results follow exactly the same source-then-target rule as the action's
                    // parameters above.
                    foreach (Mapping param in action.Results)
                    {
                        if (param.SourceType == MappingSourceType.FormParameter && param.SourceSubFormGuid == Guid.Empty)
                        {
                            if ((form == null || !form.Parameters.Contains(param.SourceID))
                                && formParamsPerSubForm.ContainsKey(subFormGuid) && formParamsPerSubForm[subFormGuid].Contains(param.SourceID))
                            {
                                param.SourceSubFormGuid = subFormGuid;
                            }
                        }
                        else if (param.TargetType == MappingTargetType.FormParameter && param.TargetSubFormGuid == Guid.Empty)
                        {
                            if (form == null || !form.Parameters.Contains(param.TargetID))
                            {
                                if (formParamsPerSubForm.ContainsKey(subFormGuid) && formParamsPerSubForm[subFormGuid].Contains(param.TargetID))
                                {
                                    param.TargetSubFormGuid = subFormGuid;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each area item that hosts a view, copies the ControlName property and display name
        /// from the form control that shares the item's GUID; items with an empty ViewGuid, or with
        /// no such control, keep their names.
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
                            // The area item and its control share one GUID; a missing control is
                            // handled by the null check below.
                            var control = form.Controls[areaItem.Guid];
                            if (control != null)
                            {
                                areaItem.Name = control.Properties["ControlName"];
                                areaItem.DisplayName = control.DisplayName;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the subform GUID on every form-parameter source mapping of a view's OpenForm
        /// actions to the action's own subform GUID. Any existing value is overwritten, and becomes
        /// Guid.Empty when the action has none.
        /// </summary>
        private void FixMissingSubFormGuidForViewOpenActionMappingsUsingFormParameters(View view)
        {
            foreach (State state in view.States)
            {
                foreach (Eventing.Event ev in state.Events)
                {
                    if (ev.EventType != EventType.None && ev.Handlers != null)
                    {
                        foreach (Eventing.Handler handler in ev.Handlers)
                        {
                            if (handler.Actions != null)
                            {
                                foreach (Eventing.Action action in handler.Actions)
                                {
                                    if (action.ActionType == ActionType.OpenForm)
                                    {
                                        foreach (Mapping map in action.Parameters)
                                        {
                                            if (map.SourceType == MappingSourceType.FormParameter)
                                            {
                                                map.SourceSubFormGuid = action.SubFormGuid;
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

        /// <summary>
        /// Repoints ProcessInstanceID method-parameter mappings that take an action result. When
        /// their source instance GUID equals a view GUID hosted by an area item, the source is
        /// moved to that area item's GUID.
        /// </summary>
        private void FixSPReportViewGenerationRuleInstanceIDMapping(Form form)
        {
            // Lookup filled during the scan so later mappings can skip searching the panels;
            // entries are keyed by the GUID assigned to the mapping.
            var formPanelsAreasPairs = new Dictionary<Guid, Guid>();
            foreach (State state in form.States)
            {
                foreach (Eventing.Event ev in state.Events)
                {
                    if (ev.EventType != EventType.None && ev.Handlers != null)
                    {
                        foreach (Eventing.Handler handler in ev.Handlers)
                        {
                            if (handler.Actions != null)
                            {
                                foreach (Eventing.Action action in handler.Actions)
                                {
                                    if (action.ActionType == ActionType.Method)
                                    {
                                        foreach (Mapping map in action.Parameters)
                                        {
                                            // The TargetID match ignores case, and mappings with
                                            // an empty source instance GUID are skipped.
                                            if (map.SourceType == MappingSourceType.ActionResult && map.SourceInstanceGuid != Guid.Empty
                                                && map.TargetType == MappingTargetType.Method && string.Equals(map.TargetID, "ProcessInstanceID", StringComparison.OrdinalIgnoreCase))
                                            {
                                                // When the mapping's current source GUID is already
                                                // a key, the stored GUID is assigned and no search
                                                // is made.
                                                if (formPanelsAreasPairs.ContainsKey(map.SourceInstanceGuid))
                                                {
                                                    map.SourceInstanceGuid = formPanelsAreasPairs[map.SourceInstanceGuid];
                                                }
                                                else
                                                {
                                                    foreach (Panel panel in form.Panels)
                                                    {
                                                        foreach (Area area in panel.Areas)
                                                        {
                                                            foreach (AreaItem item in area.Items)
                                                            {
                                                                // Once a match reassigns the mapping, later items
                                                                // are compared against the new area item GUID rather
                                                                // than the original view GUID.
                                                                if (item.ViewGuid == map.SourceInstanceGuid)
                                                                {
                                                                    map.SourceInstanceGuid = item.Guid;
                                                                    if (!formPanelsAreasPairs.ContainsKey(map.SourceInstanceGuid))
                                                                    {
                                                                        formPanelsAreasPairs.Add(map.SourceInstanceGuid, item.Guid);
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

        /// <summary>
        /// For events raised by a data view inside a subform, fills in empty source subform and
        /// instance GUIDs on DataView action parameters. The values come from the event itself.
        /// Both direct mappings and the source mappings nested in expression XML are filled.
        /// </summary>
        private void FixMissingSubFormIDInActionViewParameterAndExpressionSourceMappingsInViewParameterEvents(EventCollection events)
        {
            foreach (Eventing.Event theEvent in events)
            {
                var subFormGuid = Guid.Empty;
                var instanceGuid = Guid.Empty;
                // The event's subform GUID must be non-empty; it and the event's instance GUID
                // become the values written below.
                if (theEvent.SourceType == EventSourceType.DataView)
                {
                    var checkGuid = theEvent.SubFormGuid;
                    if (!checkGuid.Equals(Guid.Empty) && theEvent.Handlers != null)
                    {
                        subFormGuid = theEvent.SubFormGuid;
                        instanceGuid = theEvent.InstanceGuid;
                        foreach (Eventing.Handler handler in theEvent.Handlers)
                        {
                            if (handler.Actions != null)
                            {
                                foreach (Eventing.Action action in handler.Actions)
                                {
                                    if (action.Parameters != null && action.ActionType == ActionType.DataView)
                                    {
                                        foreach (Mapping parameter in action.Parameters)
                                        {
                                            // A direct mapping is filled only when both its source
                                            // subform GUID and source instance GUID are empty; if
                                            // either is set, neither is touched.
                                            if (parameter.SourceType == MappingSourceType.ActionParameter || parameter.SourceType == MappingSourceType.DataView)
                                            {
                                                checkGuid = parameter.SourceSubFormGuid;
                                                if (checkGuid.Equals(Guid.Empty))
                                                {
                                                    checkGuid = parameter.SourceInstanceGuid;
                                                    if (checkGuid.Equals(Guid.Empty))
                                                    {
                                                        parameter.SourceSubFormGuid = subFormGuid;
                                                        parameter.SourceInstanceGuid = instanceGuid;
                                                    }
                                                }
                                            }
                                            else if (parameter.SourceType == MappingSourceType.Expression && !string.IsNullOrEmpty(parameter.SourceValue))
                                            {
                                                // Any exception while parsing or rewriting is
                                                // swallowed, and SourceValue keeps its old text
                                                // because the assignment is the last step in the
                                                // block.
                                                try
                                                {
                                                    var mapCollection = new SourceMappingCollection();
                                                    mapCollection.FromXml(parameter.SourceValue);
                                                    foreach (SourceMapping sourceMap in mapCollection)
                                                    {
                                                        // Nested DataView mappings get the same rule: only
                                                        // when both GUIDs are empty are both filled from the
                                                        // event.
                                                        if (sourceMap.SourceType == MappingSourceType.DataView)
                                                        {
                                                            checkGuid = sourceMap.SourceInstanceGuid;
                                                            if (checkGuid.Equals(Guid.Empty))
                                                            {
                                                                checkGuid = sourceMap.SourceSubFormGuid;
                                                                if (checkGuid.Equals(Guid.Empty))
                                                                {
                                                                    sourceMap.SourceSubFormGuid = subFormGuid;
                                                                    sourceMap.SourceInstanceGuid = instanceGuid;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    // The collection is written back even when nothing
                                                    // in it changed, so the value always ends in the
                                                    // form ToXml produces.
                                                    parameter.SourceValue = mapCollection.ToXml();
                                                }
                                                catch
                                                {
                                                    // not xml, ignore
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

        /// <summary>
        /// Removes validation groups that no action in the given states names through its GroupID
        /// property. Both sides are upper-cased, so the match ignores case. Guid.ToString yields
        /// the hyphenated 36-character form, so a GroupID must use that same form to count as a
        /// reference.
        /// </summary>
        private void RemoveOrphanedValidationGroups(ValidationGroupCollection validationGroups, StateCollection states)
        {
            // Plain list with linear lookups; the same group ID may be added more than once
            // without harm.
            var existingGroupGuids = new List<string>();
            foreach (State state in states)
            {
                foreach (Eventing.Event ev in state.Events)
                {
                    foreach (Eventing.Handler handler in ev.Handlers)
                    {
                        foreach (Eventing.Action action in handler.Actions)
                        {
                            var groupID = action.Properties.Get("GroupID");
                            if (groupID != null && !string.IsNullOrEmpty(groupID.Value))
                            {
                                existingGroupGuids.Add(groupID.Value.ToUpperInvariant());
                            }
                        }
                    }
                }
            }
            // Walks backwards so RemoveAt never shifts an index not yet visited; removing index 2
            // of four leaves indices 0 and 1 where they were.
            for (int i=validationGroups.Count-1; i >=0; i--)
            {
                var guid = validationGroups[i].Guid.ToString().ToUpperInvariant();
                if (!existingGroupGuids.Contains(guid))
                {
                    validationGroups.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Removes handlers that have neither actions nor conditions; a handler with only
        /// conditions or only actions is kept.
        /// </summary>
        private void RemoveEmptyHandlers(StateCollection states)
        {
            foreach (State state in states)
            {
                foreach (Eventing.Event ev in state.Events)
                {
                    // GUIDs are collected per event and removed after the foreach, so ev.Handlers
                    // is not changed while it is enumerated.
                    var removeHandlerGuids = new List<Guid>();
                    foreach (Eventing.Handler handler in ev.Handlers)
                    {
                        int count = handler.Actions.Count;
                        if (count.Equals(0))
                        {
                            count = handler.Conditions.Count;
                            if (count.Equals(0))
                            {
                                removeHandlerGuids.Add(handler.Guid);
                            }
                        }
                    }
                    for (int i = 0; i < removeHandlerGuids.Count; i++)
                    {
                        ev.Handlers.Remove(removeHandlerGuids[i]);
                    } 
                }
            }
        }

        /// <summary>
        /// Copies the ControlName property and display name onto each panel from the form control
        /// that shares the panel's GUID; panels with no such control keep their names.
        /// </summary>
        private void SynchronisePanelNameToControlName(Form form)
        {
            foreach (Panel panel in form.Panels)
            {
                var control = form.Controls[panel.Guid];
                if (control != null)
                {
                    panel.Name = control.Properties["ControlName"];
                    panel.DisplayName = control.DisplayName;
                }
            }
        }

        /// <summary>
        /// Works only in the form's default Init event, on Method actions whose Method property is
        /// "Init". In those actions, a FormType method-parameter mapping gets the action's instance
        /// GUID as its target instance GUID when it has none and its source is the "Sources"
        /// expression.
        /// </summary>
        private void AddInstanceIDToSharepointActionMappingParametersUsingFormTypeParameters(Form form)
        {
            foreach (State state in form.States)
            {
                foreach (Eventing.Event ev in state.Events)
                {
                    if (ev.SourceType == EventSourceType.Form && ev.EventType == EventType.DefaultEvent && string.Equals(ev.Name, "Init", StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (Eventing.Handler handler in ev.Handlers)
                        {
                            foreach (Eventing.Action action in handler.Actions)
                            {
                                // GetString falls back to an empty string, so an action with no
                                // Method property fails this test instead of throwing.
                                if (action.ActionType == ActionType.Method
                                    && action.Properties != null
                                    && (action.Properties.GetString("Method", "")).Equals("Init", StringComparison.OrdinalIgnoreCase)
                                    && action.Parameters != null)
                                {
                                    foreach (Mapping param in action.Parameters)
                                    {
                                        if (param.TargetID == "FormType" && param.TargetType == MappingTargetType.MethodParameter)
                                        {
                                            Guid guidFormTypeMap = param.TargetInstanceGuid;
                                            // A FormType mapping that already has a target
                                            // instance GUID is never changed.
                                            if (guidFormTypeMap.Equals(Guid.Empty) && param.SourceID == "Sources" && param.SourceType == MappingSourceType.Expression)
                                            {
                                                param.TargetInstanceGuid = action.InstanceGuid;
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

        /// <summary>
        /// Clears NameValue and DisplayValue on each property of the given controls whose text
        /// parses as a GUID. Only the controls in this collection are visited. A null collection
        /// returns at once, and controls without properties are skipped.
        /// </summary>
        private void RemoveGuidValuedNameValuesAndDisplayValuesFromControlProperties(ControlCollection containerControls)
        {
            if (containerControls == null)
            {
                return;
            }
            foreach (Control control in containerControls)
            {
                if (control.Properties != null)
                {
                    foreach (Property prop in control.Properties)
                    {
                        Guid guidValue;
                        // The empty check comes before the parse. Name and display values are
                        // tested on their own, so a property can lose either one or both.
                        if (!string.IsNullOrEmpty(prop.NameValue) && GuidHelper.TryParse(prop.NameValue, out guidValue))
                        {
                            prop.NameValue = null;
                        }
                        if (!string.IsNullOrEmpty(prop.DisplayValue) && GuidHelper.TryParse(prop.DisplayValue, out guidValue))
                        {
                            prop.DisplayValue = null;
                        }
                    }
                }
            }
        }
    }
    #pragma warning restore CS0612
}
