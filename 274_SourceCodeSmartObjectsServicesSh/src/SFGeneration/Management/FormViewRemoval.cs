/*
 * Undoes the attachments list view generation on a form. It scans every panel, area and area item
 * for an item whose ViewGuid matches the given guid, then takes the form control that has the same
 * guid as that item. If no such item exists, the form is left unchanged. Otherwise it removes the
 * named attachments area and an "Area1" area, both from the first panel and from the controls. It
 * then removes the item control and, in every event handler, strips the actions and conditions
 * bound to that control's guid.
 */
#region

using System;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;

#endregion

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.Management
{
    public static class FormViewRemoval
    {
        public static void RemoveAttachmentsListViewFromForm(Form targetForm, Guid attachmentsListViewGuid)
        {
            // Null doubles as the not-found marker and as the signal for all three nested loops to
            // stop.
            Control attachmentsListViewAreaItemControl = null;

            foreach (Panel panel in targetForm.Panels)
            {
                foreach (Area area in panel.Areas)
                {
                    foreach (AreaItem item in area.Items)
                    {
                        if (item.ViewGuid.Equals(attachmentsListViewGuid))
                        {
                            // Works because generation gave the area item and its control the same
                            // guid.
                            attachmentsListViewAreaItemControl = targetForm.Controls[item.Guid];
                            break;
                        }
                    }

                    if (attachmentsListViewAreaItemControl != null)
                        break;
                }

                if (attachmentsListViewAreaItemControl != null)
                    break;
            }

            // With no matching item, even the area controls stay in place.
            if (attachmentsListViewAreaItemControl == null)
                return;

            // Find the view area guid
            Guid viewAreaItemGuid = attachmentsListViewAreaItemControl.Guid;

            // Remove the lists listViewArea control
            if (targetForm.Controls.Contains(Properties.Resources.label_AttachmentsListViewAreaControl))
            {
                var attachmentsListViewAreaControl = targetForm.Controls[Properties.Resources.label_AttachmentsListViewAreaControl];
                // The area is looked up by its control's guid, mirroring the SetGuid call made
                // when the view was generated.
                Area attachmentsListViewArea = targetForm.Panels[0].Areas[attachmentsListViewAreaControl.Guid];
                targetForm.Panels[0].Areas.Remove(attachmentsListViewArea);
                targetForm.Controls.Remove(attachmentsListViewAreaControl);
            }

            // Remove the fallback Area1 control if it exist.
            if (targetForm.Controls.Contains("Area1"))
            {
                // Removed the same way as the named area control, from the first panel's areas and
                // from the controls.
                var attachmentsListViewAreaControl = targetForm.Controls["Area1"];
                Area attachmentsListViewArea = targetForm.Panels[0].Areas[attachmentsListViewAreaControl.Guid];
                targetForm.Panels[0].Areas.Remove(attachmentsListViewArea);
                targetForm.Controls.Remove(attachmentsListViewAreaControl);
            }

            // Remove attachments view control
            targetForm.Controls.Remove(attachmentsListViewAreaItemControl);

            // Remove view actions/conditions
            RemoveViewActionAndConditions(targetForm, viewAreaItemGuid);
        }

        /// <summary>
        /// Changes every handler of every form event in place; actions and conditions that belong
        /// to other views are left as they are.
        /// </summary>
        private static void RemoveViewActionAndConditions(Form targetForm, Guid viewAreaItemGuid)
        {
            foreach (Event currentEvent in targetForm.Events)
            {
                foreach (Handler currentHandler in currentEvent.Handlers)
                {
                    // Iterating backwards keeps removals from shifting the actions that have not
                    // been visited yet.
                    for (int i = currentHandler.Actions.Count - 1; i >= 0; i--)
                    {
                        // An action is removed if it targets the view's instance, or if it is a
                        // SetParameters action whose first two parameters target ItemID and
                        // FormType. For example, an action setting [ItemID, FormType, Title] is
                        // removed whatever its instance.
                        Action currentAction = currentHandler.Actions[i];

                        // FIRST WE CHECK IF THE ACTION BELONGS TO THE VIEW OR SETS THE ITEM PARAMETERS
                        if (!(currentAction.InstanceGuid.Equals(viewAreaItemGuid) // For view
                            || (currentAction.ActionType.Equals(ActionType.SetParameters)
                                && currentAction.Parameters.Count > 1
                                && currentAction.Parameters[0].TargetID.Equals("ItemID")
                                && currentAction.Parameters[1].TargetID.Equals("FormType"))))
                            continue;

                        currentHandler.Actions.Remove(currentAction);
                    }

                    // SECOND WE REMOVE ALL OF THE CONDITIONS FOR THOSE
                    for (int i = 0; i < currentHandler.Conditions.Count; i++)
                    {
                        Condition currentCondition = currentHandler.Conditions[i];

                        if (!currentCondition.InstanceGuid.Equals(viewAreaItemGuid)) continue;
                        currentHandler.Conditions.Remove(currentCondition);
                        // Stepping back after a removal visits the condition that shifted into
                        // index i. With two matching conditions at 0 and 1, i goes to -1 and then
                        // back to 0, where the second one now sits.
                        i--;
                    }
                }
            }
        }
    }
}
