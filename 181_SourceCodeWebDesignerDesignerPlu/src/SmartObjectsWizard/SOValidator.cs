/*
 * Checks a SmartObject event wizard activity: each exposed return property with a mapped value
 * must name a data field that exists on the process. Validate walks the Returns elements of the
 * activity's wizard XML and asks DataFieldExists, which parses the mapped expression and compares
 * field names, stopping at the first miss. An empty result string means the activity passed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.SmartObjectsWizard
{
    public class SOValidator : IEventWizardValidator
    {
        public SOValidator()
        {

        }

        /// <summary>
        /// The path down to SmartObject must exist; only a missing Returns element is tolerated,
        /// and an Exposed value that bool.Parse rejects throws out of Validate.
        /// </summary>
        public string Validate(Process process, Activity activity)
        {
            string result = string.Empty;
            XDocument eventXml = XDocument.Parse(activity.WizardEventXml);

            if (eventXml.Root
                        .Element("EventItemProperties")
                            .Element("SmartObject")
                                .Element("Returns") != null)
            {
                foreach (var returnProperty in eventXml.Root
                                                        .Element("EventItemProperties")
                                                            .Element("SmartObject")
                                                                .Element("Returns")
                                                                    .Elements())
                {
                    string exposedProperty = returnProperty.Element("Exposed").Value;

                    if (bool.Parse(exposedProperty))
                    {
                        // The Value's text is itself serialized expression XML, read later by
                        // DataFieldExists.
                        string valueProperty = returnProperty.Element("Value") != null
                                                ? returnProperty.Element("Value").Value
                                                : string.Empty;

                        if (!string.IsNullOrEmpty(valueProperty))
                        {
                            string dataFieldName = string.Empty;
                            if (!DataFieldExists(process, valueProperty, out dataFieldName))
                            {
                                // The message names the return property, the missing field and the
                                // activity and ends with CRLF; the break limits it to one message
                                // per activity.
                                result = string.Format(
                                    Resources.SmartObjectWizard_MissingDataField,
                                        returnProperty.Element("Name").Value,
                                        dataFieldName,
                                        activity.DisplayName) + "\r\n";
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Expects a root whose ExpressionField child holds a Text element naming the field; for
        /// example Text "Total" matches a process field "total" because the comparison ignores
        /// case. Unparseable or incomplete XML returns false with an empty name, so Validate
        /// reports the property with an empty field name.
        /// </summary>
        private bool DataFieldExists(Process process, string valueXml, out string dataFieldName)
        {
            try
            {
                XElement field = XElement.Parse(valueXml);

                dataFieldName = field.Element("ExpressionField").Element("Text").Value;

                bool exists = false;
                foreach (DataField dataField in process.DataFields)
                {
                    //Check the name of the field
                    if (dataField.Name.Equals(dataFieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        exists = true;
                        break;
                    }
                }
                return exists;
            }
            catch
            {
                dataFieldName = "";
                return false;
            }
        }
    }
}
