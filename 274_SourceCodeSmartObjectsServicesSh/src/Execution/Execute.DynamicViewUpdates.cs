/*
 * Adjusts generated SmartForms forms and views to point at the current list during an update run.
 * It adds a dynamic list-id URL parameter to the view's GetListItem load action. For
 * document-library edit forms, it also adds that parameter to the check-in button's
 * CheckinDocumentById action. It adds a dynamic list title control, with its hidden area and Init
 * rules, to a form that lacks one, and builds detached spacer grid rows with unique names. For a
 * duplicated list it rewrites a deployed view's ListId and queues the view in ViewsToDeploy and
 * FormViewCollection.
 */
using System;
using System.Globalization;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Management;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.Forms.Authoring;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        internal void UpdateDynamicUrlView(SFGeneration.Interfaces.ISFForm sfForm, SFGeneration.Interfaces.ISFView sfView, ControlExpression dynamicListIdExpression)
        {
            // A null form, or a ManageType other than Update, leaves everything untouched; after
            // this only Edit and Display forms continue.
            if (sfForm == null || !sfForm.ManageType.Equals(ViewFormGenManageType.Update))
            {
                return;
            }

            if (sfForm.ViewFormType == ViewFormType.Edit || sfForm.ViewFormType == ViewFormType.Display)
            {
                if (sfView?.View?.Events != null)
                {
                    // The view Guid is the event source for the Init lookup, so a null or empty
                    // Guid stops the update.
                    if (sfView?.View?.Guid != null && sfView?.View?.Guid != Guid.Empty)
                    {
                        //Update Init event
                        GetSmartFormsEvent(sfView.View.Events, EventType.Load, EventSourceType.Page, "Init", sfView.View.Guid, true)
                            .ForeachAction(action =>
                            {
                                if (action != null && action.ActionType == ActionType.MethodService)
                                {
                                    if (action != null && action.Method?.Equals("GetListItem", StringComparison.OrdinalIgnoreCase) == true)
                                    {
                                        // The existence check stops repeated runs from adding the
                                        // same dynamic list-id parameters twice; the lambda
                                        // returns true only when it actually added them.
                                        if (!action.DoesDynamicUrlParametersExist(dynamicListIdExpression))
                                        {
                                            action.AddDynamicUrlParameters(dynamicListIdExpression);
                                            return true;
                                        }
                                    }
                                }

                                return false;
                            });

                        // Check-in handling applies only to document libraries on Edit forms; the
                        // button is matched by the resource name, ignoring case, and the first
                        // match wins.
                        if (GenerationProperties?.List?.IsDocLib == true && sfForm != null && sfForm.ViewFormType.Equals(ViewFormType.Edit))
                        {
                            Control sfCheckinControl = null;
                            foreach (Control control in sfView.View.Controls)
                            {
                                if (control != null && control.Name?.Equals(Resources.label_CheckInButtonName, StringComparison.OrdinalIgnoreCase) == true)
                                {
                                    sfCheckinControl = control;
                                    break;
                                }
                            }

                            // If the view has no control with that name, no OnClick action is
                            // changed.
                            if (sfCheckinControl != null)
                            {
                                //Update OnClick event for the check-in control
                                GetSmartFormsEvent(sfView.View.Events, EventType.Load, EventSourceType.Control, "OnClick", sfCheckinControl.Guid, false)
                                    .ForeachAction(action =>
                                    {
                                        if (action != null && action.ActionType == ActionType.MethodService)
                                        {
                                            if (action != null && action.Method?.Equals("CheckinDocumentById", StringComparison.OrdinalIgnoreCase) == true)
                                            {
                                                if (!action.DoesDynamicUrlParametersExist(dynamicListIdExpression))
                                                {
                                                    action.AddDynamicUrlParameters(dynamicListIdExpression);
                                                    return true;
                                                }
                                            }
                                        }

                                        return false;
                                    });
                            }
                        }
                    }
                }
            }
        }

        //Add the dynamic list title control to the form if it is missing
        internal void UpdateDynamicListTitleItems(SFGeneration.Interfaces.ISFForm sfForm, SFGeneration.Interfaces.ISFView sfView, Control dlDynamicListTitle, SFGeneration.Management.FormsGeneration formsGeneration)
        {
            // Presence is tested by the literal name "dlDynamicListTitle", not by the passed
            // control's Name. A form that already holds a control with that name gets no control,
            // area or rules added.
            var controlExist = false;
            foreach (Control control in sfForm.Form.Controls)
            {
                if (control?.Name?.Equals("dlDynamicListTitle", StringComparison.OrdinalIgnoreCase) == true)
                {
                    controlExist = true;
                    break;
                }
            }

            if (!controlExist)
            {
                Control[] controls = { dlDynamicListTitle };
                foreach (var control in controls)
                {
                    sfForm.Form.Controls.Add(control);
                }

                //Add dynamic hidden area to contain dynamic controls
                var dynamicArea = CreateDynamicControlArea(controls);
                AddDynamicAreaControls(sfForm.Form, dynamicArea);

                // The area goes into the first panel, so the form must have at least one panel or
                // indexing Panels[0] throws.
                sfForm.Form.Panels[0].Areas.Add(dynamicArea);

                //Add Event Rules
                var dynamicListIdExpression = SFGeneration.Rules.RuleGeneration.AddDynamicListIdExpressionIfNotExists(sfForm.Form);
                var viewInstanceId = formsGeneration.GetInstanceId(sfView.View.Guid, sfForm.Form.Panels);
                // Rules are attached to the form's panel-sourced Init event, with the form Guid as
                // the source.
                var sfInitRule = GetSmartFormsEvent(sfForm.Form.Events, EventType.Load, EventSourceType.Panel, "Init", sfForm.Form.Guid, false);
                AddDynamicViewTitleRules(sfInitRule, dlDynamicListTitle, dynamicListIdExpression, viewInstanceId, sfView.View, sfForm.ViewFormType);
            }
        }

        private GridRow NewSpacerGridRow(View targetView, GridRowCollection gridRows)
        {
            GridRow spacerRow = null;

            bool exist = true;
            int cellCtr = 0;
            // Probes spaceCellLeft1, spaceCellLeft2 and so on until a name is unused; with
            // spaceCellLeft1 and spaceCellLeft2 present, cellCtr ends at 3. Only the left-cell
            // name is checked; the right-cell and row names reuse that number unchecked.
            while (exist)
            {
                cellCtr = cellCtr + 1;

                if (targetView.Controls.Contains("spaceCellLeft" + cellCtr.ToString()))
                {
                    exist = true;
                }
                else
                {
                    exist = false;
                }
            }

            var leftCell = new Control("spaceCellLeft" + cellCtr.ToString(), "Cell");
            var rightCell = new Control("spaceCellRight" + cellCtr.ToString(), "Cell");
            var targetRow = new Control("spaceRow" + cellCtr.ToString(), "Row");
            targetView.Controls.Add(leftCell);
            targetView.Controls.Add(rightCell);
            targetView.Controls.Add(targetRow);

            // The row and its two cells are built through gridRows, then the row is removed from
            // gridRows by Guid. The method therefore returns a populated row that is not in the
            // collection, while its three controls stay in the view's Controls.
            spacerRow = gridRows.Add(targetRow.Guid);
            spacerRow.Cells.Add(leftCell.Guid);
            spacerRow.Cells.Add(rightCell.Guid);
            gridRows.Remove(spacerRow.Guid);

            return spacerRow;
        }

        /// <summary>
        /// Check View's ListId and replace it if it's a new list. Used in Duplicate List/Library
        /// </summary>
        /// <param name="formsManager"></param>
        /// <param name="viewInfo"></param>
        internal void UpdateAttachmentViewForDuplicateListSettings(FormsManager formsManager, ViewInfo viewInfo, View view = null)
        {
            View currentView = null;
            // Without a supplied view, the definition is fetched through formsManager by
            // viewInfo.Guid.
            if (view == null)
            {
                currentView = new View(formsManager.GetViewDefinition(viewInfo.Guid));
            }
            else
            {
                currentView = view;
            }

            // Only a view whose ListId property exists and differs, ignoring case, from the
            // generated list's Id is changed; otherwise the method does nothing.
            if (currentView.Properties.Contains("ListId") &&
                !currentView.Properties["ListId"].ToString().Equals(GenerationProperties.List.Id, StringComparison.OrdinalIgnoreCase))
            {
                // A checkout by another user, compared by FQN ignoring case, is undone and then an
                // exception naming the view and that user is raised, so the view is not updated. A
                // checkout by the current user is reused without another check-out call.
                if (viewInfo.IsCheckedOut)
                {
                    if (!viewInfo.CheckedOutBy.Equals(formsManager.User.FQN, StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            formsManager.UndoViewCheckOut(viewInfo.Guid);
                        }
                        catch
                        {
                            throw;
                        }

                        throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_FormCheckedOutByAnotherUser, viewInfo.DisplayName, viewInfo.CheckedOutBy));
                    }
                }
                else
                {
                    // required to check out the already deployed one to update with new list id
                    formsManager.CheckOutView(viewInfo.Guid);
                }

                // Once the new ListId is set, the view is added to ViewsToDeploy and registered as
                // a View context in FormViewCollection.
                currentView.Properties.Set("ListId", GenerationProperties.List.Id);
                ViewsToDeploy.Add(currentView);

                FormViewCollection.Add(new Context(ContextType.View, currentView.Guid, currentView.Name));
            }
        }
    }
}
