/*
 * Checks whether a check-in document event is allowed where it sits in a process. It returns an
 * empty string when it is, or a localized message with the activity's display name in place of {0}
 * when it is not. Validate first requires that at least one content field reachable through the
 * activity's incoming lines is not reported by NotAllowedAfterInternalEventData. It then defers to
 * ValidateIfCreated, which requires the event's configured field to be among the reachable ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.Designer.Events.CheckInDocument
{
    public class CheckInDocumentValidator : IEventWizardValidator
    {
        #region IEventWizardValidator Members

        public string Validate(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            Dictionary<string, string> dicFields = new Dictionary<string, string>();
            General ge = new General();
            Dictionary<string, string> dicNewFields = null;

            try
            {
                dicFields = ge.GetRelatedContentFields(activity.FromLines, XDocument.Parse(activity.WizardEventXml), activity.Level, dicFields);
                // Adding the current-document entry after the lookup makes WFIProcessField a
                // candidate whatever GetRelatedContentFields returned.
                if (!dicFields.Keys.Contains("WFIProcessField"))
                {
                    dicFields.Add("WFIProcessField", Resources.SelectCurrentDocumentContentField);
                }

                dicNewFields = ge.NotAllowedAfterInternalEventData(activity.FromLines, XDocument.Parse(activity.WizardEventXml));
                bool dynamicValues = false;
                // The flag becomes true at the first candidate key missing from the blocked set:
                // candidates {WFIProcessField, A} against blocked {A} pass, while blocked
                // {WFIProcessField, A} leaves nothing and returns the error.
                foreach (KeyValuePair<string, string> field in dicFields)
                {
                    if (!dicNewFields.ContainsKey(field.Key))
                    {
                        dynamicValues = true;
                        break;
                    }
                }
                if (!dynamicValues)
                    return Resources.ValidationNotAllowCheckinAfterDelete.Replace("{0}", activity.DisplayName);

                return this.ValidateIfCreated(process, activity);
            }
            finally
            {
                if (dicFields != null) dicFields = null;
                if (ge != null) ge = null;
                if (dicNewFields != null) dicNewFields = null;
            }
        }

        public string ValidateIfCreated(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            Dictionary<string, string> dicFields = new Dictionary<string, string>();
            General ge = new General();

            try
            {
                // Here the entry is seeded before the lookup, so whether it is still present
                // depends on what GetRelatedContentFields returns.
                dicFields.Add("WFIProcessField", Resources.SelectCurrentDocumentContentField);
                dicFields = ge.GetRelatedContentFields(activity.FromLines, XDocument.Parse(activity.WizardEventXml), activity.Level, dicFields);
                string selected = string.Empty;

                if (MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue") != null)
                {
                    string v = MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue").Value;
                    try
                    {
                        // A fragment such as <f><ContentFieldName>Doc1</ContentFieldName></f>
                        // yields Doc1. Plain text Doc1 makes the parse throw, and the catch keeps
                        // the raw value.
                        selected = XElement.Parse(v).Element("ContentFieldName").Value;
                    }
                    catch
                    {
                        selected = v;
                    }
                }
                else
                    selected = "WFIProcessField";

                if (!dicFields.ContainsKey(selected))
                    return Resources.ValidationNotAllowedCheckInAfterNoCreate.Replace("{0}", activity.DisplayName);

                return string.Empty;
            }
            finally
            {
                if (dicFields != null) dicFields = null;
                if (ge != null) ge = null;
            }
        }

        #endregion
    }
}
