/*
 * Checks whether a check-out document event is allowed at its place in a process, returning an
 * empty string on success or a localized message with the activity's display name substituted for
 * {0}. Validate rejects the event when every content field reachable through the incoming lines is
 * reported by NotAllowedAfterInternalEventData. Otherwise it passes on to ValidateIfCreated, which
 * rejects the event when its configured field is not among the reachable ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.Designer.Events.CheckOutDocument
{
    public class CheckOutDocumentValidator : IEventWizardValidator
    {
        #region IEventWizardValidator Members

        public string Validate(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            Dictionary<string, string> dicFields = new Dictionary<string, string>();
            General ge = new General();
            Dictionary<string, string> dicNewFields = null;

            try
            {
                // The current-document entry is seeded before the lookup and passed in, so it is a
                // candidate only if GetRelatedContentFields keeps it in the dictionary it returns.
                dicFields.Add("WFIProcessField", Resources.SelectCurrentDocumentContentField);

                dicFields = ge.GetRelatedContentFields(activity.FromLines, XDocument.Parse(activity.WizardEventXml), activity.Level, dicFields);
                dicNewFields = ge.NotAllowedAfterInternalEventData(activity.FromLines, XDocument.Parse(activity.WizardEventXml));
                bool dynamicValues = false;
                // Stops at the first candidate not in the blocked set; if all of them are blocked,
                // the resource message is returned with {0} replaced.
                foreach (KeyValuePair<string, string> field in dicFields)
                {
                    if (!dicNewFields.ContainsKey(field.Key))
                    {
                        dynamicValues = true;
                        break;
                    }
                }

                if (!dynamicValues)
                    return Resources.ValidationNotAllowedCheckOutAfterDeleteOrMoved.Replace("{0}", activity.DisplayName);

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
                dicFields = ge.GetRelatedContentFields(activity.FromLines, XDocument.Parse(activity.WizardEventXml), activity.Level, dicFields);
                string value = string.Empty;

                // The stored value may be an XML fragment whose ContentFieldName child holds the
                // key, or the key itself. Any parse or lookup failure falls back to the raw text,
                // and an absent node means the current document.
                if (MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue") != null)
                {
                    string v = MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue").Value;
                    try
                    {
                        value = XElement.Parse(v).Element("ContentFieldName").Value;
                    }
                    catch
                    {
                        value = v;
                    }
                }
                else
                    value = "WFIProcessField";

                // Unlike the check-in validator, the current-document entry is added after the
                // lookup here, so a default selection of WFIProcessField always passes.
                if (!dicFields.Keys.Contains("WFIProcessField"))
                {
                    dicFields.Add("WFIProcessField", Resources.SelectCurrentDocumentContentField);
                }

                if (!dicFields.ContainsKey(value))
                    return Resources.ValidationNotAllowedCheckOutAfterNoCreate.Replace("{0}", activity.DisplayName);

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
