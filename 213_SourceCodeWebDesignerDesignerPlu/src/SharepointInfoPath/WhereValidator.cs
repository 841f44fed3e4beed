/*
 * Checks that an activity's WhereData names a field. It parses the XML and first rebuilds a root
 * with no Field child into the ActionControl shape, the same way WherePluginControl.Initialize
 * does. The activity is valid when the resulting FieldName element has non-empty text. Missing
 * data, a parse error, a missing "value" attribute or a missing FieldName all end in the
 * no-action-control message and false.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.DesignerPlugin.SharepointInfoPath
{
    public class WhereValidator: IPluginActivityValidator
    {
        #region IPluginActivityValidator Members

        public bool IsActivityValid(Designer.ObjectModel.Activity activity, out string message)
        {
            message = "";
            try
            {
                XDocument objectSelectDoc = null;
                if (!string.IsNullOrEmpty(activity.WhereData))
                {
                    objectSelectDoc = XDocument.Parse(activity.WhereData);
                }
                if (objectSelectDoc != null)
                {
                    XElement root = objectSelectDoc.Root;
                    // In this rebuilt form, FieldName receives the root's text, so a root with no
                    // text is reported as invalid.
                    if (root.Element("Field") == null)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("<ActionControl>");
                        sb.Append("<FieldName><![CDATA[" + root.Value + "]]></FieldName>");
                        sb.Append("<Field><![CDATA[System.String~InfoPathContext~" + root.Value + "~" + root.Value + "~" + root.Attribute("value").Value + "]]></Field>");

                        sb.Append("<FieldImage>InfoPathContext16.png</FieldImage>");
                        sb.Append("</ActionControl>");

                        objectSelectDoc = XDocument.Parse(sb.ToString());
                    }
                }
                // If FieldName is absent, Element returns null and reading .Value throws. The
                // empty catch below turns that into the failure message.
                string controlName = objectSelectDoc != null ? objectSelectDoc.Root.Element("FieldName").Value : string.Empty;
                
                if (controlName.Length > 0)
                {
                    return true;
                }
            }
            catch
            {
            }

            message = Resources.Message_NoActionControlSelected;
            return false;
        }

        #endregion IPluginActivityValidator Members
    }
}
