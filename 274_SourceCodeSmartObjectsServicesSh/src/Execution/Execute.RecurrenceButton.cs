/*
 * Adds two rules to a generated form view so that a recurrence button opens a calendar recurrence
 * subview and the subview's result flows back. On click, an OpenView action passes the view's
 * recurrence text area, recurrence check box and start and end date calendars into parameters of
 * the subview. When that subview closes, an action on the generated view copies the subview's
 * return value text box and start date calendar back into the recurrence text area and the start
 * date calendar. One parameter Guid, created per call, ties the opened subview instance to its
 * Closed event and to the mappings of both rules.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    using System;
    using System.Collections.Generic;
    using SourceCode.Forms.Authoring;
    using SourceCode.Forms.Authoring.Eventing;
    using Action = SourceCode.Forms.Authoring.Eventing.Action;
    using Properties = SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;

    public partial class Execute
    {
        /// <summary>
        /// The recurrence controls and subview come in as Guids, but the start and end date
        /// calendars are not passed in; they are found on the view by the field each one is bound
        /// to.
        /// </summary>
        private void AddRecurrenceButtonEvents(View generatedView, Guid setRecurrenceButtonGuid, Guid recurrenceDataTextAreaGuid, System.Guid recurrenceCheckBoxGuid, System.Guid calendarRecurrenceViewGuid, System.Guid calendarRecurrenceViewStartDateCalendarGuid, System.Guid calendarRecurrenceViewReturnValueTextBoxGuid)
        {
            SourceCode.Forms.Authoring.Eventing.Event event1 = null;
            SourceCode.Forms.Authoring.Eventing.Handler handler = null;
            SourceCode.Forms.Authoring.Eventing.Action action = null;
            // These stay Guid.Empty when no matching calendar exists, and the mappings below are
            // still built from that empty Guid's string.
            Guid guid = Guid.Empty;
            Guid guid2 = Guid.Empty;
            // Used as the OpenView action's instance id, as the target of the outgoing mappings
            // and as the source of the Closed event and its mappings, so the return rule only
            // reacts to the subview opened here.
            Guid parameterGuid = Guid.NewGuid();

            try
            {
                // Find the two fields on this form we will use to populate the recurrence form from the item details
                foreach (SourceCode.Forms.Authoring.Control control in generatedView.Controls)
                {
                    // Only Calendar controls bound to a field are considered; if several share a
                    // matching field name, the last one in the Controls collection wins.
                    if (control.Type.Equals("Calendar") && control.Field != null)
                    {
                        switch (control.Field.FieldName)
                        {
                            // Either field name counts as the start date, and either EndDate or
                            // DueDate counts as the end date.
                            case "EventDate":
                            case "StartDate":
                                guid = control.Guid;
                                break;
                            case "EndDate":
                            case "DueDate":
                                guid2 = control.Guid;
                                break;
                        }
                    }
                }

                #region Recurrence Button Event

                // The click is raised by the button itself (EventSourceType.Self), so no source
                // instance Guid is needed.
                event1 = CreateEvent(
                    SourceCode.Forms.Authoring.Eventing.EventType.General,
                    setRecurrenceButtonGuid,
                    EventSourceType.Self,
                    Guid.Empty,
                    "OnClick",
                    new List<Property> {
                        new Property("ViewID", generatedView.Guid.ToString(), generatedView.Name, generatedView.DisplayName),
                        new Property("RuleFriendlyName", Properties.Resources.label_WhenRecurrenceButtonIsClickedRuleName),
                        new Property("Location", generatedView.DisplayName)
                    },
                    string.Empty);

                handler = CreateHandler(HandlerType.Local, new Property("Location", "control"));

                // Opens the subview synchronously in a fixed 700 by 470 pixel subform, with
                // parameterGuid as the instance its parameters are mapped to.
                action = CreateAction(
                    ActionType.OpenView,
                    ActionExecutionType.Synchronous,
                    parameterGuid,
                    new List<Property> { 
                        new Property("Heading", Properties.Resources.label_RecurrenceSubViewHeading), 
                        new Property("SubformWidth", "700px"),
                        new Property("SubformHeight", "470px"),
                        new Property("Location", "Control"),
                        new Property("ViewID", calendarRecurrenceViewGuid.ToString())
                        },
                    string.Empty);

                // Each mapping reads a form field on this view by its Guid string and writes it to
                // a named parameter of the subview instance identified by parameterGuid.
                action.Parameters.Add(CreateMapping(
                    Guid.Empty,
                    recurrenceDataTextAreaGuid.ToString(),
                    MappingSourceType.FormField,
                    Guid.Empty,
                    string.Empty,
                    parameterGuid,
                    "RecurrenceXml",
                    MappingTargetType.Parameter,
                    Guid.Empty,
                    string.Empty,
                    false,
                    string.Empty,
                    string.Empty));

                action.Parameters.Add(CreateMapping(
                    Guid.Empty,
                    recurrenceCheckBoxGuid.ToString(),
                    MappingSourceType.FormField,
                    Guid.Empty,
                    string.Empty,
                    parameterGuid,
                    "Recurrence",
                    MappingTargetType.Parameter,
                    Guid.Empty,
                    string.Empty,
                    false,
                    string.Empty,
                    string.Empty));

                // If no EventDate or StartDate calendar was found, this maps from the empty Guid's
                // string rather than from a real control.
                action.Parameters.Add(CreateMapping(
                    Guid.Empty,
                    guid.ToString(),
                    MappingSourceType.FormField,
                    Guid.Empty,
                    string.Empty,
                    parameterGuid,
                    "StartDate",
                    MappingTargetType.Parameter,
                    Guid.Empty,
                    string.Empty,
                    false,
                    string.Empty,
                    string.Empty));

                // The end date is only sent into the subview; the return rule below never writes
                // it back.
                action.Parameters.Add(CreateMapping(
                        Guid.Empty,
                        guid2.ToString(),
                        MappingSourceType.FormField,
                        Guid.Empty,
                        string.Empty,
                        parameterGuid,
                        "EndDate",
                        MappingTargetType.Parameter,
                        Guid.Empty,
                        string.Empty,
                        false,
                        string.Empty,
                        string.Empty));

                // The action must be in the handler and the handler in the event before the event
                // is added to the view's base state, which is where the rule takes effect.
                handler.Actions.Add(action);
                event1.Handlers.Add(handler);
                generatedView.BaseState.Events.Add(event1);

                #endregion

                #region Recurrence View Closed Event

                // Raised by the subview (EventSourceType.View) with parameterGuid as its source
                // instance, so it matches the instance opened by the click rule.
                event1 = CreateEvent(
                   SourceCode.Forms.Authoring.Eventing.EventType.General,
                   calendarRecurrenceViewGuid,
                   EventSourceType.View,
                   parameterGuid,
                   "Closed",
                   new List<Property> { 
                        new Property("ViewID", calendarRecurrenceViewGuid.ToString()),
                        new Property("RuleFriendlyName", Properties.Resources.label_WhenK2CalendarRecurrenceViewSubviewHasClosedRuleName),
                        new Property("Location", string.Format(Properties.Resources.label_K2CalendarRecurrenceViewWhenButtonIsClicked, Properties.Resources.label_RecurrenceButtonName))
                    },
                   string.Empty);

                // This handler's Location is "view", while the click rule's handler uses
                // "control".
                handler = CreateHandler(HandlerType.Local, new Property("Location", "view"));


                // Runs against the generated view itself, identified by its Guid, name and display
                // name, with no instance Guid.
                action = CreateAction(
                    ActionType.Execute_Method,
                    ActionExecutionType.Synchronous,
                    Guid.Empty,
                    new List<Property> {
                        new Property("Location", "View"), 
                        new Property("ViewID", generatedView.Guid.ToString(), generatedView.Name, generatedView.DisplayName) 
                    },
                    string.Empty);

                // The mappings now run the other way: the source is a control in the subview
                // instance and the target is a field on this view. For example, the subview's
                // return value text box fills the recurrence data text area.
                action.Parameters.Add(CreateMapping(
                    parameterGuid,
                    calendarRecurrenceViewReturnValueTextBoxGuid.ToString(),
                    MappingSourceType.FormField,
                    Guid.Empty,
                    string.Empty,
                    Guid.Empty,
                    recurrenceDataTextAreaGuid.ToString(),
                    MappingTargetType.FormField,
                    Guid.Empty,
                    string.Empty,
                    false,
                    string.Empty,
                    string.Empty));

                 // The subview's start date calendar is written back to the start calendar found
                 // earlier, or to the empty Guid's string when none was found.
                 action.Parameters.Add(CreateMapping(
                        parameterGuid,
                        calendarRecurrenceViewStartDateCalendarGuid.ToString(),
                        MappingSourceType.FormField,
                        Guid.Empty,
                        string.Empty,
                        Guid.Empty,
                        guid.ToString(),
                        MappingTargetType.FormField,
                        Guid.Empty,
                        string.Empty,
                        false,
                        string.Empty,
                        string.Empty));

                handler.Actions.Add(action);
                event1.Handlers.Add(handler);
                generatedView.BaseState.Events.Add(event1);

                #endregion

            }
            finally
            {
                // Only the local references are cleared here. An exception still propagates, and
                // if it is thrown after the click event was added, that event stays on the view
                // without the closed rule.
                event1 = null;
                handler = null;
                action = null;
            }

        }
    }
}
