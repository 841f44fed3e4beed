/*
 * Adds an attachments list view to a form and wires it up. It creates two form controls, one for
 * the area and one for the item, and builds a matching Area and AreaItem whose guids are copied
 * from those controls, so layout and controls refer to the same elements. The area goes onto the
 * form's first panel. The auto-generator then updates the form together with a view rebuilt from
 * the list view's XML. Rule generation runs last and links the list view, the target view and the
 * save button by form type.
 */
#region

using System;
using System.Collections.Generic;
using SourceCode;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.Rules;
using SourceCode.Workflow.Client;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

#endregion

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.Management
{
    public static class FormViewGeneration
    {
        public static void GenerateAttachmentViewOnForm(GenerationProperties generationProperties, AutoGenerator autoGenerator,
            Form targetForm, View targetView, Action handlerAction, string formType, Control buttonSave)
        {
            // Only these three arguments are checked; generationProperties.Attachments is
            // dereferenced right after without a check.
            if (generationProperties == null)
                throw new ArgumentNullException(nameof(generationProperties));

            if (targetForm == null)
                throw new ArgumentNullException(nameof(targetForm));

            if (autoGenerator == null)
                throw new ArgumentNullException(nameof(autoGenerator));

            var attachmentsListView = generationProperties.Attachments.ListView;

            //Control
            var attachControl = new Control(generationProperties.Attachments.ListViewName, "AreaItem");
            attachControl.Properties.Add("ControlName", generationProperties.Attachments.ListViewName);
            attachControl.Properties.Add("Title", Properties.Resources.label_Attachments);
            attachControl.Properties.Add("IsCollapsible", "false");

            var listViewArea = new Control(Properties.Resources.label_AttachmentsListViewAreaControl, "Area");
            listViewArea.Properties.Add("ControlName", listViewArea.Name);

            targetForm.Controls.Add(listViewArea);
            targetForm.Controls.Add(attachControl);

            //Area
            var area = new Area();
            // The area takes the area control's guid, which is how FormViewRemoval later finds
            // this area from the control named by label_AttachmentsListViewAreaControl.
            area.SetGuid(listViewArea.Guid);

            var areaItem = new AreaItem(attachmentsListView);
            // The item takes the item control's guid; removal resolves the control through
            // item.Guid after matching the item's ViewGuid.
            areaItem.SetGuid(attachControl.Guid);

            area.Items.Add(areaItem);

            // The area is placed on the first panel only, which is also the only panel the removal
            // code searches for these areas.
            targetForm.Panels[0].Areas.Add(area);

            //Update
            using (var attachView = new View(generationProperties.Attachments.ListView.ToXml()))
            {
                var formUpdater = new FormUpdater(targetForm);
                var viewUpdater = new ViewUpdater(attachView);

                autoGenerator.Update(formUpdater, new List<ViewUpdater>
                {
                    viewUpdater
                });
            }

            // Rules are generated after the layout and update steps, when the controls and area
            // already exist on the form.
            RuleGeneration.GenerateRulesForAttachmentListView(generationProperties, targetForm,
                attachmentsListView, targetView, buttonSave, formType);
        }
    }
}
