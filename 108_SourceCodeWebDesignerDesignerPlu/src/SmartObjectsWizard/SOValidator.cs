/*
 * Checks that each data field bound to an exposed SmartObject return still exists in the process.
 * Returns an error message for the first missing field, or an empty string when all are found.
 */
using System;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.DesignerPlugin.General.SmartObjectsWizard
{
    public class SOValidator : IEventWizardValidator
    {
        #region IEventWizardValidator Members

        public string Validate(Process process, Activity activity)
        {
            string sRet = String.Empty;
            // make sure if smart object has a data field return
            // that the data field used as the return still exists

            XDocument wizardXml = XDocument.Parse(activity.WizardEventXml);
            XElement el = wizardXml.Root.Element("EventItemProperties").Element("SmartObject").Element("Returns");
            if (el != null)
            {
                foreach (XElement item in el.Elements())
                {
                    // Returns that are hidden or have no stored Value are not checked.
                    if (bool.Parse(item.Element("Exposed").Value))
                    {
                        String valueOfItem = item.Element("Value") != null ? item.Element("Value").Value : String.Empty;

                        if (!String.IsNullOrEmpty(valueOfItem))
                        {
                            string dataFieldName;
                            if (!DataFieldExists(process, valueOfItem,out dataFieldName))
                            {
                                // Validation stops at the first missing field, so at most one
                                // message is returned. It names the return, the field and the
                                // activity, and ends with a line break.
                                sRet = String.Format(Resources.SmartObjectWizard_MissingDataField, item.Element("Name").Value, dataFieldName, activity.DisplayName) + "\r\n";
                                break;
                            }
                        }
                    }
                }
            }

            return sRet;
        }

        private bool DataFieldExists(Process process, string valueXml, out string dataFieldName)
        {
           try
            {
                XElement item = XElement.Parse(valueXml);

                // The field name is the Text under ExpressionField; it is matched
                // case-insensitively under the current culture, so Amount matches amount.
                dataFieldName = item.Element("ExpressionField").Element("Text").Value;
                bool bRet = false;
                foreach (DataField df in process.DataFields)
                {
                    if (df.Name.Equals(dataFieldName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        bRet = true;
                        break;
                    }

                }
                return bRet;
            }
            catch
            {
                // Any parse failure or missing element reports the field as missing with an empty
                // name, so a malformed value still fails validation.
                dataFieldName = "";
                return false;
            }
        }


        #endregion
    }
}
