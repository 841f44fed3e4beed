/*
 * Upgrade passes that rewrite loaded form and view definitions in place. The static passes walk
 * states, then events, then handlers, then actions or conditions, and rewrite filter XML,
 * handler-function parameters, condition expressions, event names and control properties. The
 * instance passes look up referenced forms, views and subforms by guid, so that missing event
 * instance guids and control-property target types can be filled in. A lookup checks Upgraded
 * first, then loads the definition through _infoProvider and adds the loaded object to _toDispose.
 * Subform and subview results are cached in _subForms and _subViews, keyed by subform guid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.ComponentModel;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Management;
using System.Xml.Linq;

namespace SourceCode.Forms.Design.Upgrading
{
    internal partial class UpgradeUtility : IDisposable
    {
        /// <summary>
        /// Upgrades the state collection.
        /// </summary>
        private static void UpdateInvalidFilterNodeNames(StateCollection states)
        {            
            // Visits every action property in every handler of every event in every state; only
            // properties named "filter" (any casing) are changed.
            foreach (State state in states)
            {
                foreach(Event returnedEvent in state.Events)
                {
                    foreach (Handler handler in returnedEvent.Handlers)
                    {
                        foreach (Authoring.Eventing.Action action in handler.Actions)
                        {
                            foreach (Property actionProperty in action.Properties)
                            {
                                if (String.Equals(actionProperty.Name, "filter", StringComparison.OrdinalIgnoreCase))
                                {
                                    // The leading space makes the match hit an attribute name such
                                    // as ` InstanceID="..."` but not the text already renamed. For
                                    // example, `<Item InstanceID=` becomes `<Item
                                    // SourceInstanceID=`, and a second run leaves it alone because
                                    // "InstanceID" is then preceded by "Source", not by a space.
                                    // Replace is ordinal and case-sensitive, so " instanceid" is
                                    // not touched.
                                    actionProperty.Value = actionProperty.Value.Replace(" InstanceID", " SourceInstanceID");
                                    // Same rule for subform ids: " SubFormID" becomes "
                                    // SourceSubFormID" and is not prefixed again on a later run.
                                    actionProperty.Value = actionProperty.Value.Replace(" SubFormID", " SourceSubFormID");
                                }                               
                            }
                        }
                    }
                }       
            }
        }

        /// <summary>
        /// Moves the text content of filter Item elements into a SourceName attribute, for items
        /// that refer to a named source rather than to a literal value.
        /// </summary>
        private static void UpdateFilterItemSourceName(StateCollection states)
        {
            foreach (State state in states)
            {
                foreach (Event returnedEvent in state.Events)
                {
                    foreach (Handler handler in returnedEvent.Handlers)
                    {
                        foreach (Authoring.Eventing.Action action in handler.Actions)
                        {
                            foreach (Property actionProperty in action.Properties)
                            {
                                // Empty or null filters are skipped, so XElement.Parse only sees
                                // non-empty text; a value that is not well-formed XML makes Parse
                                // throw.
                                if (String.Equals(actionProperty.Name, "filter", StringComparison.OrdinalIgnoreCase) && !String.IsNullOrEmpty(actionProperty.Value))
                                {
                                    XElement element = XElement.Parse(actionProperty.Value);
                                    // Descendants finds Item elements at any depth of the filter
                                    // tree, not only direct children.
                                    foreach (var itemValueElement in element.Descendants("Item"))
                                    {
                                        // Items that already have SourceName are left alone, which
                                        // keeps the pass repeatable; items with no text at all
                                        // have nothing to move.
                                        if (itemValueElement.Attribute("SourceName") == null && !String.IsNullOrEmpty(itemValueElement.Value))
                                        {
                                            XAttribute valueTypeElement = itemValueElement.Attribute("SourceType");
                                            // Items typed as "Value" (any casing) hold a literal,
                                            // so their text stays as content; items with no
                                            // SourceType attribute are treated as source
                                            // references.
                                            if(valueTypeElement == null || !String.Equals(valueTypeElement.Value, "Value", StringComparison.OrdinalIgnoreCase))
                                            {
                                                // Changing a text node's Value does not change the
                                                // node list, so editing while enumerating Nodes() is
                                                // allowed here.
                                                foreach (var node in itemValueElement.Nodes())
                                                {
                                                    if (node.NodeType == XmlNodeType.Text)
                                                    {
                                                        XText txtNode = (XText)node;
                                                        // If the item has more than one text node (split by
                                                        // a child element), each one overwrites SourceName,
                                                        // so the last text node wins and all of them are
                                                        // emptied. Example: `<Item>abc</Item>` ends up as an
                                                        // Item with SourceName="abc" and empty text.
                                                        itemValueElement.SetAttributeValue("SourceName", txtNode.Value);
                                                        txtNode.Value = "";
                                                    }
                                                }   
                                            }
                                        }
                                    }

                                    // The property is written back from element.ToString(), which
                                    // indents the XML, so every non-empty filter is reformatted
                                    // even when no Item changed.
                                    actionProperty.Value = element.ToString();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns literal parameters of function handlers into property expressions: the first
        /// parameter becomes a generic-state reference, and later ones depend on the function name.
        /// </summary>
        private static void UpdateForEachHandlerFunctionParamaters(StateCollection states)
        {
            foreach (State state in states)
            {
                foreach (Event returnedEvent in state.Events)
                {
                    foreach (Handler handler in returnedEvent.Handlers)
                    {
                        // Only Function handlers carry a HandlerFunction; other handler types are
                        // skipped.
                        if (handler.HandlerType == HandlerType.Function)
                        {
                            Authoring.Eventing.HandlerFunction handlerFunction = handler.Function;
                            // Count > 0 guards the Parameters[0] access below; a function with no
                            // parameters is left unchanged.
                            if (handlerFunction != null && handlerFunction.Parameters.Count > 0)
                            {
                                PropertyExpression paramPropertyExpression;
                                ValueExpression paramValueExpression;
                                // The `as` casts mean parameters that are already
                                // PropertyExpressions are skipped, so a second run changes
                                // nothing.
                                ValueExpression mainParamValueExpression = handlerFunction.Parameters[0] as ValueExpression;
                                if (mainParamValueExpression != null)
                                {
                                    // The literal's value, as a string, becomes the id of a
                                    // GenericState property expression typed String.
                                    paramPropertyExpression = new PropertyExpression(PropertyExpressionSourceType.GenericState, 
                                        mainParamValueExpression.Value.ToString(), 
                                        ExpressionType.String);
                                    handlerFunction.Parameters[0] = paramPropertyExpression;
                                }
                                // The switch only runs when there is a second parameter;
                                // ToUpperInvariant makes the name match case-insensitive.
                                if (handlerFunction.Parameters.Count > 1 && !String.IsNullOrEmpty(handlerFunction.Name))
                                {
                                    switch(handlerFunction.Name.ToUpperInvariant())
                                    {
                                        case "VIEWITEMSCOLLECTION":
                                            paramValueExpression = handlerFunction.Parameters[1] as ValueExpression;
                                            // This continue leaves the switch and moves on to the
                                            // next handler; nothing follows the switch, so it has
                                            // the same effect as break.
                                            if (paramValueExpression == null) continue;
                                            // For VIEWITEMSCOLLECTION the second parameter becomes
                                            // a GenericDataItem reference typed Number.
                                            paramPropertyExpression = new PropertyExpression(PropertyExpressionSourceType.GenericDataItem, 
                                                paramValueExpression.Value.ToString(), 
                                                ExpressionType.Number);
                                            handlerFunction.Parameters[1] = paramPropertyExpression;
                                            break;
                                        case "CONTROLITEMSCOLLECTION":
                                            // For CONTROLITEMSCOLLECTION the second parameter
                                            // becomes a ControlData reference typed String, and an
                                            // optional third parameter becomes a GenericDataItem
                                            // Number reference. Each conversion is applied on its
                                            // own, so a non-literal second parameter does not stop
                                            // the third from being converted.
                                            ValueExpression realParamValueExpression = handlerFunction.Parameters[1] as ValueExpression;
                                            if (realParamValueExpression != null)
                                            {
                                                PropertyExpression paramPropertyControlObjectExpression = new PropertyExpression(PropertyExpressionSourceType.ControlData,
                                                    realParamValueExpression.Value.ToString(), 
                                                    ExpressionType.String);
                                                handlerFunction.Parameters[1] = paramPropertyControlObjectExpression;
                                            }

                                            // Count > 2 guards the Parameters[2] access; with
                                            // exactly two parameters only the control reference is
                                            // converted.
                                            if (handlerFunction.Parameters.Count > 2)
                                            {
                                                paramValueExpression = handlerFunction.Parameters[2] as ValueExpression;
                                                if (paramValueExpression != null)
                                                {
                                                     paramPropertyExpression = new PropertyExpression(PropertyExpressionSourceType.GenericDataItem, 
                                                         paramValueExpression.Value.ToString(),
                                                        ExpressionType.Number);
                                                    handlerFunction.Parameters[2] = paramPropertyExpression;
                                                }                                               
                                            }
                                            
                                            break;
                                    }                                 
                                }                               
                            }                              
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Upgrades the controls collection.
        /// </summary>
        private static void RemoveSmoPropertiesForControlsWithStaticSources(ControlCollection controls)
        {
            // Applies only to list-style controls whose type is one of the six names below,
            // compared case-insensitively.
            foreach (Control control in controls)
            {
                if(String.Equals(control.Type, "DropDown", StringComparison.OrdinalIgnoreCase)
                    || String.Equals(control.Type, "RadioButtonList", StringComparison.OrdinalIgnoreCase)
                    || String.Equals(control.Type, "MultiSelectCheckBox", StringComparison.OrdinalIgnoreCase)
                    || String.Equals(control.Type, "MultiSelect", StringComparison.OrdinalIgnoreCase)
                    || String.Equals(control.Type, "Choice", StringComparison.OrdinalIgnoreCase)
                    || String.Equals(control.Type, "ListBox", StringComparison.OrdinalIgnoreCase)
                    )
                {
                    // Both properties are remembered during the scan and removed only afterwards,
                    // because removing from control.Properties inside the foreach would break the
                    // enumeration.
                    Property oproperty = null;
                    Property vproperty = null;
                    bool isStaticDS = false;
                    // The properties can appear in any order: OriginalProperty or ValueProperty
                    // found before DataSourceType are still removed once DataSourceType proves to
                    // be Static.
                    foreach (Property property in control.Properties)
                    {                        
                        if (String.Equals(property.Name, "DataSourceType", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!String.Equals(property.Value, "Static", StringComparison.OrdinalIgnoreCase))
                            {
                                // A non-static DataSourceType ends the scan early; isStaticDS
                                // stays false, so nothing is removed from this control.
                                break;
                            }
                            isStaticDS = true;
                            continue;
                        }

                        if (String.Equals(property.Name, "OriginalProperty", StringComparison.OrdinalIgnoreCase))
                        {
                            oproperty = property;                            
                            continue;
                        }

                        if (String.Equals(property.Name, "ValueProperty", StringComparison.OrdinalIgnoreCase))
                        {                            
                            vproperty = property;
                            continue;
                        }
                    }

                    // If the control has no DataSourceType property at all, isStaticDS stays false
                    // and its properties are kept.
                    if (isStaticDS)
                    {
                        if(oproperty != null)
                            control.Properties.Remove(oproperty);
                        if (vproperty != null)
                            control.Properties.Remove(vproperty);
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites activity-context conditions so that the right side of their first Equals
        /// compares against a control property instead of a literal.
        /// </summary>
        private static void UpdateConditionExpressionsForWorkflowActivityDisplayName(StateCollection states)
        {
            foreach (State state in states)
            {
                foreach (Event returnedEvent in state.Events)
                {
                    foreach (Handler handler in returnedEvent.Handlers)
                    {
                        foreach (Condition condition in handler.Conditions)
                        {
                            // Matches any condition whose Name property contains the text, using
                            // an ordinal, case-sensitive search; Expressions.Count > 0 guards the
                            // [0] access.
                            if (condition.Properties.Contains("Name") &&
                                condition.Properties["Name"].IndexOf("IsCurrentActivityContextCondition",
                                                                     StringComparison.Ordinal) >= 0 &&
                                condition.Expressions.Count > 0)
                            {
                                // Only the first expression is examined, and only when it is an
                                // Equals with a literal on its right side; anything else is left
                                // unchanged.
                                Equals equals = condition.Expressions[0] as Equals;
                                if (equals != null)
                                {
                                    ValueExpression valueExpf2 = equals.Right as ValueExpression;
                                    if (valueExpf2 != null)
                                    {
                                        // The literal's string form is used as the expression id
                                        // and also as its SourceName, with the type set to Number.
                                        // Because the new right side is no longer a
                                        // ValueExpression, running the pass again leaves it
                                        // unchanged.
                                        PropertyExpression pexpf1 = new PropertyExpression(
                                            PropertyExpressionSourceType.ControlProperty,
                                            valueExpf2.Value.ToString(), ExpressionType.Number);
                                        pexpf1.SourceName = valueExpf2.Value.ToString();
                                        equals.Right = pexpf1;
                                    }
                                }

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renames two event names on every event in every state. The switch is case-sensitive, so
        /// only the exact spellings match, and DisplayName is set to the same new text.
        /// </summary>
        private static void UpdateWorkflowInstancesGridEventNames(StateCollection states)
        {
            foreach (State state in states)
            {
                foreach (Event returnedEvent in state.Events)
                {
                    switch (returnedEvent.Name)
                    {
                        case "OnDoubleClick":
                            returnedEvent.Name = "Double-Clicked";
                            returnedEvent.DisplayName = "Double-Clicked";
                            break;
                        case "OnViewFlowIconClick":
                            returnedEvent.Name = "ViewFlow-Clicked";
                            returnedEvent.DisplayName = "ViewFlow-Clicked";
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes SmartObject source names from the info provider. Without a provider the
        /// sources are left untouched.
        /// </summary>
        private void UpdateSourceDetails(ISourceContainer container)
        {
            if(_infoProvider == null)
                return;

            foreach (var s in container.Sources)
            {
                Guid smoGuid;
                // A source is refreshed only if its SourceID is non-empty and parses as a guid;
                // other sources keep their stored names.
                if (s.SourceType == ViewSourceType.SmartObject
                    && !string.IsNullOrEmpty(s.SourceID)
                    && GuidHelper.TryParse(s.SourceID, out smoGuid))
                {
                    ComplexType smo = _infoProvider.GetSmartObjectComplexType(smoGuid);
                    // If the provider returns no type for the guid, the old name and display name
                    // stay.
                    if (smo != null)
                    {
                        s.SourceName = smo.Name;
                        s.SourceDisplayName = smo.DisplayName;
                    }
                }
            }
        }

        /// <summary>
        /// Fills in InstanceGuid for non-user view events that lack one, by finding which view
        /// instance on the form or subform holds the event's source control.
        /// </summary>
        private void FixMissingInstanceGuidForViewControls(StateCollection states)
        {
            foreach (var state in states)
            {
                foreach (var @event in state.Events)
                {
                    if (@event.EventType != EventType.User && @event.InstanceGuid == Guid.Empty  && @event.SourceType == EventSourceType.View)
                    {
                        // An empty SubFormGuid means the event belongs to the form itself;
                        // otherwise the subform is found through the state's show-form actions.
                        if (@event.SubFormGuid == Guid.Empty)
                        {
                            // If the source control sits directly on the form, the event needs no
                            // instance; the area views are searched only when the form has no
                            // control with that guid.
                            if (@event.Form != null && @event.Form.Controls[@event.SourceGuid] == null)
                            {
                                // GetInstanceGuid returns Guid.Empty when no area view holds the
                                // control, so InstanceGuid may still be empty afterwards.
                                @event.InstanceGuid = GetInstanceGuid(@event.Form, @event.SourceGuid);
                            }
                        }
                        else
                        {
                            Form subForm = GetSubForm(state, @event.SubFormGuid);
                            if (subForm != null)
                            {
                                @event.InstanceGuid = GetInstanceGuid(subForm, @event.SourceGuid);
                            }    
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// Maps each subform guid used by a ShowForm or ShowView action in the container's states
        /// to the form or view it opens. When filteredSubFormId is not empty, only actions for that
        /// subform are collected.
        /// </summary>
        private Dictionary<Guid, IBaseNamedObject> GetAllSubContainers(IStateContainer mainItem, Guid filteredSubFormId = new Guid())
        {
            // Any container that is neither Form nor View leaves states null, and an empty
            // dictionary is returned.
            if (mainItem == null) throw new ArgumentNullException("mainItem");

            Dictionary<Guid, IBaseNamedObject> subContainers = new Dictionary<Guid, IBaseNamedObject>();
            
            StateCollection states = null;
            Form form = mainItem as Form;
            if (form != null)
            {
                states = form.States;
            }
            else
            {
                View view = mainItem as View;
                if (view != null)
                {
                    states = view.States;
                }
            }
            
            if (states != null)
            {
                foreach (var state in states)
                {
                    if (state.Events != null)
                    {
                        foreach (var returnedEvent in state.Events)
                        {
                            if (returnedEvent.Handlers != null)
                            {
                                foreach (var returnedHandler in returnedEvent.Handlers)
                                {
                                    if (returnedHandler.Actions != null)
                                    {
                                        foreach (var returnedAction in returnedHandler.Actions)
                                        {
                                            if (returnedAction.ActionType == ActionType.ShowForm ||
                                                returnedAction.ActionType == ActionType.ShowView)
                                            {
                                                //if filteredSubFormId != empty guid then skip actions for other sub forms
                                                if (filteredSubFormId != Guid.Empty && filteredSubFormId != returnedAction.SubFormGuid)
                                                    continue;
                                                // The first action seen for a subform guid decides
                                                // its entry; later actions with the same guid are
                                                // ignored, and an empty SubFormGuid is never added.
                                                if (returnedAction.SubFormGuid != Guid.Empty && !subContainers.ContainsKey(returnedAction.SubFormGuid))
                                                {
                                                    // FormGuid takes precedence over ViewGuid. The
                                                    // stored value can be null when the lookup finds
                                                    // nothing, and an action with neither guid adds no
                                                    // entry.
                                                    var formGuid = returnedAction.FormGuid;
                                                    if (formGuid != Guid.Empty)
                                                    {
                                                        Form subForm = GetForm(formGuid);
                                                        subContainers[returnedAction.SubFormGuid] = subForm;
                                                    }
                                                    else
                                                    {
                                                        var viewGuid = returnedAction.ViewGuid;
                                                        if (viewGuid != Guid.Empty)
                                                        {
                                                            View subView = GetView(viewGuid);
                                                            subContainers[returnedAction.SubFormGuid] = subView;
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


            return subContainers;
        }

        /// <summary>
        /// Finds the form opened under a subform guid by scanning the state's show actions, and
        /// caches the result in _subForms.
        /// </summary>
        private Form GetSubForm(State state, Guid subFormGuid)
        {
            Form subForm;
            // A cached entry can be null, since GetForm's result is stored without a check; later
            // calls then return null without scanning again.
            if (_subForms.TryGetValue(subFormGuid, out subForm))
                return subForm;

            foreach (var returnedEvent in state.Events)
            {
                foreach (var returnedHandler in returnedEvent.Handlers)
                {
                    foreach (var returnedAction in returnedHandler.Actions)
                    {
                        if (returnedAction.ActionType == ActionType.ShowForm ||
                            returnedAction.ActionType == ActionType.ShowView)
                        {
                            // The first matching action that has a FormGuid decides the result;
                            // actions with only a ViewGuid are passed over, and GetSubView covers
                            // those.
                            if (returnedAction.SubFormGuid == subFormGuid)
                            {
                                var formGuid = returnedAction.FormGuid;
                                if (formGuid != Guid.Empty)
                                {
                                    Form grabbedForm = GetForm(formGuid);
                                    _subForms[subFormGuid] = grabbedForm;
                                    return grabbedForm;                                    
                                }
                            }
                        }
                    }
                }
            }
            
            // subForm is null here, because TryGetValue failed above, so when nothing matches the
            // method returns null and caches nothing.
            return subForm;
        }

        /// <summary>
        /// Returns the view for a guid: an upgraded entry from Upgraded if there is one, otherwise
        /// a view loaded from the provider's definition.
        /// </summary>
        private View GetView(Guid viewGuid)
        {
            Tuple<IBaseNamedObject, bool> upgradeObject;
            if (!Upgraded.TryGetValue(viewGuid, out upgradeObject) && _infoProvider != null)
            {
                var definition = _infoProvider.GetViewDefinition(viewGuid);
                if (!string.IsNullOrEmpty(definition))
                {
                    bool isReusistered; // ignored.
                    // Views loaded here are added to _toDispose and not to Upgraded, so each
                    // request for a guid that is not in Upgraded loads the definition again.
                    var view = LoadView(definition, out isReusistered);
                    if (view != null)
                    {
                        _toDispose.Add(view);
                    }
                    // A load that returns null is returned as null and not recorded.
                    return view;
                }
            }
            // This point is reached when the guid is in Upgraded, or when it is missing and either
            // there is no provider or the definition is empty; in the last two cases upgradeObject
            // is null and so is the result.
            return upgradeObject != null ? (View) upgradeObject.Item1 : null;
        }

        /// <summary>
        /// Same lookup order as GetView, but for forms: Upgraded first, then a load from the
        /// provider's form definition, tracked in _toDispose.
        /// </summary>
        private Form GetForm(Guid formGuid)
        {
            Tuple<IBaseNamedObject, bool> upgradeObject;
            // Item1 of the tuple is cast to Form, so an entry under this guid that holds another
            // kind of object would throw an InvalidCastException.
            if (!Upgraded.TryGetValue(formGuid, out upgradeObject) && _infoProvider != null)
            {
                var definition = _infoProvider.GetFormDefinition(formGuid);
                if (!string.IsNullOrEmpty(definition))
                {
                    bool isReusistered; // ignored.
                    var form = LoadForm(definition, out isReusistered);
                    if (form != null)
                    {
                        _toDispose.Add(form);
                    }
                    return form;
                }
            }
            return upgradeObject != null ? (Form)upgradeObject.Item1 : null;
        }

        /// <summary>
        /// Mirror of GetSubForm for views: finds the view opened under a subform guid and caches
        /// the result in _subViews.
        /// </summary>
        private View GetSubView(State state, Guid subFormGuid)
        {
            View subView;
            if (_subViews.TryGetValue(subFormGuid, out subView))
                return subView;
                
            foreach (var returnedEvent in state.Events)
            {
                foreach (var returnedHandler in returnedEvent.Handlers)
                {
                    foreach (var returnedAction in returnedHandler.Actions)
                    {
                        if (returnedAction.ActionType == ActionType.ShowForm ||
                            returnedAction.ActionType == ActionType.ShowView)
                        {
                            // Only actions with a ViewGuid count here; actions that open a form
                            // under this subform guid are handled by GetSubForm.
                            if (returnedAction.SubFormGuid == subFormGuid)
                            {
                                Guid viewGuid = returnedAction.ViewGuid;
                                if (viewGuid != Guid.Empty)
                                {
                                    View grabbedView = GetView(viewGuid);
                                    _subViews[subFormGuid] = grabbedView;
                                    return grabbedView;
                                }
                            }
                        }
                    }
                }
            }

            // subView is null when the cache missed and no action matched, so null is returned and
            // nothing is cached.
            return subView;
        }

        /// <summary>
        /// Pairs a view placed on a form area with the guid that identifies that placement, which
        /// event and mapping instance guids refer to.
        /// </summary>
        class AreaView
        {
            public Guid InstanceId { get; set; }
            public View View { get; set; }
        }

        /// <summary>
        /// Lazily lists each view placed in the form's areas. Callers that stop early, such as
        /// GetInstanceGuid, avoid loading the remaining external views.
        /// </summary>
        private IEnumerable<AreaView> GetFormAreaViews(Form form)
        {
            if (form.Areas != null)
            {
                foreach (var area in form.Areas)
                {
                    if (area.Views != null)
                    {
                        foreach (ViewLayoutInfo viewLayoutInfo in area.Views)
                        {
                            // Internal views are read from the form's own Views collection; when
                            // the guid is not there, or the entry is not a View, View is null.
                            if (!viewLayoutInfo.External)
                            {
                                yield return new AreaView
                                {
                                    InstanceId = viewLayoutInfo.ID,
                                    View =
                                        form.Views[viewLayoutInfo.Guid] as View
                                };
                            }
                            else
                            {
                                // External views come from GetView, which may load a definition
                                // through the provider, and View is null when it cannot be found.
                                yield return new AreaView
                                {
                                    InstanceId = viewLayoutInfo.ID,
                                    View = GetView(viewLayoutInfo.Guid)
                                };
                            }
                            
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the instance id of the first area view whose view contains the control, in area
        /// order, or Guid.Empty when none does.
        /// </summary>
        private Guid GetInstanceGuid(Form form, Guid controlGuid)
        {
            foreach (var areaView in GetFormAreaViews(form))
            {
                if (areaView.View != null && areaView.View.Controls.Contains(controlGuid))
                {
                    return areaView.InstanceId;
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// For forms whose name matches _sharepointDisplayFormRegEx, points the Display FormType
        /// mapping of the Init event at the same instance as the ItemID mapping.
        /// </summary>
        private static void UpdateSharePointDisplayForms(SourceCode.Forms.Authoring.Form form)
        {
            if (_sharepointDisplayFormRegEx.IsMatch(form.Name))
            {
                foreach (var eventX in form.Events)
                {
                    // Only the form-level event named exactly "Init" is examined.
                    if (eventX.EventType == SourceCode.Forms.Authoring.Eventing.EventType.Form && eventX.Name == "Init" && eventX.Handlers != null)
                    {
                        foreach (var handler in eventX.Handlers)
                        {
                            foreach (var action in handler.Actions)
                            {
                                if (action.Parameters != null)
                                {
                                    SourceCode.Forms.Authoring.Eventing.Mapping formTypeParamMap = null;
                                    Guid? smoId = null;
                                    // If several ItemID mappings exist in one action, the last
                                    // one's TargetInstanceGuid is used; the FormType mapping is
                                    // taken only while its target instance is still empty, which
                                    // keeps a second run from matching it again.
                                    foreach (var param in action.Parameters)
                                    {
                                        if (!String.IsNullOrEmpty(param.TargetID))
                                        {
                                            if (param.TargetID == "FormType"
                                                && param.SourceValue == "Display"
                                                && param.TargetInstanceGuid.Equals(Guid.Empty))
                                            {
                                                formTypeParamMap = param;
                                            }
                                            else if (param.TargetID == "ItemID")
                                            {
                                                smoId = param.TargetInstanceGuid;
                                            }
                                        }
                                    }

                                    // Returns from the whole method after the first action that
                                    // has both mappings, so at most one mapping per form is
                                    // changed.
                                    if (formTypeParamMap != null && smoId.HasValue)
                                    {
                                        formTypeParamMap.TargetInstanceGuid = smoId.Value;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear search that returns the type of the first control with the guid, or null when
        /// there is none.
        /// </summary>
        private string FindControlType(ControlCollection controls, Guid controlGuid)
        {
            string controlType = null;
            foreach (var control in controls)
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
        /// Sets TargetPathType on each control-property mapping to the type of the control it
        /// targets, searching outward from the definition's own controls to area views, subforms
        /// and subviews.
        /// </summary>
        private void AddTargetPathTypeForSetControlProperties(object definitionObject, SourceCode.Forms.Authoring.Eventing.EventCollection events, ControlCollection controls)
        {
            foreach (var returnedEvent in events)
            {
                foreach (var returnedHandler in returnedEvent.Handlers)
                {
                    foreach (var returnedAction in returnedHandler.Actions)
                    {
                        foreach (var mapping in returnedAction.Parameters)
                        {
                            if (mapping.TargetType == SourceCode.Forms.Authoring.Eventing.MappingTargetType.ControlProperty)
                            {
                                string targetControlType = null;
                                string processingGuidStr = "";
                                // The target control guid comes from the mapping's TargetPath, or
                                // from the action's ControlID property when the path is empty.
                                processingGuidStr = mapping.TargetPath;
                                if (string.IsNullOrEmpty(processingGuidStr))
                                {
                                    processingGuidStr = returnedAction.Properties["ControlID"];                                    
                                }
                                // The Guid constructor throws when the text is null or not a guid,
                                // which stops the whole pass.
                                Guid processingGuid = new Guid(processingGuidStr);

                                // Step one: the definition's own controls. The later steps run
                                // only if this finds nothing.
                                targetControlType = FindControlType(controls, processingGuid);
                                if (string.IsNullOrEmpty(targetControlType))
                                {
                                    //target is form, target instance
                                    if (mapping.TargetSubFormGuid == Guid.Empty)
                                    {
                                        // For a form with no target subform, the view instance
                                        // named by TargetInstanceGuid is searched. For a view, or
                                        // when the instance guid is empty, the search ends here.
                                        Form form = definitionObject as Form;
                                        if (form != null && mapping.TargetInstanceGuid != Guid.Empty)
                                        {
                                            foreach (var areaVew in GetFormAreaViews(form))
                                            {
                                                if (areaVew.View != null && areaVew.InstanceId == mapping.TargetInstanceGuid)
                                                {
                                                    targetControlType = FindControlType(areaVew.View.Controls, processingGuid);
                                                    if (!string.IsNullOrEmpty(targetControlType))
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                    else //target is subform
                                    {
                                        // Subform targets use the state of the event, because
                                        // GetSubForm scans that state's show actions to resolve
                                        // the subform guid.
                                        var subform = GetSubForm(returnedEvent.State, mapping.TargetSubFormGuid);
                                        if (subform != null)
                                        {
                                            targetControlType = FindControlType(subform.Controls, processingGuid);
                                            // Inside the subform, its own controls are tried
                                            // first, then the area view that matches
                                            // TargetInstanceGuid, in the same way as for the main
                                            // form.
                                            if (string.IsNullOrEmpty(targetControlType) && mapping.TargetInstanceGuid != Guid.Empty)
                                            {                                                
                                                foreach (var areaVew in GetFormAreaViews(subform))
                                                {
                                                    if (areaVew.View != null && areaVew.InstanceId == mapping.TargetInstanceGuid)
                                                    {
                                                        targetControlType = FindControlType(areaVew.View.Controls, processingGuid);
                                                        if (!string.IsNullOrEmpty(targetControlType))
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // When the subform guid opens a view rather than a
                                            // form, only that view's own controls are searched.
                                            var subview = GetSubView(returnedEvent.State, mapping.TargetSubFormGuid);
                                            if (subview != null)
                                            {
                                                targetControlType = FindControlType(subview.Controls, processingGuid);
                                            }
                                        }                                        
                                    }
                                }

                                // If no control was found, the existing TargetPathType is left as
                                // it is.
                                if (!string.IsNullOrEmpty(targetControlType))
                                {
                                    mapping.TargetPathType = targetControlType;
                                }
                                continue;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For a view, its own events and controls are used and there are no area views to search,
        /// since definitionObject is not a Form.
        /// </summary>
        private void AddTargetPathTypeForSetControlProperties(SourceCode.Forms.Authoring.View view)
        {
            AddTargetPathTypeForSetControlProperties(view, view.Events, view.Controls);
        }

        /// <summary>
        /// For a form, the pass runs once per state using that state's events, always against the
        /// form's own controls.
        /// </summary>
        private void AddTargetPathTypeForSetControlProperties(SourceCode.Forms.Authoring.Form form)
        {
            foreach(var state in form.States)
            {
                AddTargetPathTypeForSetControlProperties(form, state.Events, form.Controls);
            }
        }
    }
}
