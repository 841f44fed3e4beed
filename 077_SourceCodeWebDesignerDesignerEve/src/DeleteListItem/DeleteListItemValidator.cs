/*
 * Decides whether a delete-list-item step may stay in the process. It returns an empty string when
 * the step passes, and otherwise a resource message with the activity's display name put in for
 * {0}. Both methods read the context type from the application's input configuration, gather the
 * related events from the activity's incoming lines, and read the stored selection from the wizard
 * XML. Validate rejects a selection in the not-allowed set before the existence check;
 * ValidateIfCreated runs only the existence check.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Collections.Generic;
using Sourcecode.WebDesigner.Designer;

namespace SourceCode.WebDesigner.Designer.Events.DeleteListItem
{
    /// <summary>
    /// Validation that relies on the config being passed in
    /// </summary>
    public class DeleteListItemValidator : IEventWizardValidator
    {
        /// <summary>
        /// Same rule as the edit validator, reporting the delete-specific message when the
        /// selected item has already been deleted.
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

                // Single finds the one Name element whose text is ContextType and reads the Value
                // beside it; with none or several it throws, and with no catch the exception
                // reaches the caller.
                string context = configurationXml.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ContextType").Parent.Element("Value").Value;

                // The keys of this dictionary are the identifiers a step can store as its
                // selection, so the checks below compare keys and never display text.
                relatedEvents = generalHelper.GetRelatedEvents(activity.FromLines, XDocument.Parse(activity.WizardEventXml), activity.Level);

                if (context == "list")
                {
                    // Only the key matters here, so the unformatted resource text is enough;
                    // Dictionary.Add throws if the helper already returned a CurrentListItem key.
                    relatedEvents.Add("CurrentListItem", Resources.SelectCurrentListContentField);
                }

                // The selection page writes this value as CurrentListItem or as the key of the
                // chosen related event.
                var requiredInternalEventDataInList = MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue").Value;

                notAllowedAfterInternalEventData = generalHelper.NotAllowedAfterInternalEventData(activity.FromLines, XDocument.Parse(activity.WizardEventXml));

                // Only the selected item counts; other related events outside the not-allowed set
                // do not make a deleted selection pass.
                bool hasAfterItem = !notAllowedAfterInternalEventData.ContainsKey(requiredInternalEventDataInList);

                // Example: if the stored key is in the not-allowed set, hasAfterItem is false and
                // the delete-after-delete message returns before relatedEvents is consulted.
                if (!hasAfterItem)
                    return Resources.ValidationNotAllowedDeleteListAfterDelete.Replace("{0}", activity.DisplayName);

                // Only reached when the selected item survived, so the delete-after-delete
                // message takes priority over the no-create message. Same check as
                // ValidateIfCreated, reusing the related events built above.
                if (!relatedEvents.ContainsKey(requiredInternalEventDataInList))
                    return Resources.ValidationNotAllowedDeleteAfterNoCreate.Replace("{0}", activity.DisplayName);

                // In list context, a stored CurrentListItem that is not in the not-allowed set
                // always reaches this point.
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

                // Example: outside list context the CurrentListItem key is never added, so a
                // stored CurrentListItem fails here with the no-create message.
                if (!relatedEvents.ContainsKey(requiredInternalEventDataInList))
                    return Resources.ValidationNotAllowedDeleteAfterNoCreate.Replace("{0}", activity.DisplayName);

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
