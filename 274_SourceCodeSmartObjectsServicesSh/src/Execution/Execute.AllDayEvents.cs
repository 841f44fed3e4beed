/*
 * Builds the rules that let an all-day checkbox on a generated calendar view switch which date
 * inputs are visible. The method first finds the start and end Calendar controls and the controls
 * named by their AssociatedControl property, then four more controls looked up by resource names.
 * It makes sure the view has an ID parameter and points the save button's existing OnClick ID data
 * mapping at it. It then builds one OnChange event on the all-day checkbox with four
 * condition-guarded handlers of isvisible actions, and adds that event to the view's base state
 * last.
 */
using System;
using System.Collections.Generic;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        /// <summary>
        /// Adds form events for all-day event.
        /// </summary>
        /// <param name="generatedView">The generated view.</param>
        /// <param name="viewSaveButtonGuid">The view save button control id.</param>
        /// <param name="allDayEventCheckBoxGuid">The all day event check box control id.</param>
        /// <param name="recurrenceCheckBoxGuid">The recurrence check box control id.</param>
        private void AddFormEventsForAllDayCalendarEvent(
            View generatedView,
            Guid viewSaveButtonGuid,
            Guid allDayEventCheckBoxGuid,
            Guid recurrenceCheckBoxGuid)
        {
            // All working locals are declared before the try so the finally block can clear the
            // reused builder references. viewOnClickEvent first holds the save button's OnClick
            // event and is later reassigned to the new OnChange event.
            Event viewOnClickEvent = null;
            Handler handler = null;
            LogicalExpression logicalExpression = null;
            SourceCode.Forms.Authoring.Eventing.Action action = null;
            // Guid.Empty means a control has not been found yet. If the scan finds no matching
            // calendar for a slot, its Guids stay empty and its Control variables stay null, and
            // the first action that reads Name from that control throws a NullReferenceException.
            Guid dateStartControlGuid = Guid.Empty;
            Guid dateEndControlGuid = Guid.Empty;
            Guid eventDateControlGuid = Guid.Empty;
            Guid eventDateTimeControlGuid = Guid.Empty;
            Guid endDateControlGuid = Guid.Empty;
            Guid endDateTimeControlGuid = Guid.Empty;
            // These hold the ids read from each calendar's AssociatedControl property. The third
            // and fourth handlers toggle those associated controls instead of the calendars.
            Guid dateStartSoGuid = Guid.Empty;
            Guid dateEndSoGuid = Guid.Empty;
            Control dateStartControl = null;
            Control dateEndControl = null;
            Control eventDateControl = null;
            Control eventDateTimeControl = null;
            Control endDateControl = null;
            Control endDateTimeControl = null;
            // The controls behind those AssociatedControl ids, fetched by Guid from the same view.
            Control originalDateStartControl = null;
            Control originalDateEndControl = null;
            // The try has no catch, so a failure below, such as an unparsable AssociatedControl
            // value, propagates to the caller after the finally block runs. The new event is added
            // only in the final statement, so after a failure it is not on the view. A save-button
            // mapping change already made stays in place.
            try
            {
                // Only Calendar-type controls that are bound to a field are used; other controls
                // are passed over.
                foreach (Control controlCalendar in generatedView.Controls)
                {
                    // Field is checked for null before the switch reads FieldName, so unbound
                    // calendars are skipped instead of throwing.
                    if (controlCalendar.Type.Equals("Calendar") &&
                        controlCalendar.Field != null)
                    {
                        // EventDate and StartDate fill the start slot, and EndDate and DueDate
                        // fill the end slot. If several calendars match one slot, each match
                        // overwrites the variables, so the last one in iteration order wins.
                        switch (controlCalendar.Field.FieldName)
                        {
                            case "EventDate":
                            case "StartDate":
                                // Guid.Parse throws a FormatException if AssociatedControl does
                                // not hold a Guid string. The parsed id is kept apart from the
                                // calendar's own Guid because each is used by different handlers.
                                dateStartSoGuid =
                                    Guid.Parse(controlCalendar.Properties["AssociatedControl"]);
                                // This is a read-only lookup by Guid in the collection being
                                // enumerated, so the foreach is not disturbed.
                                originalDateStartControl = generatedView.Controls[dateStartSoGuid];
                                // The calendar's own Guid and object are what the first two
                                // handlers hide and show.
                                dateStartControlGuid = controlCalendar.Guid;
                                dateStartControl = controlCalendar;
                                break;
                            case "EndDate":
                            case "DueDate":
                                // Same as the start slot: the associated id is parsed, its control
                                // is fetched, and the calendar itself is recorded.
                                dateEndSoGuid = Guid.Parse(controlCalendar.Properties["AssociatedControl"]);
                                originalDateEndControl = generatedView.Controls[dateEndSoGuid];
                                dateEndControlGuid = controlCalendar.Guid;
                                dateEndControl = controlCalendar;
                                break;
                        }
                    }
                }
                // These four controls are found by resource-defined names, not by field binding.
                // Each Guid is read at once, so if a lookup yields no control, the method fails
                // here before any event is built.
                eventDateControl =
                    generatedView.Controls[Resources.label_EventDateDateControlName];
                eventDateControlGuid = eventDateControl.Guid;
                eventDateTimeControl =
                    generatedView.Controls[Resources.label_EventDateTimeControlName];
                // The event date-time control is toggled only by the handlers that require the
                // recurrence checkbox.
                eventDateTimeControlGuid = eventDateTimeControl.Guid;
                endDateControl =
                    generatedView.Controls[Resources.label_EndDateDateControlName];
                // The end date control is the counterpart of the event date control and is shown
                // when the end calendar is hidden.
                endDateControlGuid = endDateControl.Guid;
                endDateTimeControl =
                    generatedView.Controls[Resources.label_EndtDateTimeControlName];
                endDateTimeControlGuid = endDateTimeControl.Guid;
                // A numeric ID view parameter with an empty default is added only when it is
                // missing, so repeated calls do not create a duplicate. The save-button mapping
                // below reads from this parameter.
                if (!generatedView.Parameters.Contains("ID"))
                {
                    generatedView.Parameters.Add(
                        "ID",
                        ParameterDataType.Number,
                        string.Empty);
                }
                // Reads the save button's standard OnClick event from the view's events, passing
                // false through unchanged. That event is edited in place and not re-added here.
                // The variable is reused afterwards for the new OnChange event.
                viewOnClickEvent = this.GetSmartFormsEvent(
                    generatedView.Events,
                    EventType.Standard,
                    EventSourceType.Control,
                    "OnClick",
                    viewSaveButtonGuid,
                    false);
                // Only the first action of the first handler is inspected. The save event must
                // therefore have at least one handler holding at least one action.
                foreach (Mapping mapping in viewOnClickEvent.Handlers[0].Actions[0].Parameters)
                {
                    // A mapping qualifies only if it writes to data and its target id is ID.
                    // Mappings to control properties or other fields are left alone.
                    if (mapping.TargetType.Equals(MappingTargetType.Data) &&
                        mapping.TargetID.Equals("ID"))
                    {
                        // Redirects the ID value to come from the view's ID parameter. If no such
                        // mapping exists, the save event keeps its original mappings.
                        mapping.SourceType = MappingSourceType.ViewParameter;
                        mapping.SourceID = "ID";
                        // Stopping at the first match means any later ID mapping keeps its
                        // original source.
                        break;
                    }
                }
                // Creates the OnChange event for the all-day checkbox. ViewID carries the view's
                // Guid, name and display name; RuleFriendlyName carries the resource label for the
                // rule; Location carries the view's display name. The event is only built here and
                // is attached to the view at the end.
                viewOnClickEvent = this.CreateEvent(
                    EventType.Standard,
                    allDayEventCheckBoxGuid,
                    EventSourceType.Control,
                    Guid.Empty,
                    "OnChange",
                    new List<Property>
                {
                    new Property(
                        "ViewID",
                        generatedView.Guid.ToString(),
                        generatedView.Name,
                        generatedView.DisplayName),
                    new Property(
                        "RuleFriendlyName",
                        Resources.label_WhenAllDayEventCheckBoxIsChanged),
                    new Property("Location", generatedView.DisplayName)
                },
                    string.Empty);
                // First handler: recurrence checkbox unchecked and all-day checkbox checked. It
                // hides both calendars and shows the two resource-named date controls in their
                // place.
                handler =
                    this.CreateHandler(
                        HandlerType.And,
                        new Property("Location", "control"));
                // Both Equals clauses sit under one And, comparing each checkbox's boolean value
                // to a text literal. Example: with recurrence unchecked and all-day just ticked,
                // both clauses hold and this handler runs. The second handler fails on its
                // all-day=false clause, and the last two fail on recurrence=true.
                logicalExpression =
                    this.CreateLogicalExpression(
                        string.Concat(
                            "<And><Equals><Item SourceType=\"Control\" SourceID=\"",
                            recurrenceCheckBoxGuid.ToString(),
                            "\" DataType=\"boolean\" /><Item SourceType=\"Value\" DataType=\"Text\"><SourceValue xml:space=\"preserve\">false</SourceValue>",
                            "</Item></Equals><Equals><Item SourceType=\"Control\" SourceID=\"",
                            allDayEventCheckBoxGuid.ToString(),
                            "\" DataType=\"boolean\" /><Item SourceType=\"Value\" DataType=\"Text\"><SourceValue xml:space=\"preserve\">true</SourceValue>",
                            "</Item></Equals></And>"));
                // Wraps the expression as an AdvancedCondition, which is this handler's only
                // condition.
                handler.Conditions.Add(
                    this.CreateCondition(
                        new List<Property>
                {
                    new Property("Location", "Control"),
                    new Property("Name", "AdvancedCondition")
                },
                        logicalExpression));
                // Hides the start Calendar control found in the scan. Every action here is
                // asynchronous and targets one control of this view through ViewID and ControlID.
                action = this.CreateAction(
                    ActionType.View,
                    ActionExecutionType.Asynchronous,
                    Guid.Empty,
                    new List<Property>
                {
                    new Property("Location", "View"),
                    new Property(
                        "ViewID",
                        generatedView.Guid.ToString(),
                        generatedView.Name,
                        generatedView.DisplayName),
                    new Property(
                        "ControlID",
                        dateStartControlGuid.ToString(),
                        dateStartControl.Name,
                        dateStartControl.DisplayName)
                },
                    string.Empty);
                // Writes the string literal false into the control property isvisible. Hide and
                // show actions differ only in this literal.
                action.Parameters.Add(
                    this.CreateMapping(
                        Guid.Empty,
                        string.Empty,
                        MappingSourceType.StringLiteral,
                        Guid.Empty,
                        string.Empty,
                        Guid.Empty,
                        "isvisible",
                        MappingTargetType.ControlProperty,
                        Guid.Empty,
                        string.Empty,
                        false,
                        "false",
                        string.Empty));
                // This handler's actions go in this order: start calendar, event date control, end
                // calendar, end date control.
                handler.Actions.Add(action);
                // Shows the event date control that stands in for the start calendar while all-day
                // is on.
                action = this.CreateAction(
                    ActionType.View,
                    ActionExecutionType.Asynchronous,
                    Guid.Empty,
                    new List<Property>
                {
                    new Property("Location", "View"),
                    new Property(
                        "ViewID",
                        generatedView.Guid.ToString(),
                        generatedView.Name,
                        generatedView.DisplayName),
                    new Property(
                        "ControlID",
                        eventDateControlGuid.ToString(),
                        eventDateControl.Name,
                        eventDateControl.DisplayName)
                },
                    string.Empty);
                action.Parameters.Add(
                    this.CreateMapping(
                        Guid.Empty,
                        string.Empty,
                        MappingSourceType.StringLiteral,
                        Guid.Empty,
                        string.Empty,
                        Guid.Empty,
                        "isvisible",
                        MappingTargetType.ControlProperty,
                        Guid.Empty,
                        string.Empty,
                        false,
                        "true",
                        string.Empty));
                handler.Actions.Add(action);
                // Hides the end Calendar control found in the scan.
                action = this.CreateAction(
                    ActionType.View,
                    ActionExecutionType.Asynchronous,
                    Guid.Empty,
                    new List<Property>
                {
                    new Property("Location", "View"),
                    new Property(
                        "ViewID",
                        generatedView.Guid.ToString(),
                        generatedView.Name,
                        generatedView.DisplayName),
                    new Property(
                        "ControlID",
                        dateEndControlGuid.ToString(),
                        dateEndControl.Name,
                        dateEndControl.DisplayName)
                },
                    string.Empty);
                action.Parameters.Add(
                    this.CreateMapping(
                        Guid.Empty,
                        string.Empty,
                        MappingSourceType.StringLiteral,
                        Guid.Empty,
                        string.Empty,
                        Guid.Empty,
                        "isvisible",
                        MappingTargetType.ControlProperty,
                        Guid.Empty,
                        string.Empty,
                        false,
                        "false",
                        string.Empty));
                handler.Actions.Add(action);
                // Shows the end date control that stands in for the end calendar.
                action = this.CreateAction(
                    ActionType.View,
                    ActionExecutionType.Asynchronous,
                    Guid.Empty,
                    new List<Property>
                {
                    new Property("Location", "View"),
                    new Property(
                        "ViewID",
                        generatedView.Guid.ToString(),
                        generatedView.Name,
                        generatedView.DisplayName),
                    new Property(
                        "ControlID",
                        endDateControlGuid.ToString(),
                        endDateControl.Name,
                        endDateControl.DisplayName)
                },
                    string.Empty);
                action.Parameters.Add(
                    this.CreateMapping(
                        Guid.Empty,
                        string.Empty,
                        MappingSourceType.StringLiteral,
                        Guid.Empty,
                        string.Empty,
                        Guid.Empty,
                        "isvisible",
                        MappingTargetType.ControlProperty,
                        Guid.Empty,
                        string.Empty,
                        false,
                        "true",
                        string.Empty));
                handler.Actions.Add(action);
                // Attaches the finished first handler to the OnChange event; handlers are appended
                // in the order they are built.
                viewOnClickEvent.Handlers.Add(handler);
                // Second handler: recurrence unchecked and all-day unchecked. It reverses the
                // first handler's four visibility changes, so unticking all-day brings the
                // calendars back.
                handler =
                    this.CreateHandler(
                        HandlerType.And,
                        new Property("Location", "control"));
                // Same expression as the first handler except all-day must be false, so for a
                // given checkbox state at most one of the first two handlers matches.
                logicalExpression =
                    this.CreateLogicalExpression(
                        string.Concat(
                            "<And><Equals><Item SourceType=\"Control\" SourceID=\"",
                            recurrenceCheckBoxGuid.ToString(),
                            "\" DataType=\"boolean\" /><Item SourceType=\"Value\" DataType=\"Text\"><SourceValue xml:space=\"preserve\">false</SourceValue>",
                            "</Item></Equals><Equals><Item SourceType=\"Control\" SourceID=\"",
                            allDayEventCheckBoxGuid.ToString(),
                            "\" DataType=\"boolean\" /><Item SourceType=\"Value\" DataType=\"Text\"><SourceValue xml:space=\"preserve\">false</SourceValue>",
                            "</Item></Equals></And>"));
                handler.Conditions.Add(
                    this.CreateCondition(
                        new List<Property>
                {
                    new Property("Location", "Control"),
                    new Property("Name", "AdvancedCondition")
                },
                        logicalExpression));
                // Shows the start calendar again.
                action = this.CreateAction(
                    ActionType.View,
                    ActionExecutionType.Asynchronous,
                    Guid.Empty,
                    new List<Property>
                {
                    new Property("Location", "View"),
                    new Property(
                        "ViewID",
                        generatedView.Guid.ToString(),
                        generatedView.Name,
                        generatedView.DisplayName),
                    new Property(
                        "ControlID",
                        dateStartControlGuid.ToString(),
                        dateStartControl.Name,
                        dateStartControl.DisplayName)
                },
                    string.Empty);
                // The literal true makes the start calendar visible.
                action.Parameters.Add(
                    this.CreateMapping(
                        Guid.Empty,
                        string.Empty,
                        MappingSourceType.StringLiteral,
                        Guid.Empty,
                        string.Empty,
                        Guid.Empty,
                        "isvisible",
                        MappingTargetType.ControlProperty,
                        Guid.Empty,
                        string.Empty,
                        false,
                        "true",
                        string.Empty));
                handler.Actions.Add(action);
                // Hides the event date control again.
                action = this.CreateAction(
                    ActionType.View,
                    ActionExecutionType.Asynchronous,
                    Guid.Empty,
                    new List<Property>
                {
                    new Property("Location", "View"),
                    new Property(
                        "ViewID",
                        generatedView.Guid.ToString(),
                        generatedView.Name,
                        generatedView.DisplayName),
                    new Property(
                        "ControlID",
                        eventDateControlGuid.ToString(),
                        eventDateControl.Name,
                        eventDateControl.DisplayName)
                },
                    string.Empty);
                // The literal false hides the event date control.
                action.Parameters.Add(
                    this.CreateMapping(
                        Guid.Empty,
                        string.Empty,
                        MappingSourceType.StringLiteral,
                        Guid.Empty,
                        string.Empty,
                        Guid.Empty,
                        "isvisible",
                        MappingTargetType.ControlProperty,
                        Guid.Empty,
                        string.Empty,
                        false,
                        "false",
                        string.Empty));
                handler.Actions.Add(action);
                // Shows the end calendar again.
                action = this.CreateAction(
                    ActionType.View,
                    ActionExecutionType.Asynchronous,
                    Guid.Empty,
                    new List<Property>
                {
                    new Property("Location", "View"),
                    new Property(
                        "ViewID",
                        generatedView.Guid.ToString(),
                        generatedView.Name,
                        generatedView.DisplayName),
                    new Property(
                        "ControlID",
                        dateEndControlGuid.ToString(),
                        dateEndControl.Name,
                        dateEndControl.DisplayName)
                },
                    string.Empty);
                action.Parameters.Add(
                    this.CreateMapping(
                        Guid.Empty,
                        string.Empty,
                        MappingSourceType.StringLiteral,
                        Guid.Empty,
                        string.Empty,
                        Guid.Empty,
                        "isvisible",
                        MappingTargetType.ControlProperty,
                        Guid.Empty,
                        string.Empty,
                        false,
                        "true",
                        string.Empty));
                handler.Actions.Add(action);
                // Hides the end date control again.
                action = this.CreateAction(
                    ActionType.View,
                    ActionExecutionType.Asynchronous,
                    Guid.Empty,
                    new List<Property>
                {
                    new Property("Location", "View"),
                    new Property(
                        "ViewID",
                        generatedView.Guid.ToString(),
                        generatedView.Name,
                        generatedView.DisplayName),
                    new Property(
                        "ControlID",
                        endDateControlGuid.ToString(),
                        endDateControl.Name,
                        endDateControl.DisplayName)
                },
                    string.Empty);
                action.Parameters.Add(
                    this.CreateMapping(
                        Guid.Empty,
                        string.Empty,
                        MappingSourceType.StringLiteral,
                        Guid.Empty,
                        string.Empty,
                        Guid.Empty,
                        "isvisible",
                        MappingTargetType.ControlProperty,
                        Guid.Empty,
                        string.Empty,
                        false,
                        "false",
                        string.Empty));
                handler.Actions.Add(action);
                // Attaches the second handler.
                viewOnClickEvent.Handlers.Add(handler);
                // Third handler: recurrence checkbox visible and checked, and all-day checked. It
                // leaves the calendars and date controls alone and hides the associated controls
                // and the two date-time controls.
                handler =
                    this.CreateHandler(
                        HandlerType.And,
                        new Property("Location", "control"));
                // The inner And reads the recurrence checkbox's IsVisible property as text
                // (SourceType ControlProperty, with the checkbox Guid as SourcePath) and its
                // checked value. The outer And adds all-day true. If the recurrence box is checked
                // but hidden, this handler and the fourth fail, and the first two need it
                // unchecked, so no handler acts.
                logicalExpression =
                    this.CreateLogicalExpression(
                        string.Concat(
                            "<And><And><Equals><Item SourceType=\"ControlProperty\" SourceID=\"IsVisible\" SourcePath=\"",
                            recurrenceCheckBoxGuid.ToString(),
                            "\" DataType=\"text\" /><Item SourceType=\"Value\" DataType=\"Text\"><SourceValue xml:space=\"preserve\">true",
                            "</SourceValue></Item></Equals><Equals><Item SourceType=\"Control\" SourceID=\"",
                            recurrenceCheckBoxGuid.ToString(),
                            "\" DataType=\"boolean\" /><Item SourceType=\"Value\" DataType=\"Text\"><SourceValue xml:space=\"preserve\">true",
                            "</SourceValue></Item></Equals></And><Equals><Item SourceType=\"Control\" SourceID=\"",
                            allDayEventCheckBoxGuid.ToString(),
                            "\" DataType=\"boolean\" /><Item SourceType=\"Value\" DataType=\"Text\"><SourceValue xml:space=\"preserve\">true",
                            "</SourceValue></Item></Equals></And>"));
                handler.Conditions.Add(
                    this.CreateCondition(
                        new List<Property>
                {
                    new Property("Location", "Control"),
                    new Property("Name", "AdvancedCondition")
                },
                        logicalExpression));
                // Hides the control named by the start calendar's AssociatedControl property.
                // ControlID uses dateStartSoGuid with that control's name, so
                // originalDateStartControl must have been found.
                action = this.CreateAction(
                    ActionType.View,
                    ActionExecutionType.Asynchronous,
                    Guid.Empty,
                    new List<Property>
                {
                    new Property("Location", "View"),
                    new Property(
                        "ViewID",
                        generatedView.Guid.ToString(),
                        generatedView.Name,
                        generatedView.DisplayName),
                    new Property(
                        "ControlID",
                        dateStartSoGuid.ToString(),
                        originalDateStartControl.Name,
                        originalDateStartControl.DisplayName)
                },
                    string.Empty);
                // The literal false hides the associated start control.
                action.Parameters.Add(
                    this.CreateMapping(
                        Guid.Empty,
                        string.Empty,
                        MappingSourceType.StringLiteral,
                        Guid.Empty,
                        string.Empty,
                        Guid.Empty,
                        "isvisible",
                        MappingTargetType.ControlProperty,
                        Guid.Empty,
                        string.Empty,
                        false,
                        "false",
                        string.Empty));
                handler.Actions.Add(action);
                // Hides the control named by the end calendar's AssociatedControl property.
                action = this.CreateAction(
                    ActionType.View,
                    ActionExecutionType.Asynchronous,
                    Guid.Empty,
                    new List<Property>
                {
                    new Property("Location", "View"),
                    new Property(
                        "ViewID",
                        generatedView.Guid.ToString(),
                        generatedView.Name,
                        generatedView.DisplayName),
                    new Property(
                        "ControlID",
                        dateEndSoGuid.ToString(),
                        originalDateEndControl.Name,
                        originalDateEndControl.DisplayName)
                },
                    string.Empty);
                action.Parameters.Add(
                    this.CreateMapping(
                        Guid.Empty,
                        string.Empty,
                        MappingSourceType.StringLiteral,
                        Guid.Empty,
                        string.Empty,
                        Guid.Empty,
                        "isvisible",
                        MappingTargetType.ControlProperty,
                        Guid.Empty,
                        string.Empty,
                        false,
                        "false",
                        string.Empty));
                handler.Actions.Add(action);
                // Hides the event date-time control found by its resource name.
                action = this.CreateAction(
                    ActionType.View,
                    ActionExecutionType.Asynchronous,
                    Guid.Empty,
                    new List<Property>
                {
                    new Property("Location", "View"),
                    new Property(
                        "ViewID",
                        generatedView.Guid.ToString(),
                        generatedView.Name,
                        generatedView.DisplayName),
                    new Property(
                        "ControlID",
                        eventDateTimeControlGuid.ToString(),
                        eventDateTimeControl.Name,
                        eventDateTimeControl.DisplayName)
                },
                    string.Empty);
                action.Parameters.Add(
                    this.CreateMapping(
                        Guid.Empty,
                        string.Empty,
                        MappingSourceType.StringLiteral,
                        Guid.Empty,
                        string.Empty,
                        Guid.Empty,
                        "isvisible",
                        MappingTargetType.ControlProperty,
                        Guid.Empty,
                        string.Empty,
                        false,
                        "false",
                        string.Empty));
                handler.Actions.Add(action);
                // Hides the end date-time control found by its resource name.
                action = this.CreateAction(
                    ActionType.View,
                    ActionExecutionType.Asynchronous,
                    Guid.Empty,
                    new List<Property>
                {
                    new Property("Location", "View"),
                    new Property(
                        "ViewID",
                        generatedView.Guid.ToString(),
                        generatedView.Name,
                        generatedView.DisplayName),
                    new Property(
                        "ControlID",
                        endDateTimeControlGuid.ToString(),
                        endDateTimeControl.Name,
                        endDateTimeControl.DisplayName)
                },
                    string.Empty);
                action.Parameters.Add(
                    this.CreateMapping(
                        Guid.Empty,
                        string.Empty,
                        MappingSourceType.StringLiteral,
                        Guid.Empty,
                        string.Empty,
                        Guid.Empty,
                        "isvisible",
                        MappingTargetType.ControlProperty,
                        Guid.Empty,
                        string.Empty,
                        false,
                        "false",
                        string.Empty));
                handler.Actions.Add(action);
                // Attaches the third handler.
                viewOnClickEvent.Handlers.Add(handler);
                // Fourth handler: recurrence checkbox visible and checked, all-day unchecked. It
                // shows the same four controls that the third handler hides.
                handler =
                    this.CreateHandler(
                        HandlerType.And,
                        new Property("Location", "control"));
                // Same expression as the third handler except the all-day literal is false, so the
                // third and fourth handlers never both match.
                logicalExpression =
                    this.CreateLogicalExpression(
                        string.Concat(
                            "<And><And><Equals><Item SourceType=\"ControlProperty\" SourceID=\"IsVisible\" SourcePath=\"",
                            recurrenceCheckBoxGuid.ToString(),
                            "\" DataType=\"text\" /><Item SourceType=\"Value\" DataType=\"Text\"><SourceValue xml:space=\"preserve\">true",
                            "</SourceValue></Item></Equals><Equals><Item SourceType=\"Control\" SourceID=\"",
                            recurrenceCheckBoxGuid.ToString(),
                            "\" DataType=\"boolean\" /><Item SourceType=\"Value\" DataType=\"Text\"><SourceValue xml:space=\"preserve\">true",
                            "</SourceValue></Item></Equals></And><Equals><Item SourceType=\"Control\" SourceID=\"",
                            allDayEventCheckBoxGuid.ToString(),
                            "\" DataType=\"boolean\" /><Item SourceType=\"Value\" DataType=\"Text\"><SourceValue xml:space=\"preserve\">false",
                            "</SourceValue></Item></Equals></And>"));
                handler.Conditions.Add(
                    this.CreateCondition(
                        new List<Property>
                {
                    new Property("Location", "Control"),
                    new Property("Name", "AdvancedCondition")
                },
                        logicalExpression));
                // Shows the associated start control again.
                action = this.CreateAction(
                    ActionType.View,
                    ActionExecutionType.Asynchronous,
                    Guid.Empty,
                    new List<Property>
                {
                    new Property("Location", "View"),
                    new Property(
                        "ViewID",
                        generatedView.Guid.ToString(),
                        generatedView.Name,
                        generatedView.DisplayName),
                    new Property(
                        "ControlID",
                        dateStartSoGuid.ToString(),
                        originalDateStartControl.Name,
                        originalDateStartControl.DisplayName)
                },
                    string.Empty);
                action.Parameters.Add(
                    this.CreateMapping(
                        Guid.Empty,
                        string.Empty,
                        MappingSourceType.StringLiteral,
                        Guid.Empty,
                        string.Empty,
                        Guid.Empty,
                        "isvisible",
                        MappingTargetType.ControlProperty,
                        Guid.Empty,
                        string.Empty,
                        false,
                        "true",
                        string.Empty));
                handler.Actions.Add(action);
                // Shows the associated end control again.
                action = this.CreateAction(
                    ActionType.View,
                    ActionExecutionType.Asynchronous,
                    Guid.Empty,
                    new List<Property>
                {
                    new Property("Location", "View"),
                    new Property(
                        "ViewID",
                        generatedView.Guid.ToString(),
                        generatedView.Name,
                        generatedView.DisplayName),
                    new Property(
                        "ControlID",
                        dateEndSoGuid.ToString(),
                        originalDateEndControl.Name,
                        originalDateEndControl.DisplayName)
                },
                    string.Empty);
                action.Parameters.Add(
                    this.CreateMapping(
                        Guid.Empty,
                        string.Empty,
                        MappingSourceType.StringLiteral,
                        Guid.Empty,
                        string.Empty,
                        Guid.Empty,
                        "isvisible",
                        MappingTargetType.ControlProperty,
                        Guid.Empty,
                        string.Empty,
                        false,
                        "true",
                        string.Empty));
                handler.Actions.Add(action);
                // Shows the event date-time control again.
                action = this.CreateAction(
                    ActionType.View,
                    ActionExecutionType.Asynchronous,
                    Guid.Empty,
                    new List<Property>
                {
                    new Property("Location", "View"),
                    new Property(
                        "ViewID",
                        generatedView.Guid.ToString(),
                        generatedView.Name,
                        generatedView.DisplayName),
                    new Property(
                        "ControlID",
                        eventDateTimeControlGuid.ToString(),
                        eventDateTimeControl.Name,
                        eventDateTimeControl.DisplayName)
                },
                    string.Empty);
                action.Parameters.Add(
                    this.CreateMapping(
                        Guid.Empty,
                        string.Empty,
                        MappingSourceType.StringLiteral,
                        Guid.Empty,
                        string.Empty,
                        Guid.Empty,
                        "isvisible",
                        MappingTargetType.ControlProperty,
                        Guid.Empty,
                        string.Empty,
                        false,
                        "true",
                        string.Empty));
                handler.Actions.Add(action);
                // Shows the end date-time control again.
                action = this.CreateAction(
                    ActionType.View,
                    ActionExecutionType.Asynchronous,
                    Guid.Empty,
                    new List<Property>
                {
                    new Property("Location", "View"),
                    new Property(
                        "ViewID",
                        generatedView.Guid.ToString(),
                        generatedView.Name,
                        generatedView.DisplayName),
                    new Property(
                        "ControlID",
                        endDateTimeControlGuid.ToString(),
                        endDateTimeControl.Name,
                        endDateTimeControl.DisplayName)
                },
                    string.Empty);
                action.Parameters.Add(
                    this.CreateMapping(
                        Guid.Empty,
                        string.Empty,
                        MappingSourceType.StringLiteral,
                        Guid.Empty,
                        string.Empty,
                        Guid.Empty,
                        "isvisible",
                        MappingTargetType.ControlProperty,
                        Guid.Empty,
                        string.Empty,
                        false,
                        "true",
                        string.Empty));
                handler.Actions.Add(action);
                // Attaches the fourth and last handler, giving the OnChange event four handlers.
                viewOnClickEvent.Handlers.Add(handler);
                // Adds the OnChange event to the view's base state, not to generatedView.Events
                // where the save event was read. This is the last step, so any earlier exception
                // leaves the view without the new event.
                generatedView.BaseState.Events.Add(viewOnClickEvent);
            }
            finally
            {
                // Clears the reused builder references whether the method succeeded or threw.
                // Objects already attached to the view stay reachable through it.
                viewOnClickEvent = null;
                handler = null;
                logicalExpression = null;
                action = null;
            }
        }
    }
}
