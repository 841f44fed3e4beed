/*
 * Returns the text of the first element an XPath expression selects from a node, or an empty
 * string when nothing matches.
 */
using System.Xml.Linq;
using System.Xml.XPath;

namespace System.Xml.Linq
{
    public static class XNodeExtensions
    {
        public static string GetElementValue(this XNode node, string expression)
        {
        	XElement result = node.XPathSelectElement(expression);

        	return result != null ? result.Value : string.Empty;
        }
    }
}
