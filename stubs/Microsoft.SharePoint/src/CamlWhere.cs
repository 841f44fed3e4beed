// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Globalization;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Evaluates the Where clause of a CAML query on one item: Eq, Neq, Contains, BeginsWith,
    /// IsNull, IsNotNull, And and Or over FieldRef/Value pairs.
    /// </summary>
    internal static class CamlWhere
    {
        public static bool Matches(string query, SPListItem item)
        {
            if (string.IsNullOrEmpty(query))
                return true;
            XElement root = XElement.Parse("<Query>" + query + "</Query>");
            XElement where = root.Element("Where");
            if (where == null || !where.HasElements)
                return true;
            return Evaluate((XElement)where.FirstNode, item);
        }

        static bool Evaluate(XElement node, SPListItem item)
        {
            switch (node.Name.LocalName)
            {
                case "And":
                    return Evaluate(Child(node, 0), item) && Evaluate(Child(node, 1), item);
                case "Or":
                    return Evaluate(Child(node, 0), item) || Evaluate(Child(node, 1), item);
            }

            string field = (string)node.Element("FieldRef").Attribute("Name");
            object raw = item[field];
            string actual = raw == null ? null : Convert.ToString(raw, CultureInfo.InvariantCulture);
            XElement valueElement = node.Element("Value");
            string expected = valueElement == null ? null : valueElement.Value;

            // Only the operators listed here are evaluated, and any other, such as Gt, Lt, Geq,
            // Leq or In, throws. SharePoint supports those operators. Values are compared as
            // invariant-culture strings whatever the Value's Type attribute, whereas SharePoint
            // compares numbers and dates by value.
            switch (node.Name.LocalName)
            {
                case "Eq":
                    return actual != null && string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase);
                case "Neq":
                    return !string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase);
                case "Contains":
                    return actual != null && actual.IndexOf(expected, StringComparison.OrdinalIgnoreCase) >= 0;
                case "BeginsWith":
                    return actual != null && actual.StartsWith(expected, StringComparison.OrdinalIgnoreCase);
                case "IsNull":
                    return string.IsNullOrEmpty(actual);
                case "IsNotNull":
                    return !string.IsNullOrEmpty(actual);
                default:
                    throw new SPException("The CAML element " + node.Name.LocalName + " is not supported.");
            }
        }

        static XElement Child(XElement node, int index)
        {
            int i = 0;
            foreach (XElement child in node.Elements())
                if (i++ == index)
                    return child;
            throw new SPException("The CAML element " + node.Name.LocalName + " needs two conditions.");
        }
    }
}
