/*
 * Decides whether an edit-list-item step may stay in the process. It returns an empty string on
 * success, or a resource message with the activity's display name in place of {0}. Each method
 * parses the input configuration for the context type, collects related events through the
 * activity's incoming lines, and reads the stored selection from the wizard XML. Validate checks
 * the not-allowed set first and the existence of the selection second; ValidateIfCreated performs
 * only the existence check.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Collections.Generic;
using Sourcecode.WebDesigner.Designer;

namespace SourceCode.WebDesigner.Designer.Events.EditListItem
{
    /// <summary>
    /// Validation that relies on the config being passed in
    /// </summary>
    public class EditListItemValidator : IEventWizardValidator
    {
        /// <summary>
        /// Fails when the step that supplies the selected item is in the not-allowed set,
        /// meaning that item was deleted earlier; only then is the creation check
        /// skipped.
        /// </summary>
        public string Validate(Process process, Activity activity)
        {
            string resultString = String.Empty;
            Dictionary<string, string> relatedEvents = null;
            General generalHelper = new General();
            XDocument configurationXml = null;
            Dictionary<string, string> notAllowedAfterInternalEventData = null;

            try
            {
                configurationXml = XDocument.Parse(MainApplication.MainApplicationControl.InputData);

                // Requires exactly one Name element with the text ContextType; otherwise Single
                // throws and, with only a finally block, the exception propagates.
                string context = configurationXml.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ContextType").Parent.Element("Value").Value;

                relatedEvents = generalHelper.GetRelatedEvents(activity.FromLines, XDocument.Parse(activity.WizardEventXml), activity.Level);

                if (context == "list")
                {
                    // In list context the item the process runs on counts as created, so a
                    // selection of CurrentListItem passes the existence check; Add throws on a
                    // duplicate key.
                    relatedEvents.Add("CurrentListItem", Resources.SelectCurrentListContentField);
                }

                // Every call parses WizardEventXml again rather than sharing one document between
                // the lookups.
                var requiredInternalEventDataInList = MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue").Value;

                // Keys returned here are selections that may no longer be used, for example an
                // item deleted by an earlier step.
                notAllowedAfterInternalEventData = generalHelper.NotAllowedAfterInternalEventData(activity.FromLines, XDocument.Parse(activity.WizardEventXml));

                // Only the selected item counts; other related events outside the not-allowed set
                // do not make a deleted selection pass.
                bool hasAfterItem = !notAllowedAfterInternalEventData.ContainsKey(requiredInternalEventDataInList);

                // This runs before the existence check, so a selection that is both deleted and
                // missing from relatedEvents gets the edit-after-delete message.
                if (!hasAfterItem)
                    return Resources.ValidationNotAllowedEditAfterDelete.Replace("{0}", activity.DisplayName);

                // Same check as ValidateIfCreated, reusing the related events built above.
                if (!relatedEvents.ContainsKey(requiredInternalEventDataInList))
                    return Resources.ValidationNotAllowedEditAfterNoCreate.Replace("{0}", activity.DisplayName);

                // Example: in list context with a stored CurrentListItem not in the not-allowed
                // set, both checks pass and the empty string is returned.
                return String.Empty;
            }
            finally
            {
                relatedEvents = null;
                generalHelper = null;
                configurationXml = null;
                notAllowedAfterInternalEventData = null;
            }
        }

        /// <summary>
        /// Validates if is created
        /// </summary>
        public string ValidateIfCreated(Process process, Activity activity)
        {
            string resultString = String.Empty;
            Dictionary<string, string> relatedEvents = null;
            General generalHelper = new General();
            XDocument configurationXml = null;

            try
            {
                configurationXml = XDocument.Parse(MainApplication.MainApplicationControl.InputData);

                string context = configurationXml.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ContextType").Parent.Element("Value").Value;

                relatedEvents = generalHelper.GetRelatedEvents(activity.FromLines, XDocument.Parse(activity.WizardEventXml), activity.Level);

                var requiredInternalEventDataInList = MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue").Value;

                if (context == "list")
                {
                    relatedEvents.Add("CurrentListItem", Resources.SelectCurrentListContentField);
                }

                // Example: a stored key missing from relatedEvents returns the
                // edit-after-no-create message, with {0} replaced by the activity's display name.
                if (!relatedEvents.ContainsKey(requiredInternalEventDataInList))
                    return Resources.ValidationNotAllowedEditAfterNoCreate.Replace("{0}", activity.DisplayName);
                
                return String.Empty;
            }
            finally
            {
                relatedEvents = null;
                generalHelper = null;
                configurationXml = null;
            }
        }
    }
}
