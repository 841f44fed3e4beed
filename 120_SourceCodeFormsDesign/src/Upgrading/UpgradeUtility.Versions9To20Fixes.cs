/*
 * Repairs authoring object graphs in place, walking states, events, handlers, actions, mappings
 * and controls to fill missing context GUIDs, drop orphaned or empty items, and rewrite outdated
 * values. Several passes treat a string value as serialized XML: they parse it into a
 * SourceMappingCollection or Filter, patch the nested objects, and write the XML back. The
 * expression-context passes share a per-call cache keyed by source ID and source type, so repeated
 * references to one object trigger a single FindObjectOnAllRelevantContainers search.
 * FindObjectOnView is the one helper here that returns a value instead of mutating its input.
 */
namespace SourceCode.Forms.Design.Upgrading {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Xml.Linq;
    using Forms.Management;
    using Authoring;
    using Authoring.Eventing;
    using Action = Authoring.Eventing.Action;
    using Expression = Authoring.Filters.Expression;
    using ExpressionCollection = Authoring.Filters.ExpressionCollection;
    using Filter = Authoring.Filters.Filter;
    using IBaseNamedObject = Authoring.IBaseNamedObject;
    using PropertyCollection = Authoring.PropertyCollection;
    using State = Authoring.Eventing.State;
    using FunctionExpression = Authoring.Filters.FunctionExpression;
    using OperatorExpression = Authoring.Filters.OperatorExpression;
    using PropertyExpression = Authoring.Filters.PropertyExpression;
    using PropertyExpressionSourceType = Authoring.Filters.PropertyExpressionSourceType;
    using Source = Authoring.Source;
    using ValueExpression = Authoring.Filters.ValueExpression;
    using View = Authoring.View;
    using ViewParameter = Authoring.ViewParameter;

    internal partial class UpgradeUtility : IDisposable {
        #region Upgrade Methods

