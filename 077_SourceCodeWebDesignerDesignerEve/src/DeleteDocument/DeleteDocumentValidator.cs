/*
 * Checks whether a delete-document event still has a document field it may act on at its position
 * in the process. Validate builds the candidate fields with General.GetRelatedContentFields,
 * always including the current-document key. It returns a resource message when every candidate is
 * blocked by NotAllowedAfterInternalEventData, and otherwise defers to ValidateIfCreated. That
 * method checks that the saved or default field is among the candidates. An empty string means the
 * event is valid.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.DeleteDocument
{
    public class DeleteDocumentValidator : IEventWizardValidator
    {
        #region IEventWizardValidator Members

        public string Validate(Process process, Activity activity)
        {
            Dictionary<string, string> availableFields = new Dictionary<string, string>();
            General general = new General();
            Dictionary<string, string> gFields = null;
            
            try
            {
                // Unlike the wizard page, this always adds WFIProcessField, whatever the context
                // type.
                availableFields.Add("WFIProcessField", Resources.SelectCurrentDocumentContentField);
                availableFields = general.GetRelatedContentFields(activity.FromLines, XDocument.Parse(activity.WizardEventXml), activity.Level, availableFields);
                gFields = general.NotAllowedAfterInternalEventData(activity.FromLines, XDocument.Parse(activity.WizardEventXml));

                bool isValid = false;
                // One candidate that is not blocked is enough to pass this stage.
                foreach (var kv in availableFields)
                {
                    if (!gFields.ContainsKey(kv.Key))
                    {
                        isValid = true;
                        break;
                    }
                }
                if (!isValid)
                {
                    // {0} is replaced with the activity's display name.
                    return Resources.ValidationNotAllowedDeleteDocAfterDelete.Replace("{0}", activity.DisplayName);
                }

                // The result is whatever ValidateIfCreated returns, an empty string when valid.
                return ValidateIfCreated(process, activity);
            }
            finally
            {
                if (availableFields != null)
                {
                    availableFields = null;
                }
                if (general != null)
                {
                    general = null;
                }
                if (gFields != null)
                {
                    gFields = null;
                }
            }
        }

        public string ValidateIfCreated(Process process, Activity activity)
        {
            Dictionary<string, string> availableFields = new Dictionary<string, string>();
            General general = new General();
            try
            {
                availableFields.Add("WFIProcessField", Resources.SelectCurrentDocumentContentField);
                availableFields = general.GetRelatedContentFields(activity.FromLines, XDocument.Parse(activity.WizardEventXml), activity.Level, availableFields);

                // The saved value may be an XML fragment with a ContentFieldName child or a plain
                // key. If parsing fails or the child is missing, the raw text is used; for example
                // "WFIProcessField" is not XML and is taken as it is.
                string docValue = string.Empty;
                if (MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue") != null)
                {
                    string docValueParse = MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue").Value;
                    try
                    {
                        XElement test = XElement.Parse(docValueParse);
                        docValue = test.Element("ContentFieldName").Value;
                    }
                    catch
                    {
                        docValue = docValueParse;
                    }
                }
                else
                {
                    // With no saved value, the current-document key is assumed, as in the wizard
                    // page's default.
                    docValue = "WFIProcessField";
                }


                // A saved field that is no longer among the candidates at this position fails
                // validation.
                if (!availableFields.ContainsKey(docValue))
                {
                    return Resources.ValidationNotAllowedDeleteDocAfterNoCreate.Replace("{0}", activity.DisplayName);
                }
                // An empty string means no error.
                return string.Empty;
            }
            finally
            {
                if (availableFields != null)
                {
                    availableFields = null;
                }
                if (general != null)
                {
                    general = null;
                }

            }
        }

        #endregion
    }
}
