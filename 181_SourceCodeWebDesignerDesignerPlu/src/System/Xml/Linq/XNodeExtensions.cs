using System.Xml.Linq;
using System.Xml.XPath;

namespace System.Xml.Linq
{
	public static class XNodeExtensions
	{
		/// <summary>
		/// XPath expression 'Silverlight-specific query' eg child::Connection.ConnectionName
		/// </summary>
		/// <param name="node">The node that contains a connection to check</param>
		/// <param name="expression">Valid xpath expression - child::Connection.ConnectionName</param>
		public static string GetElementValue(this XNode node, string expression)
		{
            // XPathSelectElement returns the first matching element in document order, or null
            // when nothing matches; further matches are ignored.
            XElement element = node.XPathSelectElement(expression);
            // No match yields empty text, so callers cannot tell a missing element from an empty
            // one.
            if (element == null)
                return string.Empty;
            else
                return element.Value;
		}
	}
}