        /// <summary>
        /// For each ViewParameter-sourced event that has a non-empty SubFormGuid and a handler
        /// collection, this walks the mappings of its ViewParameter actions and stamps the event's
        /// subform and instance GUIDs onto mappings that carry neither. A mapping is only filled
        /// when both of its GUIDs are empty. For example, a mapping with an empty SourceSubFormGuid
        /// but a set SourceInstanceGuid is left as it is.
        /// </summary>
        private void FixMissingSubFormIDInActionViewParameterAndExpressionSourceMappingsInViewParameterEvents(EventCollection events) {
            foreach (Authoring.Eventing.Event viewParameterEvent in events) {
                // Reset for every event, so GUIDs from one event never leak into the mappings of
                // the next.
                Guid viewParameterSubFormId = Guid.Empty;
                Guid viewParameterInstanceId = Guid.Empty;
                if (viewParameterEvent.SourceType == EventSourceType.ViewParameter) {
                    // refGuid is reused as a scratch variable for each GUID test further down the
                    // loop.
                    Guid refGuid = viewParameterEvent.SubFormGuid;
                    if (!refGuid.Equals(Guid.Empty) && viewParameterEvent.Handlers != null) {
                        viewParameterSubFormId = viewParameterEvent.SubFormGuid;
                        viewParameterInstanceId = viewParameterEvent.InstanceGuid;
                        foreach (Authoring.Eventing.Handler handler in viewParameterEvent.Handlers) {
                            if (handler.Actions != null) {
                                foreach (Authoring.Eventing.Action action in handler.Actions) {
                                    if (action.Parameters != null && action.ActionType == ActionType.ViewParameter) {
                                        foreach (Authoring.Eventing.Mapping mapping in action.Parameters) {
                                            if (mapping.SourceType == MappingSourceType.ViewParameter || mapping.SourceType == MappingSourceType.Expression) {
                                                refGuid = mapping.SourceSubFormGuid;
                                                if (refGuid.Equals(Guid.Empty)) {
                                                    refGuid = mapping.SourceInstanceGuid;
                                                    if (refGuid.Equals(Guid.Empty)) {
                                                        mapping.SourceSubFormGuid = viewParameterSubFormId;
                                                        mapping.SourceInstanceGuid = viewParameterInstanceId;
                                                        // After the mapping is filled, continue skips the
                                                        // Property-mapping branch below, which cannot match
                                                        // ViewParameter or Expression source types anyway.
                                                        continue;
                                                    }
                                                }
                                            }

                                            // DG #30871 - Data Filters from [global] action properties
                                            if (mapping.SourceType == MappingSourceType.Property && !String.IsNullOrEmpty(mapping.SourceValue)) {
                                                // A Property mapping with a value is parsed as a
                                                // nested SourceMappingCollection. Nested Expression
                                                // mappings with no instance and no subform GUID get
                                                // the event's IDs. Any exception from parsing or
                                                // serializing is swallowed before SourceValue is
                                                // assigned, so a value that does not parse stays
                                                // unchanged.
                                                try {
                                                    var nestedMappingCollection = new SourceMappingCollection();
                                                    nestedMappingCollection.FromXml(mapping.SourceValue);
                                                    foreach (SourceMapping nestedMapping in nestedMappingCollection) {
                                                        if (nestedMapping.SourceType == MappingSourceType.Expression) {
                                                            refGuid = nestedMapping.SourceInstanceGuid;
                                                            if (refGuid.Equals(Guid.Empty)) {
                                                                refGuid = nestedMapping.SourceSubFormGuid;
                                                                if (refGuid.Equals(Guid.Empty)) {
                                                                    nestedMapping.SourceSubFormGuid = viewParameterSubFormId;
                                                                    nestedMapping.SourceInstanceGuid = viewParameterInstanceId;
                                                                }
                                                            }
                                                        }
                                                    }

                                                    // The collection is serialized back even when no
                                                    // nested mapping changed, so a parseable value may
                                                    // be rewritten in its serialized form.
                                                    mapping.SourceValue = nestedMappingCollection.ToXml();
                                                }
                                                catch {
                                                    // don't interrupt load by failing to upgrade, silently fail.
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
        /// Gathers every non-empty GroupID property from all actions in all states, then deletes
        /// each validation group whose GUID is not among them. Handlers, actions and properties are
        /// dereferenced without null checks, so these collections must be present on every item.
        /// </summary>
        private void RemoveOrphanedValidationGroups(ValidationGroupCollection validationGroups, Authoring.Eventing.StateCollection states) {
            List<string> validationGroupIDs = new List<string>();
            foreach (State state in states) {
                foreach (Authoring.Eventing.Event evnt in state.Events) {
                    foreach (Authoring.Eventing.Handler handler in evnt.Handlers) {
                        foreach (Authoring.Eventing.Action action in handler.Actions) {
                            Property p = action.Properties.Get("GroupID");
                            if (p != null && !String.IsNullOrEmpty(p.Value)) {
                                // Upper-casing both sides makes the match case-insensitive.
                                // Guid.ToString() yields the hyphenated form without braces, so a
                                // GroupID stored in another GUID format will not match its group.
                                validationGroupIDs.Add(p.Value.ToUpperInvariant());
                            }
                        }
                    }
                }
            }

            // The loop runs backwards so that RemoveAt does not shift indexes that are still to be
            // visited. With four groups, removing index 2 leaves indexes 0 and 1 where they were.
            for (Int32 i = validationGroups.Count - 1; i >= 0; i--) {
                String guid = validationGroups[i].Guid.ToString().ToUpperInvariant();
                if (!validationGroupIDs.Contains(guid)) {
                    validationGroups.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Deletes every handler that has neither actions nor conditions. A handler with zero
        /// actions but one condition is kept.
        /// </summary>
        private void RemoveEmptyHandlers(Authoring.Eventing.StateCollection states) {
            foreach (State state in states) {
                foreach (Authoring.Eventing.Event evnt in state.Events) {
                    // GUIDs are collected first and removed after the loop, so the handler
                    // collection is not changed while it is being enumerated.
                    List<Guid> garbageHandlers = new List<Guid>();
                    foreach (Authoring.Eventing.Handler handler in evnt.Handlers) {
                        int actionCount = handler.Actions.Count;
                        if (actionCount.Equals(0)) {
                            // actionCount is reused here to hold the condition count.
                            actionCount = handler.Conditions.Count;
                            if (actionCount.Equals(0)) {
                                garbageHandlers.Add(handler.Guid);
                            }
                        }
                    }
                    for (int i = 0; i < garbageHandlers.Count; i++) {
                        evnt.Handlers.Remove(garbageHandlers[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites each panel's Name with the ControlName property of the control that shares
        /// the panel's GUID, and its DisplayName with that control's display name. Panels with no
        /// matching control keep their names.
        /// </summary>
        private void SynchronisePanelNameToControlName(Authoring.Form form) {
            foreach (Panel panel in form.Panels) {
                Control control = form.Controls[panel.Guid];
                if (control != null) {
                    panel.Name = control.Properties["ControlName"];
                    panel.DisplayName = control.DisplayName;
                }
            }
        }

        /// <summary>
        /// In System events of type Event named Init (ignoring case), finds Method actions whose
        /// Method property is Init. Each parameter of such an action that targets the FormType
        /// expression, has no target instance GUID and is sourced from the Sources property
        /// receives the action's own InstanceGuid.
        /// </summary>
        private void AddInstanceIDToSharepointActionMappingParametersUsingFormTypeParameters(Authoring.Form form) {
            foreach (State state in form.States) {
                foreach (Authoring.Eventing.Event formInitEvent in state.Events) {
                    if (formInitEvent.SourceType == EventSourceType.System && formInitEvent.EventType == EventType.Event && String.Equals(formInitEvent.Name, "Init", StringComparison.OrdinalIgnoreCase)) {
                        foreach (Authoring.Eventing.Handler formInitHandler in formInitEvent.Handlers) {
                            foreach (Authoring.Eventing.Action sharepointAction in formInitHandler.Actions) {
                                if (sharepointAction.ActionType == ActionType.Method && sharepointAction.Properties != null && sharepointAction.Properties.GetString("Method", "").Equals("Init", StringComparison.OrdinalIgnoreCase) && sharepointAction.Parameters != null) {
                                    foreach (Mapping actionMapping in sharepointAction.Parameters) {
                                        // TargetID and SourceID are compared with ==, so these
                                        // checks are case-sensitive, unlike the event and method
                                        // name checks above.
                                        if (actionMapping.TargetID == "FormType" && actionMapping.TargetType == MappingTargetType.Expression) {
                                            Guid refGuid = actionMapping.TargetInstanceGuid;
                                            if (refGuid.Equals(Guid.Empty) && actionMapping.SourceID == "Sources" && actionMapping.SourceType == MappingSourceType.Property) {
                                                actionMapping.TargetInstanceGuid = sharepointAction.InstanceGuid;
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
        /// Clears NameValue and DisplayValue on every property of the given controls whenever the
        /// value parses as a GUID. Only the controls directly in the collection are visited, and a
        /// null collection does nothing.
        /// </summary>
        private void RemoveGuidValuedNameValuesAndDisplayValuesFromControlProperties(ControlCollection containerControls) {
            if (containerControls == null) {
                return;
            }

            foreach (Control control in containerControls) {
                if (control.Properties != null) {
                    foreach (Property property in control.Properties) {
                        // the property value is a guid value for keys which it shouldn't be
                        if (!String.IsNullOrEmpty(property.NameValue)) {
                            // The parsed GUID is discarded because only whether the value parses
                            // decides the outcome.
                            if (GuidHelper.TryParse(property.NameValue, out _)) {
                                property.NameValue = null;
                            }
                        }

                        if (!String.IsNullOrEmpty(property.DisplayValue)) {
                            if (GuidHelper.TryParse(property.DisplayValue, out _)) {
                                property.DisplayValue = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For Event-type events, this scans the Sources property mappings of ViewParameter actions
        /// for nested Control mappings that have no subform or instance GUID. It picks those whose
        /// SourceID is a GUID absent from the given controls, finds a sub-container holding that
        /// control, and records that container's ID as SourceSubFormGuid. Only the subform GUID is
        /// filled. The instance GUID stays empty.
        /// </summary>
        private void AddMissingSubFormIDToControlActionMappingsSourceValues(Authoring.Eventing.IStateContainer stateContainer, ControlCollection controls) {
            // Built lazily on first need and then reused for the rest of this call, so the
            // sub-container search runs at most once however many mappings need it.
            Dictionary<Guid, IBaseNamedObject> allSubContainers = null;
            foreach (State state in stateContainer.States) {
                foreach (Authoring.Eventing.Event events in state.Events) {
                    if (events.EventType == EventType.Event) {
                        foreach (Authoring.Eventing.Handler evnt in events.Handlers) {
                            foreach (Action action in evnt.Actions) {
                                if (action.ActionType == ActionType.ViewParameter && action.Parameters != null) {
                                    // fix missing subforms from control actions mappings (kind of like the issue that was fixed in build 118835)
                                    foreach (Mapping mapping in action.Parameters) {
                                        if (mapping.SourceID == "Sources" && mapping.SourceType == MappingSourceType.Property && !String.IsNullOrEmpty(mapping.SourceValue)) {
                                            SourceMappingCollection nestedMappings = new SourceMappingCollection();
                                            // Unlike the ViewParameter-event pass, there is no
                                            // try/catch here, so an exception from FromXml reaches
                                            // the caller.
                                            nestedMappings.FromXml(mapping.SourceValue);
                                            // saveFlag ensures the XML is re-serialized only when
                                            // at least one nested mapping was changed.
                                            Boolean saveFlag = false;
                                            foreach (SourceMapping nestedMapping in nestedMappings) {
                                                if (nestedMapping.SourceType == MappingSourceType.Control) {
                                                    Guid controlId;
                                                    Guid refGuid = nestedMapping.SourceSubFormGuid;
                                                    if (refGuid.Equals(Guid.Empty)) {
                                                        refGuid = nestedMapping.SourceInstanceGuid;
                                                        if (refGuid.Equals(Guid.Empty) && GuidHelper.TryParse(nestedMapping.SourceID, out controlId) && controls[controlId] == null) {
                                                            if (allSubContainers == null) {
                                                                allSubContainers = GetAllSubContainers(stateContainer, default(Guid));
                                                            }

                                                            // The first container found to hold the control
                                                            // wins. Dictionary enumeration order is not defined,
                                                            // so if several containers hold the same control ID,
                                                            // which one is chosen is not fixed.
                                                            foreach (Guid subContainerId in allSubContainers.Keys) {
                                                                Form subContainerForm = allSubContainers[subContainerId] as Form;
                                                                // A Form entry that does not contain the control
                                                                // moves straight to the next key without the View
                                                                // check below.
                                                                if (subContainerForm != null) {
                                                                    if (subContainerForm.Controls[controlId] == null) {
                                                                        continue;
                                                                    }

                                                                    nestedMapping.SourceSubFormGuid = subContainerId;
                                                                    saveFlag = true;
                                                                    break;
                                                                }

                                                                View subContainerView = allSubContainers[subContainerId] as View;
                                                                // The null-conditional covers entries that are
                                                                // neither Form nor View, which are skipped.
                                                                if (subContainerView?.Controls[controlId] != null) {
                                                                    nestedMapping.SourceSubFormGuid = subContainerId;
                                                                    saveFlag = true;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            if (saveFlag) {
                                                mapping.SourceValue = nestedMappings.ToXml();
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
        /// Clears InstanceGuid on non-inherited, non-reference ViewParameter actions when it equals
        /// the action's ControlID property. For example, ControlID X with InstanceGuid X becomes an
        /// empty InstanceGuid, while ControlID X with InstanceGuid Y is left alone. A null
        /// container throws.
        /// </summary>
        private void RemoveSetViewPropertiesInstanceGuid(Authoring.Eventing.IStateContainer container) {
            if (container == null) {
                throw new ArgumentNullException(nameof(container));
            }

            foreach (State state in container.States) {
                foreach (Authoring.Eventing.Event events in state.Events) {
                    foreach (Authoring.Eventing.Handler evnt in events.Handlers) {
                        foreach (Action action in evnt.Actions) {
                            if (!action.IsInherited && !action.IsReference && action.ActionType == ActionType.ViewParameter && action.InstanceGuid != Guid.Empty) {
                                // The pattern only binds the ControlID value to controlId. An
                                // empty ControlID is excluded by the test that follows.
                                if (action.Properties.GetGuid("ControlID", Guid.Empty) is Guid controlId && controlId != Guid.Empty && controlId == action.InstanceGuid) {
                                    action.InstanceGuid = Guid.Empty;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes every FormInit event marked as a reference from each state. Removal is deferred
        /// until after the enumeration, so the event collection is not changed mid-loop.
        /// </summary>
        internal static void RemoveInheritedSystemEvents(Authoring.Eventing.StateCollection states) {
            foreach (State state in states) {
                // Form Init is inherited if its shared
                List<Guid> toRemove = new List<Guid>();
                foreach (Authoring.Eventing.Event e in state.Events) {
                    if (e.EventType == EventType.FormInit && e.IsReference) {
                        toRemove.Add(e.Guid);
                    }
                }

                foreach (var guid in toRemove) {
                    state.Events.Remove(guid);
                }
            }
        }

        /// <summary>
        /// Changes the type of every BarCode control that lacks a DataType property to SFCBarcode.
        /// The type comparison is case-sensitive, and a null collection does nothing.
        /// </summary>
        private void RenameLeakedBarcodeControl(ControlCollection containerControls) {
            if (containerControls == null) {
                return;
            }

            foreach (Control control in containerControls) {
                if (control.Type == "BarCode" && control.Properties != null && !control.Properties.Contains("DataType")) {
                    control.Type = "SFCBarcode";
                }
            }
        }

        /// <summary>
        /// Removes the OriginalProperty property from each control unless the control also has
        /// IsComposite. control.Properties is used without a null check, so every control must
        /// carry a property collection.
        /// </summary>
        private void CleanOriginalProperty(ControlCollection containerControls) {
            if (containerControls != null) {
                foreach (Control control in containerControls) {
                    PropertyCollection properties = control.Properties;
                    Property originalProperty = properties.Get("OriginalProperty");
                    if (originalProperty != null && !properties.Contains("IsComposite")) {
                        properties.Remove(originalProperty);
                    }
                }
            }
        }

        /// <summary>
        /// Fills missing source context into every non-null form-level control expression. A form
        /// without expressions returns early, and a null form throws.
        /// </summary>
        private void AddMissingContextInfoToExpressions(Authoring.Form form) {
            if (form == null) {
                throw new ArgumentNullException(nameof(form));
            }

            ControlExpressionCollection formExpressions = form.Expressions;
            if (formExpressions == null || formExpressions.Count == 0) {
                return;
            }

            // The cache lives only for this call and is shared by all expressions of the form, so
            // each distinct (SourceID, source type) pair is looked up once.
            var objectsSearchCache = new Dictionary<Tuple<string, string>, List<MappingReferenceInfo>>(new TupleEqualityComparer<string, string>());

            foreach (ControlExpression controlExpression in formExpressions) {
                Expression expression = controlExpression.Expression;
                if (expression != null) {
                    AddMissingContextInfoToExpression(expression, form, objectsSearchCache);
                }
            }
        }

        /// <summary>
        /// For every action property named filter (ignoring case) with a value, this deserializes
        /// the Filter, fills missing context into its expression and serializes it back. The value
        /// is rewritten only when the filter has an expression. One cache serves all states of the
        /// form.
        /// </summary>
        private void AddMissingContextInfoToFilters(Authoring.Form form) {
            if (form == null) {
                throw new ArgumentNullException(nameof(form));
            }

            Authoring.Eventing.StateCollection states = form.States;
            if (states == null || states.Count == 0) {
                return;
            }

            var objectsSearchCache = new Dictionary<Tuple<string, string>, List<MappingReferenceInfo>>(new TupleEqualityComparer<string, string>());

            foreach (State state in states) {
                foreach (Authoring.Eventing.Event evnt in state.Events) {
                    foreach (Authoring.Eventing.Handler handler in evnt.Handlers) {
                        foreach (Action action in handler.Actions) {
                            foreach (Property property in action.Properties) {
                                if (String.Equals(property.Name, "filter", StringComparison.OrdinalIgnoreCase) && !String.IsNullOrEmpty(property.Value)) {
                                    // Deserialize
                                    Filter filter = Filter.FromXml(property.Value);
                                    Expression exp = filter.Expression;
                                    if (exp != null) {
                                        AddMissingContextInfoToExpression(exp, form, objectsSearchCache);
                                        property.Value = filter.ToXml();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks an expression tree recursively through operator operands, function parameters and
        /// value items. At the leaves, it resolves Field or Custom property expressions that have a
        /// SourceID but no subform or instance GUID. An empty child collection simply ends that
        /// branch.
        /// </summary>
        private void AddMissingContextInfoToExpression(Expression expression, Authoring.Form form, Dictionary<Tuple<string, string>, List<MappingReferenceInfo>> objectsSearchCache) {
            if (expression == null) {
                throw new ArgumentNullException(nameof(expression));
            }

            if (form == null) {
                throw new ArgumentNullException(nameof(form));
            }

            if (objectsSearchCache == null) {
                throw new ArgumentNullException(nameof(objectsSearchCache));
            }

            if (expression is OperatorExpression opex) {
                ExpressionCollection operands = opex.Operands;
                if (operands == null || operands.Count == 0) {
                    return;
                }

                foreach (Expression operand in operands) {
                    AddMissingContextInfoToExpression(operand, form, objectsSearchCache);
                }
            }
            else if (expression is FunctionExpression fnex) {
                ExpressionCollection parameters = fnex.Parameters;
                if (parameters == null || parameters.Count == 0) {
                    return;
                }

                foreach (Expression parameter in parameters) {
                    AddMissingContextInfoToExpression(parameter, form, objectsSearchCache);
                }
            }
            else if (expression is ValueExpression vlex) {
                ExpressionCollection items = vlex.Items;
                if (items == null || items.Count == 0) {
                    return;
                }

                foreach (Expression item in items) {
                    AddMissingContextInfoToExpression(item, form, objectsSearchCache);
                }
            }
            else if (expression is PropertyExpression prex && (prex.SourceType == PropertyExpressionSourceType.Field || prex.SourceType == PropertyExpressionSourceType.Custom) &&
                     prex.SourceInstanceGuid == Guid.Empty && prex.SourceSubFormGuid == Guid.Empty && !String.IsNullOrEmpty(prex.SourceID)) {
                // The enum name becomes both part of the cache key and the Type that the search
                // matches on.
                string sourceType = prex.SourceType.ToString();
                // The key holds only ID and type, so two expressions that differ only in name or
                // display name share one cached result.
                var objectRefKey = new Tuple<string, string>(prex.SourceID, sourceType);
                if (!objectsSearchCache.TryGetValue(objectRefKey, out List<MappingReferenceInfo> results)) {
                    var originalObjRef = new MappingReferenceInfo {
                        SubFormID = prex.SourceSubFormGuid,
                        InstanceID = prex.SourceInstanceGuid,
                        ID = prex.SourceID,
                        Name = prex.SourceName,
                        DisplayName = prex.SourceDisplayName,
                        Type = sourceType
                    };

                    // The result must be a list, possibly empty, because results.Count is read
                    // unguarded. Empty lists are cached too, so an object that cannot be found is
                    // searched for only once per cache.
                    results = FindObjectOnAllRelevantContainers(form, originalObjRef);

                    objectsSearchCache.Add(objectRefKey, results);
                }

                // With one match, both GUIDs are filled. With several matches, the GUIDs stay
                // empty because the match is ambiguous, yet a missing name and display name are
                // still taken from the first result. For example, two results leave both GUIDs
                // empty but set SourceName to results[0].Name when the expression has no name.
                if (results.Count > 0) {
                    if (results.Count == 1) {
                        // Only replace in unique match scenario
                        if (prex.SourceSubFormGuid == Guid.Empty) {
                            prex.SourceSubFormGuid = results[0].SubFormID;
                        }

                        if (prex.SourceInstanceGuid == Guid.Empty) {
                            prex.SourceInstanceGuid = results[0].InstanceID;
                        }
                    }

                    if (String.IsNullOrEmpty(prex.SourceName)) {
                        // If name is missing from expression, grab the name as well.
                        prex.SourceName = results[0].Name;
                    }

                    if (String.IsNullOrEmpty(prex.SourceDisplayName)) {
                        prex.SourceDisplayName = results[0].DisplayName;
                    }
                }
            }
        }

        /// <summary>
        /// Goes through each state's events in reverse so that RemoveAt is safe. For every event
        /// that is not a link rule, the handlers are cleared. If such an event also has no link
        /// actions, it is removed entirely. A link rule is left untouched, and a non-link event
        /// with link actions survives with an empty handler list.
        /// </summary>
        private void RemoveGlobalRules(Authoring.Eventing.IStateContainer container) {
            foreach (State state in container.States) {
                for (int i = state.Events.Count - 1; i >= 0; i--) {
                    Authoring.Eventing.Event evnt = state.Events[i];
                    // Both flags are read before Clear, so hasLinkActions describes the handlers
                    // as they were. The method's return value is not used.
                    Helper.IsDeployable(evnt, out bool hasLinkActions, out bool isLinkRule);
                    // Purge Global rules
                    if (!isLinkRule) {
                        evnt.Handlers.Clear();
                    }

                    // Keep rule if it still has link'd actions or is a link rule, otherwise remove completely
                    if (!hasLinkActions && !isLinkRule) {
                        state.Events.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Hands every handler of every event to the recursive iterator below, which does the
        /// actual rewriting.
        /// </summary>
        private void ReformatSetControlPropertiesThatTargetExpressions(Authoring.Eventing.IStateContainer stateContainer) {
            foreach (State state in stateContainer.States) {
                foreach (Authoring.Eventing.Event events in state.Events) {
                    foreach (Authoring.Eventing.Handler evnt in events.Handlers) {
                        ReformatSetControlPropertiesThatTargetExpressionsHandlerIterator(evnt);
                    }
                }
            }
        }

        /// <summary>
        /// Recurses into the nested handlers of Condition actions, so mappings inside conditions at
        /// any depth are reached. SetControlProperties actions get their ControlExpression
        /// parameters converted from Property mappings that hold a GUID into Expression mappings.
        /// The Parameters collection is iterated without a null check.
        /// </summary>
        private void ReformatSetControlPropertiesThatTargetExpressionsHandlerIterator(Authoring.Eventing.Handler handler) {
            foreach (Action action in handler.Actions) {
                if (action.ActionType == ActionType.Condition) {
                    foreach (Authoring.Eventing.Handler conditionHandler in action.Handlers) {
                        ReformatSetControlPropertiesThatTargetExpressionsHandlerIterator(conditionHandler);
                    }
                }
                else if (action.ActionType == ActionType.ViewParameter && action.Properties["DesignTemplate"] == "SetControlProperties") {
                    foreach (Mapping parameter in action.Parameters) {
                        // if targeting ControlExpression and value is just a GUID, change mapping type to expression
                        if (parameter.TargetID == "ControlExpression" && parameter.SourceType == MappingSourceType.Property && GuidHelper.IsGuid(parameter.SourceValue)) {
                            // The assignments run in this order so that the GUID is copied into
                            // SourceID before SourceValue is emptied. For example, SourceValue
                            // holding a GUID ends up with SourceID holding that GUID and
                            // SourceValue empty, while the source instance and subform come from
                            // the target's.
                            parameter.SourceType = MappingSourceType.Expression;
                            parameter.SourceID = parameter.SourceValue;
                            parameter.SourceValue = string.Empty;
                            parameter.SourceInstanceGuid = parameter.TargetInstanceGuid;
                            parameter.SourceSubFormGuid = parameter.TargetSubFormGuid;
                        }
                    }
                }
            }
        }

        #endregion // Upgrade Methods

        #region Helper Methods

        /// <summary>
        /// Looks up a view field or a control on the given view by the ID in originalObjectInfo. On
        /// a match it returns a new reference that keeps the original ID and Type, takes Name and
        /// DisplayName from the match, and takes its subform and instance IDs from the container
        /// arguments, which default to empty GUIDs. It returns null when Type is empty,
        /// unrecognized or unmatched, and throws on null arguments.
        /// </summary>
        private MappingReferenceInfo FindObjectOnView(View viewToSearch, MappingReferenceInfo originalObjectInfo, Guid containerSubFormId = default, Guid containerInstanceId = default) {
            if (viewToSearch == null) {
                throw new ArgumentNullException(nameof(viewToSearch));
            }

            if (originalObjectInfo == null) {
                throw new ArgumentNullException(nameof(originalObjectInfo));
            }

            if (String.IsNullOrEmpty(originalObjectInfo.Type)) {
                return null;
            }

            string lookingForType = originalObjectInfo.Type.ToUpperInvariant();
            // Upper-casing makes the type match case-insensitive, so viewfield and ViewField both
            // select the field search.
            switch (lookingForType) {
                case "VIEWFIELD":
                    if (viewToSearch.Sources == null) {
                        return null;
                    }

                    foreach (Source source in viewToSearch.Sources) {
                        // Only PrimaryKeyProfile sources are searched, and fields of any other
                        // source context are ignored.
                        if (source.ContextType == ViewSourceContextType.PrimaryKeyProfile && source.Fields != null) {
                            foreach (Field field in source.Fields) {
                                if (field.Guid != Guid.Empty) {
                                    Guid fieldId = field.Guid;
                                    // The comparison is against Guid.ToString(), which is the
                                    // hyphenated form without braces. An ID stored with braces or
                                    // without hyphens will not match, even though the letters'
                                    // case is ignored.
                                    if (String.Equals(fieldId.ToString(), originalObjectInfo.ID, StringComparison.OrdinalIgnoreCase)) {
                                        return new MappingReferenceInfo {
                                            SubFormID = containerSubFormId,
                                            InstanceID = containerInstanceId,
                                            ID = originalObjectInfo.ID,
                                            Name = field.Name,
                                            DisplayName = field.FieldDisplayName,
                                            Type = originalObjectInfo.Type
                                        };
                                    }
                                }
                            }
                        }
                    }

                    // Falling out of the switch without a match reaches the final return null.
                    break;
                case "CONTROL":
                    if (viewToSearch.Controls == null) {
                        return null;
                    }

                    foreach (Control control in viewToSearch.Controls) {
                        if (control.Guid != Guid.Empty) {
                            Guid controlId = control.Guid;
                            // Matching works the same as for fields: a case-insensitive comparison
                            // with the control GUID in hyphenated form, skipping controls whose
                            // GUID is empty.
                            if (String.Equals(controlId.ToString(), originalObjectInfo.ID, StringComparison.OrdinalIgnoreCase)) {
                                return new MappingReferenceInfo {
                                    SubFormID = containerSubFormId,
                                    InstanceID = containerInstanceId,
                                    ID = originalObjectInfo.ID,
                                    Name = control.Name,
                                    DisplayName = control.DisplayName,
                                    Type = originalObjectInfo.Type
                                };
                            }
                        }
                    }

                    break;
            }

            return null;
        }
        #endregion
    }
}
