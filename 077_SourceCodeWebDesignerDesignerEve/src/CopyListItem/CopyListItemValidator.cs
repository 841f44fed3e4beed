/*
 * Validates a copy-list-item step in a process by checking which earlier steps can supply a list
 * item to copy. The context type is read from the application's input XML, and the candidate
 * source steps are gathered from the activity's incoming lines and wizard XML. When the context is
 * a list, the current list item is added as one more candidate. Validate first rejects the step
 * when every candidate is on the not-allowed list. Otherwise it passes to ValidateIfCreated, which
 * rejects the step unless the stored source selection is still one of the candidates.
 */
using System;
using SourceCode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Linq;
using System.Xml.Linq;
using SourceCode.WebDesigner.DesignerPlugin.Util;
using System.Collections.Generic;

namespace SourceCode.WebDesigner.Designer.Events.CopyListItem
{
    public class CopyListItemValidator:IEventWizardValidator
    {
        /// <summary>
        /// Returns an error message, or the result of ValidateIfCreated, where an empty string
        /// means the step is valid. There is no catch, so any parse or lookup exception reaches the
        /// caller, and the finally block only clears locals.
        /// </summary>
        public string Validate(Process process, Activity activity)
        {
            string message = string.Empty;
            Dictionary<string, string> relatedEvents = null;
            General general = new General();
            XDocument dc = null;
            Dictionary<string, string> disAndNotAllowedList = null;
            try
            {
                dc = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                // Single throws unless exactly one child element named Name has the value
                // ContextType, so the input data must define that property once.
                string contextType = dc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ContextType").Parent.Element("Value").Value;
                relatedEvents = general.GetRelatedEvents(activity.FromLines, XDocument.Parse(activity.WizardEventXml), activity.Level);
                if (contextType == "list")
                {
                    // Dictionary.Add throws if GetRelatedEvents already returned a CurrentListItem
                    // key.
                    relatedEvents.Add("CurrentListItem", Resources.SelectCurrentListContentField);
                }
                var destPath = MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue").Value;
                disAndNotAllowedList = general.NotAllowedAfterInternalEventData(activity.FromLines, XDocument.Parse(activity.WizardEventXml));
                bool containsNotDt = false;
                // The search stops at the first candidate key missing from the not-allowed list.
                // If relatedEvents is empty, containsNotDt stays false and the step is rejected.
                foreach (KeyValuePair<string, string> pair in relatedEvents)
                {
                    if (!disAndNotAllowedList.ContainsKey(pair.Key))
                    {
                        containsNotDt = true;
                        break;
                    }
                }
                // For example, suppose the candidates are A and B and the not-allowed list holds A
                // and B. No usable source remains, so the display name goes into the {0}
                // placeholder of the message.
                if (!containsNotDt)
                {
                    return Resources.ValidationNotAllowedCopyListAfterDelete.Replace("{0}", activity.DisplayName);
                }
                return ValidateIfCreated(process, activity);
            }
            finally
            {
                if (relatedEvents != null)
                {
                    relatedEvents = null;
                }
                if (general != null)
                {
                    general = null;
                }
                if (dc != null)
                {
                    dc = null;
                }
                if (relatedEvents != null)
                {
                    relatedEvents = null;
                }
            }
        }

        /// <summary>
        /// Rebuilds the same candidate set as Validate, including CurrentListItem for list
        /// contexts. It returns an empty string only when the activity's stored
        /// RequiredInternalEventDataValue is one of the candidate keys.
        /// </summary>
        public string ValidateIfCreated(Process process, Activity activity)
        {
            string message = string.Empty;
            Dictionary<string, string> relatedEvents = null;
            General general = new General();
            XDocument dc = null;
            try
            {
                dc = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                string contextType = dc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ContextType").Parent.Element("Value").Value;
                relatedEvents = general.GetRelatedEvents(activity.FromLines, XDocument.Parse(activity.WizardEventXml), activity.Level);
                var destPath = MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue").Value;
                if (contextType == "list")
                {
                    relatedEvents.Add("CurrentListItem", Resources.SelectCurrentListContentField);
                }
                // For example, if destPath is CurrentListItem and the context is not list, that
                // key is absent and the step fails. This also happens when the chosen source step
                // is no longer connected.
                if (!relatedEvents.ContainsKey(destPath))
                {
                    return Resources.ValidationNotAllowedCopyAfteNoCreate.Replace("{0}", activity.DisplayName);
                }
                return string.Empty;
            }
            finally
            {
                if (dc != null)
                {
                    dc = null;
                }
                if (general != null)
                {
                    general = null;
                }
                if (relatedEvents != null)
                {
                    relatedEvents = null;
                }
            }
        }
    }
}
