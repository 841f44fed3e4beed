/*
 * Upgrades form and view definitions in place: it adds a default "Init" event to forms and default
 * events to controls, and each UpgradeToVersion method applies one more step. Those steps set
 * default control properties, repair expression mappings, add an export-to-Excel parameter, drop
 * default widths and add watermark text. The version methods take an IBaseNamedObject and act
 * according to whether it is a Form, a View or an IStateContainer. Control types are looked up
 * through the shared _connection, with _infoProvider tried first where it is set. The static
 * dictionary read by GetControlInitialDataType(string) must first be filled by
 * PopulateDataTypeControlTypes.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Management;
using SourceCode.Framework;
using SourceCode.Hosting.Client.BaseAPI;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using Control = SourceCode.Forms.Authoring.Control;
using Event = SourceCode.Forms.Authoring.Eventing.Event;

#endregion

namespace SourceCode.Forms.Design.Upgrading
{
    partial class UpgradeUtility : IDisposable
    {
        /// <summary>
        /// Makes sure the form has a user event named "Init" whose chosen handler holds a
        /// FormsExpression action first and a FormsExpressionSet action last. Existing events,
        /// handlers and actions are reused where found, and only the missing pieces are created, so
        /// running it twice adds nothing new.
        /// </summary>
        void FixSystemInitEvent(Form form)
        {
            // Scan for Init event.
            Event init = null;
            // The handler that will receive the expression actions, and the expression actions
            // already found in it; null means none was found.
            Handler initHandler = null;
            Action initFormsExpression = null;
            Action initNegotiation = null;

            // Find existing Init event.
            foreach (Event @event in form.Events)
            {
                // Only a user event qualifies, and the name is compared ignoring case, so "INIT"
                // is also reused; the first match wins.
                if (@event.EventType == EventType.User && string.Equals(@event.Name, "Init", StringComparison.OrdinalIgnoreCase))
                {
                    init = @event;
                    break;
                }
            }

            // If Init event does not exist, then create new Init event.
            if (init == null)
            {
                // A new Init event is inserted at index 0, so it comes before every other event of
                // the form.
                init = new Event();
                init.Name = "Init";
                init.SourceType = EventSourceType.Form;
                init.SourceGuid = form.Guid;
                form.Events.Insert(0, init);
            }
            //inti event exists, so attempt to re-use existing handler
            else
            {
                //Scan existing handlers
                foreach (Handler handler in init.Handlers)
                {
                    // The scan stops after the first handler that holds either expression action,
                    // and earlier handlers hold neither, so any action remembered below belongs to
                    // initHandler.
                    foreach (Action action in handler.Actions)
                    {
                        //Handler with Forms Expression action is best
                        if (initHandler == null)
                            if (action.ActionType == ActionType.FormsExpression || action.ActionType == ActionType.FormsExpressionSet)
                                initHandler = handler;

                        //Remember Forms Expression actions found in handler
                        switch (action.ActionType)
                        {
                            // If a handler holds several actions of the same type, the last one
                            // seen is the one remembered.
                            case ActionType.FormsExpression:
                                initFormsExpression = action;
                                break;

                            case ActionType.FormsExpressionSet:
                                initNegotiation = action;
                                break;
                        }
                    }

                    // Breaking here keeps actions from later handlers out of the remembered pair.
                    if (initHandler != null)
                        break;
                }

                //If desird handler does not exist, then use first existing handler as "best second option"
                if (initHandler == null)
                    if (init.Handlers.Count > 0)
                        initHandler = init.Handlers[0];
            }

            //If there was no usable handler, then add a new handler into Init event
            if (initHandler == null)
                initHandler = init.Handlers.Add();

            //Add Forms Expression action if not already present in selected handler
            if (initFormsExpression == null)
            {
                // Reached when the selected handler has no FormsExpression action, including when
                // the first handler was taken as the fallback or a new one was added.
                initFormsExpression = new Action();
                initFormsExpression.ActionType = ActionType.FormsExpression;
                initFormsExpression.ExecutionType = ActionExecutionType.Client;
                // Inserted at index 0 so the expression action runs before the handler's other
                // actions.
                initHandler.Actions.Insert(0, initFormsExpression);
            }

            //Add Forms Expression Set action if not already present in selected handler
            if (initNegotiation == null)
            {
                // The FormsExpressionSet action is appended, so it ends up after any existing
                // actions.
                initNegotiation = new Action();
                initNegotiation.ActionType = ActionType.FormsExpressionSet;
                initNegotiation.ExecutionType = ActionExecutionType.Client;
                initHandler.Actions.Add(initNegotiation);
            }
        }

        /// <summary>
        /// Adds one default event to each typed control that has no user control event yet. The
        /// event's name comes from the control type's DefaultEvent, and its single handler gets the
        /// actions chosen from the type's properties and validation method. For example, a type
        /// with a "ControlExpression" property and a validation method gets FormsExpression,
        /// FormsExpressionSet and ValidateControl, in that order.
        /// </summary>
        void FixSystemControlEvents(Form form)
        {
            IDictionary<string, ControlTypeInfo> knownControlTypes;
            // The manager is disposed as soon as the control type list has been read.
            using (var formsManager = new FormsManager { Connection = _connection })
            {
                // The lookup ignores case in names; ToDictionary throws if two type names differ
                // only by case.
                knownControlTypes = formsManager.GetControlTypes().ControlTypes.ToDictionary(x => x.Name, x => x, StringComparer.OrdinalIgnoreCase);
            }

            // Taken once before any events are added, so events created later in this method are
            // not part of this list.
            List<Event> existingControlTypeEvents = form.Events.Cast<Event>().Where(x => x.EventType == EventType.User && x.SourceType == EventSourceType.Control).ToList();
            // Holds each control type name already resolved, including names resolved to null, so
            // each distinct type is looked up at most once.
            var cache = new Dictionary<string, ControlTypeInfo>(StringComparer.OrdinalIgnoreCase);
            // Keyed by control Guid and event name, with the action types in the order they must
            // appear.
            var defaultActionTypes = new Dictionary<Tuple<Guid, string>, List<ActionType>>();
            
            /* Default event actions can appear in the following order:
             * 1) If the control type has a expression property ("ControlExpression"), then the set action should be first.
             * 2) If the control type has a default event name, then the show action should appear. NOTE: If the control type does not have an
             *    expression property, then the show action should appear first.
             * 3) If the control type has a validation method, then the validate action should appear last.
             */
            // Find missing control events.
            foreach (Control control in form.Controls)
                if (!string.IsNullOrEmpty(control.Type))
                    if (existingControlTypeEvents.FirstOrDefault(x => x.SourceGuid == control.Guid) == null)
                    {
                        // Controls that already have any user control event are skipped above,
                        // whatever the event's name.
                        string controlTypeName = control.Type;
                        ControlTypeInfo controlType;
                        if (!cache.TryGetValue(controlTypeName, out controlType))
                        {
                            // The info provider is asked first; when it is unset or returns null,
                            // the server list read above is used.
                            controlType = _infoProvider?.GetControlType(controlTypeName);

                            if (controlType == null)
                                knownControlTypes.TryGetValue(controlTypeName, out controlType);
                            // A null result is cached too, so an unknown type is not looked up
                            // again.
                            cache[controlTypeName] = controlType;
                        }

                        // An unresolved type gives a null event name, and the control is then left
                        // without a default event.
                        string eventName = controlType?.DefaultEvent;
                        if (!string.IsNullOrEmpty(eventName))
                        {
                            var key = new Tuple<Guid, string>(control.Guid, eventName);
                            List<ActionType> useActions = new List<ActionType>();
                            defaultActionTypes[key] = useActions;

                            // Matched against each property ID ignoring case; only the flag is
                            // kept.
                            bool hasControlExpressionProperty = false;
                            foreach (var prop in controlType.ControlTypeProperties)
                                if (string.Equals(prop.ID, "ControlExpression", StringComparison.OrdinalIgnoreCase))
                                    hasControlExpressionProperty = true;

                            if (hasControlExpressionProperty)
                                useActions.Add(ActionType.FormsExpression);

                            // Always added, so every list stored here has at least one entry.
                            useActions.Add(ActionType.FormsExpressionSet);

                            // A non-empty validation method adds a ValidateControl action, which
                            // always comes last.
                            if (!string.IsNullOrEmpty(controlType.ValidationMethod))
                                useActions.Add(ActionType.ValidateControl);
                        }
                    }
            
            // Walks the chosen action lists and builds one event with one handler for each.
            foreach (var missingActions in defaultActionTypes)
            {
                //if expression, then use set action first
                //if should show, then show action second
                //if should validate, then validate third

                if (missingActions.Value.Count == 0)
                    continue;

                Guid controlGuid = missingActions.Key.Item1;
                string eventName = missingActions.Key.Item2;
                // An event with the same control and name is searched for, ignoring case, before a
                // new one is built.
                Event missingEvent = existingControlTypeEvents.FirstOrDefault(x => x.SourceGuid == controlGuid && string.Equals(x.Name, eventName, StringComparison.OrdinalIgnoreCase));
                if (missingEvent == null)
                {
                    // The new event takes the control's Guid as its source and the type's default
                    // event as its name.
                    missingEvent = new Event();
                    missingEvent.Name = eventName;
                    missingEvent.SourceType = EventSourceType.Control;
                    missingEvent.SourceGuid = controlGuid;
                    Handler handler = missingEvent.Handlers.Add();

                    foreach (ActionType showActionType in missingActions.Value)
                    {
                        var showAction = new Action();
                        showAction.ActionType = showActionType;
                        showAction.ExecutionType = ActionExecutionType.Client;

                        // Only the expression and validation actions are tied to the control
                        // through "ControlID"; the set action gets no such property.
                        if (showActionType == ActionType.FormsExpression || showActionType == ActionType.ValidateControl)
                            showAction.Properties.Set("ControlID", controlGuid);
                        
                        handler.Actions.Add(showAction);
                    }

                    // Default control events are appended after the existing events, unlike Init,
                    // which goes first.
                    form.Events.Add(missingEvent);
                }
            }
        }

        /// <summary>
        /// A Form and a View each have their top-level controls processed; an item that is neither
        /// is left unchanged.
        /// </summary>
        void UpgradeToVersion23(IBaseNamedObject item)
        {
            Form form = item as Form;
            if (form != null)
            {
                // Add the expected property for all controls inside the form:
                AddDefaultSantiseHtmlPropertyToRichTextControls(form.Controls);
            }

            View view = item as View;
            if (view != null)
            {
                // Add the expected property for all controls inside the view:
                AddDefaultSantiseHtmlPropertyToRichTextControls(view.Controls);
            }
        }

        /// <summary>
        /// Only "HTMLEditor" controls, matched ignoring case, are changed, and only when they have
        /// no "SanitizeHtml" property; an existing value, whatever it is, is kept.
        /// </summary>
        void AddDefaultSantiseHtmlPropertyToRichTextControls(ControlCollection controls)
        {
            // Add the expected property for all controls inside the view:
            foreach (Control control in controls)
            {
                if (string.Equals(control.Type, "HTMLEditor", StringComparison.OrdinalIgnoreCase))
                {
                    if (control.Properties.Get("SanitizeHtml") == null)
                        control.Properties.Set("SanitizeHtml", "false");
                }
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException if the item is not an IStateContainer.
        /// </summary>
        void UpgradeToVersion24(IBaseNamedObject item)
        {
            FixIncorrectlyUpgradedScpExpressionMappings((IStateContainer)item);
        }

        /// <summary>
        /// Walks every handler of every event in every state and passes each to the handler
        /// overload.
        /// </summary>
        void FixIncorrectlyUpgradedScpExpressionMappings(IStateContainer stateContainer)
        {
            // Scan for incorrectly upgraded expression mappings of Set Control Properties actions and fix them.

            // Process all states:
            foreach (State state in stateContainer.States)
                foreach (Event systemEvent in state.Events)
                    foreach (Handler handler in systemEvent.Handlers)
                        FixIncorrectlyUpgradedScpExpressionMappings(handler);
        }

        /// <summary>
        /// Recurses into the sub handlers of ErrorFormsExpression actions and repairs Execute
        /// actions that carry a "ControlID". In a "SetControlProperties" template, a parameter
        /// mapping whose source is an empty Value with SourceID "Sources" and whose target is
        /// "ControlExpression" is switched to a DataArgument source. SourceID and SourceValue stay
        /// as they were, so only the source type changes.
        /// </summary>
        void FixIncorrectlyUpgradedScpExpressionMappings(Handler handler)
        {
            foreach (Action action in handler.Actions)
                if (action.ActionType == ActionType.ErrorFormsExpression)
                {
                    // Process all sub handlers:
                    foreach (Handler subHandler in action.Handlers)
                        FixIncorrectlyUpgradedScpExpressionMappings(subHandler);
                }
                else if (action.ActionType == ActionType.Execute && action.Properties.Contains("ControlID"))
                {
                    // Compared ignoring case; actions with another template keep their mappings.
                    if (string.Equals(action.Properties["DesignTemplate"], "SetControlProperties", StringComparison.OrdinalIgnoreCase))
                    {
                        // Find incorrectly upgraded mapping with "SourceID" set to "Sources":
                        foreach (Mapping dataArgument in action.Parameters)
                            if (dataArgument.SourceType == MappingSourceType.Value && string.IsNullOrEmpty(dataArgument.SourceValue) && string.Equals(dataArgument.SourceID, "Sources", StringComparison.OrdinalIgnoreCase))
                            {
                                // Mappings targeting "ControlExpression" must be Data Arguments:
                                if (string.Equals(dataArgument.TargetID, "ControlExpression", StringComparison.OrdinalIgnoreCase))
                                    dataArgument.SourceType = MappingSourceType.DataArgument;
                            }
                    }
                }
        }

        /// <summary>
        /// As in version 24, the item must be an IStateContainer or the cast throws.
        /// </summary>
        void UpgradeToVersion25(IBaseNamedObject item)
        {
            AddOldExportToExcelDefaultBehavior((IStateContainer)item);
        }

        /// <summary>
        /// Walks every handler of every event in every state, the same way as the mapping repair
        /// above.
        /// </summary>
        void AddOldExportToExcelDefaultBehavior(IStateContainer stateContainer)
        {
            // Previosuly the export to excel event did not have a parameters maping to determine the export behavior.
            // This upgrade adds the mapping with the old behavior as default.

            // Process all states:
            foreach (State state in stateContainer.States)
                foreach (Event systemEvent in state.Events)
                    foreach (Handler handler in systemEvent.Handlers)
                        AddOldExportToExcelDefaultBehavior(handler);
        }

        /// <summary>
        /// A "ListExportExcel" web method action with no parameters and no results gets an
        /// "AllPages" parameter whose data argument value is "false". Once that parameter exists
        /// the action has a parameter, so a second run leaves it alone.
        /// </summary>
        void AddOldExportToExcelDefaultBehavior(Handler handler)
        {
            foreach (Action action in handler.Actions)
            {
                // ErrorFormsExpression actions only have their sub handlers walked; the continue
                // keeps them out of the web method check below.
                if (action.ActionType == ActionType.ErrorFormsExpression)
                {
                    // Process all sub handlers:
                    foreach (Handler subHandler in action.Handlers)
                        AddOldExportToExcelDefaultBehavior(subHandler);

                    continue;
                }

                // Contains is checked before the indexer, and the method name is compared ignoring
                // case.
                if (action.ActionType == ActionType.WebMethod && action.Properties.Contains("Method") && String.Equals(action.Properties["Method"], "ListExportExcel", StringComparison.InvariantCultureIgnoreCase))
                {
                    // An action that already has any parameter or result, even an unrelated one,
                    // is not changed.
                    if (action.Parameters.Count == 0 && action.Results.Count == 0)
                    {
                        // Ensure we are executing an export to excel command without a any parameters/ results:
                        Mapping exportExcelParam = new Mapping();
                        // The mapping targets the "AllPages" parameter and takes its value as a
                        // data argument from "Sources", with the text "false".
                        exportExcelParam.TargetType = MappingTargetType.Parameter;
                        exportExcelParam.TargetID = "AllPages";
                        exportExcelParam.TargetName = "AllPages";
                        exportExcelParam.TargetDisplayName = "All Pages";
                        exportExcelParam.SourceType = MappingSourceType.DataArgument;
                        exportExcelParam.SourceID = "Sources";
                        exportExcelParam.SourceValue = "false";
                        action.Parameters.Add(exportExcelParam);
                    }
                }
            }
        }

        /// <summary>
        /// Same shape as version 23, but for data label controls in a Form or a View.
        /// </summary>
        void UpgradeToVersion26(IBaseNamedObject item)
        {
            Form form = item as Form;
            if (form != null)
            {
                // Add the expected property for all data label controls inside the form:
                AddDefaultSantiseHtmlPropertyToDataLabelControls(form.Controls);
            }

            View view = item as View;
            if (view != null)
            {
                // Add the expected property for all data label controls inside the view:
                AddDefaultSantiseHtmlPropertyToDataLabelControls(view.Controls);
            }
        }

        /// <summary>
        /// Only "DataLabel" controls, matched ignoring case, get "SanitizeHtml" set to "false", and
        /// only when the property is absent.
        /// </summary>
        void AddDefaultSantiseHtmlPropertyToDataLabelControls(ControlCollection controls)
        {
            // Add the expected property for all controls inside the view:
            foreach (Control control in controls)
            {
                if (string.Equals(control.Type, "DataLabel", StringComparison.OrdinalIgnoreCase))
                {
                    if (control.Properties.Get("SanitizeHtml") == null)
                        control.Properties.Set("SanitizeHtml", "false");
                }
            }
        }

        /// <summary>
        /// Only a View's top-level controls are examined; a Form passes through unchanged.
        /// </summary>
        void UpgradeToVersion27(IBaseNamedObject item)
        {
            View view = item as View;
            if (view != null)
                foreach (Control control in view.Controls)
                {
                    // A file control with ShowInformation exactly "false" loses its Width only
                    // when it is exactly "54px"; the value comparisons here are case-sensitive.
                    if (string.Equals(control.Type, "FilePostBack", StringComparison.OrdinalIgnoreCase))
                    {
                        // Remove custom width property if it is set to 54px:
                        Property showInformation = control.Properties.Get("ShowInformation");
                        // The IsNullOrEmpty check adds nothing beyond the equality test; a missing
                        // property or any other value keeps Width.
                        if (showInformation != null && !string.IsNullOrEmpty(showInformation.Value) && showInformation.Value == "false")
                        {
                            Property width = control.Properties.Get("Width");
                            if (width != null && !string.IsNullOrEmpty(width.Value) && width.Value == "54px")
                                control.Properties.Remove("Width");
                        }
                    }
                    else if (string.Equals(control.Type, "ImagePostBack", StringComparison.OrdinalIgnoreCase))
                    {
                        // Remove custom width property if it matches the calculated default width:
                        Property showInformation = control.Properties.Get("ShowInformation");
                        // For image controls, the same ShowInformation condition must hold before
                        // Width is looked at.
                        if (showInformation != null && !string.IsNullOrEmpty(showInformation.Value) && showInformation.Value == "false")
                        {
                            Property width = control.Properties.Get("Width");
                            if (width != null && !string.IsNullOrEmpty(width.Value))
                            {
                                Property thumbnailSize = control.Properties.Get("ThumbnailSize");
                                if (thumbnailSize != null && !string.IsNullOrEmpty(thumbnailSize.Value))
                                {
                                    // Width is removed only when it equals the width paired with
                                    // the thumbnail size, for example "medium" with "70px";
                                    // "medium" with "72px", or a size outside these five, keeps
                                    // its Width.
                                    if ((thumbnailSize.Value == "verysmall" && width.Value == "38px") ||
                                        (thumbnailSize.Value == "small" && width.Value == "54px") ||
                                        (thumbnailSize.Value == "medium" && width.Value == "70px") ||
                                        (thumbnailSize.Value == "large" && width.Value == "86px") ||
                                        (thumbnailSize.Value == "verylarge" && width.Value == "150px"))
                                    {
                                        control.Properties.Remove("Width");
                                    }
                                }
                                else if (width.Value == "54px")
                                {
                                    // With no thumbnail size set, "54px" is the width that gets
                                    // removed, the same value paired with "small" above.
                                    control.Properties.Remove("Width");
                                }
                            }
                        }
                    }
                }
        }

        /// <summary>
        /// Only a View's top-level file and image controls are passed on; a Form passes through
        /// unchanged.
        /// </summary>
        void UpgradeToVersion28(IBaseNamedObject item)
        {
            // Add default property "PlaceHolderText" to FilePostBack and ImagePostBack control types
            View view = item as View;
            if (view != null)
                foreach (Control control in view.Controls)
                {
                    // Both type names are matched ignoring case.
                    if (string.Equals(control.Type, "FilePostBack", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(control.Type, "ImagePostBack", StringComparison.OrdinalIgnoreCase))
                    {
                        ApplyDefaultWatermarkValue(control);
                    }
                }
        }

        /// <summary>
        /// Gives the control a "WatermarkText" property when it has none or its value is empty,
        /// using a text chosen by the control type.
        /// </summary>
        void ApplyDefaultWatermarkValue(Control control)
        {
            // A property that exists but is empty is treated the same as a missing one.
            Property property = control.Properties.Get("WatermarkText");
            if (property == null || string.IsNullOrEmpty(property.Value))
            {
                // A new Property is built and added, instead of the existing empty one being
                // edited.
                property = new Property();
                property.Name = "WatermarkText";
                // These type checks are case-sensitive, unlike the caller's, so a type spelled in
                // other casing gets a property whose Value is never set.
                if (control.Type == "FilePostBack")
                {
                    property.Value = "Click here to attach a file";
                }
                else if (control.Type == "ImagePostBack")
                {
                    property.Value = "Click here to attach an image";
                }
                control.Properties.Add(property);
            }
        }

        /// <summary>
        /// A version equal to Global.VERSION counts as valid; only a higher version fails.
        /// </summary>
        static bool IsVersionValid(int definitionVersion)
        {
            return definitionVersion <= Global.VERSION;
        }

        /// <summary>
        /// Reports whether any event of the view has the control as its source and the exact,
        /// case-sensitive name "Resolving". Only view.Events is searched, not state events.
        /// </summary>
        static bool HasResolvingEvent(View view, Control control)
        {
            if (view == null) throw new ArgumentNullException("view");
            if (control == null) throw new ArgumentNullException("control");

            foreach (Event e in view.Events)
            {
                if (e.SourceGuid == control.Guid && e.Name == "Resolving")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Any subform action that is not a reference and has a non-empty instance has that
        /// instance cleared, and the first such subform-to-instance pair for each subform is
        /// remembered. Every event, condition, action, parameter and result in the form that still
        /// pairs a remembered subform with its remembered instance is then cleared as well.
        /// </summary>
        static void ApplyTFS269276(Form form)
        {
            // Maps each subform Guid to the first non-empty instance Guid found for it.
            Dictionary<Guid, Guid> infectionVectors = new Dictionary<Guid, Guid>();

            //collect infection vestors and make infected elements states independent
            foreach (State state in form.States)
            {
                foreach (Event @event in state.Events)
                {
                    foreach (Handler handler in @event.Handlers)
                    {
                        foreach (Action action in handler.Actions)
                        {
                            if (action.ActionType == ActionType.InvokeSubform || action.ActionType == ActionType.ExecuteSubform)
                            {
                                if (!action.IsReference)
                                {
                                    // Compared against Guid.Empty so that actions without an
                                    // instance are left alone.
                                    Guid empty = Guid.Empty;

                                    if (!empty.Equals(action.InstanceGuid))
                                    {
                                        // When several non-reference subform actions use the same
                                        // subform, the first instance found is the one remembered.
                                        if (!infectionVectors.ContainsKey(action.SubFormGuid))
                                            infectionVectors.Add(action.SubFormGuid, action.InstanceGuid);
                                        // Cleared for every matching action, including those whose
                                        // subform was already in the map with a different
                                        // instance.
                                        action.InstanceGuid = Guid.Empty;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //See if there are infected elements
            if (infectionVectors.Count > 0)
            {
                // Used for both parameters and results. The source and target sides are checked
                // separately, and a side is cleared only when its instance equals the one
                // remembered for its subform.
                System.Action<Mapping, Dictionary<Guid, Guid>> action = (mapping, context) =>
                    {
                        if (mapping.SourceSubFormGuid != Guid.Empty)
                        {
                            if (context.ContainsKey(mapping.SourceSubFormGuid))
                            {
                                if (mapping.SourceInstanceGuid == context[mapping.SourceSubFormGuid])
                                    mapping.SourceInstanceGuid = Guid.Empty;
                            }
                        }

                        if (mapping.TargetSubFormGuid != Guid.Empty)
                        {
                            if (context.ContainsKey(mapping.TargetSubFormGuid))
                            {
                                if (mapping.TargetInstanceGuid == context[mapping.TargetSubFormGuid])
                                    mapping.TargetInstanceGuid = Guid.Empty;
                            }
                        }
                    };

                // The map is passed as Context; each callback looks up its subform Guid in its
                // second argument and clears the instance only on an exact match.
                UpdateDefinition<Dictionary<Guid, Guid>> definition = new UpdateDefinition<Dictionary<Guid, Guid>>()
                {
                    Context = infectionVectors,
                    ForEvent = (@event, infectionVectors_) =>
                        {
                            // An event with no subform, or with a subform not in the map, is
                            // skipped.
                            if (@event.SubFormGuid != Guid.Empty)
                            {
                                if (infectionVectors_.ContainsKey(@event.SubFormGuid))
                                {
                                    if (@event.InstanceGuid == infectionVectors_[@event.SubFormGuid])
                                        @event.InstanceGuid = Guid.Empty;
                                }
                            }
                        },
                    ForCondition = (condition, context) =>
                        {
                            if (condition.SubFormGuid != Guid.Empty)
                            {
                                if (context.ContainsKey(condition.SubFormGuid))
                                {
                                    if (condition.InstanceGuid == context[condition.SubFormGuid])
                                        condition.InstanceGuid = Guid.Empty;
                                }
                            }
                        },
                    ForAction = (action_, context) =>
                        {
                            // This also clears actions whose instance matches, such as reference
                            // actions that were skipped in the first pass.
                            if (action_.SubFormGuid != Guid.Empty)
                            {
                                if (context.ContainsKey(action_.SubFormGuid))
                                {
                                    if (action_.InstanceGuid == context[action_.SubFormGuid])
                                        action_.InstanceGuid = Guid.Empty;
                                }
                            }
                        },
                    ForParameter = action,
                    ForResult = action
                };


                // Runs only when the first pass cleared at least one instance, so the map is never
                // empty here.
                DefinitionUpdater.Apply(form, definition);
            }
        }

        
        /// <summary>
        /// Reads the static map filled by PopulateDataTypeControlTypes. The key is compared
        /// case-sensitively, and a name that is not present throws KeyNotFoundException.
        /// </summary>
        static string GetControlInitialDataType(string controlType)
        {
            return _controlTypeDataTypeInitialValue[controlType];
        }

        /// <summary>
        /// Returns null when the type has no properties XML and "Text" when the XML has no
        /// "DataType" prop. Otherwise it returns the text of the first "InitialValue" element after
        /// the "Prop" element whose ID attribute is "DataType". For example, a Prop with ID
        /// "DataType" followed by an InitialValue of "Number" gives "Number".
        /// </summary>
        static string GetControlInitialDataType(ControlTypeInfo controlType)
        {
            string dataType = null;

            //The expected data property is always under the properties so we don't need to validate the atribute
            if (!string.IsNullOrEmpty(controlType.Properties))
            {
                // The default used when the XML is present but no DataType prop is found.
                dataType = "Text";
                using (StringReader reader = new StringReader(controlType.Properties))
                    using (XmlReader xmlReader = new XmlTextReader(reader) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })
                    {
                        // When the XML has no "Prop" element, the reader ends up at the end of the
                        // input, the loop body finds no attributes, and "Text" is returned.
                        xmlReader.ReadToFollowing("Prop");

                        bool hasData = false;
                        // Each pass examines one "Prop" element; the loop ends once the value has
                        // been read or no further "Prop" follows.
                        do
                        {
                            if (xmlReader.HasAttributes)
                            {
                                xmlReader.MoveToFirstAttribute();

                                do
                                {
                                    // Both the attribute name and its value are compared
                                    // case-sensitively.
                                    if (xmlReader.Name == "ID" && xmlReader.Value == "DataType")
                                    {
                                        xmlReader.MoveToElement();
                                        // The reader moves from the Prop element to the next
                                        // "InitialValue" in document order and reads its text
                                        // content.
                                        xmlReader.ReadToFollowing("InitialValue");
                                        dataType = xmlReader.ReadElementString();
                                        hasData = true;
                                    }
                                } while (!hasData && xmlReader.MoveToNextAttribute());

                                // Moving back to the element lets the next ReadToFollowing search
                                // from the element instead of from one of its attributes.
                                if (!hasData)
                                    xmlReader.MoveToElement();
                            }

                        } while (!hasData && xmlReader.ReadToFollowing("Prop"));
                    }
            }

            // Null only when the control type carries no properties XML.
            return dataType;
        }

        /// <summary>
        /// Rebuilds the static map of control type name to initial data type from the server's
        /// control type list, using the shared connection. It must run before the string overload
        /// of GetControlInitialDataType is called.
        /// </summary>
        private void PopulateDataTypeControlTypes()
        {
            // A new map replaces any earlier one. It uses the default comparer, so lookups are
            // case-sensitive.
            _controlTypeDataTypeInitialValue = new Dictionary<string, string>();
            FormsManager manager = new FormsManager();
            manager.Connection = _connection;
            //Get a list of the default data
            foreach (ControlTypeInfo type in manager.GetControlTypes().ControlTypes)
            {
                // Add throws if the server lists the same type name twice; the value may be null
                // for a type without properties XML.
                _controlTypeDataTypeInitialValue.Add(type.Name, GetControlInitialDataType(type));
            }
        }
    }
}
