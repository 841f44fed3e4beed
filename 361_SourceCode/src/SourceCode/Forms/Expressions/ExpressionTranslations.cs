/*
 * Replaces display text in the functions-and-operators XML with localized strings from the
 * ExpressionOperators global resource. Function elements get Group, DisplayName and Description
 * children. Node elements get a text attribute, and leaf operators also get a description. Each
 * resource key is a group or name plus a HeaderText, Text or ToolTipText suffix. A missing key
 * throws KeyNotFoundException with a localized message, so a single unmatched element fails the
 * whole translation.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.Forms.ErrorPages;

namespace SourceCode.Forms.Expressions
{
    public class ExpressionTranslations
    {
        /// <summary>
        /// Malformed input makes XDocument.Parse throw before any translation happens.
        /// </summary>
        public static string ExpressionTranslation(string result, SourceCode.Forms.Utilities.IResourceProvider resourceProvider)
        {
            string translationResult = string.Empty;
            XDocument doc = XDocument.Parse(result);
            if (doc.Root != null)
            {
                translationResult = UpdateTranslationForDocValues(doc, resourceProvider).ToString();
            }
            else
            {
                translationResult = doc.ToString();
            }
            return translationResult;
        }

        /// <summary>
        /// Updates language culture for Xml elements
        /// </summary>
        private static XDocument UpdateTranslationForDocValues(XDocument doc, Utilities.IResourceProvider resourceProvider)
        {
            // Both queries match elements at any depth by local name, with no namespace.
            var functionNodes = doc.Descendants("Function");
            var operatorNodes = doc.Descendants("node");

            // update Functions
            if (functionNodes != null)
            {
                foreach (XElement function in functionNodes)
                {
                    string groupName = function.Element("Group")?.Value;
                    string functionName = function.Element("Name")?.Value;
                    // Each Function needs a Group child, because its value is used without a null
                    // check. Whitespace is stripped to form the key, e.g. group "Date Time" gives
                    // "DateTimeHeaderText". The function name is used unchanged, e.g. "Abs" gives
                    // "AbsText" and "AbsToolTipText".
                    groupName = groupName.Replace(" ", "").Replace("\t", "");
                    // SetElementValue adds the child when it is missing and replaces its value
                    // otherwise.
                    function.SetElementValue("Group", getResourceValue(string.Format("{0}HeaderText", groupName), resourceProvider));
                    function.SetElementValue("DisplayName", getResourceValue(string.Format("{0}Text", functionName), resourceProvider));
                    function.SetElementValue("Description", getResourceValue(string.Format("{0}ToolTipText", functionName), resourceProvider));
                }
            }

            // update operators
            if (operatorNodes != null)
            {
                foreach (XElement operators in operatorNodes)
                {
                    var isfolderNode = operators.Attribute("haschildren")?.Value;
                    var operatorName = operators.Attribute("name")?.Value;
                    // Every node needs a haschildren attribute. Exactly "true" marks a folder, and
                    // any other value, including "True", is treated as a leaf.
                    if (isfolderNode.Equals("true"))
                    {
                        // Folder names are title-cased in the current culture and then stripped of
                        // whitespace, e.g. "logical operators" becomes "LogicalOperators", giving
                        // the key "LogicalOperatorsHeaderText".
                        string groupName = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(operatorName);
                        groupName = groupName.Replace(" ", "").Replace("\t", ""); // replaces any whitespace using in Operator xml and Resource key for corrections
                        operators.SetAttributeValue("text", getResourceValue(string.Format("{0}HeaderText", groupName), resourceProvider));
                    }
                    else
                    {
                        operators.SetAttributeValue("text", getResourceValue(string.Format("{0}Text", operatorName), resourceProvider));
                        operators.SetAttributeValue("description", getResourceValue(string.Format("{0}ToolTipText", operatorName), resourceProvider));
                    }
                }
            }
            return doc;
        }

        /// <summary>
        /// Looks the key up in the ExpressionOperators resource; a null result throws, with the
        /// message read from the ExceptionHandler resource.
        /// </summary>
        internal static string getResourceValue(string resxKey, Utilities.IResourceProvider resourceProvider)
        {
            // use ExpressionOperators.resx
            string resourceValue = resourceProvider.GetGlobalResourceValue<string>("ExpressionOperators", resxKey);
            if (resourceValue != null)
            {
                return resourceValue;
            }
            throw new KeyNotFoundException(resourceProvider.GetGlobalResourceValue<string>("ExceptionHandler", "ExpressionNodeKeyError"));
        }
    }
}
