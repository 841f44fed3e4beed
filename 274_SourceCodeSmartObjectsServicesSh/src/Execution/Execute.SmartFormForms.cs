/*
 * Builds or updates one SmartForms form for a SharePoint content type, storing its results in the
 * shared GenerationProperties and in the FormsToDeploy and FormViewCollection lists.
 * ManageSmartFormForms first tags the form with SharePoint form-type properties and then takes one
 * of three paths. Full generation adds a dynamic title area, a navigation expression and Save,
 * Edit and Cancel rules. A first-run refresh applies to a document library Edit form. Any other
 * case reconciles the attachments view, the list item ID mapping and validation. Updated forms are
 * then checked out and every form is queued, with its runtime path appended to sfForm.Url.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Styling;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.Management;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.Rules;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    /// <summary>
    /// Represents the base class from which all execution classes derive.
    /// </summary>
    public partial class Execute
    {
#region Private Methods

        /// <summary>
        /// Manage the SmartForms forms as described by the parameters.
        /// </summary>
        /// <param name="formsManager">FormsManager object used to interact with the Forms web service.</param>
        /// <param name="connection">HostClient connection with which to interact with the server.</param>
        /// <param name="formsGeneration">FormsGeneration object used in updating the form controls.</param>
        /// <param name="sfForm">Form object containing the details of the form being managed.</param>
        /// <param name="sfView">View object containing the details of the view being managed.</param>
        /// <param name="sfContentType">ContentType object for which the view is being generated.</param>
        private void ManageSmartFormForms(
            FormsManager formsManager,
            BaseAPIConnection connection,
            FormsGeneration formsGeneration,
            ISFForm sfForm,
            ISFView sfView,
            ISFContentType sfContentType)
        {
            // These locals are declared outside the try block so the finally block can clear them,
            // together with the event, handler and action objects that this method stores on
            // sfView.
            ControlExpression navToOpenInExpression = null;
            Event oneStepRuleEvent = null;

            try
            {
                // Set Edit ID after it has been created
                GenerationProperties.EditFormId = sfForm.ViewFormType.Equals(ViewFormType.Edit) ? sfForm.Form.Guid : GenerationProperties.EditFormId;
                GenerationProperties.EditForm = sfForm.ViewFormType.Equals(ViewFormType.Edit) ? sfForm.Form : GenerationProperties.EditForm;

                // Set header form and page properties
                // Default form depends on user config
                if (sfForm.Form.Properties.Contains("SPFormType"))
                {
                    sfForm.Form.Properties.Set("SPFormType", sfForm.ViewFormType.ToString());
                    if (sfForm.ViewFormType == ViewFormType.New || sfForm.ViewFormType == ViewFormType.Edit)
                    {
                        sfForm.Form.Properties.Set("SPDefaultForm", sfContentType.IsDefault.ToString());
                    }
                    else
                    {
                        sfForm.Form.Properties.Set("SPDefaultForm", "false");
                    }
                }
                else
                {
                    sfForm.Form.Properties.Add("SPFormType", sfForm.ViewFormType.ToString());
                    if (sfForm.ViewFormType == ViewFormType.New || sfForm.ViewFormType == ViewFormType.Edit)
                    {
                        sfForm.Form.Properties.Add("SPDefaultForm", sfContentType.IsDefault.ToString());
                    }
                    else
                    {
                        sfForm.Form.Properties.Add("SPDefaultForm", "false");
                    }
                }

                // Set dynamic list title controls and hidden dynamic listid controls
                Control dynamicListTitleControl = this.CreateDynamicListTitleControl();
                // The returned expression is passed to UpdateFormEventsAndParams in both
                // generation paths and is not used anywhere else in this method.
                ControlExpression dynamicListIdExpression = RuleGeneration.AddDynamicListIdExpressionIfNotExists(sfForm.Form);

                // Three paths follow: Generate builds a new form, an Update of an Edit form for a
                // document library on the first run repeats the event and parameter wiring, and
                // every other case, including later Update runs, goes to the final else branch.
                if (sfForm.ManageType.Equals(ViewFormGenManageType.Generate))
                {
                    // The array holds only the dynamic list title control. It is added to the
                    // form's control collection and also wrapped in an area, so the area refers to
                    // a control that the form already owns.
                    Control[] controls =
                    {
                        dynamicListTitleControl
                    };

                    // Wrap controls in an Area control
                    foreach (Control control in controls)
                    {
                        sfForm.Form.Controls.Add(control);
                    }

                    Area customControlArea = this.CreateDynamicControlArea(controls);

                    // Add the area to the form
                    this.AddDynamicAreaControls(sfForm.Form, customControlArea);
                    // The new area is appended to the first panel, which assumes the generated
                    // form has at least one panel.
                    sfForm.Form.Panels[0].Areas.Add(customControlArea);

                    // The 60 px unit is the same value the first-run document library branch
                    // passes, so both paths style the form the same way.
                    this.SetFormStyles(sfForm.Form, new Unit(60, UnitType.px));

                    // The "redirect" form parameter is added for every server version except 15.
                    // The Cancel rule below reads "redirect" only when ServerVersion is 14 or
                    // lower.
                    if (GenerationProperties.ServerVersion != 15)
                    {
                        sfForm.Form.Parameters.Add(new FormParameter("redirect", ParameterDataType.text, String.Empty));
                    }

                    // Get the instance id of the outer control, not the view
                    var instanceId = formsGeneration.GetInstanceId(sfView.Id, sfForm.Form.Panels);
                    sfForm.Form.Controls[instanceId].Properties.Add("Title", sfForm.Title);

                    var associatedContentTypeId = Guid.Empty;

                    // Only set the associated content type id if the attachments exist else the resulting URL will be escaped wrongly.
                    if (GenerationProperties.Attachments.ListViewId != Guid.Empty)
                    {
                        // If attachments exist then there will be content type
                        associatedContentTypeId = sfForm.Form.Controls[GenerationProperties.Attachments.ListViewName].Guid;
                    }

                    // The expression yields "_parent" when the IsDlg form parameter is blank and
                    // "_self" otherwise. A form opened in a dialog therefore navigates within the
                    // dialog, and a form opened as a page navigates its parent.
                    var dynamicallySetEditLink = "<If><IsBlank><Item SourceType=\"FormParameter\" SourceID=\"IsDlg\" DataType=\"text\" /></IsBlank><Item SourceType=\"Value\""
                                                              + " DataType=\"Text\"><SourceValue xml:space=\"preserve\">_parent</SourceValue></Item><Item SourceType=\"Value\" DataType=\"Text\">"
                                                              + "<SourceValue xml:space=\"preserve\">_self</SourceValue></Item></If>";

                    // The expression is added to the form before its Guid is passed to
                    // UpdateFormEventsAndParams and to the Cancel navigation below, so those rules
                    // refer to an expression that exists on the form.
                    navToOpenInExpression = CreateControlExpression("NavToOpenIn",
                        dynamicallySetEditLink);

                    sfForm.Form.Expressions.Add(navToOpenInExpression);

                    // This call is shared with the first-run document library branch. It receives
                    // the navigation expression Guid, the dynamic title control and the list ID
                    // expression created above, plus the Save, Check In and Start Workflow buttons
                    // and the validation group controls from the view.
                    UpdateFormEventsAndParams(sfForm.Form,
                                              sfView.View,
                                              instanceId,
                                              GenerationProperties.SourceUrl,
                                              GenerationProperties.Attachments.ListViewId,
                                              associatedContentTypeId,
                                              sfForm.ViewFormType,
                                              sfView.Controls.ButtonSave,
                                              GenerationProperties.Controls.ListViewSaveButtonOnClickDefinitionGuid,
                                              GenerationProperties.Controls.ListViewItemIdGridColDataLabelGuid, // Issue 16772 Corrected, for the normal grindcol
                                              GenerationProperties.Controls.ListViewItemIdAddEditDataLabelGuid, // Issue 16772 Corrected, for some weird person to be able to edit the listapp.
                                              sfView.Controls.ValidationGroupControls,
                                              formsGeneration,
                                              GenerationProperties.ServerVersion,
                                              GenerationProperties.List.IsDocLib,
                                              sfView.Controls.ButtonCheckIn,
                                              sfView.Controls.ButtonStartWorkflow,
                                              navToOpenInExpression.Guid,
                                              sfContentType.IsDefault,
                                              dynamicListTitleControl,
                                              dynamicListIdExpression);

                    // The Edit Series rule is built only when the view has recurrence data, the
                    // form is not a New form, and both an Edit form and an Edit view are already
                    // known.
                    if (sfView.Controls.TableRecurrenceData != null && !sfForm.ViewFormType.Equals(ViewFormType.New) && GenerationProperties.EditFormId != Guid.Empty && GenerationProperties.EditViewId != Guid.Empty)
                    {
                        // This helper expression takes the ID form parameter from the position of
                        // its first "." through the length of the ID. The second expression reads
                        // it by Guid, so both must be added to the form.
                        ControlExpression idSubStringExpression = CreateControlExpression("IdSubStringForCalendarSeriesId", "<Mid><Item SourceType=\"FormParameter\" SourceID=\"ID\" DataType=\"text\" /><Find><Item SourceType=\"FormParameter\" SourceID=\"ID\" DataType=\"text\" /><Item SourceType=\"Value\" DataType=\"Text\"><SourceValue xml:space=\"preserve\">.</SourceValue></Item></Find><Length><Item SourceType=\"FormParameter\" SourceID=\"ID\" DataType=\"text\" /></Length></Mid>");
                        // If the ID contains "Z", the series ID is the part of the ID before the
                        // first "."; otherwise it is a ten-character Mid taken from the helper
                        // expression at the position of its own ".". The result becomes the ID
                        // passed to the Edit form.
                        ControlExpression recurrenceIdExpression = CreateControlExpression("CalendarSeriesId", "<If><Contains><Item SourceType=\"FormParameter\" SourceID=\"ID\" DataType=\"text\" /><Item SourceType=\"Value\" "
                                                                                                                             + "DataType=\"Text\"><SourceValue xml:space=\"preserve\">Z</SourceValue></Item></Contains><Mid><Item "
                                                                                                                             + "SourceType=\"FormParameter\" SourceID=\"ID\" DataType=\"text\" /><Item SourceType=\"Value\" DataType=\"Text\">"
                                                                                                                             + "<SourceValue xml:space=\"preserve\">0</SourceValue></Item><Minus><Find><Item SourceType=\"FormParameter\" "
                                                                                                                             + "SourceID=\"ID\" DataType=\"text\" /><Item SourceType=\"Value\" DataType=\"Text\"><SourceValue "
                                                                                                                             + "xml:space=\"preserve\">.</SourceValue></Item></Find><Item SourceType=\"Value\" DataType=\"Text\">"
                                                                                                                             + "<SourceValue xml:space=\"preserve\">1</SourceValue></Item></Minus></Mid><Mid><Item SourceType=\"Expression\" "
                                                                                                                             + "SourceID=\"" + idSubStringExpression.Guid + "\" DataType=\"text\" /><Find><Item "
                                                                                                                             + "SourceType=\"Expression\" SourceID=\"" + idSubStringExpression.Guid + "\" DataType=\"text\" /><Item SourceType=\"Value\" DataType=\"Text\"><SourceValue xml:space=\"preserve\">."
                                                                                                                             + "</SourceValue></Item></Find><Item SourceType=\"Value\" DataType=\"Text\"><SourceValue xml:space=\"preserve\">"
                                                                                                                             + "10</SourceValue></Item></Mid></If>");

                        // Both expressions are added so that the Guid references inside
                        // recurrenceIdExpression and in the ID mapping below resolve on the saved
                        // form.
                        sfForm.Form.Expressions.Add(idSubStringExpression);
                        sfForm.Form.Expressions.Add(recurrenceIdExpression);

                        // Add onclick event on the Edit Recurrence button
                        sfView.ViewEvent = CreateEvent(EventType.Action, sfView.Controls.ButtonEditSeries.Guid, EventSourceType.Button, Guid.Empty, "OnClick",
                            new List<Property>
                            {
                                new Property("ViewID", sfView.Id.ToString(), sfView.Name, sfView.DisplayName),
                                new Property("RuleFriendlyName", string.Format(Resources.label_EditButtonOnChangeRuleName, sfView.DisplayName)),
                                new Property("Location", sfView.DisplayName)
                            }, sfForm.Form.Controls[sfView.Name].Guid.ToString());

                        // The event fires on the Edit Series button and is bound to the form
                        // control named after the view. It is added to the form before its handler
                        // and action are filled in, which works because the same objects are then
                        // changed in place.
                        sfForm.Form.Events.Add(sfView.ViewEvent);

                        // The handler is a Logic handler located on the form, and the Navigate
                        // action that follows is added to it at the end of this block.
                        sfView.Handler = CreateHandler(HandlerType.Logic, new Property("Location", "form"));
                        sfView.ViewEvent.Handlers.Add(sfView.Handler);

                        // Add navigation event
                        sfView.Action = CreateAction(ActionType.Navigate, ActionExecutionType.Parallel, Guid.Empty, new List<Property>
                                                                                                                    {
                                                                                                                        new Property("Target", "_self"), new Property("Location", "Form"),
                                                                                                                        new Property("FormID", GenerationProperties.EditFormId.ToString(), GenerationProperties.EditForm.Name, GenerationProperties.EditForm.DisplayName),
                                                                                                                        new Property("ViewID", GenerationProperties.EditViewId.ToString(), GenerationProperties.EditView.Name, GenerationProperties.EditView.DisplayName)
                                                                                                                    });
                        // The Source and IsDlg form parameters are passed through to the Edit
                        // form's URL unchanged, so the Edit form can return to the same origin and
                        // open in the same way.
                        sfView.Action.Parameters.Add(this.CreateMapping(Guid.Empty, "Sources", MappingSourceType.FormParameter, Guid.Empty, string.Empty, Guid.Empty, "Source", MappingTargetType.Url, Guid.Empty, string.Empty, false, "<Source SourceID=\"Source\" SourceType=\"FormParameter\" />"));
                        sfView.Action.Parameters.Add(this.CreateMapping(Guid.Empty, "Sources", MappingSourceType.FormParameter, Guid.Empty, string.Empty, Guid.Empty, "IsDlg", MappingTargetType.Url, Guid.Empty, string.Empty, false, "<Source SourceID=\"IsDlg\" SourceType=\"FormParameter\" />"));

                        // The ID in the URL comes from the CalendarSeriesId expression and not
                        // straight from the ID parameter, so the Edit form opens on the series
                        // rather than on a single occurrence.
                        sfView.Action.Parameters.Add(
                            this.CreateMapping(
                                Guid.Empty,
                                "Sources",
                                MappingSourceType.FormParameter,
                                Guid.Empty,
                                string.Empty,
                                Guid.Empty,
                                "ID",
                                MappingTargetType.Url,
                                Guid.Empty,
                                string.Empty,
                                false,
                                "<Source SourceID=\"" + recurrenceIdExpression.Guid + "\" SourceType=\"Expression\" />"));

                        sfView.Handler.Actions.Add(sfView.Action);
                    }

                    // Only Display forms get an Edit button rule, and only when the Edit form and
                    // Edit view are known. If the recurrence block also ran, its event, handler
                    // and action stay on the form. The sfView fields are reassigned here and refer
                    // only to the newer objects afterwards.
                    if (sfForm.ViewFormType.Equals(ViewFormType.Display) && GenerationProperties.EditFormId != Guid.Empty && GenerationProperties.EditViewId != Guid.Empty)
                    {
                        sfView.ViewEvent = CreateEvent(EventType.Action, sfView.Controls.ButtonEdit.Guid, EventSourceType.Button, Guid.Empty, "OnClick",
                            new List<Property>
                            {
                                new Property("ViewID", sfView.Id.ToString(), sfView.View.Name, sfView.View.DisplayName),
                                new Property("RuleFriendlyName", string.Format(Resources.label_EditButtonOnChangeRuleName, sfView.DisplayName)),
                                new Property("Location", sfView.DisplayName)
                            }, sfForm.Form.Controls[sfView.Name].Guid.ToString());

                        sfForm.Form.Events.Add(sfView.ViewEvent);

                        sfView.Handler = CreateHandler(HandlerType.Logic, new Property("Location", "form"));
                        sfView.ViewEvent.Handlers.Add(sfView.Handler);

                        // Add navigation event
                        sfView.Action = CreateAction(ActionType.Navigate, ActionExecutionType.Parallel, Guid.Empty, new List<Property>
                                                                                                                    {
                                                                                                                        new Property("Target", "_self"), new Property("Location", "Form"),
                                                                                                                        new Property("FormID", GenerationProperties.EditFormId.ToString(), GenerationProperties.EditForm.Name, GenerationProperties.EditForm.DisplayName),
                                                                                                                        new Property("ViewID", GenerationProperties.EditViewId.ToString(), GenerationProperties.EditView.Name, GenerationProperties.EditView.DisplayName),
                                                                                                                    });
                        // Each of these mappings copies a form parameter of the same name into the
                        // Edit form's URL: Source, RootWebUrl, SubsiteRelativeUrl, List, IsDlg, ID
                        // and mobile. The Edit form then opens the same item in the same site
                        // context.
                        sfView.Action.Parameters.Add(this.CreateMapping(Guid.Empty, "Sources", MappingSourceType.FormParameter, Guid.Empty, string.Empty, Guid.Empty, "Source", MappingTargetType.Url, Guid.Empty, string.Empty, false, "<Source SourceID=\"Source\" SourceType=\"FormParameter\" />"));
                        sfView.Action.Parameters.Add(this.CreateMapping(Guid.Empty, "Sources", MappingSourceType.FormParameter, Guid.Empty, string.Empty, Guid.Empty, "RootWebUrl", MappingTargetType.Url, Guid.Empty, string.Empty, false, "<Source SourceID=\"RootWebUrl\" SourceType=\"FormParameter\" />"));
                        sfView.Action.Parameters.Add(this.CreateMapping(Guid.Empty, "Sources", MappingSourceType.FormParameter, Guid.Empty, string.Empty, Guid.Empty, "SubsiteRelativeUrl", MappingTargetType.Url, Guid.Empty, string.Empty, false, "<Source SourceID=\"SubsiteRelativeUrl\" SourceType=\"FormParameter\" />"));
                        sfView.Action.Parameters.Add(this.CreateMapping(Guid.Empty, "Sources", MappingSourceType.FormParameter, Guid.Empty, string.Empty, Guid.Empty, "List", MappingTargetType.Url, Guid.Empty, string.Empty, false, "<Source SourceID=\"List\" SourceType=\"FormParameter\" />"));
                        sfView.Action.Parameters.Add(this.CreateMapping(Guid.Empty, "Sources", MappingSourceType.FormParameter, Guid.Empty, string.Empty, Guid.Empty, "IsDlg", MappingTargetType.Url, Guid.Empty, string.Empty, false, "<Source SourceID=\"IsDlg\" SourceType=\"FormParameter\" />"));
                        sfView.Action.Parameters.Add(this.CreateMapping(Guid.Empty, "Sources", MappingSourceType.FormParameter, Guid.Empty, string.Empty, Guid.Empty, "ID", MappingTargetType.Url, Guid.Empty, string.Empty, false, "<Source SourceID=\"ID\" SourceType=\"FormParameter\" />"));
                        sfView.Action.Parameters.Add(this.CreateMapping(Guid.Empty, "Sources", MappingSourceType.FormParameter, Guid.Empty, string.Empty, Guid.Empty, "mobile", MappingTargetType.Url, Guid.Empty, string.Empty, false, "<Source SourceID=\"mobile\" SourceType=\"FormParameter\" />"));

                        sfView.Handler.Actions.Add(sfView.Action);
                    }

                    // The Cancel button rule is built for every generated form type. It is stored
                    // in oneStepRuleEvent so that the finally block clears it.
                    oneStepRuleEvent = new Event
                    {
                        EventType = EventType.Action,
                        SourceGuid = sfView.Controls.ButtonCancel.Guid,
                        SourceType = EventSourceType.Button,
                        Name = "OnClick",
                    };

                    // When the form has an AreaItem control for the view, the event is tied to
                    // that instance. Otherwise InstanceGuid keeps whatever default the Event
                    // object has.
                    if (formsGeneration.GetControl(sfForm.Form, sfView.View.Name, "AreaItem") != null)
                    {
                        oneStepRuleEvent.InstanceGuid = formsGeneration.GetControl(sfForm.Form, sfView.View.Name, "AreaItem").Guid;
                    }

                    sfForm.Form.Events.Add(oneStepRuleEvent);

                    // Always add the Logic (if,then,else) handler.
                    oneStepRuleEvent.Handlers.Add();

                    // Go backwards to return to where the form was opened from in SP2010.
                    if (GenerationProperties.ServerVersion > 14)
                    {
                        // The navigation takes its URL from the Source form parameter and its
                        // target from the NavToOpenIn expression, so Cancel returns to the caller
                        // in the current window, either in the dialog or in the parent.
                        oneStepRuleEvent.Handlers[0].Actions.Add(
                            NavigateToUrlActionWithParameter(
                               instanceId,
                               "Source",
                               NavigateUrlParameterValueSourceType.FormParameter,
                               NavigateUrlOpenIn.Current,
                               false,
                               navToOpenInExpression.Guid.ToString()));
                    }
                    else
                    {
                        // On server version 14 or lower, the URL comes from the "redirect"
                        // parameter and no open-in expression is used. The parameter was added
                        // above because 14 is not equal to 15.
                        oneStepRuleEvent.Handlers[0].Actions.Add(
                            NavigateToUrlActionWithParameter(
                               instanceId,
                               "redirect",
                               NavigateUrlParameterValueSourceType.FormParameter,
                               NavigateUrlOpenIn.Current,
                               false));
                    }

                    // Ensure that no SmartForms areas on forms or sub-forms are collapsible.
                    foreach (Control readonlyFormsControl in sfForm.Form.Controls)
                    {
                        // Skip any controls that are not area controls.
                        if (!readonlyFormsControl.Type.Equals("AreaItem", StringComparison.InvariantCultureIgnoreCase))
                        {
                            continue;
                        }

                        readonlyFormsControl.Properties.Add("IsCollapsible", "false");
                    }
                }
                else if (sfForm.ManageType.Equals(ViewFormGenManageType.Update) && this.firstRun && GenerationProperties.List.IsDocLib && sfForm.ViewFormType.Equals(ViewFormType.Edit))
                {
                    this.SetFormStyles(sfForm.Form, new Unit(60, UnitType.px));

                    // The check for an existing parameter avoids adding "redirect" twice when the
                    // updated form already has it from an earlier generation.
                    if (GenerationProperties.ServerVersion != 15
                        && !sfForm.Form.Parameters.Contains("redirect"))
                    {
                        sfForm.Form.Parameters.Add(new FormParameter("redirect", ParameterDataType.text, String.Empty));
                    }

                    // Get the instance id of the outer control, not the view
                    var instanceId = formsGeneration.GetInstanceId(sfView.Id, sfForm.Form.Panels);

                    // only if attachments are present
                    var associatedContentTypeId = Guid.Empty;

                    // Attachment views are linked only when an attachments list view exists, just
                    // as in the Generate branch.
                    if (GenerationProperties.Attachments.ListViewId != Guid.Empty)
                    {
                        associatedContentTypeId = sfForm.Form.Controls[GenerationProperties.Attachments.ListViewName].Guid;
                    }

                    var dynamicallySetEditToParentLink = "<If><IsBlank><Item SourceType=\"FormParameter\" SourceID=\"IsDlg\" DataType=\"text\" /></IsBlank><Item SourceType=\"Value\""
                                                         + " DataType=\"Text\"><SourceValue xml:space=\"preserve\">_parent</SourceValue></Item><Item SourceType=\"Value\" DataType=\"Text\">"
                                                         + "<SourceValue xml:space=\"preserve\">_self</SourceValue></Item></If>";

                    navToOpenInExpression = CreateControlExpression("NavToOpenIn", dynamicallySetEditToParentLink);

                    // The expression is added only when the collection does not already report
                    // containing it, so an updated form does not gain a second NavToOpenIn
                    // expression.
                    if (!sfForm.Form.Expressions.Contains(navToOpenInExpression))
                    {
                        sfForm.Form.Expressions.Add(navToOpenInExpression);
                    }

                    // The call uses the same arguments as in the Generate branch, so the first-run
                    // update of a document library Edit form gets the same Save, Check In, Start
                    // Workflow and navigation wiring that a new form gets.
                    UpdateFormEventsAndParams(
                        sfForm.Form,
                        sfView.View,
                        instanceId,
                        GenerationProperties.SourceUrl,
                        GenerationProperties.Attachments.ListViewId,
                        associatedContentTypeId,
                        sfForm.ViewFormType,
                        sfView.Controls.ButtonSave,
                        GenerationProperties.Controls.ListViewSaveButtonOnClickDefinitionGuid,
                        GenerationProperties.Controls.ListViewItemIdGridColDataLabelGuid, // Issue 16772 Corrected, for the normal grindcol
                        GenerationProperties.Controls.ListViewItemIdAddEditDataLabelGuid, // Issue 16772 Corrected, for some weird person to be able to edit the listapp.
                        sfView.Controls.ValidationGroupControls,
                        formsGeneration,
                        GenerationProperties.ServerVersion,
                        GenerationProperties.List.IsDocLib,
                        sfView.Controls.ButtonCheckIn,
                        sfView.Controls.ButtonStartWorkflow,
                        navToOpenInExpression.Guid,
                        sfContentType.IsDefault,
                        dynamicListTitleControl,
                        dynamicListIdExpression);
                }
                else
                {
                    // This path first refreshes the form parameters for the form type, the library
                    // kind and the default flag, and then brings the attachments view on the form
                    // into line with whether attachments exist.
                    this.UpdateFormParameters(sfForm.Form, sfForm.ViewFormType, GenerationProperties.List.IsDocLib, sfContentType.IsDefault);

                    if (GenerationProperties.Attachments.ListViewId != Guid.Empty)
                    {
                        var attachmentViewOnFormExists = false;

                        // This searches every panel, area and area item for one that hosts the
                        // attachments list view. Each loop level breaks as soon as one is found,
                        // so the search stops at the first match.
                        foreach (Panel panel in sfForm.Form.Panels)
                        {
                            foreach (Area area in panel.Areas)
                            {
                                foreach (AreaItem areaItem in area.Items)
                                {
                                    if (areaItem.ViewGuid.Equals(GenerationProperties.Attachments.ListViewId))
                                    {
                                        attachmentViewOnFormExists = true;
                                        break;
                                    }
                                }

                                if (attachmentViewOnFormExists)
                                {
                                    break;
                                }
                            }

                            if (attachmentViewOnFormExists)
                            {
                                break;
                            }
                        }

                        if (!attachmentViewOnFormExists)
                        {
                            // When attachments exist but no area item hosts their list view, the
                            // attachments view is generated onto the form, using the view's
                            // current Action and Save button.
                            FormViewGeneration.GenerateAttachmentViewOnForm(
                                GenerationProperties,
                                sfForm.AutoGenerator,
                                sfForm.Form,
                                sfView.View,
                                sfView.Action,
                                sfForm.ViewFormType.ToString(),
                                sfView.Controls.ButtonSave);
                        }
                        else if (sfForm.ViewFormType == ViewFormType.Edit && sfView.Controls.ButtonSave != null)
                        {
                            // Get the instance id of the outer control, not the view
                            var instanceId = formsGeneration.GetInstanceId(GenerationProperties.Attachments.ListViewId, sfForm.Form.Panels);

                            // For an existing attachments view on an Edit form, this fetches the
                            // Save button's OnClick event so its rule can be checked for the
                            // attachments ID mapping.
                            oneStepRuleEvent = GetSmartFormsEvent(sfForm.Form.Events, EventType.Action, EventSourceType.Button, "OnClick", sfView.Controls.ButtonSave.Guid, false);

                            // Check if IdParameter has previously been correctly added
                            var mappingIdExists = false;
                            // insertIndex stays 0 when no UpdateListItem Execute action is found,
                            // so the new action would go first in the handler.
                            var insertIndex = 0;
                            // A DataService action counts as already mapped when its first
                            // parameter targets "ItemID" and takes this ID field's Guid string as
                            // its source.
                            var idField = sfView.View.Source.Fields["ID"].Guid.ToString();

                            // The scan covers every handler, and insertIndex ends as one past the
                            // last UpdateListItem action seen, for example 3 when that action sits
                            // at index 2. The insert below always goes into Handlers[0].
                            foreach (Handler handler in oneStepRuleEvent.Handlers)
                            {
                                for (int i = 0; i <= handler.Actions.Count - 1; i++)
                                {
                                    if (handler.Actions[i].ActionType.Equals(ActionType.DataService)
                                        && handler.Actions[i].Parameters.Count > 0
                                        && handler.Actions[i].Parameters[0].TargetID.Equals("ItemID")
                                        && handler.Actions[i].Parameters[0].SourceID == idField)
                                    {
                                        mappingIdExists = true;
                                    }

                                    if (handler.Actions[i].ActionType.Equals(ActionType.Execute)
                                        && handler.Actions[i].Method == "UpdateListItem")
                                    {
                                        insertIndex = i + 1;
                                    }
                                }
                            }

                            // The mapping is added only when missing, so running an update more
                            // than once does not add duplicate ID mappings to the Save rule.
                            if (!mappingIdExists)
                            {
                                // Get Parameters
                                var instanceViewId = formsGeneration.GetInstanceId(sfView.Id, sfForm.Form.Panels);
                                var actionNavigateToOpen = CreateAction(ActionType.DataService, ActionExecutionType.Parallel, Guid.Empty, new List<Property>
                                                                                                                                         {
                                                                                                                                             new Property("Location", "Form"),
                                                                                                                                             new Property("FormID", sfForm.Form.Guid.ToString(), sfForm.Form.Name, sfForm.Form.DisplayName)
                                                                                                                                         });
                                actionNavigateToOpen.Parameters.Add(this.CreateMapping(Guid.Empty, sfView.View.Source.Fields["ID"].Guid.ToString(), MappingSourceType.Field, instanceViewId, string.Empty, Guid.Empty, "ItemID", MappingTargetType.Form, instanceId, string.Empty, false, ""));

                                // The action is inserted after the list item update, so the item
                                // ID it maps is read only after that update action in the rule.
                                oneStepRuleEvent.Handlers[0].Actions.Insert(
                                    insertIndex, // Insert after the last list item update action.
                                    actionNavigateToOpen);
                            }
                        }
                    }
                    else
                    {
                        // Without attachments, the attachments list view is looked up on the
                        // server by name, and if it exists its Guid is used to remove that view
                        // from the form.
                        var attachmentViewOnFormExists = formsManager.CheckViewExists(
                            GenerationProperties.Attachments.ListViewName);

                        if (attachmentViewOnFormExists)
                        {
                            var view = new View(formsManager.GetViewDefinition(GenerationProperties.Attachments.ListViewName));

                            FormViewRemoval.RemoveAttachmentsListViewFromForm(sfForm.Form, view.Guid);
                        }
                    }

                    // The dynamic list title items are brought up to date on every update that
                    // reaches this branch, whatever the form type.
                    this.UpdateDynamicListTitleItems(sfForm, sfView, dynamicListTitleControl, formsGeneration);

                    // Display forms have no Save rule to validate. Other form types attach the
                    // view's validation group to the Save button's OnClick event.
                    if (!sfForm.ViewFormType.Equals(ViewFormType.Display))
                    {
                        oneStepRuleEvent = GetSmartFormsEvent(sfForm.Form.Events, EventType.Action, EventSourceType.Button, "OnClick", sfView.Controls.ButtonSave.Guid, false);
                        this.AddFormValidationGroupAndRule(sfView.Controls.ValidationGroupControls, formsGeneration.GetInstanceId(sfView.Id, sfForm.Form.Panels), formsGeneration, oneStepRuleEvent, sfForm.Form);
                    }
                }

                // Form-wide properties are updated on all three paths before the form is checked
                // out and queued.
                this.UpdateFormProperties(sfForm.Form);

                // Only updated forms need a check-out, because they already exist on the server.
                // Newly generated forms skip this step.
                if (sfForm.ManageType.Equals(ViewFormGenManageType.Update))
                {
                    // Check out form unless already checked out by the current user.
                    FormInfo targetForm = formsManager.GetForm(sfForm.Form.Guid);

                    if (targetForm.IsCheckedOut)
                    {
                        // The check-out owner is compared with the current user's FQN using
                        // OrdinalIgnoreCase, so a form checked out by the same user in different
                        // casing is accepted.
                        if (!targetForm.CheckedOutBy.Equals(formsManager.User.FQN, StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                // Before failing, the check-outs taken so far on the views and
                                // forms queued for deployment are undone. The current form is not
                                // yet in FormsToDeploy at this point.
                                formsManager.UndoViewsCheckOut(ViewsToDeploy.Select(view => view.Guid));
                                formsManager.UndoFormsCheckOut(FormsToDeploy.Select(form => form.Guid));
                            }
                            catch
                            {
                                throw;
                            }

                            // The message is formatted with the invariant culture and names the
                            // form and the user holding it.
                            throw new Exception(String.Format(CultureInfo.InvariantCulture, Resources.error_FormCheckedOutByAnotherUser, sfForm.Form.DisplayName, targetForm.CheckedOutBy));
                        }
                    }
                    else
                    {
                        // A form that is not checked out is checked out now. A form already
                        // checked out by the current user needs no action.
                        formsManager.CheckOutForm(sfForm.Form.Guid);
                    }
                }

                // The form is queued and recorded as a Form context before the URL check, so it
                // stays queued even when the exception below is thrown.
                FormsToDeploy.Add(sfForm.Form);
                this.FormViewCollection.Add(new Context(ContextType.Form, sfForm.Form.Guid, sfForm.Form.Name));
                // A missing SmartForms runtime URL is treated as an error, because the form's
                // address cannot be built without it.
                if (String.IsNullOrEmpty(sfForm.Url))
                {
                    throw new Exception(Resources.error_SmartFormsRuntimeUrl);
                }

                // The form's path is appended to the runtime URL: a base of "X" becomes "X/Form/"
                // followed by the vanity-encoded form name.
                sfForm.Url += "/Form/" + UrlHelper.VanityEncode(sfForm.Form.Name);
            }
            finally
            {
                // The sfView event, handler and action are cleared whether the method succeeds or
                // throws, so the next form managed with this view starts without them.
                oneStepRuleEvent = null;
                sfView.ViewEvent = null;
                sfView.Handler = null;
                sfView.Action = null;
                navToOpenInExpression = null;
            }
        }
#endregion
    }
}
