/*
 * Adds a rule to a generated view so that changing the recurrence check box enables or disables
 * the set-recurrence button and switches which date, time and label controls are visible. It first
 * finds the start and end Calendar controls by the field each is bound to, along with each one's
 * associated label. It then looks up four more controls by names held in resources. Next it builds
 * one OnChange event on the recurrence check box with four If handlers, one for each combination
 * of the all-day-event and recurrence check box values. Each handler holds synchronous actions
 * that set a control property to a literal value. The event is attached to the view only after all
 * four handlers are built.
 */
using Newtonsoft.Json;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.SmartObjects.Services.Management;
using System;
using System.Collections.Generic;
using System.Globalization;
using SourceCode.Forms.Management;
using SourceCode.Forms.Authoring.Runtime;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Forms.Utilities;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.SmartObjects.Services.SharePoint.Common;
using SourceCode.Security.UserRoleManager.Authoring;
using SourceCode.Hosting.Client.BaseAPI.v1;
using SourceCode.Framework.Management;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using SourceCode.Forms.Authoring.Eventing;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        #region Private Methods

        /// <summary>
        /// Builds the recurrence check box's OnChange rule and appends it to
        /// generatedView.BaseState.Events. The view must contain a Calendar control bound to
        /// EventDate or StartDate and one bound to EndDate or DueDate. Each must have an
        /// AssociatedControl property holding a Guid string. The view must also contain the four
        /// resource-named controls, because every handler dereferences these controls. The three
        /// Control parameters are used only for their Guid, Name and DisplayName.
        /// </summary>
        private void AddRecurrenceCheckBoxOnChangeEvent(View generatedView, Control recurrenceCheckBox, Control setRecurrenceButton, Control allDayEventCheckBox)
        {
            // The locals start empty. The discovery loop and the name lookups fill them, and the
            // four handler sections read them.
            Event _viewEvent = null;
            Handler eventHandler = null;
            LogicalExpression expression = null;
            SourceCode.Forms.Authoring.Eventing.Action action = null;
            Guid eventStartDateControlGuid = Guid.Empty, eventEndDateControlGuid = Guid.Empty;
            Guid eventStartDateControlGuidLabel = Guid.Empty, eventEndDateControlGuidLabel = Guid.Empty;
            Guid dateControlLabelId = Guid.Empty;
            Guid dateOnlyControlId = Guid.Empty;
            Guid dateOnlyLabelCtrlId = Guid.Empty, timeOnlyLabelCtrlId = Guid.Empty;
            // default for the Control type is null. If the loop finds no matching Calendar, the
            // start or end control stays null, and the first handler that reads its Guid throws a
            // NullReferenceException.
            Control eventStartDateControl = default, eventEndDateControl = default;
            Control eventStartDateControlLabel = default, eventEndDateControlLabel = default;
            Control dateControlLabel = default;
            Control dateOnlyControl = default;
            Control dateOnlyLabelControl = default, timeOnlyLabelControl = default;

            // There is no catch block, so any exception from a lookup or a Create call propagates
            // to the caller. Because the event is added to the view as the last step, a failure
            // partway through leaves the view's events unchanged.
            try
            {
                #region Finding (end)date control and their labels and index

                // This scans every control in the view once. When several controls match the same
                // case, the last one scanned wins, because each match overwrites the earlier
                // assignment.
                foreach (Control ctrl in generatedView.Controls)
                {
                    // Only Calendar controls with a bound field are considered. The null check on
                    // Field keeps the FieldName read in the switch from throwing for unbound
                    // calendars.
                    if (ctrl.Type == "Calendar" && ctrl.Field != null)
                    {
                        // Two field names map to each role, so the same code serves a list whose
                        // start and end columns are EventDate and EndDate, or StartDate and
                        // DueDate.
                        switch (ctrl.Field.FieldName)
                        {
                            case "EventDate":
                            case "StartDate":
                                eventStartDateControlGuid = ctrl.Guid;
                                eventStartDateControl = ctrl;
                                // Guid.Parse throws if AssociatedControl is missing or is not a
                                // valid Guid string. The parsed id is then used to fetch the label
                                // control from the same view.
                                eventStartDateControlGuidLabel = Guid.Parse(ctrl.Properties["AssociatedControl"]);
                                // The label is looked up by Guid in the view's control collection.
                                // Its Guid, Name and DisplayName later become the target of the
                                // all-day handlers' visibility actions.
                                eventStartDateControlLabel = generatedView.Controls[eventStartDateControlGuidLabel];
                                break;

                            case "EndDate":
                            case "DueDate":
                                eventEndDateControlGuid = ctrl.Guid;
                                eventEndDateControl = ctrl;
                                // This mirrors the start-date case. The end calendar's associated
                                // label is parsed and fetched the same way, so the same
                                // AssociatedControl requirement applies.
                                eventEndDateControlGuidLabel = Guid.Parse(ctrl.Properties["AssociatedControl"]);
                                eventEndDateControlLabel = generatedView.Controls[eventEndDateControlGuidLabel];
                                break;
                        }
                    }
                }

                // These four controls are found by name through resource strings rather than by
                // field. Each control's Guid is cached next to it, and later actions use that Guid
                // as their ControlID.
                dateOnlyLabelControl = generatedView.Controls[Resources.label_EventDateDateControlName];
                dateOnlyLabelCtrlId = dateOnlyLabelControl.Guid;
                timeOnlyLabelControl = generatedView.Controls[Resources.label_EventDateTimeControlName];
                timeOnlyLabelCtrlId = timeOnlyLabelControl.Guid;
                // The control found under label_EndDateDateControlName is shown or hidden only in
                // the two all-day handlers.
                dateControlLabel = generatedView.Controls[Resources.label_EndDateDateControlName];
                dateControlLabelId = dateControlLabel.Guid;
                // The control found under label_EndtDateTimeControlName is shown or hidden only in
                // the two non-all-day handlers.
                dateOnlyControl = generatedView.Controls[Resources.label_EndtDateTimeControlName];
                dateOnlyControlId = dateOnlyControl.Guid;

                #endregion Finding (end)date control and their labels and index
                // This creates the OnChange event sourced from the recurrence check box's Guid. It
                // carries the view id, name and display name, a friendly rule name from resources,
                // and the view's display name as its location. It is not yet attached to the view.
                _viewEvent = CreateEvent(EventType.OnChange, recurrenceCheckBox.Guid, EventSourceType.Control, Guid.Empty, "OnChange", new List<Property> { new Property("ViewID", generatedView.Guid.ToString(), generatedView.Name, generatedView.DisplayName), new Property("RuleFriendlyName", Resources.label_WhenRecurrenceCheckBoxIsChangedRuleName), new Property("Location", generatedView.DisplayName) }, "");

                #region when is checked
                // In the first handler, the all-day box is false and the recurrence box is true.
                // Every handler is an If handler with a single AdvancedCondition.
                eventHandler = CreateHandler(HandlerType.If, new Property("Location", "control"));
                // The condition is an And of two Equals nodes. Each one compares a check box
                // value, typed boolean, with a literal text "true" or "false". Here it reads
                // allDay = false and recurrence = true. Because the four handlers test the four
                // distinct pairs, at most one of them matches on a given change.
                expression = CreateLogicalExpression($@"<And><Equals><Item SourceType=""Control"" SourceID=""{allDayEventCheckBox.Guid.ToString()}"" DataType=""boolean"" /><Item SourceType=""Value"" DataType=""Text""><SourceValue xml:space=""preserve"">false</SourceValue>" +
                                $@"</Item></Equals><Equals><Item SourceType=""Control"" SourceID=""{recurrenceCheckBox.Guid.ToString()}"" DataType=""boolean"" /><Item SourceType=""Value"" DataType=""Text""><SourceValue xml:space=""preserve"">true</SourceValue>" +
                                $@"</Item></Equals></And>");
                // The condition is attached to the handler before any actions, and the handler
                // runs its actions only when the expression holds.
                eventHandler.Conditions.Add(CreateCondition(new List<Property> { new Property("Location", "Control"), new Property("Name", "AdvancedCondition") }, expression));

                // Every action follows the same pattern. It is a synchronous Method action scoped
                // to the view, with a ControlID property naming the target control.
                var actSetSetRecurrenceButton = CreateAction(SourceCode.Forms.Authoring.Eventing.ActionType.Method, ActionExecutionType.Synchronous, Guid.Empty,
                    new List<Property> { new Property("Location", "View"), new Property("ViewID", generatedView.Guid.ToString(), generatedView.Name, generatedView.DisplayName), new Property("ControlID", setRecurrenceButton.Guid.ToString(), setRecurrenceButton.Name, setRecurrenceButton.DisplayName) }, "");
                // The mapping copies a literal Value into a Property of the target control. Here
                // "true" is written to isenabled, which enables the set-recurrence button.
                actSetSetRecurrenceButton.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, MappingSourceType.Value, Guid.Empty, string.Empty,
                    Guid.Empty, "isenabled", MappingTargetType.Property, Guid.Empty, string.Empty, false, "true", ""));
                eventHandler.Actions.Add(actSetSetRecurrenceButton);

                // Despite the variable name, this action targets the start Calendar control
                // itself, not its label, and sets isvisible to "false", hiding it.
                var actSetStartDateLabelVisiableTrue = CreateAction(SourceCode.Forms.Authoring.Eventing.ActionType.Method, ActionExecutionType.Synchronous, Guid.Empty,
                    new List<Property> { new Property("Location", "View"), new Property("ViewID", generatedView.Guid.ToString(), generatedView.Name, generatedView.DisplayName), new Property("ControlID", eventStartDateControl.Guid.ToString(), eventStartDateControl.Name, eventStartDateControl.DisplayName) }, "");
                actSetStartDateLabelVisiableTrue.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, MappingSourceType.Value, Guid.Empty, string.Empty,
                    Guid.Empty, "isvisible", MappingTargetType.Property, Guid.Empty, string.Empty, false, "false", ""));
                eventHandler.Actions.Add(actSetStartDateLabelVisiableTrue);

                // This shows the control found under label_EventDateTimeControlName by setting
                // isvisible to "true". It is hidden again by the second handler.
                var actSetTimeOnlyLabelStartDateVisiableTrue = CreateAction(SourceCode.Forms.Authoring.Eventing.ActionType.Method, ActionExecutionType.Synchronous, Guid.Empty,
                    new List<Property> { new Property("Location", "View"), new Property("ViewID", generatedView.Guid.ToString(), generatedView.Name, generatedView.DisplayName), new Property("ControlID", timeOnlyLabelCtrlId.ToString(), timeOnlyLabelControl.Name, timeOnlyLabelControl.DisplayName) }, "");
                actSetTimeOnlyLabelStartDateVisiableTrue.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, MappingSourceType.Value, Guid.Empty, string.Empty,
                        Guid.Empty, "isvisible", MappingTargetType.Property, Guid.Empty, string.Empty, false, "true", ""));
                eventHandler.Actions.Add(actSetTimeOnlyLabelStartDateVisiableTrue);

                // This hides the end Calendar control itself, setting isvisible to "false". The
                // second handler shows it again.
                var actSetEndDateLabelVisiableTrue = CreateAction(SourceCode.Forms.Authoring.Eventing.ActionType.Method, ActionExecutionType.Synchronous, Guid.Empty,
                    new List<Property> { new Property("Location", "View"), new Property("ViewID", generatedView.Guid.ToString(), generatedView.Name, generatedView.DisplayName), new Property("ControlID", eventEndDateControl.Guid.ToString(), eventEndDateControl.Name, eventEndDateControl.DisplayName) }, "");
                actSetEndDateLabelVisiableTrue.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, MappingSourceType.Value, Guid.Empty, string.Empty,
                    Guid.Empty, "isvisible", MappingTargetType.Property, Guid.Empty, string.Empty, false, "false", ""));
                eventHandler.Actions.Add(actSetEndDateLabelVisiableTrue);

                // This shows the control found under label_EndtDateTimeControlName. Actions run in
                // the order they are added to the handler.
                var actSetTimeOnlyLabelEndDateVisiableTrue = CreateAction(SourceCode.Forms.Authoring.Eventing.ActionType.Method, ActionExecutionType.Synchronous, Guid.Empty,
                    new List<Property> { new Property("Location", "View"), new Property("ViewID", generatedView.Guid.ToString(), generatedView.Name, generatedView.DisplayName), new Property("ControlID", dateOnlyControlId.ToString(), dateOnlyControl.Name, dateOnlyControl.DisplayName) }, "");
                actSetTimeOnlyLabelEndDateVisiableTrue.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, MappingSourceType.Value, Guid.Empty, string.Empty,
                    Guid.Empty, "isvisible", MappingTargetType.Property, Guid.Empty, string.Empty, false, "true", ""));
                eventHandler.Actions.Add(actSetTimeOnlyLabelEndDateVisiableTrue);
                // The finished handler is appended to the event. Handlers are added in the order
                // allDay false/recurrence true, then false/false, then true/true, then true/false.
                _viewEvent.Handlers.Add(eventHandler);
                #endregion when is checked


                #region when is uncheck and all-day-event is false
                // The second handler, for allDay false and recurrence false, undoes the first
                // handler. It acts on the same five controls with the opposite values.
                eventHandler = CreateHandler(HandlerType.If, new Property("Location", "control"));
                // This is the same And/Equals shape as the first handler, but the recurrence check
                // box is compared with "false".
                expression = CreateLogicalExpression($@"<And><Equals><Item SourceType=""Control"" SourceID=""{allDayEventCheckBox.Guid.ToString()}"" DataType=""boolean"" /><Item SourceType=""Value"" DataType=""Text""><SourceValue xml:space=""preserve"">false</SourceValue>" +
                                $@"</Item></Equals><Equals><Item SourceType=""Control"" SourceID=""{recurrenceCheckBox.Guid.ToString()}"" DataType=""boolean"" /><Item SourceType=""Value"" DataType=""Text""><SourceValue xml:space=""preserve"">false</SourceValue>" +
                                $@"</Item></Equals></And>");
                eventHandler.Conditions.Add(CreateCondition(new List<Property> { new Property("Location", "Control"), new Property("Name", "AdvancedCondition") }, expression));

                // The set-recurrence button's isenabled is set to "false", so the button is
                // disabled while recurrence is off.
                var actSetSetRecurrenceButtonFalse = CreateAction(SourceCode.Forms.Authoring.Eventing.ActionType.Method, ActionExecutionType.Synchronous, Guid.Empty,
                    new List<Property> { new Property("Location", "View"), new Property("ViewID", generatedView.Guid.ToString(), generatedView.Name, generatedView.DisplayName), new Property("ControlID", setRecurrenceButton.Guid.ToString(), setRecurrenceButton.Name, setRecurrenceButton.DisplayName) }, "");
                actSetSetRecurrenceButtonFalse.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, MappingSourceType.Value, Guid.Empty, string.Empty,
                    Guid.Empty, "isenabled", MappingTargetType.Property, Guid.Empty, string.Empty, false, "false", ""));
                eventHandler.Actions.Add(actSetSetRecurrenceButtonFalse);

                // This hides the control found under label_EventDateTimeControlName, reversing the
                // first handler.
                var actSetTimeOnlyLabelStartDateVisiableFalse = CreateAction(SourceCode.Forms.Authoring.Eventing.ActionType.Method, ActionExecutionType.Synchronous, Guid.Empty,
                    new List<Property> { new Property("Location", "View"), new Property("ViewID", generatedView.Guid.ToString(), generatedView.Name, generatedView.DisplayName), new Property("ControlID", timeOnlyLabelCtrlId.ToString(), timeOnlyLabelControl.Name, timeOnlyLabelControl.DisplayName) }, "");
                actSetTimeOnlyLabelStartDateVisiableFalse.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, MappingSourceType.Value, Guid.Empty, string.Empty,
                        Guid.Empty, "isvisible", MappingTargetType.Property, Guid.Empty, string.Empty, false, "false", ""));
                eventHandler.Actions.Add(actSetTimeOnlyLabelStartDateVisiableFalse);

                // This shows the start Calendar control again by setting isvisible to "true".
                var actSetStartDateLabelTrue = CreateAction(SourceCode.Forms.Authoring.Eventing.ActionType.Method, ActionExecutionType.Synchronous, Guid.Empty,
                    new List<Property> { new Property("Location", "View"), new Property("ViewID", generatedView.Guid.ToString(), generatedView.Name, generatedView.DisplayName), new Property("ControlID", eventStartDateControl.Guid.ToString(), eventStartDateControl.Name, eventStartDateControl.DisplayName) }, "");
                actSetStartDateLabelTrue.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, MappingSourceType.Value, Guid.Empty, string.Empty,
                    Guid.Empty, "isvisible", MappingTargetType.Property, Guid.Empty, string.Empty, false, "true", ""));
                eventHandler.Actions.Add(actSetStartDateLabelTrue);

                // This hides the control found under label_EndtDateTimeControlName.
                var actSetTimeOnlyLabelEndDateVisiableFalse = CreateAction(SourceCode.Forms.Authoring.Eventing.ActionType.Method, ActionExecutionType.Synchronous, Guid.Empty,
                    new List<Property> { new Property("Location", "View"), new Property("ViewID", generatedView.Guid.ToString(), generatedView.Name, generatedView.DisplayName), new Property("ControlID", dateOnlyControlId.ToString(), dateOnlyControl.Name, dateOnlyControl.DisplayName) }, "");
                actSetTimeOnlyLabelEndDateVisiableFalse.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, MappingSourceType.Value, Guid.Empty, string.Empty,
                    Guid.Empty, "isvisible", MappingTargetType.Property, Guid.Empty, string.Empty, false, "false", ""));
                eventHandler.Actions.Add(actSetTimeOnlyLabelEndDateVisiableFalse);

                // This shows the end Calendar control again.
                var actSetEndDateControlVisiableTrue = CreateAction(SourceCode.Forms.Authoring.Eventing.ActionType.Method, ActionExecutionType.Synchronous, Guid.Empty,
                    new List<Property> { new Property("Location", "View"), new Property("ViewID", generatedView.Guid.ToString(), generatedView.Name, generatedView.DisplayName), new Property("ControlID", eventEndDateControl.Guid.ToString(), eventEndDateControl.Name, eventEndDateControl.DisplayName) }, "");
                actSetEndDateControlVisiableTrue.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, MappingSourceType.Value, Guid.Empty, string.Empty,
                    Guid.Empty, "isvisible", MappingTargetType.Property, Guid.Empty, string.Empty, false, "true", ""));
                eventHandler.Actions.Add(actSetEndDateControlVisiableTrue);
                // The second handler is appended after the first. Because the conditions exclude
                // each other, their order does not change which actions run.
                _viewEvent.Handlers.Add(eventHandler);
                #endregion when is uncheck and all-day-event is false


                #region when is checked and all-day-event is true
                // The third handler is for allDay true and recurrence true. It acts on the
                // calendars' associated labels and the two date-label controls rather than on the
                // calendars themselves.
                eventHandler = CreateHandler(HandlerType.If, new Property("Location", "control"));
                // Both Equals nodes compare with "true" here. Toggling recurrence on while the
                // all-day box is set selects this branch.
                expression = CreateLogicalExpression($@"<And><Equals><Item SourceType=""Control"" SourceID=""{allDayEventCheckBox.Guid.ToString()}"" DataType=""boolean"" /><Item SourceType=""Value"" DataType=""Text""><SourceValue xml:space=""preserve"">true</SourceValue>" +
                                 $@"</Item></Equals><Equals><Item SourceType=""Control"" SourceID=""{recurrenceCheckBox.Guid.ToString()}"" DataType=""boolean"" /><Item SourceType=""Value"" DataType=""Text""><SourceValue xml:space=""preserve"">true</SourceValue>" +
                                 $@"</Item></Equals></And>");
                eventHandler.Conditions.Add(CreateCondition(new List<Property> { new Property("Location", "Control"), new Property("Name", "AdvancedCondition") }, expression));

                // The set-recurrence button is enabled, matching the first handler's behaviour for
                // a checked recurrence box.
                var actSetSetRecurrenceButtonTrue = CreateAction(SourceCode.Forms.Authoring.Eventing.ActionType.Method, ActionExecutionType.Synchronous, Guid.Empty,
                    new List<Property> { new Property("Location", "View"), new Property("ViewID", generatedView.Guid.ToString(), generatedView.Name, generatedView.DisplayName), new Property("ControlID", setRecurrenceButton.Guid.ToString(), setRecurrenceButton.Name, setRecurrenceButton.DisplayName) }, "");
                actSetSetRecurrenceButtonTrue.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, MappingSourceType.Value, Guid.Empty, string.Empty,
                    Guid.Empty, "isenabled", MappingTargetType.Property, Guid.Empty, string.Empty, false, "true", ""));
                eventHandler.Actions.Add(actSetSetRecurrenceButtonTrue);

                // The target is the start calendar's associated label,
                // eventStartDateControlGuidLabel, and its isvisible is set to "false", hiding it.
                var actSetStartDateLabelFalse = CreateAction(SourceCode.Forms.Authoring.Eventing.ActionType.Method, ActionExecutionType.Synchronous, Guid.Empty,
                    new List<Property> { new Property("Location", "View"), new Property("ViewID", generatedView.Guid.ToString(), generatedView.Name, generatedView.DisplayName), new Property("ControlID", eventStartDateControlGuidLabel.ToString(), eventStartDateControlLabel.Name, eventStartDateControlLabel.DisplayName) }, "");
                actSetStartDateLabelFalse.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, MappingSourceType.Value, Guid.Empty, string.Empty,
                    Guid.Empty, "isvisible", MappingTargetType.Property, Guid.Empty, string.Empty, false, "false", ""));
                eventHandler.Actions.Add(actSetStartDateLabelFalse);

                // The variable name says true, but the mapping writes "false" to isvisible, so the
                // end calendar's associated label is hidden.
                var actSetEndDateLabelTrue = CreateAction(SourceCode.Forms.Authoring.Eventing.ActionType.Method, ActionExecutionType.Synchronous, Guid.Empty,
                    new List<Property> { new Property("Location", "View"), new Property("ViewID", generatedView.Guid.ToString(), generatedView.Name, generatedView.DisplayName), new Property("ControlID", eventEndDateControlGuidLabel.ToString(), eventEndDateControlLabel.Name, eventEndDateControlLabel.DisplayName) }, "");
                actSetEndDateLabelTrue.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, MappingSourceType.Value, Guid.Empty, string.Empty,
                    Guid.Empty, "isvisible", MappingTargetType.Property, Guid.Empty, string.Empty, false, "false", ""));
                eventHandler.Actions.Add(actSetEndDateLabelTrue);

                // This hides the control found under label_EventDateDateControlName, using the
                // Guid cached during discovery.
                var actSetDateOnlyLabelStartDateVisiableFalse = CreateAction(SourceCode.Forms.Authoring.Eventing.ActionType.Method, ActionExecutionType.Synchronous, Guid.Empty,
                    new List<Property> { new Property("Location", "View"), new Property("ViewID", generatedView.Guid.ToString(), generatedView.Name, generatedView.DisplayName), new Property("ControlID", dateOnlyLabelCtrlId.ToString(), dateOnlyLabelControl.Name, dateOnlyLabelControl.DisplayName) }, "");
                actSetDateOnlyLabelStartDateVisiableFalse.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, MappingSourceType.Value, Guid.Empty, string.Empty,
                    Guid.Empty, "isvisible", MappingTargetType.Property, Guid.Empty, string.Empty, false, "false", ""));
                eventHandler.Actions.Add(actSetDateOnlyLabelStartDateVisiableFalse);

                // This hides the control found under label_EndDateDateControlName.
                var actSetDateOnlyLabelEndDateVisiableFalse = CreateAction(SourceCode.Forms.Authoring.Eventing.ActionType.Method, ActionExecutionType.Synchronous, Guid.Empty,
                    new List<Property> { new Property("Location", "View"), new Property("ViewID", generatedView.Guid.ToString(), generatedView.Name, generatedView.DisplayName), new Property("ControlID", dateControlLabelId.ToString(), dateControlLabel.Name, dateControlLabel.DisplayName) }, "");
                actSetDateOnlyLabelEndDateVisiableFalse.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, MappingSourceType.Value, Guid.Empty, string.Empty,
                    Guid.Empty, "isvisible", MappingTargetType.Property, Guid.Empty, string.Empty, false, "false", ""));
                eventHandler.Actions.Add(actSetDateOnlyLabelEndDateVisiableFalse);

                // The third handler is appended. The fourth handler reverses each of its
                // visibility changes.
                _viewEvent.Handlers.Add(eventHandler);
                #endregion when is checked and all-day-event is true


                #region when is uncheck and all-day-event is true
                // The fourth handler is for allDay true and recurrence false. It disables the
                // button and shows the four label controls hidden by the third handler.
                eventHandler = CreateHandler(HandlerType.If, new Property("Location", "control"));
                // The all-day box is compared with "true" and the recurrence box with "false".
                // This completes the four true/false combinations.
                expression = CreateLogicalExpression($@"<And><Equals><Item SourceType=""Control"" SourceID=""{allDayEventCheckBox.Guid.ToString()}"" DataType=""boolean"" /><Item SourceType=""Value"" DataType=""Text""><SourceValue xml:space=""preserve"">true</SourceValue>" +
                                 $@"</Item></Equals><Equals><Item SourceType=""Control"" SourceID=""{recurrenceCheckBox.Guid.ToString()}"" DataType=""boolean"" /><Item SourceType=""Value"" DataType=""Text""><SourceValue xml:space=""preserve"">false</SourceValue>" +
                                 $@"</Item></Equals></And>");
                eventHandler.Conditions.Add(CreateCondition(new List<Property> { new Property("Location", "Control"), new Property("Name", "AdvancedCondition") }, expression));

                // This disables the set-recurrence button, as the second handler does when
                // recurrence is off.
                var actSetSetRecurrenceButtonDisabled = CreateAction(SourceCode.Forms.Authoring.Eventing.ActionType.Method, ActionExecutionType.Synchronous, Guid.Empty,
                    new List<Property> { new Property("Location", "View"), new Property("ViewID", generatedView.Guid.ToString(), generatedView.Name, generatedView.DisplayName), new Property("ControlID", setRecurrenceButton.Guid.ToString(), setRecurrenceButton.Name, setRecurrenceButton.DisplayName) }, "");
                actSetSetRecurrenceButtonDisabled.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, MappingSourceType.Value, Guid.Empty, string.Empty,
                    Guid.Empty, "isenabled", MappingTargetType.Property, Guid.Empty, string.Empty, false, "false", ""));
                eventHandler.Actions.Add(actSetSetRecurrenceButtonDisabled);

                // This shows the start calendar's associated label again, reversing the third
                // handler.
                var actShowStartDateLabel = CreateAction(SourceCode.Forms.Authoring.Eventing.ActionType.Method, ActionExecutionType.Synchronous, Guid.Empty,
                    new List<Property> { new Property("Location", "View"), new Property("ViewID", generatedView.Guid.ToString(), generatedView.Name, generatedView.DisplayName), new Property("ControlID", eventStartDateControlGuidLabel.ToString(), eventStartDateControlLabel.Name, eventStartDateControlLabel.DisplayName) }, "");
                actShowStartDateLabel.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, MappingSourceType.Value, Guid.Empty, string.Empty,
                    Guid.Empty, "isvisible", MappingTargetType.Property, Guid.Empty, string.Empty, false, "true", ""));
                eventHandler.Actions.Add(actShowStartDateLabel);

                // This shows the end calendar's associated label again.
                var actShowEndDateLabel = CreateAction(SourceCode.Forms.Authoring.Eventing.ActionType.Method, ActionExecutionType.Synchronous, Guid.Empty,
                    new List<Property> { new Property("Location", "View"), new Property("ViewID", generatedView.Guid.ToString(), generatedView.Name, generatedView.DisplayName), new Property("ControlID", eventEndDateControlGuidLabel.ToString(), eventEndDateControlLabel.Name, eventEndDateControlLabel.DisplayName) }, "");
                actShowEndDateLabel.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, MappingSourceType.Value, Guid.Empty, string.Empty,
                    Guid.Empty, "isvisible", MappingTargetType.Property, Guid.Empty, string.Empty, false, "true", ""));
                eventHandler.Actions.Add(actShowEndDateLabel);

                // This shows the control found under label_EventDateDateControlName.
                var actShowDateOnlyLabelStartDate = CreateAction(SourceCode.Forms.Authoring.Eventing.ActionType.Method, ActionExecutionType.Synchronous, Guid.Empty,
                    new List<Property> { new Property("Location", "View"), new Property("ViewID", generatedView.Guid.ToString(), generatedView.Name, generatedView.DisplayName), new Property("ControlID", dateOnlyLabelCtrlId.ToString(), dateOnlyLabelControl.Name, dateOnlyLabelControl.DisplayName) }, "");
                actShowDateOnlyLabelStartDate.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, MappingSourceType.Value, Guid.Empty, string.Empty,
                    Guid.Empty, "isvisible", MappingTargetType.Property, Guid.Empty, string.Empty, false, "true", ""));
                eventHandler.Actions.Add(actShowDateOnlyLabelStartDate);

                // This shows the control found under label_EndDateDateControlName.
                var actShowDateOnlyLabelEndDate = CreateAction(SourceCode.Forms.Authoring.Eventing.ActionType.Method, ActionExecutionType.Synchronous, Guid.Empty,
                    new List<Property> { new Property("Location", "View"), new Property("ViewID", generatedView.Guid.ToString(), generatedView.Name, generatedView.DisplayName), new Property("ControlID", dateControlLabelId.ToString(), dateControlLabel.Name, dateControlLabel.DisplayName) }, "");
                actShowDateOnlyLabelEndDate.Parameters.Add(CreateMapping(Guid.Empty, string.Empty, MappingSourceType.Value, Guid.Empty, string.Empty,
                    Guid.Empty, "isvisible", MappingTargetType.Property, Guid.Empty, string.Empty, false, "true", ""));
                eventHandler.Actions.Add(actShowDateOnlyLabelEndDate);

                // The fourth and last handler is appended, so the event now carries four handlers.
                _viewEvent.Handlers.Add(eventHandler);
                #endregion when is uncheck and all-day-event is true


                // Attaching the event to BaseState.Events is what makes the rule part of the view.
                // This is the last operation in the try block, so an exception in any earlier step
                // leaves the view without this event.
                generatedView.BaseState.Events.Add(_viewEvent);
            }
            finally
            {
                // Clearing the locals does not detach anything from the view. The event and its
                // handlers remain referenced from generatedView.BaseState.Events after this method
                // returns.
                _viewEvent = null;
                eventHandler = null;
                expression = null;
                action = null;
            }
        }
        #endregion Private Methods
    }
}
