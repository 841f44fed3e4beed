/*
 * Checks that every data field named as a target in the saved event XML still exists on the
 * process. It gathers the process's data field names, then reads the Destination LoadName of each
 * Property under EventItemProperties. Each missing name adds the DataFieldDoesNotExists text with
 * {0} set to the field and {1} set to the activity's display name. An empty result means every
 * target exists.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Xml.Linq;
using System.Text;

namespace SourceCode.WebDesigner.Designer.Events.SetDataFields
{
    public class SetDataFieldsValidator : IEventWizardValidator
    {
        public string Validate(Process process, Activity activity)
        {
            List<string> dataFields = new List<string>();
            foreach (DataField nam in process.DataFields)
            {
                dataFields.Add(nam.Name);
            }
            StringBuilder builder;
            XElement elCollection = MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventItemProperties");

            builder = new StringBuilder();
            int i = 0;
            foreach (XElement Item in elCollection.Elements("Property"))
            {
                // A Property whose Destination has no LoadName throws NullReferenceException,
                // which is caught here, so that Property adds no message.
                try
                {
                    i++;
                    string strTargetField = (MainApplication.SelectSingleNode(Item, "/Property[Name='Destination']").Parent.Element("LoadName")).Value;
                    if (!dataFields.Contains(strTargetField))
                        builder.Append(Resources.DataFieldDoesNotExists.Replace("{0}", strTargetField).Replace("{1}",activity.DisplayName));
                    // From the second Property on, a newline follows whenever any message exists,
                    // even if this Property matched; a missing first target followed by a valid
                    // second gives the message plus one newline.
                    if (i > 1 && builder.Length > 0)
                        builder.Append(Environment.NewLine);
                }
                catch (NullReferenceException)
                {
                }
            }
            return builder.ToString();
        }
    }
}
