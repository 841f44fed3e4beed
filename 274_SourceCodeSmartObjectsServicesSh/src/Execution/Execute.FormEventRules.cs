/*
 * Adds the event rules that make a generated list or library form behave at run time: what happens
 * when the form loads and when its Save, Start Workflow and Check-In buttons are clicked.
 * UpdateFormEventsAndParams is the single entry point. It first updates the form parameters, then
 * looks up each existing event (form Init, then each button's OnClick) and grows its first handler
 * with nested conditional handlers and actions. Those rules pass IDs between the form parameters,
 * the main view instance and an optional attachments list view. The server version picks between
 * two navigation styles, and the library and form-type flags decide which button rules are built
 * at all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using Newtonsoft.Json;
using SourceCode.Data;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring.Validation;
using SourceCode.Framework;
using SourceCode.SharePoint15;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.RestApi;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.SharePoint.Integration.ClientContext;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.Management;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SOGeneration.Management;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SOManagement;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SPObjects;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Utilities;
using DependentLists = SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.DependentLists;
using Language = SourceCode.SmartObjects.Services.SharePoint.Integration.Utilities.Language;
using Eventing = SourceCode.Forms.Authoring.Eventing;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        #region Private Menthods
        /// <summary>
        /// Builds and attaches every run-time rule for one generated form, changing
        /// generatedForm.Events in place and returning nothing. Button arguments may be null, and
        /// their rules are then skipped. Guid.Empty for the attachments GUIDs turns off the
        /// attachments wiring. The events found by GetSmartFormsEvent must already have at least
        /// one handler, because every step writes into Handlers[0].
        /// </summary>
        private void UpdateFormEventsAndParams(Form generatedForm, View generatedView, Guid instanceId,
            string sourceUrl, Guid attachmentsListViewGuid, Guid attachmentsListViewAreaItemGuid,
            ViewFormType formType, Control buttonSave, Guid listViewSaveButtonOnClickDefinitionGuid,
            Guid listViewItemIDGridColDataLabelGuid, Guid listViewItemIDAddEditDataLabelGuid,
            IEnumerable<ValidationGroupControl> newValidationGroupControls, FormsGeneration formsGeneration, int serverVersion,
            bool isDocLib, Control buttonCheckIn, Control buttonStartWorkflow, Guid navToOpenInExpressionGuid,
            bool isDefaultContentType, Control dlDynamicListTitleControl, ControlExpression dynamicListIdExpression)
        {
            // These locals are reused for every rule section in turn, so each holds only the
            // object most recently built.
            Event newFormEvent = null;
            Handler newFormHandler = null;
            LogicalExpression newLogicalExpression = null;
            Eventing.Action newAction = null;

            // The view is cast to PersistableObject to read its Guid, which identifies the view
            // definition, not its placement on the form.
            var generatedViewGuid =  ((PersistableObject)generatedView).Guid;
            // Resolves the instance ID of this view in the form's panels. Mappings that read from
            // or write to the main view use this placed instance rather than the view definition
            // GUID.
            var viewsPanelGuid = formsGeneration.GetInstanceId(generatedViewGuid, generatedForm.Panels);

            try
            {
                #region Init Event Rules

                // Form parameters are updated first for the form type, the library flag and the
                // content-type flag. The rules below refer to form parameters by name, such as ID,
                // IsDlg, mobile, Source, redirect, SerialNo and FormIsValid.
                UpdateFormParameters(generatedForm, formType, isDocLib, isDefaultContentType);
                // Fetches the form's Init event. All load-time rules below go into its first
                // handler.
                newFormEvent = GetSmartFormsEvent(generatedForm.Events, EventType.Condition, EventSourceType.Form, "Init", ((PersistableObject)generatedForm).Guid);
                // Only Edit and Display forms open an existing item, so only they pass the item ID
                // into the views and add the blank-ID recovery rule.
                if (formType == ViewFormType.Edit || formType == ViewFormType.Display)
                {
                    //set the add/edit view parameter ID and set the FormType
                    if (newFormEvent.Handlers[0].Actions.Count > 0)
                    {
                        // The existing Init actions are walked so that ID parameters can be
                        // attached to the actions that initialise the main view and the
                        // attachments view.
                        foreach (Eventing.Action action in newFormEvent.Handlers[0].Actions)
                        {
                            // Each existing Init action is switched to asynchronous execution
                            // before it is filtered, so this also applies to actions that are then
                            // skipped.
                            action.ExecutionType = ActionExecutionType.Async;
                            // Skips any action that is not a view Init call carrying a ViewID,
                            // because only those can take view parameters.
                            if (!action.Properties.Contains("Method") || !action.Properties["Method"].Equals("Init") || !action.Properties.Contains("ViewID"))
                                continue;

                            // The ViewID property holds a GUID string, so the comparison ignores
                            // case. A match means this action loads the main view.
                            if (action.Properties["ViewID"].Equals(((PersistableObject)generatedView).Guid.ToString(), StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Passes the form's ID parameter into the view's ID parameter on
                                // the placed view instance, so the view loads the requested item.
                                action.Parameters.Add(CreateMapping(
                                    Guid.Empty, "ID", MappingSourceType.FormParameter,
                                    Guid.Empty, string.Empty, Guid.Empty, "ID",
                                    MappingTargetType.View, viewsPanelGuid, string.Empty, true));
                            }

                            // The same action is checked against the attachments list view too.
                            // With Guid.Empty there, only an action whose ViewID is the empty GUID
                            // could match.
                            if (action.Properties["ViewID"].Equals(attachmentsListViewGuid.ToString(), StringComparison.InvariantCultureIgnoreCase))
                            {
                                // The attachments view is told which parent item to list by
                                // receiving the form ID as its ItemID parameter.
                                action.Parameters.Add(CreateMapping(
                                    Guid.Empty, "ID", MappingSourceType.FormParameter,
                                    Guid.Empty, string.Empty, Guid.Empty, "ItemID",
                                    MappingTargetType.View, attachmentsListViewAreaItemGuid, string.Empty, false));
                                // Passes the current form type, for example "Edit" or "Display",
                                // as a literal value into the attachments view's FormType
                                // parameter.
                                action.Parameters.Add(CreateMapping(
                                    Guid.Empty, "Sources", MappingSourceType.Value,
                                    Guid.Empty, string.Empty, Guid.Empty, "FormType",
                                    MappingTargetType.View, attachmentsListViewAreaItemGuid, string.Empty, false,
                                    formType.ToString()));
                            }
                        }

                    }

                    // Starts a nested handler that runs only when the form was opened without an
                    // ID.
                    newFormHandler = CreateHandler(HandlerType.Event, new Property("Location", "form"));
                    // The condition is written as XML: it is true when the ID form parameter is
                    // blank.
                    newLogicalExpression = CreateLogicalExpression(
                        @"<IsBlank><Item SourceType=""FormParameter"" SourceID=""ID"" DataType=""Text"" /></IsBlank>");
                    newFormHandler.Conditions.Add(CreateCondition(new List<Property>
                    {
                        new Property("Location", "Form"),
                        new Property("Name", "SimpleBlankFormParameterCondition")
                    },
                        newLogicalExpression));

                    // A synchronous Transfer action that copies data after the view has loaded
                    // without an item ID.
                    newAction = new Eventing.Action
                    {
                        ActionType = ActionType.Transfer,
                        ExecutionType = ActionExecutionType.Sync
                    };
                    // Transfer properties name the form as the target, by GUID, name and display
                    // name.
                    newAction.Properties.Add("Location", "Form");
                    newAction.Properties.Add("FormID", ((PersistableObject)generatedForm).Guid, generatedForm.Name,
                        generatedForm.DisplayName);

                    // Looks up the ID field of the view's source, whose GUID serves as the source
                    // ID in the mappings below.
                    Field idField = null;
                    generatedView.Source.Fields.TryGetField("ID", out idField);

                    // Example: if the ID field's GUID is G, each of the following mappings reads
                    // field G from the placed view instance.
                    var guidId = ((PersistableObject) idField).Guid.ToString();

                    // Copies the view's ID field back into the ID form parameter.
                    newAction.Parameters.Add(CreateMapping(
                        Guid.Empty, guidId, MappingSourceType.View, viewsPanelGuid, string.Empty, Guid.Empty,
                        "ID", MappingTargetType.FormParameter));

                    // Also writes the same value into the view's own ID parameter on the same
                    // instance.
                    newAction.Parameters.Add(CreateMapping(
                        Guid.Empty, guidId, MappingSourceType.View, viewsPanelGuid, string.Empty, Guid.Empty,
                        "ID", MappingTargetType.View, viewsPanelGuid));

                    // When an attachments list view exists, it also receives the ID as ItemID.
                    if (attachmentsListViewGuid != Guid.Empty)
                    {

                        newAction.Parameters.Add(CreateMapping(
                           Guid.Empty, guidId, MappingSourceType.View, viewsPanelGuid, string.Empty, Guid.Empty,
                           "ItemID", MappingTargetType.View, attachmentsListViewAreaItemGuid));

                    }
                    newFormHandler.Actions.Add(newAction);

                    // Inserted at index 0, so this handler comes before any handlers that were
                    // already in the Init event.
                    newFormEvent.Handlers[0].Handlers.Insert(0, newFormHandler);
                }

                // Two more nested handlers are each inserted at index 0. After all three inserts
                // the order is: mobile rule, IsDlg rule, blank-ID rule (Edit and Display only),
                // then the earlier handlers.
                newFormHandler = CreateHandler(HandlerType.Event, new Property("Location", "form"));
                newFormEvent.Handlers[0].Handlers.Insert(0, newFormHandler);

                // True when the IsDlg form parameter has any value, that is, when the form is
                // opened in dialog mode.
                newLogicalExpression = CreateLogicalExpression(
                    @"<IsNotBlank><Item SourceType=""FormParameter"" SourceID=""IsDlg"" DataType=""text"" /></IsNotBlank>");
                newFormHandler.Conditions.Add(CreateCondition(new List<Property>
                        {
                            new Property("Location", "Form"),
                            new Property("Name", "SimpleNotBlankFormParameterCondition")
                        },
                    newLogicalExpression));

                // An asynchronous SetFormProperties transfer that changes the form's own control
                // properties.
                var newFormAction = CreateAction(Eventing.ActionType.Transfer,
                    Eventing.ActionExecutionType.Async, Guid.Empty,
                    new List<Property>
                    {
                        new Property("Location", "Form"),
                        new Property("DesignTemplate", "SetFormProperties"),
                        new Property("FormID", ((PersistableObject)generatedForm).Guid.ToString(), generatedForm.Name,
                            generatedForm.DisplayName)
                    });
                // Sets the form control's Width to the literal "100%". The form GUID string is
                // passed as the target control.
                newFormAction.Parameters.Add(CreateMapping(Guid.Empty, "Sources", MappingSourceType.Value, Guid.Empty,
                    string.Empty,
                    Guid.Empty,
                    "Width",
                    MappingTargetType.Control,
                    Guid.Empty, ((PersistableObject)generatedForm).Guid.ToString(), false, "100%"));
                // The IsDlg handler carries only this one action.
                newFormHandler.Actions.Add(newFormAction);


                newFormHandler = CreateHandler(HandlerType.Event, new Property("Location", "form"));
                // Inserted at index 0, so this handler ends up ahead of the IsDlg handler added
                // just before it.
                newFormEvent.Handlers[0].Handlers.Insert(0, newFormHandler);

                // True only when the mobile form parameter equals the text "0". Any other value,
                // or a blank one, makes it false.
                newLogicalExpression = CreateLogicalExpression(
                    @"<Equals><Item SourceType=""FormParameter"" SourceID=""mobile"" DataType=""text"" /><Item SourceType=""Value"" DataType=""Text"">0</Item></Equals>");
                newFormHandler.Conditions.Add(CreateCondition(new List<Property>
                        {
                            new Property("Location", "Form"),
                            new Property("Name", "SimpleEqualFormParameterCondition")
                        },
                    newLogicalExpression));

                // Unlike the IsDlg action, this SetFormProperties transfer runs synchronously.
                newFormAction = CreateAction(Eventing.ActionType.Transfer,
                    Eventing.ActionExecutionType.Sync, Guid.Empty,
                    new List<Property>
                    {
                        new Property("Location", "Form"),
                        new Property("DesignTemplate", "SetFormProperties"),
                        new Property("FormID", ((PersistableObject) generatedForm).Guid.ToString(),
                            generatedForm.Name, generatedForm.DisplayName)
                    });
                // In this case Width is set to "100%".
                newFormAction.Parameters.Add(CreateMapping(Guid.Empty, "Sources", MappingSourceType.Value, Guid.Empty,
                    string.Empty,
                    Guid.Empty,
                    "Width",
                    MappingTargetType.Control,
                    Guid.Empty, ((PersistableObject)generatedForm).Guid.ToString(), false, "100%"));
                // MinWidth is set to "0px" so that a minimum width does not keep the form from
                // shrinking to the available width.
                newFormAction.Parameters.Add(CreateMapping(Guid.Empty, "Sources", MappingSourceType.Value, Guid.Empty,
                    string.Empty,
                    Guid.Empty, "MinWidth",
                    MappingTargetType.Control,
                    Guid.Empty, ((PersistableObject)generatedForm).Guid.ToString(), false, "0px"));
                newFormHandler.Actions.Add(newFormAction);

                // Adds the rules for the dynamic list title, using the same Init event, the view
                // instance and the form type.
                AddDynamicViewTitleRules(newFormEvent, dlDynamicListTitleControl, dynamicListIdExpression, viewsPanelGuid, generatedView, formType);

                #endregion

                #region Button Save Rules

                // Save rules are built only when a Save button exists, and only for New and Edit
                // forms. Other form types fall through the switch and add nothing.
                if (buttonSave != null)
                {
                    // Swaps the working event to the Save button's OnClick event. Rules added from
                    // here on go into that event's first handler.
                    newFormEvent = GetSmartFormsEvent(generatedForm.Events, EventType.Condition, EventSourceType.Control, "OnClick", ((PersistableObject)buttonSave).Guid);
                    switch (formType)
                    {
                        case ViewFormType.New:
                            // Attachment handling on New needs both an attachments list view and
                            // the definition ID of that view's save event. Otherwise this block is
                            // skipped entirely.
                            if (attachmentsListViewGuid != Guid.Empty && listViewSaveButtonOnClickDefinitionGuid != Guid.Empty)
                            {
                                //Trigger to save the List View Inline Edit Rule
                                newAction = CreateAction(Eventing.ActionType.Transfer,
                                    Eventing.ActionExecutionType.Sync, Guid.Empty,
                                    new List<Property>
                                    {
                                        new Property("Location", "Form"),
                                        new Property("FormID", ((PersistableObject) generatedForm).Guid.ToString(),
                                            generatedForm.Name,
                                            generatedForm.DisplayName)
                                    });

                                // The ID field is looked up again so its GUID can be used as the
                                // mapping source.
                                Field idField = null;
                                generatedView.Source.Fields.TryGetField("ID", out idField);
                                //Set the ID
                                newAction.Parameters.Add(CreateMapping(Guid.Empty, ((PersistableObject) idField).Guid.ToString(),
                                    MappingSourceType.View, viewsPanelGuid, string.Empty, Guid.Empty, "ItemID",
                                    MappingTargetType.View, attachmentsListViewAreaItemGuid));
                                //Set the FormType to "New"
                                newAction.Parameters.Add(CreateMapping(Guid.Empty, "Sources", MappingSourceType.Value,
                                    Guid.Empty, string.Empty, Guid.Empty, "FormType",
                                    MappingTargetType.View, attachmentsListViewAreaItemGuid, string.Empty, false, "New"));
                                //Set the ID to the Grid Label
                                newAction.Parameters.Add(CreateMapping(Guid.Empty, ((PersistableObject) idField).Guid.ToString(),
                                    MappingSourceType.View, viewsPanelGuid, string.Empty, Guid.Empty,
                                    listViewItemIDGridColDataLabelGuid.ToString(),
                                    MappingTargetType.Label, attachmentsListViewAreaItemGuid));
                                // The same ID is also written to the add/edit data label in the
                                // attachments view, so the grid and the add/edit area both show
                                // the new item's ID.
                                newAction.Parameters.Add(CreateMapping(Guid.Empty, ((PersistableObject) idField).Guid.ToString(),
                                    MappingSourceType.View, viewsPanelGuid, string.Empty, Guid.Empty,
                                    listViewItemIDAddEditDataLabelGuid.ToString(),
                                    MappingTargetType.Label, attachmentsListViewAreaItemGuid));
                                
                                // Inserted at index 1, after the action already at index 0. The
                                // item's ID is read from the view at this point in the sequence,
                                // behind that first action.
                                newFormEvent.Handlers[0].Actions.Insert(1, newAction);

                                // Placed at index 2, right after the transfer. It runs the
                                // attachments view's own save event inside the attachments area,
                                // so the attachment rows are saved once they know the parent
                                // ItemID.
                                newFormEvent.Handlers[0].Actions.Insert(2, CreateAction(Eventing.ActionType.NavigateTo,
                                    Eventing.ActionExecutionType.Sync, Guid.Empty,
                                    new List<Property>
                                    {
                                        new Property("Location", "Form"),
                                        new Property("EventID", listViewSaveButtonOnClickDefinitionGuid.ToString())
                                    }, attachmentsListViewAreaItemGuid.ToString()));
                            }
                            // Receives the conditional action built by
                            // AddFormValidationGroupAndRule, which each Save handler below places
                            // first.
                            Eventing.Action newButtonSaveRuleIfStatement = null;
                            // Adds the validation group and validation rule to this OnClick event
                            // and returns the action that the Save branches reuse.
                            AddFormValidationGroupAndRule(newValidationGroupControls, instanceId, formsGeneration, newFormEvent, generatedForm, out newButtonSaveRuleIfStatement);

                            // The first branch handles forms opened with a Source parameter.
                            newFormHandler = CreateHandler(HandlerType.Event, new Property("Location", "form"));
                            // True when the Source form parameter has a value.
                            newLogicalExpression = CreateLogicalExpression(
                                @"<IsNotBlank><Item SourceType=""FormParameter"" SourceID=""Source"" DataType=""text"" /></IsNotBlank>");
                            newFormHandler.Conditions.Add(CreateCondition(new List<Property>
                            {
                                new Property("Location", "Form"),
                                new Property("Name", "SimpleNotBlankFormParameterCondition")
                            },
                                newLogicalExpression));
                            // NewAction() is called once per handler rather than sharing one
                            // object, and the result is inserted at index 0 so it runs before the
                            // navigation.
                            newFormHandler.Actions.Insert(0, newButtonSaveRuleIfStatement.NewAction());
                            // Servers above version 14 (for example 15) navigate to the Source
                            // parameter using the open-in expression. Version 14 or lower uses the
                            // redirect parameter in the current window.
                            if (serverVersion > 14)
                            {
                                newFormHandler.Actions.Add(NavigateToUrlActionWithParameter(instanceId, "Source",
                                    NavigateUrlParameterValueSourceType.FormParameter, NavigateUrlOpenIn.Expression,
                                    false, navToOpenInExpressionGuid.ToString()));
                            }
                            else
                            {
                                // Older servers take the return address from the redirect form
                                // parameter.
                                newFormHandler.Actions.Add(NavigateToUrlActionWithParameter(instanceId, "redirect",
                                    NavigateUrlParameterValueSourceType.FormParameter, NavigateUrlOpenIn.Current));
                            }
                            // Appended after any existing nested handlers, unlike the Init
                            // handlers, which are inserted at the front.
                            newFormEvent.Handlers[0].Handlers.Add(newFormHandler);


                            // The second branch covers a blank Source, where there is nowhere to
                            // navigate back to.
                            newFormHandler = CreateHandler(HandlerType.Event, new Property("Location", "form"));

                            newLogicalExpression = CreateLogicalExpression(
                                @"<IsBlank><Item SourceType=""FormParameter"" SourceID=""Source"" DataType=""text"" /></IsBlank>");
                            // The blank and not-blank conditions on Source exclude each other, so
                            // only one of the two Save branches applies to a given value.
                            newFormHandler.Conditions.Add(CreateCondition(new List<Property>
                            {
                                new Property("Location", "Form"),
                                new Property("Name", "SimpleBlankFormParameterCondition")
                            },
                                newLogicalExpression));
                            // A separate copy of the conditional action is placed first, as in the
                            // other branch.
                            newFormHandler.Actions.Insert(0, newButtonSaveRuleIfStatement.NewAction());
                            // Instead of navigating, this branch closes the form, naming a fixed
                            // form ID in its properties.
                            newFormHandler.Actions.Add(CreateAction(Eventing.ActionType.CloseForm,
                                Eventing.ActionExecutionType.Sync, Guid.Empty,
                                new List<Property>
                                {
                                    new Property("Location", "Form"),
                                    new Property("FormID", "c3322f66-ff78-4693-b206-0f8370525084", "CALRELIO for SharePoint Message", "CALRELIO for SharePoint Message")
                                }));
                            newFormEvent.Handlers[0].Handlers.Add(newFormHandler);

                            break;
                        case ViewFormType.Edit:
                            // Edit-form attachment wiring is checked on the attachments area item
                            // GUID together with the save event definition ID.
                            if (attachmentsListViewAreaItemGuid != Guid.Empty && listViewSaveButtonOnClickDefinitionGuid != Guid.Empty)
                            {

                                // The initial Field value is replaced by the out argument of
                                // TryGetField.
                                Field idField = new Field();
                                generatedView.Source.Fields.TryGetField("ID", out idField);

                                //Trigger to save the List View Inline Edit Rule
                                newAction = CreateAction(Eventing.ActionType.Transfer,
                                    Eventing.ActionExecutionType.Sync, Guid.Empty,
                                    new List<Property>
                                    {
                                        new Property("Location", "Form"),
                                        new Property("FormID", ((PersistableObject) generatedForm).Guid.ToString(),
                                            generatedForm.Name,
                                            generatedForm.DisplayName)
                                    });
                                //Set the ID
                                newAction.Parameters.Add(CreateMapping(Guid.Empty, ((PersistableObject)idField).Guid.ToString(),
                                    MappingSourceType.View, viewsPanelGuid, string.Empty, Guid.Empty, "ItemID",
                                    MappingTargetType.View, attachmentsListViewAreaItemGuid));
                                // On Edit the item already has an ID, so only ItemID is passed to
                                // the attachments view. The action is appended rather than
                                // inserted at a fixed index.
                                newFormEvent.Handlers[0].Actions.Add(newAction);

                                // Runs the attachments view's save event in its area after the
                                // ItemID has been set.
                                newFormEvent.Handlers[0].Actions.Add(CreateAction(Eventing.ActionType.NavigateTo,
                                    Eventing.ActionExecutionType.Sync, Guid.Empty,
                                    new List<Property>
                                    {
                                        new Property("Location", "Form"),
                                        new Property("EventID", listViewSaveButtonOnClickDefinitionGuid.ToString())
                                    }, attachmentsListViewAreaItemGuid.ToString()));
                            }

                            // This overload returns no conditional action. The Edit branch instead
                            // relies on the FormIsValid parameter set next.
                            AddFormValidationGroupAndRule(newValidationGroupControls, instanceId, formsGeneration, newFormEvent, generatedForm);

                            // Appended after the validation actions, this transfer sets the
                            // FormIsValid form parameter to "true" at that point in the sequence.
                            newAction = new Eventing.Action
                            {
                                ActionType = ActionType.Transfer,
                                ExecutionType = ActionExecutionType.Sync
                            };
                            newAction.Properties.Add("Location", "Form");
                            newAction.Properties.Add("FormID", ((PersistableObject)generatedForm).Guid, generatedForm.Name,
                                generatedForm.DisplayName);
                            // Writes the literal "true" into the FormIsValid form parameter.
                            newAction.Parameters.Add(CreateMapping(Guid.Empty, "Sources", MappingSourceType.Value,
                                Guid.Empty, string.Empty,
                                Guid.Empty, "FormIsValid", MappingTargetType.FormParameter, Guid.Empty, string.Empty, false, "true"));
                            newFormEvent.Handlers[0].Actions.Add(newAction);

                            // A nested handler decides whether to navigate away after an Edit
                            // save.
                            newFormHandler = CreateHandler(HandlerType.Event, new Property("Location", "form"));
                            
                            
                            // The first condition requires the SerialNo form parameter to be
                            // blank.
                            newLogicalExpression = CreateLogicalExpression(
                                @"<IsBlank><Item SourceType=""FormParameter"" SourceID=""SerialNo"" DataType=""Text"" /></IsBlank>");
                            newFormHandler.Conditions.Add(CreateCondition(new List<Property>
                            {
                                new Property("Location", "Form"),
                                new Property("Name", "SimpleBlankFormParameterCondition")
                            },
                                newLogicalExpression));

                            // The second condition, on the same handler, requires FormIsValid to
                            // have a value. It is set only by the transfer appended above.
                            newLogicalExpression = CreateLogicalExpression(
                                @"<IsNotBlank><Item SourceType=""FormParameter"" SourceID=""FormIsValid"" DataType=""Text"" /></IsNotBlank>");
                            newFormHandler.Conditions.Add(CreateCondition(new List<Property>
                            {
                                new Property("Location", "Form"),
                                new Property("Name", "SimpleNotBlankFormParameterCondition")
                            },
                                newLogicalExpression));

                            // Picks the navigation style by server version, as in the New branch.
                            if (serverVersion > 14)
                            {
                                newFormHandler.Actions.Add(NavigateToUrlActionWithParameter(instanceId, "Source",
                                    NavigateUrlParameterValueSourceType.FormParameter, NavigateUrlOpenIn.Expression,
                                    false, navToOpenInExpressionGuid.ToString()));
                            }
                            else
                            {
                                newFormHandler.Actions.Add(NavigateToUrlActionWithParameter(instanceId, "redirect",
                                    NavigateUrlParameterValueSourceType.FormParameter, NavigateUrlOpenIn.Current));
                            }
                            // Appended to the Save event's nested handlers, after anything already
                            // there.
                            newFormEvent.Handlers[0].Handlers.Add(newFormHandler);
                            break;
                    }
                }

                #endregion

                #region Button Start Workflow Rules

                // Start Workflow rules apply only to document libraries that have the button.
                if (isDocLib && buttonStartWorkflow != null)
                {
                    // New forms get no Start Workflow rule, because only Edit and Display forms
                    // have an existing item.
                    if (formType == ViewFormType.Edit || formType == ViewFormType.Display)
                    {
                        //Button OnClick Event Rule (If the first-time the rule has been added and then apply.
                        newFormEvent = GetSmartFormsEvent(generatedForm.Events, EventType.Condition, EventSourceType.Control, "OnClick", ((PersistableObject)buttonStartWorkflow).Guid, true);

                        // When the button has no OnClick event yet, one is created and registered
                        // on the form.
                        if (newFormEvent == null)
                        {
                            // The new event is tied to the button's GUID and holds the view, a
                            // friendly rule name from resources and the form's display name as its
                            // location.
                            newFormEvent = CreateEvent(EventType.Condition, ((PersistableObject)buttonStartWorkflow).Guid, EventSourceType.Control,
                                          Guid.Empty, "OnClick", new List<Property>
                                                    {new Property("ViewID", ((PersistableObject)generatedView).Guid.ToString(), generatedView.Name, generatedView.DisplayName),
                                                     new Property("RuleFriendlyName", Resources.label_WhenStartWorkflowButtonIsClickedRuleName),
                                                     new Property("Location", generatedForm.DisplayName)}, instanceId.ToString());

                            // The new event must be added to the form's events, or the rules
                            // attached below would not be stored with the form.
                            generatedForm.Events.Add(newFormEvent);
                        }

                        // Navigation after starting the workflow happens only when the form has an
                        // item ID.
                        newFormHandler = CreateHandler(HandlerType.Event, new Property("Location", "form"));
                        // True when the ID form parameter has a value.
                        newLogicalExpression = CreateLogicalExpression(
                            @"<IsNotBlank><Item SourceType=""FormParameter"" SourceID=""ID"" DataType=""Text"" /></IsNotBlank>");
                        newFormHandler.Conditions.Add(CreateCondition(new List<Property>
                        {
                            new Property("Location", "Form"),
                            new Property("Name", "SimpleNotBlankFormParameterCondition")
                        },
                            newLogicalExpression));

                        // Uses the same version split as the Save rules: Source with the open-in
                        // expression above version 14, otherwise redirect in the current window.
                        if (serverVersion > 14)
                        {
                            newFormHandler.Actions.Add(NavigateToUrlActionWithParameter(instanceId, "Source",
                                NavigateUrlParameterValueSourceType.FormParameter, NavigateUrlOpenIn.Expression,
                                false, navToOpenInExpressionGuid.ToString()));
                        }
                        else
                        {
                            newFormHandler.Actions.Add(NavigateToUrlActionWithParameter(instanceId, "redirect",
                                NavigateUrlParameterValueSourceType.FormParameter, NavigateUrlOpenIn.Current));
                        }
                        // Appended after any handlers the event already contains.
                        newFormEvent.Handlers[0].Handlers.Add(newFormHandler);
                    }
                }
                #endregion

                #region Button Check-In Rules

                // Check-In rules apply only to document libraries that have the button, and the
                // switch below acts only for Edit forms.
                if (isDocLib && buttonCheckIn != null)
                {
                    // Swaps the working event to the Check-In button's OnClick event.
                    newFormEvent = GetSmartFormsEvent(generatedForm.Events, EventType.Condition, EventSourceType.Control, "OnClick", ((PersistableObject)buttonCheckIn).Guid);

                    switch (formType)
                    {
                        case ViewFormType.Edit:

                            // Check-In runs the same form validation as Save before setting
                            // FormIsValid.
                            AddFormValidationGroupAndRule(newValidationGroupControls, instanceId, formsGeneration, newFormEvent, generatedForm);

                            // Sets FormIsValid to "true" once the preceding validation actions
                            // have run, as in the Edit Save rule.
                            newAction = new Eventing.Action
                            {
                                ActionType = ActionType.Transfer,
                                ExecutionType = ActionExecutionType.Sync
                            };
                            newAction.Properties.Add("Location", "Form");
                            newAction.Properties.Add("FormID", ((PersistableObject)generatedForm).Guid, generatedForm.Name,
                                generatedForm.DisplayName);
                            newAction.Parameters.Add(CreateMapping(Guid.Empty, "Sources", MappingSourceType.Value,
                                Guid.Empty, string.Empty,
                                Guid.Empty, "FormIsValid", MappingTargetType.FormParameter, Guid.Empty, string.Empty, false, "true"));
                            newFormEvent.Handlers[0].Actions.Add(newAction);

                            // Navigation after check-in needs a blank SerialNo and a non-blank
                            // FormIsValid, the same two conditions as the Edit Save handler.
                            newFormHandler = CreateHandler(HandlerType.Event, new Property("Location", "form"));
                            newLogicalExpression = CreateLogicalExpression(
                                @"<IsBlank><Item SourceType=""FormParameter"" SourceID=""SerialNo"" DataType=""Text"" /></IsBlank>");
                            newFormHandler.Conditions.Add(CreateCondition(new List<Property>
                            {
                                new Property("Location", "Form"),
                                new Property("Name", "SimpleBlankFormParameterCondition")
                            },
                                newLogicalExpression));

                            newLogicalExpression = CreateLogicalExpression(
                                @"<IsNotBlank><Item SourceType=""FormParameter"" SourceID=""FormIsValid"" DataType=""Text"" /></IsNotBlank>");
                            newFormHandler.Conditions.Add(CreateCondition(new List<Property>
                            {
                                new Property("Location", "Form"),
                                new Property("Name", "SimpleNotBlankFormParameterCondition")
                            },
                                newLogicalExpression));
                            // The navigation style is chosen by server version, as for the other
                            // buttons.
                            if (serverVersion > 14)
                            {
                                newFormHandler.Actions.Add(NavigateToUrlActionWithParameter(instanceId, "Source",
                                    NavigateUrlParameterValueSourceType.FormParameter, NavigateUrlOpenIn.Expression,
                                    false, navToOpenInExpressionGuid.ToString()));
                            }
                            else
                            {
                                newFormHandler.Actions.Add(NavigateToUrlActionWithParameter(instanceId, "redirect",
                                    NavigateUrlParameterValueSourceType.FormParameter, NavigateUrlOpenIn.Current));
                            }
                            // Added after the event's existing nested handlers.
                            newFormEvent.Handlers[0].Handlers.Add(newFormHandler);
                            break;
                    }
                }
                #endregion
            }
            finally
            {
                // The finally block clears the reused locals whether or not an exception occurred.
                // Exceptions are not caught here and still reach the caller.
                newFormEvent = null;
                newFormHandler = null;
                newLogicalExpression = null;
                newAction = null;
            }
        }
        #endregion
    }
}
