/*
 * Builds the rules that show and hide controls on a generated edit view with recurrence controls.
 * It scans the view's controls for the start/event-date calendar, the end/due-date calendar and a
 * recurrence display label, then fetches four more date controls by resource name. With those
 * GUIDs it adds one conditional handler to the view's Init event and two opposite handlers to the
 * all-day checkbox's OnChange event. Each handler goes through the same steps: create a
 * LogicalContainer handler, attach one AdvancedCondition built from rule XML, append
 * ControlProperty actions, and only then add it to the event.
 */
using System;
using System.Collections.Generic;
using System.Security.Policy;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Forms.Authoring;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Integration.V2010.SPSoapService;

using SmartObjectPropertyCollection = SourceCode.SmartObjects.Authoring.PropertyCollection;

// ReSharper disable CheckNamespace, RedundantUsingDirective, InconsistentNaming
namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        #region Private Methods

        /// <summary>
        /// Adds the rules to generatedView in place and returns nothing. The caller passes the
        /// recurrence checkbox, the set-recurrence and edit-series buttons as controls, and the
        /// recurrence text area, recurrence data label and all-day checkbox only as GUIDs. The rule
        /// XML embeds those GUIDs directly, so the controls must already belong to this view.
        /// Exceptions are not caught. Any handler already added to an event stays there when a
        /// later step throws.
        /// </summary>
        private void AddEditFormInitEventsForRecurrence(View generatedView, Forms.Authoring.Control recurrenceCheckBox, Forms.Authoring.Control setRecurrenceButton, Guid recurrenceDataTextAreaGuid, Guid recurrenceDataDatalabelGuid, Guid allDayEventCheckBoxGuid, Forms.Authoring.Control buttonEditSeries)
        {
            // One event, handler, expression and action variable are reused for all three
            // handlers. Each action must reach Actions.Add before `a` is reassigned, and each
            // handler must reach Handlers.Add before `informPersistenceHandler` is replaced.
            Forms.Authoring.Eventing.Event informPersistEvent = null;
            Forms.Authoring.Eventing.Handler informPersistenceHandler = null;
            Forms.Authoring.Filters.LogicalExpression expression;
            Forms.Authoring.Eventing.Action a = null;

            // These GUIDs start as Guid.Empty and are filled in by the control scan and lookups
            // below. All seven are later written into ControlID properties.
            Guid guidEventDateOrStart = Guid.Empty;
            Guid guidDueDate = Guid.Empty;
            Guid guidDateControl = Guid.Empty;
            Guid guidDateTimeControl = Guid.Empty;
            Guid guidEndDateControl = Guid.Empty;
            Guid guidEndDateTimeControl = Guid.Empty;
            Guid guidDataDisplayGuid = Guid.Empty;

            // These hold the controls matching the GUIDs above. Their Name and DisplayName are
            // read for every action that targets them. If no matching control is found, the first
            // action that reads its Name fails with a null dereference.
            Forms.Authoring.Control eventStartOrEventDate = null;
            Forms.Authoring.Control dueDate = null;
            Forms.Authoring.Control eventDateLabel = null;
            Forms.Authoring.Control eventDateTimeLabel = null;
            Forms.Authoring.Control endDate = null;
            Forms.Authoring.Control endDateTime = null;
            Forms.Authoring.Control dataDisplayLabel = null;

            // The try has no catch. The finally only clears the locals, so exceptions still reach
            // the caller.
            try
            {
                // One pass over all controls fills both calendar slots and the display label. If
                // several controls match one slot, the last match in collection order wins,
                // because each match overwrites the previous one.
                foreach (Forms.Authoring.Control c in generatedView.Controls)
                {
                    // The Type check is an exact, case-sensitive match on "Calendar". Controls
                    // without a bound Field are skipped, so an unbound calendar never fills a date
                    // slot.
                    if (c.Type.Equals("Calendar") && c.Field != null)
                    {
                        // Field names that match no case leave both slots unchanged.
                        switch (c.Field.FieldName)
                        {
                            // EventDate and StartDate fill the same slot, so only one start-style
                            // calendar is tracked. When the view has both, the later one in the
                            // collection replaces the earlier one.
                            case "EventDate":
                            case "StartDate":
                                guidEventDateOrStart = c.Guid;
                                eventStartOrEventDate = c;
                                break;
                            // EndDate and DueDate likewise share the due-date slot. Its control is
                            // shown or hidden opposite the end-date controls in the OnChange
                            // handlers.
                            case "EndDate":
                            case "DueDate":
                                guidDueDate = c.Guid;
                                dueDate = c;
                                break; ;
                        }
                    }

                    // Unlike the Type check, this name match ignores case. It is checked for every
                    // control, whatever its type.
                    if (c.Name.Equals("Recurrence Data Display Data Label", StringComparison.OrdinalIgnoreCase))
                    {
                        guidDataDisplayGuid = c.Guid;
                        dataDisplayLabel = c;
                    }
                }

                // These four controls are looked up by names held in project resources, not found
                // by scanning. Each lookup's Guid is read right away.
                eventDateLabel = generatedView.Controls[Properties.Resources.label_EventDateDateControlName];
                guidDateControl = eventDateLabel.Guid;

                // This event date-time control is used only in the Init handler, where it is
                // hidden.
                eventDateTimeLabel = generatedView.Controls[Properties.Resources.label_EventDateTimeControlName];
                guidDateTimeControl = eventDateTimeLabel.Guid;

                // This end-date control is shown or hidden in the two OnChange handlers, opposite
                // the due-date calendar.
                endDate = generatedView.Controls[Properties.Resources.label_EndDateDateControlName];
                guidEndDateControl = endDate.Guid;

                // The end date-time control is, like the event date-time one, only hidden on Init.
                endDateTime = generatedView.Controls[Properties.Resources.label_EndtDateTimeControlName];
                guidEndDateTimeControl = endDateTime.Guid;

                //Make the visibility rule on Init
                informPersistEvent = GetSmartFormsEvent(generatedView.Events, Forms.Authoring.Eventing.EventType.User, Forms.Authoring.Eventing.EventSourceType.View, "Init", generatedView.Guid);

                // The LogicalContainer handler carries its own condition, so its actions run only
                // when that condition is true.
                informPersistenceHandler = CreateHandler(Forms.Authoring.Eventing.HandlerType.LogicalContainer, new SourceCode.Forms.Authoring.Property("Location", "control"));

                // The condition is true when the ID view parameter, compared as text, is exactly
                // "0" or contains a "." character. For example, ID "0" or "3.1" passes, while "3"
                // does not. In the last case no action in this handler runs.
                expression = CreateLogicalExpression("<Or><Equals><Item SourceType=\"ViewParameter\" SourceID=\"ID\" DataType=\"text\" /><Item SourceType=\"Value\" DataType=\"Text\">" +
                                                     "<SourceValue xml:space=\"preserve\">0</SourceValue></Item></Equals><Contains>" +
                                                     "<Item SourceType=\"ViewParameter\" SourceID=\"ID\" DataType=\"text\" /><Item SourceType=\"Value\" DataType=\"Text\">" +
                                                     "<SourceValue xml:space=\"preserve\">.</SourceValue>" +
                                                     "</Item></Contains></Or>");

                // Each handler gets a single AdvancedCondition that wraps the XML expression. The
                // same two properties are used for all three handlers.
                informPersistenceHandler.Conditions.Add(CreateCondition(new List<SourceCode.Forms.Authoring.Property>() { 
                    new SourceCode.Forms.Authoring.Property("Location", "Control"), 
                    new SourceCode.Forms.Authoring.Property("Name", "AdvancedCondition"),
                    }, expression));

                // Every ControlProperty action names its target through a ViewID and a ControlID
                // property that carry the GUID, name and display name. The action's own GUID
                // argument stays Guid.Empty.
                a = CreateAction(Forms.Authoring.Eventing.ActionType.ControlProperty, Forms.Authoring.Eventing.ActionExecutionType.ServerSide, Guid.Empty, new List<Forms.Authoring.Property> 
                {
                    new Forms.Authoring.Property("Location", "View"),
                    new Forms.Authoring.Property("ViewID",generatedView.Guid.ToString(),generatedView.Name, generatedView.DisplayName), 
                    new Forms.Authoring.Property("ControlID",guidDateTimeControl.ToString(),eventDateTimeLabel.Name,eventDateTimeLabel.DisplayName)
                }, string.Empty);
                // The mapping writes the literal "false" to the target's isvisible property, which
                // hides the event date-time control when the Init condition passes.
                a.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, Forms.Authoring.Eventing.MappingSourceType.Value, Guid.Empty, string.Empty, Guid.Empty, "isvisible", Forms.Authoring.Eventing.MappingTargetType.ControlProperty, Guid.Empty, string.Empty, false, "false"));
                informPersistenceHandler.Actions.Add(a);

                // This action shows the start/event-date calendar found by the scan.
                a = CreateAction(Forms.Authoring.Eventing.ActionType.ControlProperty, Forms.Authoring.Eventing.ActionExecutionType.ServerSide, Guid.Empty, new List<Forms.Authoring.Property> 
                {
                    new Forms.Authoring.Property("Location", "View"),
                    new Forms.Authoring.Property("ViewID",generatedView.Guid.ToString(),generatedView.Name, generatedView.DisplayName), 
                    new Forms.Authoring.Property("ControlID",guidEventDateOrStart.ToString(), eventStartOrEventDate.Name,eventStartOrEventDate.DisplayName)
                }, string.Empty);
                // The literal "true" makes the calendar visible.
                a.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, Forms.Authoring.Eventing.MappingSourceType.Value, Guid.Empty, string.Empty, Guid.Empty, "isvisible", Forms.Authoring.Eventing.MappingTargetType.ControlProperty, Guid.Empty, string.Empty, false, "true"));
                informPersistenceHandler.Actions.Add(a);

                // This action hides the end date-time control from the resource lookup.
                a = CreateAction(Forms.Authoring.Eventing.ActionType.ControlProperty, Forms.Authoring.Eventing.ActionExecutionType.ServerSide, Guid.Empty, new List<Forms.Authoring.Property> 
                {
                    new Forms.Authoring.Property("Location", "View"),
                    new Forms.Authoring.Property("ViewID",generatedView.Guid.ToString(),generatedView.Name, generatedView.DisplayName), 
                    new Forms.Authoring.Property("ControlID",guidEndDateTimeControl.ToString(),
                    endDateTime.Name,endDateTime.DisplayName)
                }, string.Empty);
                // The literal "false" hides it.
                a.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, Forms.Authoring.Eventing.MappingSourceType.Value, Guid.Empty, string.Empty, Guid.Empty, "isvisible", Forms.Authoring.Eventing.MappingTargetType.ControlProperty, Guid.Empty, string.Empty, false, "false"));
                informPersistenceHandler.Actions.Add(a);

                a = CreateAction(Forms.Authoring.Eventing.ActionType.ControlProperty, Forms.Authoring.Eventing.ActionExecutionType.ServerSide, Guid.Empty, new List<Forms.Authoring.Property>
                {
                    new Forms.Authoring.Property("Location", "View"),
                    new Forms.Authoring.Property("ViewID", generatedView.Guid.ToString(), generatedView.Name, generatedView.DisplayName),
                    new Forms.Authoring.Property("ControlID", guidDueDate.ToString(), dueDate.Name, dueDate.DisplayName)
                }, string.Empty);
                a.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, Forms.Authoring.Eventing.MappingSourceType.Value, Guid.Empty, string.Empty, Guid.Empty, "isvisible", Forms.Authoring.Eventing.MappingTargetType.ControlProperty, Guid.Empty, string.Empty, false, "true"));
                informPersistenceHandler.Actions.Add(a);

                // This action hides the recurrence checkbox passed in by the caller. The OnChange
                // conditions below test whether this checkbox is visible.
                a = CreateAction(Forms.Authoring.Eventing.ActionType.ControlProperty, Forms.Authoring.Eventing.ActionExecutionType.ServerSide, Guid.Empty, new List<Forms.Authoring.Property> 
                {
                    new Forms.Authoring.Property("Location", "View"),
                    new Forms.Authoring.Property("ViewID",generatedView.Guid.ToString(),generatedView.Name, generatedView.DisplayName), 
                    new Forms.Authoring.Property("ControlID",recurrenceCheckBox.Guid.ToString(),
                    recurrenceCheckBox.Name,recurrenceCheckBox.DisplayName)
                }, string.Empty);
                // After this mapping runs, the checkbox's IsVisible is "false", which the OnChange
                // rules require before they swap any date controls.
                a.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, Forms.Authoring.Eventing.MappingSourceType.Value, Guid.Empty, string.Empty, Guid.Empty, "isvisible", Forms.Authoring.Eventing.MappingTargetType.ControlProperty, Guid.Empty, string.Empty, false, "false"));
                informPersistenceHandler.Actions.Add(a);

                // This action hides the set-recurrence button when the Init condition passes.
                a = CreateAction(Forms.Authoring.Eventing.ActionType.ControlProperty, Forms.Authoring.Eventing.ActionExecutionType.ServerSide, Guid.Empty, new List<Forms.Authoring.Property> 
                {
                    new Forms.Authoring.Property("Location", "View"),
                    new Forms.Authoring.Property("ViewID",generatedView.Guid.ToString(),generatedView.Name, generatedView.DisplayName), 
                    new Forms.Authoring.Property("ControlID",setRecurrenceButton.Guid.ToString(),
                    setRecurrenceButton.Name,setRecurrenceButton.DisplayName)
                }, string.Empty);
                a.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, Forms.Authoring.Eventing.MappingSourceType.Value, Guid.Empty, string.Empty, Guid.Empty, "isvisible", Forms.Authoring.Eventing.MappingTargetType.ControlProperty, Guid.Empty, string.Empty, false, "false"));
                informPersistenceHandler.Actions.Add(a);

                // This action shows the recurrence display label found by its name in the scan.
                a = CreateAction(Forms.Authoring.Eventing.ActionType.ControlProperty, Forms.Authoring.Eventing.ActionExecutionType.ServerSide, Guid.Empty, new List<Forms.Authoring.Property> 
                {
                    new Forms.Authoring.Property("Location", "View"),
                    new Forms.Authoring.Property("ViewID",generatedView.Guid.ToString(),generatedView.Name, generatedView.DisplayName), 
                    new Forms.Authoring.Property("ControlID",guidDataDisplayGuid.ToString(),dataDisplayLabel.Name,dataDisplayLabel.DisplayName)
                }, string.Empty);
                a.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, Forms.Authoring.Eventing.MappingSourceType.Value, Guid.Empty, string.Empty, Guid.Empty, "isvisible", Forms.Authoring.Eventing.MappingTargetType.ControlProperty, Guid.Empty, string.Empty, false, "true"));
                informPersistenceHandler.Actions.Add(a);

                // This action shows the edit-series button, so it is visible only when the ID test
                // passes.
                a = CreateAction(Forms.Authoring.Eventing.ActionType.ControlProperty, Forms.Authoring.Eventing.ActionExecutionType.ServerSide, Guid.Empty, new List<Forms.Authoring.Property> 
                {
                    new Forms.Authoring.Property("Location", "View"),
                    new Forms.Authoring.Property("ViewID",generatedView.Guid.ToString(),generatedView.Name, generatedView.DisplayName), 
                    new Forms.Authoring.Property("ControlID",buttonEditSeries.Guid.ToString(),
                    buttonEditSeries.Name,buttonEditSeries.DisplayName)
                }, string.Empty);
                a.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, Forms.Authoring.Eventing.MappingSourceType.Value, Guid.Empty, string.Empty, Guid.Empty, "isvisible", Forms.Authoring.Eventing.MappingTargetType.ControlProperty, Guid.Empty, string.Empty, false, "true"));
                informPersistenceHandler.Actions.Add(a);

                // This action has only ViewID and no ControlID, because the source and target
                // controls are named in its mapping instead.
                a = CreateAction(Forms.Authoring.Eventing.ActionType.ControlProperty, Forms.Authoring.Eventing.ActionExecutionType.ServerSide, Guid.Empty, new List<Forms.Authoring.Property> 
                {
                    new Forms.Authoring.Property("Location", "View"),
                    new Forms.Authoring.Property("ViewID",generatedView.Guid.ToString(),generatedView.Name, generatedView.DisplayName)
                }, string.Empty);
                // The mapping takes the recurrence text area as a Control source and the
                // recurrence data label as a Control target. No literal value is passed, unlike
                // the visibility mappings.
                a.Parameters.Add(CreateMapping(Guid.Empty, recurrenceDataTextAreaGuid.ToString(), Forms.Authoring.Eventing.MappingSourceType.Control, Guid.Empty, string.Empty, Guid.Empty, recurrenceDataDatalabelGuid.ToString(), Forms.Authoring.Eventing.MappingTargetType.Control, Guid.Empty, string.Empty, false, ""));
                informPersistenceHandler.Actions.Add(a);

                // Only now does the Init handler join the event. An exception in any earlier step
                // leaves it unattached.
                informPersistEvent.Handlers.Add(informPersistenceHandler);

                // The event is switched to the all-day checkbox's OnChange, identified by the GUID
                // the caller passed. Both handlers that follow are added to this one event.
                informPersistEvent = GetSmartFormsEvent(generatedView.Events, Forms.Authoring.Eventing.EventType.User, Forms.Authoring.Eventing.EventSourceType.Control, "OnChange", allDayEventCheckBoxGuid);

                // This is the first of the two OnChange handlers, the one for the all-day-checked
                // case.
                informPersistenceHandler = CreateHandler(Forms.Authoring.Eventing.HandlerType.LogicalContainer, new SourceCode.Forms.Authoring.Property("Location", "control"));

                // The expression needs three checks to be true: the recurrence checkbox's
                // IsVisible property equals "false", the checkbox's value equals true, and the
                // all-day checkbox equals true. The checkbox GUIDs are spliced into the XML
                // unescaped.
                expression = CreateLogicalExpression(@"<And><And><Equals><Item SourceType=""ControlProperty"" SourceID=""IsVisible"" SourcePath=""" + recurrenceCheckBox.Guid +
                                                     @""" DataType=""text"" /><Item SourceType=""Value"" DataType=""Text""><SourceValue xml:space=""preserve"">false" +
                                                     @"</SourceValue></Item></Equals><Equals><Item SourceType=""Control"" SourceID=""" +
                                                     recurrenceCheckBox.Guid + @""" DataType=""boolean"" /><Item SourceType=""Value"" DataType=""Text""><SourceValue xml:space=""preserve"">" +
                                                     "true" +
                                                     "</SourceValue></Item></Equals></And><Equals><Item SourceType=\"Control\" SourceID=\"" + allDayEventCheckBoxGuid + "\" DataType=\"boolean\" /><Item SourceType=\"Value\" DataType=\"Text\"><SourceValue xml:space=\"preserve\">" +
                                                     "true" + "</SourceValue></Item></Equals></And>");
                // This is the same AdvancedCondition wrapper used for the Init handler.
                informPersistenceHandler.Conditions.Add(CreateCondition(new List<SourceCode.Forms.Authoring.Property>() { 
                    new SourceCode.Forms.Authoring.Property("Location", "Control"), 
                    new SourceCode.Forms.Authoring.Property("Name", "AdvancedCondition"),
                    }, expression));

                // When the all-day box is checked, the start/event-date calendar is hidden.
                a = CreateAction(Forms.Authoring.Eventing.ActionType.ControlProperty, Forms.Authoring.Eventing.ActionExecutionType.ServerSide, Guid.Empty, new List<Forms.Authoring.Property> 
                        {
                            new Forms.Authoring.Property("Location", "View"),
                            new Forms.Authoring.Property("ViewID",generatedView.Guid.ToString(),generatedView.Name, generatedView.DisplayName), 
                            new Forms.Authoring.Property("ControlID",guidEventDateOrStart.ToString(), eventStartOrEventDate.Name,eventStartOrEventDate.DisplayName)
                        }, string.Empty);
                a.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, Forms.Authoring.Eventing.MappingSourceType.Value, Guid.Empty, string.Empty, Guid.Empty, "isvisible", Forms.Authoring.Eventing.MappingTargetType.ControlProperty, Guid.Empty, string.Empty, false, "false"));
                informPersistenceHandler.Actions.Add(a);

                // In its place the event date control from the resource lookup is shown.
                a = CreateAction(Forms.Authoring.Eventing.ActionType.ControlProperty, Forms.Authoring.Eventing.ActionExecutionType.ServerSide, Guid.Empty, new List<Forms.Authoring.Property> 
                {
                    new Forms.Authoring.Property("Location", "View"),
                    new Forms.Authoring.Property("ViewID",generatedView.Guid.ToString(),generatedView.Name, generatedView.DisplayName), 
                    new Forms.Authoring.Property("ControlID",guidDateControl.ToString(),eventDateLabel.Name,eventDateLabel.DisplayName)
                }, string.Empty);
                a.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, Forms.Authoring.Eventing.MappingSourceType.Value, Guid.Empty, string.Empty, Guid.Empty, "isvisible", Forms.Authoring.Eventing.MappingTargetType.ControlProperty, Guid.Empty, string.Empty, false, "true"));
                informPersistenceHandler.Actions.Add(a);

                // The due-date calendar is hidden in the same way.
                a = CreateAction(Forms.Authoring.Eventing.ActionType.ControlProperty, Forms.Authoring.Eventing.ActionExecutionType.ServerSide, Guid.Empty, new List<Forms.Authoring.Property> 
                {
                    new Forms.Authoring.Property("Location", "View"),
                    new Forms.Authoring.Property("ViewID",generatedView.Guid.ToString(),generatedView.Name, generatedView.DisplayName), 
                    new Forms.Authoring.Property("ControlID",guidDueDate.ToString(), dueDate.Name,dueDate.DisplayName)
                }, string.Empty);
                a.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, Forms.Authoring.Eventing.MappingSourceType.Value, Guid.Empty, string.Empty, Guid.Empty, "isvisible", Forms.Authoring.Eventing.MappingTargetType.ControlProperty, Guid.Empty, string.Empty, false, "false"));
                informPersistenceHandler.Actions.Add(a);

                // The end-date control from the resource lookup is shown in place of the due-date
                // calendar.
                a = CreateAction(Forms.Authoring.Eventing.ActionType.ControlProperty, Forms.Authoring.Eventing.ActionExecutionType.ServerSide, Guid.Empty, new List<Forms.Authoring.Property> 
                {
                    new Forms.Authoring.Property("Location", "View"),
                    new Forms.Authoring.Property("ViewID",generatedView.Guid.ToString(),generatedView.Name, generatedView.DisplayName), 
                    new Forms.Authoring.Property("ControlID",guidEndDateControl.ToString(), endDate.Name,endDate.DisplayName)
                }, string.Empty);
                a.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, Forms.Authoring.Eventing.MappingSourceType.Value, Guid.Empty, string.Empty, Guid.Empty, "isvisible", Forms.Authoring.Eventing.MappingTargetType.ControlProperty, Guid.Empty, string.Empty, false, "true"));
                informPersistenceHandler.Actions.Add(a);

                // The first OnChange handler is now attached. The second reuses the same event
                // variable.
                informPersistEvent.Handlers.Add(informPersistenceHandler);

                // This second handler is the mirror of the first and runs when the all-day box is
                // cleared.
                informPersistenceHandler = CreateHandler(Forms.Authoring.Eventing.HandlerType.LogicalContainer, new SourceCode.Forms.Authoring.Property("Location", "control"));

                // The expression is the same as the first one except that the all-day value is
                // compared with "false". At most one of the two handlers passes its condition on a
                // given change. For example, with a hidden, checked recurrence box and all-day
                // unchecked, only this one runs.
                expression = CreateLogicalExpression(@"<And><And><Equals><Item SourceType=""ControlProperty"" SourceID=""IsVisible"" SourcePath=""" + recurrenceCheckBox.Guid +
                                                     @""" DataType=""text"" /><Item SourceType=""Value"" DataType=""Text""><SourceValue xml:space=""preserve"">false" +
                                             @"</SourceValue></Item></Equals><Equals><Item SourceType=""Control"" SourceID=""" +
                                                     recurrenceCheckBox.Guid + @""" DataType=""boolean"" /><Item SourceType=""Value"" DataType=""Text""><SourceValue xml:space=""preserve"">" +
                                                     "true" +
                                                     "</SourceValue></Item></Equals></And><Equals><Item SourceType=\"Control\" SourceID=\"" + allDayEventCheckBoxGuid + "\" DataType=\"boolean\" /><Item SourceType=\"Value\" DataType=\"Text\"><SourceValue xml:space=\"preserve\">" +
                                                     "false" + "</SourceValue></Item></Equals></And>");
                informPersistenceHandler.Conditions.Add(CreateCondition(new List<SourceCode.Forms.Authoring.Property>() { 
                    new SourceCode.Forms.Authoring.Property("Location", "Control"), 
                    new SourceCode.Forms.Authoring.Property("Name", "AdvancedCondition"),
                    }, expression));

                // Hiding the event date control here undoes the first handler's action 211.
                a = CreateAction(Forms.Authoring.Eventing.ActionType.ControlProperty, Forms.Authoring.Eventing.ActionExecutionType.ServerSide, Guid.Empty, new List<Forms.Authoring.Property> 
                        {
                            new Forms.Authoring.Property("Location", "View"),
                            new Forms.Authoring.Property("ViewID",generatedView.Guid.ToString(),generatedView.Name, generatedView.DisplayName), 
                            new Forms.Authoring.Property("ControlID",guidDateControl.ToString(), eventDateLabel.Name,eventDateLabel.DisplayName)
                        }, string.Empty);
                a.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, Forms.Authoring.Eventing.MappingSourceType.Value, Guid.Empty, string.Empty, Guid.Empty, "isvisible", Forms.Authoring.Eventing.MappingTargetType.ControlProperty, Guid.Empty, string.Empty, false, "false"));
                informPersistenceHandler.Actions.Add(a);

                // The start/event-date calendar is shown again, the reverse of action 202.
                a = CreateAction(Forms.Authoring.Eventing.ActionType.ControlProperty, Forms.Authoring.Eventing.ActionExecutionType.ServerSide, Guid.Empty, new List<Forms.Authoring.Property> 
                {
                    new Forms.Authoring.Property("Location", "View"),
                    new Forms.Authoring.Property("ViewID",generatedView.Guid.ToString(),generatedView.Name, generatedView.DisplayName), 
                    new Forms.Authoring.Property("ControlID",guidEventDateOrStart.ToString(),eventStartOrEventDate.Name,eventStartOrEventDate.DisplayName)
                }, string.Empty);
                a.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, Forms.Authoring.Eventing.MappingSourceType.Value, Guid.Empty, string.Empty, Guid.Empty, "isvisible", Forms.Authoring.Eventing.MappingTargetType.ControlProperty, Guid.Empty, string.Empty, false, "true"));
                informPersistenceHandler.Actions.Add(a);

                // The end-date control is hidden, the reverse of action 229.
                a = CreateAction(Forms.Authoring.Eventing.ActionType.ControlProperty, Forms.Authoring.Eventing.ActionExecutionType.ServerSide, Guid.Empty, new List<Forms.Authoring.Property> 
                {
                    new Forms.Authoring.Property("Location", "View"),
                    new Forms.Authoring.Property("ViewID",generatedView.Guid.ToString(),generatedView.Name, generatedView.DisplayName), 
                    new Forms.Authoring.Property("ControlID",guidEndDateControl.ToString(),
                    endDate.Name,endDate.DisplayName)
                }, string.Empty);
                a.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, Forms.Authoring.Eventing.MappingSourceType.Value, Guid.Empty, string.Empty, Guid.Empty, "isvisible", Forms.Authoring.Eventing.MappingTargetType.ControlProperty, Guid.Empty, string.Empty, false, "false"));
                informPersistenceHandler.Actions.Add(a);

                // The due-date calendar is shown again, so the view returns to the same date
                // controls that the Init handler shows.
                a = CreateAction(Forms.Authoring.Eventing.ActionType.ControlProperty, Forms.Authoring.Eventing.ActionExecutionType.ServerSide, Guid.Empty, new List<Forms.Authoring.Property> 
                {
                    new Forms.Authoring.Property("Location", "View"),
                    new Forms.Authoring.Property("ViewID",generatedView.Guid.ToString(),generatedView.Name, generatedView.DisplayName), 
                    new Forms.Authoring.Property("ControlID",guidDueDate.ToString(),
                    dueDate.Name,dueDate.DisplayName)
                }, string.Empty);
                a.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, Forms.Authoring.Eventing.MappingSourceType.Value, Guid.Empty, string.Empty, Guid.Empty, "isvisible", Forms.Authoring.Eventing.MappingTargetType.ControlProperty, Guid.Empty, string.Empty, false, "true"));
                informPersistenceHandler.Actions.Add(a);

                // This completes the pair of opposite handlers on the all-day event.
                informPersistEvent.Handlers.Add(informPersistenceHandler);
            }
            finally
            {
                // Clearing these locals does not detach anything. The handlers and actions already
                // added stay in the view's event collections.
                informPersistEvent = null;
                informPersistenceHandler = null;
                expression = null;
                a = null;
            }
        }
        #endregion
    }
}
