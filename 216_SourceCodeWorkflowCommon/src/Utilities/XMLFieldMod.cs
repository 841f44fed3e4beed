using System;

namespace SourceCode.Workflow.Common.Utilities
{
    public class XMLFieldMod
    {
        #region Constructor
        public XMLFieldMod()
        {
        }
        #endregion

        #region SetXMLValue
        /// <summary>
        /// Sets the XML given the XML/Xpath and the value.
        /// </summary>
        /// <param name="xml">The xml data, should be well formed.</param>
        /// <param name="XPath">The xpath of the field you want to set.</param>
        /// <param name="value">The value for the field mentione dint he xpath you wish to set.</param>
        /// <returns></returns>
        public static string SetXMLValue(string xml, string XPath, string value)
        {
            if (xml != string.Empty)
            {
                XmlFieldHelper oXMLField = new XmlFieldHelper();
                oXMLField.XML = xml;
                // The XPath is trimmed first, so surrounding whitespace does not become part of
                // the first or last step.
                oXMLField.set_XMLValue(XPath.Trim(), value);

                return oXMLField.XML;
            }
            return "";
        }
        #endregion
    }
}
