/*
 * Extension helpers for XML: a lookup that returns an XPath match's value or null, plus a getter
 * and a setter for event item properties stored as Event/EventItemProperties/Property elements
 * with Name and Value children.
 */
using System;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SourceCode.WebDesigner.Designer.Events.InfoPath
{
    internal static class XHelper
    {
        public static String XPathSelectElementValue(this XElement element, String expression)
        {
            var el = element.XPathSelectElement(expression);
            if (el == null)
                return null;

            return el.Value;
        }

        public static void SetEventItemPropertyValue(this XDocument document, String propertyName, String value)
        {
            // If no matching property exists, nothing is written and no element is added. A null
            // value is stored as an empty string.
            var el = document.XPathSelectElement("Event/EventItemProperties/Property[Name='" + propertyName + "']/Value");
            if (el != null)
                el.Value = (value == null) ? String.Empty : value;
        }

        public static String GetEventItemPropertyValue(this XDocument document, String propertyName)
        {
            // A missing property returns an empty string, unlike XPathSelectElementValue, which
            // returns null.
            var el = document.XPathSelectElement("Event/EventItemProperties/Property[Name='" + propertyName + "']/Value");
            if (el != null)
                return el.Value;
            else
                return String.Empty;
        }
    }
}
