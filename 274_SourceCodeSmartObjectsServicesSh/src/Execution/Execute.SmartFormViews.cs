/*
 * Reshapes one form view behind a SharePoint list or library form, either freshly generated or
 * being updated, and then queues it for deployment. A single pass over the view's controls
 * renames, resizes, hides, retypes or rebinds each control by its type and field. Later steps add
 * buttons, rebuild the recurrence cell, add hyperlink, yes/no and created/modified controls, and
 * wire Init and OnClick rules and their expressions. While an edit view runs, its id and its
 * lookup, hyperlink and picker field names are stored in GenerationProperties, and a display view
 * reads them later, so the edit view of a list has to be handled before its display view. On
 * Update the view is checked out before it joins ViewsToDeploy and FormViewCollection, and an
 * exception keeps it out of both.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SourceCode.Framework.Management;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.Management;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.Rules;
using SourceCode.SmartObjects.Authoring.Design;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using Eventing = SourceCode.Forms.Authoring.Eventing;
using Styling = SourceCode.Forms.Authoring.Styling;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    /// <summary>
    /// Class to execute methods for SmartForms integration with deployment through SmartObject deployment pipe line
    /// </summary>
    public partial class Execute
    {
        /// <summary>
        /// Manages smart form views
        /// </summary>
        /// <param name="formsManager">The forms manager.</param>
        /// <param name="connection">server base API connection</param>
        /// <param name="formsGeneration">The forms generation.</param>
        /// <param name="sfForm">The forms object.</param>
        /// <param name="sfView">The views object.</param>
        /// <param name="sfContentType">The content type</param>
        /// <exception cref="System.Exception">
        /// Cannot find handler action [Save/Checkin] to add dynamic url parameters
        /// or
        /// Canvas layout not Section Layout Layout not found
        /// or
        /// Body section not found
        /// or
        /// Body layout not FlowLayout
        /// or
        /// Grid layout not found in Body section
        /// or
        /// Table control for GridLayout not found
        /// </exception>
        private void ManageSmartFormViews(FormsManager formsManager, BaseAPIConnection connection, FormsGeneration formsGeneration, ISFForm sfForm, ISFView sfView, ISFContentType sfContentType)
        {
            // These locals collect the recurrence controls as the code meets them: the All Day and
            // Recurrence checkboxes (on display views the Recurrence data label instead), and
            // later the new recurrence button and its hidden data label. The recurrence rules near
            // the end are wired only when all of them, together with TableRecurrenceData, have
            // been set.
            Control chboxAllDayEvent = null;
            Control chboxRecurrence = null;
            // Created only when the view gains a recurrence button in this call. It is placed into
            // the Recurrence cell only on edit views, and its GUID is handed to the edit-form Init
            // rules for recurrence.
            Control tableRecurrenceMain = null;
            Control recurrenceDataButton = null;
            // Maps the GUID string of each hidden hyperlink data label to the Hyperlink control
            // shown beside it. Entries start as null and are filled only when a display view
            // creates that control in this call. Only filled entries get URL, display and
            // hyperlink expressions later.
            Dictionary<string, Control> hyperlinkControls = new Dictionary<string, Control>();
            // Same shape as hyperlinkControls, but for hidden yes/no data labels. The key is the
            // hidden label's GUID string and the value becomes the text data label that shows Yes,
            // No or nothing.
            Dictionary<string, Control> ynDataLabelControls = new Dictionary<string, Control>();
            // In document libraries this holds the LinkToItem text box. It stays in the layout but
            // hidden, and on new and edit views a "LinkToItem Hyperlink" control is placed beside
            // it.
            Control hyperlinkControl = null;
            // Holds the LinkFilename control: a text box on new and edit views, or a hidden data
            // label on display views. When it is set, its field supplies the display text of the
            // DocumentLink expression.
            Control linkToItemControl = null;
            // The Hyperlink control that receives the DocumentLink expression near the end. It
            // stays null unless one of the hyperlink blocks creates it, or on new and edit views
            // also finds it, so the DocumentLink step is skipped otherwise.
            Control controlHyperlink = null;
            // Holds the Start Workflow button's OnClick event while the Save action's mappings are
            // cloned into it. Only generated document library edit views use it.
            SourceCode.Forms.Authoring.Eventing.Event fetchResourceSharePointListItem = null;
            Eventing.Event onClickToCheckInEvent = null;
            Eventing.Event saveButtonClickEvent = null;
            // Scratch slot for each logical condition built below. It is rebuilt before every use
            // and cleared in the finally block.
            LogicalExpression isNotBlankFormParamLogicalExpression = null;
            // Field rows of the body's first flow item. The code reads them from the layout again
            // each time it needs them rather than keeping this reference current, because rows are
            // added in between.
            GridRowCollection fieldRows = null;
            //if a row is added at the end of body this will be set to false so that remaining code does not change it is placed
            bool addNoSpaceForRow = true;
            // Each BuildServiceObjectCacheCollection call replaces this dictionary, so it only
            // ever holds the column settings of the last control looked up.
            Dictionary<string, string> cacheProperties = null;
            // Read once and used only for the modern-forms feature check that decides the
            // IsResponsive setting.
            var _svcConfig = this._serverMarshalling.GetConfigurationManagerContext();
            // The finally block below only clears locals. Changes already made to the view, its
            // events and expressions, and to GenerationProperties stay in place when an exception
            // escapes, and the view is then not queued for deployment.
            try
            {
                //DynamicListId ControlExpression for page parameters
                ControlExpression dynamicListIdUrlExpression = RuleGeneration.AddDynamicListIdExpressionIfNotExists(sfView.View);

                // Non-edit views keep the id stored by an earlier edit view, so a display view
                // handled later can link to it. Edit views must therefore be processed before
                // display views.
                GenerationProperties.EditViewId = sfView.ViewFormType.Equals(ViewFormType.Edit) ? sfView.View.Guid : GenerationProperties.EditViewId;
                // Unlike EditViewId, EditView is replaced on every call whatever the form type, so
                // after this call it refers to the view just handled.
                GenerationProperties.EditView = sfView.View;
                // SPViewType records which form kind this view serves and is overwritten on every
                // run.
                if (sfView.View.Properties.Contains("SPViewType"))
                    sfView.View.Properties.Set("SPViewType", sfForm.ViewFormType.ToString());
                else
                    sfView.View.Properties.Add("SPViewType", sfForm.ViewFormType.ToString());

                // Runs on both Generate and Update passes, before any of the rules below add or
                // read view parameters such as ID, SerialNo or RootFolder.
                UpdateViewParameters(sfView.View, sfForm.ViewFormType);

                // Both the SPOnlineModernForms feature and the online-site test on the site URL
                // must be true. The result only affects the IsResponsive setting inside the
                // control loop.
                var isOffice365 = _svcConfig.GetFeatureStatus("SPOnlineModernForms") &&  IsOffice365(GenerationProperties.Site.Url);
                // The direct cast and Items[0] mean that a canvas which is not a SectionLayout
                // fails here with a null reference, before the descriptive checks further down can
                // throw their own messages.
                var mainTableControlGuid = (sfView.View.Canvas.Layout as SectionLayout).Body.Items[0].ControlGuid;
                // Spacer rows are added only when generating. An Update pass leaves the body rows
                // untouched, so a rerun does not stack extra spacers.
                if (sfForm.ManageType == ViewFormGenManageType.Generate)
                {
                    // Field rows are the rows of the first body item. The created/modified and
                    // attachment logic further down counts on this same collection.
                    fieldRows = ((sfView.View.Canvas.Layout as SectionLayout).Body.Items[0] as FlowItem).Rows;
                    // Worked example: on new and edit forms, rows [A, B, Buttons] become [A, B,
                    // Spacer, Buttons], since the insert index is Count - 1 = 2. Display forms get
                    // [A, B, Spacer] instead, and their button row comes later in this method.
                    if (sfForm.ViewFormType == ViewFormType.Display)
                    {
                        // On display forms the spacer is appended. On new and edit forms it is
                        // inserted before the last row, so the existing button row stays last and
                        // the button code below still finds it as the final row.
                        fieldRows.Add(NewSpacerGridRow(sfView.View, fieldRows));
                    }
                    else
                    {
                        // Requires at least one row. With an empty collection the index is -1.
                        fieldRows.Insert(fieldRows.Count - 1, NewSpacerGridRow(sfView.View, fieldRows));
                    }
                }

                // Counts Column controls in the order the loop meets them. Only the value 1
                // matters, as it marks the first column.
                int columnCount = 1;
                // The required names come from the SmartObject method this form calls, and they
                // depend on whether the list is a document library. The label handling in the loop
                // compares label text against them to add or drop the " *" marker.
                sfView.SetRequiredProperties(ConfigHelper.GetSmartFormRequiredPropertiesFromSmOMethod(GenerationProperties.SmartObject, sfForm.MethodName, GenerationProperties.List.IsDocLib));
                // One pass over every control. The type checks below are independent, so a control
                // can meet several of them. A drop-down or list display turned into a DataLabel on
                // a display view is also handled by the DataLabel block in the same iteration.
                foreach (Control control in sfView.View.Controls)
                {
                    if (isOffice365) 
                    {
                        // Only the main table of a generated view is made responsive, and only
                        // when modern forms are on for an online site.
                        if (sfForm.ManageType == ViewFormGenManageType.Generate && control.Type == "Table" && control.Guid == mainTableControlGuid)
                        {
                            // Written through the indexer, so an existing IsResponsive value is
                            // overwritten rather than duplicated.
                            control.Properties["IsResponsive"] = "True";
                        }
                    }
                    if (control.Type == "Button")
                    {
                        //Rename Save buttons
                        if (sfForm.ManageType == ViewFormGenManageType.Generate)
                        {
                            // On Generate every button gets the Save name, not just one. Each
                            // renamed button then passes the name match below, so with several
                            // buttons ButtonSave ends up as the last one the loop meets.
                            control.Name = Resources.label_SaveButtonName;
                            control.DisplayName = Resources.label_SaveButtonName;
                            control.Properties["ControlName"] = control.Name;
                            // Example: a caption starting with "Create" or "Update", in any case,
                            // becomes the Save caption. One starting with "Upload" becomes the
                            // Upload caption, and any other caption is kept as it is.
                            if (control.Properties["Text"].StartsWith("Create", StringComparison.InvariantCultureIgnoreCase) || control.Properties["Text"].StartsWith("Update", StringComparison.InvariantCultureIgnoreCase))
                                control.Properties["Text"] = Resources.label_SaveButton;
                            else if (control.Properties["Text"].StartsWith("Upload", StringComparison.InvariantCultureIgnoreCase))
                                control.Properties["Text"] = Resources.label_UploadButton;
                        }

                        // Matches the Save button by name. On Update passes this depends on the
                        // name given at generation time.
                        if (control.Name.Equals(Resources.label_SaveButtonName, StringComparison.OrdinalIgnoreCase))
                        {
                            // ButtonSave is read by many later steps: Check In, Start Workflow,
                            // the ID mapping, the folder mapping and the recurrence rules. All of
                            // them depend on a button carrying the Save name having been met here.
                            sfView.Controls.ButtonSave = control;
                            // Looks up the rule OnClick event whose source is the Save button. A
                            // null result leaves the renaming and the dynamic parameters below
                            // untouched.
                            saveButtonClickEvent = GetSmartFormsEvent(sfView.View.Events, EventType.Rule, EventSourceType.Control, "OnClick", sfView.Controls.ButtonSave.Guid);
                            if (saveButtonClickEvent != null && saveButtonClickEvent.SourceGuid == sfView.Controls.ButtonSave.Guid)
                            {
                                // The event's source name and display name are kept in step with
                                // the renamed button.
                                saveButtonClickEvent.SourceName = Resources.label_SaveButtonName;
                                saveButtonClickEvent.SourceDisplayName = Resources.label_SaveButtonName;
                                // Throws when the Save click event exists but has no handler or
                                // its first handler has no action. The dynamic list id can only be
                                // attached to an existing action.
                                if ((saveButtonClickEvent?.Handlers?.Count < 1) || (saveButtonClickEvent?.Handlers?[0]?.Actions.Count < 1))
                                {
                                    throw new Exception(Resources.error_NoHandlerActionsToAddDynamicUrlParameters);
                                }
                                // The dynamic list id expression goes onto the first action of the
                                // first handler. That is the Save action which later steps also
                                // read as Handlers[0].Actions[0].
                                saveButtonClickEvent.Handlers[0].Actions[0].AddDynamicUrlParameters(dynamicListIdUrlExpression);
                            }
                        }
                    }

                    // Column controls are met in order, so the first gets 24% and every later one
                    // 76%.
                    if (sfForm.ManageType == ViewFormGenManageType.Generate && control.Type == "Column")
                    {
                        //Modify Column Size
                        if (columnCount == 1)
                        {
                            // Sizes are written as percentage strings. A table with two Column
                            // controls gets 24% and 76%, which add up to 100%.
                            control.Properties["Size"] = "24%";
                        }
                        else
                        {
                            control.Properties["Size"] = "76%";
                        }
                        columnCount++;
                    }

                    //HyperLink Controls
                    if (control.Type == "DropDown" || control.Type == "ListDisplay")
                    {
                        // New and edit views only record lookup fields. Display views rename and
                        // retype the control, bind lookups to their "_Value" field and clear Init
                        // actions aimed at it.
                        switch (sfForm.ViewFormType)
                        {
                            case ViewFormType.New:
                            case ViewFormType.Edit:
                                // Only drop-downs or list displays that carry the AssociationSO
                                // property count as lookups.
                                if (control.Properties.Contains("AssociationSO"))
                                {
                                    if (sfForm.ViewFormType.Equals(ViewFormType.Edit) && control.Field != null)
                                    {
                                        // Lookup fields seen on the edit view are remembered so
                                        // that the display view, handled later, can bind its data
                                        // label to the matching "_Value" field.
                                        GenerationProperties.Controls.LookupControls.Add(control.Field.FieldName);
                                    }
                                }
                                break;
                            case ViewFormType.Display:
                                //Rename
                                control.Name = control.Name.Replace(Resources.label_ListDisplayControlNamePart, Resources.label_DataLabelControlNamePart);
                                control.Properties.Set("ControlName", control.Name, control.Name, control.DisplayName);
                                // Changing Type here makes this control fall into the DataLabel
                                // block further down in the same pass. Hyperlink, picker, yes/no
                                // and date handling can then apply to it as well.
                                control.Type = "DataLabel";

                                Field displayLabelValueField = null;

                                //Changed so that the lookup encoded string field is a datalabel
                                if (GenerationProperties.Controls.LookupControls != null && GenerationProperties.Controls.LookupControls.Contains(control.Field.FieldName) && sfView.View.Source.Fields.TryGetField((control.Field.FieldName + "_Value"), out displayLabelValueField))
                                {
                                    // For a lookup field named Customer, the data label is rebound
                                    // to Customer_Value. The Field property is rewritten with the
                                    // new field's GUID, name and display name so that it agrees
                                    // with control.Field.
                                    control.Field = displayLabelValueField;
                                    control.Properties.Set("Field", control.Field.Guid.ToString(), control.Field.Name, control.Field.FieldDisplayName);
                                    // Drops the last 10 characters of the control name and appends
                                    // "Label" to find the paired label. For example "Title Data
                                    // Label" becomes "Title Label". A name shorter than 10
                                    // characters makes Substring throw.
                                    var labelName = control.Name.Substring(0, control.Name.Length - 10) + "Label";
                                    // The paired label becomes the AssociatedControl, stored by
                                    // GUID together with its name and display name.
                                    control.Properties.Set("AssociatedControl", sfView.View.Controls[labelName].Guid.ToString(), sfView.View.Controls[labelName].Name, sfView.View.Controls[labelName].DisplayName);
                                }

                                // Fetches the cached column settings for this control's field. In
                                // this branch only the typeasstring entry is read.
                                cacheProperties = formsGeneration.BuildServiceObjectCacheCollection(control, GenerationProperties.SmartObject, _hostServerConnectionString, GenerationProperties.SiteUrlManager.InstanceSiteUrl);
                                // Multi-choice values need a delimiter expression so that the
                                // selections display separately.
                                if (cacheProperties.ContainsKey("typeasstring") && cacheProperties["typeasstring"].Equals("MultiChoice", StringComparison.OrdinalIgnoreCase))
                                {
                                    ViewControlGeneration.GenerateMultiChoiceDelimiterExpression(control);
                                } 
                                // The loop below removes from each Init handler every action whose
                                // ControlID is this control, and then drops handlers left with no
                                // actions. As a result no Init action still targets this control
                                // after its type change.
                                var onInitTestViewEvent = GetSmartFormsEvent(sfView.View.Events, EventType.Rule, EventSourceType.View, "Init", sfView.View.Guid, false);
                                var eventHandlersToRemove = new List<Handler>();
                                // The Init event is read with its last flag false, and its
                                // Handlers are used without a null check. Every display view that
                                // holds a dropdown or list display therefore depends on that event
                                // existing.
                                foreach (var handler in onInitTestViewEvent.Handlers)
                                {
                                    // Walks backwards so that removing an action does not shift
                                    // the indexes of actions still to be visited.
                                    for (int i = handler.Actions.Count - 1; i > -1; i--)
                                    {
                                        // ElementAt reads by position, matching the backward index
                                        // walk.
                                        var action = handler.Actions.ElementAt(i);
                                        // Guid.Parse throws if a ControlID property holds text
                                        // that is not a GUID.
                                        if (action.Properties.Contains("ControlID") && Guid.Parse(action.Properties["ControlID"]).Equals(control.Guid))
                                        {
                                            handler.Actions.Remove(action);
                                        }
                                    }
                                    // A handler that held only actions for this control ends up
                                    // empty and is queued for removal. Handlers that still hold
                                    // other actions stay.
                                    if (handler.Actions.Count == 0)
                                    {
                                        eventHandlersToRemove.Add(handler);
                                    }
                                }
                                // Handlers are collected first and removed afterwards, because
                                // removing them inside the foreach over Handlers would change the
                                // collection while it is being enumerated.
                                foreach (var eventHandler in eventHandlersToRemove)
                                {
                                    onInitTestViewEvent.Handlers.Remove(eventHandler);
                                }
                                break;
                        }
                    }

                    //Multiline controls
                    if (control.Type.Equals("TextArea", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Three rows is treated as the default and raised to 6. Any other row
                        // count already set is kept.
                        if (control.Properties["Rows"] != null)
                        {
                            // Example: a text area with Rows "3" gets "6", one with "10" keeps
                            // "10", and one with no Rows property gets "6".
                            if (control.Properties["Rows"].Equals("3"))
                                control.Properties.Set("Rows", "6");
                        }
                        else
                            control.Properties.Add("Rows", "6");

                        // Text areas on new and edit views and data labels on display views both
                        // set TableRecurrenceData when bound to RecurrenceData. The recurrence
                        // layout step later therefore runs for every form type.
                        if (control.Field.FieldName.Equals("RecurrenceData"))
                        {
                            sfView.Controls.TableRecurrenceData = control;
                        }
                    }

                    //Documents create and view forms
                    //Watch out for create and view form
                    if (GenerationProperties.List.IsDocLib && control.Type == "TextBox" && GenerationProperties.List.IsDocLib)
                    {
                        // In document libraries the LinkFilename and LinkToItem text boxes are
                        // singled out. Every other text box passes through unchanged.
                        switch (control.Field.FieldName)
                        {
                            case "LinkFilename":
                                // If more than one LinkFilename control exists, the last one met
                                // wins. The DataLabel block below sets the same variable on
                                // display views.
                                linkToItemControl = control;
                                break;
                            case "LinkToItem":
                                //Rename for Documents
                                if (sfForm.ManageType.Equals(ViewFormGenManageType.Update) && control.Properties.Contains("IsVisible"))
                                {
                                    // This Set-or-Add pattern, repeated across this method, makes
                                    // IsVisible "false" whether or not the property exists. On
                                    // Generate it always takes the Add path, which relies on a
                                    // generated control not having IsVisible yet.
                                    control.Properties.Set("IsVisible", "false");
                                }
                                else
                                {
                                    control.Properties.Add("IsVisible", "false");
                                }
                                // The LinkToItem text box stays in the layout but hidden. Later,
                                // on new and edit views, a "LinkToItem Hyperlink" control is added
                                // to the same cell.
                                hyperlinkControl = control;
                                // The label is found by a fixed resource name. Once it has been
                                // renamed below, a later pass no longer finds it under that name
                                // and leaves it alone.
                                if (sfView.View.Controls.Contains(Resources.label_LinkToItemLabelControlName))
                                {
                                    Control labelControl = sfView.View.Controls[Resources.label_LinkToItemLabelControlName];
                                    labelControl.Name = labelControl.Name.Replace(Resources.label_LinkToItemLabelControlNamePart, Resources.label_DocumentLabelControlNamePart);
                                    labelControl.Properties.Set("ControlName", labelControl.Name);
                                    // The label text becomes just the document name part,
                                    // replacing whatever text it had.
                                    labelControl.Properties.Set("Text", Resources.label_DocumentLabelControlNamePart);
                                }
                                break;
                        }
                    }


                    // Handles data labels, including those just retyped from drop-downs, but only
                    // when they are bound to a field.
                    if (control.Type.Equals("DataLabel", StringComparison.InvariantCultureIgnoreCase) && control.Field != null)
                    {
                        switch (control.Field.FieldName)
                        {
                            case "RecurrenceData":
                                // On display views the recurrence data label takes the role that
                                // the text area has on the other views.
                                sfView.Controls.TableRecurrenceData = control;
                                break;
                            case "fRecurrence":
                                // On display views the Recurrence flag is a data label. The search
                                // for the recurrence cell below then matches this label instead of
                                // a checkbox.
                                chboxRecurrence = control;
                                break;
                            case "LinkFilename":
                                // Only document libraries hide LinkFilename here. Its field later
                                // supplies the text of the DocumentLink expression shown through a
                                // hyperlink control.
                                if (GenerationProperties.List.IsDocLib)
                                {
                                    if (sfForm.ManageType.Equals(ViewFormGenManageType.Update) && control.Properties.Contains("IsVisible"))
                                    {
                                        control.Properties.Set("IsVisible", "false");
                                    }
                                    else
                                    {
                                        control.Properties.Add("IsVisible", "false");
                                    }
                                    linkToItemControl = control;
                                }
                                break;
                        }

                        // Hyperlink fields come from the list built while the edit view ran. Their
                        // raw data label is hidden and a Hyperlink control is added beside it at
                        // 840.
                        if (GenerationProperties.Controls.HyperlinkControls.Contains(control.Field.FieldName))
                        {
                            if (sfForm.ManageType.Equals(ViewFormGenManageType.Update) && control.Properties.Contains("IsVisible"))
                            {
                                control.Properties.Set("IsVisible", "false");
                            }
                            else
                            {
                                control.Properties.Add("IsVisible", "false");
                            }
                            // The value stays null until the display branch creates the hyperlink
                            // control. Entries left null get no expression at 1185.
                            hyperlinkControls.Add(control.Guid.ToString(), null);
                        }

                        // Receives the "_Value" field if TryGetField finds one. Otherwise it stays
                        // null and the control keeps its original field.
                        Field linkValueField = null;
                        //Changed so that the lookup encoded string field is a datalabel
                        if (GenerationProperties.Controls.PickerControls.Contains(control.Field.FieldName) && sfView.View.Source.Fields.TryGetField((control.Field.FieldName + "_Value"), out linkValueField))
                        {
                            // Fields recorded as Picker controls by an edit view are rebound the
                            // same way as lookups. For example, Owner becomes Owner_Value.
                            control.Field = linkValueField;
                            control.Properties.Set("Field", control.Field.Guid.ToString(), control.Field.Name, control.Field.FieldDisplayName);
                            // Same pairing rule as for lookup data labels: the last 10 characters
                            // are replaced with "Label". The label control must exist under that
                            // name.
                            var labelName = control.Name.Substring(0, control.Name.Length - 10) + "Label";
                            control.Properties.Set("AssociatedControl", sfView.View.Controls[labelName].Guid.ToString(), sfView.View.Controls[labelName].Name, sfView.View.Controls[labelName].DisplayName);
                        }

                        // Yes/no data labels are hidden and replaced by a text label that shows
                        // Yes or No, built at 1210. The Recurrence flag is excluded because it
                        // drives the recurrence controls.
                        if (control.Field.DataType.Equals(DataType.YesNo) && !control.Field.FieldName.Equals("fRecurrence"))
                        {
                            if (sfForm.ManageType.Equals(ViewFormGenManageType.Update) && control.Properties.Contains("IsVisible"))
                            {
                                control.Properties.Set("IsVisible", "false");
                            }
                            else
                            {
                                control.Properties.Add("IsVisible", "false");
                            }
                            // The null value is replaced by the Yes/No text label when the display
                            // branch creates it. Entries left null get no expression.
                            ynDataLabelControls.Add(control.Guid.ToString(), null);
                        }

                        // Every date-bound data label gets a date format on its first style,
                        // whatever its display format turns out to be.
                        if (control.Field.DataType.Equals(DataType.Date))
                        {
                            // cacheProperties is checked for null here before DisplayFormat is
                            // read. A null dictionary or a missing entry falls into the short date
                            // branch.
                            cacheProperties = formsGeneration.BuildServiceObjectCacheCollection(control, GenerationProperties.SmartObject, _hostServerConnectionString, GenerationProperties.SiteUrlManager.InstanceSiteUrl);
                            if (cacheProperties != null && cacheProperties.ContainsKey("DisplayFormat") && cacheProperties["DisplayFormat"].Equals("datetime", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // A date style is created only when none exists, so the pattern
                                // below always lands on the first style.
                                if (control.Styles.Count == 0)
                                {
                                    control.Styles.Add(new Styling.Style()
                                    {
                                        Format = new Styling.Format()
                                        {
                                            Type = "Date"
                                        }
                                    });
                                }
                                // "F" shows date and time in full, for columns whose display
                                // format is datetime. "d" shows the short date only.
                                control.Styles[0].Format.Pattern = "F";
                            }
                            else
                            {
                                if (control.Styles.Count == 0)
                                {
                                    control.Styles.Add(new Styling.Style()
                                    {
                                        Format = new Styling.Format()
                                        {
                                            Type = "Date"
                                        }
                                    });
                                }
                                // This branch mirrors the one above with the short date pattern. A
                                // style that already exists keeps its other settings, and only the
                                // pattern of its format changes.
                                control.Styles[0].Format.Pattern = "d";
                            }
                        }
                    }


                    //CheckBox removes text
                    if (control.Type.Equals("CheckBox", StringComparison.InvariantCultureIgnoreCase) && control.Field != null)
                    {
                        //Delete Text
                        if (control.Properties.Contains("Text"))
                        {
                            // The checkbox caption is cleared, because the label beside it already
                            // names the field. All Day and Recurrence get descriptive text again
                            // below.
                            control.Properties.Set("Text", string.Empty);
                        }

                        // The All Day and Recurrence checkboxes are remembered for the recurrence
                        // rules near the end and get descriptive text again.
                        switch (control.Field.FieldName)
                        {
                            case "fAllDayEvent":
                                // Kept for the all-day and recurrence rules near the end, which
                                // are wired only on new and edit views.
                                chboxAllDayEvent = control;
                                if (control.Properties.Contains("Text"))
                                {
                                    // Replaces the empty text set just above with the All Day
                                    // description.
                                    control.Properties.Set("Text", Resources.label_AllDayEventDesc);
                                }
                                else
                                {
                                    control.Properties.Add("Text", Resources.label_AllDayEventDesc);
                                }
                                break;
                            case "fRecurrence":
                                // On new and edit views, this checkbox locates the cell that later
                                // receives the recurrence button and the data controls.
                                chboxRecurrence = control;
                                if (control.Properties.Contains("Text"))
                                {
                                    control.Properties.Set("Text", Resources.label_RecurrenceDesc);
                                }
                                else
                                {
                                    control.Properties.Add("Text", Resources.label_RecurrenceDesc);
                                }
                                break;
                        }
                    }

                    //Add * required symbol to all
                    if (control.Type.Equals("Label", StringComparison.InvariantCultureIgnoreCase))
                    {
                        //Trim * chars
                        if (sfForm.ViewFormType != ViewFormType.Display)
                        {
                            // Only non-display views carry the required marker. Labels on display
                            // views keep their text exactly as it is.
                            if (control.Properties.Contains("Text") && control.Properties["Text"].EndsWith("*"))
                            {
                                string Text = control.Properties["Text"];
                                // Removes the last two characters on the assumption that a label
                                // ending in "*" carries the " *" suffix this code adds below. For
                                // example "Title *" becomes "Title", so the marker is never
                                // doubled on a rerun. A label whose text is a single "*" would
                                // make Substring throw.
                                string textTrimmed = Text.Substring(0, (Text.Length - 2));
                                control.Properties.Set("Text", textTrimmed);
                            }

                            // The marker is added again only when the trimmed text matches a
                            // required property. A label that stops being required loses its star
                            // on an Update pass.
                            if (sfView.RequiredProperties.Contains(control.Properties["Text"]))
                            {
                                // The label text must equal a required property name for the
                                // marker to be added. Any other text, including text that differs
                                // only in wording, gets no " *".
                                control.Properties.Set("Text", control.Properties["Text"] + " *");
                            }
                        }

                        //Set Wrap Text property
                        if (control.Properties["WrapText"] != null)
                        {
                            // WrapText is turned on for every label, on every form type, whether
                            // or not the property existed.
                            control.Properties.Set("WrapText", true);
                        }
                        else
                        {
                            control.Properties.Add("WrapText", true);
                        }
                    }
                }

                //New Buttons
                if (sfForm.ManageType == ViewFormGenManageType.Generate 
                    || (sfForm.ManageType == ViewFormGenManageType.Update && !sfView.View.Controls.Contains("Check In Button")))
                {
                    // Only edit views of document libraries get Check In. On Update it is added
                    // only when no control named "Check In Button" exists, so that literal has to
                    // match the name the button is created with for reruns to skip this block.
                    if (GenerationProperties.List.IsDocLib && (sfForm.ViewFormType == ViewFormType.Edit))
                    {
                        // firstRun records that Check In was built during this call. The Update
                        // steps that place the button in the last cell and copy the Save mappings
                        // into its rule run only when it is true.
                        firstRun = true;
                        sfView.Controls.ButtonCheckIn = new Control();
                        sfView.Controls.ButtonCheckIn.Name = Resources.label_CheckInButtonName;
                        sfView.Controls.ButtonCheckIn.Type = "Button";
                        sfView.Controls.ButtonCheckIn.Properties.Set("ControlName", sfView.Controls.ButtonCheckIn.Name);
                        sfView.Controls.ButtonCheckIn.Properties.Set("Text", Resources.label_CheckInButton);
                        // The button is created disabled. An Init handler added near the end
                        // enables it when the CheckoutUser field is not blank.
                        sfView.Controls.ButtonCheckIn.Properties.Set("IsEnabled", "false");
                        sfView.View.Controls.Add(sfView.Controls.ButtonCheckIn);

                        // The default button control type supplies the event name used for the new
                        // OnClick rules.
                        ControlTypeInfo controlTypeInfo = formsManager.GetControlTypes().GetDefaultControlType(ControlDataType.Button);

                        // Needs the Save button to have been found in the loop above. Otherwise
                        // ButtonSave is null here.
                        sfView.ViewEvent = GetSmartFormsEvent(sfView.View.Events, EventType.Rule, EventSourceType.Control, "OnClick", sfView.Controls.ButtonSave.Guid);
                        // The first Check In action repeats the Save button's method, so the item
                        // is saved before it is checked in.
                        sfView.Action = CreateAction(Eventing.ActionType.SmartObject, Eventing.ActionExecutionType.Synchronous, Guid.Empty,
                        new List<Property>
                        {
                            new Property("Location", "View"),
                            new Property("Method", sfView.ViewEvent.Handlers[0].Actions[0].Method),
                            new Property("ViewID", sfView.View.Guid.ToString(),sfView.View.Name,sfView.View.DisplayName)
                        }
                        );
                        // ViewEvent, Handler and Action on sfView are scratch slots that each
                        // rule-building block reassigns. The event built here replaces the Save
                        // event read just above, which was needed only to copy its method into the
                        // first action.
                        sfView.ViewEvent = CreateEvent(EventType.Rule, sfView.Controls.ButtonCheckIn.Guid, EventSourceType.Control, Guid.Empty, controlTypeInfo.DefaultEvent,
                            null);
                        // The friendly rule name is built from the format resource and the Check
                        // In button's name.
                        sfView.ViewEvent.Properties["RuleFriendlyName"] = string.Format(Resources.label_WhenItemIsClicked, sfView.Controls.ButtonCheckIn.Name);
                        sfView.Handler = new Handler();
                        sfView.ViewEvent.Properties.Add("ViewID", sfView.View.Guid.ToString(), sfView.View.Name, sfView.View.DisplayName);
                        // The handler ends up holding both actions in order: the Save method at
                        // index 0 and CheckinDocumentById at index 1.
                        sfView.ViewEvent.Handlers.Add(sfView.Handler);
                        sfView.Handler.Actions.Add(sfView.Action);

                        // CheckinDocumentById is named directly as the SmartObject method of the
                        // second action.
                        sfView.Action = CreateAction(Eventing.ActionType.SmartObject, Eventing.ActionExecutionType.Synchronous, Guid.Empty,
                        new List<Property>
                        {
                            new Property("Location", "View"),
                            new Property("Method", "CheckinDocumentById"),
                            new Property("ViewID", sfView.View.Guid.ToString(),sfView.View.Name,sfView.View.DisplayName),
                        }
                        );
                        // Like the Save action, the check-in action receives the dynamic list id
                        // URL parameters.
                        sfView.Action.AddDynamicUrlParameters(dynamicListIdUrlExpression);

                        sfView.Handler.Actions.Add(sfView.Action);

                        Field field = null;
                        // The ID field is assumed to exist, and field is null if TryGetField
                        // fails.
                        sfView.View.Source.Fields.TryGetField("ID", out field);
                        // Index 1 is the CheckinDocumentById action added just above. It receives
                        // the item ID from the view's ID field.
                        sfView.ViewEvent.Handlers[0].Actions[1].Parameters.Add(
                            CreateMapping(Guid.Empty, field.Guid.ToString(), Eventing.MappingSourceType.Control, Guid.Empty, string.Empty, Guid.Empty, "ID", Eventing.MappingTargetType.Method, Guid.Empty, string.Empty, false)
                        );
                        // Check In's Save step at index 0 gets the ID and other Save mappings
                        // cloned in later, once the Save action has received its own ID mapping.
                        sfView.View.Events.Add(sfView.ViewEvent);
                    }
                }

                // Start Workflow is added only when generating, and only to edit and display views
                // of document libraries. Display views get the hidden button alone, with no click
                // rule.
                if (sfForm.ManageType == ViewFormGenManageType.Generate && GenerationProperties.List.IsDocLib && (sfForm.ViewFormType == ViewFormType.Edit || sfForm.ViewFormType == ViewFormType.Display))
                {
                    sfView.Controls.ButtonStartWorkflow = new Control();
                    sfView.Controls.ButtonStartWorkflow.Name = Resources.label_StartWorkflowButtonName;
                    sfView.Controls.ButtonStartWorkflow.Type = "Button";
                    sfView.Controls.ButtonStartWorkflow.Properties.Set("ControlName", sfView.Controls.ButtonStartWorkflow.Name);
                    // The caption uses the save-and-submit text, and the button is created hidden.
                    sfView.Controls.ButtonStartWorkflow.Properties.Set("Text", Resources.label_SaveAndSubmitButton);
                    sfView.Controls.ButtonStartWorkflow.Properties.Set("IsVisible", "false");
                    sfView.View.Controls.Add(sfView.Controls.ButtonStartWorkflow);

                    if (sfForm.ViewFormType == ViewFormType.Edit)
                    {
                        ControlTypeInfo controlTypeInfo = formsManager.GetControlTypes().GetDefaultControlType(ControlDataType.Button);

                        // Reads the Save OnClick event only to copy its method into the new
                        // action. This relies on ButtonSave having been found in the control loop.
                        sfView.ViewEvent = GetSmartFormsEvent(sfView.View.Events, EventType.Rule, EventSourceType.Control, "OnClick", sfView.Controls.ButtonSave.Guid);
                        // Start Workflow also begins with the Save method. This event is created
                        // only for edit views, while display views get only the hidden button.
                        sfView.Action = CreateAction(Eventing.ActionType.SmartObject, Eventing.ActionExecutionType.Synchronous, Guid.Empty,
                        new List<Property>
                        {
                            new Property("Location", "View"),
                            new Property("Method", sfView.ViewEvent.Handlers[0].Actions[0].Method),
                            new Property("ViewID", sfView.View.Guid.ToString(),sfView.View.Name,sfView.View.DisplayName)
                        }
                        );
                        sfView.ViewEvent = CreateEvent(EventType.Rule, sfView.Controls.ButtonStartWorkflow.Guid, EventSourceType.Control, Guid.Empty, controlTypeInfo.DefaultEvent,
                            null);
                        sfView.ViewEvent.Properties["RuleFriendlyName"] = string.Format(Resources.label_WhenItemIsClicked, sfView.Controls.ButtonStartWorkflow.Name);
                        sfView.Handler = new Handler();
                        sfView.ViewEvent.Properties.Add("ViewID", sfView.View.Guid.ToString(), sfView.View.Name, sfView.View.DisplayName);
                        sfView.ViewEvent.Handlers.Add(sfView.Handler);
                        sfView.Handler.Actions.Add(sfView.Action);
                        // Only the Save method is set here. The ID and other mappings are cloned
                        // from the Save action later, once Save has its ID mapping.
                        sfView.View.Events.Add(sfView.ViewEvent);
                    }
                }

                //Controls for save and cancel
                //Table containing date time controls
                if (sfView.Controls.TableRecurrenceData != null && !sfView.View.Controls.Contains(Resources.label_RecurrenceButtonName))
                {
                    //Hide original control, RecurrenceData Control
                    sfView.Controls.TableRecurrenceData.Properties.Set("IsVisible", "false");

                    // Created only when the view lacks a recurrence button. On an Update of a view
                    // that already has one, recurrenceDataButton stays null, so both the cell
                    // rebuild and the recurrence rules that need it are skipped.
                    recurrenceDataButton = new Control();
                    recurrenceDataButton.Name = Resources.label_RecurrenceButtonName;
                    recurrenceDataButton.Properties.Add("ControlName", recurrenceDataButton.Name);
                    recurrenceDataButton.Type = "Button";
                    recurrenceDataButton.Properties.Add(new Property("Text", Resources.label_RecurrenceButton));
                    recurrenceDataButton.Properties.Add("IsEnabled", "false");
                    sfView.View.Controls.Add(recurrenceDataButton);

                    // A hidden data label created together with the recurrence button. It is
                    // placed in the Recurrence cell only on edit views and passed to the edit-form
                    // Init rules.
                    tableRecurrenceMain = new Control();
                    tableRecurrenceMain.Name = Resources.label_RecurrenceDataDataLabelName;
                    tableRecurrenceMain.Properties.Add("ControlName", tableRecurrenceMain.Name);
                    tableRecurrenceMain.Type = "DataLabel";
                    tableRecurrenceMain.Properties.Add("IsVisible", "false");
                    sfView.View.Controls.Add(tableRecurrenceMain);


                }



                // Read again with an "as" cast, so that each missing level of the expected layout
                // raises its own message in the else branches below.
                SectionLayout sectionLayout = sfView.View.Canvas.Layout as SectionLayout;
                if (sectionLayout != null)
                {
                    if (sectionLayout.Body != null)
                    {
                        FlowLayout layout = sectionLayout.Body.Layout as FlowLayout;
                        if (layout != null)
                        {
                            GridLayout mainTable = null;
                            // Takes the first body item whose layout is a grid. Items after it are
                            // not examined.
                            foreach (FlowItem layoutItem in layout.Items)
                            {
                                mainTable = layoutItem.Layout as GridLayout;
                                if (mainTable != null)
                                    break;
                            }
                            if (mainTable != null)
                            {
                                //Main Table Control
                                Control mainTableControl = (mainTable.Container as FlowItem).Control;
                                if (mainTableControl != null)
                                {
                                    // Gives the main table control one empty style when it has
                                    // none. Controls that already have styles keep them.
                                    if (mainTableControl.Styles.Count == 0)
                                    {
                                        mainTableControl.Styles.Add(new Styling.Style());
                                    }

                                    // The recurrence cell rebuild needs the RecurrenceData control
                                    // and a grid with at least one row and one column.
                                    if (sfView.Controls.TableRecurrenceData != null && mainTable.Rows.Count > 0 && mainTable.Columns.Count > 0)
                                    {
                                        //Check if custom form view was deployed or created from scratch result is different!!!

                                        FlowItem tableRecurrenceDataFlowItem = null;
                                        Guid rowGuid = Guid.Empty;
                                        GridCell cellToModify = null;
                                        // Scans rows for two targets. One is the row whose field
                                        // cell holds RecurrenceData, and the other is the field
                                        // cell that holds the Recurrence checkbox or data label.
                                        foreach (GridRow row in mainTable.Rows)
                                        {
                                            // Assumes every row has at least two cells, with the
                                            // field control in cell 1. A one-column row makes the
                                            // index throw.
                                            if (row.Cells[1].Items != null)
                                            {
                                                if (row.Cells[1].Items.Count > 0)
                                                {
                                                    tableRecurrenceDataFlowItem = row.Cells[1].Items[0];
                                                    if (tableRecurrenceDataFlowItem != null)
                                                    {
                                                        if (tableRecurrenceDataFlowItem.ItemType.Equals(FlowItemType.Control))
                                                        {
                                                            if (tableRecurrenceDataFlowItem.Control.Guid.Equals(sfView.Controls.TableRecurrenceData.Guid))
                                                            {
                                                                rowGuid = row.Guid;
                                                            }
                                                            if (chboxRecurrence != null)
                                                            {
                                                                if (tableRecurrenceDataFlowItem.Control.Guid.Equals(chboxRecurrence.Guid))
                                                                {
                                                                    // cellToModify is the field cell of the row that
                                                                    // holds the Recurrence control. It receives the
                                                                    // recurrence controls below.
                                                                    cellToModify = mainTable.Rows[row.Guid].Cells[1];
                                                                }
                                                            }
                                                            // Stop as soon as both the RecurrenceData row and
                                                            // the Recurrence checkbox cell are known. Whichever
                                                            // comes first in row order is kept until the other
                                                            // is found.
                                                            if (rowGuid != Guid.Empty && cellToModify != null)
                                                            {
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // The rearrangement runs only while the Recurrence cell
                                        // holds fewer than 3 items. Once the button, space and
                                        // data controls have been added, a later run leaves the
                                        // cell alone.
                                        if (cellToModify != null && cellToModify.Items.Count < 3)
                                        {
                                            // Removes the row that held RecurrenceData on its own,
                                            // because that control is moved into the Recurrence
                                            // checkbox cell below. If no such row was found,
                                            // rowGuid is Guid.Empty.
                                            mainTable.Rows.Remove(rowGuid);
                                            if (sfForm.ViewFormType == ViewFormType.Display)
                                            {
                                                // Display forms show only the recurrence data label,
                                                // so the checkbox cell is emptied first.
                                                cellToModify.Items.Clear();
                                            }
                                            else
                                            {
                                                // The button exists only when this call created it.
                                                // A view that already had a recurrence button gets
                                                // only the RecurrenceData control moved here.
                                                if (recurrenceDataButton != null)
                                                {
                                                    if (sfForm.ViewFormType == ViewFormType.Edit)
                                                        cellToModify.Items.AddControl(tableRecurrenceMain);
                                                    cellToModify.Styles.Add(new Styling.Style("<Style IsDefault=\"True\"><VerticalAlign>Middle</VerticalAlign></Style>"));
                                                    cellToModify.Items.AddSpace();
                                                    // Worked example on an edit view: the cell starts as
                                                    // [Recurrence checkbox] and ends as [checkbox,
                                                    // hidden RecurrenceData label, space, recurrence
                                                    // button, RecurrenceData], five items. A new view
                                                    // ends with four items, so a rerun finds three or
                                                    // more and leaves the cell alone.
                                                    cellToModify.Items.AddControl(recurrenceDataButton);
                                                }
                                            }
                                            cellToModify.Items.AddControl(sfView.Controls.TableRecurrenceData);
                                            if (!sfForm.ViewFormType.Equals(ViewFormType.New))
                                            {
                                                // New views skip the display data label. Edit views
                                                // pass true as the last argument and display views
                                                // pass false.
                                                ViewControlGeneration.GenerateRecurrenceDataDisplayDataLabel(sfView.View, sfView.Controls.TableRecurrenceData, cellToModify, sfForm.ViewFormType.Equals(ViewFormType.Edit));
                                            }
                                        }
                                        else
                                        {
                                            // The recurrence layout was not rebuilt, so the
                                            // recurrence events further down are skipped for this
                                            // view.
                                            addNoSpaceForRow = false;
                                        }
                                    }
                                    {
                                        FlowItem cell_0_FlowItem = null;
                                        GridCell lastCell = null;
                                        GridRow lastRow = null;

                                        // Buttons and link controls are arranged per form type.
                                        // lastCell stays null when no branch sets it, and that
                                        // skips the button step after the switch.
                                        switch (sfForm.ViewFormType)
                                        {
                                            case ViewFormType.New:
                                            case ViewFormType.Edit:
                                                if (sfForm.ManageType == ViewFormGenManageType.Generate)
                                                {
                                                    // The Cancel button is only created here. It joins
                                                    // the view's controls and the last cell after the
                                                    // switch, and only when lastCell was set.
                                                    sfView.Controls.ButtonCancel = GenerateFormButton(Resources.label_Cancel, 10);
                                                   
                                                    if (mainTable.Rows.Count > 0 && mainTable.Columns.Count > 0)
                                                    {
                                                        // The buttons go into the last cell of the last row,
                                                        // and the first control of cell 0 is moved there
                                                        // after them. This keeps the original button to the
                                                        // right of the added ones.
                                                        lastRow = mainTable.Rows[mainTable.Rows.Count - 1];
                                                        // lastCell is the rightmost cell of the last row,
                                                        // where the added buttons gather.
                                                        lastCell = lastRow.Cells[lastRow.Cells.Count - 1];
                                                        if (lastCell.Layout == null)
                                                        {
                                                            lastCell.Layout = new FlowLayout();
                                                        }
                                                        //Add buttons
                                                        if (lastRow.Cells.Count > 0)
                                                        {
                                                            // Only a control in the first item of cell 0 is
                                                            // moved. A break, a space or an empty cell 0 leaves
                                                            // the row as it is.
                                                            if (lastRow.Cells[0].Items != null && lastRow.Cells[0].Items.Count > 0)
                                                            {
                                                                if (GenerationProperties.List.IsDocLib && sfForm.ViewFormType.Equals(ViewFormType.Edit))
                                                                {
                                                                    //First Item Containing a button
                                                                    cell_0_FlowItem = lastRow.Cells[0].Items[0];

                                                                    if (cell_0_FlowItem != null && cell_0_FlowItem.ItemType == FlowItemType.Control)
                                                                    {
                                                                        if (sfView.Controls.ButtonStartWorkflow != null)
                                                                        {
                                                                            // The 10px left margin separates the Save button
                                                                            // from the Start Workflow button placed beside it.
                                                                            sfView.Controls.ButtonSave.Styles.Add(new Styling.Style("<Style IsDefault=\"True\"><Margin><Left>10px</Left></Margin></Style>"));
                                                                            lastCell.Items.AddControl(sfView.Controls.ButtonStartWorkflow);

                                                                        }
                                                                        if (sfView.Controls.ButtonCheckIn != null)
                                                                        {
                                                                            sfView.Controls.ButtonCheckIn.Styles.Add(new Styling.Style("<Style IsDefault=\"True\"><Margin><Left>10px</Left></Margin></Style>"));
                                                                            // Order in the last cell of a document library edit
                                                                            // view: Start Workflow, then Check In, then the
                                                                            // control moved from cell 0. Edit Series and Cancel
                                                                            // are appended after the switch.
                                                                            lastCell.Items.AddControl(sfView.Controls.ButtonCheckIn);
                                                                        }

                                                                        Control tempControl = cell_0_FlowItem.Control;
                                                                        if (tempControl != null)
                                                                        {
                                                                            // The item is removed from cell 0 before its control
                                                                            // is added to the last cell, so the control is never
                                                                            // laid out in both cells.
                                                                            lastRow.Cells[0].Items.Remove(cell_0_FlowItem);
                                                                            // When the last row has a single cell, cell 0 and
                                                                            // lastCell are the same cell. The control is then
                                                                            // removed and appended to the end of that same cell.
                                                                            lastCell.Items.AddControl(tempControl);
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    //First Item Containing a button
                                                                    cell_0_FlowItem = lastRow.Cells[0].Items[0];

                                                                    if (cell_0_FlowItem != null && cell_0_FlowItem.ItemType == FlowItemType.Control)
                                                                    {

                                                                        //This code moves the first cell to right move first so that layout order remains the same,
                                                                        //remove and then move

                                                                        Control tempControl = cell_0_FlowItem.Control;
                                                                        if (tempControl != null)
                                                                        {
                                                                            lastRow.Cells[0].Items.Remove(cell_0_FlowItem);
                                                                            // Outside document library edit views only the cell
                                                                            // 0 control moves. No extra buttons are placed in
                                                                            // this branch.
                                                                            lastCell.Items.AddControl(tempControl);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                //Move 
                                                if (sfForm.ManageType.Equals(ViewFormGenManageType.Update) && firstRun == true)
                                                {
                                                    // This runs only on an Update pass in which Check In
                                                    // was created by this call. The Generate branch
                                                    // above already placed the button.
                                                    if (GenerationProperties.List.IsDocLib && sfView.Controls.ButtonCheckIn != null)
                                                    {
                                                        // lastRow and lastCell are computed again here,
                                                        // because the Generate block above does not run on
                                                        // Update.
                                                        lastRow = mainTable.Rows[mainTable.Rows.Count - 1];
                                                        lastCell = lastRow.Cells[lastRow.Cells.Count - 1];
                                                        sfView.Controls.ButtonCheckIn.Styles.Add(new Styling.Style("<Style IsDefault=\"True\"><Margin><Left>10px</Left></Margin></Style>"));
                                                        lastCell.Items.AddControl(sfView.Controls.ButtonCheckIn);
                                                        // Moves the flow item at index 1 to the end twice,
                                                        // which puts the newly appended Check In button
                                                        // second. With four items, A, B, C and CheckIn
                                                        // becomes A, C, CheckIn, B and then A, CheckIn, B,
                                                        // C. This needs at least two items in the cell, or
                                                        // index 1 is out of range.
                                                        var tempControl = lastCell.Items[1].Control;
                                                        var tempFlowItem = lastCell.Items[1];
                                                        lastCell.Items.Remove(tempFlowItem);
                                                        lastCell.Items.AddControl(tempControl);
                                                        tempControl = lastCell.Items[1].Control;
                                                        tempFlowItem = lastCell.Items[1];
                                                        lastCell.Items.Remove(tempFlowItem);
                                                        lastCell.Items.AddControl(tempControl);
                                                    }
                                                }

                                                // Runs only when a LinkToItem text box was found in
                                                // a document library. It looks for the row whose
                                                // field cell starts with that text box.
                                                if (hyperlinkControl != null && mainTable.Rows.Count > 0 && mainTable.Columns.Count > 0)
                                                {
                                                    FlowItem loopFlowItem = null;
                                                    foreach (GridRow row in mainTable.Rows)
                                                    {
                                                        if (row.Cells[1].Items != null && row.Cells[1].Items.Count > 0)
                                                        {
                                                            // Items[0] is read only when cell 1 holds at least
                                                            // one item.
                                                            loopFlowItem = row.Cells[1].Items[0];
                                                            if (loopFlowItem != null)
                                                            {
                                                                if (loopFlowItem.ItemType.Equals(FlowItemType.Control))
                                                                {
                                                                    if (hyperlinkControl.Guid.Equals(loopFlowItem.Control.Guid))
                                                                    {
                                                                        // Example: the field LinkToItem gives the name
                                                                        // "LinkToItem Hyperlink". An existing control of
                                                                        // that name is reused rather than duplicated.
                                                                        string linkToItemHyperlink = loopFlowItem.Control.Field.FieldName + " Hyperlink";
                                                                        if (sfView.View.Controls.Contains(linkToItemHyperlink))
                                                                        {
                                                                            controlHyperlink = sfView.View.Controls[linkToItemHyperlink];
                                                                            if (controlHyperlink.Properties.Contains("AutoGenerated"))
                                                                                controlHyperlink.Properties.Set("AutoGenerated", "true");
                                                                            else
                                                                                controlHyperlink.Properties.Add("AutoGenerated", "true");
                                                                        }
                                                                        else
                                                                        {
                                                                            // The new hyperlink is registered in the view and
                                                                            // appended to the same field cell, after the hidden
                                                                            // text box. It then becomes the target of the
                                                                            // DocumentLink expression.
                                                                            controlHyperlink = new Control(linkToItemHyperlink, "Hyperlink");
                                                                            controlHyperlink.Properties.Add("ControlName", controlHyperlink.Name);
                                                                            controlHyperlink.Properties.Add("WaterMarkText", Resources.label_HyperlinkWaterMarkText);
                                                                            controlHyperlink.Properties.Add("AutoGenerated", "true");
                                                                            // Only this LinkToItem hyperlink and the
                                                                            // LinkFilename one created on display views get the
                                                                            // 10pt font. Other hyperlink controls keep their
                                                                            // default style.
                                                                            controlHyperlink.Styles.Add(new Styling.Style("<Style IsDefault=\"True\"><Font><Size>10pt</Size></Font></Style>"));
                                                                            sfView.View.Controls.Add(controlHyperlink);
                                                                            row.Cells[1].Items.AddControl(controlHyperlink);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                break;
                                            case ViewFormType.Display:
                                                if (sfForm.ManageType == ViewFormGenManageType.Generate)
                                                {
                                                    // Display views use the Close caption for the button
                                                    // stored as ButtonCancel. The cancel-hide rule built
                                                    // later therefore hides this Close button as well.
                                                    sfView.Controls.ButtonCancel = GenerateFormButton(Resources.label_Close, 10);
                                                    //Add new row with button
                                                    Control newControl = new Control();
                                                    // Row and cell controls are named from their own
                                                    // GUIDs, so each run gives unique names.
                                                    newControl.Name = "Row " + newControl.Guid;
                                                    newControl.Type = "Row";
                                                    sfView.View.Controls.Add(newControl);
                                                    // Display forms get a new final row for their
                                                    // buttons. New and edit forms reuse the existing
                                                    // last row.
                                                    lastRow = mainTable.Rows.Add(newControl.Guid);

                                                    // Example: a two-column grid gets two new cells, and
                                                    // lastCell ends up as the second.
                                                    int columnCount_ = mainTable.Columns.Count;
                                                    // Adds one cell per grid column. lastCell ends as
                                                    // the rightmost new cell, and the Close, Edit and
                                                    // Edit Series buttons go into that cell.
                                                    while (columnCount_-- > 0)
                                                    {
                                                        Control newCellControl = new Control();
                                                        newCellControl.Name = "Cell " + newCellControl.Guid;
                                                        newCellControl.Type = "Cell";
                                                        sfView.View.Controls.Add(newCellControl);
                                                        lastCell = lastRow.Cells.Add(newCellControl.Guid);
                                                    }

                                                    // The hidden Start Workflow button of document
                                                    // library display views goes first into the new
                                                    // cell. Edit, Edit Series and Close follow after the
                                                    // switch.
                                                    if (sfView.Controls.ButtonStartWorkflow != null)
                                                    {
                                                        (lastCell.Layout as FlowLayout).Items.AddControl(sfView.Controls.ButtonStartWorkflow);
                                                    }
                                                }

                                                // The rows are walked only when a hyperlink field, a
                                                // LinkFilename control or a yes/no field was
                                                // collected.
                                                if (hyperlinkControls.Count > 0 || linkToItemControl != null || ynDataLabelControls.Count > 0)
                                                {
                                                    if (mainTable.Rows.Count > 0 && mainTable.Columns.Count > 0)
                                                    {
                                                        FlowItem cellRight = null;
                                                        // An index loop lets the body skip a row. Rows.Count
                                                        // is read again on every pass, so a row count that
                                                        // grows during the loop is taken into account.
                                                        for (int rowCount = 0; rowCount < mainTable.Rows.Count; rowCount++)
                                                        {
                                                            GridRow currentRow = mainTable.Rows[rowCount];
                                                            if (currentRow.Cells[1].Items != null && currentRow.Cells[1].Items.Count > 0)
                                                            {
                                                                cellRight = currentRow.Cells[1].Items[0];
                                                                if (cellRight != null)
                                                                {
                                                                    if (cellRight.ItemType.Equals(FlowItemType.Control))
                                                                    {
                                                                        // Both recorded hyperlink data labels and the
                                                                        // LinkFilename control get a "<field> Hyperlink"
                                                                        // control beside them.
                                                                        if (hyperlinkControls.ContainsKey(cellRight.Control.Guid.ToString()) || (linkToItemControl != null && linkToItemControl.Guid.Equals(cellRight.Control.Guid)))
                                                                        {
                                                                            string hyperlinkControlName = cellRight.Control.Field.FieldName + " Hyperlink";
                                                                            if (sfView.View.Controls.Contains(hyperlinkControlName))
                                                                            {
                                                                                // When the hyperlink control already exists, its
                                                                                // dictionary entry stays null and controlHyperlink
                                                                                // is not set. No new expressions are built for it,
                                                                                // so its existing ones are kept.
                                                                                Control existingHyperlink = sfView.View.Controls[hyperlinkControlName];
                                                                                if (existingHyperlink.Properties.Contains("AutoGenerated"))
                                                                                    existingHyperlink.Properties.Set("AutoGenerated", "true");
                                                                                else
                                                                                    existingHyperlink.Properties.Add("AutoGenerated", "true");
                                                                            }
                                                                            else
                                                                            {
                                                                                Control newHyperlink = new Control(hyperlinkControlName, "Hyperlink");
                                                                                newHyperlink.Properties.Add("ControlName", newHyperlink.Name);
                                                                                newHyperlink.Properties.Add("WaterMarkText", Resources.label_HyperlinkWaterMarkText);
                                                                                newHyperlink.Properties.Add("AutoGenerated", "true");
                                                                                sfView.View.Controls.Add(newHyperlink);
                                                                                currentRow.Cells[1].Items.AddControl(newHyperlink);
                                                                                if (hyperlinkControls.ContainsKey(cellRight.Control.Guid.ToString()))
                                                                                {
                                                                                    // Fills the entry keyed by the hidden label's GUID,
                                                                                    // which the display expression step reads later.
                                                                                    hyperlinkControls[cellRight.Control.Guid.ToString()] = newHyperlink;
                                                                                }
                                                                                else
                                                                                {
                                                                                    // For LinkFilename, the new control becomes
                                                                                    // controlHyperlink and later receives the
                                                                                    // DocumentLink expression.
                                                                                    controlHyperlink = newHyperlink;
                                                                                    controlHyperlink.Styles.Add(new Styling.Style("<Style IsDefault=\"True\"><Font><Size>10pt</Size></Font></Style>"));
                                                                                }
                                                                            }
                                                                            // Example: a field named Photo gives "Photo Picture
                                                                            // Hyperlink". The image controls are added only
                                                                            // while that name is not taken yet.
                                                                            string hyperlinkPreviewName = cellRight.Control.Field.FieldName + " Picture Hyperlink";
                                                                            if (!sfView.View.Controls.Contains(hyperlinkPreviewName))
                                                                            {
                                                                                //Add Image Control
                                                                                cacheProperties = formsGeneration.BuildServiceObjectCacheCollection(cellRight.Control, GenerationProperties.SmartObject, _hostServerConnectionString, GenerationProperties.SiteUrlManager.InstanceSiteUrl);
                                                                                string urlDisplayFormat = string.Empty;
                                                                                if (cacheProperties.ContainsKey("UrlDisplayFormat"))
                                                                                {
                                                                                    // UrlDisplayFormat is stored as field XML and is
                                                                                    // parsed down to its value. Without that key,
                                                                                    // urlDisplayFormat stays empty and only the document
                                                                                    // library test can add the image.
                                                                                    urlDisplayFormat = ConfigHelper.ParseFieldValueXml(cacheProperties["UrlDisplayFormat"]);
                                                                                }

                                                                                // An image control is added when the URL column is
                                                                                // set to show as an image. In a document library
                                                                                // with one of the listed content type prefixes, it
                                                                                // is also added when no display format is cached.
                                                                                if (urlDisplayFormat.Equals("Image", StringComparison.OrdinalIgnoreCase) ||
                                                                                        (GenerationProperties.List.IsDocLib && (sfContentType.Id.ToString().StartsWith("0x010102")
                                                                                        || sfContentType.Id.ToString().StartsWith("0x0101009148F5A04DDD49CBA7127AADA5FB792B00AADE34325A8B49CDA8BB4DB53328F214")) && !cacheProperties.ContainsKey("UrlDisplayFormat")))
                                                                                {
                                                                                    ViewControlGeneration.GenerateHyperlinkPictureControl(sfView.View, cacheProperties, cellRight, mainTable.Rows, rowCount, linkToItemControl);
                                                                                    // Skips the next row so that it is not examined
                                                                                    // again as a field row. The picture generation is
                                                                                    // given the row collection and this index.
                                                                                    rowCount++;
                                                                                }


                                                                            }
                                                                            else
                                                                            {
                                                                                Control annotationControl = sfView.View.Controls[cellRight.Control.Field.FieldName + " Picture Hyperlink"];
                                                                                if (annotationControl.Properties.Contains("AutoGenerated"))
                                                                                    annotationControl.Properties.Set("AutoGenerated", "true");
                                                                                else
                                                                                    annotationControl.Properties.Add("AutoGenerated", "true");


                                                                                Control controlAnnotationLabel = sfView.View.Controls[cellRight.Control.Field.FieldName + " Preview Label"];
                                                                                if (controlAnnotationLabel.Properties.Contains("AutoGenerated"))
                                                                                    controlAnnotationLabel.Properties.Set("AutoGenerated", "true");
                                                                                else
                                                                                    controlAnnotationLabel.Properties.Add("AutoGenerated", "true");
                                                                            }

                                                                        }
                                                                        else if (ynDataLabelControls.ContainsKey(cellRight.Control.Guid.ToString()))
                                                                        {
                                                                            // Example: "Approved Data Label" maps to "Approved
                                                                            // Display Data Label". Replace changes every "Data
                                                                            // Label" in the name, not only the last one.
                                                                            string controlAnnotationYN = cellRight.Control.Name.Replace("Data Label", "Display Data Label");


                                                                            if (!sfView.View.Controls.Contains(controlAnnotationYN))
                                                                            {

                                                                                Control yesNoApprovalStatusDataLabel = new Control(controlAnnotationYN, "DataLabel");
                                                                                yesNoApprovalStatusDataLabel.Properties.Add("ControlName", yesNoApprovalStatusDataLabel.Name);
                                                                                // The new label holds text, because its expression
                                                                                // fills it with Yes, No or empty text rather than a
                                                                                // boolean.
                                                                                yesNoApprovalStatusDataLabel.Properties.Add("DataType", "Text");
                                                                                yesNoApprovalStatusDataLabel.Properties.Add("AutoGenerated", "true");
                                                                                sfView.View.Controls.Add(yesNoApprovalStatusDataLabel);
                                                                                currentRow.Cells[1].Items.AddControl(yesNoApprovalStatusDataLabel);
                                                                                // Only a newly created label is stored. An existing
                                                                                // label keeps its expression, and no new expression
                                                                                // is built for it.
                                                                                ynDataLabelControls[cellRight.Control.Guid.ToString()] = yesNoApprovalStatusDataLabel;
                                                                            }
                                                                            else
                                                                            {
                                                                                Control yesNoApprovalStatusDataLabel = sfView.View.Controls[controlAnnotationYN];
                                                                                if (yesNoApprovalStatusDataLabel.Properties.Contains("AutoGenerated"))
                                                                                    yesNoApprovalStatusDataLabel.Properties.Set("AutoGenerated", "true");
                                                                                else
                                                                                    yesNoApprovalStatusDataLabel.Properties.Add("AutoGenerated", "true");
                                                                            }

                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                break;
                                        }

                                        // The closing buttons are placed only on Generate, and
                                        // only when one of the switch branches set lastCell.
                                        if (sfForm.ManageType == ViewFormGenManageType.Generate && lastCell != null)
                                        {

                                            Styling.Style styleVAlign = new Styling.Style();
                                            styleVAlign.TextAlign = Styling.TextAlign.center;
                                            // Centers cell 1 of the final row. With a one-column
                                            // grid that index is out of range.
                                            mainTable.Rows[mainTable.Rows.Count - 1].Cells[1].Styles.Add(styleVAlign);

                                            // Makes sure the cell has a flow layout before any
                                            // control is appended to it.
                                            if (lastCell.Layout == null)
                                            {
                                                lastCell.Layout = new FlowLayout();
                                            }

                                            // The Edit button is added only once an edit view id
                                            // is known. That id is set at 83 and carries over from
                                            // an edit view handled earlier.
                                            if (sfForm.ViewFormType == ViewFormType.Display && GenerationProperties.EditViewId != Guid.Empty)
                                            {
                                                // The Edit button is added to both the view and the
                                                // cell. The cancel-hide handler built later also
                                                // hides it on display views.
                                                sfView.Controls.ButtonEdit = GenerateFormButton(Resources.label_Edit, 10);
                                                sfView.View.Controls.Add(sfView.Controls.ButtonEdit);
                                                lastCell.Items.AddControl(sfView.Controls.ButtonEdit);
                                            }

                                            //Add Button for recurrence
                                            if (sfView.Controls.TableRecurrenceData != null && !sfForm.ViewFormType.Equals(ViewFormType.New))
                                            {
                                                // Edit Series starts hidden. On display views a
                                                // later Init handler shows it when the ID parameter
                                                // is "0" or contains a dot.
                                                sfView.Controls.ButtonEditSeries = GenerateFormButton(Resources.label_EditSeries, 10);
                                                sfView.Controls.ButtonEditSeries.Properties.Add("IsVisible", "false");
                                                sfView.View.Controls.Add(sfView.Controls.ButtonEditSeries);
                                                lastCell.Items.AddControl(sfView.Controls.ButtonEditSeries);
                                            }

                                            //Add Cancel Button
                                            sfView.View.Controls.Add(sfView.Controls.ButtonCancel);
                                            // Cancel or Close is always the last control this step
                                            // places in the cell.
                                            lastCell.Items.AddControl(sfView.Controls.ButtonCancel);
                                        }

                                        // With an attachments list view, one more spacer row is
                                        // appended at the very end of the field rows. This moves
                                        // the created and modified target row back by one.
                                        if (sfForm.ManageType == ViewFormGenManageType.Generate && GenerationProperties.Attachments.ListViewId != Guid.Empty)
                                        {
                                            fieldRows = ((sfView.View.Canvas.Layout as SectionLayout).Body.Items[0] as FlowItem).Rows;
                                            fieldRows.Add(NewSpacerGridRow(sfView.View, fieldRows));
                                        }
                                    }
                                }
                                else
                                {
                                    // Each of these messages names the first layout level that
                                    // lacks the expected shape. Reaching one stops the method
                                    // before the view is checked out or queued.
                                    throw new Exception("Table control for GridLayout not found");
                                }
                            }
                            else
                            {
                                throw new Exception("Grid layout not found in Body section");
                            }
                        }
                        else
                        {
                            throw new Exception("Body layout not FlowLayout");
                        }
                    }
                    else
                    {
                        throw new Exception("Body section not found");
                    }
                }
                else
                {
                    throw new Exception("Canvas layout not Section Layout Layout not found");
                }

                if (sfForm.ManageType == ViewFormGenManageType.Generate)
                {
                    // Only edit and display views load an existing item, so only they get the ID
                    // parameter and the load rule. New views get neither.
                    if (sfForm.ViewFormType == ViewFormType.Edit || sfForm.ViewFormType == ViewFormType.Display)
                    {
                        // Generate adds the ID parameter without checking, which relies on a
                        // generated view not having it yet.
                        sfView.View.Parameters.Add("ID", ParameterDataType.Text);
                        // Called with true, this lookup can return null. In that case an Init
                        // event with the view init rule name is created and added to the view.
                        sfView.ViewEvent = GetSmartFormsEvent(sfView.View.Events, EventType.Rule, EventSourceType.View,
                        "Init", sfView.View.Guid, true);
                        if (sfView.ViewEvent == null)
                        {
                            sfView.ViewEvent = CreateEvent(EventType.Rule, sfView.View.Guid, EventSourceType.View, Guid.Empty, "Init",
                                new List<Property>
                                {
                                        new Property("ViewID", sfView.View.Guid.ToString(),sfView.View.Name,sfView.View.DisplayName),
                                        new Property("RuleFriendlyName", Resources.label_ViewInitRuleNamePropValue),
                                        new Property("Location", sfView.View.DisplayName)

                                });
                            sfView.View.Events.Add(sfView.ViewEvent);
                        }

                        // The handler's location is "view" in lower case, as in the other handlers
                        // built with CreateHandler in this method.
                        sfView.Handler = CreateHandler(HandlerType.Standard, new Property("Location", "view"));
                        // The record loads only when the ID view parameter is not blank, so
                        // opening the view without an ID shows an empty form.
                        isNotBlankFormParamLogicalExpression = CreateLogicalExpression("<IsNotBlank><Item SourceType=\"ViewParameter\" SourceID=\"ID\" DataType=\"text\" /></IsNotBlank>");
                        sfView.Handler.Conditions.Add(CreateCondition(new List<Property> { new Property("Location", "View"), new Property("Name", "SimpleNotBlankViewParameterCondition") }, isNotBlankFormParamLogicalExpression));

                        // The load action calls the list's load method on this view, with the ID
                        // view parameter mapped to the method's ID input.
                        sfView.Action = new Eventing.Action();
                        sfView.Action.ActionType = Eventing.ActionType.SmartObject;
                        sfView.Action.Properties.Add("Location", "View");
                        sfView.Action.Method = GenerationProperties.List.LoadActionMethod;
                        sfView.Action.ViewGuid = sfView.View.Guid;
                        sfView.Action.Parameters.Add(
                            CreateMapping(Guid.Empty, "ID", Eventing.MappingSourceType.ViewParameter, Guid.Empty, string.Empty, Guid.Empty, "ID", Eventing.MappingTargetType.Method, Guid.Empty, string.Empty, true)
                        );
                        // The load action also carries the dynamic list id URL parameters, like
                        // the Save and check-in actions.
                        sfView.Action.AddDynamicUrlParameters(dynamicListIdUrlExpression);
                        sfView.Handler.Actions.Add(sfView.Action);
                        // Index 0 makes the record load the first Init handler. The cancel-hide
                        // handler inserted at index 0 later then moves ahead of it.
                        sfView.ViewEvent.Handlers.Insert(0, sfView.Handler);
                    }
                }

                // Called after the load action so that it also sees the actions added above.
                UpdateDynamicUrlView(sfForm, sfView, dynamicListIdUrlExpression);

                if (sfForm.ManageType == ViewFormGenManageType.Generate)
                {
                    if (sfForm.ViewFormType == ViewFormType.Edit)
                    {

                        // Reads the Save OnClick event again and names its rule after the Save
                        // button.
                        sfView.ViewEvent = GetSmartFormsEvent(sfView.View.Events, EventType.Rule, EventSourceType.Control, "OnClick", sfView.Controls.ButtonSave.Guid);
                        sfView.ViewEvent.Properties["RuleFriendlyName"] = string.Format(Resources.label_WhenItemIsClicked, sfView.Controls.ButtonSave.Name);
                        Field idField = null;
                        // If the view has no ID field, idField stays null. The mapping below reads
                        // its Guid, so it needs that field.
                        sfView.View.Source.Fields.TryGetField("ID", out idField);
                        // Handler 0, action 0 is the Save action. It gets the item ID from the
                        // view's ID field, and the workflow and check-in events copy these
                        // mappings below.
                        sfView.ViewEvent.Handlers[0].Actions[0].Parameters.Add(
                            CreateMapping(Guid.Empty, idField.Guid.ToString(), Eventing.MappingSourceType.Control, Guid.Empty, string.Empty, Guid.Empty, "ID", Eventing.MappingTargetType.Method, Guid.Empty, string.Empty, false)
                        );

                        if (GenerationProperties.List.IsDocLib)
                        {
                            // ButtonStartWorkflow and ButtonCheckIn must have been created earlier
                            // in this call. Both exist only for edit views of document libraries.
                            fetchResourceSharePointListItem = GetSmartFormsEvent(sfView.View.Events, EventType.Rule, EventSourceType.Control, "OnClick", sfView.Controls.ButtonStartWorkflow.Guid);
                            // Location is added with Add, which relies on the Start Workflow
                            // event, created in this call, not having it yet.
                            fetchResourceSharePointListItem.Properties.Add("Location", sfView.View.DisplayName);
                            fetchResourceSharePointListItem.Properties["RuleFriendlyName"] = string.Format(Resources.label_RuleName, sfView.View.DisplayName);
                            // Handler 0 of the Start Workflow event is the one created with it. It
                            // holds the single Save-method action at index 0.
                            fetchResourceSharePointListItem.Handlers[0].Properties.Add("Location", "View");

                            //Add the same mappings as save function 
                            foreach (Mapping item in sfView.ViewEvent.Handlers[0].Actions[0].Parameters)
                            {
                                // The mappings are cloned so that each event owns its own copy
                                // rather than sharing instances with the Save action.
                                fetchResourceSharePointListItem.Handlers[0].Actions[0].Parameters.Add(item.Clone<Mapping>());
                            }

                            // Check In's action 0 is its Save step. The cloned mappings give it
                            // the same inputs as Save, including the ID mapping just added, while
                            // action 1 already maps ID for CheckinDocumentById.
                            onClickToCheckInEvent = GetSmartFormsEvent(sfView.View.Events, EventType.Rule, EventSourceType.Control, "OnClick", sfView.Controls.ButtonCheckIn.Guid);
                            onClickToCheckInEvent.Properties.Add("Location", sfView.View.DisplayName);
                            onClickToCheckInEvent.Properties["RuleFriendlyName"] = string.Format(Resources.label_RuleName, sfView.View.DisplayName);

                            foreach (Mapping item in sfView.ViewEvent.Handlers[0].Actions[0].Parameters)
                            {
                                onClickToCheckInEvent.Handlers[0].Actions[0].Parameters.Add(item.Clone<Mapping>());
                            }
                        }
                    }
                }
                else if (sfForm.ManageType == ViewFormGenManageType.Update)
                {
                    // On Update the Check In mappings are copied only in the pass that created the
                    // button, which firstRun records.
                    if (sfForm.ViewFormType == ViewFormType.Edit && firstRun && GenerationProperties.List.IsDocLib)
                    {
                        sfView.ViewEvent = GetSmartFormsEvent(sfView.View.Events, EventType.Rule, EventSourceType.Control, "OnClick", sfView.Controls.ButtonSave.Guid);
                        onClickToCheckInEvent = GetSmartFormsEvent(sfView.View.Events, EventType.Rule, EventSourceType.Control, "OnClick", sfView.Controls.ButtonCheckIn.Guid);
                        onClickToCheckInEvent.Properties.Add("Location", sfView.View.DisplayName);
                        onClickToCheckInEvent.Properties["RuleFriendlyName"] = string.Format(Resources.label_RuleName, sfView.View.DisplayName);

                        foreach (Mapping item in sfView.ViewEvent.Handlers[0].Actions[0].Parameters)
                        {
                            onClickToCheckInEvent.Handlers[0].Actions[0].Parameters.Add(item.Clone<Mapping>());
                        }
                    }
                }

                // Runs after the built-in buttons and rules are in place, and before the
                // DocumentLink, hyperlink and yes/no expressions are added.
                formsGeneration.UpdateViewWithCustomControls(formsManager, sfForm.ViewFormType, sfView, GenerationProperties.SmartObject, _hostServerConnectionString, GenerationProperties.SiteUrlManager.InstanceSiteUrl, dynamicListIdUrlExpression);

                string hyperlinkExpressionText = string.Empty;
                ControlExpression hyperlinkControlExpression = null;
                Field linkHyperlinkField = null;
                // The link expression is built only when the LinkToItem field exists and a
                // hyperlink control was found or created above.
                if (sfView.View.Source.Fields.TryGetField("LinkToItem", out linkHyperlinkField) && controlHyperlink != null)
                {
                    // Besides the hyperlink control, either the LinkToItem text box (new and edit
                    // views) or the LinkFilename control must have been found.
                    if (hyperlinkControl != null || linkToItemControl != null)
                    {
                        if (linkToItemControl != null)
                        {
                            // LinkFilename supplies the display text and LinkToItem supplies the
                            // URL.
                            hyperlinkExpressionText = "<Hyperlink><Item SourceType=\"ViewField\" SourceID=\"" + linkToItemControl.Field.Guid + "\" " +
                                "DataType=\"text\" /><Item SourceType=\"ViewField\" SourceID=\"" + linkHyperlinkField.Guid + "\" DataType=\"text\" /></Hyperlink>";
                        }
                        else
                        {
                            // Without a LinkFilename control, the link shows the LinkToItem field
                            // and takes its second item from the LinkToItem text box control.
                            hyperlinkExpressionText = "<Hyperlink><Item SourceType=\"ViewField\" SourceID=\"" + hyperlinkControl.Field.Guid + "\" " +
                                "DataType=\"text\" /><Item SourceType=\"Control\" SourceID=\"" + hyperlinkControl.Guid + "\" DataType=\"text\" /></Hyperlink>";
                        }


                        bool generateControlExpression = true;
                        foreach (ControlExpression expr in sfView.View.Expressions)
                        {
                            // An existing DocumentLink expression is reused, so reruns do not add
                            // duplicates. If several exist, the last one wins.
                            if (expr.Name.Equals("DocumentLink", StringComparison.OrdinalIgnoreCase))
                            {
                                hyperlinkControlExpression = expr;
                                generateControlExpression = false;
                            }
                        }

                        if (generateControlExpression)
                        {
                            hyperlinkControlExpression = CreateControlExpression("DocumentLink", hyperlinkExpressionText);
                            sfView.View.Expressions.Add(hyperlinkControlExpression);
                        }
                        // Whether reused or new, the expression is bound both as the control's
                        // Expression and through its ControlExpression property.
                        controlHyperlink.Expression = hyperlinkControlExpression;
                        if (controlHyperlink.Properties.Contains("ControlExpression"))
                        {
                            controlHyperlink.Properties.Set("ControlExpression", hyperlinkControlExpression.Guid);
                        }
                        else
                        {
                            controlHyperlink.Properties.Add("ControlExpression", hyperlinkControlExpression.Guid);
                        }
                    }
                }

                // Edit views record hyperlink and picker fields for the display view that follows.
                // Display views build expressions for the controls created earlier in this call.
                switch (sfForm.ViewFormType)
                {
                    case ViewFormType.Edit:

                        //Update Hyperlink properties
                        foreach (Control item in sfView.View.Controls)
                        {
                            if (item.Type.Equals("SharePointHyperLink", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Hyperlink and picker fields from the edit view are recorded for
                                // the display view, which hides and rebinds their data labels at
                                // 300 and 316.
                                if (!GenerationProperties.Controls.HyperlinkControls.Contains(item.Field.FieldName))
                                {
                                    // Each field name is stored only once, however many times an
                                    // edit view records it.
                                    GenerationProperties.Controls.HyperlinkControls.Add(item.Field.FieldName);
                                }
                            }
                            if (item.Type.Equals("Picker", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (!GenerationProperties.Controls.PickerControls.Contains(item.Field.FieldName))
                                {
                                    GenerationProperties.Controls.PickerControls.Add(item.Field.FieldName);
                                }
                            }
                        }                      
                        break;
                    case ViewFormType.Display:
                        if (hyperlinkControls.Count > 0)
                        {
                            ControlExpression URLExpression = null;

                            ControlExpression DispExpression = null;
                            // Takes the text from the first comma to the end of the stored value,
                            // which becomes the display part of the link.
                            string displayText = @"<Mid><Item SourceType=""Control"" SourceID=""{0}"" DataType=""text"" />" +
                                                    @"<Find><Item SourceType=""Control"" " +
                                                    @"SourceID=""{0}"" DataType=""text"" />" +
                                                    @"<Item SourceType=""Value"" DataType=""Text""><SourceValue " +
                                                    @"xml:space=""preserve"">,</SourceValue></Item></Find>" +
                                                    @"<Length><Item SourceType=""Control"" SourceID=""{0}"" " +
                                                    @"DataType=""text"" /></Length></Mid>";
                            // The URL part is the text before the first comma, taken from the
                            // start up to one less than the comma's position.
                            string urlText = @"<Mid><Item SourceType=""Control"" SourceID=""{0}"" DataType=""text"" />" +
                                                    @"<Item SourceType=""Value"" DataType=""Text"">" +
                                                    @"<SourceValue xml:space=""preserve"">0</SourceValue></Item><Bracket><Minus><Find><Item SourceType=""Control"" " +
                                                    @"SourceID=""{0}"" DataType=""text"" /><Item SourceType=""Value"" DataType=""Text""><SourceValue xml:space=""preserve"">" +
                                                    @",</SourceValue></Item></Find><Item SourceType=""Value"" DataType=""Text""><SourceValue xml:space=""preserve"">1" +
                                                    @"</SourceValue></Item></Minus></Bracket></Mid>";

                            // {0} is filled with the display expression and {1} with the URL
                            // expression. The Hyperlink therefore shows the caption and points at
                            // the URL part.
                            hyperlinkExpressionText = @"<Hyperlink><Item SourceType=""Expression"" SourceID=""{0}"" DataType=""text"" />" +
                                            @"<Item SourceType=""Expression"" " +
                                            @"SourceID=""{1}"" DataType=""text"" /></Hyperlink>";

                            foreach (KeyValuePair<string, Control> entry in hyperlinkControls)
                            {
                                if (entry.Value != null)
                                {
                                    // An expression is added only when the control has none yet,
                                    // so reruns keep an existing expression.
                                    if (entry.Value.Expression == null)
                                    {
                                        // Expression names drop "_x0020_" and spaces. For example
                                        // "Link Hyperlink" gives "LinkHyperlink URL" and
                                        // "LinkHyperlink Display".
                                        URLExpression = CreateControlExpression(entry.Value.Name.Replace("_x0020_", string.Empty).Replace(" ", string.Empty) + " URL", string.Format(urlText, entry.Key));
                                        DispExpression = CreateControlExpression(entry.Value.Name.Replace("_x0020_", string.Empty).Replace(" ", string.Empty) + " Display", string.Format(displayText, entry.Key));


                                        // The combined expression, for example "LinkHyperlink
                                        // Hyperlink", refers to the display and URL expressions by
                                        // their GUIDs, so all three are added to the view
                                        // together.
                                        hyperlinkControlExpression = CreateControlExpression(entry.Value.Name.Replace("_x0020_", string.Empty).Replace(" ", string.Empty) + " Hyperlink",
                                            string.Format(hyperlinkExpressionText, DispExpression.Guid.ToString(), URLExpression.Guid.ToString()));

                                        sfView.View.Expressions.Add(hyperlinkControlExpression);
                                        sfView.View.Expressions.Add(DispExpression);
                                        sfView.View.Expressions.Add(URLExpression);

                                        entry.Value.Expression = hyperlinkControlExpression;
                                        // Add is used because only controls with no expression
                                        // reach here, and those were created earlier in this call.
                                        entry.Value.Properties.Add("ControlExpression", hyperlinkControlExpression.Guid);
                                    }
                                }
                            }
                        }

                        if (ynDataLabelControls.Count > 0)
                        {
                            ControlExpression yesNoControlExpression = null;
                            // A blank value gives empty text. The value "true" in any case gives
                            // "Yes", and anything else gives "No".
                            string ynTextValue = @"<If><IsBlank><Item SourceType=""Control"" SourceID=""{0}"" DataType=""text"" /></IsBlank><Item SourceType=""Value"" " +
                                @"DataType=""Text""><SourceValue xml:space=""preserve"" /></Item><If><Equals><ToLower><Item SourceType=""Control"" SourceID=""{0}"" " +
                                @"DataType=""text"" /></ToLower><Item SourceType=""Value"" DataType=""Text""><SourceValue xml:space=""preserve"">true" +
                                @"</SourceValue></Item></Equals><Item SourceType=""Value"" DataType=""Text""><SourceValue xml:space=""preserve"">" +
                                @"Yes</SourceValue></Item><Item SourceType=""Value"" DataType=""Text""><SourceValue xml:space=""preserve"">No</SourceValue>" +
                                @"</Item></If></If>";
                            foreach (KeyValuePair<string, Control> entry in ynDataLabelControls)
                            {
                                if (entry.Value != null)
                                {
                                    if (entry.Value.Expression == null)
                                    {
                                        // Example: "Approved Display Data Label" gives the
                                        // expression name "GetApprovedDisplayDataLabelYesNoValue".
                                        // The formatted text reads the hidden label through its
                                        // GUID key.
                                        yesNoControlExpression = CreateControlExpression("Get" + entry.Value.Name.Replace("_x0020_", string.Empty).Replace(" ", string.Empty) + "YesNoValue", string.Format(ynTextValue, entry.Key));
                                        sfView.View.Expressions.Add(yesNoControlExpression);
                                        entry.Value.Expression = yesNoControlExpression;
                                        entry.Value.Properties.Add("ControlExpression", yesNoControlExpression.Guid);
                                    }
                                }
                            }
                        }

                        break;
                }

                //Associate Chbox onchange event to control Form OnInit Event if all controls for recurrence exist
                if (addNoSpaceForRow)
                {
                    // The recurrence rules are wired only on new and edit views. Display views get
                    // the Edit Series rule further down instead.
                    if (sfForm.ViewFormType.Equals(ViewFormType.New) || sfForm.ViewFormType.Equals(ViewFormType.Edit))
                    {
                        // All four recurrence controls must exist. Without them the events are not
                        // generated.
                        if (chboxRecurrence != null && recurrenceDataButton != null && chboxAllDayEvent != null && sfView.Controls.TableRecurrenceData != null)
                        {
                            //Event on Change event of checkbox to hide
                            AddRecurrenceCheckBoxOnChangeEvent(sfView.View, chboxRecurrence, recurrenceDataButton, chboxAllDayEvent);

                            //Event to hide all day checkbox
                            AddFormEventsForAllDayCalendarEvent(sfView.View, sfView.Controls.ButtonSave.Guid, chboxAllDayEvent.Guid, chboxRecurrence.Guid);

                            //Events on click Edit Recurrence and Cancel the recurrence window
                            AddRecurrenceButtonEvents(sfView.View, recurrenceDataButton.Guid, sfView.Controls.TableRecurrenceData.Guid, chboxRecurrence.Guid, Guid.Parse("51c07373-4bf4-4157-9394-3218f15152b2"), Guid.Parse("35bf189f-7c3e-363b-35dd-45f5382ee967"), Guid.Parse("6e74be3f-45b0-e55a-0cda-ac9341387be4"));

                            // In this method ButtonEditSeries is set only by the Generate button
                            // step, so Update passes skip the edit-form Init rules.
                            if (sfForm.ViewFormType.Equals(ViewFormType.Edit) && sfView.Controls.ButtonEditSeries != null)
                            {
                                AddEditFormInitEventsForRecurrence(sfView.View, chboxRecurrence, recurrenceDataButton, sfView.Controls.TableRecurrenceData.Guid, tableRecurrenceMain.Guid, chboxAllDayEvent.Guid, sfView.Controls.ButtonEditSeries);
                            }
                        }
                    }
                }

                //Show Edit Series button on display forms
                if (sfForm.ManageType == ViewFormGenManageType.Generate)
                {
                    if (sfForm.ViewFormType.Equals(ViewFormType.Display) && sfView.Controls.TableRecurrenceData != null)
                    {
                        // The Init event is fetched with false and used without a null check.
                        sfView.ViewEvent = GetSmartFormsEvent(sfView.View.Events, EventType.Rule, EventSourceType.View, "Init", sfView.View.Guid, false);
                        sfView.Handler = CreateHandler(HandlerType.Standard, new Property("Location", "control"));
                        // Edit Series is shown when the ID parameter is "0" or contains a dot.
                        LogicalExpression editSeriesLogicalExpression = CreateLogicalExpression("<Or><Equals><Item SourceType=\"ViewParameter\" SourceID=\"ID\" DataType=\"text\" /><Item SourceType=\"Value\" DataType=\"Text\">" +
                            "<SourceValue xml:space=\"preserve\">0</SourceValue></Item></Equals><Contains>" +
                            "<Item SourceType=\"ViewParameter\" SourceID=\"ID\" DataType=\"text\" /><Item SourceType=\"Value\" DataType=\"Text\">" +
                            "<SourceValue xml:space=\"preserve\">.</SourceValue>" +
                            "</Item></Contains></Or>");
                        // The condition is named AdvancedCondition and is evaluated on the ID view
                        // parameter added earlier in this call.
                        sfView.Handler.Conditions.Add(CreateCondition(new List<Property> { new Property("Location", "Control"), new Property("Name", "AdvancedCondition") }, editSeriesLogicalExpression));

                        sfView.Action = CreateAction(Eventing.ActionType.ControlAction, Eventing.ActionExecutionType.Asynchronous, Guid.Empty,
                        new List<Property>
                        {
                            new Property("Location", "View"),
                            new Property("ViewID",sfView.View.Guid.ToString(),sfView.View.Name,sfView.View.DisplayName),
                            new Property("ControlID",sfView.Controls.ButtonEditSeries.Guid.ToString(),sfView.Controls.ButtonEditSeries.Name,sfView.Controls.ButtonEditSeries.DisplayName)
                        }
                        );
                        // Maps the value "true" onto the button's isvisible behaviour, which is
                        // what shows Edit Series.
                        sfView.Action.Parameters.Add(
                            CreateMapping(Guid.Empty, string.Empty, MappingSourceType.ControlBehavior, Guid.Empty, string.Empty, Guid.Empty, "isvisible", MappingTargetType.ControlBehavior, Guid.Empty, string.Empty, false, "true")
                        );
                        sfView.Handler.Actions.Add(sfView.Action);
                        // Appended at the end of the Init handlers. For a generated display view
                        // the final order is [cancel-hide, record load, ..., Edit Series show],
                        // because the other two are inserted at index 0.
                        sfView.ViewEvent.Handlers.Add(sfView.Handler);
                    }
                }

                // On Update of new and edit views that have the recurrence button, the recurrence
                // data transfer rule is added through AddRule.
                if (sfForm.ManageType.Equals(ViewFormGenManageType.Update) && sfForm.ViewFormType != ViewFormType.Display)
                {
                    if (sfView.View.Controls.Contains(Resources.label_RecurrenceButtonName))
                    {
                        Control dtTrueDate = null;
                        // dtTrueDate is used without a null check below, so a missing start-time
                        // control makes the Guid access fail.
                        RuleGeneration.TryGetStartTimeCalendarControl(sfView, out dtTrueDate);

                        // Reuses the fixed GUIDs that AddRecurrenceButtonEvents receives, mapping
                        // one of them to TableRecurrenceData and another to the start-time
                        // control.
                        sfView.AddRule(new TransferDataRule(RuleName.TransferRecurrenceData, Guid.Parse("51c07373-4bf4-4157-9394-3218f15152b2"), new Dictionary<Guid, Guid>()
                        {
                            { Guid.Parse("6e74be3f-45b0-e55a-0cda-ac9341387be4"), sfView.Controls.TableRecurrenceData.Guid },    
                            { Guid.Parse("35bf189f-7c3e-363b-35dd-45f5382ee967"), dtTrueDate.Guid }  

                        }, false));
                    }

                }


                //If New form is created with folders enabled add the rootfolder parameter in the save button SO method execution
                if (sfForm.ViewFormType.Equals(ViewFormType.New) && GenerationProperties.List.FoldersEnabled)
                {
                    // Only new forms in lists with folders enabled pass the folder to the Save
                    // method.
                    SourceCode.Forms.Authoring.Eventing.Event saveButtonOnClickEvent = GetSmartFormsEvent(sfView.View.Events, SourceCode.Forms.Authoring.Eventing.EventType.Rule, SourceCode.Forms.Authoring.Eventing.EventSourceType.Control, "OnClick", sfView.Controls.ButtonSave.Guid);
                    bool paramExists = false;
                    // The Folder mapping is added once, so repeated runs do not duplicate the
                    // RootFolder mapping.
                    foreach (Eventing.Mapping mapping in saveButtonOnClickEvent.Handlers[0].Actions[0].Parameters)
                    {
                        if (mapping.SourceID.Equals("RootFolder", StringComparison.InvariantCultureIgnoreCase))
                        {
                            paramExists = true;
                            break;
                        }
                    }
                    if (!paramExists)
                    {

                        Eventing.Mapping folderParameter = new Eventing.Mapping();
                        // The RootFolder parameter is created only if it is missing, so it can
                        // already exist from an earlier pass.
                        if (!sfView.View.Parameters.Contains("RootFolder"))
                        {
                            sfView.View.Parameters.Add("RootFolder", ParameterDataType.Text);
                        }
                        // Maps the RootFolder view parameter onto the method's Folder input. The
                        // mapping is appended after the Save action's other mappings.
                        folderParameter.SourceType = Eventing.MappingSourceType.ViewParameter;
                        folderParameter.SourceID = "RootFolder";
                        folderParameter.TargetType = Eventing.MappingTargetType.Method;
                        folderParameter.TargetID = "Folder";
                        saveButtonOnClickEvent.Handlers[0].Actions[0].Parameters.Add(folderParameter);
                    }
                }

                //Add the created, modified, created by and modified by date to view
                if (sfForm.ManageType.Equals(ViewFormGenManageType.Generate))
                {
                    // The created and modified details are added to edit and display views only.
                    if (!sfForm.ViewFormType.Equals(ViewFormType.New))
                    {
                        // Eight controls form two lines. The first line holds the created label,
                        // its date, the by-label and the author. The second holds the same four
                        // for modified.
                        Control createdLabel = new Control(Resources.label_CreatedAtLabelName, "Label");
                        Control createdDataLabel = new Control(Resources.label_CreatedDataLabelName, "DataLabel");
                        Control createdByLabel = new Control(Resources.label_CreatedByLabelName, "Label");
                        Control createdByDataLabel = new Control(Resources.label_CreatedByDataLabel, "DataLabel");
                        Control modifiedLabel = new Control(Resources.label_LastModifiedAtLabelName, "Label");
                        Control modifiedDataLabel = new Control(Resources.label_LastModifiedAtDataLabelName, "DataLabel");
                        Control modifiedByLabel = new Control(Resources.label_LastModifiedByLabel, "Label");
                        Control modifiedByDataLabel = new Control(Resources.label_LastModifiedByDataLabel, "DataLabel");
                        sfView.View.Controls.Add(createdLabel);
                        sfView.View.Controls.Add(createdDataLabel);
                        sfView.View.Controls.Add(createdByLabel);
                        sfView.View.Controls.Add(createdByDataLabel);
                        sfView.View.Controls.Add(modifiedLabel);
                        sfView.View.Controls.Add(modifiedDataLabel);
                        sfView.View.Controls.Add(modifiedByLabel);
                        sfView.View.Controls.Add(modifiedByDataLabel);

                        Styling.Style styleCreatedLabelAndModifedLabel = new Styling.Style("<Style IsDefault=\"True\"><Font><Size>9pt</Size></Font><Margin><Right>2px</Right></Margin></Style>");
                        // The data label style carries a Date format with pattern "F", the same
                        // full date and time pattern used for datetime columns in the control
                        // loop.
                        Styling.Style styleCreatedModifedDataLabel = new Styling.Style("<Style IsDefault=\"True\"><Font><Size>9pt</Size></Font><Margin><Left>2px</Left><Right>2px</Right></Margin><Format Type=\"Date\">F</Format></Style>");
                        Styling.Style styleCreatedByByLabelAndModifiedByBy = new Styling.Style("<Style IsDefault=\"True\"><Font><Size>9pt</Size></Font><Margin><Right>2px</Right></Margin></Style>");
                        Styling.Style styleCreatedByModifiedByDataLabel = new Styling.Style("<Style IsDefault=\"True\"><Font><Size>9pt</Size></Font><Margin><Left>2px</Left></Margin></Style>");

                        createdLabel.Styles.Add(styleCreatedLabelAndModifedLabel);
                        createdLabel.Properties.Add("ControlName", createdLabel.Name);
                        createdLabel.Properties.Add("Text", Resources.label_CreatedByModifiedByCreatedOn);
                        createdLabel.Properties.Add("IsEnabled", "false");

                        createdDataLabel.Styles.Add(styleCreatedModifedDataLabel);
                        createdDataLabel.Properties.Add("ControlName", createdDataLabel.Name);
                        createdDataLabel.Properties.Add("DataType", "DateTime");
                        createdDataLabel.Properties.Add("IsEnabled", "false");

                        Field createdByDataValue = null;
                        // The binding is written both to control.Field and to the Field property,
                        // as elsewhere in this method.
                        if (sfView.View.Source.Fields.TryGetField("Created", out createdByDataValue))
                        {
                            createdDataLabel.Field = createdByDataValue;
                            createdDataLabel.Properties.Add("Field", createdByDataValue.Guid.ToString());
                        }
                        else
                        {
                            // Without a Created field the label switches to text without the date
                            // part, and the data label is hidden.
                            createdLabel.Properties["Text"] = Resources.label_CreatedByModifiedByCreated;
                            createdDataLabel.Properties.Add("IsVisible", "false");
                        }

                        createdByLabel.Styles.Add(styleCreatedByByLabelAndModifiedByBy);
                        createdByLabel.Properties.Add("ControlName", createdByLabel.Name);
                        createdByLabel.Properties.Add("Text", Resources.label_CreatedByModifiedByBy);
                        createdByLabel.Properties.Add("IsEnabled", "false");

                        createdByDataLabel.Styles.Add(styleCreatedByModifiedByDataLabel);
                        createdByDataLabel.Properties.Add("ControlName", createdByDataLabel.Name);
                        createdByDataLabel.Properties.Add("DataType", "Text");
                        createdByDataLabel.Properties.Add("IsEnabled", "false");

                        Field createdOnDataValue = null;
                        // Without Author_Value, the by-label and its data label are hidden.
                        if (sfView.View.Source.Fields.TryGetField("Author_Value", out createdOnDataValue))
                        {
                            createdByDataLabel.Field = createdOnDataValue;
                            createdByDataLabel.Properties.Add("Field", createdOnDataValue.Guid.ToString());
                        }
                        else
                        {
                            // The "Created" label is hidden only when both its date and its author
                            // are missing.
                            if (createdLabel.Properties["Text"].Equals(Resources.label_CreatedByModifiedByCreated))
                            {
                                // Example: with neither Created nor Author_Value, all four created
                                // controls are hidden. With Created only, the label keeps its
                                // on-text and the date shows.
                                createdLabel.Properties.Add("IsVisible", "false");
                            }
                            createdByLabel.Properties.Add("IsVisible", "false");
                            createdByDataLabel.Properties.Add("IsVisible", "false");
                        }

                        // The modified controls get clones of the created styles, so no style
                        // instance is shared between controls.
                        modifiedLabel.Styles.Add(styleCreatedLabelAndModifedLabel.Clone<Styling.Style>());
                        modifiedLabel.Properties.Add("ControlName", modifiedLabel.Name);
                        modifiedLabel.Properties.Add("Text", Resources.label_CreatedByModifiedByLastModifiedOn);
                        modifiedLabel.Properties.Add("IsEnabled", "false");

                        modifiedDataLabel.Styles.Add(styleCreatedModifedDataLabel.Clone<Styling.Style>());
                        modifiedDataLabel.Properties.Add("ControlName", modifiedDataLabel.Name);
                        modifiedDataLabel.Properties.Add("DataType", "DateTime");
                        modifiedDataLabel.Properties.Add("IsEnabled", "false");
                        Field modifiedByDataValue = null;
                        // Same rules as the created group, using the Modified and Editor_Value
                        // fields.
                        if (sfView.View.Source.Fields.TryGetField("Modified", out modifiedByDataValue))
                        {
                            modifiedDataLabel.Field = modifiedByDataValue;
                            modifiedDataLabel.Properties.Add("Field", modifiedByDataValue.Guid.ToString());
                        }
                        else
                        {
                            modifiedLabel.Properties["Text"] = Resources.label_CreatedByModifiedByLastModified;
                            modifiedDataLabel.Properties.Add("IsVisible", "false");
                        }

                        modifiedByLabel.Styles.Add(styleCreatedByByLabelAndModifiedByBy.Clone<Styling.Style>());
                        modifiedByLabel.Properties.Add("ControlName", modifiedByLabel.Name);
                        modifiedByLabel.Properties.Add("Text", Resources.label_CreatedByModifiedByBy);
                        modifiedByLabel.Properties.Add("IsEnabled", "false");

                        modifiedByDataLabel.Styles.Add(styleCreatedByModifiedByDataLabel.Clone<Styling.Style>());
                        modifiedByDataLabel.Properties.Add("ControlName", modifiedByDataLabel.Name);
                        modifiedByDataLabel.Properties.Add("DataType", "Text");
                        modifiedByDataLabel.Properties.Add("IsEnabled", "false");
                        Field modifiedOnDataValue = null;
                        if (sfView.View.Source.Fields.TryGetField("Editor_Value", out modifiedOnDataValue))
                        {
                            modifiedByDataLabel.Field = modifiedOnDataValue;
                            modifiedByDataLabel.Properties.Add("Field", modifiedOnDataValue.Guid.ToString());
                        }
                        else
                        {
                            if (modifiedLabel.Properties["Text"].Equals(Resources.label_CreatedByModifiedByLastModified))
                            {
                                modifiedLabel.Properties.Add("IsVisible", "false");
                            }
                            modifiedByLabel.Properties.Add("IsVisible", "false");
                            modifiedByDataLabel.Properties.Add("IsVisible", "false");
                        }

                        fieldRows = ((sfView.View.Canvas.Layout as SectionLayout).Body.Items[0] as FlowItem).Rows;
                        GridRow createdModifiedRow = null;
                        if (GenerationProperties.Attachments.ListViewId != Guid.Empty)
                        {
                            // The created/modified row is counted from the end. When an
                            // attachments list view exists, one more spacer row was appended at
                            // 966, so the target moves from second-to-last to third-to-last.
                            createdModifiedRow = fieldRows[fieldRows.Count - 3];
                        }
                        else
                        {
                            // Worked example for an edit view without attachments: fieldRows [A,
                            // B, Spacer, Buttons] gives Count - 2 = 2, the spacer inserted at the
                            // start of Generate, so the created and modified lines sit just above
                            // the button row.
                            createdModifiedRow = fieldRows[fieldRows.Count - 2];
                        }
                        // Assumes the last cell of that row has a FlowLayout. Any other layout
                        // type yields null and the next line throws.
                        FlowItemCollection flowItems = (createdModifiedRow.Cells[createdModifiedRow.Cells.Count - 1].Layout as FlowLayout).Items;
                        flowItems.AddControl(createdLabel);
                        flowItems.AddControl(createdDataLabel);
                        flowItems.AddControl(createdByLabel);
                        flowItems.AddControl(createdByDataLabel);
                        // The break splits the created group and the modified group onto two lines
                        // within the same cell.
                        flowItems.AddBreak();
                        flowItems.AddControl(modifiedLabel);
                        flowItems.AddControl(modifiedDataLabel);
                        flowItems.AddControl(modifiedByLabel);
                        flowItems.AddControl(modifiedByDataLabel);

                        createdLabel = null;
                        createdDataLabel = null;
                        createdByLabel = null;
                        createdByDataLabel = null;
                        modifiedLabel = null;
                        modifiedDataLabel = null;
                        modifiedByLabel = null;
                        modifiedByDataLabel = null;
                        styleCreatedLabelAndModifedLabel = null;
                        styleCreatedModifedDataLabel = null;
                        styleCreatedByByLabelAndModifiedByBy = null;
                        styleCreatedByModifiedByDataLabel = null;
                        createdModifiedRow = null;
                    }
                }


                //Set Date Control offset rules (Start Date and End Date)
                RuleGeneration.GenerateRulesForDateControlOffset(GenerationProperties.SmartObject, sfView, sfForm.ViewFormType);


                // Cleared so that validation controls from a view handled earlier do not carry
                // over.
                sfView.Controls.ValidationGroupControls.Clear();

                //Copy Validation to ControlValidation
                if (sfView.View.ValidationGroups.Contains(Resources.label_ValidationGroupForSaveFormName))
                {
                    ValidationGroup validationGroup = sfView.View.ValidationGroups[Resources.label_ValidationGroupForSaveFormName];
                    foreach (ValidationGroupControl item in validationGroup.Controls)
                    {
                        // Only IsRequired and ControlGuid are copied into the new entries.
                        ValidationGroupControl newControl = new ValidationGroupControl();
                        newControl.IsRequired = item.IsRequired;
                        newControl.ControlGuid = item.ControlGuid;
                        sfView.Controls.ValidationGroupControls.Add(newControl);
                    }
                    // The save validation group is copied out and then removed from the view.
                    // Later generation reads the copy kept in ValidationGroupControls.
                    validationGroup.Controls.Clear();
                    // Clears every validation group on the view, not only the save group that was
                    // copied.
                    sfView.View.ValidationGroups.Clear();
                }


                if (sfForm.ManageType == ViewFormGenManageType.Generate)
                {
                    // Called with true, as for the load rule, so the Init event is created when it
                    // is missing.
                    sfView.ViewEvent = GetSmartFormsEvent(sfView.View.Events, EventType.Rule, EventSourceType.View,
                                   "Init", sfView.View.Guid, true);
                    if (sfView.ViewEvent == null)
                    {
                        sfView.ViewEvent = CreateEvent(EventType.Rule, sfView.View.Guid, EventSourceType.View, Guid.Empty, "Init",
                            new List<Property>
                            {
                                    new Property("ViewID", sfView.View.Guid.ToString(),sfView.View.Name,sfView.View.DisplayName),
                                    new Property("RuleFriendlyName", Resources.label_ViewInitRuleNamePropValue),
                                    new Property("Location",  sfView.View.DisplayName)
                            });
                        sfView.View.Events.Add(sfView.ViewEvent);
                    }

                    // SerialNo is added without a Contains check, which relies on a generated view
                    // not having it yet.
                    sfView.View.Parameters.Add("SerialNo", ParameterDataType.Text);
                    sfView.Handler = CreateHandler(HandlerType.Standard, new Property("Location", "view"));
                    // The cancel-hide handler runs when SerialNo is set or Source is blank.
                    isNotBlankFormParamLogicalExpression = CreateLogicalExpression("<Or><IsNotBlank><Item SourceType=\"ViewParameter\" SourceID=\"SerialNo\" DataType=\"text\" /></IsNotBlank><IsBlank><Item SourceType=\"ViewParameter\" SourceID=\"Source\" DataType=\"text\" /></IsBlank></Or>");
                    // Example: opened with a SerialNo, or without a Source parameter, the view
                    // hides Cancel, Edit Series and Edit. Opened with a Source and no SerialNo, it
                    // keeps them.
                    sfView.Handler.Conditions.Add(CreateCondition(new List<Property> { new Property("Location", "View"), new Property("Name", "AdvancedCondition") }, isNotBlankFormParamLogicalExpression));

                    //Cancel Button Click
                    sfView.Action = CreateAction(Eventing.ActionType.ControlAction, Eventing.ActionExecutionType.Asynchronous, Guid.Empty,
                    new List<Property>
                    {
                        new Property("Location", "View"),
                        new Property("ViewID",sfView.View.Guid.ToString(),sfView.View.Name,sfView.View.DisplayName),
                        new Property("ControlID",sfView.Controls.ButtonCancel.Guid.ToString(),sfView.Controls.ButtonCancel.Name,sfView.Controls.ButtonCancel.DisplayName)
                    }
                    );
                    // Sets isvisible to false. The same mapping is repeated for Edit Series and
                    // Edit, so one handler hides all three buttons.
                    sfView.Action.Parameters.Add(
                        CreateMapping(Guid.Empty, string.Empty, MappingSourceType.ControlBehavior, Guid.Empty, string.Empty, Guid.Empty, "isvisible", MappingTargetType.ControlBehavior, Guid.Empty, string.Empty, true, "false")
                    );
                    sfView.Handler.Actions.Add(sfView.Action);


                    if (sfView.Controls.TableRecurrenceData != null)
                    {
                        // Edit Series exists only for non-new views of generated recurrence forms,
                        // which is created at 952.
                        if (sfForm.ViewFormType != ViewFormType.New)
                        {
                            //Cancel Recurrence
                            sfView.Action = CreateAction(Eventing.ActionType.ControlAction, Eventing.ActionExecutionType.Asynchronous, Guid.Empty,
                            new List<Property>
                            {
                                new Property("Location", "View"),
                                new Property("ViewID",sfView.View.Guid.ToString(),sfView.View.Name,sfView.View.DisplayName),
                                new Property("ControlID",sfView.Controls.ButtonEditSeries.Guid.ToString(),sfView.Controls.ButtonEditSeries.Name,sfView.Controls.ButtonEditSeries.DisplayName)
                            }
                            );
                            sfView.Action.Parameters.Add(
                                CreateMapping(Guid.Empty, string.Empty, MappingSourceType.ControlBehavior, Guid.Empty, string.Empty, Guid.Empty, "isvisible", MappingTargetType.ControlBehavior, Guid.Empty, string.Empty, true, "false")
                            );
                            sfView.Handler.Actions.Add(sfView.Action);
                        }
                    }

                    //Hide Edit Button for display forms
                    if (sfForm.ViewFormType.Equals(ViewFormType.Display) && GenerationProperties.EditViewId != Guid.Empty)
                    {
                        // Edit exists only when the display view had an edit view id, the same
                        // condition under which it was created.
                        sfView.Action = CreateAction(Eventing.ActionType.ControlAction, Eventing.ActionExecutionType.Asynchronous, Guid.Empty,
                        new List<Property>
                        {
                            new Property("Location", "View"),
                            new Property("ViewID",sfView.View.Guid.ToString(),sfView.View.Name,sfView.View.DisplayName),
                            new Property("ControlID",sfView.Controls.ButtonEdit.Guid.ToString(),sfView.Controls.ButtonEdit.Name,sfView.Controls.ButtonEdit.DisplayName)
                        }
                        );
                        sfView.Action.Parameters.Add(
                            CreateMapping(Guid.Empty, string.Empty, MappingSourceType.ControlBehavior, Guid.Empty, string.Empty, Guid.Empty, "isvisible", MappingTargetType.ControlBehavior, Guid.Empty, string.Empty, true, "false")
                        );
                        sfView.Handler.Actions.Add(sfView.Action);
                    }

                    // Inserted at index 0, so this handler runs before the load handler added
                    // earlier in this call.
                    sfView.ViewEvent.Handlers.Insert(0, sfView.Handler);
                }


                //Enable the Check In Button when the document is checked out
                if (sfForm.ManageType.Equals(ViewFormGenManageType.Generate) || (sfForm.ManageType.Equals(ViewFormGenManageType.Update) && firstRun))
                {
                    if (sfForm.ViewFormType.Equals(ViewFormType.Edit))
                    {
                        if (GenerationProperties.List.IsDocLib)
                        {
                            //All these controls will only exist for doc libs          

                            sfView.ViewEvent = GetSmartFormsEvent(sfView.View.Events, EventType.Rule, EventSourceType.View, "Init", sfView.View.Guid, true);
                           
                            if (sfView.ViewEvent == null)
                            {
                                //Event
                                sfView.ViewEvent = CreateEvent(EventType.Rule, sfView.View.Guid, EventSourceType.View, Guid.Empty, "Init",
                                    new List<Property>
                                {
                                        new Property("ViewID", sfView.View.Guid.ToString(),sfView.View.Name,sfView.View.DisplayName),
                                        new Property("RuleFriendlyName", Resources.label_ViewInitRuleNamePropValue),
                                        new Property("Location", sfView.View.DisplayName)

                                });
                                sfView.View.Events.Add(sfView.ViewEvent);
                            }

                            sfView.Handler = CreateHandler(HandlerType.Standard, new Property("Location", "view"));
                            // Reads the CheckoutUser field's GUID by name. The condition is true
                            // while that field holds a value.
                            isNotBlankFormParamLogicalExpression = CreateLogicalExpression("<IsNotBlank>" +
                                "<Item SourceType=\"ViewField\" SourceID=\"" + sfView.View.Source.Fields.GetItemByFieldName("CheckoutUser").Guid + "\" DataType=\"text\" />" +
                                "</IsNotBlank>");

                            sfView.Handler.Conditions.Add(CreateCondition(new List<Property> { new Property("Location", "View"), new Property("Name", "AdvancedCondition") }, isNotBlankFormParamLogicalExpression));

                            sfView.Action = CreateAction(Eventing.ActionType.ControlAction, Eventing.ActionExecutionType.Asynchronous, Guid.Empty,
                            new List<Property>

                            {
                                new Property("Location", "View"),
                            new Property("ViewID",sfView.View.Guid.ToString(),sfView.View.Name,sfView.View.DisplayName),
                            new Property("ControlID",sfView.Controls.ButtonCheckIn.Guid.ToString(),sfView.Controls.ButtonCheckIn.Name,sfView.Controls.ButtonCheckIn.DisplayName)
                            }
                            );
                            // Sets isenabled to true on Check In, which starts disabled.
                            sfView.Action.Parameters.Add(
                                CreateMapping(Guid.Empty, string.Empty, MappingSourceType.ControlBehavior, Guid.Empty, string.Empty, Guid.Empty, "isenabled", MappingTargetType.ControlBehavior, Guid.Empty, string.Empty, true, "true")
                            );
                            sfView.Handler.Actions.Add(sfView.Action);

                            // The handler goes in at index 2, so the Init event must already have
                            // at least two handlers. On Generate these are the record-load handler
                            // and the cancel-hide handler, both inserted at index 0 earlier, so
                            // Check In is enabled after they run.
                            sfView.ViewEvent.Handlers.Insert(2, sfView.Handler);
                        }
                    }
                }

                // The content-type switcher is built only for edit views of lists with more than
                // one content type, and only once.
                if (sfForm.ViewFormType.Equals(ViewFormType.Edit) && GenerationProperties.List.ContentTypesEnabled && GenerationProperties.List.ContentTypesCount > 1 && !sfView.View.Controls.Contains(Resources.label_ContentTypeNameLabelName))
                {
                    // The content type name is what remains after the update method prefix is
                    // removed from the method name.
                    string contentTypeName = GenerationProperties.List.IsDocLib ? sfForm.MethodName.Replace("UpdateDocumentMetadataById", string.Empty) : sfForm.MethodName.Replace("UpdateListItem", string.Empty);
                    // The list id is normalised before it is stored in the view properties. For
                    // example "{AB-CD}" becomes "ab-cd".
                    GenerationProperties.List.Id = GenerationProperties.List.Id.Replace("{", string.Empty).Replace("}", string.Empty).ToLower(CultureInfo.InvariantCulture);
                    // Passes the site URL, the server connection string and the content type name
                    // to the drop-down generation.
                    var cacheVars = new Dictionary<string, string>()
                    {
                        { "siteUrl", GenerationProperties.SiteUrlManager.InstanceSiteUrl },
                        { "hostServerConnectionString", _hostServerConnectionString },
                        { "contentTypeName", contentTypeName }
                    };

                    fieldRows = ((sfView.View.Canvas.Layout as SectionLayout).Body.Items[0] as FlowItem).Rows;
                    // The drop-down is built into the field rows of the body's first item.
                    ViewControlGeneration.GenerateContentTypeDropDownForRedirectControl(fieldRows, sfView, cacheVars);
                    RuleGeneration.GenerateRulesToHideContentTypeRedirectControls(sfView.View);
                }
                else if (sfView.View.Controls.Contains(Resources.label_ContentTypeNameLabelName))
                {          
                    Control contentTypeLabel = sfView.View.Controls[Resources.label_ContentTypeNameLabelName];
                    if (contentTypeLabel.Properties.Contains("AutoGenerated"))
                    {
                        contentTypeLabel.Properties.Set("AutoGenerated", "true");
                    }
                    else
                    {
                        contentTypeLabel.Properties.Add("AutoGenerated", "true");
                    }

                    Control ddContentType = sfView.View.Controls[Resources.label_DropDownContentTypeName];
                    if (ddContentType.Properties.Contains("AutoGenerated"))
                    {
                        ddContentType.Properties.Set("AutoGenerated", "true");
                    }
                    else
                    {
                        ddContentType.Properties.Add("AutoGenerated", "true");
                    }

                    Control controlTextBoxContentFormUrl = sfView.View.Controls[Resources.label_TextBoxContentTypeFormUrl];
                    if (controlTextBoxContentFormUrl.Properties.Contains("AutoGenerated"))
                    {
                        controlTextBoxContentFormUrl.Properties.Set("AutoGenerated", "true");
                    }
                    else
                    {
                        controlTextBoxContentFormUrl.Properties.Add("AutoGenerated", "true");
                    }

                    Control controlTextBoxInitializedContentType = sfView.View.Controls[Resources.label_TextBoxInitializedContentTypeName];
                    if (controlTextBoxInitializedContentType.Properties.Contains("AutoGenerated"))
                    {
                        controlTextBoxInitializedContentType.Properties.Set("AutoGenerated", "true");
                    }
                    else
                    {
                        controlTextBoxInitializedContentType.Properties.Add("AutoGenerated", "true");
                    }

                    Control contentTypeIDControl = sfView.View.Controls[Resources.label_TextBoxContentTypeId];
                    if (contentTypeIDControl.Properties.Contains("AutoGenerated"))
                    {
                        contentTypeIDControl.Properties.Set("AutoGenerated", "true");
                    }
                    else
                    {
                        contentTypeIDControl.Properties.Add("AutoGenerated", "true");
                    }
                }
                // Runs for every view. The list id is normalised above only when the content-type
                // switcher was just built.
                UpdateViewProperties(sfView.View, GenerationProperties.SiteUrlManager.OriginalSiteUrl, GenerationProperties.List.Id);


                if (sfForm.ManageType.Equals(ViewFormGenManageType.Update))
                {
                    // Only Update passes check the view's check-out state on the server.
                    ViewInfo viewInfo = formsManager.GetView(sfView.View.Guid);
                    if (viewInfo.IsCheckedOut)
                    {
                        // Another user holds this view, so the deployment stops. A view already
                        // checked out by the current user is reused as it is, with no second
                        // check-out.
                        if (!viewInfo.CheckedOutBy.Equals(formsManager.User.FQN, StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                // Undo the check-out of every view queued so far before failing,
                                // so that views from earlier passes are not left checked out to
                                // the current user. The rethrow only passes on an undo failure
                                // unchanged, and in that case the error about the other user is
                                // never raised.
                                formsManager.UndoViewsCheckOut(ViewsToDeploy.Select(view => view.Guid));
                            }
                            catch
                            {
                                throw;
                            }
                            // The message carries the view's display name and the user who holds
                            // the check-out.
                            throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_ViewCheckedOutByAnotherUser, sfView.View.DisplayName, viewInfo.CheckedOutBy));
                        }
                    }
                    else
                    {
                        // On Update the view must be checked out before it is queued. Generated
                        // views skip this step because the platform does not have them yet.
                        formsManager.CheckOutView(sfView.View.Guid);
                    }
                }

                // Every view that reaches here is queued, whether it was generated or updated. An
                // exception thrown above keeps the view out of both collections.
                ViewsToDeploy.Add(sfView.View);
                // The context entry records the view by GUID and name alongside the view queued
                // for deployment.
                FormViewCollection.Add(new Context(ContextType.View, sfView.View.Guid, sfView.View.Name));
            }
            finally
            {
                // Only these four locals are cleared. The others simply go out of scope.
                fetchResourceSharePointListItem = null;
                isNotBlankFormParamLogicalExpression = null;
                fieldRows = null;
                cacheProperties = null;
            }
        }
    }
}
