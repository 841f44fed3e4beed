/*
 * Upgrade steps that rewrite form and view definitions in place. Most steps walk the rule tree
 * (states, then events, then handlers, then actions) and patch mappings, filter XML, expressions
 * or controls as they go. The Find methods form one search chain.
 * FindObjectOnAllRelevantContainers looks in the main container, in the view instances placed on a
 * form's panels, and in every subcontainer from GetAllSubContainers, and it returns every match.
 * AddMissingContextInfoToExpression uses that chain to fill in empty subform GUIDs, instance GUIDs
 * and names on property expressions. Its results are kept in a cache dictionary that each
 * top-level caller creates and passes down the recursion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Design.Upgrading.Extensions;
using SourceCode.HostClientAPI;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.Forms.Design.Upgrading
{
    /// <summary>
    /// An internal helper class that is used for upgrading logic
    /// </summary>
    internal partial class UpgradeUtility : IDisposable
    {
        /// <summary>
        /// Looks only at Template actions in Initialize events. In those, it handles parameter
        /// mappings whose SourceID is "Sources" and whose ParameterValue holds a serialized
        /// SourceMappingCollection. A ControlProperty source with neither a subform GUID nor an
        /// instance GUID, whose SourceID parses as a GUID that the given controls collection does
        /// not contain, is treated as belonging to a subcontainer. It receives the key of the first
        /// subform or view whose controls contain that ID.
        /// </summary>
        private void AddMissingSubFormIDToControlActionMappingsSourceValues(IStateContainer stateContainer, ControlCollection controls)
        {
            // Built lazily on first need and then reused for every state, event and action. If no
            // source needs a lookup it stays null, and GetAllSubContainers is never called.
            Dictionary<Guid, IBaseNamedObject> subContainers = null;
            foreach (State state in stateContainer.States)
            {
                foreach (SourceCode.Forms.Authoring.Eventing.Event e in state.Events)
                {
                    if (e.EventType != EventType.Initialize) continue;
                    foreach (Handler h in e.Handlers)
                    {
                        foreach (Action a in h.Actions)
                        {
                            if (a.ActionType != ActionType.Template || a.Parameters == null) continue;
                            foreach (Mapping m in a.Parameters) // loop over Action's source & target mappings, search for specific source mapping(s)
                            {
                                if (m.SourceID != "Sources" || m.SourceType != MappingSourceType.ParameterValue ||
                                    string.IsNullOrEmpty(m.SourceValue)) continue;

                                SourceMappingCollection sources = new SourceMappingCollection();
                                // The XML is parsed into a new collection. Edits made here reach
                                // the mapping only through the re-serialization at the end, which
                                // runs only when something changed.
                                sources.FromXml(m.SourceValue);
                                bool sourceChanged = false;
                                foreach (SourceMapping source in sources)
                                {
                                    if (source.SourceType != MappingSourceType.ControlProperty) continue;
                                    Guid controlID;
                                    Guid subFormID = source.SourceSubFormGuid;
                                    // Sources that already carry subform or instance context are
                                    // left alone. A control found in the container's own controls
                                    // is local, so its empty subform GUID is correct and it is
                                    // also skipped.
                                    if (subFormID.Equals(Guid.Empty))
                                    {
                                        Guid instanceID = source.SourceInstanceGuid;
                                        if (instanceID.Equals(Guid.Empty) &&
                                            GuidHelper.TryParse(source.SourceID, out controlID) &&
                                            controls[controlID] == null)
                                        {
                                            if (subContainers == null)
                                            {
                                                subContainers = GetAllSubContainers(stateContainer);
                                            }
                                            // Takes the first match in the dictionary's
                                            // enumeration order and then breaks. If the same
                                            // control ID exists in several subcontainers, only one
                                            // key is assigned.
                                            foreach (Guid key in subContainers.Keys)
                                            {
                                                Form f = subContainers[key] as Form;
                                                if (f == null)
                                                {
                                                    // A subcontainer that is neither a Form nor a View
                                                    // yields null here and is skipped.
                                                    View view = subContainers[key] as View;
                                                    if (view == null || view.Controls[controlID] == null) continue;
                                                    source.SourceSubFormGuid = key;
                                                    sourceChanged = true;
                                                    break;
                                                }
                                                if (f.Controls[controlID] == null) continue;
                                                source.SourceSubFormGuid = key;
                                                sourceChanged = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (sourceChanged)
                                {
                                    m.SourceValue = sources.ToXml();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears an action's InstanceGuid when it equals the action's own ControlID property. For
        /// example, InstanceGuid G with ControlID G becomes Empty. When ControlID is absent,
        /// GetGuid returns Guid.Empty and the action is skipped. Only own Template actions are
        /// changed, not inherited or reference ones. Only the direct actions of each handler are
        /// visited.
        /// </summary>
        private void RemoveSetViewPropertiesInstanceGuid(IStateContainer container)
        {
            if (container == null) throw new ArgumentNullException("container");
            // loop over each state on the given container
            foreach (State state in container.States)
            {
                // loop over each event on the given state
                foreach (SourceCode.Forms.Authoring.Eventing.Event evnt in state.Events)
                {
                    // loop over each handler on the event
                    foreach (Handler handler in evnt.Handlers)
                    {
                        // loop over each action on the given handler
                        foreach (Action action in handler.Actions)
                        {
                            // Inherited and reference actions are excluded, so only actions
                            // defined on this container are modified.
                            if (action.IsInherited || action.IsReference || action.ActionType != ActionType.Template)
                                continue;
                            if (action.InstanceGuid == Guid.Empty) continue;
                            Guid controlID = action.Properties.GetGuid("ControlID", Guid.Empty);
                            if (controlID == Guid.Empty || controlID != action.InstanceGuid) continue;
                            action.InstanceGuid = Guid.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes every System event that is a reference, state by state.
        /// </summary>
        internal static void RemoveInheritedSystemEvents(StateCollection states)
        {
            foreach (State state in states)
            {
                // The GUIDs are gathered first and removed in a second pass, so that state.Events
                // is not modified while it is being enumerated.
                List<Guid> guids = new List<Guid>();
                foreach (SourceCode.Forms.Authoring.Eventing.Event evnt in state.Events)
                {
                    if (evnt.EventType == EventType.System && evnt.IsReference)
                    {
                        guids.Add(evnt.Guid);
                    }
                }

                foreach (Guid guid in guids)
                {
                    state.Events.Remove(guid);
                }
            }
        }

        /// <summary>
        /// Renames a leaked barcode control from "BarCode" to "SFCBarcode"
        /// </summary>
        /// <param name="containerControls">The control collection of the container that we need to perform the fix for.</param>
        private void RenameLeakedBarcodeControl(ControlCollection containerControls)
        {
            // A null collection is a no-op here rather than an ArgumentNullException, unlike the
            // context-info methods below.
            if (containerControls == null) return;

            foreach (Control control in containerControls)
            {
                // A "BarCode" control that has a properties collection containing "DataType" keeps
                // its type. So does one with a null properties collection.
                if (control.Type != "BarCode" || control.Properties == null || control.Properties.Contains("DataType")) continue;

                control.Type = "SFCBarcode";
            }
        }


        /// <summary>
        /// Deletes the original property if it is no longer applicable
        /// </summary>
        /// <param name="containerControls">The control collection of the container that we need to perform the fix for.</param>
        private void CleanOriginalProperty(ControlCollection containerControls)
        {
            if (containerControls == null) return;

            foreach (Control control in containerControls)
            {
                PropertyCollection controlProperties = control.Properties;
                Property prop = controlProperties.Get("OriginalProperty");
                // OriginalProperty is kept only on controls that also have an IsComposite
                // property. On every other control it is removed.
                if (prop != null && !controlProperties.Contains("IsComposite"))
                {
                    controlProperties.Remove(prop);
                }
            }
        }

        /// <summary>
        /// Adds missing context info to Expression property expressions when missing
        /// </summary>
        /// <param name="form">A form containing Expression.</param>
        private void AddMissingContextInfoToExpressions(Form form)
        {
            if (form == null) throw new ArgumentNullException("form");

            // A form with no expressions returns early without allocating the search cache.
            ControlExpressionCollection expressions = form.Expressions;
            if (expressions == null || expressions.Count == 0) return;

            // One cache serves all expressions of the form, keyed by source ID plus source type
            // text. Repeated references to the same control or view field trigger only one
            // container search.
            Dictionary<Tuple<string, string>, List<MappingReferenceInfo>> objectsSearchCache = new Dictionary<Tuple<string, string>, List<MappingReferenceInfo>>(new TupleEqualityComparer<string, string>());
            foreach (ControlExpression controlExpression in expressions)
            {
                Expression expression = controlExpression.Expression;
                if (expression != null)
                {
                    this.AddMissingContextInfoToExpression(expression, form, objectsSearchCache);
                }
            }
        }

        /// <summary>
        /// Adds missing context info to Filters (conditions) when missing
        /// </summary>
        /// <param name="form">A form containing Events.</param>
        private void AddMissingContextInfoToFilters(Form form)
        {
            // Only the Filter properties of the direct actions of each handler are processed. Each
            // one is parsed from XML, has its expression tree patched, and is written back.
            if (form == null) throw new ArgumentNullException("form");

            StateCollection states = form.States;
            if (states == null || states.Count == 0) return;

            // This cache is separate from the one used for form expressions, because each
            // top-level method builds its own. Searches are shared only among the filters of this
            // call.
            Dictionary<Tuple<string, string>, List<MappingReferenceInfo>> objectsSearchCache = new Dictionary<Tuple<string, string>, List<MappingReferenceInfo>>(new TupleEqualityComparer<string, string>());
            foreach (State state in states)
            {
                foreach (SourceCode.Forms.Authoring.Eventing.Event e in state.Events)
                {
                    foreach (Handler h in e.Handlers)
                    {
                        foreach (Action a in h.Actions)
                        {
                            foreach (Property p in a.Properties)
                            {
                                // The property name is matched case-insensitively, so "Filter" and
                                // "filter" are both handled.
                                if (!string.Equals(p.Name, "filter", StringComparison.OrdinalIgnoreCase)) continue;
                                if(string.IsNullOrEmpty(p.Value)) continue;

                                SourceCode.Forms.Authoring.Filters.Filter filter = SourceCode.Forms.Authoring.Filters.Filter.FromXml(p.Value);
                                SourceCode.Forms.Authoring.Filters.Expression expression = filter.Expression;
                                if (expression == null) continue;

                                this.AddMissingContextInfoToExpression(expression, form, objectsSearchCache);

                                // The filter is re-serialized whenever it has an expression, even
                                // if no context was added.
                                p.Value = filter.ToXml();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds missing context info to events (conditions)/Expression property expressions when missing
        /// </summary>
        private void AddMissingContextInfoToExpression(Expression expression, Form form, Dictionary<Tuple<string, string>, List<MappingReferenceInfo>> objectsSearchCache)
        {
            // Recurses through operator operands, function parameters and value items until it
            // reaches PropertyExpression leaves. Expression types other than these four are
            // ignored. A leaf is repaired only when its source is a ViewField or Control with a
            // non-empty ID and with both subform and instance GUIDs empty.
            if (expression == null) throw new ArgumentNullException("expression");
            if (form == null) throw new ArgumentNullException("form");
            if (objectsSearchCache == null) throw new ArgumentNullException("objectsSearchCache");

            OperatorExpression operatorExpression = expression as OperatorExpression;
            if (operatorExpression != null)
            {
                ExpressionCollection operands = operatorExpression.Operands;
                if (operands == null || operands.Count == 0) return;

                foreach (Expression operand in operands)
                {
                    this.AddMissingContextInfoToExpression(operand, form, objectsSearchCache);
                }
            }
            else
            {
                FunctionExpression functionExpression = expression as FunctionExpression;
                if (functionExpression != null)
                {
                    ExpressionCollection parameters = functionExpression.Parameters;
                    if (parameters == null || parameters.Count == 0) return;

                    foreach (Expression parameter in parameters)
                    {
                        this.AddMissingContextInfoToExpression(parameter, form, objectsSearchCache);
                    }
                }
                else
                {
                    ValueExpression valueExpression = expression as ValueExpression;
                    if (valueExpression != null)
                    {
                        ExpressionCollection items = valueExpression.Items;
                        if (items == null || items.Count == 0) return;

                        foreach (Expression item in items)
                        {
                            this.AddMissingContextInfoToExpression(item, form, objectsSearchCache);
                        }
                    }
                    else
                    {
                        PropertyExpression propertyExpression = expression as PropertyExpression;
                        if (propertyExpression == null) return;
                        // Any expression that already has subform or instance context, or has no
                        // source ID, is returned unchanged.
                        if ((propertyExpression.SourceType != PropertyExpressionSourceType.ViewField && propertyExpression.SourceType != PropertyExpressionSourceType.Control) ||
                            propertyExpression.SourceInstanceGuid != Guid.Empty || propertyExpression.SourceSubFormGuid != Guid.Empty || string.IsNullOrEmpty(propertyExpression.SourceID)) return;

                        string sourceTypeValue = propertyExpression.SourceType.ToString();
                        Tuple<string, string> originalSourceIDTypeCombinationKey = new Tuple<string, string>(propertyExpression.SourceID, sourceTypeValue);
                        List<MappingReferenceInfo> foundObjectsInformation;
                        // On a cache miss, the search info carries empty subform and instance
                        // GUIDs, because the guard above ensured both are empty.
                        // FindObjectOnAllRelevantContainers therefore searches the main form, its
                        // view instances and every subcontainer.
                        if (!objectsSearchCache.TryGetValue(originalSourceIDTypeCombinationKey, out foundObjectsInformation))
                        {
                            MappingReferenceInfo mainSearchInfo = new MappingReferenceInfo
                            {
                                SubFormID = propertyExpression.SourceSubFormGuid,
                                InstanceID = propertyExpression.SourceInstanceGuid,
                                ID = propertyExpression.SourceID,
                                Name = propertyExpression.SourceName,
                                DisplayName = propertyExpression.SourceDisplayName,
                                Type = sourceTypeValue
                            };

                            foundObjectsInformation = this.FindObjectOnAllRelevantContainers(form, mainSearchInfo);
                            objectsSearchCache.Add(originalSourceIDTypeCombinationKey, foundObjectsInformation);
                        }

                        // No match anywhere leaves the expression untouched. An empty result is
                        // still cached, so later identical references skip the search.
                        if (foundObjectsInformation.Count <= 0) return;

                        // GUIDs are set only when exactly one object matched. For example, if the
                        // same view is placed twice on a form, the two matches carry different
                        // InstanceIDs. The GUIDs then stay empty, while the name and display name
                        // below are still copied from the first match.
                        if (foundObjectsInformation.Count == 1)
                        {
                            if (propertyExpression.SourceSubFormGuid == Guid.Empty)
                                propertyExpression.SourceSubFormGuid = foundObjectsInformation[0].SubFormID;

                            if (propertyExpression.SourceInstanceGuid == Guid.Empty)
                                propertyExpression.SourceInstanceGuid = foundObjectsInformation[0].InstanceID;
                        }

                        // Only empty names are filled, so existing names are preserved. With two
                        // or more matches, the first match supplies the value.
                        if (String.IsNullOrEmpty(propertyExpression.SourceName))
                            propertyExpression.SourceName = foundObjectsInformation[0].Name;

                        if (String.IsNullOrEmpty(propertyExpression.SourceDisplayName))
                            propertyExpression.SourceDisplayName = foundObjectsInformation[0].DisplayName;
                    }
                }
            }
        }

        /// <summary>
        /// Removes all deployable global rules since they're no longer applicable
        /// </summary>
        /// <param name="container">Container with states</param>
        private void RemoveGlobalRules(IStateContainer container)
        {
            // For each event, Helper.IsDeployable reports two flags. Handlers are cleared from
            // every event that is not a global deployable rule. The event itself is removed only
            // when neither flag is set, so an inherited rule that is not deployable stays with no
            // handlers.
            foreach (SourceCode.Forms.Authoring.Eventing.State state in container.States)
            {
                // Iterates backwards so that RemoveAt(i) only shifts events that have already been
                // visited.
                for (int i = state.Events.Count - 1; i >= 0; i--)
                {
                    SourceCode.Forms.Authoring.Eventing.Event evnt = state.Events[i];
                    bool isGlobalInheritedRule, isGlobalDeployableRule;
                    Helper.IsDeployable(evnt, out isGlobalInheritedRule, out isGlobalDeployableRule);
                    if (!isGlobalDeployableRule)
                    {
                        evnt.Handlers.Clear();
                    }
                    if (!isGlobalInheritedRule && !isGlobalDeployableRule)
                    {
                        state.Events.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the handler rewrite to every handler of every event in every state. Nested
        /// handlers are reached through the recursion in the iterator.
        /// </summary>
        private void ReformatSetControlPropertiesThatTargetExpressions(IStateContainer stateContainer)
        {
            foreach (State state in stateContainer.States)
            {
                foreach (SourceCode.Forms.Authoring.Eventing.Event evnt in state.Events)
                {
                    foreach (Handler handler in evnt.Handlers)
                    {
                        ReformatSetControlPropertiesThatTargetExpressionsHandlerIterator(handler);
                    }
                }
            }
        }

        /// <summary>
        /// Recurses into the child handlers of conditional branches, so SetControlProperties
        /// actions at any depth are rewritten. Other actions are only inspected when they are
        /// Template actions whose DesignTemplate property is "SetControlProperties".
        /// </summary>
        private void ReformatSetControlPropertiesThatTargetExpressionsHandlerIterator(Handler handler)
        {
            foreach (Action action in handler.Actions)
            {
                if (action.ActionType == ActionType.ConditionalBranch)
                {
                    // check any child actions recrusivly
                    foreach (Handler iHandler in action.Handlers)
                    {
                        ReformatSetControlPropertiesThatTargetExpressionsHandlerIterator(iHandler);
                    }
                }
                else if (action.ActionType == ActionType.Template && action.Properties["DesignTemplate"] == "SetControlProperties")
                {
                    // Matches mappings that target "ControlExpression" and hold a GUID as a plain
                    // parameter value. Each one becomes a ControlExpression source that references
                    // that GUID.
                    foreach (Mapping mapping in action.Parameters)
                    {
                        // a mapping that tells us the action list is concearned with the control expressions.
                        if (mapping.TargetID == "ControlExpression"
                            && mapping.SourceType == MappingSourceType.ParameterValue
                            && GuidHelper.IsGuid(mapping.SourceValue)) // and its mis-mapped.
                        {
                            // reformat the mapping to one that is in the correct format :)
                            mapping.SourceType = MappingSourceType.ControlExpression;
                            // SourceID must be taken from SourceValue before SourceValue is
                            // cleared on the next line, or the expression GUID would be lost.
                            mapping.SourceID = mapping.SourceValue;
                            mapping.SourceValue = string.Empty;
                            // The source context is copied from the target, so the expression is
                            // resolved in the same subform and instance as the control it sets.
                            mapping.SourceInstanceGuid = mapping.TargetInstanceGuid;
                            mapping.SourceSubFormGuid = mapping.TargetSubFormGuid;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first field or control whose GUID matches the ID, stamped with the caller's
        /// subform and instance GUIDs. It returns null for an empty or unknown type, or when
        /// nothing matches. The type is matched case-insensitively through ToUpperInvariant.
        /// </summary>
        private MappingReferenceInfo FindObjectOnView(View viewToSearch, MappingReferenceInfo originalObjectInfo, Guid containerSubFormId = default(Guid), Guid containerInstanceId = default(Guid))
        {
            if (viewToSearch == null) throw new ArgumentNullException("viewToSearch");
            if (originalObjectInfo == null) throw new ArgumentNullException("originalObjectInfo");

            //Sanity check: do not attempt false searches
            if (string.IsNullOrEmpty(originalObjectInfo.Type)) return null;

            switch (originalObjectInfo.Type.ToUpperInvariant())
            {
                case "VIEWFIELD":
                    // Only fields of sources whose context type is ViewSource are searched. Fields
                    // of other source kinds never match.
                    if (viewToSearch.Sources == null) return null;
                    foreach (Source source in viewToSearch.Sources)
                    {
                        if (source.ContextType != ViewSourceContextType.ViewSource) continue;
                        if (source.Fields == null) continue;
                        foreach (Field field in source.Fields)
                        {
                            if (field.Guid == Guid.Empty) continue;
                            // Guid.ToString gives the hyphenated lowercase form. The comparison
                            // ignores case, so an uppercase ID matches, but an ID written with
                            // braces or without hyphens does not.
                            string guidCheck = field.Guid.ToString();
                            if (!string.Equals(guidCheck, originalObjectInfo.ID, StringComparison.OrdinalIgnoreCase)) continue;

                            return new MappingReferenceInfo
                            {
                                SubFormID = containerSubFormId,
                                InstanceID = containerInstanceId,
                                ID = originalObjectInfo.ID,
                                Name = field.Name,
                                DisplayName = field.FieldDisplayName,
                                Type = originalObjectInfo.Type
                            };
                        }
                    }
                    break;
                case "CONTROL":
                    if (viewToSearch.Controls == null) return null;
                    foreach (Control control in viewToSearch.Controls)
                    {
                        if (control.Guid == Guid.Empty) continue;
                        string guidCheck = control.Guid.ToString();
                        if (!string.Equals(guidCheck, originalObjectInfo.ID, StringComparison.OrdinalIgnoreCase)) continue;

                        return new MappingReferenceInfo
                        {
                            SubFormID = containerSubFormId,
                            InstanceID = containerInstanceId,
                            ID = originalObjectInfo.ID,
                            Name = control.Name,
                            DisplayName = control.DisplayName,
                            Type = originalObjectInfo.Type
                        };
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Only Control lookups are supported on a form. A ViewField type falls through to null,
        /// because view fields are reached through the view instances on the form.
        /// </summary>
        private MappingReferenceInfo FindObjectOnForm(Form formToSearch, MappingReferenceInfo originalObjectInfo, Guid containerSubFormId = default(Guid))
        {
            if (formToSearch == null) throw new ArgumentNullException("formToSearch");
            if (originalObjectInfo == null) throw new ArgumentNullException("originalObjectInfo");

            //Sanity check: do not attempt false searches
            if (string.IsNullOrEmpty(originalObjectInfo.Type)) return null;

            switch (originalObjectInfo.Type.ToUpperInvariant())
            {
                case "CONTROL":
                    if (formToSearch.Controls == null) return null;
                    foreach (Control control in formToSearch.Controls)
                    {
                        if (control.Guid == Guid.Empty) continue;
                        string guidCheck = control.Guid.ToString();
                        if (!string.Equals(guidCheck, originalObjectInfo.ID, StringComparison.OrdinalIgnoreCase)) continue;

                        // The InstanceID is left empty, since this control belongs to the form
                        // itself rather than to a placed view.
                        return new MappingReferenceInfo
                        {
                            SubFormID = containerSubFormId,
                            InstanceID = default(Guid),
                            ID = originalObjectInfo.ID,
                            Name = control.Name,
                            DisplayName = control.DisplayName,
                            Type = originalObjectInfo.Type
                        };
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Dispatches on the runtime type, checking View before Form. A container that is neither
        /// returns null.
        /// </summary>
        private MappingReferenceInfo FindObjectOnContainer(IBaseNamedObject containerToSearch, MappingReferenceInfo originalObjectInfo, Guid containerSubFormId = default(Guid), Guid containerInstanceId = default(Guid))
        {
            if (containerToSearch == null) throw new ArgumentNullException("containerToSearch");
            if (originalObjectInfo == null) throw new ArgumentNullException("originalObjectInfo");

            View modernView = containerToSearch as View;
            if (modernView != null)
            {
                return this.FindObjectOnView(modernView, originalObjectInfo, containerSubFormId, containerInstanceId);
            }

            Form form = containerToSearch as Form;
            return form != null ? this.FindObjectOnForm(form, originalObjectInfo, containerSubFormId) : null;
        }

        /// <summary>
        /// Each area item with a ViewGuid is one view instance on the form. A match records that
        /// item's Guid as the InstanceID and the caller's subform GUID as the SubFormID.
        /// </summary>
        private List<MappingReferenceInfo> FindObjectOnFormViewInstances(Form mainForm, MappingReferenceInfo originalObjectInfo, Guid containerSubFormId = default(Guid))
        {
            if (mainForm == null) throw new ArgumentNullException("mainForm");
            if (originalObjectInfo == null) throw new ArgumentNullException("originalObjectInfo");

            List<MappingReferenceInfo> foundReferences = new List<MappingReferenceInfo>();
            if (mainForm.Panels != null)
            {
                foreach (Panel panel in mainForm.Panels)
                {
                    if (panel.Areas == null) continue;
                    foreach (Area area in panel.Areas)
                    {
                        if (area.Items == null) continue;
                        foreach (AreaItem areaItem in area.Items)
                        {
                            Guid viewId = areaItem.ViewGuid;
                            if (viewId == Guid.Empty) continue;

                            //Skip view instances other than the one the Expression relates to
                            if (originalObjectInfo.InstanceID != Guid.Empty && originalObjectInfo.InstanceID != areaItem.Guid) continue;

                            // Views that GetView cannot resolve are skipped rather than failing
                            // the search.
                            View view = this.GetView(viewId);
                            if (view == null) continue;

                            MappingReferenceInfo foundObject = this.FindObjectOnView(view, originalObjectInfo,
                                containerSubFormId, areaItem.Guid);
                            if (foundObject != null)
                            {
                                foundReferences.Add(foundObject);
                            }
                        }
                    }
                }
            }

            return foundReferences;
        }
        
        /// <summary>
        /// Searches in three phases and concatenates all matches. Phase one searches the main
        /// container's own objects, only when the info has no subform and no instance. Phase two
        /// searches the view instances of the main form, only when there is no subform. Phase three
        /// searches every subcontainer returned for the info's SubFormID, both directly and, for
        /// forms, through their view instances. For example, form F hosts view V in area item A,
        /// and V contains control C. An unqualified reference to C finds nothing on F itself, then
        /// one match in phase two with InstanceID A.
        /// </summary>
        private List<MappingReferenceInfo> FindObjectOnAllRelevantContainers(IBaseNamedObject mainContainer, MappingReferenceInfo originalObjectInfo)
        {
            if (mainContainer == null) throw new ArgumentNullException("mainContainer");
            if (originalObjectInfo == null) throw new ArgumentNullException("originalObjectInfo");

            List<MappingReferenceInfo> foundReferences = new List<MappingReferenceInfo>();

            //Only search where needed
            if (originalObjectInfo.SubFormID == Guid.Empty && originalObjectInfo.InstanceID == Guid.Empty)
            {
                MappingReferenceInfo foundObject = this.FindObjectOnContainer(mainContainer, originalObjectInfo);
                if (foundObject != null)
                {
                    foundReferences.Add(foundObject);
                }
            }

            Form form;
            if (originalObjectInfo.SubFormID == Guid.Empty)
            {
                form = mainContainer as Form;
                if (form != null)
                {
                    List<MappingReferenceInfo> foundObjects = this.FindObjectOnFormViewInstances(form,
                        originalObjectInfo);
                    if (foundObjects.Count > 0)
                    {
                        foundReferences.AddRange(foundObjects);
                    }
                }
            }

             var stateContainer = mainContainer as IStateContainer;
             if (stateContainer != null)
             {
                 // Each subcontainer's dictionary key is passed on as the SubFormID of any match
                 // found inside it.
                 var subContainers = GetAllSubContainers(stateContainer, originalObjectInfo.SubFormID);
                 if (subContainers.Count > 0)
                 {
                     foreach (KeyValuePair<Guid, IBaseNamedObject> subContainer in subContainers)
                     {
                         if (subContainer.Value == null) continue;

                         // A direct search of the subcontainer is skipped when an instance is
                         // named, because instances are only found through view placements on
                         // forms.
                         if (originalObjectInfo.InstanceID == Guid.Empty)
                         {
                             MappingReferenceInfo foundObject = this.FindObjectOnContainer(subContainer.Value,
                                 originalObjectInfo, subContainer.Key);
                             if (foundObject != null)
                             {
                                 foundReferences.Add(foundObject);
                             }
                         }

                         form = subContainer.Value as Form;
                         if (form != null)
                         {
                             var foundObjects = this.FindObjectOnFormViewInstances(form, originalObjectInfo, subContainer.Key);
                             if (foundObjects.Count > 0)
                             {
                                 foundReferences.AddRange(foundObjects);
                             }
                         }
                     }
                 }
             }

            return foundReferences;
        }
    }
}
